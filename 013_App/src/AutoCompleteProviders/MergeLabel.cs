/*
 * Marker factory holding a label name; BuildSteps skips it and registers the next created step's
 * input port as the merge target under that name.
 */
using Engine;
using App.Facility;

namespace AutoCompleteProviders
{
    internal class MergeLabel : IStepFactory
    {
        private string label;

        public MergeLabel(string mergeOrJumpLabel)
        {
            label = mergeOrJumpLabel;
        }

        public string GetLabelName() => label;

        public StepCreationResult CreateAndInitStep(ProcessElement procInstance, ProcessContext procBuilder) => new StepCreationResult();
    }
}
