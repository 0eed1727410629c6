namespace GalteZa.Extensions
{
	/// <summary>
	/// Where a model helper add-in may run: in the interactive program, on a server, or both.
	/// </summary>
	[System.Flags]
	public enum ModelAddInEnvironment
	{
		Interactive = 1,
		Server = 2
	}
}
