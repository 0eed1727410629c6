/*
 * Shows line drawing commands unless the external info of the active model view gives a
 * LinkElement from X(). A missing view or missing info makes the type test false, so the commands
 * stay visible.
 */
using App.Containers;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;
using App.Links;

namespace App.Commands2
{
    internal class ExternalViewLineDrawingCommandsShownCommand : CommandBase
    {
        public ExternalViewLineDrawingCommandsShownCommand()
            : base(DorvetecCommand.ExternalViewLineDrawingCommandsShown)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => ShowExternalViewLineDrawing;

        private void ShowExternalViewLineDrawing(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetVisible(!((object)projectController.ActiveModelView()?.GetExternalInfo()?.X() is LinkElement));
        }
    }
}
