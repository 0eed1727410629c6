/*
 * Specializes the materials view for textures: it hands the model's MaterialSet to the base view
 * and supplies the texture wording, the name of the XML view-state element and the delete command.
 */
using App.Drawing;
using App.ListViews;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands.Tables
{
    internal class TextureMaterialView : MaterialsView
    {
        public TextureMaterialView(ProjectController controller, FreeSpaceSteeringModel model) : base(controller, model, model.MaterialSet)
        {
        }

        public override string Description => LocalizedStrings.TexturesViewDescription();

        protected override string XmlViewStateElementName => "Textures";

        protected override string AddMaterialActionStr => LocalizedStrings.AddTexture();

        protected override string RemoveMaterialActionStr => LocalizedStrings.RemoveTexture();

        public override DorvetecCommand DeleteCommand => DorvetecCommand.DeleteSelectedTexture;
    }
}
