namespace GalteZa.Extensions
{
	/// <summary>
	/// The settings an add-in defines; each Add method adds one setting of its kind.
	/// </summary>
	public interface IAddInProperties
	{
		IStringAddInProperty AddStringProperty(string name);
		/// <summary>A setting naming a file.</summary>
		IFileAddInProperty AddFileProperty(string name);
		/// <summary>A setting chosen from a list: the values given, or those the GetValues event supplies.</summary>
		IListAddInProperty AddListProperty(string name, string[] values);
		/// <summary>A setting holding a secret.</summary>
		ICredentialAddInProperty AddCredentialProperty(string name);
	}
}
