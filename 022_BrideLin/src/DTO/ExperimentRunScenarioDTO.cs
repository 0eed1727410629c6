/*
 * Describes one scenario of an experiment run: its replication progress and active flag, plus its
 * control values, response results, connector configurations, active table bindings and add-in
 * parameters.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunScenarioDTO
    {
        public int ReplicationId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Progress is read as the completed count against the required count, for example 3 of 10.
        /// </summary>
        public int ReplicationsCompleted { get; set; }
        public int ReplicationsRequired { get; set; }
        public bool IsActive { get; set; }
        public ExperimentRunScenarioControlValueDTO[] ControlValues { get; set; }
        public ExperimentRunScenarioResponseValueDTO[] ResponseValues { get; set; }
        public ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] ConnectorConfigurations { get; set; }
        public ExperimentRunActiveTableBindingDTO[] ActiveTableBindings { get; set; }

        public AddInParametersInfoDTO AddInParametersInfo { get; set; }
    }
}
