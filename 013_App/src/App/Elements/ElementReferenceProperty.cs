/*
 * Describes a property whose value refers to another model element, and how it is shown, matched
 * and saved. The target is set either by a CLR element class type or, for user elements, by a
 * GUID; a null class type means "any element". The class type drives a lazily cached element
 * definition and its name, which autocomplete, grid display, XML output and initial-value handling
 * all read. The reference type controls whether an initial-values collection is exposed. XML
 * reading decides between the class type and the GUID from a single "Type" attribute, and writing
 * mirrors that choice while leaving out default values.
 */
namespace App.Elements;

[Dorvetec.Containers.PropertyDefinitionName("ElementProperty")]
[Dorvetec.Containers.PropertyDefinitionFactory(typeof(ValueProviders.PropertyDescriptorProvider))]
internal class ElementReferenceProperty : App.Model.PropertyDefinition, GalteZa.IElementReferencePropertyDefinition, GalteZa.IPropertyDefinition, GalteZa.IElementReferenceTableColumn
{
	/// <summary>
	/// Null means the property accepts any element. When this is non-null, SetElementClassType
	/// guarantees it is assignable to Element.
	/// </summary>
	private System.Type elementClassType;

	/// <summary>
	/// Identifies a user element definition. This is used when the class type is UserElement, and
	/// in the guid-based lookups that happen when the class type is null.
	/// </summary>
	private System.Guid elementGuid;

	/// <summary>
	/// Defaults to true. The XML writer emits this flag only when it is false and only for
	/// ProcessElement targets, so a missing attribute loads as true.
	/// </summary>
	public bool AllowProcessInputArguments = true;

	/// <summary>
	/// Lazily filled by GetCachedDefinition and replaced on every SetElementClassType call. It may
	/// stay null when no registered definition has a matching ElementType.
	/// </summary>
	private ElementDefinitionBase cachedDefinition;

	/// <summary>
	/// Cache for GetDefinitionName. SetElementClassType clears it so the name is looked up again
	/// against the new type.
	/// </summary>
	private string definitionName;

	public bool AllowProcessReturnValues = true;

	private bool requiredValue;

	/// <summary>
	/// Has an effect only while elementClassType is null; see IsAnyElementWithDefault.
	/// </summary>
	private bool displayJustObjectInstanceSelections = DefaultDisplayJustObjectInstanceSelections;

	private const bool DefaultDisplayJustObjectInstanceSelections = true;

	private GalteZa.ElementReferenceType referenceType;

	/// <summary>
	/// Created on first use by GetInitialPropertyValues. The Name setter and NotifyPropertyRemoved
	/// forward notifications to it only after it exists.
	/// </summary>
	private ValueProviders.PendingOperation initialValues;

	private const string InitialValuesElementName = "AutoCreateInitialValues";

	private const string InitialValueElementName = "AutoCreateInitialValue";

	[System.Runtime.CompilerServices.SpecialName]
	public System.Guid GetElementGuid()
	{
		return elementGuid;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetElementGuid(System.Guid value)
	{
		elementGuid = value;
	}

	public ElementReferenceProperty(string name)
		: this(name, (System.Type)null)
	{
	}

	/// <summary>
	/// Leaving elementType null produces an any-element reference. The field is assigned directly
	/// here, which skips the Element check and definition refresh done by SetElementClassType.
	/// </summary>
	public ElementReferenceProperty(string name, System.Type elementType)
		: base(name)
	{
		duQ = NullString;
		duY = Dorvetec.DataFormat.List;
		elementClassType = elementType;
		// Only ProcessElement targets pass the Processes filter value to base.A.
		if (elementClassType == typeof(global::App.Facility.ProcessElement))
		{
			base.A(Dorvetec.DorvetecEnums.PropertyValueListFilterType.Processes);
		}
	}

	public static ElementReferenceProperty CreateWithElementType<T>(string name, System.Nullable<bool> required = default(System.Nullable<bool>)) where T : Element
	{
		ElementReferenceProperty property = new ElementReferenceProperty(name, typeof(T));
		// When required is null, RequiredValue keeps its field default of false.
		if (required.HasValue)
		{
			property.RequiredValue = required.Value;
		}
		return property;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public System.Type GetElementClassType()
	{
		return elementClassType;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetElementClassType(System.Type value)
	{
		// Null is allowed and means any element. Any other type must derive from Element, or an
		// ArgumentException is thrown before any state changes.
		if (value != (System.Type)null && !typeof(Element).IsAssignableFrom(value))
		{
			throw new System.ArgumentException("elementClassType is not a subclass of ElementDefinition");
		}
		elementClassType = value;
		// The name cache is cleared and the definition is looked up again, so both follow the new
		// type. For a null type, Find may return a definition whose ElementType is null, or null.
		definitionName = null;
		cachedDefinition = ElementDefinitionBase.GetAllDefinitions(duy.dvG.HXo).Find(IsElementClassTypeMatch);
	}

	public override bool IsSamePropertyType(App.Model.PropertyDefinition other)
	{
		if (base.IsSamePropertyType(other))
		{
			ElementReferenceProperty property = other as ElementReferenceProperty;
			if (property != null)
			{
				// The class type takes precedence over the GUID. Two untyped references with an
				// empty GUID are never the same type, because control falls through to false.
				if (GetElementClassType() != (System.Type)null)
				{
					return GetElementClassType() == property.GetElementClassType();
				}
				if (GetElementGuid() != System.Guid.Empty)
				{
					return GetElementGuid() == property.GetElementGuid();
				}
			}
		}
		return false;
	}

	public override string Name
	{
		get
		{
			return base.Name;
		}
		set
		{
			base.Name = value;
			// Keeps the initial-values collection informed of the new owner name, since it reads
			// that name through the GetOwnerName callback.
			initialValues?.NotifyRenamed();
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ElementDefinitionBase GetCachedDefinition()
	{
		// The lookup is repeated on every call while no definition matches, because only a
		// non-null result stays cached.
		if (cachedDefinition == null)
		{
			cachedDefinition = ElementDefinitionBase.GetAllDefinitions(duy.dvG.HXo).Find(HasElementClassType);
		}
		return cachedDefinition;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ElementDefinitionBase GetDefinition()
	{
		// A non-empty GUID wins over the class type. The user element definition is rebuilt from
		// the stored registry on every call rather than cached.
		if (elementGuid != System.Guid.Empty)
		{
			return new global::App.Tokens.UserElementDefinition(global::App.Tokens.UserElementDefinition.GetStoredDefinition(HwY).GetDefinitionFor(elementGuid), HwY).DefaultDefinition;
		}
		return GetCachedDefinition();
	}

	[System.Runtime.CompilerServices.SpecialName]
	public string GetDefinitionName()
	{
		// A null result is not cached, so the lookup runs again on later calls until a definition
		// is found.
		if (definitionName == null)
		{
			ElementDefinitionBase definition = GetCachedDefinition();
			if (definition != null)
			{
				definitionName = definition.Name;
			}
		}
		return definitionName;
	}

	public override bool QualifyAsValidReference(App.Model.PropertyDefinition other)
	{
		if (base.QualifyAsValidReference(other))
		{
			// An untyped reference accepts another element reference or an object reference. A
			// typed one requires the exact same class type.
			if (elementClassType == (System.Type)null)
			{
				if (!(other is ElementReferenceProperty))
				{
					return other is global::App.Properties.ObjectReferenceProperty;
				}
				return true;
			}
			if ((other as ElementReferenceProperty).elementClassType == elementClassType)
			{
				return true;
			}
		}
		return false;
	}

	public override App.Model.PropertyInstance CreateInstance(App.Model.TableRow row)
	{
		return new ObjectReferenceProperty(this, row);
	}

	internal override global::App.Expressions2.IValueSource ValueProvider
	{
		get
		{
			// A new provider is built on every access. It receives a snapshot of the class type,
			// GUID, reference type and the any-element display flag.
			return new ValueProviders.ReferenceValueProvider(this, elementClassType, NullString, elementGuid, ReferenceType, bD(), IsAnyElementWithDefault());
		}
	}

	public override ElementDefinitionBase ElementReferenceValueType => GetCachedDefinition();

	public override bool ElementReferenceValueIsAnyElement => elementClassType == (System.Type)null;

	public override string GetGridObjectClassName()
	{
		// Falls back to "Element". For example, when the class type is null and the GUID lookup
		// yields no definition, the formatted text uses "Element". The chosen name is CSV-escaped
		// before it is placed into the resource format string.
		string text = "Element";
		if (elementClassType != (System.Type)null && GetDefinitionName() != null)
		{
			text = GetDefinitionName();
		}
		else
		{
			// Reached when the class type is null or no definition name was found. The stored
			// registry is searched by this property's GUID, and the null-conditional operator
			// guards against a missing registry.
			GalteZa.Extensions.IElementDefinition definition = global::App.Tokens.UserElementDefinition.GetStoredDefinition(duy.dvG.HXo)?.GetDefinitionFor(GetElementGuid()).Definition;
			if (definition != null)
			{
				text = definition.Name;
			}
		}
		return string.Format(global::AddInContexts.ResourceStrings.JE(), (object)global::App.ResourceLocations.CsvEscaping.A(text));
	}

	public override string GetGridObjectDescription()
	{
		return global::AddInContexts.ResourceStrings.Jg();
	}

	private ElementDefinitionBase GetAutoCompleteDefinition()
	{
		// A user element definition found by GUID is preferred. If the GUID is empty, the registry
		// is missing or the GUID has no definition, HXE is returned instead.
		if (GetElementGuid() != System.Guid.Empty)
		{
			global::App.Definitions.IDefinitionRegistry registry = global::App.Tokens.UserElementDefinition.GetStoredDefinition(HwY);
			if (registry != null)
			{
				global::App.Definitions.ElementDefinitionInfo definitionFor = registry.GetDefinitionFor(GetElementGuid());
				if (definitionFor.Definition != null)
				{
					return new global::App.Tokens.UserElementDefinition(definitionFor, HwY).DefaultDefinition;
				}
			}
		}
		return HXE;
	}

	public override void GetAutoCompleteChoices(System.Collections.Generic.List<global::App.Memory.AutoCompleteChoice> choices, global::App.Memory.AutoCompleteOptions options, global::App.Facility.FacilityModel model)
	{
		base.GetAutoCompleteChoices(choices, options, model);
		ElementDefinitionBase definition = GetAutoCompleteDefinition();
		// The final argument is true when the definition is a FacilityModel or a TokenDefinition.
		// The same test is used in GetAutoCompleteObject so that both paths agree.
		global::App.Memory.AutoCompleteHelper.AddAutoCompleteChoices(definition, choices, options, model, definition is global::App.Facility.FacilityModel || definition is global::App.Tokens.TokenDefinition);
	}

	public override global::App.Memory.IAutoCompleteSource GetAutoCompleteObject(string text, global::App.Memory.AutoCompleteOptions options, global::App.Facility.FacilityModel model)
	{
		ElementDefinitionBase definition = GetAutoCompleteDefinition();
		global::App.Memory.IAutoCompleteSource source = global::App.Memory.AutoCompleteHelper.FindAutoCompleteObject(definition, text, options, model, definition is global::App.Facility.FacilityModel || definition is global::App.Tokens.TokenDefinition);
		if (source != null)
		{
			return source;
		}
		// The base lookup runs only when the element-aware search finds nothing.
		return base.GetAutoCompleteObject(text, options, model);
	}

	public override global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, App.Model.PropertyGridContext context)
	{
		base.GetGridPropertyItemList(items, context);
		// The first category holds the two process flags. Their show and enable callbacks limit
		// them to ProcessElement targets.
		global::PropertyGrid.PropertyGridItem parentItem = items.AddCategory(global::AddInContexts.ResourceStrings.df());
		items.Add(new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.Jc(), parentItem, AllowProcessInputArguments, true, Dorvetec.PropertyGridFeel.none, global::AddInContexts.ResourceStrings.JC(), (global::PropertyGrid.IGridProperty)new ValueProviders.GridPropertyBase<bool>(GetAllowProcessInputArguments, SetAllowProcessInputArguments, (global::PropertyGrid.PropertyValidator<bool>)null, (System.Func<string[]>)null, (System.Func<string>)null, ShowAllowProcessInputArguments, EnableAllowProcessInputArguments, (System.Func<global::PropertyGrid.IObjectCollection>)null, (System.Func<System.Drawing.Color>)null)));
		items.Add(new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.Jd(), parentItem, AllowProcessReturnValues, true, Dorvetec.PropertyGridFeel.none, global::AddInContexts.ResourceStrings.JD(), (global::PropertyGrid.IGridProperty)new ValueProviders.GridPropertyBase<bool>(GetAllowProcessReturnValues, SetAllowProcessReturnValues, (global::PropertyGrid.PropertyValidator<bool>)null, (System.Func<string[]>)null, (System.Func<string>)null, ShowAllowProcessReturnValues, EnableAllowProcessReturnValues, (System.Func<global::PropertyGrid.IObjectCollection>)null, (System.Func<System.Drawing.Color>)null)));
		global::PropertyGrid.PropertyGridItem parentItem2 = items.AddCategory(global::AddInContexts.ResourceStrings.cP());
		// The reference-type row uses its own grid item. Edits therefore pass through
		// ApplyReferenceType, which can hand back a restorable result.
		items.Add(new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.Jh(), parentItem2, (object)ReferenceType, (object)GalteZa.ElementReferenceType.Reference, Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.JH(), (global::PropertyGrid.IGridProperty)new ReferenceTypeGridItem(this)));
		// The initial-values row is a button that shows a row-count summary and edits through the
		// collection returned by GetInitialValuesCollection. Its string setter does nothing, and
		// the row is visible only when ReferenceType is Create.
		items.Add(new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.JG(), parentItem2, GetInitialValuesSummary(), GetInitialValuesSummary(), Dorvetec.PropertyGridFeel.button, global::AddInContexts.ResourceStrings.Jf(), (global::PropertyGrid.IGridProperty)new ValueProviders.GridPropertyBase<string>(GetInitialValuesText, delegate(string value)
		{
		}, (global::PropertyGrid.PropertyValidator<string>)null, (System.Func<string[]>)null, (System.Func<string>)null, ShowInitialValues, (System.Func<bool>)null, GetInitialValuesCollection, (System.Func<System.Drawing.Color>)null)));
		// This row displays the combined value from IsAnyElementWithDefault. It is shown and
		// enabled only for untyped references.
		items.Add(new global::PropertyGrid.PropertyGridItem(global::AddInContexts.ResourceStrings.Je(), parentItem2, IsAnyElementWithDefault(), IsAnyElementWithDefault(), Dorvetec.PropertyGridFeel.list, global::AddInContexts.ResourceStrings.JF(), (global::PropertyGrid.IGridProperty)new ValueProviders.GridPropertyBase<bool>(GetDisplayJustObjectInstanceSelections, ApplyDisplayJustObjectInstanceSelections, (global::PropertyGrid.PropertyValidator<bool>)null, (System.Func<string[]>)null, (System.Func<string>)null, ShowDisplayJustObjectInstanceSelections, EnableDisplayJustObjectInstanceSelections, (System.Func<global::PropertyGrid.IObjectCollection>)null, (System.Func<System.Drawing.Color>)null)));
		return items;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool GetRequiredValue()
	{
		return requiredValue;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetRequiredValue(bool value)
	{
		requiredValue = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public bool IsAnyElementWithDefault()
	{
		// The stored flag is reported only for any-element references. A typed reference always
		// yields false here, whatever the field holds.
		if (elementClassType == (System.Type)null)
		{
			return displayJustObjectInstanceSelections;
		}
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public void SetDisplayJustObjectInstanceSelections(bool value)
	{
		displayJustObjectInstanceSelections = value;
	}

	public override void NotifyPropertyRemoved()
	{
		initialValues?.NotifyRemoved();
	}

	public GalteZa.ElementReferenceType ReferenceType
	{
		get
		{
			return referenceType;
		}
		set
		{
			ApplyReferenceType(value, null);
		}
	}

	private object ApplyReferenceType(GalteZa.ElementReferenceType value, object state)
	{
		// Setting the current value again returns null and triggers no notification.
		if (value != ReferenceType)
		{
			GalteZa.ElementReferenceType previous = ReferenceType;
			referenceType = value;
			if (duy != null)
			{
				// Passes the previous and new reference types, along with the caller's state, to
				// duy.A and returns its result. When duy is null, the field still changes but null
				// is returned.
				return duy.A(this, duy, previous, ReferenceType, state);
			}
		}
		return null;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public ValueProviders.PendingOperation GetInitialPropertyValues()
	{
		if (initialValues == null)
		{
			// The collection gets callbacks rather than values, so it reads the target
			// definition's properties and the owner name at the moment it needs them.
			initialValues = new ValueProviders.PendingOperation(null, false, GetDefinitionProperties, GetOwnerName);
		}
		return initialValues;
	}

	GalteZa.IElementReferenceInitialValuesCollection GalteZa.IElementReferencePropertyDefinition.InitialPropertyValues
	{
		get
		{
			// The collection is exposed through the interface only for Create references. Internal
			// callers use GetInitialPropertyValues, which always returns it.
			if (referenceType != GalteZa.ElementReferenceType.Create)
			{
				return null;
			}
			return GetInitialPropertyValues();
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	private string GetInitialValuesSummary()
	{
		// For example, a collection with 3 entries yields "3 Rows". Calling this creates the
		// collection if it does not exist yet.
		return $"{GetInitialPropertyValues().Count} Rows";
	}

	public override string XmlTypeName
	{
		get
		{
			// Network element references are written under a separate XML type name. All other
			// references use "ElementProperty".
			if (elementClassType == typeof(global::App.Inventory.NetworkElementInstance))
			{
				return "NetworkProperty";
			}
			return "ElementProperty";
		}
	}

	protected override void WriteXmlAttributes(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context, App.Model.PropertyDefinitionSet definitions)
	{
		base.WriteXmlAttributes(writer, context, definitions);
		if (GetElementClassType() != (System.Type)null)
		{
			string text = null;
			// UserElement targets are saved as their GUID, and other types as their definition
			// name. This matches ReadXmlAttributes, which first tries the name and then parses a
			// GUID.
			if (GetElementClassType() == typeof(global::App.Tokens.UserElement))
			{
				text = elementGuid.ToString();
			}
			else
			{
				text = GetDefinitionName();
			}
			// No Type attribute is written when no definition name was found. Such a property
			// reloads with no class type.
			if (text != null)
			{
				global::Parsing.XmlHelper.a(writer, "Type", text);
			}
			// The process flags are written only when they are false, because the reader's
			// defaults already cover true.
			if (GetElementClassType() == typeof(global::App.Facility.ProcessElement))
			{
				if (!AllowProcessInputArguments)
				{
					global::Parsing.XmlHelper.a(writer, "AllowProcessInputArguments", "False");
				}
				if (!AllowProcessReturnValues)
				{
					global::Parsing.XmlHelper.a(writer, "AllowProcessReturnValues", "False");
				}
			}
		}
		// Reference and true are the defaults, so both attributes are left out in the default case
		// and round-trip through the field initial values.
		if (ReferenceType != GalteZa.ElementReferenceType.Reference)
		{
			global::Parsing.XmlHelper.A(writer, "ReferenceType", ReferenceType);
		}
		if (!displayJustObjectInstanceSelections)
		{
			global::Parsing.XmlHelper.a(writer, "DisplayJustObjectInstanceSelections", displayJustObjectInstanceSelections);
		}
	}

	protected override void ReadXmlAttributes(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, App.Model.PropertyDefinitionSet definitions)
	{
		XmlAttributeBinder binder = new XmlAttributeBinder
		{
			Owner = this
		};
		// The binder must carry the owner before any XmlHelper callback fires, because every
		// setter writes through Owner.
		base.ReadXmlAttributes(reader, context, definitions);
		binder.ElementTypeName = reader.GetAttribute("Type");
		if (!string.IsNullOrEmpty(binder.ElementTypeName))
		{
			// Matches by exact definition name first. If no name matches, the attribute is treated
			// as a user element GUID.
			ElementDefinitionBase definition = ElementDefinitionBase.GetAllDefinitions(duy.dvG.HXo).Find(binder.MatchesDefinitionName);
			if (definition == null)
			{
				System.Guid parsedGuid = System.Guid.Empty;
				// For example, a Type of "Pipe" that matches no definition and does not parse as a
				// GUID produces a warning and leaves an empty GUID. The class type still becomes
				// UserElement in both branches.
				if (System.Guid.TryParse(binder.ElementTypeName, out parsedGuid))
				{
					SetElementGuid(parsedGuid);
				}
				else
				{
					context.AddWarning(string.Format(global::AddInContexts.ResourceStrings.aYR(), (object)binder.ElementTypeName), null);
					SetElementGuid(System.Guid.Empty);
				}
				SetElementClassType(typeof(global::App.Tokens.UserElement));
			}
			else
			{
				// A throwaway instance named "TEMP" is created only to learn the runtime type.
				// That type is then stored through SetElementClassType, which also refreshes the
				// cached definition.
				Element instance = definition.CreateInstance("TEMP") as Element;
				SetElementClassType(((object)instance).GetType());
			}
			if (GetElementClassType() == typeof(global::App.Facility.ProcessElement))
			{
				global::Parsing.XmlHelper.A(reader, "AllowProcessInputArguments", binder.SetAllowProcessInputArgumentsValue);
				global::Parsing.XmlHelper.A(reader, "AllowProcessReturnValues", binder.SetAllowProcessReturnValuesValue);
			}
		}
		// This goes through the ReferenceType setter, so a non-default loaded value also reaches
		// duy.A when duy is non-null.
		global::Parsing.XmlHelper.A<GalteZa.ElementReferenceType>(reader, "ReferenceType", binder.SetReferenceTypeValue);
		global::Parsing.XmlHelper.A(reader, "DisplayJustObjectInstanceSelections", binder.SetDisplayJustObjectInstanceSelectionsValue);
	}

	protected override void WriteXmlBody(System.Xml.XmlWriter writer, global::Parsing.XmlWriteContext context)
	{
		base.WriteXmlBody(writer, context);
		// The collection is created if needed and written on every save, whatever the reference
		// type is.
		GetInitialPropertyValues().WriteXml(writer, InitialValuesElementName, InitialValueElementName);
	}

	protected override bool ReadXmlBody(System.Xml.XmlReader reader, global::AddInContexts.LoadContext context, global::Parsing.INameValidator validator)
	{
		// The base class gets the first chance at each element. Initial values are tried only for
		// elements it does not handle.
		if (base.ReadXmlBody(reader, context, validator))
		{
			return true;
		}
		if (GetInitialPropertyValues().ReadXml(reader, InitialValuesElementName, InitialValueElementName))
		{
			// After loading, each stored property name is replaced by the name the target
			// definition reports for it through GetPropertyForLoad. Names with no match are kept
			// as read.
			ElementDefinitionBase definition = GetCachedDefinition();
			if (definition != null)
			{
				foreach (ValueProviders.NameValueProperty current in GetInitialPropertyValues().GetValues())
				{
					App.Model.PropertyDefinition propertyForLoad = definition.GetPropertyForLoad(current.GetPropertyName(), context);
					if (propertyForLoad != null)
					{
						current.SetPropertyName(propertyForLoad.Name);
					}
				}
			}
			return true;
		}
		return false;
	}

	internal override string GetPropertyValueFixup(global::AddInContexts.LoadContext context, string value)
	{
		// The checks run in sequence, so a value can be rewritten twice. For a network reference
		// where context.L() is below both 88 and 125, a listed variant spelling first becomes "No
		// Network (Free Space)" and then becomes NoNetworkScopeName.
		if (context.L() < 53 && elementClassType == typeof(global::App.Inventory.NetworkElementInstance) && (string.IsNullOrEmpty(value) || global::Csv.NameComparer.A(value, "null")))
		{
			return "Entity.CurrentNetwork";
		}
		if (context.L() < 88 && elementClassType == typeof(global::App.Inventory.NetworkElementInstance))
		{
			// Each listed variant spelling is normalized to a single form so that the following
			// check can recognize it.
			switch (value)
			{
			case "Не Network (Free Space)":
			case "Ne Síť (Free Space)":
			case "Hayır Ağ (Boş Alan)":
			case "Nein Netzwerk (Free Space)":
			case "No Network (espacio libre)":
			case "Pas de réseau (espace libre)":
			case "いいえネットワーク（フリースペース）":
			case "没有网络（自由空间）":
				value = "No Network (Free Space)";
				break;
			}
		}
		if (context.L() < 125 && elementClassType == typeof(global::App.Inventory.NetworkElementInstance) && global::Csv.NameComparer.A(value, "No Network (Free Space)"))
		{
			return global::App.Inventory.NetworkElementDefinition.NoNetworkScopeName;
		}
		return value;
	}

	public override void CopyFrom(App.Model.PropertyDefinition other)
	{
		ElementReferenceProperty property = other as ElementReferenceProperty;
		if (property != null)
		{
			// The GUID is copied before the base copy runs. If the other property is a different
			// type, only the base copy happens.
			SetElementGuid(property.GetElementGuid());
		}
		base.CopyFrom(other);
	}

	/// <summary>
	/// Used only by SetElementClassType. HasElementClassType applies the same test for
	/// GetCachedDefinition.
	/// </summary>
	private bool IsElementClassTypeMatch(ElementDefinitionBase definition)
	{
		return definition.ElementType == elementClassType;
	}

	private bool HasElementClassType(ElementDefinitionBase definition)
	{
		return definition.ElementType == elementClassType;
	}

	private bool GetAllowProcessInputArguments()
	{
		return AllowProcessInputArguments;
	}

	private void SetAllowProcessInputArguments(bool value)
	{
		AllowProcessInputArguments = value;
	}

	/// <summary>
	/// Process-only settings are hidden unless the target is exactly ProcessElement. Subclasses do
	/// not count, because the check uses type equality.
	/// </summary>
	private bool ShowAllowProcessInputArguments()
	{
		return elementClassType == typeof(global::App.Facility.ProcessElement);
	}

	private bool EnableAllowProcessInputArguments()
	{
		return elementClassType == typeof(global::App.Facility.ProcessElement);
	}

	private bool GetAllowProcessReturnValues()
	{
		return AllowProcessReturnValues;
	}

	private void SetAllowProcessReturnValues(bool value)
	{
		AllowProcessReturnValues = value;
	}

	private bool ShowAllowProcessReturnValues()
	{
		return elementClassType == typeof(global::App.Facility.ProcessElement);
	}

	private bool EnableAllowProcessReturnValues()
	{
		return elementClassType == typeof(global::App.Facility.ProcessElement);
	}

	private string GetInitialValuesText()
	{
		return GetInitialValuesSummary();
	}

	/// <summary>
	/// The initial-values button appears only for Create references, which matches the interface
	/// getter's rule.
	/// </summary>
	private bool ShowInitialValues()
	{
		return ReferenceType == GalteZa.ElementReferenceType.Create;
	}

	private global::PropertyGrid.IObjectCollection GetInitialValuesCollection()
	{
		return GetInitialPropertyValues();
	}

	/// <summary>
	/// Reports the combined value, so a typed reference shows false even if the stored flag is
	/// true.
	/// </summary>
	private bool GetDisplayJustObjectInstanceSelections()
	{
		return IsAnyElementWithDefault();
	}

	private void ApplyDisplayJustObjectInstanceSelections(bool value)
	{
		SetDisplayJustObjectInstanceSelections(value);
	}

	private bool ShowDisplayJustObjectInstanceSelections()
	{
		return elementClassType == (System.Type)null;
	}

	private bool EnableDisplayJustObjectInstanceSelections()
	{
		return elementClassType == (System.Type)null;
	}

	private App.Model.PropertyDefinitionSet GetDefinitionProperties()
	{
		// Used as a callback by the initial-values collection. It relies on a definition being
		// found for the current class type.
		return GetCachedDefinition().Bw();
	}

	private string GetOwnerName()
	{
		return Name;
	}

	/// <summary>
	/// Grid editor for ReferenceType. It passes null callbacks to the base and overrides the get
	/// and set methods to read and write the owner directly.
	/// </summary>
	private class ReferenceTypeGridItem : ValueProviders.GridPropertyBase<GalteZa.ElementReferenceType>, global::PropertyGrid.IRestorableProperty
	{
		private readonly ElementReferenceProperty owner;

		public ReferenceTypeGridItem(ElementReferenceProperty property)
			: base((System.Func<GalteZa.ElementReferenceType>)null, (System.Action<GalteZa.ElementReferenceType>)null, (global::PropertyGrid.PropertyValidator<GalteZa.ElementReferenceType>)null, (System.Func<string[]>)null, (System.Func<string>)null, (System.Func<bool>)null, (System.Func<bool>)null, (System.Func<global::PropertyGrid.IObjectCollection>)null, (System.Func<System.Drawing.Color>)null)
		{
			owner = property;
		}

		protected override void SetPropertyValue(GalteZa.ElementReferenceType value)
		{
			owner.ReferenceType = value;
		}

		protected override GalteZa.ElementReferenceType GetPropertyValue()
		{
			return owner.ReferenceType;
		}

		/// <summary>
		/// The restorable path passes the grid's state into ApplyReferenceType and returns that
		/// method's result. A plain set discards both.
		/// </summary>
		public object SetRestorableProperty(object value, object state)
		{
			return owner.ApplyReferenceType((GalteZa.ElementReferenceType)value, state);
		}
	}

	/// <summary>
	/// Holds the parsed Type attribute for the name predicate and provides the setter callbacks
	/// used by XmlHelper. Each setter writes through to Owner, so Owner must be assigned first.
	/// </summary>
	private sealed class XmlAttributeBinder
	{
		public string ElementTypeName;

		public ElementReferenceProperty Owner;

		internal bool MatchesDefinitionName(ElementDefinitionBase definition)
		{
			return definition.Name == ElementTypeName;
		}

		internal void SetAllowProcessInputArgumentsValue(bool value)
		{
			Owner.AllowProcessInputArguments = value;
		}

		internal void SetAllowProcessReturnValuesValue(bool value)
		{
			Owner.AllowProcessReturnValues = value;
		}

		internal void SetReferenceTypeValue(GalteZa.ElementReferenceType value)
		{
			Owner.ReferenceType = value;
		}

		internal void SetDisplayJustObjectInstanceSelectionsValue(bool value)
		{
			Owner.SetDisplayJustObjectInstanceSelections(value);
		}
	}
}
