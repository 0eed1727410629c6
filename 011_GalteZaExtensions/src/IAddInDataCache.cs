namespace GalteZa.Extensions
{
	/// <summary>
	/// Values an add-in keeps between calls, by name.
	/// </summary>
	public interface IAddInDataCache
	{
		/// <summary>The value kept under the name, or null.</summary>
		object GetNamedValue(string name);
		void SetNamedValue(string name, object value);
	}
}
