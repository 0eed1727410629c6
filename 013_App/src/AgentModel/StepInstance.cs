/*
 * Runs an add-in step during token execution. The instance builds its IStep lazily from the add-in
 * definition held by its StepDefinition, reading from its own property group. It then delegates
 * each execution to that step and times the call with the run space's performance monitor when one
 * exists.
 */
using App.Elements;
using App.Tokens;
using Resources;
using GalteZa;
using GalteZa.Extensions;
using Targets;

namespace AgentModel
{
    internal class StepInstance : ScriptedStepBase
    {
        // Fields

        private IStep step;

        // Constructors

        public StepInstance(StepDefinition definition, string name) : base(definition, name)
        {
            this.EnsureStep();
        }

        // Instance methods

        private void EnsureStep()
        {
            // Creation is retried on each GetStep while the step is still null. A definition with
            // no add-in definition simply leaves the step null.
            if (this.step == null && this.definition != null && ((StepDefinition)this.definition).GetStepDefinition() != null)
            {
                // The step reads its settings through this instance's property group, so values
                // edited on the instance reach the add-in code.
                this.step = ((StepDefinition)this.definition).GetStepDefinition().CreateStep((IPropertyReaders)this.propertyGroup);
            }
        }

        private IStep GetStep()
        {
            EnsureStep();
            return this.step;
        }

        protected override ExitType DoExecute(TokenRunSpace executionRuntime, StepRunner context)
        {
            if (this.GetStep() == null)
            {
                // With no step to run, the token leaves by the first exit instead of failing.
                return ExitType.FirstExit;
            }
            // The monitor lookup uses ?. so that with no monitor the scope is null and no timing
            // is recorded.
            PerformanceMonitor.ProfilerScope? userCodeEndTrace = ((ElementRunSpace)executionRuntime).GetRunSpaceContext().GetPerformanceMonitor()?.BeginScope("[User Code (IStep.Execute)]", this);
            try
            {
                return this.GetStep().Execute(context);
            }
            finally
            {
                // Disposing in finally closes the profiler scope even when the add-in's Execute
                // throws.
                if (userCodeEndTrace.HasValue)
                {
                    userCodeEndTrace.Value.Dispose();
                }
            }
        }

        protected override string TypeName => (this.definition as StepDefinition).GetStepDefinition().UniqueID.ToString();

        protected override string ReadableTypeName => (this.definition as StepDefinition).GetStepDefinition().Name;
    }
}
