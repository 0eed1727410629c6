using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using App.Adapters2;
using App.Editors;
using App.ListViews;
using Commands;

namespace App.Drawing
{
    /// <summary>
    /// The log views' control: the presenter's log in a grid, whose filtered rows and filter string
    /// the presenter reads and sets; a status label shows the text of the presenter's label command,
    /// and the presenter's notification stands in place of the grid while the log is empty. A column
    /// focused in the grid is the presenter's selected column, and a column the presenter selects is
    /// focused.
    /// </summary>
    internal class LogGridView : XtraUserControl, IFilterableRows
    {
        private readonly IContainer components = new Container();
        private readonly IExpressionLogView presenter;
        private readonly GridControl gridControl = new GridControl();
        private readonly GridView gridView;
        private readonly LabelControl emptyListLabel = new LabelControl();

        public LogGridView(IExpressionLogView presenter, CommandManager commandManager)
        {
            this.presenter = presenter;
            this.gridView = new GridView(this.gridControl);
            this.gridView.OptionsBehavior.Editable = false;
            this.gridControl.Dock = DockStyle.Fill;
            this.gridControl.DataSource = presenter.Log;
            this.emptyListLabel.Dock = DockStyle.Fill;
            this.emptyListLabel.Text = presenter.EmptyListNotification;
            var statusLabel = new LabelControl { Dock = DockStyle.Top };
            this.Controls.Add(this.gridControl);
            this.Controls.Add(this.emptyListLabel);
            this.Controls.Add(statusLabel);

            var commandBinder = new CommandBinder(this.components);
            commandBinder.SetCommand(statusLabel, presenter.LabelUpdateCommand);
            commandBinder.CommandManager = commandManager;

            this.gridView.ColumnFilterChanged += (sender, e) => presenter.FilterChanged();
            this.gridView.FocusedColumnChanged += (sender, e) => presenter.ColumnSelected(this.gridView.FocusedColumn?.FieldName);
            presenter.ColumnNeedsSelected += this.SelectColumn;
            presenter.Log.ListChanged += this.OnLogChanged;
            presenter.SetLogView(this);
            this.ShowLogOrNotification();
        }

        public IEnumerable GetFilteredRows() => Enumerable.Range(0, this.gridView.RowCount).Select(this.gridView.GetRow).ToList();

        public string FilterString
        {
            get => this.gridView.ActiveFilterString;
            set => this.gridView.ActiveFilterString = value;
        }

        private void SelectColumn(string columnName)
        {
            this.gridView.FocusedColumn = this.gridView.Columns.ColumnByFieldName(columnName) ?? this.gridView.FocusedColumn;
        }

        /// <summary>A run may change the log on a thread of its own; the control changes on its own thread.</summary>
        private void OnLogChanged(object sender, ListChangedEventArgs e)
        {
            if (this.InvokeRequired)
                this.BeginInvoke(new MethodInvoker(this.ShowLogOrNotification));
            else
                this.ShowLogOrNotification();
        }

        private void ShowLogOrNotification()
        {
            this.gridControl.Visible = this.presenter.Log.Count > 0;
            this.emptyListLabel.Visible = !this.gridControl.Visible;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.presenter.SetLogView(null);
                this.presenter.ColumnNeedsSelected -= this.SelectColumn;
                this.presenter.Log.ListChanged -= this.OnLogChanged;
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
