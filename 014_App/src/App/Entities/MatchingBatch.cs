/*
 * Represents a parent entity waiting at a batch step until enough queued members match its rules.
 * Enter builds the reusable rule and trigger lists from the step's properties. If at least one
 * rule has a positive quantity, Enter hands a list node to the queue and returns still waiting;
 * otherwise the batch ends at once. Each matching attempt goes through TryMatch, which runs
 * CanMatch (every rule's CollectMatches into the shared potentialMembers set) and then each rule's
 * JoinMatchedEntities. The batch finishes when all live rules are satisfied or a trigger reports
 * true. Every exit sets IsQueued and schedules one release event, and Reset prepares the object
 * for reuse.
 */
using System;
using System.Collections.Generic;
using App.Batching;
using ExpressionSupport;
using Factories;
using ModelDefinitions;
using ObjectRuntime;
using Packaging2;
using ReplenishmentPolicies;
using Shapes;
using Statistics;
using Origin = App.Tokens.TokenRunSpace;

namespace App.Entities
{
    /// <summary>
    /// A queue that enables an entity that executes an Enter step to batch
    /// the entity with others before leaving the step.
    /// </summary>
    public class MatchingBatch : IRunSpaceHolder
    {
        #region Fields and Properties

        private Origin runSpaceToken;

        private Vt location;

        private os<MatchingBatch> listNode;

        // TRUE if the batching logic has executed.
        private bool isQueued;

        private MatchingBatch nextPooled;

        /// <summary>
        /// MatchRule objects are kept across reuses. Only the first matchRuleCount entries are
        /// live; the rest are left over from earlier batches.
        /// </summary>
        private readonly List<MatchRule> matchRules = new List<MatchRule>();

        private readonly ElementOwner owner;
        private readonly EventHandler entityRemovedHandler;

        private readonly ChangeHandler releaseHandler;
        /// <summary>
        /// Same reuse scheme as matchRules: only the first triggerCount entries are live.
        /// </summary>
        private readonly List<gQ> triggers = new List<gQ>();
        /// <summary>
        /// Cleared at the start of each CanMatch and shared by every rule, so no member is claimed
        /// by two rules in the same pass.
        /// </summary>
        private readonly HashSet<BatchMember> potentialMembers = new HashSet<BatchMember>();
        private int matchRuleCount;

        /// <summary>
        /// Each rule adds one here, on the TryMatch call in which it becomes satisfied, so the
        /// value never exceeds matchRuleCount.
        /// </summary>
        private int satisfiedRuleCount;

        private int triggerCount;
        /// <summary>
        /// Read only when at least one rule is live. CanMatch uses it to decide whether a rule with
        /// too few candidates blocks the batch.
        /// </summary>
        private bool requireAllRules;

        private x.xF entity;

        private gK releaseEvent;
        #endregion

        #region Constructors

        internal MatchingBatch(ElementOwner model)
            : base()
        {
            owner = model;
            entityRemovedHandler = new EventHandler(this.OnEntityRemoved); // Cache the event handler.
            releaseHandler = new ChangeHandler(this.OnReleaseEvent); // Cache the event handler.
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Attempts to join a queuing tokenRunSpace from an Enter step
        /// and schedules an action to occur after the processing.
        /// </summary>
        internal void Enter(Origin tokenRunSpace, x.xF entity, Vt queue)
        {
            SetRunSpaceToken(tokenRunSpace);
            // Setting Entity attaches the removal handler before any property is evaluated.
            Entity = entity;
            SetLocation(queue);
            // One context, built from the parent entity, its current parent and the queue, serves
            // all rule and trigger properties and is disposed at the end.
            using (SequenceProperties.tQ variables = owner.an().A((global::App.Facility.ObjectRunSpace)entity,
              (global::App.Elements.ElementRunSpace)entity.get_CurrentLocationParent(), queue.efe, RunSpaceToken().GetTableRowReferences()))
            {
                VT queuePropertyValues = (VT)(object)Location().DFj;
                // The first rule comes from the step's own properties with row index -1; the loop
                // below adds one rule per repeating row i.
                AddMatchRule(new ip<W.Wk>(queuePropertyValues.bv()), new ip<W.WJ>(queuePropertyValues.bW()),
                  new ip<W.Wk>(queuePropertyValues.bw()), new ip<W.Wk>(queuePropertyValues.bX()), -1);
                int c = queuePropertyValues.bx().A((IObjectRunContext)variables, queue.efe, (global::App.Elements.ElementRunSpace)queue);
                for (int i = 0; i < c; i++)
                {
                    using (iQ stepPropertyValues = queuePropertyValues.bx().A(
                      i
                      , (IObjectRunContext)variables
                      , queue.efe
                      , (global::App.Elements.ElementRunSpace)queue
                      , SeriesKind.Line
                    ))
                    {
                        ip<W.Wk> batchQuantity = stepPropertyValues.A<W.Wk>(0);
                        ip<W.WJ> matchingRule = stepPropertyValues.A<W.WJ>(1);
                        ip<W.Wk> memberMatchExpression = stepPropertyValues.A<W.Wk>(2);
                        ip<W.Wk> parentMatchExpression = stepPropertyValues.A<W.Wk>(3);
                        AddMatchRule(batchQuantity, matchingRule, memberMatchExpression
                          , parentMatchExpression, i);
                    }
                }

                // With no live rule there is nothing to wait for, so triggers are not read and the
                // batch ends below.
                if (matchRuleCount > 0)
                {
                    requireAllRules = queuePropertyValues.CA().A(variables, queue.efe);
                    c = queuePropertyValues.Ca().A((IObjectRunContext)variables, queue.efe, (global::App.Elements.ElementRunSpace)queue);
                    for (int i = 0; i < c; i++)
                    {
                        using (iQ stepPropertyValues = queuePropertyValues.Ca().A(
                          i
                          , (IObjectRunContext)variables
                          , queue.efe
                          , (global::App.Elements.ElementRunSpace)queue
                          , SeriesKind.Bar
                        ))
                        {
                            ip<W.WJ> triggerType = stepPropertyValues.A<W.WJ>(0);
                            ip<W.Wk> waitDuration = stepPropertyValues.A<W.Wk>(1);
                            ip<s.ss> triggeringEventName = stepPropertyValues.A<s.ss>(2);
                            ip<W.WJ> releaseDecisionType = stepPropertyValues.A<W.WJ>(3);
                            ip<W.Wk> releaseConditionOrProbability = stepPropertyValues.A<W.Wk>(4);
                            AddTrigger(triggerType, waitDuration, triggeringEventName,
                              releaseDecisionType, releaseConditionOrProbability, i);
                        }
                    }

                    if (Location().aD() > 0)
                    {
                        ReleaseTriggers();
                    }

                    if (RunSpaceToken().get_TraceFlag())
                    {
                        string message = string.Format(ErrorMessages.aqi(), Entity
                          .get_HierarchicalName(), Location()
                          .get_HierarchicalName());
                        RunSpaceToken().traceMethod(RunSpaceToken(), ChangeKind.aSx, message);
                    }
                    // Enter returns here with the batch still waiting; later TryMatch calls decide
                    // when it leaves.
                    SetListNode(owner.btt.A(this));
                    queue.A(ListNode());
                    return;
                }

                // The batch ends at once: it is marked queued and released without a list node
                // ever being created.
                SetIsQueued(true);
                ScheduleRelease();
                RunSpaceToken().dSI.DOV.A(RunSpaceToken(), false);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Origin RunSpaceToken() { return runSpaceToken; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetRunSpaceToken(Origin value) { runSpaceToken = value; }

        internal x.xF Entity
        {
            get { return entity; }
            private set
            {
                if ((object)value != (object)entity)
                {
                    if (entity != null)
                    {
                        ((Curves.ObservableList)entity).b(entityRemovedHandler);
                    }
                    entity = value;
                    if (entity != null)
                    {
                        ((Curves.ObservableList)entity).B(entityRemovedHandler);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal Vt Location() { return location; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetLocation(Vt value) { location = value; }

        [System.Runtime.CompilerServices.SpecialName]
        internal os<MatchingBatch> ListNode() { return listNode; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetListNode(os<MatchingBatch> value) { listNode = value; }

        // Does any rule match both the members and the parent?
        internal bool HasAndParentRule()
        {
            // Only live rules are checked.
            for (int i = 0; i < matchRuleCount; i++)
            {
                if (matchRules[i].Rule() == Dorvetec.DorvetecEnums.MatchingRule.MatchMembersAndParent)
                {
                    return true;
                }
            }

            return false;
        }

        // Can a batch be formed?
        internal bool CanMatch()
        {
            // A finished batch never matches again; through CanMatch this also stops TryMatch.
            if (IsQueued())
            {
                return false;
            }

            bool batchFormed = true;
            potentialMembers.Clear();

            // Check each batch criteria.
            for (int i = 0; i < matchRuleCount; i++)
            {
                // Every rule's CollectMatches runs even after an earlier rule fails, so later
                // rules still build their candidate lists for JoinMatchedEntities. A short rule
                // blocks the batch only when no trigger reports true and requireAllRules is set.
                // For example, with requireAllRules false and rule 1 short, batchFormed stays
                // true.
                if (!matchRules[i].CollectMatches(potentialMembers))
                {
                    if (!IsAnyTriggerSatisfied())
                    {
                        if (requireAllRules)
                        {
                            batchFormed = false;
                        }
                    }
                }
            }

            // checks that there is at least one entity waiting if all other conditions are true
            if (batchFormed)
            {
                // Even when no rule blocked, at least one member must be claimed or a trigger must
                // report true.
                batchFormed = IsAnyTriggerSatisfied() || potentialMembers.Count > 0;
            }

            if (RunSpaceToken().get_TraceFlag() && !batchFormed)
            {
                string message = string.Format(ErrorMessages.aqJ(), Entity
                  .get_HierarchicalName(), Location()
                  .get_HierarchicalName());
                RunSpaceToken().traceMethod(RunSpaceToken(), ChangeKind.aSx, message);
            }

            return batchFormed;
        }

        // Attempts to form a batch.  Returns True if it was able to match at least
        // as many entities as is indicated by BatchQuantity.
        internal bool TryMatch(out bool releaseBatch)
        {
            // Can the batch be formed?
            releaseBatch = CanMatch();
            // releaseBatch carries only the CanMatch result. The return value says whether the
            // batch actually left the wait.
            if (!releaseBatch)
            {
                return false;
            }

            // Join the matched members for each rule.
            for (int i = 0; i < matchRuleCount; i++)
            {
                // Satisfied rules keep their MatchedCount, so the next pass looks only for the
                // shortfall. Example: with two rules, the first filled on this call and the second
                // short, the count goes to 1 and the batch keeps waiting unless a trigger reports
                // true.
                if (matchRules[i].JoinMatchedEntities())
                {
                    satisfiedRuleCount++;
                }
                // Stops at once if this batch was ended while its members were joining, and
                // returns true because the batch has left the wait.
                if (IsQueued())
                {
                    return true;
                }
            }

            // Should the batch be formed now?
            if (satisfiedRuleCount == matchRuleCount || IsAnyTriggerSatisfied())
            {
                // Completion needs every live rule satisfied or any trigger true. requireAllRules
                // does not change this test; it only gates CanMatch.
                if (RunSpaceToken().get_TraceFlag())
                {
                    string message = string.Format(ErrorMessages.aqI(), Entity
                      .get_HierarchicalName(), Location()
                      .get_HierarchicalName());
                    RunSpaceToken().traceMethod(RunSpaceToken(), ChangeKind.aSx, message);
                }
                // Marked queued before the token moves on and the release is scheduled, so no
                // later TryMatch or removal callback acts on this batch again.
                SetIsQueued(true);
                Location().aa().a(ListNode());

                RunSpaceToken().dSI.DOV.A(RunSpaceToken());
                ScheduleRelease();
                return true;
            }

            // Not enough members are in the queue.
            return false;
        }

        /// <summary>
        /// Ends the wait without forming a batch, with the same marking, list step and release as a
        /// completed batch.
        /// </summary>
        internal void CancelWait()
        {
            if (RunSpaceToken().get_TraceFlag())
            {
                string message = string.Format(ErrorMessages.aqh(), Entity
                  .get_HierarchicalName(), Location()
                  .get_HierarchicalName());
                RunSpaceToken().traceMethod(RunSpaceToken(), ChangeKind.aSx, message);
            }
            SetIsQueued(true);
            Location().aa().a(ListNode());

            RunSpaceToken().aO().d(RunSpaceToken());
            ScheduleRelease();
        }

        internal void ReleaseTriggers()
        {
            // Only live triggers are touched; entries past triggerCount belong to an earlier use.
            for (int i = 0; i < triggerCount; i++)
            {
                triggers[i].A();
            }
        }

        internal void ActivateTriggers()
        {
            for (int i = 0; i < triggerCount; i++)
            {
                triggers[i].a();
            }
        }

        // Is always true after the batching logic has executed.
        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsQueued() { return isQueued; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetIsQueued(bool value) { isQueued = value; }

        internal MatchingBatch NextPooled
        {
            get { return nextPooled; }
            set { nextPooled = value; }
        }

        /// <summary>
        /// Calls b() on each live trigger before dropping the count, while the rule and trigger
        /// objects stay in their lists for reuse. The next CanMatch clears potentialMembers, and
        /// OnReleaseEvent clears releaseEvent.
        /// </summary>
        internal void Reset()
        {
            SetRunSpaceToken(null);
            Entity = null;
            SetLocation(null);
            SetListNode(null);
            matchRuleCount = 0;
            satisfiedRuleCount = 0;
            for (int i = 0; i < triggerCount; i++)
            {
                triggers[i].b();
            }
            triggerCount = 0;
            SetIsQueued(false);
        }

        #endregion

        #region Explicit interface implementations

        Origin IRunSpaceHolder.TokenRunSpace { get { return RunSpaceToken(); } }

        global::App.Facility.ObjectRunSpace IRunSpaceHolder.AssociatedObjectRunSpace { get { return Entity; } }
        #endregion

        #region Private methods

        private void AddMatchRule(ip<W.Wk> batchQuantityPropertyInstance, ip<W.WJ> matchingRulePropertyInstance, ip<W.Wk> memberMatchExpressionPropertyInstance
            , ip<W.Wk> parentMatchExpressionPropertyInstance, int i
        )
        {
            MatchRule queueItem;
            // Reuses the slot at matchRuleCount when a leftover rule exists there; otherwise
            // allocates a new rule.
            if (matchRuleCount < matchRules.Count)
            {
                queueItem = matchRules[matchRuleCount];
            }
            else
            {
                queueItem = new MatchRule(owner, this);
                matchRules.Add(queueItem);
            }
            queueItem.Evaluate(batchQuantityPropertyInstance, matchingRulePropertyInstance
              , memberMatchExpressionPropertyInstance
              , parentMatchExpressionPropertyInstance, i);

            // Only rules with a positive quantity count. A rule with 0 or less stays in its slot
            // and is overwritten by the next AddMatchRule, because matchRuleCount did not advance.
            // Example: a base rule with quantity 0 leaves matchRuleCount at 0, and row 0 reuses
            // slot 0.
            if (queueItem.Quantity() > 0)
            {
                matchRuleCount++;
            }
            else
            {
                // A rule left out this way shows up only in the trace.
                if (RunSpaceToken().get_TraceFlag())
                {
                    string message = string.Format(ErrorMessages.aqj(),
                      Entity.get_HierarchicalName(), queueItem
                        .Quantity().ToString(),
                      Location().get_HierarchicalName(),
                      queueItem.Describe());
                    RunSpaceToken().traceMethod(RunSpaceToken(), ChangeKind.aSx, message);
                }
            }
        }

        private void AddTrigger(ip<W.WJ> triggerTypePropertyInstance, ip<W.Wk> waitDurationPropertyInstance, ip<s.ss> triggeringEventNamePropertyInstance
            , ip<W.WJ> releaseDecisionTypePropertyInstance, ip<W.Wk> releaseConditionOrProbabilityPropertyInstance, int i
        )
        {
            gQ triggerItem;
            // Same slot reuse as AddMatchRule, but every trigger counts whatever its settings.
            if (triggerCount < triggers.Count)
            {
                triggerItem = triggers[triggerCount];
            }
            else
            {
                triggerItem = new gQ(owner, this);
                triggers.Add(triggerItem);
            }

            triggerItem.A(triggerTypePropertyInstance, waitDurationPropertyInstance, triggeringEventNamePropertyInstance,
              releaseDecisionTypePropertyInstance, releaseConditionOrProbabilityPropertyInstance, i);
            triggerCount++;
        }

        private bool IsAnyTriggerSatisfied()
        {
            // Returns on the first live trigger whose B() is true, so later triggers are not
            // queried.
            for (int i = 0; i < triggerCount; i++)
            {
                if (triggers[i].B())
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Events

        /// <summary>
        /// Runs when the parent entity is removed. A batch that has already finished ignores it;
        /// otherwise the batch ends without matching and its release is scheduled.
        /// </summary>
        private void OnEntityRemoved(object sender, EventArgs e)
        {
            // The entity has been removed from the queue before the batching step was reset.
            if (IsQueued())
            {
                return;
            }
            SetIsQueued(true);
            // Clearing Entity detaches this handler from the removed entity.
            Entity = null;

            RunSpaceToken().dSI.DOV.A(RunSpaceToken());
            ScheduleRelease();
        }
        #endregion

        private void OnReleaseEvent(gK eventRecord)
        {
            // Cleared before the object is handed on, because Reset leaves releaseEvent set and
            // ScheduleRelease would otherwise do nothing on the next use.
            releaseEvent = null;

            owner.aB().A(this);
        }

        private void ScheduleRelease()
        {
            // The null check lets every exit path call this without scheduling a second release.
            if (releaseEvent == null)
            {
                releaseEvent = owner.Z().A();
                releaseEvent.A(releaseHandler);

                owner.o().C(releaseEvent);
            }
        }
    }
}
