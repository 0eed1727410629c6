using System.ComponentModel;

namespace BrideLin.DTO
{
    /// <summary>
    /// StatisticScenarioDetailsValue
    /// </summary>
    public class StatisticScenarioDetailsValueDTO
    {
        /// <summary>
        /// Scenario's name
        /// </summary>
        [DisplayName("Scenario")]
        public string ScenarioName { get; set; }

        /// <summary>
        /// Replication number
        /// </summary>
        public int Replication
        {
            // Replication number that this value belongs to.
            get;
            set;
        }

        /// <summary>
        /// Object type
        /// </summary>
        [DisplayName("Object Type")]
        public string ObjectType{ get; set; }

        /// <summary>
        /// Object Name
        /// </summary>
        [DisplayName("Object Name")]
        public string ObjectName{ get; set; }

        /// <summary>
        /// Display Name
        /// </summary>
        [DisplayName("Display Name")]
        public string DisplayName{ get; set; }

        /// <summary>
        /// Data source
        /// </summary>
        [DisplayName("Data Source")]
        public string DataSource
        {
            get; set;
        }
        
        /// <summary>
        /// Time period
        /// </summary>
        [DisplayName("Time Period")]
        public string TimePeriod
        {
            get; set;
        }

        /// <summary>
        /// Data item
        /// </summary>
        [DisplayName("Data Item")]
        public string DataItem
        {
            get; set;
        }

        /// <summary>
        /// Statistic category
        /// </summary>
        [DisplayName("Category")]
        public string StatisticCategory
        {
            get; set;
        }

        /// <summary>
        /// Statistic type
        /// </summary>
        [DisplayName("Statistic")]
        public string StatisticType{ get; set; }
        
        /// <summary>
        /// Value
        /// </summary>
        [DisplayName("Value")]
        public double Value
        {
            get; set;
        }
    }
}
