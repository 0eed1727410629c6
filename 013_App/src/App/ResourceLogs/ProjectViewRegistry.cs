using System.Collections.Generic;
using App.Caching;
using App.Commands.Tables;
using App.Containers;
using App.ListViews;
using App.ViewStates;
using App.Views2;
using Commands;

namespace App.ResourceLogs
{
    /// <summary>
    /// Represents the set of project item sets for the project.
    /// </summary>
    internal class ProjectViewRegistry : EnumSelectorBase<Dorvetec.DorvetecEnums.ProjectViewType>
    {
        /// <summary>
        /// Constructor for the set of project item sets.
        /// </summary>
        public ProjectViewRegistry(ProjectController projectController)
            : base(projectController)
        {
            // The overview is always first in ckP; each pane after it is added only when its check
            // passes.
            OverviewView overview = new OverviewView();
            this.ckP = new List<IViewDescriptor>();
            this.ckP.Add(overview);
            // When a check fails, the matching field (Models, Experiments and so on) stays null,
            // so callers must test it before use.
            if (B().b().aJ())
            {
                // The pane takes projectController.GetProjectContext().Document, so the project
                // context must exist before this registry is built.
                var modelsPane = new ModelsPane(overview, projectController, projectController.GetProjectContext().Document);
                this.Models = modelsPane.Models;
                this.ckP.Add(modelsPane);
            }

            if (B().b().aj())
            {
                var experimentsPane = new ExperimentsPane(overview, projectController, projectController.GetProjectContext().Document);
                this.Experiments = experimentsPane.Experiments;
                this.ckP.Add(experimentsPane);
            }

            if (B().b().aK())
            {
                var symbolsPane = new SymbolsPane(overview, projectController, projectController.GetProjectContext().Document);
                this.Symbols = symbolsPane.Symbols;
                this.ckP.Add(symbolsPane);
            }

            if (B().b().ak())
            {
                var texturesPane = new TexturesPane(overview, projectController, projectController.GetProjectContext().Document);
                this.Textures = texturesPane.Textures;
                this.ckP.Add(texturesPane);
            }

            if (B().b().aL())
            {
                var skyBoxesPane = new SkyBoxesPane(overview, projectController, projectController.GetProjectContext().Document);
                this.SkyBoxes = skyBoxesPane.SkyBoxes;
                this.ckP.Add(skyBoxesPane);
            }

            if (B().b().al())
            {
                var pathDecoratorsPane = new PathDecoratorsPane(overview, projectController, projectController.GetProjectContext().Document);
                this.PathDecorators = pathDecoratorsPane.PathDecorators;
                this.ckP.Add(pathDecoratorsPane);
            }

            // Tree is always created, whichever panes were added.
            this.Tree = new ProjectScriptBinder(projectController);
        }

        /// <summary>
        /// Converts the val to an associated int.
        /// </summary>
        protected override int ToInt(Dorvetec.DorvetecEnums.ProjectViewType value)
        {
            return (int)value;
        }

        /// <summary>
        /// Converts the given id to an associated val.
        /// </summary>
        protected override Dorvetec.DorvetecEnums.ProjectViewType ToVal(int id)
        {
            // There is no range check, so an id outside the enum converts to an undefined value.
            return (Dorvetec.DorvetecEnums.ProjectViewType)id;
        }

        /// <summary>
        /// Represents no val.
        /// </summary>
        protected override Dorvetec.DorvetecEnums.ProjectViewType NoneType
        {
            // Zero stands for no selection, so no real view type may use it.
            get { return (Dorvetec.DorvetecEnums.ProjectViewType)0; }
        }

        /// <summary>
        /// The type of "item" of this set as known to IItemDescriptor.
        /// </summary>
        protected override ViewContainerLayout ItemType
        {
            get { return ViewContainerLayout.Option3; }
        }

        /// <summary>
        /// The ProjectItemAdapter for project models.
        /// </summary>
        public readonly ModelListView Models;

        /// <summary>
        /// The ProjectItemAdapter for project experiments.
        /// </summary>
        public readonly ExperimentsView Experiments;

        /// <summary>
        /// The ProjectItemAdapter for project symbols.
        /// </summary>
        public readonly SymbolListView Symbols;

        /// <summary>
        /// The ProjectItemAdapter for project textures.
        /// </summary>
        public readonly TextureMaterialView Textures;

        /// <summary>
        /// The ProjectItemAdapter for project skyboxes.
        /// </summary>
        public readonly SkyBoxCollection SkyBoxes;

        /// <summary>
        /// The ProjectItemAdapter for project path decorators.
        /// </summary>
        public readonly PathDecoratorsView PathDecorators;

        /// <summary>
        /// The ProjectItemAdapter for the project file itself.
        /// </summary>
        public readonly ProjectScriptBinder Tree;

        /// <summary>The pane views (the base's views), under their short name.</summary>
        private List<IViewDescriptor> ckP
        {
            get { return this.views; }
            set { this.views = value; }
        }

        // Short names callers use for the panes' adapters.
        public ModelListView cky => Models;

        public ExperimentsView ckZ => Experiments;

        public SymbolListView ckz => Symbols;

        public TextureMaterialView cLA => Textures;

        public SkyBoxCollection cLa => SkyBoxes;

        public PathDecoratorsView cLB => PathDecorators;

        public ProjectScriptBinder cLb => Tree;
    }
}
