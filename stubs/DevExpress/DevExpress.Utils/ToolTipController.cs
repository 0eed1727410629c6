// Stand-in for DevExpress Utils: ToolTipController, which shows plain or rich tooltips for the controls that name it
// (done here with a WinForms ToolTip), and its event arguments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum ToolTipType { Default, Standard, SuperTip, Flyout }

    public enum ToolTipLocation { Default, BottomLeft, BottomCenter, BottomRight, TopLeft, TopCenter, TopRight, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom }

    public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning, WindLogo }

    public class ToolTipControlInfo
    {
        public ToolTipControlInfo() { }

        public ToolTipControlInfo(object obj, string text)
        {
            Object = obj;
            Text = text;
        }

        public ToolTipControlInfo(object obj, string text, string title) : this(obj, text)
        {
            Title = title;
        }

        public object Object { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public Image ToolTipImage { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public ToolTipType ToolTipType { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
    }

    public class ToolTipControllerShowEventArgs : EventArgs
    {
        public string ToolTip { get; set; }
        public string Title { get; set; }
        public object SelectedObject { get; set; }
        public Control SelectedControl { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public Image ToolTipImage { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
        public ToolTipType ToolTipType { get; set; }
        public DefaultBoolean AllowHtmlText { get; set; }
        public bool Show { get; set; } = true;

        /// <summary>The text that a plain tooltip shows for these arguments.</summary>
        internal string GetText()
        {
            if (SuperTip != null && !SuperTip.IsEmpty)
                return SuperTip.ToString();
            return ToolTip ?? string.Empty;
        }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
    {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, object selectedObject, ToolTipControlInfo info, Point controlMousePosition)
        {
            SelectedControl = control;
            SelectedObject = selectedObject;
            Info = info;
            ControlMousePosition = controlMousePosition;
        }

        public Control SelectedControl { get; }
        public object SelectedObject { get; }
        public Point ControlMousePosition { get; }
        public ToolTipControlInfo Info { get; set; }
    }

    public delegate void ToolTipControllerBeforeShowEventHandler(object sender, ToolTipControllerShowEventArgs e);

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    public class ToolTipController : Component
    {
        private readonly ToolTip toolTip = new ToolTip();
        private readonly HashSet<Control> attached = new HashSet<Control>();
        private Control shownOn;
        private object shownObject;

        public ToolTipController() { }

        public ToolTipController(IContainer container) : this()
        {
            container?.Add(this);
        }

        public static ToolTipController DefaultController { get; } = new ToolTipController();

        public event ToolTipControllerBeforeShowEventHandler BeforeShow;
        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceTitle { get; } = new AppearanceObject();
        public ToolTipType ToolTipType { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
        public ToolTipIconType IconType { get; set; }
        public bool AllowHtmlText { get; set; }
        public bool Active { get => toolTip.Active; set => toolTip.Active = value; }
        public bool ShowBeak { get; set; }
        public bool Rounded { get; set; }
        public bool KeepWhileHovered { get; set; }
        public int AutoPopDelay { get => toolTip.AutoPopDelay; set => toolTip.AutoPopDelay = Math.Max(0, Math.Min(value, 32767)); }
        public int InitialDelay { get => toolTip.InitialDelay; set => toolTip.InitialDelay = value; }
        public int ReshowDelay { get => toolTip.ReshowDelay; set => toolTip.ReshowDelay = value; }

        public ToolTipControllerShowEventArgs CreateShowArgs() => new ToolTipControllerShowEventArgs { ToolTipType = ToolTipType, ToolTipLocation = ToolTipLocation };

        public void SetToolTip(Control control, string text) => toolTip.SetToolTip(control, text);

        public string GetToolTip(Control control) => toolTip.GetToolTip(control);

        public void SetSuperTip(Control control, SuperToolTip superTip) => toolTip.SetToolTip(control, superTip?.ToString());

        public void SetTitle(Control control, string title) => toolTip.ToolTipTitle = title;

        /// <summary>Shows a hint at a screen point, over the form under it.</summary>
        public void ShowHint(ToolTipControllerShowEventArgs args, Point screenPoint)
        {
            BeforeShow?.Invoke(this, args);
            if (!args.Show)
                return;
            var owner = args.SelectedControl ?? Form.ActiveForm;
            if (owner == null || owner.IsDisposed)
                return;
            var text = args.GetText();
            var title = args.Title ?? string.Empty;
            if (string.IsNullOrEmpty(text))
            {
                text = title;
                title = string.Empty;
            }
            if (string.IsNullOrEmpty(text))
                return;
            toolTip.ToolTipTitle = title;
            shownOn = owner;
            toolTip.Show(text, owner, owner.PointToClient(screenPoint) + new Size(12, 16), AutoPopDelay > 0 ? AutoPopDelay : 5000);
        }

        public void ShowHint(string text, Point screenPoint)
        {
            var args = CreateShowArgs();
            args.ToolTip = text;
            ShowHint(args, screenPoint);
        }

        public void ShowHint(string text)
        {
            ShowHint(text, Control.MousePosition);
        }

        public void HideHint()
        {
            if (shownOn != null && !shownOn.IsDisposed)
                toolTip.Hide(shownOn);
            shownOn = null;
            shownObject = null;
        }

        /// <summary>Called by the controls that use this controller: asks the handlers for the object under the mouse and shows its hint.</summary>
        internal void AttachControl(Control control)
        {
            if (control == null || !attached.Add(control))
                return;
            control.MouseMove += OnControlMouseMove;
            control.MouseLeave += (sender, e) => HideHint();
        }

        internal void DetachControl(Control control)
        {
            if (control == null || !attached.Remove(control))
                return;
            control.MouseMove -= OnControlMouseMove;
        }

        private void OnControlMouseMove(object sender, MouseEventArgs e)
        {
            if (GetActiveObjectInfo == null)
                return;
            var control = (Control)sender;
            var args = new ToolTipControllerGetActiveObjectInfoEventArgs(control, null, null, e.Location);
            GetActiveObjectInfo(this, args);
            var info = args.Info;
            if (info == null)
            {
                if (shownOn == control)
                    HideHint();
                return;
            }
            if (Equals(info.Object, shownObject) && shownOn == control)
                return;
            var show = CreateShowArgs();
            show.SelectedControl = control;
            show.SelectedObject = info.Object;
            show.ToolTip = info.Text;
            show.Title = info.Title;
            show.SuperTip = info.SuperTip;
            show.ToolTipImage = info.ToolTipImage;
            ShowHint(show, control.PointToScreen(e.Location));
            shownObject = info.Object;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }

    public class DefaultToolTipController : Component
    {
        public DefaultToolTipController() { }

        public DefaultToolTipController(IContainer container) : this()
        {
            container?.Add(this);
        }

        public ToolTipController DefaultController => ToolTipController.DefaultController;
    }
}
