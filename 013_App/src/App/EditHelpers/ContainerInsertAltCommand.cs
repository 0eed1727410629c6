/*
 * Removes a response from an experiment as an undoable step. Do keeps the position that
 * RemoveResponse returns and hands it to SelectExperimentScenario. Undo reinserts the response at
 * that position and passes it to controller.A with the experiment's facility model as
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
    internal class ContainerInsertAltCommand : IUndoableAction
    {
        private ProjectController controller;
        private Experiment2 experiment;
        private ExperimentResponse response;
        private int index;

        public ContainerInsertAltCommand(ProjectController controller, Experiment2 experiment, ExperimentResponse response)
        {
            this.controller = controller;
            this.experiment = experiment;
            this.response = response;
        }

        public void Do()
        {
            // Stored on each Do, so a redo uses the position from the latest removal.
            index = experiment.RemoveResponse(response);
            controller.SelectExperimentScenario(experiment, index);
        }

        public void Undo()
        {
            experiment.InsertResponse(response, index);
            controller.A((IGridObject)response, (PropertyGridContext)experiment.ModelDocument().GetFacilityModel(), null);
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.RemoveExperimentResponse(), (object)response.Name, (object)experiment.Name);
        }
    }
}
