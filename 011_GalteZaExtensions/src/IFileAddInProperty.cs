namespace GalteZa.Extensions
{
	/// <summary>
	/// A setting naming a file.
	/// </summary>
	public interface IFileAddInProperty : IAddInProperty
	{
		/// <summary>The file dialog filter, for example "Excel Files (*.xlsx)|*.xlsx".</summary>
		string FileFilter { get; set; }
	}
}
