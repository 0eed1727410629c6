/*
 * Defines a statistic element and its per-run state, which collect numeric observations and report
 * them as results. StatisticElement binds seven property instances from its property group and
 * creates a StatisticRunSpace for each run. That run space does nothing with a recorded value
 * until Initialize has run: Initialize evaluates the element's expressions once to fix the units,
 * the result names and the tally and stop settings, and creates the TimeCollector that every
 * statistic query reads. Each recorded value goes to that collector, then to any registered
 * observer collectors, then optionally to the delivery log, and it may request that the run stop.
 * Clear discards the collector and the observers again.
 */
namespace App.Storage;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInRegistry;
using App.Diagnostics;
using App.Expressions3;
using App.Tokens;
using Containers;
using Parsing;
using IResultsIdentity = global::Containers.IResultsIdentity;


#region Statistic

	#region Element

	/// <summary>
	/// Holds one statistic's settings as property instances. Each getter returns what
	/// BindPropertyInstanceReferences stored, and returns null before binding has run.
	/// </summary>
	[Dorvetec.Containers.HasUnits]
	class StatisticElement : global::App.Elements.Element
	{
		private EnumPropertyItem unitsSetting;

		public EnumPropertyItem UnitsSetting()
		{
			return this.unitsSetting;
		}

		private void SetUnitsSetting(EnumPropertyItem value)
		{
			this.unitsSetting = value;
		}

		private App.Model.PropertyInstance dataSourceExpression;

		public App.Model.PropertyInstance DataSourceExpression()
		{
			return this.dataSourceExpression;
		}

		private void SetDataSourceExpression(App.Model.PropertyInstance value)
		{
			this.dataSourceExpression = value;
		}

		private App.Model.PropertyInstance categoryExpression;

		public App.Model.PropertyInstance CategoryExpression()
		{
			return this.categoryExpression;
		}

		private void SetCategoryExpression(App.Model.PropertyInstance value)
		{
			this.categoryExpression = value;
		}

		private App.Model.PropertyInstance dataItemExpression;

		public App.Model.PropertyInstance DataItemExpression()
		{
			return this.dataItemExpression;
		}

		private void SetDataItemExpression(App.Model.PropertyInstance value)
		{
			this.dataItemExpression = value;
		}

		private BooleanProperty tallyEnabledSetting;

		public BooleanProperty TallyEnabledSetting()
		{
			return this.tallyEnabledSetting;
		}

		private void SetTallyEnabledSetting(BooleanProperty value)
		{
			this.tallyEnabledSetting = value;
		}

		private EnumPropertyItem confidenceIntervalSetting;

		public EnumPropertyItem ConfidenceIntervalSetting()
		{
			return this.confidenceIntervalSetting;
		}

		private void SetConfidenceIntervalSetting(EnumPropertyItem value)
		{
			this.confidenceIntervalSetting = value;
		}

		private ExpressionProperty reportingFlagSetting;

		public ExpressionProperty ReportingFlagSetting()
		{
			return this.reportingFlagSetting;
		}

		private void SetReportingFlagSetting(ExpressionProperty value)
		{
			this.reportingFlagSetting = value;
		}

		public StatisticElement(TallyStatisticDefinition definition, string name, ElementScope scope):base(definition, name, scope)
		{
		
		}

		/// <summary>
		/// Reads seven consecutive slots, starting where the base class stopped, and returns the
		/// next free index. The order and the kinds of the slots must match the property instances
		/// in the group, or a cast throws InvalidCastException.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index)
		{
			index = base.BindPropertyInstanceReferences(index);
			this.SetUnitsSetting((EnumPropertyItem)(object)this.propertyGroup[index++]);
			this.SetDataSourceExpression(this.propertyGroup[index++]);
			this.SetCategoryExpression(this.propertyGroup[index++]);
			this.SetDataItemExpression(this.propertyGroup[index++]);
			this.SetTallyEnabledSetting((BooleanProperty)(object)this.propertyGroup[index++]);
			this.SetConfidenceIntervalSetting((EnumPropertyItem)(object)this.propertyGroup[index++]);
			this.SetReportingFlagSetting((ExpressionProperty)(object)this.propertyGroup[index++]);
			return index;
		}

        public override int IconIndex
        {
			get
			{
				return 11;
			}
		}

		public override global::App.Elements.ElementRunSpace CreateElementRunSpace(global::App.Facility.ObjectRunSpace parent, SimulationRun run)
		{
			return new StatisticRunSpace(parent, run, this);
		}

        /// <summary>
        /// Casts the statically selected units. StatisticRunSpace instead takes its UnitType from
        /// GetEnumValue, evaluated against its context during Initialize.
        /// </summary>
        public override UnitType GetUnits()
        {
            return (UnitType)UnitsSetting().SelectedEnumValue;
        }
    }

	#endregion

	/// <summary>
	/// Per-run state of one statistic. As an IResultsIdentity it supplies the names under which its
	/// values are logged and archived.
	/// </summary>
	class StatisticRunSpace:global::App.Elements.ElementRunSpace, IResultsIdentity
	{
        private readonly StatisticElement statisticElement;

        public StatisticRunSpace(App.Facility.ObjectRunSpace parent, SimulationRun run, App.Elements.Element element):base(parent, run, element)
        {
				// The as cast yields null when Definition is not a StatisticElement. Initialize
				// and RecordValue read their settings through this field.
				statisticElement = Definition as StatisticElement;
		}

		private TimeCollector timeCollector;
		/// <summary>
		/// Extra collectors that are fed every recorded value after the main collector. The list is
		/// created on the first AddObserver call. Adding the same observer twice makes it record
		/// each value twice.
		/// </summary>
		private global::System.Collections.Generic.List<TimeCollector> observers;

		internal void AddObserver(TimeCollector observer)
		{
			if(observers == null)
			{
				observers = new global::System.Collections.Generic.List<TimeCollector>();
			}
			observers.Add(observer);
		}

		/// <summary>
		/// List.Remove drops only the first matching entry. Nothing happens when the list was never
		/// created or the observer is absent.
		/// </summary>
		internal void RemoveObserver(TimeCollector observer)
		{
			if(observers != null)
			{
				observers.Remove(observer);
			}
		}

		private bool tallyEnabled;

		public bool IsTallyEnabled()
		{
			return tallyEnabled;
		}

		private void SetTallyEnabled(bool value)
		{
			tallyEnabled = value;
		}

		private bool stopRunEnabled;
		private double lastObservation;

		/// <summary>
		/// Takes the steps in a fixed order: the main collector, then the observers, then the
		/// delivery log, then the stop check. A stop request therefore comes after the value has
		/// already been counted and logged.
		/// </summary>
		public void RecordValue(TokenRunSpace token, double value)
		{
			// Without a collector, before Initialize or after Clear, the value is dropped
			// entirely, including the logging and the stop check.
			if(timeCollector == null)
			{
				return;
			}
			timeCollector.Record(value);
            if (observers != null)
            {
                foreach (var observer in observers)
                {
                    observer.Record(value);
                }
            }
			if(IsTallyEnabled())
			{
				// The timestamp is the current simulation time converted to a DateTime. The names
				// and units passed here are the ones fixed in Initialize.
				GetRunSpaceContext().LogDelivery(token, this, GetTimeSource().ToDateTime(GetTimeSource().GetCurrentTime()), ResultsObjectType, ResultsObjectName, ResultsFullDataSource, ResultsCategory, ResultsDataItem, value, UnitType);
			}
			if(stopRunEnabled)
			{
				// Stopping requires two things: a condition is set, and it is above zero at this
				// observation.
				if(statisticElement.ReportingFlagSetting().Evaluate(this, ParentObjectRunSpace2) > 0)
				{
					// Tracing only adds a message; the stop request below happens whether or not
					// tracing is on.
					if(TraceFlag)
					{
						String message = String.Format(ResourceStrings.StatisticStopTraceFormat(), HierarchicalName);
						traceMethod(null, ExperimentPhase.Member0, message);
					}
					GetTimeSource().RequestStop(null);
				}
			}
		}

		/// <summary>
		/// With no collector, Count reports 0 while the other statistics report NaN.
		/// GetReportedStatistics relies on this 0 to choose its flag.
		/// </summary>
		public double Count()
		{
			if(timeCollector == null)
			{
				return 0.0;
			}
			return timeCollector.Count();
		}

		public double Average()
		{
			if(timeCollector == null)
			{
				return double.NaN;
			}
			return timeCollector.Average();
		}

		public double Minimum()
		{
			if(timeCollector == null)
			{
				return double.NaN;
			}
			return timeCollector.Minimum();
		}

		public double Maximum()
		{
			if(timeCollector == null)
			{
				return double.NaN;
			}
			return timeCollector.Maximum();
		}

		public double StandardDeviation()
		{
			if(timeCollector == null)
			{
				return double.NaN;
			}
			return timeCollector.StandardDeviation();
		}

		public double ConfidenceHalfWidth()
		{
			if(timeCollector == null)
			{
				return double.NaN;
			}
			return timeCollector.HalfWidth();
		}

		/// <summary>
		/// None stands in when there is no collector, matching what Initialize picks for runs with
		/// more than one replication.
		/// </summary>
		public StatisticConfidenceIntervalType ConfidenceIntervalType()
		{
			if(timeCollector == null)
			{
				return StatisticConfidenceIntervalType.None;
			}
			return timeCollector.ConfidenceIntervalType();
		}

		/// <summary>
		/// Returns whatever SetLastObservation last stored. Initializing the statistics resets it
		/// to NaN, and RecordValue does not change it.
		/// </summary>
		public double LastObservation()
		{
			return lastObservation;
		}

		public void SetLastObservation(double value)
		{
			lastObservation = value;
		}

		public override UnitType DynamicUnits
		{
			get
			{
				return UnitType;
			}
		}

		/// <summary>
		/// Writes five entries: count, average, minimum, maximum and half-width. All five share one
		/// flag, which is Member1 once at least one value was recorded and Member0 otherwise. The
		/// count is reported with Unspecified units and the rest with UnitType.
		/// </summary>
		public override void GetReportedStatistics(IStatisticsArchive archive)
		{
			if(IsReportable())
			{
				StatisticFlag flag = Count() > 0.0 ? StatisticFlag.Member1 : StatisticFlag.Member0;
				archive.ReportStatistic(ResultsDataItem, StatisticGroup.Observations, ResultsCategory, this, Count(), ResultsDataSource, flag, UnitType.Unspecified);
				archive.ReportStatistic(ResultsDataItem, StatisticGroup.Average, ResultsCategory, this, Average(), ResultsDataSource, flag, UnitType);
				archive.ReportStatistic(ResultsDataItem, StatisticGroup.Minimum, ResultsCategory, this, Minimum(), ResultsDataSource, flag, UnitType);
				archive.ReportStatistic(ResultsDataItem, StatisticGroup.Maximum, ResultsCategory, this, Maximum(), ResultsDataSource, flag, UnitType);
				archive.ReportStatistic(ResultsDataItem, StatisticGroup.HalfWidth, ResultsCategory, this, ConfidenceHalfWidth(), ResultsDataSource, flag, UnitType);
			}
		}

		public override void Initialize(bool initializeValues, bool initializeStatistics)
		{
			base.Initialize(initializeValues, initializeStatistics);
			// Values have to be initialized before statistics. Both branches create a fresh
			// timeCollector, so initializing statistics alone also discards earlier observations.
			if(initializeValues)
			{
				// The units are evaluated here, once per initialization, and then used by
				// DynamicUnits, logging and reporting.
				SetUnitType((UnitType)statisticElement.UnitsSetting().GetEnumValue(this, ParentObjectRunSpace2));
				// Quotes, spaces and tabs are stripped from both ends of the evaluated text, so
				// "\" Line1 \"" becomes Line1. Empty text after trimming falls back to the
				// element's Name.
				SetResultsDataSource(statisticElement.DataSourceExpression().EvaluateString(this, ParentObjectRunSpace2).Trim(new char[] { '"', ' ', '\t' }));
				if(global::System.String.IsNullOrEmpty(ResultsDataSource))
				{
					SetResultsDataSource(Name);
				}
				SetResultsCategory(statisticElement.CategoryExpression().EvaluateString(this, ParentObjectRunSpace2).Trim(new char[] { '"', ' ', '\t' }));
				if(global::System.String.IsNullOrEmpty(ResultsCategory))
				{
					SetResultsCategory(StatisticSubject.DefaultCategory);
				}
				SetResultsDataItem(statisticElement.DataItemExpression().EvaluateString(this, ParentObjectRunSpace2).Trim(new char[] { '"', ' ', '\t' }));
				// The flag is set before the default is substituted, so it records that the data
				// item was blank rather than what it became.
				SetIsDefaultedResultsDataItem(global::System.String.IsNullOrEmpty(ResultsDataItem));
				if(IsDefaultedResultsDataItem)
				{
					SetResultsDataItem(QueueStatisticNames.DefaultDataItem);
				}
				// The data source info supplies three names: Units becomes ResultsObjectType,
				// Description becomes ResultsObjectName, and Title becomes ResultsFullDataSource.
				DataSourceInfo info = GetStatisticsDataSourceInfo(ResultsDataSource);
				SetResultsObjectType(info.Units);
				SetResultsObjectName(info.Description);
				SetResultsFullDataSource(info.Title);
				SetTallyEnabled(statisticElement.TallyEnabledSetting().GetValue(this, ParentObjectRunSpace2));
				// This only records whether a stopping condition is set; RecordValue evaluates it.
				stopRunEnabled = !global::System.String.IsNullOrWhiteSpace(statisticElement.ReportingFlagSetting().GetExpressionText());
				timeCollector = new TimeCollector(this);
			}
			if(initializeStatistics)
			{
				StatisticConfidenceIntervalType interval = (StatisticConfidenceIntervalType)statisticElement.ConfidenceIntervalSetting().GetEnumValue(this, ParentObjectRunSpace2);
				// With more than one required replication the interval is always None, even when
				// one was chosen explicitly. For example, 3 replications give None, while 1
				// replication with Default gives the run context's confidence level.
				if(ParentObjectRunSpace2.GetRunSpaceContext().GetReplicationsRequired() <= 1)
				{
					if(interval == StatisticConfidenceIntervalType.Default)
					{
						// Default resolves to None for zero replications, and to the run
						// context's confidence level for one. Explicit choices pass through
						// unchanged.
						if(ParentObjectRunSpace2.GetRunSpaceContext().GetReplicationsRequired() == 0)
						{
							interval = StatisticConfidenceIntervalType.None;
						}
						else
						{
							interval = ParentObjectRunSpace2.GetRunSpaceContext().GetConfidenceLevel();
						}
					}
				}
				else
				{
					interval = StatisticConfidenceIntervalType.None;
				}
				// This replaces any collector made in the values branch, and the confidence type
				// is set only on the new one.
				timeCollector = new TimeCollector(this);
				timeCollector.SetConfidenceIntervalType(interval);
				SetLastObservation(double.NaN);
			}
		}

		/// <summary>
		/// Clear drops the collector and every observer. After it, statistics read as Count 0 and
		/// NaN elsewhere, and RecordValue ignores input until it is initialized again.
		/// </summary>
		public override void Clear(ResultKind kind)
		{
			timeCollector = null;
			observers = null;
			base.Clear(kind);
		}

		private UnitType unitType;

		/// <summary>
		/// Fixed by Initialize. DynamicUnits returns it as well.
		/// </summary>
		public UnitType UnitType
		{
			get
			{
				return unitType;
			}
		}

		private void SetUnitType(UnitType value)
		{
			unitType = value;
		}

		private string resultsObjectType;

		public string ResultsObjectType
		{
			get
			{
				return resultsObjectType;
			}
		}

		private void SetResultsObjectType(string value)
		{
			resultsObjectType = value;
		}

		private string resultsObjectName;

		public string ResultsObjectName
		{
			get
			{
				return resultsObjectName;
			}
		}

		private void SetResultsObjectName(string value)
		{
			resultsObjectName = value;
		}

		private string resultsDataSource;

		public string ResultsDataSource
		{
			get
			{
				return resultsDataSource;
			}
		}

		private void SetResultsDataSource(string value)
		{
			resultsDataSource = value;
		}

		private string resultsFullDataSource;

		public string ResultsFullDataSource
		{
			get
			{
				return resultsFullDataSource;
			}
		}

		private void SetResultsFullDataSource(string value)
		{
			resultsFullDataSource = value;
		}

		private string resultsCategory;

		public string ResultsCategory
		{
			get
			{
				return resultsCategory;
			}
		}

		private void SetResultsCategory(string value)
		{
			resultsCategory = value;
		}

		private string resultsDataItem;

		public string ResultsDataItem
		{
			get
			{
				return resultsDataItem;
			}
		}

		private void SetResultsDataItem(string value)
		{
			resultsDataItem = value;
		}

		public string LoggingDisplayCategory
		{
			get
			{
				return String.Empty;
			}
		}

		private bool isDefaultedResultsDataItem;

		public bool IsDefaultedResultsDataItem
		{
			get
			{
				return isDefaultedResultsDataItem;
			}
		}

		private void SetIsDefaultedResultsDataItem(bool value)
		{
			isDefaultedResultsDataItem = value;
		}
	}

#endregion
