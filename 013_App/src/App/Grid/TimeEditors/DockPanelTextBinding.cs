/*
 * Writes a command value's text into a DevExpress dock panel's caption; instances that are not
 * dock panels are ignored.
 */
using DevExpress.XtraBars.Docking;
using Commands;

namespace App.Grid.TimeEditors
{
    class DockPanelTextBinding : ControlAdapter
    {
        public override void SetValue(object instance, object value)
        {
            DockPanel panel = instance as DockPanel;
            if (panel is not null)
            {
                panel.Text = value.ToString();
            }
        }
    }
}
