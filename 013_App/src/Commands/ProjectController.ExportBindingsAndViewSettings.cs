/*
 * Command handlers for the project controller that manage export-binding settings and per-view
 * display settings. Most commands come in pairs: a Query method sets the CommandItem's
 * availability, enabled state and current value, and an action method reads that current value
 * back and applies it. Export handlers branch on the active expression target. When one exists and
 * is not planning, they act on its ExportableLog; otherwise they act on the table selected in
 * ActiveSelectionView. Flag changes go through the project's UndoManager, and the global binding
 * menus group bindings by name across the facility model's tables and, outside planning, its
 * intelligent objects. The remaining handlers set color painting, orientation and visibility on
 * the SceneView from GetActiveView.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AddInRegistry;
using AgentModel;
using App.Adapters2;
using App.Commands;
using App.Commands.Tables;
using App.Containers;
using App.Definitions;
using App.Drawing;
using App.Elements;
using App.ListViews;
using App.Support2;
using App.Tables;
using Dorvetec.Subdermal;
using ValueProviders;

namespace Commands;

internal sealed partial class ProjectController : IDisposable
{
	/// <summary>
	/// Resets the value to false and marks the command available, then hides and disables it when
	/// the engine lacks data bindings or data export. `?.IsPlanning == false` is false for a null
	/// target, so the first branch runs only with a non-planning target; a missing or planning
	/// target falls through to the selected-table branch.
	/// </summary>
	private void QueryExportOnRunCompleteEnabled(CommandItem command)
	{
		command.SetCurrentValue(false);
		command.SetAvailable(true);
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			command.SetAvailable(false);
			command.SetEnabled(false);
		}
		else if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			// Enabled only when the log has an active export binding; the checked value is read
			// only once enabled, so a disabled command keeps false.
			command.SetEnabled(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding() != null);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetExportOnEndOfReplication());
			}
		}
		else
		{
			SetSelectionActionsEnabled(command);
			TableSelectionControllerBase controller = ActiveSelectionView;
			// Needs a selected table that is owned by the controller's selection context and has
			// an export binding; the null-conditional on controller makes a missing view disable
			// the command.
			command.SetEnabled(controller?.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && controller.GetSelectedTable().HasExportBinding());
			if (command.IsEnabled())
			{
				command.SetCurrentValue(controller?.GetSelectedTable().IsCached());
			}
		}
	}

	/// <summary>
	/// The command's current value must be a bool, or nothing changes. UndoManager.ChangeValue gets
	/// a label, the old value, the new value and a setter lambda, so the change can be undone.
	/// </summary>
	private void ExportDataOnRunComplete(CommandItem command)
	{
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			ExportableLogBase exportableLog = FindActiveExpressionTarget().ExportableLog;
			object obj = command.GetCurrentValue();
			if (obj is bool flag && exportableLog != null)
			{
				GetProjectContext().UndoManager.ChangeValue(exportableLog, "Export data on experiment replication run complete", exportableLog.GetExportOnEndOfReplication(), flag, (log, value) => log.SetExportOnEndOfReplication(value));
			}
		}
		else
		{
			TableSelectionControllerBase controller = ActiveSelectionView;
			// No selection view means there is no table to change.
			if (controller == null)
			{
				return;
			}
			Table2 table = controller.GetSelectedTable();
			object obj2 = command.GetCurrentValue();
			if (obj2 is bool flag2 && table != null)
			{
				GetProjectContext().UndoManager.ChangeValue(table, "Export data on experiment replication run complete", table.IsCached(), flag2, (target, value) => target.SetExportOnEndOfReplication(value));
			}
		}
	}

	/// <summary>
	/// Same shape as the run-complete query, but it reads and writes the project-save setting.
	/// </summary>
	private void QueryExportOnProjectSaveEnabled(CommandItem command)
	{
		command.SetCurrentValue(false);
		command.SetAvailable(true);
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			command.SetAvailable(false);
			command.SetEnabled(false);
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			command.SetEnabled(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding() != null);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetExportOnProjectSave());
			}
		}
		else
		{
			// Reached with a planning target or with none; a planning target hides and disables
			// the command, and only the no-target case goes on to the selected table.
			if (FindActiveExpressionTarget()?.IsPlanning == true)
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
				return;
			}
			SetSelectionActionsEnabled(command);
			TableSelectionControllerBase controller = ActiveSelectionView;
			command.SetEnabled(controller?.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && controller.GetSelectedTable().HasExportBinding());
			if (command.IsEnabled())
			{
				command.SetCurrentValue(controller?.GetSelectedTable().IsLocked());
			}
		}
	}

	/// <summary>
	/// Applies the project-save toggle through the same two branches and undo call as
	/// ExportDataOnRunComplete, with its own undo label.
	/// </summary>
	private void ExportDataOnProjectSave(CommandItem command)
	{
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			ExportableLogBase exportableLog = FindActiveExpressionTarget().ExportableLog;
			object obj = command.GetCurrentValue();
			if (obj is bool flag && exportableLog != null)
			{
				GetProjectContext().UndoManager.ChangeValue(exportableLog, "Export data on project save", exportableLog.GetExportOnProjectSave(), flag, (log, value) => log.SetExportOnProjectSave(value));
			}
		}
		else
		{
			TableSelectionControllerBase controller = ActiveSelectionView;
			if (controller == null)
			{
				return;
			}
			Table2 table = controller.GetSelectedTable();
			object obj2 = command.GetCurrentValue();
			if (obj2 is bool flag2 && table != null)
			{
				GetProjectContext().UndoManager.ChangeValue(table, "Export data on project save", table.IsLocked(), flag2, (target, value) => target.SetExportOnProjectSave(value));
			}
		}
	}

	/// <summary>
	/// Query for exporting plan data on project save, using the branches of the project-save query.
	/// </summary>
	private void QueryExportPlanOnProjectSaveEnabled(CommandItem command)
	{
		command.SetCurrentValue(false);
		command.SetAvailable(true);
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			command.SetAvailable(false);
			command.SetEnabled(false);
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			command.SetEnabled(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding() != null);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetExportPlanOnProjectSave());
			}
		}
		else
		{
			if (FindActiveExpressionTarget()?.IsPlanning == true)
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
				return;
			}
			SetSelectionActionsEnabled(command);
			TableSelectionControllerBase controller = ActiveSelectionView;
			command.SetEnabled(controller?.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && controller.GetSelectedTable().HasExportBinding());
			if (command.IsEnabled())
			{
				command.SetCurrentValue(controller?.GetSelectedTable().IsVisible());
			}
		}
	}

	/// <summary>
	/// Applies the plan-data toggle to the log or to the selected table as one undoable change.
	/// </summary>
	private void ExportPlanDataOnProjectSave(CommandItem command)
	{
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			ExportableLogBase exportableLog = FindActiveExpressionTarget().ExportableLog;
			object obj = command.GetCurrentValue();
			if (obj is bool flag && exportableLog != null)
			{
				GetProjectContext().UndoManager.ChangeValue(exportableLog, "Export plan data on project save", exportableLog.GetExportPlanOnProjectSave(), flag, (log, value) => log.SetExportPlanOnProjectSave(value));
			}
		}
		else
		{
			TableSelectionControllerBase controller = ActiveSelectionView;
			if (controller == null)
			{
				return;
			}
			Table2 table = controller.GetSelectedTable();
			object obj2 = command.GetCurrentValue();
			if (obj2 is bool flag2 && table != null)
			{
				GetProjectContext().UndoManager.ChangeValue(table, "Export plan data on project save", table.IsVisible(), flag2, (target, value) => target.SetExportPlanOnProjectSave(value));
			}
		}
	}

	/// <summary>
	/// Query for exporting on plan publish, using the branches of the project-save query.
	/// </summary>
	private void QueryExportOnPlanPublishEnabled(CommandItem command)
	{
		command.SetCurrentValue(false);
		command.SetAvailable(true);
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			command.SetAvailable(false);
			command.SetEnabled(false);
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			command.SetEnabled(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding() != null);
			if (command.IsEnabled())
			{
				command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetExportOnPublishPlan());
			}
		}
		else
		{
			if (FindActiveExpressionTarget()?.IsPlanning == true)
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
				return;
			}
			SetSelectionActionsEnabled(command);
			TableSelectionControllerBase controller = ActiveSelectionView;
			command.SetEnabled(controller?.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && controller.GetSelectedTable().HasExportBinding());
			if (command.IsEnabled())
			{
				command.SetCurrentValue(controller?.GetSelectedTable().IsDirty());
			}
		}
	}

	/// <summary>
	/// Applies the plan-publish toggle to the log or to the selected table as one undoable change.
	/// </summary>
	private void ExportDataOnPlanPublish(CommandItem command)
	{
		if (!GetEngine().CanUseDataBindings() || !GetEngine().CanExportData())
		{
			return;
		}
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			ExportableLogBase exportableLog = FindActiveExpressionTarget().ExportableLog;
			object obj = command.GetCurrentValue();
			if (obj is bool flag && exportableLog != null)
			{
				GetProjectContext().UndoManager.ChangeValue(exportableLog, "Export data on plan publish", exportableLog.GetExportOnPublishPlan(), flag, (log, value) => log.SetExportOnPublishPlan(value));
			}
		}
		else
		{
			TableSelectionControllerBase controller = ActiveSelectionView;
			if (controller == null)
			{
				return;
			}
			Table2 table = controller.GetSelectedTable();
			object obj2 = command.GetCurrentValue();
			if (obj2 is bool flag2 && table != null)
			{
				GetProjectContext().UndoManager.ChangeValue(table, "Export data on plan publish", table.IsDirty(), flag2, (target, value) => target.SetExportOnPublishPlan(value));
			}
		}
	}

	/// <summary>
	/// Enabled only while GetCurrentRunner returns a runner; the checked value shows the facility
	/// model's EnableAutomaticBoundTableLogExporting flag.
	/// </summary>
	private void QueryAutomaticTableExportEnabled(CommandItem command)
	{
		SetSelectionActionsEnabled(command);
		ExperimentRunner runner = GetCurrentRunner();
		command.SetEnabled(runner != null);
		if (command.IsEnabled())
		{
			command.SetCurrentValue(runner?.GetFacilityModel().EnableAutomaticBoundTableLogExporting ?? true);
		}
	}

	private void ToggleAutomaticTableExporting(CommandItem command)
	{
		ExperimentRunner runner = GetCurrentRunner();
		if (runner == null)
		{
			return;
		}
		// The new value is the negation of the current flag, so each invocation flips it as one
		// undoable change.
		GetProjectContext().UndoManager.ChangeValue(runner.GetFacilityModel(), "Enable Automatic Table and Log Exporting", runner.GetFacilityModel().EnableAutomaticBoundTableLogExporting, !runner.GetFacilityModel().EnableAutomaticBoundTableLogExporting, (model, value) => model.EnableAutomaticBoundTableLogExporting = value);
	}

	/// <summary>
	/// Shared query for binding drop-downs on the selected table. SetSelectionActionsEnabled
	/// decides first, and if it disables the command nothing else is touched. A table not owned by
	/// the selection context, or outside model scope when requireModelScope is set, shows "[None]"
	/// and stays disabled.
	/// </summary>
	private void ApplyBindingSelectionState(CommandItem command, Func<Table2, NamedDataBinding> getActiveBinding, Func<Table2, IEnumerable<NamedDataBinding>> getBindings, bool requireModelScope)
	{
		SetSelectionActionsEnabled(command);
		if (!command.IsEnabled())
		{
			return;
		}
		TableSelectionControllerBase controller = ActiveSelectionView;
		command.SetEnabled(controller.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && (!requireModelScope || controller.GetSelectedTable().GetScopeContext().IsModelScope()));
		if (!command.IsEnabled())
		{
			command.SetCurrentValue("[None]");
			command.SetEnabled(false);
			return;
		}
		// Example: a table with bindings A and B, A active, shows "A" and is enabled; with only A
		// it shows "A" but is disabled. A null binding list also disables it, because null > 1 is
		// false.
		command.SetCurrentValue(getActiveBinding(controller.GetSelectedTable())?.Name ?? "[None]");
		command.SetEnabled(getBindings(controller.GetSelectedTable())?.Count() > 1);
	}

	private void QueryBindingSelectionState(CommandItem command)
	{
		// Import-binding variant, limited to model-scope tables.
		ApplyBindingSelectionState(command, (Table2 table) => table.ImportBinding, (Table2 table) => table.GetImportBindings(), requireModelScope: true);
	}

	private void SelectExportBinding(CommandItem command)
	{
		// Takes the first import binding of the selected table whose name equals the command's
		// current value as text; an unknown name leaves the active binding unchanged.
		NamedDataBinding binding = ActiveSelectionView?.GetSelectedTable()?.GetImportBindings()?.FirstOrDefault((NamedDataBinding candidate) => candidate.Name.Equals(command.GetCurrentValue().ToString()));
		if (binding != null)
		{
			ActiveSelectionView?.SetActiveBinding(binding);
		}
		// Raised even when nothing matched, so command states are queried again.
		RaiseStateChanged();
	}

	/// <summary>
	/// Shows the active export binding's name and is enabled only when more than one export binding
	/// exists. A non-planning target reads its ExportableLog and a planning target hides the
	/// command. With no target, the selected table's export bindings are used with no model-scope
	/// requirement.
	/// </summary>
	private void QueryExportBindingSelection(CommandItem command)
	{
		command.SetAvailable(true);
		if (!GetEngine().CanUseDataBindings())
		{
			command.SetEnabled(false);
			command.SetAvailable(false);
		}
		else if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding()?.Name ?? "[None]");
			command.SetEnabled(FindActiveExpressionTarget().ExportableLog.ExportBindings?.Count() > 1);
		}
		else if (FindActiveExpressionTarget()?.IsPlanning == true)
		{
			command.SetEnabled(false);
			command.SetAvailable(false);
		}
		else
		{
			ApplyBindingSelectionState(command, (Table2 table) => table.ActiveExportBinding, (Table2 table) => table.GetExportBindings(), requireModelScope: false);
		}
	}

	/// <summary>
	/// Activates the first binding whose name equals the command's current value. The binding comes
	/// from the target's log when the target is non-planning, and from the selected table
	/// otherwise.
	/// </summary>
	private void ActivateFirstExportBinding(CommandItem command)
	{
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			NamedDataBinding binding = FindActiveExpressionTarget()?.ExportableLog.ExportBindings?.FirstOrDefault((NamedDataBinding candidate) => candidate.Name.Equals(command.GetCurrentValue().ToString()));
			if (binding != null)
			{
				FindActiveExpressionTarget()?.SetActiveExportBinding(binding);
			}
		}
		else
		{
			NamedDataBinding binding2 = ActiveSelectionView?.GetSelectedTable()?.GetExportBindings()?.FirstOrDefault((NamedDataBinding candidate) => candidate.Name.Equals(command.GetCurrentValue().ToString()));
			if (binding2 != null)
			{
				ActiveSelectionView?.SetActiveExportBinding(binding2);
			}
		}
		RaiseStateChanged();
	}

	/// <summary>
	/// Returns the selected table's binding names as a List&lt;string&gt;. Returns null when there
	/// is no selection view, no selected table or a table not owned by the selection context, and,
	/// unless anyScope is true, for a table outside model scope.
	/// </summary>
	private object GetBindingNames(CommandItem command, Func<Table2, IEnumerable<NamedDataBinding>> getBindings, bool anyScope)
	{
		TableSelectionControllerBase controller = ActiveSelectionView;
		if (controller == null)
		{
			return null;
		}
		if (controller.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && (anyScope || controller.GetSelectedTable().GetScopeContext().IsModelScope()))
		{
			Table2 table = controller.GetSelectedTable();
			return getBindings(table).Select((NamedDataBinding binding) => binding.Name).ToList();
		}
		return null;
	}

	private object ListPlanBindingNames(CommandItem command)
	{
		return GetBindingNames(command, (Table2 table) => table.GetImportBindings(), anyScope: false);
	}

	/// <summary>
	/// A non-planning target lists its log's export binding names, or null if it has none;
	/// otherwise the selected table's export bindings are listed from any scope.
	/// </summary>
	private object ListAllBindingNames(CommandItem command)
	{
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			return FindActiveExpressionTarget().ExportableLog.ExportBindings?.Select((NamedDataBinding binding) => binding.Name)?.ToList();
		}
		return GetBindingNames(command, (Table2 table) => table.GetExportBindings(), anyScope: true);
	}

	/// <summary>
	/// Starts from SetSelectionActionsEnabled and can only narrow that result.
	/// </summary>
	private void ApplyBindingValidity(CommandItem command, Func<Table2, NamedDataBinding> getBinding)
	{
		SetSelectionActionsEnabled(command);
		if (command.IsEnabled())
		{
			TableSelectionControllerBase controller = ActiveSelectionView;
			// Enabled only for a model-scope table whose binding is native, meaning its AddIn
			// is null.
			command.SetEnabled(controller.GetSelectedTable() != null && controller.GetSelectedTable().IsOwnedBy(controller.SelectionContext) && controller.GetSelectedTable().GetScopeContext().IsModelScope() && getBinding(controller.GetSelectedTable()) != null && getBinding(controller.GetSelectedTable()).AddIn == null);
		}
	}

	private void QueryBindingValidity(CommandItem command)
	{
		ApplyBindingValidity(command, (Table2 table) => table.ImportBinding);
	}

	/// <summary>
	/// Without a host window the grid view is not refreshed.
	/// </summary>
	private void RefreshExportView(CommandItem command)
	{
		if (GetHostWindow() == null)
		{
			return;
		}
		GetGridDataViewForType9().RefreshView();
	}

	/// <summary>
	/// Enabled only when some binding name occurs more than once. Names come from every Table2 in
	/// the facility model and, when getOwnerBindings is given, from its intelligent objects. With
	/// no target, the state left by SetSelectionActionsEnabled decides whether the count runs.
	/// </summary>
	private void ApplyDuplicateBindingState(CommandItem command, Func<Table2, IEnumerable<NamedDataBinding>> getTableBindings, Func<ITableBindings, IEnumerable<NamedDataBinding>> getOwnerBindings)
	{
		command.SetAvailable(true);
		SetSelectionActionsEnabled(command);
		if (FindActiveExpressionTarget()?.IsPlanning == false)
		{
			command.SetEnabled(true);
		}
		else if (FindActiveExpressionTarget()?.IsPlanning == true)
		{
			command.SetAvailable(false);
			command.SetEnabled(false);
		}
		if (command.IsEnabled())
		{
			IEnumerable<string> source = ActiveRun.GetFacilityModel().GetTables().OfType<Table2>().SelectMany((Table2 table) => getTableBindings(table).Select((NamedDataBinding binding) => binding.Name));
			if (getOwnerBindings != null)
			{
				source = source.Concat(ActiveRun.GetFacilityModel().EnumerateIntelligentObjects().SelectMany((ITableBindings owner) => getOwnerBindings(owner).Select((NamedDataBinding binding) => binding.Name)));
			}
			// Example: tables T1 and T2 that both hold a binding named Out give a group of two, so
			// the command is enabled; if every name is unique, it is disabled.
			bool value = source.GroupBy((string name) => name).Any((IGrouping<string, string> group) => group.Count() > 1);
			command.SetEnabled(value);
		}
	}

	/// <summary>
	/// Counts names on tables only, since no owner selector is passed.
	/// </summary>
	private void QueryPlanExportBindings(CommandItem command)
	{
		ApplyDuplicateBindingState(command, (Table2 table) => table.GetImportBindings(), null);
	}

	/// <summary>
	/// Hidden without data-binding support; otherwise names are counted across tables and
	/// intelligent objects.
	/// </summary>
	private void QueryGlobalExportBindings(CommandItem command)
	{
		if (!GetEngine().CanUseDataBindings())
		{
			command.SetEnabled(false);
			command.SetAvailable(false);
		}
		else
		{
			ApplyDuplicateBindingState(command, (Table2 table) => table.GetImportBindings(), (ITableBindings owner) => owner.GetImportBindings());
		}
	}

	/// <summary>
	/// Groups table bindings by name into tuples of (bindings with that name, how many of them have
	/// a null AddIn, menu item). For the two global selection commands, bindings whose AddIn is in
	/// KnownAddIns are left out. num counts every table, including those that are not Table2.
	/// </summary>
	private List<Tuple<int, int, CommandMenuItem>> GetBindingMenuTuples(Func<Table2, IEnumerable<NamedDataBinding>> getBindings, DorvetecCommand command)
	{
		int num = ActiveRun.GetFacilityModel().GetTables().Count;
		return new List<Tuple<int, int, CommandMenuItem>>((from item in ActiveRun.GetFacilityModel().GetTables().OfType<Table2>().SelectMany((Table2 table) => from binding in getBindings(table)
					where (command != DorvetecCommand.SelectGlobalDataExportBinding || !KnownAddIns.Identifiers.Contains(binding.AddIn)) && (command != DorvetecCommand.SelectGlobalTableDataImportBinding || !KnownAddIns.Identifiers.Contains(binding.AddIn))
					select new { Name = binding.Name, TableName = table.Name, IsNative = binding.AddIn == null })
			group item by item.Name).Select(bindingGroup =>
			{
				CommandMenuItem menuItem = new CommandMenuItem(bindingGroup.Key, command, bindingGroup.Key);
				// Example: with 3 tables and Out bound on T1 and T2, the count 2 differs from 3,
				// so the description is formatted with 2, 3 and "T1, T2"; with Out on all three
				// tables it gets the all-logs text.
				if (bindingGroup.Count() == num)
				{
					menuItem.SetDescription(LocalizedStrings.SelectGlobalTableDataBindingMenuItemAllLogsDescription);
				}
				else
				{
					menuItem.SetDescription(string.Format(LocalizedStrings.SelectGlobalTableDataBindingMenuItemSomeLogsDescription, bindingGroup.Count(), num, string.Join(", ", bindingGroup.Select(item => item.TableName))));
				}
				// Item2 counts native bindings; GetGlobalExportBindingItems compares it with Item1
				// to filter the menu.
				return Tuple.Create(bindingGroup.Count(), bindingGroup.Count(item => item.IsNative), menuItem);
			}));
	}

	/// <summary>
	/// Import-binding menu items, in the order the grouping produced them.
	/// </summary>
	private object ListGlobalTableImportBindings(CommandItem command)
	{
		return (from bindingTuple in GetBindingMenuTuples((Table2 table) => table.GetImportBindings(), DorvetecCommand.SelectGlobalTableDataImportBinding).Where((Tuple<int, int, CommandMenuItem> bindingTuple) => bindingTuple.Item1 != 0)
			select bindingTuple.Item3 into menuItem
			select (IMenuItem)menuItem).ToList();
	}

	/// <summary>
	/// Builds the global export-binding menu from table bindings and, only when isPlanning is
	/// false, merges in the bindings of intelligent objects. A null isPlanning, meaning no target,
	/// skips the merge just as a planning target does.
	/// </summary>
	public List<IMenuItem> GetGlobalExportBindingItems(bool? isPlanning)
	{
		List<Tuple<int, int, CommandMenuItem>> list = GetBindingMenuTuples((Table2 table) => table.GetExportBindings(), DorvetecCommand.SelectGlobalDataExportBinding);
		if (isPlanning == false)
		{
			// num is redefined here as the object count, so object descriptions compare against
			// the number of intelligent objects, not tables.
			int num = ActiveRun.GetFacilityModel().EnumerateIntelligentObjects().Count();
			// Only native object bindings and those of known add-ins are taken.
			var groups = from owner in ActiveRun.GetFacilityModel().EnumerateIntelligentObjects()
				from binding in owner.GetExportBindings()
				where binding.AddIn == null || KnownAddIns.Identifiers.Contains(binding.AddIn)
				select new { Name = binding.Name, OwnerName = owner.Name, IsNative = binding.AddIn == null } into item
				group item by item.Name;
			// Keyed by the menu item's parameter, which is the binding name; group names are
			// distinct, so the keys do not collide.
			Dictionary<string, Tuple<int, int, CommandMenuItem>> dictionary = list.ToDictionary((Tuple<int, int, CommandMenuItem> bindingTuple) => bindingTuple.Item3.CommandParameter.ToString());
			foreach (var group in groups)
			{
				CommandMenuItem menuItem = null;
				// A name also bound on tables keeps its menu item: the counts are summed and the
				// object description is appended after a line break.
				if (dictionary.TryGetValue(group.Key, out var value))
				{
					menuItem = value.Item3;
					menuItem.SetDescription(menuItem.Description + "\n");
					dictionary[group.Key] = Tuple.Create(value.Item1 + group.Count(), value.Item2 + group.Count(item => item.IsNative), menuItem);
				}
				else
				{
					menuItem = new CommandMenuItem(group.Key, DorvetecCommand.SelectGlobalDataExportBinding, group.Key);
					dictionary[group.Key] = Tuple.Create(group.Count(), group.Count(item => item.IsNative), menuItem);
				}
				if (group.Count() == num)
				{
					menuItem.SetDescription(menuItem.Description + LocalizedStrings.SelectGlobalTableDataBindingMenuItemAllLogsDescription);
				}
				else
				{
					menuItem.SetDescription(menuItem.Description + string.Format(LocalizedStrings.SelectGlobalTableDataBindingMenuItemSomeLogsDescription, group.Count(), num, string.Join(", ", group.Select(item => item.OwnerName))));
				}
			}
			// Re-sorted by name after merging, because dictionary enumeration order is not a sort
			// order.
			list = dictionary.Values.OrderBy((Tuple<int, int, CommandMenuItem> bindingTuple) => bindingTuple.Item3.CommandParameter).ToList();
		}
		// Keeps only names with at least one binding whose AddIn is not null: Item2 < Item1 drops
		// a name whose bindings are all native, so (3, 3) is dropped and (3, 2) is kept.
		return (from bindingTuple in list.Where((Tuple<int, int, CommandMenuItem> bindingTuple) => bindingTuple.Item1 != 0 && bindingTuple.Item2 < bindingTuple.Item1)
			select bindingTuple.Item3 into menuItem
			select (IMenuItem)menuItem).ToList();
	}

	private object QueryPlanningState(CommandItem command)
	{
		// Passes the target's planning state, or null when there is no target.
		return GetGlobalExportBindingItems(FindActiveExpressionTarget()?.IsPlanning);
	}

	private void WriteCommandMessage(CommandItem command)
	{
		GetGridDataViewForType9().WriteMessage(command.GetCurrentValue().ToString());
	}

	/// <summary>
	/// Points every table and intelligent object that has a binding of the given name at that
	/// binding, skipping those without a match. BeginGroup and EndGroup bracket both loops, so all
	/// the changes form one undo step.
	/// </summary>
	private void RebindAllExportBindings(CommandItem command)
	{
		string bindingName = command.GetCurrentValue().ToString();
		GetProjectContext().UndoManager.BeginGroup();
		foreach (Table2 table in ActiveRun.GetFacilityModel().GetTables())
		{
			NamedDataBinding binding = table.GetExportBindings().FirstOrDefault((NamedDataBinding candidate) => candidate.Name.Equals(bindingName));
			if (binding != null)
			{
				TableSelectionControllerBase.SetExportBinding(this, table, binding);
			}
		}
		foreach (ITableBindings owner in ActiveRun.GetFacilityModel().EnumerateIntelligentObjects())
		{
			// Objects are matched with GetBindingByName rather than through an export-binding
			// list.
			NamedDataBinding binding2 = owner.GetBindingByName(bindingName);
			if (binding2 != null)
			{
				ExportHelper.SetActiveExportBinding(this, owner, binding2);
			}
		}
		GetProjectContext().UndoManager.EndGroup(null, null, null);
	}

	/// <summary>
	/// Disabled without an active view. With one, the bool returned by the symbol-looks presenter's
	/// ResetDefaults decides, and with no presenter the command is enabled.
	/// </summary>
	private void QueryEditorActive(CommandItem command)
	{
		if (GetActiveView2() != null)
		{
			SymbolLooksPresenter presenter = GetSymbolLooksPresenter();
			if (presenter != null)
			{
				command.SetEnabled(presenter.ResetDefaults());
			}
			else
			{
				command.SetEnabled(true);
			}
		}
		else
		{
			command.SetEnabled(false);
		}
	}

	private void ApplyCurrentColorScheme()
	{
		if (GetActiveView2() != null)
		{
			// Paints with the ColorMaterial for the tracker's current color, fetched or created
			// through GetOrCreate with the services.
			GetActiveView2().StartMaterialPaint(ColorMaterial.GetOrCreate(closeTracker.GetColor(), GetServices()));
		}
	}

	private void ResetColorWhenChanged(CommandItem command)
	{
		// Reapplies only when the tracker holds a color other than ChangeTracker.EmptyColor.
		if (closeTracker.GetColor() != ChangeTracker.EmptyColor)
		{
			ApplyCurrentColorScheme();
		}
	}

	private void QueryColorSetting(CommandItem command)
	{
		QueryEditorActive(command);
		command.SetCurrentValue(closeTracker.GetSwatch());
	}

	private void SetColorSetting(CommandItem command)
	{
		// The current value is unboxed to Color, so it must hold a Color. The tracker is updated
		// before painting because ApplyCurrentColorScheme reads the color from it.
		closeTracker.ApplyColor((Color)command.GetCurrentValue());
		ApplyCurrentColorScheme();
	}

	private void ClearViewModel(CommandItem command)
	{
		if (GetActiveView2() != null)
		{
			// Starting material paint with null clears it on the active view.
			GetActiveView2().StartMaterialPaint(null);
		}
	}

	public SceneView GetActiveView()
	{
		// Falls back from the active view to PrimaryViewTarget and then to GetViewForType43, so it
		// returns null only when all three are null.
		return (SceneView)GetActiveView2() ?? (SceneView)PrimaryViewTarget ?? GetViewForType43();
	}

	private void QueryHasActiveView(CommandItem command)
	{
		command.SetEnabled(GetActiveView() != null);
	}

	public void SetViewOrientation(CommandItem command)
	{
		if (GetActiveView() == null)
		{
			return;
		}
		switch (command.GetCommand())
		{
		case DorvetecCommand.ViewOrientationTopDown:
			GetActiveView().SetOrientation(EvlaRex.DisplayOrientation.Top);
			break;
		case DorvetecCommand.ViewOrientationOrtho:
			GetActiveView().SetOrientation(EvlaRex.DisplayOrientation.Ortho);
			break;
		case DorvetecCommand.ViewOrientationPerspective:
			GetActiveView().SetOrientation(EvlaRex.DisplayOrientation.Perspective);
			break;
		// Walking has no orientation of its own: it sets Perspective and nudges the camera.
		case DorvetecCommand.ViewOrientationWalking:
			GetActiveView().SetOrientation(EvlaRex.DisplayOrientation.Perspective);
			GetActiveView().NudgeCamera();
			break;
		}
	}

	/// <summary>
	/// Reports whether the view's orientation matches the command; ViewOrientationWalking has no
	/// case, so its value stays false.
	/// </summary>
	public void QueryViewOrientation(CommandItem command)
	{
		command.SetCurrentValue(false);
		if (GetActiveView() == null)
		{
			return;
		}
		switch (command.GetCommand())
		{
		case DorvetecCommand.ViewOrientationTopDown:
			command.SetCurrentValue(GetActiveView().GetOrientation() == EvlaRex.DisplayOrientation.Top);
			break;
		case DorvetecCommand.ViewOrientationOrtho:
			command.SetCurrentValue(GetActiveView().GetOrientation() == EvlaRex.DisplayOrientation.Ortho);
			break;
		case DorvetecCommand.ViewOrientationPerspective:
			command.SetCurrentValue(GetActiveView().GetOrientation() == EvlaRex.DisplayOrientation.Perspective);
			break;
		}
	}

	public void QueryAlwaysEnabled(CommandItem command)
	{
		command.SetEnabled(true);
	}

	/// <summary>
	/// Flips the setting on the active view when that view supports per-view visibility. Then, for
	/// a FacilityView with includeExternalView set, copies the active view's value to the model
	/// container's external view. The copy reads after the flip, so both views end up equal; it
	/// runs even when the active view lacks per-view setup.
	/// </summary>
	private void ToggleViewSetting(Action<SceneView, bool> setValue, Func<SceneView, bool> getValue, bool includeExternalView = true)
	{
		if (GetActiveView() != null && GetActiveView().SupportsPerViewVisibilitySetup)
		{
			setValue(GetActiveView(), !getValue(GetActiveView()));
		}
		if (includeExternalView && GetActiveView() is FacilityView)
		{
			SceneView externalView = GetModelViewContainer().ExternalView;
			if (externalView != null)
			{
				setValue(externalView, getValue(GetActiveView()));
			}
		}
	}

	// The same toggle and query of a per-view setting under the name callers use.
	private void A(Action<SceneView, bool> setValue, Func<SceneView, bool> getValue, bool includeExternalView) => ToggleViewSetting(setValue, getValue, includeExternalView);

	private void A(CommandItem command, Func<SceneView, bool> getValue) => QueryViewSetting(command, getValue);

	/// <summary>
	/// Disabled and unchecked unless the active view supports per-view visibility setup.
	/// </summary>
	private void QueryViewSetting(CommandItem command, Func<SceneView, bool> getValue)
	{
		command.SetCurrentValue(false);
		command.SetEnabled(false);
		if (GetActiveView() != null && GetActiveView().SupportsPerViewVisibilitySetup)
		{
			command.SetEnabled(true);
			command.SetCurrentValue(getValue(GetActiveView()));
		}
	}

	public void ToggleViewVisibility(CommandItem command)
	{
		ToggleViewSetting(delegate(SceneView view, bool isChecked)
		{
			view.SetPerViewVisibility(isChecked);
		}, (SceneView view) => view.GetPerViewVisibility());
	}

	public void QueryViewVisibility(CommandItem command)
	{
		QueryViewSetting(command, (SceneView view) => view.GetPerViewVisibility());
	}

	/// <summary>
	/// Toggles axis visibility through the same path, including the copy to the external view.
	/// </summary>
	public void ToggleViewVisibilityFlag(CommandItem command)
	{
		ToggleViewSetting(delegate(SceneView view, bool isChecked)
		{
			view.SetAxisVisible(isChecked);
		}, (SceneView view) => view.GetAxisVisible());
	}

	/// <summary>
	/// The add-ins the global binding selection treats as known: their table bindings are left out
	/// of the global selection menus and their object bindings are listed beside the native ones.
	/// Nothing registers one, so the set stays empty.
	/// </summary>
	private static class KnownAddIns
	{
		/// <summary>
		/// Compared against NamedDataBinding.AddIn in the global menu filters.
		/// </summary>
		public static readonly HashSet<ImporterBase> Identifiers = new HashSet<ImporterBase>();
	}
}
