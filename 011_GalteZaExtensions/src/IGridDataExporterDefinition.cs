using System;
using System.Drawing;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a grid data exporter.
	/// </summary>
	public interface IGridDataExporterDefinition
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
	}
}
