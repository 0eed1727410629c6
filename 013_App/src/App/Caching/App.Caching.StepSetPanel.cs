/*
 * Builds and maintains the step groups that a step palette shows, and carries out step and process
 * edits on a SelectionManager through undoable command objects run on the project context's HUX.
 * GetGroups fills four groups once. The constructor's ListChanged subscription keeps the Scripted
 * group in step with the scripted-step list, and the common-step methods edit the Common Steps
 * group in place and persist it to AppSettingsStorage.CommonSteps. The step-set collection and the
 * last-refresh time are static, so every panel shares them. Call Dispose to drop the subscription,
 * and call BindView before anything that uses the view-state store.
 */
using Dorvetec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.ComponentModel;

namespace App.Caching
{
    /// <summary>
    /// The constructor attaches an instance handler to the scripted-step list, so that list holds a
    /// reference to the panel until Dispose removes the handler. Until then, every list change
    /// keeps rebuilding this panel's Scripted group.
    /// </summary>
    class StepSetPanel : global::App.ListViews.ISelectionProvider, global::App.ListViews.IViewPersistable, IDisposable
    {
        /// <summary>
        /// A named category of steps. GetGroups creates the instances, and the common-step methods
        /// and the scripted-list handler change their Steps lists in place, so callers holding the
        /// group list see those edits without calling GetGroups again.
        /// </summary>
        public class StepGroup
        {
            public string Name;

            public List<global::App.Tables.Step2> Steps = new List<global::App.Tables.Step2>();
        }

        /// <summary>
        /// The selection every operation works through. Its Model supplies the scripted-step list,
        /// the facility model the commands edit, and the suspended and connector checks.
        /// </summary>
        public readonly global::Displays.SelectionManager Document;

        /// <summary>
        /// The panel's selection, under the name the watch commands use: its process is the one
        /// holding the selected steps.
        /// </summary>
        public global::Displays.SelectionManager ActiveItem => Document;

        /// <summary>
        /// Supplies services, settings storage, logging, run state and the project context whose
        /// HUX executes or records every command here. GetGroups checks it for null before loading
        /// user-defined steps; GetAvailableSteps and the command methods call it directly.
        /// </summary>
        public readonly global::Commands.ProjectController Host;

        /// <summary>
        /// Null until BindView. WriteToXml and RestorePendingViewState test for that; SelectObject
        /// calls it without a test.
        /// </summary>
        private global::App.ResourceLogs.IViewStateStore viewStateStore;

        /// <summary>
        /// Static, so one collection set through SetStepSets is seen by every panel. It is read
        /// only while a panel first builds its groups, so a later change does not reach groups
        /// already built.
        /// </summary>
        private static global::App.ModelHelper.IStepDefinitionCollection stepSets;

        /// <summary>
        /// Null until the first GetGroups call, then fixed in the order Common Steps, all steps,
        /// User Defined, Scripted. Code reaches the last three by position 1, 2 and 3 and Common
        /// Steps by name, so both that order and those names must stay as they are.
        /// </summary>
        private List<StepGroup> groups;

        /// <summary>
        /// Called with the group name "Scripted" after that group is rebuilt. Handlers are added
        /// and removed by the compare-and-swap loops below.
        /// </summary>
        private Action<string> groupChanged;

        /// <summary>
        /// Static time of the last common-step save, shared across all panels and read through
        /// GetLastRefresh.
        /// </summary>
        private static DateTime lastRefresh;

        private Action refreshed;

        /// <summary>
        /// A view state read from XML that has not been applied to a store yet. WriteToXml writes
        /// it back unchanged while it waits, so saving before BindView does not lose it.
        /// </summary>
        private global::App.ViewStates.ViewState pendingViewState;

        public StepSetPanel(global::Commands.ProjectController host, global::Displays.SelectionManager document)
        {
            this.Host = host;
            this.Document = document;
            // Subscribes at construction; Dispose removes the same method group, so the two must
            // stay paired.
            this.Document.Model.Eu().ListChanged += this.OnScriptedStepsChanged;
        }

        public void Dispose()
        {
            this.Document.Model.Eu().ListChanged -= this.OnScriptedStepsChanged;
        }

        /// <summary>
        /// ReadFromXml and BindView can come in either order: whichever runs second finds both the
        /// store and the pending state and applies it.
        /// </summary>
        public void BindView(global::App.ResourceLogs.IViewStateStore store)
        {
            this.viewStateStore = store;
            this.RestorePendingViewState();
        }

        public static global::App.ModelHelper.IStepDefinitionCollection GetStepSets()
        {
            return stepSets;
        }

        /// <summary>
        /// Only affects panels whose groups have not been built yet, and every panel shares the
        /// value.
        /// </summary>
        public static void SetStepSets(global::App.ModelHelper.IStepDefinitionCollection value)
        {
            stepSets = value;
        }

        /// <summary>
        /// Builds the groups on the first call only and returns the same list afterwards. Example:
        /// with three step sets where one definition throws, User Defined ends with two name-sorted
        /// steps, and the failure is logged with the step set's name.
        /// </summary>
        public IList<StepGroup> GetGroups()
        {
            if (this.groups == null)
            {
                this.groups = new List<StepGroup>();
                this.groups.Add(new StepGroup
                {
                    Name = "Common Steps"
                });
                this.groups.Add(new StepGroup
                {
                    Name = global::App.Support2.LocalizedStrings.StepCategoryAllSteps
                });
                this.groups.Add(new StepGroup
                {
                    Name = "User Defined"
                });
                this.groups.Add(new StepGroup
                {
                    Name = "Scripted"
                });
                // These positions match the Add order above; OnScriptedStepsChanged uses index 3
                // the same way.
                var scriptedIndex = 3;
                var userDefinedIndex = 2;
                var allStepsIndex = 1;
                foreach (var step in this.GetAvailableSteps())
                {
                    this.groups[allStepsIndex].Steps.Add(step);
                }
                // With no collection set or no host, the User Defined group stays empty and
                // nothing is logged.
                if (stepSets != null && this.Host != null)
                {
                    for (var i = 0; i < stepSets.Count; i++)
                    {
                        // A definition that fails to build is logged and skipped, so one bad step
                        // set does not stop the rest from loading.
                        try
                        {
                            var userStep = new global::App.Tokens.StepDefinition(stepSets[i], Host.GetServices()).Factory;
                            groups[userDefinedIndex].Steps.Add(userStep);
                        }
                        catch (Exception ex)
                        {
                            Host.WriteLog("Problem loading " + stepSets[i].Name + " step for StepSets...");
                            Host.LogException(ex);
                        }
                    }
                    // Sorted with string.CompareTo on Name, which compares by the current culture;
                    // the same comparison orders the Scripted and all-steps groups.
                    groups[userDefinedIndex].Steps.Sort((global::App.Tables.Step2 first, global::App.Tables.Step2 second) => first.Name.CompareTo(second.Name));
                }
                // The foreach casts each element to ScriptedStep, so an element of any other type
                // throws InvalidCastException here and in the list-change handler.
                foreach (global::App.Inventory.ScriptedStep scriptedStep in this.Document.Model.Eu())
                {
                    groups[scriptedIndex].Steps.Add(scriptedStep);
                }
                groups[scriptedIndex].Steps.Sort((global::App.Tables.Step2 first, global::App.Tables.Step2 second) => first.Name.CompareTo(second.Name));
                groups[allStepsIndex].Steps.Sort((global::App.Tables.Step2 first, global::App.Tables.Step2 second) => first.Name.CompareTo(second.Name));
                // Filled last through GetCommonSteps, which loads the available steps again with
                // LoadSteps instead of reading the all-steps group built above.
                this.FindGroup("Common Steps").Steps.AddRange(GetCommonSteps());
            }
            return this.groups;
        }

        /// <summary>
        /// Lock-free add. It reads the field, combines the handler into it, and stores the result
        /// only if no other thread changed the field meanwhile; otherwise it retries with the newer
        /// value. Adding the same handler twice makes it run twice.
        /// </summary>
        public void AddGroupChangedHandler(Action<string> handler)
        {
            var action = this.groupChanged;
            Action<string> action2;
            do
            {
                action2 = action;
                var value = (Action<string>)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref this.groupChanged, value, action2);
            } while (action != action2);
        }

        /// <summary>
        /// Same retry loop with Delegate.Remove, which drops the last occurrence of the handler.
        /// Removing a handler that is not present leaves the field unchanged.
        /// </summary>
        public void RemoveGroupChangedHandler(Action<string> handler)
        {
            var action = this.groupChanged;
            Action<string> action2;
            do
            {
                action2 = action;
                var value = (Action<string>)Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange(ref this.groupChanged, value, action2);
            } while (action != action2);
        }

        /// <summary>
        /// Only additions, deletions and item changes trigger a rebuild; ListChangedType.Reset,
        /// ItemMoved and property-descriptor changes are ignored. Before GetGroups has run there is
        /// nothing to update. The Scripted group is cleared and refilled rather than patched, so it
        /// is name-sorted after every rebuild.
        /// </summary>
        private void OnScriptedStepsChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted || e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (groups != null)
                {
                    var scriptedIndex = 3;
                    groups[scriptedIndex].Steps.Clear();
                    foreach (global::App.Inventory.ScriptedStep scriptedStep in this.Document.Model.Eu())
                    {
                        groups[scriptedIndex].Steps.Add(scriptedStep);
                    }
                    groups[scriptedIndex].Steps.Sort((global::App.Tables.Step2 first, global::App.Tables.Step2 second) => first.Name.CompareTo(second.Name));
                    // The delegate is copied to a local first, so a handler removed on another
                    // thread between the null test and the call cannot leave the call with null.
                    var action = this.groupChanged;
                    if (action != null)
                    {
                        action("Scripted");
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no group name matches. It requires GetGroups to have run, because
        /// groups is dereferenced directly; every common-step method below relies on that.
        /// </summary>
        private StepGroup FindGroup(string name)
        {
            var groupName = name;
            return groups.Find(group => global::Csv.NameComparer.a(group.Name, groupName));
        }

        /// <summary>
        /// Null steps and steps already in the group are ignored. A new step goes to the end, and
        /// the whole group is saved immediately.
        /// </summary>
        public void AddCommonStep(global::App.Tables.Step2 step)
        {
            if (step == null || this.IsCommonStep(step))
            {
                return;
            }
            var group = this.FindGroup("Common Steps");
            group.Steps.Add(step);
            this.SaveCommonSteps(group);
        }

        /// <summary>
        /// Saves only when the step was really in the group, so removing a step that is absent
        /// leaves the stored setting and the refresh time unchanged.
        /// </summary>
        public void RemoveCommonStep(global::App.Tables.Step2 step)
        {
            if (step == null)
            {
                return;
            }
            var group = this.FindGroup("Common Steps");
            if (group.Steps.Remove(step))
            {
                this.SaveCommonSteps(group);
            }
        }

        /// <summary>
        /// index is a drop position counted in the list before the step is taken out. Removing the
        /// step first shifts later items left, so a target after the current position drops by one.
        /// Example: [A,B,C,D] with A moved to 3: 0 &lt; 3 makes index 2, removal leaves [B,C,D],
        /// and the insert gives [B,C,A,D]. Valid targets are 0 through the group's count; anything
        /// outside that makes Insert throw after the step has already been removed.
        /// </summary>
        public void MoveCommonStep(global::App.Tables.Step2 step, int index)
        {
            if (step == null || !this.IsCommonStep(step))
            {
                return;
            }
            var group = this.FindGroup("Common Steps");
            var currentIndex = group.Steps.IndexOf(step);
            if (currentIndex >= 0 && currentIndex < index)
            {
                index--;
            }
            group.Steps.Remove(step);
            group.Steps.Insert(index, step);
            this.SaveCommonSteps(group);
        }

        /// <summary>
        /// Saving null before reloading makes GetCommonSteps take its default branch, so the group
        /// is refilled with the steps whose category is Common Steps rather than with the old
        /// stored choice.
        /// </summary>
        public void ResetCommonSteps()
        {
            var group = this.FindGroup("Common Steps");
            group.Steps.Clear();
            this.SaveCommonSteps(null);
            group.Steps.AddRange(this.GetCommonSteps());
        }

        /// <summary>
        /// Membership uses List.Contains, so it depends on the step's Equals.
        /// </summary>
        public bool IsCommonStep(global::App.Tables.Step2 step)
        {
            return this.FindGroup("Common Steps").Steps.Contains(step);
        }

        /// <summary>
        /// Loads the full step list from the host services on every call. Unless the setting asks
        /// for deprecated steps, it drops each step whose runtime type FactoryBuilder.IsObsolete
        /// reports.
        /// </summary>
        private List<global::App.Tables.Step2> GetAvailableSteps()
        {
            var list = new List<global::App.Tables.Step2>();
            if (Host.GetHostWindow().AppSettingsStorage.DisplayDeprecatedSteps)
            {
                list = global::App.Tables.Step2.LoadSteps(this.Host.GetServices());
            }
            else
            {
                list = (from step in global::App.Tables.Step2.LoadSteps(this.Host.GetServices())
                        where !global::Resources.FactoryBuilder.IsObsolete(step.GetType())
                        select step).ToList();
            }
            return list;
        }

        /// <summary>
        /// Reads the stored choice back in order. Each entry is matched by name against the
        /// available steps first; if that fails, FindStepDefinition is tried, and an entry neither
        /// lookup finds is dropped without notice. Entries written by SaveCommonSteps can be GUID
        /// strings for user-defined steps, and they go through the same two lookups.
        /// </summary>
        public global::App.Tables.Step2[] GetCommonSteps()
        {
            var result = new List<global::App.Tables.Step2>();
            var array = this.Host.GetHostWindow().AppSettingsStorage.CommonSteps;
            var list = this.GetAvailableSteps();
            // Only null selects the defaults. An empty array is a stored choice of no common steps
            // and yields an empty result.
            if (array == null)
            {
                foreach (var step in list)
                {
                    if (global::Csv.NameComparer.A(global::App.Tables.Step2.GetStepCategory(step), "Common Steps"))
                    {
                        result.Add(step);
                    }
                }
                return result.ToArray();
            }
            var names = array;
            for (var i = 0; i < names.Length; i++)
            {
                var stepName = names[i];
                var found = list.Find(step => global::Csv.NameComparer.A(step.Name, stepName));
                if (found == null)
                {
                    found = global::App.Tables.Step2.FindStepDefinition(stepName, this.Host.GetServices(), null);
                }
                if (found != null)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Null clears the stored choice so the defaults apply again. Otherwise the steps are
        /// written in group order: a StepDefinition as the string form of its definition GUID, any
        /// other step as its Name, which are the strings GetCommonSteps matches on. Both branches
        /// end by stamping the shared refresh time.
        /// </summary>
        private void SaveCommonSteps(StepGroup group)
        {
            if (group == null)
            {
                this.Host.GetHostWindow().AppSettingsStorage.CommonSteps = null;
            }
            else
            {
                var list = new List<string>();
                foreach (var step in group.Steps)
                {
                    if (step is global::App.Tokens.StepDefinition stepDefinition)
                    {
                        list.Add(stepDefinition.GetDefinitionGuid().ToString());
                    }
                    else
                    {
                        list.Add(step.Name);
                    }
                }
                this.Host.GetHostWindow().AppSettingsStorage.CommonSteps = list.ToArray();
            }
            this.MarkRefreshed();
        }

        /// <summary>
        /// Only updates the shared static time stamp; it does not call the refreshed handlers.
        /// </summary>
        public void MarkRefreshed()
        {
            SetLastRefresh(DateTime.Now);
        }

        public static DateTime GetLastRefresh()
        {
            return lastRefresh;
        }

        private static void SetLastRefresh(DateTime value)
        {
            lastRefresh = value;
        }

        /// <summary>
        /// Returns a new list, so later selection changes do not alter what a caller is
        /// enumerating.
        /// </summary>
        public IEnumerable<object> SelectedObjects
        {
            get
            {
                return new List<object>(this.Document.GetSelectedObjects());
            }
        }

        public global::App.Model.PropertyGridContext SelectionContext
        {
            get
            {
                return this.Document.Model;
            }
        }

        public string Description
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A step resolves to its Process; any other object must itself be a ProcessElement. The
        /// object belongs to this panel only if Document has an entry for that process, so a step
        /// whose Process is null, or an object of another type, is never owned.
        /// </summary>
        public bool OwnsObject(object item)
        {
            var step = item as global::App.Tables.StepBase;
            var process = step != null ? step.Process : (item as global::App.Facility.ProcessElement);
            return process != null && this.Document.FindEntry(process) != null;
        }

        /// <summary>
        /// Resolves the process the same way as OwnsObject and clears the store's filter for that
        /// process name before selecting. step is null when a process itself was passed. The
        /// process must have an entry in Document and a store must be bound, because grid and
        /// viewStateStore are used without checks.
        /// </summary>
        public bool SelectObject(object item, string context)
        {
            var step = item as global::App.Tables.StepBase;
            var process = step != null ? step.Process : (item as global::App.Facility.ProcessElement);
            if (process != null)
            {
                var grid = this.Document.FindEntry(process);
                this.viewStateStore.ClearFilter(process.Name);
                this.Document.SelectItem(process, step, Dorvetec.Containers.StepExitType.None, grid.IsBusy(), true, false, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes false in the append position for the first step and true for every step after it,
        /// so only the first call is treated differently. An empty sequence selects nothing.
        /// RestoreSelectionCommand.Undo calls this to reselect the steps.
        /// </summary>
        public void AddObjects(IEnumerable<global::App.Tables.StepBase> steps, global::App.Facility.ProcessElement process)
        {
            var grid = this.Document.FindEntry(process);
            var append = false;
            foreach (var step in steps)
            {
                this.Document.SelectItem(process, step, Dorvetec.Containers.StepExitType.None, grid.IsBusy(), false, append, false);
                append = true;
            }
        }

        public bool IsDocumentDirty()
        {
            return this.Document.CanCopySelection();
        }

        public bool IsDocumentLocked()
        {
            return this.Document.CanEditSelection();
        }

        /// <summary>
        /// Acts only if TryCopyToClipboard succeeds, then removes according to the shape of the
        /// selection in this priority: one step, several steps, one process, several processes.
        /// Each branch clears the selection and ends the method, so at most one branch runs, and a
        /// successful copy with none of these shapes leaves the selection as it was. Several steps
        /// go through ImportSteps; several processes are removed one command at a time inside a
        /// single HUX scope.
        /// </summary>
        public void RemoveSelectedItems(global::App.Memory.ISessionProvider session)
        {
            if (this.Document.TryCopyToClipboard(session))
            {
                if (this.Document.GetSingleSelectedStep() != null)
                {
                    this.Host.GetProjectContext().HUX.Execute(new AttachObjectCommand(this.Document.GetSingleSelectedStep().Process, this.Document.GetSingleSelectedStep()));
                    this.Document.ClearSelection();
                    return;
                }
                if (this.Document.HasMultipleSelectedSteps())
                {
                    this.ImportSteps();
                    this.Document.ClearSelection();
                    return;
                }
                if (this.Document.GetSingleSelectedProcess() != null)
                {
                    this.Host.GetProjectContext().HUX.Execute(new RemoveStepCommand(this.Document.GetSingleSelectedProcess().Parent, this.Document.GetSingleSelectedProcess()));
                    this.Document.ClearSelection();
                    return;
                }
                if (Document.GetSelectedProcesses().Any())
                {
                    using (this.Host.GetProjectContext().HUX.CreateScope(null, null))
                    {
                        foreach (var process in this.Document.GetSelectedProcesses())
                        {
                            this.Host.GetProjectContext().HUX.Execute(new RemoveStepCommand(process.Parent, process));
                        }
                    }
                    this.Document.ClearSelection();
                }
            }
        }

        /// <summary>
        /// Only copies the selection; whether the copy succeeded is ignored.
        /// </summary>
        public void SelectItems(global::App.Memory.ISessionProvider session)
        {
            this.Document.TryCopyToClipboard(session);
        }

        /// <summary>
        /// Records an AddStepCommand for whatever the paste returned: a single ProcessElement, or
        /// each element of a List of them inside one scope. Any other result, including null,
        /// records nothing.
        /// </summary>
        public void OpenItem(global::App.Memory.ISessionProvider session)
        {
            var pasted = Document.PasteFromClipboard(session);
            if (pasted is global::App.Facility.ProcessElement)
            {
                this.Host.GetProjectContext().HUX.Record(new AddStepCommand(this.Document.Model, pasted as global::App.Facility.ProcessElement), null, null);
                return;
            }
            if (pasted is List<global::App.Facility.ProcessElement>)
            {
                using (this.Host.GetProjectContext().HUX.CreateScope(null, null))
                {
                    foreach (var process in (pasted as List<global::App.Facility.ProcessElement>))
                    {
                        this.Host.GetProjectContext().HUX.Record(new AddStepCommand(this.Document.Model, process), null, null);
                    }
                }
            }
        }

        /// <summary>
        /// The model adds the process directly, and an AddStepCommand is then recorded for it; that
        /// command's Undo takes the process out again.
        /// </summary>
        public void AddNewStep()
        {
            var process = this.Document.Model.AddProcess();
            this.Host.GetProjectContext().HUX.Record(new AddStepCommand(this.Document.Model, process), null, null);
        }

        /// <summary>
        /// A single selected process is removed only if it was not auto-created and its connector
        /// is active. Otherwise a multi-selection is removed only when every process passes both
        /// tests, so one failing process blocks the whole batch. Both paths pass Document.Model as
        /// the model.
        /// </summary>
        public void RemoveSelectedSteps()
        {
            if (this.Document.GetSingleSelectedProcess() != null && !this.Document.GetSingleSelectedProcess().AutoCreated && this.Document.Model.IsConnectorActive(this.Document.GetSingleSelectedProcess()))
            {
                this.Host.GetProjectContext().HUX.Execute(new RemoveStepCommand(this.Document.Model, this.Document.GetSingleSelectedProcess()));
                return;
            }
            if (this.Document.GetSelectedProcesses().Any() && this.Document.GetSelectedProcesses().All(process => !process.AutoCreated) && this.Document.GetSelectedProcesses().All(new Func<global::App.Facility.ProcessElement, bool>(this.IsProcessActive)))
            {
                using (this.Host.GetProjectContext().HUX.CreateScope(null, null))
                {
                    foreach (var process in this.Document.GetSelectedProcesses())
                    {
                        this.Host.GetProjectContext().HUX.Execute(new RemoveStepCommand(this.Document.Model, process));
                    }
                }
            }
        }

        /// <summary>
        /// Same single-then-many shape as RemoveSelectedSteps, but the per-process test is
        /// IsProcessEditable: both flags returned by IsInHierarchyOf must be false. With no process
        /// selected, it returns false.
        /// </summary>
        public bool CanEditSelection()
        {
            if (this.Document.GetSingleSelectedProcess() != null && !this.Document.GetSingleSelectedProcess().AutoCreated)
            {
                var flags = this.Document.GetSingleSelectedProcess().IsInHierarchyOf(this.Document.Model);
                return !flags.gvc && !flags.gvD;
            }
            return this.Document.GetSelectedProcesses().Any() && this.Document.GetSelectedProcesses().All((global::App.Facility.ProcessElement process) => !process.AutoCreated) && this.Document.GetSelectedProcesses().All(new Func<global::App.Facility.ProcessElement, bool>(this.IsProcessEditable));
        }

        /// <summary>
        /// Reordering is allowed only while the model reports suspended, no active run is busy, and
        /// exactly one process is selected. Processes of the selected one's category are ordered by
        /// RepeatCount, the same key CompareSteps uses while suspended, and the first one in that
        /// order cannot move up.
        /// </summary>
        internal bool CanMoveUp()
        {
            if (!this.Document.Model.GetSuspended() || Host.IsActiveRunBusy())
            {
                return false;
            }
            var selected = this.Document.GetSingleSelectedProcess();
            if (selected == null)
            {
                return false;
            }
            var list = this.Document.GetProcessesInCategory(selected.ProcessCategory).OrderBy(process => process.RepeatCount()).ToList();
            return selected != list.First();
        }

        /// <summary>
        /// Rebuilds the same ordered array and executes a ReorderObjectsCommand from the current
        /// position to the one before it. Example: RepeatCounts 1, 2 and 5 with the selection at 5
        /// give index 2, so the move is from 2 to 1.
        /// </summary>
        internal void MoveUp()
        {
            if (!this.CanMoveUp())
            {
                return;
            }
            var selected = this.Document.GetSingleSelectedProcess();
            var array = Document.GetProcessesInCategory(selected.ProcessCategory).OrderBy(process => process.RepeatCount()).ToArray();
            var index = Array.IndexOf(array, selected);
            Host.GetProjectContext().HUX.Execute(new global::App.EditHelpers.ReorderObjectsCommand(this, array, index, index - 1));
        }

        /// <summary>
        /// Mirror of CanMoveUp; the last process in RepeatCount order cannot move down.
        /// </summary>
        internal bool CanMoveDown()
        {
            if (!Document.Model.GetSuspended() || Host.IsActiveRunBusy())
            {
                return false;
            }
            var selected = Document.GetSingleSelectedProcess();
            if (selected == null)
            {
                return false;
            }
            var list = Document.GetProcessesInCategory(selected.ProcessCategory).OrderBy(process => process.RepeatCount()).ToList();
            return selected != list.Last();
        }

        /// <summary>
        /// Mirror of MoveUp with target index + 1. Example: RepeatCounts 1, 2 and 5 with the
        /// selection at 1 move it from 0 to 1.
        /// </summary>
        internal void MoveDown()
        {
            if (!this.CanMoveDown())
            {
                return;
            }
            var selected = this.Document.GetSingleSelectedProcess();
            var array = Document.GetProcessesInCategory(selected.ProcessCategory).OrderBy(process => process.RepeatCount()).ToArray();
            var index = Array.IndexOf(array, selected);
            Host.GetProjectContext().HUX.Execute(new global::App.EditHelpers.ReorderObjectsCommand(this, array, index, index + 1));
        }

        /// <summary>
        /// Same compare-and-swap loop as AddGroupChangedHandler, for the refreshed handlers.
        /// </summary>
        public void AddRefreshedHandler(Action handler)
        {
            var action = this.refreshed;
            Action action2;
            do
            {
                action2 = action;
                var value = (Action)Delegate.Combine(action2, handler);
                action = Interlocked.CompareExchange(ref this.refreshed, value, action2);
            } while (action != action2);
        }

        /// <summary>
        /// Same retry loop with Delegate.Remove; removing an absent handler changes nothing.
        /// </summary>
        public void RemoveRefreshedHandler(Action handler)
        {
            var action = this.refreshed;
            Action action2;
            do
            {
                action2 = action;
                var value = (Action)Delegate.Remove(action2, handler);
                action = Interlocked.CompareExchange(ref this.refreshed, value, action2);
            } while (action != action2);
        }

        /// <summary>
        /// Runs the refreshed handlers synchronously on the caller's thread; with none added it
        /// does nothing.
        /// </summary>
        internal void RaiseRefreshed()
        {
            if (refreshed != null)
            {
                refreshed();
            }
        }

        /// <summary>
        /// OverrideProcess on the model produces the process that is recorded. The
        /// LinkStepCommand's Undo reverts it, and its Do applies the saved undo state again.
        /// Without a single selected process nothing happens.
        /// </summary>
        public void LinkSelectedStep()
        {
            if (this.Document.GetSingleSelectedProcess() != null)
            {
                var process = this.Document.Model.OverrideProcess(this.Document.GetSingleSelectedProcess());
                this.Host.GetProjectContext().HUX.Record(new LinkStepCommand(this.Document.Model, process), null, null);
            }
        }

        /// <summary>
        /// Executed rather than recorded: the command's Do reverts the selected process and keeps
        /// the state that its Undo hands back to UndoProcessRevert.
        /// </summary>
        public void UnlinkSelectedStep()
        {
            if (this.Document.GetSingleSelectedProcess() != null)
            {
                this.Host.GetProjectContext().HUX.Execute(new UnlinkStepCommand(this.Document.Model, this.Document.GetSingleSelectedProcess()));
            }
        }

        /// <summary>
        /// Records an AddStepCommand only when SelectProcessItem returns a process; a null result
        /// records nothing.
        /// </summary>
        public void SelectStep(global::Presentation.IProcessInfo info, bool select)
        {
            var process = this.Document.SelectProcessItem(info, select);
            if (process != null)
            {
                this.Host.GetProjectContext().HUX.Record(new AddStepCommand(this.Document.Model, process), null, null);
            }
        }

        /// <summary>
        /// True only for a single selected step whose entry is not busy. When no entry is found for
        /// the selection, the busy test is skipped and the single-step test alone decides.
        /// </summary>
        public bool IsScriptEditable()
        {
            bool result = (this.Document.GetSingleSelectedStep() != null);
            var grid = this.Document.FindEntryForSelection();
            if (grid != null && grid.IsBusy())
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Does nothing when there is no entry or the entry is busy. Otherwise, when Selected()
        /// returns a step, it executes an AttachObjectCommand whose Do removes that step from the
        /// process Owner() returns.
        /// </summary>
        public void AttachSelected()
        {
            var grid = this.Document.FindEntryForSelection();
            if (grid != null && !grid.IsBusy())
            {
                var selection = grid.i();
                if (selection.Selected() != null)
                {
                    Host.GetProjectContext().HUX.Execute(new AttachObjectCommand(selection.Owner(), selection.Selected()));
                }
            }
        }

        /// <summary>
        /// Requires several selected steps and an entry for the selection that is not busy.
        /// ImportSteps checks this again itself, so callers may skip it.
        /// </summary>
        public bool CanPasteSteps()
        {
            if (!this.Document.HasMultipleSelectedSteps())
            {
                return false;
            }
            var grid = this.Document.FindEntryForSelection();
            if (grid == null)
            {
                return false;
            }
            if (grid.IsBusy())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs under one HUX scope labelled with the container's name. RestoreSelectionCommand is
        /// executed first, so it captures the selected steps before any removal; its Do does
        /// nothing and its Undo reselects them. Each step the traversal visits that IsRoutable
        /// accepts is then removed from the container by its own AttachObjectCommand.
        /// </summary>
        public void ImportSteps()
        {
            if (!this.CanPasteSteps())
            {
                return;
            }
            var grid = this.Document.FindEntryForSelection();
            using (this.Host.GetProjectContext().HUX.CreateScope(null, string.Format(global::App.Support2.LocalizedStrings.RemoveSteps(), grid.Container().Name)))
            {
                this.Host.GetProjectContext().HUX.Execute(new RestoreSelectionCommand(this, grid.Container(), this.Document.GetSelectedSteps()));
                grid.Traverse(global::App.Model2.ConnectorGrid.VisitOrder.Before, (step) =>
                {
                    if (grid.IsRoutable(step))
                    {
                        this.Host.GetProjectContext().HUX.Execute(new AttachObjectCommand(grid.Container(), step));
                    }
                });
            }
        }

        /// <summary>
        /// A state that was read but not yet applied is written back unchanged. Otherwise a fresh
        /// snapshot is taken from the bound store and written only if it has a layout, so a panel
        /// with no store or no layout writes nothing.
        /// </summary>
        public void WriteToXml(XmlWriter writer, global::Parsing.XmlWriteContext context)
        {
            if (this.pendingViewState != null)
            {
                this.pendingViewState.WriteXml(writer);
                return;
            }
            if (this.viewStateStore != null)
            {
                var snapshot = new global::App.ViewStates.ViewState();
                this.viewStateStore.GetViewState(snapshot);
                if (snapshot.HasLayout())
                {
                    snapshot.WriteXml(writer);
                }
            }
        }

        /// <summary>
        /// Returns false and leaves any earlier pending state untouched when the reader does not
        /// yield a view state. A successful read becomes pending and is applied immediately if a
        /// store is bound, or otherwise when BindView runs.
        /// </summary>
        public bool ReadFromXml(XmlReader reader, global::AddInContexts.LoadContext context, object state)
        {
            var snapshot = new global::App.ViewStates.ViewState();
            if (snapshot.ReadXml(reader))
            {
                this.pendingViewState = snapshot;
                this.RestorePendingViewState();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the pending state once applied, so it is restored only once and WriteToXml goes
        /// back to taking live snapshots.
        /// </summary>
        private void RestorePendingViewState()
        {
            if (this.viewStateStore != null && this.pendingViewState != null)
            {
                this.viewStateStore.RestoreViewState(this.pendingViewState);
                this.pendingViewState = null;
            }
        }

        /// <summary>
        /// While the model is suspended, processes order by RepeatCount first, matching CanMoveUp
        /// and CanMoveDown. Ties, and every comparison when the model is not suspended, fall
        /// through to NameComparer.CompareNames.
        /// </summary>
        public int CompareSteps(global::App.Facility.ProcessElement first, global::App.Facility.ProcessElement second)
        {
            if (this.Document.Model.GetSuspended())
            {
                var order = first.RepeatCount().CompareTo(second.RepeatCount());
                if (order != 0)
                {
                    return order;
                }
            }
            return global::Csv.NameComparer.CompareNames(first.InstanceName, second.Name);
        }

        /// <summary>
        /// Method-group form of the connector test, passed to All in RemoveSelectedSteps.
        /// </summary>
        private bool IsProcessActive(global::App.Facility.ProcessElement process)
        {
            return this.Document.Model.IsConnectorActive(process);
        }

        /// <summary>
        /// Editable only when both flags returned by IsInHierarchyOf are false; CanEditSelection
        /// applies this to each selected process.
        /// </summary>
        private bool IsProcessEditable(global::App.Facility.ProcessElement process)
        {
            var flags = process.IsInHierarchyOf(this.Document.Model);
            return !flags.gvc && !flags.gvD;
        }

        /// <summary>
        /// Undo takes the process out through PrepareConnectorRemoval and keeps the returned
        /// handle; Do hands that handle back to RestoreConnector and forgets it. Dispose releases a
        /// handle that is still held, which means the command is being discarded while in its
        /// undone state. ToString builds the history text from the process and model names.
        /// </summary>
        private class AddStepCommand : global::Commands.IUndoableAction, IDisposable
        {
            private global::App.Facility.FacilityModel model;

            private global::App.Facility.ProcessElement process;

            private global::App.Facility.FacilityModel.ElementHandle handle;

            public AddStepCommand(global::App.Facility.FacilityModel model, global::App.Facility.ProcessElement process)
            {
                this.model = model;
                this.process = process;
            }

            public void Do()
            {
                this.model.RestoreConnector(this.handle);
                this.handle = null;
            }

            public void Undo()
            {
                this.handle = this.model.PrepareConnectorRemoval(this.process);
            }

            public void Dispose()
            {
                if (this.handle != null)
                {
                    this.handle.DoneWithObjects();
                    this.handle = null;
                }
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.AddProcess(), this.process.Name, this.model.Name);
            }
        }

        /// <summary>
        /// Mirror of AddStepCommand: Do takes the process out and keeps the handle, and Undo
        /// restores it from that handle. Dispose releases the handle while the removal stands.
        /// </summary>
        private class RemoveStepCommand : global::Commands.IUndoableAction, IDisposable
        {
            private global::App.Facility.FacilityModel model;

            private global::App.Facility.ProcessElement process;

            private global::App.Facility.FacilityModel.ElementHandle handle;

            public RemoveStepCommand(global::App.Facility.FacilityModel model, global::App.Facility.ProcessElement process)
            {
                this.model = model;
                this.process = process;
            }

            public void Do()
            {
                this.handle = this.model.PrepareConnectorRemoval(this.process);
            }

            public void Undo()
            {
                this.model.RestoreConnector(this.handle);
                this.handle = null;
            }

            public void Dispose()
            {
                if (this.handle != null)
                {
                    this.handle.DoneWithObjects();
                    this.handle = null;
                }
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.RemoveProcess(), this.process.Name, this.model.Name);
            }
        }

        /// <summary>
        /// Undo reverts the process through RevertProcessWithUndo and keeps the returned state; Do
        /// replays that state with UndoProcessRevert. This is the reverse of UnlinkStepCommand, and
        /// Dispose releases any state still held.
        /// </summary>
        public sealed class LinkStepCommand : global::Commands.IUndoableAction, IDisposable
        {
            private global::App.Facility.FacilityModel model;

            private global::App.Facility.ProcessElement process;

            private global::App.Facility.FacilityModel.ProcessUndo undo;

            public LinkStepCommand(global::App.Facility.FacilityModel model, global::App.Facility.ProcessElement process)
            {
                this.model = model;
                this.process = process;
            }

            public void Do()
            {
                this.model.UndoProcessRevert(this.undo);
                this.undo = null;
            }

            public void Undo()
            {
                this.undo = this.model.RevertProcessWithUndo(this.process);
            }

            public void Dispose()
            {
                if (this.undo != null)
                {
                    this.undo.DoneWithObjects();
                    this.undo = null;
                }
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.OverrideProcess(), this.process.Name, this.model.Name);
            }
        }

        /// <summary>
        /// Do reverts the process and keeps the undo state; Undo passes it back to
        /// UndoProcessRevert and drops it. Dispose releases the state if the command is discarded
        /// while the revert stands.
        /// </summary>
        public sealed class UnlinkStepCommand : global::Commands.IUndoableAction, IDisposable
        {
            private global::App.Facility.FacilityModel model;

            private global::App.Facility.ProcessElement process;

            private global::App.Facility.FacilityModel.ProcessUndo undo;

            public UnlinkStepCommand(global::App.Facility.FacilityModel model, global::App.Facility.ProcessElement process)
            {
                this.model = model;
                this.process = process;
            }

            public void Do()
            {
                this.undo = this.model.RevertProcessWithUndo(this.process);
            }

            public void Undo()
            {
                this.model.UndoProcessRevert(this.undo);
                this.undo = null;
            }

            public void Dispose()
            {
                if (this.undo != null)
                {
                    this.undo.DoneWithObjects();
                    this.undo = null;
                }
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.ActionRestoreProcess(), this.process.Name, this.model.Name);
            }
        }

        /// <summary>
        /// Do takes the step out of the process with RemoveStep and keeps the returned state for
        /// Undo. Its history text uses the RemoveStep string built from the step's definition name,
        /// its instance name and the process name.
        /// </summary>
        private class AttachObjectCommand : global::Commands.IUndoableAction
        {
            private global::App.Facility.ProcessElement process;

            private global::App.Tables.StepBase step;

            private object removedState;

            public AttachObjectCommand(global::App.Facility.ProcessElement process, global::App.Tables.StepBase step)
            {
                this.process = process;
                this.step = step;
            }

            public void Do()
            {
                // The state returned by RemoveStep is what Undo hands back to UndoRemoveStep.
                this.removedState = this.process.RemoveStep(this.step, true);
            }

            public void Undo()
            {
                this.process.UndoRemoveStep(this.removedState);
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.RemoveStep(), this.step.definition.Name, this.step.InstanceName, this.process.Name);
            }
        }

        /// <summary>
        /// Copies the steps to an array at construction, so later selection changes cannot alter
        /// what Undo restores. Do is empty; only Undo acts, reselecting the steps in the process
        /// through AddObjects.
        /// </summary>
        private class RestoreSelectionCommand : global::Commands.IUndoableAction
        {
            private readonly StepSetPanel panel;

            private readonly global::App.Facility.ProcessElement process;

            private readonly IEnumerable<global::App.Tables.StepBase> steps;

            public RestoreSelectionCommand(StepSetPanel panel, global::App.Facility.ProcessElement process, IEnumerable<global::App.Tables.StepBase> steps)
            {
                this.panel = panel;
                this.process = process;
                this.steps = steps.ToArray();
            }

            public void Do()
            {
            }

            public void Undo()
            {
                this.panel.AddObjects(this.steps, this.process);
            }
        }
    }
}
