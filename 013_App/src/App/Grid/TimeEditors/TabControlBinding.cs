/*
 * Forwards a command's enabled and visible state to a DevExpress tab control; it hooks no events
 * and never executes the command.
 */
using System.Windows.Forms;
using DevExpress.XtraTab;
using Commands;

namespace App.Grid.TimeEditors
{
    class TabControlBinding : ControlAdapter
    {
        public override void Enable(object instance, bool value)
        {
            var button = (XtraTabControl)instance;
            if (button != null)
            {
                button.Enabled = value;
            }
        }

        public override void Visible(object instance, bool value)
        {
            var button = (XtraTabControl)instance;
            if (button != null)
            {
                button.Visible = value;
            }
        }
    }
}
