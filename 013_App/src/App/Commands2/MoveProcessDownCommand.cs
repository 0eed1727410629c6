using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    /// <summary>
    /// This class implements a command that moves the selected process down in a process watch chain
    /// </summary>
    class MoveProcessDownCommand : CommandBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MoveProcessDownCommand() : base(DorvetecCommand.MoveProcessDown)
        {
        }

        /// <summary>
        /// The command long description.
        /// </summary>
        public override string LongDescription => LocalizedStrings.MoveProcessDownLongDescription();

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
                    // Enabled only when a watch chain exists and allows moving down.
                    context.SetEnabled(model?.GetWatchChain()?.CanMoveDown() == true);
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
                    if (model?.GetWatchChain().CanMoveDown() != true) { return; }
                    model.GetWatchChain().MoveDown();
                };
            }
        }
    }
}
