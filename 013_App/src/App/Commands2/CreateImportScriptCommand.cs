/*
 * Enables its command while a hierarchy view is active. When executed for the CreateImportScript
 * id, it calls T() on that view; the view is fetched again at execution time and skipped if null.
 */
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class CreateImportScriptCommand : CommandBase
    {
        public CreateImportScriptCommand()
            : base(DorvetecCommand.CreateImportScript)
        {
        }
    
        public override CommandItem.UpdateHandler UpdateHandler => CanCreateImportScript;
    
        public override CommandItem.ExecuteHandler ExecuteHandler => CreateImportScript;
    
        public override string LongDescription => LocalizedStrings.CreateImportScriptLongDescription();
    
        public override string ShortDescription => LocalizedStrings.CreateImportScriptShortDescription();
    
        private void CanCreateImportScript(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetEnabled(projectController.ActiveHierarchyView() != null);
        }
    
        private void CreateImportScript(CommandItem command)
        {
            // The id is checked on the invoking item, so execution is a no-op for any item not
            // carrying CreateImportScript.
            if (command.GetCommand() == DorvetecCommand.CreateImportScript)
            {
                command.GetCommandManager().GetContext().ActiveHierarchyView()?.T();
            }
        }
    }
}
