using App.Memory;
using App.Model;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using PropertyGrid;
using System;
using System.ComponentModel;
using App.Support2;

namespace App.ListViews
{
    /// <summary>
    /// Presents the project's validation error list and raises a passive notification when entries
    /// change.
    /// </summary>
    internal class PropertyListPresenter
    {
        // project parent
        private ProjectController parent;

        // owning project
        private ExperimentRunner project;

        // ListView Controller
        private IListSelectionNotifier listener;

        public PropertyListPresenter(ProjectController parent, ExperimentRunner project)
        {
            this.parent = parent;

            this.project = project;

            // The handler stays subscribed for the presenter's lifetime; no unsubscribe is shown.
            this.project.GetValidationErrors().GetEntries().ListChanged += this.OnListChanged;

        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            var changeType = e.ListChangedType;

            switch (changeType)
            {
                case ListChangedType.Reset:
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                    // Only resets, adds and deletes refresh; in-place item changes are ignored.
                    parent.UpdateErrorView();

                    // The warning is not skipped, so it appears from this handler whenever
                    // errors exist.
                    this.ShowPassiveNotification(false);

                    return;
            }
        }

        #region Parameter Properties

        /// <summary>
        /// Gets the project's list of view items.
        /// </summary>
        public BindingList<ErrorListEntry> Properties()
        {
            return project.GetValidationErrors().GetEntries();
        }

        /// <summary>
        /// Gets the list caption.
        /// </summary>
        public string Caption()
        {
            return string.Format(LocalizedStrings.ErrorWindowTitle_WithCount(), this.Properties().Count);
        }

        #region Plain Active Members

        /// <summary>
        /// Gets a value indicating whether the list has contents.
        /// </summary>
        public bool HasProperties()
        {
            return this.Properties().Count > 0;
        }

        /// <summary>
        /// Gets the view root.
        /// </summary>
        public string Name()
        {
            return project?.Name;
        }
        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Assign the list view listener.
        /// </summary>
        /// <param name="listView">the text list view to assign to this controller.</param>
        public void SetListener(IListSelectionNotifier listView)
        {
            this.listener = listView;
        }

        /// <summary>
        /// Handle the list selected index changed event.
        /// </summary>
        public void NotifyItemSelected(int selectedIndex)
        {
            if (this.listener != null)
            {
                this.listener.NotifyListItemSelected(selectedIndex);
            }
        }

        /// <summary>
        /// Respond to list item mouse double click.
        /// </summary>
        public void SelectProperty(int index)
        {
            // Does nothing unless the engine check passes.
            if (!this.parent.GetEngine().af())
            {
                return;
            }

            // The index is not range checked; an out-of-range index throws.
            ErrorListEntry item = this.Properties()[index];

            var makeProject = item.GetGridObject();

            // Errors on the facility's parent element open the project itself in the grid.
            if (makeProject == project.GetFacilityModel().ParentElement)
            {
                this.parent.SetCurrentObject((IGridObject)project, (PropertyGridContext)null, item.PropertyName);
            }
            else if (!this.parent.ActivateViewElement(project, makeProject, item.PropertyName))
            {
                // Falls back to grid selection when no view can show the object.
                this.parent.SetCurrentObject(makeProject, (PropertyGridContext)project.GetFacilityModel(), item.PropertyName);
            }
        }

        /// <summary>
        /// Send a warning if this property is incomplete.
        /// </summary>
        /// <param name="okToSkipWarning">Whether this is okay to skip.</param>
        public void ShowPassiveNotification(bool okToSkipWarning)
        {
            string warning = null;

            if ((this.HasProperties() == true) && (okToSkipWarning == false))
            {
                warning = LocalizedStrings.Lo();
            }

            // A null warning is still sent, which presumably clears an earlier notification for
            // this owner.
            this.parent.GetHostWindow()?.StaticViewContainer?.DoPassiveNotification(this,
                warning,
                false,
                NotificationKind.Option3,
                this.ActivateErrorView,
                true);
        }

        private void ActivateErrorView(object state)
        {
            // Activate Errors and Warnings View.
            this.parent.GetHostWindow().StaticViewContainer.ActivateErrorView();
        }

        #endregion
    }
}
