/*
 * Creates an export script in the model as an undoable step. The first Do creates it through
 * CreateExportScript, replacing the constructor's script. Later Do calls reinsert it at the
 * position Undo recorded, and each Do resets its content.
 */
using App.Experimentation;
using App.Facility;
using App.Support2;
using Commands;

namespace App.Edits
{
    internal class ScriptFileAddCommand : IUndoableAction
    {
        private readonly FacilityModel model;
        private ExportScript script;
        private int? removedIndex;

        public ScriptFileAddCommand(FacilityModel model, ExportScript script)
        {
            this.model = model;
            this.script = script;
        }

        public void Do()
        {
            if (removedIndex.HasValue && script != null)
            {
                model.GetExportScripts().Insert(removedIndex.Value, script);
            }
            else
            {
                script = model.GetExportScripts().CreateExportScript();
            }
            script.ResetScriptContent();
        }

        public void Undo()
        {
            if (script != null)
            {
                // The backing file is removed before the position is read and the script leaves
                // the list.
                script.RemoveBackingScriptFile();
                removedIndex = model.GetExportScripts().IndexOf(script);
                model.GetExportScripts().Remove(script);
            }
        }

        public override string ToString()
        {
            string text = script?.Name ?? "[Undefined]";
            return string.Format(LocalizedStrings.CreateExportScript(), text);
        }
    }
}
