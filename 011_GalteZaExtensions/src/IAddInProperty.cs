namespace GalteZa.Extensions
{
	/// <summary>
	/// One setting an add-in defines.
	/// </summary>
	public interface IAddInProperty
	{
		string DisplayName { get; set; }
		string Description { get; set; }
		string DefaultValue { get; set; }
	}
}
