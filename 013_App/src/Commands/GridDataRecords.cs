using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GalteZa.Extensions;
using EltaLin.FileRecords;
using App.Model;
using App.Tables;

namespace Commands;

/// <summary>
/// Provides an IGridDataRecords implementation over stored table rows. It
/// enumerates the rows belonging to its table in row-number order and builds
/// each record from the row's JSON data, falling back to the column defaults.
/// </summary>
internal class GridDataRecords : IGridDataRecords, IEnumerable<IGridDataRecord>, IEnumerable, IDisposable
{
	private readonly Table2 _table;
	private readonly IEnumerable<TableRowValue> _rows;

	public GridDataRecords(Table2 table, IEnumerable<TableRowValue> rows)
	{
		_table = table;
		_rows = rows;
	}

	public IEnumerable<GridDataColumnInfo> Columns =>
		_table.GetScopeContext().GetPropertyDefinitions().Select(column => new GridDataColumnInfo
		{
			Name = column.Name,
			Type = column.NativeObjectType
		});

	/// <summary>
	/// Yields one record per stored row of this table whose row number is the
	/// next one expected, starting at 1.
	/// </summary>
	public IEnumerator<IGridDataRecord> GetEnumerator()
	{
		var tableName = _table.Name;

		// Rows are expected in ascending row-number order; a gap ends the output, because every
		// later row then fails the number check. For example, rows 1, 2 and 4 yield records for 1
		// and 2 only.
		int rowNumber = 1;
		foreach (var row in _rows)
		{
			// Rows of other tables and duplicate row numbers are skipped without advancing the
			// expected number.
			if (row.TableName != tableName || row.RowNumber != rowNumber) continue;

			Dictionary<string, string>? localData = null;
			// Empty or blank Data leaves every column at its default.
			if (!string.IsNullOrWhiteSpace(row.Data))
			{
				localData = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(row.Data);
			}

			// The value array follows the column order from Q(); JSON keys that match no column
			// are ignored.
			var values = new string[_table.GetScopeContext().GetPropertyColumns().Count];
			int colIdx = 0;
			foreach (var col in _table.GetScopeContext().GetPropertyColumns())
			{
				values[colIdx] = col.DefaultString;

				if (localData != null && localData.TryGetValue(col.Name, out var value))
				{
					values[colIdx] = value;
				}

				colIdx++;
			}
			yield return new GridDataRecord(values);
			rowNumber++;
		}
	}

	/// <inheritdoc />
	public void Dispose()
	{
	}

	private class GridDataRecord : IGridDataRecord
	{
		private readonly string[] _values;

		public GridDataRecord(string[] values)
		{
			_values = values;
		}

		public string this[int index] => _values[index];
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
