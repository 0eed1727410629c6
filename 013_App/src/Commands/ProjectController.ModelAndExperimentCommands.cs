/*
 * Supplies the state readers and action handlers for commands that act on the current model run
 * and its status units, currency settings, selected work-day and work-period exception rows in the
 * resource Gantt view, compare-to models, new objects, and experiments with their add-ins. The
 * Write handlers fill a CommandItem's enabled, available, visible and current-value state from the
 * run or experiment. The matching action handlers read the item's current value back and pass the
 * change to the project context's HUX, either as a command object or as a ChangeValue call. Row
 * edits go through small binding objects that hold the controller and the command item, and are
 * applied to each selected row inside one HUX scope. Experiment runs first check bound-table
 * importing, duplicate scenario names and add-in confirmation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Subdermal;
using GalteZa.Extensions;
using AddInRegistry;
using AgentModel;
using App.Adapters;
using App.Adapters2;
using App.Bindings;
using App.Caching;
using App.Commands;
using App.Commands.Tables;
using App.Definitions;
using App.Diagnostics;
using App.EditHelpers;
using App.Edits;
using App.Elements2;
using App.Experimentation;
using App.ListViews;
using App.Memory;
using App.Model;
using App.ResourceLogs;
using App.Storage;
using App.Support2;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using PropertyGrid;
using CreateObjectCommand = App.Adapters.CreateObjectCommand;
using AddObjectCommand = App.Edits.AddObjectCommand;

namespace Commands
{
    internal sealed partial class ProjectController : IDisposable
    {
        /// <summary>
        /// Clears the command to an empty string first, so that when r() returns null or the run
        /// has no settings the field shows nothing. Otherwise it shows the settings' status area
        /// units.
        /// </summary>
        private void WriteModelName(CommandItem oa)
        {
            oa.SetCurrentValue(string.Empty);
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                oa.SetCurrentValue(ob.GetSettings().GetStatusAreaUnits());
            }
        }
        /// <summary>
        /// Returns UnitConverter.A's result for the fixed unit type 11, using the active run's
        /// currency options. When there is no active run the options are null. The command item
        /// itself is not read.
        /// </summary>
        private object GetEnumUnitValue(CommandItem oa)
        {
            return UnitConverter.A((Dorvetec.DorvetecEnums.UnitType)11, ActiveRun?.GetCurrencyOptions(), UnitConverter.lxo.eTW);
        }
        /// <summary>
        /// Sends the command's text to the run as a SetCaptionCommand for the active experiment,
        /// through HUX. Nothing happens without a run and its settings. The value is read with
        /// ToString, so the item must hold a value when this runs.
        /// </summary>
        private void SetModelName(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                GetProjectContext().HUX.Execute(new SetCaptionCommand(ob, GetActiveExperiment(), oa.GetCurrentValue().ToString()));
            }
        }
        /// <summary>
        /// Same clear-then-fill pattern as WriteModelName, showing the status area flow rate units.
        /// </summary>
        private void WriteModelNote(CommandItem oa)
        {
            oa.SetCurrentValue(string.Empty);
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                oa.SetCurrentValue(ob.GetSettings().GetStatusAreaFlowRateUnits());
            }
        }
        /// <summary>
        /// Returns UnitConverter.A's result for unit type 12 with the active run's currency
        /// options, or null options when there is no active run.
        /// </summary>
        private object GetAltUnitValue(CommandItem oa)
        {
            return UnitConverter.A((Dorvetec.DorvetecEnums.UnitType)12, ActiveRun?.GetCurrencyOptions(), UnitConverter.lxo.eTW);
        }
        /// <summary>
        /// Sends the command's text to the run as a SetToolTipCommand for the active experiment,
        /// through HUX. It needs a run with settings.
        /// </summary>
        private void SetModelNote(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                GetProjectContext().HUX.Execute(new SetToolTipCommand(ob, GetActiveExperiment(), oa.GetCurrentValue().ToString()));
            }
        }
        /// <summary>
        /// Clears the field, then shows the status volume units when a run with settings exists.
        /// </summary>
        private void WriteModelTag(CommandItem oa)
        {
            oa.SetCurrentValue(string.Empty);
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                oa.SetCurrentValue(ob.GetSettings().GetStatusVolumeUnits());
            }
        }
        /// <summary>
        /// Returns UnitConverter.A's result for unit type 6 with the active run's currency options,
        /// if any.
        /// </summary>
        private object GetTagUnitValue(CommandItem oa)
        {
            return UnitConverter.A((Dorvetec.DorvetecEnums.UnitType)6, ActiveRun?.GetCurrencyOptions(), UnitConverter.lxo.eTW);
        }
        /// <summary>
        /// Sends the command's text to the run as a SetSuffixCommand through HUX. It needs a run
        /// with settings.
        /// </summary>
        private void SetModelTag(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                GetProjectContext().HUX.Execute(new SetSuffixCommand(ob, GetActiveExperiment(), oa.GetCurrentValue().ToString()));
            }
        }
        /// <summary>
        /// Clears the field, then shows the status volume flow rate units when a run with settings
        /// exists.
        /// </summary>
        private void WriteModelLabel(CommandItem oa)
        {
            oa.SetCurrentValue(string.Empty);
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                oa.SetCurrentValue(ob.GetSettings().GetStatusVolumeFlowRateUnits());
            }
        }
        /// <summary>
        /// Returns UnitConverter.A's result for unit type 8 with the active run's currency options,
        /// if any.
        /// </summary>
        private object GetLabelUnitValue(CommandItem oa)
        {
            return UnitConverter.A((Dorvetec.DorvetecEnums.UnitType)8, ActiveRun?.GetCurrencyOptions(), UnitConverter.lxo.eTW);
        }
        /// <summary>
        /// Sends the command's text to the run as a SetFilterCommand through HUX. It needs a run
        /// with settings.
        /// </summary>
        private void SetModelLabel(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                GetProjectContext().HUX.Execute(new SetFilterCommand(ob, GetActiveExperiment(), oa.GetCurrentValue().ToString()));
            }
        }
        /// <summary>
        /// Clears the field, then shows the status mass units when a run with settings exists.
        /// </summary>
        private void WriteModelOwner(CommandItem oa)
        {
            oa.SetCurrentValue(string.Empty);
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                oa.SetCurrentValue(ob.GetSettings().GetStatusMassUnits());
            }
        }
        /// <summary>
        /// Returns UnitConverter.A's result for unit type 7 with the active run's currency options,
        /// if any.
        /// </summary>
        private object GetOwnerUnitValue(CommandItem oa)
        {
            return UnitConverter.A((Dorvetec.DorvetecEnums.UnitType)7, ActiveRun?.GetCurrencyOptions(), UnitConverter.lxo.eTW);
        }
        /// <summary>
        /// Sends the command's text to the run as a SetUnitCommand through HUX. It needs a run with
        /// settings.
        /// </summary>
        private void SetModelOwner(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                GetProjectContext().HUX.Execute(new SetUnitCommand(ob, GetActiveExperiment(), oa.GetCurrentValue().ToString()));
            }
        }
        /// <summary>
        /// Clears the field, then shows the status mass flow rate units when a run with settings
        /// exists.
        /// </summary>
        private void WriteModelVersion(CommandItem oa)
        {
            oa.SetCurrentValue(string.Empty);
            ExperimentRunner ob = r();
            if (ob != null && ob.GetSettings() != null)
            {
                oa.SetCurrentValue(ob.GetSettings().GetStatusMassFlowRateUnits());
            }
        }
        /// <summary>
        /// Returns UnitConverter.A's result for unit type 9 with the active run's currency options,
        /// if any.
        /// </summary>
        private object GetVersionUnitValue(CommandItem oa)
        {
            return UnitConverter.A((Dorvetec.DorvetecEnums.UnitType)9, ActiveRun?.GetCurrencyOptions(), UnitConverter.lxo.eTW);
        }
        /// <summary>
        /// The enabled state first follows whether r() returns a run. A false result from
        /// GetEngine().ao() then overrides it, so the command is both disabled and unavailable
        /// whatever the run.
        /// </summary>
        private void WriteCanSaveFlag(CommandItem oa)
        {
            oa.SetEnabled(r() != null);
            if (!GetEngine().ao())
            {
                oa.SetAvailable(false);
                oa.SetEnabled(false);
            }
        }
        /// <summary>
        /// Sets the default currency of the run's currency filter from the command's text. Nothing
        /// is written when there is no run.
        /// </summary>
        private void WriteCurrencyDefault(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null)
            {
                // Keeps at most the first three characters after trimming. For example, " USD
                // dollars " becomes "USD", and "EU" stays "EU".
                string od = new string(oa.GetCurrentValue().ToString().Trim().Take(3).ToArray());
                // Only a code that CurrencyConverter.b accepts is written; any other text is
                // dropped without a message.
                if (CurrencyConverter.b(od))
                {
                    // HUX receives the filter, the label "Default Currency", the filter's current
                    // default and the new three-character code, with a setter delegate that
                    // applies it.
                    GetProjectContext().HUX.ChangeValue<string, CurrencyFilterStore>(ob.GetCurrencyOptions().CurrencyFilter as CurrencyFilterStore, "Default Currency", ob.GetCurrencyOptions().CurrencyFilter.DefaultCurrency, od, DelegateCache.Instance.SetStringValue);
                }
            }
        }
        /// <summary>
        /// Starts disabled with a null value, and turns on and shows the filter's default currency
        /// only when a run exists.
        /// </summary>
        private void WriteCurrencyFilter(CommandItem oa)
        {
            oa.SetCurrentValue(null);
            oa.SetEnabled(false);
            ExperimentRunner ob = r();
            if (ob != null)
            {
                oa.SetEnabled(true);
                oa.SetCurrentValue(ob.GetCurrencyOptions().CurrencyFilter.DefaultCurrency);
            }
        }
        /// <summary>
        /// Lists the currency codes offered by CurrencyConverter.A, mapped to strings through the
        /// shared GetStringValue delegate.
        /// </summary>
        private object GetCurrencyCodes(CommandItem oa)
        {
            return CurrencyConverter.A().Select<LookupResult, string>(DelegateCache.Instance.GetStringValue).ToArray();
        }
        /// <summary>
        /// Lets the user edit the run's currency exchange rates in a data-list dialog and writes
        /// them back as one command. It needs both a run and a host.
        /// </summary>
        private void ShowCurrencyConversions(CommandItem oa)
        {
            ExperimentRunner ob = r();
            if (ob != null && host != null)
            {
                // The dialog edits a binding list built from the run's current conversions, so
                // cancelling leaves the run's own conversions untouched.
                var oc = new ExchangeRateBindingList(
                     ob.UnitConversions.CurrencyConversions.Conversions.Select<ICurrencyConversion, CurrencyExchangeRate>(DelegateCache.Instance.ToCurrencyExchangeRate), ob.UnitConversions.CurrencyConversions as ProjectContext);
                // Comparing the nullable result with true means both a false and a null dialog
                // result skip the update.
                if (host.PromptWithDataList(oc, LocalizedStrings.SetCurrencyExchangeRatesDialogTitle, LocalizedStrings.SetCurrencyExchangeRatesDialogHeading, true, false) == true)
                {
                    // Converts the edited rows back and keeps only those that pass HasCurrencyInfo
                    // and IsNotBaseCurrency. Rows failing either filter are left out of the new
                    // conversion list.
                    var od = oc.Select<CurrencyExchangeRate, ICurrencyConversion>(DelegateCache.Instance.FromCurrencyExchangeRate).Where(DelegateCache.Instance.HasCurrencyInfo).Where(DelegateCache.Instance.IsNotBaseCurrency).ToList();
                    // The filtered list goes to HUX as a ChangeConversionsCommand for the run's
                    // currency conversions.
                    GetProjectContext().HUX.Execute(new ChangeConversionsCommand(ob, ob.UnitConversions.CurrencyConversions as ProjectContext, od));
                }
            }
        }
        /// <summary>
        /// Enables the command only when r() returns a run.
        /// </summary>
        private void WriteHasModelFlag(CommandItem oa)
        {
            oa.SetEnabled(r() != null);
        }
        /// <summary>
        /// Returns true only when the resource Gantt view exists, has at least one selected object,
        /// and every selected object is a TableRow whose Count is 3. Two such rows still return
        /// true; handlers that need exactly one row also check the selection count.
        /// </summary>
        private bool HasSingleRowSelection()
        {
            ResourceGanttBase ob = GetResourceGanttView();
            if (ob == null || ob.SelectedObjects == null || ob.SelectedObjects.Count() == 0)
            {
                return false;
            }
            foreach (object oe in ob.SelectedObjects)
            {
                TableRow od = oe as TableRow;
                if (od == null || od.Count != 3)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Always disables the command, whatever the selection.
        /// </summary>
        private void DisableFlag(CommandItem oa)
        {
            oa.SetEnabled(false);
        }
        /// <summary>
        /// Enables the command only for exactly one selected row that passes HasSingleRowSelection.
        /// It then shows that row's time value.
        /// </summary>
        private void WriteTimeValueSingle(CommandItem oa)
        {
            oa.SetEnabled(HasSingleRowSelection() && GetResourceGanttView().SelectedObjects.Count() == 1);
            if (oa.IsEnabled())
            {
                // Finds the row's property through the IsWorkDayDate delegate. When the property
                // is not an ITimeProperty, the value becomes null.
                var ob = (GetResourceGanttView().SelectedObjects.First() as TableRow).A(DelegateCache.Instance.IsWorkDayDate, RuleOrigin.Cod) as ITimeProperty;
                if (ob != null)
                {
                    oa.SetCurrentValue(ob.TimeValue);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Writes a new date to the single selected work-day row. The item's value must be a
        /// DateTime, and the row must already hold a time value; otherwise nothing changes.
        /// </summary>
        private void SetDateFromSelection(CommandItem oa)
        {
            if (HasSingleRowSelection() == true && GetResourceGanttView().SelectedObjects.Count() == 1)
            {
                var ob = (GetResourceGanttView().SelectedObjects.First() as TableRow).A(DelegateCache.Instance.IsWorkDayDateEntry, RuleOrigin.Cod) as ITimeProperty;
                if (ob != null && oa.GetCurrentValue() is DateTime)
                {
                    if (ob.TimeValue.HasValue == true)
                    {
                        // The old value goes to HUX as invariant-culture text, and the new one as
                        // the DateTime's default ToString text. SetDateValue applies it under the
                        // name "Date".
                        GetProjectContext().HUX.ChangeValue<string, ITimeProperty>(ob, "Date", ob.TimeValue.Value.ToString(CultureInfo.InvariantCulture), oa.GetCurrentValue().ToString(), DelegateCache.Instance.SetDateValue);
                    }
                }
            }
        }
        private void WriteSelectedText(CommandItem oa)
        {
            DisableFlag(oa);
            if (oa.IsEnabled() == true)
            {
                // CommonValueFinder.GetCommonValue receives AddSelectionChanged as the way to
                // visit the selected rows, and GetDayPattern as the reader for each row.
                var ob = CommonValueFinder.GetCommonValue<string, TableRow>(AddSelectionChanged, DelegateCache.Instance.GetDayPattern);
                // A blank or whitespace common value is shown as null rather than as the text.
                if (string.IsNullOrWhiteSpace(ob) == false)
                {
                    oa.SetCurrentValue(ob);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Lists the source name of every day pattern in the active run's environment, in the
        /// environment's order.
        /// </summary>
        private object GetCategoryList(CommandItem oa)
        {
            return new List<string>(ActiveRun.GetFacilityModel().GetEnvironment().GetDayPatterns().Select<DayPattern2, string>(DelegateCache.Instance.GetSourceName));
        }
        /// <summary>
        /// Applies the command's day pattern to each selected row. The binding holds this
        /// controller and the command item so its row method can reach both.
        /// </summary>
        private void ApplySelectedRows(CommandItem oa)
        {
            var ob = new DayPatternBinding();
            ob.Owner = this;
            ob.Source = oa;
            // AddSelectionChanged casts every selected object to TableRow, and this check has
            // already proved each one is a TableRow with Count 3.
            if (HasSingleRowSelection())
            {
                AddSelectionChanged(ob.BindDayPattern);
            }
        }
        private void DisableTextFlag(CommandItem oa)
        {
            DisableFlag(oa);
            if (oa.IsEnabled() == true)
            {
                // Reads the selected rows' common description through the same row walk, using the
                // GetDescription delegate.
                var ob = CommonValueFinder.GetCommonValue<string, TableRow>(AddSelectionChanged, DelegateCache.Instance.GetDescription);
                if (string.IsNullOrWhiteSpace(ob) == false)
                {
                    oa.SetCurrentValue(ob);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Applies the command's text as the description of each selected row, through a
        /// DescriptionBinding. It runs only when HasSingleRowSelection passes.
        /// </summary>
        private void ApplyRowText(CommandItem oa)
        {
            var ob = new DescriptionBinding();
            ob.Owner = this;
            ob.Source = oa;
            if (HasSingleRowSelection())
            {
                AddSelectionChanged(ob.BindDescription);
            }
        }
        /// <summary>
        /// Calls the action once for each selected row inside a single HUX scope. The using block
        /// closes the scope even if an action throws part way.
        /// </summary>
        private void AddSelectionChanged(Action<TableRow> oa)
        {
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                foreach (TableRow ob in SelectedRecords())
                {
                    oa(ob);
                }
            }
        }
        /// <summary>
        /// Yields the selected objects cast to TableRow, or an empty sequence without a Gantt view.
        /// Cast throws InvalidCastException on any object that is not a TableRow.
        /// </summary>
        private IEnumerable<TableRow> SelectedRecords()
        {
            if (GetResourceGanttView() != null)
            {
                return GetResourceGanttView().SelectedObjects.Cast<TableRow>();
            }
            return Enumerable.Empty<TableRow>();
        }
        /// <summary>
        /// Same test as HasSingleRowSelection, except each selected row must have a Count of 6.
        /// This tells the work-period rows apart from the Count-3 rows.
        /// </summary>
        private bool HasSingleRowSelectionSix()
        {
            ResourceGanttBase ob = GetResourceGanttView();
            if (ob == null || ob.SelectedObjects == null || ob.SelectedObjects.Count() == 0)
            {
                return false;
            }
            foreach (object oe in ob.SelectedObjects)
            {
                TableRow od = oe as TableRow;
                if (od == null || od.Count != 6)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Always disables the command.
        /// </summary>
        private void DisableFlagSix(CommandItem oa)
        {
            oa.SetEnabled(false);
        }
        /// <summary>
        /// Enables the command only for exactly one selected Count-6 row, then shows its start time
        /// from the IsStartTimeProperty lookup. The value is null when no ITimeProperty is found.
        /// </summary>
        private void WriteTimeSingleSix(CommandItem oa)
        {
            oa.SetEnabled(HasSingleRowSelectionSix() && GetResourceGanttView().SelectedObjects.Count() == 1);
            if (oa.IsEnabled())
            {
                var ob = (GetResourceGanttView().SelectedObjects.First() as TableRow).A(DelegateCache.Instance.IsStartTimeProperty, RuleOrigin.Cod) as ITimeProperty;
                if (ob != null)
                {
                    oa.SetCurrentValue(ob.TimeValue);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Writes a new start time to the single selected Count-6 row. The item's value must be a
        /// DateTime, and the row must already hold a time.
        /// </summary>
        private void SetStartFromSelection(CommandItem oa)
        {
            if (HasSingleRowSelectionSix() == true && GetResourceGanttView().SelectedObjects.Count() == 1)
            {
                var ob = (GetResourceGanttView().SelectedObjects.First() as TableRow).A(DelegateCache.Instance.IsStartTimeEntry, RuleOrigin.Cod) as ITimeProperty;
                if (ob != null && oa.GetCurrentValue() is DateTime)
                {
                    if (ob.TimeValue.HasValue == true)
                    {
                        // As in SetDateFromSelection, the old value is invariant-culture text and
                        // the new one is the DateTime's ToString text. The name passed is "Start".
                        GetProjectContext().HUX.ChangeValue<string, ITimeProperty>(ob, "Start", ob.TimeValue.Value.ToString(CultureInfo.InvariantCulture), oa.GetCurrentValue().ToString(), DelegateCache.Instance.SetStartTimeValue);
                    }
                }
            }
        }
        /// <summary>
        /// Enables the command only for exactly one selected Count-6 row, then shows its end time
        /// from the IsEndTimeProperty lookup, or null.
        /// </summary>
        private void WriteMarkerSingle(CommandItem oa)
        {
            oa.SetEnabled(HasSingleRowSelectionSix() && GetResourceGanttView().SelectedObjects.Count() == 1);
            if (oa.IsEnabled())
            {
                var ob = (GetResourceGanttView().SelectedObjects.First() as TableRow).A(DelegateCache.Instance.IsEndTimeProperty, RuleOrigin.Cod) as ITimeProperty;
                if (ob != null)
                {
                    oa.SetCurrentValue(ob.TimeValue);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Writes a new end time to the single selected Count-6 row under the name "End". It needs
        /// a DateTime value and an existing time on the row.
        /// </summary>
        private void SetEndFromSelection(CommandItem oa)
        {
            if (HasSingleRowSelectionSix() == true && GetResourceGanttView().SelectedObjects.Count() == 1)
            {
                var ob = (GetResourceGanttView().SelectedObjects.First() as TableRow).A(DelegateCache.Instance.IsEndTimeEntry, RuleOrigin.Cod) as ITimeProperty;
                if (ob != null && oa.GetCurrentValue() is DateTime)
                {
                    if (ob.TimeValue.HasValue == true)
                    {
                        GetProjectContext().HUX.ChangeValue<string, ITimeProperty>(ob, "End", ob.TimeValue.Value.ToString(CultureInfo.InvariantCulture), oa.GetCurrentValue().ToString(), DelegateCache.Instance.SetEndTimeValue);
                    }
                }
            }
        }
        private void WriteNumericSelection(CommandItem oa)
        {
            DisableFlagSix(oa);
            if (oa.IsEnabled() == true)
            {
                // Reads a common period value across the selected rows through ForEachAhItem. A
                // NaN result is shown as null.
                var ob = CommonValueFinder.GetCommonValue<double, TableRow>(ForEachAhItem, DelegateCache.Instance.GetPeriodValue);
                if (double.IsNaN(ob) == false)
                {
                    oa.SetCurrentValue(ob);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Applies the command's number to each selected Count-6 row through a ValueBinding.
        /// </summary>
        private void ApplyNumericRows(CommandItem oa)
        {
            var ob = new ValueBinding();
            ob.Owner = this;
            ob.Source = oa;
            if (HasSingleRowSelectionSix())
            {
                ForEachAhItem(ob.BindValue);
            }
        }
        private void WriteTextSelection(CommandItem oa)
        {
            DisableFlagSix(oa);
            if (oa.IsEnabled() == true)
            {
                // Reads a common period description across the selected rows. A blank result is
                // shown as null.
                var ob = CommonValueFinder.GetCommonValue<string, TableRow>(ForEachAhItem, DelegateCache.Instance.GetPeriodDescription);
                if (string.IsNullOrWhiteSpace(ob) == false)
                {
                    oa.SetCurrentValue(ob);
                }
                else
                {
                    oa.SetCurrentValue(null);
                }
            }
        }
        /// <summary>
        /// Applies the command's text as the period description of each selected Count-6 row.
        /// </summary>
        private void ApplyTextRows(CommandItem oa)
        {
            var ob = new AltDescriptionBinding();
            ob.Owner = this;
            ob.Source = oa;
            if (HasSingleRowSelectionSix())
            {
                ForEachAhItem(ob.BindDescription);
            }
        }
        /// <summary>
        /// Same as AddSelectionChanged, but it walks SelectedRecordsSix inside one HUX scope.
        /// </summary>
        private void ForEachAhItem(Action<TableRow> oa)
        {
            using (GetProjectContext().HUX.CreateScope(null, null))
            {
                foreach (TableRow ob in SelectedRecordsSix())
                {
                    oa(ob);
                }
            }
        }
        /// <summary>
        /// Yields the selected objects cast to TableRow, or an empty sequence without a Gantt view.
        /// It has the same cast rule as SelectedRecords.
        /// </summary>
        private IEnumerable<TableRow> SelectedRecordsSix()
        {
            if (GetResourceGanttView() != null)
            {
                return GetResourceGanttView().SelectedObjects.Cast<TableRow>();
            }
            return Enumerable.Empty<TableRow>();
        }
        /// <summary>
        /// Left empty, so the command's state is not changed here.
        /// </summary>
        private void NoOpDisable(CommandItem oa)
        {
        }
        /// <summary>
        /// Enables the command only when a current run exists, is not running, has no planning
        /// change, and has no parent run.
        /// </summary>
        private void WriteCanCopyFlag(CommandItem oa)
        {
            ExperimentRunner ob = GetCurrentRun();
            oa.SetEnabled(ob != null && ob.IsRunning2() == false && ob.HasPlanningChanged() == false && ob.HasParentRun() == false);
        }
        /// <summary>
        /// Copies the current run and makes the copy its compare-to model. The add and the
        /// compare-to change are recorded between BeginGroup and EndGroup.
        /// </summary>
        private void SaveModelAsCompareTo(CommandItem oa)
        {
            ExperimentRunner ob = GetCurrentRun();
            if (ob == null)
            {
                return;
            }
            try
            {
                // The ReentrancyGuard is held for the copy and both HUX steps, and is released
                // before EndGroup runs.
                using (new ReentrancyGuard(this))
                {
                    // GetProjectContext().A().c builds the new run from the current one; the
                    // result becomes the compare-to target.
                    ExperimentRunner od = GetProjectContext().A().c(ob);
                    GetProjectContext().HUX.BeginGroup();
                    ModelListView.AddModelAction oe = new ModelListView.AddModelAction(this, GetProjectContext().A(), od, "Save model as CompareTo model", true);
                    // The add action is recorded through HUX.Record before the compare-to command
                    // runs, so the copy is part of the group when the change points at it.
                    GetProjectContext().HUX.Record(oe, null, null);
                    GetProjectContext().HUX.Execute(new ChangeCompareToModelCommand(ob, od));
                }
            }
            finally
            {
                // EndGroup sits in finally, so the group is closed even when creating or recording
                // the copy throws.
                GetProjectContext().HUX.EndGroup(null, null, null);
            }
        }
        /// <summary>
        /// Disables, hides and marks the command unavailable in one step.
        /// </summary>
        private void ResetFlags(CommandItem oa)
        {
            oa.SetEnabled(false);
            oa.SetVisible(false);
            oa.SetAvailable(false);
        }
        /// <summary>
        /// Left empty, so the command's state is not changed here.
        /// </summary>
        private void NoOpEnable(CommandItem oa)
        {
        }
        /// <summary>
        /// Enables the command when there is a current run, a view from GetViewForType46, and at
        /// least one compare candidate. It shows the run's nested flag, or false when those are
        /// missing.
        /// </summary>
        private void WriteCompareAvailability(CommandItem oa)
        {
            ExperimentRunner ob = GetCurrentRun();
            PerformanceDetailProvider oc = GetViewForType46();
            if (ob != null && oc != null && CompareCandidates(ob).FirstOrDefault() != null)
            {
                oa.SetEnabled(true);
                oa.SetCurrentValue(ob.IsNested());
            }
            else
            {
                oa.SetEnabled(false);
                oa.SetCurrentValue(false);
            }
        }
        /// <summary>
        /// Flips the run's nested flag directly on the run, not through HUX. Without a current run
        /// it does nothing.
        /// </summary>
        private void ToggleCompare(CommandItem oa)
        {
            ExperimentRunner ob = GetCurrentRun();
            if (ob != null)
            {
                ob.SetNested(!ob.IsNested());
            }
        }
        /// <summary>
        /// Shows the run's NextRun. It enables the picker only when comparing is possible and the
        /// run is nested.
        /// </summary>
        private void WriteCompareState(CommandItem oa)
        {
            ExperimentRunner ob = GetCurrentRun();
            PerformanceDetailProvider oc = GetViewForType46();
            oa.SetCurrentValue(ob?.NextRun);
            oa.SetEnabled(ob != null && oc != null && CompareCandidates(ob).FirstOrDefault() != null && ob.IsNested());
        }
        /// <summary>
        /// Looks up the model named by the command's text. A name with no match leaves the
        /// compare-to model unchanged.
        /// </summary>
        private void SelectCompareModel(CommandItem oa)
        {
            ExperimentRunner ob = GetCurrentRun();
            if (ob != null)
            {
                string oc = oa.GetCurrentValue().ToString();
                ExperimentRunner od = GetProjectContext().A().FindModel(oc);
                if (od != null)
                {
                    GetProjectContext().HUX.Execute(new ChangeCompareToModelCommand(ob, od));
                }
            }
        }
        /// <summary>
        /// Lists the names of the compare candidates for the current run, in the order DXe yields
        /// them.
        /// </summary>
        private object GetCompareNames(CommandItem oa)
        {
            return new List<string>(CompareCandidates(GetCurrentRun()).Select<ExperimentRunner, string>(DelegateCache.Instance.GetItemName));
        }
        /// <summary>
        /// Filters DXe with a DescendantFilter whose parent is the given run's parent run, or the
        /// run itself at top level. The run is read straight away, so it must not be null.
        /// </summary>
        internal IEnumerable<ExperimentRunner> CompareCandidates(ExperimentRunner oa)
        {
            var ob = new DescendantFilter();
            ob.Excluded = oa;
            // Example: for run B under A, the parent is A, so the candidates are every run at any
            // depth below A except B. For a top-level run A, they are A's descendants.
            ob.Parent = ob.Excluded.ParentRun ?? ob.Excluded;
            return GetProjectContext().A().DXe.Where<ExperimentRunner>(ob.IsDescendantOf);
        }
        /// <summary>
        /// Passes the runs below Parent, at any depth, except Excluded itself.
        /// </summary>
        private sealed class DescendantFilter
        {
            /// <summary>
            /// The run that must never be offered as its own candidate.
            /// </summary>
            public ExperimentRunner Excluded;
            /// <summary>
            /// The run whose descendants pass the filter. It never passes itself, because its own
            /// ancestor chain starts at its parent.
            /// </summary>
            public ExperimentRunner Parent;

            internal bool IsDescendantOf(ExperimentRunner run)
            {
                if (run == Excluded)
                {
                    return false;
                }
                // Walks up ParentRun until it reaches null, and stops at the first ancestor equal
                // to Parent.
                for (ExperimentRunner ancestor = run.ParentRun; ancestor != null; ancestor = ancestor.ParentRun)
                {
                    if (ancestor == Parent)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// UpdateProjectLoadedState sets the base state, and everything below only narrows it.
        /// </summary>
        private void WriteAddAgentFlag(CommandItem oa)
        {
            UpdateProjectLoadedState(oa);
            if (oa.IsEnabled() == true)
            {
                // A false GetEngine().aD() disables the command, even though it was enabled by the
                // project state.
                if (GetEngine().aD() == false)
                {
                    oa.SetEnabled(false);
                }
                // For every command except AddNewAgentModel, and for AddNewAgentModel too when
                // aD() is false, availability and visibility follow the enabled state.
                // AddNewAgentModel with aD() true keeps them as set before.
                if (oa.GetCommand() != DorvetecCommand.AddNewAgentModel || GetEngine().aD() == false)
                {
                    bool ob = oa.IsEnabled();
                    oa.SetAvailable(ob);
                    oa.SetVisible(ob);
                }
            }
        }
        /// <summary>
        /// Creates a Fixed object through ObjectCreateCommand with true and AddInDataSource.DXJ.
        /// The data source is GetProjectContext().A() cast to AddInDataSource.
        /// </summary>
        public void AddFixedObjectClass(CommandItem oa)
        {
            GetProjectContext().HUX.Execute(new ObjectCreateCommand((AddInDataSource)GetProjectContext().A(), ObjectClass.Fixed, true, AddInDataSource.DXJ));
        }
        /// <summary>
        /// One result, from ac() or aD(), drives enabled, available and visible together.
        /// </summary>
        public void WriteAddFlags(CommandItem oa)
        {
            bool ob = GetEngine().ac() || GetEngine().aD();
            oa.SetEnabled(ob);
            oa.SetAvailable(ob);
            oa.SetVisible(ob);
        }
        /// <summary>
        /// When GetProjectContext().A() is null and ac() is true, it starts a new project and
        /// returns. Otherwise it adds a Fixed object only when aD() is true; when neither applies
        /// it does nothing.
        /// </summary>
        public void AddObjectOrFixed(CommandItem oa)
        {
            if (GetProjectContext().A() == null && GetEngine().ac() == true)
            {
                NewProject(oa);
                return;
            }
            if (GetEngine().aD() == true)
            {
                AddFixedObjectClass(oa);
            }
        }
        /// <summary>
        /// Adds an unnamed Fixed object with no setup callback.
        /// </summary>
        public void AddFixedObject(CommandItem oa)
        {
            AddObjectOfClass(ObjectClass.Fixed);
        }
        /// <summary>
        /// Adds a Fixed object named "Processor" and passes BuildProcessingModel as its callback.
        /// The ReentrancyGuard is held while HUX runs the create command.
        /// </summary>
        public void AddProcessorObject(CommandItem oa)
        {
            using (new ReentrancyGuard(this))
            {
                AddNamedObjectOfClass(ObjectClass.Fixed, "Processor", BuildProcessingModel);
            }
        }
        /// <summary>
        /// Passed to ObjectCreateCommand by AddProcessorObject as the callback for the new run.
        /// </summary>
        private void BuildProcessingModel(ExperimentRunner oa)
        {
            // The new "Processor" model works as a resource, so its resource logic is turned on.
            oa.GetFacilityModel().ResourceLogic = true;
        }
        /// <summary>
        /// Adds an unnamed Agent object.
        /// </summary>
        public void AddAgentObject(CommandItem oa)
        {
            AddObjectOfClass(ObjectClass.Agent);
        }
        /// <summary>
        /// Adds an unnamed Entity object.
        /// </summary>
        public void AddEntityObject(CommandItem oa)
        {
            AddObjectOfClass(ObjectClass.Entity);
        }
        /// <summary>
        /// Adds an unnamed Transporter object.
        /// </summary>
        public void AddTransporterObject(CommandItem oa)
        {
            AddObjectOfClass(ObjectClass.Transporter);
        }
        /// <summary>
        /// Adds an unnamed Link object.
        /// </summary>
        public void AddLinkObject(CommandItem oa)
        {
            AddObjectOfClass(ObjectClass.Link);
        }
        /// <summary>
        /// Adds an unnamed Node object.
        /// </summary>
        public void AddNodeObject(CommandItem oa)
        {
            AddObjectOfClass(ObjectClass.Node);
        }
        /// <summary>
        /// Adds an object of the class with a null name and a null callback.
        /// </summary>
        private void AddObjectOfClass(ObjectClass oa)
        {
            AddNamedObjectOfClass(oa, null, null);
        }
        /// <summary>
        /// Runs ObjectCreateCommand through HUX with false, the optional name and the optional
        /// callback. The project's A() result must be an AddInDataSource, or the cast throws.
        /// </summary>
        private void AddNamedObjectOfClass(ObjectClass oa, string ob, System.Action<ExperimentRunner> oc)
        {
            GetProjectContext().HUX.Execute(new ObjectCreateCommand((AddInDataSource)GetProjectContext().A(), oa, false, ob, oc));
        }
        /// <summary>
        /// Points SetReferenceCommand at the active run when there is one. Only without an active
        /// run does it use the active experiment's model document.
        /// </summary>
        public void OpenSelectedModel(CommandItem oa)
        {
            if (ActiveRun != null)
            {
                GetProjectContext().HUX.Execute(new SetReferenceCommand(GetProjectContext().A(), ActiveRun, null));
                return;
            }
            if (GetActiveExperiment() != null)
            {
                GetProjectContext().HUX.Execute(new SetReferenceCommand(GetProjectContext().A(), GetActiveExperiment().ModelDocument(), null));
            }
        }
        /// <summary>
        /// Enables the command when there is an active run or experiment and ad() is true.
        /// Visibility always matches the final enabled state.
        /// </summary>
        public void WriteOpenFlag(CommandItem oa)
        {
            oa.SetEnabled((ActiveRun != null || GetActiveExperiment() != null) && GetEngine().ad() == true);
            if (oa.IsEnabled() == true && ActiveRun != null)
            {
                // With an active run, the facility model's type must be exactly FixedDefinition,
                // so a subclass does not qualify, and the run must have no parent.
                oa.SetEnabled((ActiveRun.GetFacilityModel().GetType() == typeof(FixedDefinition) && !ActiveRun.HasParentRun()) == true);
            }
            oa.SetVisible(oa.IsEnabled());
        }
        /// <summary>
        /// Runs ConnectCommand for the active experiment, giving it WriteExperimentViewInfo wrapped
        /// as an XmlWriteContext.
        /// </summary>
        public void OpenDetails(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                GetProjectContext().HUX.Execute(new ConnectCommand(GetActiveExperiment(), this, new AddInDataSource.XmlWriteContext(WriteExperimentViewInfo)));
            }
        }
        /// <summary>
        /// Enabled and visible only with an active experiment and ad() true.
        /// </summary>
        public void WriteDetailsFlag(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetEngine().ad() == true);
            oa.SetVisible(oa.IsEnabled());
        }
        /// <summary>
        /// Enabled when the experiment view of type 0 or of type 1 is active.
        /// </summary>
        public void WriteExperimentViewFlag(CommandItem oa)
        {
            oa.SetEnabled(IsExperimentViewActive((ExperimentViewType)0) || IsExperimentViewActive((ExperimentViewType)1));
        }
        /// <summary>
        /// Returns the container's cGp only when the active view key equals the container's key for
        /// experiment view type 0. Otherwise it returns null, and callers skip the design-view
        /// refresh.
        /// </summary>
        internal ExperimentManager CurrentExperimentView()
        {
            if (activeViewKey != null && GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A((ExperimentViewType)0))
            {
                return GetExperimentViewContainer().cGp;
            }
            return null;
        }
        /// <summary>
        /// Returns true only when the run must be stopped. That happens when automatic bound-table
        /// importing is off, some table asks for automatic import, and the user does not choose to
        /// continue.
        /// </summary>
        private bool HasBoundTableBlocking()
        {
            var oa = new AutomaticImportFilter();
            // With no active experiment, model document or facility model, the null-conditional
            // chain gives null and nothing blocks.
            oa.Connector = GetActiveExperiment()?.ModelDocument()?.GetFacilityModel();
            if (oa.Connector == null)
            {
                return false;
            }
            // When automatic bound-table importing is on, those tables are handled, so there is no
            // question.
            if (oa.Connector.GetTables().EnableAutomaticBoundTableImporting)
            {
                return false;
            }
            TableCollection ob = oa.Connector.GetTables();
            // The question is asked only if at least one table has an import binding in Automatic
            // mode.
            bool oc = ob != null && ob.Any<Table2>(oa.IsAutomaticImport);
            if (!oc)
            {
                return false;
            }
            // Returns the negation of the host's answer to the question that prefers no, so the
            // run goes on only when the user picks the continue choice.
            return !host.AskYesNoQuestionAndPreferNo(LocalizedStrings.TurnedOffEnableAutomaticBoundTableImporting(), LocalizedStrings.ContinueRun(), LocalizedStrings.CancelRun());
        }
        /// <summary>
        /// Shows the experiment's run-time notes (such as the warning about tables that update or
        /// append) to the user; without a host they are dropped.
        /// </summary>
        private void ShowInformation(string message)
        {
            if (host != null)
            {
                host.NotifyInformation(message, false);
            }
        }
        /// <summary>
        /// Starts the active experiment after several checks. Any failed check returns without
        /// running.
        /// </summary>
        public void RunExperiment(CommandItem oa)
        {
            if (IsExperimentRunnable())
            {
                if (HasBoundTableBlocking())
                {
                    return;
                }
                // Any name returned by GetGroupNames blocks the run, and the names are listed one
                // per line in the error.
                List<string> ob = GetActiveExperiment().GetGroupNames();
                if (ob != null && ob.Count > 0)
                {
                    host.NotifyError(string.Format(LocalizedStrings.Error_DuplicateScenarioNames(), string.Join(Environment.NewLine, ob)), false);
                    return;
                }
                WriteLog("Run experiment");
                // Refreshes the design view, when it is the active view, before running.
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                // The run goes ahead when the experiment has no add-in source, HUX has nothing to
                // undo, there is no host, or the user answers yes to the add-in question.
                if (!GetActiveExperiment().HasAddInSource() || !GetProjectContext().HUX.CanUndo() || host == null || host.AskYesNoQuestion(LocalizedStrings.RunExperimentWithAddInNotUndoableQuestion))
                {
                    try
                    {
                        // ShowInformation is passed as the callback for messages during the run.
                        // Exceptions thrown by this call are logged and reported to the host, and
                        // are not rethrown.
                        GetActiveExperiment().ExecuteAsync(ShowInformation, false);
                    }
                    catch (Exception oc)
                    {
                        WriteLog("Exception when attempting to run an experiment:");
                        LogException(oc);
                        if (host != null)
                        {
                            host.NotifyError(string.Format(LocalizedStrings.ExperimentCouldNotBeRun(), oc.Message), false);
                        }
                    }
                    // For an experiment with an add-in source, HUX is cleared after the run
                    // attempt, even when the attempt threw.
                    if (GetActiveExperiment().HasAddInSource())
                    {
                        GetProjectContext().HUX.Clear();
                    }
                }
            }
        }
        /// <summary>
        /// Enabled under the same test RunExperiment uses before running.
        /// </summary>
        public void WriteRunFlag(CommandItem oa)
        {
            oa.SetEnabled(IsExperimentRunnable());
        }
        /// <summary>
        /// True only for an active experiment that reports it can run and is not already running.
        /// </summary>
        private bool IsExperimentRunnable()
        {
            return GetActiveExperiment() != null && GetActiveExperiment().CanRun() == true && GetActiveExperiment().IsRunning() == false;
        }
        /// <summary>
        /// Logs the request, refreshes the design view if it is active, and asks the experiment to
        /// cancel its run. It does nothing without an experiment.
        /// </summary>
        public void CancelExperimentRun(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                WriteLog("Cancel run experiment");
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                GetActiveExperiment().RunAsyncCancel();
            }
        }
        /// <summary>
        /// Enabled only while the active experiment is running.
        /// </summary>
        public void WriteCancelFlag(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == true);
        }
        /// <summary>
        /// Logs the request, refreshes the design view, then resets the active experiment.
        /// </summary>
        public void ResetExperimentRun(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                WriteLog("Reset run experiment");
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                GetActiveExperiment().Reset();
            }
        }
        /// <summary>
        /// Enabled for an active experiment that is not running.
        /// </summary>
        public void WriteNotRunningFlag(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false);
        }
        /// <summary>
        /// Adds one more rule to the not-running test: at least one scenario from BX() must pass
        /// IsActive.
        /// </summary>
        public void WriteSelectedScenariosFlag(CommandItem oa)
        {
            WriteNotRunningFlag(oa);
            if (oa.IsEnabled() == true)
            {
                oa.SetEnabled(GetActiveExperiment().BX().OfType<ExperimentScenario>().Any(DelegateCache.Instance.IsActive));
            }
        }
        /// <summary>
        /// Clears the results of the scenarios that pass IsActiveState, after logging and a
        /// design-view refresh.
        /// </summary>
        public void ResetSelectedScenarios(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                WriteLog("Reset selected scenarios");
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                // The Where filter is lazy, so the scenarios are picked when ClearExperiments
                // walks the sequence.
                var ob = GetActiveExperiment().BX().OfType<ExperimentScenario>().Where(DelegateCache.Instance.IsActiveState);
                GetActiveExperiment().ClearExperiments(ob);
            }
        }
        /// <summary>
        /// Refreshes the design view, then runs CreateObjectCommand for the active experiment
        /// through HUX.
        /// </summary>
        public void OpenScenarioEditor(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                GetProjectContext().HUX.Execute(new CreateObjectCommand(this, GetActiveExperiment()));
            }
        }
        /// <summary>
        /// Enabled for an active experiment that is not running.
        /// </summary>
        public void WriteCanEditFlag(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false);
        }
        /// <summary>
        /// Acts only when the experiment view's selected object is an ExperimentResponse, and
        /// passes that response to ContainerInsertAltCommand.
        /// </summary>
        public void OpenResultView(CommandItem oa)
        {
            if (GetExperimentViewContainer() != null && GetExperimentViewContainer().cGp.GetSelectedObject() is ExperimentResponse)
            {
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                GetProjectContext().HUX.Execute(new ContainerInsertAltCommand(this, GetActiveExperiment(), GetExperimentViewContainer().cGp.GetSelectedObject() as ExperimentResponse));
            }
        }
        /// <summary>
        /// Enabled for a selected ExperimentResponse while the active experiment is not running.
        /// </summary>
        public void WriteResultViewFlag(CommandItem oa)
        {
            oa.SetEnabled(GetExperimentViewContainer() != null && GetExperimentViewContainer().cGp.GetSelectedObject() is ExperimentResponse && GetActiveExperiment().IsRunning() == false);
        }
        /// <summary>
        /// Selects the response at the index in the property grid. An index past the end is clamped
        /// to the last response.
        /// </summary>
        internal void SelectExperimentScenario(Experiment2 oa, int ob)
        {
            if (ob >= oa.Responses().Count)
            {
                ob = oa.Responses().Count - 1;
            }
            // Example: with 5 responses, index 7 becomes 4. With no responses the index becomes
            // -1, and the grid is given null.
            if (ob >= 0)
            {
                A((IGridObject)oa.Responses()[ob], (PropertyGridContext)null, null);
            }
            else
            {
                A((IGridObject)null, (PropertyGridContext)null, null);
            }
        }
        /// <summary>
        /// Refreshes the design view, then runs AddObjectCommand for the active experiment through
        /// HUX.
        /// </summary>
        private void OpenRunDetails(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                GetProjectContext().HUX.Execute(new AddObjectCommand(this, GetActiveExperiment()));
            }
        }
        /// <summary>
        /// Enabled for an active experiment that is not running.
        /// </summary>
        public void WriteRunDetailsFlag(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false);
        }
        /// <summary>
        /// Acts only when the selected object is an ExperimentConstraint, and passes it to
        /// ContainerInsertCommand.
        /// </summary>
        public void OpenEntityView(CommandItem oa)
        {
            if (GetExperimentViewContainer() != null && GetExperimentViewContainer().cGp.GetSelectedObject() is ExperimentConstraint)
            {
                if (CurrentExperimentView() != null)
                {
                    CurrentExperimentView().RefreshDesignView();
                }
                GetProjectContext().HUX.Execute(new ContainerInsertCommand(this, GetActiveExperiment(), GetExperimentViewContainer().cGp.GetSelectedObject() as ExperimentConstraint));
            }
        }
        /// <summary>
        /// Enabled for a selected ExperimentConstraint while the active experiment is not running.
        /// </summary>
        public void WriteEntityViewFlag(CommandItem oa)
        {
            oa.SetEnabled(GetExperimentViewContainer() != null && GetExperimentViewContainer().cGp.GetSelectedObject() is ExperimentConstraint && GetActiveExperiment().IsRunning() == false);
        }
        /// <summary>
        /// Same clamping as SelectExperimentScenario, applied to the parameter list. An empty list
        /// selects null in the grid.
        /// </summary>
        internal void SelectScenarioByIndex(Experiment2 oa, int ob)
        {
            if (ob >= oa.Parameters().Count)
            {
                ob = oa.Parameters().Count - 1;
            }
            if (ob >= 0)
            {
                A((IGridObject)oa.Parameters()[ob], (PropertyGridContext)null, null);
            }
            else
            {
                A((IGridObject)null, (PropertyGridContext)null, null);
            }
        }
        /// <summary>
        /// Calls UpdateBadResponses on the active experiment, if there is one.
        /// </summary>
        private void StopExperimentRun(CommandItem oa)
        {
            if (GetActiveExperiment() != null)
            {
                GetActiveExperiment().UpdateBadResponses();
            }
        }
        /// <summary>
        /// Enabled only for an experiment that is not running and reports IsReadyForComparison.
        /// </summary>
        private void WriteStopFlag(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false && GetActiveExperiment().IsReadyForComparison());
        }
        /// <summary>
        /// Enabled for an idle active experiment when the registry returns a non-empty add-in
        /// collection.
        /// </summary>
        private void WriteAddInFlag(CommandItem oa)
        {
            IExperimentAddInCollection ob = ExperimentationRegistry.A(GetServices());
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false && ob != null && ob.Count > 0);
        }
        /// <summary>
        /// Applies the add-in chosen in the menu to the active experiment. It asks first when HUX
        /// has something to undo and a host exists.
        /// </summary>
        private void LoadAddInDefinition(CommandItem oa)
        {
            if (GetProjectContext().HUX.CanUndo() == false || host == null || host.AskYesNoQuestion(LocalizedStrings.SetExperimentAddInNotUndoableQuestion) == true)
            {
                // The item's current value is the index that BuildAddInMenu stored in the chosen
                // menu item. It is used to index the same registry collection.
                IExperimentationAddInDefinition ob = ExperimentationRegistry.A(GetServices())[(int)oa.GetCurrentValue()];
                GetProjectContext().HUX.Execute(new ExperimentCommand(GetActiveExperiment(), ob, GetHostWindow(), GetPropertyGridController()));
                // After the command, the add-in's LoadTimeMessage is shown when it is not empty.
                IExperimentationAddIn oc = GetActiveExperiment().AddIn();
                if (oc != null)
                {
                    string od = oc.LoadTimeMessage;
                    if (string.IsNullOrEmpty(od) == false)
                    {
                        GetHostWindow().NotifyInformation(od, false);
                    }
                }
                // HUX is cleared after the add-in is set.
                GetProjectContext().HUX.Clear();
            }
        }
        /// <summary>
        /// Builds one menu item per registered add-in definition, in registry order. It returns
        /// null when the registry gives no collection.
        /// </summary>
        private object BuildAddInMenu(CommandItem oa)
        {
            IExperimentAddInCollection ob = ExperimentationRegistry.A(GetServices());
            if (ob != null)
            {
                List<IMenuItem> oc = new List<IMenuItem>();
                for (int od = 0; od < ob.Count; od++)
                {
                    IExperimentationAddInDefinition oe = ob[od];
                    // Each item carries SelectExperimentationAddIn and its index, which
                    // LoadAddInDefinition later reads as the current value.
                    oc.Add(new CommandMenuItem(oe.Name, DorvetecCommand.SelectExperimentationAddIn, od, oe.Description, oe.Icon));
                }
                return oc;
            }
            return null;
        }
        /// <summary>
        /// Enabled for an idle active experiment. It shows AddInSource().A() when an add-in source
        /// exists, and an empty string otherwise.
        /// </summary>
        private void WriteAddInCaption(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false);
            if (GetActiveExperiment() != null && GetActiveExperiment().AddInSource() != null)
            {
                oa.SetCurrentValue(GetActiveExperiment().AddInSource().A());
            }
            else
            {
                oa.SetCurrentValue(string.Empty);
            }
        }
        /// <summary>
        /// Enabled only for an idle active experiment that has an add-in source.
        /// </summary>
        private void WriteAddInEnabled(CommandItem oa)
        {
            oa.SetEnabled(GetActiveExperiment() != null && GetActiveExperiment().IsRunning() == false && GetActiveExperiment().AddInSource() != null);
        }
        /// <summary>
        /// Runs ExperimentCommand with null where LoadAddInDefinition passes the chosen definition.
        /// </summary>
        private void OpenAddInSettings(CommandItem oa)
        {
            GetProjectContext().HUX.Execute(new ExperimentCommand(GetActiveExperiment(), null, GetHostWindow(), GetPropertyGridController()));
        }
        /// <summary>
        /// Returns the experiment container's cGQ when the active key matches experiment view type
        /// 6. Otherwise it returns the model container's cjI when the key matches model view type
        /// 47, and null in every other case.
        /// </summary>
        private SMOREViewBase ActiveModelView3()
        {
            if (activeViewKey != null)
            {
                if (GetExperimentViewContainer() != null && activeViewKey == GetExperimentViewContainer().A((ExperimentViewType)6))
                {
                    return GetExperimentViewContainer().cGQ;
                }
                if (GetModelViewContainer() != null && activeViewKey == ((EnumSelectorBase<ModelViewType>)GetModelViewContainer()).A((ModelViewType)47))
                {
                    return GetModelViewContainer().cjI;
                }
            }
            return null;
        }
        /// <summary>
        /// Enabled only when ActiveModelView3 finds a view.
        /// </summary>
        private void WriteActiveFlag(CommandItem oa)
        {
            oa.SetEnabled(ActiveModelView3() != null);
        }
        /// <summary>
        /// Shows the active view's ShowConfidenceIntervals when the command is enabled.
        /// </summary>
        private void WriteActiveValue(CommandItem oa)
        {
            WriteActiveFlag(oa);
            if (oa.IsEnabled() == true)
            {
                oa.SetCurrentValue(ActiveModelView3().ShowConfidenceIntervals);
            }
        }
        /// <summary>
        /// Reads and writes the property on the view returned by a fresh ActiveModelView3 call.
        /// </summary>
        private void ToggleActiveModelView(CommandItem oa)
        {
            if (ActiveModelView3() != null)
            {
                // Flips the confidence intervals; with no active view nothing happens.
                ActiveModelView3().ShowConfidenceIntervals = !ActiveModelView3().ShowConfidenceIntervals;
            }
        }
        /// <summary>
        /// Shows the active view's ShowObservations when the command is enabled.
        /// </summary>
        private void WriteActiveName(CommandItem oa)
        {
            WriteActiveFlag(oa);
            if (oa.IsEnabled() == true)
            {
                oa.SetCurrentValue(ActiveModelView3().ShowObservations);
            }
        }

        /// <summary>
        /// Picks the model's tables that ask to be imported automatically at the run's start
        /// through an import binding.
        /// </summary>
        private sealed class AutomaticImportFilter
        {
            /// <summary>
            /// Holds the facility model that HasBoundTableBlocking reads its tables from.
            /// IsAutomaticImport does not read it.
            /// </summary>
            public global::App.Facility.FacilityModel Connector;

            /// <summary>
            /// True only when the table has an import binding and its import mode is Automatic.
            /// </summary>
            internal bool IsAutomaticImport(Table2 table)
            {
                return table.HasImportBinding() && table.ImportMode == Table2.TableImportMode.Automatic;
            }
        }

        /// <summary>
        /// Writes the day pattern chosen in the command to one work-day exception row, as an
        /// undoable change; a row without a day-pattern cell is left alone.
        /// </summary>
        private sealed class DayPatternBinding
        {
            /// <summary>
            /// The controller whose project context supplies HUX.
            /// </summary>
            public ProjectController Owner;
            /// <summary>
            /// The command item whose current value is written.
            /// </summary>
            public CommandItem Source;

            /// <summary>
            /// Finds the row's day-pattern column through IsDayPatternEntry. The change is passed
            /// with the column's HXJ as the old value.
            /// </summary>
            internal void BindDayPattern(TableRow row)
            {
                global::App.Elements.ResourceValueColumn column = row.A(DelegateCache.Instance.IsDayPatternEntry, RuleOrigin.Cod) as global::App.Elements.ResourceValueColumn;
                if (column != null)
                {
                    // A current value that is not a string arrives as null through the as cast.
                    Owner.GetProjectContext().HUX.ChangeValue<string, global::App.Elements.ResourceValueColumn>(column, column.Name, column.HXJ, Source.GetCurrentValue() as string, DelegateCache.Instance.SetDayPattern);
                }
            }
        }

        /// <summary>
        /// Writes the command's text as the description of one work-day exception row.
        /// </summary>
        private sealed class DescriptionBinding
        {
            /// <summary>
            /// The controller whose HUX records the change.
            /// </summary>
            public ProjectController Owner;
            /// <summary>
            /// The command item holding the new description.
            /// </summary>
            public CommandItem Source;

            /// <summary>
            /// Looks up the row's description property through IsDescriptionEntry. When there is
            /// none, nothing is written.
            /// </summary>
            internal void BindDescription(TableRow row)
            {
                PropertyInstance property = row.A(DelegateCache.Instance.IsDescriptionEntry, RuleOrigin.Cod);
                if (property != null)
                {
                    // The property's present value and the command's text go to ChangeValue under
                    // the property's own name.
                    Owner.GetProjectContext().HUX.ChangeValue<string, PropertyInstance>(property, property.Name, property.Value, Source.GetCurrentValue() as string, DelegateCache.Instance.SetEntryValue);
                }
            }
        }

        /// <summary>
        /// Writes the command's number as the value of one work-period exception row, in the
        /// culture-invariant text the property saves.
        /// </summary>
        private sealed class ValueBinding
        {
            /// <summary>
            /// The controller whose HUX records the change.
            /// </summary>
            public ProjectController Owner;
            /// <summary>
            /// The command item holding the new number.
            /// </summary>
            public CommandItem Source;

            /// <summary>
            /// Skips rows without a NumericProperty, and skips the change entirely when the command
            /// has no value.
            /// </summary>
            internal void BindValue(TableRow row)
            {
                global::App.Properties.NumericProperty property = row.A(DelegateCache.Instance.IsValueEntry, RuleOrigin.Cod) as global::App.Properties.NumericProperty;
                if (property != null && Source.GetCurrentValue() != null)
                {
                    // Converting with the invariant culture gives the same text under any user
                    // culture. For example, 2.5 becomes "2.5", not "2,5".
                    Owner.GetProjectContext().HUX.ChangeValue<string, global::App.Properties.NumericProperty>(property, property.Name, property.Value, Convert.ToString(Source.GetCurrentValue(), CultureInfo.InvariantCulture), DelegateCache.Instance.SetValueText);
                }
            }
        }

        /// <summary>
        /// Writes the command's text as the description of one work-period exception row.
        /// </summary>
        private sealed class AltDescriptionBinding
        {
            /// <summary>
            /// The controller whose HUX records the change.
            /// </summary>
            public ProjectController Owner;
            /// <summary>
            /// The command item holding the new period description.
            /// </summary>
            public CommandItem Source;

            /// <summary>
            /// Finds the row's period description through IsPeriodDescriptionEntry, and leaves rows
            /// without one unchanged.
            /// </summary>
            internal void BindDescription(TableRow row)
            {
                PropertyInstance property = row.A(DelegateCache.Instance.IsPeriodDescriptionEntry, RuleOrigin.Cod);
                if (property != null)
                {
                    // A non-string current value becomes null through the as cast before
                    // SetPeriodDescription applies it.
                    Owner.GetProjectContext().HUX.ChangeValue<string, PropertyInstance>(property, property.Name, property.Value, Source.GetCurrentValue() as string, DelegateCache.Instance.SetPeriodDescription);
                }
            }
        }
    }
}
