namespace GalteZa.Extensions
{
	/// <summary>
	/// One exported record, read by column index as a value or as text.
	/// </summary>
	public interface IGridDataExportRecord
	{
		object GetNativeObject(int column);
		string GetString(int column);
	}
}
