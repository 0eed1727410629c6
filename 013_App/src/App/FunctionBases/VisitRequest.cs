/*
 * Tracks one resource's visit for a seize request batch: the traveling entity, the constraint
 * filter and the seize requirement that supplies the destination node and move priority. Start
 * registers the request with the resource's state, begins the token entity's visit and opens a
 * usage-log interval when logging is on. It then either accepts the request at once or adds it to
 * the run-space item set and enqueues it on the root link helper at the current time. Acceptance
 * replaces the queue item. Completion or cancellation undoes the registration and reports back to
 * the owning batch, which reuses instances after Reset.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Tokens;
using AutoCompleteProviders;
using Containers;

namespace App.FunctionBases
{
    /// <summary>
    /// Each instance belongs to one batch for its whole life and the batch reuses it by index, so
    /// Reset must return every per-visit field to its empty state before the next Start.
    /// </summary>
    internal class VisitRequest : ITokenContext, IVisitRequest
    {
        private readonly RequestBatch batch;
        /// <summary>
        /// Set by Start and read on every access to the priority and destination properties; null
        /// after Reset, so those properties cannot be read between Reset and the next Start.
        /// </summary>
        private SeizeResourceRequirement requirement;
        /// <summary>
        /// Interval handle opened in Start only when the run space keeps a usage log; otherwise it
        /// stays null and is still passed to CloseInterval on completion or cancellation.
        /// </summary>
        private ConstraintRecord tokenExecutionTraceHandle;
        /// <summary>
        /// Queue item for this request in the run-space item set; replaced when the request is
        /// accepted, and detached and cleared on completion or cancellation.
        /// </summary>
        private QueueItem<IVisitRequest> queueStateNode;


        public VisitRequest(RequestBatch batch)
        {
            this.batch = batch;
        }

        public RequestBatch Batch => this.batch;

        public TravelingEntity Node { get; private set; }

        public ConstraintFilter Plan { get; private set; }

        TokenRunSpace ITokenContext.TokenRunSpace => this.Batch.Token;
        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace => this.Batch.AssociatedObject;

        public VisitRequestReason VisitRequestReason => VisitRequestReason.Member1;

        /// <summary>
        /// Recomputed on every read from the current requirement, resource and filter, so it
        /// follows their state rather than being fixed at Start.
        /// </summary>
        public double VisitRequestPriority => this.requirement.GetMovePriority((ObjectRunSpace)this.Node, this.Plan);

        public TransferNode DestinationNodeRunSpace => this.requirement.DestinationNode();

        /// <summary>The node the visit goes to: the requirement's destination node.</summary>
        public TransferNode VisitTarget => this.DestinationNodeRunSpace;


        /// <summary>
        /// A resource that is not a TravelingEntity is reported and ends the method. A null
        /// destination is reported but does not stop the method, so the lines after that report
        /// still run with it.
        /// </summary>
        internal void Start(ObjectRunSpace resource, ConstraintFilter plan, SeizeResourceRequirement requirement)
        {
            // Any other resource type casts to null, which is reported and leaves Plan and
            // requirement unset for this use.
            this.Node = resource as TravelingEntity;
            if (this.Node == null)
            {
                ErrorReporter.Report((IRunSpaceContext)this.Batch.Token, string.Format(
                    ResourceStrings.VisitableModelObjectNotFound(), resource.HierarchicalName));
                return;
            }
            this.Plan = plan;
            this.requirement = requirement;
            if (this.DestinationNodeRunSpace == null)
                ErrorReporter.Report((IRunSpaceContext)this.Batch.Token, string.Format(
                    ResourceStrings.DestinationNodeNotFound()));
            ((ObjectRunSpace)this.Node).GetResourceState().AddVisitRequest(this);
            // BeginVisit and the registration just above are paired with RemoveVisitRequest and
            // EndVisit on completion or cancellation; a token with no entity skips both visit
            // calls.
            this.Batch.Token.GetEntity()?.BeginVisit();
            if (((ElementRunSpace)this.Node).GetRunSpaceContext().HasUsageLog())
            {
                // The visit level falls back to 0 when the token has no entity.
                this.tokenExecutionTraceHandle =
                    ((ElementRunSpace)this.Node).GetRunSpaceContext().OpenInterval(
                        this.Batch.AssociatedObject,
                        this.Batch.Token.GetEntity()?.GetVisitLevel() ?? 0,
                        "Resource Arrival",
                        this.Node.HierarchicalName,
                        ((ElementRunSpace)this.Node).GetHierarchicalDisplayName(),
                        this.Node.GetDisplayTitle());
            }

            // Eligible requests are accepted immediately; the rest wait in the item set, queued on
            // the root run space's link helper with the current time.
            if (this.IsEligibleForPlanVisitSelection(this.Batch.Token, this.Node, this.Plan))
            {
                this.NotifyVisitRequestAccepted(this.Batch.Token, this.Node);
            }
            else
            {
                if (this.Batch.Token.TraceFlag)
                {
                    var message = string.Format(ResourceStrings.AddingVisitRequestToQueue(),
                        this.Batch.AssociatedObject.HierarchicalName,
                        this.Node.HierarchicalName,
                        this.DestinationNodeRunSpace.HierarchicalName);
                    this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
                }

                // The returned queue item is kept so that acceptance can later remove it from the
                // link helper before adding a new one.
                this.queueStateNode = ((ElementRunSpace)this.Node).GetRunSpaceContext().ItemSet.Add((IVisitRequest)this);
                ((ObjectRunSpace)((ElementRunSpace)this.Node).GetRunSpaceContext().GetRootRunSpace())
                    .GetHierarchicalDisplayName().GetLinkHelper()
                    .Enqueue(this.queueStateNode, this.Node.GetTimeSource().GetCurrentTime());
            }
        }

        /// <summary>
        /// Clears per-visit state only; Batch is readonly and stays, and Plan returns to
        /// ConstraintFilter.None.
        /// </summary>
        internal void Reset()
        {
            this.Node = null;
            this.Plan = ConstraintFilter.None;
            this.requirement = null;
            this.tokenExecutionTraceHandle = null;
            this.queueStateNode = null;
        }

        /// <summary>
        /// Returns true only when the entity is this request's resource, that resource can reach
        /// the destination node and it can enter the batch's associated object; each refusal after
        /// the identity check is traced when the token's trace flag is set.
        /// </summary>
        public bool IsEligibleForPlanVisitSelection(TokenRunSpace token, TravelingEntity entity, ConstraintFilter filter)
        {
            if ((object)entity != (object)this.Node)
                return false;
            if (!this.Node.CanReach(this.DestinationNodeRunSpace))
            {
                if (this.Batch.Token.TraceFlag)
                {
                    var message = string.Format(ResourceStrings.VisitorCannotReachDestination(),
                        this.Node.HierarchicalName,
                        this.Batch.AssociatedObject.HierarchicalName,
                        this.DestinationNodeRunSpace.HierarchicalName);
                    this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
                }

                return false;
            }

            if (!this.Node.CanEnterObject(this.Batch.AssociatedObject))
            {
                if (this.Batch.Token.TraceFlag)
                {
                    var message = string.Format(ResourceStrings.VisitorCannotServeResource(),
                        this.Node.HierarchicalName,
                        this.Batch.AssociatedObject.HierarchicalName,
                        this.DestinationNodeRunSpace.HierarchicalName);
                    this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same checks as the plan variant without the entry test, so a resource that can reach the
        /// destination qualifies even if it cannot enter the associated object.
        /// </summary>
        public bool IsEligibleForSelectVisitSelection(TokenRunSpace token, TravelingEntity entity)
        {
            if ((object)entity != (object)this.Node)
                return false;
            if (!this.Node.CanReach(this.DestinationNodeRunSpace))
            {
                if (this.Batch.Token.TraceFlag)
                {
                    var message = string.Format(ResourceStrings.VisitorCannotReachDestination(),
                        this.Node.HierarchicalName,
                        this.Batch.AssociatedObject.HierarchicalName,
                        this.DestinationNodeRunSpace.HierarchicalName);
                    this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
                }

                return false;
            }

            return true;
        }

        public void NotifyVisitRequestAccepted(TokenRunSpace token, TravelingEntity entity)
        {
            if (this.Batch.Token.TraceFlag)
            {
                var message = string.Format(ResourceStrings.VisitRequestAccepted(),
                    this.Node.HierarchicalName,
                    this.Batch.AssociatedObject.HierarchicalName,
                    this.DestinationNodeRunSpace.HierarchicalName);
                this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
            }

            // A request accepted straight from Start has no queue item yet, so the link helper is
            // only refreshed; a queued request is first removed from it. Either way a new queue
            // item is then added and enqueued on the resource's own queue.
            if (this.queueStateNode == null)
                ((ObjectRunSpace)((ElementRunSpace)this.Node).GetRunSpaceContext().GetRootRunSpace())
                    .GetHierarchicalDisplayName().GetLinkHelper().Refresh();
            else
                ((ObjectRunSpace)((ElementRunSpace)this.Node).GetRunSpaceContext().GetRootRunSpace())
                    .GetHierarchicalDisplayName().GetLinkHelper().Remove(this.queueStateNode);
            this.queueStateNode = ((ElementRunSpace)this.Node).GetRunSpaceContext().ItemSet.Add((IVisitRequest)this);
            this.Node.IsRoot().Enqueue(this.queueStateNode, this.Node.GetTimeSource().GetCurrentTime());
            this.Node.DistanceToRunSpace(this.Batch.AssociatedObject);
        }

        /// <summary>
        /// Undoes each effect of Start and acceptance, and reports to the batch last so that the
        /// resource and queue no longer hold this request when the batch's count rises.
        /// </summary>
        public void NotifyVisitRequestCompleted()
        {
            if (this.Batch.Token.TraceFlag)
            {
                var message = string.Format(ResourceStrings.VisitRequestCompleted(),
                    this.Node.HierarchicalName,
                    this.Batch.AssociatedObject.HierarchicalName,
                    this.DestinationNodeRunSpace.HierarchicalName);
                this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
            }

            ((ObjectRunSpace)this.Node).GetResourceState().RemoveVisitRequest(this);
            this.Batch.Token.GetEntity()?.EndVisit();
            ((ElementRunSpace)this.Node).GetRunSpaceContext().CloseInterval(this.tokenExecutionTraceHandle);
            // Requires a queue item to exist; clearing the field afterwards leaves nothing for
            // Reset or later calls to detach again.
            this.queueStateNode.RemoveFromParentQueueState(false);
            this.queueStateNode = null;
            this.Batch.MarkVisitCompleted();
        }

        /// <summary>
        /// Mirrors completion except for the batch counter it raises; its trace message lists the
        /// associated object before the resource, the reverse of the other messages.
        /// </summary>
        public void NotifyVisitRequestCancelled()
        {
            if (this.Batch.Token.TraceFlag)
            {
                var message = string.Format(ResourceStrings.VisitRequestCancelled(),
                    this.Batch.AssociatedObject.HierarchicalName,
                    this.Node.HierarchicalName,
                    this.DestinationNodeRunSpace.HierarchicalName);
                this.Batch.Token.traceMethod(this.Batch.Token, ExperimentPhase.Member0, message);
            }

            ((ObjectRunSpace)this.Node).GetResourceState().RemoveVisitRequest(this);
            this.Batch.Token.GetEntity()?.EndVisit();
            ((ElementRunSpace)this.Node).GetRunSpaceContext().CloseInterval(this.tokenExecutionTraceHandle);
            this.queueStateNode.RemoveFromParentQueueState(false);
            this.queueStateNode = null;
            this.Batch.MarkVisitCancelled();
        }
    }
}
