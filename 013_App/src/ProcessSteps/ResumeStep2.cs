/*
 * Defines a step that resumes suspended things, either those named by its own properties or those
 * named in each row of a repeat group. BindToPropertyInstances fetches the named property
 * instances, and Execute later wraps them in slots. DoVersionUpgrade rewrites two legacy resume
 * type values when a file is loaded. Execute calls Resume once with the step's own properties and
 * row index -1, then once per repeat-group row using that row's eight cells, and finally sends the
 * token on through the primary exit. Resume evaluates the resume type, resolves a process, object,
 * flow regulator or batch logic target, and calls the matching resume action on it, tracing when
 * the token's trace flag is set.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Storage;
using App.Tokens;
using Csv;
using Dorvetec.DorvetecEnums;
using static AddInContexts.ResourceStrings;

namespace ProcessSteps
{
    class ResumeStep2 : DefinitionBase<ResumeStep>
    {

        public ResumeStep2(string name, ModelContext modelContext) : base(name, modelContext) { }


        /// <summary>
        /// BindToPropertyInstances fills these, and they stay null until it runs. Because of the as
        /// casts, each one is also null if no property with its name exists or if the matching
        /// property is of another type.
        /// </summary>
        public EnumPropertyItem ResumeTypeProperty { get; private set; }
        public ObjectReferenceProperty ProcessNameProperty { get; private set; }
        public ExpressionProperty TokenMatchConditionProperty { get; private set; }
        public EnumPropertyItem ObjectTypeProperty { get; private set; }
        public ObjectReferenceProperty ObjectProperty { get; private set; }
        public ObjectReferenceProperty FlowRegulatorNameProperty { get; private set; }
        public ObjectReferenceProperty BatchLogicNameProperty { get; private set; }
        public App.Properties.RepeatGroup ResumeActionsProperty { get; private set; }

        protected override void BindToPropertyInstances()
        {
            // Each lookup matches by exact name with RuleOrigin.Definition, so the names must
            // match those the definition registers. The base binding runs only after all eight are
            // set.
            ResumeTypeProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "ResumeType", RuleOrigin.Definition) as EnumPropertyItem;
            ProcessNameProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "ProcessName", RuleOrigin.Definition) as ObjectReferenceProperty;
            TokenMatchConditionProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "TokenMatchCondition", RuleOrigin.Definition) as ExpressionProperty;
            ObjectTypeProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "ObjectType", RuleOrigin.Definition) as EnumPropertyItem;
            ObjectProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "Object", RuleOrigin.Definition) as ObjectReferenceProperty;
            FlowRegulatorNameProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "FlowRegulatorName", RuleOrigin.Definition) as ObjectReferenceProperty;
            BatchLogicNameProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "BatchLogicName", RuleOrigin.Definition) as ObjectReferenceProperty;
            ResumeActionsProperty = propertyGroup.BindToPropertyInstance(p => p.Name == "ResumeActions", RuleOrigin.Definition) as App.Properties.RepeatGroup;
            base.BindToPropertyInstances();
        }



        public override void DoVersionUpgrade(LoadContext dorvetecModel)
        {
            // Only files saved before version 56 are touched. OriginalValueString is read because
            // it holds the text as loaded, which may be one of the two combined names below rather
            // than a current SuspendResumeType value.
            if (dorvetecModel.FileVersion < 56)
            {
                try
                {
                    // Example: a loaded value of "ParentObjectMovement" becomes ResumeType
                    // ObjectMovement with ObjectType ParentObject. Any value other than the two
                    // names is left as loaded.
                    if (NameComparer.AreEqual(ResumeTypeProperty.OriginalValueString, "AssociatedObjectMovement"))
                    {
                        ResumeTypeProperty.ValueString = SuspendResumeType.ObjectMovement.ToString();
                        ObjectTypeProperty.ValueString = SuspendResumeObjectType.AssociatedObject.ToString();
                    }
                    else if (NameComparer.AreEqual(ResumeTypeProperty.OriginalValueString, "ParentObjectMovement"))
                    {
                        ResumeTypeProperty.ValueString = SuspendResumeType.ObjectMovement.ToString();
                        ObjectTypeProperty.ValueString = SuspendResumeObjectType.ParentObject.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // The exception is traced and swallowed, so a failed rewrite does not stop the
                    // load and the base upgrade below still runs.
                    System.Diagnostics.Trace.TraceError("Exception doing version upgrade for resume step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
            // The base upgrade runs for every file version, after this step's own changes.
            base.DoVersionUpgrade(dorvetecModel);
        }

        public override void Execute(TokenRunSpace token)
        {
            // The step's own properties form the first resume. It gets an empty skip-condition
            // slot, so the skip test does not apply to it, and row index -1, which is passed to
            // every evaluation.
            Resume(token,
                new ResolvedSlot<EnumPropertyItem>(ResumeTypeProperty),
                new ResolvedSlot<ObjectReferenceProperty>(ProcessNameProperty),
                new ResolvedSlot<ExpressionProperty>(TokenMatchConditionProperty),
                new ResolvedSlot<EnumPropertyItem>(ObjectTypeProperty),
                new ResolvedSlot<ObjectReferenceProperty>(ObjectProperty),
                new ResolvedSlot<ObjectReferenceProperty>(FlowRegulatorNameProperty),
                new ResolvedSlot<ObjectReferenceProperty>(BatchLogicNameProperty),
                ResolvedSlot<ExpressionProperty>.Empty,
                -1);

            // The row count is read on each execution for this token and its parent object. With
            // zero rows, only the first resume happens.
            int rowCount = ResumeActionsProperty.GetRowCount(token, token.ParentObjectRunSpace2, null);
            for (int row = 0; row < rowCount; row++)
            {
                // The cursor is disposed after each row. Cells 0 to 7 map in order onto Resume's
                // parameters, and cell 7 is the per-row skip condition.
                using (TableCellCursor cursor = ResumeActionsProperty.GetRow(row, token, token.ParentObjectRunSpace2, null, DefinitionKind.Step))
                {
                    Resume(token,
                        cursor.GetSlot<EnumPropertyItem>(0),
                        cursor.GetSlot<ObjectReferenceProperty>(1),
                        cursor.GetSlot<ExpressionProperty>(2),
                        cursor.GetSlot<EnumPropertyItem>(3),
                        cursor.GetSlot<ObjectReferenceProperty>(4),
                        cursor.GetSlot<ObjectReferenceProperty>(5),
                        cursor.GetSlot<ObjectReferenceProperty>(6),
                        cursor.GetSlot<ExpressionProperty>(7),
                        row);
                }
            }

            // The token continues through the primary exit after all resumes, whether or not any
            // target was resolved.
            PrimaryExit.Continue(token, false);
        }

        private void Resume(TokenRunSpace token,
            ResolvedSlot<EnumPropertyItem> resumeTypePropertyInstance,
            ResolvedSlot<ObjectReferenceProperty> processNamePropertyInstance,
            ResolvedSlot<ExpressionProperty> tokenMatchConditionPropertyInstance,
            ResolvedSlot<EnumPropertyItem> objectTypePropertyInstance,
            ResolvedSlot<ObjectReferenceProperty> objectPropertyInstance,
            ResolvedSlot<ObjectReferenceProperty> flowRegulatorNamePropertyInstance,
            ResolvedSlot<ObjectReferenceProperty> batchLogicNamePropertyInstance,
            ResolvedSlot<ExpressionProperty> skipResumeConditionPropertyInstance,
            int rowIndex)
        {
            // A skip condition counts as true when it evaluates above zero. A value of 1 skips
            // this resume, while 0 or any negative value lets it run.
            if (skipResumeConditionPropertyInstance.HasValue() &&
                (double)skipResumeConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex) > 0d)
            {
                return;
            }

            // Resume types without a case fall to default and do nothing.
            SuspendResumeType resumeType = (SuspendResumeType)resumeTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, rowIndex);
            switch (resumeType)
            {
                case SuspendResumeType.Process:
                    {
                        // A null result means no process was resolved, and this case does nothing
                        // further.
                        ProcessFlow process = ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>(token, processNamePropertyInstance, rowIndex, false, false);
                        if (process == null)
                            break;

                        // When the match condition test fails, the whole process is handled by
                        // ExitProcess instead of releasing matching tokens one by one.
                        if (!tokenMatchConditionPropertyInstance.TestCondition(token, token.ParentObjectRunSpace2, rowIndex))
                        {
                            if (token.TraceFlag)
                            {
                                // The traced count is the suspension count less one, floored at
                                // zero. A count of 3 is shown as 2, and a count of 0 is shown as
                                // 0.
                                string message = string.Format(ResumeProcessTraceFormat(), process.HierarchicalName, Math.Max(process.SuspensionCount() - 1, 0).ToString());
                                token.traceMethod(token, ExperimentPhase.Member0, message);
                            }
                            process.ExitProcess();
                            break;
                        }

                        int resumedCount = 0;
                        // Each token in the process is tested with the condition evaluated against
                        // it as the candidate. A result above zero releases the token and counts
                        // it, and the enumerator is disposed after the loop.
                        using (ProcessFlow.TokenEnumerator tokens = process.GetTokenEnumerator())
                        {
                            while (tokens.MoveNext())
                            {
                                TokenRunSpace candidate = tokens.Current;
                                if ((double)tokenMatchConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, candidate, rowIndex) > 0d)
                                {
                                    if (token.TraceFlag)
                                    {
                                        string message = string.Format(ResumeTokenTraceFormat(), candidate.HierarchicalName, process.HierarchicalName, Math.Max(candidate.GetActiveCount() - 1, 0).ToString());
                                        token.traceMethod(token, ExperimentPhase.Member0, message);
                                    }
                                    candidate.Release();
                                    resumedCount++;
                                }
                            }
                        }

                        // The summary trace reports how many tokens were released, which can be
                        // zero.
                        if (token.TraceFlag)
                        {
                            string message = string.Format(ResumedTokensTraceFormat(), resumedCount.ToString(), process.HierarchicalName);
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        break;
                    }
                case SuspendResumeType.ObjectMovement:
                    {
                        // The target object is resolved through both the object type slot and the
                        // object reference slot.
                        ObjectRunSpace targetObject = ElementResolver.ResolveElementByProperty<ObjectRunSpace, ObjectReferenceProperty>(token, objectTypePropertyInstance, objectPropertyInstance, rowIndex, false, false);
                        if (targetObject == null)
                            break;

                        // Only objects with movement characteristics can resume movement. For any
                        // other object, an error is reported against the object type value and
                        // nothing is resumed.
                        if (targetObject.HasMovementCharacteristics)
                        {
                            if (token.TraceFlag)
                            {
                                string message = string.Format(ResumeMovementTraceFormat(), targetObject.HierarchicalName, Math.Max(targetObject.CurrentNumberMovementSuspensions - 1, 0).ToString());
                                token.traceMethod(token, ExperimentPhase.Member0, message);
                            }
                            targetObject.ResumeMovement();
                            break;
                        }

                        ErrorReporter.Report(token, objectTypePropertyInstance.GetValue(), string.Format(NoMovementCharacteristicsErrorFormat(), targetObject.HierarchicalName));
                        break;
                    }
                case SuspendResumeType.RegulatorFlow:
                    {
                        RegulatorBlock regulator = ElementResolver.ResolveSpecificElementProperty<RegulatorBlock, ObjectReferenceProperty>(token, flowRegulatorNamePropertyInstance, rowIndex, false, false);
                        if (regulator == null)
                            break;

                        if (token.TraceFlag)
                        {
                            // The trace uses the same minus-one, floored-at-zero count as the
                            // other cases, and then one suspension is removed from the regulator.
                            string message = string.Format(ResumeFlowRegulatorTraceFormat(), regulator.HierarchicalName, Math.Max(regulator.SuspensionCount - 1, 0).ToString());
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        regulator.DecrementSuspensions();
                        break;
                    }
                case SuspendResumeType.BatchLogic:
                    {
                        BatchLogicRunSpace batchLogic = ElementResolver.ResolveSpecificElementProperty<BatchLogicRunSpace, ObjectReferenceProperty>(token, batchLogicNamePropertyInstance, rowIndex, false, false);
                        if (batchLogic == null)
                            break;

                        if (token.TraceFlag)
                        {
                            // Unlike the other traces, this count is not floored, so a batch count
                            // of 0 is shown as -1.
                            string message = string.Format(ResumeBatchLogicTraceFormat(), batchLogic.HierarchicalName, (batchLogic.BatchCount - 1).ToString());
                            token.traceMethod(token, ExperimentPhase.Member0, message);
                        }
                        batchLogic.DecrementBatchCount();
                        break;
                    }
                default:
                    return;
            }
        }
    }
}
