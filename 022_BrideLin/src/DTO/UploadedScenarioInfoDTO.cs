/*
 * Describes one uploaded scenario: its name, required replication count, control values, current
 * data connector configurations and active table bindings.
 */
namespace BrideLin.DTO
{
    public class UploadedScenarioInfoDTO
    {
        public string Name { get; set; }
        public int ReplicationsRequired { get; set; }
        public ExperimentRunScenarioControlValueDTO[] ControlValues { get; set; }

        public ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] ConnectorConfigurations { get; set; }

        public ExperimentRunActiveTableBindingDTO[] ActiveTableBindings { get; set; }
    }
}
