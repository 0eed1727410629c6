using GalteZa;
using GalteZa.Graphics;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Represents the settings when importing grid data.
	/// </summary>
	public interface IGridDataImporterSettings
	{
		/// <summary>
		/// Additional properties associated with this grid data importer.
		/// </summary>
		INamedDorvetecCollection<IAddInPropertyValue> Properties { get; }

		/// <summary>
		/// Settings pertaining to importing specific tables.
		/// </summary>
		INamedDorvetecCollection<IGridDataImporterTableSettings> TableSettings { get; }
	}
}
