/*
 * Holds one batching criterion of a parent batch. Evaluate reads the quantity, the rule kind and
 * the match expressions for one property row, and resets the rule's progress. On each matching
 * pass, CollectMatches gathers unmatched queue members into candidates and claims up to the
 * remaining count in the batch's shared potentialMembers set. JoinMatchedEntities then tries to
 * join those candidates and counts each success toward Quantity. CollectMatches must run before
 * JoinMatchedEntities in the same pass, because the candidate list is handed from one to the other
 * and then cleared. MatchMembers chooses its value from member counts while nothing has matched
 * yet; MatchMembersAndParent fixes its value from the parent expression in Evaluate.
 */
using System.Collections.Generic;
using App.Entities;
using Factories;
using Licensing;
using ModelDefinitions;
using ObjectRuntime;

namespace App.Batching
{
    // Represents a criteria for joining entities into a batch.
    internal class MatchRule
    {
        private int quantity; // How many entities are needed in order to join them into a batch.
        private int matchedCount; // Counter used during the batching matching logic.
        /// <summary>
        /// CollectMatches has a case only for AnyEntity, MatchMembers and MatchMembersAndParent;
        /// for any other value it collects no candidates and Describe returns null.
        /// </summary>
        private Dorvetec.DorvetecEnums.MatchingRule rule;

        private bool isSatisfied; // TRUE once the required number of entities has been matched.
        private readonly ElementOwner owner;
        private readonly MatchingBatch batch;

        // Value that a candidate's member match expression must equal.
        private ExpressionNumber matchValue;

        /// <summary>
        /// Stored unevaluated so that EvaluateMemberMatch can test each candidate against it later
        /// and Describe can show it in traces.
        /// </summary>
        private ip<W.Wk> memberMatchExpression;
        /// <summary>
        /// Evaluated against the batch's own entity, and only in Evaluate when the rule is
        /// MatchMembersAndParent.
        /// </summary>
        private ip<W.Wk> parentMatchExpression;
        /// <summary>
        /// Row index of this rule's properties, passed back into every expression evaluation;
        /// MatchingBatch.Enter passes -1 for the first rule it adds.
        /// </summary>
        private int expressionIndex;
        /// <summary>
        /// Filled by CollectMatches, then consumed and cleared by JoinMatchedEntities; the same
        /// list instance is reused on every pass.
        /// </summary>
        private readonly List<BatchMember> candidates = new List<BatchMember>();

        // Counts of unmatched entities for each member match expression value.
        private readonly Dictionary<ExpressionNumber, int> matchValueCounts = new Dictionary<ExpressionNumber, int>();

        internal MatchRule(ElementOwner model, MatchingBatch joinerQueueListItem)
        {
            owner = model;
            batch = joinerQueueListItem;
        }

        /// <summary>
        /// MatchingBatch.AddMatchRule calls this on reused instances, so the progress state
        /// (matched count, satisfied flag, match value) is reset here rather than in the
        /// constructor.
        /// </summary>
        internal void Evaluate(ip<W.Wk> batchQuantityPropertyInstance, ip<W.WJ> matchingRulePropertyInstance,
          ip<W.Wk> memberMatchExpressionPropertyInstance,
          ip<W.Wk> parentMatchExpressionPropertyInstance, int instanceIndex)
        {
            // The context is built from the batch's entity, that entity's current parent, the
            // location and the token's table rows; the using block below disposes it.
            SequenceProperties.tQ variables = owner.an().A((global::App.Facility.ObjectRunSpace)batch.Entity, (global::App.Elements.ElementRunSpace)batch
              .Entity.get_CurrentLocationParent(), batch.Location().efe, batch.RunSpaceToken().GetTableRowReferences());
            using (variables)
            {
                // The value is floored and then clamped to the int range: 3.7 gives 3, -2.5 gives
                // -3 and 1e12 gives int.MaxValue. A result of 0 or less makes
                // MatchingBatch.AddMatchRule leave the rule out.
                double x = System.Math.Floor(
                  batchQuantityPropertyInstance.A((IObjectRunContext)variables, batch.Location().efe, instanceIndex).A());
                if (x > int.MaxValue)
                {
                    SetQuantity(int.MaxValue);
                }
                else if (x < int.MinValue)
                {
                    SetQuantity(int.MinValue);
                }
                else
                {
                    SetQuantity((int) x);
                }
                SetMatchedCount(0);

                SetRule((Dorvetec.DorvetecEnums.MatchingRule)(object)
                  matchingRulePropertyInstance.D(variables, batch.Location().efe, instanceIndex));
                memberMatchExpression = memberMatchExpressionPropertyInstance;
                parentMatchExpression = parentMatchExpressionPropertyInstance;
                expressionIndex = instanceIndex;

                // Only MatchMembersAndParent fixes the value here. Other rules start from
                // ExpressionNumber.ald, and MatchMembers picks its value later in CollectMatches.
                matchValue = Rule() == Dorvetec.DorvetecEnums.MatchingRule.MatchMembersAndParent
                  ? EvaluateParentMatch()
                  : ExpressionNumber.ald;
                SetIsSatisfied(false);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int Quantity() { return quantity; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetQuantity(int value) { quantity = value; }

        [System.Runtime.CompilerServices.SpecialName]
        internal int MatchedCount() { return matchedCount; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetMatchedCount(int value) { matchedCount = value; }

        [System.Runtime.CompilerServices.SpecialName]
        internal Dorvetec.DorvetecEnums.MatchingRule Rule() { return rule; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetRule(Dorvetec.DorvetecEnums.MatchingRule value) { rule = value; }

        /// <summary>
        /// Builds the text used in trace messages from the rule kind and its expressions.
        /// </summary>
        internal string Describe()
        {
            string valuesString;
            switch (Rule())
            {
                case Dorvetec.DorvetecEnums.MatchingRule.AnyEntity:
                    valuesString = "[AnyEntity]";
                    break;
                case Dorvetec.DorvetecEnums.MatchingRule.MatchMembers:
                    valuesString = "[MatchMembers]" + memberMatchExpression.A((IObjectRunContext)batch.RunSpaceToken(), batch.Location().efe,
                      expressionIndex, true, false);
                    break;
                case Dorvetec.DorvetecEnums.MatchingRule.MatchMembersAndParent:
                    valuesString = "[MatchMembers]" + memberMatchExpression.A((IObjectRunContext)batch.RunSpaceToken(), batch.Location().efe,
                                     expressionIndex, true, false) +
                                   "[AndParent]" + parentMatchExpression.A((IObjectRunContext)batch.RunSpaceToken(),
                                     batch.Location().efe, expressionIndex, true, false);
                    break;
                default:
                    valuesString = null;
                    break;
            }

            return valuesString;
        }

        // Adds entities to the list that match the matching features.
        // Returns True if matching can proceed efficiently for this test.
        internal bool CollectMatches(HashSet<BatchMember> potentialMembers)
        {
            // Condition already true?
            if (IsSatisfied())
            {
                // A satisfied rule adds nothing to potentialMembers and reports success, so it
                // never blocks MatchingBatch.CanMatch.
                return true;
            }
            // Candidates left from an earlier pass are dropped, so the list reflects only the
            // current queue minus members already claimed in this CanMatch pass.
            candidates.Clear();
            int entitiesToAdd;

            switch (Rule())
            {
                case Dorvetec.DorvetecEnums.MatchingRule.AnyEntity:
                {
                    // Get all of the entities that have not already been marked as matched
                    // by any other entity.
                    var enumerator = batch.Location().aB().aM().e();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            BatchMember queuedObjectMemberCandidate = enumerator.get_Current().E();
                            // potentialMembers is shared by all rules of the batch, so a member
                            // claimed by an earlier rule in this pass is not offered again.
                            if (!potentialMembers.Contains(queuedObjectMemberCandidate))
                            {
                                candidates.Add(queuedObjectMemberCandidate);
                            }
                        }
                    }
                    finally
                    {
                        enumerator.Dispose();
                    }

                    break;
                }
                case Dorvetec.DorvetecEnums.MatchingRule.MatchMembers:
                case Dorvetec.DorvetecEnums.MatchingRule.MatchMembersAndParent:
                {
                    // A majority value is picked only while MatchedCount is 0. After the first
                    // join, matchValue stays fixed, so later members must share the value already
                    // chosen.
                    if (Rule() == Dorvetec.DorvetecEnums.MatchingRule.MatchMembers && MatchedCount() == 0)
                    {
                        // Count the unmatched entities for each member match expression value.
                        matchValueCounts.Clear();
                        var enumerator = batch.Location().aB().aM().e();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                BatchMember queuedObjectMemberCandidate = enumerator.get_Current().E();
                                if (!potentialMembers.Contains(queuedObjectMemberCandidate))
                                {
                                    ExpressionNumber candidateMemberMatchExpressionValue = EvaluateMemberMatch(queuedObjectMemberCandidate);
                                    if (matchValueCounts.TryGetValue(candidateMemberMatchExpressionValue, out int c))
                                        matchValueCounts[candidateMemberMatchExpressionValue] = c + 1;
                                    else
                                        matchValueCounts.Add(candidateMemberMatchExpressionValue, 1);
                                }
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }

                        // Take the member match expression value with the highest count.
                        matchValue = ExpressionNumber.ald;
                        int majorityMembers = 0;
                        // This takes the first key whose count beats every earlier count in
                        // enumeration order and stops once a count reaches Quantity. Example: with
                        // Quantity 3 and counts A:2, B:4, C:5 enumerated in that order, A is
                        // taken, then B, and B's 4 >= 3 ends the loop before C is seen.
                        foreach (KeyValuePair<ExpressionNumber, int> kvp in matchValueCounts)
                        {
                            if (kvp.Value > majorityMembers)
                            {
                                matchValue = kvp.Key;
                                majorityMembers = kvp.Value;
                                if (kvp.Value >= Quantity())
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // When no value was chosen, this pass collects no candidates. That happens
                    // when there are no unmatched members or when the parent value equals ald.
                    if (matchValue != ExpressionNumber.ald)
                    {
                        // Get all candidates in the queue whose member match expression value equals the match value.
                        var enumerator = batch.Location().aB().aM().e();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                BatchMember queuedObjectMemberCandidate = enumerator.get_Current().E();
                                // The member expression is evaluated again for each candidate; the
                                // counts from the pass above are not reused.
                                if (!potentialMembers.Contains(queuedObjectMemberCandidate) &&
                                    EvaluateMemberMatch(queuedObjectMemberCandidate) == matchValue)
                                {
                                    candidates.Add(queuedObjectMemberCandidate);
                                }
                            }
                        }
                        finally
                        {
                            enumerator.Dispose();
                        }
                    }

                    break;
                }
            }

            // The trace reports how many candidates were found before any of them are claimed.
            if (batch.RunSpaceToken().get_TraceFlag())
            {
                string message = string.Format(ErrorMessages.aqK(), batch.Entity
                  .get_HierarchicalName(), candidates.Count.ToString(),
                  batch.Location()
                    .get_HierarchicalName(),
                  Describe());
                batch.RunSpaceToken().traceMethod(batch.RunSpaceToken(), ChangeKind.aSx, message);
            }

            // Cache the number of entities required to fill the batch in order to save a few CPU cycles.
            entitiesToAdd = Quantity() - MatchedCount();

            // Only add in the amount we have left to make up the whole batch so we don't
            // exceed the member count.
            for (int i = 0; i < candidates.Count && i < entitiesToAdd; i++)
            {
                // Only the shortfall is claimed. With Quantity 5 and MatchedCount 2, entitiesToAdd
                // is 3: four candidates put the first three in potentialMembers and the method
                // returns true, while two candidates are both added and it returns false. Extra
                // candidates stay in the list and JoinMatchedEntities still walks them.
                potentialMembers.Add(candidates[i]);
            }

            // Signals that matching can proceed efficiently.
            return candidates.Count >= entitiesToAdd;
        }

        // Determines if matching logic is true and records candidates.
        // Returns true if the requisite number of entities have been matched.
        internal bool JoinMatchedEntities()
        {
            // Condition already true and candidates already recorded?
            if (IsSatisfied())
            {
                // Returning false here means MatchingBatch counts a rule only on the call in which
                // it becomes satisfied, never again afterwards.
                return false;
            }

            // Walks the list left by CollectMatches in this pass. A candidate whose
            // TryJoinMatchingBatch returns false is skipped without counting.
            foreach (BatchMember queuedObjectCandidate in candidates)
            {
                // Tests how much of the match criteria are true for the entity.
                if (queuedObjectCandidate.TryJoinMatchingBatch(batch))
                {
                    int value = MatchedCount();
                    SetMatchedCount(value + 1);

                    // Stops at exactly Quantity, so any remaining candidates are left where they
                    // are.
                    if (MatchedCount() == Quantity())
                    {
                        // Signals that the condition is true.
                        SetIsSatisfied(true);
                        break;
                    }
                    if (batch.IsQueued())
                    {
                        // The batch step is resetting.
                        break;
                    }
                }
            }

            // After clearing, a JoinMatchedEntities call without a new CollectMatches joins
            // nothing.
            candidates.Clear();

            return IsSatisfied(); // Will be true if the last entity tested above was needed to fill the batch.
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool IsSatisfied() { return isSatisfied; }
        [System.Runtime.CompilerServices.SpecialName]
        private void SetIsSatisfied(bool value) { isSatisfied = value; }

        /// <summary>
        /// Each candidate is judged in a context built from its own entity, parent, location and
        /// token; the context is disposed once the value is read.
        /// </summary>
        private ExpressionNumber EvaluateMemberMatch(BatchMember queuedObject)
        {
            using (SequenceProperties.tQ variables = owner.an().A((global::App.Facility.ObjectRunSpace)queuedObject
                .Entity, (global::App.Elements.ElementRunSpace)queuedObject.Entity.get_CurrentLocationParent(),
              queuedObject.Location().efe, queuedObject.RunSpaceToken().GetTableRowReferences()))
            {
                return memberMatchExpression.A((IObjectRunContext)variables, queuedObject.Location().efe, expressionIndex).DKK;
            }
        }

        /// <summary>
        /// Same pattern as EvaluateMemberMatch, but for the batch's entity and the parent
        /// expression; only Evaluate calls it.
        /// </summary>
        private ExpressionNumber EvaluateParentMatch()
        {
            using (SequenceProperties.tQ variables = owner.an().A((global::App.Facility.ObjectRunSpace)batch.Entity, (global::App.Elements.ElementRunSpace)batch
              .Entity.get_CurrentLocationParent(), batch.Location().efe, batch.RunSpaceToken().GetTableRowReferences()))
            {
                return parentMatchExpression.A((IObjectRunContext)variables, batch.Location().efe, expressionIndex).DKK;
            }
        }
    }
}
