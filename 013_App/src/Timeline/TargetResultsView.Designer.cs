namespace Timeline
{
    partial class TargetResultsView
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TargetResultsView));
            this.commandBinder = new App.Editors.CommandBinder(this.components);
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.smoreView1 = new ChartView();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.BackColor = System.Drawing.Color.Red;
            this.labelControl1.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            this.commandBinder.SetDorvetecCommand(this.labelControl1, Dorvetec.Subdermal.DorvetecCommand.PlanAndRiskAnalysisResultsStatus);
            // 
            // smoreView1
            // 
            resources.ApplyResources(this.smoreView1, "smoreView1");
            this.smoreView1.HScrollValue = 0;
            this.smoreView1.Title = null;
            this.smoreView1.Name = "smoreView1";
            this.smoreView1.NoResults = null;
            this.smoreView1.ValueSelector = null;
            this.smoreView1.Subtitle = null;
            this.smoreView1.VScrollValue = 0;
            this.smoreView1.AddChartPointHandler(new System.EventHandler<ChartView.ChartPointEventArgs>(this.OnValueSelector));
            // 
            // TargetResultsView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.smoreView1);
            this.Controls.Add(this.labelControl1);
            this.Name = "TargetResultsView";
            this.ResumeLayout(false);

        }

        #endregion

        private App.Editors.CommandBinder commandBinder;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private ChartView smoreView1;
    }
}
