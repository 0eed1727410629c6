using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The name and value type of one column of grid data.
	/// </summary>
	public class GridDataColumnInfo
	{
		public string Name { get; set; }
		public Type Type { get; set; }
	}
}
