/*
 * Converts a report string saved in CodeDom form into XML by writing it to a temporary input file
 * and running an external converter that writes into a second temporary file. That output file
 * stays open in TempFile, and OpenXmlStream opens a fresh read handle on it after ConvertToXml has
 * returned true. Both files are created with DeleteOnClose: the input file goes away when
 * ConvertToXml returns, and the output file when Dispose is called. Failures return false, after a
 * trace message and, for a non-zero exit code, a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraReports.Serialization;
using DevExpress.XtraReports.UI;
using App.ResourceLocations;

namespace App.Views;

internal class CodeDomReportConverter : IDisposable
{
    private FileStream TempFile { get; set; }

    public bool ConvertToXml(string reportString)
    {
        try
        {
            // Input in any other format returns false before any file is created.
            if (FileFormatDetector.GetSerializationFormat(reportString) != SerializationFormat.CodeDom)
            {
                return false;
            }

            global::App.OwnerGantt.TempFolder.Default.GetTempFile();
            // The output file is held open with sharing that allows writing and deletion, so the
            // converter can write it and it stays on disk until Dispose.
            TempFile = new FileStream(global::App.OwnerGantt.TempFolder.Default.GetTempFile(), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);

            using var tempFileToConvert = new FileStream(global::App.OwnerGantt.TempFolder.Default.GetTempFile(), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);

            // A second handle writes the report text and is closed before the converter starts, so
            // the text is flushed to disk.
            using (var tempFile = new FileStream(tempFileToConvert.Name, FileMode.Open, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete, 4096))
            using (var streamWriter = new StreamWriter(tempFile))
            {
                streamWriter.Write(reportString);
            }

            // The converter is looked up in a ReportConverter folder next to this assembly; with
            // no directory, the relative path is used as it stands.
            var text = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location) ?? string.Empty, "ReportConverter\\QualaVex.exe");
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = text,
                ArgumentList = { tempFileToConvert.Name, TempFile.Name },
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true
            });
            try
            {
                // Standard error is read before the wait, so a converter that fills the pipe is
                // not left blocked on its write while this waits for it to exit.
                var standardError = process?.StandardError.ReadToEnd();
                process?.WaitForExit();
                if (process != null && process.ExitCode != 0)
                {
                    if (!string.IsNullOrWhiteSpace(standardError))
                    {
                        Trace.TraceError("Failed to convert CodeDOM file to XML. Message: " + standardError);
                    }
                    MessageBox.Show("Failed to convert CodeDOM file to XML.");
                    return false;
                }

                return true;
            }
            finally
            {
                process?.Dispose();
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Exception when attempting to convert report. Exception: {ex}");
        }

        return false;
    }

    public Stream OpenXmlStream()
    {
        // Returns null when conversion never got as far as creating the output file; otherwise
        // each call gives a new stream that the caller must dispose.
        return TempFile == null ? null : new FileStream(TempFile.Name, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 4096);
    }

    public void Dispose()
    {
        // Closing this handle deletes the XML file through DeleteOnClose.
        TempFile?.Dispose();
    }
}
