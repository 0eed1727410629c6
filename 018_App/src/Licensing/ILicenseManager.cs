/*
 * Licensing contract covering license checks and authentication, per-feature start and end calls,
 * shutdown, holder and date properties, and an AuthenticationCompleted event.
 */
using System;
using System.Collections.Generic;

namespace Licensing
{
    public interface ILicenseManager
    {
        /// <summary>
        /// redundantServerList defaults to null, so callers may omit it.
        /// </summary>
        bool ManageLicensing(bool showMessageBoxAlerts, string redundantServerList = null);

        /// <summary>
        /// Returns a bool, and reports detail through the errorCode and errMsg out parameters.
        /// </summary>
        bool Authenticate(string sno, out int errorCode, out string errMsg);

        void Selected(bool HardSelection);

        void FeatureStart(string FeatureCode);

        void FeatureEnd(string FeatureCode);

        void ShutdownLicensing();

        string UserName { get; }

        string Organization { get; }

        string SerialNumber { get; }

        bool HasLicense { get; }

        bool IsRoamedLicense { get; }

        string FailureSummary { get; }

        /// <summary>
        /// Features here are identified by a single char, whereas FeatureStart and FeatureEnd take
        /// string codes.
        /// </summary>
        bool HasFeature(char Feature);

        int GetCount(char Feature);

        DateTime StartDate { get; }

        DateTime KillDate { get; }

        DateTime EndMaintenanceDate { get; }

        IEnumerable<string> InstalledLicenseSummaries { get; }

        bool IsThisOneOfYours(string sno);

        bool? ReturnLicenseOnExit { get; set; }

        event EventHandler<PooledBuffers.ax> AuthenticationCompleted;
    }
}
