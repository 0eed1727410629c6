using App.Drawing;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.ListViews
{
    /// <summary>
    /// Sky boxes list built on MaterialsView over the model's sky box material set, as the
    /// textures list is over its material set. Only the description, the XML state name, the
    /// action labels and the delete command differ.
    /// </summary>
    internal class SkyBoxCollection : MaterialsView
    {
        public SkyBoxCollection(ProjectController controller, FreeSpaceSteeringModel model) : base(controller, model, model.SkyBoxMaterialSet)
        {
        }

        public override string Description => LocalizedStrings.SkyBoxesViewDescription;

        /// <summary>
        /// This element name identifies the view's saved state in XML, so renaming it affects
        /// layouts that were already saved.
        /// </summary>
        protected override string XmlViewStateElementName => "SkyBoxes";

        protected override string AddMaterialActionStr => LocalizedStrings.AddSkyBox();

        protected override string RemoveMaterialActionStr => LocalizedStrings.RemoveSkyBox();

        public override DorvetecCommand DeleteCommand => DorvetecCommand.DeleteSelectedSkyBox;
    }
}
