/*
 * Factory that defers a branch: when its step is created, it makes a SubProcessBuilder sharing the
 * caller's ProcessContext and runs the stored initializer, which builds the branch through GoTo or
 * End. It then returns that build's result. A builder that never reached GoTo or End makes
 * creation throw.
 */
using Engine;
using App.Elements;
using System;
using App.Facility;

namespace AutoCompleteProviders
{
    internal class SubProcessStep : IStepFactory
    {
        private Action<SubProcessBuilder> subProcessInitializer;
        private ModelLoadMode mode;

        public SubProcessStep(Action<SubProcessBuilder> subProcessInit, ModelLoadMode bypassOption)
        {
            subProcessInitializer = subProcessInit;
            mode = bypassOption;
        }

        public StepCreationResult CreateAndInitStep(ProcessElement procInstance, ProcessContext procBuilder)
        {
            SubProcessBuilder subProcess = new SubProcessBuilder(procBuilder, mode);
            subProcessInitializer(subProcess);
            if (!subProcess.HasEnded())
                throw new Exception("Sub process did not end with a MergeTo()");
            return subProcess.GetResult();
        }
    }
}
