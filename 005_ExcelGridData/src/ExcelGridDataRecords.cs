/*
 * Resolves a block of cells in a workbook to an inclusive start and exclusive end for rows and
 * columns. The block can be a whole worksheet, a table or pivot table, a workbook-level named
 * range, or an address inside a worksheet. The block's first row supplies column headers and each
 * later row becomes a record. Workbooks are loaded through an add-in data cache keyed by file
 * path, and a second entry holding the load time decides when a cached copy can be reused. Column
 * types are inferred from the first data row. Enumeration creates one lightweight record per row,
 * which reads its cells only when indexed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using GalteZa;
using GalteZa.Extensions;
using System.Diagnostics;

namespace ExcelGridData
{
    class ExcelGridDataRecords : IGridDataRecords
    {
        // One constructor for ranges
        public ExcelGridDataRecords(IFileReference fileRef, string worksheetOrNamedRange, string specificRange,
            string worksheetTable, IAddInDataCache dataCache)
        {
            // The workbook may come from the cache; a load failure surfaces here as an
            // InvalidOperationException from GetOrCreateWorkbook.
            _workbook = GetOrCreateWorkbook(fileRef, dataCache);

            // A match means worksheetOrNamedRange names a sheet; no match is treated below as a
            // possible workbook-level named range.
            _sheet = _workbook.Worksheets.FirstOrDefault(ws => ws.Name == worksheetOrNamedRange);

            // Three modes: whole sheet (sheet found, no range or table), named range (no sheet
            // found, no specific range), or address within the sheet (sheet found, specific range
            // given). If no sheet is found but a specific range is given, no flag is set and all
            // bounds stay zero.
            bool rangeIsWorksheet = (_sheet != null) && string.IsNullOrWhiteSpace(specificRange) &&
                                    string.IsNullOrWhiteSpace(worksheetTable);
            bool rangeIsSpecified = (_sheet == null) && string.IsNullOrWhiteSpace(specificRange);
            bool rangeIsInSheet = (_sheet != null) && string.IsNullOrWhiteSpace(specificRange) == false;

            // A table name takes precedence over a specific range when both are given. Regular
            // tables are searched before pivot tables; a table at B2:D10 gives start row 2, start
            // column 2, end row 11 and end column 5, and row 2 is later read as headers.
            if ((_sheet != null) && (string.IsNullOrWhiteSpace(worksheetTable) == false))
            {
                var table = _sheet.Tables.FirstOrDefault(t => t.Name == worksheetTable);
                if (table != null)
                {
                    _startRowIndex = table.Address.Start.Row;
                    _startColumnIndex = table.Address.Start.Column; // inclusive
                    _lastRowIndex = table.Address.End.Row + 1; //exclusive
                    _lastColumnIndex = table.Address.End.Column + 1; //exclusive
                }
                else
                {
                    var pTable = _sheet.PivotTables.FirstOrDefault(t => t.Name == worksheetTable);
                    if (pTable != null)
                    {
                        _startRowIndex = pTable.Address.Start.Row;
                        _startColumnIndex = pTable.Address.Start.Column; // inclusive
                        _lastRowIndex = pTable.Address.End.Row + 1; //exclusive
                        _lastColumnIndex = pTable.Address.End.Column + 1; //exclusive
                    }
                    else
                    {
                        // Importer.OpenData catches this and reports the message as a failed open.
                        throw new InvalidOperationException("Cannot resolve table " + worksheetTable);
                    }
                }
            }
            else if (rangeIsWorksheet)
            {
                _startRowIndex = 0;
                _startColumnIndex = 0;
                if (_sheet != null)
                {
                    var dimension = _sheet.Dimension;

                    _startRowIndex = 1;
                    _startColumnIndex = 1;
                    // Dimension is null for an empty sheet, so both ends become 1, equal to the
                    // start, leaving no columns or rows. Otherwise the block is taken to begin at
                    // A1 whatever the used area's start, and row 1 supplies the headers.
                    _lastRowIndex = (_sheet.Dimension?.End.Row ?? 0) + 1;
                    _lastColumnIndex = (_sheet.Dimension?.End.Column ?? 0) + 1;
                }
            }
            else if (rangeIsSpecified || rangeIsInSheet)
            {
                // Find the the range. If it's a named range, we must set our boundaries. Named ranges get the first worksheet when it's None
                ExcelAddress? range = null;
                _sheet = _workbook.Worksheets[1];

                if (rangeIsSpecified)
                {
                    // Names are matched exactly, and the name's own worksheet replaces the sheet
                    // so cell reads go to the sheet the range belongs to.
                    ExcelNamedRange? namedRange = _workbook.Names.FirstOrDefault(nr => nr.Name == worksheetOrNamedRange);
                    range = namedRange;
                    _sheet = namedRange?.Worksheet;
                }
                else if (rangeIsInSheet)
                {
                    _sheet = _workbook.Worksheets.FirstOrDefault(ws => ws.Name == worksheetOrNamedRange);
                    if (_sheet != null)
                    {
                        // specificRange is a cell address on the chosen sheet; A1:C20 gives start
                        // row and column 1, end row 21 and end column 4.
                        range = _sheet.Cells[specificRange];
                    }
                }

                if (range != null)
                {
                    _lastRowIndex = range.End.Row + 1;
                    _lastColumnIndex = range.End.Column + 1;
                    _startRowIndex = range.Start.Row;
                    _startColumnIndex = range.Start.Column;
                }
                else
                {
                    throw new InvalidOperationException("Cannot resolve specified range");
                }
            }
        }

        /// <summary>
        /// Suffix added to the file path to form the cache key that holds the time the workbook was
        /// loaded.
        /// </summary>
        const string __TimeStamp = "__TimeStamp";

        /// <summary>
        /// Returns the cached workbook while it is still current. Otherwise, for a non-empty path,
        /// it loads the file into a new ExcelPackage and caches both the workbook and the load
        /// time. It returns null when the path is empty or the stream is null. Both the records
        /// constructor and the list properties in ImporterDefinition call it.
        /// </summary>
        public static ExcelWorkbook GetOrCreateWorkbook(IFileReference fileRef, IAddInDataCache dataCache)
        {
            ExcelWorkbook workbook = GetCachedWorkbook(fileRef, dataCache);

            if (workbook == null && !string.IsNullOrEmpty(fileRef.Path))
            {
                try
                {
                    using (var stream = fileRef.OpenRead())
                    {
                        if (stream != null)
                        {
                            var excelPackage = new ExcelPackage();
                            excelPackage.Load(stream);
                            // When the package is loaded, the 1-based indexing for worksheets isn't set correctly
                            excelPackage.Compatibility.IsWorksheets1Based = true;
                            workbook = excelPackage.Workbook;
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is traced, then rethrown as one exception type that keeps the
                    // original as its inner exception.
                    Trace.TraceError($"Exception attempting to load file '{fileRef.Path ?? string.Empty}' for reading as excel source. Message: {e.Message}.\nStack trace: {e.StackTrace}");
                    throw new InvalidOperationException("Exception attempting to load file '" + (fileRef.Path ?? string.Empty) + "' for reading as excel source. Message: " + e.Message, e);
                }

                if (workbook != null)
                {
                    // The stamp is taken after loading, so a later write to the file gives a
                    // LastWriteTime past it and the next call reloads.
                    dataCache.SetNamedValue(fileRef.Path, workbook);
                    dataCache.SetNamedValue(fileRef.Path + __TimeStamp, DateTime.Now);
                }
            }

            return workbook;
        }

        private static ExcelWorkbook GetCachedWorkbook(IFileReference fileRef, IAddInDataCache dataCache)
        {
            if (fileRef == null || string.IsNullOrEmpty(fileRef.Path))
            {
                return null;
            }

            // Reuse needs both an ExcelWorkbook under the path and a DateTime under the path plus
            // the suffix.
            var cachedWorkbook = dataCache.GetNamedValue(fileRef.Path) as ExcelWorkbook;
            if (cachedWorkbook != null)
            {
                var timeStampObj = dataCache.GetNamedValue(fileRef.Path + __TimeStamp);
                if (timeStampObj is DateTime)
                {
                    var lastTimeStamp = (DateTime) timeStampObj;
                    var currentTimeStamp = fileRef.LastWriteTime;
                    // The file must have been last written strictly before the load; written at
                    // 10:00 and loaded at 10:05 reuses the copy, while a write at 10:06, or an
                    // equal time, forces a reload.
                    if (currentTimeStamp < lastTimeStamp)
                    {
                        return cachedWorkbook;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Empty cells count as string, doubles whose number format looks like a date count as
        /// DateTime, and any other value keeps its runtime type.
        /// </summary>
        private Type TypeFromCellType(ExcelRange c)
        {
            if (c.Value != null)
            {
                if (c.Value is double && ExcelUtils.WeThinkItsDisplayedAsDate(c))
                {
                    return typeof(DateTime);
                }

                else
                {
                    return c.Value.GetType();
                }
            }
            else
            {
                return typeof(string);
            }
        }

        /// <summary>
        /// Built once and kept in _columns. A column takes its name from the first row if that cell
        /// holds a string, int, double or bool, otherwise "Col" plus the worksheet column number,
        /// so column 3 becomes Col3. Its type comes from the first non-null cell below the header,
        /// and stays string when there is none.
        /// </summary>
        public IEnumerable<GridDataColumnInfo> Columns
        {
            get
            {
                if (_columns == null)
                {
                    // Both ends are zero only when the constructor assigned no bounds; null is
                    // returned then and nothing is cached, so each later call checks again.
                    if (_lastColumnIndex == 0 && _lastRowIndex == 0)
                    {
                        return null;
                    }

                    _columns = new List<GridDataColumnInfo>();

                    for (int i = _startColumnIndex; i < _lastColumnIndex; i++)
                    {
                        var name = string.Format("Col{0}", i);

                        var cell = _sheet.Cells[_startRowIndex, i];
                        if (cell != null)
                        {
                            var type = cell.Value?.GetType();
                            if (type == typeof(string) || type == typeof(int) || type == typeof(double) ||
                                type == typeof(bool))
                            {
                                // A double with a date-like number format comes back as a date
                                // string rather than a number.
                                name = ExcelUtils.GetCellValue(cell);
                            }
                        }

                        GridDataColumnInfo columnInfo = new GridDataColumnInfo()
                        {
                            Name = name,
                            Type = typeof(string)
                        };

                        // Starts one row below the header row, the same row enumeration starts on.
                        for (int j = _startRowIndex + 1; j < _lastRowIndex; j++)
                        {
                            var c = _sheet.Cells[j, i];
                            if (c != null)
                            {
                                columnInfo.Type = TypeFromCellType(c);
                                break;
                            }
                        }

                        _columns.Add(columnInfo);
                    }
                }
                return _columns;
            }
        }

        public IEnumerator<IGridDataRecord> GetEnumerator()
        {
            // Skips the header row and stops before the exclusive end row; start row 2 and end row
            // 11 yield rows 3 to 10, eight records. Each call returns a new enumerator, so passes
            // run independently.
            return new ExcelEnumerator(_sheet, _startRowIndex + 1, _startColumnIndex, _lastRowIndex);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ExcelEnumerator(_sheet, _startRowIndex + 1, _startColumnIndex, _lastRowIndex);
        }

        /// <summary>
        /// Nothing is released here, because the workbook may still be held by the data cache.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Walks worksheet rows from the start row up to, but not including, the row passed as
        /// numRows, wrapping each row in an ExcelGridDataRecord.
        /// </summary>
        class ExcelEnumerator : IEnumerator<IGridDataRecord>
        {
            public ExcelEnumerator(ExcelWorksheet sh, int rowIndex, int colIndex, int numRows)
            {
                _sheet = sh;
                _startIndex = rowIndex;
                _index = rowIndex;
                _columnIndex = colIndex;
                _numRows = numRows;
            }

            // Current, spec'ed
            public IGridDataRecord Current
            {
                get { return _current; }
            }
            public void Dispose() { } // no-op

            // Current, non-specific
            object IEnumerator.Current
            {
                get
                {
                    return _current;
                }
            }

            public bool MoveNext()
            {
                // Current is replaced only when a row remains, so after the last row it still
                // holds the final record.
                if (_index < _numRows)
                {
                    _current = new ExcelGridDataRecord(_index, _sheet, _columnIndex);
                    _index = _index + 1;
                    return true;
                }
                return false;
            }

            // reset to the beginning
            public void Reset()
            {
                _index = _startIndex;
            }

            private ExcelWorksheet? _sheet;
            private ExcelGridDataRecord? _current;
            private int _startIndex;
            private int _index;
            private int _columnIndex;
            private int _numRows;
        }

        private ExcelWorksheet? _sheet;
        private ExcelWorkbook? _workbook;
        private int _startRowIndex;
        private int _startColumnIndex;
        private int _lastRowIndex;
        private int _lastColumnIndex;

        private List<GridDataColumnInfo>? _columns;
    }
}
