// Stand-in for the report designer's window (DevExpress.XtraReports.UserDesigner.XRDesignFormExBase): a form around a
// design panel with Save and Close; closing runs the Closing command so handlers can save first.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraReports.UserDesigner
{
    public class XRDesignFormExBase : Form
    {
        public XRDesignFormExBase()
        {
            Text = "Report Designer";
            Width = 800;
            Height = 600;
            DesignPanel = new XRDesignPanel { Dock = DockStyle.Fill };
            var tools = new ToolStrip { Dock = DockStyle.Top };
            tools.Items.Add("Save", null, (sender, e) => DesignPanel.ExecCommand(ReportCommand.SaveFile));
            tools.Items.Add("Close", null, (sender, e) => Close());
            Controls.Add(DesignPanel);
            Controls.Add(tools);
            DesignPanel.ReportStateChanged += (sender, e) => ReportStateChanged?.Invoke(this, e);
        }

        public event ReportStateEventHandler ReportStateChanged;

        public XRDesignPanel DesignPanel { get; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            DesignPanel.ExecCommand(ReportCommand.Closing);
            base.OnFormClosing(e);
        }
    }
}
