/*
 * Groups the menu commands for neural network training data: saving it to CSV, the model selection
 * submenu and its per-model toggle, and a command that only tracks whether a selection set exists.
 * ModelsForTrainingDataMenuItemsCommand builds one checkable entry per model of the active run's
 * facility, and each entry carries the model as its value along with the clicked command id.
 * ToggleModelsForTrainingDataMenuCommand receives that model back and flips its selected flag.
 * Each command's enabled state is read from the controller at update time.
 */
using System.Collections.Generic;
using App.Commands;
using App.FunctionBases;
using App.Support2;
using Commands;
using DorvetecCommand = Dorvetec.Subdermal.DorvetecCommand;
using NeuralNetworkModelType = Dorvetec.Subdermal.Commands.NeuralNetworkModelType;

namespace App.Commands2
{
    internal class SaveTrainingDataCommand : CommandBase
    {
        public SaveTrainingDataCommand() : base(DorvetecCommand.SaveNeuralNetworkModelTrainingDataToCSV) { }

        public override string LongDescription => LocalizedStrings.SaveNeuralNetworkModelTrainingDataToCsvLongDescription;

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            // Works on the active editor; the command is enabled only when
            // IsNeuralNetworkModelAvailable reports a model of any type for the given flags.
            ctx.GetCommandManager().GetController().ActiveEditor2().SaveTrainingDataToCsv();
        };

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            ctx.SetEnabled(ctx.GetCommandManager().GetController().IsNeuralNetworkModelAvailable(NeuralNetworkModelType.Any, true, false));
        };
    }

    internal class ScriptedStepCommandsShownCommand : CommandBase
    {
        public ScriptedStepCommandsShownCommand() : base(DorvetecCommand.ScriptedStepCommandsShown) { }

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();
            // This class defines only the enabled state, which is true whenever a selection set is
            // active.
            ctx.SetEnabled(controller.ActiveSelectionSet != null);
        };
    }

    internal class SelectModelsForTrainingDataCommand : CommandBase
    {
        public SelectModelsForTrainingDataCommand() : base(DorvetecCommand.SelectNeuralNetworkModelsForGenerateTrainingData) { }

        public override string LongDescription => LocalizedStrings.SelectNeuralNetworkModelsForGenerateTrainingDataLongDescription();

        public override CommandItem.UpdateHandler UpdateHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();
            ctx.SetEnabled(controller.HasModelTrainingData());
        };
    }

    internal class ModelsForTrainingDataMenuItemsCommand : CommandBase
    {
        public ModelsForTrainingDataMenuItemsCommand() : base(DorvetecCommand.SelectNeuralNetworkModelsForGenerateTrainingDataMenuItems) { }

        public override CommandItem.ValueHandler HarvestValuesHandler => (ctx) =>
        {
            ProjectController controller = ctx.GetCommandManager().GetController();

            var resultCollection = new List<IMenuItem>();
            // Each ?. step turns a missing run or facility model into null, so the submenu is then
            // simply empty.
            var models = controller.ActiveRun?.GetFacilityModel()?.GetNeuralNetworkModels();
            if (models != null)
            {
                foreach (NeuralNetworkModel model in models)
                {
                    // The checked state mirrors the model's current training-data selection, so
                    // reopening the menu shows the result of earlier toggles.
                    resultCollection.Add(new CommandMenuItem(model.Name,
                        DorvetecCommand.SelectNeuralNetworkModelsForGenerateTrainingDataMenuItemClicked,
                        model,
                        model.IsSelectedForTrainingData(),
                        model.Description,
                        false,
                        null));
                }
            }
            return resultCollection;
        };
    }

    internal class ToggleModelsForTrainingDataMenuCommand : CommandBase
    {
        public ToggleModelsForTrainingDataMenuCommand() : base(DorvetecCommand.SelectNeuralNetworkModelsForGenerateTrainingDataMenuItemClicked) { }

        public override CommandItem.ExecuteHandler ExecuteHandler => (ctx) =>
        {
            // The current value is the model that ModelsForTrainingDataMenuItemsCommand attached
            // to the clicked entry; the flag is changed directly on that model.
            NeuralNetworkModel network = ctx.GetCurrentValue() as NeuralNetworkModel;
            network.SetSelectedForTrainingData(!network.IsSelectedForTrainingData()); // toggle between select/cleared
        };
    }
}
