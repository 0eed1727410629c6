namespace App.Diagnostics
{
    /// <summary>
    /// The compatibility settings of a model's run setup: switches that keep the run behaving as
    /// earlier versions did. A run reads them all when it starts; their defaults are those a run
    /// without a run setup uses.
    /// </summary>
    internal class CompatibilitySettings
    {
        public bool ChangeNaNToZeroInExpressions { get; set; }

        public bool DontUnitConvertStateParameters { get; set; }

        /// <summary>
        /// The number of values an expression evaluation stack holds (a run's default stack size).
        /// </summary>
        public int MaxExpressionStackSize { get; set; } = 20;

        public bool EnsureForeignNodesCastToNonNodeTypesAreAssociatedNodes { get; set; }

        public bool AlwaysAllowInfinityAsLinkSelectionWeightValue { get; set; }

        public bool AssumeInputNodeEntriesAreToAssociatedObjectIfNoDrawnOutboundLinks { get; set; } = true;

        public bool IgnoreShortCircuitEvaluationInExpressions { get; set; }

        public bool IgnorePrimaryForeignKeyRelationshipsWhenEvaluatingTablePropertyRandomRowFunction { get; set; }

        public bool ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction { get; set; } = true;

        public bool UsePerformanceOptimizedSteps { get; set; } = true;

        public string DefaultListStateResultsClassificationDataItemString { get; set; } = "Time$(StateValueLabel)";

        public bool PreventMonitorTriggeringDuringStateInitialization { get; set; } = true;

        public bool HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable { get; set; }

        public bool AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections { get; set; } = true;

        public bool SetCurrentJobStepWhenSettingRowOnSequenceDestinationTable { get; set; }

        public bool UseConsistentTableReferenceSearches { get; set; } = true;

        public bool IgnoreTableReferencesWhenResolvingScheduleExceptions { get; set; }

        public bool IncludeContextObjectInTableReferenceSearches { get; set; } = true;

        public bool AlwaysAllocateResourcesToFirstEligibleSeizeRequests { get; set; } = true;

        public bool IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow { get; set; }

        public bool AutomaticallyClearEntityDestinationNodeFirstBeforeExecutingRouteStep { get; set; }

        public bool UseExecutingTokenToEvaluateRouteStepSelectionConditionExpression { get; set; } = true;

        public bool NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations { get; set; } = true;

        public bool AllowRouteRequestQueueBypassing { get; set; } = true;

        public bool RunOnEvaluatingRouteRequestAsRegularProcess { get; set; }

        public bool RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess { get; set; } = true;

        public bool RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess { get; set; } = true;

        public bool ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased { get; set; }

        public bool TokenIsSuspendedFunctionConsidersOnlySuspensionsAppliedExplicitlyToTheToken { get; set; }

        public bool RoutingGroupAsContextOnEvaluatingToken { get; set; } = true;

        public bool ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted { get; set; } = true;

        public bool ExcludeUnrelatedRowsInTimerArrivalTables { get; set; } = true;

        public bool ReportMaterialConsumptionCostAsUsageCostCharged { get; set; } = true;

        public bool AlwaysTryImmediatelyConsumeMaterial { get; set; } = true;

        public bool AlwaysTryImmediatelyAllocateMaterial { get; set; } = true;

        public bool EvaluateExpressionFunctionsInExpressionsUsingUnitTypesOfExpression { get; set; }

        public bool AlwaysDoFullChecksOfBatchLogicParentQueues { get; set; } = true;

        public bool AlwaysUseSeizeSelectionGoalWhenCheckingResourceAllocationQueue { get; set; } = true;

        public bool AutomaticallyAdjustTimerTargetTriggeringEventCountIfZeroToOne { get; set; } = true;

        public bool AutoDestroyZeroVolumeEntitiesInContainersWithZeroRateInflow { get; set; } = true;

        public bool AllowIndexingPastRelatedRowsForTableStateIndexing { get; set; }

        public bool SearchAssociatedObjectsOfCandidateObjectsForTableReferences { get; set; } = true;

        public bool OnSeizedProcessCompatibilityMode { get; set; }

        public bool OnReleasedProcessCompatibilityMode { get; set; }

        public bool SearchCopiesTableReferencesWhenSearchedTableIsImplicitlyReferenced { get; set; } = true;

        public bool AutoCancelMoveRequestIfResourceReleased { get; set; }

        public bool SearchStepUsesExplicitCopyOverTableRowReferences { get; set; }

        public bool AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences { get; set; }

        public bool ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization { get; set; }

        public bool MinimalAutomaticRouteRequestQueueChecking { get; set; }

        public bool AllChangeoverLogicExpressionEvaluationsAllowResourceReferences { get; set; }

        public bool SearchRelatedRowsOnlyOptionAlwaysLooksForBestForeignKeyRelationship { get; set; }

        public bool AllowTokenBasedTableRowReferencesInQueueRankingExpressions { get; set; }

        public bool ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents { get; set; }

        public bool RecordStateVariableValueWheneverStateStatisticFunctionCalled { get; set; }

        public bool IncludeStaticAgentObjectInTableReferenceSearches { get; set; }

        public bool AllowCrossNodeComparisonsWhenUsingRoutingGroupDynamicSelectionRules { get; set; }

        public bool AlwaysUsePropertyParentTableReferences { get; set; }

        public bool AlwaysThrowIfSetSequenceTableRowReferenceError { get; set; }

        public bool UseProcessElementTableRowReferences { get; set; }

        public bool AlwaysConsiderParentTokenTableRowReferencesWhenResolvingRowCountsInSearchStep { get; set; }

        public bool TimeIndexedRowFunctionReturnsOneInsteadOfZeroIfNoRows { get; set; }

        public bool AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections { get; set; }

        public bool IncludeTokenInTallyObservationLogExpressionEvaluations { get; set; }

        public bool IncludeTallyStatisticInTallyObservationLogExpressionEvaluations { get; set; }

        public bool IncludeMaterialOrInventoryInMaterialUsageLogExpressionEvaluations { get; set; }

        public bool AutomaticNetworkPathExistenceChecksForVisitRequests { get; set; }

        public bool TableRowReferencesScopedToParent { get; set; }

        public bool TableRowRuntimeRemovalClearsReferenceToRow { get; set; }

        public bool UseDoubleStorageForDateTimeStates { get; set; }

        public bool ReserveBinsQuantSelectionRuleCanAutoCreateStockQuants { get; set; }

        public bool TreatStockConstraintReservationRequestsAsDemand { get; set; }
    }

    /// <summary>
    /// The animation settings of a model's run setup.
    /// </summary>
    internal class AnimationOptions
    {
        /// <summary>
        /// Whether a run waits for its active agents' animations before it ends (the runner's
        /// animation event then keeps the run from ending).
        /// </summary>
        public bool AnimationOfActiveAgentsShouldPreventRunEnding { get; set; }
    }
}
