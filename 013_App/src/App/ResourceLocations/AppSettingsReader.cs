namespace App.ResourceLocations
{
    using Microsoft.Win32;

    /// <summary>
    /// The application's named settings (licensing choices, the default license, server names),
    /// kept as text values under the current user's Software\Dorvetec registry key. A name that
    /// was never set, or was removed, reads back as null.
    /// </summary>
    internal sealed class AppSettingsReader
    {
        private const string KeyPath = @"Software\Dorvetec";

        /// <summary>Returns the stored value, or null when the name is not set.</summary>
        public string GetValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, false))
                return key?.GetValue(name) as string;
        }

        /// <summary>Stores the value under the name, replacing any value stored before.</summary>
        public void SetValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
        }

        /// <summary>Removes the name; removing a name that is not set does nothing.</summary>
        public void RemoveValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
                key?.DeleteValue(name, false);
        }

        public string a(string name) => GetValue(name);

        public void A(string name, string value) => SetValue(name, value);

        public void B(string name) => RemoveValue(name);
    }
}
