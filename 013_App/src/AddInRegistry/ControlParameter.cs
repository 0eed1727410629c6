/*
 * A parameter that an experimentation add-in attaches to one experiment control; its list values
 * come from the add-in's control-parameter call for that control. ReadControlParameter rebuilds
 * one from a parameter XML element and appends it to the control's list. Any other element returns
 * null and nothing is added.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;

namespace AddInRegistry;

internal class ControlParameter : ExperimentParameterBase
{
	private ExperimentControl control;

	internal ControlParameter(ExperimentControl control, string name, ExperimentParameterType type, string groupName, string description) : base(name, type, groupName, description)
	{
		this.control = control;
	}

	/// <summary>
	/// Used only by ReadControlParameter, which fills in the rest through ReadXml.
	/// </summary>
	private ControlParameter(ExperimentControl control)
	{
		this.control = control;
	}

	[SpecialName]
	internal ExperimentControl GetSourceKey()
	{
		return control;
	}

	protected override IEnumerable<string> GetParameterListValuesFromAddIn(IExperimentationAddIn addIn)
	{
		return addIn.GetControlParameterListValues(control, this);
	}

	internal static ControlParameter ReadControlParameter(XmlReader reader, LoadContext context, ExperimentControl control)
	{
		if (reader.Name == ExperimentParameterBase.ParameterElementName)
		{
			ControlParameter parameter = new ControlParameter(control);
			parameter.ReadXml(reader);
			control.GetParameterList().Add(parameter);
			return parameter;
		}
		return null;
	}
}
