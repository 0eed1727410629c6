namespace GalteZa
{
    /// <summary>
    /// Options passed to ILibraries.LoadFromFile.
    /// </summary>
    public class LoadLibraryOptions
    {
        public LoadLibraryOptions()
        {
        }

        /// <summary>
        /// One instance is shared by all callers and its property is settable, so changing it
        /// affects every later use of Default.
        /// </summary>
        public static readonly LoadLibraryOptions Default = new LoadLibraryOptions();

        /// <summary>
        /// Indicates whether a popup should be shown if the library has the latest version
        /// Default value is false.
        /// </summary>
        public bool SuppressUserUpdateNotification
        {
            get; set;
        }
    }
}
