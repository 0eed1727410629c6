namespace GalteZa.Extensions
{
	/// <summary>
	/// One record of grid data, read as text by column index.
	/// </summary>
	public interface IGridDataRecord
	{
		string this[int index] { get; }
	}
}
