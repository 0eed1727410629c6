namespace AddInContexts
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using AgentStatistics;
    using Parsing;

    /// <summary>
    /// The state of one load (a project, a pasted fragment, a merge): the services of the model
    /// being loaded, what kind of load it is, the version of the file being read (which older-format
    /// branches of the readers test), and the warnings and errors met on the way.
    /// </summary>
    internal partial class LoadContext
    {
        private readonly ModelContext modelContext;
        private ExperimentFormat format;
        private readonly List<LoadMessage> messages = new List<LoadMessage>();
        private global::AddInRegistry.AddInDataSource project;
        private readonly List<Action> postLoadActions = new List<Action>();

        /// <summary>The names objects read in were given in place of their saved names (saved name to new name).</summary>
        private readonly Dictionary<string, string> objectRenames = new Dictionary<string, string>();

        /// <summary>The objects that name a link not read yet, by the link's name.</summary>
        private readonly Dictionary<string, List<object>> linkReferrers = new Dictionary<string, List<object>>();

        public LoadContext(ModelContext modelContext, ExperimentFormat format)
        {
            this.modelContext = modelContext;
            this.format = format;
            FileVersion = XmlWriteContext.CurrentFileVersion;
        }

        /// <summary>What is being loaded.</summary>
        public enum ExperimentFormat
        {
            Default,
            Standard,
            Current,
            DQw,
            DQv,
            Clipboard,
            Paste,
            Fragment,
            Merge,
            Direct,
            Serializing,
            CreateOnlyNewObjects,
            REPETITION_RESULTS,
        }

        /// <summary>Reads one child element; true when it was consumed.</summary>
        public delegate bool ChildElementReader(XmlReader reader);

        /// <summary>A warning or error met while loading, with the object it concerns (or null).</summary>
        public sealed class LoadMessage
        {
            public LoadMessage(string text, object source, bool isError)
            {
                Text = text;
                Source = source;
                IsError = isError;
            }

            public string Text { get; }

            public object Source { get; }

            public bool IsError { get; }

            public override string ToString() => Text;
        }

        /// <summary>The version of the file being read; documents saved before versions were written read as the current one.</summary>
        public int FileVersion { get; set; }

        public int ModelVersion => FileVersion;

        public int FileFormatVersion => FileVersion;

        public int L() => FileVersion;

        public int k() => FileVersion;

        public int GetFileVersion() => FileVersion;

        public int GetVersionNumber() => FileVersion;

        public int LibraryVersion() => FileVersion;

        public int GetFolderVersion() => FileVersion;

        public int ReadInt32() => FileVersion;

        public int BuildNumber => FileVersion;

        /// <summary>Sets the version of the file being read (a reader that captured it gives it to the context it makes).</summary>
        public void A(int fileVersion) => FileVersion = fileVersion;

        public ExperimentFormat GetFormat() => format;

        public ExperimentFormat d() => format;

        public ExperimentFormat GetExperimentFormat() => format;

        public ExperimentFormat SourceFormat => format;

        /// <summary>Sets what is being loaded (a paste, a fragment, a merge…), which the readers then test.</summary>
        public void SetFormat(ExperimentFormat format)
        {
            this.format = format;
        }

        public void SetPersistenceContext(ExperimentFormat format) => SetFormat(format);

        public void AddFormat(ExperimentFormat format) => SetFormat(format);

        /// <summary>
        /// True when what is read is pasted content (from the clipboard or a paste): a pasted
        /// object's names are converted, and a pasted part that fails to read is dropped.
        /// </summary>
        public bool IsPastedContent() => format == ExperimentFormat.Clipboard || format == ExperimentFormat.Paste;

        /// <summary>The services of the model being loaded: those the context was made with, else those of the project it reads into.</summary>
        public ModelContext GetContext() => modelContext ?? project?.ay();

        public ModelContext GetModelContext() => GetContext();

        /// <summary>Sets the project the load reads into.</summary>
        public void SetProject(global::AddInRegistry.AddInDataSource project)
        {
            this.project = project;
        }

        /// <summary>Runs <paramref name="action"/> once the whole project has been read (when all it may refer to exists).</summary>
        public void AddPostLoadAction(Action action)
        {
            postLoadActions.Add(action);
        }

        /// <summary>Runs the actions kept for the end of the load, in the order they were added, once each.</summary>
        public void RunPostLoadActions()
        {
            Action[] actions = postLoadActions.ToArray();
            postLoadActions.Clear();
            foreach (Action action in actions)
                action();
        }

        public IReadOnlyList<LoadMessage> Messages => messages;

        public bool HasErrors => messages.Exists(message => message.IsError);

        public void AddWarning(string text, object source)
        {
            messages.Add(new LoadMessage(text, source, false));
        }

        public void AddMessage(string text, object source) => AddWarning(text, source);

        public void ReportError(string text, object source)
        {
            messages.Add(new LoadMessage(text, source, true));
        }

        public void C(string text) => ReportError(text, null);

        /// <summary>Records that the object saved under the old name was read in under the new one.</summary>
        public void RecordRename(string oldName, string newName) => objectRenames[oldName] = newName;

        /// <summary>
        /// The name the object saved under the given name was read in under (recorded by
        /// RecordRename(oldName, newName)); the given name when the object was not renamed.
        /// </summary>
        public string GetNewName(string name) => objectRenames.TryGetValue(name, out string newName) ? newName : name;

        /// <summary>
        /// Records that the object names a link that was not read yet (a network's member link),
        /// so the link can join it when it is read.
        /// </summary>
        public void AddLinkReferrer(string linkName, object referrer)
        {
            if (!linkReferrers.TryGetValue(linkName, out List<object> referrers))
            {
                referrers = new List<object>();
                linkReferrers[linkName] = referrers;
            }
            referrers.Add(referrer);
        }

        /// <summary>The objects recorded as naming the link of the given name; null when none did.</summary>
        public IEnumerable<object> GetLinkReferrers(string linkName)
        {
            return linkReferrers.TryGetValue(linkName, out List<object> referrers) ? referrers : null;
        }

        /// <summary>
        /// Reads the items section of a document (the reader is on its element): BeforeReadXml, then
        /// each child element through PrepareItemsFromXml (others are skipped), then AfterReadXml.
        /// </summary>
        public void ReadItems(XmlReader reader)
        {
            BeforeReadXml();
            try
            {
                ReadChildElements(reader, PrepareItemsFromXml);
            }
            finally
            {
                AfterReadXml();
            }
        }

        public void LoadFromReader(XmlReader reader) => ReadItems(reader);

        public void PreloadDefinitions(XmlReader reader) => ReadItems(reader);

        public void ReadReferences(XmlReader reader) => ReadItems(reader);

        /// <summary>Consumes an item element of the items section met again while the document's content is read; false for other elements.</summary>
        public bool c(XmlReader reader) => PrepareItemsFromXml(reader);

        /// <summary>Called before the items are read; a kind of load detaches what it will attach again.</summary>
        protected virtual void BeforeReadXml()
        {
        }

        /// <summary>Called after the items are read (also when reading failed).</summary>
        protected virtual void AfterReadXml()
        {
        }

        /// <summary>Reads one item element of the items section; the base knows none.</summary>
        protected virtual bool PrepareItemsFromXml(XmlReader reader)
        {
            return false;
        }

        /// <summary>The scope of one object's load (references it makes are resolved when the scope ends); the base keeps none.</summary>
        public virtual IDisposable ObjectLoadContext()
        {
            return null;
        }

        /// <summary>
        /// Reads the child elements of the element the reader is on, giving each to the reader
        /// function; an element it does not consume is skipped. The reader ends after the element.
        /// Returns false when the reader is not on an element.
        /// </summary>
        public bool ReadChildElements(XmlReader reader, ChildElementReader readChild)
        {
            if (reader.NodeType != XmlNodeType.Element)
                return false;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                if (!readChild(reader))
                    reader.Skip();
            }
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.Read();
            return true;
        }
    }
}
