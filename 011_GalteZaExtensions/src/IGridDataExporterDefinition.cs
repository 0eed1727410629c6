using System;
using System.Drawing;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a grid data exporter: its name, its settings schema and how exporters are made.
	/// </summary>
	public interface IGridDataExporterDefinition
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		void DefineSchema(IGridDataSchema schema);
		IGridDataExporter CreateInstance(IGridDataExporterContext context);
	}
}
