/*
 * Carries one experiment scenario: its id and name, how many replications it needs and has
 * finished, and its control values and response averages as arrays.
 */
namespace BrideLin.DTO
{
    public class ExperimentScenarioDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ReplicationsRequired { get; set; }

        public int ReplicationsCompleted { get; set; }

        public ScenarioControlValueDTO[] ControlValues { get; set; }

        public ExperimentResponseAverageValueDTO[] ResponseAverageValues { get; set; }
    }
}
