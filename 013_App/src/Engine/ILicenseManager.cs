/*
 * Contract for license handling: checking licenses out or in, authenticating a user, marking
 * feature use, reading license details and dates, and shutting down. Completion of authentication
 * is signaled through an event.
 */
using System;
using System.Collections.Generic;

namespace Engine
{
	interface ILicenseManager
	{
		bool ManageLicensing(bool checkOut, string passphrase = null);
		/// <summary>
		/// Returns success as a bool and also passes back a numeric status and a message through
		/// out parameters.
		/// </summary>
		bool Authenticate(string userName, out int status, out string statusMessage);

		void Selected(bool selected);

		/// <summary>
		/// FeatureStart and FeatureEnd form a pair keyed by the same featureKey.
		/// </summary>
		void FeatureStart(string featureKey);
		void FeatureEnd(string featureKey);

		void ShutdownLicensing();

		string UserName { get; }
		string Organization { get; }
		string SerialNumber { get; }
		bool HasLicense { get; }
		bool IsRoamedLicense { get; }
		string FailureSummary { get; }

		bool HasFeature(char featureCode);
		int GetCount(char featureCode);

		DateTime StartDate { get; }
		DateTime KillDate { get; }
		DateTime EndMaintenanceDate { get; }

		IEnumerable<string> InstalledLicenseSummaries { get; }
		bool IsThisOneOfYours(string licenseKey);

		/// <summary>
		/// Nullable bool, so besides true and false it has a third, unset state.
		/// </summary>
		bool? ReturnLicenseOnExit { get; set; }

		event EventHandler<AuthenticationEventArgs> AuthenticationCompleted;
	}


	/// <summary>
	/// Success is 0, so a default ErrorCode is Success.
	/// </summary>
	enum ErrorCode
	{
		Success = 0,
		Warning = 1,
		Failure = 2
	}
}
