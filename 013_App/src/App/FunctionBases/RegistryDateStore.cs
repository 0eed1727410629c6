/*
 * Keeps one date in the current user's registry as a tick count string and creates the key on
 * first access. A missing or non-numeric value reads as null.
 */
using System;
using System.Runtime.Versioning;
using Constraints;
using Microsoft.Win32;

namespace App.FunctionBases
{
	[SupportedOSPlatform("windows")]
	internal class RegistryDateStore : IDatedItem
	{
		private static readonly string RegistryKeyPath = "SOFTWARE\\Northwind\\Northwind";

		private static readonly string ValueName = "SDSFTL";

		public DateTime? StoredDate
		{
			get
			{
				using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true) ?? Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
				var val = key.GetValue(ValueName)?.ToString();

				if (!string.IsNullOrEmpty(val) && long.TryParse(val, out long ticks))
				{
					// The ticks are read back as UTC whatever Kind the written value had, so a
					// Local time comes back with the same ticks but marked Utc.
					return new DateTime(ticks, DateTimeKind.Utc);
				}

				key.Close();
				return null;
			}
			set
			{
				if (value.HasValue) // can't delete, only overwrite, really
				{
					using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath, true) ?? Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
					key.SetValue(ValueName, value.Value.Ticks.ToString(), RegistryValueKind.String);
					key.Close();
				}
			}
		}
	}
}
