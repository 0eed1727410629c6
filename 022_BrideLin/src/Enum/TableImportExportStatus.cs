namespace BrideLin.Enum
{
    /// <summary>
    /// Enum representing the status of an asynchronous table import or export
    /// </summary>
    public enum TableImportExportStatus
    {
        /// <summary>
        /// The table import/export request has been queued for processing
        /// </summary>
        Pending,

        /// <summary>
        /// The table import/export is currently running
        /// </summary>
        Running,

        /// <summary>
        /// The table import/export has completed successfully
        /// </summary>
        Complete,

        /// <summary>
        /// The table import/export did not complete and the processing was cancelled
        /// </summary>
        Cancelled,

        /// <summary>
        /// The table import/export did not complete due to an error
        /// </summary>
        Failed
    }
}
