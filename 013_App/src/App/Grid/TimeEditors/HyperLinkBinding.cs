/*
 * Binds a DevExpress hyperlink editor to a command: clicking the link executes the command instead
 * of navigating, and enable and visible changes pass straight to the editor.
 */
using DevExpress.XtraEditors.Controls;
using Commands;

namespace App.Grid.TimeEditors
{
    class HyperLinkBinding : ControlAdapter
    {
        public override void InstanceAdded(object instance, CommandItem addInData)
        {
            ((DevExpress.XtraEditors.HyperLinkEdit)instance).OpenLink += HyperlinkEdit_OpenLink;
            base.InstanceAdded(instance, addInData);
        }

        public override void Enable(object instance, bool value)
        {
            ((DevExpress.XtraEditors.HyperLinkEdit)instance).Enabled = value;
        }

        public override void Visible(object instance, bool value)
        {
            ((DevExpress.XtraEditors.HyperLinkEdit)instance).Visible = value;
        }

        private void HyperlinkEdit_OpenLink(object sender, OpenLinkEventArgs e)
        {
            e.Handled = true;  // tell DX don't try to open a web browser 
            GetCommand(sender).Execute();
        }
    }
}
