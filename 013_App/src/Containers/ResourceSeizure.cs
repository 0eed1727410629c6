/*
 * Holds one seizure of resource units during a simulation run: the seized and target resources,
 * the queue, the entity, the unit count, cost values, state, allocation and request. Instances are
 * reused: ResourceSeizurePool calls Initialize to fill a record and Reset to clear it, and threads
 * free records through nextPooled. Initialize subscribes to the queue's completed event, and the
 * handler drops the queue reference once that event fires. Reset removes the subscription if the
 * queue is still held, passes the claim proxy back to the run-space pool, and clears object
 * references; scalar fields are left for the next Initialize to overwrite.
 */
using System;
using System.Collections.Generic;
using AddInLoader;
using AddInRegistry;
using App.Containers;
using App.Definitions;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Tables;
using App.Tokens;
using Dorvetec.DorvetecEnums;
using StepDefinitions;

namespace Containers
{
    class ResourceSeizure
    {

      /// <summary>
      /// The handler delegate is built once and kept, so the same instance is added in Initialize
      /// and removed in Reset across every pool cycle.
      /// </summary>
      public ResourceSeizure(SimulationRun run)
            {
            this.run = run;
            this.completedHandler = new EventHandler<ElementEventArgs>(this.OnQueueCompleted);
            }

      /// <summary>
      /// Expects a new or Reset record; queue and targetResource are dereferenced here, so neither
      /// may be null.
      /// </summary>
      internal void Initialize(ObjectRunSpace seizedResource, ObjectRunSpace targetResource, TokenRunSpace queue, Entity2 entity, int units, double accumulatedCost, bool isAccruing, SeizePerUseCostAccrualMethod seizePerUseCostAccrualMethod, ListReference2 state, TransferNode allocation, RefSetCache refSet, ProcessFlow request)
            {
            this.SetSeizedResource(seizedResource);
            this.SetTargetResource(targetResource);
            this.SetQueue(queue);
            this.Queue().AddCompletedHandler(this.completedHandler);
            // The proxy stored here is handed back to the run-space pool in Reset.
            this.SetClaim(this.run.GetRunSpacePool().A(seizedResource, (ElementRunSpace)targetResource, targetResource.ParentObjectRunSpace2, refSet));
            // A null entity is stored as index -1, the same as the field default; otherwise the
            // current C() value is kept for ValidEntity to compare against.
            this.SetEntityIndex(((object)entity == null) ? -1 : entity.C());
            this.entity = entity;
            this.SetUnits(units);
            this.SetAccumulatedCost(accumulatedCost);
            this.SetIsAccruing(isAccruing);
            this.SetCostAccrualMethod(seizePerUseCostAccrualMethod);
            // Per-use cost always starts at 0 and changes only through SetPerUseCost.
            this.SetPerUseCost(0d);
            this.SetState(state);
            this.SetAllocation(allocation);
            this.SetRequest(request);
            }

        public ObjectRunSpace SeizedResource()
            {
            return this.seizedResource;
            }

        void SetSeizedResource(ObjectRunSpace value)
            {
            this.seizedResource = value;
            }

        public ObjectRunSpace TargetResource()
            {
            return this.targetResource;
            }

        void SetTargetResource(ObjectRunSpace value)
            {
            this.targetResource = value;
            }

        /// <summary>The resource the units were seized from, as a release matches its records (see ObjectRunSpace.ReleaseSeizedUnits).</summary>
        public ObjectRunSpace GetResource() => this.TargetResource();

        public int GetUnits() => this.Units();

        /// <summary>The list reference a release of this record's units passes on (ReleaseUnits' reference object).</summary>
        public ListReference2 GetReleaseOptions() => this.State();

        public TokenRunSpace Queue()
            {
            return this.queue;
            }

        void SetQueue(TokenRunSpace value)
            {
            this.queue = value;
            }

        public ElementRunSpaceProxy Claim()
            {
            return this.claim;
            }

        void SetClaim(ElementRunSpaceProxy value)
            {
            this.claim = value;
            }

        public int EntityIndex()
            {
            return this.entityIndex;
            }

        void SetEntityIndex(int value)
            {
            this.entityIndex = value;
            }

        /// <summary>
        /// Returns the entity only while its C() still equals the value captured in Initialize;
        /// once they differ, callers get null instead of the held reference.
        /// </summary>
        public Entity2 ValidEntity()
            {
            if(this.entity == null || this.entity.C() != this.EntityIndex())
                {
                return null;
                }
            else
                {
                return this.entity;
                }
            }

        public int Units()
            {
            return this.units;
            }

        /// <summary>
        /// Public, so the unit count can change after Initialize without re-running it.
        /// </summary>
        public void SetUnits(int value)
            {
            this.units = value;
            }

        public double AccumulatedCost()
            {
            return this.accumulatedCost;
            }

        void SetAccumulatedCost(double value)
            {
            this.accumulatedCost = value;
            }

        public ListReference2 State()
            {
            return this.state;
            }

        void SetState(ListReference2 value)
            {
            this.state = value;
            }

        public TransferNode Allocation()
            {
            return this.allocation;
            }

        void SetAllocation(TransferNode value)
            {
            this.allocation = value;
            }

        public bool IsAccruing()
            {
            return this.isAccruing;
            }

        void SetIsAccruing(bool value)
            {
            this.isAccruing = value;
            }

        public SeizePerUseCostAccrualMethod CostAccrualMethod()
            {
            return this.costAccrualMethod;
            }

        void SetCostAccrualMethod(SeizePerUseCostAccrualMethod value)
            {
            this.costAccrualMethod = value;
            }

        public double PerUseCost()
            {
            return this.perUseCost;
            }

        public void SetPerUseCost(double value)
            {
            this.perUseCost = value;
            }

        public ProcessFlow Request()
            {
            return this.request;
            }

        void SetRequest(ProcessFlow value)
            {
            this.request = value;
            }

        /// <summary>
        /// After the queue completes, Queue() returns null and Reset skips the handler removal for
        /// this record.
        /// </summary>
        void OnQueueCompleted(object sender, ElementEventArgs value)
            {
            this.SetQueue(null);
            }

        /// <summary>
        /// Link used by ResourceSeizurePool's free list; null while the record is in use.
        /// </summary>
        public ResourceSeizure NextPooled()
            {
            return this.nextPooled;
            }

        public void SetNextPooled(ResourceSeizure value)
            {
            this.nextPooled = value;
            }

        /// <summary>
        /// Must run before the record is reused. Units, costs, accrual flags and entityIndex are
        /// not cleared here because Initialize sets every one of them.
        /// </summary>
        internal void Reset()
            {
            this.SetSeizedResource(null);
            this.SetTargetResource(null);
            if(this.Queue() != null)
                {
                this.Queue().RemoveCompletedHandler(this.completedHandler);
                this.SetQueue(null);
                }
            this.run.GetRunSpacePool().A(this.Claim());
            this.SetClaim(null);
            this.entity = null;
            // State is set to ListReference2.Empty rather than left holding the previous value.
            this.SetState(ListReference2.Empty);
            this.SetAllocation(null);
            this.SetRequest(null);
            this.SetNextPooled(null);
            }

        readonly SimulationRun run;

        /// <summary>
        /// -1 marks no entity, matching what Initialize stores for a null entity.
        /// </summary>
        int entityIndex = -1;

        ObjectRunSpace seizedResource;

        TokenRunSpace queue;

        ElementRunSpaceProxy claim;

        int units;

        Entity2 entity;

        double accumulatedCost;

        ListReference2 state;

        TransferNode allocation;

        bool isAccruing;

        SeizePerUseCostAccrualMethod costAccrualMethod;

        double perUseCost;

        ProcessFlow request;

        readonly EventHandler<ElementEventArgs> completedHandler;

        ObjectRunSpace targetResource;

        ResourceSeizure nextPooled;
        }
    }
