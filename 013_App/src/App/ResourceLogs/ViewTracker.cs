using System;
using System.Collections.Generic;
using App.Model2;
using Commands;

namespace App.ResourceLogs
{
    internal class ViewTracker<TObject, TUI>
        where TObject : ILibraryItem
        where TUI : IObjectHolder<TObject>
    {
        private ProjectController controller;
        private IUiFactory<TObject, TUI> uiFactory;
        private IWorkbenchServices services;

        public ViewTracker(IUiFactory<TObject, TUI> objectUI, ProjectController hostApp, IWorkbenchServices attachTo)
        {
            this.uiFactory = objectUI;
            controller = hostApp;
            services = attachTo;
        }

        private Dictionary<TObject, ViewTracker<TObject, TUI>.TrackedView> trackedViews = new();

        /// <summary>
        /// Gets editor instance.
        /// </summary>
        /// 
        /// <value>
        /// The Editor that is being used to edit the currently attached object, or
        /// <see langword="null" />.
        /// </value>
        internal ViewTracker<TObject, TUI>.TrackedView ActiveEntry
        {
            get
            {
                foreach (ViewTracker<TObject, TUI>.TrackedView entry in trackedViews.Values)
                {
                    // This compares references, so only the entry whose host view is the
                    // controller's current view matches.
                    if (entry.hostView == controller.CurrentView())
                        return entry;
                }

                return null;
            }
        }

        /// <summary>
        /// Creates the host view for the given object if needed and shows it.
        /// </summary>
        /// <param name="obj"></param>
        internal void TrackObject(TObject obj)
        {
            ViewTracker<TObject, TUI>.TrackedView entry = null;
            // An object already tracked is only shown again. The UI, the editing setup and the
            // event hook are created once per object.
            if (!trackedViews.TryGetValue(obj, out entry))
            {
                entry = new ViewTracker<TObject, TUI>.TrackedView();
                trackedViews[obj] = entry;

                //Create the user control.
                entry.ui = uiFactory.CreateUIFor(obj);
                uiFactory.SetupEditingFor(obj, controller);

                //Hook up the changes to the object
                obj.PropertyChanged += OnPropertyChanged;

                //Create the host view
                if (services != null)
                {
                    // Without services, hostView stays null, and ShowView2 receives null.
                    entry.hostView = uiFactory.CreateHostView(services, entry.ui);
                    services.PrimaryViewContainer.SetViewTitle(entry.hostView, obj.Name);
                }
            }

            //Show this host view in the primary view.
            controller.ShowView2(entry.hostView);
        }

        /// <summary>
        /// Closes the host view of the given object and forgets it.
        /// </summary>
        /// <param name="obj"></param>
        internal void UntrackObject(TObject obj)
        {
            ViewTracker<TObject, TUI>.TrackedView entry = null;
            if (trackedViews.TryGetValue(obj, out entry))
            {
                // The user control is not disposed here. That happens only in UntrackView.
                controller.CloseView2(entry.hostView);
                trackedViews.Remove(obj);
            }
        }

        /// <summary>
        /// Forgets the object shown in the given host view and disposes its user control.
        /// </summary>
        /// <param name="view"></param>
        internal void UntrackView(object view)
        {
            // Removing during enumeration is allowed only because the loop breaks right after the
            // removal.
            foreach (KeyValuePair<TObject, ViewTracker<TObject, TUI>.TrackedView> pair in trackedViews)
            {
                if (pair.Value.hostView == view)
                {
                    //We need to cleanup the user control.
                    if (pair.Value.ui is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }

                    //Forget the host view
                    trackedViews.Remove(pair.Key);
                    break;
                }
            }
        }

        public class TrackedView
        {
            public TrackedView() { }
            public object hostView;
            public TUI ui;
        }

        /// <summary>
        /// Clears the reference to any objects that are linked with a view, but doesn't necessarily
        /// remove the actual view.
        /// </summary>
        internal void UntrackAll()
        {
            // A copy is enumerated in case closing a view leads back into UntrackView, which
            // changes the dictionary.
            foreach (ViewTracker<TObject, TUI>.TrackedView entry in new List<ViewTracker<TObject, TUI>.TrackedView>(trackedViews.Values))
            {
                controller.CloseView2(entry.hostView);
            }
            // PropertyChanged handlers stay attached to objects that were forgotten. For those
            // objects, the TryGetValue below simply fails.
            trackedViews.Clear();
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to Name updates the view title. Other property changes are ignored.
            if (e.PropertyName == "Name")
            {
                TObject obj = (TObject)sender;
                ViewTracker<TObject, TUI>.TrackedView entry = null;
                if (trackedViews.TryGetValue(obj, out entry) && services != null)
                {
                    services.PrimaryViewContainer.SetViewTitle(entry.hostView, obj.Name);
                }
            }
        }
    }
}
