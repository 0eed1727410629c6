/*
 * Links a run-space element to a queue host, setting the queue's ranking from the element's
 * ranking state and optionally calling aN.
 */
namespace Properties {
    internal class QueueRankingElement : global::App.Elements.ElementRunSpace {
        public App.Processing.IQueueHost<global::App.Facility.ObjectRunSpace> CurrentQueue {
            get {
                // The first csS entry is cast with as, so this is null if that entry is not a
                // queue host.
                return this.csS[0] as App.Processing.IQueueHost<global::App.Facility.ObjectRunSpace>;
            }
        }

        public QueueRankingElement(global::App.Facility.ObjectRunSpace associatedObject, global::AddInRegistry.SimulationRun host, App.Sessions.ElementBase parent)
            : base(associatedObject, host, parent) {
        }

        public override void Initialize(bool initializeRanking, bool activate) {
            // The base class runs first, so the queue is ranked only after base initialization.
            base.Initialize(initializeRanking, activate);

            if (initializeRanking) {
                IRankingState rankingState = this.csT as IRankingState;
                // Bu().A is evaluated for this element with dxS, cast to QueueRanking, and passed
                // with BV() to the queue's A.
                this.CurrentQueue.A((Dorvetec.DorvetecEnums.QueueRanking)rankingState.Bu().A((ReplicationResolution.IObjectRunContext)this, this.dxS), rankingState.BV());
            }

            if (activate) {
                // When both flags are set, ranking is applied before aN.
                this.CurrentQueue.aN();
            }
        }
    }
}
