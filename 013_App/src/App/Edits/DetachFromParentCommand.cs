/*
 * Removes an experiment from its model document as an undoable step. Undo restores it from the
 * kept removal record and selects the restored experiment.
 */
using AddInRegistry;
using App.Experimentation;
using App.Support2;
using Commands;

namespace App.Edits
{
    internal class DetachFromParentCommand : IUndoableAction
    {
        private ProjectController controller;
        private Experiment2 experiment;
        private ExperimentRunner.ExperimentRemoval removal;

        public DetachFromParentCommand(ProjectController controller, Experiment2 experiment)
        {
            this.controller = controller;
            this.experiment = experiment;
        }

        public void Do()
        {
            removal = experiment.ModelDocument().RemoveExperiment(experiment);
            // The cast to object makes this a reference comparison. The active experiment is
            // cleared only when it is the one being removed.
            if ((object)controller.GetActiveExperiment() == experiment)
                controller.SetActiveExperiment(null);
        }

        public void Undo()
        {
            controller.SelectExperiment(experiment.ModelDocument().RestoreExperiment(removal));
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveExperiment(), (object)experiment.Name);
        }
    }
}
