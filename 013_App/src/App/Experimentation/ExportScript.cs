/*
 * An export script: a model-owned script that runs after data is exported, whose six trigger flags
 * decide through IsExportTriggered which export reasons it answers. The flags start true, appear
 * as check box rows in a Triggers category of the property grid, and are saved and loaded as named
 * values after the base class's Name and Description. Its name is the value kept in
 * scriptFileName, and renaming also renames the backing file and the model's entry. RunExport
 * takes the state a run context holds for this script, gives the script an ExportContext, and
 * turns any failure into an error string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Facility;
using Microsoft.Extensions.Logging;
using Parsing;
using PropertyGrid;
using GalteZa.Extensions;
using ValueProviders;

namespace App.Experimentation;

/// <summary>
/// A script run after data has been exported
/// </summary>
internal class ExportScript : ScriptObjectBase
{
    internal const string ScriptTypeName = "ExportScript";
    public const string ExportScriptName = "ExportScript";

    /// <summary>
    /// All six flags start on, so a new script answers every reason except 8, which
    /// IsExportTriggered always refuses. Loaded values then replace these defaults.
    /// </summary>
    private bool onManualExport = true;
    private bool onExportAfterReplicationRun = true;
    private bool onExportAfterPlanRun = true;
    private bool onExportAfterRiskAnalysisRun = true;
    private bool onExportAtPlanPublish = true;
    private bool onExportAtProjectSave = true;

    public ExportScript(FacilityModel parentObjDef) : base(parentObjDef)
    {
        // The starting name comes from the model's GetUniqueName with the base "ExportScript".
        scriptFileName = parentObjDef.GetUniqueName("ExportScript");
    }

    public override string Name
    {
        get => scriptFileName;
        set
        {
            // A null or empty name is ignored without error.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // A name already held by an export script is also ignored. Once this script is
            // registered, that includes its own current name, so setting the same name again does
            // nothing.
            if (ParentObjDef.GetExportScripts().FindByName(value) != null)
            {
                return;
            }

            // The field already holds the new name when RenameScriptFile runs, and that call
            // receives the old name. The model's entry is then moved from the old name to the new
            // one.
            string oldName = scriptFileName;
            scriptFileName = value;
            RaisePropertyChanged("Name");
            RenameScriptFile(oldName);
            ParentObjDef.RenameEntry(oldName, Name, this);
        }
    }

    private protected override void AddToParent()
    {
        // This puts the script in the list that Name's duplicate check searches.
        ParentObjDef.GetExportScripts().Add(this);
    }

    public bool GetOnManualExport()
    {
        return onManualExport;
    }

    public void SetOnManualExport(bool value)
    {
        // Each setter raises its change even when the value is unchanged, under the same name that
        // is used as the saved attribute.
        onManualExport = value;
        RaisePropertyChanged("OnManualExport");
    }

    public bool GetOnExportAfterReplicationRun()
    {
        return onExportAfterReplicationRun;
    }

    public void SetOnExportAfterReplicationRun(bool value)
    {
        onExportAfterReplicationRun = value;
        RaisePropertyChanged("OnExportAfterReplicationRun");
    }

    public bool GetOnExportAfterPlanRun()
    {
        return onExportAfterPlanRun;
    }

    public void SetOnExportAfterPlanRun(bool value)
    {
        onExportAfterPlanRun = value;
        RaisePropertyChanged("OnExportAfterPlanRun");
    }

    public bool GetOnExportAfterRiskAnalysisRun()
    {
        return onExportAfterRiskAnalysisRun;
    }

    public void SetOnExportAfterRiskAnalysisRun(bool value)
    {
        onExportAfterRiskAnalysisRun = value;
        RaisePropertyChanged("OnExportAfterRiskAnalysisRun");
    }

    public bool GetOnExportAtPlanPublish()
    {
        return onExportAtPlanPublish;
    }

    public void SetOnExportAtPlanPublish(bool value)
    {
        onExportAtPlanPublish = value;
        RaisePropertyChanged("OnExportAtPlanPublish");
    }

    public bool GetOnExportAtProjectSave()
    {
        return onExportAtProjectSave;
    }

    public void SetOnExportAtProjectSave(bool value)
    {
        onExportAtProjectSave = value;
        RaisePropertyChanged("OnExportAtProjectSave");
    }

    public override string GetGridObjectClassName()
    {
        return ResourceStrings.oZ();
    }

    public override string GetGridObjectDescription()
    {
        return ResourceStrings.oY();
    }

    private protected override GridItemList AddScriptSpecificGridItemProperties(GridItemList items, PropertyGridItem executionSettings)
    {
        // Each check box row reads and writes through its flag's getter and setter, so edits in
        // the grid raise the same change notifications as edits in code.
        PropertyGridItem triggers = PropertyGridItem.A("Triggers", ResourceStrings.de(), null, null, false);
        items.Add(triggers);
        items.Add(new PropertyGridItem(ResourceStrings.PG(), triggers, GetOnManualExport(), true, Dorvetec.PropertyGridFeel.editWithCheckBox, ResourceStrings.Pf(),
            new GridPropertyBase<bool>(GetOnManualExport, SetOnManualExport, null, null, null, null, null, null, null)));
        items.Add(new PropertyGridItem(ResourceStrings.PB(), triggers, GetOnExportAfterReplicationRun(), true, Dorvetec.PropertyGridFeel.editWithCheckBox, ResourceStrings.Pa(),
            new GridPropertyBase<bool>(GetOnExportAfterReplicationRun, SetOnExportAfterReplicationRun, null, null, null, null, null, null, null)));
        items.Add(new PropertyGridItem(ResourceStrings.PA(), triggers, GetOnExportAfterPlanRun(), true, Dorvetec.PropertyGridFeel.editWithCheckBox, ResourceStrings.oz(),
            new GridPropertyBase<bool>(GetOnExportAfterPlanRun, SetOnExportAfterPlanRun, null, null, null, null, null, null, null)));
        items.Add(new PropertyGridItem(ResourceStrings.PC(), triggers, GetOnExportAfterRiskAnalysisRun(), true, Dorvetec.PropertyGridFeel.editWithCheckBox, ResourceStrings.Pb(),
            new GridPropertyBase<bool>(GetOnExportAfterRiskAnalysisRun, SetOnExportAfterRiskAnalysisRun, null, null, null, null, null, null, null)));
        items.Add(new PropertyGridItem(ResourceStrings.PD(), triggers, GetOnExportAtPlanPublish(), true, Dorvetec.PropertyGridFeel.editWithCheckBox, ResourceStrings.Pc(),
            new GridPropertyBase<bool>(GetOnExportAtPlanPublish, SetOnExportAtPlanPublish, null, null, null, null, null, null, null)));
        items.Add(new PropertyGridItem(ResourceStrings.PE(), triggers, GetOnExportAtProjectSave(), true, Dorvetec.PropertyGridFeel.editWithCheckBox, ResourceStrings.Pd(),
            new GridPropertyBase<bool>(GetOnExportAtProjectSave, SetOnExportAtProjectSave, null, null, null, null, null, null, null)));
        return items;
    }

    public override string ObjectType => "Export Script";

    protected override string XmlElementName => "ExportScript";

    private protected override void WriteScriptSpecificAttributes(XmlWriter writer)
    {
        // The six flags are written in a fixed order under the same names that
        // ReadScriptSpecificAttributes reads, so all six survive a save and reload.
        XmlHelper.a(writer, "OnManualExport", GetOnManualExport());
        XmlHelper.a(writer, "OnExportAfterReplicationRun", GetOnExportAfterReplicationRun());
        XmlHelper.a(writer, "OnExportAfterPlanRun", GetOnExportAfterPlanRun());
        XmlHelper.a(writer, "OnExportAfterRiskAnalysisRun", GetOnExportAfterRiskAnalysisRun());
        XmlHelper.a(writer, "OnExportAtPlanPublish", GetOnExportAtPlanPublish());
        XmlHelper.a(writer, "OnExportAtProjectSave", GetOnExportAtProjectSave());
    }

    private protected override void ReadScriptSpecificAttributes(XmlReader reader)
    {
        // Each value read is applied through its setter, so loading raises one change notification
        // per flag.
        XmlHelper.A(reader, "OnManualExport", new Action<bool>(SetOnManualExport));
        XmlHelper.A(reader, "OnExportAfterReplicationRun", new Action<bool>(SetOnExportAfterReplicationRun));
        XmlHelper.A(reader, "OnExportAfterPlanRun", new Action<bool>(SetOnExportAfterPlanRun));
        XmlHelper.A(reader, "OnExportAfterRiskAnalysisRun", new Action<bool>(SetOnExportAfterRiskAnalysisRun));
        XmlHelper.A(reader, "OnExportAtPlanPublish", new Action<bool>(SetOnExportAtPlanPublish));
        XmlHelper.A(reader, "OnExportAtProjectSave", new Action<bool>(SetOnExportAtProjectSave));
    }

    public override string ScriptedObjectTypeName => "ExportScript";

    /// <summary>
    /// This is the starting content that ResetScriptContent writes: a Python module that imports
    /// GalteZa and its Extensions and defines an Execute function taking the parameter dictionary
    /// and an IExportContext, with an empty body.
    /// </summary>
    public override string InitialContent =>
        "from GalteZa import *\r\nfrom GalteZa.Extensions import *\r\n\r\n# This function is invoked one after all data exports are complete.\r\ndef Execute(parameters: dict[str, str], context: IExportContext):\r\n    pass";

    public override string RemoveBackingScriptFile()
    {
        // All three file operations go through ScriptFileOperations with LogMessage3 as the log
        // callback, so their messages follow this script's debug setting.
        return ScriptFileOperations.ReadAndDeleteScript(this, new Action<string, LogLevel>(LogMessage3));
    }

    public override void RenameScriptFile(string oldName)
    {
        ScriptFileOperations.RenameScript(this, oldName, new Action<string, LogLevel>(LogMessage3));
    }

    public override void SetBackingScriptFileContent(string content)
    {
        ScriptFileOperations.WriteScript(this, content, new Action<string, LogLevel>(LogMessage3));
    }

    /// <summary>
    /// Whether this script runs for an export made for the given reason
    /// </summary>
    internal bool IsExportTriggered(TableExportReason reason)
    {
        // Reasons 1, 2, 9 and 10 all follow the manual flag, and 5, 3, 4, 6 and 7 each follow one
        // other flag. Reason 8 never triggers, and any unlisted value always does. For example,
        // reason 9 with manual export off gives false, while an unlisted reason gives true even
        // with every flag off.
        switch (reason)
        {
            case (TableExportReason)1:
            case (TableExportReason)2:
            case (TableExportReason)9:
            case (TableExportReason)10:
                return GetOnManualExport();
            case (TableExportReason)5:
                return GetOnExportAfterReplicationRun();
            case (TableExportReason)3:
                return GetOnExportAfterPlanRun();
            case (TableExportReason)4:
                return GetOnExportAfterRiskAnalysisRun();
            case (TableExportReason)6:
                return GetOnExportAtPlanPublish();
            case (TableExportReason)7:
                return GetOnExportAtProjectSave();
            case (TableExportReason)8:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Runs the script after an export
    /// </summary>
    /// <returns>The error message, or null if the script ran without error</returns>
    public string RunExport(ExportRunContext runContext, Dictionary<string, string> parameters, string dataFolder, string[] exportedDataSources, string scenarioName, int? replicationNumber)
    {
        // The run context holds one state per script, and that state's id chooses the path taken
        // below.
        var state = runContext.GetRunState(this);
        string error = null;
        // GetValueOrDefault turns a null id into 0, so a missing id is never taken for -1. An id
        // of -1 returns the state's Error, or an empty string when Error is null, so the caller
        // still gets a non-null result.
        if (state.GetId().GetValueOrDefault() == -1)
        {
            error = state.Error ?? string.Empty;
        }
        else if (state.GetId().HasValue)
        {
            try
            {
                // A missing scenario becomes an empty string and a missing replication number
                // becomes -1 in the context the script sees; for example, a null replicationNumber
                // gives ReplicationNumber -1.
                state.GetRunner().RunExportScript(state.GetId().Value, parameters, new ExportContext(dataFolder, exportedDataSources, scenarioName ?? string.Empty, replicationNumber.GetValueOrDefault(-1)));
            }
            catch (Exception ex)
            {
                // Any exception from the runner is caught, and only its message is returned.
                error = ex.Message;
            }
        }

        return error;
    }
}
