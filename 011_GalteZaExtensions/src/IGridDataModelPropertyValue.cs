namespace GalteZa.Extensions
{
	/// <summary>
	/// The value of one model property, as text, given to importers and exporters.
	/// </summary>
	public interface IGridDataModelPropertyValue
	{
		string Name { get; }
		string StringValue { get; }
	}
}
