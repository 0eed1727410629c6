using AgentModel;
using App.Drawing;
using App.ListViews;
using App.ResourceLogs;
using App.Support2;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Represents the set of project items that are path decorators of the project.
    /// </summary>
    internal class PathDecoratorsPane : ItemPaneBase
    {
        /// <summary>
        /// Constructor for the set of project items that are PathDecorators.
        /// </summary>
        public PathDecoratorsPane(ItemViewBase owner, ProjectController projectController, FreeSpaceSteeringModel model)
            : base(owner)
        {
            // The list is built from the given model, which the registry takes from the project's
            // current Document.
            this.pathDecoratorsView = new PathDecoratorsView(projectController, model);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public PathDecoratorsView PathDecorators
        {
            get { return this.pathDecoratorsView; }
        }

        /// <summary>
        /// Ask the view factory to create the view for this item set.
        /// </summary>
        protected override object CreateViewUsing(IViewFactory viewFactory)
        {
            var view = viewFactory.CreatePathDecoratorsView(this.pathDecoratorsView);
            // If the view doesn't implement IItemSelector, null is passed.
            this.pathDecoratorsView.A(view as IItemSelector<Dorvetec.IItemDescriptor>);
            return view;
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.jN(); }
        }


        public override int ViewType
        {
            // 7 is the last number in the sequence of pane view numbers.
            get { return 7; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public override ISelectionProvider ViewUI
        {
            get { return this.pathDecoratorsView; }
        }

        protected override void Dispose(bool disposing)
        {
            // The view is nulled after disposal, so a second Dispose doesn't dispose it twice.
            if (disposing && this.pathDecoratorsView != null)
            {
                this.pathDecoratorsView.Dispose();
                this.pathDecoratorsView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        private PathDecoratorsView pathDecoratorsView;
    }
}
