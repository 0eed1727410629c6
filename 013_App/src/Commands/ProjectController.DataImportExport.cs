/*
 * Builds the menus and sets the states of the commands that bind tables and logs to data importers
 * and exporters, and runs those imports and exports. Each Update method sets a CommandItem's
 * availability, enabled flag, captions or checked value from GetEngine() checks, the active run,
 * the active expression target and the active table selection. The Apply, Execute and Export
 * methods then act on that same target. Setting changes go through
 * GetProjectContext().HUX.ChangeValue, which takes a property name, the old value, the new value
 * and a setter delegate. The export paths collect table names and log names, then pass them
 * together to the facility model's A call, with ActiveRun.a calls before and after.
 */
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.Commands.Tables;
using App.Definitions;
using App.Elements;
using App.ListViews;
using App.Properties;
using App.Support;
using App.Support2;
using App.Tables;
using Presentation;
using GalteZa.Extensions;
using Dorvetec.Subdermal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using ValueProviders;

namespace Commands
{
	internal sealed partial class ProjectController : System.IDisposable
	{
		/// <summary>
		/// Builds the bind menu in three groups: registered grid data providers, then the run's
		/// existing import connectors under a header, then importer definitions that create a new
		/// binding, under another header. Returns null rather than an empty list when no group adds
		/// anything.
		/// </summary>
		private object GetBindGridDataItems(CommandItem command)
		{
			System.Collections.Generic.List<IMenuItem> items = new System.Collections.Generic.List<IMenuItem>();

			IGridProviderCollection providers = GridDataStore.GetState(GetServices());
			if (providers != null && providers.Count > 0)
			{
				for (int i = 0; i < providers.Count; i++)
				{
					GalteZa.Extensions.IGridDataProvider provider = providers[i];

					// Providers marked [Obsolete] (checked with inherit set to true) are hidden
					// unless ShowObsoleteTableBindings is on. They are also kept if the active run
					// still uses them, either because the table collection contains their UniqueID
					// or because some table reports ContainsProvider. Example: an obsolete
					// provider with the setting off and no active run is left out.
					bool include = true;
					if (!GetHostWindow().AppSettingsStorage.ShowObsoleteTableBindings)
					{
						if (provider.GetType().GetCustomAttributes(typeof(System.ObsoleteAttribute), true).Length > 0)
						{
							include = false;

							if (ActiveRun != null)
							{
								if (ActiveRun.GetFacilityModel().GetTables().ContainsGuid(provider.UniqueID))
								{
									include = true;
								}
								else
								{
									// Fallback scan over every table; it stops at the first table
									// that uses the provider.
									foreach (Table2 table in ActiveRun.GetFacilityModel().GetTables())
									{
										if (table.ContainsProvider(provider))
										{
											include = true;
											break;
										}
									}
								}
							}
						}
					}
					if (include)
					{
						// The provider object itself is the command parameter that BindGridData
						// receives.
						items.Add(new CommandMenuItem(provider.Name, DorvetecCommand.BindGridData, provider, provider.Description, provider.Icon));
					}
				}
			}

			// Existing connectors are listed only when a run has at least one import connector and
			// the type-9 grid view's ad() result is non-null. The header item is built with a
			// caption only.
			if (ActiveRun != null && ActiveRun.GetFacilityModel().GetImportDataConnectors().Count > 0)
			{
				if (GetGridDataViewForType9()?.ad() != null)
				{
					items.Add(new CommandMenuItem(LocalizedStrings.ApplyExistingImportBindingMenuHeader()));

					foreach (DataImporter importer in ActiveRun.GetFacilityModel().GetImportDataConnectors())
					{
						// ApplyTableBinding receives a Tuple of the importer and the ad() table.
						// ad() is called again for each item, so each item gets the value current
						// at build time.
						items.Add(new CommandMenuItem(importer.Name, DorvetecCommand.ApplyTableBinding, System.Tuple.Create<ImporterBase, Table2>(importer, GetGridDataViewForType9()?.ad()), importer.Description));
					}
				}
			}


			// Definitions are fetched even without a run, but they are only used when a run exists
			// and ad() is non-null.
			IGridImporterCollection importerDefinitions = ImporterWrapper.GetImporterDefinitions(GetServices());
			if (ActiveRun != null)
			{ 
				if (GetGridDataViewForType9()?.ad() != null)
				{
					if (importerDefinitions != null && importerDefinitions.Count > 0)
					{
						items.Add(new CommandMenuItem(LocalizedStrings.CreateNewImportBindingMenuHeader()));
						System.Collections.Generic.List<IMenuItem> groupedItems = new System.Collections.Generic.List<IMenuItem>();
						for (int i = 0; i < importerDefinitions.Count; i++)
						{
							IGridDataImporterDefinition definition = importerDefinitions[i];
							// Definitions for which IsAvailable returns false for the current
							// services are skipped completely.
							if (ImporterWrapper.IsAvailable(definition, GetServices()))
							{
								System.Drawing.Image icon = null;
								// Reading Icon can throw. The failure is traced and the item is
								// built without an icon, so one bad definition does not stop the
								// rest of the menu from being built.
								try
								{
									icon = definition.Icon;
								}
								catch (System.Exception ex)
								{
									System.Diagnostics.Trace.WriteLine($"Failed to load icon for '{definition.Name}'. Exception: {ex}");
									icon = null;
								}

								CommandMenuItem menuItem = new CommandMenuItem(definition.Name, DorvetecCommand.CreateAndApplyImportTableBinding, definition, definition.Description, icon);

								// Demand-driven calculator definitions are held back in
								// groupedItems and appended at the end. Example: plain A,
								// calculator B and plain C produce the header, then A, then C,
								// then an item built with no arguments, then B.
								if (ImportDefinitionHelper.IsDemandDrivenCalculator(definition))
								{
									groupedItems.Add(menuItem);
								}
								else
								{
									items.Add(menuItem);
								}
							}
						}

						if (groupedItems.Count > 0)
						{
							items.Add(new CommandMenuItem());
							items.AddRange(groupedItems);
						}
					}
				}
			}

			// A null return means no menu items at all; callers never get an empty list from this
			// method.
			if (items.Count > 0)
			{
				return items;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// If Bk() is false, the command is hidden and disabled. With a non-planning expression
		/// target, it is enabled. With a planning target, it is hidden. With no target, it follows
		/// the table selection.
		/// </summary>
		private void UpdateApplyBindingState(CommandItem command)
		{
			command.SetAvailable(true);
			if (!GetEngine().Bk())
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
			}
			else
			{
				// The null-conditional makes IsPlanning compare as null when there is no target,
				// so neither "== false" nor "== true" matches and control falls to the selection
				// branch.
				if (FindActiveExpressionTarget()?.IsPlanning == false)
				{
					command.SetEnabled(true);
				}
				else if (FindActiveExpressionTarget()?.IsPlanning == true)
				{
					command.SetEnabled(false);
					command.SetAvailable(false);
				}
				else
				{
					SetCurrentItemEnabled(command);
					// These checks are chained through IsEnabled, so cJm.ad() is dereferenced only
					// after the null test on it has passed.
					if (command.IsEnabled())
					{
						command.SetEnabled(GetModelViewContainer().cJm.ad() != null);
					}
					if (command.IsEnabled())
					{
						command.SetEnabled(GetModelViewContainer().cJm.ad().IsOwnedBy(GetModelViewContainer().cJm.SelectionContext));
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the bind menu for exporters. The existing-exporter group also requires at least
		/// one registered grid data provider, a run with exporters, Bk() true, and either ad()
		/// non-null or a non-planning target. In the target case the Tuple's table part can be
		/// null.
		/// </summary>
		private object GetExportGridDataItems(CommandItem command)
		{
			System.Collections.Generic.List<IMenuItem> items = new System.Collections.Generic.List<IMenuItem>();

			IGridProviderCollection providers = GridDataStore.GetState(GetServices());
			if (providers != null && providers.Count > 0)
			{
				if (ActiveRun != null)
				{
					if (ActiveRun.GetFacilityModel().GetGridExporters().Count > 0)
					{
						if (GetGridDataViewForType9()?.ad() != null || FindActiveExpressionTarget()?.IsPlanning == false)
						{
							if (GetEngine().Bk())
							{
								items.Add(new CommandMenuItem(LocalizedStrings.ApplyExistingExportBindingMenuHeader()));
								foreach (GridDataExporter exporter in ActiveRun.GetFacilityModel().GetGridExporters())
								{
									items.Add(new CommandMenuItem(exporter.Name, DorvetecCommand.ApplyTableBinding, System.Tuple.Create<ImporterBase, Table2>(exporter, GetGridDataViewForType9()?.ad()), exporter.Description));
								}
							}
						}
					}
				}
			}

			// The create-new group uses the same run, target and Bk() conditions but does not
			// depend on registered providers. Unlike the import side, it has no IsAvailable filter
			// and no grouping.
			IGridExporterCollection exporterDefinitions = GridExporterHandle.GetExporterList(GetServices());
			if (ActiveRun != null)
			{
				if (GetGridDataViewForType9()?.ad() != null || FindActiveExpressionTarget()?.IsPlanning == false)
				{
					if (GetEngine().Bk())
					{
						if (exporterDefinitions != null && exporterDefinitions.Count > 0)
						{
							items.Add(new CommandMenuItem(LocalizedStrings.CreateNewExportBindingMenuHeader()));
							for (int i = 0; i < exporterDefinitions.Count; i++)
							{
								IGridDataExporterDefinition definition = exporterDefinitions[i];
								System.Drawing.Image icon = null;
								// Same icon fallback as the import menu: a definition whose Icon
								// throws still gets an item, with no image.
								try
								{
									icon = definition.Icon;
								}
								catch (System.Exception ex)
								{
									System.Diagnostics.Trace.WriteLine($"Failed to load icon for '{definition.Name}'. Exception: {ex}");
									icon = null;
								}

								items.Add(new CommandMenuItem(definition.Name, DorvetecCommand.CreateAndApplyExportTableBinding, definition, definition.Description, icon));
							}
						}
					}
				}
			}
			if (items.Count > 0)
			{
				return items;
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// The command is enabled when the type-9 view exists or a non-planning target exists. A
		/// planning target then overrides that result. Example: view present and planning target
		/// gives a hidden, disabled command.
		/// </summary>
		private void UpdateEnabledIfNotPlanning(CommandItem command)
		{
			command.SetAvailable(true);
			command.SetEnabled(GetGridDataViewForType9() != null || FindActiveExpressionTarget()?.IsPlanning == false);
			if (FindActiveExpressionTarget()?.IsPlanning == true)
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
			}
		}

		/// <summary>
		/// Adds a Bk() gate in front of UpdateEnabledIfNotPlanning; if Bk() is false it returns
		/// hidden and disabled.
		/// </summary>
		private void UpdateEnabledWhenLicensed(CommandItem command)
		{
			command.SetAvailable(true);

			if (!GetEngine().Bk())
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
				return;
			}

			UpdateEnabledIfNotPlanning(command);
		}
		/// <summary>
		/// Like UpdateEnabledWhenLicensed, but both Bk() and Bl() must be true.
		/// </summary>
		private void UpdateEnabledWhenPermitted(CommandItem command)
		{
			command.SetAvailable(true);

			if (!GetEngine().Bk() || !GetEngine().Bl())
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
				return;
			}

			UpdateEnabledIfNotPlanning(command);
		}

		/// <summary>
		/// Each step runs only while the command is still enabled, so ad() is never dereferenced
		/// once it has been found null. The last step requires an import binding.
		/// </summary>
		private void UpdateBindingOwnership(CommandItem command)
		{
			SetCurrentItemEnabled(command);
			if (command.IsEnabled()) { command.SetEnabled(GetModelViewContainer().cJm.ad() != null); }
			if (command.IsEnabled()) { command.SetEnabled(GetModelViewContainer().cJm.ad().IsOwnedBy(GetModelViewContainer().cJm.SelectionContext)); }
			if (command.IsEnabled()) { command.SetEnabled(GetModelViewContainer().cJm.ad().HasImportBinding()); }
		}
		/// <summary>
		/// Calls az() on the type-9 view when one exists, then raises the state-changed
		/// notification in every case.
		/// </summary>
		private void RefreshSelectedTable(CommandItem command)
		{
			GetGridDataViewForType9()?.az();
			RaiseStateChanged();
		}
		/// <summary>
		/// Runs the Bk() gate and UpdateEnabledIfNotPlanning first, then narrows the result. With a
		/// type-9 view, the owned selected table must have an export binding. Otherwise, a
		/// non-planning target's ExportableLog must have an active export binding.
		/// </summary>
		private void UpdateExportEnabled(CommandItem command)
		{
			if (!GetEngine().Bk())
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
				return;
			}

			UpdateEnabledIfNotPlanning(command);

			if (GetGridDataViewForType9() != null)
			{
				if (command.IsEnabled()) { command.SetEnabled(GetModelViewContainer().cJm.ad() != null); }
				if (command.IsEnabled()) { command.SetEnabled(GetModelViewContainer().cJm.ad().IsOwnedBy(GetModelViewContainer().cJm.SelectionContext)); }
				if (command.IsEnabled()) { command.SetEnabled(GetModelViewContainer().cJm.ad().HasExportBinding()); }
			}
			else
			{
				if (FindActiveExpressionTarget()?.IsPlanning == false)
				{
					if (command.IsEnabled()) { command.SetEnabled(FindActiveExpressionTarget().ExportableLog.HasActiveExportBinding()); }
				}
			}
		}

		/// <summary>
		/// Removes the active export binding from the expression target when there is one, then
		/// raises the state-changed notification.
		/// </summary>
		private void ClearActiveExportBinding(CommandItem command)
		{
			GetGridDataViewForType9()?.HasTablesBoundToBinding();
			FindActiveExpressionTarget()?.RemoveActiveExportBinding();
			RaiseStateChanged();
		}

		private void UpdateSelectionState5(CommandItem command)
		{
			SetCurrentItemEnabled(command);
		}

		/// <summary>
		/// ActiveRun?.Be() must be exactly false; a missing run yields null, which disables the
		/// command. The selected table must then be owned by the view's context, have an import
		/// binding, and have a scope context for which IsInput() is true.
		/// </summary>
		private void UpdateTableImportEnabled(CommandItem command)
		{
			SetSelectionActionsEnabled(command);

			if (command.IsEnabled()) { command.SetEnabled(ActiveRun?.Be() == false); }
			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
		}
		/// <summary>
		/// Same conditions as table import, plus the selected table must report IsLinked().
		/// </summary>
		private void UpdateTableAutoCommitState(CommandItem command)
		{
			UpdateTableImportEnabled(command);
			if (command.IsEnabled()) { command.SetEnabled(this.ActiveSelectionView.ad().IsLinked()); }
		}
		private void ApplyPlanningSetting(CommandItem command)
		{
			// importAll defaults to true and becomes false only when the run exists and IsTableImportUndoEnabled()
			// returns false. A missing run therefore imports everything.
			bool importAll = true;
			if (ActiveRun?.GetFacilityModel().IsTableImportUndoEnabled() == false)
			{
				importAll = false;
			}

			// Does nothing when there is no active selection view; otherwise imports only the
			// view's ad() table.
			TableSelectionControllerBase selection = this.ActiveSelectionView;
			if (selection != null)
			{
				selection.ImportSelectedTable(selection.ad(), importAll);
			}
		}

		/// <summary>
		/// Swaps caption, descriptions and identifier between the log variant and the table
		/// variant, depending on whether an expression target exists. The identifier is set to the
		/// caption text. The log variant's enabled state comes only from the target's active export
		/// binding.
		/// </summary>
		private void UpdateExportLabels(CommandItem command)
		{
			command.SetAvailable(true);

			if (!GetEngine().Bk())
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
				return;
			}

			if (FindActiveExpressionTarget() != null)
			{
				command.SetShortDescription(LocalizedStrings.ExportBoundGridDataLog_ShortDescription());
				command.SetLongDescription(LocalizedStrings.ExportBoundGridDataLog_LongDescription());
				command.SetCaption(LocalizedStrings.ExportBoundGridDataLog_Caption());
				command.SetIdentifier(LocalizedStrings.ExportBoundGridDataLog_Caption());

				command.SetEnabled(FindActiveExpressionTarget().ExportableLog.HasActiveExportBinding());
			}
			else
			{
				command.SetShortDescription(LocalizedStrings.ExportBoundGridDataTable_ShortDescription());
				command.SetLongDescription(LocalizedStrings.ExportBoundGridDataTable_LongDescription());
				command.SetCaption(LocalizedStrings.ExportBoundGridDataTable_Caption());
				command.SetIdentifier(LocalizedStrings.ExportBoundGridDataTable_Caption());

				// The table variant is enabled only when the selection actions allow it and the
				// owned selected table has an export binding.
				SetSelectionActionsEnabled(command);

				if (command.IsEnabled())
				{
					TableSelectionControllerBase selection = this.ActiveSelectionView;
					command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasExportBinding());
				}
			}
		}
		/// <summary>
		/// An expression target takes precedence over the table selection. Each path opens a
		/// progress notification at 0, and the using block disposes it after the export call.
		/// </summary>
		private void ExecuteExport2(CommandItem command)
		{
			if (FindActiveExpressionTarget() != null)
			{
				using (IProgressReporter progress = GetHostWindow().CreateProgressNotification())
				{
					progress.OnProgress("Exporting...", 0d);
					FindActiveExpressionTarget().Export();
				}
			}
			else
			{
				// The type pattern also rejects a null view. The second argument is true only when
				// the view's TableViewType is Computed.
				if (this.ActiveSelectionView is TableSelectionControllerBase selection)
				{
					Table2 table = selection.ad();
					using (IProgressReporter progress = GetHostWindow().CreateProgressNotification())
					{
						progress.OnProgress("Exporting...", 0d);
						selection.ExportSelectedTable(table, this.ActiveSelectionView.TableViewType == Table2.ValueSource.Computed);
					}
				}
			}
		}
		/// <summary>
		/// Counts the tables in the selection view that are owned by its SelectionContext and
		/// enables the command when at least one is found.
		/// </summary>
		private void UpdateHasBoundTablesState(CommandItem command)
		{
			SetSelectionActionsEnabled(command);

			if (command.IsEnabled())
			{
				// The filter object holds the view, so its Matches method can be passed to Count
				// as a method group.
				OwnedSelectionFilter filter = new OwnedSelectionFilter();
				filter.SelectionContext = this.ActiveSelectionView;
				int boundCount = filter.SelectionContext.GetTables().OfType<Table2>().Count(filter.Matches);
				command.SetEnabled(boundCount > 0);
			}
		}
		/// <summary>
		/// Also requires at least one table in the view for which
		/// DelegateCache.Instance.IsTableLinked is true.
		/// </summary>
		private void UpdateAnyBoundTableState(CommandItem command)
		{
			UpdateHasBoundTablesState(command);

			if (command.IsEnabled())
			{
				command.SetEnabled(this.ActiveSelectionView.GetTables().OfType<Table2>().Any(DelegateCache.Instance.IsTableLinked));
			}
		}
		/// <summary>
		/// Imports every table of the view, using the same importAll rule as ApplyPlanningSetting;
		/// with no view, nothing happens.
		/// </summary>
		private void ApplyOperationalPlanningSetting(CommandItem command)
		{
			bool importAll = true;
			if (ActiveRun?.GetFacilityModel().IsTableImportUndoEnabled() == false)
			{
				importAll = false;
			}

			this.ActiveSelectionView?.ImportAllTables(importAll);
		}
		/// <summary>
		/// Serves three commands. Each starts disabled. Export-all is always available; table
		/// export needs a selection view; log export needs an expression target. If Bk() is false,
		/// all three are hidden.
		/// </summary>
		private void UpdateExportGridDataState(CommandItem command)
		{
			command.SetEnabled(false);
			switch (command.GetCommand())
			{
				case DorvetecCommand.ExportAllBoundGridData:
					command.SetAvailable(true);
					break;
				case DorvetecCommand.ExportBoundTableGridData:
					command.SetAvailable(this.ActiveSelectionView != null);
					break;
				case DorvetecCommand.ExportBoundLogGridData:
					command.SetAvailable(this.FindActiveExpressionTarget() != null);
					break;
			}

			if (!GetEngine().Bk())
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
				return;
			}

			// Export-all and table export take their enabled state from the selection actions. An
			// expression target then force-enables export-all and log export. Log export with no
			// target stays disabled from the first step.
			switch (command.GetCommand())
			{
				case DorvetecCommand.ExportAllBoundGridData:
				case DorvetecCommand.ExportBoundTableGridData:
					SetSelectionActionsEnabled(command);
					break;
			}

			if (FindActiveExpressionTarget() != null)
			{
				switch (command.GetCommand())
				{
					case DorvetecCommand.ExportAllBoundGridData:
					case DorvetecCommand.ExportBoundLogGridData:
						command.SetEnabled(true);
						break;
				}
			}

			// This step can only narrow the state. Export-all counts tables plus elements with an
			// active export binding; example: 0 tables and 2 logs gives 2, so it stays enabled.
			// The table and log commands each count only their own kind.
			if (command.IsEnabled() && ActiveRun != null)
			{
				switch (command.GetCommand())
				{
					case DorvetecCommand.ExportAllBoundGridData:
						int tableCount = ActiveRun.GetFacilityModel().GetTables().OfType<Table2>().Count(IsOwnedByModel); // Table Binding Export
						int logCount = ActiveRun.GetFacilityModel().EnumerateElements().Count(DelegateCache.Instance.HasActiveExportBinding); // Log Export
						command.SetEnabled((tableCount + logCount) > 0);
						break;
					case DorvetecCommand.ExportBoundTableGridData:
						int boundTableCount = ActiveRun.GetFacilityModel().GetTables().OfType<Table2>().Count(IsOwnedByModelCheck); // Table Binding Export
						command.SetEnabled((boundTableCount) > 0);
						break;
					case DorvetecCommand.ExportBoundLogGridData:
						int boundLogCount = ActiveRun.GetFacilityModel().EnumerateElements().Count(DelegateCache.Instance.IsExportBindingActive); // Log Export
						command.SetEnabled((boundLogCount) > 0);
						break;
				}
			}
		}
		/// <summary>
		/// Returns early when there is neither a selection view nor a target, or when there is no
		/// run; otherwise dispatches by command id. The table and log helpers then run with
		/// reportStatus at its default of true.
		/// </summary>
		private void ExecuteExportGridData(CommandItem command)
		{
			if (this.ActiveSelectionView == null && FindActiveExpressionTarget() == null) { return; }
			if (ActiveRun == null) { return; }

			switch (command.GetCommand())
			{
				case DorvetecCommand.ExportAllBoundGridData:
					ExportBoundGridData();
					break;
				case DorvetecCommand.ExportBoundTableGridData:
					ExportTableFiles();
					break;
				case DorvetecCommand.ExportBoundLogGridData:
					ExportLogFiles();
					break;
			}
		}
		/// <summary>
		/// ActiveRun.a is called with LocalizedStrings.Jy() and ScriptLanguage.Default before the
		/// work, and with an empty string and ScriptLanguage.CSharp after it. Both name lists are
		/// gathered with reportStatus set to false.
		/// </summary>
		private void ExportBoundGridData()
		{
			if (ActiveRun == null)
			{
				return;
			}
			ActiveRun.a(LocalizedStrings.Jy(), ScriptLanguage.Default);

			// Get bound grid data.
			string[] tableNames = ExportTableFiles(false);
			string[] logNames = ExportLogFiles(false);
			TableSelectionControllerBase selection = this.ActiveSelectionView;
			// && binds tighter than ||, so the reason is RunStop when a selection view is Computed
			// or the target is planning, and ModelTermination otherwise. Example: no selection
			// view and a planning target gives RunStop.
			GalteZa.Extensions.TableExportReason exportReason =
				(selection != null && selection.TableViewType == Table2.ValueSource.Computed || this.FindActiveExpressionTarget()
				?.IsPlanning ==
				true) ? GalteZa.Extensions.TableExportReason.RunStop :
				GalteZa.Extensions.TableExportReason.ModelTermination;
			ExportRunContext? runContext = null;

			try
			{
				// A run context is created only when debugging is enabled and at least one export
				// script exists. It is bound to the first script, and the run is notified of
				// InteractiveMode. The finally block disposes it even if A throws.
				if (ActiveRun.GetFacilityModel().IsDebuggingEnabled())
				{
					if (ActiveRun.GetFacilityModel().GetExportScripts().Count > 0)
					{
						runContext = new ExportRunContext(ExperimentRunner.RunMode.InteractiveMode, ActiveRun.GetFacilityModel());
						runContext.GetRunState(ActiveRun.GetFacilityModel().GetExportScripts()[0]);
						ActiveRun.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
					}
				}

				// A is skipped when both lists are empty; otherwise it gets the table names
				// followed by the log names.
				if (tableNames.Length + logNames.Length > 0)
				{
					ActiveRun.GetFacilityModel().A(exportReason, tableNames.Concat(logNames).ToArray(), dataFolder: null, runContext: runContext);
				}
				ActiveRun.a(string.Empty, ScriptLanguage.CSharp);
			}
			finally
			{
				runContext?.Dispose();
			}
		}
		/// <summary>
		/// When reportStatus is false the caller owns the status message, which lets
		/// ExportBoundGridData combine tables and logs under one message. The name array is never
		/// null; it starts as Array.Empty.
		/// </summary>
		// A table counts for the bound-data export commands when it has an active export binding,
		// as a log does (DelegateCache.HasActiveExportBinding).
		private bool IsOwnedByModel(Table2 table) => table.ActiveExportBinding != null;

		/// <summary>
		/// Same test as IsOwnedByModel; the table-export count uses it.
		/// </summary>
		private bool IsOwnedByModelCheck(Table2 table) => this.IsOwnedByModel(table);

		/// <summary>
		/// Tables are saved through SaveTablesForModel when the view is Computed or the target is
		/// planning, and exported through ExportTablesForModel otherwise. The ActiveRun.a calls
		/// happen only when reportStatus is true and a run exists.
		/// </summary>
		private string[] ExportTableFiles(bool reportStatus = true)
		{
			if (reportStatus && ActiveRun != null)
			{
				ActiveRun.a(LocalizedStrings.Jz(), ScriptLanguage.Default);
			}
			string[] exportedNames = System.Array.Empty<string>();
			using (var progress = GetHostWindow().CreateProgressNotification())
			{
				// The null-conditional lets the export proceed even if no progress notification is
				// returned.
				progress?.OnProgress("Exporting Tables...", 0d);
				if (this.ActiveSelectionView?.TableViewType == Table2.ValueSource.Computed || FindActiveExpressionTarget()?.IsPlanning == true)
				{
					exportedNames = TableSelectionControllerBase.SaveTablesForModel(this, ActiveRun, reportStatus);
				}
				else
				{
					exportedNames = TableSelectionControllerBase.ExportTablesForModel(this, ActiveRun, reportStatus);
				}
			}

			if (reportStatus && ActiveRun != null)
			{
				ActiveRun.a(string.Empty, ScriptLanguage.CSharp);
			}

			return exportedNames;
		}
		/// <summary>
		/// Uses the same choice as ExportTablesFiles: the filtered ExportHelper path for Computed
		/// views or planning targets, the unfiltered path otherwise. Both calls pass null as the
		/// binding.
		/// </summary>
		private string[] ExportLogFiles(bool reportStatus = true)
		{
			if (reportStatus && ActiveRun != null)
			{
				ActiveRun.a(LocalizedStrings.JZ(), ScriptLanguage.Default);
			}

			// Get bound grid data.
			string[] exportedNames;
			using (var progress = this.GetHostWindow().CreateProgressNotification())
			{
				progress?.OnProgress("Exporting Logs...", 0d);
				if (this.ActiveSelectionView?.TableViewType == Table2.ValueSource.Computed || FindActiveExpressionTarget()?.IsPlanning == true)
				{
					exportedNames = ExportHelper.ExportNamesFiltered(this, null, reportStatus);
				}
				else
				{
					exportedNames = ExportHelper.ExportNamesUnfiltered(this, null, reportStatus);
				}
			}

			if (reportStatus && ActiveRun != null)
			{
				ActiveRun.a(string.Empty, ScriptLanguage.CSharp);
			}

			return exportedNames;
		}
		/// <summary>
		/// Imports the tables for the selected table's ImportBinding. It returns early when there
		/// is no selection controller, no selected table or no import binding.
		/// </summary>
		private void ApplyExportLogSetting(CommandItem command)
		{
			if (!(this.ActiveSelectionView is TableSelectionControllerBase selection))
			{
				return;
			}

			Table2 table = selection.ad();
			if (table == null)
			{
				return;
			}

			NamedDataBinding binding = table.ImportBinding;
			if (binding == null)
			{
				return;
			}

			// Same importAll rule as the other import commands.
			bool importAll = true;
			if (ActiveRun?.GetFacilityModel().IsTableImportUndoEnabled() == false)
			{
				importAll = false;
			}

			selection.ImportTablesForBinding(importAll, binding);
		}

		/// <summary>
		/// Hidden when Bk() is false or there is no type-9 view. Otherwise available, and enabled
		/// only when ad() has an export binding; a null table gives false through ?? false.
		/// </summary>
		private void UpdateExportTableEnabled2(CommandItem command)
		{
			if (!GetEngine().Bk() || GetGridDataViewForType9() == null)
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
			}
			else
			{
				command.SetAvailable(true);
				command.SetEnabled(GetGridDataViewForType9().ad()?.HasExportBinding() ?? false);
			}
		}
		/// <summary>
		/// Exports only what is tied to the selected table's active export binding. Tables and logs
		/// are collected per binding with reportStatus false. The run-context handling matches
		/// ExportBoundGridData, and the reason is always ModelTermination.
		/// </summary>
		private void ExportSelectedTable(CommandItem command)
		{
			if (!GetEngine().Bk() || GetGridDataViewForType9() == null || ActiveRun == null)
			{
				return;
			}

			Table2 table = GetGridDataViewForType9()?.ad();
			if (table?.HasExportBinding() != true)
			{
				return;
			}

			// The status text is formatted with the binding name, or with "None" when
			// ActiveExportBinding is null.
			ActiveRun.a(string.Format(LocalizedStrings.jA(), table.ActiveExportBinding?.Name ?? "None"), ScriptLanguage.Default);

			// Get bound grid data.
			string[] tableNames = TableSelectionControllerBase.ExportTablesForBinding(this, ActiveRun, table.ActiveExportBinding, false);
			string[] logNames = ExportHelper.ExportNamesUnfiltered(this, table.ActiveExportBinding, false);
			ExportRunContext? runContext = null;

			try
			{
				if (ActiveRun.GetFacilityModel().IsDebuggingEnabled())
				{
					if (ActiveRun.GetFacilityModel().GetExportScripts().Count > 0)
					{
						runContext = new ExportRunContext(ExperimentRunner.RunMode.InteractiveMode, ActiveRun.GetFacilityModel());
						runContext.GetRunState(ActiveRun.GetFacilityModel().GetExportScripts()[0]);
						ActiveRun.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
					}
				}

				if (tableNames.Length + logNames.Length > 0)
				{
					ActiveRun.GetFacilityModel().A(GalteZa.Extensions.TableExportReason.ModelTermination, tableNames.Concat(logNames).ToArray(), dataFolder: null, runContext: runContext);
				}
				ActiveRun.a(string.Empty, ScriptLanguage.CSharp);
			}
			finally
			{
				runContext?.Dispose();
			}
		}
		/// <summary>
		/// Same rule as UpdateExportTableEnabled2, but for the type-42 view.
		/// </summary>
		private void UpdateSecondaryExportEnabled(CommandItem command)
		{
			if (!GetEngine().Bk() || GetViewForType42() == null)
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
			}
			else
			{
				command.SetAvailable(true);
				command.SetEnabled(GetViewForType42().ad()?.HasExportBinding() ?? false);
			}
		}
		/// <summary>
		/// Unlike ExportSelectedTable, this creates no run context, and uses RunStop with the
		/// save and filtered paths.
		/// </summary>
		private void ExportSecondarySelectedTable(CommandItem command)
		{
			if (!GetEngine().Bk() || GetViewForType42() == null || ActiveRun == null)
			{
				return;
			}

			Table2 table = GetViewForType42()?.ad();
			if (table?.HasExportBinding() != true)
			{
				return;
			}

			ActiveRun.a(string.Format(LocalizedStrings.jA(), table.ActiveExportBinding?.Name ?? "None"), ScriptLanguage.Default);

			// Get bound grid data.
			string[] tableNames = TableSelectionControllerBase.SaveTablesForBinding(this, ActiveRun, table.ActiveExportBinding, false);
			string[] logNames = ExportHelper.ExportNamesFiltered(this, table.ActiveExportBinding, false);

			if (tableNames.Length + logNames.Length > 0)
			{
				ActiveRun.GetFacilityModel().A(GalteZa.Extensions.TableExportReason.RunStop, tableNames.Concat(logNames).ToArray(), dataFolder: null, runContext: null);
			}
			ActiveRun.a(string.Empty, ScriptLanguage.CSharp);
		}
		/// <summary>
		/// The checked value is reset to false first, so a disabled command shows as unchecked. It
		/// is checked only when ImportMode is Automatic.
		/// </summary>
		private void UpdateAutomaticImportMode(CommandItem command)
		{
			SetSelectionActionsEnabled(command);
			command.SetCurrentValue(false);

			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetCurrentValue(selection.ad().ImportMode == Table2.TableImportMode.Automatic); }
		}
		private void ApplyAutomaticImportMode(CommandItem command)
		{
			// The change goes through HUX.ChangeValue with the old and new mode and a setter
			// delegate, not by assigning ImportMode directly.
			Table2? table = this.ActiveSelectionView?.ad();
			if (table != null)
			{
				GetProjectContext().HUX.ChangeValue<Table2.TableImportMode, Table2>(table, "ImportMode", table.ImportMode, Table2.TableImportMode.Automatic, DelegateCache.Instance.SetTableImportMode);
			}
		}
		/// <summary>
		/// Counterpart of the Automatic check: checked only when ImportMode is Manual.
		/// </summary>
		private void UpdateManualImportMode(CommandItem command)
		{
			SetSelectionActionsEnabled(command);
			command.SetCurrentValue(false);

			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetCurrentValue(selection.ad().ImportMode == Table2.TableImportMode.Manual); }
		}
		private void ApplyManualImportMode(CommandItem command)
		{
			Table2? table = this.ActiveSelectionView?.ad();
			if (table != null)
			{
				GetProjectContext().HUX.ChangeValue<Table2.TableImportMode, Table2>(table, "ImportMode", table.ImportMode, Table2.TableImportMode.Manual, DelegateCache.Instance.SetTableImportModeValue);
			}
		}
		/// <summary>
		/// Checked when the selected table IsLinked(). Availability is set last, from
		/// GetEngine().P(), after the enabled and checked values have been computed.
		/// </summary>
		private void UpdateManualImportPlanning(CommandItem command)
		{
			SetSelectionActionsEnabled(command);
			command.SetCurrentValue(false);

			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetCurrentValue(selection.ad().IsLinked()); }

			command.SetAvailable(GetEngine().P());
		}
		private void ApplyManualImportPlanning(CommandItem command)
		{
			Table2? table = this.ActiveSelectionView?.ad();
			if (table != null)
			{
				// Toggles the value. The new value is the negation of IsLinked(), recorded under
				// "AllowManualImportForOperationalPlanning".
				GetProjectContext().HUX.ChangeValue<bool, Table2>(table, "AllowManualImportForOperationalPlanning", table.IsLinked(), !table.IsLinked(), DelegateCache.Instance.SetTableAutoImportEnabled);
			}
		}
		/// <summary>
		/// The enabled state from the selection actions is replaced by whether this.r() returned a
		/// value. The checked value mirrors EnableAutomaticBoundTableImporting on that run's table
		/// collection.
		/// </summary>
		private void UpdateAutomaticTableImporting(CommandItem command)
		{
			SetSelectionActionsEnabled(command);

			var runner = this.r();
			command.SetEnabled(runner != null);
			if (command.IsEnabled()) { command.SetCurrentValue(runner?.GetFacilityModel().GetTables().EnableAutomaticBoundTableImporting ?? true); }
		}
		private void ApplyAutomaticTableImporting(CommandItem command)
		{
			var runner = this.r();
			if (runner == null)
			{
				return;
			}

			// Flips EnableAutomaticBoundTableImporting on the table collection through
			// ChangeValue; with no run, it does nothing.
			GetProjectContext().HUX.ChangeValue<bool, TableCollection>(runner.GetFacilityModel().GetTables(), "Enable Automatic Table Importing", runner.GetFacilityModel().GetTables().EnableAutomaticBoundTableImporting, !runner.GetFacilityModel().GetTables().EnableAutomaticBoundTableImporting, DelegateCache.Instance.SetAutomaticBoundTableImporting);
		}
		/// <summary>
		/// Checked only when ImportType is UpdateAppend.
		/// </summary>
		private void UpdateImportTypeUpdateAppend(CommandItem command)
		{
			SetSelectionActionsEnabled(command);
			command.SetCurrentValue(false);

			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetCurrentValue(selection.ad().ImportType == Table2.TableImportType.UpdateAppend); }
		}
		private void ApplyImportType(CommandItem command)
		{
			var selection = this.ActiveSelectionView;
			if (selection != null)
			{
				var table = selection.ad();
				// Reads the command's checked value. true selects UpdateAppend and false selects
				// ReplaceAppend; for example, unchecking switches the table to ReplaceAppend.
				var updateAppend = (bool)command.GetCurrentValue();
				if (table != null)
				{
					GetProjectContext().HUX.ChangeValue<Table2.TableImportType, Table2>(table, "ImportType", table.ImportType, updateAppend ? Table2.TableImportType.UpdateAppend : Table2.TableImportType.ReplaceAppend, DelegateCache.Instance.SetTableImportType);
				}
			}
		}
		/// <summary>
		/// Hidden when BH() is false. The further checks run only while the command is both enabled
		/// and available, and the checked value comes from IsReadOnly2().
		/// </summary>
		private void UpdateImportDataOnModelLoad(CommandItem command)
		{
			SetSelectionActionsEnabled(command);
			command.SetCurrentValue(false);
			command.SetAvailable(true);

			if (!GetEngine().BH())
			{
				command.SetAvailable(false);
			}

			if (command.IsEnabled() && command.IsAvailable())
			{
				if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection?.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
				if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetCurrentValue(selection.ad().IsReadOnly2()); }
			}
		}
		private void ApplyImportDataOnModelLoad(CommandItem command)
		{
			var selection = this.ActiveSelectionView;
			if (selection != null)
			{
				var table = selection.ad();
				var importOnLoad = (bool)command.GetCurrentValue();
				if (table != null)
				{
					// The old value passed is IsReadOnly2(), the same value the update handler
					// shows as checked.
					GetProjectContext().HUX.ChangeValue<bool, Table2>(table, "ImportDataOnModelLoad", table.IsReadOnly2(), importOnLoad, DelegateCache.Instance.SetTableAutoRefresh);
				}
			}
		}
		/// <summary>
		/// In Automatic mode, the box shows IsAutoImportActive() and is disabled. In other modes,
		/// it shows IsImportEnabled() and stays editable. Example: a Manual table with import
		/// enabled appears checked and enabled.
		/// </summary>
		private void UpdateImportForScenariosState(CommandItem command)
		{
			SetSelectionActionsEnabled(command);
			command.SetCurrentValue(false);

			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; command.SetEnabled(selection.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasImportBinding() && selection.ad().GetScopeContext().IsInput()); }
			if (command.IsEnabled()) { TableSelectionControllerBase selection = this.ActiveSelectionView; if (selection.ad().ImportMode == Table2.TableImportMode.Automatic) { command.SetCurrentValue(selection.ad().IsAutoImportActive()); command.SetEnabled(false); } else { command.SetCurrentValue(selection.ad().IsImportEnabled()); } }
		}
		private void ApplyImportForExperimentScenarios(CommandItem command)
		{
			Table2? table = this.ActiveSelectionView?.ad();
			if (table != null)
			{
				var importForScenarios = (bool)command.GetCurrentValue();
				// Writes the checked value, with IsImportEnabled() as the old value, under "Import
				// For Experiment Scenarios".
				GetProjectContext().HUX.ChangeValue<bool, Table2>(table, "Import For Experiment Scenarios", table.IsImportEnabled(), importForScenarios, DelegateCache.Instance.SetTableLocked);
			}
		}
		/// <summary>
		/// Requires Bk() and Bl(). A non-planning target is enabled by its log's active export
		/// binding and checked from GetExportOnPlanRunComplete(). A planning target hides the
		/// command. With no target, the owned selected table needs an export binding, and the
		/// checked value comes from IsRequired().
		/// </summary>
		private void UpdateExportPlanRunState(CommandItem command)
		{
			command.SetCurrentValue(false);
			command.SetAvailable(true);

			if (!GetEngine().Bk() || !GetEngine().Bl())
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
				return;
			}

			if (FindActiveExpressionTarget()?.IsPlanning == false)
			{
				command.SetEnabled(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding() != null);
				if (command.IsEnabled()) { command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetExportOnPlanRunComplete()); }
			}
			else if (FindActiveExpressionTarget()?.IsPlanning == true)
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
			}
			else
			{
				SetSelectionActionsEnabled(command);
				var selection = this.ActiveSelectionView;
				command.SetEnabled(selection?.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasExportBinding());
				if (command.IsEnabled()) { command.SetCurrentValue(selection?.ad().IsRequired()); }
			}
		}
		/// <summary>
		/// Only a non-planning target writes to its log. Every other case, including a planning
		/// target, writes to the selected table. A checked value that is not a bool is ignored.
		/// </summary>
		private void ApplyExportOnPlanRunComplete(CommandItem command)
		{
			if (!GetEngine().Bk() || !GetEngine().Bl())
			{
				return;
			}

			if (FindActiveExpressionTarget()?.IsPlanning == false)
			{
				ExportableLogBase log = FindActiveExpressionTarget().ExportableLog;
				var currentValue = command.GetCurrentValue();
				if (currentValue is bool)
				{
					bool exportOnComplete = (bool)currentValue;
					if (log != null)
					{
						GetProjectContext().HUX.ChangeValue<bool, ExportableLogBase>(log, "Export data on plan run complete", log.GetExportOnPlanRunComplete(), exportOnComplete, DelegateCache.Instance.SetExportBindingActive);
					}
				}
			}
			else
			{
				var selection = this.ActiveSelectionView;
				if (selection != null)
				{
					var table = selection.ad();
					var currentValue = command.GetCurrentValue();
					if (currentValue is bool)
					{
						bool exportOnComplete = (bool)currentValue;
						if (table != null)
						{
							GetProjectContext().HUX.ChangeValue<bool, Table2>(table, "Export data on plan run complete", table.IsRequired(), exportOnComplete, DelegateCache.Instance.SetTableVisible);
						}
					}
				}
			}
		}
		/// <summary>
		/// Same structure as UpdateExportPlanRunState, but reads
		/// GetExportOnRiskAnalysisRunComplete() for logs and IsHidden() for tables.
		/// </summary>
		private void UpdateExportRiskAnalysisState(CommandItem command)
		{
			command.SetCurrentValue(false);
			command.SetAvailable(true);

			if (!GetEngine().Bk() || !GetEngine().Bl())
			{
				command.SetAvailable(false);
				command.SetEnabled(false);
				return;
			}

			if (FindActiveExpressionTarget()?.IsPlanning == false)
			{
				command.SetEnabled(FindActiveExpressionTarget().ExportableLog.GetActiveExportBinding() != null);
				if (command.IsEnabled()) { command.SetCurrentValue(FindActiveExpressionTarget().ExportableLog.GetExportOnRiskAnalysisRunComplete()); }
			}
			else if (FindActiveExpressionTarget()?.IsPlanning == true)
			{
				command.SetEnabled(false);
				command.SetAvailable(false);
			}
			else
			{
				SetSelectionActionsEnabled(command);
				var selection = this.ActiveSelectionView;
				command.SetEnabled(selection?.ad() != null && selection.ad().IsOwnedBy(selection.SelectionContext) && selection.ad().HasExportBinding());
				if (command.IsEnabled()) { command.SetCurrentValue(selection?.ad().IsHidden()); }
			}
		}
		/// <summary>
		/// Same branching as ApplyExportOnPlanRunComplete. It writes the risk-analysis flag, using
		/// the log's getter or the table's IsHidden() as the old value.
		/// </summary>
		private void ApplyExportOnRiskAnalysisComplete(CommandItem command)
		{
			if (!GetEngine().Bk() || !GetEngine().Bl())
			{
				return;
			}

			if (FindActiveExpressionTarget()?.IsPlanning == false)
			{
				ExportableLogBase log = FindActiveExpressionTarget().ExportableLog;
				var currentValue = command.GetCurrentValue();
				if (currentValue is bool)
				{
					bool exportOnComplete = (bool)currentValue;
					if (log != null)
					{
						GetProjectContext().HUX.ChangeValue<bool, ExportableLogBase>(log, "Export data on risk analysis run complete", log.GetExportOnRiskAnalysisRunComplete(), exportOnComplete, DelegateCache.Instance.SetExportBindingVisible);
					}
				}
			}
			else
			{
				var selection = this.ActiveSelectionView;
				if (selection != null)
				{
					var table = selection.ad();
					var currentValue = command.GetCurrentValue();
					if (currentValue is bool)
					{
						bool exportOnComplete = (bool)currentValue;
						if (table != null)
						{
							GetProjectContext().HUX.ChangeValue<bool, Table2>(table, "Export data on risk analysis run complete", table.IsHidden(), exportOnComplete, DelegateCache.Instance.SetTableHidden);
						}
					}
				}
			}
		}

		/// <summary>The tables the selection view's context owns (UpdateHasBoundTablesState).</summary>
		private sealed class OwnedSelectionFilter
		{
			/// <summary>
			/// Must be set before Matches is called; Matches reads this view's own
			/// SelectionContext.
			/// </summary>
			public TableSelectionControllerBase SelectionContext;

			/// <summary>
			/// True when the table is owned by the stored view's SelectionContext.
			/// </summary>
			internal bool Matches(Table2 table)
			{
				return table.IsOwnedBy(SelectionContext.SelectionContext);
			}
		}

	}
}
