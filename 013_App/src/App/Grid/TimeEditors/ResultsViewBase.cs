using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraPivotGrid;
using Dorvetec.Subdermal;
using App.Editors;
using Commands;

namespace App.Grid.TimeEditors
{
    /// <summary>
    /// The base of the results grids: a pivot of the results, and a status label that shows the text
    /// of the command each grid names as its LabelUpdateCommand.
    /// </summary>
    internal abstract class ResultsViewBase : XtraUserControl
    {
        private readonly IContainer components = new Container();
        private readonly CommandBinder commandBinder;
        private readonly LabelControl statusLabel;
        private App.Caching.NamedViewsHolder results;
        protected PivotGridControl ResultsPivot;
        protected PivotGridField ResultField;
        protected PivotGridField AggAverage;
        protected PivotGridField AggHighHalfWidth;
        protected PivotGridField AggHigh;
        protected PivotGridField AggLow;
        protected PivotGridField ColumnHide;

        protected ResultsViewBase(CommandManager commandManager)
        {
            this.ResultsPivot = new PivotGridControl();
            this.ResultsPivot.Dock = DockStyle.Fill;
            this.ResultField = new PivotGridField();
            // The aggregate fields carry cell formats in the grids' designer code, so they sit in
            // the data area.
            this.AggAverage = new PivotGridField { Area = PivotArea.DataArea };
            this.AggHighHalfWidth = new PivotGridField { Area = PivotArea.DataArea };
            this.AggHigh = new PivotGridField { Area = PivotArea.DataArea };
            this.AggLow = new PivotGridField { Area = PivotArea.DataArea };
            this.ColumnHide = new PivotGridField { Area = PivotArea.DataArea };
            this.ResultsPivot.Fields.AddRange(new PivotGridField[] { this.ResultField, this.AggAverage, this.AggHighHalfWidth, this.AggHigh, this.AggLow, this.ColumnHide });

            this.statusLabel = new LabelControl();
            this.statusLabel.Dock = DockStyle.Top;
            this.Controls.Add(this.ResultsPivot);
            this.Controls.Add(this.statusLabel);

            this.commandBinder = new CommandBinder(this.components);
            this.commandBinder.SetCommand(this.statusLabel, this.LabelUpdateCommand);
            this.commandBinder.CommandManager = commandManager;
        }

        /// <summary>
        /// The results the grid shows: the pivot summarises the source's summary data.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public App.Caching.NamedViewsHolder Results
        {
            get { return this.results; }
            set
            {
                this.results = value;
                this.ResultsPivot.DataSource = value.SummaryData;
            }
        }

        /// <summary>
        /// The results pivot, under the name the interactive grid's designer code uses.
        /// </summary>
        protected PivotGridControl ResultsGrid
        {
            get { return this.ResultsPivot; }
        }

        /// <summary>
        /// The command whose text the status label shows.
        /// </summary>
        protected abstract DorvetecCommand LabelUpdateCommand { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
