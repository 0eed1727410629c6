using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that moves the selected process up in a process watch chain
    /// </summary>
    class MoveProcessUpCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MoveProcessUpCommand() : base(DorvetecCommand.MoveProcessUp)
        {
        }

        /// <summary>
        /// The command long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.MoveProcessUpLongDescription();

        /// <summary>
        /// The command executive UpdateHandler for updating the object's menu.
        /// </summary>
        public override CommandItem.UpdateHandler UpdateHandler
        { 
            get
            {
                return context =>
                {
                    var model = context.GetCommandManager().GetController();
                    // Enabled only when a watch chain exists and allows moving up.
                    context.SetEnabled(model?.GetWatchChain()?.CanMoveUp() == true);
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
                    var model = context.GetCommandManager().GetController();
                    // Rechecked at run time since the chain may have changed after the menu was
                    // updated.
                    if (model?.GetWatchChain().CanMoveUp() != true) { return; }
                    model.GetWatchChain().MoveUp();
                };
            }
        }
    }
}
