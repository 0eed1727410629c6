/*
 * Holds what import and export scripts share: a name, a description, a list of named string
 * parameters, two problem texts and the owning model. Create picks ImportScriptItem or
 * ExportScript from the current XML element name, fills it through ReadXml and, when a model is
 * given, registers it with AddToParent; WriteXml writes the same layout back. Subclasses supply
 * the name storage, element name, extra saved values, extra grid rows and the backing script file
 * operations. Each change routed through RaisePropertyChanged notifies listeners and then reports
 * an update to the owning model. ScriptParameterCollection lets the property grid edit the
 * parameter list in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInLoader;
using App.Bindings;
using App.Experimentation;
using App.Facility;
using App.Model;
using AutoCompleteProviders;
using Csv;
using Microsoft.Extensions.Logging;
using Parsing;
using PropertyGrid;
using Resources;
using ValueProviders;

namespace AddInRegistry;

/// <summary>
/// Base for the import and export scripts of a model
/// </summary>
internal abstract class ScriptObjectBase : GalteZa.IImportScript, GalteZa.IExportScript, Dorvetec.IItemDescriptor, IGridObject, IOwnershipCheck, INotifyPropertyChanged, ISearchable, IScriptedObject
{
    #region Properties and associated backing fields

    /// <summary>
    /// Wraps the parameter list in XML; WriteXml writes it only when at least one parameter exists,
    /// and ReadChildElement looks for it by this name.
    /// </summary>
    private const string ParametersElementName = "DataScriptParameters";

    private LogOptions logOptions;
    private protected readonly ILogSink logger;
    /// <summary>
    /// Subclasses keep the script's name here; ExportScript's Name property returns and replaces
    /// this field.
    /// </summary>
    private protected string scriptFileName;
    /// <summary>
    /// Built once in the constructor over parameters and returned by every GetParameters call.
    /// </summary>
    private readonly ReadOnlyList<ScriptParameter> parametersView;
    /// <summary>
    /// Summary joins this text and executeScriptParseProblem whenever either one is non-null.
    /// </summary>
    private string dependencyInstallProblem;
    private string executeScriptParseProblem;
    private readonly FacilityModel parentObjDef;
    private int? evaluateScriptId;
    private string description = string.Empty;
    /// <summary>
    /// ScriptParameterCollection and ReadParameter change this list directly. Only AddParameter
    /// rejects a duplicate name, and ReadParameter adds whatever the XML holds.
    /// </summary>
    internal readonly List<ScriptParameter> parameters = new List<ScriptParameter>();

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Properties and associated backing fields

    #region Abstract members

    public abstract string Name { get; set; }

    /// <summary>
    /// Registers the script with its model; Create calls it only after ReadXml has finished and
    /// only when a model was given.
    /// </summary>
    private protected abstract void AddToParent();

    public abstract string GetGridObjectClassName();

    public abstract string GetGridObjectDescription();

    /// <summary>
    /// GetGridPropertyItemList calls this last and passes it the execution settings category item;
    /// the override returns the list it was given.
    /// </summary>
    private protected abstract GridItemList AddScriptSpecificGridItemProperties(GridItemList items, PropertyGridItem executionSettings);

    public abstract string ObjectType { get; }

    protected abstract string XmlElementName { get; }

    /// <summary>
    /// WriteXml calls this right after writing Name and Description and before the parameters
    /// element; ReadAttributes calls ReadScriptSpecificAttributes at the same point.
    /// </summary>
    private protected abstract void WriteScriptSpecificAttributes(XmlWriter writer);

    private protected abstract void ReadScriptSpecificAttributes(XmlReader reader);

    public abstract string ScriptedObjectTypeName { get; }

    public abstract string InitialContent { get; }

    public abstract string RemoveBackingScriptFile();

    public abstract void RenameScriptFile(string oldName);

    public abstract void SetBackingScriptFileContent(string content);

    #endregion Abstract members

    #region Public methods

    /// <summary>
    /// Constructor for a script owned by the given model
    /// </summary>
    /// <param name="parentObjDef">Model owning the script</param>
    public ScriptObjectBase(FacilityModel parentObjDef)
    {
        parametersView = new ReadOnlyList<ScriptParameter>(parameters);
        this.parentObjDef = parentObjDef;
        // A script built without a model has no logger or log options. In that case
        // LogMessage3 writes nothing.
        if (parentObjDef != null)
        {
            logger = LogFactory.GetLogSink(parentObjDef.HXo);
            SetLogOptions(LogOptions.FromContext(parentObjDef.HXo));
        }
    }

    public LogOptions GetLogOptions()
    {
        return logOptions;
    }

    private void SetLogOptions(LogOptions options)
    {
        logOptions = options;
    }

    private protected void LogMessage3(string message, LogLevel level = LogLevel.Debug)
    {
        // A message is written when debug output is on or its level is above Debug. Null options
        // count as debug output off. For example, a Debug message with debug output off is
        // dropped, while a Warning is written. The level only decides whether to write; it is not
        // passed on to the logger.
        if (GetLogOptions()?.AreDebugMessagesWritten() == true || level > LogLevel.Debug)
        {
            logger?.LogMessage(message);
        }
    }

    public string Description
    {
        get => description;
        set
        {
            description = value;
            // The change is raised even when the value is unchanged, and it also reaches the
            // owning model's Update through RaisePropertyChanged.
            RaisePropertyChanged("Description");
        }
    }

    public ReadOnlyList<ScriptParameter> GetParameters()
    {
        return parametersView;
    }

    private protected string GetParametersSummary()
    {
        // One parameter gives "1 Parameters" and three give "3 Parameters"; the grid shows this
        // text on the Parameters row.
        return $"{GetParameters().Count} Parameters";
    }

    /// <summary>
    /// Adds a parameter with the given name and value
    /// </summary>
    public void AddParameter(string name, string value)
    {
        // Names match only when they are exactly equal under ==, so "Rate" and "rate" can both be
        // added.
        if (parameters.Any(parameter => parameter.GetName() == name))
        {
            throw new Exception("_parameters already contains key '" + name + "'");
        }

        parameters.Add(new ScriptParameter(this, name, value));
    }

    /// <summary>
    /// Gets the parameter values, expanding any tokens through the given lookup
    /// </summary>
    public Dictionary<string, string> GetParameterValues(Func<string, string> getPropertValueFromName, string expansionContext)
    {
        var values = new Dictionary<string, string>();
        foreach (var parameter in GetParameters())
        {
            string name = parameter.GetName();
            string value = parameter.GetValue();
            // Tokens are expanded only when the value contains them and a lookup was given; with a
            // null lookup the value is passed through as written.
            if (TemplateExpander.ContainsTokens(value) && getPropertValueFromName != null)
            {
                value = TemplateExpander.Expand(value, getPropertValueFromName, expansionContext, null);
            }

            // Dictionary.Add throws ArgumentException on a repeated name, and
            // ArgumentNullException, which derives from it, on a null name. The catch skips those
            // entries, so the first value of a name wins: parameters A=1 then A=2 give {A: "1"}.
            try
            {
                values.Add(name, value);
            }
            catch (ArgumentException)
            {
            }
        }

        return values;
    }

    /// <summary>
    /// Gets the parameter values, looking up tokens in the properties of the given instance
    /// </summary>
    public Dictionary<string, string> GetParameterValuesFrom(ObjectInstance propertyBagInstance)
    {
        // With no instance given, the lookup falls back to the model's ParentElement. If that is
        // also missing, tokens stay unexpanded.
        if (propertyBagInstance == null)
        {
            propertyBagInstance = ParentObjDef?.ParentElement;
        }

        Func<string, string> lookup = null;
        // The lookup asks the instance's propertyGroup for a property whose name NameComparer.a
        // matches against the token name, and it yields that property's HXj, or null when A gives
        // no property.
        if (propertyBagInstance?.propertyGroup != null)
        {
            lookup = propertyName => propertyBagInstance.propertyGroup.A(
                property => NameComparer.a(property.Name, propertyName),
                RuleOrigin.Cod)?.HXj;
        }

        // The expansion context is the runtime's time zone id, or null when the script has no
        // model or the model has no runtime.
        return GetParameterValues(lookup, ParentObjDef?.Runtime?.GetSettings().GetTimeZoneId());
    }

    public string ProjectItemName()
    {
        // This requires the script to have a model with a runtime.
        return ParentObjDef.Runtime.Name;
    }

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
        // The name search key maps to "Name" and the description key to "Description"; any other
        // key gives null. GetDisplayNameForKey returns the same texts.
        if (key == SearchKeys.DPu)
        {
            return "Name";
        }

        if (key == SearchKeys.DPV)
        {
            return "Description";
        }

        return null;
    }

    public string GetDisplayNameForKey(object key)
    {
        if (key == SearchKeys.DPu)
        {
            return "Name";
        }

        if (key == SearchKeys.DPV)
        {
            return "Description";
        }

        return null;
    }

    public string SearchableValueFor(object key)
    {
        // Returns the current Name or Description for the matching key, and null for any other
        // key.
        if (key == SearchKeys.DPu)
        {
            return Name;
        }

        if (key == SearchKeys.DPV)
        {
            return Description;
        }

        return null;
    }

    public void SubmitToSearch(ISearchSink sink, ExperimentRunner project)
    {
        // The name is always submitted; the description is submitted only when this script belongs
        // to the project's own facility model.
        sink.SetSearchItem(this, SearchKeys.DPu, project);
        if (IsOwnedBy(project.GetFacilityModel()))
        {
            sink.SetSearchItem(this, SearchKeys.DPV, project);
        }
    }

    public string GetGridObjectInstanceName()
    {
        return Name;
    }

    public GridItemList GetGridPropertyItemList(GridItemList items, PropertyGridContext propertyBagDefinition)
    {
        PropertyGridItem general = items.AddCategory(ResourceStrings.DE());
        // The Name row gets CanRenameTo as its validator, so edits are checked against
        // NameValidator and the model's identifier rules.
        items.Add(new PropertyGridItem(ResourceStrings.Ri(), general, Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.RI(),
            new GridPropertyBase<string>(() => Name, value => Name = value, new PropertyValidator<string>(CanRenameTo), null, null, null, null, null, null)));
        items.Add(new PropertyGridItem(ResourceStrings.Rh(), general, Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.RH(),
            new GridPropertyBase<string>(() => Description, value => Description = value, null, null, null, null, null, null, null)));
        PropertyGridItem executionSettings = PropertyGridItem.A("ExecutionSettings", ResourceStrings.cz(), null, null, true);
        items.Add(executionSettings);
        // The Parameters row shows GetParametersSummary, ignores writes through its setter, and
        // supplies a new ScriptParameterCollection over this script's parameters.
        items.Add(new PropertyGridItem(ResourceStrings.GK(), executionSettings, GetParametersSummary(), GetParametersSummary(), Dorvetec.PropertyGridFeel.button, ResourceStrings.Qm(),
            new GridPropertyBase<string>(() => GetParametersSummary(), _ => { }, null, null, null, null, null, () => new ScriptParameterCollection(this), null)));
        // Subclass rows are added after the Parameters row.
        AddScriptSpecificGridItemProperties(items, executionSettings);
        return items;
    }

    public bool IsOwnedBy(PropertyGridContext context)
    {
        // Ownership means reference identity with the given context, so a script without a model
        // is owned by nothing.
        return ParentObjDef != null && ReferenceEquals(ParentObjDef, context);
    }

    private protected void RaisePropertyChanged(string propertyName)
    {
        // Listeners are told first; then the owning model, when present, receives Update.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        ParentObjDef?.Update(FacilityModel.ChangeKind.glt);
    }

    protected internal void RaiseParametersChanged()
    {
        RaisePropertyChanged("Parameters");
    }

    public object Item => this;

    public string Group => ResourceStrings.Gj();

    public int GroupImportance => 0;

    public string DisplayName => Name;

    public string Category => null;

    public int IconIndex => 0;

    public Image Icon => null;

    public int StateIconIndex => 0;

    public string Summary
    {
        get
        {
            if (ExecuteScriptParseProblem != null || DependencyInstallProblem != null)
            {
                // A null part joins as empty and Trim removes the leftover separator. For example,
                // with only the parse problem "bad", the join is two line breaks followed by
                // "bad", and Trim leaves "bad".
                return (DependencyInstallProblem + "\n\n" + ExecuteScriptParseProblem).Trim();
            }

            // Null when neither problem text is set.
            return null;
        }
    }

    public void Rename(string newName)
    {
        // The rename goes through the subclass Name setter, so its checks apply; for ExportScript
        // an empty or taken name is ignored without error.
        Name = newName;
    }

    public bool CanRenameTo(string newName, ref string error)
    {
        // Name syntax is checked first. The model's identifier check runs only when NameComparer.a
        // returns false for the current and new names, so keeping the current name skips that
        // step.
        if (!NameValidator.TryValidateName(newName, ref error))
        {
            return false;
        }

        if (!NameComparer.a(Name, newName))
        {
            // Without a model this check is skipped, because a null result does not equal false.
            if (ParentObjDef?.IsValidIdentifier(newName, ref error) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Writes the script and its parameters
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        // The layout is the script element, then Name and Description, then the subclass values,
        // then an optional DataScriptParameters element with one DataScriptParameter child per
        // parameter in list order. ReadXml reads them back in that order.
        writer.WriteStartElement(XmlElementName);
        XmlHelper.B(writer, "Name", Name);
        XmlHelper.B(writer, "Description", Description);
        WriteScriptSpecificAttributes(writer);
        if (GetParameters().Count > 0)
        {
            writer.WriteStartElement(ParametersElementName);
            foreach (var parameter in GetParameters())
            {
                // Each parameter writes its own content inside a wrapper element that is opened
                // and closed here.
                writer.WriteStartElement("DataScriptParameter");
                parameter.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Reads an import or export script from the current element
    /// </summary>
    public static ScriptObjectBase Create(XmlReader reader, LoadContext context, FacilityModel parentObjDef)
    {
        ScriptObjectBase script = null;
        // The element name picks the subclass; for any other name, null is returned and nothing is
        // read from the reader.
        if (reader.Name == "ImportScript")
        {
            script = new ImportScriptItem(parentObjDef);
        }
        else if (reader.Name == "ExportScript")
        {
            script = new ExportScript(parentObjDef);
        }

        if (script != null)
        {
            // Reading happens before AddToParent, so the Name setter runs while the script is not
            // yet in the model's list.
            script.ReadXml(reader);
            if (parentObjDef != null)
            {
                script.AddToParent();
            }
        }

        return script;
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public string DependencyInstallProblem
    {
        get => dependencyInstallProblem;
        set => dependencyInstallProblem = value;
    }

    [System.Reflection.Obfuscation(Exclude = true)]
    public string ExecuteScriptParseProblem
    {
        get => executeScriptParseProblem;
        set => executeScriptParseProblem = value;
    }

    // The script editor sets the package install log and the compile error under these names.
    string IScriptedObject.ScriptHandle
    {
        get => DependencyInstallProblem;
        set => DependencyInstallProblem = value;
    }

    string IScriptedObject.ScriptHandleText
    {
        get => ExecuteScriptParseProblem;
        set => ExecuteScriptParseProblem = value;
    }

    public FacilityModel ParentObjDef => parentObjDef;

    public int? EvaluateScriptId
    {
        get => evaluateScriptId;
        set => evaluateScriptId = value;
    }

    public string ScriptedObjectName => Name;

    public void ResetScriptContent()
    {
        // Overwrites the backing script with the subclass's starting template.
        SetBackingScriptFileContent(InitialContent);
    }

    #endregion Public methods

    #region Private methods

    private bool ReadXml(XmlReader reader)
    {
        // XmlHelper.A gets the element name plus two handlers: ReadAttributes for the script
        // element's own values and ReadChildElement for its children. The nested handlers then
        // handle DataScriptParameters and, within it, each DataScriptParameter.
        return XmlHelper.A(reader, XmlElementName, new XmlHelper.ElementReadAction(ReadAttributes), new XmlHelper.ElementHandler(ReadChildElement));
    }

    private void ReadAttributes(XmlReader reader)
    {
        // Name and Description are set through their setters, so each one raises a change
        // notification while loading.
        XmlHelper.A(reader, "Name", (string value) => Name = value);
        XmlHelper.A(reader, "Description", (string value) => Description = value);
        ReadScriptSpecificAttributes(reader);
    }

    private bool ReadChildElement(XmlReader reader)
    {
        return XmlHelper.A(reader, ParametersElementName, null, new XmlHelper.ElementHandler(ReadParameterElement));
    }

    private bool ReadParameterElement(XmlReader reader)
    {
        return XmlHelper.A(reader, "DataScriptParameter", new XmlHelper.ElementReadAction(ReadParameter), null);
    }

    private void ReadParameter(XmlReader reader)
    {
        // The parameter joins the list before it reads its content, with no duplicate check, so
        // parameters keep the order in which they were saved.
        var parameter = new ScriptParameter(this);
        parameters.Add(parameter);
        parameter.ReadXml(reader);
    }

    #endregion Private methods
}

/// <summary>
/// The script's parameters as the grid's collection, which the Parameters button of the script's
/// execution settings opens: rows are added, inserted, removed and swapped in the script's own
/// parameter list.
/// </summary>
internal sealed class ScriptParameterCollection : IObjectCollection
{
    private readonly ScriptObjectBase owner;

    public ScriptParameterCollection(ScriptObjectBase owner)
    {
        this.owner = owner;
    }

    public event EventHandler CollectionNameChanged;

    public event EventHandler Deleted;

    public event EventHandler<RowInsertedArgs> RowInserted;

    public event EventHandler<RowRemovedArgs> RowRemoved;

    public event EventHandler<RowsSwappedArgs> RowsSwapped;

    /// <summary>
    /// Count, the indexer and the enumerator all read the owner's list directly, so changes made
    /// through the owner show here at once.
    /// </summary>
    public int Count => owner.parameters.Count;

    public string CollectionNameFormat => ResourceStrings.GK() + " {0}";

    public IGridObject this[int index] => owner.parameters[index];

    public bool CanAdd => true;

    public bool CanRemove => true;

    /// <summary>
    /// The key is the owner's list itself, so any two collections over the same script share one
    /// key.
    /// </summary>
    public object KeyObject => owner.parameters;

    /// <summary>A new last parameter, named "Parameter" with the first number no other parameter's name uses, with no value.</summary>
    public IGridObject AddNew()
    {
        var parameter = new ScriptParameter(owner, NameValidator.MakeUniqueName("Parameter", name => owner.parameters.Any(p => p.GetName() == name)), string.Empty);
        owner.parameters.Add(parameter);
        // The reported index is the new last position; for example, with two parameters already
        // present, the new row is reported at index 2.
        RowInserted?.Invoke(this, new RowInsertedArgs(parameter, owner.parameters.Count - 1));
        return parameter;
    }

    public object Insert(int index, IGridObject item, object restoreHandle)
    {
        // Items that are not ScriptParameter are ignored and raise no event, and null is returned
        // in every case.
        if (item is ScriptParameter parameter)
        {
            // List.Insert throws ArgumentOutOfRangeException for an index below 0 or above Count.
            owner.parameters.Insert(index, parameter);
            RowInserted?.Invoke(this, new RowInsertedArgs(parameter, index));
        }
        return null;
    }

    public object Remove(IGridObject item, object restoreHandle)
    {
        // RowRemoved fires only when the parameter was actually in the list; an absent item
        // changes nothing.
        if (item is ScriptParameter parameter && owner.parameters.Remove(parameter))
        {
            RowRemoved?.Invoke(this, new RowRemovedArgs(parameter));
        }
        return null;
    }

    public void Swap(int first, int second)
    {
        // Both indexes must lie within the list or the indexer throws. Equal indexes leave the
        // list unchanged but still raise RowsSwapped.
        ScriptParameter parameter = owner.parameters[first];
        owner.parameters[first] = owner.parameters[second];
        owner.parameters[second] = parameter;
        RowsSwapped?.Invoke(this, new RowsSwappedArgs(first, second));
    }

    /// <summary>Edits go straight to the parameters, so none is pending.</summary>
    public void FinishEdits()
    {
    }

    public IEnumerator<IGridObject> GetEnumerator() => owner.parameters.Cast<IGridObject>().GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
