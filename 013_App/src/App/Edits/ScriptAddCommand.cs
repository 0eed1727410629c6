/*
 * Creates an import script in the model as an undoable step. The first Do creates a new script,
 * later Do calls reinsert that script at the position Undo recorded, and every Do resets its
 * content. Undo removes the backing file and then removes the script from the list.
 */
using App.Experimentation;
using App.Facility;
using App.Support2;
using Commands;

namespace App.Edits
{
    internal class ScriptAddCommand : IUndoableAction
    {
        private readonly FacilityModel model;
        private ImportScriptItem script;
        private int? removedIndex;

        public ScriptAddCommand(FacilityModel model, ImportScriptItem script)
        {
            this.model = model;
            this.script = script;
        }

        public void Do()
        {
            // removedIndex is null on the first Do, so the script given to the constructor is
            // replaced by the one that CreateImportScript returns.
            if (removedIndex.HasValue && script != null)
            {
                model.GetImportScripts().Insert(removedIndex.Value, script);
            }
            else
            {
                script = model.GetImportScripts().CreateImportScript();
            }
            script.ResetScriptContent();
        }

        public void Undo()
        {
            if (script != null)
            {
                script.RemoveBackingScriptFile();
                removedIndex = model.GetImportScripts().IndexOf(script);
                model.GetImportScripts().Remove(script);
                // After removal the model is refreshed through Ex, but only when IsNetworkAccessEnabled is true.
                if (model.IsNetworkAccessEnabled())
                {
                    model.EditScriptsHash();
                }
            }
        }

        public override string ToString()
        {
            // Before the first Do, the name comes from the constructor's script, and "[Undefined]"
            // is used when that script is null.
            string text = script?.Name ?? "[Undefined]";
            return string.Format(LocalizedStrings.CreateImportScript(), text);
        }
    }
}
