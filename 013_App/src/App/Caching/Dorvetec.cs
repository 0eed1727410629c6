/*
 * Tracks windows that are created on demand and later shown, renamed or closed through a
 * workbench's primary view container. ViewDescriptorBase holds one lazily created host view per
 * descriptor and stores a sentinel when creation yields nothing. EnumSelectorBase keeps a list of
 * such descriptors and finds them by a typed view kind, converted to the descriptor's integer
 * ViewType, or by host view reference. Opening a view creates it and titles it only on first
 * creation. Closing clears the descriptor's host view so the next open builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection.Metadata;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using GalteZa;
using GalteZa.Extensions;


namespace App.Caching {
    /// <summary>
    /// Each descriptor owns at most one host view at a time, held in hostView, which is null until
    /// CreateViewIfNeeded runs and again after CloseView or CheckCloseView.
    /// </summary>
    internal abstract class ViewDescriptorBase : App.ResourceLogs.IViewDescriptor, System.IDisposable {
        protected object hostView;

        protected abstract object CreateHostView(global::Commands.IWorkbenchServices p0);

        protected virtual void OnCreatedHostView() { }

        protected abstract string ViewTitleFormat {
            get;
        }

        public object HostView {
            get {
                return hostView;
            }
        }

        public abstract global::Commands.ViewContainerLayout ItemType {
            get;
        }

        public abstract int ViewType {
            get;
        }

        public abstract App.ListViews.ISelectionProvider ViewUI {
            get;
        }

        public virtual bool OpenIfClosed {
            get {
                return false;
            }
        }

        public virtual bool IsSubView {
            get {
                return false;
            }
        }

        /// <summary>
        /// Returns the host view only on the call that creates it, and null when one already
        /// exists. Callers use that null to tell "just created" from "already open". A null from
        /// CreateHostView is stored as HostViewNotFound, so creation is not retried on later calls.
        /// </summary>
        public virtual object CreateViewIfNeeded(global::Commands.IWorkbenchServices aa) {
            if (hostView == null) {
                hostView = CreateHostView(aa);
                if (hostView == null) {
                    hostView = HostViewNotFound;
                }
                OnCreatedHostView();
                return hostView;
            }
            return null;
        }

        /// <summary>
        /// Every descriptor operation reaches the workbench through this; with no services,
        /// showing, closing and renaming act only on local state.
        /// </summary>
        protected virtual global::Commands.IViewFactory ViewContainerFrom(global::Commands.IWorkbenchServices aa) {
            if (aa != null) {
                return aa.PrimaryViewContainer;
            }
            return null;
        }

        /// <summary>
        /// HostView is shown even when it is the HostViewNotFound sentinel.
        /// </summary>
        public virtual void ShowView(global::Commands.IWorkbenchServices aa) {
            CreateViewIfNeeded(aa);
            global::Commands.IViewFactory ab = ViewContainerFrom(aa);
            if (ab != null) {
                ab.ShowView(HostView);
            }
        }

        public virtual void CloseView(global::Commands.IWorkbenchServices aa) {
            if (hostView != null) {
                if (aa != null) {
                    global::Commands.IViewFactory ab = ViewContainerFrom(aa);
                    if (ab != null) {
                        ab.CloseView(hostView);
                    }
                }
                // Cleared even when no container is reachable, so the descriptor counts as closed
                // and the next open creates a new view.
                hostView = null;
            }
        }

        public virtual void UpdateName(global::Commands.IWorkbenchServices aa, string ab) {
            if (hostView != null) {
                global::Commands.IViewFactory ac = ViewContainerFrom(aa);
                if (ac != null) {
                    // The new name fills the {0} slot of ViewTitleFormat: a format "Log - {0}"
                    // with "Main" gives "Log - Main".
                    ac.SetViewTitle(hostView, string.Format(ViewTitleFormat, (object)ab));
                }
            }
        }

        /// <summary>
        /// Compares by reference. On a match the descriptor forgets its view without asking the
        /// container to close it, because the view is already being closed elsewhere.
        /// </summary>
        public virtual bool CheckCloseView(object aa) {
            if (aa == hostView) {
                hostView = null;
                return true;
            }
            return false;
        }

        public virtual bool RemoveViewOnClose {
            get {
                return false;
            }
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }

        protected virtual void Dispose(bool aa) { }

        /// <summary>
        /// Recognized only by reference comparison, so only this exact object marks a failed
        /// creation, not an equal string.
        /// </summary>
        internal static object HostViewNotFound = "__HOST_VIEW_NOT_FOUND__";
    }
}

namespace App.ResourceLogs {
    internal abstract class EnumSelectorBase<T0> : System.IDisposable {
        private global::Commands.ProjectController controller;
        /// <summary>
        /// Not assigned in this class, so a derived class must fill it before any lookup, open or
        /// close runs.
        /// </summary>
        protected System.Collections.Generic.List<IViewDescriptor> views;

        [System.Runtime.CompilerServices.SpecialName]
        protected global::Commands.ProjectController GetViewContainer() {
            return controller;
        }

        // The name the view registries call for the controller.
        protected global::Commands.ProjectController B() => GetViewContainer();

        public EnumSelectorBase(global::Commands.ProjectController aa) {
            controller = aa;
        }

        public object OpenView(T0 aa, global::Commands.IWorkbenchServices ab, string ac) {
            return this.OpenViewCloseIfClosed(aa, ab, ac, false);
        }

        /// <summary>
        /// Uses the first descriptor whose ViewType equals ToInt(aa). When ad is true and creation
        /// produced only the sentinel, the descriptor is closed and null is returned. A newly
        /// created view is renamed with ac. An already open view is returned as it is, without
        /// renaming.
        /// </summary>
        public object OpenViewCloseIfClosed(T0 aa, global::Commands.IWorkbenchServices ab, string ac, bool ad) {
            EnumSelectorBase<T0>.ViewTypeMatcher ae = new EnumSelectorBase<T0>.ViewTypeMatcher();
            ae.owner = this;
            ae.viewType = aa;
            IViewDescriptor af = views.Find(new System.Predicate<IViewDescriptor>(ae.Matches));
            if (af != null) {
                object ag = af.CreateViewIfNeeded(ab);
                if (ag != null) {
                    if (ag == App.Caching.ViewDescriptorBase.HostViewNotFound & ad) {
                        af.CloseView(ab);
                        ag = null;
                    }
                    else {
                        af.UpdateName(ab, ac);
                    }
                }
                if (ag != null) {
                    return ag;
                }
                // Reached when the view already existed, or after the sentinel close, where
                // HostView is now null.
                return af.HostView;
            }
            return null;
        }

        /// <summary>
        /// A host view with no descriptor is still shown directly in the primary container.
        /// </summary>
        public void ShowViewOf(object aa, global::Commands.IWorkbenchServices ab) {
            EnumSelectorBase<T0>.HostViewMatcher ac = new EnumSelectorBase<T0>.HostViewMatcher();
            ac.hostView = aa;
            IViewDescriptor ad = views.Find(new System.Predicate<IViewDescriptor>(ac.Matches));
            if (ad != null) {
                ad.ShowView(ab);
                return;
            }
            if (ab.PrimaryViewContainer != null) {
                ab.PrimaryViewContainer.ShowView(ac.hostView);
            }
        }

        public bool CloseAllViews(global::Commands.IWorkbenchServices aa, object ab) {
            bool ac = false;
            // Works on a snapshot so that changes to views made by the notifications or closes
            // don't break the loops. Every view is told it is closing before any is closed.
            System.Collections.Generic.List<IViewDescriptor> ad = new System.Collections.Generic.List<IViewDescriptor>((System.Collections.Generic.IEnumerable<IViewDescriptor>)views);
            foreach (IViewDescriptor ah in ad) {
                ((object)ah.ViewUI as App.ListViews.IClosingNotifier)?.NotifyClosing();
            }
            foreach (IViewDescriptor ag in ad) {
                // Checked before CloseView clears the host view. The result tells whether ab was
                // among the closed views.
                if (ag.HostView == ab) {
                    ac = true;
                }
                ag.CloseView(aa);
            }
            return ac;
        }

        public void UpdateViewNames(global::Commands.IWorkbenchServices aa, string ab) {
            EnumSelectorBase<T0>.ViewNameUpdater ac = new EnumSelectorBase<T0>.ViewNameUpdater();
            ac.context = aa;
            ac.title = ab;
            views.ForEach(new System.Action<IViewDescriptor>(ac.ApplyName));
        }

        /// <summary>
        /// Descriptors without a ViewUI are skipped.
        /// </summary>
        public void ForEachView(System.Action<App.ListViews.ISelectionProvider> aa) {
            EnumSelectorBase<T0>.ViewUiInvoker ab = new EnumSelectorBase<T0>.ViewUiInvoker();
            ab.action = aa;
            views.ForEach(new System.Action<IViewDescriptor>(ab.Invoke));
        }

        internal void ForEachView(System.Action<IViewDescriptor> aa) {
            views.ForEach(aa);
        }

        /// <summary>
        /// Matching is by reference, and a null argument matches the first descriptor that has no
        /// host view yet. HasView is false whenever the matching descriptor's ViewUI is null.
        /// </summary>
        public App.ListViews.ISelectionProvider FindViewUI(object aa) {
            foreach (IViewDescriptor ac in views) {
                if (ac.HostView == aa) {
                    return ac.ViewUI;
                }
            }
            return null;
        }

        public bool HasView(object aa) {
            return this.FindViewUI(aa) != null;
        }

        /// <summary>
        /// Only the first descriptor that claims the view is considered. The removal is followed at
        /// once by the return, so the enumerator is never advanced over the changed list.
        /// </summary>
        public bool TryCloseView(object aa) {
            foreach (IViewDescriptor ac in views) {
                if (ac.CheckCloseView(aa)) {
                    if (ac.RemoveViewOnClose) {
                        views.Remove(ac);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null both when no descriptor has this kind and when the matching one has not
        /// created its view yet.
        /// </summary>
        public object FindViewByType(T0 aa) {
            int ab = ToInt(aa);
            for (int ac = 0; ac < views.Count; ac++) {
                IViewDescriptor ad = views[ac];
                if (ad.ViewType == ab) {
                    return ad.HostView;
                }
            }
            return null;
        }

        public T0 GetViewType(object aa) {
            foreach (IViewDescriptor ac in views) {
                if (ac.HostView == aa) {
                    return ToVal(ac.ViewType);
                }
            }
            // A view owned by no descriptor maps to NoneType.
            return NoneType;
        }

        // The lookups above under the other names callers use.
        public object A(T0 aa) => FindViewByType(aa);

        /// <summary>
        /// Same lookup as FindViewByType.
        /// </summary>
        public object GetViewKey(T0 aa) => FindViewByType(aa);

        public object GetView(T0 aa) => FindViewByType(aa);

        public bool a(object aa) => HasView(aa);

        public T0 b(object aa) => GetViewType(aa);

        public void A(object aa, global::Commands.IWorkbenchServices ab) => ShowViewOf(aa, ab);

        public object A(T0 aa, global::Commands.IWorkbenchServices ab, string ac) => OpenView(aa, ab, ac);

        public object A(T0 aa, global::Commands.IWorkbenchServices ab, string ac, bool ad) => OpenViewCloseIfClosed(aa, ab, ac, ad);

        public bool A(global::Commands.IWorkbenchServices aa, object ab) => CloseAllViews(aa, ab);

        public void A(System.Action<App.ListViews.ISelectionProvider> aa) => ForEachView(aa);

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }

        /// <summary>
        /// Only when called from Dispose(): each ViewUI that implements IDisposable is disposed,
        /// then the list is emptied, so later lookups find nothing.
        /// </summary>
        protected virtual void Dispose(bool aa) {
            if (aa) {
                foreach (IViewDescriptor ad in views) {
                    System.IDisposable ac = (object)ad.ViewUI as System.IDisposable;
                    if (ac != null) {
                        ac.Dispose();
                    }
                }
                views.Clear();
            }
        }

        /// <summary>
        /// ToInt and ToVal convert between the typed view kind and the integer stored in ViewType;
        /// every lookup by kind goes through ToInt.
        /// </summary>
        protected abstract int ToInt(T0 p0);

        protected abstract T0 ToVal(int p0);

        protected abstract T0 NoneType {
            get;
        }

        protected abstract global::Commands.ViewContainerLayout ItemType {
            get;
        }

        /// <summary>
        /// Carries the services and title into ForEach, applying the same title to every
        /// descriptor.
        /// </summary>
        private sealed class ViewNameUpdater {
            public global::Commands.IWorkbenchServices context;
            public string title;

            public ViewNameUpdater() { }

            internal void ApplyName(IViewDescriptor aa) {
                // A window with a name of its own (an object's dashboard) keeps it.
                if (aa is global::AgentModel.ExperimentViewItem item) {
                    item.UpdateNameWithParent(context, title);
                }
                else {
                    aa.UpdateName(context, title);
                }
            }
        }

        private sealed class ViewUiInvoker {
            public System.Action<App.ListViews.ISelectionProvider> action;

            public ViewUiInvoker() { }

            internal void Invoke(IViewDescriptor aa) {
                if (aa.ViewUI != null) {
                    action.Invoke(aa.ViewUI);
                }
            }
        }

        private sealed class ViewTypeMatcher {
            public EnumSelectorBase<T0> owner;
            public T0 viewType;

            public ViewTypeMatcher() { }

            /// <summary>
            /// ToInt(viewType) is recomputed for each descriptor that Find checks.
            /// </summary>
            internal bool Matches(IViewDescriptor aa) {
                return aa.ViewType == owner.ToInt(viewType);
            }
        }

        private sealed class HostViewMatcher {
            public object hostView;

            public HostViewMatcher() { }

            internal bool Matches(IViewDescriptor aa) {
                // Reference equality, so a different but equal object doesn't match.
                return aa.HostView == hostView;
            }
        }
    }
}
