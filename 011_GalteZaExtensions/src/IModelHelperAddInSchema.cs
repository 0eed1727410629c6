namespace GalteZa.Extensions
{
	/// <summary>
	/// The settings a model helper add-in defines.
	/// </summary>
	public interface IModelHelperAddInSchema
	{
		IAddInProperties Properties { get; }
	}
}
