/*
 * Event data for a scenario that is starting, holding that scenario as a read-only property.
 */
namespace GalteZa
{
    public class ScenarioStartedEventArgs : System.EventArgs
    {
        private IScenario _scenario;

        public ScenarioStartedEventArgs(IScenario scenario)
        {
            _scenario = scenario;
        }

        public IScenario Scenario
        {
            get { return _scenario; }
        }
    }
}
