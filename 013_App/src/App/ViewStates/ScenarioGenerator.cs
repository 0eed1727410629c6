/*
 * Steps through every combination of levels of an experiment's scenario controls, the way an
 * odometer counts. It creates a scenario for each combination that is not already present and
 * meets the constraints. The constructor wraps each eligible control in a level sweep chosen by
 * its type. Callers keep calling AdvanceScenarios while it returns true. GetTotalCombinations
 * multiplies the level counts together.
 */
using AddInRegistry;
using App.Caching;
using Csv;
using GalteZa;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.ViewStates
{
	internal class ScenarioGenerator
	{
		private IExperiment experiment;

		private bool generateNames;

		private List<IExperimentControl2> levelSweeps = new List<IExperimentControl2>();

		public ScenarioGenerator(IExperiment experiment, bool generateNames)
		{
			this.experiment = experiment;
			this.generateNames = generateNames;
			foreach (IExperimentControl control in experiment.Controls)
			{
				ExperimentControl experimentControl = control as ExperimentControl;
				if (experimentControl.SupportsScenarioGeneration() && experimentControl.GetIncludeInScenario())
				{
					// Controls of any other type are skipped.
					switch (control.Type)
					{
					case ExperimentControlType.Real:
						levelSweeps.Add(new RealLevelSweep(control));
						break;
					case ExperimentControlType.Integer:
						levelSweeps.Add(new IntegerLevelSweep(control));
						break;
					case ExperimentControlType.Boolean:
					case ExperimentControlType.Enum:
					case ExperimentControlType.List:
						levelSweeps.Add(new ListLevelSweep(control, control.PossibleValues));
						break;
					}
				}
			}
		}

		public bool AdvanceScenarios(int existingScenarioCount, List<IScenario> createdScenarios)
		{
			if (levelSweeps.Count > 0)
			{
				if (!ScenarioExists(existingScenarioCount))
				{
					string scenarioName = null;
					if (generateNames)
					{
						// The name joins the current display values, for example "5_True". If that
						// name is taken, "_Copy1", "_Copy2" and so on are appended until it is
						// unique.
						string baseName = string.Join("_", levelSweeps.Select((IExperimentControl2 sweep) => sweep.CurrentValueForDisplay));
						scenarioName = baseName;
						int copyNumber = 0;
						while (experiment.Scenarios.Any((IScenario scenario) => NameComparer.a(scenario.Name, scenarioName)))
						{
							scenarioName = baseName + $"_Copy{(copyNumber = copyNumber + 1)}";
						}
					}
					IScenario newScenario = experiment.Scenarios.Create(scenarioName);
					foreach (IExperimentControl2 sweep in levelSweeps)
					{
						newScenario.SetControlValue(sweep.Control, sweep.CurrentValue);
					}
					// The scenario must exist before its constraints can be checked. A failing
					// scenario is removed by deleting the last scenario in the list.
					if (!newScenario.SatisfiesAllConstraints())
					{
						experiment.Scenarios.RemoveAt(experiment.Scenarios.Count - 1);
					}
					else
					{
						createdScenarios.Add(newScenario);
					}
				}
				// The last sweep steps first, and each Increment that returns true moves on to the
				// sweep to its left, like a carry. The method returns true at the first Increment
				// that returns false. It returns false only when every sweep returned true, which
				// ends the enumeration.
				for (int index = levelSweeps.Count - 1; index >= 0; index--)
				{
					if (!levelSweeps[index].Increment())
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool ScenarioExists(int scenarioCount)
		{
			// Only the first scenarioCount scenarios are checked. A control that the scenario has
			// no value for does not count as a mismatch.
			for (int i = 0; i < experiment.Scenarios.Count && i < scenarioCount; i++)
			{
				IScenario scenario = experiment.Scenarios[i];
				bool matches = true;
				foreach (IExperimentControl2 sweep in levelSweeps)
				{
					string value = null;
					if (scenario.GetControlValue(sweep.Control, ref value) && !NameComparer.a(value, sweep.CurrentValue))
					{
						matches = false;
						break;
					}
				}
				if (matches)
				{
					return true;
				}
			}
			return false;
		}

		public ulong GetTotalCombinations()
		{
			// No sweeps gives 0 rather than the empty product 1. Otherwise the counts are
			// multiplied, so levels 3, 4 and 2 give 24.
			if (levelSweeps.Count == 0)
			{
				return 0uL;
			}
			ulong total = 1uL;
			foreach (IExperimentControl2 sweep in levelSweeps)
			{
				total *= sweep.PotentialLevels;
			}
			return total;
		}
	}
}
