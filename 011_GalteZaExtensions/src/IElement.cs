namespace GalteZa.Extensions
{
	/// <summary>
	/// A user-defined element at run time.
	/// </summary>
	public interface IElement
	{
		/// <summary>Called when the run starts.</summary>
		void Initialize();
		/// <summary>Called when the run ends.</summary>
		void Shutdown();
	}
}
