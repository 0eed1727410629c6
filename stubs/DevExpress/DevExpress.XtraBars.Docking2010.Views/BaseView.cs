// Stand-in for DevExpress XtraBars.Docking2010.Views: the document view of a DocumentManager (its documents, the
// active one, floating ones, the controller that activates and closes them) with its events and menu.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;

namespace DevExpress.XtraBars.Docking2010.Views
{
    public enum DockingViewStyle { Default, Classic, Light }

    public enum BaseViewControllerCommand { Close, CloseAll, CloseAllButThis, ShowWindowsDialog, Float, Dock, Pin, Unpin, NewHorizontalDocumentGroup, NewVerticalDocumentGroup }

    public class DocumentProperties
    {
        public DefaultBoolean AllowClose { get; set; }
        public DefaultBoolean AllowFloat { get; set; }
        public DefaultBoolean AllowActivate { get; set; }
        public DefaultBoolean AllowDock { get; set; }
    }

    public class BaseDocumentDefaultProperties
    {
        public bool AllowClose { get; set; } = true;
        public bool AllowFloat { get; set; } = true;
        public bool AllowActivate { get; set; } = true;
        public bool AllowDock { get; set; } = true;
    }

    public class BaseDocument : Component
    {
        private string caption = string.Empty;
        private Image image;

        public string ControlName { get; set; } = string.Empty;
        public Control Control { get; internal set; }
        public Form Form { get; internal set; }
        public bool IsFloating => Form != null;
        public bool IsActive => View?.ActiveDocument == this;
        public bool IsVisible => Control?.Visible ?? false;
        public DocumentProperties Properties { get; } = new DocumentProperties();
        public BaseView View { get; internal set; }
        public object Tag { get; set; }
        public SuperToolTip SuperTip { get; set; }

        public string Caption
        {
            get => caption;
            set
            {
                caption = value ?? string.Empty;
                View?.OnDocumentChanged(this);
            }
        }

        public Image Image
        {
            get => image;
            set
            {
                image = value;
                View?.OnDocumentChanged(this);
            }
        }
    }

    public class DocumentCollection : Collection<BaseDocument>
    {
        private readonly BaseView view;

        internal DocumentCollection(BaseView view)
        {
            this.view = view;
        }

        public BaseDocument[] ToArray() => this.ToList().ToArray();

        protected override void InsertItem(int index, BaseDocument document)
        {
            base.InsertItem(index, document);
            document.View = view;
            view.OnDocumentAdded(document);
        }

        protected override void RemoveItem(int index)
        {
            var document = this[index];
            base.RemoveItem(index);
            view.OnDocumentRemoved(document);
        }
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(BaseDocument document)
        {
            Document = document;
        }

        public BaseDocument Document { get; }
    }

    public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);

    public class DocumentCancelEventArgs : CancelEventArgs
    {
        public DocumentCancelEventArgs(BaseDocument document)
        {
            Document = document;
        }

        public BaseDocument Document { get; }
    }

    public delegate void DocumentCancelEventHandler(object sender, DocumentCancelEventArgs e);

    public class QueryControlEventArgs : DocumentEventArgs
    {
        public QueryControlEventArgs(BaseDocument document) : base(document) { }

        public Control Control { get; set; }
    }

    public delegate void QueryControlEventHandler(object sender, QueryControlEventArgs e);

    public class CustomHeaderButtonEventArgs : EventArgs
    {
        public CustomHeaderButtonEventArgs(DevExpress.XtraTab.Buttons.CustomHeaderButton button, object activePage)
        {
            Button = button;
            ActivePage = activePage;
        }

        public DevExpress.XtraTab.Buttons.CustomHeaderButton Button { get; }
        public object ActivePage { get; }
    }

    public delegate void CustomHeaderButtonEventHandler(object sender, CustomHeaderButtonEventArgs e);

    public class BaseViewControllerMenu : DXPopupMenu
    {
        private readonly Dictionary<DXMenuItem, BaseViewControllerCommand> commands = new Dictionary<DXMenuItem, BaseViewControllerCommand>();

        internal void Add(BaseViewControllerCommand command, string caption, EventHandler click)
        {
            var item = new DXMenuItem(caption, click);
            commands[item] = command;
            Items.Add(item);
        }

        public void Remove(BaseViewControllerCommand command)
        {
            foreach (var pair in commands.Where(p => p.Value == command).ToList())
            {
                Items.Remove(pair.Key);
                commands.Remove(pair.Key);
            }
        }
    }

    public class PopupMenuShowingEventArgs : CancelEventArgs
    {
        public PopupMenuShowingEventArgs(BaseViewControllerMenu menu, BaseDocument document, Point point)
        {
            Menu = menu;
            Document = document;
            Point = point;
        }

        public BaseViewControllerMenu Menu { get; }
        public BaseDocument Document { get; }
        public Point Point { get; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class BaseViewController
    {
        private readonly BaseView view;

        internal BaseViewController(BaseView view)
        {
            this.view = view;
        }

        public bool Activate(BaseDocument document) => view.ActivateDocument(document);

        public bool Close(BaseDocument document) => view.CloseDocument(document);

        public bool CloseAll()
        {
            foreach (var document in view.Documents.ToArray())
                view.CloseDocument(document);
            return true;
        }

        public bool Float(BaseDocument document) => view.FloatDocument(document);

        public bool Dock(BaseDocument document) => view.DockDocument(document);
    }

    public abstract class BaseView : Component, ISupportInitialize
    {
        private BaseDocument activeDocument;
        private int updateCount;

        protected BaseView()
        {
            Documents = new DocumentCollection(this);
            Controller = new BaseViewController(this);
        }

        public event DocumentEventHandler DocumentActivated;
        public event DocumentEventHandler DocumentAdded;
        public event DocumentEventHandler DocumentRemoved;
        public event DocumentEventHandler DocumentClosed;
        public event DocumentCancelEventHandler DocumentClosing;
        public event QueryControlEventHandler QueryControl;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event EventHandler Floating;

        public DocumentCollection Documents { get; }
        public List<BaseDocument> FloatDocuments { get; } = new List<BaseDocument>();
        public BaseViewController Controller { get; }
        public DocumentManager Manager { get; private set; }
        public BaseDocumentDefaultProperties DocumentProperties { get; } = new BaseDocumentDefaultProperties();
        public DockingViewStyle Style { get; set; }
        public BaseDocument ActiveDocument => activeDocument;
        public bool IsUpdateLocked => updateCount > 0;

        protected Control Host { get; private set; }

        internal void AttachTo(Control container, DocumentManager manager)
        {
            Manager = manager;
            if (container == null || Host != null)
                return;
            Host = CreateHost();
            Host.Dock = DockStyle.Fill;
            container.Controls.Add(Host);
            foreach (var document in Documents)
                ShowDocument(document);
        }

        protected abstract Control CreateHost();

        protected abstract void ShowDocument(BaseDocument document);

        protected abstract void HideDocument(BaseDocument document);

        protected abstract void SelectDocument(BaseDocument document);

        internal virtual void OnDocumentChanged(BaseDocument document) { }

        public void BeginUpdate() => updateCount++;

        public void EndUpdate() => updateCount = Math.Max(0, updateCount - 1);

        public void BeginInit() { }

        public void EndInit() { }

        public BaseDocument AddDocument(Control control)
        {
            var document = CreateDocument();
            document.Control = control;
            document.ControlName = control.Name;
            document.Caption = control.Text;
            Documents.Add(document);
            return document;
        }

        /// <summary>Adds a document whose control is asked for through QueryControl.</summary>
        public BaseDocument AddDocument(string caption, string controlName)
        {
            var document = CreateDocument();
            document.ControlName = controlName;
            document.Caption = caption;
            Documents.Add(document);
            return document;
        }

        public void RemoveDocument(Control control)
        {
            var document = Documents.FirstOrDefault(d => d.Control == control);
            if (document != null)
                Documents.Remove(document);
        }

        protected virtual BaseDocument CreateDocument() => new BaseDocument();

        internal void OnDocumentAdded(BaseDocument document)
        {
            if (document.Control == null)
            {
                var args = new QueryControlEventArgs(document);
                QueryControl?.Invoke(this, args);
                document.Control = args.Control ?? new Panel();
            }
            if (Host != null)
                ShowDocument(document);
            DocumentAdded?.Invoke(this, new DocumentEventArgs(document));
            if (activeDocument == null)
                ActivateDocument(document);
        }

        internal void OnDocumentRemoved(BaseDocument document)
        {
            if (Host != null)
                HideDocument(document);
            FloatDocuments.Remove(document);
            if (activeDocument == document)
            {
                activeDocument = null;
                var next = Documents.FirstOrDefault();
                if (next != null)
                    ActivateDocument(next);
            }
            DocumentRemoved?.Invoke(this, new DocumentEventArgs(document));
        }

        internal bool ActivateDocument(BaseDocument document)
        {
            if (document == null || (!Documents.Contains(document) && !FloatDocuments.Contains(document)))
                return false;
            if (document.IsFloating)
                document.Form.Activate();
            else if (Host != null)
                SelectDocument(document);
            SetActiveDocument(document);
            return true;
        }

        /// <summary>Records the active document (also when the user picks it) and raises DocumentActivated.</summary>
        protected void SetActiveDocument(BaseDocument document)
        {
            if (activeDocument == document)
                return;
            activeDocument = document;
            DocumentActivated?.Invoke(this, new DocumentEventArgs(document));
        }

        internal bool CloseDocument(BaseDocument document)
        {
            if (document == null || document.Properties.AllowClose == DefaultBoolean.False || document.Properties.AllowClose == DefaultBoolean.Default && !DocumentProperties.AllowClose)
                return false;
            var args = new DocumentCancelEventArgs(document);
            DocumentClosing?.Invoke(this, args);
            if (args.Cancel)
                return false;
            if (document.IsFloating)
            {
                FloatDocuments.Remove(document);
                document.Form.Controls.Remove(document.Control);
                document.Form.Dispose();
                document.Form = null;
            }
            Documents.Remove(document);
            DocumentClosed?.Invoke(this, new DocumentEventArgs(document));
            return true;
        }

        /// <summary>Moves a document into a window of its own.</summary>
        internal bool FloatDocument(BaseDocument document)
        {
            if (document == null || document.IsFloating)
                return false;
            HideDocument(document);
            var form = new Form { Text = document.Caption, FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, Size = new Size(500, 400) };
            document.Control.Dock = DockStyle.Fill;
            form.Controls.Add(document.Control);
            form.FormClosing += (sender, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    DockDocument(document);
                }
            };
            document.Form = form;
            FloatDocuments.Add(document);
            Floating?.Invoke(this, EventArgs.Empty);
            form.Show(Host?.FindForm());
            return true;
        }

        internal bool DockDocument(BaseDocument document)
        {
            if (document == null || !document.IsFloating)
                return false;
            var form = document.Form;
            form.Controls.Remove(document.Control);
            document.Form = null;
            FloatDocuments.Remove(document);
            form.Dispose();
            ShowDocument(document);
            ActivateDocument(document);
            return true;
        }

        /// <summary>Writes the documents' order, captions, floating state and the active one as XML.</summary>
        public void SaveLayoutToStream(System.IO.Stream stream, bool acceptDefaults = false)
        {
            var root = new System.Xml.Linq.XElement("Layout");
            foreach (var document in Documents)
                root.Add(new System.Xml.Linq.XElement("Document",
                    new System.Xml.Linq.XAttribute("ControlName", document.Control?.Name ?? document.ControlName ?? string.Empty),
                    new System.Xml.Linq.XAttribute("Caption", document.Caption),
                    new System.Xml.Linq.XAttribute("Floating", document.IsFloating),
                    new System.Xml.Linq.XAttribute("Active", document == activeDocument)));
            var writer = new System.IO.StreamWriter(stream);
            writer.Write(new System.Xml.Linq.XDocument(root).ToString());
            writer.Flush();
        }

        /// <summary>Puts the documents that the layout names back in its order, floats those it floated and activates its active one.</summary>
        public void RestoreLayoutFromStream(System.IO.Stream stream, bool acceptDefaults = false)
        {
            var root = System.Xml.Linq.XDocument.Load(stream).Root;
            if (root == null)
                return;
            var index = 0;
            BaseDocument active = null;
            foreach (var element in root.Elements("Document"))
            {
                var name = (string)element.Attribute("ControlName");
                var document = Documents.FirstOrDefault(d => (d.Control?.Name ?? d.ControlName) == name);
                if (document == null)
                    continue;
                if (Documents.IndexOf(document) != index && Host != null)
                {
                    HideDocument(document);
                    ShowDocument(document);
                }
                index++;
                if ((bool?)element.Attribute("Floating") == true)
                    FloatDocument(document);
                if ((bool?)element.Attribute("Active") == true)
                    active = document;
            }
            if (active != null)
                ActivateDocument(active);
        }

        /// <summary>Shows the document menu (with the view's commands) at a point of the host.</summary>
        protected void ShowDocumentMenu(BaseDocument document, Point point)
        {
            var menu = new BaseViewControllerMenu();
            menu.Add(BaseViewControllerCommand.Close, "Close", (sender, e) => Controller.Close(document));
            menu.Add(BaseViewControllerCommand.CloseAll, "Close All Documents", (sender, e) => Controller.CloseAll());
            menu.Add(BaseViewControllerCommand.CloseAllButThis, "Close All But This", (sender, e) =>
            {
                foreach (var other in Documents.ToArray())
                    if (other != document)
                        Controller.Close(other);
            });
            menu.Add(BaseViewControllerCommand.Float, "Float", (sender, e) => Controller.Float(document));
            menu.Add(BaseViewControllerCommand.ShowWindowsDialog, "Windows...", (sender, e) => { });
            var args = new PopupMenuShowingEventArgs(menu, document, point);
            PopupMenuShowing?.Invoke(this, args);
            if (!args.Cancel && menu.Items.Count > 0)
                menu.ShowPopup(Host, point);
        }
    }
}
