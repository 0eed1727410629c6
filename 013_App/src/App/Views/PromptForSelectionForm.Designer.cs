using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;




namespace App.Views
{
    partial class PromptForSelectionForm
    {
        private IContainer components = null;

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
            cancelButton_ = new DevExpress.XtraEditors.SimpleButton();
            promptForSelectionFormlayoutControl1ConvertedLayout = new DevExpress.XtraLayout.LayoutControl();
            PromptLabel = new DevExpress.XtraEditors.LabelControl();
            SelectionComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            okButton_ = new DevExpress.XtraEditors.SimpleButton();
            Root = new DevExpress.XtraLayout.LayoutControlGroup();
            selectionComboBoxitem = new DevExpress.XtraLayout.LayoutControlItem();
            okButtonitem = new DevExpress.XtraLayout.LayoutControlItem();
            cancelButtonitem = new DevExpress.XtraLayout.LayoutControlItem();
            emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(promptForSelectionFormlayoutControl1ConvertedLayout)).BeginInit();
            promptForSelectionFormlayoutControl1ConvertedLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(SelectionComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(Root)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(selectionComboBoxitem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(okButtonitem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(cancelButtonitem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItem1)).BeginInit();
            SuspendLayout();
            // 
            // cancelButton_
            // 
            cancelButton_.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton_.DialogResult = DialogResult.Cancel;
            cancelButton_.Location = new Point(257, 64);
            cancelButton_.Name = "cancelButton";
            cancelButton_.Size = new System.Drawing.Size(83, 22);
            cancelButton_.StyleController = promptForSelectionFormlayoutControl1ConvertedLayout;
            cancelButton_.TabIndex = 3;
            cancelButton_.Text = "&Cancel";
            // 
            // promptForSelectionFormlayoutControl1ConvertedLayout
            // 
            promptForSelectionFormlayoutControl1ConvertedLayout.Controls.Add(PromptLabel);
            promptForSelectionFormlayoutControl1ConvertedLayout.Controls.Add(SelectionComboBox);
            promptForSelectionFormlayoutControl1ConvertedLayout.Controls.Add(okButton_);
            promptForSelectionFormlayoutControl1ConvertedLayout.Controls.Add(cancelButton_);
            promptForSelectionFormlayoutControl1ConvertedLayout.Dock = DockStyle.Fill;
            promptForSelectionFormlayoutControl1ConvertedLayout.Location = new Point(0, 0);
            promptForSelectionFormlayoutControl1ConvertedLayout.Name = "PromptForSelectionFormlayoutControl1ConvertedLayout";
            promptForSelectionFormlayoutControl1ConvertedLayout.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new Rectangle(374, 1, 650, 400);
            promptForSelectionFormlayoutControl1ConvertedLayout.Root = Root;
            promptForSelectionFormlayoutControl1ConvertedLayout.Size = new Size(352, 98);
            promptForSelectionFormlayoutControl1ConvertedLayout.TabIndex = 4;
            // 
            // PromptLabel
            // 
            PromptLabel.Appearance.Options.UseTextOptions = true;
            PromptLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            PromptLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            PromptLabel.Location = new Point(12, 12);
            PromptLabel.Name = "promptLabel";
            PromptLabel.Size = new Size(328, 24);
            PromptLabel.StyleController = promptForSelectionFormlayoutControl1ConvertedLayout;
            PromptLabel.TabIndex = 4;
            PromptLabel.Text = "<prompt text goes here>";
            // 
            // SelectionComboBox
            // 
            SelectionComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            SelectionComboBox.Location = new Point(12, 40);
            SelectionComboBox.Name = "selectionComboBox";
            RepositoryItemComboBox reposSelectionComboBox_ = SelectionComboBox.Properties;

            reposSelectionComboBox_.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            reposSelectionComboBox_.DropDownRows = 15;
            reposSelectionComboBox_.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            SelectionComboBox.Size = new Size(328, 20);
            SelectionComboBox.StyleController = promptForSelectionFormlayoutControl1ConvertedLayout;
            SelectionComboBox.TabIndex = 1;
            // 
            // okButton_
            // 
            okButton_.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton_.DialogResult = DialogResult.OK;
            okButton_.Location = new Point(168, 64);
            okButton_.Name = "okButton";
            okButton_.Size = new Size(85, 22);
            okButton_.StyleController = promptForSelectionFormlayoutControl1ConvertedLayout;
            okButton_.TabIndex = 2;
            okButton_.Text = "&OK";
            // 
            // Root
            // 
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            Root.GroupBordersVisible = false;

            Root.Items.AddRange(new BaseLayoutItem[] { selectionComboBoxitem, okButtonitem, cancelButtonitem, emptySpaceItem1, layoutControlItem1 });
            Root.Name = "Root";
            Root.Size = new Size(352, 98);
            Root.TextVisible = false;
            // 
            // selectionComboBoxitem
            // 
            selectionComboBoxitem.Control = SelectionComboBox;
            selectionComboBoxitem.Location = new Point(0, 28);
            selectionComboBoxitem.Name = "selectionComboBoxitem";
            selectionComboBoxitem.Size = new Size(332, 24);
            selectionComboBoxitem.TextVisible = false;
            // 
            // okButtonitem
            // 
            okButtonitem.Control = okButton_;
            okButtonitem.Location = new Point(156, 52);
            okButtonitem.MaxSize = new Size(89, 26);
            okButtonitem.MinSize = new Size(89, 26);
            okButtonitem.Name = "okButtonitem";
            okButtonitem.Size = new Size(89, 26);
            okButtonitem.SizeConstraintsType = SizeConstraintsType.Custom;
            okButtonitem.TextVisible = false;
            // 
            // cancelButtonitem
            // 
            cancelButtonitem.Control = cancelButton_;
            cancelButtonitem.Location = new Point(245, 52);
            cancelButtonitem.MaxSize = new Size(87, 26);
            cancelButtonitem.MinSize = new Size(87, 26);
            cancelButtonitem.Name = "cancelButtonitem";
            cancelButtonitem.Size = new Size(87, 26);
            cancelButtonitem.SizeConstraintsType = SizeConstraintsType.Custom;
            cancelButtonitem.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            emptySpaceItem1.Location = new Point(0, 52);
            emptySpaceItem1.Name = "emptySpaceItem1";
            emptySpaceItem1.Size = new Size(156, 26);
            // 
            // layoutControlItem1
            // 
            layoutControlItem1.Control = PromptLabel;
            layoutControlItem1.Location = new Point(0, 0);
            layoutControlItem1.MinSize = new Size(14, 17);
            layoutControlItem1.Name = "layoutControlItem1";
            layoutControlItem1.Size = new Size(332, 28);
            layoutControlItem1.SizeConstraintsType = SizeConstraintsType.Custom;
            layoutControlItem1.TextVisible = false;
            // 
            // PromptForSelectionForm
            // 
            AcceptButton = okButton_;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            CancelButton = cancelButton_;
            ClientSize = new Size(352, 98);
            ControlBox = false;
            Controls.Add(promptForSelectionFormlayoutControl1ConvertedLayout);
            MinimumSize = new Size(332, 130);
            Name = "PromptForSelectionForm";
            SizeGripStyle = SizeGripStyle.Show;
            StartPosition = FormStartPosition.CenterParent;
            Text = "PromptForSelectionForm";
            ((System.ComponentModel.ISupportInitialize)(promptForSelectionFormlayoutControl1ConvertedLayout)).EndInit();
            promptForSelectionFormlayoutControl1ConvertedLayout.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(SelectionComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(Root)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(selectionComboBoxitem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(okButtonitem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(cancelButtonitem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItem1)).EndInit();
            ResumeLayout(false);
        }

        private LayoutControl promptForSelectionFormlayoutControl1ConvertedLayout;
    }
}
