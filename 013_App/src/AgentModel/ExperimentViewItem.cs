using System;
using System.Collections.Generic;
using App.ListViews;
using App.ResourceLogs;
using Commands;

namespace AgentModel
{
    /// <summary>
    /// A node of a view tree: a container (a tab group or a docked pane) or, through ItemBase, a
    /// view inside one. A node's window is made inside its parent's container, which is opened
    /// first when needed; a node without a parent opens in the main window.
    /// </summary>
    internal abstract class ExperimentViewItem : IViewDescriptor, IDisposable
    {
        private readonly ExperimentViewItem parent;
        private readonly List<ExperimentViewItem> childViews = new List<ExperimentViewItem>();
        private object hostView;

        /// <summary>A node is one of its parent's child views from construction on.</summary>
        protected ExperimentViewItem(ExperimentViewItem parent)
        {
            this.parent = parent;
            parent?.childViews.Add(this);
        }

        protected ExperimentViewItem GetParentHost() => parent;

        /// <summary>The nodes made inside this one; a node closed for good is removed from it.</summary>
        public List<ExperimentViewItem> GetChildViews() => childViews;

        /// <summary>The window title, with the name as argument {0}.</summary>
        protected abstract string ViewTitleFormat { get; }

        /// <summary>The key of a container's tab; null for none.</summary>
        protected abstract string ViewDescription { get; }

        public abstract ViewContainerLayout ItemType { get; }

        public abstract int ViewType { get; }

        protected virtual ViewContainerKind ContainerType => ViewContainerKind.Option0;

        public virtual ISelectionProvider ViewUI => null;

        public virtual bool OpenIfClosed => false;

        public virtual bool RemoveViewOnClose => false;

        public object HostView => hostView;

        /// <summary>
        /// A container's window is a view container inside the given one; the factory it returns
        /// makes the windows of the container's children.
        /// </summary>
        protected virtual object CreateViewUsing(IViewFactory factory)
        {
            return factory.CreateViewContainer(ContainerType, ItemType, ViewType, ViewDescription);
        }

        /// <summary>
        /// The container this node's window goes into: the parent's (opened first when it is not
        /// open), or the main window's for a node without a parent.
        /// </summary>
        protected IViewFactory ViewContainerFrom(IWorkbenchServices services)
        {
            if (parent == null)
            {
                return services?.PrimaryViewContainer;
            }
            parent.CreateViewIfNeeded(services);
            return parent.HostView as IViewFactory;
        }

        /// <summary>Returns the window only when this call created it, and null when one already existed.</summary>
        public virtual object CreateViewIfNeeded(IWorkbenchServices services)
        {
            if (hostView != null)
            {
                return null;
            }
            IViewFactory factory = ViewContainerFrom(services);
            if (factory == null)
            {
                return null;
            }
            hostView = CreateViewUsing(factory);
            OnCreatedHostView();
            return hostView;
        }

        /// <summary>Called once a call of CreateViewIfNeeded has made the window.</summary>
        protected virtual void OnCreatedHostView()
        {
        }

        public virtual void ShowView(IWorkbenchServices services)
        {
            CreateViewIfNeeded(services);
            if (hostView != null)
            {
                ViewContainerFrom(services)?.ShowView(hostView);
            }
        }

        /// <summary>The window is forgotten even when no container is at hand to close it.</summary>
        public virtual void CloseView(IWorkbenchServices services)
        {
            if (hostView != null)
            {
                IViewFactory factory = services == null ? null : ViewContainerFrom(services);
                factory?.CloseView(hostView);
                hostView = null;
            }
        }

        public virtual void UpdateName(IWorkbenchServices services, string name)
        {
            if (hostView != null)
            {
                ViewContainerFrom(services)?.SetViewTitle(hostView, string.Format(ViewTitleFormat, name));
            }
        }

        /// <summary>
        /// Whether the window takes its model's name when the model's views are renamed together
        /// (UpdateNameWithParent); a window titled with a name of its own says no.
        /// </summary>
        protected virtual bool UpdateNameForParent => true;

        internal void UpdateNameWithParent(IWorkbenchServices services, string name)
        {
            if (UpdateNameForParent)
            {
                UpdateName(services, name);
            }
        }

        /// <summary>Called after the window closed: only the reference is dropped.</summary>
        public virtual bool CheckCloseView(object view)
        {
            if (view != null && view == hostView)
            {
                hostView = null;
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
