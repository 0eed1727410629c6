namespace App.Views
{
    partial class PromptForIntegerForm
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
            this.errorProvider_ = new System.Windows.Forms.ErrorProvider(components);
            this.promptLabel_ = new DevExpress.XtraEditors.LabelControl();
            this.newIntegerTextBox_ = new DevExpress.XtraEditors.TextEdit();
            this.okButton_ = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton_ = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider_)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.newIntegerTextBox_.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // errorProvider_
            // 
            this.errorProvider_.ContainerControl = this;
            // 
            // promptLabel_
            // 
            this.promptLabel_.Location = new System.Drawing.Point(13, 11);
            this.promptLabel_.Name = "label1";
            this.promptLabel_.Size = new System.Drawing.Size(124, 13);
            this.promptLabel_.TabIndex = 4;
            this.promptLabel_.Text = "<prompt text goes here>";
            // 
            // newIntegerTextBox_
            // 
            this.newIntegerTextBox_.Location = new System.Drawing.Point(10, 32);
            this.newIntegerTextBox_.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.newIntegerTextBox_.Name = "newIntegerTextBox";
            this.newIntegerTextBox_.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.newIntegerTextBox_.Properties.MaskSettings.Set("mask", "d");
            this.newIntegerTextBox_.Size = new System.Drawing.Size(235, 20);
            this.newIntegerTextBox_.TabIndex = 2;
            this.newIntegerTextBox_.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidating);
            // 
            // okButton_
            // 
            this.okButton_.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton_.Location = new System.Drawing.Point(79, 63);
            this.okButton_.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.okButton_.Name = "okButton";
            this.okButton_.Size = new System.Drawing.Size(81, 24);
            this.okButton_.TabIndex = 1;
            this.okButton_.Text = "&OK";
            // 
            // cancelButton_
            // 
            this.cancelButton_.CausesValidation = false;
            this.cancelButton_.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton_.Location = new System.Drawing.Point(165, 63);
            this.cancelButton_.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cancelButton_.Name = "cancelButton";
            this.cancelButton_.Size = new System.Drawing.Size(81, 24);
            this.cancelButton_.TabIndex = 0;
            this.cancelButton_.Text = "&Cancel";
            // 
            // PromptForIntegerForm
            // 
            this.AcceptButton = this.okButton_;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton_;
            this.ClientSize = new System.Drawing.Size(266, 98);
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton_);
            this.Controls.Add(this.okButton_);
            this.Controls.Add(this.newIntegerTextBox_);
            this.Controls.Add(this.promptLabel_);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "PromptForIntegerForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "<titleText appears here>";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider_)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.newIntegerTextBox_.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ErrorProvider errorProvider_;
        private DevExpress.XtraEditors.LabelControl promptLabel_;
        private DevExpress.XtraEditors.TextEdit newIntegerTextBox_;
        private DevExpress.XtraEditors.SimpleButton okButton_;
        private DevExpress.XtraEditors.SimpleButton cancelButton_;
    }
}
