/*
 * Declares the int-backed enums of the Dorvetec.DorvetecEnums namespace, each with explicit
 * numbers, so reordering the declarations never changes which int a member stands for.
 * DorvetecDefaultEnums.AllEnumTypes scans the assembly and keeps every enum that lacks the
 * DontListAsAvailableForProperty marker. Tagged ones, such as the view, property-kind and
 * selection-rule enums, can still be used in code but are left out of that array. No type here
 * holds state or behaviour. Many enums repeat the same name-to-number layout, so a cast through
 * int between two of them keeps its meaning only where the layouts match member for member.
 */
using System;
using System.Collections.Generic;

namespace Dorvetec.DorvetecEnums
{ 
	/// <summary>
	/// Not tagged, so ActivityRange appears in AllEnumTypes; All at 0 is also what an unassigned
	/// ActivityRange field holds.
	/// </summary>
	public enum ActivityRange : int
	{
		All = 0,
		Specific = 1,
		AllButSpecific = 2,
		FirstRunningActivity = 3,
 	}

	/// <summary>
	/// Every enum carrying this marker is dropped from DorvetecDefaultEnums.AllEnumTypes.
	/// </summary>
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ActivityType : int
	{
		/// <summary>
		/// Constant is 0, so default(ActivityType) reads as Constant; ListValueDependent is the
		/// only other named value.
		/// </summary>
		Constant = 0,
		ListValueDependent = 1,
 	}

	/// <summary>
	/// None sits at 0, so an unset field reads as None; the type has no Flags attribute, so its
	/// members are single choices, not bits to combine.
	/// </summary>
	public enum AggregateEfficiencyType : int
	{
		None = 0,
		Average = 1,
		Count = 2,
		Maximum = 3,
		Minimum = 4,
		Sum = 5,
 	}

	/// <summary>
	/// The numbers differ from the other Always/Conditional/Probabilistic enums: here Conditional
	/// is 2 and Probabilistic 3, while in RenegeDecisionType they are 1 and 2, so an int cast from
	/// one type into the other shifts by one member.
	/// </summary>
	public enum AllowBackorderPolicy : int
	{
		Always = 0,
		Never = 1,
		Conditional = 2,
		Probabilistic = 3,
 	}

	public enum AnchorDateType : int
	{
		RunStart = 0,
		Specific = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum AppViewType : int
	{
		None = 0,
		Start = 1,
		SimBits = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ArrayDimension : int
	{
		One = 0,
		Two = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ArrayIndexType : int
	{
		Integer = 0,
		List = 1,
 	}

	/// <summary>
	/// ParentObject 0, AssociatedObject 1, SpecificObject 2 is the layout shared by
	/// BatchEntityType, ChangeoverEntityType, DestroyType, InsertObjectType, OwnerType,
	/// TransferObjectType, TravelObjectType and others below; a cast through int between any two of
	/// these keeps the same member name.
	/// </summary>
	public enum ArriveObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum AssignType : int
	{
		NumericState = 0,
		Sequence = 1,
		Network = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum AvailabilityType : int
	{
		AlwaysAvailable = 0,
		BasedOnSchedule = 1,
 	}

	/// <summary>
	/// NA sits at 4 after BillOfMaterialsGroup; with no Flags attribute, BillOfMaterialsGroup = 3
	/// is its own choice, not BillOfMaterials | OperationSpecified, even though 1 | 2 is also 3.
	/// </summary>
	public enum BOMActionRules : int
	{
		Material = 0,
		BillOfMaterials = 1,
		OperationSpecified = 2,
		BillOfMaterialsGroup = 3,
		NA = 4,
 	}

	/// <summary>
	/// Unlike AllowBackorderPolicy, slot 0 is None and slot 1 is Blocked, while Conditional and
	/// Probabilistic keep the same values 2 and 3 in both.
	/// </summary>
	public enum BalkEnteringDecisionType : int
	{
		None = 0,
		Blocked = 1,
		Conditional = 2,
		Probabilistic = 3,
 	}

	public enum BatchCategories : int
	{
		ParentQueue = 0,
		MemberQueue = 1,
 	}

	public enum BatchEntityType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum BlockedRoutingRule : int
	{
		SelectAny = 0,
		SelectAvailableOnly = 1,
		PreferAvailable = 2,
		Fail = 3,
 	}

	/// <summary>
	/// Same False/True pair as BooleanType below, but tagged, so only BooleanType is listed in
	/// AllEnumTypes.
	/// </summary>
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum BlockingModes : int
	{
		False = 0,
		True = 1,
 	}

	/// <summary>
	/// False 0 and True 1 line up with Convert.ToInt32 on a bool, so
	/// (BooleanType)Convert.ToInt32(true) is BooleanType.True.
	/// </summary>
	public enum BooleanType : int
	{
		False = 0,
		True = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum CapacityRule : int
	{
		Assignments = 0,
		Schedule = 1,
 	}

	public enum CapacityType : int
	{
		Fixed = 0,
		WorkSchedule = 1,
 	}

	public enum ChangeoverEntityType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum ChangeoverFromValueType : int
	{
		Any = 0,
		Specific = 1,
		Range = 2,
 	}

	/// <summary>
	/// Shares Any, Specific and Range at 0–2 with ChangeoverFromValueType and adds Same at 3 and
	/// Different at 4, which have no counterpart there; casting 3 or 4 into ChangeoverFromValueType
	/// gives an unnamed value for which Enum.IsDefined returns false.
	/// </summary>
	public enum ChangeoverToValueType : int
	{
		Any = 0,
		Specific = 1,
		Range = 2,
		Same = 3,
		Different = 4,
 	}

	public enum ClearStatisticsType : int
	{
		ClearAll = 0,
		ClearSpecific = 1,
 	}

	public enum ComponentQuantityType : int
	{
		Proportional = 0,
		Fixed = 1,
 	}

	public enum ConstraintScope : int
	{
		Request = 0,
		RequestedItem = 1,
		Atomic = 2,
		Element = 3,
		Global = 4,
 	}

	/// <summary>
	/// ACTIVE_POSITION keeps its upper-case spelling, so Enum.Parse needs that exact text unless
	/// ignoreCase is passed; Count is an ordinary member with value 4, not computed from the number
	/// of members.
	/// </summary>
	public enum ConstraintType : int
	{
		MaterialAvailability = 0,
		ResourceAvailability = 1,
		ConditionExpression = 2,
		ACTIVE_POSITION = 3,
		Count = 4,
 	}

	public enum CounterType : int
	{
		NumberWaiting = 0,
		NumberEnroute = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum CreateLocationType : int
	{
		Station = 0,
		Node = 1,
		FreeSpace = 2,
 	}

	/// <summary>
	/// NoWait, NewTokensExitFirst, WaitUntilNewTokenProcessingCompleted at 0–2 is repeated exactly
	/// by SearchTokenWaitAction and UnBatchTokenWaitAction; RemoveTokenWaitAction uses the same
	/// numbers but spells slot 1 NewTokenExitsFirst, so parsing that name from one type into the
	/// other fails.
	/// </summary>
	public enum CreateTokenWaitAction : int
	{
		NoWait = 0,
		NewTokensExitFirst = 1,
		WaitUntilNewTokenProcessingCompleted = 2,
 	}

	/// <summary>
	/// The three Copy members follow the Parent, Associated, Specific order of the object-choice
	/// enums but start at 1, not 0, so CopySpecificObject is 3 while SpecificObject elsewhere is 2;
	/// NewToken follows at 4.
	/// </summary>
	public enum CreateType : int
	{
		NewObject = 0,
		CopyParentObject = 1,
		CopyAssociatedObject = 2,
		CopySpecificObject = 3,
		NewToken = 4,
 	}

	public enum CrossDirection : int
	{
		Positive = 0,
		Negative = 1,
 	}

	public enum DecideType : int
	{
		ProbabilityBased = 0,
		ConditionBased = 1,
 	}

	public enum DelayType : int
	{
		ForTime = 0,
		UntilTime = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum DepartureType : int
	{
		ToLink = 0,
		ToAssociatedObject = 1,
 	}

	public enum DestinationModes : int
	{
		Specific = 0,
		BySequence = 1,
		Condition = 2,
		IDNumber = 3,
 	}

	public enum DestroyType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum DurationType : int
	{
		Specific = 0,
		ChangeDependent = 1,
		SequenceDependent = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum DurationUnitType : int
	{
		PerBatch = 0,
		PerItem = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum DynamicSelectionRule : int
	{
		None = 0,
		SmallestValueFirst = 1,
		LargestValueFirst = 2,
 	}

	public enum EntityAlignment : int
	{
		AnyLocation = 0,
		CellLocation = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum EntityDynamicSelectionCriteria : int
	{
		None = 0,
		ActivityTime = 1,
		RemainingSlackTime = 2,
		CriticalRatio = 3,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum EntityStaticRanking : int
	{
		Priority = 0,
		DueDate = 1,
		ProcessTime = 2,
		RemainingProcessTime = 3,
		RemainingSequenceSteps = 4,
 	}

	/// <summary>
	/// FreeSpaceOnly, NetworkOnly and NetworkIfPossible are 0–2 here; NodeOutboundTravelMode puts
	/// Continue first, so the same names sit one higher there.
	/// </summary>
	public enum EntityTravelMode : int
	{
		FreeSpaceOnly = 0,
		NetworkOnly = 1,
		NetworkIfPossible = 2,
 	}

	/// <summary>
	/// Waiting is 0 and NoWait is 1, the reverse of CreateTokenWaitAction, so an unset field reads
	/// as WaitUntilProcessCompleted; StartTasksTokenWaitAction and TravelTokenWaitAction use this
	/// same order.
	/// </summary>
	public enum ExecuteStepAction : int
	{
		WaitUntilProcessCompleted = 0,
		NoWait = 1,
 	}

	/// <summary>
	/// None is 2, not 0, so default(ExperimentViewType) is Design; a test for no view must compare
	/// with None explicitly.
	/// </summary>
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ExperimentViewType : int
	{
		Design = 0,
		Results = 1,
		None = 2,
		Overall = 3,
		Reports = 4,
		ResultGrid = 5,
		Responses = 6,
		InputAnalysis = 7,
		ResponseSensitivity = 8,
		SampleSizeError = 9,
		DashboardReport = 10,
		Table = 11,
 	}

	public enum ExtendedSelectionGoal : int
	{
		PreferredOrder = 0,
		SmallestValue = 1,
		LargestValue = 2,
 	}

	public enum FailTokenWaitAction : int
	{
		WaitUntilFailureStarted = 0,
		WaitUntilOnFailedProcessCompleted = 1,
		RemoveToken = 2,
 	}

	/// <summary>
	/// MinimizeExpression and MaximizeExpression are 1 and 2 here but 2 and 3 in SearchType, so the
	/// same name maps to different ints across the two types.
	/// </summary>
	public enum FindSearchType : int
	{
		Condition = 0,
		MinimizeExpression = 1,
		MaximizeExpression = 2,
 	}

	/// <summary>
	/// Values 6 and 7 equal UnitType.Volume and UnitType.Weight, so
	/// (UnitType)(int)FlowContentUnitType.Weight is UnitType.Weight; default(FlowContentUnitType)
	/// is 0, which has no name in this type.
	/// </summary>
	public enum FlowContentUnitType : int
	{
		Volume = 6,
		Weight = 7,
 	}

	/// <summary>
	/// Likewise, 8 and 9 match UnitType.VolumeFlowRate and UnitType.WeightFlowRate, and 0 is
	/// unnamed here.
	/// </summary>
	public enum FlowRateUnitType : int
	{
		VolumeFlowRate = 8,
		WeightFlowRate = 9,
 	}

	public enum InsertObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum InterruptedProcessAction : int
	{
		EndProcess = 0,
		ResumeDelay = 1,
		EndDelay = 2,
 	}

	public enum InventoryReviewPeriod : int
	{
		None = 0,
		Continuous = 1,
		Timer = 2,
		Manual = 3,
 	}

	/// <summary>
	/// The object choices are numbered differently here: AssociatedObject is 1 and ParentObject 2,
	/// swapped against OwnerType and its kin, so (OwnerType)(int)InventorySiteType.ParentObject is
	/// OwnerType.SpecificObject.
	/// </summary>
	public enum InventorySiteType : int
	{
		None = 0,
		AssociatedObject = 1,
		ParentObject = 2,
		SpecificObject = 3,
		Cell = 4,
		LocalToEntity = 5,
		Node = 6,
		Object = 7,
		StoredInBOM = 8,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum JobCategory : int
	{
		Firm = 0,
		Forecast = 1,
 	}

	public enum LinkAutoAlignCellsOption : int
	{
		No = 0,
		WithFirstEntity = 1,
 	}

	public enum LinkCellSpacingType : int
	{
		FixedNumberCells = 0,
		FixedCellSize = 1,
		ByLinearVelocity = 2,
 	}

	public enum LinkCrossSectionShape : int
	{
		Rectangle = 0,
		Ellipse = 1,
		Trapezoid = 2,
 	}

	/// <summary>
	/// Default at 0 is the unset value, while None is 8 near the end; WorstUtilizationAfterRouting
	/// at 9 is the highest value.
	/// </summary>
	public enum LinkSelectionPreference : int
	{
		Default = 0,
		Any = 1,
		Available = 2,
		Specific = 3,
		BasedOnCost = 4,
		BasedOnProbability = 5,
		LeastUtilized = 6,
		MostUtilized = 7,
		None = 8,
		WorstUtilizationAfterRouting = 9,
 	}

	public enum LinkSelectionRule : int
	{
		ShortestPath = 0,
		ByLinkWeight = 1,
		FirstAvailable = 2,
 	}

	public enum LinkType : int
	{
		Unidirectional = 0,
		Bidirectional = 1,
		/// <summary>
		/// The lower-case name is what ToString returns and what Enum.Parse matches, so
		/// "Connection" parses only when ignoreCase is true.
		/// </summary>
		connection = 2,
 	}

	/// <summary>
	/// None is 2 here, so an unset field reads as Conditional.
	/// </summary>
	public enum LoopbackBranchType : int
	{
		Conditional = 0,
		Probabilistic = 1,
		None = 2,
 	}

	public enum MatchType : int
	{
		AnyEntity = 0,
		MatchMembers = 1,
		MatchMembersAndParent = 2,
 	}

	/// <summary>
	/// Repeats MatchType name for name and value for value, so a cast through int between the two
	/// keeps the same member.
	/// </summary>
	public enum MatchingRule : int
	{
		AnyEntity = 0,
		MatchMembers = 1,
		MatchMembersAndParent = 2,
 	}

	public enum MaterialActionType : int
	{
		Consume = 0,
		Produce = 1,
 	}

	public enum MaterialOptions : int
	{
		None = 0,
		Material = 1,
		BillOfMaterials = 2,
		BillOfMaterialsGroup = 3,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum MessageIndividual : int
	{
		Creator = 0,
		Target = 1,
		Parent = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum MessageScope : int
	{
		Class = 0,
		Instance = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum MessageType : int
	{
		Group = 0,
		Individual = 1,
 	}

	/// <summary>
	/// None is the last value, 87, so default(ModelViewType) is External; the values run without a
	/// gap from 0 to 87, so any int in that range is a named member.
	/// </summary>
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ModelViewType : int
	{
		External = 0,
		Facility = 1,
		FacilityRuntime = 2,
		Process = 3,
		Dashboard = 4,
		Definitions = 5,
		Schedule = 6,
		ListData = 7,
		ChangeoverMatrix = 8,
		Table = 9,
		TableBindings = 10,
		MaterialArrival = 11,
		FunctionTable = 12,
		RateTable = 13,
		NeuralNetworkModel = 14,
		Gantt = 15,
		PlanningOwnerGantt = 16,
		PlanningResourceGantt = 17,
		InteractiveOwnerGantt = 18,
		InteractiveResourceGantt = 19,
		Data = 20,
		Results = 21,
		MainProcess = 22,
		Elements = 23,
		Tokens = 24,
		Overall = 25,
		Property = 26,
		State = 27,
		Event = 28,
		Report = 29,
		ResultsGrid = 30,
		MainFacility = 31,
		PlanningContactUs = 32,
		ResourceUsageLog = 33,
		ResourceStateLog = 34,
		ResourceCapacityLog = 35,
		ConstraintLog = 36,
		TransporterUsageLog = 37,
		MBDS = 38,
		MbdsResources = 39,
		MbdsEntities = 40,
		MbdsLogs = 41,
		OperationalTable = 42,
		OperationalFacility = 43,
		MbdsResults = 44,
		TargetPerformanceSummary = 45,
		TargetPerformanceDetail = 46,
		TargetResults = 47,
		PlanDetailedResultsGrid = 48,
		ExpressionFunction = 49,
		InputParameter = 50,
		MbdsReports = 51,
		InteractiveDashboardReport = 52,
		PlanningDashboardReport = 53,
		InteractiveStateObservationLog = 54,
		PlanningStateObservationLog = 55,
		InteractiveLogs = 56,
		InteractiveResourceUsageLog = 57,
		InteractiveResourceStateLog = 58,
		InteractiveResourceCapacityLog = 59,
		InteractiveConstraintLog = 60,
		InteractiveTransporterUsageLog = 61,
		InteractiveTallyObservationLog = 62,
		PlanningTallyObservationLog = 63,
		InteractiveMaterialUsageLog = 64,
		PlanningMaterialUsageLog = 65,
		InteractiveInventoryReviewLog = 66,
		PlanningInventoryReviewLog = 67,
		ExternalAdditionalSymbols = 68,
		ExternalContainer = 69,
		InteractiveTableReports = 70,
		PlanningTableReports = 71,
		InteractiveTaskLog = 72,
		PlanningTaskLog = 73,
		InteractiveTaskStateLog = 74,
		PlanningTaskStateLog = 75,
		PlanningChangeoverMatrix = 76,
		PlanningSchedule = 77,
		InteractiveResourceInfoLog = 78,
		PlanningResourceInfoLog = 79,
		InteractivePeriodicOutputStatisticLog = 80,
		PlanningPeriodicOutputStatisticLog = 81,
		InteractivePeriodicStateStatisticLog = 82,
		PlanningPeriodicStateStatisticLog = 83,
		InteractivePeriodicTallyStatisticLog = 84,
		PlanningPeriodicTallyStatisticLog = 85,
		ScriptedSteps = 86,
		None = 87,
 	}

	public enum MonitorType : int
	{
		DiscreteStateChange = 0,
		CrossingStateChange = 1,
 	}

	public enum NetworkLinksType : int
	{
		Specific = 0,
		All = 1,
 	}

	public enum NetworkShortestPathsGraphType : int
	{
		LinkTypes = 0,
		LinkDesiredDirections = 1,
		LinkCurrentDirections = 2,
		Directed = 3,
		Extended = 4,
		Links = 5,
		/// <summary>
		/// Nodes is an alias for 0, the same as LinkTypes, so the two compare equal, a switch
		/// cannot have a case for each, and ToString or Enum.GetName on 0 may return either name.
		/// </summary>
		Nodes = LinkTypes,
		/// <summary>
		/// Value 6 has no member, so (NetworkShortestPathsGraphType)6 formats as "6" and
		/// Enum.IsDefined returns false for it.
		/// </summary>
		SP_Map_Length = 7,
		SP_None = 8,
		SP_Queue_Weighted = 9,
		Undirected = 10,
 	}

	public enum NetworkShortestPathsTieBreakerRule : int
	{
		None = 0,
		FewestTurns = 1,
		GreatestTotalNodes = 2,
		Max_Link_Index_Checked_First = 3,
 	}

	public enum NetworkShortestPathsUpdateType : int
	{
		Immediate = 0,
		Deferred = 1,
		StateChange = 2,
 	}

	public enum NetworkTurnaroundMethod : int
	{
		Default = 0,
		ExitAndReenter = 1,
		RotateInPlace = 2,
		Reverse = 3,
		SameNode = 4,
		DetailedNode = 5,
		IgnoreRule = 6,
 	}

	public enum NodeInputLogicType : int
	{
		None = 0,
		Node = 1,
		Station = 2,
		Container = 3,
		Implicit = 4,
 	}

	/// <summary>
	/// Continue at 0 pushes the three travel modes to 1–3, one above their EntityTravelMode values,
	/// so NetworkOnly is 2 here and 1 there.
	/// </summary>
	public enum NodeOutboundTravelMode : int
	{
		Continue = 0,
		FreeSpaceOnly = 1,
		NetworkOnly = 2,
		NetworkIfPossible = 3,
 	}

	public enum NodeOutputFlowStrategy : int
	{
		SingleFlow = 0,
		SplitFlow = 1,
 	}

	public enum NodeSelectionGoal : int
	{
		SmallestDistance = 0,
		LargestDistance = 1,
		PreferredOrder = 2,
		Cyclic = 3,
		Random = 4,
		SmallestValue = 5,
		LargestValue = 6,
		AssociatedStationOverload = 7,
		Expression = 8,
		NodeWhoseNextNodeIsClosestToDestination = 9,
		NodeWithShortestPath = 10,
		Priority = 11,
 	}

	public enum NodeSplitAllocationRule : int
	{
		EvenlyIfPossible = 0,
		PreferredOrderByLinkWeight = 1,
		ProportionalBasedOnLinkWeights = 2,
		ProportionalBasedOnLinkWeightsIfPossible = 3,
 	}

	/// <summary>
	/// An enum named None whose single member None is 0; any other int cast to it has no name. It
	/// is not tagged, so it appears in AllEnumTypes.
	/// </summary>
	public enum None : int
	{
		None = 0,
 	}

	public enum NotificationType : int
	{
		Trace = 0,
		Warning = 1,
		Error = 2,
 	}

	public enum NotifyConstraintEntityType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum NotifyConstraintType : int
	{
		StartConstraint = 0,
		EndConstraint = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum NumericFormat : int
	{
		Real = 0,
		Integer = 1,
 	}

	public enum ObjectReleaseOrder : int
	{
		FirstSeizedFirst = 0,
		LastSeizedFirst = 1,
 	}

	public enum ObjectSeizeType : int
	{
		Specific = 0,
		FromList = 1,
		ParentObject = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ObjectSelectionCriteria : int
	{
		Distance = 0,
		ReturnValue = 1,
		Expression = 2,
 	}

	public enum OwnerType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum ParkUnParkType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum PickupDropoffTransporterType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ProjectViewType : int
	{
		None = 0,
		Overall = 1,
		Models = 2,
		Experiments = 3,
		Symbols = 4,
		Textures = 5,
		SkyBoxes = 6,
		PathDecorators = 7,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum PropertyType : int
	{
		Real = 0,
		Integer = 1,
		Boolean = 2,
		Expression = 3,
		DateTime = 4,
		TimeSpan = 5,
		TimeOfDay = 6,
		List = 7,
		Enum = 8,
		Element = 9,
		Activity = 10,
		BatchLogic = 11,
		IntelligentObject = 12,
		Material = 13,
		Network = 14,
		Node = 15,
		RoutingGroup = 16,
		PatternSchedule = 17,
		Process = 18,
		Sequence = 19,
		TallyStatistic = 20,
		WorkSchedule = 21,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum PropertyValueListFilterType : int
	{
		None = 0,
		UserExecutableProcessesOnly = 1,
		ProcessNameActiveProcesses = 2,
		Processes = 3,
 	}

	public enum QueueRanking : int
	{
		FirstInFirstOut = 0,
		LastInFirstOut = 1,
		SmallestValueFirst = 2,
		LargestValueFirst = 3,
 	}

	public enum RegulatorInputFlowStrategy : int
	{
		SingleFlow = 0,
		MergeFlow = 1,
 	}

	public enum RegulatorMergeAllocationRule : int
	{
		ProportionalBasedOnInflowRates = 0,
		PreferredOrderByQueueRank = 1,
		ProportionalBasedOnExpression = 2,
 	}

	public enum RegulatorMergeMatchingRule : int
	{
		AnyEntityType = 0,
		SameEntityType = 1,
 	}

	/// <summary>
	/// Always 0, Conditional 1, Probabilistic 2 is the layout of RenegeDecisionType and of the
	/// first three members of TaskBranchType.
	/// </summary>
	public enum ReleaseBatchEarlyDecisionType : int
	{
		Always = 0,
		Conditional = 1,
		Probabilistic = 2,
 	}

	/// <summary>
	/// Same TimeBased 0 and EventBased 1 as RenegeTriggerType.
	/// </summary>
	public enum ReleaseBatchEarlyTriggerType : int
	{
		TimeBased = 0,
		EventBased = 1,
 	}

	public enum ReleaseQuantityType : int
	{
		All = 0,
		Specific = 1,
		PerNode = 2,
 	}

	/// <summary>
	/// Extends the common object-choice layout with AtRankIndex at 3, which has no counterpart in
	/// the three-member enums.
	/// </summary>
	public enum RemoveObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
		AtRankIndex = 3,
 	}

	/// <summary>
	/// Token at 2 and SpecificObjectOrElement at 3 is shared with SetTableObjectType and
	/// UnSetRowObjectType; cast into a three-member object-choice enum, 2 becomes SpecificObject,
	/// not Token.
	/// </summary>
	public enum RemoveRowsObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		Token = 2,
		SpecificObjectOrElement = 3,
 	}

	public enum RemoveRowsType : int
	{
		RemoveAllRows = 0,
		RemoveActiveRow = 1,
		ByID = 2,
 	}

	public enum RemoveTokenWaitAction : int
	{
		NoWait = 0,
		NewTokenExitsFirst = 1,
		WaitUntilNewTokenProcessingCompleted = 2,
 	}

	public enum RenegeDecisionType : int
	{
		Always = 0,
		Conditional = 1,
		Probabilistic = 2,
 	}

	public enum RenegeTriggerStartBoundary : int
	{
		Entered = 0,
		EndedTransferIn = 1,
 	}

	public enum RenegeTriggerType : int
	{
		TimeBased = 0,
		EventBased = 1,
 	}

	public enum RepairTokenWaitAction : int
	{
		NoWait = 0,
		WaitUntilOnRepairedProcessCompleted = 1,
		KeepWaiting = 2,
 	}

	public enum ReservationMethod : int
	{
		ReserveClosest = 0,
		ReserveBest = 1,
		FirstAvailableAtLocation = 2,
		ReserveAndSelect = 3,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ReserveEntityRules : int
	{
		Distance = 0,
		Priority = 1,
 	}

	public enum ReserveUnReserveReservationType : int
	{
		Resource = 0,
		Material = 1,
		BillOfMaterials = 2,
		AnyQuantity = 3,
 	}

	public enum ResourceType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum ResourcesFilterType : int
	{
		None = 0,
		Token = 1,
		Task = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum RoutingType : int
	{
		None = 0,
		Sequence = 1,
		Job = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum RunFrequency : int
	{
		Always = 0,
		Never = 1,
		ManualImportsOnly = 2,
		OnOpenCloseWorkspace = 3,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum ScheduleLength : int
	{
		Day = 0,
		Week = 1,
		Custom = 2,
 	}

	public enum SearchCollectionType : int
	{
		EntityPopulation = 0,
		QueueState = 1,
		TableRows = 2,
		ObjectList = 3,
		NodeList = 4,
		TransporterList = 5,
		SeizedResources = 6,
		ResourceOwners = 7,
		ReservationOwners = 8,
		NetworkLinks = 9,
		NodeInboundLinks = 10,
		NodeOutboundLinks = 11,
		ObjectInstance = 12,
		ResourceAllocationQueue = 13,
 	}

	public enum SearchTokenWaitAction : int
	{
		NoWait = 0,
		NewTokensExitFirst = 1,
		WaitUntilNewTokenProcessingCompleted = 2,
 	}

	public enum SearchType : int
	{
		Forward = 0,
		Backward = 1,
		MinimizeExpression = 2,
		MaximizeExpression = 3,
		ForwardSumExpression = 4,
		BackwardSumExpression = 5,
 	}

	public enum SeizePerUseCostAccrualMethod : int
	{
		AtSeize = 0,
		AtRelease = 1,
		AtNextStation = 2,
 	}

	public enum SeizeQuantityType : int
	{
		Deficient = 0,
		Specific = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SeizeReleaseListType : int
	{
		StepSpecified = 0,
		OperationSpecified = 1,
 	}

	public enum SeizeRequestVisitType : int
	{
		None = 0,
		ToNode = 1,
 	}

	/// <summary>
	/// SmallestDistance, LargestDistance and PreferredOrder share 0–2 with NodeSelectionGoal, but
	/// from 3 on the two diverge: 3 is SmallestValue here and Cyclic there.
	/// </summary>
	public enum SeizeSelectionGoal : int
	{
		SmallestDistance = 0,
		LargestDistance = 1,
		PreferredOrder = 2,
		SmallestValue = 3,
		LargestValue = 4,
		Random = 5,
		LargestRemainingCapacity = 6,
		SelectSeizedThenTransfer = 7,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SeizeType : int
	{
		SingleUnit = 0,
		ResourceList = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SelectDestinationRules : int
	{
		Distance = 0,
		Expression = 1,
		ReturnValue = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SelectionCriterion : int
	{
		Expression = 0,
		ReturnValue = 1,
 	}

	/// <summary>
	/// SmallestValue is 0 here, whereas ExtendedSelectionGoal puts it at 1 after PreferredOrder.
	/// </summary>
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SelectionGoal : int
	{
		SmallestValue = 0,
		LargestValue = 1,
 	}

	public enum SetTableObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		Token = 2,
		SpecificObjectOrElement = 3,
 	}

	public enum SetTableRowConflictResolution : int
	{
		Abort = 0,
		Replace = 1,
 	}

	public enum SetValueObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum SortOrder : int
	{
		Ascending = 0,
		Descending = 1,
 	}

	public enum StartTasksObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum StartTasksTokenWaitAction : int
	{
		WaitUntilTaskSequenceCompleted = 0,
		NoWait = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum StateReferenceType : int
	{
		AnyState = 0,
		DiscreteState = 1,
		QueueState = 2,
		ListState = 3,
		LevelState = 4,
		MovementState = 5,
		QueueStateModifyable = 6,
		QueueStateRemovable = 7,
		ObjectOrElementReferenceState = 8,
		StockQuantReferenceState = 9,
		StockReservationReferenceState = 10,
		State = 11,
		StateVariable = 12,
		Task = 13,
 	}

	public enum StationRedirectLocationType : int
	{
		None = 0,
		Station = 1,
		ParentExternalNode = 2,
 	}

	/// <summary>
	/// Default sits at 5 after the four Point levels, so default(StatisticConfidenceIntervalType)
	/// is None, not Default.
	/// </summary>
	public enum StatisticConfidenceIntervalType : int
	{
		None = 0,
		Point90 = 1,
		Point95 = 2,
		Point98 = 3,
		Point99 = 4,
		Default = 5,
 	}

	public enum StatisticElementType : int
	{
		OutputStatistic = 0,
		StateStatistic = 1,
		TallyStatistic = 2,
 	}

	public enum StipulationType : int
	{
		NodeListRoutingDependency = 0,
		NodeListRequirement = 1,
		ResourceAllocationDependency = 2,
		ResourceListRequirement = 3,
 	}

	public enum StockAdditionType : int
	{
		Specific = 0,
		Reservation = 1,
 	}

	public enum StockEntityType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum StockRemovalType : int
	{
		Specific = 0,
		Reservation = 1,
 	}

	public enum StockSelectionRuleType : int
	{
		Area = 0,
		Bin = 1,
		Quant = 2,
		FIFO = 3,
 	}

	public enum StockSelectionSubRuleType : int
	{
		Condition = 0,
		Sort = 1,
		ClosestFIFO = 2,
 	}

	/// <summary>
	/// Area 0 and Bin 1 match the first two members of StockSelectionRuleType.
	/// </summary>
	public enum StorageLocationType : int
	{
		Area = 0,
		Bin = 1,
 	}

	public enum SuspendResumeObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum SuspendResumeType : int
	{
		Process = 0,
		ObjectMovement = 1,
		RegulatorFlow = 2,
		BatchLogic = 3,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SwitchNumericConditions : int
	{
		Equal = 0,
		NotEqual = 1,
		LessThan = 2,
		GreaterThan = 3,
		BooleanOnly = 4,
		Minimize = 5,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum SymbolViewType : int
	{
		None = 0,
		Design = 1,
		Looks = 2,
		Overall = 3,
 	}

	public enum TableRowReferenceActionType : int
	{
		AddNewRow = 0,
		ReferenceExistingRow = 1,
 	}

	public enum TallyValueType : int
	{
		Expression = 0,
		TimeBetween = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TargetExpressionDataFormat : int
	{
		Real = 0,
		Integer = 1,
		Boolean = 2,
		DateTime = 3,
 	}

	public enum TaskAutoCancelTrigger : int
	{
		None = 0,
		AllImmediatePredecessorsCancelled = 1,
		AnyEntityInProcess = 2,
 	}

	/// <summary>
	/// IndependentProbabilistic at 3 has no counterpart in RenegeDecisionType or
	/// ReleaseBatchEarlyDecisionType, which stop at 2.
	/// </summary>
	public enum TaskBranchType : int
	{
		Always = 0,
		Conditional = 1,
		Probabilistic = 2,
		IndependentProbabilistic = 3,
 	}

	public enum TaskPrecedenceMethod : int
	{
		SequenceNumberMethod = 0,
		ImmediatePredecessorsMethod = 1,
		ImmediateSuccessorsMethod = 2,
 	}

	public enum TaskProcessType : int
	{
		SpecificTime = 0,
		TaskSequence = 1,
		ProcessName = 2,
		Submodel = 3,
		SequenceDependentSetup = 4,
 	}

	public enum TimerIntervalType : int
	{
		Time = 0,
		TimeInState = 1,
		RateTable = 2,
		EventCount = 3,
		ArrivalTable = 4,
 	}

	public enum TokenProcessingAction : int
	{
		ContinueProcess = 0,
		EndProcess = 1,
 	}

	/// <summary>
	/// None is 3 and Unknown 4, so an unset field reads as Either.
	/// </summary>
	public enum TrafficDirection : int
	{
		Either = 0,
		Forward = 1,
		Reverse = 2,
		None = 3,
		Unknown = 4,
 	}

	public enum TrafficDirectionRule : int
	{
		FirstInEntryQueue = 0,
		MatchDesiredDirection = 1,
		PreferDesiredDirection = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TransferActions : int
	{
		Continue = 0,
		Finish = 1,
 	}

	public enum TransferConstraintsType : int
	{
		Disable = 0,
		Default = 1,
		CustomCondition = 2,
 	}

	public enum TransferFromType : int
	{
		FreeSpace = 0,
		CurrentStation = 1,
		CurrentNode = 2,
		EndOfLink = 3,
		CurrentContainer = 4,
		Any = 5,
 	}

	public enum TransferObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum TransferToType : int
	{
		FreeSpace = 0,
		Station = 1,
		Node = 2,
		ParentExternalNode = 3,
		AssociatedObject = 4,
		OutboundLink = 5,
		Container = 6,
		ConveyorEntrance = 7,
		Object = 8,
		Other = 9,
 	}

	/// <summary>
	/// NoWait is 0; the two waiting choices and VacateParent follow at 1–3.
	/// </summary>
	public enum TransferTokenWaitAction : int
	{
		NoWait = 0,
		WaitUntilTransferring = 1,
		WaitUntilTransferred = 2,
		VacateParent = 3,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TransporterSelectionMethod : int
	{
		FirstAvailable = 0,
		Reserve = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TransporterStopAction : int
	{
		ParkAtNode = 0,
		ParkAtHome = 1,
 	}

	public enum TransporterType : int
	{
		Specific = 0,
		FromList = 1,
 	}

	/// <summary>
	/// Same numbers as the first three members of ReservationMethod, but slot 2 is named
	/// FirstAvailableAtThisLocation here and FirstAvailableAtLocation there, so parsing by name
	/// does not carry over.
	/// </summary>
	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TransporterWaitingRule : int
	{
		ReserveClosest = 0,
		ReserveBest = 1,
		FirstAvailableAtThisLocation = 2,
 	}

	public enum TravelDestinationType : int
	{
		SpecificObject = 0,
		AbsoluteCoordinates = 1,
		RelativeCoordinates = 2,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TravelMethods : int
	{
		Direct = 0,
		Ride = 1,
 	}

	public enum TravelObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		SpecificObject = 2,
 	}

	public enum TravelTokenWaitAction : int
	{
		WaitUntilTravelCompleted = 0,
		NoWait = 1,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TriggerType : int
	{
		Change = 0,
		Cross = 1,
 	}

	public enum TripSelectionGoal : int
	{
		SmallestDistance = 0,
		LargestDistance = 1,
		SmallestPriority = 2,
		LargestPriority = 3,
		FirstInQueue = 4,
 	}

	[Dorvetec.DorvetecEnums.DontListAsAvailableForProperty]
	public enum TripTypeRules : int
	{
		DropoffOnly = 0,
		PickupOnly = 1,
		Any = 2,
 	}

	/// <summary>
	/// The first-in choice is 0 here, as in ObjectReleaseOrder, so an unset field of either type
	/// reads as first-first.
	/// </summary>
	public enum UnBatchRemovalOrder : int
	{
		FirstBatchedFirst = 0,
		LastBatchedFirst = 1,
 	}

	public enum UnBatchTokenWaitAction : int
	{
		NoWait = 0,
		NewTokensExitFirst = 1,
		WaitUntilNewTokenProcessingCompleted = 2,
 	}

	public enum UnSetRowObjectType : int
	{
		ParentObject = 0,
		AssociatedObject = 1,
		Token = 2,
		SpecificObjectOrElement = 3,
 	}

	public enum UnSetRowTableType : int
	{
		All = 0,
		Specific = 1,
		NA = 2,
 	}

	public enum UnSubscribeEventType : int
	{
		AllEvents = 0,
		SpecificEvent = 1,
 	}

	/// <summary>
	/// Unspecified at 0 is what an unset UnitType holds. Values 6 through 9 must stay as they are
	/// for casts from FlowContentUnitType and FlowRateUnitType to land on the same names;
	/// TravelAcceleration, Area and AreaRate follow at 10–12.
	/// </summary>
	public enum UnitType : int
	{
		Unspecified = 0,
		Time = 1,
		TravelRate = 2,
		Length = 3,
		Currency = 4,
		CurrencyPerTimeUnit = 5,
		Volume = 6,
		Weight = 7,
		VolumeFlowRate = 8,
		WeightFlowRate = 9,
		TravelAcceleration = 10,
		Area = 11,
		AreaRate = 12,
 	}

}
