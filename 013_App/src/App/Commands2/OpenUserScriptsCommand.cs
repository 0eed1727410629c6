using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that opens the user scripts
    /// </summary>
    class OpenUserScriptsCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OpenUserScriptsCommand() : base(DorvetecCommand.OpenUserScripts)
        {
        }

        /// <summary>
        /// The command executive UpdateHandler for updating the object's menu.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    // The enabled state is only updated while the command is available, so an
                    // unavailable command keeps its earlier state.
                    if (context.IsAvailable())
                    {
                        // An active run is required to open user scripts.
                        context.SetEnabled(context.GetCommandManager().GetController().ActiveRun != null);
                    }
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
                return context =>
                {
                    // Nothing happens when there is no model view container.
                    context.GetCommandManager().GetController().GetModelViewContainer()?.UserScripts.OpenInEditor();
                };
            }
        }

        /// <summary>
        /// The command short description.
        /// </summary>
        public override string ShortDescription => LongDescription;

        /// <summary>
        /// The command long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.OpenCodeDirectoryLongDescription();
    }
}
