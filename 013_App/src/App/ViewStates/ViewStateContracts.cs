using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using App.Caching;
using App.Experimentation;
using App.Model;
using App.Tables;
using AutoCompleteProviders;

namespace App.ViewStates
{
	internal interface INamedViewHost
	{
		void GetViewState(ViewState state);
		void RestoreViewState(ViewState state);
		void SetColumnVisibility(NamedView.ColumnVisibilityFlags flags);
		NamedView.ColumnVisibilityFlags GetColumnVisibility();
		string CurrentNamedViewName { get; set; }
	}

	/// <summary>
	/// WorkSchedules is 0, so default(PageKind) and an unset VisiblePage show the work-schedule
	/// page; there is no none value.
	/// </summary>
	internal enum PageKind
	{
		WorkSchedules = 0,
		DayPatterns = 1,
		TableSchedules = 2,
	}

	internal interface IProjectListener
	{
		void ProjectChanged();
	}

	internal interface IViewStateful2
	{
		void GetViewState(DetailLayoutState state);
		void RestoreViewState(DetailLayoutState state);
	}

	internal interface IViewStateful3
	{
		void GetViewState(SummaryLayoutState state);
		void RestoreViewState(SummaryLayoutState state);
	}

	internal enum ExperimentPhase
	{
		Design = 0,
		Running = 1,
		Completed = 2,
	}

	internal static class ViewConstants
	{
		/// <summary>
		/// This is a const string, so its text is inlined at each use at compile time.
		/// </summary>
		public const string InheritedMarkerName = "_Is_Inherited_";
	}

	internal enum TableKind
	{
		Standard = 0,
		Sequence = 1,
		Output = 2,
		/// <summary>A table the selection context owns; restored pages whose import is not suppressed come back as this kind.</summary>
		cmF = Standard,
		/// <summary>A table the selection context does not own (inherited): its page shows the inherited image and takes no import.</summary>
		cmf = 3,
		/// <summary>A table while the engine reports it read-only: its page takes no import.</summary>
		cmG = 4,
	}

	internal enum SeriesKind
	{
		Line = 0,
		Bar = 1,
		One = 2,
		Many = 3,
	}

	internal interface IExperimentControl2
	{
		GalteZa.IExperimentControl Control { get; }
		bool Increment();
		string CurrentValue { get; }
		string CurrentValueForDisplay { get; }
		/// <summary>
		/// This is a uint, so the level count can never be negative.
		/// </summary>
		uint PotentialLevels { get; }
	}

	internal interface ITableEditor
	{
		bool CanRemoveRows();
		void RemoveSelectedRows();
		void SelectWorkSchedule(WorkSchedule workSchedule);
		void SelectWorkDayException(WorkSchedule workSchedule, WorkDayException exception);
		void SelectWorkPeriodException(WorkSchedule workSchedule, WorkPeriodException exception);
		void SelectTableWorkSchedule(TableSchedule schedule);
		void SelectDayPattern(DayPattern2 dayPattern);
		PageKind VisiblePage { get; set; }
	}

	internal interface IPlotOptions
	{
		bool ShowLinesBetweenMeans { get; set; }
		bool ShowConfidenceIntervals { get; set; }
		bool ShowObservations { get; set; }
		bool ShowBounds { get; set; }
		bool ShowHistogram { get; set; }
		bool ShowExpectedValue { get; set; }
		bool ShowDescription { get; set; }
		bool ShowSMORERotated { get; set; }
		Image PlotImage { get; }
		void ZoomIn();
		void ZoomOut();
		void ZoomAll();
		bool IsZoomed { get; }
	}

	internal interface ITableViewHost
	{
		void TableAdded(Table2 table, TableKind kind, TableChangeKind change);
		void TableChanged(Table2 table);
		void TableRemoved(Table2 table);
		bool CanRemoveRows(Table2 table);
		void RemoveSelectedRows(Table2 table);
		bool CanInsertRow(Table2 table);
		void InsertRow(Table2 table);
		void SelectRow(Table2 table, TableRow row);
		void GetViewState(LayoutDocument state);
		void RestoreViewState(LayoutDocument state);
		void SetTableTabVisibility(Table2 table, bool visible);
		void RefreshAllViews();
		/// <summary>
		/// Disposing the returned object is the only end to bulk loading this contract gives, so
		/// wrap it in a using block.
		/// </summary>
		IDisposable BulkDataLoaderFor(Table2 table);
		string GetFilterOf(Table2 table);
		/// <summary>
		/// Non-generic IEnumerable, so items come back as object and need a cast, and value-type
		/// rows are boxed.
		/// </summary>
		IEnumerable GetFilteredRowsOf(Table2 table);
		void ShowTableSchemaViewer(BindingList<Dorvetec.Subdermal.TableDiagrammer_Table> tables, BindingList<Dorvetec.Subdermal.TableDiagrammer_Relation> relations);
	}

	/// <summary>
	/// New is 0, so default(TableChangeKind) means New.
	/// </summary>
	internal enum TableChangeKind
	{
		New = 0,
		Existing = 1,
		/// <summary>A table just added to the list: a newly made page for it is activated.</summary>
		cmH = New,
		/// <summary>A table announced again (a new host, a layout restore).</summary>
		cmg = Existing,
	}

	/// <summary>
	/// Each member's number matches its name suffix, Kind0 = 0 through Kind55 = 55; the default is
	/// Kind0.
	/// </summary>
	internal enum ColumnKind
	{
		Kind0 = 0,
		Kind1 = 1,
		Kind2 = 2,
		Kind3 = 3,
		Kind4 = 4,
		Kind5 = 5,
		Kind6 = 6,
		Kind7 = 7,
		Kind8 = 8,
		Kind9 = 9,
		Kind10 = 10,
		Kind11 = 11,
		Kind12 = 12,
		Kind13 = 13,
		Kind14 = 14,
		Kind15 = 15,
		Kind16 = 16,
		Kind17 = 17,
		Kind18 = 18,
		Kind19 = 19,
		Kind20 = 20,
		Kind21 = 21,
		Kind22 = 22,
		Kind23 = 23,
		Kind24 = 24,
		Kind25 = 25,
		Kind26 = 26,
		Kind27 = 27,
		Kind28 = 28,
		Kind29 = 29,
		Kind30 = 30,
		Kind31 = 31,
		Kind32 = 32,
		Kind33 = 33,
		Kind34 = 34,
		Kind35 = 35,
		Kind36 = 36,
		Kind37 = 37,
		Kind38 = 38,
		Kind39 = 39,
		Kind40 = 40,
		Kind41 = 41,
		Kind42 = 42,
		Kind43 = 43,
		Kind44 = 44,
		Kind45 = 45,
		Kind46 = 46,
		Kind47 = 47,
		Kind48 = 48,
		Kind49 = 49,
		Kind50 = 50,
		Kind51 = 51,
		Kind52 = 52,
		Kind53 = 53,
		Kind54 = 54,
		Kind55 = 55,

		// The kinds the watch tree gives its nodes and groups (the group titles list them in this order).
		DiscreteState,
		LinearState,
		ContinuousState,
		DirectedContinuousState,
		QueueState,
		SizeState,
		ListState,
		BooleanState,
		IntegerState,
		DateTimeState,
		StringState,
		ElementReferenceState,
		ObjectReferenceState,
		ListReferenceState,
		StockReservationReferenceState,
		Function,
		ExpressionFunction,
		Process,
		Token,
		Element,
		Object,
		Activity,
		BatchLogic,
		Failure,
		Material,
		Monitor,
		Network,
		Operation,
		OutputStatistic,
		Queue,
		RoutingGroup,
		StateStatistic,
		Station,
		TallyStatistic,
		Timer,
		Storage,
		CostCenter,
		Container,
		Regulator,
		TaskSequence,
		ChangeoverLogic,
		Inventory,
		ConstraintLogic,
		PeriodicStatistic,
		NeuralNetwork,
		PathPlanner,
		Counter,
		StorageBin,
		StorageArea,
		BillOfMaterials,
		BillOfMaterialsGroup,
		StockQuant,
		UserDefined,
		Model,
		FixedModel,
		Group,
		Property,
		Button,
		Null,
		Resource,
		InventoryStock,
		StockRequirement,
		StockReservation,
		StockReservationUnit,
		TableReferenceState,
		IndexedItems,
		InventoryStockReservationReferenceState,

		// The same kinds under the names the state icons and the element rows reach them by.
		LevelState = LinearState,
		DirectedState = DirectedContinuousState,
		Expression = ExpressionFunction,
		BillOfMaterialsGroups = BillOfMaterialsGroup,
		ActivityElement = Activity,
		BatchLogicElement = BatchLogic,
		FailureElement = Failure,
		MaterialElement = Material,
		MonitorElement = Monitor,
		NetworkElement = Network,
		OperationElement = Operation,
		OutputStatisticElement = OutputStatistic,
		RoutingGroupElement = RoutingGroup,
		StateStatisticElement = StateStatistic,
		StationElement = Station,
		TallyStatisticElement = TallyStatistic,
		TimerElement = Timer,
		StorageElement = Storage,
		CostCenterElement = CostCenter,
		ContainerElement = Container,
		RegulatorElement = Regulator,
		TaskSequenceElement = TaskSequence,
		ChangeoverLogicElement = ChangeoverLogic,
		InventoryElement = Inventory,
		ConstraintLogicElement = ConstraintLogic,
		PeriodicStatisticElement = PeriodicStatistic,
		NeuralNetworkElement = NeuralNetwork,
		PathPlannerElement = PathPlanner,
		CounterElement = Counter,
		StorageBinElement = StorageBin,
		StorageAreaElement = StorageArea,
		BillOfMaterialsElement = BillOfMaterials,
		BillOfMaterialsGroupElement = BillOfMaterialsGroup,

		// The state kinds under their short names, in the same order as the group titles.
		cmR = DiscreteState,
		cmr = LinearState,
		cmS = ContinuousState,
		cms = DirectedContinuousState,
		cmT = QueueState,
		cmt = SizeState,
		cmU = ListState,
		cmu = BooleanState,
		cmV = IntegerState,
		cmv = DateTimeState,
		cmW = StringState,
		cmw = ElementReferenceState,
		cmX = ObjectReferenceState,
		cmx = ListReferenceState,
		// The names go on in the same order past the state kinds: cmY, cmy, cmZ, cmz, cNA, cNa, cNB.
		cmy = Function,
		cNB = Object,
	}
}
