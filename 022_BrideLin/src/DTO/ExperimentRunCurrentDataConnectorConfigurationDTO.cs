/*
 * Groups one scenario's current data connector configuration choices under that scenario's name.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunCurrentDataConnectorConfigurationDTO
    {
        public string ScenarioName { get; set; }

        public ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] DataConnnectorConfigurations { get; set; }
    }
}
