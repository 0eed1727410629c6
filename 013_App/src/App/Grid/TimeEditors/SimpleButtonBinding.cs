/*
 * Binds a DevExpress SimpleButton to a command: each click executes it, and Enable and Visible map
 * to the button's own properties.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Commands;

namespace App.Grid.TimeEditors
{
    class SimpleButtonBinding : ControlAdapter
    {
        public SimpleButtonBinding()
        {
        }

        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            ((SimpleButton)instance).Click += SimpleButton_Click;
            base.InstanceAdded(instance, addInData);
        }

        public override void Enable(object instance, bool value)
        {
            ((SimpleButton)instance).Enabled = value;
        }

        public override void Visible(object instance, bool value)
        {
            ((SimpleButton)instance).Visible = value;
        }

        private void SimpleButton_Click(object sender, System.EventArgs e)
        {
            GetCommand(sender).Execute();
        }
    }
}
