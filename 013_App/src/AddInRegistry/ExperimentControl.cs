/*
 * Represents one control of an experiment, backed either by a model property definition or by a
 * data importer. Each constructor sets one and leaves the other null, and Name, Type,
 * DefaultValueString, PossibleValues and the grid methods branch on which one is present. Besides
 * the scenario-generation settings (include flag, range, levels), it holds the parameter list an
 * add-in defines for it and serves as that list's indexed, named collection. It builds
 * property-grid rows whose parameter edits go through the add-in, and it saves its settings to XML
 * and loads them back into a control the experiment already has.
 */
#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using App.Experimentation;
using App.Facility;
using App.Model;
using App.Properties;
using App.Storage;
using App.Support;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;

namespace AddInRegistry;

internal class ExperimentControl : IExperimentControl, IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>, IEnumerable, IGridObject
{
	private readonly PropertyDefinition propertyDefinition;

	private readonly DataImporter importer;

	private readonly Experiment2 experiment;

	/// <summary>
	/// Defaults for the range and level fields; HasScenarioSettings and WriteXml compare against
	/// the same numbers 0, 1 and 2.
	/// </summary>
	private const double DefaultMinimumValue = 0.0;

	private const double DefaultMaximumValue = 1.0;

	private const int DefaultLevels = 2;

	private bool includeInScenario;

	private double minimumValue;

	private double maximumValue = 1.0;

	private int levels = 2;

	/// <summary>
	/// GetParameterList, the indexers and both enumerators expose this same instance, so clearing
	/// or adding through GetParameterList changes what the control enumerates.
	/// </summary>
	private List<IExperimentParameter> parameters = new List<IExperimentParameter>();

	private const string ControlElementName = "Control";

	private const string ScenarioGenerationElementName = "ScenarioGeneration";

	internal ExperimentControl(PropertyDefinition propertyDefinition, Experiment2 experiment)
	{
		this.propertyDefinition = propertyDefinition;
		importer = null;
		this.experiment = experiment;
	}

	internal ExperimentControl(DataImporter importer, Experiment2 experiment)
	{
		this.importer = importer;
		propertyDefinition = null;
		this.experiment = experiment;
	}

	[SpecialName]
	public bool GetIncludeInScenario()
	{
		return includeInScenario;
	}

	[SpecialName]
	public void SetIncludeInScenario(bool value)
	{
		includeInScenario = value;
	}

	[SpecialName]
	public double GetMinimumValue()
	{
		return minimumValue;
	}

	[SpecialName]
	public void SetMinimumValue(double value)
	{
		minimumValue = value;
	}

	[SpecialName]
	public double GetMaximumValue()
	{
		return maximumValue;
	}

	[SpecialName]
	public void SetMaximumValue(double value)
	{
		maximumValue = value;
	}

	[SpecialName]
	public int GetLevels()
	{
		return levels;
	}

	[SpecialName]
	public void SetLevels(int value)
	{
		levels = value;
	}

	/// <summary>
	/// Returns true when any scenario setting differs from its default, and this decides whether
	/// WriteXml emits a ScenarioGeneration element. Example: include false, minimum 0, maximum 1
	/// and levels 3 gives true through the levels check. All four at their defaults gives false.
	/// </summary>
	[SpecialName]
	private bool HasScenarioSettings()
	{
		if (!(GetIncludeInScenario() || GetMinimumValue() != 0.0 || GetMaximumValue() != 1.0))
		{
			return GetLevels() != 2;
		}
		return true;
	}

	/// <summary>
	/// Real controls qualify only when they are plain numeric, not state-reference or expression
	/// properties. Integer and Boolean controls always qualify. List controls need at least two
	/// possible values. Enum and any other type return false.
	/// </summary>
	[SpecialName]
	public bool SupportsScenarioGeneration()
	{
		switch (Type)
		{
		default:
			return false;
		case ExperimentControlType.Real:
			if (!(propertyDefinition is IStateReferencePropertyDefinition))
			{
				return !(propertyDefinition is IExpressionPropertyDefinition);
			}
			return false;
		case ExperimentControlType.Integer:
		case ExperimentControlType.Boolean:
			return true;
		case ExperimentControlType.List:
			break;
		}
		// Only List controls reach this point. An importer-backed control is a List, and its
		// values always start with "[Default]", so a single configuration already gives two values
		// and qualifies. Null values do not qualify.
		string[] possibleValues = PossibleValues;
		if (possibleValues != null)
		{
			return possibleValues.Length >= 2;
		}
		return false;
	}

	public string Name
	{
		get
		{
			if (propertyDefinition != null)
			{
				return propertyDefinition.Name;
			}
			if (importer != null)
			{
				return importer.Name;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Checks run in order. A numeric definition that is neither Real nor Integer falls through to
	/// the importer check and then to None.
	/// </summary>
	public ExperimentControlType Type
	{
		get
		{
			if (propertyDefinition is EnumPropertyDefinition)
			{
				return ExperimentControlType.Enum;
			}
			if (propertyDefinition is ListPropertyDefinition)
			{
				return ExperimentControlType.List;
			}
			if (propertyDefinition is BooleanPropertyDefinition)
			{
				return ExperimentControlType.Boolean;
			}
			if (propertyDefinition is NumericPropertyDefinition numericDefinition)
			{
				switch (numericDefinition.GetDataType())
				{
				case NumericDataType.Real:
					return ExperimentControlType.Real;
				case NumericDataType.Integer:
					return ExperimentControlType.Integer;
				}
			}
			if (importer != null)
			{
				return ExperimentControlType.List;
			}
			return ExperimentControlType.None;
		}
	}

	public string DefaultValueString
	{
		get
		{
			if (propertyDefinition != null)
			{
				return propertyDefinition.DefaultString;
			}
			if (importer != null)
			{
				return "[Default]";
			}
			return string.Empty;
		}
	}

	public string[] PossibleValues
	{
		get
		{
			if (propertyDefinition is EnumPropertyDefinition enumDefinition)
			{
				return enumDefinition.CD();
			}
			if (propertyDefinition is ListPropertyDefinition listDefinition)
			{
				return ((PropertyDefinition)listDefinition).a(experiment.ModelDocument().GetFacilityModel());
			}
			if (propertyDefinition is BooleanPropertyDefinition booleanDefinition)
			{
				return ((PropertyDefinition)booleanDefinition).a(experiment.ModelDocument().GetFacilityModel());
			}
			// Builds "[Default]" followed by each configuration name in the importer's order. For
			// example, configurations Base and Peak give ["[Default]", "Base", "Peak"], and no
			// configurations give just ["[Default]"].
			if (importer != null)
			{
				IReadOnlyList<Configuration2> list = importer.GetConfigurations();
				string[] array = new string[list.Count + 1];
				array[0] = "[Default]";
				int num = 1;
				foreach (Configuration2 item in list)
				{
					array[num] = item.GetName();
					num++;
				}
				return array;
			}
			// Real, Integer and other controls without a value list get null, which
			// SupportsScenarioGeneration treats as unsupported.
			return null;
		}
	}

	public IExperiment Experiment => experiment;

	public IExperimentParameters Parameters => this;

	public override string ToString()
	{
		return Name;
	}

	/// <summary>
	/// Throws on a null or empty name. Otherwise returns the first parameter whose name matches
	/// under NameComparer, or null when none matches.
	/// </summary>
	public IExperimentParameter this[string name]
	{
		get
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
			}
			return GetParameterList().Find((IExperimentParameter parameter) => NameComparer.a(parameter.Name, name));
		}
	}

	public int Count => GetParameterList().Count;

	public IExperimentParameter this[int index] => GetParameterList()[index];

	public IEnumerator<IExperimentParameter> GetEnumerator()
	{
		return parameters.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return parameters.GetEnumerator();
	}

	[SpecialName]
	public List<IExperimentParameter> GetParameterList()
	{
		return parameters;
	}

	public string GetGridObjectClassName()
	{
		if (propertyDefinition != null)
		{
			return ResourceStrings.oE();
		}
		if (importer != null)
		{
			return ResourceStrings.oF();
		}
		return string.Empty;
	}

	public string GetGridObjectDescription()
	{
		if (propertyDefinition != null)
		{
			return ResourceStrings.od();
		}
		if (importer != null)
		{
			return ResourceStrings.oe();
		}
		return string.Empty;
	}

	public string GetGridObjectInstanceName()
	{
		return Name;
	}

	/// <summary>
	/// Appends rows to items and returns the same list. A property-backed control gets a category
	/// named after the property, a read-only description and, for numeric properties, a units row.
	/// An importer-backed control gets a category and its importer description. Add-in parameter
	/// rows follow only when the experiment has an add-in.
	/// </summary>
	public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext context)
	{
		if (propertyDefinition != null)
		{
			PropertyGridItem category = PropertyGridItem.A(propertyDefinition.Name, propertyDefinition.DisplayName, null, propertyDefinition.Description);
			items.Add(category);
			GridItemList itemList = items;
			PropertyGridItem descriptionItem = new PropertyGridItem(ResourceStrings.acB(), category, propertyDefinition.Description, null, PropertyGridFeel.none, propertyDefinition.Description, new GridPropertyBase<string>(GetPropertyDescription));
			descriptionItem.SetReadOnly(true);
			itemList.Add(descriptionItem);
			if (propertyDefinition is NumericPropertyDefinition numericDefinition)
			{
				UnitType unitType = UnitType.Unspecified;
				// A failing unit lookup is only traced; the type stays Unspecified and the grid is
				// still built.
				try
				{
					unitType = numericDefinition.ResolveUnitType(null);
				}
				catch (Exception ex)
				{
					Trace.TraceError((string)$"Exception getting unit type for experiment control {numericDefinition.Name}. Message: {ex.Message}. Stack trace: {ex.StackTrace}");
				}
				int unitSubType = numericDefinition.GetDefaultUnitSubType();
				// The units row appears only for a non-zero unit type. The delegate captures the
				// two locals, so the text shown is fixed when the row is built.
				if (unitType != 0)
				{
					PropertyGridItem unitsItem = new PropertyGridItem(ResourceStrings.aXp(), category, UnitConverter.A(unitType, unitSubType), UnitConverter.A(unitType, unitSubType), PropertyGridFeel.none, "", new GridPropertyBase<string>(delegate
					{
						return UnitConverter.A(unitType, unitSubType);
					}));
					unitsItem.SetReadOnly(true);
					PropertyGridItem item = unitsItem;
					items.Add(item);
				}
			}
		}
		else
		{
			// The category is named after the first parameter's owning control. For parameters
			// created through ControlParametersDefinitionContext or ReadControlParameter, that
			// owner is this control; with no parameters the name is empty.
			string text = string.Empty;
			if (GetParameterList().Count > 0)
			{
				text = (GetParameterList().FirstOrDefault() as ControlParameter)?.GetSourceKey().Name ?? string.Empty;
			}
			PropertyGridItem category = PropertyGridItem.A(text);
			items.Add(category);
			GridItemList itemList = items;
			PropertyGridItem descriptionItem = new PropertyGridItem(ResourceStrings.acB(), category, importer.Description, null, PropertyGridFeel.none, importer.Description, new GridPropertyBase<string>(GetImporterDescription));
			descriptionItem.SetReadOnly(true);
			itemList.Add(descriptionItem);
		}
		if (experiment.AddIn() != null)
		{
			// Example: an add-in named Optimizer gives the category "Optimizer - Parameters". A
			// parameter whose group string is Bounds goes under "Optimizer - Parameters/Bounds",
			// and one with an empty group goes directly under the main category.
			string parametersCategoryName = $"{experiment.AddInName()} - Parameters";
			PropertyGridItem parametersCategory = PropertyGridItem.A(parametersCategoryName, null, null, "These parameters are specified by the selected add-in");
			items.Add(parametersCategory);
			foreach (IExperimentParameter parameter in GetParameterList())
			{
				PropertyGridFeel feel = PropertyGridFeel.edit;
				if (parameter.Type == ExperimentParameterType.Choice)
				{
					feel = PropertyGridFeel.list;
				}
				ControlParameter controlParameter = parameter as ControlParameter;
				PropertyGridItem parent = parametersCategory;
				string groupName = (controlParameter as ExperimentParameterBase).GetSourceKey();
				if (!string.IsNullOrEmpty(groupName))
				{
					parent = items.AddCategory(parametersCategoryName + "/" + groupName);
				}
				PropertyGridItem parameterItem = new PropertyGridItem(controlParameter.Name, parent, controlParameter.Value, null, feel, controlParameter.GetSourceLabel(), new ControlParameterGridAccessor(controlParameter, experiment.AddIn()));
				items.Add(parameterItem);
			}
		}
		return items;
	}

	/// <summary>
	/// Writes a Control element holding the name, an optional ScenarioGeneration element and an
	/// optional Parameters element. Range and levels are written only for Real and Integer
	/// controls; other types write just the include flag.
	/// </summary>
	internal void WriteXml(XmlWriter writer, XmlWriteContext context)
	{
		writer.WriteStartElement("Control");
		XmlHelper.a(writer, "Name", Name);
		if (HasScenarioSettings())
		{
			writer.WriteStartElement("ScenarioGeneration");
			XmlHelper.A(writer, "Include", GetIncludeInScenario());
			if (Type == ExperimentControlType.Real)
			{
				XmlHelper.A(writer, "MinimumValue", GetMinimumValue(), 0.0);
				XmlHelper.A(writer, "MaximumValue", GetMaximumValue(), 1.0);
				XmlHelper.A(writer, "Levels", GetLevels(), 2);
			}
			else if (Type == ExperimentControlType.Integer)
			{
				// Integer controls keep the range as double, and these casts truncate, so a
				// minimum of 2.7 is written as 2.
				XmlHelper.A(writer, "MinimumValue", (int)GetMinimumValue(), 0);
				XmlHelper.A(writer, "MaximumValue", (int)GetMaximumValue(), 1);
				XmlHelper.A(writer, "Levels", GetLevels(), 2);
			}
			writer.WriteEndElement();
		}
		if (parameters.Count > 0)
		{
			writer.WriteStartElement("Parameters");
			// The cast expects every entry to be a ControlParameter, as the entries added by this
			// code's definition and read paths are.
			parameters.ForEach(delegate(IExperimentParameter parameter)
			{
				(parameter as ControlParameter).WriteXml(writer);
			});
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	/// <summary>
	/// Reads the children of a Control element. ScenarioGeneration sets the include flag and, for
	/// Real or Integer controls, the range and levels. Parameters appends each parameter element to
	/// this control's list. The child callback returns true only for these two elements.
	/// </summary>
	private bool ReadContent(XmlReader reader, LoadContext context)
	{
		return XmlHelper.A(reader, "Control", null, delegate(XmlReader childReader)
		{
			if (XmlHelper.A(childReader, "ScenarioGeneration", delegate(XmlReader scenarioReader)
			{
				Action<bool> action = delegate(bool value)
				{
					SetIncludeInScenario(value);
				};
				XmlHelper.A(scenarioReader, "Include", action);
				// Type comes from the backing definition, so the range values are read only if the
				// control is Real or Integer at load time.
				if (Type == ExperimentControlType.Real || Type == ExperimentControlType.Integer)
				{
					Action<double> action2 = delegate(double value)
					{
						SetMinimumValue(value);
					};
					XmlHelper.A(scenarioReader, "MinimumValue", action2);
					Action<double> action3 = delegate(double value)
					{
						SetMaximumValue(value);
					};
					XmlHelper.A(scenarioReader, "MaximumValue", action3);
					Action<int> action4 = delegate(int value)
					{
						SetLevels(value);
					};
					XmlHelper.A(scenarioReader, "Levels", action4);
				}
			}, null))
			{
				return true;
			}
			// ReadControlParameter adds to the list itself, so loading appends to any parameters
			// already present rather than replacing them.
			if (XmlHelper.A(childReader, "Parameters", null, (XmlReader parameterReader) => ControlParameter.ReadControlParameter(parameterReader, context, this) != null))
			{
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Restores into an existing control, using the Name attribute to pick it from the experiment's
	/// Controls collection. A non-Control element, or a name with no matching control, returns null
	/// without calling ReadContent.
	/// </summary>
	internal static ExperimentControl ReadControl(XmlReader reader, LoadContext context, Experiment2 experiment)
	{
		if (reader.Name == "Control")
		{
			string attribute = reader.GetAttribute("Name");
			ExperimentControl control = ((IExperiment)experiment).Controls[attribute] as ExperimentControl;
			if (!(control == null))
			{
				control.ReadContent(reader, context);
				return control;
			}
		}
		return null;
	}

	private string GetPropertyDescription()
	{
		return propertyDefinition.Description;
	}

	private string GetImporterDescription()
	{
		return importer.Description;
	}

	/// <summary>
	/// Connects one property-grid row to a ControlParameter and the add-in. ValidateProperty defers
	/// to the add-in's ControlParameterValueChanging. SetProperty stores the value and then calls
	/// ControlParameterValueChanged.
	/// </summary>
	private class ControlParameterGridAccessor : IGridProperty
	{
		private ControlParameter parameter;

		private IExperimentationAddIn addIn;

		internal ControlParameterGridAccessor(ControlParameter parameter, IExperimentationAddIn addIn)
		{
			this.parameter = parameter;
			this.addIn = addIn;
		}

		public void SetProperty(object value)
		{
			// The as cast turns a non-string value into null.
			parameter.Value = value as string;
			addIn.ControlParameterValueChanged(parameter.GetSourceKey(), parameter);
		}

		public object GetProperty()
		{
			return parameter.Value;
		}

		public bool ValidateProperty(object value, ref string error)
		{
			// The value is turned into text with ToString before the add-in sees it, and the
			// add-in may fill in error.
			return addIn.ControlParameterValueChanging(parameter.GetSourceKey(), parameter, value.ToString(), ref error);
		}

		public bool HasValidator()
		{
			return true;
		}

		public System.Type ValueType => typeof(string);

		public bool IsVisible()
		{
			return true;
		}

		public bool IsEnabled()
		{
			return true;
		}

		public void SetEnabled(bool enabled)
		{
		}

		public Color GetColor()
		{
			return Color.Empty;
		}

		public int ImageIndex()
		{
			return -1;
		}

		public string[] DisplayedValuesNeeded()
		{
			// Returns no list without an add-in. Otherwise the add-in's values for this parameter
			// and its control are copied into an array.
			if (addIn == null)
			{
				return null;
			}
			return new List<string>(addIn.GetControlParameterListValues(parameter.GetSourceKey(), parameter)).ToArray();
		}

		public string ErrorText => null;

		public IObjectCollection GetChildren()
		{
			return null;
		}
	}
}
