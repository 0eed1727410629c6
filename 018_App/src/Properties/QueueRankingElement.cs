namespace Properties {
    internal class QueueRankingElement : App.Sessions.ElementRunSpaceBase {
        public App.Processing.IQueueHost<App.Processing.AssociatedObject> CurrentQueue {
            get {
                // Null when the first entry is not such a queue host.
                return this.csS[0] as App.Processing.IQueueHost<App.Processing.AssociatedObject>;
            }
        }

        public QueueRankingElement(App.Processing.AssociatedObject associatedObject, Grids.AllocationHost host, App.Sessions.ElementBase parent)
            : base(associatedObject, host, parent) {
        }

        public override void Initialize(bool initializeRanking, bool activate) {
            base.Initialize(initializeRanking, activate);

            if (initializeRanking) {
                IRankingState rankingState = this.csT as IRankingState;
                // The rule is resolved with this element as run context, then cast to the ranking
                // enum.
                this.CurrentQueue.A((Dorvetec.DorvetecEnums.QueueRanking)rankingState.Bu().A((ReplicationResolution.IObjectRunContext)this, this.dxS), rankingState.BV());
            }

            // With both flags set, ranking is applied before activation.
            if (activate) {
                this.CurrentQueue.aN();
            }
        }
    }
}
