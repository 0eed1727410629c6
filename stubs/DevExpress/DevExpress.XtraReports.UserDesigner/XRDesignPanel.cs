// Stand-in for the report designer's design surface (DevExpress.XtraReports.UserDesigner.XRDesignPanel), a whole
// designer engine: here a panel that shows the open report's layout as a tree (bands, their elements, parameters),
// runs designer commands through the added handlers first, and reports state changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.UserDesigner
{
    public class XRDesignPanel : Panel
    {
        private readonly List<ICommandHandler> handlers = new List<ICommandHandler>();
        private readonly Dictionary<ReportCommand, CommandVisibility> visibility = new Dictionary<ReportCommand, CommandVisibility>();
        private readonly TreeView layout = new TreeView { Dock = DockStyle.Fill };
        private ReportState reportState = ReportState.None;

        public XRDesignPanel()
        {
            Controls.Add(layout);
        }

        public event ReportStateEventHandler ReportStateChanged;

        public XtraReport Report { get; private set; }

        public ReportState ReportState
        {
            get => reportState;
            set
            {
                reportState = value;
                ReportStateChanged?.Invoke(this, new ReportStateEventArgs(value));
            }
        }

        public void OpenReport(Stream stream)
        {
            Open(XtraReport.FromStream(stream, true));
        }

        public void AddCommandHandler(ICommandHandler handler)
        {
            handlers.Insert(0, handler);
        }

        public void SetCommandVisibility(ReportCommand command, CommandVisibility value)
        {
            visibility[command] = value;
        }

        internal CommandVisibility GetCommandVisibility(ReportCommand command)
        {
            return visibility.TryGetValue(command, out CommandVisibility value) ? value : CommandVisibility.All;
        }

        /// <summary>Runs a command: the latest added handler that takes it, else the designer's own handling (a new
        /// empty report; saving writes the layout to the storage folder as &lt;report name&gt;.repx; the other commands
        /// have nothing more to do in the stand-in).</summary>
        public void ExecCommand(ReportCommand command, params object[] args)
        {
            foreach (ICommandHandler handler in handlers.ToList())
            {
                bool useNextHandler = true;
                bool canHandle = handler.CanHandleCommand(command, ref useNextHandler);
                if (canHandle)
                    handler.HandleCommand(command, args);
                if (!useNextHandler)
                    return;
            }
            if (command == ReportCommand.NewReport)
                Open(new XtraReport { Name = "Report" });
            else if ((command == ReportCommand.SaveFile || command == ReportCommand.SaveFileAs || command == ReportCommand.SaveAll) && Report != null)
                SaveToStorage();
        }

        private void SaveToStorage()
        {
            string folder = Configuration.Settings.Default.StorageOptions.RootDirectory;
            if (string.IsNullOrEmpty(folder))
                return;
            Directory.CreateDirectory(folder);
            using (var stream = new FileStream(Path.Combine(folder, (string.IsNullOrEmpty(Report.Name) ? "Report" : Report.Name) + ".repx"), FileMode.Create, FileAccess.Write))
                Report.SaveLayoutToXml(stream);
            ReportState = ReportState.Saved;
        }

        /// <summary>Marks the open report changed (an edit in the designer).</summary>
        internal void MarkChanged()
        {
            if (Report != null)
                ReportState = ReportState.Changed;
        }

        private void Open(XtraReport report)
        {
            Report = report;
            ReportState = ReportState.Opening;
            report.RaiseDesignerLoaded(new DesignerLoadedEventArgs(new DesignerServices()));
            ShowLayout();
            ReportState = ReportState.Opened;
        }

        private void ShowLayout()
        {
            layout.Nodes.Clear();
            if (Report == null)
                return;
            TreeNode root = layout.Nodes.Add(Report.Name ?? "Report");
            if (Report.Parameters.Count > 0)
            {
                TreeNode parameters = root.Nodes.Add("Parameters");
                foreach (Parameter parameter in Report.Parameters)
                    parameters.Nodes.Add($"{parameter.Name} ({parameter.Type?.Name})");
            }
            AddBands(root, Report);
            root.ExpandAll();
        }

        private static void AddBands(TreeNode parent, XtraReportBase section)
        {
            foreach (Band band in section.Bands)
            {
                TreeNode node = parent.Nodes.Add($"{band.Name} ({band.ControlType})");
                foreach (XRControl control in band.Controls)
                    node.Nodes.Add($"{control.Name} ({control.ControlType})");
                if (band is XtraReportBase nested)
                    AddBands(node, nested);
            }
        }

        /// <summary>The designer's services: the stand-in offers none.</summary>
        private class DesignerServices : IServiceProvider
        {
            public object GetService(Type serviceType) => null;
        }
    }
}
