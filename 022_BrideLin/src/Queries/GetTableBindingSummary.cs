using BrideLin;
using BrideLin.DTO;

namespace BrideLin.Queries
{
    /// <summary>
    /// Contains the parameters to filter for the details on table binding style (values or foreign key)
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class GetTableBindingSummary : IQuery<TableBindingSummaryDTO>
    {
        /// <summary>
        /// (Required) Filter the binding details down to the model table with this ID.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int TableId { get; set; }

        /// <summary>
        /// (Required) Filter the binding details down to binding with this name.
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string BindingName { get; set; }

        /// <summary>
        /// (Optional) Include connection and location details for the FTS file with sharepoint 
        /// for a particular experiment run scenario. Specific experiment run scenario connections are not supported.
        /// Only high-level connections can be viewed.
        /// </summary>
        /// <remarks>
        /// Note only SharePoint based connectors are supported in this binding summary DTO.
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public BrideLin.DTO.ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] CurrentDataConnectorConfigs { get; set; }

        /// <summary>
        /// (Optional) Filter the current binding settings for the a given Experiment Run and Scenario
        /// </summary>
        /// <remarks>
        /// If no data connector configs are passed then these values are required in order to get current connectivity information.
        /// If the user doesn't specify these the server will assume that the connectivity information is for the model-table level.
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int? ExperimentRunId { get; set; }

        /// <summary>
        /// (Optional) Filter the current binding settings for the a given Experiment Run and Scenario
        /// </summary>
        /// <remarks>
        /// If no data connector configs are passed then these values are optional in order to get current connectivity information.
        /// If the user doesn't specify these the server will assume that the connectivity information is for the model-table level.
        /// </remarks>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string ScenarioName { get; set; }

        /// <inheritdoc/>
        public PermissionEnum RequiredPermission => PermissionEnum.QueryInputForDataBinding; // Allow user to view inputs in table binding summary
    }
}
