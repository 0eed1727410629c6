/*
 * Ends the processing segment of the token's associated entity, hands the segment to the
 * changeover manager, clears it from the entity, and routes the token by whether the segment ran
 * longer than its processing time.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Bindings;
    using App.Containers;
    using App.Diagnostics;
    using App.Elements;
    using App.Expressions2;
    using App.Facility;
    using App.Tokens;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    
    internal class EndOperationStepInstance : DefinitionBase<EndOperationStep>
    {
        public EndOperationStepInstance(string name, ModelContext context) : base(name, context)
        {
        }
        
        public override void Execute(TokenRunSpace token)
        {
            TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            ProcessingSegment segment = entity.NeedsDefaultCostCenter();
            // A missing segment is reported, and the method returns with no exit taken.
            if (segment == null)
            {
                ErrorReporter.Report(token, string.Format(ResourceStrings.kp(), entity.HierarchicalName));
                return;
            }
            // An unfinished last item is reported but does not stop the step; GetItem is called
            // with the count itself, so with three items it is item 3 that is checked.
            if ((segment.GetItemCount() > 0) && !segment.GetItem(segment.GetItemCount()).IsFinished())
            {
                ErrorReporter.Report(token, string.Format(ResourceStrings.kP(), entity.HierarchicalName, segment.GetOwner().HierarchicalName));
            }
            // Only strictly greater counts as overrun: accumulated 12 against processing 10 takes
            // the alternate exit, while 10 against 10 takes the primary exit.
            bool overrun = segment.GetAccumulatedTime() > segment.GetProcessingTime();
            if (token.TraceFlag)
            {
                string unitLabel = ((ElementRunSpace)token).GetRunSpaceContext().GetUnitLabel(UnitType.Time);
                string message;
                if (overrun)
                {
                    string format = ResourceStrings.aRX();
                    message = string.Format(format, entity.HierarchicalName, segment.GetOwner().HierarchicalName, ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(segment.GetAccumulatedTime(), UnitType.Time), ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(segment.GetProcessingTime(), UnitType.Time), unitLabel);
                }
                else
                {
                    string format = ResourceStrings.aRx();
                    message = string.Format(format, entity.HierarchicalName, segment.GetOwner().HierarchicalName, ((ElementRunSpace)token).GetRunSpaceContext().ConvertUnits(segment.GetAccumulatedTime(), UnitType.Time), unitLabel);
                }
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            // The trace values are read before Stop; after Stop the segment goes to
            // GetChangeoverManager().A, and the entity's segment is then set to null.
            segment.Stop();
            ((ElementRunSpace)token).GetRunSpaceContext().GetChangeoverManager().A(segment);
            entity.SetProcessingSegment(null);
            if (overrun)
            {
                AlternateExit.A(token, false);
                return;
            }
            PrimaryExit.A(token, false);
        }
    }
}
