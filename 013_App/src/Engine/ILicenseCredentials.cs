/*
 * A settable passphrase and passcode pair.
 */
namespace Engine
{
	interface ILicenseCredentials
	{
		string Passphrase { get; set;  }
		string Passcode { get; set; }
	}
}
