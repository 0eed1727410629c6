// Stand-in for DevExpress XtraEditors: XtraDialog, a modal dialog around a given control with a row of buttons,
// its arguments and the event raised when its form is about to show.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class XtraMessageShowingArgs : EventArgs
    {
        public XtraMessageShowingArgs(Form form)
        {
            Form = form;
        }

        public Form Form { get; }
        public XtraMessageBoxArgs MessageBoxArgs { get; set; }
    }

    public delegate void XtraMessageShowingEventHandler(object sender, XtraMessageShowingArgs e);

    public class XtraDialogArgs
    {
        public XtraDialogArgs() { }

        public XtraDialogArgs(IWin32Window owner, UserLookAndFeel lookAndFeel, Control content, string caption, DialogResult[] buttons, int defaultButtonIndex, DefaultBoolean allowHtmlText, MessageBeepSound beepSound)
        {
            Owner = owner;
            LookAndFeel = lookAndFeel;
            Content = content;
            Caption = caption;
            Buttons = buttons;
            DefaultButtonIndex = defaultButtonIndex;
            AllowHtmlText = allowHtmlText;
            BeepSound = beepSound;
        }

        public event XtraMessageShowingEventHandler Showing;

        public IWin32Window Owner { get; set; }
        public UserLookAndFeel LookAndFeel { get; set; }
        public Control Content { get; set; }
        public string Caption { get; set; }
        public DialogResult[] Buttons { get; set; }
        public int DefaultButtonIndex { get; set; }
        public DefaultBoolean AllowHtmlText { get; set; }
        public MessageBeepSound BeepSound { get; set; }

        internal void RaiseShowing(Form form) => Showing?.Invoke(this, new XtraMessageShowingArgs(form));
    }

    public static class XtraDialog
    {
        public static DialogResult Show(Control content, string caption) => Show(new XtraDialogArgs(null, null, content, caption, new[] { DialogResult.OK, DialogResult.Cancel }, 0, DefaultBoolean.Default, MessageBeepSound.None));

        public static DialogResult Show(IWin32Window owner, Control content, string caption, MessageBoxButtons buttons) => Show(new XtraDialogArgs(owner, null, content, caption, buttons == MessageBoxButtons.OK ? new[] { DialogResult.OK } : buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No } : new[] { DialogResult.OK, DialogResult.Cancel }, 0, DefaultBoolean.Default, MessageBeepSound.None));

        public static DialogResult Show(XtraDialogArgs args)
        {
            using (var form = new XtraForm { Text = args.Caption ?? string.Empty, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
                var results = args.Buttons ?? new[] { DialogResult.OK };
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    var button = new Button { Text = results[i].ToString(), DialogResult = results[i], AutoSize = true };
                    buttons.Controls.Add(button);
                    if (i == args.DefaultButtonIndex)
                        form.AcceptButton = button;
                    if (results[i] == DialogResult.Cancel)
                        form.CancelButton = button;
                }
                var content = args.Content;
                if (content != null)
                {
                    var size = content.Size;
                    content.Dock = DockStyle.Fill;
                    form.ClientSize = new Size(Math.Max(size.Width, 240), size.Height + buttons.GetPreferredSize(Size.Empty).Height);
                    form.Controls.Add(content);
                }
                form.Controls.Add(buttons);
                args.RaiseShowing(form);
                var result = form.ShowDialog(args.Owner);
                if (content != null)
                    form.Controls.Remove(content);
                return result;
            }
        }
    }
}
