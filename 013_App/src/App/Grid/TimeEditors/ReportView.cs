/*
 * A WinForms control that loads a DevExpress report layout from a file path or a byte buffer on a
 * BackgroundWorker, binds it to a ReportBase source, and shows the generated document in a
 * PrintControl. ShowReport resolves the file and calls LoadReport, which shows the loading panel
 * and starts the worker. worker_DoWork parses the layout, and worker_RunWorkerCompleted installs
 * the report, fills its parameters, records every filter string and builds the document.
 * DataSourceDemanded rewrites filters from string parameters and selected traits, and AfterPrint
 * restores them and hides the loading panel. Source changes rebuild the document at once if the
 * control is visible, or else when it next becomes visible.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraPrinting.Control;
using System.Windows.Forms;
using Parameter = DevExpress.XtraReports.Parameters.Parameter;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.UI;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Filtering;
using DevExpress.Data.Filtering;
using DevExpress.XtraReports.Security;
using System.Collections.Generic;
using Dorvetec.Subdermal;
using App.ResourceLogs;
using App.ResourceLocations;
using App.Editors;
using App.Views;
using AutoCompleteUi;
using Commands;
using Resources;

namespace App.Grid.TimeEditors
{
    internal class ReportView : XtraUserControl, IReportViewer
    {
        /// <summary>
        /// The report being shown. It is null until a load succeeds, and it is set back to null
        /// when a load fails.
        /// </summary>
        XtraReport report;
        PrintRibbonController ribbonController;
        ReportBase reportSource;
        /// <summary>
        /// Set when the source changes while the control is hidden. OnVisibleChanged consumes it.
        /// </summary>
        bool reloadArmed;
        /// <summary>
        /// Pending-rebuild flag. CreateReport sets it on a nested call while the lock is held, and
        /// its loop runs another pass.
        /// </summary>
        bool createReport;
        /// <summary>
        /// True from ShowLoadingPanel until HideLoadingPanel. While it is set, CreateReport leaves
        /// the document alone.
        /// </summary>
        bool cancelReportLoading;
        string[] reportPaths;
        BackgroundWorker worker;
        /// <summary>
        /// The last requested path or buffer, recorded when the load starts rather than when it
        /// ends. ShowReport compares against these to skip a repeat request.
        /// </summary>
        string loadedReportPath;
        byte[] loadedReportBuffer;
        private IContainer components;
        protected PrintControl printControl;
        private LabelControl loadingLabel;
        private PanelControl loadingReportPanel;
        private MarqueeProgressBarControl marqueeProgressBarControl;
        private CommandBinder commandBinder;
        private LabelControl commandLabel;
        /// <summary>
        /// Held by CreateReport around each rebuild, so that a nested call is queued instead of run
        /// inside it.
        /// </summary>
        readonly UpdateLock updateLock = new UpdateLock(null);
        /// <summary>
        /// Maps the report and each of its bands to the filter string it had when loaded. The keys
        /// are weak, so entries disappear with the report objects.
        /// </summary>
        readonly ConditionalWeakTable<XtraReportBase, string> parameters = new ConditionalWeakTable<XtraReportBase, string>();

        /// <summary>
        /// Without a ribbon controller, OnEnter has nothing to attach, and the loading panel starts
        /// hidden.
        /// </summary>
        public ReportView(CommandManager commandManager, DorvetecCommand dorvetecCommand)
        {
            InitializeComponent();
            
            this.commandBinder.SetCommand(this.commandLabel, dorvetecCommand);
            this.commandBinder.CommandManager = commandManager;
            this.loadingReportPanel.Visible = false;
           
        }
       
        /// <summary>
        /// The given ribbon controller is pointed at this control's printControl whenever the
        /// control receives focus.
        /// </summary>
        public ReportView(PrintRibbonController pprinterRibbonController, CommandManager commandManager, DorvetecCommand dorvetecCommand)
        {
            InitializeComponent();
            this.ribbonController = pprinterRibbonController;
            this.commandBinder.SetCommand(this.commandLabel, dorvetecCommand);
            this.commandBinder.CommandManager = commandManager;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ReportBase ReportSource
        {
            get { return reportSource; }
            // Detaches both handlers from the previous source before attaching them to the new
            // one. The new value is dereferenced, so it must not be null.
            set
            {
                if (reportSource != null)
                {
                    if (reportSource.SummaryData != null)
                        reportSource.RemoveReportChanged(reportSummary_ClassDefChangedChanged);
                    reportSource.RemoveTraitsProvider(GenerateTraitParameters);
                }

                reportSource = value;
                reportSource.AddReportChanged(reportSummary_ClassDefChangedChanged);
                reportSource.AddTraitsProvider(GenerateTraitParameters);
            }
        }

        /// <summary>
        /// Registered with the source as its traits provider. It returns the names of the current
        /// report's parameters whose type is string, read through IFilterParameter.
        /// </summary>
        private string[] GenerateTraitParameters()
        {
            return (
                from parameter in report.Parameters
                where ((IFilterParameter)parameter).Type == typeof (string)
                select ((IFilterParameter)parameter).Name).ToArray();
        }

        /// <summary>
        /// If the control is visible, the document is rebuilt now; otherwise the rebuild is
        /// deferred until the control is shown.
        /// </summary>
        private void reportSummary_ClassDefChangedChanged(object sender, EventArgs eventArgs)
        {
            if (Visible)
            {
                CreateReport();
                return;
            }

            reloadArmed = true;
        }

        /// <summary>
        /// A call that arrives while the lock is held only sets createReport, and the outer loop
        /// then runs again. For example, if CreateDocument raises a source change, the nested call
        /// sets the flag and a second pass follows. The rebuild passes false, so StartTime and
        /// EndTime keep their current values.
        /// </summary>
        private void CreateReport()
        {
            if (updateLock.IsLocked())
            {
                createReport = true;
                return;
            }

            createReport = true;
            while (createReport)
            {
                using (updateLock.Acquire())
                {
                    createReport = false;
                    if (report != null && !cancelReportLoading)
                    {
                        this.ApplyReportParameters(false);
                        report.CreateDocument();
                    }
                }
            }
        }

        /// <summary>
        /// Hands this preview to the shared ribbon, so its print commands act on this control.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            if (ribbonController != null)
            {
                ribbonController.PrintControl = printControl;
            }
            base.OnEnter(e);
        }

        /// <summary>
        /// Runs the rebuild that was deferred while the control was hidden, then clears the flag.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible && reloadArmed)
            {
                CreateReport();
                reloadArmed = false;
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Disables the preview and blocks CreateReport until the load that follows finishes.
        /// </summary>
        private void ShowLoadingPanel()
        {
            cancelReportLoading = true;
            loadingReportPanel.Visible = true;
            printControl.Enabled = false;
        }

        private void HideLoadingPanel()
        {
            loadingReportPanel.Visible = false;
            printControl.Enabled = true;
            cancelReportLoading = false;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string[] SearchPaths
        {
            get { return reportPaths; }
            set { reportPaths = value; }
        }

        private void LoadReport(string reportPath, byte[] buffer)
        {
            // The old worker is only asked to stop, and its completion handler stays attached. It
            // can still finish, and its result is dropped because it is no longer the current worker.
            if (worker != null)
            {
                worker.CancelAsync();
                worker = null;
            }
            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // Only one input is recorded: a non-null path wins over the buffer.
            loadedReportBuffer = null;
            loadedReportPath = null;

            if (reportPath != null)
                loadedReportPath = reportPath;
            else if (buffer != null)
                loadedReportBuffer = buffer;

            ShowLoadingPanel();

            // The worker tells the two inputs apart by their runtime type, string or byte[].
            worker.RunWorkerAsync(reportPath ?? (object)buffer);
        }

        /// <summary>
        /// Skips an empty path and the path already requested. A path that does not exist is
        /// retried in each search folder, optionally under the prefix, as its name without
        /// extension plus ".repx". For example, "Summary.xml" with prefix "Daily" and folder "C:\R"
        /// gives "C:\R\Daily\Summary.repx", and the first existing candidate wins. If no candidate
        /// exists, nothing is loaded and the current report stays.
        /// </summary>
        public void ShowReport(string reportPath, string reportPathPrefix)
        {
            if (
                !string.IsNullOrEmpty(reportPath) &&
                reportPath != loadedReportPath
                )
            {
                if (
                    !File.Exists(reportPath)
                )
                {
                    for (int i = 0; i < SearchPaths.Length; i++)
                    {
                        var path = SearchPaths[i];
                        if (!string.IsNullOrWhiteSpace(reportPathPrefix))
                        {
                            path = Path.Combine(SearchPaths[i], reportPathPrefix);
                        }

                        reportPath = Path.GetFullPath(Path.Combine(path, Path.GetFileNameWithoutExtension(reportPath) + ".repx"));
                        if (File.Exists(reportPath))
                        {
                            break;
                        }
                    }
                }
                
                // Check again in case the index loop found the file
                if (File.Exists(reportPath))
                {
                    LoadReport(reportPath, null);
                }
            }
        }

        /// <summary>
        /// Arrays are compared by reference, so a new array with the same bytes still reloads.
        /// </summary>
        public void ShowReport(byte[] buffer)
        {
            if (buffer != loadedReportBuffer)
            {
                LoadReport(null, buffer);
            }
        }

        /// <summary>
        /// Runs off the calling thread. The layout text is first offered to CodeDomReportConverter;
        /// if ConvertToXml returns false, the report is loaded directly from the file or the bytes.
        /// An empty path with no buffer leaves Result null, which the completion handler treats as
        /// a failed load. Cancellation is checked only after loading has finished, so a cancelled
        /// load still does its work and the result is then dropped.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            using(CodeDomReportConverter reportConverter = new CodeDomReportConverter())
            { 
                var targetPath = e.Argument as string;
                if (targetPath != null && !string.IsNullOrEmpty(targetPath))
                {
                    XtraReport reportDefinition = null;
                    if (File.Exists(targetPath))
                    {
                        var fileContents = File.ReadAllText(targetPath);
                        
                        if (reportConverter.ConvertToXml(fileContents))
                        { 
                            reportDefinition = XtraReport.FromStream(reportConverter.OpenXmlStream(), true);
                        }
                    }

                    
                    if(reportDefinition == null)
                    { 
                        reportDefinition = XtraReport.FromFile(targetPath, true);
                    }
                    
                    e.Result = reportDefinition;
                }
                else
                {
                    var buffer = e.Argument as byte[];
                    if (buffer != null)
                    {
                        XtraReport reportDefinition = null;
                        // The converter receives the buffer decoded as UTF-8, while the fallback
                        // reads the raw bytes.
                        string fileContents =  Encoding.UTF8.GetString(buffer);
                        if( reportConverter.ConvertToXml(fileContents) )
                        {
                            reportDefinition = XtraReport.FromStream(reportConverter.OpenXmlStream(), true);
                        }
                        
                        
                        if(reportDefinition == null)
                        { 
                            reportDefinition  = XtraReport.FromStream(new MemoryStream(buffer), true);
                        }
                        e.Result = reportDefinition;
                    }
                }

                var bw = sender as BackgroundWorker;
                if (bw != null && bw.CancellationPending)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Gives every parameter without a description its name split into words. It then sets
        /// model path, title, author and current time from the source and hides those parameters.
        /// The time range is set only when includeTimeRange is true. The unit factor and label are
        /// set but stay visible. Any name missing from the report is skipped.
        /// </summary>
        private void ApplyReportParameters(bool includeTimeRange = true)
        {
            foreach (var p in report.Parameters)
            {
                if (string.IsNullOrWhiteSpace(p.Description))
                {
                    // Parameters without a description show their name as words instead
                    // ("ModelPath" gives "Model Path").
                    p.Description = CsvEscaping.SplitCamelCaseString(p.Name);
                }
            }

            Parameter parameter = report.Parameters[ParameterNames.ModelPath];
            if (parameter != null)
            {
                parameter.Value = reportSource.GetModelPath();
                parameter.Visible = false;
            }
            parameter = report.Parameters[ParameterNames.ReportTitle];
            if (parameter != null)
            {
                parameter.Value = reportSource.GetReportTitle();
                parameter.Visible = false;
            }
            parameter = report.Parameters[ParameterNames.Author];
            if (parameter != null)
            {
                parameter.Value = reportSource.GetAuthor();
                parameter.Visible = false;
            }
            parameter = report.Parameters[ParameterNames.CurrentTime];
            if (parameter != null)
            {
                parameter.Value = reportSource.GetCurrentTime();
                parameter.Visible = false;
            }

            if (includeTimeRange)
            {
                parameter = report.Parameters[ParameterNames.StartTime];
                if (parameter != null)
                {
                    parameter.Value = reportSource.GetStartTime();
                }
                parameter = report.Parameters[ParameterNames.EndTime];
                if (parameter != null)
                {
                    parameter.Value = reportSource.GetEndTime();
                }
            }

            parameter = report.Parameters[ParameterNames.UnitConversionFactor];
            if (parameter != null)
            {
                parameter.Value = reportSource.GetUnitConversionFactor();
            }
            parameter = report.Parameters[ParameterNames.UnitLabel];
            if (parameter != null)
            {
                parameter.Value = reportSource.GetUnitLabel();
            }
        }

        /// <summary>
        /// A completion from a worker that LoadReport has since replaced is ignored. Errors go to
        /// the source's repository. On success, the loading panel stays up until the AfterPrint
        /// handler hides it; on failure it is hidden here.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!ReferenceEquals(sender, worker))
                return;

            if (e.Error != null)
            {
                ReportSource?.GetContext()?.Repository().NotifyError(e.Error.Message, false);
            }

            XtraReport resultReport = null;
            if (!e.Cancelled && e.Error == null)
                resultReport = e.Result as XtraReport;
            if (resultReport != null)
            {
                report = resultReport;
                printControl.PrintingSystem = report.PrintingSystem;

                // Hides the preview's close, open, save and parameter-panel commands, so those
                // actions are not offered from this view.
                printControl.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ClosePreview, CommandVisibility.None);
                printControl.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Open, CommandVisibility.None);
                printControl.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Save, CommandVisibility.None);
                printControl.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Parameters, CommandVisibility.None);

                if (reportSource != null)
                {
                    report.DataSource = reportSource.SummaryData;
                    ApplyReportParameters(true);
                }

                report.DataSourceDemanded += report_DataSourceDemanded;
                // Parameters are filled in code, so the report must not prompt for them before
                // generating.
                report.RequestParameters = false;
                report.AfterPrint += report_AfterPrint;
                
                // Store the original filter of the report, including sub bands
                parameters.Add(report, report.FilterString);
                foreach (var band in report.Bands)
                {
                    if (band is XtraReportBase xtraBand)
                    {
                        parameters.Add(xtraBand, xtraBand.FilterString);
                    }
                }

                // The Tag links the report back to its source for any code that reads it.
                report.Tag = reportSource;

                // Bundled reports generate their document under an unrestricted script policy. The
                // previous global policy returns when the scope ends.
                using (new ScriptPermissionScope(loadedReportPath))
                {
                    report.CreateDocument(true);
                }
            }
            else
            {
                report = null;
                printControl.PrintingSystem = null;
                this.HideLoadingPanel();
            }
        }

        /// <summary>
        /// A report or band with no recorded filter yields an empty string.
        /// </summary>
        private string GetOriginalReportFilter(XtraReportBase band)
        {
            if (!parameters.TryGetValue(band, out var parameter))
            {
                parameter = string.Empty;
            }

            return parameter;
        }

        /// <summary>
        /// Collects string parameters that have a value, joining array values with commas, so
        /// ["A","B"] gives "A,B". Each filter is translated from the recorded original, not the
        /// current one, so repeated data demands never stack conditions. The trait sense is
        /// inverted when ApplySelectedReportTraits is false. Only bands directly under the report
        /// that are XtraReportBase are rewritten.
        /// </summary>
        private void ApplyFiltersToReport(XtraReport report)
        {
            if (report == null)
            {
                return;
            }

            var traits = reportSource.GetSelectedReportTraits();
            var jsonParams = new Dictionary<string, string>();
            foreach (var parameter in report.Parameters)
            {
                if (parameter.Type == typeof(string))
                {
                    if (parameter.Value != null)
                    {
                        if (parameter.Value is string[] multiValue)
                        {
                            jsonParams[parameter.Name] = string.Join(",", multiValue);
                        }
                        else
                        {
                            jsonParams[parameter.Name] = parameter.Value.ToString();
                        }
                    }
                }
            }

            bool notFilter = !reportSource.ApplySelectedReportTraits;
            var filter = new CriteriaTranslator(jsonParams, traits, notFilter);
            var current = GetOriginalReportFilter(report);
            report.FilterString = filter.Translate(current);

            foreach (var band in report.Bands)
            {
                if (band is XtraReportBase xtraBand)
                {
                    current = GetOriginalReportFilter(xtraBand);
                    xtraBand.FilterString = filter.Translate(current);
                }
            }
        }

        /// <summary>
        /// Puts back the filters recorded at load time on the report and its direct XtraReportBase
        /// bands, undoing ApplyFiltersToReport.
        /// </summary>
        private void RestoreOriginalFiltersToReport(XtraReport report)
        {
            if (report == null)
            {
                return;
            }

            report.FilterString = this.GetOriginalReportFilter(report);

            foreach (var band in report.Bands)
            {
                if (band is XtraReportBase xtraBand)
                {
                    xtraBand.FilterString = this.GetOriginalReportFilter(xtraBand);
                }
            }
        }

        /// <summary>
        /// Releases the designer container, which owns commandBinder.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls. Resources are looked up by string keys such as
        /// "printControl1" and "labelControl1", which differ from the field names. Renaming a key
        /// without renaming the matching resource entry loses its layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReportView));
            this.printControl = new PrintControl();
            this.loadingLabel = new LabelControl();
            this.loadingReportPanel = new PanelControl();
            this.marqueeProgressBarControl = new MarqueeProgressBarControl();
            this.commandBinder = new CommandBinder(this.components);
            this.commandLabel = new LabelControl();
            ((ISupportInitialize)(this.loadingReportPanel)).BeginInit();
            this.loadingReportPanel.SuspendLayout();
            ((ISupportInitialize)(this.marqueeProgressBarControl.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // printControl1
            // 
            resources.ApplyResources(this.printControl, "printControl1");
            this.printControl.Name = "printControl1";
            // 
            // loadingLabel
            // 
            this.loadingLabel.AllowHtmlString = true;
            this.loadingLabel.Appearance.BackColor = Color.Transparent;
            this.loadingLabel.Appearance.Options.UseBackColor = true;
            this.loadingLabel.Appearance.Options.UseTextOptions = true;
            this.loadingLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.loadingLabel.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            resources.ApplyResources(this.loadingLabel, "loadingLabel");
            this.loadingLabel.Name = "loadingLabel";
            // 
            // loadingReportPanel
            // 
            this.loadingReportPanel.Controls.Add(this.marqueeProgressBarControl);
            this.loadingReportPanel.Controls.Add(this.loadingLabel);
            resources.ApplyResources(this.loadingReportPanel, "loadingReportPanel");
            this.loadingReportPanel.Name = "loadingReportPanel";
            // 
            // marqueeProgressBarControl1
            // 
            resources.ApplyResources(this.marqueeProgressBarControl, "marqueeProgressBarControl1");
            this.marqueeProgressBarControl.Name = "marqueeProgressBarControl1";
            // 
            // labelControl1
            // 
            this.commandLabel.Appearance.BackColor = Color.Red;
            this.commandLabel.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this.commandLabel, "labelControl1");
            this.commandLabel.Name = "labelControl1";
            // 
            // ReportView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.printControl);
            this.Controls.Add(this.loadingReportPanel);
            this.Controls.Add(this.commandLabel);
            this.Name = "ReportView";
            ((ISupportInitialize)(this.loadingReportPanel)).EndInit();
            this.loadingReportPanel.ResumeLayout(false);
            this.loadingReportPanel.PerformLayout();
            ((ISupportInitialize)(this.marqueeProgressBarControl.Properties)).EndInit();
            this.ResumeLayout(false);
        }


        /// <summary>
        /// If the sender is not an XtraReport, the cast gives null and ApplyFiltersToReport returns
        /// without doing anything.
        /// </summary>
        void report_DataSourceDemanded(object dsdsender, EventArgs e)
        {
            //re-run filters onto the report if the report is demanding a dta source (new data available)
            ApplyFiltersToReport(dsdsender as XtraReport);
          
        }

        /// <summary>
        /// Also ends the loading state started by LoadReport, which re-enables the preview and
        /// CreateReport.
        /// </summary>
        void report_AfterPrint(object apsender, EventArgs e)
        {
            //Reset all report filters and parameters so new datasource can be applied
            RestoreOriginalFiltersToReport(apsender as XtraReport);
            
            HideLoadingPanel();
        }

        /// <summary>
        /// Within its lifetime, the global script permission manager is replaced by an unrestricted
        /// one, but only for files inside the Reports folder next to this assembly. Paths
        /// elsewhere, and buffer loads where the path is null, keep the current manager. Dispose
        /// restores the previous manager in every case.
        /// </summary>
        private class ScriptPermissionScope : IDisposable
        {
            private ScriptPermissionManager PreviousManager { get; }

            private static string ReportsFolder { get; }

            public ScriptPermissionScope(string reportPath)
            {
                PreviousManager = ScriptPermissionManager.GlobalInstance;
                if (IsBundledReport(reportPath))
                {
                    ScriptPermissionManager.GlobalInstance = new ScriptPermissionManager(ExecutionMode.Unrestricted);
                }
            }

            static ScriptPermissionScope()
            {
                // Computed once, from the folder this assembly was loaded from.
                ReportsFolder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ScriptPermissionScope).Assembly.Location), "Reports"));
            }

            private static bool IsBundledReport(string reportPath)
            {
                if (string.IsNullOrWhiteSpace(reportPath))
                {
                    return false;
                }

                string directory = Path.GetFullPath(Path.GetDirectoryName(reportPath));
                // Requiring the separator keeps a sibling such as "Reports2" from matching. The
                // comparison is case-sensitive.
                return directory.Equals(ReportsFolder) || directory.StartsWith(ReportsFolder + Path.DirectorySeparatorChar);
            }

            public void Dispose()
            {
                ScriptPermissionManager.GlobalInstance = PreviousManager;
            }
        }
    }
}
