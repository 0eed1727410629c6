/*
 * Removes an export script from the model as an undoable step, together with its backing script
 * file. The list position is recorded at construction. The file content returned on removal is
 * kept so that Undo can write it back.
 */
using App.Experimentation;
using App.Facility;
using App.Support2;
using Commands;

namespace App.EditHelpers
{
    internal class ScriptRemoveCommand : IUndoableAction
    {
        private readonly ExportScript script;
        private readonly FacilityModel model;
        private readonly int index;
        private string savedContent;

        public ScriptRemoveCommand(ExportScript script, FacilityModel model)
        {
            this.script = script;
            this.model = model;
            index = this.model.GetExportScripts().IndexOf(this.script);
        }

        public void Do()
        {
            model.GetExportScripts().Remove(script);
            savedContent = script.RemoveBackingScriptFile();
        }

        public void Undo()
        {
            model.GetExportScripts().Insert(index, script);
            // When no content was saved, the script's InitialContent is written instead.
            script.SetBackingScriptFileContent(savedContent ?? script.InitialContent);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveExportScript(), (object)script.Name);
        }
    }
}
