/*
 * Enables its command while a hierarchy view is active, and on execution calls t() on that view.
 * Each handler reads the view again, so a view that closes between update and execute leads to no
 * call rather than a call on the old view.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class CreateExportScriptCommand : CommandBase
    {
        public CreateExportScriptCommand()
            : base(DorvetecCommand.CreateExportScript)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler => CanCreateExportScript;

        public override CommandItem.ExecuteHandler ExecuteHandler => CreateExportScript;

        public override string LongDescription => LocalizedStrings.CreateExportScriptLongDescription();

        public override string ShortDescription => LocalizedStrings.CreateExportScriptShortDescription();

        private void CanCreateExportScript(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetEnabled(projectController.ActiveHierarchyView() != null);
        }

        private void CreateExportScript(CommandItem command)
        {
            // The execute handler acts only when the invoking item carries the CreateExportScript
            // id.
            if (command.GetCommand() == DorvetecCommand.CreateExportScript)
            {
                command.GetCommandManager().GetContext().ActiveHierarchyView()?.t();
            }
        }
    }
}
