/*
 * Defines a batching element for the simulation model. The definition lists its editable
 * properties and two queue states, and the element binds those properties back in the same order.
 * The run space does the runtime matching. OnMemberQueueReleased inserts each arriving parent
 * stage or member entity into its queue, then either runs MoveMembers at once or, when the run
 * context has late batching scheduled, defers it to one reusable scheduled release item.
 * MoveMembers walks the parent queue in rank order and asks each stage to complete a match, and
 * BatchCount gates it: no pass runs while the count is above zero, and falling back to zero
 * schedules one.
 */
using System;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using AutoCompleteProviders;
using ValueProviders;

namespace App.Inventory
{
    /// <summary>
    /// Builds the property and state schema of the batch element; the order of the
    /// GetPropertyDefinitions().Add calls and of the state registrations is the order in which the
    /// element and run space later read them back by index.
    /// </summary>
    class BatchLogicDefinition : ElementDefinitionBase
    {
        public BatchLogicDefinition(ModelContext context) : base("BatchLogic", context)
        {
            SetCategory(ResourceStrings.BatchCombiner());

            // Top-level batch quantity expression, defaulting to "1"; the same quantity, rule and
            // two match expressions are repeated below, with prefixed names, as children of the
            // BatchQuantities group.
            ExpressionPropertyDefinition batchQuantityDef = new ExpressionPropertyDefinition("BatchQuantity") { DisplayName = ResourceStrings.BatchQuantity(), Description = ResourceStrings.BatchQuantity_Description(), CategoryName = ResourceStrings.Options(), DefaultString = "1" };
            EnumPropertyDefinition matchingRuleDef = new EnumPropertyDefinition("MatchingRule", typeof(MatchingRule)) { DisplayName = ResourceStrings.MatchingRule(), Description = ResourceStrings.MatchingRule_Description(), CategoryName = ResourceStrings.Options(), DefaultString = MatchingRule.AnyEntity.ToString() };
            ExpressionPropertyDefinition memberMatchExpressionDef = new ExpressionPropertyDefinition("MemberMatchExpression") { DisplayName = ResourceStrings.MemberMatchExpression(), Description = ResourceStrings.MemberMatchExpression_Description(), ParentProperty = matchingRuleDef, DefaultString = "0.0", RequiredValue = false };
            // The switch ties the member match expression to the matching rule: it applies while
            // the rule's numeric value is not equal to 0.
            memberMatchExpressionDef.SwitchNumericProperty = matchingRuleDef;
            memberMatchExpressionDef.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            memberMatchExpressionDef.SetSwitchNumericValue(0.0);
            ExpressionPropertyDefinition parentMatchExpressionDef = new ExpressionPropertyDefinition("ParentMatchExpression") { DisplayName = ResourceStrings.ParentMatchExpression(), Description = ResourceStrings.ParentMatchExpression_Description(), ParentProperty = matchingRuleDef, DefaultString = "0.0", RequiredValue = false };
            // Switched by the matching rule against the value 2; no condition is set here, unlike
            // the member expression, so the definition's own default condition applies.
            parentMatchExpressionDef.SwitchNumericProperty = matchingRuleDef;
            parentMatchExpressionDef.SetSwitchNumericValue(2.0);
            // Optional repeating group whose rows each carry their own quantity, matching rule and
            // two match expressions, mirroring the four top-level properties above.
            RepeatingPropertyDefinition batchQuantitiesDef = new RepeatingPropertyDefinition("BatchQuantities", this) { DisplayName = ResourceStrings.BatchQuantitiesRepeatGroup(), Description = ResourceStrings.BatchQuantitiesRepeatGroup_Description(), CategoryName = ResourceStrings.Options(), RequiredValue = false };
            ExpressionPropertyDefinition batchQuantitiesBatchQuantityDef = new ExpressionPropertyDefinition("BatchQuantitiesBatchQuantity") { DisplayName = ResourceStrings.BatchQuantity(), Description = ResourceStrings.BatchQuantity_Description(), CategoryName = ResourceStrings.Options(), DefaultString = "1" };
            EnumPropertyDefinition batchQuantitiesMatchingRuleDef = new EnumPropertyDefinition("BatchQuantitiesMatchingRule", typeof(MatchingRule)) { DisplayName = ResourceStrings.MatchingRule(), Description = ResourceStrings.MatchingRule_Description(), CategoryName = ResourceStrings.Options(), DefaultString = MatchingRule.AnyEntity.ToString() };
            ExpressionPropertyDefinition batchQuantitiesMemberMatchExpressionDef = new ExpressionPropertyDefinition("BatchQuantitiesMemberMatchExpression") { DisplayName = ResourceStrings.MemberMatchExpression(), Description = ResourceStrings.MemberMatchExpression_Description(), ParentProperty = batchQuantitiesMatchingRuleDef, DefaultString = "0.0", RequiredValue = false };
            batchQuantitiesMemberMatchExpressionDef.SwitchNumericProperty = batchQuantitiesMatchingRuleDef;
            batchQuantitiesMemberMatchExpressionDef.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            batchQuantitiesMemberMatchExpressionDef.SetSwitchNumericValue(0.0);
            ExpressionPropertyDefinition batchQuantitiesParentMatchExpressionDef = new ExpressionPropertyDefinition("BatchQuantitiesParentMatchExpression") { DisplayName = ResourceStrings.ParentMatchExpression(), Description = ResourceStrings.ParentMatchExpression_Description(), ParentProperty = batchQuantitiesMatchingRuleDef, DefaultString = "0.0", RequiredValue = false };
            batchQuantitiesParentMatchExpressionDef.SwitchNumericProperty = batchQuantitiesMatchingRuleDef;
            batchQuantitiesParentMatchExpressionDef.SetSwitchNumericValue(2.0);
            batchQuantitiesDef.ChildDefinitions.Add(batchQuantitiesBatchQuantityDef);
            batchQuantitiesDef.ChildDefinitions.Add(batchQuantitiesMatchingRuleDef);
            batchQuantitiesDef.ChildDefinitions.Add(batchQuantitiesMemberMatchExpressionDef);
            batchQuantitiesDef.ChildDefinitions.Add(batchQuantitiesParentMatchExpressionDef);
            // Both ranking rules default to first in first out; each ranking expression,
            // defaulting to Entity.Priority, is switched on only while its rule's numeric value is
            // greater than 1.
            EnumPropertyDefinition parentRankingRuleDef = new EnumPropertyDefinition("ParentRankingRule", typeof(QueueRanking)) { DisplayName = ResourceStrings.ParentRankingRule(), Description = ResourceStrings.ParentRankingRule_Description(), CategoryName = ResourceStrings.Advanced(), DefaultString = QueueRanking.FirstInFirstOut.ToString() };
            ExpressionPropertyDefinition parentRankingExpressionDef = new ExpressionPropertyDefinition("ParentRankingExpression") { DisplayName = ResourceStrings.ParentRankingExpression(), Description = ResourceStrings.ParentRankingExpression_Description(), ParentProperty = parentRankingRuleDef, DefaultString = "Entity.Priority" };
            parentRankingExpressionDef.SwitchNumericProperty = parentRankingRuleDef;
            parentRankingExpressionDef.SetSwitchNumericValue(1.0);
            parentRankingExpressionDef.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
            EnumPropertyDefinition memberRankingRuleDef = new EnumPropertyDefinition("MemberRankingRule", typeof(QueueRanking)) { DisplayName = ResourceStrings.MemberRankingRule(), Description = ResourceStrings.MemberRankingRule_Description(), CategoryName = ResourceStrings.Advanced(), DefaultString = QueueRanking.FirstInFirstOut.ToString() };
            ExpressionPropertyDefinition memberRankingExpressionDef = new ExpressionPropertyDefinition("MemberRankingExpression") { DisplayName = ResourceStrings.MemberRankingExpression(), Description = ResourceStrings.MemberRankingExpression_Description(), ParentProperty = memberRankingRuleDef, DefaultString = "Entity.Priority" };
            memberRankingExpressionDef.SwitchNumericProperty = memberRankingRuleDef;
            memberRankingExpressionDef.SetSwitchNumericValue(1.0);
            memberRankingExpressionDef.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
            // Defaults to False for new elements;
            // BatchLogicElement.LoadOldDefaultValuesForLoadFrom sets it to True when the integer
            // it reads from the loader is below 189.
            BooleanPropertyDefinition mustSimultaneouslyBatchDef = new BooleanPropertyDefinition("MustSimultaneouslyBatch") { DisplayName = ResourceStrings.MustSimultaneouslyBatch(), Description = ResourceStrings.MustSimultaneouslyBatch_Description(), CategoryName = ResourceStrings.Advanced(), DefaultString = "False" };
            // Each early-release trigger row sits in an expanded trigger category and picks a
            // trigger type, which then switches on the fields that apply to it.
            RepeatingPropertyDefinition releaseBatchEarlyTriggersDef = new RepeatingPropertyDefinition("ReleaseBatchEarlyTriggers", this) { DisplayName = ResourceStrings.ReleaseBatchEarlyTriggersRepeatGroup(), Description = ResourceStrings.ReleaseBatchEarlyTriggersRepeatGroup_Description(), CategoryName = ResourceStrings.Advanced(), RequiredValue = false };
            PropertyGroup releaseBatchEarlyTriggerCategoryDef = new PropertyGroup() { Name = ResourceStrings.TriggerProperties(), Description = ResourceStrings.TriggerProperties(), InitiallyExpanded = true };
            releaseBatchEarlyTriggersDef.ChildDefinitions.AddGroup(releaseBatchEarlyTriggerCategoryDef);
            EnumPropertyDefinition releaseBatchEarlyTriggerTypeDef = new EnumPropertyDefinition("ReleaseBatchEarlyTriggerType", typeof(ReleaseBatchEarlyTriggerType)) { DisplayName = ResourceStrings.ReleaseBatchEarlyTriggerType(), Description = ResourceStrings.ReleaseBatchEarlyTriggerType_Description(), CategoryName = releaseBatchEarlyTriggerCategoryDef.Name, DefaultString = ReleaseBatchEarlyTriggerType.TimeBased.ToString() };
            ExpressionPropertyDefinition releaseBatchEarlyWaitDurationDef = new ExpressionPropertyDefinition("ReleaseBatchEarlyWaitDuration") { DisplayName = ResourceStrings.ReleaseBatchEarlyWaitDuration(), Description = ResourceStrings.ReleaseBatchEarlyWaitDuration_Description(), CategoryName = releaseBatchEarlyTriggerCategoryDef.Name, DefaultString = "0.0" };
            releaseBatchEarlyWaitDurationDef.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Time);
            releaseBatchEarlyWaitDurationDef.SetDefaultUnitSubType(0);
            // The wait duration, a time value, applies when the trigger type's numeric value
            // equals 0; the event name below applies when it equals 1.
            releaseBatchEarlyWaitDurationDef.SwitchNumericProperty = releaseBatchEarlyTriggerTypeDef;
            releaseBatchEarlyWaitDurationDef.SwitchNumericCondition = SwitchNumericConditions.Equal;
            releaseBatchEarlyWaitDurationDef.SetSwitchNumericValue(0.0);
            ElementEventDefinition releaseBatchEarlyTriggeringEventNameDef = new ElementEventDefinition("ReleaseBatchEarlyTriggeringEventName") { DisplayName = ResourceStrings.ReleaseBatchEarlyTriggeringEventName(), Description = ResourceStrings.ReleaseBatchEarlyTriggeringEventName_Description(), CategoryName = releaseBatchEarlyTriggerCategoryDef.Name, DefaultString = string.Empty, RequiredValue = false, SwitchNumericProperty = releaseBatchEarlyTriggerTypeDef, SwitchNumericCondition = SwitchNumericConditions.Equal };
            releaseBatchEarlyTriggeringEventNameDef.SetSwitchNumericValue(1.0);
            EnumPropertyDefinition releaseBatchEarlyDecisionTypeDef = new EnumPropertyDefinition("ReleaseBatchEarlyDecisionType", typeof(ReleaseBatchEarlyDecisionType)) { DisplayName = ResourceStrings.ReleaseBatchEarlyDecisionType(), Description = ResourceStrings.ReleaseBatchEarlyDecisionType_Description(), CategoryName = releaseBatchEarlyTriggerCategoryDef.Name, DefaultString = default(ReleaseBatchEarlyDecisionType).ToString() };
            ExpressionPropertyDefinition releaseBatchEarlyConditionOrProbabilityDef = new ExpressionPropertyDefinition("ReleaseBatchEarlyConditionOrProbability") { DisplayName = ResourceStrings.ReleaseBatchEarlyConditionOrProbability(), Description = ResourceStrings.ReleaseBatchEarlyConditionOrProbability_Description(), CategoryName = releaseBatchEarlyTriggerCategoryDef.Name, DefaultString = "0.0" };
            // Applies when the decision type is not 0; the decision type defaults to
            // default(ReleaseBatchEarlyDecisionType), which is the enum's zero value, so with the
            // default this field is switched off.
            releaseBatchEarlyConditionOrProbabilityDef.SwitchNumericProperty = releaseBatchEarlyDecisionTypeDef;
            releaseBatchEarlyConditionOrProbabilityDef.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            releaseBatchEarlyConditionOrProbabilityDef.SetSwitchNumericValue(0.0);
            releaseBatchEarlyTriggersDef.ChildDefinitions.Add(releaseBatchEarlyTriggerTypeDef);
            releaseBatchEarlyTriggersDef.ChildDefinitions.Add(releaseBatchEarlyWaitDurationDef);
            releaseBatchEarlyTriggersDef.ChildDefinitions.Add(releaseBatchEarlyTriggeringEventNameDef);
            releaseBatchEarlyTriggersDef.ChildDefinitions.Add(releaseBatchEarlyDecisionTypeDef);
            releaseBatchEarlyTriggersDef.ChildDefinitions.Add(releaseBatchEarlyConditionOrProbabilityDef);

            // This order must match the cast sequence in
            // BatchLogicElement.BindPropertyInstanceReferences, which reads these eleven entries
            // at consecutive indexes after the base ones; inserting or reordering one entry shifts
            // every later cast.
            GetPropertyDefinitions().Add(batchQuantityDef);
            GetPropertyDefinitions().Add(matchingRuleDef);
            GetPropertyDefinitions().Add(memberMatchExpressionDef);
            GetPropertyDefinitions().Add(parentMatchExpressionDef);
            GetPropertyDefinitions().Add(batchQuantitiesDef);
            GetPropertyDefinitions().Add(parentRankingRuleDef);
            GetPropertyDefinitions().Add(parentRankingExpressionDef);
            GetPropertyDefinitions().Add(memberRankingRuleDef);
            GetPropertyDefinitions().Add(memberRankingExpressionDef);
            GetPropertyDefinitions().Add(mustSimultaneouslyBatchDef);
            GetPropertyDefinitions().Add(releaseBatchEarlyTriggersDef);

            // Parent stages and member entities each get a removable queue state; the run space
            // casts StateRunSpaces[0] to the parent queue and [1] to the member queue, matching
            // this registration order.
            QueueDefinition<BatchStage> parentQueuePropertyDef = new QueueDefinition<BatchStage>("ParentQueue", QueueStateType.BatchLogicParentQueue) { Description = ResourceStrings.ParentQueue_Description(), CanRemove = true };
            QueueDefinition<MemberEntity> memberQueuePropertyDef = new QueueDefinition<MemberEntity>("MemberQueue", QueueStateType.BatchLogicMemberQueue) { Description = ResourceStrings.MemberQueue_Description(), CanRemove = true };
            GetStates().Register(parentQueuePropertyDef);
            GetStates().Register(memberQueuePropertyDef);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new BatchLogicElement(this, name, ElementScope.Private);
        }

        public static BatchLogicElement CreateElement(string name, ModelContext context)
        {
            // Looks up the definition registered for the context and casts the created instance,
            // which this class's CreateInstance makes as a BatchLogicElement.
            return (BatchLogicElement)ElementDefinitionBase.GetDefinition<BatchLogicDefinition>(context).CreateInstance(name);
        }

        public override Type ElementType
        {
            get { return typeof(BatchLogicElement); }
        }
        /// <summary>
        /// The per-run counterpart is BatchLogicRunSpace, the same type that
        /// BatchLogicElement.CreateElementRunSpace constructs.
        /// </summary>
        public override Type RunSpaceType
        {
            get { return typeof(BatchLogicRunSpace); }
        }
    }

    /// <summary>
    /// Design-time batch element holding typed references to its property instances; the references
    /// are set only once BindPropertyInstanceReferences has run.
    /// </summary>
    class BatchLogicElement : Element
    {
        ExpressionProperty batchQuantityInstance;
        EnumPropertyItem matchingRuleInstance;
        ExpressionProperty memberMatchExpressionInstance;
        ExpressionProperty parentMatchExpressionInstance;
        RepeatGroup batchQuantitiesInstance;
        EnumPropertyItem parentRankingRuleInstance;
        ExpressionProperty parentRankingExpressionInstance;
        EnumPropertyItem memberRankingRuleInstance;
        ExpressionProperty memberRankingExpressionInstance;
        BooleanProperty mustSimultaneouslyBatchInstance;
        RepeatGroup releaseBatchEarlyTriggersInstance;

        public BatchLogicElement(BatchLogicDefinition aElementDefinition, string name, ElementScope scope) : base(aElementDefinition, name, scope)
        {
        }

        /// <summary>
        /// Takes each property from propertyGroup by position, starting after the base class's
        /// entries, and returns the next free index. Example: if the base returns 5, BatchQuantity
        /// comes from 5, ReleaseBatchEarlyTriggers from 15, and 16 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int firstIndex)
        {
            firstIndex = base.BindPropertyInstanceReferences(firstIndex);
            BatchQuantity = (ExpressionProperty)propertyGroup[firstIndex++];
            MatchingRule = (EnumPropertyItem)propertyGroup[firstIndex++];
            MemberMatchExpression = (ExpressionProperty)propertyGroup[firstIndex++];
            ParentMatchExpression = (ExpressionProperty)propertyGroup[firstIndex++];
            BatchQuantities = (RepeatGroup)propertyGroup[firstIndex++];
            ParentRankingRule = (EnumPropertyItem)propertyGroup[firstIndex++];
            ParentRankingExpression = (ExpressionProperty)propertyGroup[firstIndex++];
            MemberRankingRule = (EnumPropertyItem)propertyGroup[firstIndex++];
            MemberRankingExpression = (ExpressionProperty)propertyGroup[firstIndex++];
            MustSimultaneouslyBatch = (BooleanProperty)propertyGroup[firstIndex++];
            ReleaseBatchEarlyTriggers = (RepeatGroup)propertyGroup[firstIndex++];
            return firstIndex;
        }

        public ExpressionProperty BatchQuantity
        {
            get { return this.batchQuantityInstance; }
            private set { batchQuantityInstance = value; }
        }

        public EnumPropertyItem MatchingRule
        {
            get { return this.matchingRuleInstance; }
            private set { matchingRuleInstance = value; }
        }

        public ExpressionProperty MemberMatchExpression
        {
            get { return this.memberMatchExpressionInstance; }
            private set { memberMatchExpressionInstance = value; }
        }

        public ExpressionProperty ParentMatchExpression
        {
            get { return this.parentMatchExpressionInstance; }
            private set { parentMatchExpressionInstance = value; }
        }

        public RepeatGroup BatchQuantities
        {
            get { return this.batchQuantitiesInstance; }
            private set { batchQuantitiesInstance = value; }
        }

        public EnumPropertyItem ParentRankingRule
        {
            get { return this.parentRankingRuleInstance; }
            private set { parentRankingRuleInstance = value; }
        }

        public ExpressionProperty ParentRankingExpression
        {
            get { return this.parentRankingExpressionInstance; }
            private set { parentRankingExpressionInstance = value; }
        }

        public EnumPropertyItem MemberRankingRule
        {
            get { return this.memberRankingRuleInstance; }
            private set { memberRankingRuleInstance = value; }
        }

        public ExpressionProperty MemberRankingExpression
        {
            get { return this.memberRankingExpressionInstance; }
            private set { memberRankingExpressionInstance = value; }
        }

        public BooleanProperty MustSimultaneouslyBatch
        {
            get { return this.mustSimultaneouslyBatchInstance; }
            private set { mustSimultaneouslyBatchInstance = value; }
        }

        public RepeatGroup ReleaseBatchEarlyTriggers
        {
            get { return this.releaseBatchEarlyTriggersInstance; }
            private set { releaseBatchEarlyTriggersInstance = value; }
        }

        /// <summary>
        /// Each run gets its own run space bound to this element, which the run space later casts
        /// back from Definition to read the ranking rules.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace objectRunSpace, SimulationRun run)
        {
            return new BatchLogicRunSpace(objectRunSpace, run, this);
        }

        public override int IconIndex
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Reads an integer from the loader first; when it is below 189, MustSimultaneouslyBatch is
        /// set to True instead of its False default, and then the base class continues loading.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext reader)
        {
            if (reader.ReadInt32() < 189)
            {
                this.MustSimultaneouslyBatch.Value = BooleanType.True.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(reader);
        }
    }

    /// <summary>
    /// Per-run state of a batch element: the two queues, a nested batch counter, and one reusable
    /// scheduled item that triggers a deferred matching pass.
    /// </summary>
    class BatchLogicRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Nesting counter changed only by IncrementBatchCount and DecrementBatchCount; it cannot
        /// go below zero because decrement ignores a zero count.
        /// </summary>
        int batchCount;
        /// <summary>
        /// A single scheduled item reused for every deferred pass; whether it is linked tells
        /// IsReleaseScheduled that a pass is already pending.
        /// </summary>
        private readonly ScheduledItem releaseItem;

        public BatchLogicRunSpace(ObjectRunSpace objectRunSpace, SimulationRun run, Element element) : base(objectRunSpace, run, element)
        {
            // Created inactive with OnReleaseScheduled as its handler, so scheduling it later runs
            // MoveMembers.
            releaseItem = run.GetModelRecord().CreateScheduledItem();
            releaseItem.IsActive(false);
            releaseItem.Handler(new BreakpointHandler(OnReleaseScheduled));
        }

        public override void Initialize(bool clearElementLevelStatistics, bool clearModelLevelStatistics)
        {
            base.Initialize(clearElementLevelStatistics, clearModelLevelStatistics);

            // Queue rankings are applied only when element statistics are cleared; each rule is
            // evaluated for this run space, and the static callbacks handed to the queue let it
            // complete an item without a match.
            if (clearElementLevelStatistics)
            {
                BatchLogicElement instance = (BatchLogicElement)Definition;
                ParentQueue.SetRanking((QueueRanking)instance.ParentRankingRule.GetEnumValue(this, ParentObjectRunSpace2), instance.ParentRankingExpression, CompleteParentWithoutMatch);
                MemberQueue.SetRanking((QueueRanking)instance.MemberRankingRule.GetEnumValue(this, ParentObjectRunSpace2), instance.MemberRankingExpression, CompleteMemberWithoutMatch);
            }
            // Queue statistics are enabled only when model-level statistics are cleared.
            if (clearModelLevelStatistics)
            {
                ParentQueue.EnableStatistics();
                MemberQueue.EnableStatistics();
            }
        }

        /// <summary>
        /// Inserts an arriving parent stage into the parent queue at the current time. Under late
        /// batching, the match is deferred to the scheduled pass, so arrivals before it fires share
        /// one evaluation; otherwise matching runs at once.
        /// </summary>
        internal void OnMemberQueueReleased(QueueItem<BatchStage> item)
        {
            ParentQueue.InsertItem(item, GetTimeSource().CurrentTime());
            if (GetRunSpaceContext().IsLateBatchingScheduled())
            {
                RequestReevaluation();
                return;
            }
            MoveMembers();
        }

        /// <summary>
        /// Same flow for a member entity, which is inserted into the member queue instead.
        /// </summary>
        internal void OnMemberQueueReleased(QueueItem<MemberEntity> item)
        {
            MemberQueue.InsertItem(item, GetTimeSource().CurrentTime());
            if (GetRunSpaceContext().IsLateBatchingScheduled())
            {
                RequestReevaluation();
                return;
            }
            MoveMembers();
        }

        public QueueState<BatchStage> ParentQueue
        {
            // Index 0 is the first queue state registered by BatchLogicDefinition, the parent
            // queue; index 1 below is the member queue.
            get { return (QueueState<BatchStage>)StateRunSpaces[0]; }
        }

        public QueueState<MemberEntity> MemberQueue
        {
            get { return (QueueState<MemberEntity>)StateRunSpaces[1]; }
        }

        /// <summary>
        /// Forwards a member item to the member overload of OnMemberQueueReleased.
        /// </summary>
        internal void A(QueueItem<MemberEntity> item) => OnMemberQueueReleased(item);

        public QueueState<MemberEntity> aB() => MemberQueue;

        public CalendarCore r() => GetTimeSource();

        /// <summary>
        /// Schedules the release item only when it is not already linked, so repeated requests
        /// before it fires collapse into one MoveMembers pass.
        /// </summary>
        internal void RequestReevaluation()
        {
            if (!IsReleaseScheduled)
            {
                GetTimeSource().Schedule(releaseItem);
            }
        }

        /// <summary>
        /// Only the step from 0 to 1 starts release rules on every stage currently in the parent
        /// queue; deeper increments only raise the count. While the count is above zero,
        /// MoveMembers returns without matching.
        /// </summary>
        internal void IncrementBatchCount()
        {
            int originalBatchCount = BatchCount;
            BatchCount = originalBatchCount + 1;
            if (BatchCount == 1)
            {
                using (LinkedQueue<BatchStage>.QueueEnumerator enumerator = ParentQueue.GetItemList().Enumerate())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.GetValue().StartReleaseRules();
                    }
                }
            }
        }

        /// <summary>
        /// A zero count is left unchanged. The step from 1 to 0 stops release rules on every parent
        /// stage and schedules a matching pass, so stages that waited during the batch are
        /// evaluated again. Example: two increments followed by two decrements act only on the
        /// second decrement.
        /// </summary>
        internal void DecrementBatchCount()
        {
            if (BatchCount > 0)
            {
                int originalBatchCount = BatchCount;
                BatchCount = originalBatchCount - 1;
                if (BatchCount == 0)
                {
                    using (LinkedQueue<BatchStage>.QueueEnumerator enumerator = ParentQueue.GetItemList().Enumerate())
                    {
                        while (enumerator.MoveNext())
                        {
                            enumerator.Current.GetValue().StopReleaseRules();
                        }
                    }
                    RequestReevaluation();
                }
            }
        }

        public int BatchCount
        {
            get { return batchCount; }
            private set { batchCount = value; }
        }

        /// <summary>
        /// The pending release item is unscheduled from the run clock before base clearing, so no
        /// deferred pass fires against cleared state.
        /// </summary>
        public override void Clear(ResultKind kind)
        {
            GetRunSpaceContext().GetRunClock().Unschedule(releaseItem);
            base.Clear(kind);
        }

        /// <summary>
        /// Matching pass; it does nothing when the parent queue is empty or a batch is in progress.
        /// </summary>
        private void MoveMembers()
        {
            if (ParentQueue.NumberInQueue == 0 || BatchCount > 0)
            {
                return;
            }
            if (TraceFlag)
            {
                string message = string.Format(ResourceStrings.DebugLogic_BatchLogicMovingMembers(), HierarchicalName, ParentQueue.NumberInQueue.ToString());
                traceMethod(null, ExperimentPhase.Member0, message);
            }

            // Walks from the head of the parent queue; rankIndex advances only for stages left
            // unmatched, so a matched stage's rank is reused by the next stage. Example: with S1
            // matching and S2 failing without stopping the scan, S1, S2 and S3 get ranks 1, 1 and
            // 2.
            QueueItem<BatchStage> linkedListNodePath = ParentQueue.GetItemList().First();
            int rankIndex = 1;
            while (linkedListNodePath != null)
            {
                linkedListNodePath.SetRankIndex(rankIndex);
                BatchStage stage = linkedListNodePath.GetValue();
                // The next node is taken before TryCompleteMatch, so the walk does not rely on the
                // current node after matching.
                linkedListNodePath = linkedListNodePath.Next();
                bool movedMember;
                if (TraceFlag)
                {
                    string message = string.Format(ResourceStrings.DebugLogic_BatchLogicMovingMembers1(),
                            HierarchicalName, stage.LocationObject.HierarchicalName, stage.GetCompletionToken().GetEntityType().ToString(), ParentQueue.NumberInQueue.ToString());
                    traceMethod(null, ExperimentPhase.Member0, message);
                }
                if (stage.TryCompleteMatch(out movedMember) == false)
                {
                    // A failed stage that moved no member ends the scan unless the run context
                    // demands a full batch check or the stage has an AND parent rule; in those
                    // cases, later stages are still tried.
                    if (movedMember == false && GetRunSpaceContext().IsFullBatchCheckAlways() == false && stage.HasAndParentRule() == false)
                    {
                        break;
                    }
                    rankIndex++;
                }
                // Once a release is scheduled, this pass stops; the scheduled pass later restarts
                // from the head of the queue.
                if (IsReleaseScheduled)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Handler of releaseItem; runs a full pass from the head of the parent queue.
        /// </summary>
        private void OnReleaseScheduled(ScheduledItem item)
        {
            MoveMembers();
        }

        /// <summary>
        /// Static callbacks passed to SetRanking; each completes the queued value without a match
        /// and ignores the context.
        /// </summary>
        private static void CompleteParentWithoutMatch(IRunSpaceContext context, QueueItem<BatchStage> item)
        {
            item.GetValue().CompleteWithoutMatch();
        }

        private static void CompleteMemberWithoutMatch(IRunSpaceContext context, QueueItem<MemberEntity> item)
        {
            item.GetValue().CompleteWithoutMatch();
        }

        /// <summary>
        /// True while releaseItem is linked into the schedule, meaning a deferred pass is pending.
        /// </summary>
        private bool IsReleaseScheduled
        {
            get { return releaseItem.IsLinked(); }
        }
    }
}
