/*
 * Shows a report model's dashboard in a DevExpress viewer and keeps it in step with the model's
 * data. DashboardReportView loads the dashboard XML from the report and, when caching is on, turns
 * its object data sources into file extracts through DashboardExtractor. It feeds each source's
 * rows from the report while data loads and rewrites source and item filters from the selected
 * manual parameters. Changes raised by the report or by bound lists are merged into one deferred
 * ReloadData, which refreshes extract files and reloads data only while the viewer is topmost on
 * screen. The attacher classes hook the viewer's custom item creation so that Sankey and Gantt
 * items get controls that draw their rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardWin;
using DevExpress.DashboardWin.ServiceModel;
using DevExpress.XtraCharts;
using Dorvetec.Containers;
using App.Adapters;
using App.Editors;
using App.Grid.TimeEditors;
using App.ResourceLocations;
using App.Views;
using AutoCompleteUi;
using Commands;
using Csv;
using Presentation;

namespace App.Dashboards
{
    /// <summary>
    /// The user control that hosts the viewer and the notification bar. The report model is fixed
    /// at construction, and its events drive every later load and reload.
    /// </summary>
    internal class DashboardReportView : DevExpress.XtraEditors.XtraUserControl
    {
        private readonly DashboardReportBase report;
        /// <summary>
        /// Binding lists whose ListChanged is subscribed to. They are filled only on the
        /// extract-caching path of LoadDashboardAsync and are emptied by DetachBoundLists before
        /// each load and on disposal.
        /// </summary>
        private readonly List<IBindingList> boundLists = new List<IBindingList>();
        /// <summary>
        /// Untranslated filter text per data source or dashboard item. ApplyParameterFilters saves
        /// it the first time it rewrites that object, and RestoreFilters removes it again, so
        /// translation always starts from the dashboard's own text.
        /// </summary>
        private Dictionary<object, string> originalFilters = new Dictionary<object, string>();
        private readonly DashboardExtractor<DashboardReportBase, object> extractor;
        /// <summary>
        /// True while a ReloadData is queued or is waiting for the viewer to come on screen.
        /// ScheduleReload posts nothing more while it is set.
        /// </summary>
        private bool reloadPending;
        private IContainer components;
        private DevExpress.DashboardWin.DashboardViewer dashboardViewer;
        private NotificationBar notificationBar;

        public DashboardReportBase GetReportModel() => report;

        private DashboardExtractor<DashboardReportBase, object> Extractor => extractor;

        /// <summary>
        /// Registers the extract driver once per type, before any instance creates an extractor
        /// that names it.
        /// </summary>
        static DashboardReportView() => DevExpress.DashboardCommon.ExtractDriverStorage.RegisterCustomDriver(ExtractDriver.GetDriverName(), ExtractDriver.GetInstance());

        public DashboardReportView(DashboardReportBase reportModel, CommandManager commandManager)
        {
            InitializeComponent();
            // The DisposeNotifier sits in the container that Dispose disposes and carries
            // OnComponentsDisposed, which unhooks the bound lists.
            components?.Add(new DisposeNotifier(OnComponentsDisposed));
            // Stays hidden until LoadDashboardAsync loads a dashboard without error.
            dashboardViewer.Visible = false;
            report = reportModel;
            report.AddRefreshed(OnRefreshed);
            report.AddParameterProvider(GetStringParameterNames);
            report.AddDataChanged(OnReportDataChanged);
            dashboardViewer.DataLoading += OnDataLoading;
            dashboardViewer.DashboardItemControlCreated += OnItemControlCreated;
            dashboardViewer.AsyncExcelDataSourceBeforeFill += OnExcelDataSourceBeforeFill;
            // The viewer's export service is swapped for a wrapper that runs each export call
            // inside DeserializationSettings.InvokeTrusted. When no such service is registered,
            // the container is left as it is.
            if (dashboardViewer.ServiceContainer.GetService(typeof(IDashboardExportService)) is IDashboardExportService exportService)
            {
                dashboardViewer.ServiceContainer.RemoveService(typeof(IDashboardExportService));
                dashboardViewer.ServiceContainer.AddService(typeof(IDashboardExportService), new ExportServiceWrapper(exportService));
            }
            // Rows come from the report by data source name and files come from
            // GetExtractFileAsync. Nothing is done after each source is extracted.
            extractor = new DashboardExtractor<DashboardReportBase, object>((name, model, context) => model.GetDataValue(name), GetExtractFileAsync, (name, model) => { }, ExtractDriver.GetDriverName());
            dashboardViewer.DashboardItemControlUpdated += OnItemControlUpdated;
            SankeyItemAttacher sankeyAttacher = new SankeyItemAttacher();
            // Each custom item kind's metadata type is registered before its attacher hooks the
            // viewer's control creation for that kind.
            DevExpress.DashboardCommon.Dashboard.CustomItemMetadataTypes.Register<Dorvetec.Controls.SankeyItemMetadata>();
            sankeyAttacher.AttachViewer(dashboardViewer);
            GanttItemAttacher ganttAttacher = new GanttItemAttacher();
            DevExpress.DashboardCommon.Dashboard.CustomItemMetadataTypes.Register<Dorvetec.Controls.GanttItemMetadata>();
            ganttAttacher.AttachViewer(dashboardViewer);
        }

        public async Task ReloadDashboardAsync()
        {
            await LoadDashboardAsync();
            await LoadDashboardAsync();
        }

        /// <summary>
        /// Runs posted to the UI thread through BeginInvoke. The 100 ms delay lets further changes
        /// arrive before the work starts, and ConfigureAwait(true) resumes on the UI thread.
        /// </summary>
        private async void ReloadData()
        {
            await Task.Delay(100).ConfigureAwait(true);
            if (dashboardViewer.Disposing || dashboardViewer.IsDisposed)
            {
                return;
            }

            // While the viewer is not topmost on screen, the method posts itself again and
            // returns, so it keeps retrying until the view is shown. reloadPending stays true
            // meanwhile, which stops ScheduleReload from queuing more copies.
            if (!ControlScreenExtensions.IsTopmostOnScreen(dashboardViewer))
            {
                if (IsHandleCreated)
                {
                    _ = BeginInvoke(ReloadData);
                }

                return;
            }

            // Cleared before the work starts, so a change that arrives during this reload
            // schedules another one.
            reloadPending = false;
            if (dashboardViewer.Dashboard != null)
            {
                using IProgressReporter progress = CreateProgress("Updating data extracts...");
                // Each extract file is rewritten from its source. A failure is passed to the
                // host's a method and shown through NotifyError, and the loop then moves on to the
                // next source.
                foreach (DashboardExtractDataSource dashboardExtractDataSource in dashboardViewer.Dashboard.DataSources.OfType<DashboardExtractDataSource>())
                {
                    try
                    {
                        dashboardExtractDataSource.UpdateExtractFile();
                    }
                    catch (Exception ex)
                    {
                        report.GetHost().a(ex);
                        report.GetHost().A()?.NotifyError("Exception when attempting to update a datasource extract. The dashboard may no longer reflect the actual data." + "\nThe full exception has been logged to the DorvetecActions.log file." + "\n\nMessage: " + ex.Message + ".", false);
                    }
                }
            }

            // Data is reloaded inside the report's data scope. Afterwards, every range filter item
            // whose master filter can be cleared is cleared, so its selection starts over with the
            // new data.
            using (report.BeginDataScope())
            {
                dashboardViewer.ReloadData();
                if (dashboardViewer != null && dashboardViewer.Dashboard != null)
                {
                    foreach (DashboardItem dashboardItem in dashboardViewer.Dashboard.Items)
                    {
                        if (dashboardItem is RangeFilterDashboardItem && dashboardViewer.CanClearMasterFilter(dashboardItem.ComponentName))
                        {
                            dashboardViewer.ClearMasterFilter(dashboardItem.ComponentName);
                        }
                    }
                }
            }

            // Shows the report's missing-data summary, or hides the bar when the summary is empty.
            ShowNotification(report.GetMissingDataSummary());
        }

        private void OnComponentsDisposed(bool disposing) => DetachBoundLists();

        /// <summary>
        /// Called for each data source the viewer loads. It hands the source the report's object
        /// for that name, replacing the source's own data, then rewrites filters from the current
        /// parameters.
        /// </summary>
        private void OnDataLoading(object sender, DataLoadingEventArgs e)
        {
            if (report != null)
            {
                e.Data = report.GetDataValue(e.DataSourceName);
                e.OverwriteDataSourceProperty = true;
                ApplyParameterFilters();
            }
        }

        /// <summary>
        /// For a chart item, the report's matching chart item settings are applied to the chart's
        /// axes, using the argument values found in the item's current data. Other items, and
        /// charts without a diagram, are left as they are.
        /// </summary>
        private void OnItemControlUpdated(object sender, DashboardItemControlEventArgs e)
        {
            ChartControl chartControl = e.ChartControl;
            dashboardViewer.GetUnderlyingControl(e.DashboardItemName);
            if (chartControl != null && chartControl.Diagram != null)
            {
                DashboardChartItem chartItem = report.GetChartItem(e.DashboardItemName);
                if (chartItem != null)
                {
                    DashboardChartHelpers.ApplyAxisSettings(chartItem, e.ChartControl, DashboardChartHelpers.GetArgumentAxisValues(dashboardViewer.GetItemData(e.DashboardItemName), e.ChartControl));
                }
            }
        }

        /// <summary>
        /// In grids, Ctrl+C copies only the focused cell's display text and marks the key handled
        /// so the grid's own copy does not run. Pivot grids copy cells without field values.
        /// </summary>
        private void OnItemControlCreated(object sender, DashboardItemControlEventArgs e)
        {
            if (e.GridControl != null)
            {
                e.GridControl.ProcessGridKey += (gridSender, keyArgs) =>
                {
                    if (keyArgs.Control && keyArgs.KeyCode == Keys.C)
                    {
                        if (gridSender is DevExpress.XtraGrid.GridControl gridControl)
                        {
                            if (gridControl.DefaultView is DevExpress.XtraGrid.Views.Grid.GridView grid)
                            {
                                string text = grid.GetFocusedDisplayText();
                                Clipboard.Clear();
                                Clipboard.SetText(text);
                                keyArgs.Handled = true;
                            }
                        }
                    }
                };
            }

            if (e.PivotGridControl != null)
            {
                e.PivotGridControl.OptionsBehavior.CopyToClipboardWithFieldValues = false;
            }
        }

        /// <summary>
        /// The names of the loaded dashboard's string-typed parameters, given to the report as its
        /// parameter provider.
        /// </summary>
        private string[] GetStringParameterNames() => dashboardViewer.Dashboard.Parameters.Where(parameter => parameter.Type == typeof(string)).Select(parameter => parameter.Name).ToArray();

        /// <summary>
        /// The report's Refreshed event reloads the whole dashboard document, not just its data.
        /// </summary>
        private async void OnRefreshed(object sender, EventArgs e)
        {
            await LoadDashboardAsync();
        }

        /// <summary>
        /// Builds the dashboard stream, loads it into the viewer and restores state. The
        /// descriptors are copied first so that parameter selections made before the reload can be
        /// carried over by name afterwards.
        /// </summary>
        private async Task LoadDashboardAsync()
        {
            DashboardParameterDescriptor[] array = new DashboardParameterDescriptor[dashboardViewer.Parameters?.Count ?? 0];
            dashboardViewer.Parameters?.CopyTo(array, 0);
            // Unhooks the lists from the previous load so that handlers do not pile up across
            // reloads.
            DetachBoundLists();
            Dictionary<string, IBindingList> bindingListsByName = new Dictionary<string, IBindingList>();
            MemoryStream memoryStream = null;
            // With caching on, the XML is loaded into a Dashboard object, its object sources are
            // turned into file extracts, and the changed document is saved to memory. Otherwise
            // the XML is only upgraded and copied.
            if (report.GetHost()?.A()?.AppSettingsStorage?.CacheDashboardDatasources ?? false)
            {
                using (Stream sourceStream = report.OpenDashboardStream())
                {
                    if (sourceStream != null)
                    {
                        memoryStream = new MemoryStream();
                        XDocument sourceDocument = XDocument.Load(sourceStream);
                        Dashboard dashboard = new Dashboard();
                        DashboardDocumentUpgrader.UpgradeDocument(sourceDocument);
                        dashboard.LoadFromXDocument(sourceDocument);
                        using (IProgressReporter progress = CreateProgress("Building data extracts..."))
                        {
                            // For each object source, the report's binding list for that name is
                            // recorded once for change tracking. Progress reports the row count
                            // when the data is a collection, and "all" otherwise.
                            await Extractor.ExtractAllAsync(dashboard, report, dataSource =>
                            {
                                if (report.GetDataValue(dataSource.Name) is IBindingList bindingList && !bindingListsByName.ContainsKey(dataSource.Name))
                                {
                                    bindingListsByName[dataSource.Name] = bindingList;
                                }

                                progress?.OnProgress($"Building data extract for {(report.GetDataValue(dataSource.Name) is ICollection collection ? collection.Count.ToString() : "all")} rows of '{dataSource.Name}'...", 0d);
                            }, null);
                        }

                        // The saved document is upgraded again before it is written, just as the
                        // source was upgraded before loading.
                        XDocument extractedDocument = dashboard.SaveToXDocument();
                        DashboardDocumentUpgrader.UpgradeDocument(extractedDocument);
                        WriteXml(memoryStream, extractedDocument);
                    }
                }
            }
            else
            {
                memoryStream = new MemoryStream();
                using (Stream sourceStream = report.OpenDashboardStream())
                {
                    if (sourceStream != null)
                    {
                        XDocument sourceDocument = XDocument.Load(sourceStream);
                        DashboardDocumentUpgrader.UpgradeDocument(sourceDocument);
                        WriteXml(memoryStream, sourceDocument);
                    }
                }
            }

            // WriteXml leaves the position at the end; rewinding lets LoadDashboard read from the
            // start.
            if (memoryStream != null)
            {
                memoryStream.Position = 0L;
            }

            // Each bound list's ListChanged schedules one deferred reload.
            boundLists.AddRange(bindingListsByName.Values);
            foreach (IBindingList item in boundLists)
            {
                item.ListChanged += OnBoundListChanged;
            }

            using (report.BeginDataScope())
            {
                using Stream dashboardStream = memoryStream ?? report.OpenDashboardStream();
                bool loaded = false;
                if (dashboardStream != null)
                {
                    DateTime started = DateTime.UtcNow;
                    try
                    {
                        // Load errors are reported to the report and traced; the viewer is then
                        // hidden and its dashboard cleared. The load time is traced in either
                        // case.
                        dashboardViewer.LoadDashboard(dashboardStream);
                        dashboardViewer.Visible = true;
                        loaded = true;
                    }
                    catch (Exception ex)
                    {
                        loaded = false;
                        report.ReportError(ex.Message);
                        Trace.WriteLine("Failed to load '" + report.GetDashboardName() + "'. Message: " + ex.Message);
                    }

                    Trace.WriteLine($"Loaded '{report.GetDashboardName()}' in {DateTime.UtcNow - started}");
                }

                // ApplyParameterFilters runs from DataLoading. RestoreFilters puts the saved
                // original text back into the loaded dashboard's sources and items and then
                // forgets it.
                if (loaded)
                {
                    RestoreFilters();
                }
                else
                {
                    dashboardViewer.Visible = false;
                    dashboardViewer.Dashboard = null;
                }
            }

            ShowNotification(report.GetMissingDataSummary());
            if (dashboardViewer.Parameters != null)
            {
                // A parameter keeps the value selected before the reload when NameComparer.a holds
                // for a previous descriptor's name and its name. Parameters without a match keep
                // what the document gives them.
                foreach (DashboardParameterDescriptor dashboardParameterDescriptor in dashboardViewer.Parameters)
                {
                    DashboardParameterDescriptor dashboardParameterDescriptor2 = array.FirstOrDefault(previous => NameComparer.a(previous.Name, dashboardParameterDescriptor.Name));
                    if (dashboardParameterDescriptor2 != null)
                    {
                        dashboardParameterDescriptor.SelectedValue = dashboardParameterDescriptor2.SelectedValue;
                    }
                }
            }

            // Gives each extract source of the dashboard just loaded the report's current rows and
            // file.
            if (dashboardViewer.Dashboard != null)
            {
                Extractor.RefreshExtractSources(dashboardViewer.Dashboard, report, null);
            }
        }

        /// <summary>
        /// Unsubscribes from every bound list and empties the list. Runs before each load and when
        /// the components are disposed.
        /// </summary>
        private void DetachBoundLists()
        {
            foreach (IBindingList list in boundLists)
            {
                list.ListChanged -= OnBoundListChanged;
            }

            boundLists.Clear();
        }

        private void OnBoundListChanged(object sender, ListChangedEventArgs e) => ScheduleReload();

        private void ShowNotification(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                notificationBar.Text = message;
                notificationBar.Visible = true;
            }
            else
            {
                notificationBar.Visible = false;
            }
        }

        /// <summary>
        /// Merges many change events into one posted ReloadData. Without a window handle nothing is
        /// posted and reloadPending stays false, so a later change can still schedule a reload.
        /// </summary>
        private void ScheduleReload()
        {
            if (reloadPending)
            {
                return;
            }

            if (IsHandleCreated)
            {
                _ = BeginInvoke(ReloadData);
                reloadPending = true;
            }
        }

        private void OnReportDataChanged(object sender, EventArgs e) => ScheduleReload();

        /// <summary>
        /// Rewrites data source filters and item filter strings through CriteriaTranslator, using
        /// the selected manual parameter values. Nothing changes when the report has no trait names
        /// or when no manual parameter has a value.
        /// </summary>
        private void ApplyParameterFilters()
        {
            string[] traitNames = report.GetTraitNames();
            if (traitNames == null || traitNames.Length == 0)
            {
                return;
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (dashboardViewer.Parameters != null)
            {
                foreach (DashboardParameterDescriptor dashboardParameterDescriptor in dashboardViewer.Parameters)
                {
                    if (dashboardParameterDescriptor.Type == ParameterValueType.Manual && dashboardParameterDescriptor.SelectedValue != null)
                    {
                        // Multi-value selections are joined with commas, so a selection of "North"
                        // and "West" becomes "North,West". Other values use ToString.
                        if (dashboardParameterDescriptor.SelectedValue is string[] array)
                        {
                            dictionary[dashboardParameterDescriptor.Name] = string.Join(",", array);
                        }
                        else
                        {
                            dictionary[dashboardParameterDescriptor.Name] = dashboardParameterDescriptor.SelectedValue.ToString();
                        }
                    }
                }
            }

            if (dictionary.Count == 0)
            {
                return;
            }

            // Unknown filters are included unless the report is refreshing.
            bool includeUnknownFilters = !report.IsRefreshing();
            CriteriaTranslator translator = new CriteriaTranslator(dictionary, traitNames, includeUnknownFilters);
            foreach (IDashboardDataSource dashboardDataSource in dashboardViewer.Dashboard.DataSources)
            {
                if (!string.IsNullOrWhiteSpace(dashboardDataSource.Filter))
                {
                    // The original is saved only once, so each call translates the dashboard's own
                    // text rather than text that was already translated. Blank filters are never
                    // touched.
                    if (!originalFilters.ContainsKey(dashboardDataSource))
                    {
                        originalFilters[dashboardDataSource] = dashboardDataSource.Filter;
                    }

                    dashboardDataSource.Filter = translator.Translate(originalFilters[dashboardDataSource]);
                }
            }

            foreach (DashboardItem dashboardItem in dashboardViewer.Dashboard.Items)
            {
                DataDashboardItem dataDashboardItem = dashboardItem as DataDashboardItem;
                if (dataDashboardItem != null && !string.IsNullOrWhiteSpace(dataDashboardItem.FilterString))
                {
                    if (!originalFilters.ContainsKey(dashboardItem))
                    {
                        originalFilters[dashboardItem] = dataDashboardItem.FilterString;
                    }

                    dataDashboardItem.FilterString = translator.Translate(originalFilters[dashboardItem]);
                }
            }
        }

        /// <summary>
        /// Reverses ApplyParameterFilters for the loaded dashboard: each data source or item with a
        /// saved original gets it back and loses its entry. Entries for objects not in this
        /// dashboard stay.
        /// </summary>
        private void RestoreFilters()
        {
            foreach (IDashboardDataSource dashboardDataSource in dashboardViewer.Dashboard.DataSources)
            {
                if (originalFilters.TryGetValue(dashboardDataSource, out string filter))
                {
                    dashboardDataSource.Filter = filter;
                    _ = originalFilters.Remove(dashboardDataSource);
                }
            }

            foreach (DashboardItem dashboardItem in dashboardViewer.Dashboard.Items)
            {
                if (dashboardItem is DataDashboardItem dataDashboardItem2 && originalFilters.TryGetValue(dashboardItem, out string filterString))
                {
                    dataDashboardItem2.FilterString = filterString;
                    _ = originalFilters.Remove(dashboardItem);
                }
            }
        }

        /// <summary>
        /// Disposing the container disposes the viewer created with it and the notifier that
        /// detaches the bound lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout: the viewer fills the control below a notification bar docked at the top. The bar
        /// starts hidden until ShowNotification has a message.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            dashboardViewer = new DevExpress.DashboardWin.DashboardViewer(components);
            notificationBar = new NotificationBar();
            (dashboardViewer as System.ComponentModel.ISupportInitialize).BeginInit();
            SuspendLayout();
            dashboardViewer.DataSourceOptions.ObjectDataSourceLoadingBehavior = DevExpress.DataAccess.DocumentLoadingBehavior.LoadAsIs;
            dashboardViewer.Dock = DockStyle.Fill;
            dashboardViewer.Location = new Point(0, 25);
            dashboardViewer.Name = "dashboardViewer1";
            dashboardViewer.Size = new Size(784, 604);
            dashboardViewer.TabIndex = 0;
            notificationBar.HRv = true;
            notificationBar.BackColor = SystemColors.Info;
            notificationBar.Dock = DockStyle.Top;
            notificationBar.HRU = 0;
            notificationBar.Location = new Point(0, 0);
            notificationBar.Name = "notificationBar1";
            notificationBar.HRT = null;
            notificationBar.HRV = true;
            notificationBar.HRW = NotificationKind.Normal;
            notificationBar.Size = new Size(784, 25);
            notificationBar.HRt = null;
            notificationBar.TabIndex = 1;
            notificationBar.Text = "notificationBar1";
            notificationBar.Visible = false;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dashboardViewer);
            Controls.Add(notificationBar);
            Name = "DashboardReportView";
            Size = new Size(784, 629);
            (dashboardViewer as System.ComponentModel.ISupportInitialize).EndInit();
            ResumeLayout(false);
        }

        /// <summary>
        /// Relative Excel file names are resolved against the directory of the path from
        /// report?.GetHost()?.g()?.a(), or against the Desktop when that gives none. Rooted names
        /// are left alone; for example, "sales.xlsx" becomes that directory joined with
        /// "sales.xlsx".
        /// </summary>
        private void OnExcelDataSourceBeforeFill(object sender, ExcelDataSourceBeforeFillEventArgs e)
        {
            string directory = Path.GetDirectoryName(report?.GetHost()?.g()?.a());
            if (!Path.IsPathRooted(e.FileName))
            {
                e.FileName = Path.Combine(directory ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop), e.FileName);
            }
        }

        /// <summary>
        /// Supplies the extract file for a data source. A file the model already recorded, if it
        /// still exists, is reused; otherwise a new temp file is written and recorded. Returns null
        /// when the model has no data for the source, which ExtractAllAsync and
        /// RefreshExtractSources treat as no file.
        /// </summary>
        private Task<string> GetExtractFileAsync(string dataSourceName, DashboardObjectDataSource dataSource, DashboardReportBase model, object context)
        {
            string dataCacheInfo = model.GetDataCacheInfo(dataSourceName);
            if (File.Exists(dataCacheInfo))
            {
                return Task.FromResult(dataCacheInfo);
            }

            // The temp name prefix joins the source name, with dots replaced by underscores, and
            // the model's DashboardIdPrefix, each passed through CsvEscaping.a. A source named
            // "Sales.Orders" starts from "Sales_Orders".
            dataCacheInfo = global::App.OwnerGantt.TempFolder.Default.GetTempFileWithPrefix(CsvEscaping.a(dataSourceName.Replace(".", "_")) + "_" + CsvEscaping.a(model.DashboardIdPrefix), ".tmp");
            if (Extractor?.TryExtractSourceFile(dataSource, dataCacheInfo, model, null) ?? false)
            {
                model.SetDataCacheInfo(dataSourceName, dataCacheInfo);
                return Task.FromResult(dataCacheInfo);
            }

            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Returns null when the host gives no progress notification. Callers dispose the result
        /// with using, which skips null.
        /// </summary>
        private IProgressReporter CreateProgress(string message)
        {
            IProgressReporter progress = report.GetHost().A()?.CreateProgressNotification();
            progress?.OnProgress(message, 0d);
            return progress;
        }

        /// <summary>
        /// Writes the document as indented UTF-8 with character checking off, so characters not
        /// allowed in XML are written out instead of throwing. The writer is flushed but not
        /// disposed, which leaves the stream open for the caller to rewind and read.
        /// </summary>
        public static void WriteXml(Stream stream, XDocument document)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true,
                CheckCharacters = false
            };

            XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriterSettings);
            try
            {
                document.WriteTo(xmlWriter);
            }
            finally
            {
                xmlWriter.Flush();
            }
        }

        /// <summary>
        /// Forwards every export member to the wrapped service, running each export call inside
        /// DeserializationSettings.InvokeTrusted. BeforeExport subscriptions go straight to the
        /// wrapped service.
        /// </summary>
        private class ExportServiceWrapper : IDashboardExportService
        {
            private readonly IDashboardExportService inner;

            public ExportServiceWrapper(IDashboardExportService exportService) => inner = exportService;

            public void PerformExport(string filePath, ExportInfo info, DashboardState state)
            {
                DevExpress.Utils.DeserializationSettings.InvokeTrusted(() => inner.PerformExport(filePath, info, state));
            }

            public void PerformExport(Stream stream, ExportInfo info, DashboardState state)
            {
                DevExpress.Utils.DeserializationSettings.InvokeTrusted(() => inner.PerformExport(stream, info, state));
            }

            public DevExpress.DashboardCommon.Native.IReportHolder GetExportReport(ExportInfo info, DashboardState state)
            {
                DevExpress.DashboardCommon.Native.IReportHolder exportReport = null;
                // The lambda assigns the captured local, which is returned once InvokeTrusted
                // completes.
                DevExpress.Utils.DeserializationSettings.InvokeTrusted(() => exportReport = inner.GetExportReport(info, state));
                return exportReport;
            }

            public event EventHandler BeforeExport
            {
                add => inner.BeforeExport += value;
                remove => inner.BeforeExport -= value;
            }
        }
    }
}

namespace App.Dashboards
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DevExpress.DashboardCommon;

    /// <summary>
    /// Turns a dashboard's object data sources into extract data sources kept in files: the rows of
    /// each source come from the model (getData), the file it is kept in from getFile, which makes
    /// the file when there is none yet (TryExtractSourceFile writes it).
    /// </summary>
    internal sealed class DashboardExtractor<TModel, TContext>
    {
        /// <summary>
        /// Gives a source's rows by name; null means there are no rows.
        /// </summary>
        private readonly Func<string, TModel, TContext, object> getData;
        /// <summary>
        /// Gives the file a source is kept in, or null when no file can be had.
        /// </summary>
        private readonly Func<string, DashboardObjectDataSource, TModel, TContext, Task<string>> getFile;
        /// <summary>
        /// Called after each source is replaced in ExtractAllAsync.
        /// </summary>
        private readonly Action<string, TModel> extracted;
        private readonly string driverName;

        public DashboardExtractor(Func<string, TModel, TContext, object> getData, Func<string, DashboardObjectDataSource, TModel, TContext, Task<string>> getFile, Action<string, TModel> extracted, string driverName)
        {
            this.getData = getData;
            this.getFile = getFile;
            this.extracted = extracted;
            this.driverName = driverName;
        }

        /// <summary>
        /// The name of the extract driver the extracts are made with.
        /// </summary>
        public string DriverName => driverName;

        /// <summary>
        /// Replaces each object data source of the dashboard by an extract of it, in the same
        /// place; a source no file could be made for stays as it is. onEach is told of each source
        /// before its extract is made.
        /// </summary>
        public async Task ExtractAllAsync(Dashboard dashboard, TModel model, Action<IDashboardDataSource> onEach, TContext context)
        {
            // Copied to a list because the loop replaces entries of DataSources while it walks
            // them.
            foreach (DashboardObjectDataSource source in dashboard.DataSources.OfType<DashboardObjectDataSource>().ToList())
            {
                onEach?.Invoke(source);
                // The rows are set on the object source before getFile runs, so the extract built
                // below refers to a source that carries them.
                source.Data = getData(source.Name, model, context);
                string file = await getFile(source.Name, source, model, context);
                if (file == null)
                {
                    continue;
                }

                var extract = new DashboardExtractDataSource
                {
                    ComponentName = source.ComponentName,
                    Name = source.Name,
                    Filter = source.Filter,
                    FileName = file,
                    ExtractSource = source
                };
                // The extract is put at the same index as the object source it replaces, keeping
                // its component name, name and filter.
                int index = dashboard.DataSources.IndexOf(source);
                dashboard.DataSources[index] = extract;
                extracted?.Invoke(source.Name, model);
            }
        }

        /// <summary>
        /// Gives each extract data source of a loaded dashboard the model's current rows and its
        /// file.
        /// </summary>
        public void RefreshExtractSources(Dashboard dashboard, TModel model, TContext context)
        {
            foreach (DashboardExtractDataSource extract in dashboard.DataSources.OfType<DashboardExtractDataSource>())
            {
                // An extract source loaded from XML may have no source object, so one is made from
                // the name to give the rows somewhere to go.
                if (extract.ExtractSource == null)
                {
                    extract.ExtractSource = new DashboardObjectDataSource(extract.Name, null);
                }
                extract.ExtractSource.Data = getData(extract.Name, model, context);
                // Waits synchronously on getFile; GetExtractFileAsync returns tasks that are
                // already completed. A null file keeps the extract's existing file name.
                string file = getFile(extract.Name, extract.ExtractSource, model, context).GetAwaiter().GetResult();
                if (file != null)
                {
                    extract.FileName = file;
                }
            }
        }

        /// <summary>
        /// Writes the rows of the data source to the file; false when the model has no rows for
        /// it.
        /// </summary>
        public bool TryExtractSourceFile(DashboardObjectDataSource dataSource, string fileName, TModel model, TContext context)
        {
            // The rows are read again here rather than taken from dataSource.Data, so the file
            // reflects the model at this moment.
            object data = getData(dataSource.Name, model, context);
            if (data == null)
            {
                return false;
            }

            var extract = new DashboardExtractDataSource
            {
                Name = dataSource.Name,
                FileName = fileName,
                ExtractSource = new DashboardObjectDataSource(dataSource.Name, data)
            };
            // A throwaway extract source writes the rows to fileName; the caller keeps only the
            // file.
            extract.UpdateExtractFile();
            return true;
        }
    }

    /// <summary>
    /// The extract driver the report dashboards' extracts are registered under.
    /// </summary>
    internal sealed class ExtractDriver : ICustomExtractDriver
    {
        /// <summary>
        /// The single instance handed to the registration in DashboardReportView's static
        /// constructor. The private constructor keeps it the only one.
        /// </summary>
        private static readonly ExtractDriver Instance = new ExtractDriver();

        private ExtractDriver()
        {
        }

        /// <summary>
        /// The class name, shared by the registration and by the extractor's driver name.
        /// </summary>
        public static string GetDriverName() => nameof(ExtractDriver);

        public static ExtractDriver GetInstance() => Instance;
    }
}

namespace App.Dashboards
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardWin;
    using Dorvetec.Controls;

    /// <summary>
    /// Shows the custom items of one kind (by their metadata class) in the dashboards of a viewer
    /// or a designer: each such item gets the control the kind draws its rows with.
    /// </summary>
    internal abstract class CustomItemAttacher<TMetadata> : IDashboardHost where TMetadata : CustomItemMetadata
    {
        /// <summary>
        /// At most one viewer and one designer are attached; attaching another one first detaches
        /// the current one.
        /// </summary>
        private DashboardViewer viewer;
        private DashboardDesigner designer;

        public void AttachViewer(DashboardViewer viewer)
        {
            DetachViewer();
            this.viewer = viewer;
            viewer.CustomDashboardItemControlCreating += OnItemControlCreating;
        }

        public void DetachViewer()
        {
            if (viewer != null)
            {
                viewer.CustomDashboardItemControlCreating -= OnItemControlCreating;
                viewer = null;
            }
        }

        public void AttachDesigner(DashboardDesigner designer)
        {
            DetachDesigner();
            this.designer = designer;
            designer.CustomDashboardItemControlCreating += OnItemControlCreating;
        }

        public void DetachDesigner()
        {
            if (designer != null)
            {
                designer.CustomDashboardItemControlCreating -= OnItemControlCreating;
                designer = null;
            }
        }

        protected abstract Control CreateControl(TMetadata metadata, IEnumerable rows);

        /// <summary>
        /// Items whose metadata is of another kind are left to other attachers, so several
        /// attachers can share one viewer.
        /// </summary>
        private void OnItemControlCreating(object sender, CustomDashboardItemControlCreatingEventArgs e)
        {
            if (e.Metadata is TMetadata metadata)
            {
                e.CustomControl = CreateControl(metadata, e.Rows);
            }
        }

        /// <summary>The value of a row's field; null for a field not given or not found.</summary>
        internal static object Read(object row, string dataMember)
        {
            // TypeDescriptor is used so that rows exposing custom property descriptors, such as
            // DataRowView, are read by field name too.
            return row == null || string.IsNullOrEmpty(dataMember) ? null : TypeDescriptor.GetProperties(row)[dataMember]?.GetValue(row);
        }
    }

    /// <summary>The Sankey custom item: flows from sources to targets.</summary>
    internal sealed class SankeyItemAttacher : CustomItemAttacher<SankeyItemMetadata>
    {
        protected override Control CreateControl(SankeyItemMetadata metadata, IEnumerable rows) => new SankeyItemControl(metadata, rows);
    }

    /// <summary>The Gantt custom item: tasks on a time line.</summary>
    internal sealed class GanttItemAttacher : CustomItemAttacher<GanttItemMetadata>
    {
        protected override Control CreateControl(GanttItemMetadata metadata, IEnumerable rows) => new GanttItemControl(metadata, rows);
    }

    /// <summary>
    /// Draws a Sankey diagram of the rows: the sources in a column on the left, the targets on the
    /// right, each as tall as the weight through it, and a band from each source to each target as
    /// wide as the summed weight of the rows between them (rows without a positive weight are left out).
    /// </summary>
    internal sealed class SankeyItemControl : Control
    {
        /// <summary>
        /// Pixel sizes: a 12 px margin around the drawing, node bars 10 px wide, and 6 px between
        /// the nodes of a column.
        /// </summary>
        private const int Inset = 12;
        private const int NodeWidth = 10;
        private const int Gap = 6;
        private readonly List<(string Source, string Target, double Weight)> flows;

        public SankeyItemControl(SankeyItemMetadata metadata, IEnumerable rows)
        {
            DoubleBuffered = true;
            // Null fields read as empty strings through Convert.ToString, so rows missing a source
            // or target join one node named "". Rows with the same source and target are summed,
            // so weights 2 and 3 from A to X give one flow of 5. Flows keep the order in which
            // their pairs first appear.
            flows = (rows ?? Array.Empty<object>()).Cast<object>()
                .Select(row => (Source: Convert.ToString(CustomItemAttacher<SankeyItemMetadata>.Read(row, metadata.Source?.DataMember), CultureInfo.CurrentCulture),
                                Target: Convert.ToString(CustomItemAttacher<SankeyItemMetadata>.Read(row, metadata.Target?.DataMember), CultureInfo.CurrentCulture),
                                Weight: ToDouble(CustomItemAttacher<SankeyItemMetadata>.Read(row, metadata.Weight?.DataMember))))
                .Where(flow => flow.Weight > 0)
                .GroupBy(flow => (flow.Source, flow.Target))
                .Select(group => (group.Key.Source, group.Key.Target, group.Sum(flow => flow.Weight)))
                .ToList();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        /// <summary>
        /// Bands are painted first and nodes on top of them. Nothing is drawn when no flow has
        /// weight.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            double total = flows.Sum(flow => flow.Weight);
            if (total <= 0)
            {
                return;
            }
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Dictionary<string, RectangleF> sources = LayOut(flows.GroupBy(flow => flow.Source), total, Inset);
            // Sources sit against the left inset and targets against the right one.
            Dictionary<string, RectangleF> targets = LayOut(flows.GroupBy(flow => flow.Target), total, Width - Inset - NodeWidth);
            Dictionary<string, float> sourceUsed = sources.Keys.ToDictionary(name => name, name => 0f);
            Dictionary<string, float> targetUsed = targets.Keys.ToDictionary(name => name, name => 0f);
            // Pixels per unit of weight, taken from the left column's total height. Example: flows
            // A→X 3, A→Y 1 and B→X 2 at Height 100 give a total of 6 and available space of 100 −
            // 24 − 6 = 70. A is then 46.7 px tall, B is 23.3 px, the scale is 70 / 6 ≈ 11.7, and
            // the A→X band is 35 px wide.
            double scale = sources.Values.Sum(node => node.Height) / total;
            int colorIndex = 0;
            foreach ((string source, string target, double weight) in flows)
            {
                float width = (float)(weight * scale);
                RectangleF from = sources[source];
                RectangleF to = targets[target];
                // Each band starts below the bands already drawn from its source and ends below
                // those already drawn into its target, so bands stack within a node in flow order.
                float y0 = from.Top + sourceUsed[source];
                float y1 = to.Top + targetUsed[target];
                sourceUsed[source] += width;
                targetUsed[target] += width;
                float x0 = from.Right;
                float x1 = to.Left;
                float middle = (x0 + x1) / 2;
                using (GraphicsPath band = new GraphicsPath())
                using (Brush brush = new SolidBrush(Color.FromArgb(110, Palette(colorIndex++))))
                {
                    // Two cubic curves with control points at the horizontal middle, joined by the
                    // straight right edge, make a band whose vertical thickness is width all
                    // along.
                    band.AddBezier(x0, y0, middle, y0, middle, y1, x1, y1);
                    band.AddLine(x1, y1, x1, y1 + width);
                    band.AddBezier(x1, y1 + width, middle, y1 + width, middle, y0 + width, x0, y0 + width);
                    band.CloseFigure();
                    e.Graphics.FillPath(brush, band);
                }
            }
            // Targets are labelled to the left of their bars and sources to the right, so all
            // labels fall between the two columns.
            DrawNodes(e.Graphics, sources, false);
            DrawNodes(e.Graphics, targets, true);
        }

        /// <summary>The nodes of one column, top to bottom, each as tall as its share of the weight.</summary>
        private Dictionary<string, RectangleF> LayOut(IEnumerable<IGrouping<string, (string Source, string Target, double Weight)>> nodes, double total, float x)
        {
            var list = nodes.ToList();
            // The room left after the insets and the gaps between nodes, clamped at zero. A
            // control too short for its gaps therefore draws zero-height nodes and bands.
            float available = Math.Max(0, Height - 2 * Inset - Gap * (list.Count - 1));
            var result = new Dictionary<string, RectangleF>();
            float y = Inset;
            foreach (var node in list)
            {
                float height = (float)(node.Sum(flow => flow.Weight) / total * available);
                result[node.Key] = new RectangleF(x, y, NodeWidth, height);
                // Nodes follow in grouping order, each followed by the gap.
                y += height + Gap;
            }
            return result;
        }

        private void DrawNodes(Graphics graphics, Dictionary<string, RectangleF> nodes, bool labelsLeft)
        {
            using (Brush text = new SolidBrush(ForeColor))
            {
                foreach (KeyValuePair<string, RectangleF> node in nodes)
                {
                    graphics.FillRectangle(Brushes.DimGray, node.Value);
                    SizeF size = graphics.MeasureString(node.Key, Font);
                    float x = labelsLeft ? node.Value.Left - size.Width - 2 : node.Value.Right + 2;
                    graphics.DrawString(node.Key, Font, text, x, node.Value.Top + (node.Value.Height - size.Height) / 2);
                }
            }
        }

        private static Color Palette(int index)
        {
            // Six colors are reused in turn, so band seven gets the first color again. The caller
            // adds alpha 110.
            Color[] colors = { Color.SteelBlue, Color.DarkOrange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod };
            return colors[index % colors.Length];
        }

        /// <summary>
        /// Null, DBNull and values that fail to convert count as zero, which the constructor's
        /// positive filter then drops. Strings are parsed with the invariant culture, so "1.5" is
        /// one and a half.
        /// </summary>
        private static double ToDouble(object value)
        {
            try
            {
                return value == null || value is DBNull ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (InvalidCastException)
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Draws a Gantt chart of the rows: one bar per task from its start to its finish date on a
    /// common time line, the tasks ordered by group and start, with the group and the task's text
    /// on the left. Rows without both dates are left out.
    /// </summary>
    internal sealed class GanttItemControl : Control
    {
        /// <summary>
        /// LabelWidth pixels at the left hold the captions; the bars use the remaining width.
        /// </summary>
        private const int Inset = 8;
        private const int LabelWidth = 160;
        private readonly List<(string Group, string Text, DateTime Start, DateTime Finish)> tasks;

        public GanttItemControl(GanttItemMetadata metadata, IEnumerable rows)
        {
            DoubleBuffered = true;
            // Only boxed DateTime field values count as dates; strings and other types fail the as
            // cast, and the row is dropped. Tasks are sorted by group text, then by start.
            tasks = (rows ?? Array.Empty<object>()).Cast<object>()
                .Select(row => (Group: Convert.ToString(CustomItemAttacher<GanttItemMetadata>.Read(row, metadata.GroupBy?.DataMember), CultureInfo.CurrentCulture),
                                Text: Convert.ToString(CustomItemAttacher<GanttItemMetadata>.Read(row, metadata.Text?.DataMember), CultureInfo.CurrentCulture),
                                Start: CustomItemAttacher<GanttItemMetadata>.Read(row, metadata.StartDate?.DataMember) as DateTime?,
                                Finish: CustomItemAttacher<GanttItemMetadata>.Read(row, metadata.FinishDate?.DataMember) as DateTime?))
                .Where(task => task.Start.HasValue && task.Finish.HasValue)
                .Select(task => (task.Group ?? string.Empty, task.Text ?? string.Empty, task.Start.Value, task.Finish.Value))
                .OrderBy(task => task.Item1).ThenBy(task => task.Item3)
                .ToList();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (tasks.Count == 0)
            {
                return;
            }
            DateTime first = tasks.Min(task => task.Start);
            DateTime last = tasks.Max(task => task.Finish);
            // The span is in seconds and at least one, so tasks that all sit at one instant do not
            // divide by zero.
            double span = Math.Max((last - first).TotalSeconds, 1);
            float left = Inset + LabelWidth;
            float width = Math.Max(Width - left - Inset, 1);
            // Rows share the height evenly, up to 22 px each. Height 116 with 10 tasks gives 10 px
            // rows.
            float rowHeight = Math.Min(22f, Math.Max(Height - 2 * Inset, 1) / (float)tasks.Count);
            using (Brush text = new SolidBrush(ForeColor))
            {
                float y = Inset;
                foreach ((string group, string label, DateTime start, DateTime finish) in tasks)
                {
                    // Example: the first start is at hour 0, the last finish is at hour 10, and
                    // Width is 400. The bar area then starts at 168 and is 224 wide, so a task
                    // from hour 2 to hour 5 spans 212.8 to 280.
                    float x0 = left + (float)((start - first).TotalSeconds / span * width);
                    float x1 = left + (float)((finish - first).TotalSeconds / span * width);
                    // Bars are at least 1 px wide, so zero-length tasks still show. Each bar is
                    // inset 2 px at the top and bottom of its row.
                    e.Graphics.FillRectangle(Brushes.SteelBlue, x0, y + 2, Math.Max(x1 - x0, 1), rowHeight - 4);
                    // The caption is "group: text", or just the text when there is no group. It is
                    // clipped to the label column.
                    string caption = string.IsNullOrEmpty(group) ? label : group + ": " + label;
                    e.Graphics.DrawString(caption, Font, text, new RectangleF(Inset, y, LabelWidth - 4, rowHeight));
                    y += rowHeight;
                }
            }
        }
    }
}
