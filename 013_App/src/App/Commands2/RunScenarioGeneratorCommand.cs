/*
 * Generates scenarios for the active experiment through its experiment view. The command is
 * enabled only for an experiment that is not running and has at least one ExperimentControl that
 * supports scenario generation. Execution first applies the design changes and generates only when
 * that call returns true.
 */
using System.Linq;
using Commands;
using AddInRegistry;
using App.Experimentation;
using App.Support2;

namespace App.Commands2
{
    class RunScenarioGeneratorCommand : CommandBase
    {
        public RunScenarioGeneratorCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunScenarioGenerator)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                Experiment2 experiment = item.GetCommandManager().GetContext().GetActiveExperiment();
                // A null experiment makes IsRunning() == false evaluate to false. Null Controls
                // makes the Any result null, which == true also rejects.
                item.SetEnabled(experiment?.IsRunning() == false && ((GalteZa.IExperiment)experiment).Controls?.Any
                (static control => control is ExperimentControl experimentControl && experimentControl.SupportsScenarioGeneration()) == true);
            };

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            {
                // This rechecks the enabled state that the last update step left on the item.
                if (item.IsEnabled())
                {
                    // Scenarios are generated only when the view takes the controls for generation.
                    if (item.GetCommandManager().GetContext().CurrentExperimentView().ApplyDesignChanges())
                    {
                        item.GetCommandManager().GetContext().CurrentExperimentView().GenerateScenarios();
                    }
                }
            };

        public override string LongDescription
            => LocalizedStrings.RunScenarioGeneratorLongDescription;
    }
}
