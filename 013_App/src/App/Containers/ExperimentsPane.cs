using AddInRegistry;
using AgentModel;
using App.ListViews;
using App.Support2;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Represents the set of project items that are experiments of the project.
    /// </summary>
    internal class ExperimentsPane : ItemPaneBase
    {
        /// <summary>
        /// Constructor for a set of project items that are experiments.
        /// </summary>
        public ExperimentsPane(ItemViewBase owner, ProjectController projectController, AddInDataSource dataSource)
            : base(owner)
        {
            // Created up front, so the Experiments property is available before any UI view is
            // built.
            this.experimentsView = new ExperimentsView(projectController, dataSource);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public ExperimentsView Experiments
        {
            get { return this.experimentsView; }
        }

        /// <summary>
        /// Ask the view factory to create the view for this item set.
        /// </summary>
        protected override object CreateViewUsing(IViewFactory viewFactory)
        {
            var view = viewFactory.CreateExperimentsView(this.experimentsView);
            // If the view doesn't implement IItemSelector, null is passed.
            this.experimentsView.A(view as IItemSelector<Dorvetec.IItemDescriptor>);
            return view;
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.ExperimentsViewTitle(); }
        }


        public override int ViewType
        {
            // 3 continues the sequence of view numbers used by the panes.
            get { return 3; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public override ISelectionProvider ViewUI
        {
            get { return this.experimentsView; }
        }

        protected override void Dispose(bool disposing)
        {
            // The view is nulled after disposal, so a second Dispose doesn't dispose it twice.
            if (disposing && this.experimentsView != null)
            {
                this.experimentsView.Dispose();
                this.experimentsView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        private ExperimentsView experimentsView;
    }
}
