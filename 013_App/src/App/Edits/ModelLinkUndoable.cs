/*
 * Undoable edit that adds a material to a steering model's skybox material set and applies it as
 * the skybox of the run's primary context. The constructor records the skybox in use beforehand,
 * so Undo can restore it before removing the material from the set. When no run is given, the
 * owner is null and only the set is changed.
 */
using App.Drawing;
using App.Support2;
using App.Tokens;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Displays;

namespace App.Edits
{
    internal class ModelLinkUndoable : IUndoableAction
    {
        private readonly MaterialBase _linkedElement;
        private readonly MaterialBase _previousElement;
        private readonly FreeSpaceSteeringModel _container;
        private readonly ObjectView _modelOwner;

        public MaterialBase GetLinkedElement()
        {
            return _linkedElement;
        }

        public MaterialBase PreviousElement => _previousElement;

        public FreeSpaceSteeringModel GetLinkedElementContainer()
        {
            return _container;
        }

        public ObjectView ModelOwner => _modelOwner;

        public ModelLinkUndoable(MaterialBase element, FreeSpaceSteeringModel container, ExperimentRunner model)
        {
            _linkedElement = element;
            _container = container;
            // The run's primary context is cast through object to ObjectView; a null run leaves
            // the owner null.
            _modelOwner = (ObjectView)(object)model?.GetFacilityModel().GetPrimaryContext();
            // Captured at construction, so it holds the skybox in use before Do runs.
            _previousElement = ModelOwner?.GetSkyBoxSetting().GetValue();
        }

        public void Do()
        {
            GetLinkedElementContainer().SkyBoxMaterialSet.Add(GetLinkedElement());
            if (ModelOwner != null)
            {
                ModelOwner.GetSkyBoxSetting().SetValue(GetLinkedElement());
            }
        }

        public void Undo()
        {
            // Undo restores the previous skybox, even when there was none, and then removes the
            // material.
            if (ModelOwner != null)
            {
                ModelOwner.GetSkyBoxSetting().SetValue(PreviousElement);
            }
            GetLinkedElementContainer().SkyBoxMaterialSet.Remove(GetLinkedElement());
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.AddAndApplySkybox(), GetLinkedElement().Name);
        }
    }
}
