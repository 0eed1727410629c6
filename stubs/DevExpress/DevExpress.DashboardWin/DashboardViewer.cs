// Stand-in for the dashboard library's viewer (DevExpress.DashboardWin.DashboardViewer), a whole engine: a WinForms
// control that loads a dashboard layout, asks the host for its data and shows its items (see DashboardPresenter), with
// an export service in its service container.
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardWin.ServiceModel;

namespace DevExpress.DashboardWin
{
    public class DashboardViewer : Control, ISupportInitialize
    {
        private readonly DashboardPresenter presenter;

        public DashboardViewer()
        {
            presenter = new DashboardPresenter(this);
            presenter.DataLoading += (sender, e) => DataLoading?.Invoke(this, e);
            presenter.ItemControlCreated += (sender, e) => DashboardItemControlCreated?.Invoke(this, e);
            presenter.ItemControlUpdated += (sender, e) => DashboardItemControlUpdated?.Invoke(this, e);
            ServiceContainer.AddService(typeof(IDashboardExportService), new DashboardExportService(this));
        }

        public DashboardViewer(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event EventHandler<DataLoadingEventArgs> DataLoading;

        public event EventHandler<DashboardItemControlEventArgs> DashboardItemControlCreated;

        public event EventHandler<DashboardItemControlEventArgs> DashboardItemControlUpdated;

        /// <summary>Asks the host for the control of a custom item; the stand-in's dashboards hold none.</summary>
        public event EventHandler<CustomDashboardItemControlCreatingEventArgs> CustomDashboardItemControlCreating;

        /// <summary>Raised for an Excel source before its file is read; the stand-in reads no Excel sources.</summary>
        public event EventHandler<ExcelDataSourceBeforeFillEventArgs> AsyncExcelDataSourceBeforeFill;

        public IServiceContainer ServiceContainer { get; } = new ServiceContainer();

        public DataSourceOptions DataSourceOptions { get; } = new DataSourceOptions();

        public Dashboard Dashboard
        {
            get => presenter.Dashboard;
            set => presenter.Dashboard = value;
        }

        public DashboardParameterDescriptorCollection Parameters => presenter.Parameters;

        public void LoadDashboard(Stream stream) => presenter.Load(stream);

        public void ReloadData() => presenter.ReloadData();

        public bool CanClearMasterFilter(string dashboardItemName) => presenter.CanClearMasterFilter(dashboardItemName);

        public void ClearMasterFilter(string dashboardItemName) => presenter.ClearMasterFilter(dashboardItemName);

        public Control GetUnderlyingControl(string dashboardItemName) => presenter.GetUnderlyingControl(dashboardItemName);

        public MultiDimensionalData GetItemData(string dashboardItemName) => presenter.GetItemData(dashboardItemName);

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Writes the dashboard (or the one item asked for) as text: title, then each item with its rows.</summary>
        private class DashboardExportService : IDashboardExportService
        {
            private readonly DashboardViewer viewer;

            public DashboardExportService(DashboardViewer viewer)
            {
                this.viewer = viewer;
            }

            public event EventHandler BeforeExport;

            public void PerformExport(string filePath, ExportInfo info, DashboardState state)
            {
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    PerformExport(stream, info, state);
            }

            public void PerformExport(Stream stream, ExportInfo info, DashboardState state)
            {
                BeforeExport?.Invoke(this, EventArgs.Empty);
                Dashboard dashboard = viewer.Dashboard ?? throw new InvalidOperationException("No dashboard is loaded.");
                var writer = new StreamWriter(stream);
                writer.WriteLine(dashboard.Title.Text);
                foreach (DashboardItem item in dashboard.Items.Where(i => string.IsNullOrEmpty(info?.DashboardItemName) || i.ComponentName == info.DashboardItemName))
                {
                    writer.WriteLine();
                    writer.WriteLine(item.Name);
                    if (viewer.GetUnderlyingControl(item.ComponentName) is DevExpress.XtraGrid.GridControl grid && grid.DataSource is System.Collections.IEnumerable rows)
                        foreach (object row in rows)
                            writer.WriteLine(string.Join("\t", TypeDescriptor.GetProperties(row).Cast<PropertyDescriptor>().Select(p => Convert.ToString(p.GetValue(row)))));
                }
                writer.Flush();
            }

            /// <summary>The stand-in builds no export report.</summary>
            public IReportHolder GetExportReport(ExportInfo info, DashboardState state) => null;
        }
    }
}
