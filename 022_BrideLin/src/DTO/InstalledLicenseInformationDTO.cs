/*
 * Holds one text summary of the installed license.
 */
namespace BrideLin.DTO
{
    public class InstalledLicenseInformationDTO
    {
        public string LicenseSummary { get; set; }
    }
}
