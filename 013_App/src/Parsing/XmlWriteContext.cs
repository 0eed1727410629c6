namespace Parsing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// What a save is for (the project file, an automatic save, the clipboard, a snapshot) and the
    /// ids given to the definitions that saved values refer to, so each is written once and the
    /// references name it by id.
    /// </summary>
    internal partial class XmlWriteContext
    {
        /// <summary>The file version that saves write (and that a document without a version is read as).</summary>
        public const int CurrentFileVersion = 254;

        private readonly Dictionary<object, string> referenceIds = new Dictionary<object, string>();

        public XmlWriteContext() : this(XmlWriteModes.DQn)
        {
        }

        public XmlWriteContext(XmlWriteModes mode)
        {
            Mode = mode;
        }

        public enum XmlWriteModes
        {
            /// <summary>The project file, saved by the user.</summary>
            DQn,
            /// <summary>A fragment copied to the clipboard.</summary>
            Clipboard,
            /// <summary>The periodic automatic save.</summary>
            AutoSave,
            /// <summary>A snapshot of the model kept with results.</summary>
            Snapshot,
        }

        public XmlWriteModes Mode { get; protected set; }

        public int FileVersion => CurrentFileVersion;

        public int L() => CurrentFileVersion;

        public int GetFileVersion() => CurrentFileVersion;

        public bool IsUserSave() => Mode == XmlWriteModes.DQn;

        public bool IsAutoSave() => Mode == XmlWriteModes.AutoSave;

        public bool IsSnapshot() => Mode == XmlWriteModes.Snapshot;

        /// <summary>True for saves that are not the project file (clipboard, automatic save, snapshot).</summary>
        public bool IsTemporary() => Mode != XmlWriteModes.DQn;

        /// <summary>Whether a table's schema is left out: a snapshot kept with results carries the tables' settings only.</summary>
        public bool d() => Mode == XmlWriteModes.Snapshot;

        /// <summary>Whether a table's rows are left out: a snapshot kept with results carries the tables' settings only.</summary>
        public bool h() => Mode == XmlWriteModes.Snapshot;

        /// <summary>True when the save keeps the results of runs with the model: the project file saved by the user.</summary>
        public bool WritesResults() => Mode == XmlWriteModes.DQn;

        public bool IncludesResults() => WritesResults();

        public bool ShouldWriteExperimentResults() => WritesResults();

        /// <summary>
        /// True when a model's experiments are written with it: every save but a snapshot, the
        /// model kept with an experiment's results.
        /// </summary>
        public bool IncludesExperiments() => Mode != XmlWriteModes.Snapshot;

        /// <summary>
        /// The document header, written on a standalone document's root element before its
        /// content: the file version it is saved with (as the model writer's header writes it).
        /// </summary>
        public void WriteHeader(XmlWriter writer)
        {
            XmlHelper.WriteAttribute(writer, "FileVersion", FileVersion.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The id of a referenced definition: the same object always gets the same id: the reference the definition is read back by, else a number in order of first use ("1", "2", …).</summary>
        public string A(object definition)
        {
            if (definition == null)
                return string.Empty;
            if (!referenceIds.TryGetValue(definition, out string id))
            {
                id = null;
                NameDefinition(definition, ref id);
                if (id == null)
                    id = (referenceIds.Count + 1).ToString(CultureInfo.InvariantCulture);
                referenceIds.Add(definition, id);
            }
            return id;
        }

        /// <summary>The reference a kind of definition is known by when read back (LoadContext.ResolveDefinition matches a definition's id or name); left null for others.</summary>
        partial void NameDefinition(object definition, ref string reference);

        public string GetReferenceId(object definition) => A(definition);

        public string GetReference(object definition) => A(definition);

        /// <summary>
        /// Writes the items section of a document: WriteItemsToXml again as long as MoreToWrite says
        /// items were added while writing (the counts of what was written are kept between passes).
        /// </summary>
        public void WriteItems(XmlWriter writer)
        {
            var written = new Dictionary<string, int>();
            do
            {
                WriteItemsToXml(writer, written);
            }
            while (MoreToWrite(written));
        }

        public void WriteDefinitions(XmlWriter writer) => WriteItems(writer);

        public void WriteReferences(XmlWriter writer) => WriteItems(writer);

        public void EndDocument(XmlWriter writer) => WriteItems(writer);

        public void A(XmlWriter writer) => WriteItems(writer);

        /// <summary>Writes the items not written yet, counting them in written; the base has none.</summary>
        protected virtual void WriteItemsToXml(XmlWriter writer, Dictionary<string, int> written)
        {
        }

        /// <summary>True while items were added beyond the written counts.</summary>
        protected virtual bool MoreToWrite(Dictionary<string, int> written)
        {
            return false;
        }

        /// <summary>The definitions given ids so far, with their ids.</summary>
        public IEnumerable<KeyValuePair<object, string>> ReferencedDefinitions => referenceIds;
    }
}
