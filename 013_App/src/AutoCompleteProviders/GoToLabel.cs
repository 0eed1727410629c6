/*
 * Marker factory that only carries a label name; BuildSteps reads that name as a jump target and
 * never creates a step from it.
 */
using Engine;
using App.Facility;

namespace AutoCompleteProviders
{
    internal class GoToLabel : Engine.IStepFactory
    {
        private string label;

        public GoToLabel(string label)
        {
            this.label = label;
        }

        public string GetLabelName() => label;

        public StepCreationResult CreateAndInitStep(ProcessElement procInstance, ProcessContext procBuilder) => new StepCreationResult();
    }
}
