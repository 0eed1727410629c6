using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace App.OwnerGantt
{
	/// <summary>
	/// A simple key=value settings file that is updated via setter/getter methods. Some trace logging.
	/// </summary>
	internal class SettingsStore
	{
		private static string settingsFileName = "Dorvetec.Settings";
		private readonly string filePath;

		public SettingsStore()
		{
			// The file lives in the machine-wide application data folder, so every user and
			// process on the machine shares one settings file.
			filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Dorvetec");
			// SettingsFileName is static and read here only, so changing it affects stores
			// constructed afterwards, not existing ones.
			filePath = Path.Combine(filePath, SettingsFileName);
		}

		public static string SettingsFileName
        {
			get { return settingsFileName; }
			set { settingsFileName = value; }
        }
		/// <summary>
		/// Each call reloads and rewrites the whole file; concurrent writers can lose each other's
		/// changes. Returns false if the read or the write fails.
		/// </summary>
		public bool SetValue(string key, string value)
		{
			Dictionary<string, string> settings = GetSettings();
			if (settings == null)
				return false;
			settings[key] = value;
			return SaveSettings(settings);
		}

		/// <summary>
		/// Returns null both for a missing key and when the file cannot be read.
		/// </summary>
		public string GetValue(string key)
		{
			Dictionary<string, string> settings = GetSettings();
			if (settings != null && settings.ContainsKey(key))
				return settings[key];
			return null;
		}

		/// <summary>
		/// The result of the save is ignored, so a failed write goes unnoticed.
		/// </summary>
		public void RemoveValue(string key)
		{
			Dictionary<string, string> settings = GetSettings();
			if (settings == null)
				return;
			settings.Remove(key);
			SaveSettings(settings);
		}

		/// <summary>
		/// Load the settings from the settings file
		/// </summary>
		private Dictionary<string, string> GetSettings()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();

			// A missing file is treated as empty settings rather than an error.
			if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
			{
				return settings;
			}

			try
			{
				using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				using (TextReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						// Splitting on the first '=' only lets values contain '='; keys cannot.
						// Lines without '=' are skipped, and a repeated key keeps its last value.
						string[] parts = line.Split(new[] { '=' }, 2);
						if (parts.Length == 2)
							settings[parts[0]] = parts[1];
					}
				}
			}
			catch (Exception e)
			{
				Trace.TraceError("Exception loading settings file. Message " + e.Message);
				return null;
			}

			return settings;
		}

		/// <summary>
		/// Save the dictionary during setter methods.
		/// </summary>
		private bool SaveSettings(Dictionary<string, string> settings)
		{
			bool success = true;

			string directory = Path.GetDirectoryName(filePath);
			// Directory creation sits outside the try, so a failure here throws instead of
			// returning false.
			if (directory != null && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			try
			{
				// FileMode.Create truncates first, so an exception midway can leave a partial
				// file.
				using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				using (StreamWriter writer = new StreamWriter(stream))
				{
					foreach (var kvp in settings)
					{
						// Keys or values containing a newline would split into separate lines on
						// the next load.
						writer.WriteLine(kvp.Key + "=" + kvp.Value);
					}
				}
			}
			catch (Exception)
			{
				success = false;
			}

			return success;
		}
	}
}
