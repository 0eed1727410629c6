/*
 * Closes the current activity of the token's associated entity on its processing segment, then
 * picks the exit from the segment index left afterwards.
 */
namespace StepDefinitions
{
    using StepDefinitions;
    using AddInContexts;
    using AgentStatistics;
    using App.Bindings;
    using App.Containers;
    using App.Diagnostics;
    using App.Expressions2;
    using App.Facility;
    using App.Tokens;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    
    internal class EndActivityStepInstance : DefinitionBase<EndActivityStep>
    {
        public EndActivityStepInstance(string name, ModelContext context) : base(name, context)
        {
        }
        
        public override void Execute(TokenRunSpace token)
        {
            TravelingEntity entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            ProcessingSegment segment = entity.NeedsDefaultCostCenter();
            // A missing segment or a current index of 0 is reported, and the method returns
            // without taking any exit.
            if ((segment == null) || (segment.GetCurrentIndex() == 0))
            {
                ErrorReporter.Report(token, string.Format(ResourceStrings.ko(), entity.HierarchicalName));
                return;
            }
            if (token.TraceFlag)
            {
                ItemProcessor processor = segment.GetItem(segment.GetCurrentIndex());
                string message;
                // Batch details such as batch 2 of 3 are traced only when the batch count is above
                // 1; a single batch gives the shorter message.
                if (processor.GetBatchCount() > 1)
                {
                    string format = ResourceStrings.aRW();
                    message = string.Format(format, entity.HierarchicalName, processor.GetBatchIndex(), processor.GetBatchCount(), processor.GetActivity().HierarchicalName);
                }
                else
                {
                    message = string.Format(ResourceStrings.aRw(), entity.HierarchicalName, processor.GetActivity().HierarchicalName);
                }
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }
            segment.Finish();
            // After Finish, a non-zero index takes the alternate exit and 0 takes the primary
            // exit; the index is read again because it was non-zero before Finish.
            if (segment.GetCurrentIndex() != 0)
            {
                AlternateExit.A(token, false);
                return;
            }
            PrimaryExit.A(token, false);
        }
    }
}
