/*
 * Defines a Suspend step and the object that runs it. The definition class exposes a required
 * SuspendType choice; most other top-level properties are linked to it through HXa and d, and the
 * Object property is linked to ObjectType instead. A SuspendActions repeating group holds the same
 * set in each row, plus a skip condition. At run time, Execute performs the top-level suspension
 * first and then one suspension per row, each through the private Suspend method. Suspend switches
 * on the evaluated type and acts on a process and its tokens, on an object's movement, on a flow
 * regulator or on a batch logic element. DoVersionUpgrade rewrites legacy type values before
 * handing over to the base upgrade.
 */
namespace Steps
{
    using GalteZa;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;
    using System;
    using System.Diagnostics;
    using AddInContexts;
    using App.Bindings;
    using App.Elements;
    using App.Tables;
    using App.Tokens;
    using App.Definitions;
    using App.Facility;
    using App.Properties;
    using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
    using ExpressionProperty = App.Storage.ExpressionProperty;
    using App.Model;
    using App.Diagnostics;
    using Csv;
    using AgentStatistics;
    using App.Inventory;
    using App.Storage;
    using ProcessSteps;
    using ValueProviders;


    #region Step Definition

    [StepCategory("Regular", typeof(ResumeStep))]
    class SuspendStep : TypedStep<SuspendStep>
    {
        /// <summary>
        /// pd0 to pd7 go through Bw() in order; pd8 to pd15 are children of pd7. Their order of
        /// addition matches the slot indices 0 to 7 that Execute reads from each row.
        /// </summary>
        public SuspendStep(ModelContext kh)
            : base("Suspend", kh, default((string, string, string)?))
        {
            #region Step Property Definition Code
            this.n(ResourceStrings.alm());

            // SuspendType is the only top-level value marked as required, and it defaults to
            // Process.
            EnumPropertyDefinition pd0 = new EnumPropertyDefinition("SuspendType", typeof(SuspendResumeType));
            pd0.DisplayName = ResourceStrings.aNP();
            pd0.Description = ResourceStrings.aNo();
            pd0.CategoryName = ResourceStrings.cs();
            pd0.DefaultString = SuspendResumeType.Process.ToString();
            pd0.RequiredValue = true;

            // ProcessName and TokenMatchCondition are both linked to pd0 through HXa with an Equal
            // condition. The list filter on this property is ProcessNameActiveProcesses, and
            // process input arguments and return values are turned off.
            ElementReferenceProperty pd1 = new ElementReferenceProperty("ProcessName", typeof(ProcessElement));
            pd1.DisplayName = ResourceStrings.aNM();
            pd1.Description = ResourceStrings.aNl();
            pd1.CategoryName = ResourceStrings.cs();
            pd1.DefaultString = string.Empty;
            pd1.RequiredValue = false;
            ((PropertyDefinition)pd1).HXa = (NumericPropertyDefinition)pd0;
            pd1.SwitchNumericCondition = SwitchNumericConditions.Equal;
            // 0 is the value the process name and token match condition are switched on. The
            // default SuspendType is Process, so these two appear first.
            pd1.d(0d);
            ((PropertyDefinition)pd1).A(Dorvetec.DorvetecEnums.PropertyValueListFilterType.ProcessNameActiveProcesses);
            pd1.AllowProcessInputArguments = false;
            pd1.AllowProcessReturnValues = false;

            // SupportForeignStates is on. At run time this expression is evaluated with each token
            // of the target process as an extra argument, alongside the executing token.
            ExpressionPropertyDefinition pd2 = new ExpressionPropertyDefinition("TokenMatchCondition");
            pd2.DisplayName = ResourceStrings.aNQ();
            pd2.Description = ResourceStrings.aNp();
            pd2.CategoryName = ResourceStrings.cs();
            pd2.DefaultString = string.Empty;
            pd2.RequiredValue = false;
            pd2.SupportForeignStates = true;
            ((PropertyDefinition)pd2).HXa = (NumericPropertyDefinition)pd0;
            pd2.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((PropertyDefinition)pd2).d(0d);

            // ObjectType is linked to pd0 with an Equal condition on ObjectMovement, and it
            // defaults to AssociatedObject.
            EnumPropertyDefinition pd3 = new EnumPropertyDefinition("ObjectType", typeof(SuspendResumeObjectType));
            pd3.DisplayName = ResourceStrings.aNL();
            pd3.Description = ResourceStrings.aNk();
            pd3.CategoryName = ResourceStrings.cs();
            pd3.DefaultString = SuspendResumeObjectType.AssociatedObject.ToString();
            ((PropertyDefinition)pd3).HXa = (NumericPropertyDefinition)pd0;
            pd3.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((PropertyDefinition)pd3).d((double)SuspendResumeType.ObjectMovement);

            // Object is linked to pd3 rather than pd0, with the value SpecificObject, so it
            // follows the object type choice. It is given no element type argument and no
            // SwitchNumericCondition.
            ElementReferenceProperty pd4 = new ElementReferenceProperty("Object");
            pd4.DisplayName = ResourceStrings.aNK();
            pd4.Description = ResourceStrings.aNj();
            pd4.CategoryName = ResourceStrings.cs();
            pd4.DefaultString = string.Empty;
            pd4.RequiredValue = false;
            ((PropertyDefinition)pd4).HXa = (NumericPropertyDefinition)pd3;
            pd4.d((double)SuspendResumeObjectType.SpecificObject);

            // FlowRegulatorName and BatchLogicName are linked to pd0 with Equal conditions on
            // RegulatorFlow and BatchLogic respectively, matching the last two switch cases in
            // Suspend.
            ElementReferenceProperty pd5 = new ElementReferenceProperty("FlowRegulatorName", typeof(RegulatorElement2));
            pd5.DisplayName = ResourceStrings.aNJ();
            pd5.Description = ResourceStrings.aNi();
            pd5.CategoryName = ResourceStrings.cs();
            pd5.DefaultString = string.Empty;
            pd5.RequiredValue = false;
            ((PropertyDefinition)pd5).HXa = (NumericPropertyDefinition)pd0;
            pd5.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pd5.d((double)SuspendResumeType.RegulatorFlow);

            ElementReferenceProperty pd6 = new ElementReferenceProperty("BatchLogicName", typeof(BatchLogicElement));
            pd6.DisplayName = ResourceStrings.aNI();
            pd6.Description = ResourceStrings.aNh();
            pd6.CategoryName = ResourceStrings.cs();
            pd6.DefaultString = string.Empty;
            pd6.RequiredValue = false;
            ((PropertyDefinition)pd6).HXa = (NumericPropertyDefinition)pd0;
            pd6.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pd6.d((double)SuspendResumeType.BatchLogic);

            // SuspendActions holds the per-row suspensions. Two property groups are attached to
            // it, and the second starts collapsed. SkipSuspendCondition is the only child that
            // uses the cP category, which is also the resource the second group is named from.
            RepeatingPropertyDefinition pd7 = new RepeatingPropertyDefinition("SuspendActions", this);
            pd7.DisplayName = ResourceStrings.aNO();
            pd7.Description = ResourceStrings.aNn();
            pd7.CategoryName = ResourceStrings.cs();
            pd7.RequiredValue = false;

            PropertyGroup pg0 = new PropertyGroup();
            pg0.Name = ResourceStrings.cs();
            pg0.Description = ResourceStrings.cs();
            pg0.InitiallyExpanded = true;

            PropertyGroup pg1 = new PropertyGroup();
            pg1.Name = ResourceStrings.cP();
            pg1.Description = ResourceStrings.cP();
            pg1.InitiallyExpanded = false;

            pd7.ChildDefinitions.A(pg0);
            pd7.ChildDefinitions.A(pg1);

            // pd8 to pd14 mirror pd0 to pd6 under a SuspendActions prefix. They are linked to pd8
            // and pd11 in the same way the top-level set is linked to pd0 and pd3.
            EnumPropertyDefinition pd8 = new EnumPropertyDefinition("SuspendActionsSuspendType", typeof(SuspendResumeType));
            pd8.DisplayName = ResourceStrings.aNP();
            pd8.Description = ResourceStrings.aNo();
            pd8.CategoryName = ResourceStrings.cs();
            pd8.DefaultString = SuspendResumeType.Process.ToString();
            pd8.RequiredValue = true;

            ElementReferenceProperty pd9 = new ElementReferenceProperty("SuspendActionsProcessName", typeof(ProcessElement));
            pd9.DisplayName = ResourceStrings.aNM();
            pd9.Description = ResourceStrings.aNl();
            pd9.CategoryName = ResourceStrings.cs();
            pd9.DefaultString = string.Empty;
            pd9.RequiredValue = false;
            ((PropertyDefinition)pd9).HXa = (NumericPropertyDefinition)pd8;
            pd9.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pd9.d(0d);
            ((PropertyDefinition)pd9).A(Dorvetec.DorvetecEnums.PropertyValueListFilterType.ProcessNameActiveProcesses);
            pd9.AllowProcessInputArguments = false;
            pd9.AllowProcessReturnValues = false;

            ExpressionPropertyDefinition pd10 = new ExpressionPropertyDefinition("SuspendActionsTokenMatchCondition");
            pd10.DisplayName = ResourceStrings.aNQ();
            pd10.Description = ResourceStrings.aNp();
            pd10.CategoryName = ResourceStrings.cs();
            pd10.DefaultString = string.Empty;
            pd10.RequiredValue = false;
            pd10.SupportForeignStates = true;
            ((PropertyDefinition)pd10).HXa = (NumericPropertyDefinition)pd8;
            pd10.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((PropertyDefinition)pd10).d(0d);

            EnumPropertyDefinition pd11 = new EnumPropertyDefinition("SuspendActionsObjectType", typeof(SuspendResumeObjectType));
            pd11.DisplayName = ResourceStrings.aNL();
            pd11.Description = ResourceStrings.aNk();
            pd11.CategoryName = ResourceStrings.cs();
            pd11.DefaultString = SuspendResumeObjectType.AssociatedObject.ToString();
            ((PropertyDefinition)pd11).HXa = (NumericPropertyDefinition)pd8;
            pd11.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ((PropertyDefinition)pd11).d((double)SuspendResumeType.ObjectMovement);

            ElementReferenceProperty pd12 = new ElementReferenceProperty("SuspendActionsObject");
            pd12.DisplayName = ResourceStrings.aNK();
            pd12.Description = ResourceStrings.aNj();
            pd12.CategoryName = ResourceStrings.cs();
            pd12.DefaultString = string.Empty;
            pd12.RequiredValue = false;
            ((PropertyDefinition)pd12).HXa = (NumericPropertyDefinition)pd11;
            pd12.d((double)SuspendResumeObjectType.SpecificObject);

            ElementReferenceProperty pd13 = new ElementReferenceProperty("SuspendActionsFlowRegulatorName", typeof(RegulatorElement2));
            pd13.DisplayName = ResourceStrings.aNJ();
            pd13.Description = ResourceStrings.aNi();
            pd13.CategoryName = ResourceStrings.cs();
            pd13.DefaultString = string.Empty;
            pd13.RequiredValue = false;
            ((PropertyDefinition)pd13).HXa = (NumericPropertyDefinition)pd8;
            pd13.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pd13.d((double)SuspendResumeType.RegulatorFlow);

            ElementReferenceProperty pd14 = new ElementReferenceProperty("SuspendActionsBatchLogicName", typeof(BatchLogicElement));
            pd14.DisplayName = ResourceStrings.aNI();
            pd14.Description = ResourceStrings.aNh();
            pd14.CategoryName = ResourceStrings.cs();
            pd14.DefaultString = string.Empty;
            pd14.RequiredValue = false;
            ((PropertyDefinition)pd14).HXa = (NumericPropertyDefinition)pd8;
            pd14.SwitchNumericCondition = SwitchNumericConditions.Equal;
            pd14.d((double)SuspendResumeType.BatchLogic);

            // SkipSuspendCondition exists only in rows; the top-level Suspend call passes
            // ResolvedSlot<ExpressionProperty>.Empty in its place.
            ExpressionPropertyDefinition pd15 = new ExpressionPropertyDefinition("SuspendActionsSkipSuspendCondition");
            pd15.DisplayName = ResourceStrings.aNN();
            pd15.Description = ResourceStrings.aNm();
            pd15.CategoryName = ResourceStrings.cP();
            pd15.DefaultString = string.Empty;
            pd15.RequiredValue = false;

            pd7.ChildDefinitions.Add(pd8);
            pd7.ChildDefinitions.Add(pd9);
            pd7.ChildDefinitions.Add(pd10);
            pd7.ChildDefinitions.Add(pd11);
            pd7.ChildDefinitions.Add(pd12);
            pd7.ChildDefinitions.Add(pd13);
            pd7.ChildDefinitions.Add(pd14);
            pd7.ChildDefinitions.Add(pd15);
            Bw().Add(pd0);
            Bw().Add(pd1);
            Bw().Add(pd2);
            Bw().Add(pd3);
            Bw().Add(pd4);
            Bw().Add(pd5);
            Bw().Add(pd6);
            Bw().Add(pd7);
            #endregion
        }

        /// <summary>
        /// Each call returns a new SuspendStepInstance for the given process name.
        /// </summary>
        public override ObjectInstance CreateInstance(String processName)
        {
            return new SuspendStepInstance(processName, HXo);
        }
    }

    #endregion

    #region Step Instance

    /// <summary>
    /// Caches the top-level property instances once they are bound. It performs the top-level
    /// suspension and then the per-row suspensions when a token runs the step, and it upgrades
    /// legacy SuspendType values on load.
    /// </summary>
    class SuspendStepInstance : DefinitionBase<SuspendStep>
    {
        public SuspendStepInstance(String processName, ModelContext kh) : base(processName, kh) { }
        #region Step Properties Definition
        private EnumPropertyItem suspendTypeProperty;
        private ExpressionProperty tokenMatchConditionProperty;
        private ObjectReferenceProperty processNameProperty;
        private EnumPropertyItem objectTypeProperty;
        private ObjectReferenceProperty objectProperty;
        private ObjectReferenceProperty flowRegulatorNameProperty;
        private ObjectReferenceProperty batchLogicNameProperty;
        private RepeatGroup suspendActionsProperty;

        /// <summary>
        /// Binds by the exact names used in the SuspendStep constructor, and the `as` casts give
        /// null if the found item has another type. Only the top-level properties get fields; row
        /// values are read from cursor slots in Execute.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.suspendTypeProperty = propertyGroup.A(p => p.Name == "SuspendType", RuleOrigin.Cod) as EnumPropertyItem;
            this.processNameProperty = propertyGroup.A(p => p.Name == "ProcessName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this.tokenMatchConditionProperty = propertyGroup.A(p => p.Name == "TokenMatchCondition", RuleOrigin.Cod) as ExpressionProperty;
            this.objectTypeProperty = propertyGroup.A(p => p.Name == "ObjectType", RuleOrigin.Cod) as EnumPropertyItem;
            this.objectProperty = propertyGroup.A(p => p.Name == "Object", RuleOrigin.Cod) as ObjectReferenceProperty;
            this.flowRegulatorNameProperty = propertyGroup.A(p => p.Name == "FlowRegulatorName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this.batchLogicNameProperty = propertyGroup.A(p => p.Name == "BatchLogicName", RuleOrigin.Cod) as ObjectReferenceProperty;
            this.suspendActionsProperty = propertyGroup.A(p => p.Name == "SuspendActions", RuleOrigin.Cod) as RepeatGroup;

            base.BindToPropertyInstances();
        }
        #endregion

        #region Properties

        public EnumPropertyItem GetSuspendTypePropertyInstance()
        {
            return this.suspendTypeProperty;
        }

        public ObjectReferenceProperty GetProcessNamePropertyInstance()
        {
            return this.processNameProperty;
        }

        public ExpressionProperty GetTokenMatchConditionPropertyInstance()
        {
            return this.tokenMatchConditionProperty;
        }

        public EnumPropertyItem GetObjectTypePropertyInstance()
        {
            return this.objectTypeProperty;
        }

        public ObjectReferenceProperty GetObjectPropertyInstance()
        {
            return this.objectProperty;
        }

        public ObjectReferenceProperty GetFlowRegulatorNamePropertyInstance()
        {
            return this.flowRegulatorNameProperty;
        }

        public ObjectReferenceProperty GetBatchLogicNamePropertyInstance()
        {
            return this.batchLogicNameProperty;
        }

        public RepeatGroup GetSuspendActionsPropertyInstance()
        {
            return this.suspendActionsProperty;
        }


        #endregion

        /// <summary>
        /// Models saved before load version 56 used two movement values that are now split into
        /// ObjectMovement plus an object type. AssociatedObjectMovement becomes
        /// AssociatedObject and ParentObjectMovement becomes ParentObject.
        /// </summary>
        public override void DoVersionUpgrade(LoadContext originalModelVersion)
        {
            // Only models below the threshold are touched; any other model goes straight to the
            // base upgrade.
            if (originalModelVersion.L() < 56)
            {
                try
                {
                    // Only these two legacy strings trigger a rewrite. Any other stored
                    // SuspendType value, such as Process, is left as it is. In each branch
                    // SuspendType is written before ObjectType.
                    if (NameComparer.A(this.GetSuspendTypePropertyInstance().HXF, "AssociatedObjectMovement"))
                    {
                        this.GetSuspendTypePropertyInstance().HXJ = SuspendResumeType.ObjectMovement.ToString();
                        this.GetObjectTypePropertyInstance().HXJ = SuspendResumeObjectType.AssociatedObject.ToString();

                    }
                    else if (NameComparer.A(this.GetSuspendTypePropertyInstance().HXF, "ParentObjectMovement"))
                    {
                        this.GetSuspendTypePropertyInstance().HXJ = SuspendResumeType.ObjectMovement.ToString();
                        this.GetObjectTypePropertyInstance().HXJ = SuspendResumeObjectType.ParentObject.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged with its message and stack trace and not rethrown, so
                    // loading carries on. A write made before the throw stays in place.
                    Trace.TraceError("Exception doing version upgrade for suspend step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
            // Runs for every model, whether this step's own upgrade was skipped, ran or failed.
            base.DoVersionUpgrade(originalModelVersion);
        }

        /// <summary>
        /// The top-level set is handled first, with ResolvedSlot&lt;ExpressionProperty&gt;.Empty as
        /// its skip condition and index -1. Each SuspendActions row is then handled in index order,
        /// with the row count read once before the loop.
        /// </summary>
        public override void Execute(TokenRunSpace preemptiveContent)
        {
            this.Suspend(preemptiveContent, new ResolvedSlot<EnumPropertyItem>(this.GetSuspendTypePropertyInstance()), new ResolvedSlot<ObjectReferenceProperty>(this.GetProcessNamePropertyInstance()), new ResolvedSlot<ExpressionProperty>(this.GetTokenMatchConditionPropertyInstance()), new ResolvedSlot<EnumPropertyItem>(this.GetObjectTypePropertyInstance()), new ResolvedSlot<ObjectReferenceProperty>(this.GetObjectPropertyInstance()), new ResolvedSlot<ObjectReferenceProperty>(this.GetFlowRegulatorNamePropertyInstance()), new ResolvedSlot<ObjectReferenceProperty>(this.GetBatchLogicNamePropertyInstance()), ResolvedSlot<ExpressionProperty>.Empty, -1);
            int numberOfListItems = this.GetSuspendActionsPropertyInstance().A(preemptiveContent, preemptiveContent.ParentObjectRunSpace2, (ElementRunSpace)null);
            for (int ndx = 0; ndx < numberOfListItems; ++ndx)
            {
                // Slots 0 to 7 follow the order in which pd8 to pd15 were added to pd7, so slot 7
                // is the skip condition. Each cursor is disposed before the next row is read.
                using (TableCellCursor foreachItemValues = this.GetSuspendActionsPropertyInstance().A(ndx, preemptiveContent, preemptiveContent.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
                {
                    this.Suspend(preemptiveContent, foreachItemValues.GetSlot<EnumPropertyItem>(0), foreachItemValues.GetSlot<ObjectReferenceProperty>(1), foreachItemValues.GetSlot<ExpressionProperty>(2), foreachItemValues.GetSlot<EnumPropertyItem>(3), foreachItemValues.GetSlot<ObjectReferenceProperty>(4), foreachItemValues.GetSlot<ObjectReferenceProperty>(5), foreachItemValues.GetSlot<ObjectReferenceProperty>(6), foreachItemValues.GetSlot<ExpressionProperty>(7), ndx);
                }
            }
            // Reached after all rows have been handled, whatever each Suspend call did, including
            // calls that skipped or resolved nothing.
            PrimaryExit.A(preemptiveContent, false);
        }

        /// <summary>
        /// Performs one suspension, either for the top-level set (ndx -1) or for a row. A row is
        /// skipped when its skip condition has a value that evaluates above zero: 1 or 0.5 skips,
        /// while 0 or -1 does not. Otherwise the evaluated SuspendType selects one case. A target
        /// that does not resolve leaves the call with no effect.
        /// </summary>
        private void Suspend(TokenRunSpace token, ResolvedSlot<EnumPropertyItem> suspendTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> processNamePropertyInstance, ResolvedSlot<ExpressionProperty> tokenMatchConditionPropertyInstance, ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> objectPropertyInstance, ResolvedSlot<ObjectReferenceProperty> flowRegulatorNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> batchLogicNamePropertyInstance, ResolvedSlot<ExpressionProperty> skipSuspendConditionPropertyInstance, int ndx)
        {
            if (skipSuspendConditionPropertyInstance.HasValue() && (double)skipSuspendConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, ndx) > 0)
            {
                // do nothing
                return;
            }

            // Evaluated on each call, so every row can pick its own type independently of the
            // top-level choice.
            SuspendResumeType chosenType = (SuspendResumeType)suspendTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, ndx);
            switch (chosenType)
            {
                case SuspendResumeType.Process:
                    ProcessFlow process = ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>(token, processNamePropertyInstance, ndx, false, false);
                    if (null != process)
                    {
                        // When the token match test fails, the process is acted on through
                        // GetElementData and no tokens are examined.
                        if (!tokenMatchConditionPropertyInstance.TestCondition(token, token.ParentObjectRunSpace2, ndx))
                        {
                            if (token.TraceFlag) token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.aVA(), process.HierarchicalName, (process.GetHierarchicalNameWithDisplay() + 1).ToString()));
                            // just suspend the process
                            process.GetElementData();
                            return;
                        }

                        // Each token of the process is tested, with that process token passed to
                        // Evaluate. A token whose condition evaluates above zero has Acquire
                        // called on it and is counted. Example: three tokens evaluating to 1, 0
                        // and 2 give two Acquire calls, and the final trace reports 2.
                        int numberIdle = 0;
                        // The enumerator is disposed when the loop ends, including when an
                        // exception leaves it.
                        using (ProcessFlow.TokenEnumerator tokens = process.GetNameWithDisplay())
                        {
                            while (tokens.MoveNext())
                            {
                                TokenRunSpace processToken = tokens.Current;
                                if ((double)tokenMatchConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, processToken, ndx) > 0d)
                                {
                                    // The trace shows GetActiveCount plus one, read before Acquire
                                    // is called; a count of 0 appears as 1.
                                    if (token.TraceFlag) token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.aVB(), processToken.HierarchicalName, process.HierarchicalName, (processToken.GetActiveCount() + 1).ToString()));
                                    processToken.Acquire();
                                    ++numberIdle;
                                }
                            }
                        }

                        // Traced after the loop even when no token matched, in which case the
                        // reported count is 0.
                        if (token.TraceFlag)
                            token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.auy(), numberIdle.ToString(), process.HierarchicalName));
                    }
                    break;
                case SuspendResumeType.ObjectMovement:
                    // Resolution uses the object type slot as well as the object slot.
                    ObjectRunSpace targetObject = ElementResolver.ResolveElementByProperty<ObjectRunSpace, ObjectReferenceProperty>(token, objectTypePropertyInstance, objectPropertyInstance, ndx, false, false);
                    if (null != targetObject)
                    {
                        // An object without movement characteristics is not suspended. Instead an
                        // error naming the object is reported against the object type value, and
                        // the step does not stop here.
                        if (targetObject.HasMovementCharacteristics)
                        {
                            // The trace reports CurrentNumberMovementSuspensions plus one, read
                            // before SuspendMovement runs; a count of 2 appears as 3.
                            if (token.TraceFlag) token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.auz(), targetObject.HierarchicalName, (targetObject.CurrentNumberMovementSuspensions + 1).ToString()));
                            targetObject.SuspendMovement();
                        }
                        else
                        {
                            ErrorReporter.Report(token, objectTypePropertyInstance.GetValue(), string.Format(ResourceStrings.mP(), targetObject.HierarchicalName));
                        }
                    }
                    break;
                case SuspendResumeType.RegulatorFlow:
                    RegulatorBlock regulator = ElementResolver.ResolveSpecificElementProperty<RegulatorBlock, ObjectReferenceProperty>(token, flowRegulatorNamePropertyInstance, ndx, false, false);
                    if (null != regulator)
                    {
                        // As in the cases above, SuspensionCount plus one is traced before
                        // IncrementSuspensions is called, and nothing happens when the regulator
                        // does not resolve.
                        if (token.TraceFlag)
                            token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.aVa(), regulator.HierarchicalName, (regulator.SuspensionCount + 1).ToString()));
                        regulator.IncrementSuspensions();
                    }
                    break;
                case SuspendResumeType.BatchLogic:
                    BatchLogicRunSpace batchLogic = ElementResolver.ResolveSpecificElementProperty<BatchLogicRunSpace, ObjectReferenceProperty>(token, batchLogicNamePropertyInstance, ndx, false, false);
                    if (null != batchLogic)
                    {
                        // BatchCount plus one is traced before IncrementBatchCount is called; a
                        // count of 0 appears as 1.
                        if (token.TraceFlag)
                            token.traceMethod(token, ExperimentPhase.Member0, string.Format(ResourceStrings.auZ(), batchLogic.HierarchicalName, (batchLogic.BatchCount + 1).ToString()));
                        batchLogic.IncrementBatchCount();
                    }
                    break;
                // Any type value outside the four handled cases ends the call without tracing or
                // reporting.
                default:
                    return;
            }
        }
    }

    #endregion
}
