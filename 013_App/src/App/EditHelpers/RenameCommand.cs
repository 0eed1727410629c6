/*
 * Wraps two experiment-runner calls as an undoable step: Do passes the stored value to TrySave,
 * and Undo calls GetNextFileName. The description uses the ProtectModel text with the runner's
 * name.
 */
using AddInRegistry;
using App.Support2;
using Commands;

namespace App.EditHelpers
{
    internal class RenameCommand : IUndoableAction
    {
        private ExperimentRunner runner;
        private string value;
        internal RenameCommand(ExperimentRunner runner, string value)
        {
            this.runner = runner;
            this.value = value;
        }

        public void Do()
        {
            runner.TrySave(value);
        }

        public void Undo()
        {
            runner.GetNextFileName();
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.ProtectModel(), (object)runner.Name);
        }
    }
}
