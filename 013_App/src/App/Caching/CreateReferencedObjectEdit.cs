using AddInRegistry;
using App.Model;
using App.Support2;
using Commands;
using PropertyGrid;

namespace App.Caching
{
    /// <summary>
    /// The grid's "create new" entry, as an undoable action: the row's creator makes the object
    /// under the name given and the row's property is set to the name the object got. Undo puts
    /// the property's old value back and takes the object out again, keeping it, so a redo restores
    /// that same object rather than making another.
    /// </summary>
    internal class CreateReferencedObjectEdit : IUndoableAction
    {
        private readonly IObjectCreator creator;

        private readonly PropertyGridController controller;

        private readonly IGridObject gridObject;

        private readonly PropertyGridItem item;

        private readonly IGridProperty property;

        private readonly string name;

        private object oldValue;

        private string createdName;

        private object removedObject;

        private bool done;

        public CreateReferencedObjectEdit(IObjectCreator creator, PropertyGridController controller, ExperimentRunner run, IGridObject gridObject, PropertyGridContext context, PropertyGridItem item, string name, bool readOnly)
        {
            this.creator = creator;
            this.controller = controller;
            this.gridObject = gridObject;
            this.item = item;
            this.property = item.GetGridProperty();
            this.name = name;
        }

        public void Do()
        {
            if (!this.done)
            {
                this.oldValue = this.property.GetProperty();
                this.createdName = this.creator.CreateObjectForProperty(this.name);
                this.done = true;
            }
            else
            {
                this.createdName = this.creator.RestoreObjectForProperty(this.name, this.removedObject);
            }
            this.property.SetProperty(this.createdName);
            this.controller.Refresh();
        }

        public void Undo()
        {
            this.property.SetProperty(this.oldValue);
            this.removedObject = this.creator.RemoveObjectForProperty(this.createdName);
            this.controller.Refresh();
        }

        public override string ToString()
        {
            string newText = this.createdName ?? this.name ?? LocalizedStrings.NoValueText();
            return string.Format(LocalizedStrings.ChangePropertyValueTo(), this.item.DisplayName, this.gridObject.GetGridObjectInstanceName(), newText);
        }
    }
}
