using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace ValueProviders;

/// <summary>
/// Base for every experiment input parameter. Changes to name, unit type, units or analysis flags
/// are reported to the owning model, and each instance keeps its position in the owner's list so
/// run-time accumulators can be found by index.
/// </summary>
abstract class InputParameter2 : IItemDescriptor, PropertyGrid.IOwnershipCheck, PropertyGrid.IGridObject, INotifyPropertyChanged, Parsing.ISearchable
{
	readonly App.Facility.FacilityModel owner ;
	string     name ;

	DorvetecEnums.UnitType unitType ;

	int                    unitsIndex ;
	const bool             DefaultIncludeInSensitivity = true;
	const bool             DefaultIncludeInUncertainty = true;
	PropertyChangedEventHandler? propertyChanged ;

	int            listIndex ;
	protected abstract string NamePrefix { get; }

	[System.Reflection.Obfuscation(Exclude = true)]
	public abstract string Summary { get; }

	public abstract string Description { get; }

	public abstract string GetGridObjectClassName();

	protected abstract void             AddAdditionalProperties(PropertyGrid.GridItemList gridItemList);
	public abstract     string          ObjectType       { get; }
	public abstract     int             IconIndex        { get; }
	public abstract     string          XmlElementName   { get; }
	protected abstract  Engine.ExpressionValue GetSampleValueCore(AutoCompleteProviders.IRunSpaceContext tokenRunSpace, App.Facility.ObjectRunSpace objectRunSpace, App.Elements.ElementRunSpace experimentRunSpace, App.Elements.ElementRunSpace macroRunSpace, bool isPairedSampling, AutoCompleteProviders.UnitConversionsSet? ownerState, App.Bindings.IRuleReporter? errorReporter);

	/// <summary>
	/// Both analysis flags start on, and the name comes from the owner's unique-name generator
	/// using the subclass prefix. NamePrefix is abstract and read here, so a subclass must not
	/// depend on its own constructor having run to supply it.
	/// </summary>
	public InputParameter2(App.Facility.FacilityModel model)
	{
		includeInSensitivity = true;

		includeInUncertainty = true;

		owner = model;

		name = owner.GetUniqueName(NamePrefix + "InputParameter");

		// -1 marks a parameter that is not yet in a list; the owning list assigns the real index
		// on insert.
		SetListIndex(-1);
	}

	bool includeInSensitivity ;
	bool includeInUncertainty ;

	/// <summary>
	/// Gets the model that owns the input parameter.
	/// </summary>
	/// <returns></returns>
	public App.Facility.FacilityModel GetOwner(){ return owner;}

	public string Name
   {
      get { return name; }
      set
		{
			// Assigning the same name is a no-op, so the owner is not notified and no
			// PropertyChanged event fires.
			if (name == value)
			{
				return;
			}

			var oldName = name;

			name =  value;

			// The owner is told before listeners are, and gets the old name, which it needs to
			// find references to the previous name.
			owner.RenameInputParameter(this, oldName);

			OnPropertyChanged("Name");
		}
   }

	public virtual UnitType UnitType
	{
		get { return unitType; }
		set
		{
			if (unitType != value)
			{
				unitType = value;
				// Runs before the owner update so the owner sees the reset units index, not an
				// index that belonged to the old unit type.
				OnUnitTypeSet();
				GetOwner().Update(App.Facility.FacilityModel.ChangeKind.glt);
			}
		}
	}

	protected  virtual void OnUnitTypeSet()
	{
		// A units index only has meaning within one unit type, so a type change falls back to the
		// first unit.
		unitsIndex = 0;
	}

	/// <summary>
	/// The index of the units in which the samples are expressed.
	/// </summary>
	/// <returns></returns>
	public int GetUnitsIndex(){ return unitsIndex;}

	/// <summary>
	/// Sets the index of the units in which the samples are expressed.
	/// </summary>
	/// <returns></returns>
	public void SetUnitsIndex(int index)
	{
		if (unitsIndex != index)
		{
			unitsIndex = index;
			GetOwner().Update(App.Facility.FacilityModel.ChangeKind.glt);
		}
	}

	#region Sensitivity

	/// <summary>
	/// Returns true if this input is to be included in response sensitivity analysis.
	/// </summary>
	/// <returns></returns>
	public bool GetIncludeInSensitivity(){ return includeInSensitivity;}

	/// <summary>
	/// Sets to true if this input is to be included in response sensitivity analysis.
	/// </summary>
	/// <returns></returns>
	public void SetIncludeInSensitivity(bool include)
	{
		if (includeInSensitivity != include)
		{
			includeInSensitivity = include;
			GetOwner().Update(App.Facility.FacilityModel.ChangeKind.glt);
		}
	}

	/// <summary>
	/// Returns true if this input is to be included in uncertainty analysis
	/// and has data samples for bootstrapping in the given instance.
	/// </summary>
	/// <returns></returns>
	public bool CanBootstrapFrom(App.Model.ObjectInstance instance)
	{
		// Both conditions are needed: the flag alone cannot bootstrap without data, and data is
		// ignored when the flag is off.
		return includeInUncertainty && GetNumberOfDataSamplesForBootstrap(instance) > 0;
	}

	/// <summary>
	/// Returns true if this input is to be included in uncertainty analysis
	/// and has data samples for bootstrapping in the owner's parent element.
	/// </summary>
	/// <returns></returns>
	public bool CanBootstrap()
	{
		return CanBootstrapFrom(owner.ParentElement);
	}

	/// <summary>
	/// Sets to true if this input is to be included in uncertainty analysis.
	/// </summary>
	/// <returns></returns>
	public void SetIncludeInUncertainty(bool include)
	{
		if (includeInUncertainty != include)
		{
			includeInUncertainty = include;
			GetOwner().Update(App.Facility.FacilityModel.ChangeKind.glt);
		}
	}

	#endregion

	public virtual PropertyGrid.IParentObjectListener ChildObjectChangeListener
	{
		get { return null; }
	}

	public virtual bool IsHistogramable
	{
		get { return true; }
	}

	public string GetGridObjectDescription()
	{
		return AddInContexts.ResourceStrings.QU();
	}

	public string GetGridObjectInstanceName()
	{
		return Name;
	}

	protected virtual bool ShowUnitType
	{
		get { return true; }
	}

	public PropertyGrid.GridItemList GetGridPropertyItemList(PropertyGrid.GridItemList gridItemList, App.Model.PropertyGridContext activeElement)
	{
		var generalGroup = gridItemList.AddCategory(AddInContexts.ResourceStrings.DE());
		var unitsGroup = gridItemList.AddCategory(AddInContexts.ResourceStrings.df());

		gridItemList.Add(new PropertyGrid.PropertyGridItem(AddInContexts.ResourceStrings.Ri(), generalGroup, Name, string.Empty, PropertyGridFeel.edit, AddInContexts.ResourceStrings.RI(), new GridPropertyBase<string>(
			() => Name,
			value => Name = value,
			CanRenameTo)));

		gridItemList.Add(new PropertyGrid.PropertyGridItem(AddInContexts.ResourceStrings.Qv(), generalGroup, GetIncludeInSensitivity(), true, PropertyGridFeel.list, AddInContexts.ResourceStrings.QV(), new GridPropertyBase<bool>(
			() => GetIncludeInSensitivity(),
			value => SetIncludeInSensitivity(value))));

		// The grid shows CanBootstrap rather than the raw flag, so it reads false whenever there
		// is no data, even if the flag is set.
		gridItemList.Add(new PropertyGrid.PropertyGridItem(AddInContexts.ResourceStrings.Qw(), generalGroup, CanBootstrap(), true, PropertyGridFeel.list, AddInContexts.ResourceStrings.QW(), new GridPropertyBase<bool>(
			() => CanBootstrap(),
			value => SetIncludeInUncertainty(value), null, null, null, null,
			// Only settable when there's correlated historical data
			() => GetNumberOfDataSamplesForBootstrap(GetOwner().ParentElement) > 0)));

		gridItemList.Add(new PropertyGrid.PropertyGridItem(AddInContexts.ResourceStrings.RB(), unitsGroup, UnitType, DorvetecEnums.UnitType.Unspecified, PropertyGridFeel.list, AddInContexts.ResourceStrings.Rb(), new GridPropertyBase<DorvetecEnums.UnitType>(
			() => UnitType,
			value => UnitType = value, null, null, null, () => ShowUnitType)));

		AddAdditionalProperties(gridItemList);

		return gridItemList;
	}

	public object Item
	{
		get { return this; }
	}

	public string Group
	{
		get { return "Input Parameters"; }
	}

	public int GroupImportance
	{
		get { return 0; }
	}

	public string DisplayName
	{
		get { return Name; }
	}

	public string Category
	{
		get { return null; }
	}

	public int StateIconIndex
	{
		get { return -1; }
	}

	public Image Icon
	{
		get { return null; }
	}

	public void Rename(string newName)
	{
		Name = newName;
	}

	public bool CanRenameTo(string newName, ref string errorMessage)
	{
		string validationError = null;

		if (!Parsing.NameValidator.TryValidateName(newName, ref validationError))
		{
			errorMessage = validationError;
			return false;
		}

		// A name that compares equal to the current one under the name comparer skips the owner's
		// uniqueness check, so a case-only rename is not rejected as a clash with itself.
		if (!Csv.NameComparer.a(Name, newName) && !owner.IsValidIdentifier(newName, ref errorMessage))
		{
			return false;
		}

		return true;
	}

	public bool IsOwnedBy(App.Model.PropertyGridContext experimentStateManager)
	{
		return owner == experimentStateManager;
	}

	/// <summary>
	/// Lock-free add and remove: retry the compare-exchange until no other thread changed the
	/// handler list between the read and the swap.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged
	{
		add
		{
			var current = propertyChanged;
			PropertyChangedEventHandler comparand;

			do
			{
				comparand = current;
				var combined = (PropertyChangedEventHandler) Delegate.Combine(comparand, value);
				current = Interlocked.CompareExchange(ref propertyChanged, combined, comparand);
			}
			while (current != comparand);
		}
		remove
		{
			var current = propertyChanged;
			PropertyChangedEventHandler comparand;

			do
			{
				comparand = current;
				var combined = (PropertyChangedEventHandler) Delegate.Remove(comparand, value);
				current = Interlocked.CompareExchange(ref propertyChanged, combined, comparand);
			}
			while (current != comparand);
		}
	}

	protected void OnPropertyChanged(string propertyName)
	{
		propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public string ProjectItemName()
	{
		return owner.Runtime.Name;
	}

	/// IItemDescriptor - - -

	public string ItemName()
	{
		return Name;
	}

	public string ItemTypeName()
	{
		return GetGridObjectClassName();
	}

	public string GetNameForKey(object key)
	{
		return key == AutoCompleteProviders.SearchKeys.DPu ? "Name" : null;
	}

	public string GetDisplayNameForKey(object key)
	{
		return key == AutoCompleteProviders.SearchKeys.DPu ? "Name" : null;
	}

	public string SearchableValueFor(object key)
	{
		return key == AutoCompleteProviders.SearchKeys.DPu ? Name : null;
	}

	public void SubmitToSearch(Parsing.ISearchSink searchContext, AddInRegistry.ExperimentRunner parseTreeNodePool)
	{
		searchContext.SetSearchItem(this, AutoCompleteProviders.SearchKeys.DPu, parseTreeNodePool);
	}

	#region Xml Serialization

	/// <summary>
	/// Writes the content that is specific to the derived input parameter type.
	/// </summary>
	/// <param name="writer"></param>
	public virtual void WriteXmlBody(XmlWriter writer)
	{
	}

	public virtual bool ReadXmlBody(XmlReader reader, AddInContexts.LoadContext context)
	{
		return false;
	}

	public void WriteXml(XmlWriter writer)
	{
		writer.WriteStartElement(XmlElementName);
		Parsing.XmlHelper.B(writer, "Name", Name);
		Parsing.XmlHelper.A(writer, "UnitType", UnitType);

		// Flags are written only when false because true is the default; a missing attribute reads
		// back as included.
		if (!GetIncludeInSensitivity())
		{
			Parsing.XmlHelper.a(writer, "IncludeInResponseSensitivity", GetIncludeInSensitivity());
		}

		if (!includeInUncertainty)
		{
			Parsing.XmlHelper.a(writer, "IncludeInSampleSizeError", includeInUncertainty);
		}

		// Units are stored by name, not index, and only when they differ from the first unit of a
		// non-unitless type.
		if (GetUnitsIndex() != 0 && UnitType != DorvetecEnums.UnitType.Unspecified)
		{
			Parsing.XmlHelper.a(writer, "Units", Csv.UnitConverter.A(UnitType, GetUnitsIndex()));
		}

		WriteXmlBody(writer);
		writer.WriteEndElement();
	}

	protected void ReadXml(XmlReader reader, AddInContexts.LoadContext context)
	{
		// Files older than format 104 had no uncertainty option, so those parameters load with it
		// off unless the file sets it.
		if (context.L() < 104)
		{
			SetIncludeInUncertainty(false);
		}

		Parsing.XmlHelper.A(reader, XmlElementName, (elementReader) =>
		{
			var readName = string.Empty;
			Parsing.XmlHelper.A(elementReader, "Name", (value) => readName = value);

			if (!string.IsNullOrEmpty(readName) && !Csv.NameComparer.a(Name, readName))
			{
				// In this import format the name is made unique against the owner so an imported
				// parameter cannot collide with an existing one.
				if (context.d() == AddInContexts.LoadContext.ExperimentFormat.DQw && GetOwner() != null)
				{
					Name = GetOwner().GetUniqueName(readName, false);
				}
				else
				{
					Name = readName;
				}
			}

			Parsing.XmlHelper.A(elementReader, "UnitType", (Dorvetec.DorvetecEnums.UnitType value) =>
			{
				UnitType = value;
			});

			// Both the current and the older attribute names are read; if both are present, the
			// one read later wins.
			Parsing.XmlHelper.A(reader, "IncludeInSensitivity", (value) =>
			{
				SetIncludeInSensitivity(value);
			});

			Parsing.XmlHelper.A(reader, "IncludeInUncertainty", (value) =>
			{
				SetIncludeInUncertainty(value);
			});

			Parsing.XmlHelper.A(reader, "IncludeInResponseSensitivity", (value) =>
			{
				SetIncludeInSensitivity(value);
			});

			Parsing.XmlHelper.A(reader, "IncludeInSampleSizeError", (value) =>
			{
				SetIncludeInUncertainty(value);
			});

			// Units are read after UnitType because the unit name is resolved against the unit
			// type just loaded.
			var units = reader.GetAttribute("Units");
			if (units != null)
			{
				SetUnitsIndex(Csv.UnitConverter.A(UnitType, units, false));
			}
			// An unknown unit name resolves to -1, which falls back to the first unit.
			if (GetUnitsIndex() == -1)
			{
				SetUnitsIndex(0);
			}
		}, (elementReader) => ReadXmlBody(reader, context));
	}

	/// <summary>
	/// Each known subclass reader is tried in turn; null means the element matched none of them.
	/// </summary>
	public static InputParameter2 ReadInputParameter(XmlReader reader, AddInContexts.LoadContext context, App.Facility.FacilityModel model)
	{
		var expressionProperty = App.Properties.ExpressionProperty.ReadInputParameter(reader, context, model);

		if (expressionProperty != null)
		{
			return expressionProperty;
		}

		var distribution = App.Properties.InputDistribution.ReadInputParameter(reader, context, model);

		if (distribution != null)
		{
			return distribution;
		}

		var tableColumn = App.Properties.TableColumnParameter.ReadInputParameter(reader, context, model);

		if (tableColumn != null)
		{
			return tableColumn;
		}

		return null;
	}

	#endregion

	/// <summary>
	/// Returns the run that the sampling is recorded in
	/// </summary>
	/// <param name="objectRunSpace"></param>
	/// <param name="tokenRunSpace" />
	/// <returns></returns>
	[return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull("objectRunSpace")]
	protected AddInRegistry.SimulationRun GetSampleRunSpace(App.Facility.ObjectRunSpace objectRunSpace, AutoCompleteProviders.IRunSpaceContext tokenRunSpace)
	{
		// Prefers the object run space and falls back to the token's parent run space; null only
		// when both are missing.
		return objectRunSpace != null ? ((App.Elements.ElementRunSpace)objectRunSpace).GetRunSpaceContext() : ((App.Elements.ElementRunSpace)tokenRunSpace?.ParentObjectRunSpace)?.GetRunSpaceContext();
	}

	/// <summary>
	/// Gets a sample and records it so we get the proper uncertainty analysis results.
	/// </summary>
	/// <param name="tokenRunSpace"></param>
	/// <param name="objectRunSpace"></param>
	/// <param name="experimentRunSpace"></param>
	/// <param name="macroRunSpace"></param>
	/// <param name="isPairedSampling" />
	/// <param name="ownerState" />
	/// <param name="errorReporter"> </param>
	/// <returns></returns>
	public Engine.ExpressionValue GetSampleValue(AutoCompleteProviders.IRunSpaceContext tokenRunSpace, App.Facility.ObjectRunSpace objectRunSpace, App.Elements.ElementRunSpace experimentRunSpace, App.Elements.ElementRunSpace macroRunSpace, bool isPairedSampling, AutoCompleteProviders.UnitConversionsSet? ownerState, App.Bindings.IRuleReporter errorReporter )
	{
		var sample = GetSampleValueCore(tokenRunSpace, objectRunSpace, experimentRunSpace, macroRunSpace, isPairedSampling, ownerState, errorReporter);
		var run = GetSampleRunSpace(objectRunSpace, tokenRunSpace);
		// A sample is recorded only when the run has an accumulator for this parameter; otherwise
		// it is just returned.
		var accumulator = FindAccumulator(run);

		if (accumulator != null)
		{
			accumulator.AddSample(sample.GetNumber());
		}

		return sample;
	}

	internal PropertyGrid.ParameterAccumulator CreateAccumulator()
	{
		return new PropertyGrid.ParameterAccumulator(this);
	}

	public int GetListIndex()
	{
		return listIndex;
	}

	public void SetListIndex(int index)
	{
		listIndex = index;
	}

	internal PropertyGrid.ParameterAccumulator FindAccumulator(AddInRegistry.SimulationRun run)
	{
		if (run == null)
		{
			return null;
		}

		var slots = run.GetRootRunSpace().ConnectionSlots;

		// The slot at this parameter's list index is used only if it belongs to this very
		// instance, which guards against a stale index after the list changed.
		if (slots != null && GetListIndex() < slots.Length)
		{
			var accumulator = slots[GetListIndex()];

			if (accumulator.GetParameter() == this)
			{
				return accumulator;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the number of data samples that can be used for input parameter bootstrapping for a specific experiment
	/// Derived classes should override this to specify appropriate behavior.  The default contract is to return 0 if the input
	/// does not allow correlated historical values during uncertainty analysis bootstrapping.
	/// </summary>
	/// <returns></returns>
	public virtual int GetNumberOfDataSamplesForBootstrap(App.Model.ObjectInstance instance)
	{
		return 0;
	}

	/// <summary>
	/// This method returns the data sample to use in the bootstrapped uncertainty analysis run using the
	/// experiment's random stream. The default contract is to return an unspecified value if the input does not
	/// allow correlated historical values during uncertainty analysis bootstrapping.
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="experimentRandomNumberStream"></param>
	/// <returns></returns>
	public virtual Engine.ExpressionValue GetBootstrapSample(App.Model.ObjectInstance instance, App.Collections.RandomNumberSource experimentRandomNumberStream)
	{
		return Engine.ExpressionValue.AnyValue;
	}

	/// <summary>
	/// This method returns the user defined portion of the sum of samples so that the sum can be subtracted
	/// later to be replaced with bootstrapped or new multisample sum. Inputs that don't add to the overall sum
	/// of their addend's usage within a user variable expression can override this method to return 0.
	/// </summary>
	/// <param name="sample"></param>
	/// <returns></returns>
	public virtual double GetSumOfSamplesAddend(double sample)
	{
		return sample;
	}

	/// <summary>
	/// This method computes the sample moments from the bootstrap (data) distribution.
	/// The default returns empty moments.
	/// </summary>
	/// <param name="instance"></param>
	/// <returns></returns>
	public virtual PropertyGrid.SampleMoments CalculateMoments(App.Model.ObjectInstance instance)
	{
		return PropertyGrid.SampleMoments.Empty;
	}
}
