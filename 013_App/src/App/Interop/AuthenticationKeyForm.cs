/*
 * Collects a licence key in a modal dialog and reports through DialogResult how it closed.
 * Submitting asks the ActivationResults instance which licence type the key belongs to. A
 * recognised key is stored with its type and closes the dialog with OK. An unrecognised key shows
 * a message and leaves the dialog open. The link closes with Retry, which sends LicenseTypeChooser
 * on to its selector form, and Cancel closes with Cancel.
 */
using DevExpress.XtraEditors;
using System.ComponentModel;
using System.Windows.Forms;
using Timeline;

namespace App.Interop
{
    internal class AuthenticationKeyForm : XtraForm
    {
        #region Fields

        private readonly ActivationResults licenseManager;

        private IContainer components = null;
        private LabelControl labelControl1;
        private SimpleButton submitButton;
        private HyperlinkLabelControl changeLicenseTypeHyperlinkLabelControl;
        private SimpleButton cancelButton;
        private TextEdit licenseServerNameTextEdit;

        #endregion Fields

        #region Constructor

        public AuthenticationKeyForm(ActivationResults licenseManager)
        {
            this.InitializeComponent();
            this.licenseManager = licenseManager;

            // This runs after InitializeComponent because it reads the text box and button created
            // there, so the button matches whatever text the resources put in the box.
            this.updateSubmitButtonEnabled();
        }

        #endregion Constructor

        #region Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool ChangeRequested { get; private set; } = false;

        /// <summary>
        /// SelectedLicenseType and LicenseKey keep their defaults unless a key was recognised, so
        /// read them only after an OK result.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal ActivationResults.ActivationResult SelectedLicenseType { get; private set; } =
            ActivationResults.ActivationResult.Unknown;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal string LicenseKey { get; private set; } = null;

        #endregion Properties

        #region Methods

        private void updateSubmitButtonEnabled()
        {
            // Whitespace-only text counts as empty, so the button stays disabled until real
            // characters are typed.
            this.submitButton.Enabled = !string.IsNullOrWhiteSpace(this.licenseServerNameTextEdit.Text);
        }

        #endregion Methods


        #region Form Event Handlers

        private void submitButton_Click(object sender, System.EventArgs e)
        {
            ActivationResults.ActivationResult ltype = licenseManager.doesLicenseServerExist(this.licenseServerNameTextEdit.Text);
            // Unknown means the key was not recognised; the dialog stays open with its text so the
            // user can correct it.
            if (ltype == ActivationResults.ActivationResult.Unknown)
            {
                if (DialogHost.GetOwner() != null)
                {
                    DialogHost.GetOwner().NotifyInformationExtended(LicenseMessages.GetDorvetecLicensingTitle(), null, LicenseMessages.GetLicenseKeyNotRecognized(), null);
                }
                else
                {
                    MessageBox.Show(this, LicenseMessages.GetLicenseKeyNotRecognized(), LicenseMessages.GetDorvetecLicensingTitle());
                }
            }
            else
            {
                LicenseKey = licenseServerNameTextEdit.Text;
                SelectedLicenseType = ltype;

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void licenseServerNameTextEdit_EditValueChanged(object sender, System.EventArgs e)
        {
            this.updateSubmitButtonEnabled();
        }

        private void changeLicenseTypeHyperlinkLabelControl_Click(object sender, System.EventArgs e)
        {
            this.ChangeRequested = true;
            this.DialogResult = DialogResult.Retry;
            this.Close();
        }

        #endregion Form Event Handlers

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AuthenticationKeyForm));
            this.labelControl1 = new LabelControl();
            this.submitButton = new SimpleButton();
            this.changeLicenseTypeHyperlinkLabelControl = new HyperlinkLabelControl();
            this.cancelButton = new SimpleButton();
            this.licenseServerNameTextEdit = new TextEdit();
            ((ISupportInitialize)this.licenseServerNameTextEdit.Properties).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // 
            // submitButton
            // 
            resources.ApplyResources(this.submitButton, "submitButton");
            this.submitButton.Name = "submitButton";
            this.submitButton.Click += new System.EventHandler(this.submitButton_Click);
            // 
            // changeLicenseTypeHyperlinkLabelControl
            // 
            resources.ApplyResources(this.changeLicenseTypeHyperlinkLabelControl, "changeLicenseTypeHyperlinkLabelControl");
            this.changeLicenseTypeHyperlinkLabelControl.Name = "changeLicenseTypeHyperlinkLabelControl";
            this.changeLicenseTypeHyperlinkLabelControl.Click += new System.EventHandler(this.changeLicenseTypeHyperlinkLabelControl_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            // 
            // licenseServerNameTextEdit
            // 
            resources.ApplyResources(this.licenseServerNameTextEdit, "textEdit1");
            this.licenseServerNameTextEdit.Name = "textEdit1";
            this.licenseServerNameTextEdit.EditValueChanged += new System.EventHandler(this.licenseServerNameTextEdit_EditValueChanged);
            // 
            // AuthenticationKeyForm
            // 
            this.AcceptButton = this.submitButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.changeLicenseTypeHyperlinkLabelControl);
            this.Controls.Add(this.submitButton);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.licenseServerNameTextEdit);
            this.IconOptions.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpMeChooseForm";
            this.ShowInTaskbar = false;
            ((ISupportInitialize)this.licenseServerNameTextEdit.Properties).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Designer
    }
}
