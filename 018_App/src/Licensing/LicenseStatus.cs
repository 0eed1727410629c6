/*
 * Three license states, none, valid and expired, valued 0 to 2.
 */
namespace Licensing
{
    public enum LicenseStatus
    {
        LicenseNone,
        LicenseValid,
        LicenseExpired
    }
}
