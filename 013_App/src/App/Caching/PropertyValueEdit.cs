using AddInRegistry;
using App.Model;
using App.Support2;
using Commands;
using PropertyGrid;

namespace App.Caching
{
    /// <summary>
    /// A value typed into the property grid, as an undoable action: the row's property takes the
    /// new value, and undo gives it back the value it had before the first Do. The grid is drawn
    /// again after each. A credential's values are not named in the action's text.
    /// </summary>
    internal class PropertyValueEdit : IUndoableAction
    {
        private readonly PropertyGridController controller;

        private readonly IGridObject gridObject;

        private readonly PropertyGridItem item;

        private readonly IGridProperty property;

        private object newValue;

        private readonly bool isCredential;

        private object oldValue;

        private bool done;

        public PropertyValueEdit(PropertyGridController controller, ExperimentRunner run, IGridObject gridObject, PropertyGridContext context, PropertyGridItem item, object newValue, bool readOnly, bool isCredential)
        {
            this.controller = controller;
            this.gridObject = gridObject;
            this.item = item;
            this.property = item.GetGridProperty();
            this.newValue = newValue;
            this.isCredential = isCredential;
        }

        /// <summary>Sets the value Do gives the property, for an edit made before that value exists.</summary>
        public void SetNewValue(object value)
        {
            this.newValue = value;
        }

        public void Do()
        {
            // The old value is read once, before the first change; a redo sets the same new value.
            if (!this.done)
            {
                this.oldValue = this.property.GetProperty();
                this.done = true;
            }
            this.property.SetProperty(this.newValue);
            this.controller.Refresh();
        }

        public void Undo()
        {
            this.property.SetProperty(this.oldValue);
            this.controller.Refresh();
        }

        public override string ToString()
        {
            string objectName = this.gridObject.GetGridObjectInstanceName();
            if (this.isCredential)
            {
                return string.Format(LocalizedStrings.ChangePropertyCredentialValue(), this.item.DisplayName, objectName);
            }
            string oldText = this.oldValue != null ? this.oldValue.ToString() : LocalizedStrings.NoValueText();
            string newText = this.newValue != null ? this.newValue.ToString() : LocalizedStrings.NoValueText();
            return string.Format(LocalizedStrings.ChangePropertyValueFromTo(), this.item.DisplayName, objectName, oldText, newText);
        }
    }
}
