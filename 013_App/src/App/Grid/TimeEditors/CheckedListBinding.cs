/*
 * Runs the bound command whenever an item of a DevExpress checked list raises ItemCheck. It first
 * sets the command's current value to that item's Value, found by the event's index.
 */
using DevExpress.XtraEditors.Controls;
using Commands;

namespace App.Grid.TimeEditors
{
    class CheckedListBinding : ControlAdapter
    {
        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            ((DevExpress.XtraEditors.CheckedListBoxControl)instance).ItemCheck += CheckListBoxControl_ItemCheck;
            base.InstanceAdded(instance, addInData);
        }

        private void CheckListBoxControl_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            CommandItem data = GetCommand(sender);
            var item = ((DevExpress.XtraEditors.CheckedListBoxControl)sender).Items[e.Index];
            data.SetCurrentValue(item.Value);
            data.Execute();
        }
    }
}
