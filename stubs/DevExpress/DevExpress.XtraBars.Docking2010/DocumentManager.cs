// Stand-in for DevExpress XtraBars.Docking2010: DocumentManager, which shows the documents of its view (tabbed
// pages of controls) inside a container control, and DocumentContainer.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking2010.Views;

namespace DevExpress.XtraBars.Docking2010
{
    public class ViewCollection : Collection<BaseView>
    {
        public void AddRange(BaseView[] views)
        {
            foreach (var view in views)
                Add(view);
        }
    }

    public class DocumentManager : Component, ISupportInitialize
    {
        private BaseView view;
        private ContainerControl containerControl;

        public DocumentManager() { }

        public DocumentManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event EventHandler ViewChanged;

        public ViewCollection ViewCollection { get; } = new ViewCollection();
        public object MenuManager { get; set; }
        public Form MdiParent { get; set; }
        public BarAndDockingController Controller { get; set; }

        public ContainerControl ContainerControl
        {
            get => containerControl;
            set
            {
                containerControl = value;
                view?.AttachTo(containerControl, this);
            }
        }

        public BaseView View
        {
            get => view;
            set
            {
                view = value;
                if (view != null && !ViewCollection.Contains(view))
                    ViewCollection.Add(view);
                view?.AttachTo(containerControl, this);
                ViewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void BeginUpdate() => view?.BeginUpdate();

        public void EndUpdate() => view?.EndUpdate();
    }

    public class DocumentContainer : Control
    {
        public BaseDocument Document { get; internal set; }
    }
}
