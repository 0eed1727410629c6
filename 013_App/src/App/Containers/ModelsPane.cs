using AddInRegistry;
using AgentModel;
using App.ListViews;
using App.Support2;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Represents the set of project items that are models of the project.
    /// </summary>
    internal class ModelsPane : ItemPaneBase
    {
        /// <summary>
        /// Constructor for a set of project items that are models.
        /// </summary>
        public ModelsPane(ItemViewBase owner, ProjectController projectController, AddInDataSource dataSource)
            : base(owner)
        {
            // The list view is created up front, so the Models property is available before any UI
            // view is built.
            this.modelsView = new ModelListView(projectController, dataSource);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public ModelListView Models
        {
            get { return this.modelsView; }
        }

        /// <summary>
        /// Ask the view factory to create the view for this item set.
        /// </summary>
        protected override object CreateViewUsing(IViewFactory viewFactory)
        {
            // The factory builds the UI around the list view, which is then given the view as its
            // item selector. If the view doesn't implement IItemSelector, null is passed.
            var view = viewFactory.CreateModelsView(this.modelsView);
            this.modelsView.A(view as IItemSelector<Dorvetec.IItemDescriptor>);
            return view;
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.ModelsViewTitle(); }
        }

        public override int ViewType
        {
            // 2 follows OverviewView's 1; the panes use 2 to 7 in the order the registry adds
            // them.
            get { return 2; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public override ISelectionProvider ViewUI
        {
            get { return this.modelsView; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        private ModelListView modelsView;
    }
}
