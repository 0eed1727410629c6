// Stand-in for DevExpress XtraBars.Alerter: AlertControl, which pops up short messages near the screen's corner
// (a small borderless form that closes by itself).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Alerter
{
    public class AlertControl : Component
    {
        public AlertControl() { }

        public AlertControl(IContainer container) : this()
        {
            container?.Add(this);
        }

        public int AutoFormDelay { get; set; } = 7000;
        public bool ShowPinButton { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
        public bool AllowHtmlText { get; set; }

        public event EventHandler AlertClick;

        public void Show(Form owner, string caption, string text) => Show(owner, caption, text, null);

        public void Show(Form owner, string caption, string text, Image image)
        {
            var form = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, ShowInTaskbar = false, TopMost = true, StartPosition = FormStartPosition.Manual, Size = new Size(300, 110), Text = caption };
            var label = new Label { Dock = DockStyle.Fill, Text = text, Image = image, ImageAlign = ContentAlignment.MiddleLeft, Padding = new Padding(image == null ? 4 : image.Width + 8, 4, 4, 4) };
            label.Click += (sender, e) => AlertClick?.Invoke(this, EventArgs.Empty);
            form.Controls.Add(label);
            var area = Screen.FromControl(owner ?? (Control)form).WorkingArea;
            form.Location = new Point(area.Right - form.Width - 8, area.Bottom - form.Height - 8);
            var timer = new Timer { Interval = Math.Max(1000, AutoFormDelay) };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                form.Close();
            };
            form.FormClosed += (sender, e) => form.Dispose();
            form.Show(owner);
            timer.Start();
        }
    }
}
