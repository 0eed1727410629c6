/*
 * Exposes its first state as an object queue and, on initialization, can re-rank that queue from
 * its storage definition and empty it.
 */
using App.Facility;
namespace Core2 {
    internal class QueueInitializer : global::App.Elements.ElementRunSpace {
        public global::App.Facility.QueueState<global::App.Facility.ObjectRunSpace> Queue {
            // Treats the first state as the queue; the as cast yields null for any other state
            // type.
            get { return StateRunSpaces[0] as global::App.Facility.QueueState<global::App.Facility.ObjectRunSpace>; }
        }

        public QueueInitializer(global::App.Facility.ObjectRunSpace destination, AddInRegistry.SimulationRun owner, global::App.Elements.Element parent) : base(destination, owner, parent) {
        }

        public override void Initialize(bool resetRanking, bool clearQueue) {
            base.Initialize(resetRanking, clearQueue);
            if (resetRanking) {
                global::App.Storage.StorageElement definition = Definition as global::App.Storage.StorageElement;
                // Evaluates the ranking rule against this run space and its parent, casts the
                // result to a queue ranking and applies it with the selection condition.
                Queue.SetRanking((Dorvetec.DorvetecEnums.QueueRanking)definition.GetRankingRule().Evaluate((AutoCompleteProviders.IRunSpaceContext)this, ParentObjectRunSpace2), definition.GetSelectionCondition());
            }
            if (clearQueue) {
                Queue.Clear();
            }
        }
    }
}
