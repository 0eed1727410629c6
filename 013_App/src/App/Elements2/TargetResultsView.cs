/*
 * Presents per-target statistical results of experiment runs as chart data and labels, and keeps a
 * live, merged list of the targets of every table in the runner's property-grid context. The
 * constructor subscribes to table-list, run-state and options events, and Dispose must be called
 * to remove those subscriptions. Table additions and deletions are mirrored into the composite
 * list. Callers register change handlers, which fire when a view is set or a run is active. Each
 * nested result object converts raw values from base units and computes percentile and confidence
 * figures once, at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using App.Caching;
using App.Definitions;
using App.EditHelpers;
using App.Model;
using App.ResourceLocations;
using App.Tables;
using App.ViewStates;
using AutoCompleteProviders;
using Csv;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Dorvetec.DorvetecEnums;
using Targets;
using App.Support2;
using ProjectController = Commands.ProjectController;

namespace App.Elements2
{
    internal sealed class TargetResultsView : SMOREViewBase, IDisposable
    {
        private readonly ExperimentRunner _runner;

        private readonly ProjectController _controller;

        private IPlotOptions _view;

        private CompositeBindingList<TableTarget> _targets;

        /// <summary>
        /// Percent values used both in label text and, divided by 100, as the quantile fractions
        /// 0.75 and 0.25 passed to the confidence calculation.
        /// </summary>
        internal const double UpperBandPercent = 75;

        internal const double LowerBandPercent = 25;

        /// <summary>
        /// Multicast change delegate, updated only through the compare-and-swap loops in
        /// AddChangeHandler and RemoveChangeHandler.
        /// </summary>
        EventHandler _changed;

        public TargetResultsView(ExperimentRunner psirMain, ProjectController controller)
        {
            _runner = psirMain;
            _controller = controller;
            // Seeds the composite list with one binding list per table present at construction;
            // later changes arrive through OnTablesListChanged.
            _targets = new CompositeBindingList<TableTarget>(GetTargetLists().ToArray());
            _runner.GetPropertyGridContext().GetTables().ListChanged += OnTablesListChanged;
            _runner.AddStateChanged2(OnRunStateChanged);
            _runner.AddStateChanged3(OnOptionsChanged);
        }

        public void SetView(IPlotOptions value)
        {
            _view = value;
            RaiseChanged();
        }

        protected override IPlotOptions SMOREView => _view;

        public override string ViewStateXmlElementName => "TargetResultsView";

        IEnumerable<IBindingList> GetTargetLists()
        {
            foreach(var item in _runner.GetPropertyGridContext().GetTables())
            {
                yield return item.GetScopeContext().GetTargetCollection().GetBindingList();
            }
        }

        void OnTablesListChanged(object sender, ListChangedEventArgs e)
        {
            // Other change types, such as resets or moves, are ignored, so the composite list may
            // then differ from the table collection.
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // NewIndex is the position of the added table, so its target list is taken
                    // directly from that index.
                    _targets.AddList(_runner.GetPropertyGridContext().GetTables()[e.NewIndex].GetScopeContext().GetTargetCollection().GetBindingList());
                    break;
                case ListChangedType.ItemDeleted:
                    // A deletion event no longer gives access to the removed table, so the
                    // composite list is searched for the first list that no current table still
                    // yields, and that list is dropped.
                    IBindingList bindingList = _targets.FindList(IsStale);
                    if (bindingList != null)
                    {
                        _targets.RemoveList(bindingList);
                    }
                    break;
            }
        }

        public CompositeBindingList<TableTarget> GetBoundTargets()
        {
            return _targets;
        }

        /// <summary>
        /// Lazily yields one result per name-store item of the target's table; the loop index is
        /// both the column passed to the export tracker and the cell whose text becomes the row
        /// identifier.
        /// </summary>
        public IEnumerable<TargetSMOREResult> GetResults(TableTarget target)
        {
            Table2 fieldMapNode = target.GetParentElement();
            for (int column = 0; column < fieldMapNode.GetNameStore().GetItems().Count; column++)
            {
                TargetResult r = target.GetParentElement().GetExportTracker().GetResult(column, target);
                yield return new TargetSMOREResult(target, r, target.GetConfidenceIntervalType(), target.GetStatisticsProvider(), target.FullPathName, fieldMapNode.GetCellText(column));
            }
        }

        /// <summary>
        /// Lazy and nested: for 2 tables with 3 targets each and 4 columns, it yields 2 × 3 × 4 =
        /// 24 results, reading the table collection only when enumerated.
        /// </summary>
        public IEnumerable<TargetSMOREResult> EnumerateAllResults()
        {
            foreach (Table2 statisticsCollector in _runner.GetPropertyGridContext().GetTables())
            {
                foreach (TableTarget target in statisticsCollector.GetScopeContext().GetTargetCollection().GetBindingList())
                {
                    var results = GetResults(target);
                    foreach (var item in results)
                    {
                        yield return item;
                    }
                }
            }
        }

        public static string FormatValue(TableTarget target, double value)
        {
            // Date-time targets store their values as numbers and convert them back here; every
            // other format, and a null target, uses the plain numeric text, so NaN prints as
            // "NaN".
            if (target != null && target.GetDataFormat() == TargetExpressionDataFormat.DateTime)
                return target.ConvertToDateTime(value).ToString();
            return value.ToString();
        }

        void OnRunStateChanged(object sender, EventArgs e)
        {
            // Listeners are notified only while a run is in progress or in operational planning
            // mode; other state changes are ignored.
            if (_runner.IsRunning2() || _runner.GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode)
            {
                this.RaiseChanged();
                return;
            }
        }

        void OnOptionsChanged(object sender, EventArgs e)
        {
            if (_view != null)
            {
                // Assigns the property its own value, so the setter runs again and reacts to the
                // new options without changing the setting.
                _view.ShowDescription = _view.ShowDescription;
            }
        }

        public void AddChangeHandler(EventHandler value)
        {
            // Lock-free add: builds the combined delegate from a snapshot and stores it only if
            // the field still holds that snapshot; if another thread changed it meanwhile, the
            // loop retries with the newer value.
            var prev = _changed;
            EventHandler prevToUse;
            do
            {
                prevToUse = prev;
                EventHandler next = (EventHandler)Delegate.Combine(prevToUse, value);
                prev = System.Threading.Interlocked.CompareExchange(ref _changed, next, prevToUse);
            } while (prev != prevToUse);
        }

        public void RemoveChangeHandler(EventHandler value)
        {
            // Same retry loop as AddChangeHandler; removing a handler that was never added leaves
            // the delegate unchanged.
            var prev = _changed;
            EventHandler prevToUse;
            do
            {
                prevToUse = prev;
                EventHandler next = (EventHandler) Delegate.Remove(prevToUse, value);
                prev = System.Threading.Interlocked.CompareExchange(ref _changed, next, prevToUse);
            } while (prev != prevToUse);
        }

        private void RaiseChanged()
        {
            if (_changed != null)
            {
                _changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when result is null or the key has no case here. The top box spans median
        /// to the 75th percentile and the bottom box the 25th percentile to median; each value is
        /// formatted through FormatValue, so date targets show dates.
        /// </summary>
        public string BuildLabel(SMOREViewBase.ChartSeriesKey item, TargetSMOREResult result)
        {
            if (result != null)
            {
                switch (item)
                {
                    case SMOREViewBase.ChartSeriesKey.MinMax:
                        return string.Format(LocalizedStrings.SMOREChartMinMaxDescription, result.LabelFor(r => r.Minimum), result.LabelFor(r => r.Maximum));

                    case SMOREViewBase.ChartSeriesKey.TopBox:
                        return string.Format(LocalizedStrings.SMOREChartTopBoxDescription, UpperBandPercent, result.LabelFor(r => r.Median), result.LabelFor(r => r.UpperPercentile));

                    case SMOREViewBase.ChartSeriesKey.BottomBox:
                        return string.Format(LocalizedStrings.SMOREChartBottomBoxDescription, LowerBandPercent, result.LabelFor(r => r.LowerPercentile), result.LabelFor(r => r.Median));

                    case SMOREViewBase.ChartSeriesKey.Mean:
                        return string.Format(LocalizedStrings.SMOREChartMeanDescription, result.LabelFor(r => r.Average));

                    case SMOREViewBase.ChartSeriesKey.UpperConfidenceInterval:
                        return string.Format(LocalizedStrings.SMOREChartUpperCIDescription, result.LabelFor(r => r.UpperPercentileConfidenceIntervalStart), result.LabelFor(r => r.UpperPercentileConfidenceIntervalEnd));

                    case SMOREViewBase.ChartSeriesKey.LowerConfidenceInterval:
                        return string.Format(LocalizedStrings.SMOREChartLowerCIDescription, result.LabelFor(r => r.LowerPercentileConfidenceIntervalStart), result.LabelFor(r => r.LowerPercentileConfidenceIntervalEnd));

                    case SMOREViewBase.ChartSeriesKey.MeanConfidenceInterval:
                        // The half-width is passed unformatted, unlike the interval ends.
                        return string.Format(LocalizedStrings.SMOREChartMeanCIDescription, result.LabelFor(r => r.AverageConfidenceIntervalStart), result.LabelFor(r => r.AverageConfidenceIntervalEnd), result.HalfWidth);

                    case SMOREViewBase.ChartSeriesKey.ExpectedValue:
                        return string.Format(LocalizedStrings.SMOREChartExpectedValueDescription, result.LabelFor(r => r.ExpectedValue));
                }
            }

            return null;
        }

        /// <summary>
        /// This view exposes no selectable objects and accepts no selection, but reports the
        /// runner's context for property display.
        /// </summary>
        public override IEnumerable<object> SelectedObjects => null;

        public override bool OwnsObject(object obj) => false;

        public override bool SelectObject(object obj, string description) => false;

        public override PropertyGridContext SelectionContext => _runner.GetPropertyGridContext();

        public override string Description => null;

        /// <summary>
        /// Detaches from the runner so it no longer keeps this view alive through its event
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (_targets != null)
            {
                _targets.Dispose();
                _targets = null;
            }
            _runner.GetPropertyGridContext().GetTables().ListChanged -= OnTablesListChanged;
            _runner.RemoveStateChanged2(OnRunStateChanged);
            _runner.RemoveStateChanged3(OnOptionsChanged);
        }

        /// <summary>
        /// A list counts as stale when no table in the current collection yields it; each call
        /// enumerates every table.
        /// </summary>
        bool IsStale(IBindingList bindingList)
        {
            return !GetTargetLists().Contains(bindingList);
        }

        [Obfuscation(Exclude = true)]
        public class TargetSMOREResult
        {
            /// <summary>
            /// Kept for unit conversion and formatting; must be set before ConvertFromBase is first
            /// called.
            /// </summary>
            private readonly TableTarget _target;

            private readonly ConfidenceCalculator.ConfidenceResult _info;

            private readonly UnitConversionsSet _unitConversions;

            private double _min;

            private double _max;

            private double _avg;

            private double _expectedValue;

            private double _upperBound;

            private double _lowerBound;

            /// <summary>
            /// Raw observations in base units; the Observations property converts them on every
            /// read.
            /// </summary>
            private IEnumerable<double> _obs;

            private string _id;
            private string _targetID;

            private string _description;

            private Color _descriptionColor;

            /// <summary>
            /// Assignment order matters: _target and _unitConversions must be set before any
            /// ConvertFromBase call, and _avg and _obs before the confidence calculation, which
            /// reads Average and Observations.
            /// </summary>
            public TargetSMOREResult(TableTarget target, TargetResult result, StatisticConfidenceIntervalType confidenceLevel, UnitConversionsSet unitConversions, string targetName, string rowIdentifier)
            {
                _target = target;
                _unitConversions = unitConversions;
                _avg = ConvertFromBase(result.Mean());
                _expectedValue = ConvertFromBase(result.PlanValue);
                _upperBound = ConvertFromBase(result.UpperBound);
                _lowerBound = ConvertFromBase(result.LowerBound);
                _obs = result.GetObservations();
                _id = rowIdentifier;
                _targetID = targetName;

                // The in-bounds confidence, a fraction, is shown as a whole percentage: 0.876
                // gives 87.6, formatted "88".
                _description = (result.InBoundsConfidenceBound(confidenceLevel) * 100).ToString("F0");
                _descriptionColor = result.GetBoundsColor(confidenceLevel, Dorvetec.Containers.BoundsType.WithinBounds);
                // An empty color from the bounds check falls back to the runner's accent color.
                if (_descriptionColor == Color.Empty)
                {
                    _descriptionColor = Target.GetParentElement().Parent.Runner.GetAccentColor();
                }

                // Receives already-converted observations and mean, so median, percentiles and
                // intervals are in display units.
                _info = ConfidenceCalculator.Compute(Observations, result.ObservationCount(), Average, confidenceLevel, TargetResultsView.LowerBandPercent / 100.0, TargetResultsView.UpperBandPercent / 100.0);
                // Minimum and maximum come from the converted observations; with no observation
                // source both become NaN.
                if (Observations != null)
                {
                    _min = Observations.Min();
                    _max = Observations.Max();
                }
                else
                {
                    _min = double.NaN;
                    _max = double.NaN;
                }
            }

            /// <summary>
            /// NaN passes through unconverted. Real values are converted from base units; integer
            /// values are converted and then truncated toward zero, so 3.7 becomes 3 and -2.5
            /// becomes -2. Other formats, including date-time, are returned as is.
            /// </summary>
            double ConvertFromBase(double dVal)
            {
                if (!double.IsNaN(dVal))
                {
                    switch (_target.GetDataFormat())
                    {
                        case TargetExpressionDataFormat.Real:
                            return UnitConverter.FromBase(_target.GetUnitType(), _target.valueExpression.GetUnit(), _unitConversions, dVal);

                        case TargetExpressionDataFormat.Integer:
                            return (int)UnitConverter.FromBase(_target.GetUnitType(), _target.valueExpression.GetUnit(), _unitConversions, dVal);
                    }
                }

                return dVal;
            }

            internal TableTarget Target => _target;

            public double Minimum => _min;

            public double Maximum => _max;

            public double Average => _avg;

            public double ExpectedValue => _expectedValue;

            public double Median => _info.Median;

            public double UpperPercentile => _info.UpperPercentile;

            public double LowerPercentile => _info.LowerPercentile;

            public double UpperPercentileConfidenceIntervalStart => _info.UpperPercentileIntervalStart;

            public double UpperPercentileConfidenceIntervalEnd => _info.UpperPercentileIntervalEnd;

            public double LowerPercentileConfidenceIntervalStart => _info.LowerPercentileIntervalStart;

            public double LowerPercentileConfidenceIntervalEnd => _info.LowerPercentileIntervalEnd;

            /// <summary>
            /// Symmetric interval around the converted mean: average 10 with half-width 1.5 gives
            /// 8.5 to 11.5.
            /// </summary>
            public double AverageConfidenceIntervalStart => Average - _info.MeanInterval.HalfWidth;

            public double AverageConfidenceIntervalEnd => Average + _info.MeanInterval.HalfWidth;

            public double UpperBound => _upperBound;

            public double LowerBound => _lowerBound;

            public double HalfWidth => _info.MeanInterval.HalfWidth;

            public IEnumerable<double> Observations
            {
                get
                {
                    if (_obs == null)
                        return null;

                    // Deferred query: each enumeration converts again, so the constructor's Min
                    // and Max each pass over the data separately.
                    return _obs.Select(d => ConvertFromBase(d));
                }
            }

            public string RowIdentifier
            {
                get
                {
                    return _id;
                }
            }
            public string TargetIdentifier
            {
                get
                {
                    return _targetID;
                }
            }
            public string Description
            {
                get
                {
                    return _description;
                }
            }
            public Color DescriptionColor
            {
                get
                {
                    return _descriptionColor;
                }
            }

            /// <summary>
            /// Pairs a selector with FormatValue so BuildLabel can format any statistic the same
            /// way, taking the target's date-time format into account.
            /// </summary>
            public string LabelFor(Func<TargetSMOREResult, double> valueFunc)
            {
                return FormatValue(Target, valueFunc(this));
            }
        }
    }
}
