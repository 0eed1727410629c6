/*
 * Hosts view controls in a DockContainer. The first control added fills the container itself, and
 * each later one goes into its own dock panel, created through the container's aNA member at the
 * current mouse position. Show, remove and retitle calls treat the container's first child as the
 * primary view. For any other control they scan aNA.Panels for the panel whose ControlContainer
 * holds it. Focus handlers attached to each panel clear the active control of the floating panel,
 * or of the main container, as focus moves in and out of a floating view.
 */
namespace App.ChartHosting
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using App.Editors;
    using App.Resources;
    using DevExpress.XtraBars.Docking;

    class DockPanelHost : IDockPanelHost
    {
        private DockContainer dockContainer;

        public DockPanelHost(DockContainer container)
        {
            dockContainer = container;
        }

        public Control Control
        {
            get { return dockContainer; }
        }

        /// <summary>
        /// Returns the child at index 0, or null when the container has none; AddControl,
        /// ShowControl, RemoveControl and FocusActiveControl all use it to tell the primary view
        /// from panel-hosted ones.
        /// </summary>
        private Control GetPrimaryControl()
        {
            if (this.dockContainer.Controls.Count > 0)
            {
                return dockContainer.Controls[0];
            }
            return null;
        }

        /// <summary>
        /// Walks up the ParentPanel chain and returns true as soon as any panel on it has a
        /// FloatForm, so a panel docked inside a floating group also counts as floating; a null
        /// panel gives false.
        /// </summary>
        private static bool IsFloating(DockPanel panel)
        {
            while (panel != null)
            {
                if (panel.FloatForm != null)
                {
                    return true;
                }
                panel = panel.ParentPanel;
            }
            return false;
        }

        /// <summary>
        /// The first call puts the control straight into the container, docked to fill. Each later
        /// call creates a new panel at the cursor, so a secondary view appears wherever the mouse
        /// is when it is added. The title, images and hint are not used by this host.
        /// </summary>
        public void AddControl(Control control, string title, Image largeImage, Image smallImage, string hint)
        {
            if (this.GetPrimaryControl() == null)
            {
                control.Dock = DockStyle.Fill;
                this.dockContainer.Controls.Add(control);
            }
            else
            {
                DockPanel container = dockContainer.aNA.AddPanel(Cursor.Position);
                control.Dock = DockStyle.Fill;
                container.ControlContainer.Controls.Add(control);
                // Closing the panel disposes it and, with it, the control it holds, so a closed
                // secondary view cannot be shown again.
                container.ClosedPanel += (obj, args) => args.Panel.Dispose();
                // On leaving a floating panel, that panel's ActiveControl is cleared; on entering
                // one, the main container's is cleared. Docked panels are left alone in both
                // cases.
                control.LostFocus += (o, e) =>
                {
                    if (IsFloating(container))
                    {
                        container.ActiveControl = null;
                    }
                };
                control.Enter += (o, e) =>
                {
                    if (IsFloating(container))
                    {
                        this.dockContainer.ActiveControl = null;
                    }
                };
            }
        }

        /// <summary>
        /// The primary view is only selected; a panel-hosted view is brought up by moving its
        /// panel's float location to the cursor. A control found in neither place is ignored.
        /// </summary>
        public void ShowControl(Control control)
        {
            if (control == this.GetPrimaryControl())
            {
                control.Select();
                return;
            }
            foreach (DockPanel panel in dockContainer.aNA.Panels)
            {
                if (panel.ControlContainer != null && panel.ControlContainer.Controls.Contains(control))
                {
                    panel.FloatLocation = Cursor.Position;
                    return;
                }
            }
        }

        /// <summary>
        /// The primary view is only detached, but a secondary view's panel is disposed together
        /// with the control inside it, so that control must not be reused afterwards. Unknown
        /// controls are ignored.
        /// </summary>
        public void RemoveControl(Control control)
        {
            if (control == this.GetPrimaryControl())
            {
                this.dockContainer.Controls.Remove(control);
            }
            else
            {
                foreach (DockPanel panel in dockContainer.aNA.Panels)
                {
                    if (panel.ControlContainer != null && panel.ControlContainer.Controls.Contains(control))
                    {
                        panel.Dispose();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only panel-hosted views have a title here; for the primary view no panel matches and
        /// nothing changes.
        /// </summary>
        public void SetControlTitle(Control control, string title)
        {
            foreach (DockPanel panel in dockContainer.aNA.Panels)
            {
                if (panel.ControlContainer != null && panel.ControlContainer.Controls.Contains(control))
                {
                    panel.Text = title;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the container's active control, then selects the primary view if there is one;
        /// focus inside panel-hosted views is not restored by this call.
        /// </summary>
        public void FocusActiveControl()
        {
            dockContainer.ActiveControl = null;
            if (GetPrimaryControl() != null)
            {
                GetPrimaryControl().Select();
            }
        }
    }
}
