/*
 * An import script whose name is its script file name and which carries a run frequency. The
 * frequency decides when ImportScriptCollection.ImportTables selects it. The name setter ignores
 * empty or already-used names, and for a parented script also renames the backing file and the
 * model entry. The frequency is edited as a property-grid list of enum names and saved as a
 * "RunFrequency" attribute. Both routes go through SetRunFrequency. ExecuteScript runs the script
 * through the run state held by an ExportRunContext and turns errors into a message instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using GalteZa;
using Dorvetec;
using Microsoft.Extensions.Logging;
using AddInContexts;
using AddInRegistry;
using App.Facility;
using PropertyGrid;
using ValueProviders;
using Parsing;

namespace App.Experimentation
{
	/// <summary>
	/// Represents an Import Script.
	/// </summary>
	class ImportScriptItem : ScriptObjectBase
	{
        private Dorvetec.DorvetecEnums.RunFrequency runFrequency;

        #region Initialization

        public const string ImportScriptElementName = "ImportScript";
        public const string ImportScriptKind = "ImportScript";

        /// <summary>
        /// Empty values and names already found in the parent's import scripts are ignored without
        /// error. The field changes and the change notice is raised before the file and model entry
        /// are renamed, and RenameScriptFile gets the old name. Without a parent only the field
        /// changes.
        /// </summary>
        public override string Name
        {
            get => scriptFileName;
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                if (ParentObjDef?.GetImportScripts().FindByName(value) != null)
                    return;
                var oldName = scriptFileName;
                scriptFileName = value;
                RaisePropertyChanged(nameof(Name));
                if (ParentObjDef != null)
                {
                    RenameScriptFile(oldName);
                    ParentObjDef.RenameEntry(oldName, Name, this);
                }
            }
        }


        public ImportScriptItem(FacilityModel model) : base(model)
        {
            // With a null model the name stays null.
            scriptFileName = model?.GetUniqueName("ImportScript");
        }

        public Dorvetec.DorvetecEnums.RunFrequency GetRunFrequency()
        {
            return this.runFrequency;
        }

        public void SetRunFrequency(Dorvetec.DorvetecEnums.RunFrequency frequency)
        {
            this.runFrequency = frequency;
            // nameof on the enum type yields "RunFrequency", the same text used for the XML
            // attribute.
            this.RaisePropertyChanged(nameof(Dorvetec.DorvetecEnums.RunFrequency));
        }
        

        #endregion
        #region Internal, private and protected

        private protected override void AddToParent()
		{
            // Going through the collection's Add reaches its InsertItem, so the model records the
            // script as well.
            ParentObjDef.GetImportScripts().Add(this);
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.QM();
		}

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.QL();
        }

        private protected override GridItemList AddScriptSpecificGridItemProperties(GridItemList items, PropertyGridItem parent)
        {
			// Offers the enum names as list choices, with the enum value 0 as the default. Grid
			// edits go through SetRunFrequencyValue, so they raise the change notice.
			items.Add(new PropertyGridItem(ResourceStrings.Qp(), parent, this.GetRunFrequency(), (Dorvetec.DorvetecEnums.RunFrequency) default, PropertyGridFeel.list, ResourceStrings.QP(), (IGridProperty) new GridPropertyBase<Dorvetec.DorvetecEnums.RunFrequency>(new Func<Dorvetec.DorvetecEnums.RunFrequency>(this.GetRunFrequencyValue), new Action<Dorvetec.DorvetecEnums.RunFrequency>(this.SetRunFrequencyValue), (PropertyValidator<Dorvetec.DorvetecEnums.RunFrequency>) null, (Func<string[]>) (() => Enum.GetNames(typeof(Dorvetec.DorvetecEnums.RunFrequency))), (Func<string>) null, (Func<bool>) null, (Func<bool>) null, (Func<IObjectCollection>) null, (Func<Color>) null)));
            return items;
        }

		public override string ObjectType => "Import Script";

        protected override string XmlElementName => "ImportScript";

        private protected override void WriteScriptSpecificAttributes(XmlWriter writer)
		{
			// Paired with ReadScriptSpecificAttributes, which reads the same "RunFrequency" name.
			XmlHelper.A<Dorvetec.DorvetecEnums.RunFrequency>(writer, "RunFrequency", this.GetRunFrequency());
		}

        private protected override void ReadScriptSpecificAttributes(XmlReader reader)
        {
			XmlHelper.A<Dorvetec.DorvetecEnums.RunFrequency>(reader, "RunFrequency", new Action<Dorvetec.DorvetecEnums.RunFrequency>(this.ReadRunFrequency));
        }

		public override string ScriptedObjectTypeName => "ImportScript";

		/// <summary>
		/// Python text defining the two entry points TablesImporting and TableImporting. Each takes
		/// a parameter dictionary and an IImportContext, which at run time is an ImportContext.
		/// </summary>
		public override string InitialContent => @"from GalteZa import *
from GalteZa.Extensions import *

# This function is invoked once for each table being imported, after `TablesImporting()` is called
# `context.TableName` will contain the name of the current table
def TableImporting(parameters: dict[str, str], context: IImportContext):
    pass

# This function is invoked once per import action, before the individual `TableImporting()` calls
# This applies even if only one table is being imported (e.g. via `Import Table` > `Import Current Table`)
# `context.TableName` will be `None`
def TablesImporting(parameters: dict[str, str], context: IImportContext):
    pass";

        /// <summary>The data sources of the script's model, which the script's imports run for.</summary>
        public App.Support.GridExporterCollection GetDataSourceInstances()
        {
            return ParentObjDef.GetDataSources();
        }

        public override string RemoveBackingScriptFile()
        {
            // File work is delegated to ScriptFileOperations, and its messages are routed to
            // LogMessage3 with their log level.
            return ScriptFileOperations.ReadAndDeleteScript(this, (Action<string, LogLevel>)((s, level) => this.LogMessage3(s, level)));
        }

        public override void RenameScriptFile(string oldName)
        {
            ScriptFileOperations.RenameScript(this, oldName, (Action<string, LogLevel>)((s, level) => this.LogMessage3(s, level)));
        }

        public override void SetBackingScriptFileContent(string content)
        {
            ScriptFileOperations.WriteScript(this, content, (Action<string, LogLevel>)((s, level) => this.LogMessage3(s, level)));
        }

        /// <summary>
        /// Returns null on success, and also when the run state has no id, in which case nothing
        /// runs. An id of -1 yields a message with the name and state.Error, or empty text if there
        /// is none. An exception from the runner is caught and turned into a message with its text.
        /// ImportTables treats any non-empty result as failure.
        /// </summary>
        public string ExecuteScript(ExportRunContext aewSim, string sAbsoluteParentDirectoryPath, string tableName, Dictionary<string, string> parameters)
        {
            ExportRunContext.ExportRunState state = aewSim.GetRunState((ScriptObjectBase)this);
            string str2 = (string)null;
            if (state.GetId().GetValueOrDefault() == -1)
                str2 = string.Format(ResourceStrings.LA(), (object)this.Name, (object)(state.Error ?? string.Empty));
            else if (state.GetId().HasValue)
            {
                try
                {
                    // A fresh ImportContext per call carries this table's name and the import
                    // folder.
                    state.GetRunner().RunImportScript(state.GetId().Value, (IDictionary<string, string>)parameters, (IImportContext)new ImportContext(tableName, sAbsoluteParentDirectoryPath));
                }
                catch (Exception ex)
                {
                    str2 = string.Format(ResourceStrings.Ql(), (object)this.Name, (object)ex.Message);
                }
            }
            return str2;
        }

        #endregion Internal, private and protected
        #region Event delegates

        /// <summary>
        /// Getter and setter delegates for the property grid, both routed to the public accessors.
        /// </summary>
        private Dorvetec.DorvetecEnums.RunFrequency GetRunFrequencyValue()
        {
            return this.GetRunFrequency();
        }

        private void SetRunFrequencyValue(Dorvetec.DorvetecEnums.RunFrequency frequency)
        {
            this.SetRunFrequency(frequency);
        }

        /// <summary>
        /// Callback for reading the XML attribute, so a loaded value also raises the change notice.
        /// </summary>
        private void ReadRunFrequency(Dorvetec.DorvetecEnums.RunFrequency frequency)
        {
            this.SetRunFrequency(frequency);
        }

        #endregion Event delegates
    }
}
