/*
 * Hosts one content control beneath a top-docked notification bar. Whether the bar shows is
 * re-checked on every application idle event through a predicate the caller supplies.
 * ShowNotification sets only the bar's text, kind and close button, so it does not show the bar by
 * itself. The bar's colors follow the current skin and are refreshed whenever the default
 * look-and-feel style changes. Both static event subscriptions are removed through a
 * DisposeNotifier held in the components container, which Dispose disposes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Views;
using Commands;
using DevExpress.LookAndFeel;

namespace App.Dashboards
{
    internal class NotificationBarHost : UserControl
    {
        private Func<bool> visibilityCondition;
        private IContainer components;
        private NotificationBar notificationBar;

        public NotificationBarHost()
        {
            InitializeComponent();
            // InitializeComponent never creates this container, so it is created here before the
            // notifier that removes the event subscriptions is added to it.
            if (components == null)
            {
                components = new Container();
            }
            components.Add(new DisposeNotifier(new Action<bool>(Unsubscribe)));
            notificationBar.Animate = false;
            // The bar stays hidden until the first idle tick evaluates VisibilityCondition, but it
            // stays visible in the designer.
            if (!DesignMode)
            {
                notificationBar.Visible = false;
            }
            Application.Idle += new EventHandler(OnApplicationIdle);
            UserLookAndFeel.Default.StyleChanged += new EventHandler(OnStyleChanged);
            // Called once directly so the colors match the current skin before any style change is
            // raised.
            OnStyleChanged(this, EventArgs.Empty);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<bool> VisibilityCondition
        {
            get
            {
                return visibilityCondition;
            }
            set
            {
                visibilityCondition = value;
            }
        }

        public void ShowNotification(string text, NotificationKind kind, bool showCloseButton)
        {
            notificationBar.Text = text;
            notificationBar.Kind = kind;
            notificationBar.ShowCloseButton = showCloseButton;
        }

        public void SetContent(Control content)
        {
            content.Dock = DockStyle.Fill;
            // WinForms docks controls from the end of the collection backwards, so re-adding the
            // bar last lays it out at the top first, and the Fill content takes only the remaining
            // area.
            Controls.Remove(notificationBar);
            Controls.Add(content);
            Controls.Add(notificationBar);
        }

        private void OnApplicationIdle(object sender, EventArgs e)
        {
            // With no condition set, the bar is hidden.
            notificationBar.Visible = VisibilityCondition?.Invoke() ?? false;
        }

        private void OnStyleChanged(object sender, EventArgs e)
        {
            notificationBar.SetColors(SkinColors.GetControlTextColor(), SkinColors.GetInformationColor(), SkinColors.GetQuestionColor(), SkinColors.GetWarningColor(), SkinColors.GetCriticalColor(), SkinColors.GetHighlightColor());
        }

        private void Unsubscribe(bool disposing)
        {
            Application.Idle -= new EventHandler(OnApplicationIdle);
            UserLookAndFeel.Default.StyleChanged -= new EventHandler(OnStyleChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            notificationBar = new NotificationBar();
            SuspendLayout();
            notificationBar.ShowCloseButton = true;
            notificationBar.BackColor = SystemColors.Info;
            notificationBar.Dock = DockStyle.Top;
            notificationBar.ImageIndex = 0;
            notificationBar.Location = new Point(0, 0);
            notificationBar.Name = "notificationBar";
            notificationBar.OptionsMenu = null;
            notificationBar.Animate = true;
            notificationBar.Kind = NotificationKind.Normal;
            notificationBar.Size = new Size(855, 27);
            notificationBar.Images = null;
            notificationBar.TabIndex = 0;
            notificationBar.Text = "<No notification>";
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(notificationBar);
            Name = "ContainerWithNotificationBarControl";
            Size = new Size(855, 629);
            ResumeLayout(false);
        }
    }
}
