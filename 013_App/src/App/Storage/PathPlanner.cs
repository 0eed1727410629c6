/*
 * Defines a path planner element that holds travel requests in a ranked queue and works through
 * them in a scheduled scan. The definition declares a plan-path condition, a ranking rule with an
 * optional ranking expression, and the request queue state, and the element binds these by
 * position. At run time CanPlanPath decides whether an entity should plan a path and
 * EnqueueRequest adds requests. Each enqueue or removal schedules RemoveEligibleEntities, which
 * renumbers the waiting requests and tries to complete each one. A single scheduled item is
 * reused, and a scan is scheduled only when none is already pending.
 */
namespace App.Storage
{
    using App.Containers;
    using App.Diagnostics;
    using App.Elements;
    using App.Facility;
    using App.FunctionBases;
    using App.Model;
    using App.Properties;
    using App.Tables;
    using App.Tokens;
    using global::AddInContexts;
    using global::AddInRegistry;
    using global::AgentStatistics;
    using global::AutoCompleteProviders;
    using DorvetecEnums = Dorvetec.DorvetecEnums;

    internal class PathPlannerDefinition : ElementDefinitionBase
    {
        public PathPlannerDefinition(ModelContext project)
            : base("PathPlanner", project)
        {
            SetDescription(ResourceStrings.PathPlannerLabel());
            ExpressionPropertyDefinition planPathConditionPropertyDefinition = new ExpressionPropertyDefinition("PlanPathCondition")
            {
                DisplayName = ResourceStrings.PlanPathConditionDisplayName(),
                Description = ResourceStrings.PlanPathConditionDescription(),
                CategoryName = ResourceStrings.LogicCategory(),
                DefaultString = "True"
            };
            PropertyDefinitions.Add(planPathConditionPropertyDefinition);
            EnumPropertyDefinition requestRankingEnumDefinition = new EnumPropertyDefinition("RequestRankingRule", typeof(DorvetecEnums.QueueRanking))
            {
                DisplayName = ResourceStrings.RequestRankingRuleDisplayName(),
                Description = ResourceStrings.RequestRankingRuleDescription(),
                CategoryName = ResourceStrings.LogicCategory(),
                DefaultString = default(DorvetecEnums.QueueRanking).ToString()
            };
            PropertyDefinitions.Add(requestRankingEnumDefinition);

            // The ranking expression depends on the ranking rule: the switch settings compare the
            // rule's numeric value with 1 using GreaterThan. Its default ranks requests by
            // Entity.Priority.
            ExpressionPropertyDefinition requestRankingPropertyDefinition = new ExpressionPropertyDefinition("RequestRankingExpression")
            {
                DisplayName = ResourceStrings.RequestRankingExpressionDisplayName(),
                Description = ResourceStrings.RequestRankingExpressionDescription(),
                CategoryName = ResourceStrings.LogicCategory(),
                DefaultString = "Entity.Priority",
                ParentProperty = requestRankingEnumDefinition,
                SwitchNumericProperty = (NumericPropertyDefinition)requestRankingEnumDefinition,
                SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.GreaterThan,
                SwitchNumericValue = 1d
            };
            PropertyDefinitions.Add(requestRankingPropertyDefinition);

            // The request queue is the only state this definition adds, which is why
            // PathPlannerRunSpace reads it at state index 0.
            QueueDefinition<LinkTransfer> requestQueueStateDefinition = new QueueDefinition<LinkTransfer>("RequestQueue", Dorvetec.Containers.QueueStateType.PathPlannerRequestQueue)
            {
                Description = ResourceStrings.RequestQueueDescription()
            };
            requestQueueStateDefinition.CanInsert = false;
            requestQueueStateDefinition.CanRemove = false;
            GetStates().Add(requestQueueStateDefinition);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new PathPlannerElement(this, name, DorvetecEnums.ElementScope.Private);
        }

        public static PathPlannerElement CreateInstance(string name, ModelContext project)
        {
            // Uses the cached definition for the project; the cast holds because the instance
            // overload returns a PathPlannerElement.
            return (PathPlannerElement)ElementDefinitionBase.GetCachedDefinition(typeof(PathPlannerDefinition), project).CreateInstance(name);
        }

        public override System.Type ElementType => typeof(PathPlannerElement);

        public override System.Type RunSpaceType => typeof(PathPlannerRunSpace);
    }

    internal class PathPlannerElement : Element
    {
        private ExpressionProperty mPlanPathCondition;
        private EnumPropertyItem mRequestRankingRule;
        private ExpressionProperty mRequestRankingExpression;

        public PathPlannerElement(PathPlannerDefinition definition, string name, DorvetecEnums.ElementScope scope) : base(definition, name, scope)
        {
        }

        protected override int BindPropertyInstanceReferences(int arrayIndex)
        {
            arrayIndex = base.BindPropertyInstanceReferences(arrayIndex);
            // Slots are read in the order the definition added the properties: plan-path
            // condition, ranking rule, then ranking expression.
            mPlanPathCondition = (ExpressionProperty)propertyGroup[arrayIndex++];
            mRequestRankingRule = (EnumPropertyItem)propertyGroup[arrayIndex++];
            mRequestRankingExpression = (ExpressionProperty)propertyGroup[arrayIndex++];
            return arrayIndex;
        }

        /// <summary>
        /// Returns the plan-path condition expression; CanPlanPath evaluates this result as the
        /// condition for planning a path.
        /// </summary>
        public ExpressionProperty GetRequestRankingRule()
        {
            return mPlanPathCondition;
        }

        /// <summary>
        /// Returns the ranking rule enum property; Initialize reads its value to set the queue
        /// ranking.
        /// </summary>
        public EnumPropertyItem GetPlanPathCondition()
        {
            return mRequestRankingRule;
        }

        public ExpressionProperty GetRequestRankingExpression()
        {
            return mRequestRankingExpression;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
        {
            return new PathPlannerRunSpace(parent, run, this);
        }

        public override int IconIndex => 26;
    }

    internal class PathPlannerRunSpace : ElementRunSpace
    {
        private readonly PathPlannerElement mDefinition;
        /// <summary>
        /// One scheduled item is reused for every scan, and whether it is linked shows whether a
        /// scan is pending.
        /// </summary>
        private readonly ScheduledItem mScheduledItem;

        public PathPlannerRunSpace(ObjectRunSpace parent, SimulationRun run, Element definition)
            : base(parent, run, definition)
        {
            mDefinition = (PathPlannerElement)definition;

            // The item starts inactive and calls RemoveEligibleEntities when it fires.
            mScheduledItem = GetRunSpaceContext().GetModelRecord().CreateScheduledItem();
            mScheduledItem.IsActive(false);
            mScheduledItem.Handler(new BreakpointHandler(RemoveEligibleEntities));
        }

        public override void Initialize(bool isInStartElement, bool isInEndElement)
        {
            base.Initialize(isInStartElement, isInEndElement);
            if (isInStartElement)
            {
                // At start the queue takes its ranking rule from the enum property, along with the
                // ranking expression to use with that rule.
                GetRequestQueue().SetRanking((DorvetecEnums.QueueRanking)mDefinition.GetPlanPathCondition().GetEnumValue(this, ParentObjectRunSpace2), mDefinition.GetRequestRankingExpression());
            }
            if (isInEndElement)
            {
                // Queue statistics are enabled only at the end element.
                GetRequestQueue().EnableStatistics();
            }
        }

        internal bool CanPlanPath(TokenRunSpace token, TravelingEntity entity)
        {
            ElementRunSpaceProxy moveConditionContext;
            if (token.TraceFlag)
            {
                string traceMessage = string.Format(ResourceStrings.PlanPathConditionInvokedTrace(), entity.HierarchicalName, HierarchicalName);
                traceMethod(token, ExperimentPhase.Member0, traceMessage);
            }

            // An entity with no destination, or whose destination is the node it is leaving, has
            // no path to plan, so the condition is not evaluated.
            if (entity.DestinationNode == null || object.ReferenceEquals(entity.DestinationNode, entity.OutgoingNode))
            {
                if (token.TraceFlag)
                {
                    string traceMessage = string.Format(ResourceStrings.PlanPathSkippedTrace(), entity.HierarchicalName, HierarchicalName);
                    traceMethod(token, ExperimentPhase.Member0, traceMessage);
                }
                return false;
            }

            // The condition runs in a proxy context built from the entity, its outgoing node, the
            // parent object and the token's table rows. The finally block disposes that context
            // whether evaluation returns or throws.
            moveConditionContext = GetRunSpaceContext().GetRunSpacePool().CreateProxy(entity, entity.OutgoingNode, ParentObjectRunSpace2, token.GetTableRowReferences());
            try
            {
                // Any result above zero counts as true; zero or a negative result means the
                // condition failed.
                bool moved = mDefinition.GetRequestRankingRule().Evaluate((IRunSpaceContext)moveConditionContext, ParentObjectRunSpace2, this, null) > 0;
                if (!moved && token.TraceFlag)
                {
                    string traceMessage = string.Format(ResourceStrings.PlanPathConditionFailedTrace(), entity.HierarchicalName, HierarchicalName);
                    traceMethod(token, ExperimentPhase.Member0, traceMessage);
                }
                return moved;
            }
            finally
            {
                moveConditionContext?.Dispose();
            }
        }

        internal void EnqueueRequest(LinkTransfer transfer)
        {
            // The queue item is stored on the transfer before insertion, and the insertion is
            // stamped with the current time.
            transfer.transferCallback = GetRunSpaceContext().CounterSet.CreateQueueItem(transfer);
            GetRequestQueue().InsertItem(transfer.transferCallback, GetTimeSource().GetCurrentTime());
            ScheduleRequestProcessing();
        }

        /// <summary>
        /// A removal also triggers a scan, so the remaining requests are ranked again.
        /// </summary>
        internal void OnRequestRemoved(LinkTransfer transfer)
        {
            ScheduleRequestProcessing();
        }

        internal QueueState<LinkTransfer> GetRequestQueue()
        {
            return (QueueState<LinkTransfer>)StateRunSpaces[0];
        }

        internal bool IsRequestQueueBlocked()
        {
            // True while the scan item is linked into the run clock, that is, while a scan is
            // pending.
            return mScheduledItem.IsLinked();
        }

        private void RemoveEligibleEntities(ScheduledItem scheduledItem)
        {
            // An empty queue ends the scan at once.
            if (GetRequestQueue().NumberInQueue == 0)
            {
                return;
            }

            if (TraceFlag)
            {
                string traceMessage = string.Format(ResourceStrings.RequestQueueScanTrace(), HierarchicalName, GetRequestQueue().NumberInQueue.ToString());
                traceMethod(null, ExperimentPhase.Member0, traceMessage);
            }

            //logic to clean up the queue
            QueueItem<LinkTransfer> node = GetRequestQueue().GetItemList().First();
            // Ranks are renumbered from 1 in queue order, and the rank rises only after a request
            // fails to complete, so a completed request shares its rank with the next one.
            // Example: with three requests where the first completes and the other two fail, the
            // ranks are 1, 1 and 2.
            int requestPriority = 1;
            while (node != null)
            {
                node.SetRank(requestPriority);
                LinkTransfer transfer = node.GetValue();
                // The next node is read before TryComplete, so the walk does not rely on the
                // current item remaining in the list.
                node = node.GetNext();
                if (TraceFlag)
                {
                    string traceMessage = string.Format(ResourceStrings.RequestProcessingTrace(), HierarchicalName, transfer.Entity.HierarchicalName, transfer.transferCallback.GetRank().ToString(), GetRequestQueue().NumberInQueue.ToString());
                    traceMethod(null, ExperimentPhase.Member0, traceMessage);
                }
                if (!transfer.TryComplete())
                {
                    requestPriority++;
                }
                // If a completion caused another scan to be scheduled, this scan stops and leaves
                // the rest of the queue to that one.
                if (IsRequestQueueBlocked())
                {
                    return;
                }
            }
        }

        private void ScheduleRequestProcessing()
        {
            // Skips scheduling while a scan is already pending, so several enqueues or removals in
            // a row lead to a single scan.
            if (!IsRequestQueueBlocked())
            {
                GetRunSpaceContext().GetRunClock().Schedule(mScheduledItem);
            }
        }
    }
}
