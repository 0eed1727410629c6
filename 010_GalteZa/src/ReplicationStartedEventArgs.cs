/*
 * Event data for a replication that is starting, holding its scenario and replication number, both
 * fixed at construction and read through read-only properties.
 */
namespace GalteZa
{
    public class ReplicationStartedEventArgs : System.EventArgs
    {
        private IScenario _scenario;
        private int _replicationNumber;

        public ReplicationStartedEventArgs(IScenario scenario, int replicationNumber)
        {
            _scenario = scenario;
            _replicationNumber = replicationNumber;
        }

        public IScenario Scenario
        {
            get { return _scenario; }
        }

        public int ReplicationNumber
        {
            get { return _replicationNumber; }
        }
    }
}
