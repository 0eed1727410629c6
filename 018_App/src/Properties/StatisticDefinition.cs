/*
 * Defines a statistic element and its runtime counterpart, plus the property schema and element
 * class for a task sequence. StatisticDefinition binds seven stored properties by position;
 * StatisticRunSpace reads them back in Initialize to settle units, naming strings, the enabled and
 * reporting switches and a confidence-interval type. RecordValue then forwards each value to the
 * run space's StatisticObserver and to any extra observers, and GetReportedStatistics writes the
 * summary figures to an archive. TaskSequenceDefinition builds its property tree once in its
 * constructor, and TaskSequenceElement binds five slots in the same kind order that tree is added.
 */
using AddInContexts;
using AgentStatistics;
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using Q;
using U;
using Token = App.Tokens.TokenRunSpace;
using Outflow;
using Rules;
using Extensibility;
using ReplicationResolution;
using Dorvetec.Containers2;
using Agents;
using Statistics;
using Grids;
using App.Providers;
using ParameterGrid;
using Domain;
using App.Processing;
using Dorvetec.Packaging;
using AssociatedObject = App.Facility.ObjectRunSpace;
using ElementRunSpaceBase = App.Elements.ElementRunSpace;
using AllocationHost = AddInRegistry.SimulationRun;
using ExpressionElementProperty = App.Storage.ExpressionProperty;
using Attachment = App.Model.PropertyInstance;
using ReferenceBase = App.Properties.RepeatGroup;
using ElementDefinitionBase = App.Elements.ElementDefinitionBase;
namespace Properties {
	/// <summary>
	/// Element whose configuration is kept as seven bound properties; CreateElementRunSpace hands
	/// this instance to a StatisticRunSpace, which evaluates those properties per object at run
	/// start.
	/// </summary>
	[global::Dorvetec.Containers.HasUnits]
	internal class StatisticDefinition : ElementBase {
		/// <summary>
		/// Each field below is assigned only through its private setter, and those setters are
		/// called only from BindPropertyInstanceReferences, so every accessor returns null until
		/// binding has run.
		/// </summary>
		private EnumProperty unitsReference;
		private Attachment dataSourceExpression;
		private Attachment categoryExpression;
		private Attachment dataItemExpression;
		private BooleanProperty objectTypeExpression;
		private EnumProperty confidenceIntervalExpression;
		private ExpressionElementProperty enabledExpression;
		[global::System.Runtime.CompilerServices.SpecialName]
		public EnumProperty UnitsReference() {
			return unitsReference;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetUnitsReference(EnumProperty value) {
			unitsReference = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public Attachment DataSourceExpression() {
			return dataSourceExpression;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetDataSourceExpression(Attachment value) {
			dataSourceExpression = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public Attachment CategoryExpression() {
			return categoryExpression;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetCategoryExpression(Attachment value) {
			categoryExpression = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public Attachment DataItemExpression() {
			return dataItemExpression;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetDataItemExpression(Attachment value) {
			dataItemExpression = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public BooleanProperty ObjectTypeExpression() {
			return objectTypeExpression;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetObjectTypeExpression(BooleanProperty value) {
			objectTypeExpression = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public EnumProperty ConfidenceIntervalExpression() {
			return confidenceIntervalExpression;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetConfidenceIntervalExpression(EnumProperty value) {
			confidenceIntervalExpression = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public ExpressionElementProperty EnabledExpression() {
			return enabledExpression;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetEnabledExpression(ExpressionElementProperty value) {
			enabledExpression = value;
		}
		public StatisticDefinition(StatisticElementDefinition definition, string name, ElementScope scope) : base(definition, name, scope) {
		}
		/// <summary>
		/// Consumes seven consecutive Cov slots after the base class has taken its own, and returns
		/// the next free index. The casts fix the kind each slot must hold (enum, three plain
		/// attachments, boolean, enum, expression); a slot of another kind throws
		/// InvalidCastException. Reordering either these reads or the stored properties shifts
		/// every later binding.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index) {
			index = base.BindPropertyInstanceReferences(index);
			this.SetUnitsReference((EnumProperty) Cov[index++]);
			this.SetDataSourceExpression(Cov[index++]);
			this.SetCategoryExpression(Cov[index++]);
			this.SetDataItemExpression(Cov[index++]);
			this.SetObjectTypeExpression((BooleanProperty) Cov[index++]);
			this.SetConfidenceIntervalExpression((EnumProperty) Cov[index++]);
			this.SetEnabledExpression((ExpressionElementProperty) Cov[index++]);
			return index;
		}
		/// <summary>
		/// Passes this definition as the element, which the run space's constructor later reads
		/// back as its StatisticDefinition.
		/// </summary>
		public override ElementRunSpaceBase CreateElementRunSpace(AssociatedObject owner, AllocationHost host) {
			return new StatisticRunSpace(owner, host, this);
		}
		public override int IconIndex {
			get {
				return 11;
			}
		}
		/// <summary>
		/// Casts the raw EnumValue straight to UnitType with no range check; calling it before
		/// binding fails on the null unitsReference.
		/// </summary>
		public override UnitType GetUnits() {
			return (UnitType) UnitsReference().EnumValue;
		}
	}
	/// <summary>
	/// Per-object runtime state for one statistic. Initialize must run with initializeReferences
	/// before values arrive; Clear drops the accumulators, after which the readers fall back to
	/// their empty results.
	/// </summary>
	public class StatisticRunSpace : ElementRunSpaceBase, IResultsItemInfo {
		private readonly StatisticDefinition definition;
		/// <summary>
		/// Null until Initialize runs with initializeReferences, and null again after Clear; every
		/// reader except the initializeRun branch of Initialize checks for null first.
		/// </summary>
		private StatisticObserver statistic;
		/// <summary>
		/// Created lazily by the first AddObservation and dropped by Clear, so registrations do not
		/// survive a clear.
		/// </summary>
		private System.Collections.Generic.List<StatisticObserver> observers;
		private bool isReporting;
		/// <summary>
		/// True only when EnabledExpression evaluated to exactly 1 during Initialize; RecordValue
		/// then re-evaluates the expression on every value.
		/// </summary>
		private bool isEnabled;
		private double lastValue;
		private UnitType unitType;
		private string resultsObjectType;
		private string resultsObjectName;
		private string resultsDataSource;
		private string resultsFullDataSource;
		private string resultsCategory;
		private string resultsDataItem;
		/// <summary>
		/// Records whether the data item string came back empty and was replaced by the default
		/// resource string.
		/// </summary>
		private bool isDefaultedResultsDataItem;
		/// <summary>
		/// Uses an as-cast, so when the value in csT is not a StatisticDefinition, definition is
		/// null and the first Initialize call throws.
		/// </summary>
		public StatisticRunSpace(AssociatedObject owner, AllocationHost host, ElementBase element) : base(owner, host, element) {
			definition = csT as StatisticDefinition;
		}
		/// <summary>
		/// The list accepts duplicates: an observer added twice receives every value twice.
		/// </summary>
		internal void AddObservation(StatisticObserver observer) {
			if (observers == null) {
				observers = new System.Collections.Generic.List<StatisticObserver>();
			}
			observers.Add(observer);
		}
		/// <summary>
		/// List.Remove deletes only the first matching entry and does nothing when the observer is
		/// absent or the list was never created.
		/// </summary>
		internal void RemoveObservation(StatisticObserver observer) {
			if (observers != null) {
				observers.Remove(observer);
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public bool IsReporting() {
			return isReporting;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetIsReporting(bool value) {
			isReporting = value;
		}
		/// <summary>
		/// Values that arrive before Initialize or after Clear are dropped entirely: no observer
		/// sees them and nothing is reported. Otherwise the value goes first to the owned observer,
		/// then to each extra observer in registration order, then to the reporting call, and
		/// finally the enabled expression is checked.
		/// </summary>
		public void RecordValue(Token token, double value) {
			if (statistic == null) {
				return;
			}
			statistic.a(value);
			if (observers != null) {
				foreach (StatisticObserver observer in observers) {
					observer.a(value);
				}
			}
			// Passes the cached results strings and unit type, so their values are the ones fixed
			// by the last Initialize with initializeReferences.
			if (IsReporting()) {
				aS().A(token, this, this.r().A(this.r().d()), ResultsObjectType, ResultsObjectName, ResultsFullDataSource, ResultsCategory, ResultsDataItem, value, UnitType);
			}
			// isEnabled is checked first, so when it is false the enabled expression is not
			// evaluated for each value. When evaluation yields any positive number, for example
			// 0.5, the branch runs even though Initialize required exactly 1 to set isEnabled.
			if (isEnabled && (double) definition.EnabledExpression().F(this, dxS) > 0d) {
				// The trace message is built only when tracing is on, so the format call costs
				// nothing otherwise.
				if (TraceFlag) {
					string message = string.Format(StringResources.aVE(), HierarchicalName);
					traceMethod((Token) null, ReportKind.Item0, message);
				}
				this.r().B((object) null);
			}
		}
		/// <summary>
		/// Returns 0 rather than NaN when there is no observer, which GetReportedStatistics relies
		/// on to choose NoData.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public double Count() {
			if (statistic == null) {
				return 0d;
			}
			return statistic.a();
		}
		/// <summary>
		/// Average, Minimum, Maximum, Sum and StandardDeviation all return NaN without an observer,
		/// because an empty statistic has no defined value while its count is simply zero.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public double Average() {
			if (statistic == null) {
				return double.NaN;
			}
			return statistic.B();
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public double Minimum() {
			if (statistic == null) {
				return double.NaN;
			}
			return statistic.b();
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public double Maximum() {
			if (statistic == null) {
				return double.NaN;
			}
			return statistic.C();
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public double Sum() {
			if (statistic == null) {
				return double.NaN;
			}
			return statistic.D();
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public double StandardDeviation() {
			if (statistic == null) {
				return double.NaN;
			}
			return statistic.d();
		}
		/// <summary>
		/// Falls back to None when there is no observer; otherwise returns the type the observer
		/// holds, last set by the initializeRun branch of Initialize.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public StatisticConfidenceIntervalType ConfidenceIntervalType() {
			if (statistic == null) {
				return StatisticConfidenceIntervalType.None;
			}
			return statistic.E();
		}
		/// <summary>
		/// Initialize resets this to NaN at the start of each run, so NaN means no value has been
		/// stored since then.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public double LastValue() {
			return lastValue;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public void SetLastValue(double value) {
			lastValue = value;
		}
		/// <summary>
		/// Reports the unit type resolved per object in Initialize rather than the definition's raw
		/// enum value.
		/// </summary>
		public override UnitType DynamicUnits {
			get {
				return UnitType;
			}
		}
		/// <summary>
		/// Writes nothing unless ar() returns true. Otherwise it writes five entries that share the
		/// data item, category, data source and this object as provider; Sum and the
		/// confidence-interval type are not among them.
		/// </summary>
		public override void GetReportedStatistics(IStatisticsArchive archive) {
			if (ar()) {
				// One scope covers all five entries: with zero values recorded, every entry,
				// including the NaN ones, is marked NoData.
				ReportScope scope = Count() > 0d ? ReportScope.HasData : ReportScope.NoData;
				// The count is written with Unspecified units because it is a tally, while the
				// remaining four carry the statistic's own unit type.
				archive.ReportStatistic(ResultsDataItem, Licensing.BO.aoD, ResultsCategory, (IDataSourceInfoProvider) this, Count(), ResultsDataSource, scope, Dorvetec.DorvetecEnums.UnitType.Unspecified);
				archive.ReportStatistic(ResultsDataItem, Licensing.BO.aoB, ResultsCategory, (IDataSourceInfoProvider) this, Average(), ResultsDataSource, scope, UnitType);
				archive.ReportStatistic(ResultsDataItem, Licensing.BO.aoa, ResultsCategory, (IDataSourceInfoProvider) this, Minimum(), ResultsDataSource, scope, UnitType);
				archive.ReportStatistic(ResultsDataItem, Licensing.BO.aoA, ResultsCategory, (IDataSourceInfoProvider) this, Maximum(), ResultsDataSource, scope, UnitType);
				archive.ReportStatistic(ResultsDataItem, Licensing.BO.aob, ResultsCategory, (IDataSourceInfoProvider) this, StandardDeviation(), ResultsDataSource, scope, UnitType);
			}
		}
		/// <summary>
		/// The two flags are independent. The reference part resolves units, names and switches and
		/// creates a fresh observer. The run part sets the interval type and resets the last value,
		/// and it needs an observer created earlier and not removed by Clear since.
		/// </summary>
		public override void Initialize(bool initializeReferences, bool initializeRun) {
			base.Initialize(initializeReferences, initializeRun);
			if (initializeReferences) {
				SetUnitType((UnitType) definition.UnitsReference().ResolveEnumValue((IObjectRunContext) this, dxS));
				// Quotes, spaces and tabs are trimmed from both ends, so an expression that yields
				// "\" Line A \"" stores Line A.
				SetResultsDataSource(definition.DataSourceExpression().e(this, dxS).Trim(new char[] {'"', ' ', '\t'}));
				// An empty or all-trimmed data source falls back to the element's own Name.
				if (string.IsNullOrEmpty(ResultsDataSource))
					SetResultsDataSource(Name);
				SetResultsCategory(definition.CategoryExpression().e(this, dxS).Trim(new char[] {'"', ' ', '\t'}));
				if (string.IsNullOrEmpty(ResultsCategory))
					SetResultsCategory(Licensing.BN.aOA);
				SetResultsDataItem(definition.DataItemExpression().e(this, dxS).Trim(new char[] {'"', ' ', '\t'}));
				// The flag is taken before the default is substituted, so it still shows whether
				// the user left the data item blank.
				SetIsDefaultedResultsDataItem(string.IsNullOrEmpty(ResultsDataItem));
				if (IsDefaultedResultsDataItem)
					SetResultsDataItem(Licensing.Bn.aON);
				// The looked-up description, display name and full name are cached so that
				// reporting never repeats the lookup per value.
				DataSourceInfo info = GetStatisticsDataSourceInfo(ResultsDataSource);
				SetResultsObjectType(info.Description);
				SetResultsObjectName(info.DisplayName);
				SetResultsFullDataSource(info.Name);
				SetIsReporting(definition.ObjectTypeExpression().A(this, dxS));
				isEnabled = definition.EnabledExpression().A((IObjectRunContext) this, dxS) == 1d;
				// Replaced on every reference initialization, so counts and sums restart and the
				// previous observer is no longer used by this run space.
				statistic = new StatisticObserver(this);
			}
			if (initializeRun) {
				StatisticConfidenceIntervalType intervalType = (StatisticConfidenceIntervalType) definition.ConfidenceIntervalExpression().ResolveEnumValue((IObjectRunContext) this, dxS);
				// The resolved type is kept only when BR() is at most 1 and the type is not
				// Default. With Default, BR() of 0 gives None and BR() of 1 takes the value from
				// Br(). Any BR() above 1, for example 3, forces None whatever was configured.
				if (((ElementRunSpaceBase) dxS).aS().BR() <= 1) {
					if (intervalType == StatisticConfidenceIntervalType.Default) {
						if (((ElementRunSpaceBase) dxS).aS().BR() == 0)
							intervalType = StatisticConfidenceIntervalType.None;
						else
							intervalType = ((ElementRunSpaceBase) dxS).aS().Br();
					}
				} else
					intervalType = StatisticConfidenceIntervalType.None;
				statistic.A(intervalType);
				// Set after the observer is configured, so each run begins with NaN as its last
				// value.
				SetLastValue(double.NaN);
			}
		}
		/// <summary>
		/// Drops the observer and the extra observer list before the base clear runs; Initialize
		/// with initializeReferences must run again before values are counted.
		/// </summary>
		public override void Clear(SeizeState state) {
			statistic = null;
			observers = null;
			base.Clear(state);
		}
		public UnitType UnitType {
			get {
				return unitType;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetUnitType(UnitType value) {
			unitType = value;
		}
		public string ResultsObjectType {
			get {
				return resultsObjectType;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetResultsObjectType(string value) {
			resultsObjectType = value;
		}
		public string ResultsObjectName {
			get {
				return resultsObjectName;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetResultsObjectName(string value) {
			resultsObjectName = value;
		}
		public string ResultsDataSource {
			get {
				return resultsDataSource;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetResultsDataSource(string value) {
			resultsDataSource = value;
		}
		public string ResultsFullDataSource {
			get {
				return resultsFullDataSource;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetResultsFullDataSource(string value) {
			resultsFullDataSource = value;
		}
		public string ResultsCategory {
			get {
				return resultsCategory;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetResultsCategory(string value) {
			resultsCategory = value;
		}
		public string ResultsDataItem {
			get {
				return resultsDataItem;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetResultsDataItem(string value) {
			resultsDataItem = value;
		}
		/// <summary>
		/// Always empty for statistics; the results item exposes no logging category.
		/// </summary>
		public string LoggingDisplayCategory {
			get {
				return string.Empty;
			}
		}
		public bool IsDefaultedResultsDataItem {
			get {
				return isDefaultedResultsDataItem;
			}
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetIsDefaultedResultsDataItem(bool value) {
			isDefaultedResultsDataItem = value;
		}
	}
	/// <summary>
	/// Builds the task sequence property schema once per definition: a precedence-method enum, two
	/// repeating lists of task and loopback rows, and two logging settings, added in a fixed order.
	/// </summary>
	internal class TaskSequenceDefinition : ElementDefinitionBase {
		public TaskSequenceDefinition(ModelContext context) : base("TaskSequence", context) {
			this.l(StringResources.JB());
			// Serves as the shared switch source for the numbering and predecessor properties
			// below; its default is SequenceNumberMethod.
			EnumPropertyDefinition precedenceMethod = new EnumPropertyDefinition("TaskPrecedenceMethod", typeof(TaskPrecedenceMethod)) { DisplayName = StringResources.apj(), Description = StringResources.apJ(), CategoryName = StringResources.cs(), DefaultString = TaskPrecedenceMethod.SequenceNumberMethod.ToString() };
			ElementListProperty tasks = new ElementListProperty("Tasks", this) { DisplayName = StringResources.apl(), Description = StringResources.apL(), CategoryName = StringResources.cs(), RequiredValue = false };
			// The group is added to the tasks list before its fields, and every field names this
			// group as its category.
			GroupDefinition taskGroup = new GroupDefinition();
			taskGroup.Name = StringResources.da();
			taskGroup.Description = StringResources.da();
			taskGroup.InitiallyExpanded = true;
			tasks.czm.A(taskGroup);
			// Switched on precedenceMethod with NotEqualTo and 0, the mirror of the sequence
			// number's EqualTo and 0, so exactly one of the two numbering fields matches any given
			// precedence value.
			IntegerPropertyDefinition taskIdNumber = new IntegerPropertyDefinition("TaskIDNumber", NumericDataType.Integer) { DisplayName = StringResources.apf(), Description = StringResources.apF(), CategoryName = taskGroup.Name, DefaultString = "1" };
			((BaseProperty) taskIdNumber).dwx = precedenceMethod;
			taskIdNumber.SwitchNumericCondition = SwitchNumericConditions.NotEqualTo;
			((BaseProperty) taskIdNumber).a(0d);
			// Defaults to 10 where the ID number defaults to 1.
			TaskNumberDefinition taskSequenceNumber = new TaskNumberDefinition("TaskSequenceNumber") { DisplayName = StringResources.apm(), Description = StringResources.apM(), CategoryName = taskGroup.Name, DefaultString = "10", dwx = precedenceMethod, SwitchNumericCondition = SwitchNumericConditions.EqualTo };
			taskSequenceNumber.a(0d);
			BaseProperty taskName = new BaseProperty("TaskName") { DisplayName = StringResources.api(), Description = StringResources.apI(), CategoryName = taskGroup.Name, DefaultString = string.Empty, RequiredValue = false };
			EnumPropertyDefinition branchType = new EnumPropertyDefinition("TaskBranchType", typeof(TaskBranchType)) { DisplayName = StringResources.apd(), Description = StringResources.apD(), CategoryName = taskGroup.Name, DefaultString = TaskBranchType.Always.ToString() };
			// Switched on branchType rather than precedenceMethod, with NotEqualTo and 0; its
			// default of 0.0 is assigned after the switch is set up.
			ConditionPropertyDefinition conditionOrProbability = new ConditionPropertyDefinition("TaskConditionOrProbability") { DisplayName = StringResources.ape(), Description = StringResources.apE(), CategoryName = taskGroup.Name };
			((BaseProperty) conditionOrProbability).dwx = branchType;
			conditionOrProbability.SwitchNumericCondition = SwitchNumericConditions.NotEqualTo;
			((BaseProperty) conditionOrProbability).a(0d);
			conditionOrProbability.DefaultString = "0.0";
			TextPropertyDefinition processName = new TextPropertyDefinition("TaskProcessName", typeof(ProcessElement)) { DisplayName = StringResources.apk(), Description = StringResources.apK(), CategoryName = taskGroup.Name, DefaultString = string.Empty, RequiredValue = false, csY = false, csy = false };
			// Predecessors and successors both switch on precedenceMethod with EqualTo, against 1
			// and 2 respectively, so at most one of the two lists matches a given value.
			PredecessorListDefinition predecessors = new PredecessorListDefinition("TaskImmediatePredecessors") { DisplayName = StringResources.apg(), Description = StringResources.apG(), CategoryName = taskGroup.Name, DefaultString = string.Empty, RequiredValue = false, dwx = precedenceMethod, SwitchNumericCondition = SwitchNumericConditions.EqualTo };
			predecessors.a(1d);
			PredecessorListDefinition successors = new PredecessorListDefinition("TaskImmediateSuccessors") { DisplayName = StringResources.aph(), Description = StringResources.apH(), CategoryName = taskGroup.Name, DefaultString = string.Empty, RequiredValue = false, dwx = precedenceMethod, SwitchNumericCondition = SwitchNumericConditions.EqualTo };
			successors.a(2d);
			EnumPropertyDefinition autoCancelTrigger = new EnumPropertyDefinition("TaskAutoCancelTrigger", typeof(TaskAutoCancelTrigger)) { DisplayName = StringResources.apc(), Description = StringResources.apC(), CategoryName = taskGroup.Name, DefaultString = TaskAutoCancelTrigger.AllPredecessorsCancelled.ToString() };
			// The order of these Add calls sets the column order of each task row.
			tasks.czm.Add(taskIdNumber);
			tasks.czm.Add(taskSequenceNumber);
			tasks.czm.Add(taskName);
			tasks.czm.Add(branchType);
			tasks.czm.Add(conditionOrProbability);
			tasks.czm.Add(processName);
			tasks.czm.Add(predecessors);
			tasks.czm.Add(successors);
			tasks.czm.Add(autoCancelTrigger);
			// Loopback rows repeat the task numbering pattern: ID numbers switch on
			// precedenceMethod with NotEqualTo and 0, sequence numbers with EqualTo and 0. Unlike
			// the tasks list, every numbering field here has RequiredValue set to false.
			ElementListProperty loopbackBranches = new ElementListProperty("LoopbackBranches", this) { DisplayName = StringResources.aPv(), Description = StringResources.aPV(), CategoryName = StringResources.cs(), RequiredValue = false };
			GroupDefinition loopbackGroup = new GroupDefinition();
			loopbackGroup.Name = StringResources.DH();
			loopbackGroup.Description = StringResources.DH();
			loopbackGroup.InitiallyExpanded = true;
			loopbackBranches.czm.A(loopbackGroup);
			IntegerPropertyDefinition loopbackFromTaskIdNumber = new IntegerPropertyDefinition("LoopbackFromTaskIDNumber", NumericDataType.Integer) { DisplayName = StringResources.aPy(), Description = StringResources.aPY(), CategoryName = loopbackGroup.Name, DefaultString = "1", RequiredValue = false };
			((BaseProperty) loopbackFromTaskIdNumber).dwx = precedenceMethod;
			loopbackFromTaskIdNumber.SwitchNumericCondition = SwitchNumericConditions.NotEqualTo;
			((BaseProperty) loopbackFromTaskIdNumber).a(0d);
			IntegerPropertyDefinition loopbackToTaskIdNumber = new IntegerPropertyDefinition("LoopbackToTaskIDNumber", NumericDataType.Integer) { DisplayName = StringResources.apa(), Description = StringResources.apA(), CategoryName = loopbackGroup.Name, DefaultString = "1", RequiredValue = false };
			((BaseProperty) loopbackToTaskIdNumber).dwx = precedenceMethod;
			loopbackToTaskIdNumber.SwitchNumericCondition = SwitchNumericConditions.NotEqualTo;
			((BaseProperty) loopbackToTaskIdNumber).a(0d);
			TaskNumberDefinition loopbackFromTaskSequenceNumber = new TaskNumberDefinition("LoopbackFromTaskSequenceNumber") { DisplayName = StringResources.aPz(), Description = StringResources.aPZ(), CategoryName = loopbackGroup.Name, DefaultString = "10", RequiredValue = false, dwx = precedenceMethod, SwitchNumericCondition = SwitchNumericConditions.EqualTo };
			loopbackFromTaskSequenceNumber.a(0d);
			TaskNumberDefinition loopbackToTaskSequenceNumber = new TaskNumberDefinition("LoopbackToTaskSequenceNumber") { DisplayName = StringResources.apb(), Description = StringResources.apB(), CategoryName = loopbackGroup.Name, DefaultString = "10", RequiredValue = false, dwx = precedenceMethod, SwitchNumericCondition = SwitchNumericConditions.EqualTo };
			loopbackToTaskSequenceNumber.a(0d);
			EnumPropertyDefinition loopbackBranchType = new EnumPropertyDefinition("LoopbackBranchType", typeof(LoopbackBranchType)) { DisplayName = StringResources.aPw(), Description = StringResources.aPW(), CategoryName = loopbackGroup.Name, DefaultString = LoopbackBranchType.Conditional.ToString() };
			// Unlike the task condition, this one has no switch on its branch type, and its branch
			// type defaults to Conditional.
			ConditionPropertyDefinition loopbackConditionOrProbability = new ConditionPropertyDefinition("LoopbackConditionOrProbability") { DisplayName = StringResources.aPx(), Description = StringResources.aPX(), CategoryName = loopbackGroup.Name, DefaultString = "0.0" };
			loopbackBranches.czm.Add(loopbackFromTaskIdNumber);
			loopbackBranches.czm.Add(loopbackToTaskIdNumber);
			loopbackBranches.czm.Add(loopbackFromTaskSequenceNumber);
			loopbackBranches.czm.Add(loopbackToTaskSequenceNumber);
			loopbackBranches.czm.Add(loopbackBranchType);
			loopbackBranches.czm.Add(loopbackConditionOrProbability);
			BooleanPropertyDefinition logTasks = new BooleanPropertyDefinition("LogTasks") { DisplayName = StringResources.aPu(), Description = StringResources.aPU(), CategoryName = StringResources.cP(), DefaultString = "False" };
			EnumPropertyDefinition notificationType = new EnumPropertyDefinition("InvalidTaskDependencyNotificationType", typeof(NotificationType)) { DisplayName = StringResources.aPt(), Description = StringResources.aPT(), CategoryName = StringResources.cP(), DefaultString = NotificationType.Error.ToString() };
			// Adds five top-level properties as enum, list, list, boolean, enum;
			// TaskSequenceElement's binding casts follow the same kind sequence, so keep the two
			// in step.
			ay().Add(precedenceMethod);
			ay().Add(tasks);
			ay().Add(loopbackBranches);
			ay().Add(logTasks);
			ay().Add(notificationType);
		}
		/// <summary>
		/// Instances created here are always Private in scope.
		/// </summary>
		public override BaseElement CreateInstance(string name) {
			return new TaskSequenceElement(this, name, ElementScope.Private);
		}
		/// <summary>
		/// The cast holds when A returns a TaskSequenceDefinition, whose CreateInstance always
		/// builds a TaskSequenceElement.
		/// </summary>
		public static TaskSequenceElement Create(string name, ModelContext context) {
			return (TaskSequenceElement) ElementDefinitionBase.A(typeof(TaskSequenceDefinition), context).CreateInstance(name);
		}
		public override Type ElementType {
			get {
				return typeof(TaskSequenceElement);
			}
		}
		/// <summary>
		/// Matches the type CreateElementRunSpace actually builds in TaskSequenceElement.
		/// </summary>
		public override Type RunSpaceType {
			get {
				return typeof(TaskSequenceRunSpace);
			}
		}
	}
	/// <summary>
	/// Holds the five bound slots of a task sequence; field names go by slot and may not match the
	/// property each slot holds.
	/// </summary>
	internal class TaskSequenceElement : ElementBase {
		private EnumProperty elementReference;
		private ReferenceBase predecessorReference;
		private ReferenceBase successorReference;
		private BooleanProperty nameReference;
		private EnumProperty conditionReference;
		[global::System.Runtime.CompilerServices.SpecialName]
		public EnumProperty ElementReference() {
			return elementReference;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetElementReference(EnumProperty value) {
			elementReference = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public ReferenceBase PredecessorReference() {
			return predecessorReference;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetPredecessorReference(ReferenceBase value) {
			predecessorReference = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public ReferenceBase SuccessorReference() {
			return successorReference;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetSuccessorReference(ReferenceBase value) {
			successorReference = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public BooleanProperty NameReference() {
			return nameReference;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetNameReference(BooleanProperty value) {
			nameReference = value;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		public EnumProperty ConditionReference() {
			return conditionReference;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetConditionReference(EnumProperty value) {
			conditionReference = value;
		}
		public TaskSequenceElement(TaskSequenceDefinition definition, string name, ElementScope scope) : base(definition, name, scope) {
		}
		/// <summary>
		/// Reads five slots after the base class's share, cast as enum, two repeat groups, boolean,
		/// enum; a mismatched slot throws InvalidCastException, and the returned index is the next
		/// unread slot.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int index) {
			index = base.BindPropertyInstanceReferences(index);
			this.SetElementReference((EnumProperty) Cov[index++]);
			this.SetPredecessorReference((ReferenceBase) Cov[index++]);
			this.SetSuccessorReference((ReferenceBase) Cov[index++]);
			this.SetNameReference((BooleanProperty) Cov[index++]);
			this.SetConditionReference((EnumProperty) Cov[index++]);
			return index;
		}
		public override ElementRunSpaceBase CreateElementRunSpace(AssociatedObject owner, AllocationHost host) {
			return new TaskSequenceRunSpace(owner, host, this);
		}
		public override int IconIndex {
			get {
				return 20;
			}
		}
		/// <summary>
		/// When context.k() is below 154, the boolean bound as NameReference has the string form of
		/// BooleanType.True assigned to dXG before the base load runs; newer contexts leave it
		/// unchanged.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context) {
			if (context.k() < 154)
				NameReference().dXG = BooleanType.True.ToString();
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
	}
}
