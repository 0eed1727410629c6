using Engine;
using Timeline;

namespace Dorvetec
{
    /// <summary>
    /// What Main carries from licensing to the main window: the licence manager that licensing
    /// configured, whose timer events are later run on the window's thread.
    /// </summary>
    internal sealed class StartupContext
    {
        /// <summary>
        /// The granted licence's manager; null until Configure finds one.
        /// </summary>
        public LicenseManager SyncTarget { get; set; }

        /// <summary>
        /// Takes the licence manager from the settings licensing filled in.
        /// </summary>
        public void Configure(ExportSettings settings)
        {
            SyncTarget = settings.GetLicense() as LicenseManager;
        }
    }
}
