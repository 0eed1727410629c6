/*
 * Holds a model's import scripts as a bindable list whose changes are passed on to the owning
 * FacilityModel, and runs them for a table import. ImportTables chooses scripts by run frequency
 * and import reason. It fails up front if any chosen script has an EvaluateScriptId of -1, and
 * refuses a read-only parent. It then runs the rest in order against one ExportRunContext and
 * stops at the first failure. Failures throw PlanningException, except for ParentUpdate,
 * ChildUpdate and ImportWithCurrentOptions, where the message is returned. Lookup, list mirroring
 * and XML load and save follow the same pattern as the export script collection.
 */
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using App.Facility;
using App.Model;
using GalteZa.Extensions;
using App.Support2;
using App.Memory;
using App.Experimentation;
using Parsing;
using Csv;
using AddInRegistry;

namespace AddInContexts;

/// <summary>
/// Represents a collection of ImportScript objects that is used to hold the ImportScript objects for a project.
/// Provides properties and methods for accessing, adding, modifying and deleting ImportScript objects.
/// </summary>
class ImportScriptCollection : BindingList<ImportScriptItem>, IImportScripts
{
    internal const string ImportScriptsElementName = "ImportScripts";

    private readonly FacilityModel model;

    #region Initialization

    public ImportScriptCollection(FacilityModel model)
    {
        this.model = model;
    }

    public FacilityModel GetModel()
    {
        return this.model;
    }

    /// <summary>
    /// Scans in list order and returns the first item accepted by NameComparer.a, or null, with no
    /// check on the name.
    /// </summary>
    public ImportScriptItem FindByName(string name)
    {
        foreach (ImportScriptItem item in this)
        {
            if (NameComparer.a(item.Name, name))
                return item;
        }

        return null;
    }

    /// <summary>
    /// Returns null on success or when nothing is selected. The instance supplies parameter values,
    /// and a null directory falls back to the model's import directory. logFn receives each
    /// script's name before the script runs. A supplied aewSim is reused and not disposed.
    /// </summary>
    internal string ImportTables(
    string sTableName,
    FacilityModel parent,
    TableImportReason reason,
    ObjectInstance instance,
    string sAbsoluteParentDirectoryPath,
    Action<string> logFn,
    ExportRunContext aewSim = null)
    {
        bool throwExceptionsOnFail = reason != TableImportReason.ParentUpdate && reason != TableImportReason.ChildUpdate && reason != TableImportReason.ImportWithCurrentOptions;
        // Always scripts run for every reason. OnOpenCloseWorkspace scripts run only for
        // ParentUpdate or ChildUpdate, so under ImportWithCurrentOptions such a script is skipped.
        // Other frequencies are never selected here.
        ImportScriptItem[] array = this.Items.Where<ImportScriptItem>((Func<ImportScriptItem, bool>)(a => a.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.Always || a.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.OnOpenCloseWorkspace && (reason == TableImportReason.ParentUpdate || reason == TableImportReason.ChildUpdate))).ToArray<ImportScriptItem>();
        // GetValueOrDefault turns a null id into 0, so only an explicit -1 counts. This check runs
        // before any script, so one such script blocks them all.
        ImportScriptItem[] aenArray = ((IEnumerable<ImportScriptItem>)array).Where<ImportScriptItem>((Func<ImportScriptItem, bool>)(a => a.EvaluateScriptId.GetValueOrDefault() == -1)).ToArray<ImportScriptItem>();
        if (aenArray.Length != 0)
        {
            // Each name is quoted and the names are joined by newlines. Scripts A and B give 'A',
            // a newline, then 'B'.
            string str1 = string.Join("\n", ((IEnumerable<ImportScriptItem>)aenArray).Select<ImportScriptItem, string>((Func<ImportScriptItem, string>)(a => "'" + a.Name + "'")));
            string str2 = string.Format(ResourceStrings.La(), (object)str1);
            // Logged before the throw-or-return choice, so the trace holds the message either way.
            ExportMessages.ImportTrace.ImportScriptsFailed(this.GetModel(), str2);
            if (throwExceptionsOnFail)
                throw new ExperimentRunner.PlanningException(str2);
            return str2;
        }
        // With no selected scripts, the read-only check is skipped and null is returned.
        if (array.Any())
        {
            if (ReadOnlyGuard.IsReadOnly(parent))
            {
                if (throwExceptionsOnFail)
                    throw new ExperimentRunner.PlanningException(ResourceStrings.MD());
                return ResourceStrings.MD();
            }
            string str = sAbsoluteParentDirectoryPath ?? this.GetModel().GetImportDirectory();
            TableRow yf = (TableRow) null;
            // The cast throws InvalidCastException if the instance's Properties is not a TableRow.
            // A null instance leaves yf null, so the parameter values are taken from null.
            if (instance != null)
                yf = (TableRow)((IPropertyObject)instance).Properties;
            ExportRunContext fe = aewSim ?? new ExportRunContext((SimulationRun) null, parent);
            try
            {
                // Unlike the export loop, this stops at the first failing script, and later
                // scripts are not run.
                foreach (ImportScriptItem script in array)
                {
                    if (logFn != null)
                        logFn(script.Name);
                    ExportMessages.ImportTrace.ImportScriptStarting(script, sTableName, instance);
                    string str1 = script.ExecuteScript(fe, str, sTableName, script.GetParameterValuesFrom(yf?.dvn as ObjectInstance));
                    if (!string.IsNullOrEmpty(str1))
                    {
                        ExportMessages.ImportTrace.ImportScriptsFailed(this.GetModel(), str1);
                        if (throwExceptionsOnFail)
                            throw new ExperimentRunner.PlanningException(str1);
                        return str1;
                    }
                    ExportMessages.ImportTrace.ImportScriptCompleted(script, sTableName, instance);
                }
            }
            finally
            {
                // Disposes only a context created above, and does so on the early return too.
                if (aewSim == null)
                    fe.Dispose();
            }
        }
        return (string) null;
    }
        #endregion

        /// <summary>
        /// Same mirroring as the export list: base insert first, then the model records the item at
        /// index.
        /// </summary>
        protected override void InsertItem(int index, ImportScriptItem item)
    {
        base.InsertItem(index, item);
        this.GetModel().InsertChildEntry(item, index);
    }
    protected override void RemoveItem(int index)
    {
        ImportScriptItem obj = this[index];
        // Raised while the item is still in the list, before the base removal notice.
        this.OnListChanged((ListChangedEventArgs)new ListItemChangedArgs(obj, index));
        base.RemoveItem(index);
        this.GetModel().RemoveChildEntry(obj);
    }
    /// <summary>
    /// Same-instance replacement does nothing, which avoids a pointless model update.
    /// </summary>
    public void ReplaceAt(int index, ImportScriptItem item)
    {
        ImportScriptItem obj = this[index];
        if ((object)obj == (object)item)
            return;
        this[index] = item;
        this.GetModel().ReplaceChildEntry(index, obj, item);
    }

    public ImportScriptItem CreateImportScript()
    {
        ImportScriptItem obj = new ImportScriptItem(this.GetModel());
        this.Add(obj);
        return obj;
    }

    /// <summary>
    /// Null and empty names throw. Otherwise returns the first accepted item, or null.
    /// </summary>
    public IImportScript this[string name]
    {
        get
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (name.Length == 0)
                throw new ArgumentException(NameValidator.EmptyNameMessage, nameof(name));
            foreach (ImportScriptItem item in this.Items)
            {
                if (NameComparer.a(item.Name, name))
                    return (IImportScript)item;
            }
            return (IImportScript)null;
        }
    }

    IImportScript IDorvetecCollection<IImportScript>.this[int index] => (IImportScript)this.Items[index];

    IEnumerator<IImportScript> IEnumerable<IImportScript>.GetEnumerator() => (IEnumerator<IImportScript>)new CastEnumerator<ImportScriptItem, IImportScript>((IEnumerable<ImportScriptItem>)this.Items);

    /// <summary>
    /// Reads one "ImportScript" or the "ImportScripts" wrapper, and returns false for any other
    /// element. Each element is built through ScriptObjectBase.Create for this model.
    /// </summary>
    public bool ReadFromXml(XmlReader reader, LoadContext context)
    {
        if (reader.Name != "ImportScript" && reader.Name != ImportScriptCollection.ImportScriptsElementName)
            return false;
        return XmlHelper.A(reader, reader.Name, (XmlHelper.ElementReadAction)null, (XmlHelper.ElementHandler)(_ => ScriptObjectBase.Create(reader, context, this.GetModel()) != null));
    }

    internal void WriteToXml(XmlWriter writer, XmlWriteContext context)
    {
        // Empty list writes nothing. Otherwise only scripts owned by this model are written inside
        // the wrapper.
        if (this.Count <= 0)
            return;
        writer.WriteStartElement(ImportScriptCollection.ImportScriptsElementName);
        foreach (ImportScriptItem script in this.Items)
        {
            if (script.IsOwnedBy(this.GetModel()))
                ((ScriptObjectBase)script).WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
