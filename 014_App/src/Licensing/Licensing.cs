/*
 * Declares a license manager contract. A caller manages licensing, optionally with a license file,
 * and authenticates with credentials, receiving an error code and message through out parameters.
 * It can mark features as started and ended and shut licensing down. The contract also exposes
 * license holder details, dates, char-keyed feature checks, installed license summaries and an
 * event for completed authentication.
 */
using System;
using System.Collections.Generic;
using Engine;

namespace Licensing
{
    public interface ILicenseManager
    {
        bool ManageLicensing(bool interactive, string licenseFile = null);
        bool Authenticate(string credentials, out int errorCode, out string errorMessage);
        void Selected(bool selected);
        void FeatureStart(string feature);
        void FeatureEnd(string feature);
        void ShutdownLicensing();
        string UserName { get; }
        string Organization { get; }
        string SerialNumber { get; }
        bool HasLicense { get; }
        bool IsRoamedLicense { get; }
        string FailureSummary { get; }
        bool HasFeature(char feature);
        int GetCount(char feature);
        DateTime StartDate { get; }
        DateTime KillDate { get; }
        DateTime EndMaintenanceDate { get; }
        IEnumerable<string> InstalledLicenseSummaries { get; }
        bool IsThisOneOfYours(string licenseKey);
        /// <summary>
        /// The nullable bool keeps an unset choice apart from an explicit true or false.
        /// </summary>
        bool? ReturnLicenseOnExit { get; set; }
        event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;
    }

    public enum LicenseStatus
    {
        Unknown = 0,
        Standard = 1,
        Extended = 2,
    }
}
