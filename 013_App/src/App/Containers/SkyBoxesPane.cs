using AgentModel;
using App.Caching;
using App.Drawing;
using App.ListViews;
using App.Support2;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Represents the set of project items that are skyboxes of the project.
    /// </summary>
    internal class SkyBoxesPane : ItemPaneBase
    {
        /// <summary>
        /// Constructor for a set of project items that are skyboxes.
        /// </summary>
        public SkyBoxesPane(ItemViewBase owner, ProjectController projectController, FreeSpaceSteeringModel model)
            : base(owner)
        {
            // The collection is built from the given model, which the registry takes from the
            // project's current Document.
            this.skyBoxesView = new SkyBoxCollection(projectController, model);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public SkyBoxCollection SkyBoxes
        {
            get { return this.skyBoxesView; }
        }

        /// <summary>
        /// Ask the view factory to create the view for this item set.
        /// </summary>
        protected override object CreateViewUsing(IViewFactory viewFactory)
        {
            var view = viewFactory.CreateSkyBoxesView(this.skyBoxesView);
            // If the view doesn't implement IItemSelector, null is passed.
            this.skyBoxesView.A(view as IItemSelector<Dorvetec.IItemDescriptor>);
            return view;
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.SkyBoxesViewTitle; }
        }


        public override int ViewType
        {
            // 6 continues the sequence of view numbers used by the panes.
            get { return 6; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public override ISelectionProvider ViewUI
        {
            get { return this.skyBoxesView; }
        }

        protected override void Dispose(bool disposing)
        {
            // The collection is nulled after disposal, so a second Dispose doesn't dispose it
            // twice.
            if (disposing && this.skyBoxesView != null)
            {
                this.skyBoxesView.Dispose();
                this.skyBoxesView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        private SkyBoxCollection skyBoxesView;
    }
}
