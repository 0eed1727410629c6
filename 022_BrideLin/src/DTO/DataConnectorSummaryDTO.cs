namespace BrideLin.DTO
{
    /// <summary>
    /// Data structure to return data connector name and
    /// connector type
    /// </summary>
    public class DataConnectorSummaryDTO
    {
        /// <summary>
        /// Data connector name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// List of configurations associated with this data connector
        /// </summary>
        public string[] ConfigurationNames { get; set; }

        /// <summary>
        /// Enum type value of Extension (1) or Diconnected (2) data connector
        /// </summary>
        public int DataConnectorType { get; set; }

        /// <summary>
        /// Data connector add-in name for extension based data connector. Set  to null for
        /// disconnected data connector
        /// </summary>
        public string DataConnectorAddInName { get; set; }

        /// <summary>
        /// Current configuration name
        /// </summary>
        public string CurrentConfigurationName { get; set; }

    }
}
