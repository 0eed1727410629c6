namespace GalteZa.Extensions
{
	/// <summary>
	/// A setting holding a secret.
	/// </summary>
	public interface ICredentialAddInProperty : IAddInProperty
	{
	}
}
