/*
 * Moves a traveling entity through an operation and starts task sequences for tokens.
 * StartOperationStep declares the step's one property, and StartOperationInstance uses it to rent
 * a processing segment from the run space's pool, attach it to the token's associated entity and
 * start it. ReleaseObjectStep then advances that segment one step per execution until its current
 * index is back at zero, and at that point sends the token to its flow's end step through
 * DebugFlags.Complete. StartTasksStep and StartTasksInstance use the same split between definition
 * and instance: the instance resolves a task sequence and an object, builds the execution info and
 * starts it with the chosen wait action. The segment attached to the entity is the state shared by
 * the operation steps, so the release step depends on an operation having been started first.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Storage;
using App.Tokens;
using StepDefinitions;

namespace Steps
{
    /// <summary>
    /// Advances the associated entity's processing segment by one step. The segment must be at
    /// index zero when the step runs; after Step, an index of zero means the segment has finished,
    /// and any other index picks the item that is traced.
    /// </summary>
    internal class ReleaseObjectStep : DefinitionBase<StartActivityStep>
    {
        public ReleaseObjectStep(string instanceName, ModelContext logicRepository)
            : base(instanceName, logicRepository)
        {
        }

        public override void Execute(TokenRunSpace context)
        {
            // The segment comes from the entity's NeedsDefaultCostCenter. StartOperationInstance
            // reads the same call after attaching a segment with SetProcessingSegment.
            var entity = ElementResolver.ResolveElement<TravelingEntity>(context, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            var segment = entity.NeedsDefaultCostCenter();
            if (segment == null)
            {
                ErrorReporter.Report(context, string.Format(ResourceStrings.NoProcessingSegmentError(), entity.HierarchicalName));
                // Both error branches return without calling NextStep or Complete, so this step
                // does not move the token on.
                return;
            }
            if (segment.GetCurrentIndex() != 0)
            {
                ErrorReporter.Report(context, string.Format(ResourceStrings.ProcessingSegmentBusyError(), entity.HierarchicalName));
                return;
            }
            // The index is read before and after Step. For example, if it is 0 before and still 0
            // after, the segment is treated as complete; if it moves to 2, item 2 is traced and
            // the token continues.
            segment.Step(context);
            if (segment.GetCurrentIndex() == 0)
            {
                if (context.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.ProcessingSegmentCompletedTrace(), entity.HierarchicalName);
                    context.traceMethod(context, ExperimentPhase.Member0, msg);
                }
                // With resumed set to false, Complete only places the token at the flow's end step
                // and does not call StepToken. This branch also skips NextStep by returning.
                DebugFlags.Complete(context, false);
                return;
            }
            if (context.TraceFlag)
            {
                string msg;
                var processor = segment.GetItem(segment.GetCurrentIndex());
                // Batch details are traced only when the current item's batch count is above one.
                // With a count of 3, for example, the message carries the segment's start index,
                // the count 3 and the batch size.
                if (processor.GetBatchCount() > 1)
                {
                    msg = string.Format(ResourceStrings.ProcessingSegmentBatchStepTrace(), entity.HierarchicalName, processor.GetActivity().HierarchicalName, segment.GetStartIndex(), processor.GetBatchCount(), processor.GetBatchSize());
                }
                else
                {
                    msg = string.Format(ResourceStrings.ProcessingSegmentStepTrace(), entity.HierarchicalName, processor.GetActivity().HierarchicalName);
                }
                context.traceMethod(context, ExperimentPhase.Member0, msg);
            }
            // This is reached only when the segment has more items to run.
            PrimaryExit.NextStep(context, false);
        }
    }

    /// <summary>
    /// Declares the StartOperation step with one optional reference, OperationName, limited to
    /// SeizeElement. The step carries the deprecated attribute and is grouped with EndOperationStep
    /// under the Regular category.
    /// </summary>
    [Dorvetec.Utils.Deprecated]
    [Dorvetec.Containers.StepCategory("Regular", typeof(EndOperationStep))]
    internal class StartOperationStep : TypedStep<StartOperationStep>
    {
        public StartOperationStep(ModelContext logicRepository) : base("StartOperation", logicRepository, null)
        {
            SetDescription(ResourceStrings.StartOperationStepDescription());
            var stepRefOperationNameBehavior = new ElementReferenceProperty("OperationName", typeof(SeizeElement));
            stepRefOperationNameBehavior.DisplayName = ResourceStrings.OperationNameDisplayName();
            stepRefOperationNameBehavior.Description = ResourceStrings.OperationNameDescription();
            stepRefOperationNameBehavior.DefaultString = string.Empty;
            stepRefOperationNameBehavior.CategoryName = ResourceStrings.BasicLogicCategory();
            stepRefOperationNameBehavior.RequiredValue = false;
            StepPropertyInfos.Add(stepRefOperationNameBehavior);
        }

        public override ObjectInstance CreateInstance(string instanceName)
        {
            // The instance receives this definition's Context as its logic repository.
            return new StartOperationInstance(instanceName, Context);
        }
    }

    /// <summary>
    /// Runtime side of StartOperationStep. Attaches a rented segment to the associated entity and
    /// starts it at the current token.
    /// </summary>
    internal class StartOperationInstance : DefinitionBase<StartOperationStep>
    {
        private App.Elements.ObjectReferenceProperty _operationNameProperty;
        public StartOperationInstance(string instanceName, ModelContext logicRepository) 
            : base(instanceName, logicRepository)
        {
            // The property is looked up by name once, when the instance is built. The as cast
            // leaves the field null if the found property has another type.
            _operationNameProperty = propertyGroup.Find(x => x.Name == "OperationName", RuleOrigin.Default) as App.Elements.ObjectReferenceProperty;
        }

        public App.Elements.ObjectReferenceProperty GetOperationNameProperty()
        {
            return _operationNameProperty;
        }

        #region IDataInstance Overrides
        public override void Execute(TokenRunSpace context)
        {
            
            var process = ElementResolver.ResolveElement<TravelingEntity>(context, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            
            // Reporting here does not return, so execution still goes on to resolve the operation
            // and attach a segment.
            if (process.NeedsDefaultCostCenter() != null)
            {
                ErrorReporter.Report(context, string.Format(ResourceStrings.OperationAlreadyInProgressError(), process.HierarchicalName));
            }

            var op = ElementResolver.ResolveSpecificElement<StatisticsContainerRunSpace>(context, GetOperationNameProperty(), false, false);

            // When no operation resolves, the token moves on and no segment is rented.
            if (op == null)
            {
                PrimaryExit.NextStep(context, false);
                return;
            }
            // Segments come from the pool of the token's run space context. Rent receives the
            // operation, the token and the entity.
            var sch = ((ElementRunSpace)context).GetRunSpaceContext().GetProcessingSegmentPool();
            process.SetProcessingSegment(sch.Rent(op, context, process));
            // StartAt is reached through the entity after SetProcessingSegment. The trace below
            // reads the start index back the same way.
            process.NeedsDefaultCostCenter().StartAt(context);
            if (context.TraceFlag)
            {
                string msg = string.Format(ResourceStrings.StartOperationTrace(), process.HierarchicalName, op.HierarchicalName, op.GetModelContext().HierarchicalName, process.NeedsDefaultCostCenter().GetStartIndex());
                context.traceMethod(context, ExperimentPhase.Member0, msg);
            }
            PrimaryExit.NextStep(context, false);
        }
        #endregion
    }

    /// <summary>
    /// Declares the StartTasks step's properties: the task sequence, how and which object runs it,
    /// a random number stream, and what the token does while the tasks run.
    /// </summary>
    internal class StartTasksStep : TypedStep<StartTasksStep>
    {
        public StartTasksStep(ModelContext logicRepository) : base("StartTasks", logicRepository, null)
        {
            SetDescription(ResourceStrings.StartTasksStepDescription());
            var stepRefTaskSeqBehavior = new ElementReferenceProperty("TaskSequenceName", typeof(TaskSequenceElement))
            {
                DisplayName = ResourceStrings.TaskSequenceNameDisplayName(),
                Description = ResourceStrings.TaskSequenceNameDescription(),
                CategoryName = ResourceStrings.BasicLogicCategory(),
                DefaultString = string.Empty,
                RequiredValue = false,
            };

            var stepRefObjTypeBehavior = new EnumPropertyDefinition("ObjectType", typeof(Dorvetec.DorvetecEnums.StartTasksObjectType))
            {
                DisplayName = ResourceStrings.ObjectTypeDisplayName(),
                Description = ResourceStrings.ObjectTypeDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                DefaultString = Dorvetec.DorvetecEnums.StartTasksObjectType.AssociatedObject.ToString()

            };

            // RequiredPropertyInfo ties Object to ObjectType, whose default is AssociatedObject.
            var stepRefObjNameBehavior = new ElementReferenceProperty("Object")
            {
                DisplayName = ResourceStrings.ObjectDisplayName(),
                Description = ResourceStrings.ObjectDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                RequiredPropertyInfo = stepRefObjTypeBehavior,
                Priority = 2,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The default "0" selects stream zero. StartTasksInstance floors the value and reports
            // negative results.
            var rndStreamBehavior = new ExpressionPropertyDefinition("RandomNumberStream")
            {
                DisplayName = ResourceStrings.RandomNumberStreamDisplayName(),
                Description = ResourceStrings.RandomNumberStreamDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                DefaultString = "0"
            };
            // The default wait action leaves the token waiting, so StartTasksInstance advances it
            // at once only when NoWait is chosen.
            var waitActStepBehavior = new EnumPropertyDefinition("TokenWaitAction", typeof(Dorvetec.DorvetecEnums.StartTasksTokenWaitAction))
            {
                DisplayName = ResourceStrings.TokenWaitActionDisplayName(),
                Description = ResourceStrings.TokenWaitActionDescription(),
                CategoryName = ResourceStrings.AdvancedOptionsCategory(),
                DefaultString = Dorvetec.DorvetecEnums.StartTasksTokenWaitAction.WaitUntilTaskSequenceCompleted.ToString()
            };
            StepPropertyInfos.Add(stepRefTaskSeqBehavior);
            StepPropertyInfos.Add(stepRefObjTypeBehavior);
            StepPropertyInfos.Add(stepRefObjNameBehavior);
            StepPropertyInfos.Add(rndStreamBehavior);
            StepPropertyInfos.Add(waitActStepBehavior);
        }

        public override ObjectInstance CreateInstance(string instanceName)
        {
            return new StartTasksInstance(instanceName, Context);
        }
    }

    /// <summary>
    /// Runtime side of StartTasksStep. Resolves its properties against the token and starts a task
    /// sequence execution.
    /// </summary>
    internal class StartTasksInstance : DefinitionBase<StartTasksStep>
    {
        private readonly App.Elements.ObjectReferenceProperty _objectNameProperty;
        private readonly ExpressionProperty _randomSourceProperty;
        private readonly App.Elements.ObjectReferenceProperty _taskSequenceProperty;
        private readonly EnumPropertyItem _waitActionProperty;
        private readonly EnumPropertyItem _objectTypeProperty;

        public StartTasksInstance(string instanceName, ModelContext logicRepository) 
            : base(instanceName, logicRepository)
        {
            // Each property is looked up by name once, in the constructor. An as cast leaves a
            // field null when the found property has another type.
            this._taskSequenceProperty = this.propertyGroup.Find(x => x.Name == "TaskSequenceName", RuleOrigin.Default) as App.Elements.ObjectReferenceProperty;
            this._objectTypeProperty = this.propertyGroup.Find(x => x.Name == "ObjectType", RuleOrigin.Default) as EnumPropertyItem;
            this._objectNameProperty = this.propertyGroup.Find(x => x.Name == "Object", RuleOrigin.Default) as App.Elements.ObjectReferenceProperty;
            this._randomSourceProperty = this.propertyGroup.Find(x => x.Name == "RandomNumberStream", RuleOrigin.Default) as ExpressionProperty;
            this._waitActionProperty = this.propertyGroup.Find(x => x.Name == "TokenWaitAction", RuleOrigin.Default) as EnumPropertyItem;
        }

        public App.Elements.ObjectReferenceProperty GetTaskSequenceNameProperty()
        {
            return this._taskSequenceProperty;
        }

        public EnumPropertyItem GetObjectTypeProperty()
        {
            return this._objectTypeProperty;
        }

        public App.Elements.ObjectReferenceProperty GetObjectProperty()
        {
            return this._objectNameProperty;
        }

        public ExpressionProperty GetRandomNumberStreamProperty()
        {
            return this._randomSourceProperty;
        }

        public EnumPropertyItem GetTokenWaitActionProperty()
        {
            return this._waitActionProperty;
        }

        public override void Execute(TokenRunSpace context)
        {
            var process = ElementResolver.ResolveSpecificElement<TaskSequenceRunSpace>(context, this._taskSequenceProperty, false, false);
            // ObjectType decides how the Object property is read when resolving the object that
            // runs the tasks.
            var token = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(context, this._objectTypeProperty, this._objectNameProperty, false, false);
            // If either the task sequence or the object fails to resolve, the token moves on and
            // nothing is started.
            if (process == null || token == null)
            {
                PrimaryExit.NextStep(context, false);
                return;
            }

            // Floor rounds toward negative infinity. For example, 2.7 gives stream 2 and -0.2
            // gives -1, which is reported below.
            var pri = (int)(Math.Floor((double)this._randomSourceProperty.GetValue(context, context.ParentObjectRunSpace2)));
            if (pri < 0)
            {
                // The report does not return, so a negative stream number still reaches GetInfo.
                ErrorReporter.Report(context, this._randomSourceProperty, string.Format(ResourceStrings.NegativeRandomNumberStreamError(), pri.ToString()));
            }

            // The execution info is fetched from the task sequence's run space context with the
            // token, the object and the stream. BuildTaskSequence is called on it before Start.
            var info = process.GetRunSpaceContext().GetTaskSequenceExecutions().GetInfo(context, process, token, pri);
            info.BuildTaskSequence();
            // The wait action is evaluated per execution, so it can differ from token to token.
            var waitAction = (Dorvetec.DorvetecEnums.StartTasksTokenWaitAction)this._waitActionProperty.GetEnumValue(context, context.ParentObjectRunSpace2);
            info.Start(waitAction);
            // Only with NoWait does this step advance the token. For any other wait action the token
            // is left for the task execution to resume later, so calling NextStep here would
            // continue it twice.
            if (waitAction == Dorvetec.DorvetecEnums.StartTasksTokenWaitAction.NoWait)
            {
                PrimaryExit.NextStep(context, false);
            }
        }
    }

    /// <summary>
    /// Ends a token's run through its process: the token goes to the process's end step, as an
    /// open exit sends it; a resumed token steps on at once.
    /// </summary>
    internal static class DebugFlags
    {
        /// <summary>
        /// Places the token on the flow's AlternateExitStep and sets its Phase to that step's
        /// ReferenceCount. Only then, and only when resumed is true, is the token passed to
        /// StepToken.
        /// </summary>
        public static void Complete(TokenRunSpace token, bool resumed)
        {
            ProcessFlow flow = token.GetProcessFlow();
            App.Tables.StepBase end = flow.AlternateExitStep;
            token.simulationHost = end;
            token.Phase = end.ReferenceCount;
            if (resumed)
            {
                // ReleaseObjectStep passes false, so for it the token is only repositioned here.
                flow.StepToken(token, true);
            }
        }
    }
}
