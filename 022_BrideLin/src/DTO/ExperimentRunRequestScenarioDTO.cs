/*
 * Names a scenario with its required replication count and its control values as name and value
 * pairs.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunRequestScenarioDTO
    {
        public string ScenarioName {get;set;}
        public int ReplicationsRequired {get;set;}
        public ExperimentRunRequestScenarioControlValueDTO[] ControlValues { get; set; }
    }

    /// <summary>
    /// The control value is a string whatever type the control has.
    /// </summary>
    public class ExperimentRunRequestScenarioControlValueDTO
    {
        public string ControlName { get; set; }
        public string ControlValue { get; set; }
    }
}
