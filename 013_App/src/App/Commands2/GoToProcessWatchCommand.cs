using AddInRegistry;
using App.Facility;
using App.Support2;
using App.Tables;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that goes to the process watch of the active process
    /// </summary>
    class GoToProcessWatchCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoToProcessWatchCommand() : base(DorvetecCommand.GoToProcessWatch)
        {
        }

        /// <summary>
        /// The command long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.GoToProcessWatch_LongDescription();

        /// <summary>
        /// The command executive UpdateHandler for updating the object's menu.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    var prj = context.GetCommandManager().GetController();
                    // Enabled only in watch mode with an active process item and an active
                    // activity; visibility follows the enabled state so the item disappears when
                    // it cannot run.
                    context.SetEnabled(prj.GetWatchChain() != null && prj.GetWatchChain().ActiveItem.GetProcess() != null && prj.IsWatchModeActive() &&
                        prj.GetActiveActivity() != null);

                    context.SetVisible(context.IsEnabled());
                };
            } 
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return context =>
                {
                    ProjectController controller = context.GetCommandManager().GetController();
                    // The same checks are repeated at run time because the state may have changed
                    // since the menu was updated; the activity check is not repeated here.
                    if (controller.GetWatchChain() != null && controller.GetWatchChain().ActiveItem.GetProcess() != null && controller.IsWatchModeActive())
                    {
                        ProcessElement process = controller.GetWatchChain().ActiveItem.GetProcess();
                        if (process != null)
                        {
                            controller.GetViewSettings.SelectProcess(process);
                            // The watch view is brought forward only when a host window and static
                            // view container exist and the engine is set to show the model on
                            // watch.
                            if (controller.GetHostWindow() != null && controller.GetHostWindow().StaticViewContainer != null && controller.GetEngine().ShowModelOnWatch())
                            {
                                controller.GetHostWindow().StaticViewContainer.ActivateWatchView(true);
                            }
                        }
                    }
                };
            }
        }
    }

    /// <summary>
    /// This is an abstract base class for the command that goes to the current and next step in a process watch chain.
    /// </summary>
    abstract class StepNavigationCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sc">The command to create.</param>
        public StepNavigationCommand(DorvetecCommand sc) : base(sc)
        {
        }

        /// <summary>
        /// The command executive UpdateHandler for updating the object's menu.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            // Enabled only when there is an active model with watch items that can continue.
            get
            {
                return context =>
                {
                    ExperimentRunner run = context.GetCommandManager().GetController().GetActiveModel();
                    context.SetEnabled(run != null && run.HasWatchItems() && run.CanContinue());
                };
            } 
        }

        /// <summary>
        /// The command executive.
        /// </summary>
        public override CommandItem.ExecuteHandler ExecuteHandler
        {
            get
            {
                return delegate (CommandItem context)
                {
                    ExperimentRunner run = context.GetCommandManager().GetController().GetActiveModel();

                    if (run != null && run.HasWatchItems() && run.CanContinue())
                    {
                       // The step id is read once; the search walks each child model, its
                       // processes and their steps, and stops at the first step with that id.
                       int stepId = StepId(run);
                       foreach (ExperimentRunner model in run.Model.Children)
                       {
                           foreach (ProcessElement proc in model.GetFacility().Experiments2)
                           {
                               foreach (StepBase step in proc.Steps())
                               {
                                   if (step.InstanceId == stepId)
                                   {
                                       context.GetCommandManager().GetController().ActivateViewElement(model, step, null);
                                       return;
                                   }
                               }
                           }
                       }
                       // Reached only when no step matched, so the user is told instead of nothing
                       // happening.
                       context.GetCommandManager().GetController().GetHostWindow().NotifyInformation(LocalizedStrings.GoToStep_CouldNotFindStep(), false);
                    }
                };
            }
        }

        /// <summary>
        /// Abstract method to return the step id to use.
        /// </summary>
        /// <param name="run">The active model.</param>
        /// <returns>A step id.</returns>
        protected abstract int StepId(ExperimentRunner run);
    }
}
