/*
 * Defines a process step that interrupts running processes and later resumes the interrupted
 * tokens. Each execution reads the selection rule, the interrupted-process action and a limit. It
 * borrows an InterruptionProcessor from the run's pool and feeds it candidates from the single
 * ProcessName reference and from each ProcessNames row. It then schedules one token per pending
 * interrupt on the alternate exit, saves the delay and the interrupt count into optional states,
 * returns the processor to the pool and fires the primary exit. Loading also maps older property
 * names and unit settings onto the current properties.
 */
using System;
using AddInContexts;
using AddInLoader;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Csv;
using Engine;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
    /// <summary>
    /// Step to interrupt repeating processes.
    /// </summary>
    internal class InterruptProcessStep
        : DefinitionBase<InterruptStep>
    {
        /// <summary>
        /// BindToPropertyInstances fills each field below by looking up the property with the
        /// matching name and casting it with as. A missing name, or a property of another type,
        /// leaves the field null. The public getters return these fields unchanged.
        /// </summary>
        private App.Elements.ObjectReferenceProperty processName;

        private RuleReferenceProperty selectionRule;

        private EnumPropertyItem interruptedProcessAction;

        private RepeatGroup processNames;

        private ExpressionProperty limit;

        private App.Facility.StateReference saveNumberInterrupted;

        private App.Facility.StateReference saveRemainingTime;

        public InterruptProcessStep(
                string name,
                ModelContext context)
                : base(name, context)
        {
        }

        protected override void BindToPropertyInstances()
        {
            processName = propertyGroup.A(property => property.Name == "ProcessName", RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
            selectionRule = propertyGroup.A(property => property.Name == "SelectionRule", RuleOrigin.Cod) as RuleReferenceProperty;
            interruptedProcessAction = propertyGroup.A(property => property.Name == "InterruptedProcessAction", RuleOrigin.Cod) as EnumPropertyItem;
            processNames = propertyGroup.A(property => property.Name == "ProcessNames", RuleOrigin.Cod) as RepeatGroup;
            limit = propertyGroup.A(property => property.Name == "Limit", RuleOrigin.Cod) as ExpressionProperty;
            saveNumberInterrupted = propertyGroup.A(property => property.Name == "SaveNumberInterrupted", RuleOrigin.Cod) as App.Facility.StateReference;
            saveRemainingTime = propertyGroup.A(property => property.Name == "SaveRemainingTime", RuleOrigin.Cod) as App.Facility.StateReference;
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Element property for ProcessName
        /// </summary>
        public App.Elements.ObjectReferenceProperty ProcessNameProperty
        {
            get
            {
                return processName;
            }
        }

        /// <summary>
        /// Property for SelectionRule
        /// </summary>
        public RuleReferenceProperty SelectionRuleProperty
        {
            get
            {
                return selectionRule;
            }
        }

        /// <summary>
        /// Property for InterruptedProcessAction
        /// </summary>
        public EnumPropertyItem InterruptedProcessActionProperty
        {
            get
            {
                return interruptedProcessAction;
            }
        }

        /// <summary>
        /// Repeat group property for ProcessNames
        /// </summary>
        public RepeatGroup ProcessNamesProperty
        {
            get
            {
                return processNames;
            }
        }

        /// <summary>
        /// Property for Limit
        /// </summary>
        public ExpressionProperty LimitProperty
        {
            get
            {
                return limit;
            }
        }

        /// <summary>
        /// State Property for SaveNumberInterrupted
        /// </summary>
        public App.Facility.StateReference SaveNumberInterruptedProperty
        {
            get
            {
                return saveNumberInterrupted;
            }
        }

        /// <summary>
        /// State Property for SaveRemainingTime
        /// </summary>
        public App.Facility.StateReference SaveRemainingTimeProperty
        {
            get
            {
                return saveRemainingTime;
            }
        }

        /// <summary>
        /// Upgrade from the data file version number to the current version number for the step
        /// </summary>
        /// <param name="reader">Deserializer that points at the beginning of the step instance</param>
        public override void DoVersionUpgrade(LoadContext reader)
        {
            // Only data files saved with a version below 10 are changed here: the state bound to
            // SaveRemainingTime gets the Time unit type. If no state is bound, nothing happens.
            if (reader.L() < 10)
            {
                try
                {
                    StateVariable2 remainingTimeState = saveRemainingTime.GetStateVariable();
                    if (remainingTimeState != null)
                    {
                        remainingTimeState.SetUnitType(UnitType.Time);
                    }
                }
                catch (System.Exception e)
                {
                    // A failure is only traced and then swallowed, so one bad state cannot stop
                    // the file from loading, and the base upgrade below still runs.
                    System.Diagnostics.Trace.TraceError("Exception doing version upgrade for interrupt step. Message " + e.Message + ", Stack trace: " + e.StackTrace);
                }
            }

            base.DoVersionUpgrade(reader);
        }

        /// <summary>
        /// Override GetPropertyForLoad to handle property name changes.
        /// </summary>
        /// <param name="propertyName">The name of the property to be loaded</param>
        /// <param name="reader">FileDeserializer to get any version information</param>
        /// <returns></returns>
        public override PropertyInstance GetPropertyForLoad(string propertyName, LoadContext reader)
        {
            // Files older than version 102 stored the repeat group under the name
            // RepeatingProcessNames, so that name is redirected to the current ProcessNames group.
            if (reader.L() < 102 && NameComparer.a(propertyName, "RepeatingProcessNames"))
            {
                return ProcessNamesProperty;
            }
            if (reader.L() < 123 && NameComparer.a(propertyName, "RepeatingProcessName"))
            {
                // Files older than version 123 stored each row's process reference as
                // RepeatingProcessName. It is loaded into column 0 of the last entry in the
                // ProcessNames group, which is the row most recently added while loading.
                int index = ProcessNamesProperty.fdk.Count - 1;
                return ProcessNamesProperty.fdk[index][0];
            }
            return base.GetPropertyForLoad(propertyName, reader);
        }

        public override void Execute(TokenRunSpace context)
        {
            // The selection rule and the action are resolved against this token and its parent
            // object before the processor is acquired, because Acquire needs both.
            SelectionRuleEntry ruleEntry = SelectionRuleEntry.Create(context, SelectionRuleProperty);
            InterruptedProcessAction action = (InterruptedProcessAction)InterruptedProcessActionProperty.GetEnumValue(context, context.ParentObjectRunSpace2);

            // If Limit is not in use, GetLimit gives int.MaxValue, so the number of interrupts has
            // no practical cap.
            int maxInterrupts = GetLimit(context);

            InterruptionProcessorPool processorPool = ((ElementRunSpace)context).GetRunSpaceContext().GetInterruptionProcessorPool();
            InterruptionProcessor processor = processorPool.Acquire(context, ruleEntry, maxInterrupts, action);
            // If the processor's MaxInterrupts is zero or negative, no candidates are gathered and
            // SelectInterrupts is skipped.
            if (processor.MaxInterrupts > 0)
            {
                // The single ProcessName reference is offered with row index -1, which keeps it
                // apart from the ProcessNames rows. Those rows are offered with their own indexes
                // 0, 1, 2 and so on.
                processor.CollectCandidates(new ResolvedSlot<App.Elements.ObjectReferenceProperty>(ProcessNameProperty), -1);
                // The row count is evaluated once, in the loop initializer. Each row cursor is
                // disposed before the next row is opened.
                for (int rowCount = ProcessNamesProperty.A(context, context.ParentObjectRunSpace2, (ElementRunSpace)null), i = 0; i < rowCount; i++)
                {
                    using (TableCellCursor row = ProcessNamesProperty.A(i, context, context.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
                    {
                        processor.CollectCandidates(row.GetSlot<App.Elements.ObjectReferenceProperty>(0), i);
                    }
                }
                // Selection runs only after every candidate source has been collected, so it sees
                // the whole set at once.
                processor.SelectInterrupts();
            }

            // Loop through all interruptions, and tell the associated processes.
            foreach (PendingInterrupt interrupt in processor.PendingInterrupts)
            {
                // The trace message shows the process flow, the process element, its parent link
                // (or "<nothing>" when there is none) and the delay converted into the model's
                // time units with its label.
                if (context.TraceFlag)
                {
                    string traceMessage = string.Format(ResourceStrings.arp(),
                        interrupt.ProcessElement.GetProcessFlow().HierarchicalName,
                        interrupt.ProcessElement.Name,
                        interrupt.ProcessElement.ParentLink != null ? interrupt.ProcessElement.ParentLink.HierarchicalName : "<nothing>",
                        ((ElementRunSpace)context).GetRunSpaceContext().ConvertUnits(interrupt.Delay, UnitType.Time).ToString(),
                        ((ElementRunSpace)context).GetRunSpaceContext().GetUnitLabel(UnitType.Time));
                    context.traceMethod(context, ExperimentPhase.Member0, traceMessage);
                }
                // Every pending interrupt gets its own new token from this step's process flow.
                // The token carries the interrupted element's parent link together with this
                // token's link, entity, active resource and table rows.
                TokenRunSpace interruptedToken = context.GetProcessFlow().A(context, (StepBase)this, interrupt.ProcessElement.ParentLink, context.ParentLink, context.GetEntity(), context.ActiveResource, context.TableRows);

                // The remaining delay is written to SaveRemainingTime on the new token, not on
                // this one, so each interrupted process keeps its own value.
                CreateTempProperty(interruptedToken, SaveRemainingTimeProperty, interrupt.Delay, ElementResolver.StateValueDataType.DateTime, ResourceStrings.arq());

                // interrupt.OnDelayElapsed is attached to the new token's completion, tying that
                // token's end back to the interrupt record.
                interruptedToken.AddCompletedHandler(new EventHandler<ElementEventArgs>(interrupt.OnDelayElapsed));

                // A scheduled item from the model record is given the alternate exit as its
                // handler and the new token as its state. It is registered on the token and then
                // handed to the time source, so the token leaves by the alternate exit when the
                // item runs.
                ScheduledItem scheduledItem = ((ElementRunSpace)context).GetRunSpaceContext().GetModelRecord().A();
                scheduledItem.Handler(AlternateExit.bk());
                scheduledItem.State(interruptedToken);
                interruptedToken.AddScheduledItem(scheduledItem);
                context.GetTimeSource().e(scheduledItem);
            }

            if (context.TraceFlag)
            {
                string traceMessage = string.Format(ResourceStrings.arR(), processor.PendingInterrupts.Count.ToString());
                context.traceMethod(context, ExperimentPhase.Member0, traceMessage);
            }

            // The count is read before Release, and it is stored on the executing token. The step
            // still fires its primary exit after this, even when no process was interrupted.
            CreateTempProperty(context, SaveNumberInterruptedProperty, processor.PendingInterrupts.Count, ElementResolver.StateValueDataType.UnitlessNumber, ResourceStrings.arQ());

            // The processor goes back to the pool only after its PendingInterrupts have been read
            // for the last time in this call.
            processorPool.Release(processor);

            // Fire this node
            PrimaryExit.A(context, false);
        }

        /// <summary>
        /// Utility to assign a value to a state that is not yet set
        /// </summary>
        /// <param name="context"></param>
        /// <param name="state"></param>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <param name="description"></param>
        private void CreateTempProperty(TokenRunSpace context, App.Facility.StateReference state, double value, ElementResolver.StateValueDataType type, string description)
        {
            App.Expressions3.StateReference resolvedState = ElementResolver.ResolveStateOfType(context, state, type);
            // A value is assigned only when the resolved state reports kind 0. For any other kind
            // the state is left as it is and no description is traced. The double value is
            // converted to ExpressionValue for the assignment.
            if ((int)resolvedState.Kind == 0)
            {
                if (context.TraceFlag)
                {
                    context.traceMethod(context, ExperimentPhase.Member0, description);
                }
                StateVariableAssigner.Assign(context, new ResolvedSlot<App.Facility.StateReference>(state), resolvedState, (ExpressionValue)value);
            }
        }

        /// <summary>
        /// Utility to get the limit property value, unlimited when it is not in use
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private int GetLimit(TokenRunSpace context)
        {
            // When the check on LimitProperty yields exactly 1, the Limit expression is evaluated
            // and rounded down with Math.Floor before the int cast, and values outside int are
            // clamped. For example, 3.7 gives 3, -0.5 gives -1 and 1e12 gives int.MaxValue.
            if (LimitProperty.A(context, context.ParentObjectRunSpace2) == 1d)
            {
                double limitValue = Math.Floor((double)limit.F(context, context.ParentObjectRunSpace2));
                // Casting a double beyond the int range to int does not give a usable value, so
                // both ends are clamped first.
                if (limitValue > int.MaxValue)
                {
                    return int.MaxValue;
                }
                if (limitValue < int.MinValue)
                {
                    return int.MinValue;
                }
                return (int)limitValue;
            }

            // Any other result means no limit applies.
            return int.MaxValue;
        }
    }
}
