/*
 * Adds a batch of scenarios to an experiment as one undoable step and removes the same batch on
 * undo. Both directions run inside the scope from DisposeGuard().b(), which is disposed when the
 * loop ends or throws.
 */
using App.Experimentation;
using App.Support2;
using Commands;
using System.Collections;

namespace App.Edits
{
    internal class AddObjectsCommand : IUndoableAction
    {
        private readonly Experiment2 experiment;

        private readonly ExperimentScenario[] scenarios;


        public AddObjectsCommand(Experiment2 experiment, ExperimentScenario[] scenarios)
        {
            this.experiment = experiment;
            this.scenarios = scenarios;
        }

        public void Do()
        {
            using (var scope = this.experiment.DisposeGuard().b())
            {
                foreach (ExperimentScenario scenario in this.scenarios)
                {
                    ((IList)this.experiment).Add(scenario);
                }
            }
        }

        public void Undo()
        {
            using (var scope = this.experiment.DisposeGuard().b())
            {
                foreach (ExperimentScenario scenario in this.scenarios)
                {
                    ((IList)this.experiment).Remove(scenario);
                }
            }
        }

        public override string ToString()
        {
            // The description gives the number of scenarios, not their names.
            return string.Format(LocalizedStrings.GenerateScenarios(), this.scenarios.Length, this.experiment.Name);
        }
    }
}
