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
