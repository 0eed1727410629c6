// Stand-in for the dashboard library's designer (DevExpress.DashboardWin.DashboardDesigner), a whole engine: a WinForms
// control that shows the dashboard being designed as the viewer does (see DashboardPresenter), selects an item when it
// is clicked, tells when a dashboard is loaded, and asks its host about closing when the window it is on closes.
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardWin
{
    public class DashboardDesigner : Control
    {
        private readonly DashboardPresenter presenter;
        private Form form;

        public DashboardDesigner()
        {
            presenter = new DashboardPresenter(this);
            presenter.DataLoading += (sender, e) => DataLoading?.Invoke(this, e);
            presenter.ItemControlUpdated += (sender, e) => DashboardItemControlUpdated?.Invoke(this, e);
            presenter.ItemSelected += (sender, e) => SelectedDashboardItem = e.Item;
        }

        public event EventHandler<DashboardCreatingEventArgs> DashboardCreating;

        public event EventHandler<DashboardOpeningEventArgs> DashboardOpening;

        public event EventHandler<DashboardClosingEventArgs> DashboardClosing;

        public event EventHandler<DashboardSavingEventArgs> DashboardSaving;

        public event EventHandler<DashboardLoadedEventArgs> DashboardLoaded;

        public event EventHandler<DataLoadingEventArgs> DataLoading;

        public event EventHandler<DashboardItemControlEventArgs> DashboardItemControlUpdated;

        /// <summary>Asks the host for the control of a custom item; the stand-in's dashboards hold none.</summary>
        public event EventHandler<CustomDashboardItemControlCreatingEventArgs> CustomDashboardItemControlCreating;

        /// <summary>Raised for an Excel source before its file is read; the stand-in reads no Excel sources.</summary>
        public event EventHandler<ExcelDataSourceBeforeFillEventArgs> AsyncExcelDataSourceBeforeFill;

        public DataSourceWizardSettings DataSourceWizard { get; } = new DataSourceWizardSettings();

        public IDataSourceWizardCustomizationService DataSourceWizardCustomizationService { get; set; }

        public Dashboard Dashboard => presenter.Dashboard;

        public DashboardItem SelectedDashboardItem { get; private set; }

        public IDashboardDataSource SelectedDataSource { get; set; }

        /// <summary>Whether the dashboard changed since it was loaded or saved.</summary>
        internal bool IsDashboardModified { get; set; }

        public void LoadDashboard(Stream stream)
        {
            presenter.Load(stream);
            SelectedDashboardItem = Dashboard.Items.Count > 0 ? Dashboard.Items[0] : null;
            IsDashboardModified = false;
            DashboardLoaded?.Invoke(this, new DashboardLoadedEventArgs(Dashboard));
        }

        public Control GetUnderlyingControl(string dashboardItemName) => presenter.GetUnderlyingControl(dashboardItemName);

        public MultiDimensionalData GetItemData(string dashboardItemName) => presenter.GetItemData(dashboardItemName);

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (form != null)
                form.FormClosing -= OnFormClosing;
            form = FindForm();
            if (form != null)
                form.FormClosing += OnFormClosing;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (Dashboard != null)
                DashboardClosing?.Invoke(this, new DashboardClosingEventArgs(Dashboard, IsDashboardModified));
        }
    }
}
