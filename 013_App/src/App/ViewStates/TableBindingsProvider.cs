/*
 * Presents a list view over a facility's data-exchange items and turns actions on the selected
 * item into undoable commands. The constructor subscribes to facility table events, builds one
 * descriptor per import binding that has no add-in, grouped by table in facility table order, and
 * combines that list with the facility's importers, exporters, file connections and scripts into
 * the shown items. The table event handlers keep that grouping in step, either by rebuilding a
 * table's block in place or by raising Name changes. Most public members check the runtime type of
 * the current item first, so which ones apply depends on the selection. Configuration members work
 * on ImporterBase items, with "[Default]" standing for no active configuration.
 */
using System.ComponentModel;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using SM = App.Support2.LocalizedStrings;
using App.Support2;
using App.Tables;
using AddInContexts;
using Commands;
using System;
using Csv;
using System.Linq;
using App.Definitions;
using App.Caching;
using System.Collections.Generic;
using StepDefinitions;
using App.Commands;
using App.Commands.Tables;
using Constraints;
using App.ListViews;
using App.Elements2;
using AddInRegistry;
using App.Experimentation;
using App.Facility;
using ValueProviders;
using App.Model;
using App.Properties;
using App.FunctionBases;
using App.Edits;
using App.Support;
using AgentStatistics;
using App.EditHelpers;

namespace App.ViewStates
{
	internal class TableBindingsProvider : ListViewBase<IItemDescriptor>
	{
		public TableBindingsProvider(ProjectController controller, ExperimentRunner runner) : base(controller)
		{
			// The facility is kept for the whole life of the view; every command below is built
			// against it.
			facility = runner.GetFacility();
			facility.AddTablePositionChangedHandler(OnTablePositionChanged);
			facility.AddTableNameChangedHandler(OnTableNameChanged);
			facility.AddBindingNameChangedHandler(OnBindingNameChanged);

			// Initial fill, one block of descriptors per table in facility order; the position
			// handler relies on this grouping.
			AddBindingTables();

			// Of the six lists, only tableBindingDescriptors is edited by this class; the other
			// five come straight from the facility.
			listViewItems = new DescriptorBindingList(controller, facility, new IBindingList[] { tableBindingDescriptors, facility.GetDataImporters(), facility.GetGridDataExporters(), facility.GetFileConnections(), facility.GetImportScripts(), facility.GetExportScripts() });
		}

		public override string Description
		{
			get { return SM.TableBindingsViewDescription(); }
		}

		/// <summary>
		/// Rebuilds the changed table's block of descriptors. If the table already has descriptors,
		/// its block is removed and rebuilt at the same start index. Otherwise FindInsertIndex
		/// picks a slot after the nearest earlier table that has descriptors. An index of -1 means
		/// appending at the end.
		/// </summary>
		private void OnTablePositionChanged(Table2 table, int previousIndex, int newIndex)
        {
			int index = SequenceHelper.FindFirstIndex(tableBindingDescriptors, p => p.GetSymbol().GetDataSource() == table);
			if (index == -1)
			{
				index = FindInsertIndex(table);
			}

			if (index == -1)
			{
				foreach (var item in GetBindingsForTable(table))
					tableBindingDescriptors.Add(item);
			}
			else
            {
				// The loop removes every entry from the block's last index down to its first,
				// which assumes a table's descriptors are contiguous. When the index came from
				// FindInsertIndex, the table has no entries, and a -1 here means nothing is
				// removed.
				int removeIndex = SequenceHelper.FindLastIndex(tableBindingDescriptors, p => p.GetSymbol().GetDataSource() == table);
				while (removeIndex >= index)
				{
					// Removing from the end backwards keeps the lower indices valid while the loop
					// runs.
					tableBindingDescriptors.RemoveAt(removeIndex--);
				}
				foreach (var item in GetBindingsForTable(table))
				{
					tableBindingDescriptors.Insert(index, item);
					// Advancing the index keeps the new descriptors in the order that
					// GetBindingsForTable yields them.
					index++;
				}
			}
        }

		/// <summary>
		/// A table rename changes the displayed names of its bindings, so each descriptor for that
		/// table raises Name to refresh bound views.
		/// </summary>
		private void OnTableNameChanged(Table2 table, string oldName)
		{
			foreach (var descriptor in tableBindingDescriptors)
			{
				if (descriptor.GetSymbol().GetDataSource() == table)
				{
					descriptor.RaisePropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Descriptors are matched by binding identity, so only the renamed binding's row is
		/// refreshed.
		/// </summary>
		private void OnBindingNameChanged(NamedDataBinding binding, Table2 table, string oldName)
		{
			foreach (var descriptor in tableBindingDescriptors)
			{
				if (descriptor.GetSymbol() == binding)
				{
					descriptor.RaisePropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Walks the facility tables that come before affectedTable and remembers the last one that
		/// already has descriptors. The slot is one past that table's last descriptor. Example:
		/// descriptors [A1, A2, C1], tables A, B, C, and B is affected: lastNonEmpty is A, its last
		/// index is 1, so B goes in at 2, before C1.
		/// </summary>
		private int FindInsertIndex(Table2 affectedTable)
        {
			HashSet<Table2> boundTables = new HashSet<Table2>(tableBindingDescriptors.Select(p => p.GetSymbol().GetDataSource()));
			Table2 lastNonEmpty = null;
			foreach (var table in facility.GetTables())
            {
				if(table == affectedTable)
                {
					break;
                }
				if (boundTables.Contains(table))
				{
					lastNonEmpty = table;
				}
			}

			// If no earlier table has descriptors, lastNonEmpty is null. The search then normally
			// finds nothing (-1), and the increment gives 0, so the table's block goes at the
			// front.
			int insertIndex = SequenceHelper.FindLastIndex(tableBindingDescriptors, p => p.GetSymbol().GetDataSource() == lastNonEmpty);
			++insertIndex;
			// A slot at or past the end is reported as -1 so the caller appends. Example: with
			// three descriptors and a table that comes after all of them, the slot is 3, which is
			// not less than Count 3, so the result is -1. An empty list also gives -1.
			if (insertIndex >= tableBindingDescriptors.Count)
				insertIndex = -1;
			return insertIndex;
		}

		private void AddBindingTables()
        {
			foreach (var table in facility.GetTables())
            {
				foreach (var item in GetBindingsForTable(table))
				{
					tableBindingDescriptors.Add(item);
				}
			}
        }

		/// <summary>
		/// Lazily creates a new descriptor for each import binding with no add-in; bindings owned
		/// by an add-in are left out of this list. Each enumeration creates fresh descriptor
		/// objects.
		/// </summary>
		private IEnumerable<SymbolItemDescriptor> GetBindingsForTable(Table2 table)
		{
			foreach (var binding in table.GetImportBindings().Where(p => p.AddIn == null))
				yield return new SymbolItemDescriptor(Controller.GetServices(), binding);
		}

		/// <summary>
		/// Holds one descriptor per add-in-free import binding, grouped by table in facility table
		/// order.
		/// </summary>
		private readonly BindingList<SymbolItemDescriptor> tableBindingDescriptors = new BindingList<SymbolItemDescriptor>();
		private readonly BindingList<IItemDescriptor> listViewItems;
		private FacilityModel facility;

		protected override PropertyGridContext ObjectSelectionContext
		{
			get { return facility; }
		}

		public BindingList<IItemDescriptor> ListViewItems
		{
			get { return listViewItems; }
		}

		protected override System.ComponentModel.IBindingList ListViewItemsCore
		{
			get
			{
				return ListViewItems;
			}
		}

		public override List<string> AdditionalFieldNames
		{
			get
			{
				return new List<string>() { "ObjectType", "Description", "Summary" };
			}
		}

		protected override string XmlViewStateElementName
		{
			get
			{
				return "TableBindings";
			}
		}

		/// <summary>
		/// Table-binding rows can never be renamed here, and no item can be renamed while the
		/// engine disallows model edits.
		/// </summary>
		public override bool CanRenameItem(IItemDescriptor itemDescriptor)
		{
			if (itemDescriptor.Item is SymbolItemDescriptor || !Controller.GetEngine().CanEditModel())
				return false;

			return base.CanRenameItem(itemDescriptor);
		}

		/// <summary>
		/// Acts only when a run is active and owns the table. The rows, the scope flag and the
		/// current import binding are captured before RemoveImportBindingItem. Together with the
		/// state it returns, they let the recorded ReparentCommand restore the table. The removal
		/// has already happened by this point, so the command is passed to Record rather than
		/// Execute.
		/// </summary>
		private void RemoveTableBinding(SymbolItemDescriptor descriptor)
		{
			Table2 table = descriptor.GetSymbol().GetDataSource();
			NamedDataBinding binding = descriptor.GetSymbol();
			if (Controller.ActiveRun != null && table.IsOwnedBy(Controller.ActiveRun.GetFacility()))
			{
				List<TableRow> rows = 
					new List<TableRow>(table.GetNameStore().GetRows());
				bool hasScope = table.GetScopeContext().GetCount() > 0;
				NamedDataBinding importBinding = table.ImportBinding;
				object removedState = table.RemoveImportBindingItem(binding);
				Controller.GetProjectContext().UndoManager.Record(new ReparentCommand(Controller, table, 
					rows, hasScope, importBinding, removedState), null, null);
			}
		}
		
		/// <summary>
		/// Dispatches on the runtime type of the selection. The first match runs one action and
		/// returns, and a selection of any other type does nothing.
		/// </summary>
		public void OpenSelectedItem()
		{
			var descriptor = GetCurrentItemDescriptor()?.Item as SymbolItemDescriptor;
			if (descriptor != null)
			{
				RemoveTableBinding(descriptor);
				return;
			}

			var dataImporter = GetCurrentItemDescriptor()?.Item as DataImporter;
			if (dataImporter != null)
			{
				Controller.GetProjectContext().UndoManager.Execute(new ImportDataBindingCommand(dataImporter, facility));
				return;
			}

			var gridDataExporter = GetCurrentItemDescriptor()?.Item as GridDataExporter;
			if (gridDataExporter != null)
			{
				Controller.GetProjectContext().UndoManager.Execute(new ExportDataBindingCommand(gridDataExporter, facility));
				return;
			}

			var fileConnection = GetCurrentItemDescriptor()?.Item as FileConnection;
			if (fileConnection != null)
			{
				Controller.GetProjectContext().UndoManager.Execute(new ListItemRemoveCommand(fileConnection, facility));
				return;
			}

			var importScript = GetCurrentItemDescriptor()?.Item as ImportScriptItem;
			if (importScript != null)
			{
				Controller.GetProjectContext().UndoManager.Execute(new ScriptRemoveAndRefreshCommand(importScript, facility));
				return;
			}
          
			var exportScript = GetCurrentItemDescriptor()?.Item as ExportScript; 
			if (exportScript != null)
			{
				Controller.GetProjectContext().UndoManager.Execute(new ScriptRemoveCommand(exportScript, facility));
			}
		}

		public bool CanEditSelection
		{
			get
			{
				var importer = GetCurrentItemDescriptor()?.Item as ImporterBase;
				// A GridDataExporter also needs permission to edit custom objects; any other
				// ImporterBase only needs model edit permission.
				if (importer != null && (!(importer is GridDataExporter) || Controller.GetEngine().CanEditCustomObjects()))
					return Controller.GetEngine().CanEditModel();
				return false;
			}
		}
		
        public void AddConfiguration()
        {
			var importer = GetCurrentItemDescriptor()?.Item as ImporterBase;
			if (importer == null)
				return;

			// Proposes the first unused "ConfigurationN" name. For example, if Configuration1 and
			// Configuration2 exist, the loop stops at v = 3 and proposes Configuration3.
			int v = 1;
			string configurationName = "Configuration" + v;
			while (importer.GetConfigurations().Any(p => p.GetName() == configurationName))
            {
				++v;
				configurationName = "Configuration" + v;
            }

			string newName = Controller.GetHostWindow().PromptForString(SM.AddGridDataAddInConfigurationTitle(),
				SM.AddGridDataAddInConfigurationPrompt(),
				configurationName,
				ValidateName);
			// A cancelled prompt or a blank answer adds nothing.
			if (!string.IsNullOrWhiteSpace(newName))
			{
				Controller.GetProjectContext().UndoManager.Execute(new ListItemCommand(importer, facility, newName));
			}

			// Returns an error text, or null when the name is accepted. "[Default]" is reserved
			// because it stands for no active configuration.
			string ValidateName(string s)
			{
				if (string.IsNullOrWhiteSpace(s))
				{
					return SM.AddGridDataAddInConfigurationErrorNameMustHaveCharacters();
				}
				if (importer.GetConfigurations().Any(p => p.GetName() == s) || s == "[Default]")
					return SM.AddGridDataAddInConfigurationErrorNameMustBeUnique();
				return null;
			}
		}

		/// <summary>
		/// Lists "[Default]" first, then each configuration name in the importer's order. Returns
		/// null, not an empty list, when the selection is not an ImporterBase.
		/// </summary>
		public List<string> GetConfigurationNames()
        {
            if (GetCurrentItemDescriptor()?.Item is ImporterBase importer)
            {
				List<string> names = new List<string>();
                names.Add("[Default]");
                foreach (var item in importer.GetConfigurations())
                {
					names.Add(item.GetName());
				}
				return names;
			}
			return null;
		}

		public bool HasConfigurations
        {
			get
			{
				if (GetCurrentItemDescriptor()?.Item is ImporterBase importer)
					return importer.GetConfigurations().Count > 0 && (!(importer is GridDataExporter) || Controller.GetEngine().CanEditCustomObjects());
				return false;
			}
        }

		public string GetConfigurationName()
        {
			if (GetCurrentItemDescriptor()?.Item is ImporterBase importer)
				return importer.GetActiveConfiguration()?.GetName() ?? "[Default]";
			return null;
        }

		/// <summary>
		/// Maps "[Default]" to clearing the active configuration. An unknown name leaves the active
		/// configuration as it is, but the view is refreshed in either case.
		/// </summary>
		private void ApplyConfiguration(ImporterBase importer, string s)
		{
			if (s == "[Default]")
			{
				importer.SetActiveConfiguration((Configuration2)null);
			}
			else
			{
				var configuration = importer.GetConfigurations().FirstOrDefault(p => p.GetName() == s);
				if (configuration != null)
					importer.SetActiveConfiguration(configuration);
			}

            Controller.RefreshView();
		}

		public void ApplyConfigurationName(string s)
		{
			// Records the change through the undo manager, with the current name (or "[Default]")
			// as the old value and ApplyConfiguration as the setter. A null name is ignored.
			if (GetCurrentItemDescriptor()?.Item is ImporterBase importer && s != null)
				Controller.GetProjectContext().UndoManager.ChangeValue<string, ImporterBase>(importer, "configuration",
					importer.GetActiveConfiguration()?.GetName() ?? "[Default]", s, ApplyConfiguration);
		}

		public bool CanDeleteConfiguration
		{
			get
			{
				if (GetCurrentItemDescriptor()?.Item is ImporterBase importer && importer.GetActiveConfiguration() != null)
	            {
					if (!(importer is GridDataExporter) || Controller.GetEngine().CanEditCustomObjects())
						return Controller.GetEngine().CanEditModel();
				}
				return false;
			}
		}

		/// <summary>
		/// Needs an active configuration and a yes to the confirmation, which is asked with no as
		/// the preferred answer. The actual change is left to the executed command.
		/// </summary>
		public void DeleteConfiguration()
        {
			if (GetCurrentItemDescriptor()?.Item is ImporterBase importer && importer.GetActiveConfiguration() != null)
			{
				var configName = importer.GetActiveConfiguration().GetName();
                if (!Controller.GetHostWindow().AskYesNoQuestionAndPreferNo(string.Format(SM.DeleteConfigurationQuestion(), configName), null, null))
                {
	                return;
                }
                
				Controller.GetProjectContext().UndoManager.Execute(new ConnectorListInsertCommand(importer, facility));
			}
		}

		public bool CanRenameConfiguration
		{
			get
			{
				if (GetCurrentItemDescriptor()?.Item is ImporterBase importer && importer.GetActiveConfiguration() != null)
				{
					if (!(importer is GridDataExporter) || Controller.GetEngine().CanEditCustomObjects())
						return Controller.GetEngine().CanEditModel();
				}
				return false;
			}
		}

		/// <summary>
		/// The prompt starts from the active configuration's name.
		/// </summary>
		public void RenameConfiguration()
        {
			var importer = GetCurrentItemDescriptor()?.Item as ImporterBase;
			if (importer != null && importer.GetActiveConfiguration() != null)
            {
				if (!(importer is GridDataExporter) || Controller.GetEngine().CanEditCustomObjects())
				{
					string newName = Controller.GetHostWindow().PromptForString(SM.RenameConfigurationTitle(), SM.RenameConfigurationPrompt(),
						importer.GetActiveConfiguration().GetName(), ValidateName);
					if (!string.IsNullOrWhiteSpace(newName))
					{
						Controller.GetProjectContext().UndoManager.Execute(new ChangePropertyCommand(importer, facility, newName));
					}
				}
			}

			// The current name is in GetConfigurations too, so leaving it unchanged fails as not
			// unique.
			string ValidateName(string s)
			{
				if (string.IsNullOrWhiteSpace(s))
				{
					return SM.AddGridDataAddInConfigurationErrorNameMustHaveCharacters();
				}
				if (importer.GetConfigurations().Any(p => p.GetName() == s) || s == "[Default]")
					return SM.AddGridDataAddInConfigurationErrorNameMustBeUnique();
				return null;
			}
		}

		/// <summary>
		/// Each of these add actions wraps the facility and the given definition's UniqueID and
		/// Name in a command run through the undo manager.
		/// </summary>
		public void ImportGridData(IGridDataImporterDefinition gridDataImporterDefinition)
		{
			Controller.GetProjectContext().UndoManager.Execute(new ConnectorAddCommand(facility, gridDataImporterDefinition.UniqueID, gridDataImporterDefinition.Name));
		}

		public void ExportGridData(IGridDataExporterDefinition gridDataExporterDefinition)
		{
			Controller.GetProjectContext().UndoManager.Execute(new FlowItemAddCommand(facility, gridDataExporterDefinition.UniqueID, gridDataExporterDefinition.Name));
		}

		public void ImportTableDefinition(IFileConnector fileConnector)
		{
			Controller.GetProjectContext().UndoManager.Execute(new ItemAddByIdCommand(facility, fileConnector.UniqueID, fileConnector.Name));
		}

		/// <summary>
		/// The import-all and export-all commands are built with a null second argument.
		/// </summary>
		public void ImportAllTables()
		{
			Controller.GetProjectContext().UndoManager.Execute(new ScriptAddCommand(facility, null));
		}

		public void ExportAllTables()
		{
			Controller.GetProjectContext().UndoManager.Execute(new ScriptFileAddCommand(facility, null));
		}

		// The create import script and create export script commands call these under short names.
		public void T() => ImportAllTables();

		public void t() => ExportAllTables();

		/// <summary>
		/// True when at least one item of the selected DataImporter has an active import binding
		/// whose add-in is that importer.
		/// </summary>
		public bool HasImportBindings
		{
			get
			{
				var importReplaceCandidate = GetCurrentItemDescriptor()?.Item as DataImporter;
				return importReplaceCandidate != null && importReplaceCandidate.GetItems().Where(p => p.ActiveImportBinding?.AddIn == importReplaceCandidate).Any();
			}
		}

		public void ImportBindings()
		{
			var importReplaceCandidate = GetCurrentItemDescriptor()?.Item as DataImporter;
			if (importReplaceCandidate != null)
			{
				// The flag stays true unless a run is active and its facility reports IsLocked()
				// as false. With no active run, the null-conditional gives null, and null == false
				// is false, so the flag stays true.
				bool hasModelWriteLock = true;
				if (GetController().ActiveRun?.GetFacility().IsLocked() == false)
					hasModelWriteLock = false;
				// This query is lazy and is evaluated again at each use: Any, First, OfType and
				// Select.
				var fixesWithBinding = importReplaceCandidate.GetItems().Where(p => p.ActiveImportBinding?.AddIn == importReplaceCandidate);
                if (fixesWithBinding.Any())
				{
					// Only the first matched binding's name is shown while the import runs.
					ReportProgress(string.Format(SM.ImportingBindingProgress(), fixesWithBinding.First().ActiveImportBinding.Name));
					var tablesView = GetController().GetModelViewContainer()?.TablesView;
					// Only Table2 items are imported; the success message still names every
					// matched item.
					string errorText = TableSelectionControllerBase.ImportTables(hasModelWriteLock, 
						fixesWithBinding.OfType<Table2>(), GetController(), SelectionContext, 
						table => tablesView?.BeginTableImport(table), GetController().ActiveRun?.GetFacility()?.GetTables()?.GetImportTables(), LogLevel2.Member0);

					// A null or empty error text counts as success.
					if (string.IsNullOrEmpty(errorText))
						GetController().GetHostWindow()?.NotifyInformation(string.Format(SM.ImportAllForSelectedBindingNotification(), 
							string.Join(", ", fixesWithBinding.Select(p => p.Name))), false);
					else
						GetController().GetHostWindow().NotifyError(errorText, false);

					// Clearing with an empty string ends the progress display.
					ReportProgress(string.Empty, ScriptLanguage.CSharp);
				}
			}
		}

		/// <summary>
		/// Progress without a language is reported as ScriptLanguage.Default.
		/// </summary>
		private void ReportProgress(string s)
		{
			ReportProgress(s, ScriptLanguage.Default);
		}

		private void ReportProgress(string s, ScriptLanguage c)
		{
			facility.Runtime.ReportProgress(s, c);
		}

		private void ReportStatus(string s, ScriptLanguage c)
		{
			facility.Runtime.ReportStatus(s, c);
		}

        /// <summary>
        /// Needs custom-object edit permission, then true when some item of the selected
        /// GridDataExporter has an active export binding whose add-in is that exporter.
        /// </summary>
        public bool HasExportBindings
        {
			get
			{
				if (GetController().GetEngine().CanEditCustomObjects())
				{
					var exportReplaceCandidate = GetCurrentItemDescriptor()?.Item as GridDataExporter;
					if (exportReplaceCandidate != null)
						return exportReplaceCandidate.GetItems().Where(p => p.ActiveExportBinding?.AddIn == exportReplaceCandidate).Any();
				}
				return false;
			}
		}

		/// <summary>
		/// Exports in two phases. Bound Table2 items go through RunTableExport as one batch. Then
		/// every other bound item exports on its own, and all of them share one DataCache that is
		/// disposed at the end.
		/// </summary>
		private void ExportBindings(TableExportReason o)
		{
			if (!GetController().GetEngine().CanEditCustomObjects())
				return;

			var exportReplaceCandidate = GetCurrentItemDescriptor()?.Item as GridDataExporter;
			if (exportReplaceCandidate != null)
			{
				var fixesWithBinding = exportReplaceCandidate.GetItems().Where(p => p is Table2).Where(p => p.ActiveExportBinding?.AddIn == exportReplaceCandidate).OfType<Table2>();
                ReportStatus(string.Format(SM.ExportingBindingProgress(), exportReplaceCandidate.Name), ScriptLanguage.Default);
				TableSelectionControllerBase.RunTableExport(o, GetController(), fixesWithBinding, SelectionContext, GetController().ActiveRun?.GetFacility()?.GetTables()?.GetExportTables(), true);

				var gridDataExporters = exportReplaceCandidate.GetItems().Where(p => !(p is Table2)).Where(p => p.ActiveExportBinding?.AddIn == exportReplaceCandidate);
				using (DataCache cache = new DataCache())
				{
					foreach (var gridDataExporter in gridDataExporters)
					{
						// The two exception types handled here are shown to the user and the loop
						// moves on to the next item. Any other exception leaves the loop, skips
						// the final status reset, and still disposes the cache.
						try
						{
							gridDataExporter.Export(o, cache, null, null, null, null, null, null, null);
						}
						catch (DorvetecRuntimeException e)
						{
							GetController().GetHostWindow()?.NotifyError(e.Message, false);
						}
						catch (DorvetecGridDataExporterDataNotReadyException e)
						{
							GetController().GetHostWindow()?.NotifyError(e.Message, false);
						}
					}
				}


				ReportStatus(string.Empty, ScriptLanguage.CSharp);
			}
		}
		/// <summary>
		/// Start and stop differ only in the export reason passed on: Explicit on start,
		/// SimulationRelated on stop.
		/// </summary>
		public void ExportTablesOnStart()
		{
			ExportBindings(TableExportReason.Explicit);
		}

		public void ExportTablesOnStop()
		{
			ExportBindings(TableExportReason.SimulationRelated);
		}
	}
}
