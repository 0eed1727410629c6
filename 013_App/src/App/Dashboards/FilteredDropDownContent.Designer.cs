#nullable disable
namespace App.Dashboards {
    partial class FilteredDropDownContent {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilteredDropDownContent));
            filterTextEdit = new DevExpress.XtraEditors.TextEdit();
            itemsListBox = new DevExpress.XtraEditors.ListBoxControl();
            ((((System.ComponentModel.ISupportInitialize)(filterTextEdit.Properties)))).BeginInit();
            ((((System.ComponentModel.ISupportInitialize)(itemsListBox)))).BeginInit();
            SuspendLayout();
            // 
            // textEdit1
            // 
            resources.ApplyResources(filterTextEdit, "textEdit1");
            filterTextEdit.Name = "textEdit1";
            filterTextEdit.Properties.NullValuePrompt = resources.GetString("textEdit1.Properties.NullValuePrompt");
            filterTextEdit.EditValueChanged += new System.EventHandler(FilterTextEdit_EditValueChanged);
            // 
            // listBoxControl1
            // 
            resources.ApplyResources(itemsListBox, "listBoxControl1");
            itemsListBox.Name = "listBoxControl1";
            itemsListBox.MouseClick += new System.Windows.Forms.MouseEventHandler(ItemsListBox_MouseClick);
            // 
            // FilteredDropDownContentUserControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(itemsListBox);
            Controls.Add(filterTextEdit);
            Name = "FilteredDropDownContentUserControl";
            Load += new System.EventHandler(FilteredDropDownContent_Load);
            ((((System.ComponentModel.ISupportInitialize)(filterTextEdit.Properties)))).EndInit();
            ((((System.ComponentModel.ISupportInitialize)(itemsListBox)))).EndInit();
            ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.TextEdit filterTextEdit;
        private DevExpress.XtraEditors.ListBoxControl itemsListBox;
    }
}
