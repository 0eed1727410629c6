/*
 * Event data for a replication that has ended: its scenario and replication number, the simulation
 * time it stopped at, its actual run time in seconds, how it ended, and any error message. All
 * values are fixed at construction and exposed through read-only properties.
 */
namespace GalteZa
{
    public class ReplicationEndedEventArgs : System.EventArgs
    {
        private IScenario _scenario;
        private int _replicationNumber;
        private double _endingSimulationTime;
        private double _actualRunTimeInSeconds;
        private ExperimentationStatus _endedStatus;
        private string _errorMessage;

        public ReplicationEndedEventArgs(IScenario scenario, int replicationNumber, double endingSimulationTime,
            double actualRunTimeInSeconds, ExperimentationStatus endedStatus, string errorMessage)
        {
            _scenario = scenario;
            _replicationNumber = replicationNumber;
            _endingSimulationTime = endingSimulationTime;
            _actualRunTimeInSeconds = actualRunTimeInSeconds;
            _endedStatus = endedStatus;
            _errorMessage = errorMessage;
        }

        public IScenario Scenario
        {
            get { return _scenario; }
        }

        public int ReplicationNumber
        {
            get { return _replicationNumber; }
        }

        public double EndingSimulationTime
        {
            get { return _endingSimulationTime; }
        }

        /// <summary>
        /// The property name uses Runtime while the constructor parameter uses RunTime; both refer
        /// to the same stored value.
        /// </summary>
        public double ActualRuntimeInSeconds
        {
            get { return _actualRunTimeInSeconds; }
        }

        /// <summary>
        /// Returns the endedStatus argument; aliases in ExperimentationStatus share values, so a
        /// Failed result also equals SubmittedReplicationException.
        /// </summary>
        public ExperimentationStatus ReplicationEndedState
        {
            get { return _endedStatus; }
        }

        /// <summary>
        /// Returned exactly as passed, so it is null whenever the caller passed null.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
    }
}
