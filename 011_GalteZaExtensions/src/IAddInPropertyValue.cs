namespace GalteZa.Extensions
{
	/// <summary>
	/// The value of one add-in setting.
	/// </summary>
	public interface IAddInPropertyValue
	{
		string Name { get; }
		object Value { get; }
	}
}
