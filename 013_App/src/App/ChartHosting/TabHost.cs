/*
 * Hosts views as pages of a WinForms TabControl, one page per control. Every lookup picks the
 * first page whose Controls contain the given control. TabHost owns the tab control and disposes
 * it in Dispose, after which Control returns null.
 */
namespace App.ChartHosting
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using App.Resources;

    class TabHost : IDockPanelHost, IDisposable
    {
        private TabControl tabControl;

        public TabHost()
        {
            tabControl = new QuietTabControl();
        }

        public Control Control
        {
            get { return tabControl; }
        }

        /// <summary>
        /// Creates a new page on every call, even for a control that is already hosted; under
        /// WinForms parenting, adding the control here moves it off any earlier page. The images
        /// and hint are ignored.
        /// </summary>
        public void AddControl(Control ctrl, string title, Image smallImage, Image bigImage, string hint)
        {
            TabPage pg = new();
            ctrl.Dock = DockStyle.Fill;
            ctrl.Visible = true;
            pg.Controls.Add(ctrl);
            pg.Text = title;
            this.tabControl.TabPages.Add(pg);
        }

        public void ShowControl(Control control)
        {
            var tabPage = this.tabControl.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Controls.Contains(control));
            if (tabPage != null)
            {
                this.tabControl.SelectedTab = tabPage;
            }
        }

        /// <summary>
        /// Removes the page without disposing it or the control on it.
        /// </summary>
        public void RemoveControl(Control control)
        {
            var tabPage = this.tabControl.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Controls.Contains(control));
            if (tabPage != null)
            {
                this.tabControl.TabPages.Remove(tabPage);
            }
        }

        public void SetControlTitle(Control control, string title)
        {
            var tabPage = this.tabControl.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Controls.Contains(control));
            if (tabPage != null)
            {
                tabPage.Text = title;
            }
        }

        /// <summary>
        /// Selects the first control of the selected page, which for pages built by AddControl is
        /// the hosted view; with no selected page or an empty page nothing happens.
        /// </summary>
        public void FocusActiveControl()
        {
            var tabPage = this.tabControl.SelectedTab;
            if (tabPage != null && tabPage.Controls.Count > 0)
            {
                tabPage.Controls[0].Select();
            }
        }

        public void Dispose()
        {
            if (this.tabControl != null)
            {
                tabControl.Dispose();
                tabControl = null;
            }
        }

        /// <summary>
        /// At run time, TCM_ADJUSTRECT is answered here with a result of 1 and never reaches the
        /// default handling, so the native control does not adjust the rectangle. In the designer
        /// the message goes to the base class as usual.
        /// </summary>
        class QuietTabControl : TabControl
        {
            private const int TcmAdjustRect = 0x1328;

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == TcmAdjustRect && !DesignMode)
                {
                    m.Result = (IntPtr)1;
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
        }
    }
}
