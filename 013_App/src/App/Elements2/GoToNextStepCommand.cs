using AddInRegistry;
using App.Commands2;
using App.Support2;
using Commands;

namespace App.Elements2
{
    /// <summary>
    /// This class implements a command that selects the process watch item associated with the next step
    /// </summary>
    class GoToNextStepCommand : StepNavigationCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoToNextStepCommand() : base(Dorvetec.Subdermal.DorvetecCommand.GoToNextStep)
        {
        }

        /// <summary>
        /// The command long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.GoToNextStep_LongDescription();

        /// <summary>
        /// Overrides to supply the step id to use.
        /// </summary>
        /// <param name="run">The active model.</param>
        /// <returns>The proper step id,</returns>
        protected override int StepId(ExperimentRunner run)
        {
            // The step the active model will run next.
            return run.ActiveModel.GetNextStepId();
        }

        /// <summary>
        /// The command executive UpdateHandler for updating the menu.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    // This command is always hidden and disabled, overriding the step-navigation
                    // rule in the base class.
                    context.SetAvailable(false);
                    context.SetVisible(false);
                    context.SetEnabled(false);
                };
            } 
        }
    }
}
