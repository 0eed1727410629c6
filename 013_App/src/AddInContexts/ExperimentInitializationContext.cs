/*
 * Re-runs an add-in's parameter definition for an experiment while keeping values already set.
 * ApplyParameterValues saves each parameter's value by name, empties the experiment's parameter
 * list and passes this context to the add-in's Initialize. This context's DefineParameter appends
 * fresh parameters holding their defaults, and the saved values are then reapplied by name.
 */
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using AddInRegistry;
using App.Experimentation;

namespace AddInContexts;

internal class ExperimentInitializationContext : IExperimentationAddInInitializationContext
{
	private IExperimentationAddIn addIn;

	private Experiment2 experiment;

	internal ExperimentInitializationContext(IExperimentationAddIn addIn, Experiment2 experiment)
	{
		this.addIn = addIn;
		this.experiment = experiment;
	}

	internal void ApplyParameterValues()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (ExperimentParameter item in experiment.GetExperimentParameters())
		{
			dictionary.Add(item.Name, item.Value);
		}
		experiment.GetExperimentParameters().Clear();
		addIn.Initialize(this);
		foreach (ExperimentParameter item2 in experiment.GetExperimentParameters())
		{
			if (dictionary.TryGetValue(item2.Name, out var value))
			{
				string error = null;
				// Example: the saved value is Seed=7, and the add-in defines Seed (default 0) and
				// Runs (default 10). Seed becomes 7 only if the add-in accepts it here. Runs has
				// no saved value, so it keeps 10.
				if (addIn.ExperimentParameterValueChanging(experiment, item2, value, ref error))
				{
					item2.ApplyValue(value, addIn);
					addIn.ExperimentParameterValueChanged(experiment, item2);
				}
			}
		}
	}

	public IExperimentParameter DefineParameter(string name, ExperimentParameterType paramType, string groupName, string description, string defaultValue)
	{
		IExperimentParameter value = new ExperimentParameter(experiment, name, paramType, groupName, description)
		{
			Value = defaultValue
		};
		experiment.GetExperimentParameters().Add(value);
		return value;
	}
}
