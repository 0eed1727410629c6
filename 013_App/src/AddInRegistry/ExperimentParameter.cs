/*
 * A parameter that an experimentation add-in defines for a whole experiment rather than for one
 * control. Its list values come from the add-in's experiment-parameter call for the owning
 * experiment. ReadExperimentParameter rebuilds one from a parameter XML element and appends it to
 * the experiment's parameter list; any other element returns null and nothing is added.
 */
#define TRACE
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using App.Experimentation;

namespace AddInRegistry;

internal class ExperimentParameter : ExperimentParameterBase
{
	private Experiment2 experiment;

	internal ExperimentParameter(Experiment2 experiment, string name, ExperimentParameterType type, string groupName, string description) : base(name, type, groupName, description)
	{
		this.experiment = experiment;
	}

	private ExperimentParameter(Experiment2 experiment)
	{
		this.experiment = experiment;
	}

	[SpecialName]
	internal Experiment2 GetSourceKey()
	{
		return experiment;
	}

	protected override IEnumerable<string> GetParameterListValuesFromAddIn(IExperimentationAddIn addIn)
	{
		return addIn.GetExperimentParameterListValues(experiment, this);
	}

	internal static ExperimentParameter ReadExperimentParameter(XmlReader reader, LoadContext context, Experiment2 experiment)
	{
		if (reader.Name == ExperimentParameterBase.ParameterElementName)
		{
			ExperimentParameter parameter = new ExperimentParameter(experiment);
			parameter.ReadXml(reader);
			experiment.GetExperimentParameters().Add(parameter);
			return parameter;
		}
		return null;
	}
}
