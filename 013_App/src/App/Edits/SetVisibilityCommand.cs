/*
 * Makes an object visible in a view as an undoable step. Undo hides the object, whatever its
 * visibility was before Do.
 */
using App.Facility;
using App.Support2;
using App.Tokens;
using Commands;

namespace App.Edits
{
    internal class SetVisibilityCommand : IUndoableAction
    {
        private ObjectView view;
        private AttachedObjectType item;
        private bool addedInstance;

        public SetVisibilityCommand(ObjectView view, AttachedObjectType item, bool addedInstance)
        {
            this.view = view;
            this.item = item;
            this.addedInstance = addedInstance;
        }

        public void Do()
        {
            view.SetObjectVisible(item, true);
        }

        public void Undo()
        {
            view.SetObjectVisible(item, false);
        }

        public override string ToString()
        {
            // addedInstance only chooses the description: a new-instance message naming the
            // definition, object and host view, or a default-entity visibility message naming the
            // instance.
            if (addedInstance)
                return string.Format(LocalizedStrings.AddObjectInstance(), (object)item.definition.Name, (object)item.Name, (object)view.GetHostView().Name);
            return string.Format(LocalizedStrings.MakeDefaultEntityVisible(), (object)item.InstanceName);
        }
    }
}
