/*
 * Holds one scenario control as a name and a string value.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunScenarioControlValueDTO
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
