/*
 * Hosts controls inside a SwitchOutView's control panel, stacking each added control to fill the
 * panel so that one is shown at a time. AddControl makes a control visible and selects it only
 * when the panel was empty. ShowControl switches between controls by hiding every child and then
 * revealing the requested one.
 */
namespace App.ChartHosting
{
    internal class ControlHostAdapter : App.Resources.IDockPanelHost
    {
        private App.Editors.SwitchOutView view;

        public ControlHostAdapter( App.Editors.SwitchOutView hostView )
        {
            view = hostView;
        }

        public System.Windows.Forms.Control Control => view;

        public void AddControl( System.Windows.Forms.Control control, string title, System.Drawing.Image smallImage, System.Drawing.Image largeImage, string key )
        {
            // Checked before the Add below, because afterwards the count would already include
            // this control.
            bool isFirst = ( ( System.Windows.Forms.Control )view.ControlPanel ).Controls.Count == 0;
            if ( isFirst )
            {
                control.Visible = true;
            }

            // Every child fills the same area, so only hiding the others keeps one on top.
            control.Dock = System.Windows.Forms.DockStyle.Fill;
            ( ( System.Windows.Forms.Control )view.ControlPanel ).Controls.Add( control );
            if ( isFirst )
            {
                control.Select();
            }
        }

        private void HideAllControls()
        {
            foreach ( System.Windows.Forms.Control child in ( ( System.Windows.Forms.Control )view.ControlPanel ).Controls )
            {
                child.Visible = false;
            }
        }

        public void ShowControl( System.Windows.Forms.Control control )
        {
            // This also hides the target, which the next line shows again.
            this.HideAllControls();
            control.Visible = true;
            control.Select();
            control.Focus();
        }

        public void RemoveControl( System.Windows.Forms.Control control )
        {
            ( ( System.Windows.Forms.Control )view.ControlPanel ).Controls.Remove( control );
        }

        public void SetControlTitle( System.Windows.Forms.Control control, string title )
        {
        }

        public void FocusActiveControl()
        {
            view.RefreshSelection();
        }
    }
}
