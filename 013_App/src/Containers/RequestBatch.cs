/*
 * Collects the visit requests raised for one seize request and decides, once all of them are
 * settled, whether the token resumes or exits. Initialize rents a scheduled item whose handler is
 * the drained callback. AddVisitor starts visitors, and Close plus each completion or cancellation
 * schedules that item unless it is already linked. The callback acts only after Close and once
 * completed plus cancelled equals the visitor count. It then disposes the batch back to the run
 * space's pool, whose Release calls Reset.
 */
using System;
using System.Collections.Generic;
using AddInRegistry;
using AgentStatistics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Tokens;
using Csv;
using Resources;

namespace Containers
{
    internal class RequestBatch : IDisposable
    {
        private SeizeRequest seizeRequest;
        private SimulationRun executionRunSpace;
        /// <summary>
        /// Grows only; instances past VisitorsCount stay in the list for reuse after Reset.
        /// </summary>
        private readonly List<VisitRequest> visitors = new List<VisitRequest>();
        private readonly ReadOnlyList<VisitRequest> visitorsReadOnly;
        private int visitorsCount;
        private int visitorsCompleted;
        private int visitorsCancelled;

        private readonly BreakpointHandler onTokenQueueDrained;
        private ScheduledItem EventQueueActionNode;
        private RequestBatch nextInPool;
        private bool isClosed = false;

        public RequestBatch()
        {
            // The handler delegate is created once per batch so that each Initialize can attach it
            // to a newly rented item.
            this.onTokenQueueDrained = this.OnTokenQueueDrained;
            this.visitorsReadOnly = ItemSetFactory.Create<VisitRequest>(this.visitors);
        }

        internal void Initialize(SeizeRequest seizeRequest)
        {
            this.seizeRequest = seizeRequest;
            this.executionRunSpace = ((ElementRunSpace)seizeRequest.Node).GetRunSpaceContext();
            this.EventQueueActionNode = this.executionRunSpace.GetModelRecord().Rent();
            this.EventQueueActionNode.IsActive(false);
            this.EventQueueActionNode.Handler(this.onTokenQueueDrained);
        }

        public TokenRunSpace Token => this.seizeRequest.Resource;

        public ObjectRunSpace AssociatedObject => this.seizeRequest.Node;

        public ObjectRunSpace a() => AssociatedObject;

        public ReadOnlyList<VisitRequest> Visitors => this.visitorsReadOnly;


        public void AddVisitor(ObjectRunSpace resource, ConstraintFilter plan, SeizeResourceRequirement requirement)
        {
            VisitRequest visitorRunSpace;
            // Reuses the visitor at index VisitorsCount when an earlier use left one there; a
            // batch that once had 3 visitors reuses all 3 before creating a fourth.
            if (this.VisitorsCount < this.visitors.Count)
                visitorRunSpace = this.visitors[this.VisitorsCount];
            else
            {
                visitorRunSpace = new VisitRequest(this);
                this.visitors.Add(visitorRunSpace);
            }

            var visitorsCount = this.VisitorsCount;
            // The count is raised before Start runs, so the visitor is counted even when Start
            // reports a missing resource and returns early.
            this.VisitorsCount = visitorsCount + 1;
            visitorRunSpace.Start(resource, plan, requirement);
        }

        public void Close()
        {
            this.isClosed = true;
            if (!this.EventQueueActionNode.IsLinked())
                this.executionRunSpace.GetRunClock().Schedule(this.EventQueueActionNode);
        }

        public int VisitorsCount
        {
            get => this.visitorsCount;
            private set => this.visitorsCount = value;
        }

        public void MarkVisitCompleted()
        {
            var visitorsCompleted = this.VisitorsCompleted;
            this.VisitorsCompleted = visitorsCompleted + 1;
            if (!this.EventQueueActionNode.IsLinked())
                this.executionRunSpace.GetRunClock().Schedule(this.EventQueueActionNode);
        }

        public int VisitorsCompleted
        {
            get => this.visitorsCompleted;
            private set => this.visitorsCompleted = value;
        }

        public void MarkVisitCancelled()
        {
            var visitorsCancelled = this.VisitorsCancelled;
            this.VisitorsCancelled = visitorsCancelled + 1;
            if (!this.EventQueueActionNode.IsLinked())
                this.executionRunSpace.GetRunClock().Schedule(this.EventQueueActionNode);
        }

        public int VisitorsCancelled
        {
            get => this.visitorsCancelled;
            private set => this.visitorsCancelled = value;
        }

        private void OnTokenQueueDrained(ScheduledItem item)
        {
            // Example: closed with 3 visitors, 1 completed and 2 cancelled gives 3 == 3 and a
            // resume; with 0 completed the token exits unless the current step is named Seize.
            // Closing with no visitors makes 0 == 0 and makes that same choice at once.
            if (this.isClosed && this.VisitorsCompleted + this.VisitorsCancelled == this.VisitorsCount)
            {
                if (this.VisitorsCompleted > 0 || NameComparer.AreEqual(this.Token.simulationHost.CurrentStepName, "Seize"))
                    this.seizeRequest.Resource.simulationHost.TokenResumer.Resume(this.seizeRequest.Resource, true);
                else
                    this.seizeRequest.Resource.GetExitHandler().Exit(this.seizeRequest.Resource);
                // Dispose hands the batch to the pool, whose Release resets it, so no field may be
                // used after this line.
                this.Dispose();
            }
        }

        public RequestBatch NextInPool
        {
            get => this.nextInPool;
            set => this.nextInPool = value;
        }

        internal void Reset()
        {
            // Only the first VisitorsCount visitors were started in this use, so only they are
            // reset.
            for (int i = 0; i < this.VisitorsCount; i++)
                this.visitors[i].Reset();
            // The scheduled item is cancelled on the run clock before being returned to the model
            // record it was rented from in Initialize.
            this.executionRunSpace.GetRunClock().Cancel(this.EventQueueActionNode);
            this.executionRunSpace.GetModelRecord().Return(this.EventQueueActionNode);
            this.EventQueueActionNode = null;
            this.VisitorsCount = 0;
            this.VisitorsCompleted = 0;
            this.VisitorsCancelled = 0;
            this.isClosed = false;
            // The batch disposes the seize request here, so it holds it from Initialize until
            // reset.
            this.seizeRequest.Dispose();
            this.seizeRequest = null;
            this.executionRunSpace = null;
            this.NextInPool = null;
        }

        public void Dispose()
        {
            this.executionRunSpace.GetRequestBatchPool().Release(this);
        }
    }
}
