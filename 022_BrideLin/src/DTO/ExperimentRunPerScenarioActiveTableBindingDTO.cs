/*
 * Lists the active table bindings of a single named scenario.
 */
namespace BrideLin.DTO
{
    public class ExperimentRunPerScenarioActiveTableBindingDTO
    {
        public string ScenarioName { get; set; }
        public ExperimentRunActiveTableBindingDTO[] ActiveTableBindings { get; set; }
    }
}
