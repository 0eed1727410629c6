namespace AddInRegistry
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Xml;
    using AddInContexts;
    using AgentStatistics;
    using Engine;
    using Parsing;

    /// <summary>
    /// An open project: the services of its model, the contexts it reads and writes its file with,
    /// and the messages and links it passes to whoever shows the project. A kind of project (the
    /// program's own) adds its lists of symbols, materials and decorators.
    /// </summary>
    internal partial class AddInDataSource : IDisposable
    {
        private readonly ModelContext context;
        /// <summary>Values kept under a name for the add-ins of one open project.</summary>
        private readonly AgentStatistics.DataCache addInDataCache = new AgentStatistics.DataCache();
        private bool disposed;
        private string name;
        private string filePath;
        private bool modified;
        private Action<AddInDataSource> sourceChanged;

        public AddInDataSource(ModelContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>The services of the project's model.</summary>
        public ModelContext ay() => context;

        public bool IsDisposed => disposed;

        /// <summary>The project's name; setting it tells those listening for changes of the project.</summary>
        public string Name
        {
            get => name;
            set
            {
                name = value;
                sourceChanged?.Invoke(this);
            }
        }

        /// <summary>The full path of the project's file; null while the project has no file.</summary>
        public string HWl
        {
            get => filePath;
            set => filePath = value;
        }

        public string FilePath => HWl;

        public string FileName
        {
            get => HWl;
            set => HWl = value;
        }

        /// <summary>The project name a file path gives: the file's name without its extension.</summary>
        public static string l(string path) => Path.GetFileNameWithoutExtension(path);

        /// <summary>Whether the project changed since it was read or written.</summary>
        public bool IsModified => modified;

        public bool Bj() => IsModified;

        /// <summary>Records that the project changed (a model, an experiment or a setting of it).</summary>
        public void MarkModified()
        {
            modified = true;
        }

        public void NotifyModified() => MarkModified();

        public void Invalidate() => MarkModified();

        public void Bi() => MarkModified();

        /// <summary>Tells those listening for changes of the project that it changed (so that what shows it is redrawn).</summary>
        public void Refresh()
        {
            sourceChanged?.Invoke(this);
        }

        /// <summary>Listens for changes of the project itself (its name).</summary>
        public void A(Action<AddInDataSource> handler) => sourceChanged += handler;

        public void a(Action<AddInDataSource> handler) => sourceChanged -= handler;

        /// <summary>The values add-ins keep for the project while it is open.</summary>
        public GalteZa.Extensions.IAddInDataCache GetAddInDataCache() => addInDataCache;

        public AgentStatistics.DataCache bb() => addInDataCache;

        public AgentStatistics.DataCache GetAddInContext() => addInDataCache;

        /// <summary>
        /// Whether the licence lets the project's models run (an experiment's run, a planning run, a
        /// resumed run): without a licence checked out the run is refused.
        /// </summary>
        public bool IsRunAllowed() => ExportSettings.GetInstance(context).IsLicenseValid();

        public bool Bt() => IsRunAllowed();

        public bool BU() => IsRunAllowed();

        /// <summary>Whether a run of the project's models is cut short (ended after a countdown) for want of a licence.</summary>
        public bool BR() => !ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets the project be saved (saving without one is refused with a licensing error).</summary>
        public bool Bp() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets the property that asks a run to log resource usage be shown.</summary>
        public bool IsResourceUsageLogEnabled() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets an interactive run log resource usage, and lets a pasted fragment that fails validation in.</summary>
        public bool Bw() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets an interactive run log transporter usage.</summary>
        public bool BV() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets a run keep the periodic statistic logs.</summary>
        public bool BW() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets the results show the interactive resource logs.</summary>
        public bool Bu() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets a run log material usage.</summary>
        public bool IsMaterialUsageLogEnabled() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>The most records a run's usage logs (resources, transporters) take under the licence: none without one, no limit with one.</summary>
        public int BX() => ExportSettings.GetInstance(context).IsLicenseValid() ? int.MaxValue : 0;

        /// <summary>Whether the usage log limit of BX is in force, so that reaching it is reported: without a licence.</summary>
        public bool Bx() => !ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>The most rows an output table takes in a run under the licence: none without one, no limit with one.</summary>
        public int BY() => ExportSettings.GetInstance(context).IsLicenseValid() ? int.MaxValue : 0;

        /// <summary>Whether the output table row limit of BY is in force: without a licence.</summary>
        public bool By() => !ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the zero caps on the project's run groups, sections, resource logic and tables are in force (ModelValidator): without a licence.</summary>
        public bool BO() => !ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the zero cap on the project's nodes is in force (ModelValidator.GetProjectNodeLimit): without a licence.</summary>
        public bool Bn() => !ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets a run with bound tables keep its interactive and periodic logs (ModelViewManager) and the limits report take its licensed wording (ModelValidator).</summary>
        public bool Br() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>Whether the licence lets the project's planning commands (the filters) work where the engine itself does not allow planning.</summary>
        public bool IsPlanningAvailable() => ExportSettings.GetInstance(context).IsLicenseValid();

        /// <summary>The project's licence settings, whose state ModelValidator reads as it reads the export settings passed to it.</summary>
        public ExportSettings BE() => ExportSettings.GetInstance(context);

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

        /// <summary>Called once the project file has been read with the context; a kind of project keeps what its context loaded, the base keeps nothing. The actions the readers left for the end of the load run here.</summary>
        public virtual void FinishedReading(LoadContext context, GalteZa.Extensions.ModelAddInEnvironment environment)
        {
            context.RunPostLoadActions();
        }

        protected virtual global::Parsing.XmlWriteContext CreateWritingContext(global::Parsing.XmlWriteContext.XmlWriteModes mode = global::Parsing.XmlWriteContext.XmlWriteModes.DQn)
        {
            return new global::Parsing.XmlWriteContext(mode);
        }

        /// <summary>Writes the project's own content inside its element; a kind of project adds its lists.</summary>
        protected virtual void WriteBodyToXml(XmlWriter writer, global::Parsing.XmlWriteContext writeContext)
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
            DisposeLibraries();
        }

        /// <summary>Disposes the project's libraries, where the half that names them holds them.</summary>
        partial void DisposeLibraries();

        /// <summary>How a new model of the project is set up (FPg: without a copy of its parent's graphics).</summary>
        [Flags]
        public enum ModelSetupOptions
        {
            None = 0,
            FPg = 1,
        }

        /// <summary>A project read from a file: the outcome of reading it.</summary>
        public class ProjectReadResult
        {
            public ProjectReadResult(LoadResult result)
            {
                Result = result;
            }

            public LoadResult Result { get; }

            public bool Succeeded() => Result != null && Result.Succeeded();
        }

        /// <summary>What removing a model from the project took away, so that the removal can be undone.</summary>
        public sealed partial class RemovedModel
        {
        }

        /// <summary>The outcome of reading a project file: whether it was read, and the warnings reading it gave, its own and those about what it depends on (null for none).</summary>
        public sealed class LoadResult
        {
            private readonly bool succeeded;

            public LoadResult(bool succeeded, IEnumerable<string> warnings)
                : this(succeeded, warnings, null)
            {
            }

            public LoadResult(bool succeeded, IEnumerable<string> warnings, IEnumerable<string> dependencyWarnings)
            {
                this.succeeded = succeeded;
                Warnings = warnings;
                DependencyWarnings = dependencyWarnings;
            }

            public bool Succeeded() => succeeded;

            public IEnumerable<string> Warnings { get; }

            /// <summary>The warnings about what the project depends on outside its file (libraries it refers to); null for none.</summary>
            public IEnumerable<string> DependencyWarnings { get; }
        }

        /// <summary>
        /// One reusable piece of a project file as the catalog lists it: its name (which the
        /// catalog may rewrite), the name of the project it comes from, the file, its description,
        /// the two keys it is matched with the file's list by, its keywords and its contributors.
        /// </summary>
        public sealed class SimBitEntry
        {
            private string name;
            private readonly string projectName;
            private readonly string fileName;
            private readonly string description;
            private readonly string key;
            private readonly string version;
            private readonly IEnumerable<string> keywords;
            private readonly IEnumerable<string> contributors;

            public SimBitEntry(string name, string projectName, string fileName, string description, string key, string version, IEnumerable<string> keywords, IEnumerable<string> contributors)
            {
                this.name = name;
                this.projectName = projectName;
                this.fileName = fileName;
                this.description = description;
                this.key = key;
                this.version = version;
                this.keywords = keywords;
                this.contributors = contributors;
            }

            public string GetName() => name;

            public void SetName(string value)
            {
                name = value;
            }

            public string GetProjectName() => projectName;

            public string GetFileName() => fileName;

            public string GetDescription() => description;

            public string GetKey() => key;

            public string GetVersion() => version;

            public IEnumerable<string> GetKeywords() => keywords;

            public IEnumerable<string> GetContributors() => contributors;
        }

        /// <summary>An entry of a project file's list of reusable pieces: the two keys a SimBitEntry is matched by.</summary>
        public sealed class SimBitInfo : IDisposable
        {
            private readonly string key;
            private readonly string version;

            public SimBitInfo(string key, string version)
            {
                this.key = key;
                this.version = version;
            }

            public string GetKey() => key;

            public string GetVersion() => version;

            public void Dispose()
            {
            }
        }

        /// <summary>An option given to reading a project file from a stream (the callers give none).</summary>
        public class ProjectReadOptions
        {
        }

        /// <summary>What a project file tells of itself without being opened: its name, description and picture.</summary>
        public sealed class ProjectFileInfo : IDisposable
        {
            private readonly string name;
            private readonly string description;
            private readonly Image image;

            public ProjectFileInfo(string name, string description, Image image)
            {
                this.name = name;
                this.description = description;
                this.image = image;
            }

            public string GetName() => name;

            public string GetDescription() => description;

            public Image GetImage() => image;

            public void Dispose()
            {
                image?.Dispose();
            }
        }
    }
}
