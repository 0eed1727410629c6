/*
 * Exposes one worksheet row as a record. The zero-based column index is offset by the block's
 * start column, so with a start column of 2, index 0 reads column 2. ExcelUtils turns the cell
 * into a string, or null for other value types.
 */
using OfficeOpenXml;
using GalteZa.Extensions;

namespace ExcelGridData
{
    class ExcelGridDataRecord : IGridDataRecord
    {
        public ExcelGridDataRecord(int index, ExcelWorksheet sheet, int columnIndex) 
        {
            _index = index;
            _sheet = sheet;
            _cIndex = columnIndex;
        }

        public string this[int index]
        {
            get
            {
                ExcelRange? c = _sheet.Cells[_index, index + _cIndex];
                return c != null ? ExcelUtils.GetCellValue(c) : null;
            }
        }

        private int _cIndex;
        private int _index;
        private ExcelWorksheet _sheet;
    }
}
