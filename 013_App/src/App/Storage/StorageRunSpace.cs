/*
 * Runtime state for a storage element whose first state slot holds a queue of object run spaces.
 * Initialize sets that queue's ranking and selection condition from the element definition and
 * enables its statistics.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using Dorvetec.DorvetecEnums;
namespace App.Storage
{
    internal class StorageRunSpace : global::App.Elements.ElementRunSpace
    {
        public global::App.Facility.QueueState<global::App.Facility.ObjectRunSpace> Queue()
        {
            // Relies on the first state run space being the queue; the `as` cast yields null if it
            // is another type.
            return StateRunSpaces[0] as global::App.Facility.QueueState<global::App.Facility.ObjectRunSpace>;
        }
        public StorageRunSpace(global::App.Facility.ObjectRunSpace parent, AddInRegistry.SimulationRun run, global::App.Elements.Element element)
            : base(parent, run, element)
        {
        }
        public override void Initialize(bool initializeState, bool initializeStatistics)
        {
            base.Initialize(initializeState, initializeStatistics);
            if (initializeState)
            {
                global::App.Storage.StorageElement storageElement = Definition as global::App.Storage.StorageElement;
                // The ranking rule is evaluated against this run space and its parent, and its
                // result is cast to a QueueRanking value.
                this.Queue().SetRanking((Dorvetec.DorvetecEnums.QueueRanking)storageElement.GetRankingRule().Evaluate((AutoCompleteProviders.IRunSpaceContext)this, ParentObjectRunSpace2), storageElement.GetSelectionCondition());
            }
            if (initializeStatistics)
            {
                // Statistics are enabled whenever statistics are initialized, even when the
                // queue's ranking is left unchanged.
                this.Queue().EnableStatistics();
            }
        }
    }
}
