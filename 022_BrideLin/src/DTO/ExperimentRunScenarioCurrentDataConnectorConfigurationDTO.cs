/*
 * Names a data connector and the configuration currently selected for it.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunScenarioCurrentDataConnectorConfigurationDTO
    {
        public string DataConnectorName { get; set; }
        public string CurrentConfigurationName { get; set; }
    }
}
