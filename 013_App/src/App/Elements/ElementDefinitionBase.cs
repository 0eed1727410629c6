/*
 * Provides the shared base for element definitions in a model. It holds each definition's state
 * and event collections, builds its property-grid groups, and answers expression-function and
 * autocomplete queries. Definitions are created by reflection through a constructor that takes
 * only a ModelContext. GetDefinition and DefaultDefinition return instances cached per context and
 * keyed by type, so repeated lookups share one object. Built-in functions are read from attributed
 * public static methods and turned into delegates once per type and context, in a second cache.
 * Autocomplete tries the "Is" keyword, then states, then function paths, then bare function names,
 * and only falls back to the base class when none of them matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using AddInContexts;
using AgentStatistics;
using App.Definitions;
using App.Facility;
using App.FunctionBases;
using App.Interop;
using App.Memory;
using App.Model;
using App.ResourceLocations;
using App.Storage;
using App.Support;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Csv;
using Engine;
using Parsing;
using Dorvetec;
using Dorvetec.Containers;
using Timeline;
using ValueProviders;
using EventCollection = App.Support.EventCollection;
using StateCollection = App.Model.StateCollection;

namespace App.Elements;

/// <summary>
/// Base class for every element definition; concrete subclasses supply ElementType and RunSpaceType
/// and may override the empty change hooks, the lookup methods and the autocomplete switches below.
/// </summary>
internal abstract class ElementDefinitionBase : PropertyGridContext, IAutoCompleteSource
{
    private StateCollection states;
    private EventCollection events;
    /// <summary>
    /// Filled on the first read of NameToFunctionHashmap and reused afterwards; it points at the
    /// map shared through the per-context function-map cache rather than a private copy.
    /// </summary>
    private ReadOnlyDictionary<string, FunctionInfo> nameToFunctionHashmap;
    /// <summary>
    /// Filled on the first call to GetExpressionResultProviders; null means not built yet, not
    /// empty.
    /// </summary>
    private IReadOnlyList<IExpressionItem> expressionResultProviders;
    /// <summary>The name of the image resource shown for this kind of element.</summary>
    public string Image { get; set; }
    /// <summary>The label shown for this kind of element, as its constructor sets it.</summary>
    public string Label { get; set; }

    /// <summary>
    /// Abstract, so each concrete definition must name its element type; nothing in this class
    /// reads it.
    /// </summary>
    public abstract Type ElementType
    {
        get;
    }

    public abstract Type RunSpaceType
    {
        get;
    }

    /// <summary>
    /// Subclasses must keep a constructor taking a single ModelContext, because CreateDefinition
    /// passes exactly one argument to Activator. States and events are created before the schema
    /// step, so they already exist if a subclass's schema code uses them.
    /// </summary>
    public ElementDefinitionBase(string name, ModelContext appContext) : base(name, appContext)
    {
        states = new StateCollection(this);
        events = new EventCollection(this);
        // DefineSchemaInConstructor is virtual and read during base construction, so an override
        // runs before the subclass constructor body and must not depend on fields that body sets.
        if (DefineSchemaInConstructor)
        {
            DefineDefaultSchema();
        }
    }

    /// <summary>
    /// Returning false in a subclass skips the default groups and the ReportStatistics property at
    /// construction; DefineSchema is the virtual entry point that can add them later.
    /// </summary>
    protected virtual bool DefineSchemaInConstructor
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The base version just adds the default set; overrides can replace it or add to it.
    /// </summary>
    protected virtual void DefineSchema()
    {
        DefineDefaultSchema();
    }

    /// <summary>
    /// Builds 21 property groups in a fixed order and then the ReportStatistics property. Groups 9,
    /// 12, 13, 15, 16, 17, 18, 20 and 21 start collapsed, and the rest start expanded. Group 1 gets
    /// a name but no description.
    /// </summary>
    private void DefineDefaultSchema()
    {
        var group1 = new PropertyGroup { Name = ResourceStrings.cs(), InitiallyExpanded = true };
        var group2 = new PropertyGroup { Name = ResourceStrings.DP(), Description = ResourceStrings.DP(), InitiallyExpanded = true };
        var group3 = new PropertyGroup { Name = ResourceStrings.cx(), Description = ResourceStrings.cx(), InitiallyExpanded = true };
        var group4 = new PropertyGroup { Name = ResourceStrings.dd(), Description = ResourceStrings.dd(), InitiallyExpanded = true };
        var group5 = new PropertyGroup { Name = ResourceStrings.dE(), Description = ResourceStrings.dE(), InitiallyExpanded = true };
        var group6 = new PropertyGroup { Name = ResourceStrings.DT(), Description = ResourceStrings.DT(), InitiallyExpanded = true };
        var group7 = new PropertyGroup { Name = ResourceStrings.Dt(), Description = ResourceStrings.Dt(), InitiallyExpanded = true };
        var group8 = new PropertyGroup { Name = ResourceStrings.DU(), Description = ResourceStrings.DU(), InitiallyExpanded = true };
        var group9 = new PropertyGroup { Name = ResourceStrings.DO(), Description = ResourceStrings.DO(), InitiallyExpanded = false };
        var group10 = new PropertyGroup { Name = ResourceStrings.DX(), Description = ResourceStrings.DX(), InitiallyExpanded = true };
        var group11 = new PropertyGroup { Name = ResourceStrings.db(), Description = ResourceStrings.db(), InitiallyExpanded = true };
        var group12 = new PropertyGroup { Name = ResourceStrings.DR(), Description = ResourceStrings.DR(), InitiallyExpanded = false };
        var group13 = new PropertyGroup { Name = ResourceStrings.DZ(), Description = ResourceStrings.DZ(), InitiallyExpanded = false };
        var group14 = new PropertyGroup { Name = ResourceStrings.Df(), Description = ResourceStrings.Df(), InitiallyExpanded = true };
        var group15 = new PropertyGroup { Name = ResourceStrings.De(), Description = ResourceStrings.De(), InitiallyExpanded = false };
        var group16 = new PropertyGroup { Name = ResourceStrings.Db(), Description = ResourceStrings.Db(), InitiallyExpanded = false };
        // Groups 17 and 18 are set up step by step. Group 16 is passed to each one's A method
        // before its description and collapsed state are assigned, and their descriptions come
        // from different resource strings than their names.
        var group17 = new PropertyGroup { Name = ResourceStrings.Dc() };
        group17.A(group16);
        group17.Description = ResourceStrings.cm();
        group17.InitiallyExpanded = false;
        var group18 = new PropertyGroup { Name = ResourceStrings.DC() };
        group18.A(group16);
        group18.Description = ResourceStrings.cM();
        group18.InitiallyExpanded = false;
        var group19 = new PropertyGroup { Name = ResourceStrings.Dw(), Description = ResourceStrings.Dw(), InitiallyExpanded = true };
        var group20 = new PropertyGroup { Name = ResourceStrings.co(), Description = ResourceStrings.co(), InitiallyExpanded = false };
        var group21 = new PropertyGroup { Name = ResourceStrings.cP(), Description = ResourceStrings.cP(), InitiallyExpanded = false };
        // Groups are handed to dVV.A in numbering order, so changing the order here changes the
        // order in which they are registered.
        dVV.A(group1);
        dVV.A(group2);
        dVV.A(group3);
        dVV.A(group4);
        dVV.A(group5);
        dVV.A(group6);
        dVV.A(group7);
        dVV.A(group8);
        dVV.A(group9);
        dVV.A(group10);
        dVV.A(group11);
        dVV.A(group12);
        dVV.A(group13);
        dVV.A(group14);
        dVV.A(group15);
        dVV.A(group16);
        dVV.A(group17);
        dVV.A(group18);
        dVV.A(group19);
        dVV.A(group20);
        dVV.A(group21);
        // The ReportStatistics property is added after all the groups, through Add rather than A.
        dVV.Add(CreateReportStatisticsDefinition());
    }

    /// <summary>
    /// Protected so that subclasses building their own schema can reuse the same property. The
    /// default is the string "True", so statistics reporting starts switched on.
    /// </summary>
    protected BooleanPropertyDefinition CreateReportStatisticsDefinition()
    {
        return new("ReportStatistics")
        {
            DisplayName = ResourceStrings.iL(),
            Description = ResourceStrings.ik(),
            CategoryName = ResourceStrings.DE(),
            DefaultString = "True"
        };
    }

    public override string GetGridObjectClassName()
    {
        // The element's Name is CSV-escaped before it is put into the localized format string.
        return string.Format(ResourceStrings.il(), CsvEscaping.A(Name));
    }

    /// <summary>
    /// Returns the field itself rather than a copy, so changes the caller makes go straight into
    /// this definition's state list.
    /// </summary>
    public StateCollection GetStates()
    {
        return states;
    }

    /// <summary>
    /// Returns the live event collection, the same instance on every call.
    /// </summary>
    public EventCollection GetEvents()
    {
        return events;
    }

    public override bool IsJustAFactory
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The state and event change hooks below are all empty here, so a definition that does not
    /// care about changes need not override any of them.
    /// </summary>
    public virtual void NotifyStateAdded(StateCollection stateCollection, StateVariable2 state, int index)
    {
    }

    public virtual void NotifyStateRemoved(StateCollection stateCollection, StateVariable2 state)
    {
    }

    public virtual void NotifyStateMoved(StateCollection stateCollection, StateVariable2 state, int oldIndex, int newIndex)
    {
    }

    public virtual void NotifyStateReplaced(StateCollection stateCollection, int index, StateVariable2 oldState, StateVariable2 newState)
    {
    }

    public virtual void NotifyStateDefinitionRenamed(StateVariable2 state, string oldName)
    {
    }

    public virtual void NotifyStateDefinitionChangedDimensions(StateVariable2 state)
    {
    }

    public virtual void NotifyEventAdded(EventCollection eventCollection, EventDefinition eventDefinition, int index)
    {
    }

    public virtual void NotifyEventRemoved(EventCollection eventCollection, EventDefinition eventDefinition)
    {
    }

    public virtual void NotifyEventMoved(EventCollection eventCollection, EventDefinition eventDefinition, int oldIndex, int newIndex)
    {
    }

    public virtual void NotifyEventReplaced(EventCollection eventCollection, int index, EventDefinition oldEvent, EventDefinition newEvent)
    {
    }

    public virtual void NotifyEventDefinitionRenamed(EventDefinition eventDefinition, string oldName)
    {
    }

    /// <summary>
    /// Looks up the cached instance for the runtime type, using HXo as the context. An instance
    /// created outside the cache can therefore get back a different object from this property.
    /// </summary>
    public virtual ElementDefinitionBase DefaultDefinition
    {
        get
        {
            return GetCachedDefinition(GetType(), HXo);
        }
    }

    /// <summary>
    /// Casts the cached instance to T. The first call for a type and context constructs it, and
    /// later calls return that same object.
    /// </summary>
    public static T GetDefinition<T>(ModelContext context) where T : ElementDefinitionBase
    {
        return (T)GetCachedDefinition(typeof(T), context);
    }

    /// <summary>
    /// These three helpers only forward to GetDefinition and add no behaviour of their own.
    /// </summary>
    public static T a<T>(ModelContext context) where T : ElementDefinitionBase => GetDefinition<T>(context);

    public static T GetMasterInstance<T>(ModelContext context) where T : ElementDefinitionBase => GetDefinition<T>(context);

    public static T TurnIntoInstance<T>(ModelContext context) where T : ElementDefinitionBase => GetDefinition<T>(context);

    /// <summary>The model context the definition belongs to.</summary>
    public ModelContext Context => ModelContext;

    /// <summary>
    /// One dictionary per context maps each type to its definition. The lookup, the construction
    /// and the store all happen inside one lock on that dictionary, so two threads asking for the
    /// same type get one instance. For example, the first request for a type builds and stores it,
    /// and the second finds it in the dictionary.
    /// </summary>
    protected static ElementDefinitionBase GetCachedDefinition(Type type, ModelContext context)
    {
        var cache = context.A(ModelContext.ModelKeys.dQd, DefinitionCacheFactory);
        lock (cache)
        {
            if (!cache.TryGetValue(type, out ElementDefinitionBase definition))
            {
                definition = CreateDefinition(type, context);
                cache[type] = definition;
            }
            return definition;
        }
    }

    private static ElementDefinitionBase CreateDefinition(Type type, ModelContext context)
    {
        // NonPublic is included so that definitions with non-public constructors still load. A
        // constructor that throws surfaces as a TargetInvocationException, and a type without a
        // matching single-argument constructor makes Activator throw MissingMethodException.
        return (ElementDefinitionBase)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [context], null);
    }

    /// <summary>
    /// Builds a fresh instance of every eligible subclass and keeps what its DefaultDefinition
    /// returns. A type whose construction throws is skipped silently, with a console message only
    /// when tracing is on, so the list may be shorter than the number of subclasses.
    /// </summary>
    private static List<ElementDefinitionBase> HarvestDefinitions(ModelContext context)
    {
        var definitions = new List<ElementDefinitionBase>();
        if (TypeScanner.TraceEnabled)
        {
            Console.WriteLine("Attempted to harvest all elements....");
        }
        TypeScanner.ForEachSubclassOf<ElementDefinitionBase>(type =>
        {
            // Five types are excluded by exact match. FacilityModel is the only one whose
            // subclasses are also excluded, so a subclass of any other listed type is still
            // harvested.
            if (type != typeof(UserElementDefinition) && type != typeof(PlaceholderElementDefinition) && type != typeof(TokenDefinition) && type != typeof(TableStateDefinition) && type != typeof(FacilityModel) && !type.IsSubclassOf(typeof(FacilityModel)))
            {
                try
                {
                    if (TypeScanner.TraceEnabled)
                    {
                        Console.WriteLine(string.Concat("Found element type '", type.Name, "'"));
                    }
                    ElementDefinitionBase definition = CreateDefinition(type, context);
                    // DefaultDefinition is virtual and may return null. In that case the type
                    // contributes nothing, and the temporary instance built on the line above is
                    // dropped either way.
                    if (definition.DefaultDefinition != null)
                    {
                        if (TypeScanner.TraceEnabled)
                        {
                            Console.WriteLine(string.Concat("Created element def '", definition.DefaultDefinition.Name, "'"));
                        }
                        definitions.Add(definition.DefaultDefinition);
                    }
                    else if (TypeScanner.TraceEnabled)
                    {
                        Console.WriteLine("Element does not have default definition!");
                    }
                }
                catch (Exception exception)
                {
                    if (TypeScanner.TraceEnabled)
                    {
                        Console.WriteLine($"Problem loading {type.Name}. Message: {exception.Message}. Stack trace: {exception.StackTrace}");
                    }
                }
            }
        });
        if (TypeScanner.TraceEnabled)
        {
            Console.WriteLine("... Harvested all elements");
        }
        return definitions;
    }

    public static List<ElementDefinitionBase> GetAllDefinitions(ModelContext context)
    {
        // HarvestDefinitions runs through AllDefinitionsFactory, and the result is a List the
        // caller receives directly.
        return context.A(ModelContext.ModelKeys.dQB, AllDefinitionsFactory);
    }

    /// <summary>
    /// Searches the harvested definitions in order and returns the DefaultDefinition of the first
    /// whose name matches. Only when nothing matches does it try the stored user-defined registry.
    /// It returns null when both fail, or when the registry lookup throws; that exception is logged
    /// through Trace and not rethrown.
    /// </summary>
    public static ElementDefinitionBase FindDefinition(string name, ModelContext context)
    {
        ElementDefinitionBase found = null;
        using List<ElementDefinitionBase>.Enumerator enumerator = GetAllDefinitions(context).GetEnumerator();
        while (enumerator.MoveNext())
        {
            ElementDefinitionBase definition = enumerator.Current;
            if (NameComparer.A(definition.Name, name))
            {
                found = definition;
                break;
            }
        }
        if (found != null)
        {
            return found.DefaultDefinition;
        }
        if (TypeScanner.TraceEnabled)
        {
            Console.WriteLine(string.Concat("Could not find element definition for '", name, "'"));
        }
        try
        {
            IDefinitionRegistry registry = UserElementDefinition.GetStoredDefinition(context);
            if (registry != null)
            {
                ElementDefinitionInfo info;
                info = default(ElementDefinitionInfo);
                var id = Guid.Empty;
                // A name in GUID form is looked up by id, and any other text is looked up by name.
                // Guid.TryParse sets id only on success.
                info = Guid.TryParse(name, out id) ? registry.GetDefinitionFor(id) : registry.GetDefinitionFor(name);
                if (info.Definition != null)
                {
                    // A new UserElementDefinition is built on every such call, and its
                    // DefaultDefinition is returned.
                    return new UserElementDefinition(info, context).DefaultDefinition;
                }
            }
        }
        catch (Exception exception)
        {
            Trace.TraceError(string.Concat("Exception attempting to find user defined element. Message: ", exception.Message, ". Stack trace: ", exception.StackTrace));
        }
        return null;
    }
    /// <summary>
    /// Spreadsheet instances of any definition derived from this class carry the extra properties
    /// of Element.
    /// </summary>
    protected override Type AdditionalPropertiesForSpreadsheetInstanceType
    {
        get
        {
            return typeof(Element);
        }
    }

    /// <summary>
    /// Returns null in the base class, meaning no match; callers have to handle null, and
    /// overriding definitions supply real lookups. The same applies to FindEvent and
    /// GetPropertyForLoad.
    /// </summary>
    public virtual StateVariable2 StateForBinding(string name)
    {
        return null;
    }

    public virtual EventDefinition FindEvent(string name)
    {
        return null;
    }

    public virtual PropertyDefinition GetPropertyForLoad(string name, LoadContext loadContext)
    {
        return null;
    }

    /// <summary>
    /// Same locking pattern as GetCachedDefinition, but in a separate per-context dictionary of
    /// function maps keyed by type. A map is built at most once per type and context.
    /// </summary>
    private static ReadOnlyDictionary<string, FunctionInfo> GetCachedFunctionMap(Type type, ModelContext context)
    {
        var cache = context.A(ModelContext.ModelKeys.dQb, FunctionMapCacheFactory);
        lock (cache)
        {
            if (!cache.TryGetValue(type, out ReadOnlyDictionary<string, FunctionInfo> functionMap))
            {
                functionMap = BuildFunctionMap(type, context);
                cache[type] = functionMap;
            }
            return functionMap;
        }
    }

    /// <summary>
    /// Scans public static methods, including inherited ones through FlattenHierarchy. Only methods
    /// carrying an ElementFunctionAttributeBase produce an entry. Keys ignore case under the
    /// invariant culture, so a method exposed as "Count" is found by "count". Because of that, two
    /// functions differing only in case collide and throw.
    /// </summary>
    private static ReadOnlyDictionary<string, FunctionInfo> BuildFunctionMap(Type type, ModelContext context)
    {
        var functions = new Dictionary<string, FunctionInfo>(StringComparer.InvariantCultureIgnoreCase);

        foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
        {
            object[] attributes = method.GetCustomAttributes(false);

            // Methods without attributes are skipped before any attribute work is done.
            if (attributes.Length != 0)
            {
                var info = FunctionInfo.Empty;

                for (var index = 0; index < attributes.Length; index++)
                {
                    var attribute = attributes[index];

                    // A function attribute fills the call details. A namespace attribute on the
                    // same method only fills info.Reference, and if a method has only a namespace
                    // attribute its FullName stays empty, so it is never added.
                    if (attribute is ElementFunctionAttributeBase functionAttribute)
                    {
                        // The attribute's Name overrides the method name when it is given.
                        info.FullName = functionAttribute.Name != null ? functionAttribute.Name : method.Name;
                        info.Method = method;

                        // Non-null Arguments marks a function that takes arguments and gets a
                        // Constructor delegate. Otherwise it is a plain getter and gets a
                        // ReturnBinding.
                        if (functionAttribute.Arguments != null)
                        {
                            info.Arguments = functionAttribute.Arguments;

                            // Only ExpressionValue and double return types are accepted, and any
                            // other type throws at map-building time. A double result is wrapped
                            // into a new ExpressionValue on each call, so callers always receive
                            // ExpressionValue.
                            if (method.ReturnType == typeof(ExpressionValue))
                            {
                                info.Constructor = (ExpressionEvaluator)method.CreateDelegate(typeof(ExpressionEvaluator));
                            }
                            else
                            {
                                if (method.ReturnType != typeof(double))
                                {
                                    throw new ApplicationException(string.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.", method.DeclaringType.Name, info.FullName));
                                }
                                var evaluator = (NumericExpressionEvaluator)method.CreateDelegate(typeof(NumericExpressionEvaluator));
                                info.Constructor = (runSpace, runContext, arguments) => new ExpressionValue(evaluator(runSpace, runContext, arguments));
                            }
                        }
                        else
                        {
                            if (method.ReturnType == typeof(ExpressionValue))
                            {
                                info.ReturnBinding = (ExpressionGetter)method.CreateDelegate(typeof(ExpressionGetter));
                            }
                            else
                            {
                                if (method.ReturnType != typeof(double))
                                {
                                    throw new ApplicationException(string.Format("Class '{0}': Built-in function '{1}' has an invalid expression return type.", method.DeclaringType.Name, info.FullName));
                                }
                                var getter = (NumericExpressionGetter)method.CreateDelegate(typeof(NumericExpressionGetter));
                                info.ReturnBinding = (runSpace, runContext) => new ExpressionValue(getter(runSpace, runContext));
                            }
                        }

                        // A localized description is tried first. ResourceManager.GetString
                        // returns null for a missing key, and the check below then falls back to
                        // the attribute's own Description when the result is null or whitespace.
                        if (functionAttribute.LocalizedDescriptionResourceManager != null)
                        {
                            info.Description = functionAttribute.LocalizedDescriptionResourceManager.GetString(FunctionLookup.GetDescriptionKey(method.DeclaringType, info.FullName, context));
                        }

                        if (string.IsNullOrWhiteSpace(info.Description))
                        {
                            info.Description = functionAttribute.Description;
                        }
                        info.IsHidden = functionAttribute.IsDeprecated;
                        info.ResultType = functionAttribute.ExpressionResultTypeHint;
                        info.IsWorkstation = functionAttribute.IsResourceFunction;
                        info.IsResourceFunction = functionAttribute.IsPopulationFunction;
                        info.IsStatistic = functionAttribute.IsStatisticFunction;
                        info.IsPopulationParent = functionAttribute.IsWorkstationFunction;
                        info.Units = functionAttribute.UnitType;
                        info.HasUnits = functionAttribute.HasDynamicUnits;

                        // A function that returns an element reference is flagged IsSpecial. Its
                        // state reference is tied to the harvested definition of exactly that
                        // type, so building a function map can trigger a full harvest. List.Find
                        // yields null when no harvested definition has that type.
                        if (functionAttribute.ElementReferenceReturnType != null)
                        {
                            info.IsSpecial = true;
                            info.IsPopulation = functionAttribute.IsPopulationParentReference;
                            info.StateReference = new();
                            info.StateReference.SetStateType(functionAttribute.ElementReferenceReturnType);
                            info.StateReference.SetDefinition(GetAllDefinitions(context).Find(c => c.GetType() == functionAttribute.ElementReferenceReturnType));
                        }
                    }
                    else
                    {
                        if (attribute is FunctionNamespaceAttributeBase namespaceAttribute)
                        {
                            info.Reference.Name = namespaceAttribute.Name;

                            if (namespaceAttribute.LocalizedDescriptionResourceManager != null)
                            {
                                // Reference.Namespace receives description text, which
                                // AddAutoCompleteChoices later shows as the namespace choice's
                                // description.
                                info.Reference.Namespace = namespaceAttribute.LocalizedDescriptionResourceManager.GetString(FunctionLookup.GetDescriptionKey(method.DeclaringType, info.Reference.Name, context));
                            }
                            if (string.IsNullOrWhiteSpace(info.Reference.Namespace))
                            {
                                info.Reference.Namespace = namespaceAttribute.Description;
                            }
                            info.Reference.Position = namespaceAttribute.AutoCompleteChoiceIconIndex;
                        }
                    }
                }
                // The duplicate check runs before the insert, so a second method with the same
                // name (in any letter case) throws instead of silently replacing the first.
                if (!string.IsNullOrEmpty(info.FullName))
                {
                    if (functions.ContainsKey(info.FullName))
                    {
                        throw new InvalidOperationException(string.Format("Class '{0}': Found more than one built-in function named '{1}'.", method.DeclaringType.Name, info.FullName));
                    }
                    functions[info.FullName] = info;
                }
            }
        }
        return new ReadOnlyDictionary<string, FunctionInfo>(functions);
    }

    /// <summary>
    /// Per-instance shortcut to the shared map for the runtime type. It is looked up in the HXo
    /// context the first time it is read and reused afterwards.
    /// </summary>
    public virtual ReadOnlyDictionary<string, FunctionInfo> NameToFunctionHashmap
    {
        get
        {
            if (nameToFunctionHashmap == null)
            {
                var type = GetType();
                nameToFunctionHashmap = GetCachedFunctionMap(type, HXo);
            }
            return nameToFunctionHashmap;
        }
    }

    /// <summary>
    /// Built once per instance from BuildExpressionResultCollectionProviders. Later calls return
    /// the same wrapped list, even if what the override would produce has changed.
    /// </summary>
    public IReadOnlyList<IExpressionItem> GetExpressionResultProviders()
    {
        if (expressionResultProviders == null)
        {
            var providers = new List<IExpressionItem>();
            providers.AddRange(BuildExpressionResultCollectionProviders());
            expressionResultProviders = new ReadOnlyListWrapper<IExpressionItem>(providers);
        }
        return expressionResultProviders;
    }

    /// <summary>
    /// The base definition contributes no providers.
    /// </summary>
    protected virtual IEnumerable<IExpressionItem> BuildExpressionResultCollectionProviders()
    {
        return [];
    }

    public virtual bool CanShowInEventNameLists(EventDefinition eventDefinition)
    {
        return true;
    }

    /// <summary>
    /// Returns true as soon as one state is a statistic or has statistic variables or functions.
    /// Otherwise it falls back to counting the function names FunctionLookup reports for this
    /// definition with the given filters.
    /// </summary>
    public bool HasStatisticsOrFunctions()
    {
        foreach (var state in GetStates())
        {
            if (state.IsStatisticState() || state.HasStatisticVariablesOrFunctions)
            {
                return true;
            }
        }
        return FunctionLookup.GetFunctionNames(this, null, true, false, true, true, true, true).Count > 0;
    }

    /// <summary>
    /// Forwards with checkAll set to true. The base overload returns the name unchanged, so
    /// uniqueness depends entirely on overrides.
    /// </summary>
    public override string GetUniqueName(string name)
    {
        return GetUniqueName(name, true);
    }

    public virtual string GetUniqueName(string name, bool checkAll)
    {
        return name;
    }

    /// <summary>
    /// Resolution order matters: the "Is" keyword wins over a state of the same name, and a state
    /// wins over a function. A name that matches a function but has none of the listed result types
    /// returns null rather than the base result; only unmatched text falls through to the base
    /// class.
    /// </summary>
    public override IAutoCompleteSource GetAutoCompleteObject(string expression, AutoCompleteOptions flags, FacilityModel ownerContext)
    {
        string functionName;
        if (NameComparer.A(expression, IsProvider.GetName()))
        {
            return new IsProvider();
        }
        foreach (var state in GetStates())
        {
            if (NameComparer.a(expression, state.Name))
            {
                return state;
            }
        }
        foreach (var functionPath in FunctionLookup.GetFunctionNameList(this, null, true, true, true, true, true, true))
        {
            if (!NameComparer.a(expression, functionPath))
            {
                continue;
            }
            return new ExpressionPathProvider(this, functionPath, flags);
        }
        // Everything from the first "(" onward is dropped, so "Foo(1, 2)" is matched as "Foo".
        functionName = expression.Contains("(") ? expression.Substring(0, expression.IndexOf("(")) : expression;
        foreach (var candidate in FunctionLookup.GetFunctionNameCollection(this, null, true, true, true, true, true, true))
        {
            if (!NameComparer.a(functionName, candidate))
            {
                continue;
            }
            // Info is fetched under the stripped name the caller typed, not under the candidate
            // string, so the exact spelling passed to FunctionLookup is the caller's.
            FunctionInfo info = FunctionLookup.GetFunctionInfo(this, functionName);
            if (info.IsSpecial)
            {
                return new ExpressionObjectProvider(info);
            }
            if (info.ResultType == ExpressionResultType.Location)
            {
                return AutoCompleteProviders.LocationProvider.GetInstance();
            }
            if (info.ResultType == ExpressionResultType.ScheduleReference)
            {
                return DateTimeFunctionsProvider.GetInstance();
            }
            if (info.ResultType == ExpressionResultType.TaskReference)
            {
                return TaskAutoCompleteProvider.GetInstance();
            }
            if (info.ResultType == ExpressionResultType.StockReplenishmentOrderReference)
            {
                return StockTransferProvider.GetInstance();
            }
            if (info.ResultType == ExpressionResultType.StockRequirementReference)
            {
                return StockRequirementProvider.GetInstance();
            }
            if (info.ResultType == ExpressionResultType.StorageStockReservationReference)
            {
                return StorageStockProvider.GetInstance();
            }
            return null;
        }
        return base.GetAutoCompleteObject(expression, flags, ownerContext);
    }

    /// <summary>
    /// With Member10 set, only states that are statistics or have statistic variables or functions
    /// are listed. Without it, every visible state is listed, followed by the "Is" keyword and the
    /// "Name" function. In both cases Member7 suppresses states entirely, private states need
    /// Member11, and statistic states need Member9.
    /// </summary>
    public override void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, FacilityModel ownerContext)
    {
        if (flags.HasFlag(AutoCompleteOptions.Member10))
        {
            if (!flags.HasFlag(AutoCompleteOptions.Member7))
            {
                foreach (StateVariable2 state in GetStates())
                {
                    if (!state.GetIsPrivate() || flags.HasFlag(AutoCompleteOptions.Member11))
                    {
                        if (flags.HasFlag(AutoCompleteOptions.Member9) || !state.IsStatisticState())
                        {
                            if (state.IsStatisticState() || state.HasStatisticVariablesOrFunctions)
                            {
                                if (CanShowStateAutoCompleteChoice(state))
                                {
                                    AutoCompleteChoice choice = new AutoCompleteChoice(state.Name, state.GetAutoCompleteChoiceType(), (int)state.GetAutoCompleteCategory(), state.Description, null);
                                    choice.A(state.IsStatisticState());
                                    choice.a(state.HasStatisticVariablesOrFunctions);
                                    choices.Add(choice);
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (!flags.HasFlag(AutoCompleteOptions.Member7))
            {
                foreach (StateVariable2 state in GetStates())
                {
                    if (!state.GetIsPrivate() || flags.HasFlag(AutoCompleteOptions.Member11))
                    {
                        if (flags.HasFlag(AutoCompleteOptions.Member9) || !state.IsStatisticState())
                        {
                            if (CanShowStateAutoCompleteChoice(state))
                            {
                                AutoCompleteChoice choice = new AutoCompleteChoice(state.Name, state.GetAutoCompleteChoiceType(), (int)state.GetAutoCompleteCategory(), state.Description, null);
                                choice.A(true);
                                choice.a(true);
                                choices.Add(choice);
                            }
                        }
                    }
                }
            }
            AutoCompleteChoice keywordChoice = new AutoCompleteChoice(IsProvider.GetName(), AutoCompleteChoiceType.Keyword, 33, IsProvider.GetDescription(), null);
            keywordChoice.a(true);
            choices.Add(keywordChoice);
            AutoCompleteChoice nameChoice = new AutoCompleteChoice("Name", AutoCompleteChoiceType.Function, 2, ResourceStrings.HO(), null);
            nameChoice.A(true);
            choices.Add(nameChoice);
        }
        // Function and namespace choices are added after the states, and the base class adds its
        // own choices last.
        AddAutoCompleteChoices(choices, null, flags);
        base.GetAutoCompleteChoices(choices, flags, ownerContext);
    }

    /// <summary>
    /// Adds namespace choices first and function choices second. A qualified name is the namespace
    /// plus "." plus the member, for example "Stats" and "Mean" give "Stats.Mean". The boolean
    /// filters are derived from the flags and from the two virtual switches below.
    /// </summary>
    internal void AddAutoCompleteChoices(List<AutoCompleteChoice> choices, string functionNamespace, AutoCompleteOptions flags)
    {
        var namespaceNames = FunctionLookup.GetFunctionNameList(this, functionNamespace, !flags.HasFlag(AutoCompleteOptions.Member7), !flags.HasFlag(AutoCompleteOptions.Member10), flags.HasFlag(AutoCompleteOptions.Member9), CanShowResourceRelatedAutoCompleteChoices, true, CanShowWorkstationRelatedAutoCompleteChoices);

        foreach (var namespaceName in namespaceNames)
        {
            var reference = string.IsNullOrEmpty(functionNamespace) ? FunctionLookup.GetFunctionReference(this, namespaceName) : FunctionLookup.GetFunctionReference(this, string.Concat(functionNamespace, ".", namespaceName));
            AutoCompleteChoice namespaceChoice = new(namespaceName, AutoCompleteChoiceType.Namespace, reference.Position, reference.Namespace, null);
            namespaceChoice.a(true);
            choices.Add(namespaceChoice);
        }

        foreach (var functionName in FunctionLookup.GetFunctionNameCollection(this, functionNamespace, !flags.HasFlag(AutoCompleteOptions.Member7), !flags.HasFlag(AutoCompleteOptions.Member10), flags.HasFlag(AutoCompleteOptions.Member9), CanShowResourceRelatedAutoCompleteChoices, true, CanShowWorkstationRelatedAutoCompleteChoices))
        {
            FunctionInfo info = string.IsNullOrEmpty(functionNamespace) ? FunctionLookup.GetFunctionInfo(this, functionName) : FunctionLookup.GetFunctionInfo(this, string.Concat(functionNamespace, ".", functionName));
            // A function that shares its name with a namespace does not get a second choice.
            // Instead the existing namespace choice is updated, and only when its B() value is -1.
            if (namespaceNames.Contains(functionName))
            {
                AutoCompleteChoice existing = choices.Find(c => NameComparer.a(c.A(), functionName));
                if (existing.B() == -1)
                {
                    existing.A(info.GetChoiceType());
                    existing.A(info.GetIconIndex());
                    existing.A(true);
                    existing.a(info.Description);
                }
                continue;
            }
            AutoCompleteChoice functionChoice = new AutoCompleteChoice(info.GetDisplayName(), info.GetChoiceType(), info.GetIconIndex(), info.Description, null);
            functionChoice.A(true);
            // The second flag is set for special functions and for every reference-like result
            // type listed, including InventoryStockReservationReference, which
            // GetAutoCompleteObject has no branch for.
            functionChoice.a(info.IsSpecial || info.ResultType == ExpressionResultType.Location || info.ResultType == ExpressionResultType.ScheduleReference || info.ResultType == ExpressionResultType.TaskReference || info.ResultType == ExpressionResultType.StockReplenishmentOrderReference || info.ResultType == ExpressionResultType.StockRequirementReference || info.ResultType == ExpressionResultType.StorageStockReservationReference || info.ResultType == ExpressionResultType.InventoryStockReservationReference);
            choices.Add(functionChoice);
        }

        // In Member10 mode each namespace choice gets A(45) unless its B() value is 37. A choice
        // whose C() text is empty takes its description from the function info stored under the
        // namespace's own name.
        if (flags.HasFlag(AutoCompleteOptions.Member10))
        {
            foreach (var namespaceName in namespaceNames)
            {
                AutoCompleteChoice choice = choices.Find(c => NameComparer.a(c.A(), namespaceName));
                if (choice.B() != 37)
                {
                    choice.A(45);
                }
                if (!string.IsNullOrEmpty(choice.C()))
                {
                    continue;
                }
                FunctionInfo info = string.IsNullOrEmpty(functionNamespace) ? FunctionLookup.GetFunctionInfo(this, namespaceName) : FunctionLookup.GetFunctionInfo(this, string.Concat(functionNamespace, ".", namespaceName));
                choice.a(info.Description);
            }
        }
    }

    /// <summary>
    /// False here, and passed to FunctionLookup as a filter, so resource-related functions are left
    /// out of autocomplete unless an override returns true. The workstation switch below works the
    /// same way.
    /// </summary>
    public virtual bool CanShowResourceRelatedAutoCompleteChoices
    {
        get
        {
            return false;
        }
    }

    public virtual bool CanShowWorkstationRelatedAutoCompleteChoices
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Lets a subclass hide individual states from autocomplete. The base class shows all of them,
    /// subject only to the flag checks.
    /// </summary>
    public virtual bool CanShowStateAutoCompleteChoice(StateVariable2 state)
    {
        return true;
    }

    public virtual AutoCompleteChoiceType AutoCompleteChoiceType
    {
        get
        {
            return AutoCompleteChoiceType.ElementReference;
        }
    }

    public virtual ColorIndex AutoCompleteChoiceIconIndex
    {
        get
        {
            return ColorIndex.Member5;
        }
    }

    /// <summary>
    /// Builds the empty per-context dictionary for the definition cache the first time a context
    /// needs one.
    /// </summary>
    private static readonly Func<ModelContext, Dictionary<Type, ElementDefinitionBase>> DefinitionCacheFactory = context => new Dictionary<Type, ElementDefinitionBase>();

    /// <summary>
    /// Runs a full harvest for the context, constructing every eligible definition type.
    /// </summary>
    private static readonly Func<ModelContext, List<ElementDefinitionBase>> AllDefinitionsFactory = context => HarvestDefinitions(context);

    /// <summary>
    /// Builds the empty per-context dictionary behind GetCachedFunctionMap.
    /// </summary>
    private static readonly Func<ModelContext, Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>> FunctionMapCacheFactory = context => new Dictionary<Type, ReadOnlyDictionary<string, FunctionInfo>>();
}
