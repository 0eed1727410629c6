/*
 * Re-runs an add-in's parameter definition for one experiment response while keeping the values
 * already set. DefineResponseParameters records each parameter's value by name, empties the
 * response's list and passes this context to the add-in's ResponseAdded. This context's
 * DefineParameter adds fresh ResponseParameters with defaults to that response, and recorded
 * values are reapplied by name if the add-in accepts them.
 */
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using AddInRegistry;

namespace App.Diagnostics;

internal class ResponseParametersDefinitionContext : IResponseParametersDefinitionContext
{
	private IExperimentationAddIn addIn;

	private ExperimentResponse response;

	internal ResponseParametersDefinitionContext(IExperimentationAddIn addIn)
	{
		this.addIn = addIn;
	}

	internal void DefineResponseParameters(ExperimentResponse experimentResponse)
	{
		// Set before ResponseAdded so that Response and DefineParameter refer to the response
		// being defined.
		response = experimentResponse;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (ResponseParameter item in response.GetParameterList())
		{
			// Two parameters with the same name make Dictionary.Add throw.
			dictionary.Add(item.Name, item.Value);
		}
		response.GetParameterList().Clear();
		addIn.ResponseAdded(this);
		foreach (ResponseParameter item2 in response.GetParameterList())
		{
			if (dictionary.TryGetValue(item2.Name, out var value))
			{
				string error = null;
				if (addIn.ResponseParameterValueChanging(response, item2, value, ref error))
				{
					item2.ApplyValue(value, addIn);
					addIn.ResponseParameterValueChanged(response, item2);
				}
			}
		}
	}

	public IExperimentResponse Response => response;

	public IExperimentParameter DefineParameter(string name, ExperimentParameterType paramType, string groupName, string description, string defaultValue)
	{
		IExperimentParameter value = new ResponseParameter(response, name, paramType, groupName, description)
		{
			Value = defaultValue
		};
		response.GetParameterList().Add(value);
		return value;
	}
}
