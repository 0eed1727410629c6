// Stand-in for DevExpress XtraEditors: XtraForm and XtraUserControl (a Form and a UserControl with a look-and-feel),
// WindowsFormsSettings (program-wide defaults) and XtraMessageBox (a MessageBox).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form, ISupportLookAndFeel
    {
        public XtraForm()
        {
            if (WindowsFormsSettings.DefaultFont != null)
                Font = WindowsFormsSettings.DefaultFont;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool IgnoreChildren => false;
        public DefaultBoolean AllowFormGlass { get; set; }
        public FormBorderEffect FormBorderEffect { get; set; }
        public XtraFormIconOptions IconOptions { get; } = new XtraFormIconOptions();
        public bool ShowMdiChildCaptionInParentTitle { get; set; }
    }

    public enum FormBorderEffect { Default, None, Shadow, Glow }

    public class XtraFormIconOptions
    {
        public Icon Icon { get; set; }
        public Image Image { get; set; }
        public bool ShowIcon { get; set; } = true;
        public Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public class XtraUserControl : UserControl, ISupportLookAndFeel
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool IgnoreChildren => false;
    }

    public class XtraScrollableControl : ScrollableControl, ISupportLookAndFeel
    {
        public XtraScrollableControl()
        {
            AutoScroll = true;
        }

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool IgnoreChildren => false;
    }

    public enum TouchUIMode { Default, True, False }

    public static class WindowsFormsSettings
    {
        public static Font DefaultFont { get; set; }
        public static Font DefaultMenuFont { get; set; }
        public static bool AllowDpiScale { get; set; }
        public static DefaultBoolean AllowAutoScale { get; set; }
        public static DefaultBoolean AllowRoundedWindowCorners { get; set; }
        public static DefaultBoolean AllowDefaultSvgImages { get; set; }
        public static TouchUIMode TouchUIMode { get; set; }
        public static DefaultBoolean ShowTouchScrollBarOnMouseMove { get; set; }
        public static int ScrollUIMode { get; set; }
        public static bool AnimationMode { get; set; }
        public static DefaultBoolean AllowHoverAnimation { get; set; }

        public static void EnableFormSkins() { }

        public static void EnableMdiFormSkins() { }

        public static void SetDPIAware() { }

        public static void ForceDirectXPaint() { }

        public static void SetPerMonitorDpiAware() { }
    }

    public static class XtraMessageBox
    {
        public static bool AllowHtmlText { get; set; }

        public static DialogResult Show(string text) => MessageBox.Show(text);

        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);

        public static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, text);

        public static DialogResult Show(IWin32Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(owner, text, caption, buttons);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(owner, text, caption, buttons, icon);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(text, caption, buttons, icon, defaultButton);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);

        public static DialogResult Show(XtraMessageBoxArgs args) => MessageBox.Show(args.Owner, args.Text, args.Caption, ButtonsFor(args.Buttons), args.Icon);

        private static MessageBoxButtons ButtonsFor(DialogResult[] buttons)
        {
            if (buttons == null || buttons.Length == 0)
                return MessageBoxButtons.OK;
            var has = new System.Collections.Generic.HashSet<DialogResult>(buttons);
            if (has.Contains(DialogResult.Yes) && has.Contains(DialogResult.No))
                return has.Contains(DialogResult.Cancel) ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            if (has.Contains(DialogResult.Abort))
                return MessageBoxButtons.AbortRetryIgnore;
            if (has.Contains(DialogResult.Retry))
                return MessageBoxButtons.RetryCancel;
            return has.Contains(DialogResult.Cancel) ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
        }
    }

    public class XtraMessageBoxArgs
    {
        public XtraMessageBoxArgs() { }

        public XtraMessageBoxArgs(IWin32Window owner, string text, string caption)
        {
            Owner = owner;
            Text = text;
            Caption = caption;
        }

        public IWin32Window Owner { get; set; }
        public string Text { get; set; }
        public string Caption { get; set; }
        public DialogResult[] Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
        public int DefaultButtonIndex { get; set; }
        public bool AllowHtmlText { get; set; }
    }
}
