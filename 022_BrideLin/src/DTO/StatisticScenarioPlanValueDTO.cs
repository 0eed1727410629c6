namespace BrideLin.DTO
{
    /// <summary>
    /// StatisticScenarioValue
    /// </summary>
    public class StatisticScenarioPlanValueDTO
    {
        /// <summary>
        /// Object Type
        /// </summary>
        public string ObjectType
        {
            get; set;
        }

        /// <summary>
        /// Object Name
        /// </summary>
        public string ObjectName
        {
            get; set;
        }

        /// <summary>
        /// Data Source
        /// </summary>
        public string DataSource
        {
            get; set;
        }

        /// <summary>
        /// Time Period
        /// </summary>
        public string TimePeriod
        {
            get; set;
        }
        
        /// <summary>
        /// Statistic Category
        /// </summary>
        public string StatisticCategory
        {
            get; set;
        }

        /// <summary>
        /// Statistic Type
        /// </summary>
        public string StatisticType
        {
            get; set;
        }

        /// <summary>
        /// Data Item
        /// </summary>
        public string DataItem
        {
            get; set;
        }
        
        /// <summary>
        /// Value
        /// </summary>
        public double Value
        {
            get; set;
        }
    }
}
