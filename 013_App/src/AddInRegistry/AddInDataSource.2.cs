namespace AddInRegistry
{
    using System.Collections.Generic;
    using System.Xml;
    using AddInContexts;
    using App.Experimentation;
    using Constraints;
    using Parsing;

    /// <summary>
    /// The half of the project that names the models and experiments it reads and writes, and the
    /// libraries it refers to.
    /// </summary>
    internal partial class AddInDataSource
    {
        /// <summary>Writes a model's own extra content inside its element.</summary>
        public delegate void ModelWriteHandler(ExperimentRunner model, XmlWriter writer, global::Parsing.XmlWriteContext context);

        /// <summary>Writes an experiment's own extra content inside its element.</summary>
        public delegate void XmlWriteContext(Experiment2 experiment, XmlWriter writer, global::Parsing.XmlWriteContext context);

        /// <summary>Reads a child element of a model that the model does not know; false when the handler does not know it either.</summary>
        public delegate bool ExtraReaderDelegate(ExperimentRunner model, XmlReader reader, LoadContext context);

        /// <summary>Reads a child element of an experiment that the experiment does not know; false when the handler does not know it either.</summary>
        public delegate bool CustomReaderHandler(Experiment2 experiment, XmlReader reader, LoadContext context);

        /// <summary>Sets up a model newly added to the project; a kind of project adds what its models carry.</summary>
        protected virtual void BootstrapModel(ExperimentRunner runner, idq options)
        {
        }

        /// <summary>A library the project refers to, with the model it is loaded as (null while it is not).</summary>
        public class ReferenceItem
        {
            private readonly ILibrary2 model;

            public ReferenceItem(ILibrary2 model)
            {
                this.model = model;
            }

            public ILibrary2 GetModel() => model;
        }

        /// <summary>What a list of referenced libraries is passed on for.</summary>
        public enum ReferenceKind
        {
            Fpc,
        }

        /// <summary>The libraries a project refers to, why they are listed, and the choice offered for them.</summary>
        public class ReferenceList
        {
            private readonly IList<ReferenceItem> items;
            private readonly ReferenceKind kind;
            private readonly ExportChoice choice;

            public ReferenceList(IList<ReferenceItem> items, ReferenceKind kind, ExportChoice choice)
            {
                this.items = items;
                this.kind = kind;
                this.choice = choice;
            }

            public IList<ReferenceItem> A() => items;

            public IEnumerable<ReferenceItem> GetItems() => items;

            public ReferenceKind a() => kind;

            public ExportChoice B() => choice;
        }

        /// <summary>What removing a model from the project took away, so that the removal can be undone.</summary>
        public sealed class ModelRemoval
        {
        }

        /// <summary>How a model is derived from another.</summary>
        public enum SubclassMode
        {
            Default,
        }
    }
}
