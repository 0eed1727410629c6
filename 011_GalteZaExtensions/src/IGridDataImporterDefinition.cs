using System;
using System.Drawing;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Defines a grid data importer: its name, its settings schema and how importers are made.
	/// </summary>
	public interface IGridDataImporterDefinition
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		void DefineSchema(IGridDataSchema schema);
		IGridDataImporter CreateInstance(IGridDataImporterContext context);
	}
}
