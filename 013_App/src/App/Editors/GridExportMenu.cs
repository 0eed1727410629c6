/*
 * Adds an "export" submenu to a DevExpress grid's popup menu, with one entry for each output
 * format chosen by flags. Each format is a record of its display name, save-dialog filter, file
 * extension and the view export call to run. Clicking an entry asks for a target file and runs the
 * export, reporting any failure to trace output and a message box. It then tries to open the
 * written file with the program the shell associates with it.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using App.Resources;

namespace App.Editors
{
    internal static class GridExportMenu
    {
        [Flags]
        public enum ExportFormats
        {
            Tabular = 1,
            Documents = 2,
            /// <summary>
            /// All sets every bit of the low byte, so HasFlag returns true for both Tabular and
            /// Documents.
            /// </summary>
            All = 255,
        }

        private struct ExportFormat
        {
            public ExportFormat(string name, string filter, string extension, Action<string> action)
            {
                Name = name;
                Filter = filter;
                Extension = extension;
                Action = action;
            }

            public string Name { get; }

            public string Filter { get; }

            public string Extension { get; }

            public Action<string> Action { get; }
        }

        public static void AddExportMenu(object sender, DevExpress.XtraGrid.Views.Grid.PopupMenuShowingEventArgs e, Control control, ColumnView view, ExportFormats formats = ExportFormats.All, Func<string> fileNameProvider = null)
        {
            // With no menu or item collection, nothing is added.
            if (e.Menu?.Items is null)
            {
                return;
            }

            var exports = new List<ExportFormat>();

            // The order of these adds sets the menu order: Excel and Csv, then Pdf, Html and Word.
            if (formats.HasFlag(ExportFormats.Tabular))
            {
                // The null-conditional view makes the action do nothing when no view was passed.
                exports.Add(new ExportFormat("Excel", "Excel (*.xlsx)|*.xlsx", "xlsx", fileName => { view?.ExportToXlsx(fileName); }));
                exports.Add(new ExportFormat("Csv", "CSV (*.csv)|*.csv", "csv", fileName => { view?.ExportToCsv(fileName); }));
            }

            if (formats.HasFlag(ExportFormats.Documents))
            {
                exports.Add(new ExportFormat("Pdf", "PDF (*.pdf)|*.pdf", "pdf", fileName => { view?.ExportToPdf(fileName); }));
                exports.Add(new ExportFormat("Html", "Html (*.html)|*.html", "html", fileName => { view?.ExportToHtml(fileName); }));
                exports.Add(new ExportFormat("Word", "Word (*.docx)|*.docx", "docx", fileName => { view?.ExportToDocx(fileName); }));
            }

            // The submenu is added even when no flag matched, in which case it has no entries.
            var exportItems = new DevExpress.Utils.Menu.DXSubMenuItem(ImageResources.Grid_ExportView_MenuItem);
            e.Menu.Items.Add(exportItems);
            foreach (var exportItem in exports)
            {
                exportItems.Items.Add(new DevExpress.Utils.Menu.DXMenuItem(exportItem.Name, (s, ea) =>
                {
                    string outputFile = null;
                    using (var saveFileDialog = new SaveFileDialog())
                    {
                        // The provider is called on each click, so the suggestion can differ
                        // between clicks. For example, "Orders" with the Csv entry becomes
                        // "Orders.csv".
                        var suggestedExportName = fileNameProvider?.Invoke();
                        if (suggestedExportName is not null)
                        {
                            saveFileDialog.FileName = suggestedExportName + "." + exportItem.Extension;
                        }

                        saveFileDialog.Filter = exportItem.Filter;
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            // The path is stored before exporting so that the error message and
                            // the launch step below can name it.
                            outputFile = saveFileDialog.FileName;
                            try
                            {
                                exportItem.Action(saveFileDialog.FileName);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError($"Exception dorvetec data grid to file '{outputFile ?? "[Unknown]"}'. Message: {ex.Message}. Stack trace: {ex.StackTrace}");
                                XtraMessageBox.Show(control, "There was an exception exporting to '" + (outputFile ?? "[Unknown]") + "'. Message: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }

                    // This runs after the dialog is disposed. outputFile stays null when the
                    // dialog was cancelled, so nothing is opened.
                    try
                    {
                        if (outputFile is not null && System.IO.File.Exists(outputFile))
                        {
                            // UseShellExecute opens the file with the program associated with its
                            // extension rather than trying to run it as an executable.
                            Process.Start(new ProcessStartInfo(outputFile) { UseShellExecute = true });
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Exception starting process for grid export. Message: " + ex.Message + ". Stack trace: " + ex.StackTrace);
                        // If the file cannot be opened, the user is still told where the export
                        // was written.
                        XtraMessageBox.Show(control, "Data was exported to '" + outputFile + "'", "Export Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }));
            }
        }
    }
}
