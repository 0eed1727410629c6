/*
 * Tracks one hierarchy level of a batch. Evaluate reads the level's quantity, matching rule and
 * match expressions. CollectCandidates scans the owning stage's member queue for unselected
 * members that fit the rule. CountMatches then tries to join those candidates to the batch until
 * the level's quantity is reached. The HashSet given to CollectCandidates is shared by all levels
 * of the owning BatchStage during one pass, so a member picked by one level is skipped by later
 * ones. matchValue ties the calls together: it is fixed from the parent expression for
 * MatchMembersAndParent, chosen from counted member values for MatchMembers, and left as AnyValue
 * otherwise. Evaluate must run before the other calls, because they use the slots and level it
 * stores.
 */
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Storage;
using App.Tables;
using Engine;
using Dorvetec.DorvetecEnums;
using System.Collections.Generic;
using ValueProviders;

namespace AgentStatistics
{
    /// <summary>
    /// Controls the batch release as it waits for enough
    /// entities to be assigned to the batch.  Each Batch Match object
    /// corresponds to a hierarchy level in the Release Batch.  For example,
    /// Level 0 for parents, Level 1 for children, etc.  Each level can contain
    /// different Match Expressions.  The level is considered satisfied when
    /// the number of entities that have entered the station and match the
    /// respective level's properties (by parent/child hierarchy) meets this batch
    /// level's release quantity, satisfying the specified predicate for matching.
    /// </summary>
    internal class MatchRule
    {
        /// <summary>
        /// Whole-number target for this level, taken from the floored quantity expression and
        /// clamped to the int range. BatchStage counts a level only when this is above zero.
        /// </summary>
        private int batchQuantity;
        /// <summary>
        /// Members of this level that have joined the batch so far. Evaluate resets it to zero, and
        /// CountMatches raises it by one for each successful join.
        /// </summary>
        private int matchedCount;
        private MatchingRule matchingRule;
        /// <summary>
        /// Set once matchedCount reaches batchQuantity. From then on CollectCandidates returns true
        /// at once, and CountMatches returns false without joining anyone.
        /// </summary>
        private bool satisfied;
        private readonly SimulationRun simulationRun;
        private readonly BatchStage stage;
        /// <summary>
        /// Members picked by the last CollectCandidates call, in queue order. It may hold more than
        /// the remaining count, and CountMatches consumes and clears it.
        /// </summary>
        private readonly List<MemberEntity> candidates = [];
        /// <summary>
        /// Value that a member's expression must equal for the member to be a candidate. AnyValue
        /// turns the filtered queue scan off.
        /// </summary>
        private ExpressionValue matchValue;
        /// <summary>
        /// Scratch tally from member expression value to the number of unselected members with it.
        /// It is rebuilt only on the first MatchMembers pass.
        /// </summary>
        private readonly Dictionary<ExpressionValue, int> valueCounts = [];
        private ResolvedSlot<ExpressionProperty> memberMatchExpression;
        private ResolvedSlot<ExpressionProperty> parentMatchExpression;
        private int level;

        internal
            MatchRule
        (
            SimulationRun simulationRun,
            BatchStage stage
        )
        {
            this.simulationRun = simulationRun;
            this.stage = stage;
        }

        /// <summary>
        /// Gets the value for the batch quantity, and matching rules,
        /// from a property instance that has already been indexed to a specific
        /// child hierarchy level.
        /// </summary>
        /// <param name="batchQuantityPropertyInstance"></param>
        /// <param name="matchingRulePropertyInstance"></param>
        /// <param name="memberMatchExpressionPropertyInstance"></param>
        /// <param name="parentMatchExpressionPropertyInstance"></param>
        /// <param name="level"></param>
        internal void Evaluate
        (
            ResolvedSlot<ExpressionProperty> batchQuantityPropertyInstance,
            ResolvedSlot<EnumPropertyItem> matchingRulePropertyInstance,
            ResolvedSlot<ExpressionProperty> memberMatchExpressionPropertyInstance,
            ResolvedSlot<ExpressionProperty> parentMatchExpressionPropertyInstance,
            int level
        )
        {
            // Quantity and rule are evaluated in the context of the stage's location object, the
            // run space's parent and the token's table rows. The proxy is disposed when the block
            // ends.
            using (ElementRunSpaceProxy proxy = this.simulationRun.GetRunSpacePool().A(this.stage.LocationObject, this.stage.LocationObject.CurrentLocationParent, this.stage.GetRunSpace().ParentObjectRunSpace2, this.stage.GetToken().GetTableRowReferences()))
            {
                double quantity = System.Math.Floor(batchQuantityPropertyInstance.Evaluate(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, level).A());

                // Floor, then clamp: 3.7 becomes 3, -0.5 becomes -1, and 5e10 becomes
                // int.MaxValue, so the cast never sees a value out of range.
                if (quantity > int.MaxValue)
                {
                    this.SetBatchQuantity(int.MaxValue);
                }
                else if (quantity < int.MinValue)
                {
                    this.SetBatchQuantity(int.MinValue);
                }
                else
                {
                    this.SetBatchQuantity((int)quantity);
                }

                // A fresh evaluation starts the level empty, so a reused rule carries no count
                // over from its previous stage.
                this.SetMatchedCount(0);

                this.SetMatchingRule
                (
                    (MatchingRule)
                        matchingRulePropertyInstance.EvaluateEnum
                        (
                            proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, level
                        )
                );

                this.memberMatchExpression = memberMatchExpressionPropertyInstance;
                this.parentMatchExpression = parentMatchExpressionPropertyInstance;
                this.level = level;

                // For MatchMembersAndParent the target value is fixed here from the parent
                // expression. MatchMembers picks its value later in CollectCandidates, and
                // AnyEntity keeps AnyValue throughout.
                this.matchValue = this.GetMatchingRule() == MatchingRule.MatchMembersAndParent
                    ? this.EvaluateParentMatch()
                    : ExpressionValue.AnyValue;

                this.SetSatisfied(false);
            }
        }


        /// <summary>
        /// The batch match quantity to look for before proceeding
        /// </summary>
        internal int GetBatchQuantity()
        {
            return this.batchQuantity;
        }

        private void SetBatchQuantity
        (
            int value
        )
        {
            this.batchQuantity = value;
        }

        /// <summary>
        /// The quantity already matched for this level
        /// </summary>
        internal int GetMatchedCount()
        {
            return this.matchedCount;
        }

        private void SetMatchedCount
        (
            int value
        )
        {
            this.matchedCount = value;
        }

        /// <summary>
        /// The match rule for the batch
        /// </summary>
        internal MatchingRule GetMatchingRule()
        {
            return this.matchingRule;
        }

        private void SetMatchingRule
        (
            MatchingRule value
        )
        {
            this.matchingRule = value;
        }

        /// <summary>
        /// Describes the batch rule in human readable form.
        /// </summary>
        /// <returns></returns>
        internal string DescribeRule()
        {
            string description;
            // Text used in trace messages. An unrecognized rule yields null, which string.Format
            // prints as empty.
            switch (this.GetMatchingRule())
            {
                case MatchingRule.AnyEntity:
                    description = "[AnyEntity]";
                    break;

                case MatchingRule.MatchMembers:
                    description = "[MatchMembers]"
                        + this.memberMatchExpression.EvaluateText(this.stage.GetToken(), this.stage.GetRunSpace().ParentObjectRunSpace2, this.level, true, false);
                    break;

                case MatchingRule.MatchMembersAndParent:
                    description = "[MatchMembers]"
                        + this.memberMatchExpression.EvaluateText(this.stage.GetToken(), this.stage.GetRunSpace().ParentObjectRunSpace2, this.level, true, false)
                        + "[AndParent]"
                        + this.parentMatchExpression.EvaluateText(this.stage.GetToken(), this.stage.GetRunSpace().ParentObjectRunSpace2, this.level, true, false);
                    break;

                default:
                    description = null;
                    break;
            }
            return description;
        }

        /// <summary>
        /// Updates the list of candidate members and returns whether this hierarchy level can be filled
        /// </summary>
        /// <param name="selected"></param>
        /// <returns></returns>
        internal bool CollectCandidates
        (
            HashSet<MemberEntity> selected
        )
        {
            // A satisfied level reports success without touching the shared selected set, so it
            // takes no more members.
            if 
            (
                this.IsSatisfied()
            )
            {
                return true;
            }

            this.candidates.Clear();

            // AnyEntity takes every queue member not already selected by an earlier level, in
            // queue order.
            if
            (
                this.GetMatchingRule() == MatchingRule.AnyEntity
            )
            {
                LinkedQueue<MemberEntity>.QueueEnumerator e
                    = this.stage.GetRunSpace().MemberQueue.GetItemList().Enumerate();
                try
                {
                    while ( e.MoveNext() )
                    {
                        MemberEntity member = e.Current.E();
                        if (!selected.Contains(member))
                        {
                            this.candidates.Add(member);
                        }
                    }
                }
                finally
                {
                    e.Dispose();
                }
            }
            else if
            (
                this.GetMatchingRule() == MatchingRule.MatchMembers
                && this.GetMatchedCount() == 0
            )
            {
                // MatchMembers picks its target value only while nothing has joined yet. Once
                // matchedCount is positive, the earlier matchValue is kept, so later members match
                // the ones already in the batch.
                this.valueCounts.Clear();

                LinkedQueue<MemberEntity>.QueueEnumerator e
                    = this.stage.GetRunSpace().MemberQueue.GetItemList().Enumerate();
                try
                {
                    while 
                    ( 
                        e.MoveNext()
                    )
                    {
                        MemberEntity member = e.Current.E();
                        if 
                        ( 
                            !selected.Contains(member) 
                        )
                        {
                            ExpressionValue value = this.EvaluateMemberMatch(member);
                            int count;
                            if 
                            ( 
                                this.valueCounts.TryGetValue(value, out count) 
                            )
                            {
                                this.valueCounts[value] 
                                    = count + 1;
                            }
                            else
                            {
                                this.valueCounts.Add(value, 1);
                            }
                        }
                    }
                }
                finally
                {
                    e.Dispose();
                }

                // Picks the first value whose count beats the best so far, and stops once one
                // reaches the batch quantity. With quantity 3 and counts seen as red 2 then blue
                // 4, red is taken first, then blue replaces it and the loop stops. Ties keep the
                // value seen first, and an empty tally leaves AnyValue.
                this.matchValue = ExpressionValue.AnyValue;
                int best = 0;
                var counts = this.valueCounts.GetEnumerator();
                try
                {
                    while ( counts.MoveNext() )
                    {
                        if (counts.Current.Value > best)
                        {
                            this.matchValue = counts.Current.Key;
                            best = counts.Current.Value;
                            if ( counts.Current.Value >= this.GetBatchQuantity())
                            {
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    counts.Dispose();
                }
            }
            // Filtered scan shared by MatchMembers and MatchMembersAndParent. When matchValue is
            // AnyValue, as it is for AnyEntity or after an empty tally, nothing is added here.
            if (this.matchValue != ExpressionValue.AnyValue)
            {
                LinkedQueue<MemberEntity>.QueueEnumerator e
                    = this.stage.GetRunSpace().MemberQueue.GetItemList().Enumerate();
                try
                {
                    while ( e.MoveNext() )
                    {
                        MemberEntity member = e.Current.E();
                        if 
                        (
                            !selected.Contains(member)
                            && this.EvaluateMemberMatch(member) == this.matchValue
                        )
                        {
                            this.candidates.Add(member);
                        }
                    }
                }
                finally
                {
                    e.Dispose();
                }
            }
            if 
            (
                this.stage.GetToken().TraceFlag
            )
            {
                string format = ResourceStrings.aqK();
                var args = new object[]
                {
                    this.stage.LocationObject.HierarchicalName,
                    this.candidates.Count.ToString(),
                    this.stage.GetRunSpace().HierarchicalName,
                    this.DescribeRule()
                };
                string message = string.Format(format, args);
                this.stage.GetToken().traceMethod(this.stage.GetToken(), ExperimentPhase.Member0, message);
            }
            // Only the shortfall goes into the shared set. With quantity 5 and 2 matched,
            // remaining is 3, so of 4 candidates the first 3 are marked selected, while all 4 stay
            // in candidates for CountMatches.
            int remaining 
                    = this.GetBatchQuantity() - this.GetMatchedCount();

            for 
            ( 
                int j = 0; 
                j < this.candidates.Count 
                && j < remaining; 
                j++
            )
            {
                selected.Add(this.candidates[j]);
            }

            // True when this level alone can cover its shortfall. With 2 candidates and remaining
            // 3 it is false, which BatchStage.TryMatch uses to block release when levels must
            // batch together.
            return this.candidates.Count >= remaining;
        }

        /// <summary>
        /// Assigns the candidate members to the batch. Returns
        /// whether the level's batch criteria have been met.
        /// </summary>
        /// <returns></returns>
        internal bool CountMatches()
        {
            // Returning false for a level that is already satisfied keeps
            // BatchStage.TryCompleteMatch from adding it to satisfiedCount a second time.
            if 
            (
                this.IsSatisfied()
            )
            {
                return false;
            }
            foreach 
            (
                MemberEntity current 
                    in this.candidates
            )
            {
                // A member that fails to join is skipped without changing the count, so the next
                // candidate is tried.
                if 
                ( 
                    current.TryJoinMatchingBatch(this.stage) 
                )
                {
                    int count = this.GetMatchedCount();
                    this.SetMatchedCount(count + 1);
                    // Counted levels have a quantity of at least one and the count rises by one
                    // each time, so equality is reached exactly on the join that fills the level.
                    if 
                    (
                        this.GetMatchedCount() 
                            == this.GetBatchQuantity()
                    )
                    {
                        this.SetSatisfied(true);
                        break;
                    }
                    // Stops joining once the stage has completed; TryCompleteMatch then sees this
                    // and returns.
                    if 
                    ( 
                        this.stage.IsCompleted() 
                    )
                    {
                        break;
                    }
                }
            }
            // Candidates are used once; the next pass rebuilds them from the current queue.
            this.candidates.Clear();
            return this.IsSatisfied();
        }

        /// <summary>
        /// Whether the batching level behavior is met
        /// </summary>
        /// <returns></returns>
        internal bool IsSatisfied()
        {
            return this.satisfied;
        }

        private void SetSatisfied(bool value)
        {
            this.satisfied = value;
        }

        /// <summary>
        /// Evaluates the member match expression for a given member
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        private ExpressionValue EvaluateMemberMatch(MemberEntity member)
        {
            // Each member's expression is evaluated in that member's own context, built from its
            // HwJ object, location run space and token table rows, not from the stage's context.
            using (var proxy = this.simulationRun.GetRunSpacePool().A(member.HwJ, member.HwJ.CurrentLocationParent, member.Location().ParentObjectRunSpace2, member.RunSpaceToken().GetTableRowReferences()))
            {
                return this.memberMatchExpression.Evaluate(proxy, member.Location().ParentObjectRunSpace2, this.level).fbH;
            }
        }

        /// <summary>
        /// Evaluates the parent match expression for the stage's location object
        /// </summary>
        /// <returns></returns>
        private ExpressionValue EvaluateParentMatch()
        {
            // Uses the same context as Evaluate, so the parent value is read at the stage's
            // location object.
            using (var proxy = this.simulationRun.GetRunSpacePool().A(this.stage.LocationObject, this.stage.LocationObject.CurrentLocationParent, this.stage.GetRunSpace().ParentObjectRunSpace2, this.stage.GetToken().GetTableRowReferences()))
            {
                return this.parentMatchExpression.Evaluate(proxy, this.stage.GetRunSpace().ParentObjectRunSpace2, this.level).fbH;
            }
        }
    }
}
