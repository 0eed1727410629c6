namespace App.ResourceLogs
{
    /// <summary>
    /// The control a report source shows its reports in: a report file under its path prefix, or
    /// a report held in memory (null shows none).
    /// </summary>
    internal interface IReportViewer
    {
        void ShowReport(string reportPath, string reportPathPrefix);

        void ShowReport(byte[] buffer);
    }
}
