using System;
using System.Collections.Generic;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Grid data read record by record; disposing it releases the source.
	/// </summary>
	public interface IGridDataRecords : IEnumerable<IGridDataRecord>, IDisposable
	{
		IEnumerable<GridDataColumnInfo> Columns { get; }
	}
}
