/*
 * Implements the handlers behind the Gantt and log-view commands of the project controller. Update
 * handlers set a CommandItem's enabled, available, visible or current value, and execute handlers
 * act on whichever view is active. Views are found in two ways: by comparing activeViewKey with
 * the container's GetViewKey for a given ModelViewType, or by taking the current Gantt's
 * IsInteractive flag to choose the interactive or plan member of each container pair. Filter
 * handlers walk a fixed list of logs for that mode and then ask the task and resource Gantts to
 * redraw. Expression choices made in dropdowns are resolved by name and written to the facility
 * through the undo manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInRegistry;
using AgentModel;
using App.Adapters2;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Elements2;
using App.Facility;
using App.FunctionBases;
using App.ListViews;
using App.Properties;
using App.ResourceLogs;
using App.Tables;
using App.Support2;
using App.ViewStates;
using Dorvetec.Subdermal;
using GalteZa;
using ModelViewType = Dorvetec.DorvetecEnums.ModelViewType;

namespace Commands
{
    internal sealed partial class ProjectController:IDisposable
    {
        #region Animation Events
        /// <summary>
        /// Acts only when the current Gantt has exactly one selected object and that object is a
        /// TaskRecord with a non-blank TaskName; any other selection returns without touching a
        /// view. The name goes to the task log of the same mode as the Gantt, and then the task
        /// Gantt and resource Gantt of that mode are each asked to raise a view update.
        /// </summary>
        private void ApplySelectedTaskName(CommandItem command)
        {
            GanttControllerBase gantt=CurrentGanttView();
            if(gantt==null)
            {
                return;
            }
            // Count() enumerates the selection, and two or more selected objects are handled the
            // same way as none.
            if(gantt.SelectedObjects==null||gantt.SelectedObjects.Count()!=1)
            {
                return;
            }
            var selected=gantt.SelectedObjects.First();
            string taskName=null;
            TaskRecord task;
            if((task=selected as TaskRecord)!=null)
            {
                taskName=task.TaskName;
            }
            // Covers both a selection that is not a TaskRecord, where taskName stays null, and a
            // task whose name is empty or only whitespace.
            if(string.IsNullOrWhiteSpace(taskName))
            {
                return;
            }
            // IsInteractive picks the interactive or plan member of each container pair. Every
            // view lookup in these handlers repeats the same choice, so a handler never mixes
            // views of the two modes.
            var taskLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskLog:GetModelViewContainer().PlanTaskLog;
            if(taskLog!=null)
            {
                taskLog.RaiseColumnNeedsSelected(taskName);
            }
            var taskGantt=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskGantt:GetModelViewContainer().PlanTaskGantt;
            if(taskGantt!=null)
            {
                taskGantt.RaiseViewUpdated();
            }
            // The resource Gantt comes last, so returning early here skips nothing else.
            var resourceGantt=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceGantt:GetModelViewContainer().PlanResourceGantt;
            if(resourceGantt==null)
            {
                return;
            }
            resourceGantt.RaiseViewUpdated();
        }
        #endregion
        #region Highlight Measures
        /// <summary>
        /// Enables the command only for a single selected record that carries at least one result
        /// entry. CanApplyFilter is checked first, and when it returns false the command is left
        /// exactly as it was instead of being disabled.
        /// </summary>
        private void UpdateHasExpressionState(CommandItem command)
        {
            if(!CanApplyFilter(command))
            {
                return;
            }
            // Disabling first means that every early return below leaves the command off: no
            // Gantt, no selection, or more than one selected object.
            command.SetEnabled(false);
            var gantt=CurrentGanttView();
            if(gantt==null)
            {
                return;
            }
            if(gantt.SelectedObjects==null||gantt.SelectedObjects.Count()!=1)
            {
                return;
            }
            var selected=gantt.SelectedObjects.First();
            ResourceUsageRecord usage;
            // A ResourceUsageRecord is judged by its Expressions result entries and a TaskRecord
            // by its CustomColumnValues result entries. A selected object of any other type leaves
            // the command disabled.
            if((usage=selected as ResourceUsageRecord)!=null)
            {
                command.SetEnabled(usage.Expressions.ResultEntries.Count()>0);
            }
            TaskRecord task;
            if((task=selected as TaskRecord)!=null)
            {
                command.SetEnabled(task.CustomColumnValues.ResultEntries.Count()>0);
            }
        }
        /// <summary>
        /// Builds the dropdown of filter entries for the single selected record, with one
        /// CommandMenuItem for each facility expression of the record's kind. Returns null when
        /// there is no Gantt or the selection is not exactly one object, and an empty list when
        /// that one object is neither a resource usage nor a task.
        /// </summary>
        private object BuildExpressionColumnItems(CommandItem command)
        {
            var items=new List<IMenuItem>();
            var gantt=CurrentGanttView();
            if(gantt==null)
            {
                return null;
            }
            if(gantt.SelectedObjects==null||gantt.SelectedObjects.Count()!=1)
            {
                return null;
            }
            var selected=gantt.SelectedObjects.First();
            ResourceUsageRecord usage;
            if((usage=selected as ResourceUsageRecord)!=null)
            {
                // Each item carries a tuple of the expression and its value text.
                // ApplyResourceExpressionFilter reads that tuple back from the command's current
                // value when the item is chosen.
                foreach(ResourceUsageLogExpression expression in ActiveRun.GetFacility().GetResourceUsageLogExpressions())
                {
                    // Expressions whose DataFormat is 6, and expressions not flagged for
                    // dropdowns, get no item.
                    if(expression.DataFormat==(ExpressionDataFormat)6)
                    {
                        continue;
                    }
                    if(!expression.GetShowInDropdowns())
                    {
                        continue;
                    }
                    // A null value becomes empty text. For example, an expression named Cost with
                    // value 12 gives the label "Cost: 12", and with a null value it gives "Cost: "
                    // with empty text in the tuple.
                    var value=usage.GetExpressionValue(expression, ActiveRun)?.ToString()??string.Empty;
                    var filter=new Tuple<ResourceUsageLogExpression, string>(expression, value);
                    var item=new CommandMenuItem(expression.GetName()+": "+value, DorvetecCommand.GanttFilterToResourceUsageLogExpressionColumn,
                        filter, expression.Description);
                    items.Add(item);
                }
            }
            TaskRecord task;
            if((task=selected as TaskRecord)!=null)
            {
                // Same construction for task expressions, but routed to
                // GanttFilterToTaskLogExpressionColumn so that ApplyTaskExpressionFilter receives
                // the choice.
                foreach(TaskLogExpression expression in ActiveRun.GetFacility().GetTaskLogExpressions())
                {
                    if(expression.DataFormat==(ExpressionDataFormat)6)
                    {
                        continue;
                    }
                    if(!expression.GetShowInDropdowns())
                    {
                        continue;
                    }
                    var value=task.GetExpressionValue(expression, ActiveRun)?.ToString()??string.Empty;
                    var filter=new Tuple<TaskLogExpression, string>(expression, value);
                    var item=new CommandMenuItem(expression.GetName()+": "+value, DorvetecCommand.GanttFilterToTaskLogExpressionColumn,
                        filter, expression.Description);
                    items.Add(item);
                }
            }
            return items;
        }
        /// <summary>
        /// Executes an item made by BuildExpressionColumnItems for a resource usage. The command
        /// value must be the expression and value tuple, or nothing happens. The filter goes to the
        /// resource usage log of the current Gantt's mode; no Gantt redraw is requested here.
        /// </summary>
        private void ApplyResourceExpressionFilter(CommandItem command)
        {
            var gantt=CurrentGanttView();
            if(gantt==null)
            {
                return;
            }
            var filter=command.GetCurrentValue() as Tuple<ResourceUsageLogExpression, string>;
            if(filter!=null)
            {
                var resourceLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceUsageLog:GetModelViewContainer().PlanResourceUsageLog;
                if(resourceLog==null)
                {
                    return;
                }
                resourceLog.FilterByExpressionValue(filter.Item1, filter.Item2);
            }
        }
        /// <summary>
        /// Task counterpart of ApplyResourceExpressionFilter. It expects the task expression tuple
        /// and hands it to FilterByExpression on the task log of the current mode.
        /// </summary>
        private void ApplyTaskExpressionFilter(CommandItem command)
        {
            var gantt=CurrentGanttView();
            if(gantt==null)
            {
                return;
            }
            var filter=command.GetCurrentValue() as Tuple<TaskLogExpression, string>;
            if(filter!=null)
            {
                var taskLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskLog:GetModelViewContainer().PlanTaskLog;
                if(taskLog==null)
                {
                    return;
                }
                taskLog.FilterByExpression(filter.Item1, filter.Item2);
            }
        }
        /// <summary>
        /// Enables the command as soon as any log of the current Gantt's mode reports a filter, and
        /// returns at the first one found. Each log is asked through its own member, either
        /// HasFilter or HasActiveFilter. With no Gantt, no container, or nothing filtered, control
        /// reaches the final disable. When CanApplyFilter is false, the command is left unchanged.
        /// </summary>
        private void UpdateHasActiveFilters(CommandItem command)
        {
            if(!CanApplyFilter(command))
            {
                return;
            }
            var gantt=CurrentGanttView();
            if(gantt!=null&&GetModelViewContainer()!=null)
            {
                var resourceUsageLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceUsageLog:GetModelViewContainer().PlanResourceUsageLog;
                if(resourceUsageLog!=null&&resourceUsageLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var resourceStateLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceStateLog:GetModelViewContainer().PlanResourceStateLog;
                if(resourceStateLog!=null&&resourceStateLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var resourceCapacityLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceCapacityLog:GetModelViewContainer().PlanResourceCapacityLog;
                if(resourceCapacityLog!=null&&resourceCapacityLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var groupingLog=gantt.IsInteractive?GetModelViewContainer().InteractiveGroupingLog:GetModelViewContainer().PlanGroupingLog;
                if(groupingLog!=null&&groupingLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var materialUsageLog=gantt.IsInteractive?GetModelViewContainer().InteractiveMaterialUsageLog:GetModelViewContainer().PlanMaterialUsageLog;
                if(materialUsageLog!=null&&materialUsageLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                // The interactive expression log is the container member cja; the plan side is
                // PlanExpressionLog.
                var expressionLog=gantt.IsInteractive?GetModelViewContainer().cja:GetModelViewContainer().PlanExpressionLog;
                if(expressionLog!=null&&expressionLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var constraintLog=gantt.IsInteractive?GetModelViewContainer().InteractiveConstraintLog:GetModelViewContainer().PlanConstraintLog;
                if(constraintLog!=null&&constraintLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var taskLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskLog:GetModelViewContainer().PlanTaskLog;
                if(taskLog!=null&&taskLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var taskStateLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskStateLog:GetModelViewContainer().PlanTaskStateLog;
                if(taskStateLog!=null&&taskStateLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var resourceInfoLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceInfoLog:GetModelViewContainer().PlanResourceInfoLog;
                if(resourceInfoLog!=null&&resourceInfoLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var stateObservationLog=gantt.IsInteractive?GetModelViewContainer().InteractiveStateObservationLog:GetModelViewContainer().PlanStateObservationLog;
                if(stateObservationLog!=null&&stateObservationLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var expressionValueLog=gantt.IsInteractive?GetModelViewContainer().InteractiveExpressionValueLog:GetModelViewContainer().PlanExpressionValueLog;
                if(expressionValueLog!=null&&expressionValueLog.HasFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var outputStatisticsLog=gantt.IsInteractive?GetModelViewContainer().InteractiveOutputStatisticsLog:GetModelViewContainer().PlanOutputStatisticsLog;
                if(outputStatisticsLog!=null&&outputStatisticsLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var stateStatisticsLog=gantt.IsInteractive?GetModelViewContainer().InteractiveStateStatisticsLog:GetModelViewContainer().PlanStateStatisticsLog;
                if(stateStatisticsLog!=null&&stateStatisticsLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
                var tallyLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTallyLog:GetModelViewContainer().PlanTallyLog;
                if(tallyLog!=null&&tallyLog.HasActiveFilter())
                {
                    command.SetEnabled(true);
                    return;
                }
            }
            // Reached when no checked log has a filter, or when the Gantt or the container is
            // missing.
            command.SetEnabled(false);
        }
        /// <summary>
        /// Clears the filter on each log of the current Gantt's mode, the same set that
        /// UpdateHasActiveFilters checks, and then asks both Gantts of that mode to redraw. A
        /// missing log is skipped on its own, so the logs that do exist are still cleared.
        /// </summary>
        private void ClearAllFilters(CommandItem command)
        {
            var gantt=CurrentGanttView();
            if(gantt==null)
            {
                return;
            }
            var resourceUsageLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceUsageLog:GetModelViewContainer().PlanResourceUsageLog;
            if(resourceUsageLog!=null)
            {
                resourceUsageLog.ClearFilter();
            }
            var resourceStateLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceStateLog:GetModelViewContainer().PlanResourceStateLog;
            if(resourceStateLog!=null)
            {
                resourceStateLog.ClearFilter();
            }
            var resourceCapacityLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceCapacityLog:GetModelViewContainer().PlanResourceCapacityLog;
            if(resourceCapacityLog!=null)
            {
                resourceCapacityLog.ClearFilter();
            }
            var groupingLog=gantt.IsInteractive?GetModelViewContainer().InteractiveGroupingLog:GetModelViewContainer().PlanGroupingLog;
            if(groupingLog!=null)
            {
                groupingLog.ClearFilter();
            }
            var constraintLog=gantt.IsInteractive?GetModelViewContainer().InteractiveConstraintLog:GetModelViewContainer().PlanConstraintLog;
            if(constraintLog!=null)
            {
                constraintLog.ClearFilter();
            }
            var taskLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskLog:GetModelViewContainer().PlanTaskLog;
            if(taskLog!=null)
            {
                taskLog.ClearFilter();
            }
            var taskStateLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskStateLog:GetModelViewContainer().PlanTaskStateLog;
            if(taskStateLog!=null)
            {
                taskStateLog.ClearFilter();
            }
            var resourceInfoLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceInfoLog:GetModelViewContainer().PlanResourceInfoLog;
            if(resourceInfoLog!=null)
            {
                resourceInfoLog.ClearFilter();
            }
            var materialUsageLog=gantt.IsInteractive?GetModelViewContainer().InteractiveMaterialUsageLog:GetModelViewContainer().PlanMaterialUsageLog;
            if(materialUsageLog!=null)
            {
                materialUsageLog.ClearFilter();
            }
            var expressionLog=gantt.IsInteractive?GetModelViewContainer().cja:GetModelViewContainer().PlanExpressionLog;
            if(expressionLog!=null)
            {
                expressionLog.ClearFilter();
            }
            var stateObservationLog=gantt.IsInteractive?GetModelViewContainer().InteractiveStateObservationLog:GetModelViewContainer().PlanStateObservationLog;
            if(stateObservationLog!=null)
            {
                stateObservationLog.ClearFilter();
            }
            var expressionValueLog=gantt.IsInteractive?GetModelViewContainer().InteractiveExpressionValueLog:GetModelViewContainer().PlanExpressionValueLog;
            if(expressionValueLog!=null)
            {
                expressionValueLog.ClearFilter();
            }
            var outputStatisticsLog=gantt.IsInteractive?GetModelViewContainer().InteractiveOutputStatisticsLog:GetModelViewContainer().PlanOutputStatisticsLog;
            if(outputStatisticsLog!=null)
            {
                outputStatisticsLog.ClearFilter();
            }
            var stateStatisticsLog=gantt.IsInteractive?GetModelViewContainer().InteractiveStateStatisticsLog:GetModelViewContainer().PlanStateStatisticsLog;
            if(stateStatisticsLog!=null)
            {
                stateStatisticsLog.ClearFilter();
            }
            var tallyLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTallyLog:GetModelViewContainer().PlanTallyLog;
            if(tallyLog!=null)
            {
                // The tally log is cleared through ClearColumnFilter rather than ClearFilter.
                tallyLog.ClearColumnFilter();
            }
            // The redraw requests come after all the clears, so each Gantt is asked once, with
            // every filter already removed.
            var taskGantt=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskGantt:GetModelViewContainer().PlanTaskGantt;
            if(taskGantt!=null)
            {
                taskGantt.RaiseViewUpdated();
            }
            var resourceGantt=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceGantt:GetModelViewContainer().PlanResourceGantt;
            if(resourceGantt==null)
            {
                return;
            }
            resourceGantt.RaiseViewUpdated();
        }
        /// <summary>
        /// Availability comes from UpdateGanttAvailable. The current value mirrors whether the
        /// current Gantt's filter is applied, and is false when there is no current Gantt.
        /// </summary>
        private void UpdateGanttEnabled(CommandItem command)
        {
            UpdateGanttAvailable(command);
            command.SetCurrentValue(CurrentGanttView()!=null&&CurrentGanttView().Gantt.IsFilterApplied());
        }
        /// <summary>
        /// Only a boxed true turns filtering on; any other current value, null included, turns it
        /// off. RefreshFilterViews then notifies every log and both Gantts of the mode.
        /// </summary>
        private void SetGanttToggle(CommandItem command)
        {
            CurrentGanttView().Gantt.SetFilterApplied(command.GetCurrentValue() is bool&&(bool)command.GetCurrentValue());
            RefreshFilterViews();
        }
        /// <summary>
        /// Calls FilterChanged on each log of the current Gantt's mode, in the order
        /// ClearAllFilters uses, including the tally log. It then raises a view update on the task
        /// and resource Gantts. Without a current Gantt nothing is notified.
        /// </summary>
        private void RefreshFilterViews()
        {
            var gantt=CurrentGanttView();
            if(gantt==null)
            {
                return;
            }
            var resourceUsageLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceUsageLog:GetModelViewContainer().PlanResourceUsageLog;
            if(resourceUsageLog!=null)
            {
                resourceUsageLog.FilterChanged();
            }
            var resourceStateLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceStateLog:GetModelViewContainer().PlanResourceStateLog;
            if(resourceStateLog!=null)
            {
                resourceStateLog.FilterChanged();
            }
            var resourceCapacityLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceCapacityLog:GetModelViewContainer().PlanResourceCapacityLog;
            if(resourceCapacityLog!=null)
            {
                resourceCapacityLog.FilterChanged();
            }
            var groupingLog=gantt.IsInteractive?GetModelViewContainer().InteractiveGroupingLog:GetModelViewContainer().PlanGroupingLog;
            if(groupingLog!=null)
            {
                groupingLog.FilterChanged();
            }
            var constraintLog=gantt.IsInteractive?GetModelViewContainer().InteractiveConstraintLog:GetModelViewContainer().PlanConstraintLog;
            if(constraintLog!=null)
            {
                constraintLog.FilterChanged();
            }
            var taskLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskLog:GetModelViewContainer().PlanTaskLog;
            if(taskLog!=null)
            {
                taskLog.FilterChanged();
            }
            var taskStateLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskStateLog:GetModelViewContainer().PlanTaskStateLog;
            if(taskStateLog!=null)
            {
                taskStateLog.FilterChanged();
            }
            var resourceInfoLog=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceInfoLog:GetModelViewContainer().PlanResourceInfoLog;
            if(resourceInfoLog!=null)
            {
                resourceInfoLog.FilterChanged();
            }
            var materialUsageLog=gantt.IsInteractive?GetModelViewContainer().InteractiveMaterialUsageLog:GetModelViewContainer().PlanMaterialUsageLog;
            if(materialUsageLog!=null)
            {
                materialUsageLog.FilterChanged();
            }
            var expressionLog=gantt.IsInteractive?GetModelViewContainer().cja:GetModelViewContainer().PlanExpressionLog;
            if(expressionLog!=null)
            {
                expressionLog.FilterChanged();
            }
            var stateObservationLog=gantt.IsInteractive?GetModelViewContainer().InteractiveStateObservationLog:GetModelViewContainer().PlanStateObservationLog;
            if(stateObservationLog!=null)
            {
                stateObservationLog.FilterChanged();
            }
            var expressionValueLog=gantt.IsInteractive?GetModelViewContainer().InteractiveExpressionValueLog:GetModelViewContainer().PlanExpressionValueLog;
            if(expressionValueLog!=null)
            {
                expressionValueLog.FilterChanged();
            }
            var outputStatisticsLog=gantt.IsInteractive?GetModelViewContainer().InteractiveOutputStatisticsLog:GetModelViewContainer().PlanOutputStatisticsLog;
            if(outputStatisticsLog!=null)
            {
                outputStatisticsLog.FilterChanged();
            }
            var stateStatisticsLog=gantt.IsInteractive?GetModelViewContainer().InteractiveStateStatisticsLog:GetModelViewContainer().PlanStateStatisticsLog;
            if(stateStatisticsLog!=null)
            {
                stateStatisticsLog.FilterChanged();
            }
            var tallyLog=gantt.IsInteractive?GetModelViewContainer().InteractiveTallyLog:GetModelViewContainer().PlanTallyLog;
            if(tallyLog!=null)
            {
                tallyLog.FilterChanged();
            }
            var taskGantt=gantt.IsInteractive?GetModelViewContainer().InteractiveTaskGantt:GetModelViewContainer().PlanTaskGantt;
            if(taskGantt!=null)
            {
                taskGantt.RaiseViewUpdated();
            }
            var resourceGantt=gantt.IsInteractive?GetModelViewContainer().InteractiveResourceGantt:GetModelViewContainer().PlanResourceGantt;
            if(resourceGantt==null)
            {
                return;
            }
            resourceGantt.RaiseViewUpdated();
        }
        /// <summary>
        /// Maps the active view key to a task Gantt: the key for view type 16 gives PlanTaskGantt,
        /// and the key for type 18 gives InteractiveTaskGantt. Any other active view, a null key or
        /// a missing container yields null, and the three update handlers below then report false.
        /// </summary>
        private GanttViewBase GetActiveTaskGanttView() {
            if(activeViewKey!=null&&GetModelViewContainer()!=null)
            {
                if(activeViewKey==GetModelViewContainer().GetViewKey((ModelViewType)16))
                {
                    return GetModelViewContainer().PlanTaskGantt;
                }
                if(activeViewKey==GetModelViewContainer().GetViewKey((ModelViewType)18))
                {
                    return GetModelViewContainer().InteractiveTaskGantt;
                }
            }
            return null;
        }
        private void UpdateTaskGanttEnabled(CommandItem command)
        {
            command.SetEnabled(GetActiveTaskGanttView()!=null);
        }
        /// <summary>
        /// Enabled only when the active task Gantt is an InteractiveGanttView. The timeline handler
        /// below tests for PlanAndRiskGanttView instead.
        /// </summary>
        private void UpdateTaskGanttChartChecked(CommandItem command)
        {
            command.SetEnabled(GetActiveTaskGanttView() is InteractiveGanttView);
        }
        private void UpdateTaskGanttTimelineChecked(CommandItem command)
        {
            command.SetEnabled(GetActiveTaskGanttView() is PlanAndRiskGanttView);
        }
        /// <summary>
        /// Turns the text chosen in the dropdown into a resource usage expression and records it as
        /// the facility's current definition through the undo manager's ChangeValue. The old value
        /// passed is GetCurrentDefinition, and the lambda writes through SetCurrentDefinition.
        /// Nothing happens when there is no current run.
        /// </summary>
        private void ApplyOwnerGroupingExpression(CommandItem command)
        {
            var run = GetCurrentRun();
            if (run == null)
                return;

            // The match below uses string.Equals on the name, which is exact and case-sensitive.
            // FirstOrDefault takes the first expression with that name when names repeat.
            var group = command.GetCurrentValue().ToString();
            ResourceUsageLogExpression prop = null;
            
            // Choosing the none entry leaves prop null, which clears the definition. A
            // name that matches no expression also leaves prop null and clears it the same way.
            if (group != null && group != LocalizedStrings.GenericNoneSelectedPhrase())
                prop = run
                    .GetFacility()
                    .GetResourceUsageLogExpressions()
                    .FirstOrDefault<ResourceUsageLogExpression>(t => group.Equals(t.GetName()));

            //set the grouping is changed
            this.GetProjectContext().UndoManager.ChangeValue(run.GetFacility(), "owner gantt grouping expression", run.GetFacility().GetCurrentDefinition(),
                prop, (facility, expression) => facility.SetCurrentDefinition(expression));
        }
        /// <summary>
        /// Reads back what ApplyOwnerGroupingExpression stores. It shows the current definition's
        /// name, or the localized none phrase when there is no run or no definition;
        /// BuildResourceExpressionNames puts that same phrase first. Availability follows whether
        /// Gantt editing is allowed.
        /// </summary>
        private void GetOwnerGroupingExpressionName(CommandItem command)
        {
            var run=GetCurrentRun();
            if(run!=null&&run.GetFacility().GetCurrentDefinition()!=null)
            {
                command.SetCurrentValue(run.GetFacility().GetCurrentDefinition().GetName());
            }
            else
            {
                command.SetCurrentValue(LocalizedStrings.GenericNoneSelectedPhrase());
            }
            command.SetAvailable(GetEngine().IsGanttEditingAllowed());
        }
        /// <summary>
        /// Shared by the resource row commands. It looks up the resource usage expression named by
        /// the command value and passes ChangeValue the value FindObject currently holds under
        /// propertyName, the new expression, and a setter that writes through SetObject. The none
        /// phrase, or a name with no match, writes null. The description is passed to the undo
        /// manager with the change.
        /// </summary>
        private void ApplyResourceGroupingExpression(CommandItem command, string description, string propertyName) {
            var run=GetCurrentRun();
            if(run!=null){
                var rowName=command.GetCurrentValue().ToString();
                ResourceUsageLogExpression prop=null;
                if(rowName!=null&&rowName!=LocalizedStrings.GenericNoneSelectedPhrase())
                {
                    prop=run.GetFacility().GetResourceUsageLogExpressions().FirstOrDefault<ResourceUsageLogExpression>(t => rowName.Equals(t.GetName()));
                }
                this.GetProjectContext().UndoManager.ChangeValue(run.GetFacility(), description, run.GetFacility().FindObject(propertyName), prop, (facility, expression) => facility.SetObject(propertyName, expression));
            }
        }
        /// <summary>
        /// Shows the name of the object stored under propertyName. With no run, or nothing stored,
        /// it shows the none phrase. Availability follows the Gantt-editing permission.
        /// </summary>
        private void ReadResourceRowName(CommandItem command, string propertyName) {
            var rowName=this.GetCurrentRun()?.GetFacility().FindObject(propertyName);
            command.SetCurrentValue(rowName?.GetName()??LocalizedStrings.GenericNoneSelectedPhrase());
            command.SetAvailable(this.GetEngine().IsGanttEditingAllowed());
        }
        /// <summary>
        /// Both members of this pair pass OwnerGanttOwnerRowName, so the value the read handler
        /// shows is the one the apply handler wrote.
        /// </summary>
        private void ApplyOwnerResourceRowExpression(CommandItem command)
        {
            ApplyResourceGroupingExpression(command, "owner gantt resource usage row expression", "OwnerGanttOwnerRowName");
        }
        private void ReadOwnerResourceRowName(CommandItem command)
        {
            ReadResourceRowName(command, "OwnerGanttOwnerRowName");
        }
        /// <summary>
        /// Lists the names of resource usage expressions flagged for dropdowns, sorted, with the
        /// none phrase first. With no run, the list holds only the none phrase. Names are not
        /// deduplicated, so two expressions sharing a name appear twice, and either entry resolves
        /// to the first match in the apply handlers.
        /// </summary>
        private object BuildResourceExpressionNames(CommandItem command)
        {
            var names=new List<string>();
            var run=GetCurrentRun();
            if(run!=null)
            {
                var facility=run.GetFacility();
                foreach(ResourceUsageLogExpression expression in facility.GetResourceUsageLogExpressions())
                {
                    if(expression.GetShowInDropdowns())
                        names.Add(expression.GetName());
                }
            }
            // The names are sorted before the none entry is inserted, so that entry
            // always stays first no matter how it would sort. For example, "Cost" and "Alpha"
            // become the none entry, "Alpha", "Cost".
            names.Sort();
            names.Insert(0, LocalizedStrings.GenericNoneSelectedPhrase());
            return names;
        }
        /// <summary>
        /// Task counterpart of ApplyResourceGroupingExpression. It resolves the name among the
        /// facility's task log expressions and writes through FindElement and SetElement instead of
        /// FindObject and SetObject. The none phrase, or a name with no match, writes null.
        /// </summary>
        private void ApplyTaskRowExpression(CommandItem command, string description, string propertyName) {
            var run=GetCurrentRun();
            if(run!=null){
                var rowName=command.GetCurrentValue().ToString();
                TaskLogExpression prop=null;
                if(rowName!=null&&rowName!=LocalizedStrings.GenericNoneSelectedPhrase())
                {
                    prop=run.GetFacility().GetTaskLogExpressions().FirstOrDefault<TaskLogExpression>(t => rowName.Equals(t.GetName()));
                }
                this.GetProjectContext().UndoManager.ChangeValue(run.GetFacility(), description, run.GetFacility().FindElement(propertyName), prop, (facility, expression) => facility.SetElement(propertyName, expression));
            }
        }
        /// <summary>
        /// Shows the name of the element stored under propertyName, or the none phrase when there
        /// is no run or nothing is stored. Availability follows the Gantt-editing permission.
        /// </summary>
        private void ReadTaskRowName(CommandItem command, string propertyName) {
            var rowName=this.GetCurrentRun()?.GetFacility().FindElement(propertyName);
            command.SetCurrentValue(rowName?.GetName()??LocalizedStrings.GenericNoneSelectedPhrase());
            command.SetAvailable(this.GetEngine().IsGanttEditingAllowed());
        }
        /// <summary>
        /// Same list shape as BuildResourceExpressionNames, built from the facility's task log
        /// expressions. ApplyTaskRowExpression can resolve these names back to expressions.
        /// </summary>
        private object BuildTaskExpressionNames(CommandItem command)
        {
            var names=new List<string>();
            var run=GetCurrentRun();
            if(run!=null)
            {
                var facility=run.GetFacility();
                foreach(TaskLogExpression expression in facility.GetTaskLogExpressions())
                {
                    if(expression.GetShowInDropdowns())
                    {
                        names.Add(expression.GetName());
                    }
                }
            }
            // Sorting before the insert keeps the none entry first, as in
            // BuildResourceExpressionNames.
            names.Sort();
            names.Insert(0, LocalizedStrings.GenericNoneSelectedPhrase());
            return names;
        }
        /// <summary>
        /// Each Apply and Read pair below passes one property name to both helpers:
        /// OwnerGanttTaskRowName, ResourceGanttTaskRowName, OwnerGanttTaskCategoryName or
        /// ResourceGanttTaskCategoryName. If the name changes in only one member of a pair, the
        /// dropdown shows a value other than the one written.
        /// </summary>
        private void ApplyOwnerTaskRowExpression(CommandItem command)
        {
            ApplyTaskRowExpression(command, "owner gantt task row expression", "OwnerGanttTaskRowName");
        }
        private void ReadOwnerTaskRowName(CommandItem command)
        {
            ReadTaskRowName(command, "OwnerGanttTaskRowName");
        }
        private void ApplyResourceTaskRowExpression(CommandItem command)
        {
            ApplyTaskRowExpression(command, "resource gantt task row expression", "ResourceGanttTaskRowName");
        }
        private void ReadResourceTaskRowName(CommandItem command)
        {
            ReadTaskRowName(command, "ResourceGanttTaskRowName");
        }
        private void ApplyOwnerTaskCategoryExpression(CommandItem command)
        {
            ApplyTaskRowExpression(command, "owner gantt task grouping expression", "OwnerGanttTaskCategoryName");
        }
        private void ReadOwnerTaskCategoryName(CommandItem command)
        {
            ReadTaskRowName(command, "OwnerGanttTaskCategoryName");
        }
        private void ApplyResourceTaskCategoryExpression(CommandItem command)
        {
            ApplyTaskRowExpression(command, "resource gantt task grouping expression", "ResourceGanttTaskCategoryName");
        }
        private void ReadResourceTaskCategoryName(CommandItem command)
        {
            ReadTaskRowName(command, "ResourceGanttTaskCategoryName");
        }
        /// <summary>
        /// Returns true when the active view key matches view type 17 or 16, false for type 19 or
        /// 18, and null for any other view, a null key or no container. The true cases are the keys
        /// that GetResourceGanttView and GetActiveTaskGanttView map to the plan Gantts, and the
        /// false cases are the keys they map to the interactive Gantts.
        /// </summary>
        public bool? ResolveGanttVisibility() {
            if(activeViewKey!=null&&this.GetModelViewContainer() != null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)17))
                {
                    return true;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)19))
                {
                    return false;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)16))
                {
                    return true;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)18))
                {
                    return false;
                }
            }
            return null;
        }
        /// <summary>
        /// The key for view type 17 gives PlanResourceGantt and the key for type 19 gives
        /// InteractiveResourceGantt; anything else gives null, which disables the three handlers
        /// below.
        /// </summary>
        private ResourceGanttBase GetResourceGanttView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!= null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)17))
                {
                    return this.GetModelViewContainer().PlanResourceGantt;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)19))
                {
                    return this.GetModelViewContainer().InteractiveResourceGantt;
                }
            }
            return null;
        }
        private void UpdateResourceGanttEnabled(CommandItem command)
        {
            command.SetEnabled(GetResourceGanttView()!=null);
        }
        /// <summary>
        /// Enabled when the resource Gantt is an InteractiveResultsPresenter. The timeline handler
        /// below tests for PlanRiskResultsPresenter.
        /// </summary>
        private void UpdateResourceGanttChartChecked(CommandItem command)
        {
            command.SetEnabled(GetResourceGanttView() is InteractiveResultsPresenter);
        }
        private void UpdateResourceGanttTimelineChecked(CommandItem command)
        {
            command.SetEnabled(GetResourceGanttView() is PlanRiskResultsPresenter);
        }
        /// <summary>
        /// Returns the first non-null expression view from a fixed chain of lookups, and null when
        /// none matches. Handlers call it again each time instead of keeping the result, so it
        /// always follows the current active view key. Reordering the chain changes the result only
        /// if two lookups can match the same active view.
        /// </summary>
        private IExpressionLogView FindActiveExpressionTarget() {
            IExpressionLogView target=FindResourceExpressionView();
            if(target==null)
            {
                target=FindTaskExpressionView();
            }
            if(target==null)
            {
                target=FindRowExpressionView();
            }
            if(target==null)
            {
                target=GetSixthExpressionSet();
            }
            if(target==null)
            {
                target=FindCategoryExpressionView();
            }
            if(target==null)
            {
                target=FindGroupingExpressionView();
            }
            if(target==null)
            {
                target=GetSecondExpressionSet();
            }
            if (target == null)
                target = GetThirdExpressionNetwork();

            if (target == null)
                target = GetFourthExpressionSet();

            if (target == null)
                target = GetFifthExpressionSet();

            if (target == null)
                target = FindSummaryExpressionView();

            if (target == null)
                target = GetFirstExpressionList();

            if (target == null)
                target = GetSeventhExpressionSet();

            if (target == null)
                target = GetEighthExpressionSet();

            if (target == null)
                target = GetNinthExpressionSet();

            return target;
        }
        /// <summary>
        /// Enabled whenever any expression view in the chain is active, whatever the editing
        /// permissions.
        /// </summary>
        private void UpdateExpressionTargetEnabled(CommandItem command)
        {
            command.SetEnabled(FindActiveExpressionTarget()!=null);
        }
        private void UpdateExpressionEditable(CommandItem command)
        {
            command.SetVisible(CanEditActiveExpression());
        }
        /// <summary>
        /// False when there is no target. A target that is the same object as the resource
        /// expression view, the sixth set or the fourth set is governed by the plan-editing
        /// permission; any other target is governed by the results-editing permission. The
        /// comparison is by reference, so it depends on each lookup returning the same instance on
        /// repeated calls.
        /// </summary>
        private bool CanEditActiveExpression() {
            var target=FindActiveExpressionTarget();
            if(target==null)
            {
                return false;
            }
            if(target==FindResourceExpressionView()||target==GetSixthExpressionSet()||target==GetFourthExpressionSet())
            {
                return GetEngine().IsPlanEditingAllowed();
            }
            return GetEngine().IsResultsEditingAllowed();
        }
        /// <summary>
        /// Availability and enabled state both come from one evaluation of CanEditActiveExpression.
        /// </summary>
        private void UpdateExpressionEditState(CommandItem command)
        {
            var canEdit=CanEditActiveExpression();
            command.SetAvailable(canEdit);
            command.SetEnabled(canEdit);
        }
        /// <summary>
        /// Checks the edit permission again when the command runs, instead of relying on the
        /// command having been enabled.
        /// </summary>
        private void AddActiveExpression(CommandItem command)
        {
            if(CanEditActiveExpression())
            {
                FindActiveExpressionTarget().AddExpression();
            }
        }
        /// <summary>
        /// After the shared edit check, the command id picks the direction.
        /// MoveLogExpressionColumnLeft asks CanMoveActiveExpressionLeft, and every other command
        /// routed here asks CanMoveActiveExpressionRight. The second lookup runs only while the
        /// command is still enabled, and at that point a target exists.
        /// </summary>
        private void UpdateMoveExpressionState(CommandItem command)
        {
            var canEdit=CanEditActiveExpression();
            command.SetAvailable(canEdit);
            command.SetEnabled(canEdit);
            if(command.IsEnabled())
            {
                if(command.GetCommand()==DorvetecCommand.MoveLogExpressionColumnLeft)
                {
                    command.SetEnabled(FindActiveExpressionTarget().CanMoveActiveExpressionLeft);
                }
                else
                {
                    command.SetEnabled(FindActiveExpressionTarget().CanMoveActiveExpressionRight);
                }
            }
        }
        /// <summary>
        /// The command id is passed through, so the target chooses the direction from it.
        /// </summary>
        private void MoveActiveExpression(CommandItem command)
        {
            if(FindActiveExpressionTarget()!=null && CanEditActiveExpression())
            {
                FindActiveExpressionTarget().MoveActiveLogExpression(command.GetCommand());
            }
        }
        /// <summary>
        /// Enabled only when editing is allowed and the target reports its active expression as
        /// removable. IsEnabled reads back the value just set.
        /// </summary>
        private void UpdateRemoveExpressionState(CommandItem command)
        {
            var canEdit=CanEditActiveExpression();
            command.SetAvailable(canEdit);
            command.SetEnabled(canEdit);
            if(command.IsEnabled())
            {
                command.SetEnabled(FindActiveExpressionTarget().CanRemoveActiveExpression);
            }
        }
        private void RemoveActiveExpressionCommand(CommandItem command)
        {
            if(CanEditActiveExpression())
            {
                FindActiveExpressionTarget().RemoveActiveExpression();
            }
        }
        /// <summary>
        /// Visible for any target except the second set, the third network and the sixth set. Each
        /// exclusion is a reference comparison against a fresh lookup, and there is no target when
        /// nothing is active.
        /// </summary>
        private void UpdateExpressionTypeState(CommandItem command)
        {
            var target=FindActiveExpressionTarget();
            command.SetVisible(target!= null && target!=GetSecondExpressionSet()&& target!=GetThirdExpressionNetwork()&& target!=GetSixthExpressionSet());
        }
        /// <summary>
        /// Visible and enabled when any one of the fifteen listed view types is active. The ||
        /// chain stops at the first active type.
        /// </summary>
        private void UpdateGanttAvailability(CommandItem command)
        {
            var available=IsModelViewActive((ModelViewType)60) || IsModelViewActive((ModelViewType)64) || IsModelViewActive((ModelViewType)66) || IsModelViewActive((ModelViewType)59) || IsModelViewActive((ModelViewType)78) || IsModelViewActive((ModelViewType)58) || IsModelViewActive((ModelViewType)57) || IsModelViewActive((ModelViewType)54) || IsModelViewActive((ModelViewType)62) || IsModelViewActive((ModelViewType)72) || IsModelViewActive((ModelViewType)74) || IsModelViewActive((ModelViewType)61) || IsModelViewActive((ModelViewType)80) || IsModelViewActive((ModelViewType)82) || IsModelViewActive((ModelViewType)84);
            command.SetVisible(available);
            command.SetEnabled(available);
        }
        /// <summary>
        /// The key for view type 33 gives PlanResourceUsageLog, and the key for type 57 gives
        /// InteractiveResourceUsageLog. This is the first lookup FindActiveExpressionTarget tries,
        /// and one of the three targets that CanEditActiveExpression ties to plan editing.
        /// </summary>
        private FilterableLogReport FindResourceExpressionView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!=null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)33))
                {
                    return this.GetModelViewContainer().PlanResourceUsageLog;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)57))
                {
                    return this.GetModelViewContainer().InteractiveResourceUsageLog;
                }
            }
            return null;
        }
        /// <summary>
        /// Each Update…ExpressionState helper from here on uses one rule: available and enabled
        /// both mean that its lookup found a view for the active key.
        /// </summary>
        private void UpdateResourceExpressionState(CommandItem command)
        {
            var hasView=FindResourceExpressionView()!=null;
            command.SetAvailable(hasView);
            command.SetEnabled(hasView);
        }
        private void UpdateResourceExpressionAvailable(CommandItem command)
        {
            UpdateResourceExpressionState(command);
            command.SetEnabled(GetEngine().IsPlanEditingAllowed());
        }
        /// <summary>
        /// Does nothing unless the active view is one of the two resource usage logs.
        /// </summary>
        private void AddResourceExpression(CommandItem command)
        {
            if(FindResourceExpressionView()!=null)
            {
                FindResourceExpressionView().AddExpression();
            }
        }
        private void RemoveResourceExpression(CommandItem command)
        {
            if(FindResourceExpressionView()!=null)
            {
                FindResourceExpressionView().RemoveActiveExpression();
            }
        }
        /// <summary>
        /// Enabled only when a resource usage log is active and its active expression can be
        /// removed. Because IsEnabled reads back the state just set, the second lookup runs only
        /// after the first one found a view.
        /// </summary>
        private void UpdateResourceExpressionRemovable(CommandItem command)
        {
            UpdateResourceExpressionState(command);
            if(command.IsEnabled())
            {
                command.SetEnabled(FindResourceExpressionView().CanRemoveActiveExpression);
            }
        }
        private void ClearResourceExpression(CommandItem command)
        {
            if(FindResourceExpressionView()!=null)
            {
                FindResourceExpressionView().ExportLogToCsv();
            }
        }
        /// <summary>
        /// The key for view type 34 gives PlanResourceStateLog, and the key for type 58 gives
        /// InteractiveResourceStateLog; any other key gives null. It is second in
        /// FindActiveExpressionTarget's chain.
        /// </summary>
        private ResourceStateLogPresenter FindTaskExpressionView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!=null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)34))
                {
                    return this.GetModelViewContainer().PlanResourceStateLog;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)58))
                {
                    return this.GetModelViewContainer().InteractiveResourceStateLog;
                }
            }
            return null;
        }
        private void UpdateTaskExpressionState(CommandItem command)
        {
            var hasView=FindTaskExpressionView()!=null;
            command.SetAvailable(hasView);
            command.SetEnabled(hasView);
        }
        private void UpdateTaskExpressionAvailable(CommandItem command)
        {
            UpdateTaskExpressionState(command);
            command.SetEnabled(GetEngine().IsPlanEditingAllowed());
        }
        /// <summary>
        /// Does nothing unless one of the two logs returned by FindTaskExpressionView is active.
        /// </summary>
        private void AddTaskExpression(CommandItem command)
        {
            if(FindTaskExpressionView()!=null)
            {
                FindTaskExpressionView().AddExpression();
            }
        }
        private void RemoveTaskExpression(CommandItem command)
        {
            if(FindTaskExpressionView()!=null)
            {
                FindTaskExpressionView().RemoveActiveExpression();
            }
        }
        /// <summary>
        /// Same pattern as UpdateResourceExpressionRemovable, applied to the view from
        /// FindTaskExpressionView.
        /// </summary>
        private void UpdateTaskExpressionRemovable(CommandItem command)
        {
            UpdateTaskExpressionState(command);
            if(command.IsEnabled())
            {
                command.SetEnabled(FindTaskExpressionView().CanRemoveActiveExpression);
            }
        }
        private void ClearTaskExpression(CommandItem command)
        {
            if(FindTaskExpressionView()!=null)
            {
                FindTaskExpressionView().ExportLog();
            }
        }
        /// <summary>
        /// The key for view type 35 gives PlanResourceCapacityLog, and the key for type 59 gives
        /// InteractiveResourceCapacityLog; anything else gives null.
        /// </summary>
        private ResourceCapacitySource FindRowExpressionView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!= null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)35))
                {
                    return this.GetModelViewContainer().PlanResourceCapacityLog;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)59))
                {
                    return this.GetModelViewContainer().InteractiveResourceCapacityLog;
                }
            }
            return null;
        }
        private void UpdateRowExpressionState(CommandItem command)
        {
            var hasView=FindRowExpressionView()!=null;
            command.SetAvailable(hasView);
            command.SetEnabled(hasView);
        }
        private void UpdateRowExpressionAvailable(CommandItem command)
        {
            UpdateRowExpressionState(command);
            command.SetEnabled(GetEngine().IsPlanEditingAllowed());
        }
        /// <summary>
        /// Does nothing unless one of the two capacity logs is active.
        /// </summary>
        private void AddRowExpression(CommandItem command)
        {
            if(FindRowExpressionView()!=null)
            {
                FindRowExpressionView().AddExpression();
            }
        }
        private void RemoveRowExpression(CommandItem command)
        {
            if(FindRowExpressionView()!=null)
            {
                FindRowExpressionView().RemoveActiveExpression();
            }
        }
        /// <summary>
        /// Enabled only when a capacity log is active and reports CanRemoveActiveExpression.
        /// </summary>
        private void UpdateRowExpressionRemovable(CommandItem command)
        {
            UpdateRowExpressionState(command);
            if(command.IsEnabled())
            {
                command.SetEnabled(FindRowExpressionView().CanRemoveActiveExpression);
            }
        }
        private void ClearRowExpression(CommandItem command)
        {
            if(FindRowExpressionView()!=null)
            {
                FindRowExpressionView().ExportLog();
            }
        }
        /// <summary>
        /// The key for view type 36 gives PlanConstraintLog, and the key for type 60 gives
        /// InteractiveConstraintLog; anything else gives null.
        /// </summary>
        private ConstraintLogGrid FindCategoryExpressionView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!= null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)36))
                {
                    return this.GetModelViewContainer().PlanConstraintLog;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)60))
                {
                    return this.GetModelViewContainer().InteractiveConstraintLog;
                }
            }
            return null;
        }
        private void UpdateCategoryExpressionState(CommandItem command)
        {
            var hasView=FindCategoryExpressionView()!=null;
            command.SetAvailable(hasView);
            command.SetEnabled(hasView);
        }
        private void UpdateCategoryExpressionAvailable(CommandItem command)
        {
            UpdateCategoryExpressionState(command);
            command.SetEnabled(GetEngine().IsPlanEditingAllowed());
        }
        /// <summary>
        /// Does nothing unless one of the two constraint logs is active.
        /// </summary>
        private void AddCategoryExpression(CommandItem command)
        {
            if(FindCategoryExpressionView()!=null)
            {
                FindCategoryExpressionView().AddExpression();
            }
        }
        private void RemoveCategoryExpression(CommandItem command)
        {
            if(FindCategoryExpressionView()!=null)
            {
                FindCategoryExpressionView().RemoveActiveExpression();
            }
        }
        /// <summary>
        /// Enabled only when a constraint log is active and reports CanRemoveActiveExpression.
        /// </summary>
        private void UpdateCategoryExpressionRemovable(CommandItem command)
        {
            UpdateCategoryExpressionState(command);
            if(command.IsEnabled())
            {
                command.SetEnabled(FindCategoryExpressionView().CanRemoveActiveExpression);
            }
        }
        private void ClearCategoryExpression(CommandItem command)
        {
            if(FindCategoryExpressionView()!=null)
            {
                FindCategoryExpressionView().ExportLog();
            }
        }
        /// <summary>
        /// The key for view type 37 gives PlanGroupingLog, and the key for type 61 gives
        /// InteractiveGroupingLog; anything else gives null.
        /// </summary>
        private GroupingExpressionView FindGroupingExpressionView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!= null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)37))
                {
                    return this.GetModelViewContainer().PlanGroupingLog;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)61))
                {
                    return this.GetModelViewContainer().InteractiveGroupingLog;
                }
            }
            return null;
        }
        private void UpdateGroupingExpressionState(CommandItem command)
        {
            var hasView=FindGroupingExpressionView()!=null;
            command.SetAvailable(hasView);
            command.SetEnabled(hasView);
        }
        private void UpdateGroupingExpressionAvailable(CommandItem command)
        {
            UpdateGroupingExpressionState(command);
            command.SetEnabled(GetEngine().IsPlanEditingAllowed());
        }
        /// <summary>
        /// Does nothing unless one of the two grouping logs is active.
        /// </summary>
        private void AddGroupingExpression(CommandItem command)
        {
            if(FindGroupingExpressionView()!=null)
            {
                FindGroupingExpressionView().AddExpression();
            }
        }
        private void RemoveGroupingExpression(CommandItem command)
        {
            if(FindGroupingExpressionView()!=null)
            {
                FindGroupingExpressionView().RemoveActiveExpression();
            }
        }
        /// <summary>
        /// Enabled only when a grouping log is active and reports CanRemoveActiveExpression.
        /// </summary>
        private void UpdateGroupingExpressionRemovable(CommandItem command)
        {
            UpdateGroupingExpressionState(command);
            if(command.IsEnabled())
            {
                command.SetEnabled(FindGroupingExpressionView().CanRemoveActiveExpression);
            }
        }
        private void ClearGroupingExpression(CommandItem command)
        {
            if(FindGroupingExpressionView()!=null)
            {
                FindGroupingExpressionView().ExportLog();
            }
        }
        /// <summary>
        /// The key for view type 55 gives PlanStateObservationLog, and the key for type 54 gives
        /// InteractiveStateObservationLog. Unlike the lookups above, the lower number maps to the
        /// interactive view here. Any other key gives null.
        /// </summary>
        private StateObservationSource FindSummaryExpressionView() {
            if(activeViewKey!=null&&this.GetModelViewContainer()!= null)
            {
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)55))
                {
                    return this.GetModelViewContainer().PlanStateObservationLog;
                }
                if(activeViewKey==this.GetModelViewContainer().GetViewKey((ModelViewType)54))
                {
                    return this.GetModelViewContainer().InteractiveStateObservationLog;
                }
            }
            return null;
        }
        /// <summary>
        /// Available and enabled both follow whether FindSummaryExpressionView found a state
        /// observation log for the active key.
        /// </summary>
        private void UpdateSummaryExpressionState(CommandItem command)
        {
            var hasView=FindSummaryExpressionView()!=null;
            command.SetAvailable(hasView);
            command.SetEnabled(hasView);
        }
        private void UpdateSummaryExpressionAvailable(CommandItem command)
        {
            UpdateSummaryExpressionState(command);
            command.SetEnabled(GetEngine().IsPlanEditingAllowed());
        }
        #endregion
    }
}
