/*
 * Manages one section of dashboards in a shared ExperimentRunner store: listing, creating,
 * designing, renaming, copying, deleting, importing, exporting and reordering them, and telling
 * the view when data or the shown dashboard changes. A subclass picks the section through
 * DashboardType and supplies data values through GetDataCore. Each editing action checks its
 * preconditions, prompts through the host window, then runs a nested IUndoableAction through
 * HUX.Execute so the change can be undone. The constructor subscribes handlers to store and
 * section-view events and Dispose detaches the same handlers, so every instance must be disposed.
 * While active and allowed by the subclass, a loop raises the data changed event once per second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using Task = System.Threading.Tasks.Task;

using AgentStatistics;
using App.ListViews;
using App.Model;
using App.ResourceLocations;
using Commands;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using Parsing;
using App.Support2;

namespace App.Adapters
{
    /// <summary>
    /// Implements ISelectionProvider only nominally: it exposes no selected objects and accepts no
    /// selection.
    /// </summary>
    abstract class DashboardReportBase : ISelectionProvider, IDisposable
    {
        /// <summary>
        /// Delay between two iterations of ReloadLoopAsync.
        /// </summary>
        private static readonly TimeSpan ReloadInterval = TimeSpan.FromSeconds(1);

        private readonly ProjectController host;
        /// <summary>
        /// Protected so subclasses can reach the same store; every section access goes through
        /// GetSectionView(DashboardType).
        /// </summary>
        protected ExperimentRunner dashboardStore;
        /// <summary>
        /// Null whenever no reload loop is running; StartReload creates it and StopReload cancels,
        /// disposes and clears it.
        /// </summary>
        private CancellationTokenSource reloadCancellation;

        /// <summary>
        /// Backing delegate for the data changed event, updated without locks by AddDataChanged and
        /// RemoveDataChanged.
        /// </summary>
        private EventHandler dataChanged;

        private bool isActive = false;
        private bool isRefreshing;

        /// <summary>
        /// Backing delegate for the refreshed event, raised by RaiseRefreshed.
        /// </summary>
        private EventHandler refreshed;

        /// <summary>
        /// Multicast list of parameter name sources; invoking a multicast Func returns only the
        /// result of the last one added.
        /// </summary>
        private Func<string[]> parameterProviders;

        public abstract ExperimentRunner.SectionKind DashboardType { get; }

        /// <summary>
        /// Returns the value for a data key; a null result is recorded as missing by GetDataValue.
        /// </summary>
        protected abstract object GetDataCore(string filterKey);

        public abstract string GetDataCacheInfo(string filterKey);

        public abstract void SetDataCacheInfo(string filterKey, string cacheInfo);

        public abstract string DashboardIdPrefix { get; }

        /// <summary>
        /// DashboardType is read here, inside the base constructor, so a subclass override runs
        /// before the subclass constructor body and must not rely on fields that body sets.
        /// </summary>
        public DashboardReportBase(ProjectController dorvetecContext, ExperimentRunner dashboardService)
        {
            host = dorvetecContext;
            dashboardStore = dashboardService;

            dashboardStore.AddModelChanged(Instance_NewModelLoaded);
            dashboardStore.GetSectionView(DashboardType).AddNameChanged(Instance_NameChanged);
            dashboardStore.GetSectionView(DashboardType).AddDataSourceRenamed(Instance_RenameDataSources);
            dashboardStore.GetSectionView(DashboardType).AddFieldRenamed(Instance_RenameDataFields);
            dashboardStore.AddReplacementRequested(Instance_DashboardDataRegistered);
            dashboardStore.AddRefreshed(Instance_ModelLoadAttempted);
            dashboardStore.AddStateChanged2(Instance_NewDashboardCreated);
        }

        /// <summary>
        /// Shared by BeginDataScope and GetMissingDataSummary; both consult its A() before touching
        /// missingDataKeys.
        /// </summary>
        private readonly UpdateLock updateLock = new UpdateLock(null);

        public ProjectController GetHost()
        {
            return host;
        }

        /// <summary>
        /// Lock-free add: combine with the value read, publish only if the field still holds it,
        /// otherwise retry with what another thread stored, so concurrent adds are not lost.
        /// </summary>
        public void AddDataChanged(EventHandler value)
        {
            EventHandler i, j;
            i = dataChanged;
            do
            {
                j = i;
                EventHandler p = (EventHandler)Delegate.Combine(j, value);
                i = System.Threading.Interlocked.CompareExchange(ref dataChanged, p, j);
            } while (i != j);
        }

        /// <summary>
        /// Same retry loop as AddDataChanged using Delegate.Remove; removing a handler that is not
        /// subscribed leaves the list as it was.
        /// </summary>
        public void RemoveDataChanged(EventHandler value)
        {
            EventHandler i, j;
            j = dataChanged;
            do
            {
                i = j;
                EventHandler p = (EventHandler)Delegate.Remove(i, value);
                j = System.Threading.Interlocked.CompareExchange(ref dataChanged, p, i);
            } while (j != i);
        }

        protected virtual void OnDataChanged(EventArgs a)
        {
            // With no subscribers the null-conditional call does nothing.
            dataChanged?.Invoke(this, a);
        }

        public bool IsActive()
        {
            return isActive;
        }

        /// <summary>
        /// Setting the current value again is ignored; activating starts the loop only when
        /// IsRunEnding() is true, and deactivating always stops it.
        /// </summary>
        public void SetActive(bool value)
        {
            if (isActive == value)
            {
                return;
            }

            isActive = value;

            if (isActive)
            {
                if (dashboardStore.IsRunEnding())
                {
                    StartReload();
                }
            }
            else
            {
                StopReload();
            }
        }

        /// <summary>
        /// Allows reloading (raising the data changed handlers) to take place during model run.
        /// </summary>
        public virtual bool ShouldAllowContinuousReloadOnRun => false;

        /// <summary>
        /// All three must hold; ShouldAllowContinuousReloadOnRun is false unless a subclass
        /// overrides it, so the base class alone never starts the loop.
        /// </summary>
        private bool CanReloadContinuously()
        {
            return IsActive() && ShouldAllowContinuousReloadOnRun && host.GetEngine().ar();
        }

        /// <summary>
        /// Runs until the token is cancelled; each pass harvests table states when IsRunEnding() is
        /// true, raises data changed if anyone listens, and swallows handler exceptions so one
        /// failure does not end the loop.
        /// </summary>
        async Task ReloadLoopAsync(CancellationToken tok)
        {
            while (tok.IsCancellationRequested == false)
            {
                try
                {
                    if (dataChanged != null)
                    {
                        if (dashboardStore.IsRunEnding())
                        {
                            dashboardStore.HarvestTableStates();
                        }

                        dataChanged.Invoke(this, EventArgs.Empty);
                    }
                }
                catch { }
                // Cancelling during the delay throws, which is caught here; the while condition
                // then sees the cancelled token and the loop ends.
                try
                {
                    await Task.Delay(ReloadInterval, tok);
                }
                catch { }
            }
        }

        /// <summary>
        /// Stops before starting so the old token source is cancelled and disposed before
        /// StartReload replaces it.
        /// </summary>
        private void Instance_DashboardDataRegistered(object s, ExperimentRunner.ItemEventArgs t)
        {
            this.StopReload();
            StartReload();
        }

        /// <summary>
        /// Starts nothing unless CanReloadContinuously is true at the moment of the call.
        /// </summary>
        protected void StartReload()
        {
            if (CanReloadContinuously())
            {
                reloadCancellation = new System.Threading.CancellationTokenSource();
                // Not awaited: the loop runs synchronously up to its first await, then continues
                // on its own.
                ReloadLoopAsync(reloadCancellation.Token);
            }
        }

        /// <summary>
        /// Cancel comes before Dispose so the running loop observes cancellation; clearing the
        /// field makes repeated calls harmless.
        /// </summary>
        protected void StopReload()
        {
            reloadCancellation?.Cancel();
            reloadCancellation?.Dispose();
            reloadCancellation = null;
        }

        /// <summary>
        /// Subscribed to the store's refreshed event; it only stops the loop and does not restart
        /// it.
        /// </summary>
        void Instance_ModelLoadAttempted(object s, EventArgs t)
        {
            this.StopReload();
        }

        /// <summary>
        /// Raises data changed directly, without the shown-name check and the refreshed event that
        /// NotifyDashboardChanged adds.
        /// </summary>
        void Instance_NewDashboardCreated(object sender, EventArgs _)
        {
            dataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Detaches exactly the handlers the constructor attached, using the same method groups,
        /// then stops any running loop.
        /// </summary>
        public void Dispose()
        {
            dashboardStore.RemoveModelChanged(Instance_NewModelLoaded);
            dashboardStore.GetSectionView(DashboardType).RemoveNameChanged(Instance_NameChanged);
            dashboardStore.GetSectionView(DashboardType).RemoveDataSourceRenamed(Instance_RenameDataSources);
            dashboardStore.GetSectionView(DashboardType).RemoveFieldRenamed(Instance_RenameDataFields);
            dashboardStore.RemoveReplacementRequested(Instance_DashboardDataRegistered);
            dashboardStore.RemoveRefreshed(Instance_ModelLoadAttempted);
            dashboardStore.RemoveStateChanged2(Instance_NewDashboardCreated);
            StopReload();
        }

        /// <summary>
        /// May return null when no dashboard is shown; most actions below return early in that
        /// case.
        /// </summary>
        public string GetDashboardName()
        {
            return dashboardStore.GetSectionView(DashboardType).GetShownDashboardName();
        }

        public void SetDashboardName(string dashboardName)
        {
            dashboardStore.GetSectionView(DashboardType).ShowDashboard(dashboardName);
        }

        public IEnumerable<string> GetDataSourceNames()
        {
            return dashboardStore.GetSectionView(DashboardType).GetDashboardNames();
        }

        /// <summary>
        /// The aq() result of this object gates every editing action and export/import.
        /// </summary>
        ExportSettings GetSettings()
        {
            return host.GetEngine();
        }

        public void CreateDashboard()
        {
            // && binds tighter than ||, so this returns when aq() is false, or when both ActiveRun
            // and the active experiment are null; with only one of them null it continues.
            if (GetSettings().aq() == false || host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return;
            }

            if (host.GetHostWindow() == null)
            {
                return;
            }

            // Suggests a name made unique from "MyDashboard" through DashboardExists; a null or
            // whitespace answer cancels.
            var dashboardName = host.GetHostWindow().PromptForString(LocalizedStrings.AddDashboardTitle(), LocalizedStrings.DashboardNamePrompt(), NameValidator.MakeUniqueName("MyDashboard", DashboardExists), ValidateNewName);

            if (string.IsNullOrWhiteSpace(dashboardName))
            {
                return;
            }

            var provider = dashboardStore.GetSectionView(DashboardType);

            // The shown dashboard's data fields seed the new one; passed by ref below so the
            // designer can hand back a different set.
            var dataFields = provider.GetDataFields(GetDashboardName());

            var assetPath = host.GetProjectContext().A().HWl;
            // A null layout stream opens the designer on an empty layout; GetDataValue is the
            // lookup, so preview lookups that return null are recorded as missing.
            var layout = host.GetHostWindow().OpenDashboardDesigner(null, dashboardName, n => GetDataValue(n), provider.GetBindableDataSourceNames(), ref dataFields, assetPath);

            if (layout == null)
            {
                return;
            }

            // The new definition carries the designer's layout and fields but no traits.
            host.GetProjectContext().HUX.Execute(new AddDashboardCommand(dashboardStore, dashboardName, new DashboardDataStore.DashboardDefinition(layout, null, dataFields), this));
        }
        /// <summary>
        /// Reopens the shown dashboard's stored layout in the designer and saves the result through
        /// an undoable replace that keeps the existing traits.
        /// </summary>
        public void DesignDashboard()
        {
            if (GetSettings().aq() == false || host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return;
            }

            if (host.GetHostWindow() == null || GetDashboardName() == null)
            {
                return;
            }

            var provider = dashboardStore.GetSectionView(DashboardType);
            var dashboardStream = provider.GetLayoutStream(GetDashboardName());
            if (dashboardStream == null)
            {
                return;
            }

            var dataFields = provider.GetDataFields(GetDashboardName());

            var assetFilesFolder = host.GetProjectContext().A().HWl;
            var layout = host.GetHostWindow().OpenDashboardDesigner(dashboardStream, GetDashboardName(), n => GetDataValue(n), provider.GetBindableDataSourceNames(), ref dataFields, assetFilesFolder);

            if (layout == null)
            {
                return;
            }

            // Traits are read back from the store unchanged; only layout and data fields come from
            // the designer.
            DashboardDataStore.DashboardDefinition definition = new DashboardDataStore.DashboardDefinition(layout, provider.GetTraits(GetDashboardName()), dataFields);
            host.GetProjectContext().HUX.Execute(new ReplaceDashboardCommand(dashboardStore, GetDashboardName(), definition, this));
        }
        /// <summary>
        /// Removes the shown dashboard without a confirmation prompt; the command records the
        /// removed definition for Undo.
        /// </summary>
        public void DeleteDashboard()
        {
            if (GetSettings().aq() == false || host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return;
            }

            if (host.GetHostWindow() == null || GetDashboardName() == null)
            {
                return;
            }

            host.GetProjectContext().HUX.Execute(new RemoveDashboardCommand(dashboardStore, GetDashboardName(), this));
        }

        public void RenameDashboard()
        {
            if (GetSettings().aq() == false || host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return;
            }

            if (host.GetHostWindow() == null || GetDashboardName() == null)
            {
                return;
            }

            // Defaults to the current name; ValidateRename reports any existing name as a
            // duplicate, the current one included.
            var newName = host.GetHostWindow().PromptForString(LocalizedStrings.kI(), LocalizedStrings.DashboardNamePrompt(), GetDashboardName(), ValidateRename);

            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }

            host.GetProjectContext().HUX.Execute(new RenameDashboardCommand(dashboardStore, GetDashboardName(), newName, this));
        }

        public void EditTraits()
        {
            if (GetSettings().aq() == false || host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return;
            }

            if (host.GetHostWindow() == null || GetDashboardName() == null)
            {
                return;
            }

            // Names come from registered parameter providers; null and empty are both treated as
            // none defined.
            var names = GetParameterNames();

            if (names == null || names.Length == 0)
            {
                host.GetHostWindow().NotifyInformation("Please define one or more parameters on this report.", false);
                return;
            }

            var originalTraits = dashboardStore.GetSectionView(DashboardType).GetTraits(GetDashboardName());

            if (originalTraits == null)
            {
                return;
            }

            // Each parameter becomes a row that starts checked when it is already one of the
            // dashboard's traits.
            var data = names.Select(x => new ParameterItem(x, originalTraits.Contains(x))).ToList();

            // The dialog edits IsTrait on the items of this list, so the choice is read back from
            // the same list afterwards.
            var prompt = host.GetHostWindow().PromptWithDataList(data, "Select Traits", "Checked parameters ", false, false);

            if (prompt == false)
            {
                return;
            }

            // New traits keep the order of the parameter names, not the order of the old traits.
            var traits = data.Where(x => x.IsTrait).Select(x => x.ParameterName).ToArray();

            host.GetProjectContext().HUX.Execute(new EditTraitsCommand(dashboardStore, GetDashboardName(), traits, this));
        }

        public bool IsRefreshing()
        {
            return isRefreshing;
        }

        /// <summary>
        /// A real change raises refreshed and data changed through NotifyDashboardChanged; setting
        /// the same value does nothing.
        /// </summary>
        public void SetRefreshing(bool value)
        {
            if (isRefreshing == value)
            {
                return;
            }

            isRefreshing = value;
            NotifyDashboardChanged();
        }

        /// <summary>
        /// Returns an empty array when neither a run nor an experiment is active, otherwise
        /// whatever the section reports for the shown name.
        /// </summary>
        public string[] GetTraitNames()
        {
            if (host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return new string[0];
            }

            return dashboardStore.GetSectionView(DashboardType).GetTraits(GetDashboardName());
        }

        /// <summary>
        /// Does nothing while no dashboard is shown; otherwise refreshed is raised before data
        /// changed.
        /// </summary>
        public void NotifyDashboardChanged()
        {
            if (GetDashboardName() == null)
            {
                return;
            }

            RaiseRefreshed();
            OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Copies the shown dashboard under a new name; the variable traits holds the name the user
        /// typed.
        /// </summary>
        public void CloneDashboard()
        {
            if (GetSettings().aq() == false || host.ActiveRun == null && host.GetActiveExperiment() == null)
            {
                return;
            }

            if (host.GetHostWindow() == null || GetDashboardName() == null)
            {
                return;
            }

            var traits = host.GetHostWindow().PromptForString(LocalizedStrings.DuplicateDashboardTitle(), LocalizedStrings.DashboardNamePrompt(), GetDashboardName(), ValidateCloneName);

            if (string.IsNullOrWhiteSpace(traits))
            {
                return;
            }

            var original = dashboardStore.GetSectionView(DashboardType).GetDashboard(GetDashboardName());
            // A definition without a layout is not copied.
            if (original.Layout == null)
            {
                return;
            }

            host.GetProjectContext().HUX.Execute(new CopyDashboardCommand(dashboardStore, GetDashboardName(), traits, original, this));
        }

        /// <summary>
        /// Reorders the section's dashboards from text with one name per line, split exactly on
        /// Environment.NewLine, trimmed, with blank lines dropped.
        /// </summary>
        public bool TrySetDataSources(string dRTraits)
        {
            var parsedTraits = dRTraits.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrEmpty(x))
                .ToList();

            var traitNames = GetDataSourceNames();

            // Succeeds only when every existing name appears and the counts match; for names A,B
            // the lines "B","A" pass, while "A","A" fails because B is missing.
            var result = traitNames.All(parsedTraits.Contains) && traitNames.Count() == parsedTraits.Count;

            if (result)
            {
                // The command keeps both the current order and the parsed one so Undo can restore
                // the former.
                host.GetProjectContext().HUX.Execute(new SetDataSourcesCommand(dashboardStore, traitNames.ToList(), parsedTraits, DashboardType));
            }

            return result;
        }

        /// <summary>
        /// Writes the shown dashboard's raw layout stream to a file the user picks.
        /// </summary>
        public void ExportDashboard()
        {
            if (GetDashboardName() == null || GetSettings().aq() == false || host.GetHostWindow() == null)
            {
                return;
            }

            var dashboardStream = dashboardStore.GetSectionView(DashboardType).GetLayoutStream(GetDashboardName());
            if (dashboardStream == null)
            {
                return;
            }

            // The suggested file name keeps only letters, digits, underscores and spaces, so
            // "Sales/Q1" becomes "SalesQ1.xml".
            var name = host.GetHostWindow().GetSaveFileName(FileDialogMode.Option10, new string(GetDashboardName().Where(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == ' ').ToArray()) + ".xml", FileFilterKind.Option0);
            if (name == null)
            {
                return;
            }

            // When CreateWriteStream returns null nothing is written; using accepts a null
            // resource.
            using (var file = host.GetHostWindow().CreateWriteStream(name))
            {
                if (file != null)
                {
                    // Copies from the stream's current position to its end.
                    dashboardStream.CopyTo(file);
                }
            }
        }

        /// <summary>
        /// Reads a whole file into memory and adds it as a new dashboard under a name the user
        /// confirms.
        /// </summary>
        public void ImportDashboard()
        {
            if (GetSettings().aq() == false || host.GetHostWindow() == null)
            {
                return;
            }

            var filePath = host.GetHostWindow().GetOpenFileName(FileDialogMode.Option10, FileFilterKind.Option0);

            if (filePath == null)
            {
                return;
            }

            using (var file = host.GetHostWindow().CreateReadStream(filePath))
            {
                if (file == null)
                {
                    return;
                }

                // The buffer is sized from the file length; the content is read before the name
                // prompt, so cancelling the prompt discards it.
                var content = new byte[file.Length];

                App.OwnerGantt.StreamExtensions.ReadAll(file, content);

                var fileName = Path.GetFileNameWithoutExtension(filePath);
                // The default name is the file name without extension, made unique through
                // ImportNameExists.
                var newName = host.GetHostWindow().PromptForString(LocalizedStrings.ImportDashboardTitle(), LocalizedStrings.DashboardNamePrompt(), NameValidator.MakeUniqueName(fileName, ImportNameExists), ValidateImportName);

                if (string.IsNullOrWhiteSpace(newName))
                {
                    return;
                }

                // Uses the byte[] overload, so Do wraps the raw bytes in a definition with null
                // traits and fields.
                host.GetProjectContext().HUX.Execute(new AddDashboardCommand(dashboardStore, newName, content, this));
            }
        }

        /// <summary>
        /// Same lock-free compare-exchange retry as AddDataChanged, applied to the refreshed
        /// delegate.
        /// </summary>
        public void AddRefreshed(EventHandler handler)
        {
            EventHandler current, previous;
            current = refreshed;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref refreshed, combined, previous);
            } while (current != previous);
        }

        public void RemoveRefreshed(EventHandler handler)
        {
            EventHandler current, previous;
            current = refreshed;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref refreshed, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// No-op when no handler is subscribed.
        /// </summary>
        void RaiseRefreshed()
        {
            if (refreshed != null)
            {
                refreshed.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Model changes and name changes in the store raise only refreshed, not data changed.
        /// </summary>
        void Instance_NewModelLoaded(object s, EventArgs t)
        {
            RaiseRefreshed();
        }

        void Instance_NameChanged(object s, EventArgs t)
        {
            RaiseRefreshed();
        }

        /// <summary>
        /// After a data source rename, rewrites the layout of every dashboard in the section; the
        /// stored definition is replaced directly, not through an undoable command.
        /// </summary>
        void Instance_RenameDataSources(object s, DashboardDataStore.DataSourceRenamedArgs npDataSources)
        {
            var dataSources = dashboardStore.GetSectionView(DashboardType);
            foreach (var dashboardName in dataSources.GetDashboardNames())
            {
                var stream = dataSources.GetLayoutStream(dashboardName);

                if (stream == null)
                {
                    continue;
                }

                // The mapping returns the new name only for names NameComparer.a matches with the
                // old one, and null for every other name.
                var renamed = host.GetHostWindow().RenameDashboardDataSourceReferences(stream, name =>
                {
                    if (NameComparer.a(name, npDataSources.OldName))
                    {
                        return npDataSources.NewName;
                    }

                    return null;
                });

                // A null result leaves that dashboard's stored layout untouched; otherwise its
                // traits and fields are carried over unchanged.
                if (renamed == null)
                {
                    continue;
                }

                var traits = dataSources.GetTraits(dashboardName);
                var dataFields = dataSources.GetDataFields(dashboardName);

                dataSources.SetDashboard(dashboardName, new DashboardDataStore.DashboardDefinition(renamed, traits, dataFields));
            }
        }

        /// <summary>
        /// Same pass as Instance_RenameDataSources, but only field references under DataSourceName
        /// are rewritten.
        /// </summary>
        void Instance_RenameDataFields(object s, DashboardDataStore.FieldRenamedArgs npDataFields)
        {
            var dataSources = dashboardStore.GetSectionView(DashboardType);
            foreach (var dashboardName in dataSources.GetDashboardNames())
            {
                var stream = dataSources.GetLayoutStream(dashboardName);

                if (stream == null)
                {
                    continue;
                }

                // Fields matching the old name map to the new one; any other field maps to null.
                var renamed = host.GetHostWindow().RenameDashboardFieldReferences(stream, npDataFields.DataSourceName, field =>
                {
                    if (NameComparer.a(field, npDataFields.OldName))
                    {
                        return npDataFields.NewName;
                    }

                    return null;
                });

                if (renamed == null)
                {
                    continue;
                }

                var traits = dataSources.GetTraits(dashboardName);
                var dataFields = dataSources.GetDataFields(dashboardName);

                dataSources.SetDashboard(dashboardName, new DashboardDataStore.DashboardDefinition(renamed, traits, dataFields));
            }
        }

        /// <summary>
        /// Same lock-free retry used for the event delegates, applied to parameter providers.
        /// </summary>
        public void AddParameterProvider(Func<string[]> provider)
        {
            Func<string[]> current, previous;
            current = parameterProviders;
            do
            {
                previous = current;
                Func<string[]> combined = (Func<string[]>)Delegate.Combine(previous, provider);
                current = System.Threading.Interlocked.CompareExchange(ref parameterProviders, combined, previous);
            } while (current != previous);
        }

        public void RemoveParameterProvider(Func<string[]> provider)
        {
            Func<string[]> current, previous;
            current = parameterProviders;
            do
            {
                previous = current;
                Func<string[]> combined = (Func<string[]>)Delegate.Remove(previous, provider);
                current = System.Threading.Interlocked.CompareExchange(ref parameterProviders, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Null when no provider is registered.
        /// </summary>
        string[] GetParameterNames()
        {
            return parameterProviders?.Invoke();
        }

        /// <summary>
        /// Returns the shown dashboard's layout stream, or null when no dashboard is shown.
        /// </summary>
        public Stream OpenDashboardStream()
        {
            if (GetDashboardName() == null)
            {
                return null;
            }

            return dashboardStore.GetSectionView(DashboardType).GetLayoutStream(GetDashboardName());
        }

        /// <summary>
        /// Looks up filterKey among the shown dashboard's data fields; null when no dashboard is
        /// shown, it has no fields, or the key is absent.
        /// </summary>
        public Dorvetec.Containers.DashboardChartItem GetChartItem(string filterKey)
        {
            if (GetDashboardName() == null)
            {
                return null;
            }

            var allDataFields = dashboardStore.GetSectionView(DashboardType).GetDataFields(GetDashboardName());

            if (allDataFields != null && allDataFields.Count > 0)
            {
                if (allDataFields.TryGetValue(filterKey, out var dataField))
                {
                    return dataField;
                }
            }

            return null;
        }

        public void ReportError(string details)
        {
            // Uses "[None]" in the message when no dashboard is shown; a null host or host window
            // suppresses the message.
            host?.GetHostWindow()?.NotifyError(string.Format(LocalizedStrings.Error_DashboardFailedToLoad(), GetDashboardName() ?? "[None]", details), false);
        }

        /// <summary>
        /// Keys for which GetDataCore returned null; duplicates are kept here and removed when
        /// summarised.
        /// </summary>
        List<string> missingDataKeys = new List<string>();

        /// <summary>
        /// Passes the subclass value through unchanged, only noting the key when it is null.
        /// </summary>
        public object GetDataValue(string filterKey)
        {
            var obj = GetDataCore(filterKey);
            if (obj == null)
            {
                missingDataKeys.Add(filterKey);
            }
            return obj;
        }

        /// <summary>
        /// The list is cleared only when updateLock.A() is false at entry; the caller receives what
        /// updateLock.b() returns and is expected to dispose it.
        /// </summary>
        public IDisposable BeginDataScope()
        {
            if (!updateLock.A())
            {
                missingDataKeys.Clear();
            }

            return updateLock.b();
        }

        /// <summary>
        /// Event arguments carrying a list to which handlers can add tasks; every call returns the
        /// same list instance.
        /// </summary>
        public class PendingTaskArgs : EventArgs
        {
            private readonly List<Task> pendingTasks = new List<Task>();

            public List<Task> GetPendingTasks()
            {
                return pendingTasks;
            }
        }

        /// <summary>
        /// Empty unless updateLock.A() is false and keys were recorded; keys X, Y, X yield "X, Y"
        /// in first-seen order.
        /// </summary>
        public string GetMissingDataSummary()
        {
            if (!updateLock.A() && missingDataKeys.Count > 0)
            {
                return string.Format(LocalizedStrings.Error_CannotFindDashboardDatasources(), string.Join(", ", missingDataKeys.Distinct()));
            }
            return string.Empty;
        }

        /// <summary>
        /// Selection members return null or false, so this provider never supplies or accepts a
        /// selection.
        /// </summary>
        public IEnumerable<object> SelectedObjects => null;

        public PropertyGridContext SelectionContext => null;

        public string Description => LocalizedStrings.DashboardReportViewDescription();

        public bool OwnsObject(object So)
        {
            return false;
        }

        public bool SelectObject(object So, string D)
        {
            return false;
        }

        /// <summary>
        /// Undoable add; the constructor records the shown name before the add so Undo can show it
        /// again.
        /// </summary>
        private class AddDashboardCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly string name;
            private readonly byte[] content;
            private readonly DashboardReportBase owner;
            private readonly string oldName;
            private readonly DashboardDataStore.DashboardDefinition definition;

            /// <summary>
            /// Chains to the byte[] constructor with null content and then sets definition, which
            /// Do prefers over content.
            /// </summary>
            public AddDashboardCommand(ExperimentRunner t, string name, DashboardDataStore.DashboardDefinition definition, DashboardReportBase owner)
                : this(t, name, (byte[])null, owner)
            {
                this.definition = definition;
            }

            public AddDashboardCommand(ExperimentRunner t, string name, byte[] content, DashboardReportBase owner)
            {
                service = t;
                this.name = name;
                this.content = content;
                this.owner = owner;
                // Read at construction, before Do runs, so it is the dashboard shown before the
                // add.
                oldName = this.owner.GetDashboardName();
            }

            public void Do()
            {
                // Uses the given definition when present, else wraps content with null traits and
                // fields.
                service.GetSectionView(owner.DashboardType).SetDashboard(name, definition ?? new DashboardDataStore.DashboardDefinition(content, null, null));
                owner.SetDashboardName(name);
            }

            public void Undo()
            {
                // RemoveDashboard(name) removes the dashboard added by Do.
                service.GetSectionView(owner.DashboardType).RemoveDashboard(name);
                owner.SetDashboardName(oldName);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddDashboard(), name);
            }
        }

        /// <summary>
        /// Existence test used by MakeUniqueName when suggesting a new dashboard name.
        /// </summary>
        private bool DashboardExists(string dashboardName)
        {
            return dashboardStore.GetSectionView(DashboardType).GetDashboardNames().Contains(dashboardName);
        }

        /// <summary>
        /// Returns null to accept the name, or the duplicate-name message when the section already
        /// has a dashboard with that name.
        /// </summary>
        private string ValidateNewName(string name)
        {
            if (!dashboardStore.GetSectionView(DashboardType).GetDashboardNames().Contains(name))
            {
                return null; //you can rename, no problem
            }

            return LocalizedStrings.DuplicateDashboardNameError();
        }

        /// <summary>
        /// Undoable replacement of one dashboard's definition; Do and Undo swap definition and
        /// previous, so repeated undo and redo alternate between the two.
        /// </summary>
        private class ReplaceDashboardCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly string name;
            private DashboardDataStore.DashboardDefinition definition;
            private DashboardDataStore.DashboardDefinition previous;
            private DashboardReportBase owner;

            public ReplaceDashboardCommand(ExperimentRunner t, string name, DashboardDataStore.DashboardDefinition definition, DashboardReportBase owner)
            {
                service = t;
                this.name = name;
                this.definition = definition;
                this.owner = owner;
            }

            public void Do()
            {
                // SetDashboard(name, definition) returns the definition it replaced. Do keeps it for Undo,
                // and Undo keeps the replaced one so a redo re-applies it.
                previous = service.GetSectionView(owner.DashboardType).SetDashboard(name, definition);
                // Sets the shown name to itself after the store change, on both Do and Undo.
                owner.SetDashboardName(owner.GetDashboardName());
            }

            public void Undo()
            {
                definition = service.GetSectionView(owner.DashboardType).SetDashboard(name, previous);
                owner.SetDashboardName(owner.GetDashboardName());
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.EditDashboard(), name);
            }
        }

        private string ValidateRename(string newName)
        {
            if (!dashboardStore.GetSectionView(DashboardType).GetDashboardNames().Contains(newName))
            {
                return null; //you can rename, no problem
            }

            return LocalizedStrings.DuplicateDashboardNameError();
        }

        private string ValidateCloneName(string newName)
        {
            if (!dashboardStore.GetSectionView(DashboardType).GetDashboardNames().Contains(newName))
            {
                return null;
            }

            return LocalizedStrings.DuplicateDashboardNameError();
        }

        private bool ImportNameExists(string dashboardName)
        {
            return dashboardStore.GetSectionView(DashboardType).GetDashboardNames().Contains(dashboardName);
        }

        private string ValidateImportName(string newName)
        {
            if (!dashboardStore.GetSectionView(DashboardType).GetDashboardNames().Contains(newName))
            {
                return null;
            }

            return LocalizedStrings.DuplicateDashboardNameError();
        }

        /// <summary>
        /// Undoable removal; Do keeps the removed definition and clears the shown name, and Undo
        /// stores it back under the same name and shows it.
        /// </summary>
        private class RemoveDashboardCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly string name;
            private DashboardDataStore.DashboardDefinition previous;
            private readonly DashboardReportBase owner;

            public RemoveDashboardCommand(ExperimentRunner t, string name, DashboardReportBase owner)
            {
                service = t;
                this.name = name;
                this.owner = owner;
            }

            public void Do()
            {
                // The definition that RemoveDashboard returns is what Undo puts back.
                previous = service.GetSectionView(owner.DashboardType).RemoveDashboard(name);
                owner.SetDashboardName(null);
            }

            public void Undo()
            {
                service.GetSectionView(owner.DashboardType).SetDashboard(name, previous);
                owner.SetDashboardName(name);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveDashboard(), name);
            }
        }

        /// <summary>
        /// Undoable rename that moves the definition from one name to the other; Undo performs the
        /// reverse move.
        /// </summary>
        private class RenameDashboardCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly string current;
            private readonly string @new;
            private readonly DashboardReportBase owner;

            public RenameDashboardCommand(ExperimentRunner t, string current, string @new, DashboardReportBase owner)
            {
                service = t;
                this.current = current;
                this.@new = @new;
                this.owner = owner;
            }

            public void Do()
            {
                // RemoveDashboard runs first and its returned definition is stored under the new
                // name.
                service.GetSectionView(owner.DashboardType).SetDashboard(@new, service.GetSectionView(owner.DashboardType).RemoveDashboard(current));
                owner.SetDashboardName(@new);
            }

            public void Undo()
            {
                service.GetSectionView(owner.DashboardType).SetDashboard(current, service.GetSectionView(owner.DashboardType).RemoveDashboard(@new));
                owner.SetDashboardName(current);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RenameDashboard(), current, @new);
            }
        }

        /// <summary>
        /// Undoable trait edit; Do and Undo both re-show the dashboard and raise refreshed and data
        /// changed.
        /// </summary>
        private class EditTraitsCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly string name;
            private readonly string[] updated;
            private readonly string[] original;
            private readonly DashboardReportBase owner;

            public EditTraitsCommand(ExperimentRunner t, string name, string[] updated, DashboardReportBase owner)
            {
                service = t;
                this.name = name;
                this.updated = updated;
                this.owner = owner;
                // Captured in the constructor, before Do changes the traits.
                original = service.GetSectionView(this.owner.DashboardType).GetTraits(this.name);
            }

            public void Do()
            {
                service.GetSectionView(owner.DashboardType).SetTraits(name, updated);
                owner.SetDashboardName(owner.GetDashboardName());
                owner.NotifyDashboardChanged();
            }

            public void Undo()
            {
                service.GetSectionView(owner.DashboardType).SetTraits(name, original);
                owner.SetDashboardName(owner.GetDashboardName());
                owner.NotifyDashboardChanged();
            }

            public override string ToString()
            {
                return string.Format("Edit Traits for Dashboard {0}", name);
            }
        }

        /// <summary>
        /// Row type for the trait dialog; the Display attributes supply column names and
        /// descriptions.
        /// </summary>
        private class ParameterItem
        {
            private string parameterName;
            private bool isTrait;

            public ParameterItem(string name, bool value)
            {
                ParameterName = name;
                IsTrait = value;
            }

            [Display(Name = "Parameter Name")]
            public string ParameterName
            {
                get
                {
                    return parameterName;
                }
                private set
                {
                    parameterName = value;
                }
            }

            /// <summary>
            /// Public setter so the dialog can toggle it; EditTraits reads this flag after the
            /// dialog closes.
            /// </summary>
            [Display(Name = "Is Trait", Description = "Selected parameters will be set from traits in the portal.")]
            public bool IsTrait
            {
                get
                {
                    return isTrait;
                }
                set
                {
                    isTrait = value;
                }
            }
        }

        /// <summary>
        /// Undoable copy: Do stores the source definition under the new name and shows it; Undo
        /// removes the copy and shows the source name again.
        /// </summary>
        private class CopyDashboardCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly string name;
            private readonly string draft;
            private readonly DashboardDataStore.DashboardDefinition original;
            private readonly DashboardReportBase owner;

            public CopyDashboardCommand(ExperimentRunner t, string name, string draft, DashboardDataStore.DashboardDefinition original, DashboardReportBase owner)
            {
                service = t;
                this.name = name;
                this.draft = draft;
                this.original = original;
                this.owner = owner;
            }

            public void Do()
            {
                service.GetSectionView(owner.DashboardType).SetDashboard(draft, original);
                owner.SetDashboardName(draft);
            }

            public void Undo()
            {
                service.GetSectionView(owner.DashboardType).RemoveDashboard(draft);
                owner.SetDashboardName(name);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.DuplicateDashboardReport(), name, draft);
            }
        }

        /// <summary>
        /// Undoable reorder; traits holds the order before the change and parsed the order to
        /// apply.
        /// </summary>
        private class SetDataSourcesCommand : IUndoableAction
        {
            private readonly ExperimentRunner service;
            private readonly List<string> traits;
            private readonly List<string> parsed;
            private readonly ExperimentRunner.SectionKind type;

            public SetDataSourcesCommand(ExperimentRunner t, List<string> current, List<string> updated, ExperimentRunner.SectionKind type)
            {
                service = t;
                traits = current;
                parsed = updated;
                this.type = type;
            }
            public void Do()
            {
                service.GetSectionView(type).SetDashboardOrder( parsed);
            }

            public void Undo()
            {
                service.GetSectionView(type).SetDashboardOrder( traits);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.ArrangeDashboardReportsList());
            }
        }
    }
}
