using System.ComponentModel;
using App.Editors;
using App.ResourceLogs;
using App.Resources;

namespace App.Views
{
    class OutputView : DevExpress.XtraEditors.XtraUserControl
    {
        private IContainer components;
        private DevExpress.XtraGrid.GridControl outputMessagesGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView outputMessagesGridView;
        private OutputLogger dataItem;

        public OutputView()
        {
            this.InitializeComponent();
            this.outputMessagesGridView.OptionsFind.ShowCloseButton = false;
            this.outputMessagesGridView.OptionsFind.ShowFindButton = false;
            this.outputMessagesGridView.OptionsFind.FindNullPrompt = ImageResources.OutputView_FindPanel_FindNullPrompt;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OutputLogger ItemSource
        {
            get
            {
                return this.dataItem;
            }

            set
            {
                if (this.dataItem != null)
                    this.dataItem.ContentTypeChanged -= this.onFilterChanged;

                this.outputMessagesGridControl.DataSource = null;
                if (this.dataItem != null)
                    this.dataItem.CurrentLines.ListChanged -= this.UpdateRows;
                this.dataItem = value;
                if (this.dataItem != null)
                {
                    this.dataItem.ContentTypeChanged += this.onFilterChanged;
                    this.outputMessagesGridControl.DataSource = this.dataItem.CurrentLines;
                    this.dataItem.CurrentLines.ListChanged += this.UpdateRows;
                }
            }
        }

        private void UpdateRows(object sender, ListChangedEventArgs e)
        {
            // update the scrollbar position
            outputMessagesGridView.MoveLastVisible();
        }

        private void onFilterChanged(object sender, OutputChangedEventArgs e)
        {
            e.PreviousItems.ListChanged -= this.UpdateRows;
            outputMessagesGridControl.DataSource = e.CurrentItems;
            e.CurrentItems.ListChanged += this.UpdateRows;
        }


        /// <summary>
        /// Visually activate the find panel
        /// </summary>
        public void ShowFind()
        {
            // don't mess with it if it is already on
            if (this.outputMessagesGridView.IsFindPanelVisible == false)
            {
                // turn on the find panel
                this.outputMessagesGridView.ShowFindPanel();

                this.outputMessagesGridView.OptionsFind.AlwaysVisible = true;
            }
        }

        /// <summary>
        /// Hides the search panel option
        /// </summary>
        public void HideFind()
        {
            // don't mess with it if it was turned off in the first place
            if (this.outputMessagesGridView.IsFindPanelVisible == true)
            {
                // ensure that we hide the search strip (anyway and anytime we need to hide it)
                this.outputMessagesGridView.OptionsFind.AlwaysVisible = false;
                this.outputMessagesGridView.HideFindPanel();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.outputMessagesGridControl = new DevExpress.XtraGrid.GridControl();
            this.outputMessagesGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.outputMessagesGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.outputMessagesGridView)).BeginInit();
            this.SuspendLayout();

            //
            // outputMessagesGridControl
            //
            this.outputMessagesGridControl.CausesValidation = false;
            this.outputMessagesGridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outputMessagesGridControl.Location = new System.Drawing.Point(0, 0);
            this.outputMessagesGridControl.MainView = this.outputMessagesGridView;
            this.outputMessagesGridControl.Name = "outputMessagesGridControl";
            this.outputMessagesGridControl.Size = new System.Drawing.Size(400, 200);
            this.outputMessagesGridControl.TabIndex = 0;
            this.outputMessagesGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.outputMessagesGridView });
            //
            // outputMessagesGridView
            //
            this.outputMessagesGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this.outputMessagesGridView.GridControl = this.outputMessagesGridControl;
            this.outputMessagesGridView.Name = "gridView1";
            this.outputMessagesGridView.OptionsBehavior.Editable = false;
            this.outputMessagesGridView.OptionsView.ShowColumnHeaders = false;
            this.outputMessagesGridView.OptionsView.ShowGroupPanel = false;
            this.outputMessagesGridView.OptionsView.ShowHorizontalLines = DevExpress.Utils.DefaultBoolean.True;
            this.outputMessagesGridView.OptionsView.ShowIndicator = false;
            this.outputMessagesGridView.OptionsView.ShowVerticalLines = DevExpress.Utils.DefaultBoolean.False;
            //
            // OutputView
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.outputMessagesGridControl);
            this.Name = "OutputView";
            this.Size = new System.Drawing.Size(400, 200);
            ((System.ComponentModel.ISupportInitialize)(this.outputMessagesGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.outputMessagesGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
