using App.Experimentation;
using App.Facility;
using App.Support2;
using Commands;

namespace App.EditHelpers
{
    /// <summary>
    /// Undoable removal of an import script. It also refreshes the model when IsNetworkAccessEnabled reports that this
    /// is needed.
    /// </summary>
    internal class ScriptRemoveAndRefreshCommand : IUndoableAction
    {
        private readonly ImportScriptItem script;
        private readonly FacilityModel model;
        private readonly int index;
        private string savedContent;

        public ScriptRemoveAndRefreshCommand(ImportScriptItem script, FacilityModel model)
        {
            this.script = script;
            this.model = model;
            // The position is captured at construction, so the command must be built while the
            // script is still listed.
            index = this.model.GetImportScripts().IndexOf(this.script);
        }

        public void Do()
        {
            model.GetImportScripts().Remove(script);
            // The returned file content is kept so that undo can recreate the backing file.
            savedContent = script.RemoveBackingScriptFile();
            // Ex runs only when IsNetworkAccessEnabled is true after the removal.
            if (model.IsNetworkAccessEnabled())
                model.EditScriptsHash();
        }

        public void Undo()
        {
            model.GetImportScripts().Insert(index, script);
            // If no content was saved, the file falls back to the script's InitialContent.
            script.SetBackingScriptFileContent(savedContent ?? script.InitialContent);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveImportScript(), (object)script.Name);
        }
    }
}
