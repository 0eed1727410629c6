using AgentModel;
using App.Commands.Tables;
using App.Drawing;
using App.ListViews;
using App.Support2;
using Commands;

namespace App.Containers
{
    /// <summary>
    /// Represents the set of project items that are textures of the project.
    /// </summary>
    internal class TexturesPane : ItemPaneBase
    {
        /// <summary>
        /// Constructor for a set of project items that are textures.
        /// </summary>
        public TexturesPane(ItemViewBase owner, ProjectController projectController, FreeSpaceSteeringModel model)
            : base(owner)
        {
            // The list is built from the given model, which the registry takes from the project's
            // current Document.
            this.texturesView = new TextureMaterialView(projectController, model);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public TextureMaterialView Textures
        {
            get { return this.texturesView; }
        }

        /// <summary>
        /// Ask the view factory to create the view for this item set.
        /// </summary>
        protected override object CreateViewUsing(IViewFactory viewFactory)
        {
            var view = viewFactory.CreateTexturesView(this.texturesView);
            // If the view doesn't implement IItemSelector, null is passed.
            this.texturesView.A(view as IItemSelector<Dorvetec.IItemDescriptor>);
            return view;
        }

        /// <summary>
        /// The format string for presenting the view title to the user.
        /// </summary>
        protected override string ViewTitleFormat
        {
            get { return LocalizedStrings.TexturesViewTitle(); }
        }


        public override int ViewType
        {
            // 5 continues the sequence of view numbers used by the panes.
            get { return 5; }
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        public override ISelectionProvider ViewUI
        {
            get { return this.texturesView; }
        }

        protected override void Dispose(bool disposing)
        {
            // The view is nulled after disposal, so a second Dispose doesn't dispose it twice.
            if (disposing && this.texturesView != null)
            {
                this.texturesView.Dispose();
                this.texturesView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The ViewUI Adapter created for this item set.
        /// </summary>
        private TextureMaterialView texturesView;
    }
}
