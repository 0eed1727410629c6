namespace AddInRegistry
{
    using System;
    using System.Xml;
    using AddInContexts;
    using AgentStatistics;
    using Parsing;

    /// <summary>
    /// An open project: the services of its model, the contexts it reads and writes its file with,
    /// and the messages and links it passes to whoever shows the project. A kind of project (the
    /// program's own) adds its lists of symbols, materials and decorators.
    /// </summary>
    internal class AddInDataSource : IDisposable
    {
        private readonly ModelContext context;
        private bool disposed;

        public AddInDataSource(ModelContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>The services of the project's model.</summary>
        public ModelContext ay() => context;

        public bool IsDisposed => disposed;

        /// <summary>A message for the user that does not stop anything (a warning while running, a finished import); the base shows none.</summary>
        public virtual void PassivelyNotify(object sender, string message, bool isError, Action<object> whenClicked = null)
        {
        }

        /// <summary>Opens a link a message or a description holds; the base has no one to open it.</summary>
        public virtual void OpenLink(string linkRepresentation)
        {
        }

        /// <summary>A new, empty project of the same kind.</summary>
        public virtual AddInDataSource CreateNew(ModelContext newContext)
        {
            return new AddInDataSource(newContext);
        }

        public virtual LoadContext CreateReadingContext()
        {
            return new LoadContext(context, LoadContext.ExperimentFormat.Default);
        }

        protected virtual XmlWriteContext CreateWritingContext(XmlWriteContext.XmlWriteModes mode = XmlWriteContext.XmlWriteModes.DQn)
        {
            return new XmlWriteContext(mode);
        }

        /// <summary>Writes the project's own content inside its element; a kind of project adds its lists.</summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, XmlWriteContext writeContext)
        {
        }

        /// <summary>Reads one child element of the project's own content; false for elements it does not know.</summary>
        protected virtual bool ReadBodyFromXml(XmlReader reader, LoadContext loadContext)
        {
            return false;
        }

        public virtual void Dispose()
        {
            disposed = true;
        }
    }
}
