using System;
using System.IO;
using AddInRegistry;
using App.Drawing;
using Commands;
using Engine;
using Resources;

namespace App.ResourceLogs
{
    /// <summary>
    /// Holds the model document of a project together with its undo manager.
    /// </summary>
    internal sealed class ModelSession : IDisposable
    {
        /// <summary>
        /// Constructor for internal implementation
        /// </summary>
        internal ModelSession(ProjectController projectController, ILogSink logSink)
        {
            this.projectController = projectController;
            this.logSink = logSink;
            // Document is created only when this check passes; otherwise it stays null, and the
            // members below check for null.
            if (ExportSettings.A(this.projectController.GetServices()).ac())
            {
                Document = new FreeSpaceSteeringModel(this.projectController.GetServices());
            }

            // The undo manager is always created, even when there is no Document.
            CreateView();
        }

        /// <summary>
        /// The internal Dorvetec model.
        /// </summary>
        public FreeSpaceSteeringModel Document
        {
            get { return document; }
            set { document = value; }
        }

        public string DocumentName
        {
            get
            {
                if (this.Document != null)
                {
                    return this.Document.HWl;
                }

                return null;
            }
            set
            {
                if (this.Document != null)
                {
                    this.Document.HWl = value;
                }
            }
        }

        /// <summary>
        /// The internal Dorvetec model, under the other names its callers use.
        /// </summary>
        public FreeSpaceSteeringModel A() => this.Document;

        public void A(FreeSpaceSteeringModel document) => this.Document = document;

        public FreeSpaceSteeringModel GetProject() => this.Document;

        public FreeSpaceSteeringModel GetDocument() => this.Document;

        public FreeSpaceSteeringModel GetModel() => this.Document;

        public FreeSpaceSteeringModel GetActiveProject() => this.Document;

        public FreeSpaceSteeringModel GetActiveModel() => this.Document;

        public FreeSpaceSteeringModel GetPreferences() => this.Document;

        public AddInDataSource GetDataSource() => this.Document;

        /// <summary>
        /// The path of the project file, held as the document's name.
        /// </summary>
        public string a() => this.DocumentName;

        public void A(string path) => this.DocumentName = path;

        public string GetFilePath() => this.DocumentName;

        public string GetFileName() => Path.GetFileName(this.DocumentName);

        /// <summary>
        /// Current undo manager
        /// </summary>
        public UndoManager View
        {
            get
            {
                return undoManager;
            }
        }

        /// <summary>
        /// The current undo manager, under the other names its callers use.
        /// </summary>
        public UndoManager HUX => this.View;

        /// <summary>The undo manager under the name the process views take it by, for their edits.</summary>
        public UndoManager ViewHost => this.View;

        public UndoManager UndoManager => this.View;

        public UndoManager UndoStack => this.View;

        public UndoManager EditBatches => this.View;

        public UndoManager Commands => this.View;

        public UndoManager History => this.View;

        public UndoManager CommandManager => this.View;

        public UndoManager AppActions => this.View;

        public UndoManager ActionHistory => this.View;

        /// <summary>
        /// A new undo manager for a switched project.
        /// </summary>
        public void b() => this.CreateView();

        /// <summary>
        /// Create a new undo manager
        /// </summary>
        public void CreateView()
        {
            // Releasing first unhooks and disposes any previous manager, so a repeated call
            // doesn't leak handlers.
            this.ReleaseView();
            undoManager = new UndoManager(projectController, logSink);
            undoManager.Changed += OnUndoManagerChanged;
        }

        private void ReleaseView()
        {
            if (undoManager != null)
            {
                undoManager.Changed -= OnUndoManagerChanged;
                undoManager.Dispose();
                undoManager = null;
            }
        }

        private void OnUndoManagerChanged(object sender, EventArgs e)
        {
            // Every undo-manager change calls Bi() on the current Document, if there is one.
            this.Document?.Bi();
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // The Document is disposed before the undo manager is released.
            if (this.Document != null)
            {
                this.Document.Dispose();
                this.Document = null;
            }

            this.ReleaseView();
        }

        /// <summary>
        /// The internal Dorvetec model.
        /// </summary>
        private FreeSpaceSteeringModel document;

        private readonly ProjectController projectController;
        private readonly ILogSink logSink;
        private UndoManager undoManager;
    }
}
