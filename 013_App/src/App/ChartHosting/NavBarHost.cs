/*
 * Hosts views as items of a nav bar. Each control is added, docked to fill, to the aNC container,
 * and a NavBarItem whose Tag holds that control is appended to the nav bar's first group. The Tag
 * is how every lookup between items and controls is made. Pressing an item's link runs
 * ShowControl, which hides every hosted control and shows the tagged one. The custom draw handler
 * then paints the visible control's link as pressed. Group 0 must exist before AddControl,
 * RemoveControl or SetControlTitle is called.
 */
namespace App.ChartHosting
{
    using System.Drawing;
    using System.Windows.Forms;
    using App.Editors;
    using App.Resources;
    using DevExpress.XtraNavBar;
    using DevExpress.XtraNavBar.ViewInfo;

    internal class NavBarHost : IDockPanelHost
    {
        private NavBarContainer navBarContainer;

        public NavBarHost(NavBarContainer container)
        {
            navBarContainer = container;
            navBarContainer.aNb.CustomDrawLink += OnCustomDrawLink;
        }

        /// <summary>
        /// For a link whose item Tag is a visible control, the Normal state is drawn as Pressed,
        /// marking the current view; hot and other states are kept. Handled stays false, so default
        /// drawing still runs with the changed state.
        /// </summary>
        private void OnCustomDrawLink(object sender, CustomDrawNavBarElementEventArgs e)
        {
            if (e.ObjectInfo is NavLinkInfoArgs args && args.Link != null && args.Link.Item != null)
            {
                if (args.Link.Item.Tag is Control control && control.Visible)
                {
                    if (e.ObjectInfo.State == DevExpress.Utils.Drawing.ObjectState.Normal)
                    {
                        e.ObjectInfo.State = DevExpress.Utils.Drawing.ObjectState.Pressed;
                    }
                }
            }
            e.Handled = false;
        }

        public Control Control
        {
            get { return navBarContainer; }
        }

        /// <summary>
        /// The first control added becomes visible and selected; later ones start hidden until
        /// their link is pressed.
        /// </summary>
        public void AddControl(Control control, string title, Image smallImage, Image bigImage, string hint)
        {
            var empty = navBarContainer.aNC.Controls.Count == 0;
            if (empty)
            {
                control.Visible = true;
            }
            else
            {
                control.Visible = false;
            }
            control.Dock = DockStyle.Fill;
            navBarContainer.aNC.Controls.Add(control);

            DevExpress.XtraNavBar.NavBarItem item = new(title);
            // LargeImage is the third argument scaled by the DPI ratio. SmallImage is the third
            // argument redrawn at the scaled size of the fourth, or the fourth itself at ratio 1.
            // Example at ratio 1.5 with a 32×32 third and a 16×16 fourth: LargeImage is 48×48, and
            // SmallImage is the 32×32 picture drawn into 24×24.
            item.LargeImage = ImageScaler.Scale(smallImage, null);
            item.SmallImage = ImageScaler.Scale(bigImage, smallImage);
            item.Tag = control;
            item.Hint = hint;
            navBarContainer.aNb.Groups[0].ItemLinks.Add(item);
            item.LinkPressed += OnLinkPressed;
            // Raising the width by one and setting it back causes two size changes while leaving
            // the final width as it was.
            navBarContainer.aNb.Width += 1;
            navBarContainer.aNb.Width -= 1;
            if (empty)
            {
                control.Select();
            }
        }

        private void OnLinkPressed(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e)
        {
            ShowControl(e.Link.Item.Tag as Control);
        }

        private void HideAllControls()
        {
            foreach (Control contr in navBarContainer.aNC.Controls)
            {
                contr.Visible = false;
            }
        }

        /// <summary>
        /// Hides every hosted control, then shows, selects and focuses the given one. Invalidating
        /// the nav bar makes its links repaint with the pressed state from OnCustomDrawLink. A null
        /// control throws once the others are already hidden.
        /// </summary>
        public void ShowControl(Control control)
        {
            HideAllControls();
            control.Visible = true;
            control.Select();
            control.Focus();
            navBarContainer.aNb.Invalidate();
        }

        /// <summary>
        /// Removes the control, then the first link in group 0 whose item Tag is that control. If
        /// the removed control was the visible one, no other control is made visible.
        /// </summary>
        public void RemoveControl(Control control)
        {
            navBarContainer.aNC.Controls.Remove(control);
            for (int i = 0; i < navBarContainer.aNb.Groups[0].ItemLinks.Count; i++)
            {
                if (navBarContainer.aNb.Groups[0].ItemLinks[i].Item.Tag == control)
                {
                    navBarContainer.aNb.Groups[0].ItemLinks.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Changes the Caption of the first item tagged with the control; controls with no item are
        /// ignored.
        /// </summary>
        public void SetControlTitle(Control control, string title)
        {
            for (int i = 0; i < navBarContainer.aNb.Groups[0].ItemLinks.Count; i++)
            {
                if (navBarContainer.aNb.Groups[0].ItemLinks[i].Item.Tag == control)
                {
                    navBarContainer.aNb.Groups[0].ItemLinks[i].Item.Caption = title;
                    return;
                }
            }
        }

        public void FocusActiveControl()
        {
            navBarContainer.A();
        }
    }
}
