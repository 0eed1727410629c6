using System;
using System.Collections.Generic;

namespace Timeline
{
	/// <summary>
	/// The activation results recorded per key, shared by the license managers; a key with no
	/// record is Unknown.
	/// </summary>
	internal sealed class ActivationResults
	{
		private readonly Dictionary<string, ActivationResult> records = new Dictionary<string, ActivationResult>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Returns the result recorded for the key, or Unknown.
		/// </summary>
		public ActivationResult c(string key)
		{
			if (string.IsNullOrWhiteSpace(key) || !records.TryGetValue(key.Trim(), out var result))
				return ActivationResult.Unknown;

			return result;
		}

		/// <summary>
		/// The result recorded for a licence server's name, as for a key; Unknown for a name with
		/// none.
		/// </summary>
		public ActivationResult doesLicenseServerExist(string serverName) => c(serverName);

		/// <summary>
		/// Asks the user how to license (a key or a floating server, or cloud, local or by error
		/// code) and returns the choice; providedValue receives the key or server name entered.
		/// </summary>
		public interface ILicenseTypeSelector
		{
			ActivationResult ChooseType(ActivationResults licenseManager, bool isDorvetecAttached, bool floatingSelectable, ref string providedValue);
		}

		public enum ActivationResult
		{
			Unknown,
			Success,
			Fhb,
			NodeLockedOrCloud,
			ServerFloating,
			SelectCloud,
			SelectLocal,
			SelectLicenseViaErrorCode
		}
	}
}
