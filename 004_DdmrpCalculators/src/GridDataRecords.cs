/*
 * Exposes a DataTable to the host as records. Columns reports each column's name and data type,
 * and enumeration wraps each row's values in a GridDataRecord, creating the records lazily as the
 * caller iterates.
 */
namespace DdmrpCalculators
{
    using GalteZa.Extensions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Represents a collection of grid data records in the local table exporter.
    /// </summary>
    public class GridDataRecords : IGridDataRecords
    {
        private readonly DataTable _dataTable;

        public GridDataRecords(DataTable dataTable)
        {
            _dataTable = dataTable;
        }
        
        public IEnumerable<GridDataColumnInfo> Columns => _dataTable.Columns.Cast<DataColumn>().Select(dataColumn => new GridDataColumnInfo { Name = dataColumn.ColumnName, Type = dataColumn.DataType });

        public IEnumerator<IGridDataRecord> GetEnumerator()
        {
            for (int i = 0; i < _dataTable.Rows.Count; ++i)
            {
                // Rows are read by index on each step, so the table is consulted at the time of
                // enumeration.
                yield return new GridDataRecord(_dataTable.Rows[i].ItemArray);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
