// Stand-in for the dashboard viewer's export service (DevExpress.DashboardWin.ServiceModel.IDashboardExportService):
// writes a dashboard, or one item of it, to a file or stream.
using System;
using System.IO;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Printing;

namespace DevExpress.DashboardWin.ServiceModel
{
    public interface IDashboardExportService
    {
        event EventHandler BeforeExport;

        void PerformExport(string filePath, ExportInfo info, DashboardState state);

        void PerformExport(Stream stream, ExportInfo info, DashboardState state);

        IReportHolder GetExportReport(ExportInfo info, DashboardState state);
    }
}
