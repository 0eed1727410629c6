/*
 * Manages a table's import and export bindings to add-in data providers, its import-mode state,
 * and its time-indexed interval settings. Import and export bindings each sit in their own list
 * with one active entry, and add, remove, save and restore pairs keep list positions and the
 * active entry consistent, so a removal can be reversed by reinserting at the saved index. Changes
 * to the import mode or the import-enabled flag are checked with IsImportActive, and Parent is
 * told through NotifyItemDeleted when that combined state flips. ImportFromProvider and
 * ImportBoundData pass the active import binding's data to ImportTable: the first for a newly
 * added binding, the second during a run, where failures are thrown as runtime exceptions. The
 * time-indexed members hold a start time, interval size and unit, and turn run time into a clamped
 * interval index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.Model;
using App.ModelHelper;
using App.Properties;
using AutoCompleteProviders;
using Csv;
using Engine;
using PropertyGrid;
using Resources;
using GalteZa;
using GalteZa.Extensions;
using StepDefinitions;
using TransformScopes;
using ValueProviders;
using UnitConverter = Csv.UnitConverter;
using TimeSpanConverter = TransformScopes.TimeSpanConverter;

namespace App.Tables
{
    internal partial class Table2
    {
        /// <summary>
        /// Overload for the import-type handler signature: it unsubscribes from importTypeChanged,
        /// while the overload with TableImportMode parameters works on importModeChanged.
        /// </summary>
        internal void RemoveAttributeChanged(Action<PropertyDescriptor, TableImportType, TableImportType> handler)
        {
            importTypeChanged -= handler;
        }

        /// <summary>
        /// Checks for subscribers first, so the scope-context call and its lambda are skipped when
        /// nobody listens; the lambda repeats the check with ?. so it tolerates a null event
        /// whenever it is invoked.
        /// </summary>
        private void RaiseImportTypeChanged(TableImportType oldType, TableImportType newType)
        {
            if (importTypeChanged != null)
            {
                GetScopeContext().A(property => importTypeChanged?.Invoke(property, oldType, newType));
            }
        }

        /// <summary>
        /// The import mode and the import-enabled flag together decide IsImportActive; every
        /// assignment goes through RaiseImportModeChanged.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public TableImportMode ImportMode
        {
            get
            {
                return importMode;
            }
            // There is no equality check, so assigning the current mode still raises the change
            // and still requests a full rebuild of Parent.
            set
            {
                var oldValue = importMode;
                importMode = value;
                RaiseImportModeChanged(oldValue, value);
            }
        }

        /// <summary>
        /// The handler receives the property descriptor with the old and new TableImportMode, from
        /// the lambda that RaiseImportModeChanged passes to the scope context.
        /// </summary>
        internal void AddAttributeChanged(Action<PropertyDescriptor, TableImportMode, TableImportMode> handler)
        {
            importModeChanged += handler;
        }

        internal void RemoveAttributeChanged(Action<PropertyDescriptor, TableImportMode, TableImportMode> handler)
        {
            importModeChanged -= handler;
        }

        private void RaiseImportModeChanged(TableImportMode oldValue, TableImportMode newValue)
        {
            if (importModeChanged != null)
            {
                GetScopeContext().A(property => importModeChanged?.Invoke(property, oldValue, newValue));
            }

            // Active means Automatic mode or import enabled, and the same enabled flag is read on
            // both sides, so only the mode change matters. Example: Automatic with import disabled
            // is active; switching to another mode makes it inactive, so
            // Parent.NotifyItemDeleted(this) is called. Switching between two non-Automatic modes
            // while enabled leaves it active and sends nothing.
            if (IsImportActive(oldValue, IsImportEnabled()) != IsImportActive(newValue, IsImportEnabled()))
            {
                Parent.NotifyItemDeleted(this);
            }

            // Runs on every mode assignment, even when the active state did not change.
            Parent.Update(FacilityModel.ChangeKind.FullRebuild);
        }

        public bool IsImportEnabled()
        {
            return importEnabled;
        }

        public void SetImportEnabled(bool value)
        {
            bool oldValue = importEnabled;
            importEnabled = value;
            // Mirrors the mode check with the mode fixed and the flag changing: turning the flag
            // on for a non-Automatic table makes it active and notifies Parent. Unlike the mode
            // setter, no full rebuild is requested.
            if (IsImportActive(ImportMode, oldValue) != IsImportActive(ImportMode, importEnabled))
            {
                Parent.NotifyItemDeleted(this);
            }
        }

        /// <summary>
        /// Turns import on when any experiment scenario would pick a different binding or add-in
        /// configuration from the table's current one. It only ever sets the flag to true and never
        /// clears it.
        /// </summary>
        public void RefreshBindingState()
        {
            // Without a runtime there are no experiments to inspect, so the flag is left as it is.
            if (Parent?.Runtime == null)
            {
                return;
            }

            // Scenario binding values are checked only when more than one import binding exists
            // and one of them is active.
            if (importBindings.Count > 1 && ImportBinding != null)
            {
                string bindingName = ImportBinding.Name;

                // Scenarios are gathered from every experiment through SelectMany with the cached
                // callback. The first scenario whose binding value is set, and for which
                // NameComparer.a returns false against the active name, enables import and ends
                // the method.
                foreach (ExperimentScenario scenario in Enumerable.SelectMany<Experiment2, ExperimentScenario>(
                    Parent.Runtime.GetExperiments(), CachedCallbacks.Instance.GetEnumerableItems))
                {
                    // A null value is skipped, so only scenarios that return a binding name are
                    // compared.
                    string scenarioBinding = scenario.GetTableBindingValue(this);
                    if (scenarioBinding != null && !NameComparer.a(scenarioBinding, bindingName))
                    {
                        SetImportEnabled(true);
                        return;
                    }
                }
            }

            // configurationCount is null when there is no active binding or add-in, and
            // GetValueOrDefault turns that into 0, so the configuration check is skipped.
            int? configurationCount = ImportBinding?.AddIn?.GetConfigurations().Count;
            if (configurationCount.GetValueOrDefault() > 0)
            {
                // A missing active configuration, or a null result, is compared as "[Default]".
                // Scenarios below use the same placeholder, so two unset values compare as equal
                // strings.
                string configurationName = ImportBinding.AddIn.GetActiveConfiguration()?.a() ?? "[Default]";
                // This is a direct cast, so an add-in that is not a DataImporter throws
                // InvalidCastException here.
                DataImporter importer = (DataImporter)ImportBinding.AddIn;

                foreach (ExperimentScenario scenario in Enumerable.SelectMany<Experiment2, ExperimentScenario>(
                    Parent.Runtime.GetExperiments(), CachedCallbacks.Instance.GetEnumerableItemsAlt))
                {
                    // Example: with active configuration "Fast" and a scenario that sets no value,
                    // "[Default]" is compared with "Fast"; if NameComparer.a returns false for
                    // that pair, import is enabled.
                    if (!NameComparer.a(scenario.GetAddInConfigurationValue(importer) ?? "[Default]", configurationName))
                    {
                        SetImportEnabled(true);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the non-short-circuit | on two plain bools, which gives the same result as ||: true
        /// when the mode is Automatic or import is enabled.
        /// </summary>
        static bool IsImportActive(TableImportMode importMode, bool importEnabled)
        {
            return importMode == TableImportMode.Automatic | importEnabled;
        }

        public bool IsAutoImportActive()
        {
            return IsImportActive(ImportMode, IsImportEnabled());
        }

        /// <summary>
        /// This and the getter/setter pairs that follow only read and write their backing fields;
        /// none raises a change event or touches Parent.
        /// </summary>
        public bool IsLinked()
        {
            return isImporting;
        }

        public void SetLinked(bool value)
        {
            isImporting = value;
        }

        public bool IsReadOnly2()
        {
            return isExporting;
        }

        public void SetReadOnly(bool value)
        {
            isExporting = value;
        }

        /// <summary>
        /// Writes the active import binding into activeExportBinding. That field, not
        /// exportBinding, backs ImportBinding and is the one every import path in this class reads.
        /// </summary>
        public void SetImportBinding(NamedDataBinding binding)
        {
            activeExportBinding = binding;
        }

        /// <summary>
        /// The currently active import binding (if any). This may be null.
        /// </summary>
        public NamedDataBinding ImportBinding
        {
            get
            {
                return activeExportBinding;
            }
        }

        NamedDataBinding ITableBindings.ActiveImportBinding => ImportBinding;

        /// <summary>
        /// Returns the list itself as IEnumerable, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<NamedDataBinding> GetImportBindings()
        {
            return importBindings;
        }

        /// <summary>
        /// Allows at most one binding per importer: a second call for the same importer returns
        /// null and leaves the active binding alone. Otherwise the new binding is appended and made
        /// active.
        /// </summary>
        public NamedDataBinding AddImportBinding(DataImporter importer)
        {
            if (importBindings.Any(x => x.AddIn == importer))
            {
                // Already exists
                return null;
            }

            var binding = new NamedDataBinding(this, importer);
            importBindings.Add(binding);
            SetImportBinding(binding);
            return binding;
        }

        public bool IsRequired()
        {
            return isDirty;
        }

        public void SetRequired(bool value)
        {
            isDirty = value;
        }

        public bool IsHidden()
        {
            return isHidden;
        }

        public void SetHidden(bool value)
        {
            isHidden = value;
        }

        public bool IsCached()
        {
            return isCached;
        }

        public void SetCached(bool value)
        {
            isCached = value;
        }

        public bool IsDirty()
        {
            return isDirty2;
        }

        public void SetDirty(bool value)
        {
            isDirty2 = value;
        }

        public bool IsLocked()
        {
            return isLocked;
        }

        public void SetLocked(bool value)
        {
            isLocked = value;
        }

        public bool IsVisible()
        {
            return isSorted;
        }

        public void SetVisible(bool value)
        {
            isSorted = value;
        }

        /// <summary>
        /// The export-trigger setters forward to the generic flags: end of replication sets
        /// isCached, publish plan sets isDirty2, project save sets isLocked, and plan on project
        /// save sets isSorted.
        /// </summary>
        public void SetExportOnEndOfReplication(bool value) => SetCached(value);

        public void SetExportOnPublishPlan(bool value) => SetDirty(value);

        public void SetExportOnProjectSave(bool value) => SetLocked(value);

        public void SetExportPlanOnProjectSave(bool value) => SetVisible(value);

        /// <summary>
        /// Sets the active export binding held in exportBinding; the value is not checked against
        /// exportBindings.
        /// </summary>
        public void SetActiveExportBinding(NamedDataBinding val)
        {
            exportBinding = val;
        }

        /// <summary>
        /// The currently active export binding (if any). This may be null.
        /// </summary>
        public NamedDataBinding ActiveExportBinding
        {
            get
            {
                return exportBinding;
            }
        }

        public IEnumerable<NamedDataBinding> GetExportBindings()
        {
            return exportBindings;
        }

        /// <summary>
        /// Dispatches on runtime type: a DataImporter goes to the import list, a GridDataExporter
        /// to the export list, and any other ImporterBase returns null with nothing changed.
        /// </summary>
        public NamedDataBinding AddBinding(ImporterBase dataProvider)
        {
            DataImporter importer = dataProvider as DataImporter;
            if (importer != null)
            {
                return AddImportBinding(importer);
            }

            GridDataExporter gridDataExporter = dataProvider as GridDataExporter;
            if (gridDataExporter != null)
            {
                return AddExportBinding(gridDataExporter);
            }

            return null;
        }

        /// <summary>
        /// Same rule as AddImportBinding for the export list: a duplicate exporter returns null,
        /// and a new binding is appended and made the active export binding.
        /// </summary>
        public NamedDataBinding AddExportBinding(GridDataExporter gridDataExporter)
        {
            if (exportBindings.Any(x => x.AddIn == gridDataExporter))
            {
                // Already exists
                return null;
            }

            var binding = new NamedDataBinding(this, gridDataExporter);
            exportBindings.Add(binding);
            SetActiveExportBinding(binding);
            return binding;
        }

        /// <summary>
        /// Lookup only, using the same type dispatch as AddBinding; returns null when the type is
        /// neither kind or when no binding uses that provider.
        /// </summary>
        public NamedDataBinding GetBindingInfoFor(ImporterBase bindData)
        {
            DataImporter importer = bindData as DataImporter;
            if (importer != null)
            {
                return FindImportBinding(importer);
            }

            GridDataExporter gridDataExporter = bindData as GridDataExporter;
            if (gridDataExporter != null)
            {
                return FindExportBinding(gridDataExporter);
            }

            return null;
        }

        /// <summary>
        /// Import bindings are searched before export bindings, so if both lists hold a name that
        /// NameComparer.a matches, the import binding is returned.
        /// </summary>
        public NamedDataBinding GetBindingByName(string name)
        {
            foreach (var importBinding in importBindings)
            {
                if (NameComparer.a(importBinding.Name, name))
                {
                    return importBinding;
                }
            }

            foreach (var exportBinding in exportBindings)
            {
                if (NameComparer.a(exportBinding.Name, name))
                {
                    return exportBinding;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by reference equality on AddIn and returns the first match or null.
        /// </summary>
        public NamedDataBinding FindImportBinding(DataImporter importer)
        {
            return importBindings.FirstOrDefault(x => x.AddIn == importer);
        }

        public NamedDataBinding FindExportBinding(GridDataExporter gridDataExporter)
        {
            return exportBindings.FirstOrDefault(x => x.AddIn == gridDataExporter);
        }

        /// <summary>
        /// Returns an opaque snapshot of one list. The import branch pairs it with the active
        /// import binding and the export branch with the active export binding; any other type
        /// throws ApplicationException.
        /// </summary>
        public object SaveDataBindingsFor(ImporterBase bindingSpecifier)
        {
            if (bindingSpecifier is DataImporter)
            {
                return SaveDataBindingsFor(importBindings, activeExportBinding, bindingSpecifier);
            }

            if (bindingSpecifier is GridDataExporter)
            {
                return SaveDataBindingsFor(exportBindings, exportBinding, bindingSpecifier);
            }

            throw new ApplicationException();
        }

        /// <summary>
        /// The snapshot is a Tuple of the active binding and one ExportBindingItem per binding
        /// owned by bindingSpecifier, each holding its position in the full list.
        /// </summary>
        static object SaveDataBindingsFor(List<NamedDataBinding> bindings, NamedDataBinding activeBinding, ImporterBase bindingSpecifier)
        {
            var save = new List<ExportBindingItem>();
            // Indexes are collected from the start forwards. Restore then inserts them in that
            // order, so each saved index is valid as it goes in.
            for (var i = 0; i < bindings.Count; ++i)
            {
                var binding = bindings[i];
                if (binding.AddIn == bindingSpecifier)
                {
                    // Example: for [A(p), B(q), C(p)] saved for p, the items are (A,0) and (C,2).
                    // After both are removed the list is [B]; restoring inserts A at 0 and then C
                    // at 2, giving [A, B, C] again.
                    save.Add(new ExportBindingItem { BindingContext = binding, Index = i });
                }
            }

            // Restore sets this saved binding as active, whichever add-in it belongs to.
            return Tuple.Create(activeBinding, save);
        }

        public void RestoreImportDataBindings(object savedData)
        {
            Restore(savedData, importBindings, SetImportBinding);
        }

        public void RestoreExportDataBindings(object savedData)
        {
            Restore(savedData, exportBindings, SetActiveExportBinding);
        }

        /// <summary>
        /// Any object that is not this exact Tuple type, null included, is ignored and nothing
        /// changes. Insertion expects the list to be in its state after the removal; an index past
        /// Count throws ArgumentOutOfRangeException.
        /// </summary>
        static void Restore(object savedData, List<NamedDataBinding> bindings, Action<NamedDataBinding> setActive)
        {
            var save = savedData as Tuple<NamedDataBinding, List<ExportBindingItem>>;
            if (save != null)
            {
                NamedDataBinding currentActiveBinding = save.Item1;

                foreach (var se in save.Item2)
                {
                    bindings.Insert(se.Index, se.BindingContext);
                }

                // The active binding is set only after all insertions, through the setter passed
                // in by the caller.
                setActive(currentActiveBinding);
            }
        }

        internal void RemoveImportBinding(DataImporter importer)
        {
            // startingIndex is the position of the first binding for this importer, taken before
            // RemoveAll so that a replacement active binding can be chosen near it.
            var startingIndex = importBindings.FindIndex(a => a.AddIn == importer);

            importBindings.RemoveAll(a => a.AddIn == importer);

            // A new active binding is chosen only when the active one was among those removed.
            // Example: [A,B,C,D] with B active and removed gives [A,C,D] and startingIndex 1, so
            // C. Removing D from the end gives [A,B,C] with startingIndex 3 equal to Count, so C
            // at index 2.
            if (activeExportBinding != null && !importBindings.Contains(activeExportBinding))
            {
                // Removed active binding
                if (importBindings.Count > 0)
                {
                    // The one that moved up to next index, or the last one.
                    SetImportBinding(importBindings[startingIndex == importBindings.Count ? startingIndex - 1 : startingIndex]);
                    return;
                }

                // Nothing is left to pick, so no import binding is active.
                SetImportBinding(null);
            }
        }

        /// <summary>
        /// Same procedure as RemoveImportBinding, applied to the export list and exportBinding.
        /// </summary>
        public void NotifyGridDataExporterRemoved(GridDataExporter gridDataExporter)
        {
            var startingIndex = exportBindings.FindIndex(a => a.AddIn == gridDataExporter);

            exportBindings.RemoveAll(a => a.AddIn == gridDataExporter);

            if (exportBinding != null && !exportBindings.Contains(exportBinding))
            {
                // Removed active binding
                if (exportBindings.Count > 0)
                {
                    // The one that moved up to next index, or the last one.
                    SetActiveExportBinding(exportBindings[startingIndex == exportBindings.Count ? startingIndex - 1 : startingIndex]);
                    return;
                }

                SetActiveExportBinding(null);
            }
        }

        /// <summary>
        /// Before the active import binding is removed, its settings data and provider id are kept
        /// in contentHash and importProviderId. ImportFromProvider reuses those settings for a
        /// source with that provider id. With no active binding, both are cleared (Guid.Empty for
        /// the id), and the removal returns null.
        /// </summary>
        public object SaveBindingState()
        {
            contentHash = activeExportBinding?.GetSettingsData();
            importProviderId = activeExportBinding?.GetProviderId() ?? Guid.Empty;

            return RemoveImportBindingItem(activeExportBinding);
        }

        public object SaveExportBindingState()
        {
            // Removes the active export binding and returns the undo object; unlike
            // SaveBindingState, no settings are remembered.
            return RemoveExportBinding(exportBinding);
        }

        /// <summary>
        /// Shared removal for both lists. It returns an ImportBindingItem holding the old index for
        /// RestoreRemovedBinding, or null when binding is null or not in the list.
        /// </summary>
        static object RemoveBinding(Table2 table, NamedDataBinding binding,
            NamedDataBinding activeBinding,
            List<NamedDataBinding> bindings,
            Action<NamedDataBinding> notifyActiveBindingChanged)
        {
            ImportBindingItem saveReturn = null;

            // Compared before anything changes. When binding and activeBinding are both null this
            // is true, so the callback below still runs with null.
            var removingActiveBinding = activeBinding == binding;
            NamedDataBinding nextActiveBinding = null;

            if (binding != null)
            {
                var count = bindings.Count;
                var index = bindings.IndexOf(binding);
                if (index >= 0)
                {
                    saveReturn = new ImportBindingItem { Index = index, BindingContext = binding };
                    bindings.RemoveAt(index);

                    if (bindings.Count > 0)
                    {
                        // The next active candidate is the binding that moved into the removed
                        // slot, or the new last one if the tail was removed. Removing index 2 from
                        // five bindings leaves four and picks index 2; removing index 4 picks
                        // index 3.
                        nextActiveBinding = bindings[Math.Min(index, bindings.Count - 1)];
                    }

                    // The add-in's link to this binding is dropped here; RestoreRemovedBinding
                    // adds it back with AddItemLink.
                    binding.AddIn?.RemoveItemLink(binding);
                }

                // Parent is given the old and new counts even when the binding was not found, in
                // which case the two are equal.
                table.Parent.NotifyPositionChanged(table, count, bindings.Count);
            }

            if (removingActiveBinding)
            {
                if (saveReturn != null)
                {
                    // IsEnabled records that the removed binding was the active one, so restoring
                    // it makes it active again.
                    saveReturn.IsEnabled = removingActiveBinding;
                }

                // The callback decides how the table's active field is updated. Removing a binding
                // that is not active never calls it, so the current active binding stays.
                notifyActiveBindingChanged(nextActiveBinding);
            }

            return saveReturn;
        }

        public object RemoveImportBindingItem(NamedDataBinding binding)
        {
            return RemoveBinding(this, binding, activeExportBinding, importBindings, AssignActiveImportBinding);
        }

        public object RemoveExportBinding(NamedDataBinding binding)
        {
            return RemoveBinding(this, binding, exportBinding, exportBindings, AssignActiveExportBinding);
        }

        /// <summary>
        /// Reverses RemoveBinding: it reinserts at the recorded index, makes the binding active
        /// only if IsEnabled was set, relinks the add-in and reports the count change to Parent.
        /// Objects of any other type are ignored. The ref parameter writes straight into the
        /// table's field, without going through SetImportBinding or SetActiveExportBinding.
        /// </summary>
        static void RestoreRemovedBinding(object saveObject, Table2 table, ref NamedDataBinding activeBinding,
            List<NamedDataBinding> bindings)
        {
            if (saveObject is ImportBindingItem savedBinding)
            {
                var count = bindings.Count;
                bindings.Insert(savedBinding.Index, savedBinding.BindingContext);
                if (savedBinding.IsEnabled)
                {
                    activeBinding = savedBinding.BindingContext;
                }

                savedBinding.BindingContext.AddIn?.AddItemLink(savedBinding.BindingContext);

                table.Parent
                    .NotifyPositionChanged(table, count, bindings.Count);
            }
        }

        public void RestoreImportBinding(object saveObject)
        {
            RestoreRemovedBinding(saveObject, this, ref activeExportBinding, importBindings);
        }

        public void RestoreExportBinding(object saveObject)
        {
            RestoreRemovedBinding(saveObject, this, ref exportBinding, exportBindings);
        }

        /// <summary>
        /// Makes a binding name that no import binding of this table uses yet.
        /// </summary>
        /// <param name="name">Name to make unique</param>
        /// <returns>A newly made unique name.</returns>
        public string MakeUniqueBindingName(string name)
        {
            // Suffixes start at 2, so the plain name is tried first, and each suffix is appended
            // to the original name. With "Binding" and "Binding2" in use, the loop tries
            // "Binding", then "Binding2", then returns "Binding3". Only import bindings are
            // checked, with NameComparer.a.
            var tempCounter = 2;
            var newName = name;
            while (importBindings.Any(a => NameComparer.a(a.Name, newName)))
            {
                newName = name + tempCounter.ToString();
                ++tempCounter;
            }
            return newName;
        }

        /// <summary>
        /// Adds a new import binding for the given grid data provider and imports from it.
        /// </summary>
        /// <param name="source">GridDataProvider</param>
        /// <param name="bindingName">New table binding name</param>
        /// <param name="bindingBytes">bindings</param>
        /// <param name="importingWrapperFunc"></param>
        /// <returns>Information about the import</returns>
        public ImportAttemptResult ImportFromProvider(
            IGridDataProvider source, string bindingName = null, byte[] bindingBytes = null,
            Func<IDisposable> importingWrapperFunc = null)
        {
            // Null, empty or whitespace names fall back to "Binding" before being made unique.
            if (string.IsNullOrWhiteSpace(bindingName))
            {
                bindingName = "Binding";
            }

            bindingName = MakeUniqueBindingName(bindingName);

            byte[] bindingSaveDataSettings = null;

            // Bind to specific data.
            if (importProviderId == source.UniqueID)
            {
                // Only a source whose UniqueID matches the provider remembered by SaveBindingState
                // gets the remembered settings; any other source starts from null.
                bindingSaveDataSettings = contentHash;
            }

            // Explicit bindingBytes take precedence; otherwise the source is asked for settings,
            // seeded with the remembered ones.
            var bindDataSettings = bindingBytes ?? source.GetDataSettings(bindingSaveDataSettings);
            // This is a reference comparison on arrays. If the source returns the same array it
            // was given, or null when nothing was remembered, no binding is created and the result
            // is returned with its second flag set.
            if (bindDataSettings == bindingSaveDataSettings)
            {
                return new ImportAttemptResult(true, true, null, null, false);
            }

            // From here on, the new binding is active and in the list, and its provider id and
            // settings become the remembered pair for a later call.
            activeExportBinding = new NamedDataBinding(bindingName, this, source, bindDataSettings);
            var originalCount = importBindings.Count;
            importBindings.Add(activeExportBinding);

            importProviderId = activeExportBinding.GetProviderId();
            contentHash = activeExportBinding.GetSettingsData();

            string message = null;

            ModelHelperAddInManager addInManager = Parent.GetProjectSaver();
            AddInDataSource project = Parent.Runtime?.Model;
            FacilityModel facility = Parent;
            ITable[] tables = new Table2[] { this };

            // The import runs inside the scope returned by BeginTablesImport, with this table as
            // the only array element; the using block disposes the scope on every exit path,
            // including the early returns.
            using (ModelHelperAddInManager.TableImportScope importScope = addInManager.BeginTablesImport(
                (IDravoTra)project, (IModel)facility, tables, (TableImportReason)3, null))
            {
                // When the scope reports IsCompleted, CompletedCancelled is returned at once. The
                // binding added above stays in the list and stays active, and
                // NotifyPositionChanged is not reached on this path.
                if (importScope.IsCompleted())
                {
                    return ImportAttemptResult.CompletedCancelled;
                }

                var dataBinding = new GridDataBinding
                {
                    DataProvider = source,
                    DataBytes = activeExportBinding.GetSettingsData()
                };

                ImportOutcome importOutcome;
                // importingWrapperFunc is optional; a null resource makes the using statement do
                // nothing, so ImportTable runs either way.
                using (importingWrapperFunc?.Invoke())
                {
                    importOutcome = ImportTable(dataBinding, ExportMode.Partial, (TableImportReason)3, LogLevel2.Member0, null, null);
                }

                // A valid outcome also returns CompletedCancelled; otherwise Key holds the message
                // that decides success below.
                if (importOutcome.IsValid)
                {
                    return ImportAttemptResult.CompletedCancelled;
                }

                message = importOutcome.Key;
            }

            // originalCount was taken before the add, so Parent sees the list grow by one.
            Parent.NotifyPositionChanged(this, originalCount, importBindings.Count);
            // Success is reported when no message came back, and the new binding is attached to
            // the result.
            return new ImportAttemptResult(message == null, false, message, activeExportBinding, false);
        }

        /// <summary>
        /// Passes the active import binding's data to ImportTable in full export mode. The binding
        /// is used only when GetBindingState returns DefinitionStage.Ready for the model host.
        /// </summary>
        private LoadState ImportBoundData(
            IAddInDataCache dataCache,
            ExperimentRunner.RunMode? runMode,
            ExportRunContext pyRunSpace = null)
        {
            bool failedImport = false;
            string failedImportMessage = null;

            if (activeExportBinding?.GetBindingState(GetModelHost()) == DefinitionStage.Ready)
            {
                var data = activeExportBinding.CreateProviderInfo(GetModelHost());

                var typeConstraint = LogLevel2.Member0;

                // Both operational planning run modes switch the constraint to LogLevel2.Member2;
                // a null runMode or any other mode keeps Member0.
                if (runMode == ExperimentRunner.RunMode.OperationalPlanningMode
                    || runMode == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
                {
                    typeConstraint = LogLevel2.Member2;
                }

                ImportOutcome importOutcome =
                    ImportTable(data, ExportMode.Full, (TableImportReason)2, typeConstraint, dataCache, pyRunSpace);

                // A valid outcome returns Cancelled and skips the failure checks; a null Key
                // leaves failedImport false and falls through to Completed.
                if (importOutcome.IsValid)
                {
                    return LoadState.Cancelled;
                }

                failedImportMessage = importOutcome.Key;
                if (failedImportMessage != null)
                {
                    failedImport = true;
                }
            }
            else
            {
                // A binding that is not Ready but has a provider id counts as a failure. If
                // activeExportBinding is null, the lifted comparison of a null Guid? with
                // Guid.Empty is true, so a table with no active binding also reaches the throw
                // below.
                if (activeExportBinding?.GetProviderId() != Guid.Empty)
                {
                    failedImport = true;
                    failedImportMessage = "_gridDataProviderID is null";
                }
            }

            // Failures are thrown as DorvetecRuntimeException naming the table, and the message is
            // appended only when it is non-empty.
            if (failedImport)
            {
                if (!string.IsNullOrEmpty(failedImportMessage))
                {
                    throw new GalteZa.DorvetecRuntimeException($"Error importing from bound data for table '{Name}'\nMessage: {failedImportMessage}");
                }

                throw new GalteZa.DorvetecRuntimeException($"Error importing from bound data for table '{Name}'");
            }

            return LoadState.Completed;
        }

        public bool HasImportBinding()
        {
            // Requires both an active import binding and IsBound() on it; IsBound is the property
            // form of the same check.
            return activeExportBinding != null && activeExportBinding.IsBound();
        }

        public bool IsBound => HasImportBinding();

        public bool HasExportBinding()
        {
            return exportBinding != null && exportBinding.IsBound();
        }

        /// <summary>
        /// This method is used to determine if a specific grid data provider is part of this table.
        /// </summary>
        /// <param name="gridDataProvider">Grid data provider to check.</param>
        /// <returns>True if the grid data provider is found in one of the table's bindings.</returns>
        public bool ContainsProvider(IGridDataProvider gridDataProvider)
        {
            // Only import bindings are searched, comparing each binding's provider id with the
            // provider's UniqueID; export bindings never count.
            foreach (var binding in importBindings)
            {
                if (binding.GetProviderId() == gridDataProvider.UniqueID)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasTableIndex()
        {
            // Any key property index other than -1 counts as having a table index.
            if (GetScopeContext().GetKeyPropertyIndex() != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if the table is time-indexed; false otherwise
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public bool TimeIndexed
        {
            get
            {
                return isKeyed;
            }
            set
            {
                // Raises the change only on a real change, getting the property name from the
                // expression through PropertyNameResolver.
                if (isKeyed != value)
                {
                    isKeyed = value;
                    OnPropertyChanged(PropertyNameResolver<Table2>.A<bool>(t => t.TimeIndexed));
                }
            }
        }

        public Dorvetec.Engine.Tables.TableStartTimeType GetTimeIndexedStartTimeType()
        {
            // lastUpdate also stores the start-time setting: DateTime.MinValue means the run's
            // start time is used, and any other value is a specific start.
            if (lastUpdate == DateTime.MinValue)
            {
                return Dorvetec.Engine.Tables.TableStartTimeType.SameAsRun;
            }

            return Dorvetec.Engine.Tables.TableStartTimeType.Specific;
        }

        public void SetTimeIndexedStartTimeType(Dorvetec.Engine.Tables.TableStartTimeType val)
        {
            // lastUpdate is rewritten only when the type changes: SameAsRun stores MinValue, and
            // any other type seeds it with the run's start time, or
            // DateParser.GetDefaultStartDate() when there is no runtime. No property change is
            // raised here.
            if (GetTimeIndexedStartTimeType() != val)
            {
                lastUpdate = val switch
                {
                    Dorvetec.Engine.Tables.TableStartTimeType.SameAsRun => DateTime.MinValue,
                    _ => Parent?.Runtime?.GetSettings().StartTime ?? DateParser.GetDefaultStartDate()
                };
            }
        }

        /// <summary>
        /// The start time for the first interval for a <see cref="TimeIndexed"/> table
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public DateTime TimeIndexedStartTime
        {
            get
            {
                // The MinValue sentinel is resolved to the runtime's start time on each read, so
                // it follows later changes to the run settings. Without a runtime, the current
                // clock time is returned.
                if (lastUpdate == DateTime.MinValue)
                {
                    if (Parent != null && Parent.Runtime != null)
                    {
                        return Parent.Runtime.GetSettings().StartTime;
                    }
                    return DateTime.Now; // Nothing more legit to return in this case. We shouldn't be here ever.
                }
                return lastUpdate;
            }
            set
            {
                DateTime valueToSet = value;
                // Special case: if value is same as model start time, then use MinValue.
                if (Parent != null && Parent.Runtime != null && Parent.Runtime.GetSettings().StartTime == value)
                {
                    // Example: a value equal to the run start is stored as MinValue, so
                    // GetTimeIndexedStartTimeType reports SameAsRun; a value one hour later is
                    // stored as given and reports Specific.
                    valueToSet = DateTime.MinValue;
                }

                // The comparison uses the stored form, so setting the run start while already in
                // SameAsRun raises nothing.
                if (lastUpdate != valueToSet)
                {
                    lastUpdate = valueToSet;
                    OnPropertyChanged(PropertyNameResolver<Table2>.A<DateTime>(t => t.TimeIndexedStartTime));
                }
            }
        }

        /// <summary>
        /// The interval size for each interval for a <see cref="TimeIndexed"/> table
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public int TimeIndexedIntervalSize
        {
            get
            {
                return intervalSize;
            }
            set
            {
                if (intervalSize != value)
                {
                    intervalSize = value;
                    OnPropertyChanged(PropertyNameResolver<Table2>.A<int>(t => t.TimeIndexedIntervalSize));
                }
            }
        }

        /// <summary>
        /// The interval unit for each interval for a <see cref="TimeIndexed"/> table
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public int TimeIndexedIntervalUnitSubType
        {
            get
            {
                // Backed by columnCount; the value is passed as the unit subtype to
                // UnitConverter.A in the interval calculations.
                return columnCount;
            }
            set
            {
                if (columnCount != value)
                {
                    columnCount = value;
                    OnPropertyChanged(PropertyNameResolver<Table2>.A<int>(t => t.TimeIndexedIntervalUnitSubType));
                }
            }
        }

        /// <summary>
        /// Returns the starting time for the specified interval
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DateTime GetIntervalStartTime(int index)
        {
            // A table that is not time-indexed gets an open start (MinValue) here and an open end
            // (MaxValue) from GetIntervalEndTime.
            if (!TimeIndexed)
            {
                return DateTime.MinValue;
            }

            // unitConversions stays null without a runtime and is passed on as null.
            UnitConversionsSet unitConversions = null;

            if (Parent != null && Parent.Runtime != null)
            {
                unitConversions = Parent.Runtime.UnitConversions;
            }

            double intervalSizeInHours = UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType, (IUnitFilterSource)unitConversions, TimeIndexedIntervalSize);

            // Interval i starts at TimeIndexedStartTime plus TimeSpanConverter.A of i times the
            // UnitConverter.A result, so index 0 starts exactly at the start time.
            return TimeIndexedStartTime + TimeSpanConverter.A(intervalSizeInHours * index);
        }

        /// <summary>
        /// Returns the ending time for the specified interval
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DateTime GetIntervalEndTime(int index)
        {
            if (!TimeIndexed)
            {
                return DateTime.MaxValue;
            }

            UnitConversionsSet unitConversions = null;

            if (Parent != null && Parent.Runtime != null)
            {
                unitConversions = Parent.Runtime.UnitConversions;
            }

            double intervalSizeInHours = UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType, (IUnitFilterSource)unitConversions, TimeIndexedIntervalSize);

            // Uses index + 1, so each interval ends where the next one starts. With a
            // UnitConverter.A result of 8, interval 2 runs from TimeSpanConverter.A(16) to
            // TimeSpanConverter.A(24) past the start.
            return TimeIndexedStartTime + TimeSpanConverter.A(intervalSizeInHours * (index + 1));
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string TimeIndexedIntervalProcessName
        {
            get
            {
                return dataSource.c();
            }
            set
            {
                // Computed before dataSource is updated, while the old value can still be read.
                var valueChanged = !NameComparer.a(dataSource.c(), value);

                dataSource.A(value);

                // The rename is forwarded to model on every set, whether or not the value changed;
                // which call is used depends on dataSource.F() being non-blank after the update.
                if (!string.IsNullOrWhiteSpace(dataSource.F()))
                {
                    model.ForwardElementRenamed(this, ResourceStrings.anh());
                }
                else
                {
                    model.ForwardElementRenamedNotify(this, ResourceStrings.anh());
                }

                // Only a change detected through NameComparer.a raises the property change.
                if (valueChanged)
                {
                    OnPropertyChanged(PropertyNameResolver<Table2>.A<string>(t => t.TimeIndexedIntervalProcessName));
                }
            }
        }

        /// <summary>
        /// Returns the process of this time-indexed table.
        /// </summary>
        internal ProcessFlow FindProcess(ObjectRunSpace runSpace)
        {
            // An ExpressionException is reported through ErrorReporter and becomes null; a result
            // that is not a ProcessFlow is also returned as null.
            try
            {
                return dataSource.A(runSpace) as ProcessFlow;
            }
            catch (ExpressionException ex)
            {
                ErrorReporter.Report(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Forwards to GetIntervalIndex with the same arguments.
        /// </summary>
        internal int A(ObjectRunSpace runSpace, IRunSpaceContext context, ElementRunSpace element, UnitConversionsSet unitConversions) => GetIntervalIndex(runSpace, context, element, unitConversions);

        internal int GetIntervalIndex(ObjectRunSpace runSpace, IRunSpaceContext context, ElementRunSpace element, UnitConversionsSet unitConversions)
        {
            // Returns -1 when the table is not time-indexed, when FindRowIndex gives 0, or when
            // runSpace is null; FindRowIndex runs before the null check on runSpace.
            if (!TimeIndexed)
            {
                return -1;
            }

            int numberOfIntervals = FindRowIndex(context, element, runSpace);

            if (numberOfIntervals == 0)
            {
                // No real interval data, assume doesn't have it
                return -1;
            }

            if (runSpace == null)
            {
                return -1;
            }

            // The offset in hours between TimeIndexedStartTime and GetTimeSource().f() is
            // subtracted from d(), so time is measured from the table's own start.
            var simulationStartTimeInHours =
                (TimeIndexedStartTime - runSpace.GetTimeSource().f()).TotalHours;

            var currentTime = runSpace.GetTimeSource().d() - simulationStartTimeInHours;

            var intervalInHours =
                UnitConverter.A(Dorvetec.DorvetecEnums.UnitType.Time, TimeIndexedIntervalUnitSubType,
                    (IUnitFilterSource)unitConversions, TimeIndexedIntervalSize);
            // The int cast truncates toward zero, and the index is then clamped to
            // 0..numberOfIntervals-1. Example: an offset of 2, d() of 10 and an interval of 4 give
            // (10-2)/4 = 2, which becomes 1 if there are only two intervals. A time of -5 gives -1
            // and is raised to 0.
            int indexToReturn = (int)(currentTime / intervalInHours);

            int indexMaximum = numberOfIntervals - 1;

            if (indexToReturn > indexMaximum)
            {
                indexToReturn = indexMaximum;
            }
            else if (indexToReturn < 0)
            {
                indexToReturn = 0;
            }

            return indexToReturn;
        }

        internal int GetIntervalCount(PropertyDefinition property, ExpressionValue value)
        {
            // The row is looked up by the string form of value; -1 means no row has that key,
            // otherwise the row's dvP is returned.
            string key = value.ToString();
            TableRow row = FindRowByKey(property, key);
            if (row == null)
            {
                return -1;
            }

            return row.dvP;
        }

        internal int GetIntervalCountFor(ObjectRunSpace runSpace, StateVariable2 state, ExpressionValue value)
        {
            // Forwards to GetStateIndex with the same arguments.
            return GetStateIndex(runSpace, state, value);
        }

        /// <summary>
        /// Get Grid object class name.  Used when exporting to a Grid.
        /// </summary>
        /// <returns></returns>
        public string GetGridObjectClassName()
        {
            // Chooses between two resource strings depending on IsInput of the scope context.
            if (!GetScopeContext().IsInput())
            {
                return ResourceStrings.aNs();
            }

            return ResourceStrings.aNS();
        }

        /// <summary>
        /// Get Grid object description.  Used when exporting to a Grid.
        /// </summary>
        /// <returns></returns>
        public string GetGridObjectDescription()
        {
            return ResourceStrings.aNr();
        }

        /// <summary>
        /// This returns the name of this table for use in exporting to a Grid.
        /// </summary>
        /// <returns></returns>
        public string GetGridObjectInstanceName()
        {
            return Name;
        }
    }
}
