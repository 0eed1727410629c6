namespace App.Experimentation
{

    partial class ExperimentResultsGridView : App.Grid.TimeEditors.ResultsViewBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExperimentResultsGridView));
            ((System.ComponentModel.ISupportInitialize)(this.ResultsPivot)).BeginInit();
            this.SuspendLayout();
            // 
            // ResultsPivot
            // 
            this.ResultField.Visible = true;
            this.AggAverage.CellFormat.FormatString = "N4";
            this.AggAverage.CellFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.AggAverage.Options.ShowGrandTotal = false;
            this.AggHighHalfWidth.CellFormat.FormatString = "N4";
            this.AggHighHalfWidth.CellFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.AggHighHalfWidth.Options.ShowGrandTotal = false;
            this.AggHighHalfWidth.Visible = true;
            this.AggHigh.AreaIndex = 2;
            this.AggHigh.CellFormat.FormatString = "N4";
            this.AggHigh.CellFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.AggHigh.Options.ShowGrandTotal = false;
            this.AggHigh.Visible = true;
            this.AggLow.AreaIndex = 3;
            this.AggLow.CellFormat.FormatString = "N4";
            this.AggLow.CellFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.AggLow.Options.ShowGrandTotal = false;
            this.AggLow.Visible = true;
            this.ColumnHide.CellFormat.FormatString = "N4";
            this.ColumnHide.CellFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.ColumnHide.Options.ShowGrandTotal = false;
            resources.ApplyResources(this, "$this");
            this.Name = "ExperimentResultsGridView";
            ((System.ComponentModel.ISupportInitialize)(this.ResultsPivot)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
