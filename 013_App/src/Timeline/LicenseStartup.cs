using System;

using AgentStatistics;

using App.Interop;

using Engine;

namespace Timeline
{
	/// <summary>
	/// The license gate that Main runs before the main window is created: it asks the license
	/// manager for a license and refuses the start when none is granted.
	/// </summary>
	internal static class LicenseStartup
	{
		/// <summary>
		/// The prefix of the licensed features ("dorvetec-" followed by the edition code).
		/// </summary>
		private const string FeaturePrefix = "dorvetec";

		/// <summary>
		/// The exit code Main returns when no license is granted.
		/// </summary>
		private const int NoLicenseExitCode = 1;

		/// <summary>
		/// Holds the manager of a granted license while the program runs, so the checkout and its
		/// heartbeat stay alive.
		/// </summary>
		private static LicenseManager licenseManager;

		/// <summary>
		/// Returns true with exit code 0 when a license is checked out. Otherwise licensing is shut
		/// down again and false is returned with a nonzero exit code and the reason.
		/// </summary>
		public static bool TryStart(ModelContext context, Action<ExportSettings> configure, out int exitCode, out string message)
		{
			var manager = new LicenseManager(FeaturePrefix, null, null, new ActivationResults(), typeof(LicenseStartup).Assembly.GetName().Version.ToString());
			if (manager.HasLicense)
			{
				licenseManager = manager;
				ExportSettings.GetInstance(context).SetLicense(manager);
				exitCode = 0;
				message = null;
				return true;
			}

			message = string.IsNullOrWhiteSpace(manager.FailureSummary) ? LicenseMessages.GetUnlicensedMessage() : manager.FailureSummary;
			manager.ShutdownLicensing();
			manager.Dispose();
			exitCode = NoLicenseExitCode;
			return false;
		}
	}
}
