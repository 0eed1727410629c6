/*
 * Represents one measured result of an experiment: a named expression compiled against the
 * experiment's facility model, with units, optional bounds, an objective and add-in parameters.
 * Property setters raise PropertyChanged and, once an experiment is attached, forward rename
 * notifications to the facility model so dependent views stay in step. GetGridPropertyItemList
 * exposes the same properties to a property grid through getter and setter delegates. WriteXml and
 * TryReadResponse round-trip the state through a "Response" element. The IParentObjectListener
 * calls are relayed to a listener built around the compiled evaluator, and that listener can
 * trigger a recompile of the expression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;
using AddInContexts;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using ValueProviders;

namespace AddInRegistry;

internal class ExperimentResponse : IGridObject, INotifyPropertyChanged, IExperimentResponse, IExperimentParameters,
	INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>,
	IEnumerable<IExperimentParameter>, IEnumerable, IParentObjectListener
{
	/// <summary>
	/// Name of the XML element that WriteXml emits and that TryReadResponse and ReadFromXml accept.
	/// </summary>
	private const string ElementName = "Response";

	private string name;

	/// <summary>
	/// Holds the last validation message from the Name setter, or null when the name passed. The
	/// grid's Name item reads it as its error text.
	/// </summary>
	private string nameError;

	private string displayName;

	private string description;

	private string expressionText;

	private string expressionError;

	/// <summary>
	/// Compiled form of expressionText, or null when there is no experiment to compile against.
	/// When it is set, the Expression getter returns its text instead of the raw text.
	/// </summary>
	private IExpressionEvaluator evaluator;

	private UnitType unitType;

	private int unitSubType;

	private int displayUnitSubType;

	/// <summary>
	/// Negative infinity means "no lower bound". The nullable LowerBound property maps it to null,
	/// while IExperimentResponse.LowerBound exposes the raw value.
	/// </summary>
	private double lowerBound = double.NegativeInfinity;

	private bool excludeNaN;

	private int lowerBoundUnitSubType;

	/// <summary>
	/// Positive infinity means "no upper bound", mirroring lowerBound.
	/// </summary>
	private double upperBound = double.PositiveInfinity;

	private int upperBoundUnitSubType;

	private ResponseObjective objective;

	private string errorString;

	/// <summary>
	/// Stored on its own and separate from Primary, which asks the experiment which response is
	/// selected. Only GetPrimaryFlag and SetPrimaryFlag touch this field.
	/// </summary>
	private bool primaryFlag;

	private Experiment2 experiment;

	private List<IExperimentParameter> parameters = new List<IExperimentParameter>();

	public event PropertyChangedEventHandler PropertyChanged;

	public ExperimentResponse(string name, Experiment2 experiment)
	{
		// Name is assigned before experiment on purpose: with experiment still null, the setter
		// only validates and raises events, and it skips the rename forwarding to the facility
		// model.
		Name = name;
		this.experiment = experiment;
		SetPrimaryFlag(true);
	}

	[Obfuscation(Exclude = true)]
	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
			nameError = null;
			// The name is rejected when it is blank or when CsvEscaping.a would change it. For
			// example, "My Response" fails whenever CsvEscaping.a returns a different string for
			// it. The value is stored anyway and only nameError records the problem.
			if (string.IsNullOrWhiteSpace(name) || CsvEscaping.a(name) != name)
			{
				nameError = "Name must not be blank and contain no spaces";
			}
			OnPropertyChanged("Name");
			// An empty displayName makes DisplayName fall back to Name, so listeners bound to
			// DisplayName must hear about the change too.
			if (string.IsNullOrWhiteSpace(displayName))
			{
				OnPropertyChanged("DisplayName");
			}
			if (experiment != null)
			{
				// An invalid name goes through ForwardElementRenamed, and a valid one goes through
				// ForwardElementRenamedNotify.
				if (!string.IsNullOrEmpty(nameError))
				{
					experiment.ModelDocument().GetFacilityModel().ForwardElementRenamed(this, "Name");
				}
				else
				{
					experiment.ModelDocument().GetFacilityModel().ForwardElementRenamedNotify(this, "Name");
				}
			}
		}
	}

	[Obfuscation(Exclude = true)]
	public string DisplayName
	{
		get
		{
			// Whitespace-only display names count as unset, so the grid and XML show Name in their
			// place.
			if (string.IsNullOrWhiteSpace(displayName))
			{
				return Name;
			}
			return displayName;
		}
		set
		{
			displayName = value;
			OnPropertyChanged("DisplayName");
		}
	}

	[Obfuscation(Exclude = true)]
	public string Description
	{
		get
		{
			return description;
		}
		set
		{
			description = value;
			OnPropertyChanged("Description");
		}
	}

	[Obfuscation(Exclude = true)]
	public string Expression
	{
		get
		{
			// Once compiled, the evaluator's own text is the source of truth, so the result can
			// differ from the raw text last assigned.
			if (evaluator != null)
			{
				return evaluator.ToString();
			}
			return expressionText;
		}
		set
		{
			// The previous text is captured before the fields are reset, so the change event fires
			// only for real edits. RecompileExpression assigns Expression to itself, which
			// rebuilds evaluator and expressionError without raising PropertyChanged when the text
			// is unchanged.
			string expression = Expression;
			expressionText = value;
			evaluator = null;
			expressionError = null;
			if (experiment != null)
			{
				// Compilation needs the facility model. Without an experiment, evaluator stays
				// null and expressionError stays null, so the expression is held as plain text.
				evaluator = ExpressionCompiler.Compile(expressionText, experiment.ModelDocument().GetFacilityModel(), false, false, true, out expressionError);
			}
			if (expression != expressionText)
			{
				OnPropertyChanged("Expression");
			}
			if (experiment != null)
			{
				// As with Name, a compile error selects ForwardElementRenamed and success selects
				// ForwardElementRenamedNotify, and both are keyed by "Expression".
				if (!string.IsNullOrEmpty(expressionError))
				{
					experiment.ModelDocument().GetFacilityModel().ForwardElementRenamed(this, "Expression");
				}
				else
				{
					experiment.ModelDocument().GetFacilityModel().ForwardElementRenamedNotify(this, "Expression");
				}
			}
		}
	}

	[Obfuscation(Exclude = true)]
	public UnitType UnitType
	{
		get
		{
			return unitType;
		}
		set
		{
			unitType = value;
			// Changing the unit type resets every unit subtype. For currency the default comes
			// from the event hub's CurrencyFilter; for other types it is 0.
			if (unitType == UnitType.Currency)
			{
				UnitSubType = experiment.ModelDocument().GetFacilityModel().GetEventHub().CurrencyFilter.DefaultCurrencyCode;
			}
			else
			{
				UnitSubType = 0;
			}
			// The bound units copy the main unit subtype, so a bound entered after a type change
			// starts in the same units as the response.
			LowerBoundUnitSubType = (UpperBoundUnitSubType = UnitSubType);
			// Display units come from the model document's setting for this unit type. This
			// overwrites any display unit set earlier, which is why ReadAttributes reads "Units"
			// after "UnitType".
			DisplayUnitSubType = experiment.ModelDocument().GetUnitsFor(unitType);
			OnPropertyChanged("UnitType");
		}
	}

	[Obfuscation(Exclude = true)]
	public int UnitSubType
	{
		get
		{
			return unitSubType;
		}
		set
		{
			unitSubType = value;
			OnPropertyChanged("UnitSubType");
		}
	}

	[Obfuscation(Exclude = true)]
	public int DisplayUnitSubType
	{
		get
		{
			return displayUnitSubType;
		}
		set
		{
			displayUnitSubType = value;
			OnPropertyChanged("DisplayUnitSubType");
			// Besides PropertyChanged, the owning experiment is told through RaiseChanged, because
			// display units affect how the experiment shows this response.
			if (GetExperiment() != null)
			{
				GetExperiment().RaiseChanged(this);
			}
		}
	}

	[Obfuscation(Exclude = true)]
	public string DisplayNameWithUnits
	{
		get
		{
			// With no unit type, no suffix is added. Otherwise the text returned by
			// UnitConverter.A for the display subtype is appended in parentheses, as "Name
			// (text)".
			if (UnitType == UnitType.Unspecified)
			{
				return DisplayName;
			}
			return $"{DisplayName} ({UnitConverter.A(UnitType, DisplayUnitSubType)})";
		}
	}

	/// <summary>
	/// Reads the experiment's UnitConversions and needs a non-null experiment.
	/// </summary>
	internal UnitConversionsSet GetUnitConversions()
	{
		return experiment.UnitConversions;
	}

	[Obfuscation(Exclude = true)]
	public bool ExcludeNaN
	{
		get
		{
			return excludeNaN;
		}
		set
		{
			excludeNaN = value;
			OnPropertyChanged("ExcludeNaN");
		}
	}

	[Obfuscation(Exclude = true)]
	public double? LowerBound
	{
		get
		{
			// Converts the infinity sentinel to null for callers and the grid.
			if (double.IsNegativeInfinity(lowerBound))
			{
				return null;
			}
			return lowerBound;
		}
		set
		{
			// A null value restores the sentinel, so clearing a bound in the grid removes it
			// completely instead of storing 0.
			if (!value.HasValue)
			{
				lowerBound = double.NegativeInfinity;
			}
			else
			{
				lowerBound = value.Value;
			}
			OnPropertyChanged("LowerBound");
		}
	}

	[Obfuscation(Exclude = true)]
	public int LowerBoundUnitSubType
	{
		get
		{
			return lowerBoundUnitSubType;
		}
		set
		{
			lowerBoundUnitSubType = value;
			OnPropertyChanged("LowerBoundUnitSubType");
		}
	}

	[Obfuscation(Exclude = true)]
	public double? LowerBoundInBaseUnits
	{
		get
		{
			// Yields null when there is no bound. Otherwise it passes the unit type, the bound's
			// own unit subtype, the experiment's conversions and the value to UnitConverter.A.
			double? lowerBoundValue = LowerBound;
			if (lowerBoundValue.HasValue)
			{
				return UnitConverter.A(UnitType, LowerBoundUnitSubType, GetUnitConversions(), LowerBound.Value);
			}
			return null;
		}
	}

	[Obfuscation(Exclude = true)]
	public double? UpperBound
	{
		get
		{
			// The positive infinity sentinel is reported as null, matching LowerBound.
			if (double.IsPositiveInfinity(upperBound))
			{
				return null;
			}
			return upperBound;
		}
		set
		{
			// Clearing the upper bound stores positive infinity rather than a number.
			if (!value.HasValue)
			{
				upperBound = double.PositiveInfinity;
			}
			else
			{
				upperBound = value.Value;
			}
			OnPropertyChanged("UpperBound");
		}
	}

	[Obfuscation(Exclude = true)]
	public int UpperBoundUnitSubType
	{
		get
		{
			return upperBoundUnitSubType;
		}
		set
		{
			upperBoundUnitSubType = value;
			OnPropertyChanged("UpperBoundUnitSubType");
		}
	}

	[Obfuscation(Exclude = true)]
	public double? UpperBoundInBaseUnits
	{
		get
		{
			// Mirrors LowerBoundInBaseUnits, using UpperBoundUnitSubType.
			double? upperBoundValue = UpperBound;
			if (upperBoundValue.HasValue)
			{
				return UnitConverter.A(UnitType, UpperBoundUnitSubType, GetUnitConversions(), UpperBound.Value);
			}
			return null;
		}
	}

	[Obfuscation(Exclude = true)]
	public ResponseObjective Objective
	{
		get
		{
			return objective;
		}
		set
		{
			objective = value;
			OnPropertyChanged("Objective");
		}
	}

	[Obfuscation(Exclude = true)]
	public bool Primary => experiment.IsSelectedResponse(this);

	[Obfuscation(Exclude = true)]
	public string ErrorString
	{
		get
		{
			return errorString;
		}
		set
		{
			errorString = value;
			OnPropertyChanged("ErrorString");
		}
	}

	/// <summary>
	/// The explicit interface gives raw access without the null mapping: assigning negative
	/// infinity here has the same effect as setting LowerBound to null.
	/// </summary>
	double IExperimentResponse.LowerBound
	{
		get
		{
			return lowerBound;
		}
		set
		{
			lowerBound = value;
			OnPropertyChanged("LowerBound");
		}
	}

	/// <summary>
	/// Raw upper bound access, where positive infinity means no bound.
	/// </summary>
	double IExperimentResponse.UpperBound
	{
		get
		{
			return upperBound;
		}
		set
		{
			upperBound = value;
			OnPropertyChanged("UpperBound");
		}
	}

	IExperiment IExperimentResponse.Experiment => experiment;

	/// <summary>
	/// The response is its own parameter collection, so Parameters returns this, and indexing or
	/// enumerating it reads the parameters list.
	/// </summary>
	public IExperimentParameters Parameters => this;

	public bool GetPrimaryFlag()
	{
		return primaryFlag;
	}

	public void SetPrimaryFlag(bool value)
	{
		primaryFlag = value;
	}

	public Experiment2 GetExperiment()
	{
		return experiment;
	}

	/// <summary>
	/// Only swaps the reference. It does not recompile the expression, so a caller that needs a
	/// fresh evaluator must trigger Refresh or reassign Expression.
	/// </summary>
	internal void SetExperiment(Experiment2 value)
	{
		experiment = value;
	}

	public string GetGridObjectClassName()
	{
		return ResourceStrings.oV();
	}

	public string GetGridObjectDescription()
	{
		return ResourceStrings.ou();
	}

	public string GetGridObjectInstanceName()
	{
		return Name;
	}

	public override string ToString()
	{
		return Name;
	}

	public GridItemList GetGridPropertyItemList(GridItemList propertyList, PropertyGridContext objectExtension)
	{
		// The first category groups the measurement settings. Every item below passes a getter and
		// a setter delegate so the grid edits the live properties.
		PropertyGridItem item = PropertyGridItem.A(ResourceStrings.cR(), null, null, null, true);
		propertyList.Add(item);
		// Setting UnitType from the grid goes through the property setter and so resets all unit
		// subtypes.
		propertyList.Add(new PropertyGridItem(ResourceStrings.oS(), item, UnitType, UnitType.Unspecified, PropertyGridFeel.list, ResourceStrings.@or(), new GridPropertyBase<UnitType>(() => UnitType, delegate(UnitType value)
		{
			UnitType = value;
		}, null, null, null, null, null, null, null)));
		// Uses the auto-complete editor, and reports compile errors by reading expressionError
		// through the error delegate.
		PropertyGridItem expressionItem = new PropertyGridItem(ResourceStrings.oM(), item, Expression, null, PropertyGridFeel.editWithAutoCompleteJustForExperimentResponses, ResourceStrings.ol(), new GridPropertyBase<string>(() => Expression, delegate(string value)
		{
			Expression = value;
		}, null, null, () => expressionError, null, null, null, null));
		propertyList.Add(expressionItem);
		GridItemList unitsList = propertyList;
		// The units item is nested under the expression item. Its list choices come from
		// UnitConverter.A, each chosen string is mapped back to a subtype, and the last delegate
		// is true only when a unit type is set.
		PropertyGridItem unitsItem = new PropertyGridItem(ResourceStrings.oN(), expressionItem, UnitConverter.A(UnitType, UnitSubType), UnitConverter.A(UnitType, 0), PropertyGridFeel.list, ResourceStrings.om(), new GridPropertyBase<string>(() => UnitConverter.A(UnitType, UnitSubType), delegate(string value)
		{
			UnitSubType = UnitConverter.A(UnitType, value, false);
		}, null, () => UnitConverter.A(UnitType, null, UnitConverter.lxo.eTW), null, () => UnitType != UnitType.Unspecified, null, null, null));
		// Marked read-only after construction, unlike the bound and display unit items.
		unitsItem.SetReadOnly(true);
		unitsList.Add(unitsItem);
		propertyList.Add(new PropertyGridItem(ResourceStrings.oR(), item, Objective, default(ResponseObjective), PropertyGridFeel.none, ResourceStrings.oq(), new GridPropertyBase<ResponseObjective>(() => Objective, delegate(ResponseObjective value)
		{
			Objective = value;
		}, null, null, null, null, null, null, null)));
		// The default value passed here is negative infinity, while the getter reports a missing
		// bound as null.
		PropertyGridItem lowerBoundItem = new PropertyGridItem(ResourceStrings.oO(), item, LowerBound, double.NegativeInfinity, PropertyGridFeel.none, ResourceStrings.on(), new GridPropertyBase<double?>(() => LowerBound, delegate(double? value)
		{
			LowerBound = value;
		}, null, null, null, null, null, null, null));
		propertyList.Add(lowerBoundItem);
		// Bound units nest under their bound item, so they are edited next to the number they
		// qualify.
		propertyList.Add(new PropertyGridItem(ResourceStrings.oP(), lowerBoundItem, UnitConverter.A(UnitType, LowerBoundUnitSubType), UnitConverter.A(UnitType, 0), PropertyGridFeel.list, ResourceStrings.oo(), new GridPropertyBase<string>(() => UnitConverter.A(UnitType, LowerBoundUnitSubType), delegate(string value)
		{
			LowerBoundUnitSubType = UnitConverter.A(UnitType, value, false);
		}, null, () => UnitConverter.A(UnitType, null, UnitConverter.lxo.eTW), null, () => UnitType != UnitType.Unspecified, null, null, null)));
		PropertyGridItem upperBoundItem = new PropertyGridItem(ResourceStrings.oT(), item, UpperBound, double.PositiveInfinity, PropertyGridFeel.none, ResourceStrings.os(), new GridPropertyBase<double?>(() => UpperBound, delegate(double? value)
		{
			UpperBound = value;
		}, null, null, null, null, null, null, null));
		propertyList.Add(upperBoundItem);
		propertyList.Add(new PropertyGridItem(ResourceStrings.oU(), upperBoundItem, UnitConverter.A(UnitType, UpperBoundUnitSubType), UnitConverter.A(UnitType, 0), PropertyGridFeel.list, ResourceStrings.ot(), new GridPropertyBase<string>(() => UnitConverter.A(UnitType, UpperBoundUnitSubType), delegate(string value)
		{
			UpperBoundUnitSubType = UnitConverter.A(UnitType, value, false);
		}, null, () => UnitConverter.A(UnitType, null, UnitConverter.lxo.eTW), null, () => UnitType != UnitType.Unspecified, null, null, null)));
		propertyList.Add(new PropertyGridItem(ResourceStrings.oL(), item, ExcludeNaN, false, PropertyGridFeel.none, ResourceStrings.ok(), new GridPropertyBase<bool>(() => ExcludeNaN, delegate(bool value)
		{
			ExcludeNaN = value;
		}, null, null, null, null, null, null, null)));
		PropertyGridItem displayItem = PropertyGridItem.A(ResourceStrings.cS(), null, null, null, true);
		propertyList.Add(displayItem);
		propertyList.Add(new PropertyGridItem(ResourceStrings.oJ(), displayItem, DisplayName, Name, PropertyGridFeel.none, ResourceStrings.oi(), new GridPropertyBase<string>(() => DisplayName, delegate(string value)
		{
			DisplayName = value;
		}, null, null, null, null, null, null, null)));
		propertyList.Add(new PropertyGridItem(ResourceStrings.oK(), displayItem, UnitConverter.A(UnitType, DisplayUnitSubType), UnitConverter.A(UnitType, 0), PropertyGridFeel.list, ResourceStrings.oj(), new GridPropertyBase<string>(() => UnitConverter.A(UnitType, DisplayUnitSubType), delegate(string value)
		{
			DisplayUnitSubType = UnitConverter.A(UnitType, value, false);
		}, null, () => UnitConverter.A(UnitType, null, UnitConverter.lxo.eTW), null, () => UnitType != UnitType.Unspecified, null, null, null)));
		GridItemList displayList = propertyList;
		// A fixed display format. The getter always returns "G6" and the setter ignores its input,
		// so the item is informational.
		PropertyGridItem formatItem = new PropertyGridItem(ResourceStrings.oI(), displayItem, "G6", "G6", PropertyGridFeel.none, ResourceStrings.oh(), new GridPropertyBase<string>(() => "G6", delegate
		{
		}, null, null, null, null, null, null, null));
		formatItem.SetReadOnly(true);
		displayList.Add(formatItem);
		PropertyGridItem generalItem = PropertyGridItem.A(ResourceStrings.DE(), null, null, null, true);
		propertyList.Add(generalItem);
		// Only the Name item takes a validator. ValidateName vets a new value before the setter
		// runs, and nameError reports what the setter found.
		propertyList.Add(new PropertyGridItem(ResourceStrings.oQ(), generalItem, Name, null, PropertyGridFeel.none, ResourceStrings.op(), new GridPropertyBase<string>(() => Name, delegate(string value)
		{
			Name = value;
		}, ValidateName, null, () => nameError, null, null, null, null)));
		propertyList.Add(new PropertyGridItem(ResourceStrings.oH(), generalItem, Description, string.Empty, PropertyGridFeel.multilineedit, ResourceStrings.og(), new GridPropertyBase<string>(() => Description, delegate(string value)
		{
			Description = value;
		}, null, null, null, null, null, null, null)));
		// Add-in parameters appear only when the experiment has an add-in. Their category title is
		// formatted with the add-in's name.
		if (experiment.AddIn() != null)
		{
			PropertyGridItem addInItem = PropertyGridItem.A(string.Format(ResourceStrings.DA(), experiment.AddInName()), null, null, null, true);
			propertyList.Add(addInItem);
			foreach (IExperimentParameter parameter in GetParameterList())
			{
				// Parameters that are not ResponseParameter instances are skipped.
				if (!(parameter is ResponseParameter responseParameter))
				{
					continue;
				}
				PropertyGridFeel feel;
				// List-typed parameters get a drop-down, and all others a plain edit box.
				if (responseParameter.Type != ExperimentParameterType.List)
				{
					feel = PropertyGridFeel.edit;
				}
				else
				{
					feel = PropertyGridFeel.list;
				}
				// A parameter with a source key goes into a sub-category whose path joins the
				// add-in category with that key using "/". Parameters sharing a key are grouped,
				// and those without a key sit directly under the add-in category.
				PropertyGridItem parentItem = (string.IsNullOrEmpty(((ExperimentParameterBase)responseParameter).GetSourceKey()) ? addInItem : propertyList.AddCategory(addInItem.Cmf + "/" + ((ExperimentParameterBase)responseParameter).GetSourceKey()));
				// The descriptor routes gets, sets and validation through the add-in rather than
				// writing to the parameter directly.
				propertyList.Add(new PropertyGridItem(responseParameter.Name, parentItem, responseParameter.Value, null, feel, responseParameter.GetSourceLabel(), new ParameterPropertyDescriptor(responseParameter, experiment.AddIn())));
			}
		}
		return propertyList;
	}

	private bool ValidateName(string newName, ref string errorText)
	{
		// A name equal to the current one under NameComparer.a always passes, so the response
		// never clashes with itself. With no experiment there is nothing to check against.
		// Otherwise the experiment's TryValidateResponseName decides and fills errorText.
		if (!NameComparer.a(Name, newName) && experiment != null && !experiment.TryValidateResponseName(newName, ref errorText))
		{
			return false;
		}
		return true;
	}

	private void OnPropertyChanged(string propertyName)
	{
		if (PropertyChanged != null)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	internal void WriteXml(XmlWriter writer, XmlWriteContext context)
	{
		// Optional fields are written only when they differ from their defaults, which keeps saved
		// files minimal. Reading relies on absent fields keeping the defaults.
		writer.WriteStartElement(ElementName);
		XmlHelper.a(writer, "Name", Name);
		// DisplayName is omitted when it equals Name. That happens when no separate display name
		// is set, because the getter then returns Name.
		if (DisplayName != Name)
		{
			XmlHelper.a(writer, "DisplayName", DisplayName);
		}
		XmlHelper.a(writer, "Description", Description);
		XmlHelper.a(writer, "Expression", Expression);
		if (UnitType != UnitType.Unspecified)
		{
			XmlHelper.A(writer, "UnitType", UnitType);
			// The saved "Units" value holds the display subtype, and ReadAttributes assigns it
			// back to DisplayUnitSubType.
			XmlHelper.B(writer, "Units", UnitConverter.A(UnitType, DisplayUnitSubType));
		}
		if (ExcludeNaN)
		{
			XmlHelper.A(writer, "ExcludeNaN", ExcludeNaN);
		}
		if (Primary)
		{
			// Written only as "True" for the selected response, so no "Primary" is written for any
			// other response.
			XmlHelper.a(writer, "Primary", "True");
		}
		if (Objective != default(ResponseObjective))
		{
			XmlHelper.a(writer, "Objective", Objective.ToString());
		}
		if (LowerBound.HasValue)
		{
			// Bounds are child elements rather than attributes so they can carry their own units.
			// The number uses the invariant culture so files read the same in every locale.
			writer.WriteStartElement("LowerBound");
			if (UnitType != UnitType.Unspecified)
			{
				XmlHelper.B(writer, "Units", UnitConverter.A(UnitType, LowerBoundUnitSubType));
			}
			writer.WriteValue(LowerBound.Value.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
		if (UpperBound.HasValue)
		{
			writer.WriteStartElement("UpperBound");
			if (UnitType != UnitType.Unspecified)
			{
				XmlHelper.B(writer, "Units", UnitConverter.A(UnitType, UpperBoundUnitSubType));
			}
			writer.WriteValue(UpperBound.Value.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
		// Each parameter is cast to ResponseParameter to write it, so the list is expected to hold
		// only that type.
		if (parameters.Count > 0)
		{
			writer.WriteStartElement("Parameters");
			parameters.ForEach(delegate(IExperimentParameter parameter)
			{
				(parameter as ResponseParameter).WriteXml(writer);
			});
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	private bool ReadFromXml(XmlReader reader, LoadContext context, Experiment2 targetExperiment)
	{
		// XmlHelper.A is given two callbacks: one for the element's attributes and one per child
		// element. ReadChildElement reports whether it consumed the child.
		return XmlHelper.A(reader, ElementName, delegate(XmlReader attributeReader)
		{
			ReadAttributes(reader, attributeReader, targetExperiment);
		}, (XmlReader childReader) => ReadChildElement(childReader, context));
	}

	private void ReadAttributes(XmlReader reader, XmlReader attributeReader, Experiment2 targetExperiment)
	{
		// A blank or missing Name attribute leaves the name passed to the constructor. A name
		// equal to the current one is not reassigned, which avoids a redundant rename
		// notification.
		string text = attributeReader.GetAttribute("Name");
		if (!string.IsNullOrEmpty(text) && !NameComparer.a(Name, text))
		{
			// When CsvEscaping.b accepts the text, Name becomes CsvEscaping.a of it and
			// DisplayName keeps the text exactly as written.
			if (CsvEscaping.b(text))
			{
				Name = CsvEscaping.a(text);
				DisplayName = text;
			}
			else
			{
				Name = text;
			}
		}
		XmlHelper.A(reader, "DisplayName", delegate(string value)
		{
			DisplayName = value;
		});
		XmlHelper.A(reader, "Description", delegate(string value)
		{
			Description = value;
		});
		// An empty Expression attribute is ignored. A non-empty one is compiled immediately
		// against targetExperiment's model through the Expression setter.
		string text2 = attributeReader.GetAttribute("Expression");
		if (!string.IsNullOrEmpty(text2))
		{
			Expression = text2;
		}
		// UnitType must be read before Units, because the UnitType setter overwrites
		// DisplayUnitSubType and the bound units.
		XmlHelper.A<UnitType>(attributeReader, "UnitType", delegate(UnitType value)
		{
			UnitType = value;
		});
		// The display unit text is resolved against the UnitType just read.
		XmlHelper.A(attributeReader, "Units", delegate(string value)
		{
			DisplayUnitSubType = UnitConverter.A(UnitType, value, false);
		});
		XmlHelper.A(attributeReader, "ExcludeNaN", delegate(bool value)
		{
			ExcludeNaN = value;
		});
		// WriteXml emits this attribute only for the selected response, so reading it selects this
		// response in the target experiment.
		XmlHelper.A(attributeReader, "Primary", delegate(bool value)
		{
			targetExperiment.SelectResponse(this);
		});
		// These attribute forms of the bounds go through the nullable setters. The child elements
		// handled by ReadChildElement can also carry units.
		XmlHelper.A(attributeReader, "LowerBound", delegate(double value)
		{
			LowerBound = value;
		});
		XmlHelper.A(attributeReader, "UpperBound", delegate(double value)
		{
			UpperBound = value;
		});
		XmlHelper.A<ResponseObjective>(attributeReader, "Objective", true, delegate(ResponseObjective value)
		{
			Objective = value;
		});
	}

	private bool ReadChildElement(XmlReader reader, LoadContext context)
	{
		// Each branch returns true as soon as it recognises the child, so the order only matters
		// for speed. The first callback reads the bound's Units attribute and the second reads its
		// value.
		if (XmlHelper.A(reader, "LowerBound", delegate(XmlReader boundReader)
		{
			XmlHelper.A(boundReader, "Units", delegate(string value)
			{
				// Bound units are resolved using UnitType, which has already been set from the
				// attributes. UnitType's reset therefore happens before these units are applied
				// and does not undo them.
				LowerBoundUnitSubType = UnitConverter.A(UnitType, value, false);
			});
		}, ReadLowerBound))
		{
			return true;
		}
		if (XmlHelper.A(reader, "UpperBound", delegate(XmlReader boundReader)
		{
			XmlHelper.A(boundReader, "Units", delegate(string value)
			{
				UpperBoundUnitSubType = UnitConverter.A(UnitType, value, false);
			});
		}, ReadUpperBound))
		{
			return true;
		}
		// Each parameter element is read by ResponseParameter.ReadParameter with this response as
		// its owner. The child counts as handled only when a parameter is returned.
		return XmlHelper.A(reader, "Parameters", null, (XmlReader parameterReader) => ResponseParameter.ReadParameter(parameterReader, context, this) != null);
	}

	private bool ReadLowerBound(XmlReader reader)
	{
		string text = null;
		// Returns true whenever the element's text was read, even when it does not parse, so the
		// element counts as consumed. An unparsable value such as "abc" leaves the lower bound
		// unchanged.
		if (XmlHelper.A(reader, delegate(string value)
		{
			text = value;
		}))
		{
			double result;
			// NumberStyles.Any with the invariant culture accepts the form WriteXml produced, for
			// example "-2.5".
			if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				LowerBound = result;
			}
			return true;
		}
		return false;
	}

	private bool ReadUpperBound(XmlReader reader)
	{
		string text = null;
		if (XmlHelper.A(reader, delegate(string value)
		{
			text = value;
		}))
		{
			double result;
			// Same rules as ReadLowerBound: text that fails to parse leaves the upper bound
			// unchanged.
			if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				UpperBound = result;
			}
			return true;
		}
		return false;
	}

	internal static ExperimentResponse TryReadResponse(XmlReader reader, LoadContext context, Experiment2 targetExperiment)
	{
		// Any other element name returns null, so a caller can try several readers on the same
		// node.
		if (reader.Name == ElementName)
		{
			// "MyResponse" is only the starting name, and it is replaced when the element has a
			// non-empty Name attribute. Passing targetExperiment to the constructor makes
			// expression compilation possible during the read.
			ExperimentResponse response = new ExperimentResponse("MyResponse", targetExperiment);
			response.ReadFromXml(reader, context, targetExperiment);
			// The response is added to the experiment after reading, so the selection made while
			// reading "Primary" refers to a response that is not yet in Responses().
			targetExperiment.Responses().Add(response);
			return response;
		}
		return null;
	}

	public IExperimentParameter this[string name]
	{
		get
		{
			// Null and empty names throw instead of returning null. A name with no match under
			// NameComparer.a returns null through List.Find.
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

	/// <summary>
	/// Positional access goes straight to the list and throws for an index out of range.
	/// </summary>
	public IExperimentParameter this[int index] => GetParameterList()[index];

	public IEnumerator<IExperimentParameter> GetEnumerator()
	{
		return parameters.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return parameters.GetEnumerator();
	}

	/// <summary>
	/// Returns the live list, not a copy, so callers that add or remove entries change this
	/// response's parameters directly.
	/// </summary>
	public List<IExperimentParameter> GetParameterList()
	{
		return parameters;
	}

	public void Refresh(ReferenceKind referenceKind)
	{
		// Indirect changes, or an expression that failed to compile, trigger a recompile. A direct
		// change to an expression that already compiled keeps the current evaluator.
		if (referenceKind == ReferenceKind.Indirect || expressionError != null)
		{
			RecompileExpression();
		}
	}

	private void RecompileExpression()
	{
		// Assigning the current text back to itself rebuilds evaluator and expressionError. No
		// PropertyChanged is raised unless the evaluator's text differs from the previous value.
		Expression = Expression;
	}

	private void NotifyReferenceListener(Action<IParentObjectListener> action)
	{
		// With no compiled evaluator there is nothing to relay, so every UpdateFor call below does
		// nothing.
		if (evaluator != null)
		{
			// A new listener is built for each call around the current evaluator. Its callback
			// routes change kinds to OnReferenceChanged, and that can replace the evaluator.
			action.Invoke(ReferenceListenerFactory.Create(evaluator, delegate(ChangeKind changeKind)
			{
				OnReferenceChanged(changeKind);
			}, null));
		}
	}

	/// <summary>
	/// Each UpdateFor method below relays its arguments unchanged through NotifyReferenceListener,
	/// so it only has effect while the expression is compiled.
	/// </summary>
	public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectPropertyChange(property, changeType);
		});
	}

	public void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectStateChange(state, changeType);
		});
	}

	public void UpdateForParentObjectEventChange(EventDefinition elementEvent, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectEventChange(elementEvent, changeType);
		});
	}

	public void UpdateForParentObjectMemberElementChange(Element memberElement, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectMemberElementChange(memberElement, changeType);
		});
	}

	public void UpdateForParentObjectListChange(ListDefinition list, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectListChange(list, changeType);
		});
	}

	public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow tuple, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectListTupleChange(list, tuple, changeType);
		});
	}

	public void UpdateForParentObjectTableChange(Table2 table, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectTableChange(table, changeType);
		});
	}

	public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition columnProperty, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectTableColumnChange(table, columnProperty, changeType);
		});
	}

	public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow key, PropertyInstance index, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectTableKeyChange(table, key, index, changeType);
		});
	}

	public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectWorkScheduleChange(schedule, changeType);
		});
	}

	public void UpdateForParentObjectDayPatternChange(DayPattern2 pattern, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectDayPatternChange(pattern, changeType);
		});
	}

	public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 changeoverMatrix, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrix, changeType);
		});
	}

	public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectLookupTableChange(lookupTable, changeType);
		});
	}

	public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectRateTableChange(rateTable, changeType);
		});
	}

	public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModel, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModel, changeType);
		});
	}

	public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectTokenDefinitionChange(token, changeType);
		});
	}

	public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectLibraryDefinitionChange(library, changeType);
		});
	}

	public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectTransferPointChange(transferPoint, changeType);
		});
	}

	public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem expressionFunction, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectExpressionFunctionChange(expressionFunction, changeType);
		});
	}

	public void UpdateForParentObjectInputParameterChange(InputParameter2 inputParameter, ChangeKind changeType)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentObjectInputParameterChange(inputParameter, changeType);
		});
	}

	public void UpdateForParentElementFunctionHasDuplicateName(string elementFunctionName)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.UpdateForParentElementFunctionHasDuplicateName(elementFunctionName);
		});
	}

	/// <summary>
	/// Reference collection also goes through the evaluator listener, so an uncompiled expression
	/// reports no referenced objects.
	/// </summary>
	public void CollectReferencedObjects(IReferenceCollector collector)
	{
		NotifyReferenceListener(delegate(IParentObjectListener listener)
		{
			listener.CollectReferencedObjects(collector);
		});
	}

	private void OnReferenceChanged(ChangeKind changeKind)
	{
		// The default kind and CmE rebuild the evaluator from its current text.
		if (changeKind == default(ChangeKind) || changeKind == ChangeKind.CmE)
		{
			RecompileExpression();
		}
		else if (changeKind == ChangeKind.Cmd)
		{
			// For Cmd the evaluator is kept, but its current text is copied into expressionText.
			// This keeps the raw text in step with an evaluator whose text was changed through the
			// listener.
			expressionText = Expression;
			OnPropertyChanged("Expression");
		}
	}

	/// <summary>
	/// Adapts one add-in response parameter to the grid's property interface. Writes and validation
	/// go through the add-in so it can react to or reject values.
	/// </summary>
	private class ParameterPropertyDescriptor : IGridProperty
	{
		private ResponseParameter parameter;

		private IExperimentationAddIn addIn;

		internal ParameterPropertyDescriptor(ResponseParameter parameter, IExperimentationAddIn addIn)
		{
			this.parameter = parameter;
			this.addIn = addIn;
		}

		public void SetProperty(object value)
		{
			// Non-string values become null through the "as" cast before the add-in is told which
			// source key changed.
			parameter.Value = value as string;
			addIn.ResponseParameterValueChanged(parameter.GetSourceKey(), parameter);
		}

		public object GetProperty()
		{
			return parameter.Value;
		}

		public bool ValidateProperty(object value, ref string errorText)
		{
			// The add-in decides validity and can fill errorText. The value is converted with
			// ToString, so it must not be null.
			return addIn.ResponseParameterValueChanging(parameter.GetSourceKey(), parameter, value.ToString(), ref errorText);
		}

		public bool HasValidator()
		{
			return true;
		}

		public Type PropertyType => typeof(string);

		public Type ValueType => PropertyType;

		public bool IsVisible()
		{
			return true;
		}

		public bool IsEnabled()
		{
			return true;
		}

		public void SetEnabled(bool value)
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
			// Without an add-in there are no list choices. Otherwise the add-in's values for this
			// source key are copied into an array.
			if (addIn == null)
			{
				return null;
			}
			return new List<string>(addIn.GetResponseParameterListValues(parameter.GetSourceKey(), parameter)).ToArray();
		}

		public string ErrorText => null;

		public IObjectCollection GetChildren()
		{
			return null;
		}
	}
}
