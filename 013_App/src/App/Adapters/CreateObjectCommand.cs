/*
 * An undoable action that adds a response to an experiment. The first Do creates the response.
 * Undo removes it, remembers the index it held and selects a scenario at that index. Each redo
 * reinserts the same response object at that index. After Do, the controller receives the response
 * and the model document's facility model.
 */
using System;
using AddInRegistry;
using App.Experimentation;
using App.Support2;
using Commands;

namespace App.Adapters
{
    internal class CreateObjectCommand : IUndoableAction
    {
        private ProjectController controller;

        private Experiment2 experiment;

        private ExperimentResponse response;

        private Int32 responseIndex;

        public CreateObjectCommand(ProjectController controller, Experiment2 experiment)
        {
            this.controller = controller;
            this.experiment = experiment;
        }

        /// <summary>
        /// Add the response to the experiment.
        /// </summary>
        public void Do()
        {
            if (response == null)
            {
                // Only the first Do creates a response; later runs reuse this object, so its
                // identity holds across undo and redo.
                response = experiment.AddResponse();
            }
            else
            {
                experiment.InsertResponse(response, responseIndex);
            }
            controller.A(response, experiment.ModelDocument().GetFacilityModel());
        }

        /// <summary>
        /// Remove the response from the experiment.
        /// </summary>
        public void Undo()
        {
            responseIndex = experiment.RemoveResponse(response);
            controller.SelectExperimentScenario(experiment, responseIndex);
        }

        public override String ToString()
        {
            // Response is null until Do has run once, so this text needs Do first.
            return String.Format(LocalizedStrings.AddExperimentResponse(), response.Name, experiment.Name);
        }
    }
}
