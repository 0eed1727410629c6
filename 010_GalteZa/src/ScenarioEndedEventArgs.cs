/*
 * Event data for a scenario that has ended, pairing the scenario with its results; both are fixed
 * at construction, and the results are read through Results.
 */
namespace GalteZa
{
    public class ScenarioEndedEventArgs : System.EventArgs
    {
        private IScenario _scenario;
        private IScenarioResults _scenarioResults;

        public ScenarioEndedEventArgs(IScenario scenario, IScenarioResults scenarioResults)
        {
            _scenario = scenario;
            _scenarioResults = scenarioResults;
        }

        public IScenario Scenario
        {
            get { return _scenario; }
        }

        public IScenarioResults Results
        {
            get { return _scenarioResults; }
        }
    }
}
