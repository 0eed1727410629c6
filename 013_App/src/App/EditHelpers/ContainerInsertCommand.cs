/*
 * Removes a constraint from an experiment as an undoable step. Do keeps the position that
 * RemoveConstraint returns and passes it to SelectScenarioByIndex. Undo reinserts the constraint
 * at that position and hands it to controller.A with the experiment's facility model as
 * property-grid context.
 */
using AddInRegistry;
using App.Experimentation;
using App.Model;
using App.Support2;
using Commands;
using PropertyGrid;

namespace App.EditHelpers
{
    internal class ContainerInsertCommand : IUndoableAction
    {
        private ProjectController controller;
        private Experiment2 experiment;
        private ExperimentConstraint constraint;
        private int index;

        public ContainerInsertCommand(ProjectController controller, Experiment2 experiment, ExperimentConstraint constraint)
        {
            this.controller = controller;
            this.experiment = experiment;
            this.constraint = constraint;
        }

        public void Do()
        {
            // Overwritten on every Do, so Undo reinserts at the position of the most recent
            // removal.
            index = experiment.RemoveConstraint(constraint);
            controller.SelectScenarioByIndex(experiment, index);
        }

        public void Undo()
        {
            experiment.InsertConstraint(constraint, index);
            controller.A((IGridObject)constraint, (PropertyGridContext)experiment.ModelDocument().GetFacilityModel(), null);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveExperimentConstraint(), (object)constraint.Name, (object)experiment.Name);
        }
    }
}
