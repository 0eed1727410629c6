using System.ComponentModel;
using App.Commands;
using App.Drawing;
using App.Model2;
using Commands;
using Displays;
using Dorvetec.Subdermal;
using Presentation;

namespace App.ListViews
{
    /// <summary>
    /// A list view over one of the model's material sets (its textures or its sky boxes). The list
    /// follows the set's inserts and removals; removing the selected material is undoable. The
    /// derived views give the description, the XML state name, the action labels and the delete
    /// command.
    /// </summary>
    internal abstract class MaterialsView : ListViewBase<Dorvetec.IItemDescriptor>
    {
        public readonly BindingList<MaterialBase> MaterialItems;
        private readonly NamedItemList materials;

        protected override IBindingList ListViewItemsCore
        {
            get { return MaterialItems; }
        }

        protected MaterialsView(ProjectController controller, FreeSpaceSteeringModel model, NamedItemList materials) : base(controller)
        {
            this.materials = materials;
            MaterialItems = new BindingList<MaterialBase>();
            for (int i = 0; i < materials.Number; i++)
                MaterialItems.Add(materials.GetAt(i));
            materials.Inserted += OnInserted;
            materials.Removed += OnRemoved;
        }

        /// <summary>The name of the action that adds a material, as undo shows it.</summary>
        protected abstract string AddMaterialActionStr { get; }

        /// <summary>The name of the action that removes a material, as undo shows it.</summary>
        protected abstract string RemoveMaterialActionStr { get; }

        /// <summary>The command that deletes the selected material of this view.</summary>
        public abstract DorvetecCommand DeleteCommand { get; }

        /// <summary>
        /// Removes the selected material from the set as one undoable action. Nothing happens
        /// when nothing is selected or the selection is not a material.
        /// </summary>
        public void K()
        {
            MaterialBase material = GetSelectedItem()?.Item as MaterialBase;
            if (material != null)
            {
                GetController().GetProjectContext().UndoManager.Execute(new RemoveMaterialCommand(materials, material, RemoveMaterialActionStr));
            }
        }

        private void OnInserted(object sender, IndexValueEventArgs<MaterialBase> e)
        {
            // An index of -1 means append rather than insert at a position.
            if (e.GetIndex() == -1)
            {
                MaterialItems.Add(e.GetValue());
                return;
            }
            MaterialItems.Insert(e.GetIndex(), e.GetValue());
        }

        private void OnRemoved(object sender, ValueEventArgs<MaterialBase> e)
        {
            MaterialItems.Remove(e.GetValue());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                materials.Inserted -= OnInserted;
                materials.Removed -= OnRemoved;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The location is captured on removal so Undo puts the material back at its old position.
        /// </summary>
        private class RemoveMaterialCommand : IUndoableAction
        {
            private readonly NamedItemList materials;
            private readonly MaterialBase material;
            private readonly string actionName;
            private ItemLocation<MaterialBase> location;

            public RemoveMaterialCommand(NamedItemList materials, MaterialBase material, string actionName)
            {
                this.materials = materials;
                this.material = material;
                this.actionName = actionName;
            }

            public void Do()
            {
                location = materials.Remove(material);
            }

            public void Undo()
            {
                materials.Restore(location);
            }

            public override string ToString()
            {
                return actionName;
            }
        }
    }
}
