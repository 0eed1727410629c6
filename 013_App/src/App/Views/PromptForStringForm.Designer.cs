namespace App.Views
{
    partial class PromptForStringForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PromptForStringForm));
            this.errorProvider_ = new System.Windows.Forms.ErrorProvider(components);
            this.promptLabel_ = new DevExpress.XtraEditors.LabelControl();
            this.newStringTextBox_ = new DevExpress.XtraEditors.TextEdit();
            this.okButton_ = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton_ = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.newStringTextBox_.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProvider_
            // 
            this.errorProvider_.ContainerControl = this;
            // 
            // promptLabel_
            // 
            resources.ApplyResources(this.promptLabel_, "label1");
            this.promptLabel_.Name = "label1";
            // 
            // newStringTextBox_
            // 
            resources.ApplyResources(this.newStringTextBox_, "newStringTextBox");
            this.newStringTextBox_.Name = "newStringTextBox";
            this.newStringTextBox_.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidating);
            // 
            // okButton_
            // 
            resources.ApplyResources(this.okButton_, "okButton");
            this.okButton_.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton_.Name = "okButton";
            // 
            // cancelButton_
            // 
            resources.ApplyResources(this.cancelButton_, "cancelButton");
            this.cancelButton_.CausesValidation = false;
            this.cancelButton_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton_.Name = "cancelButton";
            // 
            // PromptForStringForm
            // 
            this.AcceptButton = this.okButton_;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton_;
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton_);
            this.Controls.Add(this.okButton_);
            this.Controls.Add(this.newStringTextBox_);
            this.Controls.Add(this.promptLabel_);
            this.Name = "PromptForStringForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.newStringTextBox_.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ErrorProvider errorProvider_;
        private DevExpress.XtraEditors.LabelControl promptLabel_;
        private DevExpress.XtraEditors.TextEdit newStringTextBox_;
        private DevExpress.XtraEditors.SimpleButton okButton_;
        private DevExpress.XtraEditors.SimpleButton cancelButton_;
    }
}
