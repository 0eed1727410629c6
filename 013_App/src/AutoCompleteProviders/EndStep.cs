/*
 * Step factory whose creation result holds only the input port of the process element's EndStep(),
 * with no scope.
 */
using App.Facility;
using Engine;

namespace AutoCompleteProviders
{
    internal class EndStep : IStepFactory
    {
        public StepCreationResult CreateAndInitStep(ProcessElement procInstance, ProcessContext procBuilder)
        {
            return new StepCreationResult { CreatedStep = procInstance.EndStep().InputPort };
        }
    }
}
