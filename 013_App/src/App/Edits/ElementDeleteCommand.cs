/*
 * Clears a neural network model's training samples as an undoable step and refreshes its
 * property-grid entry after each direction.
 */
using App.Collections;
using App.FunctionBases;
using App.Model;
using App.Support2;
using Commands;
using PropertyGrid;

namespace App.Edits
{
    internal class ElementDeleteCommand : IUndoableAction
    {
        private readonly ProjectController controller;
        private readonly NeuralNetworkModel model;
        private SampleRecord[] samples;

        public ElementDeleteCommand(ProjectController controller, NeuralNetworkModel model)
        {
            this.controller = controller;
            this.model = model;
        }

        public override string ToString()
        {
            return string.Format(LocalizedStrings.ClearNeuralNetworkModelTrainingData(), (object)model.Name);
        }

        public void Do()
        {
            // The samples from BD are taken again on every Do, before clearing, and Undo passes
            // that array to A.
            samples = model.BD();
            model.ClearSamples();
            // The model is handed to controller.A, with its HWs as context, to refresh the grid.
            controller.A((IGridObject)model, (PropertyGridContext)model.HWs, null);
        }

        public void Undo()
        {
            model.A(samples);
            controller.A((IGridObject)model, (PropertyGridContext)model.HWs, null);
        }
    }
}
