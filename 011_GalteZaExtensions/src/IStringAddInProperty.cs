namespace GalteZa.Extensions
{
	/// <summary>
	/// A text setting.
	/// </summary>
	public interface IStringAddInProperty : IAddInProperty
	{
	}
}
