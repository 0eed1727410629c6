/*
 * Gates a file-store command on both an active hierarchy view and the engine's BL() flag. On
 * execution, it passes the item's current value to the view's ImportTableDefinition, but only when
 * that value is an IFileConnector and BL() still holds.
 */
using App.Support2;
using Commands;
using Constraints;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class CreateFileStoreCommand : CommandBase
    {
        public CreateFileStoreCommand()
            : base(DorvetecCommand.CreateFileStore)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => CanCreateFileStore;

        public override CommandItem.ExecuteHandler ExecuteHandler => CreateFileStore;

        private void CanCreateFileStore(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetEnabled(projectController.ActiveHierarchyView() != null && projectController.GetEngine().BL());
            // Availability depends on BL() alone, so a missing view leaves the command available
            // but disabled.
            command.SetAvailable(projectController.GetEngine().BL());
        }

        private void CreateFileStore(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // A current value of any other type, or null, yields null here, and execution then
            // does nothing.
            IFileConnector connector = command.GetCurrentValue() as IFileConnector;
            if (connector != null && projectController.GetEngine().BL())
            {
                projectController.ActiveHierarchyView()?.ImportTableDefinition(connector);
            }
        }
    }
}
