namespace BrideLin.DTO
{
    /// <summary>
    /// Container for displaying on the UI
    /// </summary>
    public class TableBindingSummaryDTO
    {
        /// <summary>
        /// The current/last file name where data was imported from or exported to
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// The data summary for the current table bindings
        /// </summary>
        public string DataSummary
        {
            get;
            set;
        }

        /// <summary>
        /// Indicator that the table binding is a file-based provider and could use file system operations
        /// </summary>
        public bool FileBasedProvider
        {
            // When true, the client may offer file operations such as download or replace.
            get;
            set;
        }

        /// <summary>
        /// True if TryGetModelTable shows we cannot edit the destination file
        /// </summary>
        public bool TableEditNotRecommended
        {
            // Advisory only; editing stays possible but is discouraged.
            get;
            set;
        }
    }
}
