/*
 * Keeps a model's export scripts as a bindable list and runs them when an export happens. Each
 * insert, remove or replace on the list is passed on to the owning FacilityModel, so the model's
 * child entries follow the list order. ExportTables picks the scripts triggered by a
 * TableExportReason and runs them in list order against one shared ExportRunContext. It reports
 * progress through an optional callback, then either throws or returns a message when any script
 * fails. ReadFromXml and WriteToXml load and save the list under an "ExportScripts" element.
 * ImportContext is the small holder that import scripts receive.
 */
namespace AddInContexts
{
 using System.ComponentModel;
 using System;
 
 using System.Collections.Generic;
 using System.Linq;
 using System.Xml;
 
 using GalteZa;
 using App.Facility;
 using GalteZa.Extensions;
 using App.Support2;
 using App.Experimentation;
 using AddInRegistry;
 using App.Memory;
 using App.Model;
 using Parsing;
 using Csv;
 

    /// <summary>
    /// Bindable list of export scripts owned by one FacilityModel, which it keeps in step on every
    /// list change.
    /// </summary>
    class ExportScriptCollection : BindingList<ExportScript>, IExportScripts
    {
        internal const string ExportScriptsElementName = "ExportScripts";

        private readonly FacilityModel model;

        public ExportScriptCollection(FacilityModel model)
        {
            this.model = model;
        }

        public FacilityModel GetModel()
        {
            return this.model;
        }

        /// <summary>
        /// Scans in list order and returns the first script accepted by NameComparer.a, or null
        /// when none is. Unlike the string indexer, it does not reject a null or empty name.
        /// </summary>
        public ExportScript FindByName(string name)
        {
            foreach (ExportScript item in this)
            {
                if (NameComparer.a(item.Name, name))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Returns null when no script is triggered or all succeed, and a message when any fails,
        /// unless the reason makes it throw. A null exportFolder falls back to the model's export
        /// directory. A caller-supplied context is reused and left open.
        /// </summary>
        internal string ExportTables(GalteZa.Extensions.TableExportReason reason, string[] exportedDataSources, string exportFolder, string scenarioName, int? replicationNumber, Action<string> outputWindowExportMessageCallback, ExportRunContext context = null)
        {
            ExportScript[] array = this.Items.Where((Func<ExportScript, bool>)(a => a.IsExportTriggered(reason))).ToArray();
            if (array.Length < 1)
                return null;
            // Decides between throwing and returning. For example, a failure under AllTables
            // returns the message, while a failure under a reason outside the six listed in
            // ThrowsOnFailure throws PlanningException.
            bool useOutputWindow = ExportScriptCollection.ThrowsOnFailure(reason);
            bool scriptFailed = false;
            if (exportFolder == null)
                exportFolder = this.GetModel().GetExportDirectory();
            // Created here only when the caller gave no context. This decides whether the finally
            // block disposes it.
            ExportRunContext aewSim = context ?? new ExportRunContext((SimulationRun)null, this.GetModel());
            try
            {
                // A failing script does not stop the loop. Every triggered script runs, and the
                // failure is only recorded in scriptFailed.
                foreach (ExportScript script in array)
                {
                    if (outputWindowExportMessageCallback != null)
                        outputWindowExportMessageCallback(ExportMessages.Export.RunningExportScript(script, scenarioName, replicationNumber));
                    // A non-empty return string is the script's error text. Null or empty counts
                    // as success.
                    string str1 = script.RunExport(aewSim, script.GetParameterValuesFrom((ObjectInstance)null), exportFolder, exportedDataSources, scenarioName, replicationNumber);
                    if (!string.IsNullOrEmpty(str1))
                    {
                        if (outputWindowExportMessageCallback != null)
                            outputWindowExportMessageCallback(ExportMessages.Export.ExportScriptFailed(script, scenarioName, replicationNumber, str1));
                        scriptFailed = true;
                    }
                    else if (outputWindowExportMessageCallback != null)
                        outputWindowExportMessageCallback(ExportMessages.Export.ExportScriptCompleted(script, scenarioName, replicationNumber));
                }
            }
            finally
            {
                // Disposes only the context built above, never one the caller owns.
                if (context == null)
                    aewSim.Dispose();
            }
            // Runs after the finally block, so the local context is already disposed when the
            // exception leaves.
            if (scriptFailed & useOutputWindow)
                throw new ExperimentRunner.PlanningException(ResourceStrings.oy());
            return scriptFailed ? ResourceStrings.oy() : (string)null;
        }

        /// <summary>
        /// True for every reason outside the six listed cases. A failed export under those six is
        /// reported as a return value instead.
        /// </summary>
        private static bool ThrowsOnFailure(GalteZa.Extensions.TableExportReason reason)
        {
            switch (reason)
            {
                case GalteZa.Extensions.TableExportReason.CurrentTable:
                case GalteZa.Extensions.TableExportReason.AllTables:
                case GalteZa.Extensions.TableExportReason.CurrentTab:
                case GalteZa.Extensions.TableExportReason.SpecifiedTables:
                case GalteZa.Extensions.TableExportReason.ArchiveEvaluate:
                case GalteZa.Extensions.TableExportReason.ExportWithCurrentOptions:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The base insert runs first so the item sits at index before the model records it there.
        /// Add and CreateExportScript also pass through here.
        /// </summary>
        protected override void InsertItem(int index, ExportScript item)
        {
            base.InsertItem(index, item);
            this.GetModel().InsertChildEntry(item, index);
        }

        protected override void RemoveItem(int index)
        {
            ExportScript script = this[index];
            // Raised before removal so listeners still find the script at index. The base removal
            // then raises its own notice.
            this.OnListChanged((ListChangedEventArgs)new ListItemChangedArgs(script, index));
            base.RemoveItem(index);
            this.GetModel().RemoveChildEntry(script);
        }

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the model is told which script left
        /// the slot and which one took it.
        /// </summary>
        public void ReplaceAt(int index, ExportScript item)
        {
            ExportScript script = this[index];
            if (object.ReferenceEquals((object)script, (object)item))
                return;
            this[index] = item;
            this.GetModel().ReplaceChildEntry(index, script, item);
        }

        public ExportScript CreateExportScript()
        {
            ExportScript script = new ExportScript(this.GetModel());
            this.Add(script);
            return script;
        }

        /// <summary>
        /// A null name throws ArgumentNullException and an empty name throws ArgumentException.
        /// Otherwise the first script accepted by NameComparer.a is returned, or null.
        /// </summary>
        public IExportScript this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException(nameof(name));
                if (name.Length == 0)
                    throw new ArgumentException(NameValidator.EmptyNameMessage, nameof(name));
                foreach (ExportScript item in this.Items)
                {
                    if (NameComparer.a(item.Name, name))
                        return (IExportScript)item;
                }

                return (IExportScript)null;
            }
        }

        IExportScript IDorvetecCollection<IExportScript>.this[int index] => (IExportScript)this.Items[index];

        /// <summary>
        /// Exposes the stored ExportScript items as IExportScript without copying them into a new
        /// list.
        /// </summary>
        IEnumerator<IExportScript> IEnumerable<IExportScript>.GetEnumerator() => (IEnumerator<IExportScript>)new CastEnumerator<ExportScript, IExportScript>((IEnumerable<ExportScript>)this.Items);

        /// <summary>
        /// Accepts a reader on either a single "ExportScript" element or the "ExportScripts"
        /// wrapper. Any other element returns false without reading. The handler builds each script
        /// with ScriptObjectBase.Create for this model and reports whether one was produced.
        /// </summary>
        public bool ReadFromXml(XmlReader reader, LoadContext context)
        {
            if (reader.Name != "ExportScript" && reader.Name != ExportScriptCollection.ExportScriptsElementName)
                return false;
            return XmlHelper.A(reader, reader.Name, (XmlHelper.ElementReadAction)null, (XmlHelper.ElementHandler)(_ => ScriptObjectBase.Create(reader, context, this.GetModel()) != null));
        }

        internal void WriteToXml(XmlWriter writer, XmlWriteContext context)
        {
            // An empty list writes nothing, not even the wrapper element.
            if (this.Count <= 0)
                return;
            writer.WriteStartElement(ExportScriptCollection.ExportScriptsElementName);
            foreach (ExportScript script in this.Items)
            {
                // Scripts not owned by this model are skipped, so the wrapper can be written with
                // fewer children than Count.
                if (script.IsOwnedBy(this.GetModel()))
                    script.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Immutable pair handed to an import script run, built per call in
    /// ImportScriptItem.ExecuteScript.
    /// </summary>
    class ImportContext : IImportContext
    {
        private string tableName;
        private string dataFolder;

        public ImportContext(string _tableName, string dataFolder)
        {
            this.tableName = _tableName;
            this.dataFolder = dataFolder;
        }

        public string TableName => this.tableName;

        public string DataFolder => this.dataFolder;
    }
}
