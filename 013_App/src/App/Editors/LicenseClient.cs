using System;

namespace App.Editors;

/// <summary>
/// The licence library's licence object as the licence managers use it, and key validation over
/// it: a key is valid only when the licence library reads a licence for it.
/// </summary>
internal class LicenseClient
{
    private readonly QlmLicenseLib.QlmLicense license = new QlmLicenseLib.QlmLicense();

    public QlmLicenseLib.QlmLicense d() => license;

    /// <summary>
    /// Validates the activation key through the licence library's web service; keyResult tells
    /// whether a licence was found for it, errorMessage why not.
    /// </summary>
    public void A(string activationKey, string computerKey, string computerId, ref bool keyResult, ref string errorMessage)
    {
        try
        {
            QlmLicenseLib.ILicenseInfo info = license.GetLicenseInfo(license.DefaultWebServiceUrl, activationKey, false, out _, out string response);
            keyResult = info != null;
            if (!keyResult)
            {
                errorMessage = response;
            }
        }
        catch (QlmLicenseLib.QlmException ex)
        {
            keyResult = false;
            errorMessage = ex.Message;
        }
    }
}

/// <summary>
/// A licence client for a product whose licence wizard settings file is installed beside the
/// program.
/// </summary>
internal class FileLicenseClient : LicenseClient
{
    public FileLicenseClient(string settingsFile)
    {
        SettingsFile = settingsFile;
    }

    public string SettingsFile { get; }
}
