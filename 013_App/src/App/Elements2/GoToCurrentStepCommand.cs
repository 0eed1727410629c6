using AddInRegistry;
using App.Commands2;
using App.Support2;

namespace App.Elements2
{
    /// <summary>
    /// This class implements a command that selects the process watch item associated with the current step
    /// </summary>
    class GoToCurrentStepCommand : StepNavigationCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoToCurrentStepCommand() : base(Dorvetec.Subdermal.DorvetecCommand.GoToCurrentStep)
        {
        }

        /// <summary>
        /// The command long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.GoToCurrentStep_LongDescription();

        /// <summary>
        /// Overrides to supply the step id to use.
        /// </summary>
        /// <param name="run">The active model.</param>
        /// <returns>The proper step id,</returns>
        protected override int StepId(ExperimentRunner run)
        {
            // The step the active model is currently on.
            return run.ActiveModel.GetStepId();
        }
    }
}
