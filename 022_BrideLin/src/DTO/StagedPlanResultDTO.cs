namespace BrideLin.DTO
{
    /// <summary>
    /// Staged Plan Result
    /// </summary>
    public class StagedPlanResultDTO
    {
        /// <summary>
        /// Staged models
        /// </summary>
        public string[] ModelNames
        {
            get;
            set;
        }

        /// <summary>
        /// Staged result name
        /// </summary>
        public string PublishName
        {
            // Name under which the staged result will be published.
            get;
            set;
        }

        /// <summary>
        /// Staged model to publish
        /// </summary>
        public string ModelToPublish
        {
            // Should be one of ModelNames.
            get;
            set;
        }

        /// <summary>
        /// Staged model to publish description
        /// </summary>
        public string PublishDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Staged model to publish URL
        /// </summary>
        public string PublishUrl
        {
            get;
            set;
        }
    }
}
