/*
 * Loads a report layout from one path and writes it back as XML to another, reporting errors to
 * the error stream and returning false instead of throwing. The source stream is closed before the
 * destination is opened, so both paths can name the same file.
 */
using System;
using System.IO;
using DevExpress.XtraReports.UI;

namespace QualaVex
{
    internal static class ReportConverter
    {
        /// <summary>
        /// This code uses a DevEx XtraReport to read and convert the given
        /// report to a Devex 25.2 version.
        /// </summary>
        public static bool ConvertReport(string originalName, string newName)
        {
            if(string.IsNullOrWhiteSpace(originalName) || !File.Exists(originalName))
            {
                Console.Error.WriteLine($"Could not find original report '{originalName}'");
                return false;
            }

            try
            {
                XtraReport report;
                // Allowing read, write and delete sharing lets the file open even while other
                // handles hold it.
                using (FileStream stream = new FileStream(originalName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096))
                {
                    report = XtraReport.FromStream(stream, true);
                }

                // FileMode.Truncate fails on a missing file, so an empty file is created first.
                if (!File.Exists(newName))
                {
                    FileStream file = File.Create(newName);
                    file.Close();
                }

                using (FileStream stream = new FileStream(newName, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete, 4096))
                {
                    report.SaveLayoutToXml(stream);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception when attempting to re-save report. " +
                    $"Message: {e.Message}. Stack trace: {e.StackTrace}");
                return false;
            }
            return true;
        }
    }
}
