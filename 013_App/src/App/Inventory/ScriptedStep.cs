/*
 * Defines a step owned by a facility model whose behaviour comes from a user script kept in a file
 * for each step. The constructor captures the model context, log sink and log options. Renaming
 * through Name, ResetContent and SetScript all pass through ScriptFileOperations. RunStep looks up
 * this step's compiled run state in the execution host and calls the script runner. Renames are
 * checked against the parent's scripted steps, then every loaded step, then the parent's own
 * identifier rules. XML reading and writing carry the name, description and declared properties,
 * and reading can also copy an embedded script body into the step's script file.
 */
namespace App.Inventory;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Interop;
using App.Memory;
using App.Model;
using App.Tables;
using App.Tokens;
using Csv;
using Microsoft.Extensions.Logging;
using Parsing;
using PropertyGrid;
using Resources;
using Dorvetec;
using GalteZa;
using Targets;
using ValueProviders;
using ILogSink = global::Resources.ILogSink;

internal class ScriptedStep : Step2, IItemDescriptor, INotifyPropertyChanged, IOwnershipCheck, INameValidator, IScriptedObject
{
    private readonly LogOptions mLogOptions;

    private readonly ModelContext mModelContext;

    private readonly ILogSink mLogSink;

    string mDependencyInstallProblem;

    string mExecuteScriptParseProblem;

    private readonly FacilityModel mParentObjDef;

    /// <summary>
    /// Id of the step's script as assigned externally through EvaluateScriptId; RunStep itself
    /// reads the id from the execution host's run state, not from this field.
    /// </summary>
    private int? mEvaluateScriptId;

    public const string StepTypeName = "Step";

    private readonly int iGroupImportance;

    private readonly string iCategory;

    private readonly int iIconIndex;

    private readonly int iStateIconIndex;

    private readonly Image iIcon;

    public const string ElementName = "ScriptedStep";

    /// <summary>
    /// Fixed once in the constructor from the log options; RunStep's callback uses it to choose
    /// between notifying the runner and opening a time-source script scope.
    /// </summary>
    private readonly bool _scriptIsRunnable = true;

    public event PropertyChangedEventHandler PropertyChanged;

    public ScriptedStep(string name, FacilityModel parentObjDef, ModelContext modelContext)
        : base(name, modelContext, null)
    {
        mModelContext = modelContext;
        mParentObjDef = parentObjDef;
        mLogSink = LogFactory.GetLogSink(mModelContext);
        mLogOptions = LogOptions.FromContext(modelContext);

        // Both branches assign, so the field's initializer value of true only stands until this
        // check runs.
        if (mLogOptions.AreScriptsRunnable())
        {
            _scriptIsRunnable = true;
        }
        else
        {
            _scriptIsRunnable = false;
        }
    }

    public override void NotifyPropertyInserted(PropertyDefinitionSet identifier, PropertyDefinition propDef, int index, Dictionary<TableRow, IPropertyStringSource> values)
    {
        // The parent is updated before the base notification runs; with no parent, only the base
        // notification happens.
        ParentObjDef?.Update(FacilityModel.ChangeKind.glt);
        base.NotifyPropertyInserted(identifier, propDef, index, values);
    }

    public override void NotifyPropertyRemoved(PropertyDefinitionSet identifier, PropertyDefinition propDef, int index, Dictionary<TableRow, IPropertyStringSource> values)
    {
        ParentObjDef?.Update(FacilityModel.ChangeKind.glt);
        base.NotifyPropertyRemoved(identifier, propDef, index, values);
    }

    /// <summary>
    /// The properties the step declares, as the list its instance view shows and its owner lookup
    /// searches.
    /// </summary>
    public BindingList<PropertyDefinition> GetRunProperties()
    {
        // Each property is copied into a new list, so adding to or removing from the returned list
        // does not change what this.Bw() enumerates.
        var properties = new BindingList<PropertyDefinition>();
        foreach (PropertyDefinition property in this.Bw())
        {
            properties.Add(property);
        }
        return properties;
    }

    private void TraceMessage(string message, LogLevel level = LogLevel.Debug)
    {
        // With Microsoft.Extensions.Logging levels, the default Debug level is written only when
        // debug messages are enabled, while Information, Warning and higher are always written if
        // a sink exists.
        if (mLogOptions.AreDebugMessagesWritten() || (int)level > (int)LogLevel.Debug)
        {
            mLogSink?.LogMessage(message);
        }
    }

    public override string Name
    {
        get => base.Name;
        set
        {
            var oldName = base.Name;
            // The new name is stored before RenameReferences runs, because that call receives only
            // the old name and must find the new one on this step.
            base.Name = value;
            this.RenameReferences(oldName);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Name)));
        }
    }

    protected override void OnDescriptionChanged()
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Description)));
        base.OnDescriptionChanged();
    }

    public override ObjectInstance CreateInstance(string name)
    {
        return new ScriptedStepBinding(this, name);
    }

    internal GalteZa.ExitType RunStep(TokenRunSpace executionScriptContext,
        StepRunner executionObj, ScriptedStepBinding useWaitHbl)
    {
        // The step is looked up in the host's run state; a run needs an id that is neither null
        // nor -1 and a runner, otherwise the code falls through to the exception below.
        var compiledSteps = ((ElementRunSpace)executionScriptContext).GetRunSpaceContext().GetExecutionHost();
        var compileSettings = compiledSteps.GetRunState(this);
        if (compileSettings.GetId() is { } scriptId && scriptId != -1 && compileSettings.GetRunner() is not null)
        {
            WeltaNor.RunStepScriptResult executeResult;
            // Both scopes close when this block ends, so the profile scope covers only the
            // RunStepScript call and not the callback setup below.
            using (((ExecutionContextBase)executionObj).GetParentObject().GetTimeSource().BeginScriptScope())
            {
                using var scriptAuthorityScope = ((ElementRunSpace)executionScriptContext).GetRunSpaceContext().GetProfileTimer()?.a(
                    "[User Code (Scripted Step Execution)]", useWaitHbl);
                executeResult = compileSettings.GetRunner().RunStepScript(compileSettings.GetId().Value,
                    (IPropertyReaders)useWaitHbl.propertyGroup,
                    (IStepExecutionContext)executionObj);
            }

            // The callback is installed only when the execution object reports true and the script
            // result asks for a wrapper; the time source is captured now so the callback does not
            // look it up again.
            if (executionObj.GetComponentObject() && executeResult.RequiresCallbackWrapper)
            {
                var timeSource = ((ExecutionContextBase)executionObj).GetParentObject().GetTimeSource();
                executionObj.SetExecutingCallback(() =>
                {
                    if (!_scriptIsRunnable)
                    {
                        return compileSettings.GetRunner().NotifyScriptCallback(compileSettings.GetId().Value);
                    }

                    return timeSource.BeginScriptScope();
                });
            }

            return executeResult.Result;
        }

        // A compile error, when present and not blank, replaces the generic message; for example,
        // an empty Error keeps "is not initialized", while an error "bad indent" yields "has an
        // invalid script: bad indent".
        var message = "Scripted step '" + this.Name + "' is not initialized";
        if (!string.IsNullOrWhiteSpace(compileSettings.Error))
        {
            message = "Scripted step '" + this.Name + "' has an invalid script: " + compileSettings.Error;
        }

        throw new DorvetecRuntimeException(message);
    }

    [Obfuscation(Exclude = true)]
    public string DependencyInstallProblem
    {
        get => mDependencyInstallProblem;
        set => this.mDependencyInstallProblem = value;
    }

    [Obfuscation(Exclude = true)]
    public string ExecuteScriptParseProblem
    {
        get => mExecuteScriptParseProblem;
        set => mExecuteScriptParseProblem = value;
    }

    /// <summary>The script's dependency install problem, under the name the script synchronizer sets it.</summary>
    public string ScriptHandle
    {
        get => DependencyInstallProblem;
        set => DependencyInstallProblem = value;
    }

    /// <summary>The script's parse problem, under the name the script synchronizer sets it.</summary>
    public string ScriptHandleText
    {
        get => ExecuteScriptParseProblem;
        set => ExecuteScriptParseProblem = value;
    }

    public FacilityModel ParentObjDef => mParentObjDef;


    public int? EvaluateScriptId
    {
        get => mEvaluateScriptId;
        set => mEvaluateScriptId = value;
    }

    public string ScriptedObjectTypeName => StepTypeName;

    public string ScriptedObjectName => this.Name;

    /// <summary>
    /// Name is read each time this property is read, so a step called Mixer gets a template tracing
    /// "Step: Mixer executed"; the template's Execute returns ExitType.FirstExit.
    /// </summary>
    public string InitialContent =>
        "from GalteZa import *\r\n" +
        "from GalteZa.Extensions import *\r\n" +
        "\r\n" +
        "# called when a process token executes the step.\r\n" +
        "def Execute(propertyReaders: IPropertyReaders, context: IStepExecutionContext) -> ExitType:\r\n" +
        $"    context.ExecutionInformation.TraceInformation(\"Step: {Name} executed\")\r\n" +
        "    # ...\r\n" +
        "    return ExitType.FirstExit";


    public void ResetContent()
    {
        // Overwrites the step's script with the template, discarding any existing script content.
        SetScript(InitialContent);
    }

    public string EntryPointItem()
    {
        return ScriptFileOperations.ReadAndDeleteScript(this, TraceMessage);
    }

    public void RenameReferences(string oldName)
    {
        ScriptFileOperations.RenameScript(this, oldName, TraceMessage);
    }

    public void SetScript(string script)
    {
        ScriptFileOperations.WriteScript(this, script, TraceMessage);
    }

    public override Step2 Factory => null;


    public override GridItemList GetGridPropertyItemList(GridItemList gridPropertyItemList,
        PropertyGridContext focus)
    {
        var sg_general = gridPropertyItemList.AddCategory(ResourceStrings.DE());

        // Edits from the grid are trimmed before they reach the Name setter, so the rename, its
        // file rename and PropertyChanged all see the trimmed value; CanRenameTo is passed as the
        // validation delegate.
        gridPropertyItemList.Add(new PropertyGridItem(nameof(this.Name), sg_general, this.Name, null,
            PropertyGridFeel.none,
            "TODO: Name desc", new GridPropertyBase<string>(
                () => this.Name, name => this.Name = name.Trim(), CanRenameTo,
                null, null, null, null, null, null)));
        gridPropertyItemList.Add(new PropertyGridItem(nameof(this.Description), sg_general, this.Description,
            string.Empty,
            PropertyGridFeel.none,
            "TODO: Description desc",
            new GridPropertyBase<string>(() => this.Description,
                description => { this.n(description); },
                null, null, null, null, null, null, null)));


        return gridPropertyItemList;
    }

    public override bool IsJustAFactory => false;

    #region IItemDescriptor Members

    public object Item => this;

    public string Group => "Scripted Steps";

    public int GroupImportance => this.iGroupImportance;

    public string DisplayName => this.Name;

    public string ObjectType => "Scripted Step";

    public string Category => this.iCategory;

    public int IconIndex => this.iIconIndex;

    public int StateIconIndex => this.iStateIconIndex;

    public Image Icon => this.iIcon;

    public string Summary
    {
        get
        {
            // Either problem being set is enough; C# concatenates a null string as empty, so a
            // null install problem with parse problem "X" gives "\n\nX", trimmed to "X". With both
            // null, the result is null rather than an empty string.
            if (this.ExecuteScriptParseProblem != null || this.DependencyInstallProblem != null)
            {
                return (this.DependencyInstallProblem + "\n\n" +
                        this.ExecuteScriptParseProblem).Trim();
            }

            return null;
        }
    }

    #endregion

    public void Rename(string newName)
    {
        this.Name = newName;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: syntax, then uniqueness among the
    /// parent's scripted steps excluding this one, then among all steps loaded from the model
    /// context excluding this one, then the parent's identifier and name rules.
    /// </summary>
    public bool CanRenameTo(string newName, ref string errorMessage)
    {
        // Check name validity
        if (!NameValidator.TryValidateName(newName, ref errorMessage))
        {
            return false;
        }

        if (!NameValidator.TryValidateUniqueName(newName, ref errorMessage,
                name => this.ParentObjDef.Eu().Except(new SingleItemList<ScriptedStep>(this))
                    .FirstOrDefault(step => step.Name == name)))
        {
            // The message from the uniqueness check is replaced here with a formatted resource
            // message naming the scripted-step kind.
            errorMessage = string.Format(ResourceStrings.Ns(), newName,
                string.Format(ResourceStrings.aLh(), "Scripted"));
            return false;
        }

        var steps = Step2.LoadSteps(mModelContext);
        if (!NameValidator.TryValidateUniqueName(newName, ref errorMessage,
                name => steps.Except(new SingleItemList<Step2>(this))
                    .FirstOrDefault(step => step.Name == name)))
        {
            // Same replacement as above, but the kind text is formatted with an empty string and
            // trimmed, so it describes a generic step.
            errorMessage = string.Format(ResourceStrings.Ns(), newName,
                string.Format(ResourceStrings.aLh(), "").Trim());
            return false;
        }

        if (!NameComparer.a(this.Name, newName))
        {
            // The parent's identifier and name checks run only under the NameComparer.a condition,
            // and only when a parent exists.
            if (this.ParentObjDef != null && !this.ParentObjDef.IsValidIdentifier(newName, ref errorMessage))
            {
                return false;
            }

            if (this.ParentObjDef != null && !this.ParentObjDef.TryValidateName(newName, ref errorMessage))
            {
                return false;
            }
        }

        return true;
    }

    string INameValidator.GetUniqueName(string name)
    {
        return dVV.GetUniqueName(name);
    }

    bool INameValidator.IsValidIdentifier(string name, ref string errorMessage)
    {
        return dVV.IsValidIdentifier(name, ref errorMessage);
    }

    #region DorvetecWriteXml

    public void WriteXml(XmlWriter writer, XmlWriteContext parentObjDefContext)
    {
        writer.WriteStartElement(ElementName);
        XmlHelper.a(writer, "Name", this.Name);
        XmlHelper.B(writer, "Description", this.Description);
        // Writes the declared properties after the name and description; ReadScriptBody falls back
        // to reading them when no ExecuteScript element is found.
        this.Bw().WriteXml(writer, parentObjDefContext, null, false);
        writer.WriteEndElement();
    }

    public void ReadXml(XmlReader reader, LoadContext context, FacilityModel parentObjDef)
    {
        void ReadName(XmlReader elementReader)
        {
            // Attributes
            string elementName = elementReader.GetAttribute("Name");
            // An empty or missing Name attribute keeps the current name; otherwise the attribute
            // is compared with NameComparer.a before the assignment, which goes through the Name
            // setter and so also renames the script file and raises PropertyChanged.
            if (!string.IsNullOrEmpty(elementName) && !NameComparer.a(this.Name, elementName))
            {
                if (context.d() == LoadContext.ExperimentFormat.DQw &&
                    this.ParentObjDef != null)
                {
                    // For this load format with a parent, the incoming name is made unique against
                    // the parent's existing steps instead of being assigned as is.
                    this.Name = NameValidator.MakeUniqueName(elementName,
                        name => this.ParentObjDef.Eu().Any(step => step.Name == name));
                }
                else
                {
                    this.Name = elementName;
                }
            }

            // Elements
            XmlHelper.A(reader, "Description", description => this.n(description));
        }

        bool ReadScriptBody(XmlReader elementReader)
        {
            // An ExecuteScript element's content is handed to WriteScriptFile, which stores it in
            // the step's script file; that counts as handled and skips the property read.
            if (XmlHelper.A(elementReader, "ExecuteScript", null,
                    scriptReader => XmlHelper.A(scriptReader, context, WriteScriptFile)))
            {
                return true;
            }

            return this.Bw().ReadXml(reader, context, null, true);
        }

        XmlHelper.A(reader, ElementName, ReadName, ReadScriptBody);
    }

    private void WriteScriptFile(string content, Stream tmpDataAsStream)
    {
        // File.Create truncates an existing file at the built path, so the incoming stream
        // replaces any earlier script; the content argument is not used.
        using var writeStream = File.Create(ScriptFileNames.BuildFilePath(this, null));
        tmpDataAsStream.CopyTo(writeStream);
    }


    public static ScriptedStep CreateFromXml(XmlReader reader, LoadContext context, FacilityModel parentObjDef)
    {
        ScriptedStep retVal = null;
        // Any other element name returns null and leaves the parent unchanged; otherwise the new
        // step is created through the parent before ReadXml fills it in.
        if (reader.Name == ElementName)
        {
            retVal = parentObjDef.Eu().AddNew();
            retVal.ReadXml(reader, context, parentObjDef);
        }

        return retVal;
    }

    public bool IsOwnedBy(PropertyGridContext objDef)
    {
        // Ownership is by reference identity with the parent facility model, not by name or
        // equality.
        return ReferenceEquals(this.ParentObjDef, objDef);
    }

    #endregion
}
