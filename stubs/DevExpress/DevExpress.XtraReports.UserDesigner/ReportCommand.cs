// Stand-in for the report designer's commands and states (DevExpress.XtraReports.UserDesigner): ReportCommand,
// ReportState, CommandVisibility and the state-change event.
using System;

namespace DevExpress.XtraReports.UserDesigner
{
    public enum ReportCommand
    {
        NewReport,
        NewReportWizard,
        NewRemoteReport,
        OpenFile,
        OpenRemoteReport,
        UploadNewRemoteReport,
        SaveFile,
        SaveFileAs,
        SaveAll,
        Closing,
        Exit
    }

    public enum ReportState
    {
        None,
        Opening,
        Opened,
        Changed,
        Saved
    }

    public enum CommandVisibility
    {
        None,
        All
    }

    public class ReportStateEventArgs : EventArgs
    {
        public ReportStateEventArgs(ReportState reportState)
        {
            ReportState = reportState;
        }

        public ReportState ReportState { get; }
    }

    public delegate void ReportStateEventHandler(object sender, ReportStateEventArgs e);

    /// <summary>Raised when a designer has loaded a report; DesignerHost gives the designer's services.</summary>
    public class DesignerLoadedEventArgs : EventArgs
    {
        public DesignerLoadedEventArgs(IServiceProvider designerHost)
        {
            DesignerHost = designerHost;
        }

        public IServiceProvider DesignerHost { get; }
    }

    public delegate void DesignerLoadedEventHandler(object sender, DesignerLoadedEventArgs e);

    /// <summary>Takes designer commands before the designer's own handling.</summary>
    public interface ICommandHandler
    {
        void HandleCommand(ReportCommand command, object[] args);

        bool CanHandleCommand(ReportCommand command, ref bool useNextHandler);
    }
}
