/*
 * Re-runs an add-in's parameter definition for one experiment control while keeping the values
 * already set. DefineControlParameters records each parameter's value by name, empties the
 * control's list and passes this context to the add-in's ControlAdded. This context's
 * DefineParameter adds fresh ControlParameters with defaults to that control, and recorded values
 * are reapplied by name if the add-in accepts them.
 */
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using AddInRegistry;

namespace App.Diagnostics;

internal class ControlParametersDefinitionContext : IControlParametersDefinitionContext
{
	private IExperimentationAddIn addIn;

	private ExperimentControl control;

	internal ControlParametersDefinitionContext(IExperimentationAddIn addIn)
	{
		this.addIn = addIn;
	}

	internal void DefineControlParameters(IExperimentControl experimentControl)
	{
		// Set before ControlAdded so that Control and DefineParameter refer to the control being
		// defined.
		control = experimentControl as ExperimentControl;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		foreach (ControlParameter item in control.GetParameterList())
		{
			// Two parameters with the same name make Dictionary.Add throw.
			dictionary.Add(item.Name, item.Value);
		}
		control.GetParameterList().Clear();
		addIn.ControlAdded(this);
		foreach (ControlParameter item2 in control.GetParameterList())
		{
			if (dictionary.TryGetValue(item2.Name, out var value))
			{
				string error = null;
				if (addIn.ControlParameterValueChanging(control, item2, value, ref error))
				{
					item2.ApplyValue(value, addIn);
					addIn.ControlParameterValueChanged(control, item2);
				}
			}
		}
	}

	public IExperimentControl Control => control;

	public IExperimentParameter DefineParameter(string name, ExperimentParameterType paramType, string groupName, string description, string defaultValue)
	{
		IExperimentParameter value = new ControlParameter(control, name, paramType, groupName, description)
		{
			Value = defaultValue
		};
		control.GetParameterList().Add(value);
		return value;
	}
}
