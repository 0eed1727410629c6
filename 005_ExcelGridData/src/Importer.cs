/*
 * Implements the import entry points. OpenData reads the file name from the workbook-wide settings
 * and the worksheet, range and table names from the grid's own settings. It checks them, confirms
 * the file opens, and builds ExcelGridDataRecords, turning each failure into a failed result with
 * a message. GetDataSummary builds a one-line description from the same settings.
 */
using System;
using GalteZa;
using GalteZa.Extensions;

namespace ExcelGridData
{
    class Importer : IGridDataImporter
    {
        /// <summary>
        /// The context is not kept; each method gets what it needs from its own argument.
        /// </summary>
        public Importer(IGridDataImporterContext context)
        {
        }

        public OpenImportDataResult OpenData(IGridDataOpenImportDataContext openContext)
        {
            if (openContext == null)
            {
                return null;
            }

            GetValues(openContext.TableName, openContext.Settings, out var fileName, out var worksheetOrNamedRange,
                out var specificRange, out var worksheetTable);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return OpenImportDataResult.Failed("The File Name parameter is not specified");
            }

            // A specific range or table alone is not enough, since the constructor resolves both
            // within the worksheet or named range given here.
            if (string.IsNullOrWhiteSpace(worksheetOrNamedRange))
            {
                return OpenImportDataResult.Failed("The Worksheet Or Named Range parameter is not specified");
            }

            string errorMessage = null;
            IFileReference fileRef = null;
            try
            {
                fileRef = openContext.FileServices.GetReference(fileName);
                // The stream is opened and disposed at once only to confirm the file can be read,
                // so an open error becomes a failed result carrying its message.
                using var s = fileRef.OpenRead();
                //ok.
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
            }

            if (errorMessage != null) return OpenImportDataResult.Failed(errorMessage);

            if (fileRef == null)
            {
                return OpenImportDataResult.Failed("Could not find file '" + (fileName ?? string.Empty) + "'");
            }

            ExcelGridDataRecords records;
            try
            {
                // Unresolved tables or ranges and load errors thrown by the constructor become a
                // failure result carrying the exception message.
                records = new ExcelGridDataRecords(fileRef, worksheetOrNamedRange, specificRange, worksheetTable, openContext.Cache);
            }
            catch (Exception e)
            {
                return new OpenImportDataResult() { Result = GridDataOperationResult.Failure, Message = e.Message };
            }

            return new OpenImportDataResult() { Result = GridDataOperationResult.Success, Records = records };
        }

        public string GetDataSummary(IGridDataSummaryContext context)
        {
            if (context == null)
            {
                return null;
            }

            GetValues(context.GridDataName, context.Settings, out var fileName, out var worksheetOrNamedRange,
                out var specificRange, out var worksheetTable);

            var summary = $"Bound to Excel: {fileName ?? "[No file name]"}";
            // A table is reported only together with its worksheet, and a specific range only when
            // no worksheet or named range is set; Data.xlsx with table T1 on Sheet1 gives "Bound
            // to Excel: Data.xlsx, Table: T1 in Worksheet: Sheet1".
            if (string.IsNullOrWhiteSpace(worksheetTable) == false && string.IsNullOrWhiteSpace(worksheetOrNamedRange) == false)
            {
                summary += $", Table: {worksheetTable} in Worksheet: {worksheetOrNamedRange}";
            }
            else if (string.IsNullOrWhiteSpace(worksheetOrNamedRange) == false)
            {
                 summary += $", Worksheet or Named Range: {worksheetOrNamedRange}";
            }
            else if (string.IsNullOrWhiteSpace(specificRange) == false)
            {
                summary += $", Range: {specificRange}";
            }

            return summary;
        }

        /// <summary>
        /// The file name is a workbook-wide setting, while the other three are read from the grid's
        /// settings under tableName. A missing grid entry leaves them null, and the as cast turns
        /// any non-string value into null.
        /// </summary>
        private static void GetValues(string tableName, IGridDataOverallSettings settings, out string fileName, out string worksheetOrNamedRange, out string specificRange, out string worksheetTable)
        {
            fileName = settings.Properties["FileName"]?.Value as string;
            worksheetOrNamedRange = settings.GridDataSettings[tableName]?.Properties["WorksheetOrNamedRange"].Value as string;
            specificRange = settings.GridDataSettings[tableName]?.Properties["SpecificRange"].Value as string;
            worksheetTable = settings.GridDataSettings[tableName]?.Properties["WorksheetTable"].Value as string;
        }

        public void Dispose()
        {
        }
    }
}
