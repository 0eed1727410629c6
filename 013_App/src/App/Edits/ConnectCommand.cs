/*
 * Duplicates an experiment as an undoable step. The first Do builds the copy from the source. Undo
 * removes the copy and keeps the removal record, and each later Do restores that same copy from
 * the record instead of copying again.
 */
using AddInRegistry;
using App.Experimentation;
using App.ListViews;
using App.Support2;
using Commands;

namespace App.Edits
{
    internal class ConnectCommand : IUndoableAction
    {
        private Experiment2 source;
        private Experiment2 copy;
        private ExperimentRunner.ExperimentRemoval removal;
        private AddInDataSource.XmlWriteContext writeContext;
        private ProjectController controller;

        public ConnectCommand(Experiment2 source, ProjectController controller, AddInDataSource.XmlWriteContext writeContext)
        {
            this.source = source;
            this.controller = controller;
            this.writeContext = writeContext;
        }

        public void Do()
        {
            if (copy == null)
            {
                using (ViewStateRestorer restorer = new ViewStateRestorer(controller, null))
                {
                    // The restorer's LoadExperimentViewInfo serves as the reader callback during
                    // the copy, and a restore is requested only when a copy was produced.
                    copy = source.CopyExperiment(writeContext, new AddInDataSource.CustomReaderHandler(restorer.LoadExperimentViewInfo));
                    if (copy != null)
                        restorer.RequestRestore();
                }
            }
            else
            {
                copy.ModelDocument().RestoreExperiment(removal);
            }
        }

        public void Undo()
        {
            // The record is overwritten on every Undo and read by the next Do.
            removal = copy.ModelDocument().RemoveExperiment(copy);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.DuplicateExperiment(), source.Name, (object)source.GetModelName());
        }
    }
}
