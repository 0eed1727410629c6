using AgentModel;
using App.Drawing;
using App.ListViews;
using App.Support2;
using App.ViewStates;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Represents the set of project items that are symbols of the project.
    /// </summary>
    internal class SymbolsPane : ItemPaneBase
    {
        /// <summary>
        /// Constructor for the set of project items that are symbols.
        /// </summary>
        public SymbolsPane(ItemViewBase owner, ProjectController projectController, FreeSpaceSteeringModel model)
            : base(owner)
        {
            // The list is built from the given model, which the registry takes from the project's
            // current Document.
            this.symbolsView = new SymbolListView(projectController, model);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public SymbolListView Symbols
        {
            get { return this.symbolsView; }
        }

        /// <summary>
        /// Ask the view factory to create the view for this item set.
        /// </summary>
        protected override object CreateViewUsing(IViewFactory viewFactory)
        {
            var view = viewFactory.CreateSymbolsView(this.symbolsView);
            // If the view doesn't implement IItemSelector, null is passed.
            this.symbolsView.A(view as IItemSelector<Dorvetec.IItemDescriptor>);
            return view;
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.SymbolsViewTitle(); }
        }


        /// <summary>
        /// The unique number of this project item.
        /// </summary>
        public override int ViewType
        {
            // 4 continues the sequence of view numbers used by the panes.
            get { return 4; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public override ISelectionProvider ViewUI
        {
            get { return this.symbolsView; }
        }

        protected override void Dispose(bool disposing)
        {
            // The view is nulled after disposal, so a second Dispose doesn't dispose it twice.
            if (disposing && this.symbolsView != null)
            {
                this.symbolsView.Dispose();
                this.symbolsView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        private SymbolListView symbolsView;
    }
}
