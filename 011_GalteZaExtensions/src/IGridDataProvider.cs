using System;
using System.Drawing;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Binds a table to outside data: the settings are kept as bytes in the table binding and the data is read through them.
	/// </summary>
	public interface IGridDataProvider
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		/// <summary>Lets the user edit the settings; returns the existing settings when nothing changed.</summary>
		byte[] GetDataSettings(byte[] existingSettings);
		/// <summary>Opens the data the settings name; null when the settings name none.</summary>
		IGridDataRecords OpenData(byte[] dataSettings, IGridDataOpenContext openContext);
		string GetDataSummary(byte[] dataSettings);
		/// <summary>The file the settings read, or null.</summary>
		string GetFileNameIfAny(byte[] dataSettings);
	}
}
