/*
 * Command handlers for a facility modelling editor: replacing selected instances with library
 * definitions, turning an instance into a new definition, trace settings of the active run,
 * clipboard-style actions routed to whichever view is open, encoded text streams, the watch list
 * and named camera views. Most commands come as a pair: an Update... method sets a CommandItem's
 * enabled, visible, available or current value, and an action method checks the same conditions
 * again before it acts. Changes go through the project context's undo manager HUX, either by
 * Record of a built ActionRequest, by ChangeValue with a setter delegate, or by Execute of a
 * command object. Small nested classes carry state into delegates run over the selection, such as
 * counters whose totals are compared with the selection size. The clipboard-style handlers walk
 * one fixed list of views and act on the first one that exists.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AddInRegistry;
using AgentModel;
using AgentPopulations;
using App.Commands;
using App.Containers;
using App.Drawing;
using App.EditHelpers;
using App.Edits;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using App.ResourceLocations;
using App.Tokens;
using Csv;
using Displays;
using Editing;
using Parsing;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using App.Links;
using App.Support2;
using ChartSettings = AgentModel.ChartSettings;
using ReplaceObjectCommand = App.EditHelpers.ReplaceObjectCommand;

#endregion

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        #region class methods

        /// <summary>
        /// A definition other than the model the active view edits; an instance is not replaced
        /// with the model that holds it.
        /// </summary>
        private bool IsNotModelRoot(FacilityModel definition)
        {
            // The casts to object make this a reference comparison. Any equality operator
            // FacilityModel may define is bypassed, so only the very model object returned by X()
            // of the active view's host is excluded.
            return (object)definition != (object)((ObjectHost)GetActiveLink().GetFacilityHost()).X();
        }

        /// <summary>
        /// Builds the submenu for ReplaceInstanceWithDefinition. The first of HasMatchingItem,
        /// HasMatchingOwner and HasMatchingSource that holds decides which library type is listed:
        /// LinkElement, NodeObject or FacilityModel. A definition is listed only when every
        /// selected object can take it. Returns null when none of the three checks holds, and
        /// otherwise a list that may be empty.
        /// </summary>
        private object BuildReplaceInstanceItems(CommandItem command)
        {
            List<IMenuItem> items = null;
            if (HasMatchingItem())
            {
                items = new List<IMenuItem>();
                foreach (LinkElement link in GetActiveLink().GetLibraryManager().GetLibraries().ListOfAll<LinkElement>(false, false))
                {
                    // Each definition gets a fresh counter, so one definition's matches never add
                    // to the next. Owner gives CountMatches access to the active view's model.
                    LinkMatchCounter counter = new LinkMatchCounter();
                    counter.Owner = this;
                    counter.Link = link;
                    // Root classes are never offered as replacements.
                    if (!counter.Link.IsRootClass())
                    {
                        counter.Count = 0;
                        // ForEach calls CountMatches once for each selected object, and
                        // CountMatches adds one to Count for each object this definition could
                        // replace.
                        GetActiveLink().GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(counter.CountMatches));
                        // The definition is listed only if it fits the whole selection. Example:
                        // three selected links, two of which CanConnect accepts, give Count 2
                        // against 3, so this link definition is left out. With an empty selection
                        // both sides are 0 and the test passes.
                        if (counter.Count == GetActiveLink().GetFacilityHost().GetSelection().GetCount())
                        {
                            // The definition is the item's value, so the command that runs can
                            // read it back with GetCurrentValue.
                            items.Add(new CommandMenuItem(counter.Link.Name, DorvetecCommand.ReplaceInstanceWithDefinition, counter.Link));
                        }
                    }
                }
            }
            else if (HasMatchingOwner())
            {
                items = new List<IMenuItem>();
                // Same pattern as the link branch, over the node definitions of the libraries.
                foreach (NodeObject node in GetActiveLink().GetLibraryManager().GetLibraries().ListOfAll<NodeObject>(false, false))
                {
                    ObjectMatchCounter counter = new ObjectMatchCounter();
                    counter.Owner = this;
                    counter.Link = node;
                    if (!counter.Link.IsRootClass())
                    {
                        counter.Count = 0;
                        GetActiveLink().GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(counter.CountMatches));
                        if (counter.Count == GetActiveLink().GetFacilityHost().GetSelection().GetCount())
                        {
                            items.Add(new CommandMenuItem(counter.Link.Name, DorvetecCommand.ReplaceInstanceWithDefinition, counter.Link));
                        }
                    }
                }
            }
            else if (HasMatchingSource())
            {
                items = new List<IMenuItem>();
                // Besides the IsFilteredObject filter, IsNotModelRoot drops the model the active
                // view edits. An instance is therefore never offered its own enclosing model as a
                // replacement.
                foreach (FacilityModel definition in GetActiveLink().GetLibraryManager().GetLibraries().ListOfAll<FacilityModel>(false, false)
                             .Where(new Func<FacilityModel, bool>(DelegateCache.Instance.IsFilteredObject))
                             .Where(new Func<FacilityModel, bool>(IsNotModelRoot)))
                {
                    ObjectLinkCounter counter = new ObjectLinkCounter();
                    counter.Owner = this;
                    counter.Link = definition;
                    if (!counter.Link.IsRootClass())
                    {
                        counter.Count = 0;
                        GetActiveLink().GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(counter.CountMatches));
                        if (counter.Count == GetActiveLink().GetFacilityHost().GetSelection().GetCount())
                        {
                            items.Add(new CommandMenuItem(counter.Link.Name, DorvetecCommand.ReplaceInstanceWithDefinition, counter.Link));
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Replaces each selected object with the definition carried in the command's value, inside
        /// the active model, and records all replacements as a single undo action. The branch order
        /// matches BuildReplaceInstanceItems, so the kind of object replaced is the kind of
        /// definition the menu listed. ConnectionCollector does the work for each object and
        /// gathers the replaced objects, the new objects and the undo commands.
        /// </summary>
        private void RunMultiSelectAction(CommandItem command)
        {
            ConnectionCollector collector = new ConnectionCollector();
            collector.Owner = this;
            collector.Items = new List<AttachedObjectType>();
            collector.Results = new List<AttachedObjectType>();
            collector.Link = command.GetCurrentValue() as FacilityModel;
            // Connector is the model shown in the active facility view; its elements are the ones
            // replaced.
            collector.Connector = ((ObjectHost)GetActiveLink().GetFacilityHost()).X();
            collector.Commands = new List<IUndoableAction>();
            string description = null;
            // Flag is passed to ReplaceElement for every object. It stays false unless the
            // modifier is held and the user answers yes.
            collector.Flag = false;
            // Each ?. yields null when there is no host window or no input helper, and ?? false
            // then treats the modifier as not held.
            if (GetHostWindow()?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.ciP) ?? false)
            {
                // The question is asked only while the modifier is held. A missing window or a
                // "no" answer leaves Flag false.
                if (GetHostWindow()?.AskYesNoQuestion(LocalizedStrings.jY()) ?? false)
                {
                    collector.Flag = true;
                }
            }

            // The scope from the facility host's s() is disposed when the block ends, even if a
            // replacement throws. It covers both the replacements and the rebuilding of the
            // selection.
            using (GetActiveLink().GetFacilityHost().s())
            {
                if (HasMatchingItem())
                {
                    // The Connector's suspend scope covers only the replacements. It ends before
                    // the selection is cleared and rebuilt below.
                    using (collector.Connector.SuspendScope())
                    {
                        // AddSelectionChanged is given AddSegment, which replaces one link and
                        // appends to the collector's lists.
                        AddSelectionChanged(new Action<NetworkLink>(collector.AddSegment));
                        // The undo description is set only for more than one replacement. Example:
                        // four links replaced with a definition named "Conveyor" give
                        // ActionReplaceInstance formatted with "multiple links" and "Conveyor".
                        // With a single replacement, description stays null.
                        if (collector.Results.Count > 1)
                        {
                            description = string.Format(LocalizedStrings.ActionReplaceInstance(), "multiple links", collector.Link.Name);
                        }
                    }
                }
                else if (HasMatchingOwner())
                {
                    using (collector.Connector.SuspendScope())
                    {
                        AddSelectionChanged(new Action<FacilityNode>(collector.AddBlock));
                        if (collector.Results.Count > 1)
                        {
                            description = string.Format(LocalizedStrings.ActionReplaceInstance(), "multiple nodes", collector.Link.Name);
                        }
                    }
                }
                else if (HasMatchingSource())
                {
                    using (collector.Connector.SuspendScope())
                    {
                        AddSelectionChanged(new Action<AttachedObjectType>(collector.AddNode));
                        if (collector.Results.Count > 1)
                        {
                            description = string.Format(LocalizedStrings.ActionReplaceInstance(), "multiple objects", collector.Link.Name);
                        }
                    }
                }

                // When no replacement was made, the selection is left as it was.
                if (collector.Results.Count > 0)
                {
                    // The selection is cleared, and then RemoveNode is called once for each new
                    // object, in the order the replacements were made.
                    GetActiveLink().GetFacilityHost().ClearSelection();
                    collector.Results.ForEach(new Action<AttachedObjectType>(collector.RemoveNode));
                }
            }

            // An undo action is recorded only when at least one replacement produced a command and
            // the project context has an undo manager.
            if (collector.Commands.Count > 0 && GetProjectContext().HUX != null)
            {
                // The request carries the undo commands, the description (null for a single
                // replacement), the runtime of the edited model, the facility host, the replaced
                // objects and the new objects.
                GetProjectContext().HUX.Record(new ActionRequest(collector.Commands, description, collector.Connector.Runtime, GetActiveLink().GetFacilityHost(), collector.Items, collector.Results), null, null);
            }
        }

        /// <summary>
        /// Enables the command for a single selected object that ResolveTarget maps to an instance
        /// whose definition, read from dVy as a FacilityModel, has no pending name.
        /// PromptRenameSelected checks the same things before it acts.
        /// </summary>
        private void UpdateCanEditState(CommandItem command)
        {
            // Starts disabled, so any failed check leaves it off.
            command.SetEnabled(false);
            if (GetActiveLink() != null && GetActiveLink().GetFacilityHost().GetSelection().IsSingle() &&
                ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst()) != null)
            {
                command.SetEnabled(true);
                // A pending name on the definition turns the command off again after the selection
                // checks have passed.
                if ((ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst()).dVy as FacilityModel).HasPendingName())
                {
                    command.SetEnabled(false);
                }
            }

            // Visibility follows the enabled state, so the command is hidden rather than shown
            // greyed out.
            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Turns the single selected instance into a new definition named by the user and puts an
        /// instance of that definition in its place. The definition is created in a batch update
        /// and its creation is recorded. The instance is then replaced in the active model and the
        /// replacement is recorded, all inside one HUX scope.
        /// </summary>
        private void PromptRenameSelected(CommandItem command)
        {
            // Nothing happens unless the engine's aD() check holds.
            if (!GetEngine().aD())
            {
                return;
            }

            // Repeats the checks of UpdateCanEditState, so the method keeps its preconditions even
            // when it is called directly.
            if (GetActiveLink() == null || !GetActiveLink().GetFacilityHost().GetSelection().IsSingle() ||
                ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst()) == null)
            {
                return;
            }

            AttachedObjectType selected = ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst());
            if ((selected.dVy as FacilityModel).HasPendingName())
            {
                return;
            }

            // The prompt offers a default built from the current definition's name. Each entry is
            // checked by ValidateName, whose non-null text is shown as the error. With no host
            // window the result is null.
            string name = GetHostWindow()?.PromptForString(LocalizedStrings.CreateObjectFromInstanceNameTitle(), LocalizedStrings.CreateObjectFromInstanceNamePrompt(), string.Format(LocalizedStrings.CreateObjectFromInstanceNameDefaultFormat(),
                selected.dVy.Name), new StringTransform(ValidateName));

            // A null name ends the method with nothing changed.
            if (name != null)
            {
                // The first list gets only the one selected instance, and replacements gets at
                // most one object.
                List<AttachedObjectType> originals = new List<AttachedObjectType>();
                List<AttachedObjectType> replacements = new List<AttachedObjectType>();
                string description = null;
                // facility is the model the active view edits; the replacement happens inside it.
                FacilityModel facility = ((ObjectHost)GetActiveLink().GetFacilityHost()).X();
                originals.Add(selected);
                // Both records below, the new definition and the replacement, are made inside this
                // scope of the undo manager.
                using (GetProjectContext().HUX.CreateScope(null, null))
                {
                    ExperimentRunner definition = null;
                    using (BeginBatchUpdate())
                    {
                        // CreateSubclassFromInstance on the project builds the definition from the
                        // selected instance. The batch update scope ends before anything is
                        // recorded.
                        definition = GetProjectContext().A().CreateSubclassFromInstance(selected, name);
                    }

                    // The creation is recorded before the replacement, so the definition is in the
                    // undo history before the step that uses it.
                    GetProjectContext().HUX.Record(new PlaceObjectCommand(this, selected, GetProjectContext().A(), definition), null, null);
                    // The value true here stands where RunMultiSelectAction passes its Flag to
                    // ReplaceElement.
                    FacilityModel.ConnectorResult result = facility.ReplaceElement(selected, definition.GetFacilityModel(), true);
                    AttachedObjectType replacement = result.Replacement;
                    List<IUndoableAction> actions = new List<IUndoableAction>();
                    // A null Replacement means the instance was not replaced; in that case only
                    // the creation of the definition was recorded.
                    if (replacement != null)
                    {
                        actions.Add(new ReplaceObjectCommand(this, facility, result.UndoRecord, selected, definition.GetFacilityModel()));
                        replacements.Add(replacement);
                    }

                    if (replacements.Count > 1)
                    {
                        description = string.Format(LocalizedStrings.ActionReplaceInstance(), "multiple objects", definition.GetFacilityModel().Name);
                    }

                    // Recorded only when the replacement happened.
                    if (actions.Count > 0)
                    {
                        GetProjectContext().HUX.Record(new ActionRequest(actions, description, facility.Runtime, GetActiveLink().GetFacilityHost(), originals, replacements), null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Enables the command for a single selected instance whose definition is the facility
        /// model of one of the runners in the project's DXe collection. The caption is formatted
        /// with that definition's name, and visibility follows the enabled state.
        /// </summary>
        private void UpdateHasReferencesState(CommandItem command)
        {
            command.SetEnabled(false);
            if (GetActiveLink() != null && GetActiveLink().GetFacilityHost().GetSelection().IsSingle())
            {
                // The context holds the selected instance so that IsSameParent can compare each
                // runner's model with it.
                ReferenceCheckContext context = new ReferenceCheckContext();
                context.Node = ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst());
                if (context.Node != null && Enumerable.Any<ExperimentRunner>(GetProjectContext().A().DXe, new Func<ExperimentRunner, bool>(context.IsSameParent)))
                {
                    command.SetCaption(string.Format(LocalizedStrings.UpdateDefinitionPropertyDefaultsFromInstanceCaption(), context.Node.dVy.Name));
                    command.SetEnabled(true);
                }
            }

            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Returns null when the name can be given to a new model of the project, otherwise the
        /// error text for the prompt: the general name rules first, then no other model of the
        /// project may have it (the rules a renamed model follows).
        /// </summary>
        private string ValidateName(string name)
        {
            // When the name breaks a rule, TryValidateName fills error through ref, and that text
            // is returned unchanged.
            string error = null;
            if (!NameValidator.TryValidateName(name, ref error))
            {
                return error;
            }
            // Example: a name that passes TryValidateName but that FindModel already finds in the
            // project returns the ns() text formatted with that name. A name no model uses returns
            // null.
            if (GetProjectContext().A().FindModel(name) != null)
            {
                return string.Format(AddInContexts.ResourceStrings.ns(), name);
            }
            return null;
        }

        /// <summary>
        /// Runs RunWithSessionCommand on the single resolved selected object through the undo
        /// manager's Execute, while the property grid controller's refresh guard is held.
        /// </summary>
        private void ShowSelectedProperties(CommandItem command)
        {
            if (GetActiveLink() == null || !GetActiveLink().GetFacilityHost().GetSelection().IsSingle() ||
                ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst()) == null)
            {
                return;
            }

            AttachedObjectType selected = ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst());
            // UpdateScope is a value type, so ?. gives a nullable that is null when there is no
            // property grid controller; b() starts the guard.
            UpdateLock.UpdateScope? scope = GetPropertyGridController()?.refreshGuard.b();
            // The finally releases the guard even if Execute throws, and only when a guard was
            // taken.
            try
            {
                GetProjectContext().HUX.Execute(new RunWithSessionCommand(this, GetPropertyGridController(), selected));
            }
            finally
            {
                if (scope.HasValue)
                {
                    scope.GetValueOrDefault().Dispose();
                }
            }
        }

        /// <summary>
        /// Same as UpdateHasReferencesState with one more rule: the definition must be a
        /// FacilityModel whose secondary context is an ExternalInfo. ReplaceInstancesOfDefinition
        /// checks the same three things before it acts.
        /// </summary>
        private void UpdateHasDependentsState(CommandItem command)
        {
            command.SetEnabled(false);
            if (GetActiveLink() != null && GetActiveLink().GetFacilityHost().GetSelection().IsSingle())
            {
                DependencyCheckContext context = new DependencyCheckContext();
                context.Node = ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst());
                if (context.Node != null)
                {
                    FacilityModel definition = context.Node.dVy as FacilityModel;
                    if (definition != null && definition.GetSecondaryContext() is ExternalInfo &&
                        Enumerable.Any<ExperimentRunner>(GetProjectContext().A().DXe, new Func<ExperimentRunner, bool>(context.IsSameParent)))
                    {
                        command.SetCaption(string.Format(LocalizedStrings.UpdateDefinitionExternalViewFromInstanceCaption(), context.Node.dVy.Name));
                        command.SetEnabled(true);
                    }
                }
            }

            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Runs UpdateExternalViewCommand for the selected instance once its definition passes the
        /// checks of UpdateHasDependentsState. It first asks for confirmation when other instances
        /// of that definition sit in the same parent.
        /// </summary>
        private void ReplaceInstancesOfDefinition(CommandItem command)
        {
            // The context is made before the checks because the IsSameParent and
            // IsSiblingOfConnector delegates below read its fields.
            ReplaceDefinitionContext context = new ReplaceDefinitionContext();
            if (GetActiveLink() == null || !GetActiveLink().GetFacilityHost().GetSelection().IsSingle())
            {
                return;
            }

            context.Node = ResolveTarget(GetActiveLink().GetFacilityHost().GetSelection().GetFirst());
            if (context.Node == null)
            {
                return;
            }

            PropertyGridContext definition = context.Node.dVy;
            context.Connector = definition as FacilityModel;
            // All three conditions must hold; any failure returns without a prompt or a change.
            if (context.Connector == null || !(context.Connector.GetSecondaryContext() is ExternalInfo) ||
                !Enumerable.Any<ExperimentRunner>(GetProjectContext().A().DXe, new Func<ExperimentRunner, bool>(context.IsSameParent)))
            {
                return;
            }

            FacilityModel parent = context.Node.HXP;
            // Counts the other instances of the definition in the parent's Elements2, leaving out
            // the selected one. Example: a parent holding four instances of this definition, the
            // selected one among them, gives 3. A missing parent or element list counts as 0.
            int number = (parent == null || parent.Elements2 == null) ? 0 : Enumerable.Count<AttachedObjectType>(parent.Elements2, new Func<AttachedObjectType, bool>(context.IsSiblingOfConnector));
            // With no other instances, the command runs without asking.
            if (number > 0)
            {
                string messagetext = string.Format(LocalizedStrings.UpdateDefinitionExternalViewFromInstancePrompt(), context.Connector.Name, number);
                // A "no" answer leaves everything unchanged.
                if (!host.AskYesNoQuestion(messagetext))
                {
                    return;
                }
            }

            GetProjectContext().HUX.Execute(new UpdateExternalViewCommand(context.Node));
        }

        /// <summary>
        /// When there is an active run, enables the trace toggle and shows the run's trace state as
        /// its value. The engine's ae() check then overrides everything: when it is false, the
        /// command is hidden, unavailable and disabled whatever the run.
        /// </summary>
        private void UpdateTraceEnabledState(CommandItem command)
        {
            command.SetEnabled(false);

            if (ActiveRun != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(ActiveRun.IsTraceOn());
            }

            // Visibility and availability are set to true first, so the ae() check below is the
            // only thing that turns them off.
            command.SetAvailable(true);
            command.SetVisible(true);
            if (!GetEngine().ae())
            {
                command.SetVisible(false);
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
        }

        private void ToggleTraceEnabled(CommandItem command)
        {
            if (ActiveRun == null)
            {
                return;
            }

            // Flips the run's trace setting through ChangeValue, with the property name "Trace",
            // the old and new value and a setter delegate, so the change goes through the undo
            // manager.
            GetProjectContext().HUX.ChangeValue<bool, ExperimentRunner>(ActiveRun, "Trace", ActiveRun.IsTraceOn(), !ActiveRun.IsTraceOn(), new UndoManager.ValueSetter<bool, ExperimentRunner>(DelegateCache.Instance.A));
            // Runs after the change and shows the trace view only if trace is on at that point.
            ActivateTraceViewIfOn();
        }

        private void ActivateTraceViewIfOn()
        {
            // All five conditions must hold. A missing host or view container, or a false ae(),
            // leaves the trace view as it is.
            if (ActiveRun != null && ActiveRun.IsTraceOn() && host != null && host.StaticViewContainer != null && GetEngine().ae())
            {
                host.StaticViewContainer.ActivateTraceView();
            }
        }

        /// <summary>
        /// Enabled when there is an active run. A false ao() from the engine makes the command
        /// unavailable and disabled; visibility is not touched here.
        /// </summary>
        private void UpdateTraceActiveState(CommandItem command)
        {
            command.SetEnabled(ActiveRun != null);
            if (!GetEngine().ao())
            {
                command.SetAvailable(false);
                command.SetEnabled(false);
            }
        }

        public bool IsTraceDisabled
        {
            get
            {
                // True when there is no active run, as well as when trace is off.
                if (ActiveRun == null || !ActiveRun.IsTraceOn()) return true;
                return false;
            }
        }

        /// <summary>
        /// Shows as checked when the active run traces everything; disabled when there is no run.
        /// </summary>
        private void UpdateTraceEverythingState(CommandItem command)
        {
            command.SetEnabled(false);
            if (ActiveRun != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(ActiveRun.GetTraceType() == ExperimentRunner.TraceType.Everything);
            }
        }

        /// <summary>
        /// Sets the trace type to Everything through the undo manager. With no active run, nothing
        /// happens.
        /// </summary>
        private void SetTraceTypeEverything(CommandItem command)
        {
            if (ActiveRun == null)
            {
                return;
            }

            GetProjectContext().HUX.ChangeValue<ExperimentRunner.TraceType, ExperimentRunner>(ActiveRun, "Trace type", ActiveRun.GetTraceType(), ExperimentRunner.TraceType.Everything, new UndoManager.ValueSetter<ExperimentRunner.TraceType, ExperimentRunner>(DelegateCache.Instance.A));
        }

        /// <summary>
        /// Checked when the run's trace type is JustTopLevelModel. Together with
        /// UpdateTraceEverythingState, this shows which of the two types is set.
        /// </summary>
        private void UpdateTraceTopLevelState(CommandItem command)
        {
            command.SetEnabled(false);
            if (ActiveRun != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(ActiveRun.GetTraceType() == ExperimentRunner.TraceType.JustTopLevelModel);
            }
        }

        /// <summary>
        /// Sets the trace type to JustTopLevelModel through the undo manager, under the same "Trace
        /// type" name as the Everything setting.
        /// </summary>
        private void SetTraceTypeTopLevel(CommandItem command)
        {
            if (ActiveRun == null)
            {
                return;
            }

            GetProjectContext().HUX.ChangeValue<ExperimentRunner.TraceType, ExperimentRunner>(ActiveRun, "Trace type", ActiveRun.GetTraceType(), ExperimentRunner.TraceType.JustTopLevelModel, new UndoManager.ValueSetter<ExperimentRunner.TraceType, ExperimentRunner>(DelegateCache.Instance.a));
        }

        /// <summary>
        /// The checked state follows the run's table row resolution setting.
        /// </summary>
        private void UpdateTraceRowResolutionState(CommandItem command)
        {
            command.SetEnabled(false);
            if (ActiveRun != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(ActiveRun.GetTraceResolveTableRow());
            }
        }

        /// <summary>
        /// Flips table row resolution through ChangeValue; ignored when there is no active run.
        /// </summary>
        private void ToggleTraceRowResolution(CommandItem command)
        {
            if (ActiveRun == null)
            {
                return;
            }

            GetProjectContext().HUX.ChangeValue<bool, ExperimentRunner>(ActiveRun, "Trace table row resolution", ActiveRun.GetTraceResolveTableRow(), !ActiveRun.GetTraceResolveTableRow(), new UndoManager.ValueSetter<bool, ExperimentRunner>(DelegateCache.Instance.a));
        }

        /// <summary>
        /// Enabled only in the facility model view, and only when the edited model's runtime type
        /// is exactly FixedDefinition, so a subclass leaves it off. The single selection must also
        /// be a ChartSettings whose Cm() is a VolumetricEntityElement. Visibility follows the
        /// enabled state.
        /// </summary>
        private void UpdateDefaultEntityState(CommandItem command)
        {
            command.SetEnabled(IsModelViewActive(ModelViewType.Facility)
                               && GetActiveLink() != null
                               && ((ObjectHost)GetActiveLink().GetFacilityHost()).X().GetType() == typeof(FixedDefinition)
                               && GetActiveLink().GetFacilityHost().GetSelection().IsSingle()
                               && GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is ChartSettings
                               && ((ChartSettings)GetActiveLink().GetFacilityHost().GetSelection().GetFirst()).Cm() is VolumetricEntityElement);
            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Makes the selected volumetric entity the default entity of the FixedDefinition being
        /// edited. The undoable change is named "DefaultEntity" and its old value is the
        /// definition's GetFixedInstance().
        /// </summary>
        private void SetDefaultEntity(CommandItem command)
        {
            if (GetActiveLink() != null)
            {
                FixedDefinition definition = ((ObjectHost)GetActiveLink().GetFacilityHost()).X() as FixedDefinition;
                if (definition != null)
                {
                    // entity stays null unless the selection is a single ChartSettings whose Cm()
                    // is a VolumetricEntityElement, and a null entity means no change.
                    VolumetricEntityElement entity = null;
                    if (GetActiveLink().GetFacilityHost().GetSelection().IsSingle() && GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is ChartSettings)
                    {
                        entity = ((ChartSettings)GetActiveLink().GetFacilityHost().GetSelection().GetFirst()).Cm() as VolumetricEntityElement;
                    }

                    if (entity != null)
                    {
                        // The undo manager here is reached through v() of the active view rather
                        // than through GetProjectContext() of this controller.
                        GetActiveLink().v().GetProjectContext().HUX.ChangeValue<VolumetricEntityElement, FixedDefinition>(definition, "DefaultEntity", definition.GetFixedInstance(), entity, new UndoManager.ValueSetter<VolumetricEntityElement, FixedDefinition>(DelegateCache.Instance.A));
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any runner in the project's DXe reports Be(). False when there is no
        /// project or when no runner does. UpdateRunState and UpdateSaveState turn their commands
        /// off while it is true.
        /// </summary>
        internal bool HasFlaggedEntity
        {
            get
            {
                if (GetProjectContext().A() != null)
                {
                    foreach (ExperimentRunner runner in GetProjectContext().A().DXe)
                    {
                        if (runner.Be())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Shows and enables the command exactly when the engine's X() is false. Several update
        /// methods call this first and stop when it disables the command.
        /// </summary>
        private void UpdateEnabledFromDiagram(CommandItem command)
        {
            bool enabled = !GetEngine().X();
            command.SetVisible(enabled);
            command.SetEnabled(enabled);
        }

        private void UpdateEnabledFromDiagramChecked(CommandItem command)
        {
            UpdateEnabledFromDiagram(command);
            // Also marks the command available or unavailable to match.
            command.SetAvailable(command.IsEnabled());
        }

        /// <summary>
        /// Enables the command when the engine allows it, no runner is flagged, and at least one
        /// listed view exists and passes its own capability check. A view that exists but cannot
        /// act lets the following views be tried, so any capable view is enough. The views come in
        /// the order ExecuteCopy follows, which adds ActiveExperimentView at the end.
        /// </summary>
        private void UpdateRunState(CommandItem command)
        {
            UpdateEnabledFromDiagram(command);
            if (!command.IsEnabled())
            {
                return;
            }

            // UpdateEnabledFromDiagram left the command enabled; it is reset here so that only a
            // capable view turns it back on.
            command.SetEnabled(false);
            // This return leaves the command visible but disabled, because the visibility line at
            // the end is skipped.
            if (HasFlaggedEntity)
            {
                return;
            }

            if (GetActiveLink() != null && ((DrawingViewBase)GetActiveLink()).CanCutSelection())
            {
                command.SetEnabled(true);
            }
            else if (GetActiveObject() != null && ((DrawingViewBase)GetActiveObject()).CanCutSelection())
            {
                command.SetEnabled(true);
            }
            else if (CurrentStepSetPanel() != null && CurrentStepSetPanel().IsDocumentLocked())
            {
                command.SetEnabled(true);
            }
            else if (ModelViewAccessor() != null && ModelViewAccessor().J())
            {
                command.SetEnabled(true);
            }
            else if (GetActivePropertiesView() != null && GetActivePropertiesView().CanCut())
            {
                command.SetEnabled(true);
            }
            else if (CurrentStatesView() != null && CurrentStatesView().CanDeleteSelected())
            {
                command.SetEnabled(true);
            }
            else if (GetPrimaryViewController() != null && GetPrimaryViewController().CanCopyEvent())
            {
                command.SetEnabled(true);
            }
            else if (ActiveLayerCollection() != null && ActiveLayerCollection().CanRemoveSelected())
            {
                command.SetEnabled(true);
            }
            else if (ActiveEditor() != null && ActiveEditor().CanCopy)
            {
                command.SetEnabled(true);
            }
            else if (ActiveModelView() != null && ((DrawingViewBase)ActiveModelView()).CanCutSelection())
            {
                command.SetEnabled(true);
            }
            else if (GetGridDataViewForType9() != null && GetGridDataViewForType9().Ba())
            {
                command.SetEnabled(true);
            }
            else if (ActiveTrackSet() != null && ActiveTrackSet().CanRemoveSelected())
            {
                command.SetEnabled(true);
            }
            else if (ActiveTypeThirteen() != null && ActiveTypeThirteen().l())
            {
                command.SetEnabled(true);
            }
            else if (GetViewForType8() != null && GetViewForType8().CanDeleteSelectedMatrix())
            {
                command.SetEnabled(true);
            }
            else if (ActiveEditor2() != null && ActiveEditor2().o())
            {
                command.SetEnabled(true);
            }
            else if (ActiveLayoutView() != null && ActiveLayoutView().CanCut())
            {
                command.SetEnabled(true);
            }
            else if (ActiveSymbolView() != null && ActiveSymbolView().CanCut())
            {
                command.SetEnabled(true);
            }
            else if (ActiveChartView() != null && ActiveChartView().HasSelectedItem())
            {
                command.SetEnabled(true);
            }
            else if (ActiveModelView2() != null && ActiveModelView2().HasSelection())
            {
                command.SetEnabled(true);
            }
            else if (GetTertiaryViewController() != null && GetTertiaryViewController().i())
            {
                command.SetEnabled(true);
            }
            else if (GetSecondaryViewController() != null && GetSecondaryViewController().k())
            {
                command.SetEnabled(true);
            }

            // Reached only past the flagged-runner check; the command is hidden when no view can
            // act.
            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Each read builds a new ClipboardAdapter over the host's clipboard service and the
        /// engine, so every call in the dispatch methods gets its own adapter. Returns null when
        /// the host has no clipboard service.
        /// </summary>
        public ISessionProvider CreateClipboardTarget
        {
            get
            {
                if (host.ClipboardService == null) return null;
                return new ClipboardAdapter(host.ClipboardService, GetEngine());
            }
        }

        /// <summary>
        /// Hands a clipboard target to the first view, in a fixed order, that exists, and to no
        /// other. Unlike UpdateRunState, it does not ask whether that view can act: a view that is
        /// present receives the call and later views are not tried. Runs inside the host's
        /// long-operation notice and does nothing without a host.
        /// </summary>
        private void ExecuteCopy(CommandItem command)
        {
            if (host == null)
            {
                return;
            }

            // The notice is disposed when the block ends, even if the view throws.
            using (host.NotifyInLongOperation())
            {
                // The first present view wins, and the active facility view is tried first.
                if (GetActiveLink() != null)
                {
                    ((DrawingViewBase)GetActiveLink()).HandlePasteCommand(CreateClipboardTarget, this);
                }
                else if (GetActiveObject() != null)
                {
                    GetActiveObject().A(CreateClipboardTarget, this);
                }
                else if (CurrentStepSetPanel() != null)
                {
                    CurrentStepSetPanel().RemoveSelectedItems(CreateClipboardTarget);
                }
                else if (ModelViewAccessor() != null)
                {
                    ModelViewAccessor().A(CreateClipboardTarget);
                }
                else if (GetActivePropertiesView() != null)
                {
                    GetActivePropertiesView().A(CreateClipboardTarget);
                }
                else if (CurrentStatesView() != null)
                {
                    CurrentStatesView().Cut(CreateClipboardTarget);
                }
                else if (GetPrimaryViewController() != null)
                {
                    GetPrimaryViewController().CutSelectedEvent(CreateClipboardTarget);
                }
                else if (ActiveLayerCollection() != null)
                {
                    ActiveLayerCollection().CutSelected(CreateClipboardTarget);
                }
                else if (ActiveEditor() != null)
                {
                    ActiveEditor().Copy(CreateClipboardTarget);
                }
                else if (ActiveModelView() != null)
                {
                    ActiveModelView().A(CreateClipboardTarget, this);
                }
                else if (GetGridDataViewForType9() != null)
                {
                    GetGridDataViewForType9().CutSelectedTable(CreateClipboardTarget);
                }
                else if (ActiveTrackSet() != null)
                {
                    ActiveTrackSet().CutSelected(CreateClipboardTarget);
                }
                else if (ActiveTypeThirteen() != null)
                {
                    ActiveTypeThirteen().A(CreateClipboardTarget);
                }
                else if (GetViewForType8() != null)
                {
                    GetViewForType8().CopyMatrix(CreateClipboardTarget);
                }
                else if (ActiveEditor2() != null)
                {
                    ActiveEditor2().A(CreateClipboardTarget);
                }
                else if (ActiveLayoutView() != null)
                {
                    ActiveLayoutView().A(CreateClipboardTarget);
                }
                else if (ActiveSymbolView() != null)
                {
                    ActiveSymbolView().CopySymbols(CreateClipboardTarget);
                }
                else if (ActiveChartView() != null)
                {
                    ActiveChartView().CutSelectedDecorator(CreateClipboardTarget);
                }
                else if (ActiveModelView2() != null)
                {
                    ActiveModelView2().ExportModels(CreateClipboardTarget);
                }
                else if (GetTertiaryViewController() != null)
                {
                    GetTertiaryViewController().A(CreateClipboardTarget);
                }
                else if (GetSecondaryViewController() != null)
                {
                    GetSecondaryViewController().A(CreateClipboardTarget);
                }
                else if (ActiveExperimentView() != null)
                {
                    ActiveExperimentView().CutSelection(CreateClipboardTarget);
                }
            }
        }

        /// <summary>
        /// Same shape as UpdateRunState, with its own set of capability checks that ends with
        /// ActiveExperimentView. One extra gate applies: a loaded project whose BH() is false
        /// disables the command whichever view could act. Unlike UpdateRunState, it does not look
        /// at HasFlaggedEntity.
        /// </summary>
        private void UpdatePasteState(CommandItem command)
        {
            UpdateEnabledFromDiagram(command);
            if (!command.IsEnabled())
            {
                return;
            }

            // Reset after UpdateEnabledFromDiagram so that only a capable view enables the
            // command.
            command.SetEnabled(false);
            if (GetActiveLink() != null && ((DrawingViewBase)GetActiveLink()).CanCopySelection())
            {
                command.SetEnabled(true);
            }
            else if (GetActiveObject() != null && ((DrawingViewBase)GetActiveObject()).CanCopySelection())
            {
                command.SetEnabled(true);
            }
            else if (CurrentStepSetPanel() != null && CurrentStepSetPanel().IsDocumentDirty())
            {
                command.SetEnabled(true);
            }
            else if (ModelViewAccessor() != null && ModelViewAccessor().j())
            {
                command.SetEnabled(true);
            }
            else if (GetActivePropertiesView() != null && GetActivePropertiesView().CanCopy())
            {
                command.SetEnabled(true);
            }
            else if (CurrentStatesView() != null && CurrentStatesView().HasSelection())
            {
                command.SetEnabled(true);
            }
            else if (GetPrimaryViewController() != null && GetPrimaryViewController().HasSelectedEvent())
            {
                command.SetEnabled(true);
            }
            else if (ActiveLayerCollection() != null && ActiveLayerCollection().HasSelection())
            {
                command.SetEnabled(true);
            }
            else if (ActiveEditor() != null && ActiveEditor().CanPaste)
            {
                command.SetEnabled(true);
            }
            else if (ActiveModelView() != null && ((DrawingViewBase)ActiveModelView()).CanCopySelection())
            {
                command.SetEnabled(true);
            }
            else if (GetGridDataViewForType9() != null && GetGridDataViewForType9().BB())
            {
                command.SetEnabled(true);
            }
            else if (ActiveTrackSet() != null && ActiveTrackSet().HasSelection())
            {
                command.SetEnabled(true);
            }
            else if (ActiveTypeThirteen() != null && ActiveTypeThirteen().M())
            {
                command.SetEnabled(true);
            }
            else if (GetViewForType8() != null && GetViewForType8().HasSelectedMatrix())
            {
                command.SetEnabled(true);
            }
            else if (ActiveEditor2() != null && ActiveEditor2().P())
            {
                command.SetEnabled(true);
            }
            else if (ActiveLayoutView() != null && ActiveLayoutView().CanCopy())
            {
                command.SetEnabled(true);
            }
            else if (ActiveSymbolView() != null && ActiveSymbolView().CanCopy())
            {
                command.SetEnabled(true);
            }
            else if (ActiveChartView() != null && ActiveChartView().HasSelectedDecorator())
            {
                command.SetEnabled(true);
            }
            else if (ActiveModelView2() != null && ActiveModelView2().CanEdit())
            {
                command.SetEnabled(true);
            }
            else if (GetTertiaryViewController() != null && GetTertiaryViewController().J())
            {
                command.SetEnabled(true);
            }
            else if (GetSecondaryViewController() != null && GetSecondaryViewController().L())
            {
                command.SetEnabled(true);
            }
            else if (ActiveExperimentView() != null && ActiveExperimentView().HasSelection())
            {
                command.SetEnabled(true);
            }

            // Placed after the view checks so that it overrides them. With no project loaded, this
            // gate does not apply.
            if (GetProjectContext().A() != null && !GetProjectContext().A().BH())
            {
                command.SetEnabled(false);
            }

            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Hands a clipboard target to the first present view, in the same order as ExecuteCopy. It
        /// applies the same BH() gate as UpdatePasteState, so a direct call keeps that rule.
        /// </summary>
        private void ExecutePaste(CommandItem command)
        {
            if (host == null)
            {
                return;
            }

            if (GetProjectContext().A() != null && !GetProjectContext().A().BH())
            {
                return;
            }

            using (host.NotifyInLongOperation())
            {
                if (GetActiveLink() != null)
                {
                    GetActiveLink().a(CreateClipboardTarget, this);
                }
                else if (GetActiveObject() != null)
                {
                    GetActiveObject().a(CreateClipboardTarget, this);
                }
                else if (CurrentStepSetPanel() != null)
                {
                    CurrentStepSetPanel().SelectItems(CreateClipboardTarget);
                }
                else if (ModelViewAccessor() != null)
                {
                    ModelViewAccessor().a(CreateClipboardTarget);
                }
                else if (GetActivePropertiesView() != null)
                {
                    GetActivePropertiesView().a(CreateClipboardTarget);
                }
                else if (CurrentStatesView() != null)
                {
                    CurrentStatesView().Copy(CreateClipboardTarget);
                }
                else if (GetPrimaryViewController() != null)
                {
                    GetPrimaryViewController().CopySelectedEvent(CreateClipboardTarget);
                }
                else if (ActiveLayerCollection() != null)
                {
                    ActiveLayerCollection().CopySelected(CreateClipboardTarget);
                }
                else if (ActiveEditor() != null)
                {
                    ActiveEditor().Cut(CreateClipboardTarget);
                }
                else if (ActiveModelView() != null)
                {
                    ActiveModelView().CopySelectionToClipboard(CreateClipboardTarget, this);
                }
                else if (GetGridDataViewForType9() != null)
                {
                    GetGridDataViewForType9().CopySelectedTable(CreateClipboardTarget);
                }
                else if (ActiveTrackSet() != null)
                {
                    ActiveTrackSet().CopySelected(CreateClipboardTarget);
                }
                else if (ActiveTypeThirteen() != null)
                {
                    ActiveTypeThirteen().a(CreateClipboardTarget);
                }
                else if (GetViewForType8() != null)
                {
                    GetViewForType8().CopyMatrixSilently(CreateClipboardTarget);
                }
                else if (ActiveEditor2() != null)
                {
                    ActiveEditor2().a(CreateClipboardTarget);
                }
                else if (ActiveLayoutView() != null)
                {
                    ActiveLayoutView().a(CreateClipboardTarget);
                }
                else if (ActiveSymbolView() != null)
                {
                    ActiveSymbolView().CutSymbols(CreateClipboardTarget);
                }
                else if (ActiveChartView() != null)
                {
                    ActiveChartView().CopySelectedDecorator(CreateClipboardTarget);
                }
                else if (ActiveModelView2() != null)
                {
                    // Casting null selects the two-argument overload of ExportModels, unlike the
                    // one-argument call in ExecuteCopy.
                    ActiveModelView2().ExportModels(CreateClipboardTarget, (Action<XmlWriteContext>)null);
                }
                else if (GetTertiaryViewController() != null)
                {
                    GetTertiaryViewController().a(CreateClipboardTarget);
                }
                else if (GetSecondaryViewController() != null)
                {
                    GetSecondaryViewController().a(CreateClipboardTarget);
                }
                else if (ActiveExperimentView() != null)
                {
                    ActiveExperimentView().CopySelection(CreateClipboardTarget);
                }
            }
        }

        /// <summary>
        /// Opens a writer for text output. With toFile false, a StringWriter is returned and path
        /// is untouched. With toFile true and the engine's BG() false, ".enc" is appended to path,
        /// which the caller sees through ref, and the file stream is wrapped by StreamWrappers.A
        /// before the writer is made. Example: "report.csv" becomes "report.csv.enc".
        /// </summary>
        public TextWriter OpenOutputWriter(bool toFile, ref string path)
        {
            if (toFile)
            {
                if (!GetEngine().BG())
                {
                    // The name changes before the stream is created, so the file is written under
                    // the new name.
                    path = path + ".enc";
                }

                Stream stream = GetHostWindow().CreateWriteStream(path);
                if (!GetEngine().BG())
                {
                    stream = Containers.StreamWrappers.A(stream);
                }

                // The StreamWriter owns the stream and closes it when disposed, so callers dispose
                // only the writer.
                return new StreamWriter(stream);
            }

            return new StringWriter();
        }

        /// <summary>
        /// Opens a reader. When the host window gives no stream, or there is no host window, the
        /// path string itself becomes the text that is read. A stream whose path ends in ".enc", in
        /// any letter case, is passed through StreamWrappers.a when the engine's Bg() holds; any
        /// other path is read as it is.
        /// </summary>
        public TextReader OpenInputReader(string path)
        {
            Stream stream = GetHostWindow()?.CreateReadStream(path);
            if (stream == null)
            {
                return new StringReader(path);
            }

            // Example: "Report.CSV.ENC" matches the suffix test, while "report.csv" does not.
            if (path.EndsWith(".enc", StringComparison.InvariantCultureIgnoreCase) &&
                GetEngine().Bg())
            {
                stream = Containers.StreamWrappers.a(stream);
            }

            return new StreamReader(stream);
        }

        /// <summary>
        /// Runs the engine check, then turns the command off while any runner is flagged. Otherwise
        /// it leaves the decision to UpdateProjectLoadedState.
        /// </summary>
        private void UpdateSaveState(CommandItem command)
        {
            UpdateEnabledFromDiagram(command);
            if (!command.IsEnabled())
            {
                return;
            }

            if (HasFlaggedEntity)
            {
                // Visibility stays as UpdateEnabledFromDiagram set it; only the enabled state is
                // cleared.
                command.SetEnabled(false);
                return;
            }

            UpdateProjectLoadedState(command);
        }

        /// <summary>
        /// Builds a ModelReader for the project with its load format set to DQw. It hands the
        /// clipboard target, and for some views that reader as well, to the first present view in
        /// the same order as ExecuteCopy. Runs inside the host's long-operation notice; nothing
        /// happens without a host.
        /// </summary>
        private void ExecuteExport(CommandItem command)
        {
            if (host == null)
            {
                return;
            }

            using (host.NotifyInLongOperation())
            {
                // One reader is made per call, and only the view that receives the call uses it.
                ModelReader reader = ModelReader.Create(GetProjectContext().A());
                ((AddInContexts.LoadContext)reader).SetFormat(AddInContexts.LoadContext.ExperimentFormat.DQw);
                if (GetActiveLink() != null)
                {
                    ((DrawingViewBase)GetActiveLink()).PasteFromClipboard(CreateClipboardTarget, reader, this);
                }
                else if (GetActiveObject() != null)
                {
                    GetActiveObject().A(CreateClipboardTarget, reader, this);
                }
                else if (CurrentStepSetPanel() != null)
                {
                    CurrentStepSetPanel().OpenItem(CreateClipboardTarget);
                }
                else if (ModelViewAccessor() != null)
                {
                    ModelViewAccessor().B(CreateClipboardTarget);
                }
                else if (GetActivePropertiesView() != null)
                {
                    GetActivePropertiesView().B(CreateClipboardTarget);
                }
                else if (CurrentStatesView() != null)
                {
                    CurrentStatesView().Paste(CreateClipboardTarget, (AddInContexts.LoadContext)reader);
                }
                else if (GetPrimaryViewController() != null)
                {
                    GetPrimaryViewController().PasteEvent(CreateClipboardTarget);
                }
                else if (ActiveLayerCollection() != null)
                {
                    ActiveLayerCollection().PasteItems(CreateClipboardTarget, (AddInContexts.LoadContext)reader);
                }
                else if (ActiveEditor() != null)
                {
                    ActiveEditor().PasteFromClipboard(CreateClipboardTarget, (AddInContexts.LoadContext)reader);
                }
                else if (ActiveModelView() != null)
                {
                    ActiveModelView().A(CreateClipboardTarget, reader, this);
                }
                else if (GetGridDataViewForType9() != null)
                {
                    GetGridDataViewForType9().PasteTable(CreateClipboardTarget);
                }
                else if (ActiveTrackSet() != null)
                {
                    ActiveTrackSet().PasteItems(CreateClipboardTarget);
                }
                else if (ActiveTypeThirteen() != null)
                {
                    ActiveTypeThirteen().B(CreateClipboardTarget);
                }
                else if (GetViewForType8() != null)
                {
                    GetViewForType8().PasteMatrix(CreateClipboardTarget);
                }
                else if (ActiveEditor2() != null)
                {
                    ActiveEditor2().B(CreateClipboardTarget);
                }
                else if (ActiveLayoutView() != null)
                {
                    ActiveLayoutView().B(CreateClipboardTarget);
                }
                else if (ActiveSymbolView() != null)
                {
                    ActiveSymbolView().PasteSymbols(CreateClipboardTarget);
                }
                else if (ActiveChartView() != null)
                {
                    ActiveChartView().PasteDecorator(CreateClipboardTarget);
                }
                else if (ActiveModelView2() != null)
                {
                    ActiveModelView2().PasteModels(CreateClipboardTarget);
                }
                else if (GetTertiaryViewController() != null)
                {
                    GetTertiaryViewController().B(CreateClipboardTarget);
                }
                else if (GetSecondaryViewController() != null)
                {
                    GetSecondaryViewController().B(CreateClipboardTarget);
                }
                else if (ActiveExperimentView() != null)
                {
                    ActiveExperimentView().PasteFromSession(CreateClipboardTarget);
                }
            }
        }

        /// <summary>
        /// Returns the cjP list of the model view container, or null when there is no container.
        /// FlagCollector and FlagApplier read and change the watch list through it.
        /// </summary>
        internal ElementListModel GetViewSettings
        {
            get
            {
                if (GetModelViewContainer() != null)
                {
                    return GetModelViewContainer().cjP;
                }

                return null;
            }
        }

        /// <summary>
        /// Reads the watch state of the resolved view's selection. handled comes back true only
        /// when every selected object is of a kind FlagCollector can read. The result is the common
        /// value GetCommonValue finds over the collected flags. It is null when no common value is
        /// found, or when the view settings or resolved content are missing. An empty selection
        /// leaves Valid true, so handled is true with no flags.
        /// </summary>
        private bool? ReadWatchState(out bool handled)
        {
            FlagCollector collector = new FlagCollector();
            collector.Owner = this;
            // handled starts false, so the early null return reports the selection as not handled.
            handled = false;
            if (GetViewSettings != null && ResolvedViewContent != null)
            {
                collector.Results = new List<bool>();
                collector.Valid = true;
                ResolvedViewContent.C().GetSelection().ForEach(new Action<IPositionedObject>(collector.CollectFlags));
                handled = collector.Valid;
                bool found = false;
                bool allAreChecked = CommonValueFinder.GetCommonValue<bool, bool>(collector.Results, new CommonValueFinder.ValueSelector<bool, bool>(DelegateCache.Instance.A), false, out found);
                if (found)
                {
                    return allAreChecked;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// The command is enabled when the selection is handled. Its value is null, true or false
        /// as ReadWatchState returns it, so the value itself can be null. Visibility follows the
        /// enabled state.
        /// </summary>
        private void UpdateWatchState(CommandItem command)
        {
            command.SetEnabled(false);
            bool handled = false;
            bool? state = ReadWatchState(out handled);
            command.SetEnabled(handled);
            if (!state.HasValue)
            {
                command.SetCurrentValue(null);
            }
            else
            {
                command.SetCurrentValue(state.GetValueOrDefault());
            }

            command.SetVisible(command.IsEnabled());
        }

        /// <summary>
        /// Gives every selected watchable object the same watch flag: the opposite of the common
        /// state, or true when ReadWatchState returns null. Example: when all are watched the flag
        /// is false, so all are taken out. When none are watched, or there is no common value, the
        /// flag is true, so all are added. Afterwards the watch view is activated when the engine's
        /// aF() holds.
        /// </summary>
        private void ApplyWatchState(CommandItem command)
        {
            FlagApplier applier = new FlagApplier();
            applier.Owner = this;
            bool handled = false;
            bool? state = ReadWatchState(out handled);
            // Nothing changes when the selection holds an object FlagCollector cannot read.
            if (handled)
            {
                applier.Flag = true;
                if (state.HasValue)
                {
                    applier.Flag = !state.GetValueOrDefault();
                }

                ResolvedViewContent.C().GetSelection().ForEach(new Action<IPositionedObject>(applier.ApplyFlag));
                // ActivateWatchView is called with false, and only when the host and its static
                // view container exist.
                if (host != null && host.StaticViewContainer != null && GetEngine().aF())
                {
                    host.StaticViewContainer.ActivateWatchView(false);
                }
            }
        }

        private void UpdateHasNamedViewState(CommandItem command)
        {
            // Needs only an active view; its named views may still be null.
            command.SetEnabled(GetActiveView() != null);
        }

        private void AddNamedView2(CommandItem command)
        {
            if (host != null && GetActiveView() != null && GetActiveView().NamedViews != null)
            {
                // The view is added before the prompt, so the prompt edits the entry that is
                // already in the list.
                NamedView viewInformation = GetActiveView().NamedViews.AddNamedView(GetActiveView().NamedViews.NextNamedViewName);
                if (!host.PromptWithObject(viewInformation, LocalizedStrings.AddNamedViewTitle()))
                {
                    // The user canceled, so remove the created view.
                    int itemToDelete = GetActiveView().NamedViews.ViewList.IndexOf(viewInformation);
                    GetActiveView().NamedViews.ViewList.RemoveAt(itemToDelete);
                }
            }
        }

        /// <summary>
        /// Returns one menu item for each named view of the active view, each running
        /// ApplyCameraToNamedView with its view as the value. The list is empty when there are
        /// none.
        /// </summary>
        private object BuildNamedViewItems(CommandItem command)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            if (GetActiveView() != null && GetActiveView().NamedViews != null && GetActiveView().NamedViews.ViewList != null)
            {
                foreach (NamedView viewInformation in GetActiveView().NamedViews.ViewList)
                {
                    items.Add(new CommandMenuItem(viewInformation.Name, DorvetecCommand.ApplyCameraToNamedView, viewInformation));
                }
            }

            return items;
        }

        /// <summary>
        /// Once the user confirms the AskApplyCameraToNamedView question, which shows the view's
        /// name, calls UpdateCameraForView on the named view carried in the command's value.
        /// Nothing happens when the value is not a NamedView or there is no host.
        /// </summary>
        private void RenameNamedView(CommandItem command)
        {
            NamedView viewInfo = command.GetCurrentValue() as NamedView;
            if (viewInfo != null && GetActiveView() != null && GetActiveView().NamedViews != null && host != null && host.AskYesNoQuestion(string.Format(LocalizedStrings.AskApplyCameraToNamedView(), viewInfo.Name)))
            {
                GetActiveView().NamedViews.UpdateCameraForView(viewInfo);
            }
        }

        private void CycleNamedViews2(CommandItem command)
        {
            if (GetActiveView() != null && GetActiveView().NamedViews != null)
            {
                // Passes through to CycleNamedViews when the active view has named views.
                GetActiveView().NamedViews.CycleNamedViews();
            }
        }

        /// <summary>
        /// Like BuildNamedViewItems, except that captions come from ToString, each item runs
        /// GoToNamedView, and each item carries the view's thumbnail.
        /// </summary>
        private object BuildGoToViewItems(CommandItem command)
        {
            List<IMenuItem> items = new List<IMenuItem>();
            if (GetActiveView() != null && GetActiveView().NamedViews != null && GetActiveView().NamedViews.ViewList != null)
            {
                foreach (NamedView viewInformation in GetActiveView().NamedViews.ViewList)
                {
                    items.Add(new CommandMenuItem(
                                  viewInformation.ToString(),
                                  DorvetecCommand.GoToNamedView,
                                  viewInformation,
                                  GetActiveView().NamedViews.ThumbnailFor(viewInformation)));
                }
            }

            return items;
        }

        private void GoToNamedView(CommandItem command)
        {
            // Moves to the named view carried as the command value; a value that is not a
            // NamedView is ignored.
            NamedView viewInformation = command.GetCurrentValue() as NamedView;
            if (viewInformation != null && GetActiveView() != null && GetActiveView().NamedViews != null)
            {
                GetActiveView().NamedViews.GoToView(viewInformation);
            }
        }

        private object GetNamedViewList(CommandItem command)
        {
            // Returns the active view's live ViewList, or null when there is no active view.
            if (GetActiveView() != null)
            {
                return GetActiveView().NamedViews.ViewList;
            }

            return null;
        }

        private void SetSelectedViewIndex2(CommandItem command)
        {
            // Stores the command value in retryCount, which IsNamedViewIndexValid and
            // RemoveNamedView use as the index of the chosen named view. The value must be a boxed
            // int, since unboxing any other type throws.
            retryCount = (int)command.GetCurrentValue();
        }

        private bool IsNamedViewIndexValid
        {
            get
            {
                // The valid range is 0 to Count - 1. Example: with three named views, 0, 1 and 2
                // pass, while -1 and 3 fail.
                return retryCount >= 0 && GetActiveView() != null && GetActiveView().NamedViews != null && GetActiveView().NamedViews.ViewList != null &&
                       retryCount < GetActiveView().NamedViews.ViewList.Count;
            }
        }

        private void UpdateRemoveViewState(CommandItem command)
        {
            // Enabled only with an active view and a valid index.
            UpdateHasNamedViewState(command);
            if (command.IsEnabled())
            {
                command.SetEnabled(IsNamedViewIndexValid);
            }
        }

        private void RemoveNamedView(CommandItem command)
        {
            // Removes the named view at retryCount once the user confirms the question naming it.
            // retryCount itself is not changed afterwards.
            if (GetActiveView() != null && GetActiveView().NamedViews != null && IsNamedViewIndexValid &&
                host != null && host.AskYesNoQuestion(string.Format(LocalizedStrings.AskRemoveNamedView(), GetActiveView().NamedViews.ViewList[retryCount].Name)))
            {
                GetActiveView().NamedViews.ViewList.RemoveAt(retryCount);
            }
        }

        #endregion

        /// <summary>
        /// Counts the selected objects that a link definition could replace (see
        /// FacilityModel.CanConnect); BuildReplaceInstanceItems compares the count with the size of
        /// the selection.
        /// </summary>
        private sealed class LinkMatchCounter
        {
            /// <summary>
            /// Owner is the controller the active view is read from. The caller resets Count to 0
            /// before each definition.
            /// </summary>
            public ProjectController Owner;
            public LinkElement Link;
            public int Count;

            internal void CountMatches(IPositionedObject item)
            {
                // Only selected path segments count. Any other selected object leaves Count
                // unchanged, which keeps Count below the selection size.
                IPathSegment segment = item as IPathSegment;
                // The check runs against the model of the active view, looked up again for each
                // item, with the segment's ObjectInstance.
                if (segment != null && ((ObjectHost)Owner.GetActiveLink().GetFacilityHost()).X().CanConnect(segment.ObjectInstance, Link))
                {
                    Count++;
                }
            }
        }

        /// <summary>Counts the selected nodes that a node definition could replace.</summary>
        private sealed class ObjectMatchCounter
        {
            public ProjectController Owner;
            public NodeObject Link;
            public int Count;

            internal void CountMatches(IPositionedObject item)
            {
                // Only a ChartSettings whose Cm() is a FacilityNode counts; any other object does
                // not.
                ChartSettings settings = item as ChartSettings;
                FacilityNode node = settings != null ? settings.Cm() as FacilityNode : null;
                if (node != null && ((ObjectHost)Owner.GetActiveLink().GetFacilityHost()).X().CanConnect(node, Link))
                {
                    Count++;
                }
            }
        }

        /// <summary>Counts the selected objects, resolved as ResolveTarget does, that a definition could replace.</summary>
        private sealed class ObjectLinkCounter
        {
            public ProjectController Owner;
            public FacilityModel Link;
            public int Count;

            internal void CountMatches(IPositionedObject item)
            {
                // ResolveTarget decides which instance a selected object stands for, and a null
                // result does not count.
                AttachedObjectType target = Owner.ResolveTarget(item);
                if (target != null && ((ObjectHost)Owner.GetActiveLink().GetFacilityHost()).X().CanConnect(target, Link))
                {
                    Count++;
                }
            }
        }

        /// <summary>
        /// Gathers RunMultiSelectAction's replacements: each selected object is replaced with Link
        /// in Connector; the originals go to Items, the new objects to Results and the undo steps
        /// to Commands.
        /// </summary>
        private sealed class ConnectionCollector
        {
            public ProjectController Owner;
            public List<AttachedObjectType> Items;
            public List<AttachedObjectType> Results;
            public FacilityModel Link;
            public FacilityModel Connector;
            public List<IUndoableAction> Commands;
            /// <summary>
            /// Flag is passed unchanged to each ReplaceElement call.
            /// </summary>
            public bool Flag;

            /// <summary>
            /// AddSegment and AddBlock exist so that delegates typed for NetworkLink and
            /// FacilityNode can be made. Both pass the object straight to AddNode.
            /// </summary>
            internal void AddSegment(NetworkLink link)
            {
                AddNode(link);
            }

            internal void AddBlock(FacilityNode node)
            {
                AddNode(node);
            }

            /// <summary>
            /// Items gets every object tried, while Commands and Results get only the objects
            /// ReplaceElement actually replaced. Example: three selected objects with one refused
            /// give three Items, two Commands and two Results.
            /// </summary>
            internal void AddNode(AttachedObjectType item)
            {
                Items.Add(item);
                // ReplaceElement is called right away for each object. The UndoRecord it returns
                // is kept in the command added below.
                FacilityModel.ConnectorResult result = Connector.ReplaceElement(item, Link, Flag);
                if (result.Replacement != null)
                {
                    Commands.Add(new ReplaceObjectCommand(Owner, Connector, result.UndoRecord, item, Link));
                    Results.Add(result.Replacement);
                }
            }

            /// <summary>Adds a replacement to the selection of the active view.</summary>
            internal void RemoveNode(AttachedObjectType item)
            {
                Owner.GetActiveLink().GetFacilityHost().RedrawObject(item);
            }
        }

        /// <summary>The selected instance whose definition must be one of the project's models.</summary>
        private sealed class ReferenceCheckContext
        {
            /// <summary>
            /// Set before IsSameParent is used as a predicate over the project's runners.
            /// </summary>
            public AttachedObjectType Node;

            internal bool IsSameParent(ExperimentRunner runner)
            {
                return runner.GetFacilityModel() == Node.dVy;
            }
        }

        /// <summary>
        /// Same check as ReferenceCheckContext; UpdateHasDependentsState uses this one.
        /// </summary>
        private sealed class DependencyCheckContext
        {
            public AttachedObjectType Node;

            internal bool IsSameParent(ExperimentRunner runner)
            {
                return runner.GetFacilityModel() == Node.dVy;
            }
        }

        /// <summary>
        /// The selected instance and its definition; the other instances of that definition under
        /// the same parent are the ones the update also changes.
        /// </summary>
        private sealed class ReplaceDefinitionContext
        {
            public AttachedObjectType Node;
            public FacilityModel Connector;

            internal bool IsSameParent(ExperimentRunner runner)
            {
                // Compares with Connector, the definition already cast to FacilityModel, rather
                // than with Node.dVy.
                return runner.GetFacilityModel() == Connector;
            }

            internal bool IsSiblingOfConnector(AttachedObjectType item)
            {
                // The selected instance is left out, so only the other instances are counted.
                return item != Node && item.dVy == Connector;
            }
        }

        /// <summary>The definition of the instance selected first in the active facility view; null when none.</summary>
        private FacilityModel SelectedInstanceDefinition() => GetActiveLink()?.GetSelectedObjects().FirstOrDefault()?.dVy;

        /// <summary>Deletes the selected objects of the facility view as one undo step (the view removes each instance).</summary>
        private void DeleteSelectedObject(CommandItem command)
        {
            // Does nothing without an active facility view.
            if (GetActiveLink() == null)
            {
                return;
            }
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                // ToList copies the selection first, so Remove never runs while the live selection
                // is being enumerated. Only IDisplayContainer items are removed; other selected
                // items are skipped.
                foreach (IDisplayContainer item in GetActiveLink().GetProject().GetSelection().GetItems().OfType<IDisplayContainer>().ToList())
                {
                    GetActiveLink().GetProject().Remove(item, true);
                }
            }
        }

        private void UpdateDeleteSelectedObject(CommandItem command)
        {
            // Needs an active view, a non-empty selection, and the project's
            // SelectedObjectsCanBeDeleted.
            command.SetEnabled(GetActiveLink() != null && GetActiveLink().GetProject().GetSelection().HasItems() && GetActiveLink().GetProject().SelectedObjectsCanBeDeleted);
        }

        /// <summary>Opens the name of the selected object for editing in place, over its label in the view.</summary>
        private void RenameSelectedFacilityObject(CommandItem command)
        {
            // Acts only when the view control is an IConstructionHost; otherwise nothing happens.
            if (GetActiveLink()?.GetViewControl() is App.Model2.IConstructionHost view)
            {
                GetActiveLink().BeginRenameInPlace(view);
            }
        }

        private void UpdateRenameSelectedFacilityObject(CommandItem command)
        {
            // == true turns a null from ResolveTarget into false. Only a single selection that
            // resolves to an object able to change its name enables the command.
            command.SetEnabled(GetActiveLink() != null && GetActiveLink().GetProject().GetSelection().IsSingle() && ResolveTarget(GetActiveLink().GetProject().GetSelection().GetFirst())?.CanChangeName == true);
        }

        /// <summary>
        /// Calls HookCreateNamingHandler on the active view; nothing happens without one.
        /// </summary>
        private void BindToExternalInputNode(CommandItem command) => GetActiveLink()?.HookCreateNamingHandler();

        /// <summary>
        /// Shown and enabled when the active view reports HasUnconnectedSelection; == true treats a
        /// missing view as false.
        /// </summary>
        private void UpdateBindToExternalInputNode(CommandItem command) => SetVisibleWhenEnabled(command, GetActiveLink()?.HasUnconnectedSelection() == true);

        /// <summary>
        /// Calls HookRenameHandler on the active view; nothing happens without one.
        /// </summary>
        private void BindToExternalOutputNode(CommandItem command) => GetActiveLink()?.HookRenameHandler();

        /// <summary>
        /// Shown and enabled when IsSelectionUnnamed holds for the active view.
        /// </summary>
        private void UpdateBindToExternalOutputNode(CommandItem command) => SetVisibleWhenEnabled(command, GetActiveLink()?.IsSelectionUnnamed() == true);

        /// <summary>
        /// Calls UpdateSelectionState on the active view.
        /// </summary>
        private void ResizeInstanceToGraphicSize(CommandItem command) => GetActiveLink()?.UpdateSelectionState();

        /// <summary>
        /// Shown and enabled when the active view has a selected tip object.
        /// </summary>
        private void UpdateResizeInstanceToGraphicSize(CommandItem command) => SetVisibleWhenEnabled(command, GetActiveLink()?.HasSelectedTipObject() == true);

        /// <summary>Shows the dashboard view of the model the selected instance is an instance of.</summary>
        private void OpenDashboardViewOfInstance(CommandItem command)
        {
            // TryActivateRunFor receives the definition, which may be null, and the dashboard is
            // shown only when it returns true.
            if (TryActivateRunFor(SelectedInstanceDefinition()))
            {
                ShowModelView(ModelViewType.Dashboard);
            }
        }

        private void UpdateOpenDashboardViewOfInstance(CommandItem command)
        {
            FacilityModel definition = SelectedInstanceDefinition();
            // Needs a definition with a Runtime whose GetModel() is that very definition, compared
            // by reference, in a project that contains that runtime. Example: an instance whose
            // definition has no runtime of its own leaves the command hidden and disabled.
            SetVisibleWhenEnabled(command, definition?.Runtime != null && (object)definition.Runtime.GetModel() == definition && GetProjectContext().GetProject().ContainsRun(definition.Runtime));
        }

        /// <summary>Lists the instances of the selected object's definition in the object list window.</summary>
        private void ShowObjectDataList(CommandItem command) => ActivateObjectList(SelectedInstanceDefinition());

        /// <summary>
        /// Enabled whenever the first selected object has a definition.
        /// </summary>
        private void UpdateShowObjectDataList(CommandItem command) => command.SetEnabled(SelectedInstanceDefinition() != null);

        /// <summary>
        /// No list of objects the camera tracks stands in the tree (the camera follows only the
        /// object its runtime camera control names), so the toggle is offered nowhere.
        /// </summary>
        private void UpdateTrackWithCameraList(CommandItem command)
        {
            // Every state is cleared, so the command is neither offered nor shown.
            command.SetAvailable(false);
            command.SetVisible(false);
            command.SetEnabled(false);
        }

        /// <summary>The link definitions of the libraries, each item carrying its definition to the given command.</summary>
        private List<IMenuItem> BuildLinkDefinitionItems(DorvetecCommand command)
        {
            // Returns null when there is no active view. Root classes are left out, and each item
            // carries its LinkElement as the value for the given command.
            return GetActiveLink()?.GetLibraryManager().GetLibraries().ListOfAll<LinkElement>(false, false).Where(link => !link.IsRootClass()).Select(link => (IMenuItem)new CommandMenuItem(link.Name, command, link)).ToList();
        }

        /// <summary>
        /// The library link definitions, each running CreateLinksBetweenPlacedNodes.
        /// </summary>
        private object BuildPlacedNodesLinkItems(CommandItem command) => BuildLinkDefinitionItems(DorvetecCommand.CreateLinksBetweenPlacedNodes);

        /// <summary>
        /// A value that is not a LinkElement reaches CreateChainedLinks as null.
        /// </summary>
        private void CreateLinksBetweenPlacedNodes(CommandItem command) => GetActiveLink()?.CreateChainedLinks(command.GetCurrentValue() as LinkElement);

        /// <summary>
        /// Shown and enabled when the active view can chain links.
        /// </summary>
        private void UpdateCreateLinksBetweenPlacedNodes(CommandItem command) => SetVisibleWhenEnabled(command, GetActiveLink()?.CanChainLinks() == true);

        /// <summary>
        /// The same list as BuildPlacedNodesLinkItems, bound to the route command instead.
        /// </summary>
        private object BuildRouteLinkItems(CommandItem command) => BuildLinkDefinitionItems(DorvetecCommand.CreateLinkByRouteBetweenSelectedNodesWithLinkDef);

        /// <summary>
        /// Passes the chosen LinkElement, or null, to CreateGeoRoute on the active view.
        /// </summary>
        private void CreateLinkByRouteBetweenSelectedNodesWithLinkDef(CommandItem command) => GetActiveLink()?.CreateGeoRoute(command.GetCurrentValue() as LinkElement);

        private void UpdateCreateLinkByRoute(CommandItem command) => SetVisibleWhenEnabled(command, GetActiveLink()?.CanRouteSelection() == true);

        /// <summary>The route menu is captioned with the two nodes the route joins.</summary>
        private void UpdateCreateLinkByRouteMenu(CommandItem command)
        {
            // The caption is set only when the command is enabled. Enabling needs
            // CanRouteSelection to be true, and so an active view, which makes GetActiveLink()
            // non-null below.
            UpdateCreateLinkByRoute(command);
            if (command.IsEnabled())
            {
                command.SetCaption(GetActiveLink().GetRouteDescription());
            }
        }

        /// <summary>
        /// Ties visibility to the enabled state for the one-line update methods.
        /// </summary>
        private static void SetVisibleWhenEnabled(CommandItem command, bool enabled)
        {
            command.SetEnabled(enabled);
            command.SetVisible(enabled);
        }

        /// <summary>
        /// Reads whether each selected object is in the watch list (ReadWatchState): a placed
        /// object by its element, a running agent by itself. Any other selected object makes the
        /// selection one that cannot be watched.
        /// </summary>
        private sealed class FlagCollector
        {
            public ProjectController Owner;
            public List<bool> Results;
            public bool Valid;

            /// <summary>
            /// Each item adds at most one flag or clears Valid. A ChartSettings with an element is
            /// checked first, then a run-space target whose run space is an Agent2. Example: two
            /// ChartSettings with elements plus one ChartSettings without an element give two flags
            /// and Valid false.
            /// </summary>
            internal void CollectFlags(IPositionedObject item)
            {
                ChartSettings settings = item as ChartSettings;
                RunSpaceTarget target = item as RunSpaceTarget;
                if (settings != null && settings.GetElement() != null)
                {
                    Results.Add(Owner.GetViewSettings.ContainsElement(settings.GetElement()));
                }
                else if (target != null && target.GetRunSpace() is Agent2)
                {
                    Results.Add(Owner.GetViewSettings.ContainsConnector((Agent2)target.GetRunSpace()));
                }
                else
                {
                    // Valid is never set back to true, so one unreadable object marks the whole
                    // selection.
                    Valid = false;
                }
            }
        }

        /// <summary>Adds each selected object to the watch list, or takes it out (ApplyWatchState).</summary>
        private sealed class FlagApplier
        {
            public ProjectController Owner;
            public bool Flag;

            /// <summary>
            /// Follows the same two branches as CollectFlags, and objects that fit neither are left
            /// alone. Every object gets the same Flag.
            /// </summary>
            internal void ApplyFlag(IPositionedObject item)
            {
                ChartSettings settings = item as ChartSettings;
                RunSpaceTarget target = item as RunSpaceTarget;
                if (settings != null && settings.GetElement() != null)
                {
                    Owner.GetViewSettings.SetElement(settings.GetElement(), Flag);
                }
                else if (target != null && target.GetRunSpace() is Agent2)
                {
                    Owner.GetViewSettings.SetConnector((Agent2)target.GetRunSpace(), Flag);
                }
            }
        }

    }
}
