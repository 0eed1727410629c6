/*
 * Host for a DevExpress dashboard viewer or designer. Each has its own attach and detach calls.
 */
using DevExpress.DashboardWin;

namespace App.Dashboards
{
    internal interface IDashboardHost
    {
        void AttachViewer(DashboardViewer viewer);
        void DetachViewer();
        void AttachDesigner(DashboardDesigner designer);
        void DetachDesigner();
    }
}
