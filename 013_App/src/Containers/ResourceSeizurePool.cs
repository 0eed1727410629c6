/*
 * Pools ResourceSeizure records for one simulation run in a singly linked free list threaded
 * through NextPooled. Acquire pops the head, or constructs a new record when the list is empty,
 * and then initializes it. Return resets the record and pushes it back. A record must be returned
 * only once per acquire, and callers must stop using it after returning it.
 */
using AddInRegistry;
using App.Containers;
using App.Definitions;
using App.Expressions2;
using App.Facility;
using App.Tokens;
using Dorvetec.DorvetecEnums;
using StepDefinitions;

namespace Containers
{
    class ResourceSeizurePool
    {

        public ResourceSeizurePool(SimulationRun run)
            {
            this.run = run;
            }

        /// <summary>
        /// Fresh and recycled records both go through Initialize, so callers get the same state
        /// either way.
        /// </summary>
        public ResourceSeizure Acquire(ObjectRunSpace seizedResource, ObjectRunSpace targetResource, TokenRunSpace queue, Entity2 entity, int units, double accumulatedCost, bool isAccruing, SeizePerUseCostAccrualMethod seizePerUseCostAccrualMethod, ListReference2 state, TransferNode allocation, RefSetCache refSet, ProcessFlow request)
            {
            ResourceSeizure m;
            if(this.firstFree == null)
                {
                m = new ResourceSeizure(this.run);
                }
            else
                {
                m = this.firstFree;
                this.firstFree = m.NextPooled();
                // Unlinks the popped record so it no longer points into the free list.
                m.SetNextPooled(null);
                }
            m.Initialize(seizedResource, targetResource, queue, entity, units, accumulatedCost, isAccruing, seizePerUseCostAccrualMethod, state, allocation, refSet, request);
            return m;
            }

        /// <summary>
        /// Same as Acquire, with identical arguments.
        /// </summary>
        public ResourceSeizure A(ObjectRunSpace seizedResource, ObjectRunSpace targetResource, TokenRunSpace queue, Entity2 entity, int units, double accumulatedCost, bool isAccruing, SeizePerUseCostAccrualMethod seizePerUseCostAccrualMethod, ListReference2 state, TransferNode allocation, RefSetCache refSet, ProcessFlow request)
            => Acquire(seizedResource, targetResource, queue, entity, units, accumulatedCost, isAccruing, seizePerUseCostAccrualMethod, state, allocation, refSet, request);

        public void Return(ResourceSeizure seizure)
            {
            // Reset runs first because it clears NextPooled; linking before it would lose the
            // list.
            seizure.Reset();
            seizure.SetNextPooled(this.firstFree);
            this.firstFree = seizure;
            }

        readonly SimulationRun run;

        ResourceSeizure firstFree;
        }
    }
