/*
 * Supplies ProjectController's command handlers for the log and statistic list views, the
 * operational, target and table views, facility networks, changeover matrices, add-in menus and
 * the table dialogs. Each of the nine list getters matches the active view key against the
 * container's keys for a planning and an interactive view type, and returns the matching container
 * field or null. The state handlers set a CommandItem's availability, enabled flag and visibility
 * from those lookups, and the execute handlers repeat the lookup and act only on a non-null view.
 * Network commands walk the facility host's selection with small collector classes and run the
 * gathered undoable actions as one CompositeCommand through HUX. Add-in menus store an index or a
 * Guid as each entry's value, and the execute handlers read it back from the CommandItem's current
 * value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AgentModel;
using AgentPopulations;
using App.Adapters;
using App.Caching;
using App.Commands;
using App.Commands.Tables;
using App.Drawing;
using App.Elements2;
using App.Inventory;
using App.ListViews;
using App.ModelHelper;
using App.ResourceLogs;
using App.Support;
using App.ViewStates;
using Editing;
using Parsing;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using GalteZa.Extensions;
using ValueProviders;
using App.Support2;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        /// <summary>
        /// Runs only when FindSummaryExpressionView finds a view. The lookup runs a second time for
        /// the call, so both results have to refer to the same view, which holds while the active
        /// view stays the same.
        /// </summary>
        private void AddExpressionToFirstList(CommandItem context)
        {
            if (FindSummaryExpressionView() != null)
            {
                FindSummaryExpressionView().AddExpression();
            }
        }

        /// <summary>
        /// Same null-guarded pattern as adding: when no summary view is found, nothing happens.
        /// </summary>
        private void RemoveExpressionFromFirstList(CommandItem context)
        {
            if (FindSummaryExpressionView() != null)
            {
                FindSummaryExpressionView().RemoveActiveExpression();
            }
        }

        private void UpdateFirstListRemoveState(CommandItem context)
        {
            // UpdateSummaryExpressionState sets the base state first. The removal check below can
            // only narrow it and never turns a disabled command on.
            UpdateSummaryExpressionState(context);
            if (context.IsEnabled())
            {
                // Reached only when the base state left the command enabled, and the summary view
                // is dereferenced on that basis.
                context.SetEnabled(FindSummaryExpressionView().CanRemoveActiveExpression);
            }
        }

        /// <summary>
        /// Passes the call to the summary view's Export; when no view is found, nothing happens.
        /// </summary>
        private void ClearFirstList(CommandItem context)
        {
            if (FindSummaryExpressionView() != null)
            {
                FindSummaryExpressionView().Export();
            }
        }

        /// <summary>
        /// Picks the planning or the interactive instance, depending on which of the two tally
        /// observation log keys the active key equals. A null key, a missing container or any other
        /// active view gives null. For example, with the interactive tally observation log active,
        /// the planning comparison fails and the cJy field is returned.
        /// </summary>
        private ExpressionLogViewBase GetFirstExpressionList()
        {
            // Both guards come first so that A is never called on a missing container and a null
            // key never reaches the comparisons.
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningTallyObservationLog))
                {
                    return GetModelViewContainer().cJY;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractiveTallyObservationLog))
                {
                    return GetModelViewContainer().cJy;
                }
            }

            return null;
        }

        private void SetFirstListAvailable(CommandItem context)
        {
            // The assignment inside the argument stores the same flag that SetAvailable receives.
            // Availability and enabled state therefore agree when this returns, and both are true
            // only while a first-list view is active.
            bool enabled = false;
            context.SetAvailable(enabled = GetFirstExpressionList() != null);
            context.SetEnabled(enabled);
        }

        private void ApplyFirstListStatus(CommandItem context)
        {
            SetFirstListAvailable(context);
            // The engine's P() result replaces the enabled flag that was just set. Afterwards only
            // availability reflects whether a list is active, and the enabled state follows P()
            // alone.
            context.SetEnabled(GetEngine().P());
        }

        /// <summary>
        /// The add is forwarded only while a first-list view is active; otherwise the command has
        /// no effect.
        /// </summary>
        private void AddFirstListExpression(CommandItem context)
        {
            if (GetFirstExpressionList() != null)
            {
                GetFirstExpressionList().AddExpression();
            }
        }

        private void RemoveFirstListActiveExpression(CommandItem context)
        {
            if (GetFirstExpressionList() != null)
            {
                GetFirstExpressionList().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// Starts from availability. If a list is active, the enabled state narrows to whether that
        /// list can remove its active expression. For example, an active list with nothing
        /// removable ends up available but disabled.
        /// </summary>
        private void UpdateFirstListRemoveState2(CommandItem context)
        {
            SetFirstListAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetFirstExpressionList().CanRemoveActiveExpression);
            }
        }

        /// <summary>
        /// Forwards to ExportCsv on the active first list and does nothing when no list is active.
        /// </summary>
        private void ResetFirstList(CommandItem context)
        {
            if (GetFirstExpressionList() != null)
            {
                GetFirstExpressionList().ExportCsv();
            }
        }

        /// <summary>
        /// Same mapping as GetFirstExpressionList, for the material usage logs: planning returns
        /// cJZ, interactive returns cJz, and anything else returns null.
        /// </summary>
        private MaterialUsageLogView GetSecondExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningMaterialUsageLog))
                {
                    return GetModelViewContainer().cJZ;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractiveMaterialUsageLog))
                {
                    return GetModelViewContainer().cJz;
                }
            }

            return null;
        }

        private void SetSecondSetAvailable(CommandItem context)
        {
            bool enabled = false;
            // Availability and enabled state take one shared flag, which is true only while a
            // material usage log view is active.
            context.SetAvailable(enabled = GetSecondExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        private void ApplySecondSetStatus(CommandItem context)
        {
            SetSecondSetAvailable(context);
            // P() from the engine overrides the enabled flag after availability has been set from
            // the view lookup.
            context.SetEnabled(GetEngine().P());
        }

        private void AddSecondSetExpression(CommandItem context)
        {
            if (GetSecondExpressionSet() != null)
            {
                GetSecondExpressionSet().AddExpression();
            }
        }

        private void RemoveSecondSetActiveExpression(CommandItem context)
        {
            if (GetSecondExpressionSet() != null)
            {
                GetSecondExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// The removal check runs only when the lookup found a view, so CanRemoveActiveExpression
        /// is read on a non-null result.
        /// </summary>
        private void UpdateSecondSetRemoveState(CommandItem context)
        {
            SetSecondSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetSecondExpressionSet().CanRemoveActiveExpression);
            }
        }

        /// <summary>
        /// Calls ExportLog on the active material usage view; when none is active, nothing happens.
        /// </summary>
        private void ResetSecondSet(CommandItem context)
        {
            if (GetSecondExpressionSet() != null)
            {
                GetSecondExpressionSet().ExportLog();
            }
        }

        /// <summary>
        /// Inventory review logs: the planning key maps to cjA, the interactive key to cja, and any
        /// other active view to null.
        /// </summary>
        private ExpressionLogBase GetThirdExpressionNetwork()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningInventoryReviewLog))
                {
                    return GetModelViewContainer().cjA;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractiveInventoryReviewLog))
                {
                    return GetModelViewContainer().cja;
                }
            }

            return null;
        }

        private void SetThirdNetworkAvailable(CommandItem context)
        {
            bool enabled = false;
            // One flag drives both availability and the enabled state, so both are false when no
            // inventory review view is active.
            context.SetAvailable(enabled = GetThirdExpressionNetwork() != null);
            context.SetEnabled(enabled);
        }

        private void ApplyThirdNetworkStatus(CommandItem context)
        {
            SetThirdNetworkAvailable(context);
            // Enabled ends up following the engine's P(), whatever the lookup found; only
            // availability keeps the lookup's result.
            context.SetEnabled(GetEngine().P());
        }

        private void AddThirdNetworkExpression(CommandItem context)
        {
            if (GetThirdExpressionNetwork() != null)
            {
                GetThirdExpressionNetwork().AddExpression();
            }
        }

        private void RemoveThirdNetworkActiveExpression(CommandItem context)
        {
            if (GetThirdExpressionNetwork() != null)
            {
                GetThirdExpressionNetwork().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// Enabled only when an inventory review view is active and that view reports that its
        /// active expression can be removed.
        /// </summary>
        private void UpdateThirdNetworkRemoveState(CommandItem context)
        {
            SetThirdNetworkAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetThirdExpressionNetwork().CanRemoveActiveExpression);
            }
        }

        /// <summary>
        /// Forwards to ExportCsv when an inventory review view is active.
        /// </summary>
        private void RefreshThirdNetwork(CommandItem context)
        {
            if (GetThirdExpressionNetwork() != null)
            {
                GetThirdExpressionNetwork().ExportCsv();
            }
        }

        /// <summary>
        /// State observation logs: the planning key maps to cjB, the interactive key to cjb, and
        /// everything else to null.
        /// </summary>
        private ExpressionLogView GetFourthExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningStateObservationLog))
                {
                    return GetModelViewContainer().cjB;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractiveStateObservationLog))
                {
                    return GetModelViewContainer().cjb;
                }
            }

            return null;
        }

        private void SetFourthSetAvailable(CommandItem context)
        {
            bool enabled = false;
            context.SetAvailable(enabled = GetFourthExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        private void ApplyFourthSetStatus(CommandItem context)
        {
            SetFourthSetAvailable(context);
            context.SetEnabled(GetEngine().P());
        }

        private void AddFourthSetExpression(CommandItem context)
        {
            if (GetFourthExpressionSet() != null)
            {
                GetFourthExpressionSet().AddExpression();
            }
        }

        private void RemoveFourthSetActiveExpression(CommandItem context)
        {
            if (GetFourthExpressionSet() != null)
            {
                GetFourthExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// Availability comes first; the removal flag then narrows the enabled state only when a
        /// state observation view was found.
        /// </summary>
        private void UpdateFourthSetRemoveState(CommandItem context)
        {
            SetFourthSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetFourthExpressionSet().CanRemoveActiveExpression);
            }
        }

        /// <summary>
        /// Calls ExportLog on the active state observation view; when none is active, nothing
        /// happens.
        /// </summary>
        private void ResetFourthSet(CommandItem context)
        {
            if (GetFourthExpressionSet() != null)
            {
                GetFourthExpressionSet().ExportLog();
            }
        }

        /// <summary>
        /// Task state logs: the planning key maps to cjC, the interactive key to cjc, and
        /// everything else to null.
        /// </summary>
        private TaskStateLogView GetFifthExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningTaskStateLog))
                {
                    return GetModelViewContainer().cjC;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractiveTaskStateLog))
                {
                    return GetModelViewContainer().cjc;
                }
            }

            return null;
        }

        private void SetFifthSetAvailable(CommandItem context)
        {
            bool enabled = false;
            context.SetAvailable(enabled = GetFifthExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        private void ApplyFifthSetStatus(CommandItem context)
        {
            SetFifthSetAvailable(context);
            context.SetEnabled(GetEngine().P());
        }

        private void AddFifthSetExpression(CommandItem context)
        {
            if (GetFifthExpressionSet() != null)
            {
                GetFifthExpressionSet().AddExpression();
            }
        }

        private void RemoveFifthSetActiveExpression(CommandItem context)
        {
            if (GetFifthExpressionSet() != null)
            {
                GetFifthExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// The enabled state requires an active task state view whose active expression can be
        /// removed.
        /// </summary>
        private void UpdateFifthSetRemoveState(CommandItem context)
        {
            SetFifthSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetFifthExpressionSet().CanRemoveActiveExpression);
            }
        }

        /// <summary>
        /// Forwards to ExportLog on the active task state view, if there is one.
        /// </summary>
        private void ResetFifthSet(CommandItem context)
        {
            if (GetFifthExpressionSet() != null)
            {
                GetFifthExpressionSet().ExportLog();
            }
        }

        /// <summary>
        /// Resource info logs: the planning key maps to cjD, the interactive key to cjd, and
        /// everything else to null.
        /// </summary>
        private ResourceInfoLogPresenter GetSixthExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningResourceInfoLog))
                {
                    return GetModelViewContainer().cjD;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractiveResourceInfoLog))
                {
                    return GetModelViewContainer().cjd;
                }
            }

            return null;
        }

        private void SetSixthSetAvailable(CommandItem context)
        {
            bool enabled = false;
            context.SetAvailable(enabled = GetSixthExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        /// <summary>
        /// Calls ExportLog on the active resource info view; no active view means no action.
        /// </summary>
        private void ClearSixthSet(CommandItem context)
        {
            if (GetSixthExpressionSet() != null)
            {
                GetSixthExpressionSet().ExportLog();
            }
        }

        private void ApplySixthSetStatus(CommandItem context)
        {
            SetSixthSetAvailable(context);
            context.SetEnabled(GetEngine().P());
        }

        private void AddSixthSetExpression(CommandItem context)
        {
            if (GetSixthExpressionSet() != null)
            {
                GetSixthExpressionSet().AddExpression();
            }
        }

        /// <summary>
        /// Enabled only while a resource info view is active and it allows removing its active
        /// expression.
        /// </summary>
        private void UpdateSixthSetRemoveState(CommandItem context)
        {
            SetSixthSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetSixthExpressionSet().CanRemoveActiveExpression);
            }
        }

        private void RemoveSixthSetActiveExpression(CommandItem context)
        {
            if (GetSixthExpressionSet() != null)
            {
                GetSixthExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// Periodic output statistic logs: the planning key maps to cjE, the interactive key to
        /// cje, and everything else to null.
        /// </summary>
        private ExpressionLogViewModel GetSeventhExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningPeriodicOutputStatisticLog))
                {
                    return GetModelViewContainer().cjE;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractivePeriodicOutputStatisticLog))
                {
                    return GetModelViewContainer().cje;
                }
            }

            return null;
        }

        private void SetSeventhSetAvailable(CommandItem context)
        {
            bool enabled = false;
            context.SetAvailable(enabled = GetSeventhExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        /// <summary>
        /// Delegates to ExportOutputStatisticsLog on the active view when one is found.
        /// </summary>
        private void ClearSeventhSet(CommandItem context)
        {
            if (GetSeventhExpressionSet() != null)
            {
                GetSeventhExpressionSet().ExportOutputStatisticsLog();
            }
        }

        private void ApplySeventhSetStatus(CommandItem context)
        {
            SetSeventhSetAvailable(context);
            context.SetEnabled(GetEngine().P());
        }

        private void AddSeventhSetExpression(CommandItem context)
        {
            if (GetSeventhExpressionSet() != null)
            {
                GetSeventhExpressionSet().AddExpression();
            }
        }

        private void UpdateSeventhSetRemoveState(CommandItem context)
        {
            SetSeventhSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetSeventhExpressionSet().CanRemoveActiveExpression);
            }
        }

        private void RemoveSeventhSetActiveExpression(CommandItem context)
        {
            if (GetSeventhExpressionSet() != null)
            {
                GetSeventhExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// Periodic state statistic logs: the planning key maps to cjF, the interactive key to cjf,
        /// and everything else to null.
        /// </summary>
        private StateLogViewModel GetEighthExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningPeriodicStateStatisticLog))
                {
                    return GetModelViewContainer().cjF;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractivePeriodicStateStatisticLog))
                {
                    return GetModelViewContainer().cjf;
                }
            }

            return null;
        }

        private void SetEighthSetAvailable(CommandItem context)
        {
            bool enabled = false;
            context.SetAvailable(enabled = GetEighthExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        /// <summary>
        /// Delegates to ExportStateStatisticsLog on the active view when one is found.
        /// </summary>
        private void ClearEighthSet(CommandItem context)
        {
            if (GetEighthExpressionSet() != null)
            {
                GetEighthExpressionSet().ExportStateStatisticsLog();
            }
        }

        private void ApplyEighthSetStatus(CommandItem context)
        {
            SetEighthSetAvailable(context);
            context.SetEnabled(GetEngine().P());
        }

        private void AddEighthSetExpression(CommandItem context)
        {
            if (GetEighthExpressionSet() != null)
            {
                GetEighthExpressionSet().AddExpression();
            }
        }

        private void UpdateEighthSetRemoveState(CommandItem context)
        {
            SetEighthSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetEighthExpressionSet().CanRemoveActiveExpression);
            }
        }

        private void RemoveEighthSetActiveExpression(CommandItem context)
        {
            if (GetEighthExpressionSet() != null)
            {
                GetEighthExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// Periodic tally statistic logs: the planning key maps to cjG, the interactive key to cjg,
        /// and everything else to null.
        /// </summary>
        private TallyLogViewBase GetNinthExpressionSet()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningPeriodicTallyStatisticLog))
                {
                    return GetModelViewContainer().cjG;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.InteractivePeriodicTallyStatisticLog))
                {
                    return GetModelViewContainer().cjg;
                }
            }

            return null;
        }

        private void SetNinthSetAvailable(CommandItem context)
        {
            bool enabled = false;
            context.SetAvailable(enabled = GetNinthExpressionSet() != null);
            context.SetEnabled(enabled);
        }

        /// <summary>
        /// Delegates to ExportTallyCsv on the active view when one is found.
        /// </summary>
        private void ClearNinthSet(CommandItem context)
        {
            if (GetNinthExpressionSet() != null)
            {
                GetNinthExpressionSet().ExportTallyCsv();
            }
        }

        private void ApplyNinthSetStatus(CommandItem context)
        {
            SetNinthSetAvailable(context);
            context.SetEnabled(GetEngine().P());
        }

        private void AddNinthSetExpression(CommandItem context)
        {
            if (GetNinthExpressionSet() != null)
            {
                GetNinthExpressionSet().AddExpression();
            }
        }

        private void UpdateNinthSetRemoveState(CommandItem context)
        {
            SetNinthSetAvailable(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetNinthExpressionSet().CanRemoveActiveExpression);
            }
        }

        private void RemoveNinthSetActiveExpression(CommandItem context)
        {
            if (GetNinthExpressionSet() != null)
            {
                GetNinthExpressionSet().RemoveActiveExpression();
            }
        }

        /// <summary>
        /// True when any of the listed views is active. For the typed lists, the view must also be
        /// the named class. It is also true when the planning changeover matrix is active with its
        /// view present, or when the grid controller exists and the planning schedule is active.
        /// For example, with no such view, no changeover matrix view and the planning schedule
        /// active with a grid controller, the inner return gives true; without the grid controller
        /// it gives false.
        /// </summary>
        private bool HasNoActiveSelection()
        {
            // A list lookup passes only if its result's runtime type is the named class. A null
            // lookup never passes, because an is test is false for null. The whole condition holds
            // only when every listed view is absent or of another type.
            if (GetViewForType42() == null && !(GetActiveTaskGanttView() is PlanAndRiskGanttView) && !(GetResourceGanttView() is PlanRiskResultsPresenter) && GetViewForType45() == null && GetViewForType46() == null && !(FindTaskExpressionView() is global::App.Caching.PlanningLogPanel2) && !(FindRowExpressionView() is global::App.Caching.PlanningLogList) && !(FindResourceExpressionView() is global::App.Caching.PlanningResultsList) && !(FindCategoryExpressionView() is global::App.Adapters.PlanningResultsList) && !(FindGroupingExpressionView() is global::App.Commands.Tables.PlanningResultsList) && !(GetSecondExpressionSet() is global::App.Views2.ProcessTableModel) && !(GetThirdExpressionNetwork() is global::App.Views2.InventoryReviewDetailModel) && !(FindSummaryExpressionView() is global::App.Caching.PlanningListView) && !(GetFirstExpressionList() is global::App.Commands.Tables.PlanningResultLog) && !(GetFourthExpressionSet() is global::App.Commands.Tables.PlanningLogView) && !(GetFifthExpressionSet() is global::App.Commands.Tables.PlanningLogPanel) && !(GetSixthExpressionSet() is global::App.Caching.PlanningLogView2) && !(GetSeventhExpressionSet() is global::App.Caching.PlanningLogView) && !(GetEighthExpressionSet() is global::App.Caching.PlanningLogPanel) && !(GetNinthExpressionSet() is global::App.Caching.PlanningResultsLog) && GetViewForType47() == null && GetViewForType48() == null && GetActivePlanningTableReports() == null && !(CurrentPivotTable() is global::App.Drawing.PlanningDashboard))
            {
                // Reached only when none of the views above is active. When the changeover matrix
                // view exists and PlanningChangeoverMatrix is the active type, this test fails and
                // the method falls through to true.
                if (GetViewForType8() == null || !IsModelViewActive(ModelViewType.PlanningChangeoverMatrix))
                {
                    return GetGridViewController() != null && IsModelViewActive(ModelViewType.PlanningSchedule);
                }
            }

            // Reached when some view in the first test was found, or when the planning changeover
            // matrix case applies.
            return true;
        }

        private void SetNoActiveSelectionState(CommandItem context)
        {
            context.SetEnabled(HasNoActiveSelection());
        }

        private bool HasSelectionContext()
        {
            // True for the operational table view, the target results view, or a task Gantt view
            // of type PlanAndRiskGanttView.
            return GetViewForType42() != null || GetViewForType47() != null || GetActiveTaskGanttView() is PlanAndRiskGanttView;
        }

        private void SetSelectionContextState(CommandItem context)
        {
            context.SetEnabled(HasSelectionContext());
        }

        private void UpdateSelectionState4(CommandItem context)
        {
            // Starting from false means no earlier state carries over. The command ends up enabled
            // if the engine's v(), HasNoActiveSelection or HasSelectionContext is true.
            context.SetEnabled(false);
            if (GetEngine().v())
            {
                context.SetEnabled(true);
            }
            if (HasNoActiveSelection() || HasSelectionContext())
            {
                context.SetEnabled(true);
            }
            // Visibility copies the final enabled flag, so a disabled command is also hidden.
            context.SetVisible(context.IsEnabled());
        }

        private void UpdateInverseSelectionState(CommandItem context)
        {
            // Enabled, current value and availability all take the negation of v(). For example,
            // when v() is true, all three end up false.
            context.SetEnabled(!GetEngine().v());
            context.SetCurrentValue(context.IsEnabled());
            context.SetAvailable(context.IsEnabled());
        }

        /// <summary>
        /// The planning table reports view when it is the active view (the planning half of
        /// CurrentModelPanel), otherwise null; HasNoActiveSelection counts it among the planning
        /// views.
        /// </summary>
        private TableReportController GetActivePlanningTableReports()
        {
            // All three conditions are needed: with a null key, no container or another active
            // view, the planning table reports view is not returned.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningTableReports))
            {
                return GetModelViewContainer().PlanningTableReportsView;
            }

            return null;
        }

        private OperationalFacilityView GetViewForType43()
        {
            // Only the OperationalFacility view type maps to a view here, namely cJp; there is no
            // second variant.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.OperationalFacility))
            {
                return GetModelViewContainer().cJp;
            }

            return null;
        }

        private void SetViewType43Available(CommandItem context)
        {
            // Only the enabled flag is set; availability and visibility keep whatever they had
            // before.
            context.SetEnabled(GetViewForType43() != null);
        }

        private OperationalTableView GetViewForType42()
        {
            // The OperationalTable type maps to cJP. ActiveSelectionView returns the same field
            // for that type.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.OperationalTable))
            {
                return GetModelViewContainer().cJP;
            }

            return null;
        }

        private void SetViewType42Available(CommandItem context)
        {
            // Enabled exactly while the operational table view is active.
            context.SetEnabled(GetViewForType42() != null);
        }

        private TargetResultsView GetViewForType47()
        {
            // The TargetResults type maps to cjI; HasSelectionContext and HasNoActiveSelection
            // both test for it.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.TargetResults))
            {
                return GetModelViewContainer().cjI;
            }

            return null;
        }

        private void SetViewType47Available(CommandItem context)
        {
            context.SetEnabled(GetViewForType47() != null);
        }

        private PerformanceSummaryProvider GetViewForType45()
        {
            // The TargetPerformanceSummary type maps to cjH, with no planning or interactive
            // variant.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.TargetPerformanceSummary))
            {
                return GetModelViewContainer().cjH;
            }

            return null;
        }

        private void SetViewType45Available(CommandItem context)
        {
            context.SetEnabled(GetViewForType45() != null);
        }

        private PerformanceDetailProvider GetViewForType46()
        {
            // The TargetPerformanceDetail type maps to cjh.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.TargetPerformanceDetail))
            {
                return GetModelViewContainer().cjh;
            }

            return null;
        }

        private void SetViewType46Available(CommandItem context)
        {
            context.SetEnabled(GetViewForType46() != null);
        }

        private void SetAvailableForType21(CommandItem context)
        {
            // Asks IsModelViewActive directly and does not look up a view in the container.
            context.SetEnabled(IsModelViewActive(ModelViewType.Definitions));
        }

        private NamedViewsHolder GetViewForType48()
        {
            // The PlanDetailedResultsGrid type maps to cji. HasNoActiveSelection reads this
            // lookup.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.PlanDetailedResultsGrid))
            {
                return GetModelViewContainer().cji;
            }

            return null;
        }

        private void SetNetworkAvailableForType1(CommandItem context)
        {
            // Requires the facility view and a selection that passes A with the IsLabelObject
            // predicate. The && keeps the facility host from being queried while another view is
            // active.
            context.SetEnabled(IsModelViewActive(ModelViewType.Facility) && GetModelViewContainer().cJe.GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelObject)));
        }

        private void AddNetworkMenuItems(CommandItem context)
        {
            // The target network is the context's current value, which ItemCollector reads once
            // for each selected object. Every RelationCommand it queues is passed to HUX inside
            // one CompositeCommand.
            ItemCollector collector = new ItemCollector();
            collector.Context = context;
            collector.Items = new List<IUndoableAction>();
            GetModelViewContainer().cJe.GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(collector.AddItem));
            GetProjectContext().HUX.Execute(new CompositeCommand(collector.Items, (Func<IDisposable>)null));
        }

        private void PromptAndCreateNetwork(CommandItem context)
        {
            ConditionalItemCollector collector = new ConditionalItemCollector();
            collector.Owner = this;
            // The suggested name is a unique name built from "Network", and ValidateNetworkName is
            // passed as the prompt's validator. A null result skips creating the network and
            // linking.
            string name = host.PromptForString(LocalizedStrings.CreateNewNetworkTitle(), LocalizedStrings.CreateNewNetworkPrompt(), ActiveRun.GetFacilityModel().GetUniqueName("Network"), new StringTransform(ValidateNetworkName));
            if (name != null)
            {
                // The network is created before the selection is scanned, because
                // ConditionalItemCollector tests each link's membership against this new element.
                collector.Parent = NetworkElementDefinition.CreateNetworkElement(name, GetServices());
                collector.Items = new List<IUndoableAction>();
                GetModelViewContainer().cJe.GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(collector.AddItem));
                // The composite is executed only when at least one selected link was queued.
                if (collector.Items.Count > 0)
                {
                    GetProjectContext().HUX.Execute(new CompositeCommand(collector.Items, (Func<IDisposable>)null));
                }
            }
        }

        /// <summary>
        /// Returns null for a valid name, or else the message from the first check that fails. The
        /// checks run in order: blank text, general name rules, then the facility model's
        /// identifier rule. For example, "   " trims to length 0 and returns the
        /// must-have-characters text without reaching the other checks.
        /// </summary>
        private string ValidateNetworkName(string name)
        {
            if (name.Trim().Length == 0)
            {
                return LocalizedStrings.NameMustHaveCharacters();
            }
            // The error string is passed by reference so each validator can supply its own
            // message, which is returned unchanged.
            string error = null;
            if (!NameValidator.TryValidateName(name, ref error))
            {
                return error;
            }
            if (!ActiveRun.GetFacilityModel().IsValidIdentifier(name, ref error))
            {
                return error;
            }
            return null;
        }

        private void SetNetworkVisibleState(CommandItem context)
        {
            // One flag drives both visibility and the enabled state, so when the selection fails
            // IsLabelSlot the entry is hidden as well as disabled.
            bool available = IsModelViewActive(ModelViewType.Facility) && GetModelViewContainer().cJe.GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelSlot));
            context.SetVisible(available);
            context.SetEnabled(available);
        }

        /// <summary>
        /// Returns null, and so no submenu, when the selection is empty or fails the IsLabelOwner
        /// predicate. Otherwise candidates are gathered for every selected object first, and then
        /// one menu entry is made per candidate in the order they were found.
        /// </summary>
        private object BuildQuickAddNetworkItems(CommandItem context)
        {
            LinkCandidateCollector collector = new LinkCandidateCollector();
            collector.Owner = this;
            if (GetModelViewContainer().cJe.GetFacilityHost().GetSelection().HasItems())
            {
                if (GetModelViewContainer().cJe.GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelOwner)))
                {
                    collector.Commands = new List<IMenuItem>();
                    collector.Candidates = new List<NetworkElementInstance>();
                    GetModelViewContainer().cJe.GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(collector.CollectCandidates));
                    collector.Candidates.ForEach(new Action<NetworkElementInstance>(collector.AddLinkCommand));
                    // With no qualifying network, the placeholder is added so that the submenu has
                    // an entry before the two trailing ones.
                    if (collector.Commands.Count == 0)
                    {
                        AddNoNetworksMessage(collector.Commands);
                    }
                    // A parameterless CommandMenuItem comes before the QuickAddNewNetwork entry.
                    // Both are appended whether or not candidates were found, so creating a new
                    // network stays reachable.
                    collector.Commands.Add(new CommandMenuItem());
                    collector.Commands.Add(new CommandMenuItem(LocalizedStrings.CreateNewNetworkMenuItem(), DorvetecCommand.QuickAddNewNetwork, (object)null));
                    return collector.Commands;
                }
            }

            return null;
        }

        private void SetQuickAddAvailable(CommandItem context)
        {
            // Enabled only when the facility view is active and the selection passes A with the
            // IsLabelHost predicate.
            context.SetEnabled(IsModelViewActive(ModelViewType.Facility) && GetModelViewContainer().cJe.GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelHost)));
        }

        private void AddNetworkCommandItems(CommandItem context)
        {
            // The counterpart of AddNetworkMenuItems: it queues ConnectItemCommand for links
            // already in the chosen network and runs the composite only when at least one was
            // queued.
            LinkItemCollector collector = new LinkItemCollector();
            collector.Context = context;
            collector.Items = new List<IUndoableAction>();
            GetModelViewContainer().cJe.GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(collector.AddItem));
            if (collector.Items.Count > 0)
            {
                GetProjectContext().HUX.Execute(new CompositeCommand(collector.Items, (Func<IDisposable>)null));
            }
        }

        private void SetNetworkListAvailable(CommandItem context)
        {
            // Visibility depends only on the facility view and the IsLabelLink predicate; the
            // enabled state further requires a non-empty list from BuildNetworkListItems.
            bool available = IsModelViewActive(ModelViewType.Facility) && GetModelViewContainer().cJe.GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelLink));
            context.SetVisible(available);
            if (available)
            {
                // The builder returns object. The cast accepts both its List<IMenuItem> result and
                // null.
                List<IMenuItem> items = (List<IMenuItem>)BuildNetworkListItems(context);
                // Because the builder adds a placeholder when it finds no network, a non-null list
                // always has at least one entry. The enabled state therefore ends up following the
                // builder's IsLabelRef check.
                available = items != null && items.Count > 0;
            }
            context.SetEnabled(available);
        }

        private object BuildNetworkListItems(CommandItem context)
        {
            // Without a selection that passes IsLabelRef, the method returns null. Otherwise it
            // makes one remove entry per distinct network that holds a selected link, or the
            // placeholder if there is none.
            if (GetModelViewContainer().cJe.GetFacilityHost().GetSelection().A(new Predicate<IPositionedObject>(DelegateCache.Instance.IsLabelRef)))
            {
                RemovableLinkCollector collector = new RemovableLinkCollector();
                collector.Commands = new List<IMenuItem>();
                collector.Links = new List<NetworkElementInstance>();
                GetModelViewContainer().cJe.GetFacilityHost().GetSelection().ForEach(new Action<IPositionedObject>(collector.CollectLinks));
                collector.Links.ForEach(new Action<NetworkElementInstance>(collector.AddRemoveCommand));
                if (collector.Commands.Count == 0)
                {
                    AddNoNetworksMessage(collector.Commands);
                }
                return collector.Commands;
            }

            return null;
        }

        private void AddNoNetworksMessage(List<IMenuItem> items)
        {
            // The placeholder carries the NoNetworksToDisplay command and a null value, so
            // choosing it passes no network.
            items.Add(new CommandMenuItem(LocalizedStrings.NoAvailableNetworksMenuPlaceholder(), DorvetecCommand.NoNetworksToDisplay, (object)null));
        }

        private void EnableNetworkCommand(CommandItem context)
        {
            // Keeps the entry shown but never clickable.
            context.SetVisible(true);
            context.SetEnabled(false);
        }

        /// <summary>
        /// Serves both matrix variants: the ChangeoverMatrix type maps to cJl and
        /// PlanningChangeoverMatrix to cJM.
        /// </summary>
        private ChangeoverMatrixView GetViewForType8()
        {
            if (activeViewKey != null && GetModelViewContainer() != null)
            {
                if (activeViewKey == GetModelViewContainer().A(ModelViewType.ChangeoverMatrix))
                {
                    return GetModelViewContainer().cJl;
                }
                else if (activeViewKey == GetModelViewContainer().A(ModelViewType.PlanningChangeoverMatrix))
                {
                    return GetModelViewContainer().cJM;
                }
            }

            return null;
        }

        private void SetViewType8Available(CommandItem context)
        {
            // Tests the two view types with IsModelViewActive instead of calling GetViewForType8.
            context.SetEnabled(IsModelViewActive(ModelViewType.ChangeoverMatrix) || IsModelViewActive(ModelViewType.PlanningChangeoverMatrix));
        }

        private void ExecuteViewCommand(CommandItem context)
        {
            if (GetViewForType8() != null)
            {
                GetViewForType8().AddMatrix();
            }
        }

        /// <summary>
        /// Starts from SetViewType8Available. The command stays enabled only when ad() on the
        /// matrix view is non-null, its Item is a ChangeoverMatrix2, and that matrix's Owner() is
        /// the same object as the view's SelectionContext.
        /// </summary>
        private void UpdateViewCommandState(CommandItem context)
        {
            SetViewType8Available(context);
            if (context.IsEnabled())
            {
                if (GetViewForType8().ad() != null)
                {
                    ChangeoverMatrix2 matrix = GetViewForType8().ad().Item as ChangeoverMatrix2;
                    // Casting both sides to object makes != a reference comparison, whatever
                    // operator overloads exist. An item that is not a ChangeoverMatrix2 also
                    // disables the command, through the null test.
                    if (matrix == null || (object)matrix.Owner() != (object)GetViewForType8().SelectionContext)
                    {
                        context.SetEnabled(false);
                        return;
                    }
                }
                else
                {
                    // With no ad() result there is nothing to act on, so the command is disabled.
                    context.SetEnabled(false);
                }
            }
        }

        private void ExecuteSecondViewCommand(CommandItem context)
        {
            if (GetViewForType8() != null)
            {
                // DeleteSelectedMatrix is forwarded only while one of the two changeover matrix
                // views is active.
                GetViewForType8().DeleteSelectedMatrix();
            }
        }

        private void BeginRenameSelectedItem2(CommandItem context)
        {
            if (GetViewForType8() != null)
            {
                // Calls BeginRenameItemInPlace on the object that aE() returns from the active
                // matrix view.
                GetViewForType8().aE().BeginRenameItemInPlace();
            }
        }

        private void ShowHelpTopic(CommandItem context)
        {
            // Without a host, the help request is silently dropped.
            if (host != null)
            {
                host.ShowHelp();
            }
        }

        /// <summary>
        /// The add-in's Name getter is read inside a catch-all. If it throws, the fixed bracketed
        /// text is returned, so menu building and error messages still get a string.
        /// </summary>
        public string GetDesignAddInName(IDesignAddIn addIn)
        {
            string name = null;
            try
            {
                name = addIn.Name;
            }
            catch
            {
                name = "[Exception in Name getter]";
            }
            return name;
        }

        /// <summary>
        /// Same guard as the name: a throwing Description getter yields the fixed bracketed text.
        /// </summary>
        public string GetDesignAddInDescription(IDesignAddIn addIn)
        {
            string description = null;
            try
            {
                description = addIn.Description;
            }
            catch
            {
                description = "[Exception in Description getter]";
            }
            return description;
        }

        /// <summary>
        /// A throwing Icon getter yields null, so the menu entry is built without an image.
        /// </summary>
        public Image GetDesignAddInIcon(IDesignAddIn addIn)
        {
            Image icon = null;
            try
            {
                icon = addIn.Icon;
            }
            catch
            {
                icon = null;
            }
            return icon;
        }

        /// <summary>
        /// The collection is fetched anew from the services on every call, and
        /// BuildDesignAddInItems calls this for each step of its loop.
        /// </summary>
        private IAddInCollection GetDesignAddIns()
        {
            return DesignContextAccessor.GetModelViewState(GetServices());
        }

        private void ExecuteDesignAddIn(CommandItem context)
        {
            // The add-in runs when HUX.CanUndo() is false, when there is no host to ask, or when the
            // user answers yes; only a "no" answer skips both the run and the HUX.Clear() call.
            if (!GetProjectContext().HUX.CanUndo() || host == null || host.AskYesNoQuestion(LocalizedStrings.LO()))
            {
                // The current value is the index that BuildDesignAddInItems stored. It is used on
                // a freshly fetched collection, so it points to the chosen add-in only while the
                // collection's order is unchanged since the menu was built.
                IDesignAddIn addIn = GetDesignAddIns()[(int)context.GetCurrentValue()];
                if (addIn != null)
                {
                    try
                    {
                        // The scope is pushed before the add-in runs. The using statement disposes
                        // it even when Execute throws, before control reaches the catch.
                        using (CommandManager.ExecutionScope scope = GetCommandDispatcher().BeginScope())
                        {
                            scope.Push();
                            // The add-in receives a new DesignContext that wraps this controller.
                            addIn.Execute(new DesignContext(this));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (host != null)
                        {
                            // The name comes through GetDesignAddInName, so an add-in whose Name
                            // getter also throws still produces a message.
                            string message = string.Format(LocalizedStrings.DesignAddInExceptionError(), GetDesignAddInName(addIn), FormatExceptionDetails(ex));
                            host.NotifyError(message, false);
                        }
                    }
                }
                // HUX.Clear() runs after every accepted attempt, whether the add-in was null,
                // succeeded or threw, because the catch above handles the exception.
                GetProjectContext().HUX.Clear();
            }
        }

        private void ShowDesignAddInsMenu(CommandItem context)
        {
            // The menu's state is decided entirely by UpdateProjectLoadedState.
            UpdateProjectLoadedState(context);
        }

        private void UpdateDesignAddInsState(CommandItem context)
        {
            // Disabled by default. It becomes enabled when the collection is non-empty and
            // GetProjectContext().A() is non-null.
            context.SetEnabled(false);
            if (GetDesignAddIns() != null && GetDesignAddIns().Count > 0)
            {
                context.SetEnabled(GetProjectContext().A() != null);
            }
            // When the engine's aE() is false, the command is both disabled and unavailable,
            // whatever the checks above found.
            if (!GetEngine().aE())
            {
                context.SetEnabled(false);
                context.SetAvailable(false);
            }
        }

        /// <summary>
        /// Returns null when there is no collection. Otherwise it returns an entry list, which can
        /// be empty when every add-in is filtered out.
        /// </summary>
        private object BuildDesignAddInItems(CommandItem context)
        {
            if (GetDesignAddIns() != null)
            {
                List<IMenuItem> items = new List<IMenuItem>();
                for (int i = 0; i < GetDesignAddIns().Count; i++)
                {
                    IDesignAddIn addIn = GetDesignAddIns()[i];
                    // The obsolete test looks for ObsoleteAttribute on the add-in's runtime type,
                    // including inherited ones because of the true argument. The
                    // ShowObsoleteDesignAddIns setting lets obsolete add-ins through.
                    if (GetHostWindow().AppSettingsStorage.ShowObsoleteDesignAddIns || addIn.GetType().GetCustomAttributes(typeof(ObsoleteAttribute), true).Length == 0)
                    {
                        // Add-ins that implement IDesignAddInGuiDetails get no entry in this menu.
                        if (!(addIn is IDesignAddInGuiDetails))
                        {
                            // The entry's value is the index i into the full collection, so
                            // skipped add-ins do not shift later ones. For example, with [obsolete
                            // X, Y] and the setting off, Y's entry carries 1 and
                            // ExecuteDesignAddIn reads element 1.
                            items.Add(new CommandMenuItem(GetDesignAddInName(addIn), DorvetecCommand.RunDesignAddIn, i, GetDesignAddInDescription(addIn), GetDesignAddInIcon(addIn)));
                        }
                    }
                }
                return items;
            }

            return null;
        }

        /// <summary>
        /// Guards the model helper's Name getter the same way as for design add-ins.
        /// </summary>
        public string GetModelHelperAddInName(IModelHelperAddIn addIn)
        {
            string name = null;
            try
            {
                name = addIn.Name;
            }
            catch
            {
                name = "[Exception in Name getter]";
            }
            return name;
        }

        public string GetModelHelperAddInDescription(IModelHelperAddIn addIn)
        {
            string description = null;
            try
            {
                description = addIn.Description;
            }
            catch
            {
                description = "[Exception in Description getter]";
            }
            return description;
        }

        /// <summary>
        /// A throwing Icon getter gives null, so the entry is still built.
        /// </summary>
        public Image GetModelHelperAddInIcon(IModelHelperAddIn addIn)
        {
            Image icon = null;
            try
            {
                icon = addIn.Icon;
            }
            catch
            {
                icon = null;
            }
            return icon;
        }

        private IModelHelperCollection GetModelHelpers()
        {
            // Fetched anew from the services on each call; BuildModelHelperItems calls it on every
            // loop pass.
            return ModelHelperAddInManager.GetStoreFrom(GetServices());
        }

        private void ToggleModelHelperAddIn(CommandItem context)
        {
            // Unboxes the entry's value. Guid.Empty is the value of the "no helpers" placeholder,
            // so choosing that entry does nothing, and neither does any toggle while ActiveRun is
            // null.
            Guid addInId = (Guid)context.GetCurrentValue();
            if (ActiveRun != null && addInId != Guid.Empty)
            {
                // When HUX.IsLocked() is false the user must confirm first; a "no" leaves the add-in
                // state unchanged. With no host, the toggle goes ahead without asking.
                if (!GetProjectContext().HUX.IsLocked() && host != null && !host.AskYesNoQuestion(LocalizedStrings.EnableModelingHelperSuspendUndoRedoQuestion()))
                {
                    return;
                }
                // Toggles the add-in: an enabled one is disabled and the method returns; otherwise
                // EnableForModel turns it on.
                ModelHelperAddInManager manager = ActiveRun.GetFacilityModel().GetProjectSaver();
                if (manager.IsAddInEnabled(addInId))
                {
                    manager.DisableAddIn(addInId);
                    return;
                }
                manager.EnableForModel(addInId);
            }
        }

        private void ShowModelHelperMenu(CommandItem context)
        {
            // State is taken entirely from UpdateProjectLoadedState.
            UpdateProjectLoadedState(context);
        }

        private void UpdateModelHelperState(CommandItem context)
        {
            context.SetEnabled(false);
            if (GetModelHelpers() != null)
            {
                // Enabled only when the helper collection exists, GetProjectContext().A() is
                // non-null and a run is active.
                context.SetEnabled(GetProjectContext().A() != null && ActiveRun != null);
            }
            // When the engine's Bh() is false, the command is forced to be disabled and
            // unavailable, overriding the checks above.
            if (!GetEngine().Bh())
            {
                context.SetEnabled(false);
                context.SetAvailable(false);
            }
        }

        /// <summary>
        /// Returns null without a helper collection or an active run. Otherwise it returns one
        /// entry per helper, carrying its UniqueID and its current enabled state from the project
        /// saver.
        /// </summary>
        private object BuildModelHelperItems(CommandItem context)
        {
            if (GetModelHelpers() != null && ActiveRun != null)
            {
                List<IMenuItem> items = new List<IMenuItem>();
                if (GetModelHelpers().Count == 0)
                {
                    // When there are no helpers, only this placeholder is listed. Its value is
                    // Guid.Empty, which ToggleModelHelperAddIn ignores.
                    items.Add(new CommandMenuItem(LocalizedStrings.NoModelingHelperAddInTitle(), DorvetecCommand.EnableModelingHelperAddIn, Guid.Empty, false, LocalizedStrings.NoModelingHelperAddInDescription(), true, (Image)null));
                }
                for (int i = 0; i < GetModelHelpers().Count; i++)
                {
                    IModelHelperAddIn addIn = GetModelHelpers()[i];
                    // Each entry reflects the helper's enabled state for the active run at the
                    // moment the menu is built.
                    bool enabled = ActiveRun.GetFacilityModel().GetProjectSaver().IsAddInEnabled(addIn.UniqueID);
                    items.Add(new CommandMenuItem(GetModelHelperAddInName(addIn), DorvetecCommand.EnableModelingHelperAddIn, addIn.UniqueID, enabled, GetModelHelperAddInDescription(addIn), true, GetModelHelperAddInIcon(addIn)));
                }
                return items;
            }

            return null;
        }

        public TablesViewModel GetGridDataViewForType9()
        {
            // Only the Table view type maps here, to cJm; ActiveSelectionView returns the same
            // field for that type.
            if (activeViewKey != null && GetModelViewContainer() != null && activeViewKey == GetModelViewContainer().A(ModelViewType.Table))
            {
                return GetModelViewContainer().cJm;
            }

            return null;
        }

        /// <summary>
        /// Serves the Table view (cJm) and the OperationalTable view (cJP) through their shared
        /// base type, and returns null for anything else.
        /// </summary>
        internal TableSelectionControllerBase ActiveSelectionView
        {
            get
            {
                if (activeViewKey != null && GetModelViewContainer() != null)
                {
                    if (activeViewKey == GetModelViewContainer().A(ModelViewType.Table))
                    {
                        return GetModelViewContainer().cJm;
                    }
                    else if (activeViewKey == GetModelViewContainer().A(ModelViewType.OperationalTable))
                    {
                        return GetModelViewContainer().cJP;
                    }
                }

                return null;
            }
        }

        private void UpdateOwnedSelectionState(CommandItem context)
        {
            // Each later check runs only if the previous one left the command enabled, so ad() is
            // known to be non-null when the second and third checks dereference it.
            SetCurrentItemEnabled(context);
            if (context.IsEnabled())
            {
                context.SetEnabled(GetModelViewContainer().cJm.ad() != null);
            }
            if (context.IsEnabled())
            {
                // Requires the table's ad() result to be owned by the view's SelectionContext.
                context.SetEnabled(GetModelViewContainer().cJm.ad().IsOwnedBy(GetModelViewContainer().cJm.SelectionContext));
            }
            if (context.IsEnabled())
            {
                // The last check requires that the bZ() result of ad() reports IsInput.
                context.SetEnabled(GetModelViewContainer().cJm.ad().bZ().IsInput());
            }
        }

        private void UpdateDataProviderState(CommandItem context)
        {
            UpdateOwnedSelectionState(context);
            if (context.IsEnabled())
            {
                // Additionally requires that GridDataStore has a state for these services with at
                // least one entry; the store is queried twice.
                context.SetEnabled(GridDataStore.GetState(GetServices()) != null && GridDataStore.GetState(GetServices()).Count > 0);
            }
        }

        private void SetGridDataProvider(CommandItem context)
        {
            if (GetGridDataViewForType9() != null)
            {
                // The current value is converted with as, so a value that is not an
                // IGridDataProvider is passed on as null.
                GetGridDataViewForType9().ExportGridData(context.GetCurrentValue() as IGridDataProvider);
            }
        }

        private void OpenFirstSelectionDialog(CommandItem context)
        {
            // The rows come from the facility model's tables in import order.
            ViewRowList rows = new ViewRowList(this, ActiveRun.GetFacilityModel().GetTables().GetImportOrderedTables());
            // Without a close callback the row editor is shown as a dialog and lets go of the
            // rows once it closes.
            new RepeatingPropertyController(this, rows).Show((Action<bool>)null);
        }

        private void OpenSecondSelectionDialog(CommandItem context)
        {
            // Uses the tables in export order and opens the same property controller, also without
            // a close callback.
            TableExportCollection exports = new TableExportCollection(this, ActiveRun.GetFacilityModel().GetTables().GetExportOrderedTables());
            new RepeatingPropertyController(this, exports).Show((Action<bool>)null);
        }

        private void SetHasFirstItemsState(CommandItem context)
        {
            // The null-conditional chain makes the comparison false when there is no run or no
            // facility model, so the command is disabled. Otherwise it is enabled from one table
            // upward.
            context.SetEnabled(ActiveRun?.GetFacilityModel()?.GetTables().Count > 0);
        }

        private void SetHasSecondItemsState(CommandItem context)
        {
            // Uses the same condition as the first dialog, so the two dialog commands are always
            // enabled together.
            context.SetEnabled(ActiveRun?.GetFacilityModel()?.GetTables().Count > 0);
        }

        /// <summary>
        /// Adds each selected link to the network chosen in the menu (AddNetworkMenuItems); links
        /// already in it are left out.
        /// </summary>
        private sealed class ItemCollector
        {
            public CommandItem Context;
            public List<IUndoableAction> Items;

            internal void AddItem(IPositionedObject item)
            {
                // The chosen network is read from the context for each selected object. A value
                // that is not a NetworkElementInstance queues nothing.
                NetworkElementInstance network = Context.GetCurrentValue() as NetworkElementInstance;
                IPathSegment segment = item as IPathSegment;
                // Selected objects that are not path segments are skipped, as are links the
                // network already holds, so no duplicate relation is queued.
                if (network != null && segment != null && !network.ContainsLink(segment.GetLink()))
                {
                    Items.Add(new App.Edits.RelationCommand(network, segment.GetLink()));
                }
            }
        }

        /// <summary>
        /// Adds each selected link to the network just created for them (PromptAndCreateNetwork).
        /// </summary>
        private sealed class ConditionalItemCollector
        {
            public ProjectController Owner;
            /// <summary>
            /// The network must be set before ForEach calls AddItem, because AddItem dereferences
            /// it without a check.
            /// </summary>
            public NetworkElementInstance Parent;
            public List<IUndoableAction> Items;

            internal void AddItem(IPositionedObject item)
            {
                IPathSegment segment = item as IPathSegment;
                if (segment != null && !Parent.ContainsLink(segment.GetLink()))
                {
                    Items.Add(new App.Edits.RelationCommand(Parent, segment.GetLink()));
                }
            }
        }

        /// <summary>
        /// Lists the facility's networks that a selected link is not in yet, each once, as the
        /// add-link-to-network menu (BuildQuickAddNetworkItems).
        /// </summary>
        private sealed class LinkCandidateCollector
        {
            /// <summary>
            /// Gives access to ActiveRun, whose facility elements are scanned for every selected
            /// segment.
            /// </summary>
            public ProjectController Owner;
            public List<IMenuItem> Commands;
            public List<NetworkElementInstance> Candidates;

            internal void CollectCandidates(IPositionedObject item)
            {
                IPathSegment segment = item as IPathSegment;
                if (segment == null)
                {
                    return;
                }
                // Every element of the facility model is examined for each selected segment, so
                // the work grows with the selection size times the element count.
                foreach (App.Elements.Element element in Owner.ActiveRun.GetFacilityModel().Elements3)
                {
                    NetworkElementInstance network = element as NetworkElementInstance;
                    // Networks that report IsLinksReference, or that already hold the link, are
                    // excluded. The Contains test keeps each network once, in order of first
                    // discovery.
                    if (network != null && !network.IsLinksReference() && !network.ContainsLink(segment.GetLink()) && !Candidates.Contains(network))
                    {
                        Candidates.Add(network);
                    }
                }
            }

            internal void AddLinkCommand(NetworkElementInstance network)
            {
                // The entry shows the network's instance name and carries the network itself as
                // its value.
                Commands.Add(new CommandMenuItem(network.InstanceName, DorvetecCommand.AddLinkToNetwork, network));
            }
        }

        /// <summary>
        /// Takes each selected link out of the network chosen in the menu (AddNetworkCommandItems);
        /// links not in it are left out.
        /// </summary>
        private sealed class LinkItemCollector
        {
            public CommandItem Context;
            public List<IUndoableAction> Items;

            internal void AddItem(IPositionedObject item)
            {
                // The chosen network comes from the context's current value, as in ItemCollector.
                NetworkElementInstance network = Context.GetCurrentValue() as NetworkElementInstance;
                IPathSegment segment = item as IPathSegment;
                // Only links the network currently holds are queued, so selected links outside it
                // produce no action.
                if (network != null && segment != null && network.ContainsLink(segment.GetLink()))
                {
                    Items.Add(new App.EditHelpers.ConnectItemCommand(network, segment.GetLink()));
                }
            }
        }

        /// <summary>
        /// Lists the networks a selected link is in, each once, as the remove-link-from-network
        /// menu (BuildNetworkListItems).
        /// </summary>
        private sealed class RemovableLinkCollector
        {
            public List<IMenuItem> Commands;
            public List<NetworkElementInstance> Links;

            internal void CollectLinks(IPositionedObject item)
            {
                IPathSegment segment = item as IPathSegment;
                if (segment == null)
                {
                    return;
                }
                // Gathers the networks linked to each selected segment's link. Segments that share
                // a network add it only once, because of the Contains test below.
                foreach (NetworkElementInstance network in segment.GetLink().LinkedElementsWithRunSpace(false))
                {
                    if (!network.IsLinksReference() && !Links.Contains(network))
                    {
                        Links.Add(network);
                    }
                }
            }

            internal void AddRemoveCommand(NetworkElementInstance network)
            {
                // The entry shows the network's instance name and carries the network as its
                // value.
                Commands.Add(new CommandMenuItem(network.InstanceName, DorvetecCommand.RemoveLinkFromNetwork, network));
            }
        }
    }
}
