// Stand-in for the reporting library's global settings (DevExpress.XtraReports.Configuration.Settings):
// the switch that allows loading report layouts saved as code (CodeDOM), refused unless set, and where the
// designer keeps report files.
namespace DevExpress.XtraReports.Configuration
{
    public class Settings
    {
        public static Settings Default { get; } = new Settings();

        /// <summary>Off by default: a CodeDOM layout is refused until a caller turns this on.</summary>
        public bool AllowCodeDomLayoutDeserialization { get; set; }

        public StorageOptions StorageOptions { get; } = new StorageOptions();
    }

    public class StorageOptions
    {
        /// <summary>The folder the designer opens and saves report files in.</summary>
        public string RootDirectory { get; set; } = string.Empty;
    }
}
