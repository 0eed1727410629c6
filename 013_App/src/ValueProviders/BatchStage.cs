/*
 * Runs one batching wait for a token at a location object. Activate builds a MatchRule for each
 * hierarchy level with a positive quantity and a ReleaseRule for each early-release row, then
 * registers a completion token with the run space. TryCompleteMatch uses TryMatch to let every
 * level collect candidates into one shared set. It then has each level join members until all
 * levels are satisfied or an early release is on. Completion, whether through a match,
 * CompleteWithoutMatch, deletion of the location or having no live level, sets the completed flag
 * and schedules OnReevaluate, which returns the stage to the StagePool. Rule objects stay in their
 * lists between uses and are overwritten in place.
 */
using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.Storage;
using App.Tables;
using App.Tokens;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;

namespace ValueProviders
{
    /// <summary>
    /// Controls the batch release as it waits for enough
    /// entities to be assigned to the batch
    /// </summary>
    internal class BatchStage :
        ITokenContext
    {
        private TokenRunSpace token;
        private BatchLogicRunSpace runSpace;
        /// <summary>
        /// Queue entry from AssignmentSet.A(this), handed to the run space in Activate. Each later
        /// completion path removes it from the run space's ParentQueue.
        /// </summary>
        private QueueItem<BatchStage> completionToken;
        /// <summary>
        /// Once set, TryMatch returns false, MatchRule.CountMatches stops joining, and
        /// OnLocationDeleted does nothing. Only Reset clears it.
        /// </summary>
        private bool completed;
        /// <summary>
        /// Link in the StagePool's free list, used only while this stage sits in the pool.
        /// </summary>
        private BatchStage nextInPool;
        private readonly SimulationRun simulationRun;
        private readonly EventHandler locationDeletedHandler;
        private readonly BreakpointHandler reevaluateHandler;
        /// <summary>
        /// Rule objects survive Reset and are reused. Only the first matchRuleCount entries belong
        /// to the current activation, and the same holds for releaseRules with releaseRuleCount.
        /// </summary>
        private readonly List<MatchRule> matchRules = [];
        private readonly List<ReleaseRule> releaseRules = [];
        /// <summary>
        /// Members claimed during one TryMatch pass. The set is shared by all levels, so no member
        /// serves two levels, and it is cleared at the start of each pass.
        /// </summary>
        private readonly HashSet<MemberEntity> candidates = [];
        /// <summary>
        /// Counts only levels with a positive quantity, which sit at the front of matchRules.
        /// </summary>
        private int matchRuleCount;
        /// <summary>
        /// Levels that have become satisfied since activation. Completion needs it to equal
        /// matchRuleCount unless an early release is on.
        /// </summary>
        private int satisfiedCount;
        private int releaseRuleCount;
        private bool mustSimultaneouslyBatch;
        private TravelingEntity locationObject;
        /// <summary>
        /// Non-null while a reevaluation is pending, so overlapping completion paths schedule it
        /// only once.
        /// </summary>
        private ScheduledItem reevaluateItem;

        internal
            BatchStage
        (
            SimulationRun simulationRun
        )
        {
            this.simulationRun = simulationRun;
            this.locationDeletedHandler = new EventHandler(this.OnLocationDeleted);
            this.reevaluateHandler = new BreakpointHandler(this.OnReevaluate);
        }

        /// <summary>
        /// Prepares this stage for a token, building the match rules
        /// of every hierarchy level and the early release rules
        /// </summary>
        internal void Activate
        (
            TokenRunSpace token,
            TravelingEntity location,
            BatchLogicRunSpace batchRunSpace
        )
        {
            // Token, location and run space are set first because MatchRule.Evaluate and
            // ReleaseRule.Configure read them back through this stage. Setting LocationObject also
            // registers locationDeletedHandler with the new object.
            this.SetToken(token);
            this.LocationObject = location;
            this.SetRunSpace(batchRunSpace);

            using (ElementRunSpaceProxy proxy = this.simulationRun.GetRunSpacePool().A(location, location.CurrentLocationParent, batchRunSpace.ParentObjectRunSpace2, this.GetToken().GetTableRowReferences()))
            {
                BatchLogicElement element = (BatchLogicElement)this.GetRunSpace().Definition;

                // The first match rule comes from the base properties
                this.AddMatchRule
                (
                    new ResolvedSlot<ExpressionProperty>(element.BatchQuantity),
                    new ResolvedSlot<EnumPropertyItem>(element.MatchingRule),
                    new ResolvedSlot<ExpressionProperty>(element.MemberMatchExpression),
                    new ResolvedSlot<ExpressionProperty>(element.ParentMatchExpression),
                    -1
                );

                // The other hierarchy levels come from the batch quantity rows
                int rowCount = element.BatchQuantities.A(proxy, batchRunSpace.ParentObjectRunSpace2, batchRunSpace);
                // Rows become levels 0, 1 and so on, after the base rule's -1. Two rows give
                // levels -1, 0 and 1, and each is kept only if its quantity is positive.
                for (int row = 0; row < rowCount; row++)
                {
                    using
                    (
                        TableCellCursor cursor
                        =
                        element.BatchQuantities
                            .A
                            (
                                row,
                                proxy,
                                batchRunSpace.ParentObjectRunSpace2,
                                batchRunSpace,
                                DefinitionKind.CRH
                            )
                    )
                    {
                        this.AddMatchRule
                        (
                            cursor.GetSlot<ExpressionProperty>(0),
                            cursor.GetSlot<EnumPropertyItem>(1),
                            cursor.GetSlot<ExpressionProperty>(2),
                            cursor.GetSlot<ExpressionProperty>(3),
                            row
                        );
                    }
                }

                if (this.matchRuleCount > 0)
                {
                    // The simultaneous flag and the release rules are read only when at least one
                    // level is live.
                    this.mustSimultaneouslyBatch = element.MustSimultaneouslyBatch.A(proxy, batchRunSpace.ParentObjectRunSpace2);

                    rowCount = element.ReleaseBatchEarlyTriggers.A(proxy, batchRunSpace.ParentObjectRunSpace2, batchRunSpace);
                    for (int row = 0; row < rowCount; row++)
                    {
                        using
                        (
                            TableCellCursor cursor
                            =
                            element.ReleaseBatchEarlyTriggers
                                .A
                                (
                                    row,
                                    proxy,
                                    batchRunSpace.ParentObjectRunSpace2,
                                    batchRunSpace,
                                    DefinitionKind.CRg
                                )
                        )
                        {
                            this.AddReleaseRule
                            (
                                cursor.GetSlot<EnumPropertyItem>(0),
                                cursor.GetSlot<ExpressionProperty>(1),
                                cursor.GetSlot<EventNameProperty>(2),
                                cursor.GetSlot<EnumPropertyItem>(3),
                                cursor.GetSlot<ExpressionProperty>(4),
                                row
                            );
                        }
                    }

                    // StartReleaseRules calls Suspend on every rule, so when the run space's
                    // BatchCount is positive the triggers start out paused.
                    if (this.GetRunSpace().BatchCount > 0)
                    {
                        this.StartReleaseRules();
                    }

                    if (this.GetToken().TraceFlag)
                    {
                        string message = string.Format
                        (
                            ResourceStrings.aqi(),
                            this.LocationObject.HierarchicalName,
                            this.GetRunSpace().HierarchicalName
                        );

                        this.GetToken().traceMethod(this.GetToken(), ExperimentPhase.Member0, message);
                    }

                    // The stage is registered through AssignmentSet and the resulting entry is
                    // handed to the run space. The return skips the immediate completion below.
                    this.SetCompletionToken(this.simulationRun.AssignmentSet.A(this));
                    batchRunSpace.OnMemberQueueReleased(this.GetCompletionToken());
                    return;
                }

                // no match rule has a positive batch quantity
                this.SetCompleted(true);
                // With no live level, the stage completes at once, is scheduled back to the pool,
                // and its token is passed to ffS.A with false.
                this.ScheduleReevaluation();
                this.GetToken().simulationHost.ffS.A(this.GetToken(), false);
            }
        }

        internal TokenRunSpace GetToken()
        {
            return this.token;
        }

        private void SetToken
        (
            TokenRunSpace value
        )
        {
            this.token = value;
        }


        /// <summary>
        /// The object at whose location the batch waits
        /// </summary>
        internal TravelingEntity LocationObject
        {
            get
            {
                return this.locationObject;
            }
            private set
            {
                // The handler moves with the object: it is unregistered from the old location and
                // registered on the new one. Assigning the same object again does nothing.
                if (this.locationObject != value)
                {
                    if (this.locationObject != null)
                    {
                        ((Agent2)this.locationObject).RemoveInitializedHandler(this.locationDeletedHandler);
                    }
                    this.locationObject = value;
                    if (this.locationObject != null)
                    {
                        ((Agent2)this.locationObject).AddInitializedHandler(this.locationDeletedHandler);
                    }
                }
            }
        }

        internal BatchLogicRunSpace GetRunSpace()
        {
            return this.runSpace;
        }

        private void SetRunSpace
        (
            BatchLogicRunSpace value
        )
        {
            this.runSpace = value;
        }

        internal QueueItem<BatchStage> GetCompletionToken()
        {
            return this.completionToken;
        }

        private void SetCompletionToken
        (
            QueueItem<BatchStage> value
        )
        {
            this.completionToken = value;
        }


        /// <summary>
        /// Whether any match rule also matches the parent
        /// </summary>
        /// <returns></returns>
        internal bool HasAndParentRule()
        {
            // Only live levels are checked; stale rules past matchRuleCount are ignored.
            for (int index = 0; index < this.matchRuleCount; index++)
            {
                if
                (
                    this.matchRules[index].GetMatchingRule()
                    == MatchingRule.MatchMembersAndParent
                )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the candidate members of every hierarchy level and
        /// returns whether a batch can be formed from them.
        /// </summary>
        /// <returns></returns>
        internal bool TryMatch()
        {
            if (this.IsCompleted())
            {
                return false;
            }

            // CollectCandidates is called first in the condition, so every level refreshes its
            // candidates even after another level falls short. Levels run in order, so earlier
            // levels get first pick of shared members.
            bool canRelease = true;

            this.candidates.Clear();

            for (int index = 0; index < this.matchRuleCount; index++)
            {
                // If a level has too few candidates to pull from and
                // all levels must batch together, then we
                // cannot release batches
                if
                (
                    !this.matchRules[index].CollectCandidates(this.candidates)
                    && !this.IsReleaseTriggered()
                    && this.mustSimultaneouslyBatch
                )
                {
                    canRelease = false;
                }
            }

            if (canRelease)
            {
                // Even when every level can fill, release needs a trigger or at least one selected
                // member. For example, without simultaneous batching, a pass in which no level
                // finds a member still returns false.
                canRelease = this.IsReleaseTriggered()
                    || this.candidates.Count > 0;
            }

            if
            (
                this.GetToken().TraceFlag
                && !canRelease
            )
            {
                string message = string.Format
                (
                    ResourceStrings.aqJ(),
                    this.LocationObject.HierarchicalName,
                    this.GetRunSpace().HierarchicalName
                );

                this.GetToken().traceMethod(this.GetToken(), ExperimentPhase.Member0, message);
            }

            return canRelease;
        }

        /// <summary>
        /// Assigns the matching candidates to the batch and completes
        /// the stage when every level is filled or an early release was triggered
        /// </summary>
        /// <param name="matched"></param>
        /// <returns></returns>
        internal bool TryCompleteMatch
        (
            out bool matched
        )
        {
            // matched reports whether candidates were found. The return value is true only when
            // the stage completed during this call.
            matched = this.TryMatch();
            if (!matched)
            {
                return false;
            }

            // Each level tries to join its candidates. satisfiedCount rises only on the pass in
            // which a level becomes satisfied.
            for (int index = 0; index < this.matchRuleCount; index++)
            {
                if 
                (
                    this.matchRules[index].CountMatches()
                )
                {
                    this.satisfiedCount++;
                }
                // If the stage completed while members were joining, the loop stops and the
                // remaining levels are left alone.
                if (this.IsCompleted())
                {
                    return true;
                }
            }

            // All hierarchy levels are filled, or the batch is released early
            if
            (
                this.satisfiedCount == this.matchRuleCount
                || this.IsReleaseTriggered()
            )
            {
                if
                (
                    this.GetToken().TraceFlag
                )
                {
                    string message = string.Format
                    (
                        ResourceStrings.aqI(),
                        this.LocationObject.HierarchicalName,
                        this.GetRunSpace().HierarchicalName
                    );

                    this.GetToken().traceMethod(this.GetToken(), ExperimentPhase.Member0, message);
                }

                // Completion order: mark completed, drop the completion entry from the parent
                // queue, pass the token to ffS.A, then schedule the return to the pool.
                this.SetCompleted(true);
                this.GetRunSpace().ParentQueue.RemoveItem(this.GetCompletionToken());
                this.GetToken().simulationHost.ffS.A(this.GetToken());
                this.ScheduleReevaluation();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Completes the stage without a match
        /// </summary>
        internal void CompleteWithoutMatch()
        {
            if (this.GetToken().TraceFlag)
            {
                string message = string.Format
                (
                    ResourceStrings.aqh(),
                    this.LocationObject.HierarchicalName,
                    this.GetRunSpace().HierarchicalName
                );
                this.GetToken().traceMethod(this.GetToken(), ExperimentPhase.Member0, message);
            }

            // Unlike a matched completion, the token is disposed through its process flow instead
            // of going to ffS.A.
            this.SetCompleted(true);
            this.GetRunSpace().ParentQueue.RemoveItem(this.GetCompletionToken());
            this.GetToken().GetProcessFlow().DisposeToken(this.GetToken());
            this.ScheduleReevaluation();
        }

        /// <summary>
        /// Suspends the early release rules
        /// </summary>
        internal void StartReleaseRules()
        {
            // Calls Suspend on each live release rule, which cancels timed waits and drops event
            // subscriptions.
            for (int index = 0; index < this.releaseRuleCount; index++)
            {
                this.releaseRules[index].Suspend();
            }
        }
        
        /// <summary>
        /// Resumes the early release rules
        /// </summary>
        internal void StopReleaseRules()
        {
            // Calls Resume on each live release rule, which reschedules waits that have not fired
            // and subscribes again where needed.
            for (int index = 0; index < this.releaseRuleCount; index++)
            {
                this.releaseRules[index].Resume();
            }
        }

        internal bool IsCompleted()
        {
            return this.completed;
        }

        private void SetCompleted
        (
            bool value
        )
        {
            this.completed = value;
        }

        /// <summary>
        /// If this instance is in the pool, this is the next one in the pool
        /// </summary>
        internal BatchStage NextInPool
        {
            get
            {
                return this.nextInPool;
            }
            set
            {
                this.nextInPool = value;
            }
        }


        /// <summary>
        /// Cleans up the data so the stage can return to the pool
        /// </summary>
        internal void Reset()
        {
            // Clearing LocationObject also unregisters locationDeletedHandler from the old object.
            // Match rules keep their objects for the next Activate, while release rules are reset
            // first so they drop wait items and subscriptions.
            this.SetToken(null);
            this.LocationObject = null;
            this.SetRunSpace(null);
            this.SetCompletionToken(null);

            this.matchRuleCount = 0;
            this.satisfiedCount = 0;

            for (int index = 0; index < this.releaseRuleCount; index++)
            {
                this.releaseRules[index].Reset();
            }

            this.releaseRuleCount = 0;
            this.SetCompleted(false);
        }

        TokenRunSpace ITokenContext.TokenRunSpace 
        { 
            get 
            { 
                return this.GetToken(); 
            } 
        }

        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace
        {
            get
            {
                return this.LocationObject;
            }
        }

        
        /// <summary>
        /// Generates a single batching hierarchy level based on the
        /// batching properties. Performs evaluation of all properties
        /// and sets associated runtime values accordingly.
        /// </summary>
        private void AddMatchRule
        (
            ResolvedSlot<ExpressionProperty> batchQuantityPropertyInstance,
            ResolvedSlot<EnumPropertyItem> matchingRulePropertyInstance,
            ResolvedSlot<ExpressionProperty> memberMatchExpressionPropertyInstance,
            ResolvedSlot<ExpressionProperty> parentMatchExpressionPropertyInstance,
            int heirarchyLevel
        )
        {
            MatchRule rule;
            // Reuses the rule at the live count if one exists. A rule whose quantity is not
            // positive is not counted, so the next level overwrites the same slot; quantities 2, 0
            // and 4 leave live rules for 2 and 4 at indexes 0 and 1.
            if (this.matchRuleCount < this.matchRules.Count)
            {
                rule = this.matchRules[this.matchRuleCount];
            }
            else
            {
                rule = new(this.simulationRun, this);
                this.matchRules.Add(rule);
            }

            rule.Evaluate
            (
                batchQuantityPropertyInstance,
                matchingRulePropertyInstance,
                memberMatchExpressionPropertyInstance,
                parentMatchExpressionPropertyInstance,
                heirarchyLevel
            );

            // only process rule levels with some count total
            if (rule.GetBatchQuantity() > 0)
            {
                this.matchRuleCount += 1;
            }
            else if 
            (
                this.GetToken().TraceFlag
            )
            {
                string message = string.Format
                (
                    ResourceStrings.aqj(),
                    this.LocationObject.HierarchicalName,
                    rule.GetBatchQuantity().ToString(),
                    this.GetRunSpace().HierarchicalName,
                    rule.DescribeRule()
                );

                this.GetToken().traceMethod(this.GetToken(), ExperimentPhase.Member0, message);
            }     
        }

        /// <summary>
        /// Generates a single early release rule based on the
        /// trigger properties. Performs evaluation of all properties
        /// and sets associated runtime values accordingly.
        /// </summary>
        private void AddReleaseRule
        (
            ResolvedSlot<EnumPropertyItem> triggerTypePropertyInstance,
            ResolvedSlot<ExpressionProperty> waitDurationPropertyInstance,
            ResolvedSlot<EventNameProperty> triggeringEventNamePropertyInstance,
            ResolvedSlot<EnumPropertyItem> releaseDecisionTypePropertyInstance,
            ResolvedSlot<ExpressionProperty> releaseConditionOrProbabilityPropertyInstance,
            int heirarchyLevel
        )
        {
            ReleaseRule rule;
            // Release rules are reused the same way but are always counted, whatever their trigger
            // type.
            if (this.releaseRuleCount < this.releaseRules.Count)
            {
                rule = this.releaseRules[this.releaseRuleCount];
            }
            else
            {
                rule = new(this.simulationRun, this);
                this.releaseRules.Add(rule);
            }

            rule.Configure
            (
                triggerTypePropertyInstance,
                waitDurationPropertyInstance,
                triggeringEventNamePropertyInstance,
                releaseDecisionTypePropertyInstance,
                releaseConditionOrProbabilityPropertyInstance,
                heirarchyLevel
            );

            this.releaseRuleCount += 1;
        }

        private bool IsReleaseTriggered()
        {
            // A single releasing rule is enough to treat the batch as released early.
            for (int index = 0; index < this.releaseRuleCount; index++)
            {
                if
                (
                    this.releaseRules[index].IsReleasing()
                )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deleting the location takes the stage out of the parent queue and completes it before
        /// the location is cleared, so no later matching pass reaches it. A stage already completed
        /// is left as it is, so its token does not resume twice.
        /// </summary>
        private void OnLocationDeleted
        (
            object sender,
            EventArgs e
        )
        {
            if (this.IsCompleted())
            {
                return;
            }
            this.GetRunSpace().ParentQueue.RemoveItem(this.GetCompletionToken());
            this.SetCompleted(true);
            // Clearing the location also unregisters the handler from the deleted object.
            this.LocationObject = null;
            this.GetToken().simulationHost.ffS.A(this.GetToken());
            this.ScheduleReevaluation();
        }

        private void OnReevaluate
        (
            ScheduledItem item
        )
        {
            // Clears the pending marker, then hands this stage to the StagePool, whose Release
            // calls Reset before linking it into the free list.
            this.reevaluateItem = null;
            this.simulationRun.GetStagePool().Release(this);
        }

        private void ScheduleReevaluation()
        {
            // At most one reevaluation item is pending per stage. Its handler is OnReevaluate, and
            // it goes to the run clock's C.
            if (this.reevaluateItem == null)
            {
                this.reevaluateItem = this.simulationRun.GetModelRecord().A();
                this.reevaluateItem.Handler(this.reevaluateHandler);
                this.simulationRun.GetRunClock().C(this.reevaluateItem);
            }
        }
    }
}
