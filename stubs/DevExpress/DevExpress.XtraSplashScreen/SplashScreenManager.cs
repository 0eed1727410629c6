// Stand-in for DevExpress XtraSplashScreen: SplashScreen (a borderless start-up form showing an image and its
// controls) and SplashScreenManager, which shows, updates and closes the one splash or wait form of the program
// (here on the calling thread: the form is shown and repainted at each call).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraWaitForm;

namespace DevExpress.XtraSplashScreen
{
    public enum ShowMode { Form, Image }

    public class SplashImageOptions
    {
        public Image Image { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
    }

    public class SplashScreen : XtraEditors.XtraForm
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
        }

        public ShowMode ShowMode { get; set; }
        public bool AllowControlsInImageMode { get; set; }
        public SplashImageOptions SplashImageOptions { get; } = new SplashImageOptions();

        public virtual void ProcessCommand(Enum cmd, object arg) { }

        protected override void OnLoad(EventArgs e)
        {
            if (ShowMode == ShowMode.Image && SplashImageOptions.Image != null)
            {
                BackgroundImage = SplashImageOptions.Image;
                BackgroundImageLayout = ImageLayout.Stretch;
                foreach (Control control in Controls)
                    control.Visible = AllowControlsInImageMode;
            }
            base.OnLoad(e);
        }
    }

    public class SplashScreenManager : Component
    {
        private static SplashScreenManager defaultManager;
        private readonly Form parentForm;
        private readonly Type formType;
        private Form form;

        public SplashScreenManager() { }

        public SplashScreenManager(Form parentForm, Type formType, bool useFadeIn, bool useFadeOut)
        {
            this.parentForm = parentForm;
            this.formType = formType;
        }

        public SplashScreenManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        /// <summary>The manager of the form shown through the static methods, if any.</summary>
        public static SplashScreenManager Default => defaultManager;

        public bool IsSplashFormVisible => form != null && form.Visible;

        public Form ActiveForm => form;

        public static void ShowForm(Type formType) => ShowForm(null, formType, false, false, false);

        public static void ShowForm(Form parentForm, Type formType, bool useFadeIn, bool useFadeOut, bool throwException)
        {
            if (defaultManager != null && defaultManager.IsSplashFormVisible)
            {
                if (throwException)
                    throw new InvalidOperationException("A splash form is already shown.");
                return;
            }
            defaultManager = new SplashScreenManager(parentForm, formType, useFadeIn, useFadeOut);
            defaultManager.ShowForm();
        }

        public static void ShowForm(Form parentForm, Type formType, bool useFadeIn, bool useFadeOut) => ShowForm(parentForm, formType, useFadeIn, useFadeOut, false);

        public static void CloseForm() => CloseForm(false);

        public static void CloseForm(bool throwException)
        {
            if (defaultManager == null || defaultManager.form == null)
            {
                if (throwException)
                    throw new InvalidOperationException("No splash form is shown.");
                return;
            }
            defaultManager.CloseFormCore();
            defaultManager = null;
        }

        public void ShowWaitForm()
        {
            if (form == null)
                ShowForm();
        }

        public void CloseWaitForm() => CloseFormCore();

        public void SetWaitFormCaption(string caption) => (form as WaitForm)?.SetCaption(caption);

        public void SetWaitFormDescription(string description) => (form as WaitForm)?.SetDescription(description);

        /// <summary>Passes a command to the shown form (its ProcessCommand) and repaints it.</summary>
        public void SendCommand(Enum cmd, object arg)
        {
            if (form == null || form.IsDisposed)
                return;
            if (form is SplashScreen splash)
                splash.ProcessCommand(cmd, arg);
            else if (form is WaitForm wait)
                wait.ProcessCommand(cmd, arg);
            form.Refresh();
        }

        private void ShowForm()
        {
            var type = formType ?? typeof(WaitForm);
            form = (Form)Activator.CreateInstance(type);
            if (parentForm != null && form is WaitForm)
                form.StartPosition = FormStartPosition.CenterParent;
            form.Show();
            form.Refresh();
        }

        private void CloseFormCore()
        {
            if (form == null)
                return;
            if (!form.IsDisposed)
            {
                form.Close();
                form.Dispose();
            }
            form = null;
        }
    }
}
