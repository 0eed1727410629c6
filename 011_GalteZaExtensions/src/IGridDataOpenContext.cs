namespace GalteZa.Extensions
{
	/// <summary>
	/// The context a grid data provider opens its data in.
	/// </summary>
	public interface IGridDataOpenContext
	{
	}
}
