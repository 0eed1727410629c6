namespace BrideLin.DTO
{
    /// <summary>
    /// Table Report Viewer Information
    /// </summary>
    public class TableReportViewerInfo
    {
        /// <summary>
        /// Table report id
        /// </summary>
        public int TableReportId
        {
            get;
            set;
        }

        /// <summary>
        /// Plan visibility
        /// </summary>
        public bool IsUserCreator
        {
            // True when the current user created the report, and this decides its visibility.
            get;
            set;
        }

        /// <summary>
        /// User Group Viewers
        /// </summary>
        public PublishedPlanResultsUserViewerDTO[] TableReportsUserViewers
        {
            // Users granted view access, kept apart from group viewers.
            get;
            set;
        }

        /// <summary>
        /// Table Report Group Viewers
        /// </summary>
        public PublishedPlanResultsGroupViewerDTO[] TableReportsGroupViewers
        {
            get;
            set;
        }
    }
}
