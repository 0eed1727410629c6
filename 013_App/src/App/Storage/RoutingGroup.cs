/*
 * Two element types for a simulation model. StatisticElement2 watches one output, state or tally
 * statistic and splits its values into periods that a periodic-samples object defines. It also
 * keeps one merged snapshot per period index and can log or archive those snapshots. Initialize
 * builds the period schedule and hooks the period events, and OnPeriodStarted and OnPeriodEnded
 * then reset the collector and fold its values into the snapshots. Clear unhooks all of this
 * again. RoutingGroupDefinition declares the properties, queue state and event of a routing group
 * element, and maps property names from older files onto the current ones while loading.
 */
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Dorvetec.Engine.Statistics;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using AutoCompleteProviders;
using Containers;
using Csv;
using Parsing;
using ValueProviders;
using App.Collections;

namespace App.Storage
{
    /// <summary>
    /// Run-time counterpart of a periodic statistic element. Only one of the three collector fields
    /// is used, chosen by statisticType: tallyCollector for OutputStatistic, stateCollector for
    /// StateStatistic and timeCollector for TallyStatistic. Each one stays null until Initialize
    /// finds a results source.
    /// </summary>
    internal class StatisticElement2 : ElementRunSpace
    {
		#region Results Members

		/// <summary>
		/// Set from Definition with an "as" cast. Initialize reads every period setting from it.
		/// </summary>
		private readonly PeriodicStatisticInstance periodicDefinition;
		private StatisticElementType statisticType;
		/// <summary>
		/// The statistic being watched. When it is null, the live getters return NaN and Clear and
		/// GetReportedStatistics do nothing.
		/// </summary>
		private IResultsIdentity resultsSource;
		private TallyCollector tallyCollector;
		private TimeCollector timeCollector;
		private StateCollector stateCollector;
		/// <summary>
		/// Period schedule built in Initialize. Its current index is the key used for snapshots and
		/// names.
		/// </summary>
		private IStatisticSamples samples;
		private string prefix;
		private string numberFormat;
		/// <summary>
		/// Name of the period in progress. It is set when a period starts and blanked when one
		/// ends, so it is empty between periods.
		/// </summary>
		private string statisticName;
		private bool reportable;
		/// <summary>
		/// One merged snapshot per period index. An index that comes up again is folded into its
		/// existing entry instead of getting a new one.
		/// </summary>
		private readonly Dictionary<int, StatisticSnapshot> snapshots = new Dictionary<int, StatisticSnapshot>();

		#endregion

		/// <summary>
		/// The constructor only captures the definition. Collectors, source and samples are set up
		/// later in Initialize.
		/// </summary>
		public StatisticElement2(ObjectRunSpace parent, SimulationRun run, Element element) : base(parent, run, element)
		{
			this.periodicDefinition = this.Definition as PeriodicStatisticInstance;
		}

		#region Results Methods

		public StatisticElementType GetStatisticType()
		{
			return this.statisticType;
		}

		private void SetStatisticType(StatisticElementType value)
		{
			this.statisticType = value;
		}

		public IStatisticSamples GetSamples()
		{
			return this.samples;
		}

		private void SetSamples(IStatisticSamples value)
		{
			this.samples = value;
		}

		/// <summary>
		/// Gives the current period index, or 0 when no samples exist. That 0 also disables naming,
		/// since FormatValue returns an empty string for it.
		/// </summary>
		public int SampleCount()
		{
			if (this.GetSamples() == null)
				return 0;
			return this.GetSamples().GetCurrentIndex();
		}

		public string GetPrefix()
		{
			return this.prefix;
		}

		private void SetPrefix(string value)
		{
			this.prefix = value;
		}

		public string GetNumberFormat()
		{
			return this.numberFormat;
		}

		private void SetNumberFormat(string value)
		{
			this.numberFormat = value;
		}

		/// <summary>
		/// Builds a period name from the prefix plus the index, padded by the "D" format that
		/// Initialize sets. For example, prefix "P", format "D2" and index 3 give "P03". Any index
		/// of 0 or less gives an empty string.
		/// </summary>
		public string FormatValue(int index)
		{
			if (index <= 0) return string.Empty;
			return string.Format(this.GetPrefix() + "{0:" + this.GetNumberFormat() + "}", index);
		}

		public string GetStatisticName()
		{
			return this.statisticName;
		}

		private void SetStatisticName(string value)
		{
			this.statisticName = value;
		}

		/// <summary>
		/// Start of the current measuring window: the later of the period start and the collector's
		/// elapsed time. OnPeriodEnded uses it to measure the elapsed time and logging uses it for
		/// the start date. Returns NaN without samples.
		/// </summary>
		public double GetWindowStart()
		{
			if (this.GetSamples() == null)
				return double.NaN;
			return Math.Max(this.GetSamples().GetPeriodStartTime(), this.GetElapsedTime());
		}

		public double GetWindowEnd()
		{
			if (this.GetSamples() == null)
				return double.NaN;
			return this.GetSamples().GetPeriodEndTime();
		}

		public bool IsReportable2()
		{
			return this.reportable;
		}

		private void SetReportable(bool value)
		{
			this.reportable = value;
		}

		/// <summary>
		/// Runs when a period begins: clears the active collector so it counts only this period.
		/// Output and state collectors are restarted too, and the state collector records its
		/// current value as the starting snapshot. The tally collector is only reset. The period
		/// name is then set from the new index.
		/// </summary>
		private void OnPeriodStarted(object sender, EventArgs e)
		{
			switch (this.GetStatisticType())
			{
				case StatisticElementType.OutputStatistic:
					this.tallyCollector.Reset();
					this.tallyCollector.Restart();
					break;
				case StatisticElementType.StateStatistic:
					this.stateCollector.Reset(StatisticConfidenceIntervalType.None);
					this.stateCollector.Restart();
					this.stateCollector.RecordSnapshot(RecordStateSnapshotReason.Unspecified);
					break;
				case StatisticElementType.TallyStatistic:
					this.timeCollector.Reset(StatisticConfidenceIntervalType.None);
					break;
			}
			this.SetStatisticName(this.FormatValue(this.SampleCount()));
		}

		/// <summary>
		/// Runs when a period closes. It merges the collector's values into any snapshot already
		/// stored under the current index, stores the result, and optionally logs the raw period
		/// values. The locals start as NaN or 0, so a fresh period takes the collector's values
		/// directly.
		/// </summary>
		private void OnPeriodEnded(object sender, EventArgs e)
		{
			bool isNew = true;
			double average = double.NaN;
			double minimum = double.NaN;
			double maximum = double.NaN;
			double weight = double.NaN;
			double total = double.NaN;
			double mean = double.NaN;
			int count = 0;
			double duration = 0d;
			StatisticSnapshot snapshot;
			if (this.snapshots.TryGetValue(this.SampleCount(), out snapshot))
			{
				isNew = false;
				average = snapshot.Average;
				minimum = snapshot.Minimum;
				maximum = snapshot.Maximum;
				weight = snapshot.Weight;
				total = snapshot.Total;
				mean = snapshot.Mean;
				count = snapshot.Count;
				duration = snapshot.Duration;
			}
			// Length of the window just closed. It weights the state average and is added to the
			// snapshot's Duration.
			double elapsed = this.GetTimeSource().GetCurrentTime() - this.GetWindowStart();
			switch (this.GetStatisticType())
			{
				case StatisticElementType.OutputStatistic:
					// Output statistic: Mean is the average of the per-period totals seen for this
					// index. Example: a first total of 10 gives total 10, mean 10 and count 1. A
					// second total of 20 gives total 30 and mean (10*1+20)/2 = 15.
					if (isNew)
					{
						total = this.tallyCollector.GetTotal();
						mean = this.tallyCollector.GetTotal();
					}
					else
					{
						total += this.tallyCollector.GetTotal();
						mean = (mean * count + this.tallyCollector.GetTotal()) / (count + 1);
					}
					break;
				// State statistic: the average is weighted by time. Example: stored average 4 over
				// duration 10, then a new average 6 over 30 elapsed, gives (40+180)/40 = 5.5.
				// Minimum and maximum keep the extremes of both.
				case StatisticElementType.StateStatistic:
					if (isNew)
					{
						average = this.stateCollector.GetAverage();
						minimum = this.stateCollector.GetMinimum();
						maximum = this.stateCollector.GetMaximum();
					}
					else
					{
						average = (average * duration + this.stateCollector.GetAverage() * elapsed) / (duration + elapsed);
						if (this.stateCollector.GetMinimum() < minimum)
							minimum = this.stateCollector.GetMinimum();
						if (this.stateCollector.GetMaximum() > maximum)
							maximum = this.stateCollector.GetMaximum();
					}
					break;
				// Tally statistic: the average is weighted by observation count. Example: stored
				// average 2 with weight 3, then a new average 6 with count 1, gives (6+6)/4 = 3
				// and weight 4. A stored weight of 0 is simply replaced. A new count of 0 leaves
				// the stored values unchanged.
				case StatisticElementType.TallyStatistic:
					if (isNew || weight == 0d)
					{
						average = this.timeCollector.GetAverage();
						minimum = this.timeCollector.GetMinimum();
						maximum = this.timeCollector.GetMaximum();
						weight = this.timeCollector.GetCount();
					}
					else if (this.timeCollector.GetCount() > 0)
					{
						average = (average * weight + this.timeCollector.GetAverage() * this.timeCollector.GetCount()) / (weight + this.timeCollector.GetCount());
						if (this.timeCollector.GetMinimum() < minimum)
							minimum = this.timeCollector.GetMinimum();
						if (this.timeCollector.GetMaximum() > maximum)
							maximum = this.timeCollector.GetMaximum();
						weight += this.timeCollector.GetCount();
					}
					break;
			}
			// Count and Duration grow on every period end, including periods with no observations.
			count++;
			duration += elapsed;
			snapshot = new StatisticSnapshot(average, minimum, maximum, weight, total, mean, count, duration);
			if (isNew)
				this.snapshots.Add(this.SampleCount(), snapshot);
			else
				this.snapshots[this.SampleCount()] = snapshot;
			// Raw logging uses the collector values for this period alone, not the merged
			// snapshot. The window start and the current time are turned into dates for the log
			// entry.
			if (this.IsReportable2())
			{
				DateTime startTime = this.GetTimeSource().ToDateTime(this.GetWindowStart());
				DateTime endTime = this.GetTimeSource().ToDateTime(this.GetTimeSource().GetCurrentTime());
				switch (this.GetStatisticType())
				{
					case StatisticElementType.OutputStatistic:
						this.GetRunSpaceContext().LogUsage(this.GetStatisticName(), startTime, endTime, this.resultsSource.ResultsObjectType, this.resultsSource.ResultsObjectName, this.resultsSource.ResultsFullDataSource, this.resultsSource.ResultsCategory, this.resultsSource.ResultsDataItem, this.tallyCollector.GetObservationCount(), this.tallyCollector.GetAverage(), this.resultsSource.UnitType);
						break;
					case StatisticElementType.StateStatistic:
						this.GetRunSpaceContext().LogCost(this.GetStatisticName(), startTime, endTime, this.resultsSource.ResultsObjectType, this.resultsSource.ResultsObjectName, this.resultsSource.ResultsFullDataSource, this.resultsSource.ResultsCategory, this.resultsSource.ResultsDataItem, this.stateCollector.GetStartValue(), this.stateCollector.GetEndValue(), this.stateCollector.GetAverage(), this.stateCollector.GetMinimum(), this.stateCollector.GetMaximum(), this.resultsSource.UnitType);
						break;
					case StatisticElementType.TallyStatistic:
						this.GetRunSpaceContext().LogValue(this.GetStatisticName(), startTime, endTime, this.resultsSource.ResultsObjectType, this.resultsSource.ResultsObjectName, this.resultsSource.ResultsFullDataSource, this.resultsSource.ResultsCategory, this.resultsSource.ResultsDataItem, this.timeCollector.GetCount(), this.timeCollector.GetAverage(), this.timeCollector.GetMinimum(), this.timeCollector.GetMaximum(), this.resultsSource.UnitType);
						break;
				}
			}
			// Cleared so that the name is empty until the next period starts.
			this.SetStatisticName(string.Empty);
		}

		/// <summary>
		/// Live value from the active collector for the period in progress. It is NaN when there is
		/// no source, when the index is 0, or when the type has no average (output statistics).
		/// </summary>
		public double GetAverage()
		{
			if (this.resultsSource == null || this.SampleCount() == 0)
				return double.NaN;
			switch (this.GetStatisticType())
			{
				case StatisticElementType.StateStatistic:
					return this.stateCollector.GetAverage();
				case StatisticElementType.TallyStatistic:
					return this.timeCollector.GetAverage();
				default:
					return double.NaN;
			}
		}

		public double GetMinimum()
		{
			if (this.resultsSource == null || this.SampleCount() == 0)
				return double.NaN;
			switch (this.GetStatisticType())
			{
				case StatisticElementType.StateStatistic:
					return this.stateCollector.GetMinimum();
				case StatisticElementType.TallyStatistic:
					return this.timeCollector.GetMinimum();
				default:
					return double.NaN;
			}
		}

		public double GetMaximum()
		{
			if (this.resultsSource == null || this.SampleCount() == 0)
				return double.NaN;
			switch (this.GetStatisticType())
			{
				case StatisticElementType.StateStatistic:
					return this.stateCollector.GetMaximum();
				case StatisticElementType.TallyStatistic:
					return this.timeCollector.GetMaximum();
				default:
					return double.NaN;
			}
		}

		/// <summary>
		/// Tally statistics only: the collector's observation count in the current period.
		/// </summary>
		public double GetWeight()
		{
			if (this.resultsSource == null || this.SampleCount() == 0)
				return double.NaN;
			switch (this.GetStatisticType())
			{
				case StatisticElementType.TallyStatistic:
					return this.timeCollector.GetCount();
				default:
					return double.NaN;
			}
		}

		/// <summary>
		/// Output statistics only: the collector's total for the current period.
		/// </summary>
		public double GetTotal()
		{
			if (this.resultsSource == null || this.SampleCount() == 0)
				return double.NaN;
			switch (this.GetStatisticType())
			{
				case StatisticElementType.OutputStatistic:
					return this.tallyCollector.GetTotal();
				default:
					return double.NaN;
			}
		}

		/// <summary>
		/// Reads the merged snapshot for a period index, unlike GetAverage, which reads live
		/// values. Returns NaN for output statistics or for an index that has no stored snapshot.
		/// MinimumFor and MaximumFor below follow the same pattern.
		/// </summary>
		public double WeightedAverageFor(int index)
		{
			if (this.GetStatisticType() == StatisticElementType.StateStatistic || this.GetStatisticType() == StatisticElementType.TallyStatistic)
			{
				StatisticSnapshot snapshot;
				if (this.snapshots.TryGetValue(index, out snapshot))
					return snapshot.Average;
			}

			return double.NaN;
		}

		public double MinimumFor(int index)
		{
			if (this.GetStatisticType() == StatisticElementType.StateStatistic || this.GetStatisticType() == StatisticElementType.TallyStatistic)
			{
				StatisticSnapshot snapshot;
				if (this.snapshots.TryGetValue(index, out snapshot))
					return snapshot.Minimum;
			}

			return double.NaN;
		}

		public double MaximumFor(int index)
		{
			if (this.GetStatisticType() == StatisticElementType.StateStatistic || this.GetStatisticType() == StatisticElementType.TallyStatistic)
			{
				StatisticSnapshot snapshot;
				if (this.snapshots.TryGetValue(index, out snapshot))
					return snapshot.Maximum;
			}

			return double.NaN;
		}

		/// <summary>
		/// Tally statistics only: the merged observation count for the index. TotalFor and MeanFor
		/// below are limited to output statistics in the same way.
		/// </summary>
		public double WeightFor(int index)
		{
			StatisticSnapshot snapshot;
			if (this.GetStatisticType() == StatisticElementType.TallyStatistic && this.snapshots.TryGetValue(index, out snapshot))
				return snapshot.Weight;

			return double.NaN;
		}

		public double TotalFor(int index)
		{
			StatisticSnapshot snapshot;
			if (this.GetStatisticType() == StatisticElementType.OutputStatistic && this.snapshots.TryGetValue(index, out snapshot))
				return snapshot.Total;

			return double.NaN;
		}

		public double MeanFor(int index)
		{
			StatisticSnapshot snapshot;
			if (this.GetStatisticType() == StatisticElementType.OutputStatistic && this.snapshots.TryGetValue(index, out snapshot))
				return snapshot.Mean;

			return double.NaN;
		}

		/// <summary>
		/// Elapsed time from the active collector. GetWindowStart compares it against the period
		/// start time.
		/// </summary>
		public double GetElapsedTime()
		{
			if (this.resultsSource == null)
				return double.NaN;
			switch (this.GetStatisticType())
			{
				case StatisticElementType.OutputStatistic:
					return this.tallyCollector.GetElapsedTime();
				case StatisticElementType.StateStatistic:
					return this.stateCollector.GetElapsedTime();
				case StatisticElementType.TallyStatistic:
					return this.timeCollector.GetElapsedTime();
				default:
					return double.NaN;
			}
		}

		/// <summary>
		/// Units come from the watched statistic. Unspecified is returned until a source is bound.
		/// </summary>
		public override UnitType DynamicUnits
		{
			get
			{
				if (this.resultsSource == null)
					return UnitType.Unspecified;
				return this.resultsSource.UnitType;
			}
		}

		/// <summary>
		/// Writes every stored snapshot to the archive under its formatted period name. Output
		/// statistics add Total and Average (the snapshot Mean). State statistics add Average,
		/// Minimum and Maximum. Tally statistics add the same three plus Count, which has no units.
		/// </summary>
		public override void GetReportedStatistics(IStatisticsArchive archive)
		{
			if (this.resultsSource != null && this.IsReportable())
			{
				string itemName = this.resultsSource.ResultsDataItem;
				string categoryName = this.resultsSource.ResultsCategory;
				string sourceName = this.resultsSource.ResultsDataSource;
				UnitType units = this.resultsSource.UnitType;
				ElementRunSpace resultsRunSpace = this.resultsSource as ElementRunSpace;
				OutputStatisticRunSpace outputStatistic = resultsRunSpace as OutputStatisticRunSpace;
				// An output statistic that uses its defaulted data item is reported under the
				// shared default queue-statistic name rather than its own item name.
				if (outputStatistic != null && outputStatistic.IsDefaultedResultsDataItem)
					itemName = QueueStatisticNames.Default;
				foreach (KeyValuePair<int, StatisticSnapshot> kvp in this.snapshots)
				{
					int periodIndex = kvp.Key;
					string periodName = this.FormatValue(periodIndex);
					StatisticSnapshot snapshot = kvp.Value;

					switch (this.GetStatisticType())
					{
						case StatisticElementType.OutputStatistic:
							archive.ReportStatistic(itemName, StatisticGroup.Total, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Total, sourceName, StatisticFlag.Member1, units);
							archive.ReportStatistic(itemName, StatisticGroup.Average, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Mean, sourceName, StatisticFlag.Member1, units);
							break;
						case StatisticElementType.StateStatistic:
							archive.ReportStatistic(itemName, StatisticGroup.Average, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Average, sourceName, StatisticFlag.Member1, units);
							archive.ReportStatistic(itemName, StatisticGroup.Minimum, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Minimum, sourceName, StatisticFlag.Member1, units);
							archive.ReportStatistic(itemName, StatisticGroup.Maximum, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Maximum, sourceName, StatisticFlag.Member1, units);
							break;
						case StatisticElementType.TallyStatistic:
							archive.ReportStatistic(itemName, StatisticGroup.Average, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Average, sourceName, StatisticFlag.Member1, units);
							archive.ReportStatistic(itemName, StatisticGroup.Minimum, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Minimum, sourceName, StatisticFlag.Member1, units);
							archive.ReportStatistic(itemName, StatisticGroup.Maximum, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Maximum, sourceName, StatisticFlag.Member1, units);
							archive.ReportStatistic(itemName, StatisticGroup.Count, categoryName, periodName, (IDataSourceInfoProvider)resultsRunSpace, snapshot.Weight, sourceName, StatisticFlag.Member1, UnitType.Unspecified);
							break;
					}
				}
			}
		}

		/// <summary>
		/// On the initial run this resolves the source statistic, attaches a new collector to it,
		/// builds the period schedule, hooks the period events and sets up naming. When ownership
		/// is transferred it also wipes the snapshots and resets the collector.
		/// </summary>
		public override void Initialize(bool initialRun, bool transferringOwnership)
		{
			base.Initialize(initialRun, transferringOwnership);

			if (initialRun)
			{
				// The element type decides which named-statistic property is evaluated and which
				// collector is created. The casts that follow require the evaluated object to be
				// of the matching run-space type.
				this.SetStatisticType((StatisticElementType)this.periodicDefinition.ElementTypeProperty().GetEnumValue((IRunSpaceContext)this, this.ParentObjectRunSpace2));
				switch (this.GetStatisticType())
				{
					case StatisticElementType.OutputStatistic:
						this.resultsSource = (OutputStatisticRunSpace)this.periodicDefinition.OutputStatisticName().Evaluate(this, this.ParentObjectRunSpace2);
						if (this.resultsSource != null)
						{
							OutputStatisticRunSpace outputStatistic = this.resultsSource as OutputStatisticRunSpace;
							this.tallyCollector = new TallyCollector(outputStatistic);
							// Output collectors are attached as dependents. State and tally
							// collectors are attached as observers, and Clear detaches each one
							// the same way.
							outputStatistic.AddDependent(this.tallyCollector);
						}
						break;
					case StatisticElementType.StateStatistic:
						this.resultsSource = (StateStatisticRunSpace)this.periodicDefinition.StateStatisticName().Evaluate(this, this.ParentObjectRunSpace2);
						if (this.resultsSource != null)
						{
							StateStatisticRunSpace stateStatistic = this.resultsSource as StateStatisticRunSpace;
							this.stateCollector = new StateCollector(stateStatistic);
							stateStatistic.AddObserver(this.stateCollector);
						}
						break;
					case StatisticElementType.TallyStatistic:
						this.resultsSource = (StatisticRunSpace)this.periodicDefinition.TallyStatisticName().Evaluate(this, this.ParentObjectRunSpace2);
						if (this.resultsSource != null)
						{
							StatisticRunSpace tallyStatistic = this.resultsSource as StatisticRunSpace;
							this.timeCollector = new TimeCollector(tallyStatistic);
							tallyStatistic.AddObserver(this.timeCollector);
						}
						break;
				}
				if (this.resultsSource != null)
				{
					// With a RunStart anchor date type, periods are anchored at time 0.
					double anchorTimeValue = (AnchorDateType)this.periodicDefinition.AnchorDateTypeProperty().GetEnumValue((IRunSpaceContext)this, this.ParentObjectRunSpace2) == AnchorDateType.RunStart ? 0d : (double)this.periodicDefinition.AnchorDateTimeProperty().GetValue(this, this.ParentObjectRunSpace2);
					// Each row of the period table yields one SampleRecord. Slot 0 is a repeat
					// count clamped to the range 0 to int.MaxValue, and slots 1 to 4 are values
					// clamped to at least 0. Rows are evaluated by index i.
					int periodCount = this.periodicDefinition.PeriodLengths().GetRowCount((IRunSpaceContext)this, this.ParentObjectRunSpace2, this);
					List<SampleRecord> periodList = new List<SampleRecord>(periodCount);
					for (int i = 0; i < periodCount; i++)
					{
						using (TableCellCursor row = this.periodicDefinition.PeriodLengths().GetRow(i, (IRunSpaceContext)this, this.ParentObjectRunSpace2, this, DefinitionKind.Instance))
						{
							double repeatValue = Math.Max((double)row.GetSlot<NumericProperty>(0).Evaluate((IRunSpaceContext)this, this.ParentObjectRunSpace2, i), 0d);
							int repeatCount = repeatValue > int.MaxValue ? int.MaxValue : (int)repeatValue;
							double firstValue = Math.Max((double)row.GetSlot<NumericProperty>(1).Evaluate((IRunSpaceContext)this, this.ParentObjectRunSpace2, i), 0d);
							double secondValue = Math.Max((double)row.GetSlot<NumericProperty>(2).Evaluate((IRunSpaceContext)this, this.ParentObjectRunSpace2, i), 0d);
							double thirdValue = Math.Max((double)row.GetSlot<NumericProperty>(3).Evaluate((IRunSpaceContext)this, this.ParentObjectRunSpace2, i), 0d);
							double fourthValue = Math.Max((double)row.GetSlot<NumericProperty>(4).Evaluate((IRunSpaceContext)this, this.ParentObjectRunSpace2, i), 0d);
							periodList.Add(new SampleRecord(repeatCount, firstValue, secondValue, thirdValue, fourthValue));
						}
					}
					bool repeatPattern = this.periodicDefinition.RepeatingPeriodPattern().GetValue(this, this.ParentObjectRunSpace2);
					// The schedule is anchored at the time chosen above, and repeatPattern is
					// passed to the factory. Both event handlers are attached right after it is
					// created.
					this.SetSamples(this.GetRunSpaceContext().GetPeriodicSamplesFactory().CreatePeriodicSamples(anchorTimeValue, periodList, repeatPattern));
					this.GetSamples().AddPeriodStartedHandler(new EventHandler(this.OnPeriodStarted));
					this.GetSamples().AddPeriodEndedHandler(new EventHandler(this.OnPeriodEnded));
					// If the root run space is not initialized yet, collector restarts are
					// deferred to OnRootInitialized. Only schedules with a current index above 0
					// register for this.
					if (this.SampleCount() > 0 && !this.GetRunSpaceContext().GetRootRunSpace().GetIsInitialized())
						this.GetRunSpaceContext().GetRootRunSpace().AddInitializedHandler(new EventHandler(this.OnRootInitialized));
					// Surrounding double quotes, spaces and tabs are trimmed, so a quoted prefix
					// expression yields just its text.
					this.SetPrefix(this.periodicDefinition.PeriodNamePrefix().GetStringValue(this, this.ParentObjectRunSpace2).Trim('"', ' ', '\t'));
					string indexFormat = "D";
					{
						// The pad width is the digit count of the period count, capped at 4. For
						// example, 12 periods give "D2", while 25000 periods give "D4".
						int places = this.GetSamples().GetPeriodCount();
						places = Math.Min(places.ToString("D").Length, 4);
						this.SetNumberFormat(indexFormat + places.ToString());
						this.SetStatisticName(this.FormatValue(this.SampleCount()));
						this.SetReportable(this.periodicDefinition.LogRawStatistics().GetValue(this, this.ParentObjectRunSpace2));
					}
				}
			}

			// Ownership transfer drops all stored snapshots. When a period is active, the
			// collector is reset the same way OnPeriodStarted resets it.
			if (transferringOwnership && this.resultsSource != null)
			{
				this.snapshots.Clear();
				if (this.SampleCount() > 0)
				{
					switch (this.GetStatisticType())
					{
						case StatisticElementType.OutputStatistic:
							this.tallyCollector.Reset();
							// Skipped on an initial run before the root is initialized, because
							// OnRootInitialized, registered above under the same conditions,
							// performs the restart.
							if (!(initialRun && !this.GetRunSpaceContext().GetRootRunSpace().GetIsInitialized()))
								this.tallyCollector.Restart();
							break;
						case StatisticElementType.StateStatistic:
							this.stateCollector.Reset(StatisticConfidenceIntervalType.None);
							if (!(initialRun && !this.GetRunSpaceContext().GetRootRunSpace().GetIsInitialized()))
							{
								this.stateCollector.Restart();
								this.stateCollector.RecordSnapshot(RecordStateSnapshotReason.Unspecified);
							}
							break;
						case StatisticElementType.TallyStatistic:
							this.timeCollector.Reset(StatisticConfidenceIntervalType.None);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Deferred restart once the root run space is initialized. The state collector also
		/// records its starting snapshot here. Tally collectors need nothing at this point.
		/// </summary>
		private void OnRootInitialized(object sender, EventArgs e)
		{
			switch (this.GetStatisticType())
			{
				case StatisticElementType.OutputStatistic:
					this.tallyCollector.Restart();
					break;
				case StatisticElementType.StateStatistic:
					this.stateCollector.Restart();
					this.stateCollector.RecordSnapshot(RecordStateSnapshotReason.Unspecified);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Detaches the collector from the source, drops the snapshots, unhooks the period events
		/// and releases the samples, then lets the base class clear the rest. After this, the live
		/// getters return NaN until Initialize runs again.
		/// </summary>
		public override void Clear(ResultKind kind)
		{
			if (this.resultsSource != null)
			{
				switch (this.GetStatisticType())
				{
					case StatisticElementType.OutputStatistic:
						(this.resultsSource as OutputStatisticRunSpace).RemoveDependent(this.tallyCollector);
						this.tallyCollector = null;
						break;
					case StatisticElementType.StateStatistic:
						(this.resultsSource as StateStatisticRunSpace).RemoveObserver(this.stateCollector);
						break;
					case StatisticElementType.TallyStatistic:
						(this.resultsSource as StatisticRunSpace).RemoveObserver(this.timeCollector);
						this.timeCollector = null;
						break;
				}
				this.resultsSource = null;
				this.snapshots.Clear();
				this.GetSamples().RemovePeriodStartedHandler(new EventHandler(this.OnPeriodStarted));
				this.GetSamples().RemovePeriodEndedHandler(new EventHandler(this.OnPeriodEnded));
				this.SetSamples(null);
			}

			base.Clear(kind);
		}

		/// <summary>
		/// Merged per-period values. Only the fields that belong to the statistic type are
		/// meaningful; the others stay NaN. Count is the number of period ends merged and Duration
		/// is their summed elapsed time.
		/// </summary>
		private struct StatisticSnapshot
		{
			public readonly double Average;
			public readonly double Minimum;
			public readonly double Maximum;
			public readonly double Weight;
			public readonly double Total;
			public readonly double Mean;
			public readonly int Count;
			public readonly double Duration;
			public StatisticSnapshot(double average, double minimum, double maximum, double weight, double total, double mean, int count, double duration)
			{
				this.Average = average;
				this.Minimum = minimum;
				this.Maximum = maximum;
				this.Weight = weight;
				this.Total = total;
				this.Mean = mean;
				this.Count = count;
				this.Duration = duration;
			}
		}

		#endregion
	}

	/// <summary>
	/// Declares the configuration of a routing group: destination list, ranking, selection rule,
	/// logic processes, trigger list and blocked condition. It also declares one route-request
	/// queue state and one event, and creates RouterDefinition instances run by RouterRunSpace.
	/// </summary>
	internal class RoutingGroupDefinition : ElementDefinitionBase
	{
		public RoutingGroupDefinition(ModelContext model) : base("RoutingGroup", model)
		{
			this.SetDescription(ResourceStrings.RoutingGroupDescription());
			DocumentModel nodeListName = new DocumentModel("DestinationNodeListName")
			{
				DisplayName = ResourceStrings.DestinationNodeList, Description = ResourceStrings.DestinationNodeListDescription, CategoryName = ResourceStrings.Setup, DefaultString = string.Empty, RequiredValue = false
			};
			// Queue ordering rule. It defaults to first in, first out and drives whether the
			// ranking expression applies.
			EnumPropertyDefinition rankingRule = new EnumPropertyDefinition("RouteRequestRankingRule", typeof(QueueRanking))
			{
				DisplayName = ResourceStrings.RouteRequestRankingRule, Description = ResourceStrings.RouteRequestRankingRuleDescription, CategoryName = ResourceStrings.Setup, DefaultString = QueueRanking.FirstInFirstOut.ToString()
			};
			ExpressionPropertyDefinition rankingExp = new ExpressionPropertyDefinition("RouteRequestRankingExpression")
			{
				DisplayName = ResourceStrings.RouteRequestRankingExpression, Description = ResourceStrings.RouteRequestRankingExpressionDescription, ParentProperty = rankingRule, DefaultString = "Entity.Priority"
			};
			// The ranking expression is tied to the ranking rule by a switch condition: the rule's
			// numeric value must be greater than 1.
			rankingExp.SwitchProperty = (NumericPropertyDefinition)rankingRule;
			rankingExp.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
			rankingExp.SetSwitchValue(1d);
			rankingExp.RequiredValue = false;
			SelectionRulePropertyDefinition dynamicSelectionRule = new SelectionRulePropertyDefinition("RouteRequestDynamicSelectionRule")
			{
				DisplayName = ResourceStrings.RouteRequestDynamicSelectionRule, Description = ResourceStrings.RouteRequestDynamicSelectionRuleDescription, CategoryName = ResourceStrings.Setup
			};
			// Four optional process hooks follow. None of them accepts input arguments or return
			// values.
			ElementReferenceProperty startingRouteRequestQueueSearch = new ElementReferenceProperty("OnStartingRouteRequestQueueSearchProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnStartingRouteRequestQueueSearchProcessTitle, Description = ResourceStrings.OnStartingRouteRequestQueueSearchProcessDescription, CategoryName = ResourceStrings.Logic, DefaultString = string.Empty, RequiredValue = false, AllowProcessInputArguments = false, AllowProcessReturnValues = false
			};
			ElementReferenceProperty evaluatingRouteRequestProcess = new ElementReferenceProperty("OnEvaluatingRouteRequestProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnEvaluatingRouteRequestProcessTitle, Description = ResourceStrings.OnEvaluatingRouteRequestProcessDescription, CategoryName = ResourceStrings.Logic, DefaultString = string.Empty, RequiredValue = false, AllowProcessInputArguments = false, AllowProcessReturnValues = false
			};
			ElementReferenceProperty confirmingAssignmentProcess = new ElementReferenceProperty("OnConfirmingDestinationAssignmentProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnConfirmingDestinationAssignmentProcessTitle, Description = ResourceStrings.OnConfirmingDestinationAssignmentProcessDescription, CategoryName = ResourceStrings.Logic, DefaultString = string.Empty, RequiredValue = false, AllowProcessInputArguments = false, AllowProcessReturnValues = false
			};
			ElementReferenceProperty assignedDestinationProcess = new ElementReferenceProperty("OnAssignedDestinationProcess", typeof(ProcessElement))
			{
				DisplayName = ResourceStrings.OnAssignedDestinationProcessTitle, Description = ResourceStrings.OnAssignedDestinationProcessDescription, CategoryName = ResourceStrings.Logic, DefaultString = string.Empty, RequiredValue = false, AllowProcessInputArguments = false, AllowProcessReturnValues = false
			};
			// Repeating list of triggers. Each row holds one event name and one condition, grouped
			// under an initially expanded header.
			RepeatingPropertyDefinition evaluateRouteRequestsTriggerProp = new RepeatingPropertyDefinition("EvaluateRouteRequestsTriggers", this)
			{
				DisplayName = ResourceStrings.EvaluateRouteRequestsTriggersTitle, Description = ResourceStrings.EvaluateRouteRequestsTriggersDescription, CategoryName = ResourceStrings.RouteProcessing, RequiredValue = false
			};
			PropertyGroup evaluateRouteRequestsTriggerHeader = new PropertyGroup();
			evaluateRouteRequestsTriggerHeader.Name = ResourceStrings.Triggers;
			evaluateRouteRequestsTriggerHeader.Description = ResourceStrings.Triggers;
			evaluateRouteRequestsTriggerHeader.InitiallyExpanded = true;
			evaluateRouteRequestsTriggerProp.ChildDefinitions.AddGroup(evaluateRouteRequestsTriggerHeader);
			ElementEventDefinition evaluateRouteRequestsTrigger = new ElementEventDefinition("EvaluateRouteRequestsTriggeringEventName")
			{
				DisplayName = ResourceStrings.EvaluateRouteRequestsTriggeringEventTitle, Description = ResourceStrings.EvaluateRouteRequestsTriggeringEventDescription, CategoryName = evaluateRouteRequestsTriggerHeader.Name, DefaultString = string.Empty, RequiredValue = false
			};
			ExpressionPropertyDefinition evaluateRouteRequestsCondition = new ExpressionPropertyDefinition("EvaluateRouteRequestsTriggerCondition")
			{
				DisplayName = ResourceStrings.EvaluateRouteRequestsTriggerConditionTitle, Description = ResourceStrings.EvaluateRouteRequestsTriggerConditionDescription, CategoryName = evaluateRouteRequestsTriggerHeader.Name, DefaultString = string.Empty, RequiredValue = false
			};
			evaluateRouteRequestsTriggerProp.ChildDefinitions.Add(evaluateRouteRequestsTrigger);
			evaluateRouteRequestsTriggerProp.ChildDefinitions.Add(evaluateRouteRequestsCondition);
			// Default condition: a candidate counts as blocked when its node has an associated
			// station that has no space for the entity. Foreign states are allowed in this
			// expression.
			ExpressionPropertyDefinition blockedExp = new ExpressionPropertyDefinition("DestinationBlockedCondition")
			{
				DisplayName = ResourceStrings.DestinationBlockedConditionTitle, Description = ResourceStrings.DestinationBlockedConditionDescription, CategoryName = ResourceStrings.RouteProcessing, DefaultString = "Candidate.Node.AssociatedStation != Nothing && Candidate.Node.AssociatedStationHasSpaceFor(Entity) == False", RequiredValue = false, SupportForeignStates = true
			};
			// The order properties are added here is the order they are registered in the property
			// collection.
			this.GetProperties().Add(nodeListName);
			this.GetProperties().Add(rankingRule);
			this.GetProperties().Add(rankingExp);
			this.GetProperties().Add(dynamicSelectionRule);
			this.GetProperties().Add(startingRouteRequestQueueSearch);
			this.GetProperties().Add(evaluatingRouteRequestProcess);
			this.GetProperties().Add(confirmingAssignmentProcess);
			this.GetProperties().Add(assignedDestinationProcess);
			this.GetProperties().Add(evaluateRouteRequestsTriggerProp);
			this.GetProperties().Add(blockedExp);
			// Holds the pending route requests, with NodeRouter items. Entries can be removed from
			// it.
			QueueDefinition<NodeRouter> routingGroupQueueProp = new QueueDefinition<NodeRouter>("RouteRequestQueue", QueueStateType.RoutingGroupRouteRequestQueue)
			{
				Description = ResourceStrings.RouteRequestQueueDescription
			};
			routingGroupQueueProp.CanRemove = true;
			this.GetStates().Add(routingGroupQueueProp);
			EventDefinition nodeRuleSpec = new EventDefinition("AssigningDestination", false)
			{
				Description = ResourceStrings.AssigningDestinationRuleDescription
			};
			this.GetEvents().Add(nodeRuleSpec);
		}
		public override ObjectInstance CreateInstance(string nameBase)
		{
			// Instances are private RouterDefinition objects named from nameBase.
			return new RouterDefinition(this, nameBase, ElementScope.Private);
		}
		/// <summary>
		/// Creates an instance from the cached definition shared by the given model.
		/// </summary>
		public static RouterDefinition Create(string name, ModelContext model)
		{
			return (RouterDefinition)ElementDefinitionBase.GetCachedDefinition(typeof(RoutingGroupDefinition), model).CreateInstance(name);
		}
		public override Type ElementType
		{
			get { return typeof(RouterDefinition); }
		}
		public override Type RunSpaceType
		{
			get { return typeof(RouterRunSpace); }
		}
		/// <summary>
		/// Maps property names from older files to the current ones. Each rename applies only below
		/// its file version, and names are compared ignoring case. The old trigger child names
		/// resolve through the EvaluateRouteRequestsTriggers repeating property. Any other name
		/// falls through to the base lookup.
		/// </summary>
		public override PropertyDefinition GetPropertyForLoad(string propName, LoadContext loadContext)
		{
			if (loadContext.GetFileVersion() < 44 && NameComparer.EqualsIgnoreCase(propName, "RankingRule"))
				return this.GetProperties().GetOwnProperty("RouteRequestRankingRule", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 44 && NameComparer.EqualsIgnoreCase(propName, "RankingExpression"))
				return this.GetProperties().GetOwnProperty("RouteRequestRankingExpression", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 45 && NameComparer.EqualsIgnoreCase(propName, "BlockedCondition"))
				return this.GetProperties().GetOwnProperty("DestinationBlockedCondition", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 118 && NameComparer.EqualsIgnoreCase(propName, "NodeListName"))
				return this.GetProperties().GetOwnProperty("DestinationNodeListName", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 119 && NameComparer.EqualsIgnoreCase(propName, "SelectRouteRequestsTriggers"))
				return this.GetProperties().GetOwnProperty("EvaluateRouteRequestsTriggers", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 119 && NameComparer.EqualsIgnoreCase(propName, "SelectRouteRequestsTriggeringEventName"))
				return (this.GetProperties().GetOwnProperty("EvaluateRouteRequestsTriggers", RuleOrigin.Standard) as RepeatingPropertyDefinition).ChildDefinitions.GetOwnProperty("EvaluateRouteRequestsTriggeringEventName", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 119 && NameComparer.EqualsIgnoreCase(propName, "SelectRouteRequestsTriggerCondition"))
				return (this.GetProperties().GetOwnProperty("EvaluateRouteRequestsTriggers", RuleOrigin.Standard) as RepeatingPropertyDefinition).ChildDefinitions.GetOwnProperty("EvaluateRouteRequestsTriggerCondition", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 133 && NameComparer.EqualsIgnoreCase(propName, "DynamicSelectionRule"))
				return this.GetProperties().GetOwnProperty("RouteRequestDynamicSelectionRule", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 182 && NameComparer.EqualsIgnoreCase(propName, "OnConfirmingDestinationNodeAssignmentProcess"))
				return this.GetProperties().GetOwnProperty("OnConfirmingDestinationAssignmentProcess", RuleOrigin.Standard);
			else if (loadContext.GetFileVersion() < 182 && NameComparer.EqualsIgnoreCase(propName, "OnDestinationNodeAssignedProcess"))
				return this.GetProperties().GetOwnProperty("OnAssignedDestinationProcess", RuleOrigin.Standard);
			else
				return base.GetPropertyForLoad(propName, loadContext);
		}
	}
}
