namespace App.Dashboards {
	partial class DrillDownForm {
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ResultsGrid = new System.Windows.Forms.DataGridView();
            this.replicationNumberDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.valueDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.statisticsReturnValueBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ResultsGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statisticsReturnValueBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // ResultsGrid
            // 
            this.ResultsGrid.AllowUserToResizeRows = false;
            this.ResultsGrid.AutoGenerateColumns = false;
            this.ResultsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.ResultsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ResultsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.replicationNumberDataGridViewTextBoxColumn,
            this.valueDataGridViewTextBoxColumn});
            this.ResultsGrid.DataSource = this.statisticsReturnValueBindingSource;
            this.ResultsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResultsGrid.Location = new System.Drawing.Point(0, 0);
            this.ResultsGrid.Name = "grid";
            this.ResultsGrid.ReadOnly = true;
            this.ResultsGrid.RowHeadersVisible = false;
            this.ResultsGrid.Size = new System.Drawing.Size(284, 261);
            this.ResultsGrid.TabIndex = 0;
            // 
            // replicationNumberDataGridViewTextBoxColumn
            // 
            this.replicationNumberDataGridViewTextBoxColumn.DataPropertyName = "ReplicationNumber";
            this.replicationNumberDataGridViewTextBoxColumn.HeaderText = "Replication #";
            this.replicationNumberDataGridViewTextBoxColumn.Name = "replicationNumberDataGridViewTextBoxColumn";
            this.replicationNumberDataGridViewTextBoxColumn.ReadOnly = true;
            this.replicationNumberDataGridViewTextBoxColumn.Width = 101;
            // 
            // valueDataGridViewTextBoxColumn
            // 
            this.valueDataGridViewTextBoxColumn.DataPropertyName = "Value";
            this.valueDataGridViewTextBoxColumn.HeaderText = "Value";
            this.valueDataGridViewTextBoxColumn.Name = "valueDataGridViewTextBoxColumn";
            this.valueDataGridViewTextBoxColumn.ReadOnly = true;
            this.valueDataGridViewTextBoxColumn.Width = 60;
            // 
            // statisticsReturnValueBindingSource
            // 
            this.statisticsReturnValueBindingSource.DataSource = typeof(Dorvetec.Containers.StatisticsReturnValue);
            // 
            // DrillDownForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.ResultsGrid);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExperimentResultsDrillDown";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Detailed Data";
            ((System.ComponentModel.ISupportInitialize)(this.ResultsGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statisticsReturnValueBindingSource)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion

        public System.Windows.Forms.DataGridView ResultsGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn replicationNumberDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn valueDataGridViewTextBoxColumn;
        private System.Windows.Forms.BindingSource statisticsReturnValueBindingSource;
	}
}
