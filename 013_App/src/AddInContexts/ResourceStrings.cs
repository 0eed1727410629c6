namespace AddInContexts {

    internal partial class ResourceStrings {

        public static string TA() {
            return ResourceLookup2.GetString("TA", bmz);
        }
        
        public static string Ta() {
            return ResourceLookup2.GetString("Ta", bmz);
        }
        
        public static string TC() {
            return ResourceLookup2.GetString("TC", bmz);
        }
        
        public static string TB() {
            return ResourceLookup2.GetString("TB", bmz);
        }
        
        public static string Tb() {
            return ResourceLookup2.GetString("Tb", bmz);
        }
        
        /// <summary>
        /// Each accessor looks up its text on every call, using the resource culture held in bmz,
        /// so a culture change takes effect on the next call.
        /// </summary>
        public static string DestroyingAgentReleaseWarningBody() {
            return ResourceLookup2.GetString("Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Content", bmz);
        }
        
        /// <summary>
        /// Heading and body texts come in pairs; keep each key in step with its sibling when
        /// renaming.
        /// </summary>
        public static string DestroyingAgentReleaseWarningHeading() {
            return ResourceLookup2.GetString("Warning_OnDestroyingAgent_AutomaticallyReleasingResources_Heading", bmz);
        }
        
        /// <summary>
        /// Body text for the warning raised when an output table gets too many rows.
        /// </summary>
        public static string OutputTableTooManyRowsBody() {
            return ResourceLookup2.GetString("Warning_OutputTable_TooManyRows_Content", bmz);
        }
        
        public static string OutputTableTooManyRowsHeading() {
            return ResourceLookup2.GetString("Warning_OutputTable_TooManyRows_Heading", bmz);
        }
        
        /// <summary>
        /// Body text for the warning about a process that loops back on itself.
        /// </summary>
        public static string ProcessLoopbackBody() {
            return ResourceLookup2.GetString("Warning_Process_Loopback_Content", bmz);
        }
        
        public static string ProcessLoopbackHeading() {
            return ResourceLookup2.GetString("Warning_Process_Loopback_Heading", bmz);
        }
        
        /// <summary>
        /// This warning has a single text and no separate heading.
        /// </summary>
        public static string ProjectSameNameObjectWarning() {
            return ResourceLookup2.GetString("Warning_ProjectSameNameObject", bmz);
        }
        
        /// <summary>
        /// Body text for a seize request that breaks the must-simultaneously-seize requirement.
        /// </summary>
        public static string SeizeSimultaneousRequirementBody() {
            return ResourceLookup2.GetString("Warning_ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDetected_Content", bmz);
        }
        
        public static string SeizeSimultaneousRequirementHeading() {
            return ResourceLookup2.GetString("Warning_ResourceSeizeRequest_ViolationOfMustSimultaneouslySeizeRequirementDetected_Heading", bmz);
        }
        
        /// <summary>
        /// This key ends in "Details" rather than "Content", unlike most other body texts here.
        /// </summary>
        public static string ResourceUsageExceededLimitDetails() {
            return ResourceLookup2.GetString("Warning_ResourceUsageLog_ExceededLimit_Details", bmz);
        }
        
        public static string ResourceUsageExceededLimitHeading() {
            return ResourceLookup2.GetString("Warning_ResourceUsageLog_ExceededLimit_Heading", bmz);
        }
        
        /// <summary>
        /// Single text for running an experiment with both update and append table bindings.
        /// </summary>
        public static string RunExperimentUpdateAppendTableWarning() {
            return ResourceLookup2.GetString("Warning_RunExperiment_WithUpdateAndAppendTableBindings", bmz);
        }
        
        /// <summary>
        /// Body text for a negative value assigned to a state at run time.
        /// </summary>
        public static string NegativeStateValueAssignedBody() {
            return ResourceLookup2.GetString("Warning_RuntimeStateAssignment_NegativeValueAssigned_Content", bmz);
        }
        
        public static string NegativeStateValueAssignedHeading() {
            return ResourceLookup2.GetString("Warning_RuntimeStateAssignment_NegativeValueAssigned_Heading", bmz);
        }
        
        /// <summary>
        /// Body text for a state whose parent is an entity type instance.
        /// </summary>
        public static string StateVariableParentEntityInstanceBody() {
            return ResourceLookup2.GetString("Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Content", bmz);
        }
        
        public static string StateVariableParentEntityInstanceHeading() {
            return ResourceLookup2.GetString("Warning_RuntimeStateAssignment_StateVariableParentIsEntityTypeInstance_Heading", bmz);
        }
        
        /// <summary>
        /// Body text for setting an invalid current job step row.
        /// </summary>
        public static string InvalidCurrentJobStepRowBody() {
            return ResourceLookup2.GetString("Warning_SetRow_InvalidCurrentJobStepRow_Content", bmz);
        }
        
        public static string InvalidCurrentJobStepRowHeading() {
            return ResourceLookup2.GetString("Warning_SetRow_InvalidCurrentJobStepRow_Heading", bmz);
        }
        
        /// <summary>
        /// Body text for a projected stock allocation that is not available.
        /// </summary>
        public static string ProjectedStockAllocationUnavailableBody() {
            return ResourceLookup2.GetString("Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Content", bmz);
        }
        
        public static string ProjectedStockAllocationUnavailableHeading() {
            return ResourceLookup2.GetString("Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Heading", bmz);
        }
        
        /// <summary>
        /// The body key has no "_Content" suffix, while its heading key does have "_Heading".
        /// </summary>
        public static string TableRowRemovedBody() {
            return ResourceLookup2.GetString("Warning_TableRowRemoved", bmz);
        }
        
        public static string TableRowRemovedHeading() {
            return ResourceLookup2.GetString("Warning_TableRowRemoved_Heading", bmz);
        }
        
        /// <summary>
        /// This pair uses "_Title" instead of "_Heading" for its heading key.
        /// </summary>
        public static string TableScheduleForeignKeyNoRefBody() {
            return ResourceLookup2.GetString("Warning_TableSchedule_FK_NoRef_Content", bmz);
        }
        
        public static string TableScheduleForeignKeyNoRefTitle() {
            return ResourceLookup2.GetString("Warning_TableSchedule_FK_NoRef_Title", bmz);
        }
        
        /// <summary>
        /// Body text for a flow transfer into a container that lies inside itself.
        /// </summary>
        public static string FlowTransferContainerInsideItselfBody() {
            return ResourceLookup2.GetString("Warning_TransferStep_FlowTransferToContainerInsideItself_Content", bmz);
        }
        
        public static string FlowTransferContainerInsideItselfHeading() {
            return ResourceLookup2.GetString("Warning_TransferStep_FlowTransferToContainerInsideItself_Heading", bmz);
        }
        
        /// <summary>
        /// Turnaround deadlock and node deadlock are separate pairs; pick the pair that fits the
        /// case.
        /// </summary>
        public static string NetworkTurnaroundDeadlockBody() {
            return ResourceLookup2.GetString("Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Content", bmz);
        }
        
        public static string NetworkTurnaroundDeadlockHeading() {
            return ResourceLookup2.GetString("Warning_TransferStep_NetworkTurnaroundAtNode_PotentialTransferDeadlockDetected_Heading", bmz);
        }
        
        public static string TransferDeadlockAtNodeBody() {
            return ResourceLookup2.GetString("Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Content", bmz);
        }
        
        public static string TransferDeadlockAtNodeHeading() {
            return ResourceLookup2.GetString("Warning_TransferStep_PotentialTransferDeadlockDetectedAtNode_Heading", bmz);
        }
        
        /// <summary>
        /// Uses the "Details" suffix, the same as the resource usage limit text.
        /// </summary>
        public static string TransporterUsageExceededLimitDetails() {
            return ResourceLookup2.GetString("Warning_TransporterUsageLog_ExceededLimit_Details", bmz);
        }
        
        public static string TransporterUsageExceededLimitHeading() {
            return ResourceLookup2.GetString("Warning_TransporterUsageLog_ExceededLimit_Heading", bmz);
        }
        
        /// <summary>
        /// Display texts for the weight density property.
        /// </summary>
        public static string WeightDensityDescription() {
            return ResourceLookup2.GetString("WeightDensityPropertyDescription", bmz);
        }
        
        public static string WeightDensityDisplayName() {
            return ResourceLookup2.GetString("WeightDensityPropertyDisplayName", bmz);
        }
        
        /// <summary>
        /// Class texts for work schedules, including a plural form.
        /// </summary>
        public static string WorkScheduleClassDescription() {
            return ResourceLookup2.GetString("WorkSchedule_ClassDescription", bmz);
        }
        
        public static string WorkScheduleClassName() {
            return ResourceLookup2.GetString("WorkSchedule_ClassName", bmz);
        }
        
        public static string WorkScheduleClassNamePlural() {
            return ResourceLookup2.GetString("WorkSchedule_ClassName_PluralForm", bmz);
        }
        public static string Acquired_new_location_for_stock_type_0_stock_location_1_Storage_2 {
            get {
                return ResourceLookup2.GetString("Acquired_new_location_for_stock_type_0_stock_location_1_Storage_2", bmz);
            }
        }
        
        public static string ActivityAlreadyAssignedError() {
            return ResourceLookup2.GetString("ActivityAlreadyAssignedError", bmz);
        }
        
        public static string ActivityDescription() {
            return ResourceLookup2.GetString("ActivityDescription", bmz);
        }
        
        public static string AddStorageLocationsStepDescription() {
            return ResourceLookup2.GetString("AddStorageLocationsStepDescription", bmz);
        }
        
        public static string AddingVisitRequestToQueue() {
            return ResourceLookup2.GetString("AddingVisitRequestToQueue", bmz);
        }
        
        public static string Advanced() {
            return ResourceLookup2.GetString("Advanced", bmz);
        }
        
        public static string AdvancedCategory {
            get {
                return ResourceLookup2.GetString("AdvancedCategory", bmz);
            }
        }
        
        public static string AdvancedOptionsCategory() {
            return ResourceLookup2.GetString("AdvancedOptionsCategory", bmz);
        }
        
        public static System.Drawing.Bitmap Agent {
            get {
                return (System.Drawing.Bitmap)ResourceLookup2.GetObject("Agent", bmz);
            }
        }
        
        public static string AgentCreatedTrace() {
            return ResourceLookup2.GetString("AgentCreatedTrace", bmz);
        }
        
        public static string AgentReferenceHint() {
            return ResourceLookup2.GetString("AgentReferenceHint", bmz);
        }
        
        public static string AllocateFailedExitDescription() {
            return ResourceLookup2.GetString("AllocateFailedExitDescription", bmz);
        }
        
        public static string AllocateFailedExitDisplayName() {
            return ResourceLookup2.GetString("AllocateFailedExitDisplayName", bmz);
        }
        
        public static string AllocateOkExitDescription() {
            return ResourceLookup2.GetString("AllocateOkExitDescription", bmz);
        }
        
        public static string AllocateOkExitDisplayName() {
            return ResourceLookup2.GetString("AllocateOkExitDisplayName", bmz);
        }
        
        public static string AllocateResourceObjectDescription() {
            return ResourceLookup2.GetString("AllocateResourceObjectDescription", bmz);
        }
        
        public static string AllocateResourceObjectDisplayName() {
            return ResourceLookup2.GetString("AllocateResourceObjectDisplayName", bmz);
        }
        
        public static string AllocateResourceTypeDescription() {
            return ResourceLookup2.GetString("AllocateResourceTypeDescription", bmz);
        }
        
        public static string AllocateResourceTypeDisplayName() {
            return ResourceLookup2.GetString("AllocateResourceTypeDisplayName", bmz);
        }
        
        public static string AllocateStepDescription() {
            return ResourceLookup2.GetString("AllocateStepDescription", bmz);
        }
        
        public static string AllocationCategoryName() {
            return ResourceLookup2.GetString("AllocationCategoryName", bmz);
        }
        
        public static string AllocationQueueDescription() {
            return ResourceLookup2.GetString("AllocationQueueDescription", bmz);
        }
        
        public static string AllocationRankingExpressionPropertyDescription() {
            return ResourceLookup2.GetString("AllocationRankingExpressionPropertyDescription", bmz);
        }
        
        public static string AllocationRankingExpressionPropertyTitle() {
            return ResourceLookup2.GetString("AllocationRankingExpressionPropertyTitle", bmz);
        }
        
        public static string AllocationRankingRulePropertyDescription() {
            return ResourceLookup2.GetString("AllocationRankingRulePropertyDescription", bmz);
        }
        
        public static string AllocationRankingRulePropertyTitle() {
            return ResourceLookup2.GetString("AllocationRankingRulePropertyTitle", bmz);
        }
        
        public static string AllowBackorderPolicyPropertyDescription() {
            return ResourceLookup2.GetString("AllowBackorderPolicyPropertyDescription", bmz);
        }
        
        public static string AllowBackorderPolicyPropertyTitle() {
            return ResourceLookup2.GetString("AllowBackorderPolicyPropertyTitle", bmz);
        }
        
        public static string AllowMixing() {
            return ResourceLookup2.GetString("AllowMixing", bmz);
        }
        
        public static string AllowMixing_Description() {
            return ResourceLookup2.GetString("AllowMixing_Description", bmz);
        }
        
        public static string AllowPartialAllocationConditionPropertyDescription() {
            return ResourceLookup2.GetString("AllowPartialAllocationConditionPropertyDescription", bmz);
        }
        
        public static string AllowPartialAllocationConditionPropertyTitle() {
            return ResourceLookup2.GetString("AllowPartialAllocationConditionPropertyTitle", bmz);
        }
        
        public static string AllowStepTraceDescription() {
            return ResourceLookup2.GetString("AllowStepTraceDescription", bmz);
        }
        
        public static string AllowStepTraceDisplayName() {
            return ResourceLookup2.GetString("AllowStepTraceDisplayName", bmz);
        }
        
        public static string AllowedParameterCountExceeded {
            get {
                return ResourceLookup2.GetString("AllowedParameterCountExceeded", bmz);
            }
        }
        
        public static string AmbiguousPopulationMember() {
            return ResourceLookup2.GetString("AmbiguousPopulationMember", bmz);
        }
        
        public static string Animation() {
            return ResourceLookup2.GetString("Animation", bmz);
        }
        
        public static string AppearanceCategory() {
            return ResourceLookup2.GetString("AppearanceCategory", bmz);
        }
        
        public static string ArgumentIndexOutOfBoundsFormat() {
            return ResourceLookup2.GetString("ArgumentIndexOutOfBoundsFormat", bmz);
        }
        
        public static string ArgumentsRequired() {
            return ResourceLookup2.GetString("ArgumentsRequired", bmz);
        }
        
        public static string ArrayIndexOutOfRange() {
            return ResourceLookup2.GetString("ArrayIndexOutOfRange", bmz);
        }
        
        public static string ArriveEntityObjectDescription() {
            return ResourceLookup2.GetString("ArriveEntityObjectDescription", bmz);
        }
        
        public static string ArriveEntityObjectDisplayName() {
            return ResourceLookup2.GetString("ArriveEntityObjectDisplayName", bmz);
        }
        
        public static string ArriveEntityTypeDescription() {
            return ResourceLookup2.GetString("ArriveEntityTypeDescription", bmz);
        }
        
        public static string ArriveEntityTypeDisplayName() {
            return ResourceLookup2.GetString("ArriveEntityTypeDisplayName", bmz);
        }
        
        public static string ArriveStepDescription() {
            return ResourceLookup2.GetString("ArriveStepDescription", bmz);
        }
        
        public static string ArrivedTrace() {
            return ResourceLookup2.GetString("ArrivedTrace", bmz);
        }
        
        public static string AskedATokenFromQueueToBeRemovedInQUEUENameNumQueueQueueNameHasTotalNumberOfTokensX {
            get {
                return ResourceLookup2.GetString("AskedATokenFromQueueToBeRemovedInQUEUENameNumQueueQueueNameHasTotalNumberOfTokensX", bmz);
            }
        }
        
        public static string AskedObjectToBeRemovedFromQueueQueueObjectIsObjectQueueIsQUEUENameOrMAX {
            get {
                return ResourceLookup2.GetString("AskedObjectToBeRemovedFromQueueQueueObjectIsObjectQueueIsQUEUENameOrMAX", bmz);
            }
        }
        
        public static string AskedObjectToBeRemovedFromQueueQueueObjectIsObjectQueueIsQUEUENameOrMAXButItIsNotInTheQueue {
            get {
                return ResourceLookup2.GetString("AskedObjectToBeRemovedFromQueueQueueObjectIsObjectQueueIsQUEUENameOrMAXButItIsNotInTheQueue", bmz);
            }
        }
        
        public static string AskedObjectTokenToContinueAndAskedTokenToWaitForActionToSignalTokenObjectObjectObjectHierarchicalName {
            get {
                return ResourceLookup2.GetString("AskedObjectTokenToContinueAndAskedTokenToWaitForActionToSignalTokenObjectObjectObjectHierarchicalName", bmz);
            }
        }
        
        public static string AssignStepDescription() {
            return ResourceLookup2.GetString("AssignStepDescription", bmz);
        }
        
        public static string AssigningDestinationRuleDescription {
            get {
                return ResourceLookup2.GetString("AssigningDestinationRuleDescription", bmz);
            }
        }
        
        public static string AssignmentsDescription() {
            return ResourceLookup2.GetString("AssignmentsDescription", bmz);
        }
        
        public static string AssignmentsDisplayName() {
            return ResourceLookup2.GetString("AssignmentsDisplayName", bmz);
        }
        
        public static string AssociatedObjectLine() {
            return ResourceLookup2.GetString("AssociatedObjectLine", bmz);
        }
        
        public static string AssumeInfiniteAvailabilityConditionPropertyDescription() {
            return ResourceLookup2.GetString("AssumeInfiniteAvailabilityConditionPropertyDescription", bmz);
        }
        
        public static string AssumeInfiniteAvailabilityConditionPropertyTitle() {
            return ResourceLookup2.GetString("AssumeInfiniteAvailabilityConditionPropertyTitle", bmz);
        }
        
        public static string AttemptedSetVolumeNegativeAmount() {
            return ResourceLookup2.GetString("AttemptedSetVolumeNegativeAmount", bmz);
        }
        
        public static string AttemptedSetWeightNegativeAmount() {
            return ResourceLookup2.GetString("AttemptedSetWeightNegativeAmount", bmz);
        }
        
        public static string AuthorHelp() {
            return ResourceLookup2.GetString("AuthorHelp", bmz);
        }
        
        public static string AuthorLabel() {
            return ResourceLookup2.GetString("AuthorLabel", bmz);
        }
        
        public static string AutoResetHelp() {
            return ResourceLookup2.GetString("AutoResetHelp", bmz);
        }
        
        public static string AutoResetLabel() {
            return ResourceLookup2.GetString("AutoResetLabel", bmz);
        }
        
        public static string AutoRunHelp() {
            return ResourceLookup2.GetString("AutoRunHelp", bmz);
        }
        
        public static string AutoRunLabel() {
            return ResourceLookup2.GetString("AutoRunLabel", bmz);
        }
        
        public static string AvailableRowCountDescription() {
            return ResourceLookup2.GetString("AvailableRowCountDescription", bmz);
        }
        
        public static string BackorderAddedTrace() {
            return ResourceLookup2.GetString("BackorderAddedTrace", bmz);
        }
        
        public static string BackorderMaxWaitTimePropertyDescription() {
            return ResourceLookup2.GetString("BackorderMaxWaitTimePropertyDescription", bmz);
        }
        
        public static string BackorderMaxWaitTimePropertyTitle() {
            return ResourceLookup2.GetString("BackorderMaxWaitTimePropertyTitle", bmz);
        }
        
        public static string BackorderRemovedTrace() {
            return ResourceLookup2.GetString("BackorderRemovedTrace", bmz);
        }
        
        public static string BalkConditionOrProbabilityPropertyDescription() {
            return ResourceLookup2.GetString("BalkConditionOrProbabilityPropertyDescription", bmz);
        }
        
        public static string BalkConditionOrProbabilityPropertyTitle() {
            return ResourceLookup2.GetString("BalkConditionOrProbabilityPropertyTitle", bmz);
        }
        
        public static string BasicLogicCategory() {
            return ResourceLookup2.GetString("BasicLogicCategory", bmz);
        }
        
        public static string BasicProperties() {
            return ResourceLookup2.GetString("BasicProperties", bmz);
        }
        
        public static string BasicSection {
            get {
                return ResourceLookup2.GetString("BasicSection", bmz);
            }
        }
        
        public static string BatchCombiner() {
            return ResourceLookup2.GetString("BatchCombiner", bmz);
        }
        
        public static string BatchEntityObjectDescription() {
            return ResourceLookup2.GetString("BatchEntityObjectDescription", bmz);
        }
        
        public static string BatchEntityObjectDisplayName() {
            return ResourceLookup2.GetString("BatchEntityObjectDisplayName", bmz);
        }
        
        public static string BatchEntityTypeDescription() {
            return ResourceLookup2.GetString("BatchEntityTypeDescription", bmz);
        }
        
        public static string BatchEntityTypeDisplayName() {
            return ResourceLookup2.GetString("BatchEntityTypeDisplayName", bmz);
        }
        
        public static string BatchLogicNameDescription() {
            return ResourceLookup2.GetString("BatchLogicNameDescription", bmz);
        }
        
        public static string BatchLogicNameDisplayName() {
            return ResourceLookup2.GetString("BatchLogicNameDisplayName", bmz);
        }
        
        public static string BatchMemberCategory() {
            return ResourceLookup2.GetString("BatchMemberCategory", bmz);
        }
        
        public static string BatchMemberCategoryDescription() {
            return ResourceLookup2.GetString("BatchMemberCategoryDescription", bmz);
        }
        
        public static string BatchQuantitiesRepeatGroup() {
            return ResourceLookup2.GetString("BatchQuantitiesRepeatGroup", bmz);
        }
        
        public static string BatchQuantitiesRepeatGroup_Description() {
            return ResourceLookup2.GetString("BatchQuantitiesRepeatGroup_Description", bmz);
        }
        
        public static string BatchQuantity() {
            return ResourceLookup2.GetString("BatchQuantity", bmz);
        }
        
        public static string BatchQuantity_Description() {
            return ResourceLookup2.GetString("BatchQuantity_Description", bmz);
        }
        
        public static string BatchQueueTypeDescription() {
            return ResourceLookup2.GetString("BatchQueueTypeDescription", bmz);
        }
        
        public static string BatchQueueTypeDisplayName() {
            return ResourceLookup2.GetString("BatchQueueTypeDisplayName", bmz);
        }
        
        public static string BatchSizeDescription() {
            return ResourceLookup2.GetString("BatchSizeDescription", bmz);
        }
        
        public static string BatchSizeDisplayName() {
            return ResourceLookup2.GetString("BatchSizeDisplayName", bmz);
        }
        
        public static string BatchStepDescription() {
            return ResourceLookup2.GetString("BatchStepDescription", bmz);
        }
        
        public static string BehaviorCategory {
            get {
                return ResourceLookup2.GetString("BehaviorCategory", bmz);
            }
        }
        
        public static string BooleanStateDescription() {
            return ResourceLookup2.GetString("BooleanStateDescription", bmz);
        }
        
        public static string BooleanStateName() {
            return ResourceLookup2.GetString("BooleanStateName", bmz);
        }
        
        public static string BoundTableHelp() {
            return ResourceLookup2.GetString("BoundTableHelp", bmz);
        }
        
        public static string BoundTableLabel() {
            return ResourceLookup2.GetString("BoundTableLabel", bmz);
        }
        
        public static string BoundTableNotFound() {
            return ResourceLookup2.GetString("BoundTableNotFound", bmz);
        }
        
        public static string BoxDimensionsClassName() {
            return ResourceLookup2.GetString("BoxDimensionsClassName", bmz);
        }
        
        public static string BoxDimensionsDescription() {
            return ResourceLookup2.GetString("BoxDimensionsDescription", bmz);
        }
        
        public static string BreakpointIgnoredForOtherRun() {
            return ResourceLookup2.GetString("BreakpointIgnoredForOtherRun", bmz);
        }
        
        public static string BreakpointIgnoredForPausedToken() {
            return ResourceLookup2.GetString("BreakpointIgnoredForPausedToken", bmz);
        }
        
        public static string BreakpointReached() {
            return ResourceLookup2.GetString("BreakpointReached", bmz);
        }
        
        public static string BreakpointReachedInOtherModel() {
            return ResourceLookup2.GetString("BreakpointReachedInOtherModel", bmz);
        }
        
        public static string CancelAllReservationsFirstDescription() {
            return ResourceLookup2.GetString("CancelAllReservationsFirstDescription", bmz);
        }
        
        public static string CancelAllReservationsFirstDisplayName() {
            return ResourceLookup2.GetString("CancelAllReservationsFirstDisplayName", bmz);
        }
        
        public static string CapacityChangedDescription() {
            return ResourceLookup2.GetString("CapacityChangedDescription", bmz);
        }
        
        public static string CapacityTypeDescription() {
            return ResourceLookup2.GetString("CapacityTypeDescription", bmz);
        }
        
        public static string CapacityTypeDisplayName() {
            return ResourceLookup2.GetString("CapacityTypeDisplayName", bmz);
        }
        
        public static string Capacity_expression_0_evaluated_to_1 {
            get {
                return ResourceLookup2.GetString("Capacity_expression_0_evaluated_to_1", bmz);
            }
        }
        
        public static string CategoryAdvanced() {
            return ResourceLookup2.GetString("CategoryAdvanced", bmz);
        }
        
        public static string CategoryAdvancedOptions() {
            return ResourceLookup2.GetString("CategoryAdvancedOptions", bmz);
        }
        
        public static string CategoryBasic {
            get {
                return ResourceLookup2.GetString("CategoryBasic", bmz);
            }
        }
        
        public static string CategoryBasicLogic() {
            return ResourceLookup2.GetString("CategoryBasicLogic", bmz);
        }
        
        public static string CategoryBehavior() {
            return ResourceLookup2.GetString("CategoryBehavior", bmz);
        }
        
        public static string CategoryCommon() {
            return ResourceLookup2.GetString("CategoryCommon", bmz);
        }
        
        public static string CategoryCondition() {
            return ResourceLookup2.GetString("CategoryCondition", bmz);
        }
        
        public static string CategoryDescription() {
            return ResourceLookup2.GetString("CategoryDescription", bmz);
        }
        
        public static string CategoryDetails() {
            return ResourceLookup2.GetString("CategoryDetails", bmz);
        }
        
        public static string CategoryDisplayName() {
            return ResourceLookup2.GetString("CategoryDisplayName", bmz);
        }
        
        public static string CategoryGeneral() {
            return ResourceLookup2.GetString("CategoryGeneral", bmz);
        }
        
        public static string CategoryName_General {
            get {
                return ResourceLookup2.GetString("CategoryName_General", bmz);
            }
        }
        
        public static string CategoryName_Results {
            get {
                return ResourceLookup2.GetString("CategoryName_Results", bmz);
            }
        }
        
        public static string CategoryName_Termination {
            get {
                return ResourceLookup2.GetString("CategoryName_Termination", bmz);
            }
        }
        
        public static string CategoryNode_Behaviour {
            get {
                return ResourceLookup2.GetString("CategoryNode_Behaviour", bmz);
            }
        }
        
        public static string CategoryRunOptions() {
            return ResourceLookup2.GetString("CategoryRunOptions", bmz);
        }
        
        public static string CategoryRuntime() {
            return ResourceLookup2.GetString("CategoryRuntime", bmz);
        }
        
        public static string Category_Behavior {
            get {
                return ResourceLookup2.GetString("Category_Behavior", bmz);
            }
        }
        
        public static string Category_General {
            get {
                return ResourceLookup2.GetString("Category_General", bmz);
            }
        }
        
        public static string ChangeoverMatrixClassName {
            get {
                return ResourceLookup2.GetString("ChangeoverMatrixClassName", bmz);
            }
        }
        
        public static string ChangeoverMatrixDescription() {
            return ResourceLookup2.GetString("ChangeoverMatrixDescription", bmz);
        }
        
        public static string ChangeoverMatrixDisplayName() {
            return ResourceLookup2.GetString("ChangeoverMatrixDisplayName", bmz);
        }
        
        public static string ChangeoverTraceMessage {
            get {
                return ResourceLookup2.GetString("ChangeoverTraceMessage", bmz);
            }
        }
        
        public static string ChildStorageAreaNameDescription() {
            return ResourceLookup2.GetString("ChildStorageAreaNameDescription", bmz);
        }
        
        public static string ChildStorageAreaNameDisplayName() {
            return ResourceLookup2.GetString("ChildStorageAreaNameDisplayName", bmz);
        }
        
        public static string ChildStorageAreaNamePropertyDescription {
            get {
                return ResourceLookup2.GetString("ChildStorageAreaNamePropertyDescription", bmz);
            }
        }
        
        public static string ChildStorageAreaNamePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("ChildStorageAreaNamePropertyDisplayName", bmz);
            }
        }
        
        public static string ChildStorageBinNameDescription() {
            return ResourceLookup2.GetString("ChildStorageBinNameDescription", bmz);
        }
        
        public static string ChildStorageBinNameDisplayName() {
            return ResourceLookup2.GetString("ChildStorageBinNameDisplayName", bmz);
        }
        
        public static string ChildStorageBinNamePropertyDescription {
            get {
                return ResourceLookup2.GetString("ChildStorageBinNamePropertyDescription", bmz);
            }
        }
        
        public static string ChildStorageBinNamePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("ChildStorageBinNamePropertyDisplayName", bmz);
            }
        }
        
        public static string ChildStorageLocationTypeDescription() {
            return ResourceLookup2.GetString("ChildStorageLocationTypeDescription", bmz);
        }
        
        public static string ChildStorageLocationTypeDisplayName() {
            return ResourceLookup2.GetString("ChildStorageLocationTypeDisplayName", bmz);
        }
        
        public static string ChildStorageLocationTypePropertyDescription {
            get {
                return ResourceLookup2.GetString("ChildStorageLocationTypePropertyDescription", bmz);
            }
        }
        
        public static string ChildStorageLocationTypePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("ChildStorageLocationTypePropertyDisplayName", bmz);
            }
        }
        
        public static string ClassNameFormat() {
            return ResourceLookup2.GetString("ClassNameFormat", bmz);
        }
        
        public static string Collections_Collection_Type() {
            return ResourceLookup2.GetString("Collections_Collection_Type", bmz);
        }
        
        public static string Collections_Object_Instance_Name() {
            return ResourceLookup2.GetString("Collections_Object_Instance_Name", bmz);
        }
        
        public static string Collections_Object_List_Name() {
            return ResourceLookup2.GetString("Collections_Object_List_Name", bmz);
        }
        
        public static string Collections_Save_Index_As() {
            return ResourceLookup2.GetString("Collections_Save_Index_As", bmz);
        }
        
        public static string Collections_Starting_Index() {
            return ResourceLookup2.GetString("Collections_Starting_Index", bmz);
        }
        
        public static string ColumnForNameDescription() {
            return ResourceLookup2.GetString("ColumnForNameDescription", bmz);
        }
        
        public static string ColumnsLabel() {
            return ResourceLookup2.GetString("ColumnsLabel", bmz);
        }
        
        public static string CombinedPropDesc_Entity_Type() {
            return ResourceLookup2.GetString("CombinedPropDesc_Entity_Type", bmz);
        }
        
        public static string ComparisonExpressionDescription() {
            return ResourceLookup2.GetString("ComparisonExpressionDescription", bmz);
        }
        
        public static string ComparisonExpressionDisplayName() {
            return ResourceLookup2.GetString("ComparisonExpressionDisplayName", bmz);
        }
        
        public static string ComparisonModeHelp() {
            return ResourceLookup2.GetString("ComparisonModeHelp", bmz);
        }
        
        public static string ComparisonModeLabel() {
            return ResourceLookup2.GetString("ComparisonModeLabel", bmz);
        }
        
        public static string ComponentID() {
            return ResourceLookup2.GetString("ComponentID", bmz);
        }
        
        public static string ComponentID_Description() {
            return ResourceLookup2.GetString("ComponentID_Description", bmz);
        }
        
        public static string ComponentQuantityType() {
            return ResourceLookup2.GetString("ComponentQuantityType", bmz);
        }
        
        public static string ComponentQuantityType_Description() {
            return ResourceLookup2.GetString("ComponentQuantityType_Description", bmz);
        }
        
        public static string ComponentRepeatGroup() {
            return ResourceLookup2.GetString("ComponentRepeatGroup", bmz);
        }
        
        public static string ComponentRepeatGroup_Description() {
            return ResourceLookup2.GetString("ComponentRepeatGroup_Description", bmz);
        }
        
        public static string ComponentValidFromDate() {
            return ResourceLookup2.GetString("ComponentValidFromDate", bmz);
        }
        
        public static string ComponentValidFromDate_Description() {
            return ResourceLookup2.GetString("ComponentValidFromDate_Description", bmz);
        }
        
        public static string ComponentValidToDate() {
            return ResourceLookup2.GetString("ComponentValidToDate", bmz);
        }
        
        public static string ComponentValidToDate_Description() {
            return ResourceLookup2.GetString("ComponentValidToDate_Description", bmz);
        }
        
        public static string ComponentValidityCondition() {
            return ResourceLookup2.GetString("ComponentValidityCondition", bmz);
        }
        
        public static string ComponentValidityCondition_Description() {
            return ResourceLookup2.GetString("ComponentValidityCondition_Description", bmz);
        }
        
        public static string Condition_PlanVisitFailedCondition {
            get {
                return ResourceLookup2.GetString("Condition_PlanVisitFailedCondition", bmz);
            }
        }
        
        public static string Condition_PlanVisitSuccessCondition {
            get {
                return ResourceLookup2.GetString("Condition_PlanVisitSuccessCondition", bmz);
            }
        }
        
        public static string ConstantVelocityTrace() {
            return ResourceLookup2.GetString("ConstantVelocityTrace", bmz);
        }
        
        public static string ConsumedMaterialNameDescription() {
            return ResourceLookup2.GetString("ConsumedMaterialNameDescription", bmz);
        }
        
        public static string ConsumedMaterialNameDisplayName() {
            return ResourceLookup2.GetString("ConsumedMaterialNameDisplayName", bmz);
        }
        
        public static string ConsumedMaterialQuantityDescription() {
            return ResourceLookup2.GetString("ConsumedMaterialQuantityDescription", bmz);
        }
        
        public static string ConsumedMaterialQuantityDisplayName() {
            return ResourceLookup2.GetString("ConsumedMaterialQuantityDisplayName", bmz);
        }
        
        public static string ContextElementLine() {
            return ResourceLookup2.GetString("ContextElementLine", bmz);
        }
        
        public static string ContinuousRSNotConfiguredType {
            get {
                return ResourceLookup2.GetString("ContinuousRSNotConfiguredType", bmz);
            }
        }
        
        public static string ControlsCategory() {
            return ResourceLookup2.GetString("ControlsCategory", bmz);
        }
        
        public static string ControlsSubcategoryFormat() {
            return ResourceLookup2.GetString("ControlsSubcategoryFormat", bmz);
        }
        
        public static string CostDescription() {
            return ResourceLookup2.GetString("CostDescription", bmz);
        }
        
        public static string CostMultiplierDescription() {
            return ResourceLookup2.GetString("CostMultiplierDescription", bmz);
        }
        
        public static string CostMultiplierDisplayName() {
            return ResourceLookup2.GetString("CostMultiplierDisplayName", bmz);
        }
        
        public static string CostParameterName() {
            return ResourceLookup2.GetString("CostParameterName", bmz);
        }
        
        public static string CostPerUseDescription() {
            return ResourceLookup2.GetString("CostPerUseDescription", bmz);
        }
        
        public static string CostPerUseDisplayName() {
            return ResourceLookup2.GetString("CostPerUseDisplayName", bmz);
        }
        
        public static string CountMustNotBeNegative() {
            return ResourceLookup2.GetString("CountMustNotBeNegative", bmz);
        }
        
        public static string CrossingDirectionDescription() {
            return ResourceLookup2.GetString("CrossingDirectionDescription", bmz);
        }
        
        public static string CrossingDirectionDisplayName() {
            return ResourceLookup2.GetString("CrossingDirectionDisplayName", bmz);
        }
        
        public static string CurrentCapacityDescription() {
            return ResourceLookup2.GetString("CurrentCapacityDescription", bmz);
        }
        
        public static string CurrentSizeIndexDescription() {
            return ResourceLookup2.GetString("CurrentSizeIndexDescription", bmz);
        }
        
        public static string CurrentSizeIndexDisplayName() {
            return ResourceLookup2.GetString("CurrentSizeIndexDisplayName", bmz);
        }
        
        public static string CurrentThresholdValueDescription() {
            return ResourceLookup2.GetString("CurrentThresholdValueDescription", bmz);
        }
        
        public static string CurrentTotalCapacityDescription() {
            return ResourceLookup2.GetString("CurrentTotalCapacityDescription", bmz);
        }
        
        public static string CurrentVolumeCapacityDescription() {
            return ResourceLookup2.GetString("CurrentVolumeCapacityDescription", bmz);
        }
        
        public static string CurrentWeightCapacityDescription() {
            return ResourceLookup2.GetString("CurrentWeightCapacityDescription", bmz);
        }
        
        public static string DA() {
            return ResourceLookup2.GetString("DA", bmz);
        }
        
        public static string DC() {
            return ResourceLookup2.GetString("DC", bmz);
        }
        
        public static string DE() {
            return ResourceLookup2.GetString("DE", bmz);
        }
        
        public static string DJ() {
            return ResourceLookup2.GetString("DJ", bmz);
        }
        
        public static string DK() {
            return ResourceLookup2.GetString("DK", bmz);
        }
        
        public static string DL() {
            return ResourceLookup2.GetString("DL", bmz);
        }
        
        public static string DO() {
            return ResourceLookup2.GetString("DO", bmz);
        }
        
        public static string DP() {
            return ResourceLookup2.GetString("DP", bmz);
        }
        
        public static string DR() {
            return ResourceLookup2.GetString("DR", bmz);
        }
        
        public static string DT() {
            return ResourceLookup2.GetString("DT", bmz);
        }
        
        public static string DU() {
            return ResourceLookup2.GetString("DU", bmz);
        }
        
        public static string DV() {
            return ResourceLookup2.GetString("DV", bmz);
        }
        
        public static string DW() {
            return ResourceLookup2.GetString("DW", bmz);
        }
        
        public static string DX() {
            return ResourceLookup2.GetString("DX", bmz);
        }
        
        public static string DZ() {
            return ResourceLookup2.GetString("DZ", bmz);
        }
        
        public static string Da() {
            return ResourceLookup2.GetString("Da", bmz);
        }
        
        public static string DataFormatHelp() {
            return ResourceLookup2.GetString("DataFormatHelp", bmz);
        }
        
        public static string DataFormatProperty() {
            return ResourceLookup2.GetString("DataFormatProperty", bmz);
        }
        
        public static string DataItemDescription() {
            return ResourceLookup2.GetString("DataItemDescription", bmz);
        }
        
        public static string DataItemDisplayName() {
            return ResourceLookup2.GetString("DataItemDisplayName", bmz);
        }
        
        public static string DataItemFormat() {
            return ResourceLookup2.GetString("DataItemFormat", bmz);
        }
        
        public static string DataSourceDescription() {
            return ResourceLookup2.GetString("DataSourceDescription", bmz);
        }
        
        public static string DataSourceDisplayName() {
            return ResourceLookup2.GetString("DataSourceDisplayName", bmz);
        }
        
        public static string DateTimeStateDescription() {
            return ResourceLookup2.GetString("DateTimeStateDescription", bmz);
        }
        
        public static string DateTimeStateName() {
            return ResourceLookup2.GetString("DateTimeStateName", bmz);
        }
        
        public static string DayExceptionDescriptionDescription() {
            return ResourceLookup2.GetString("DayExceptionDescriptionDescription", bmz);
        }
        
        public static string DayExceptionDescriptionDisplayName() {
            return ResourceLookup2.GetString("DayExceptionDescriptionDisplayName", bmz);
        }
        
        public static string Db() {
            return ResourceLookup2.GetString("Db", bmz);
        }
        
        public static string Dc() {
            return ResourceLookup2.GetString("Dc", bmz);
        }
        
        public static string De() {
            return ResourceLookup2.GetString("De", bmz);
        }
        
        public static string DebugLogic_BatchLogicMovingMembers() {
            return ResourceLookup2.GetString("DebugLogic_BatchLogicMovingMembers", bmz);
        }
        
        public static string DebugLogic_BatchLogicMovingMembers1() {
            return ResourceLookup2.GetString("DebugLogic_BatchLogicMovingMembers1", bmz);
        }
        
        public static string DefaultCategoryName() {
            return ResourceLookup2.GetString("DefaultCategoryName", bmz);
        }
        
        public static string DefaultName_GenericLink {
            get {
                return ResourceLookup2.GetString("DefaultName_GenericLink", bmz);
            }
        }
        
        public static string DefaultNetworkDescription() {
            return ResourceLookup2.GetString("DefaultNetworkDescription", bmz);
        }
        
        public static string DefaultProjectName() {
            return ResourceLookup2.GetString("DefaultProjectName", bmz);
        }
        
        public static string DefaultWarningMessage() {
            return ResourceLookup2.GetString("DefaultWarningMessage", bmz);
        }
        
        public static string DefinitionMismatch() {
            return ResourceLookup2.GetString("DefinitionMismatch", bmz);
        }
        
        public static string DefinitionReferenceHint() {
            return ResourceLookup2.GetString("DefinitionReferenceHint", bmz);
        }
        
        public static string DefinitionVersionMismatch() {
            return ResourceLookup2.GetString("DefinitionVersionMismatch", bmz);
        }
        
        public static string DelayEndTimeDescription {
            get {
                return ResourceLookup2.GetString("DelayEndTimeDescription", bmz);
            }
        }
        
        public static string DelayEndTimeDisplayName {
            get {
                return ResourceLookup2.GetString("DelayEndTimeDisplayName", bmz);
            }
        }
        
        public static string DelayMultiplierDescription {
            get {
                return ResourceLookup2.GetString("DelayMultiplierDescription", bmz);
            }
        }
        
        public static string DelayMultiplierDisplayName {
            get {
                return ResourceLookup2.GetString("DelayMultiplierDisplayName", bmz);
            }
        }
        
        public static string DelayStepDescription {
            get {
                return ResourceLookup2.GetString("DelayStepDescription", bmz);
            }
        }
        
        public static string DelayTimeDescription {
            get {
                return ResourceLookup2.GetString("DelayTimeDescription", bmz);
            }
        }
        
        public static string DelayTimeDisplayName {
            get {
                return ResourceLookup2.GetString("DelayTimeDisplayName", bmz);
            }
        }
        
        public static string DelayTypeDescription {
            get {
                return ResourceLookup2.GetString("DelayTypeDescription", bmz);
            }
        }
        
        public static string DelayTypeDisplayName {
            get {
                return ResourceLookup2.GetString("DelayTypeDisplayName", bmz);
            }
        }
        
        public static string DescriptionCaption() {
            return ResourceLookup2.GetString("DescriptionCaption", bmz);
        }
        
        public static string DescriptionDescription() {
            return ResourceLookup2.GetString("DescriptionDescription", bmz);
        }
        
        public static string DescriptionHelp() {
            return ResourceLookup2.GetString("DescriptionHelp", bmz);
        }
        
        public static string DescriptionLabel() {
            return ResourceLookup2.GetString("DescriptionLabel", bmz);
        }
        
        public static string DescriptionName() {
            return ResourceLookup2.GetString("DescriptionName", bmz);
        }
        
        public static string DescriptionProperty() {
            return ResourceLookup2.GetString("DescriptionProperty", bmz);
        }
        
        public static string DesiredMemberCountDescription() {
            return ResourceLookup2.GetString("DesiredMemberCountDescription", bmz);
        }
        
        public static string DesiredMemberCountName() {
            return ResourceLookup2.GetString("DesiredMemberCountName", bmz);
        }
        
        public static string DestinationBlockedConditionDescription {
            get {
                return ResourceLookup2.GetString("DestinationBlockedConditionDescription", bmz);
            }
        }
        
        public static string DestinationBlockedConditionTitle {
            get {
                return ResourceLookup2.GetString("DestinationBlockedConditionTitle", bmz);
            }
        }
        
        public static string DestinationNodeList {
            get {
                return ResourceLookup2.GetString("DestinationNodeList", bmz);
            }
        }
        
        public static string DestinationNodeListDescription {
            get {
                return ResourceLookup2.GetString("DestinationNodeListDescription", bmz);
            }
        }
        
        public static string DestinationNodeNotFound() {
            return ResourceLookup2.GetString("DestinationNodeNotFound", bmz);
        }
        
        public static string DestroyStepDescription {
            get {
                return ResourceLookup2.GetString("DestroyStepDescription", bmz);
            }
        }
        
        public static string DestroyTypeDescription {
            get {
                return ResourceLookup2.GetString("DestroyTypeDescription", bmz);
            }
        }
        
        public static string DestroyTypeDisplayName {
            get {
                return ResourceLookup2.GetString("DestroyTypeDisplayName", bmz);
            }
        }
        
        public static string Df() {
            return ResourceLookup2.GetString("Df", bmz);
        }
        
        public static string Di() {
            return ResourceLookup2.GetString("Di", bmz);
        }
        
        public static string DimensionSizeFormat() {
            return ResourceLookup2.GetString("DimensionSizeFormat", bmz);
        }
        
        public static string DimensionSizeHelpFormat() {
            return ResourceLookup2.GetString("DimensionSizeHelpFormat", bmz);
        }
        
        public static string Dimensions10() {
            return ResourceLookup2.GetString("Dimensions10", bmz);
        }
        
        public static string Dimensions3() {
            return ResourceLookup2.GetString("Dimensions3", bmz);
        }
        
        public static string Dimensions4() {
            return ResourceLookup2.GetString("Dimensions4", bmz);
        }
        
        public static string Dimensions5() {
            return ResourceLookup2.GetString("Dimensions5", bmz);
        }
        
        public static string Dimensions6() {
            return ResourceLookup2.GetString("Dimensions6", bmz);
        }
        
        public static string Dimensions7() {
            return ResourceLookup2.GetString("Dimensions7", bmz);
        }
        
        public static string Dimensions8() {
            return ResourceLookup2.GetString("Dimensions8", bmz);
        }
        
        public static string Dimensions9() {
            return ResourceLookup2.GetString("Dimensions9", bmz);
        }
        
        public static string DimensionsHelp() {
            return ResourceLookup2.GetString("DimensionsHelp", bmz);
        }
        
        public static string DimensionsLabel() {
            return ResourceLookup2.GetString("DimensionsLabel", bmz);
        }
        
        public static string DimensionsMatrix() {
            return ResourceLookup2.GetString("DimensionsMatrix", bmz);
        }
        
        public static string DimensionsScalar() {
            return ResourceLookup2.GetString("DimensionsScalar", bmz);
        }
        
        public static string DimensionsTable() {
            return ResourceLookup2.GetString("DimensionsTable", bmz);
        }
        
        public static string DimensionsVector() {
            return ResourceLookup2.GetString("DimensionsVector", bmz);
        }
        
        public static string DisengageStepDescription {
            get {
                return ResourceLookup2.GetString("DisengageStepDescription", bmz);
            }
        }
        
        public static string DisplayCategory {
            get {
                return ResourceLookup2.GetString("DisplayCategory", bmz);
            }
        }
        
        public static string DisplayCategoryDescription() {
            return ResourceLookup2.GetString("DisplayCategoryDescription", bmz);
        }
        
        public static string DisplayCategoryDisplayName() {
            return ResourceLookup2.GetString("DisplayCategoryDisplayName", bmz);
        }
        
        public static string DisplayColorDescription() {
            return ResourceLookup2.GetString("DisplayColorDescription", bmz);
        }
        
        public static string DisplayColorDisplayName() {
            return ResourceLookup2.GetString("DisplayColorDisplayName", bmz);
        }
        
        public static string DisplayFormatHelp() {
            return ResourceLookup2.GetString("DisplayFormatHelp", bmz);
        }
        
        public static string DisplayFormatLabel() {
            return ResourceLookup2.GetString("DisplayFormatLabel", bmz);
        }
        
        public static string DisplayNamePropertyDescription() {
            return ResourceLookup2.GetString("DisplayNamePropertyDescription", bmz);
        }
        
        public static string DisplayNamePropertyDisplayName() {
            return ResourceLookup2.GetString("DisplayNamePropertyDisplayName", bmz);
        }
        
        public static string Dj() {
            return ResourceLookup2.GetString("Dj", bmz);
        }
        
        public static string Dk() {
            return ResourceLookup2.GetString("Dk", bmz);
        }
        
        public static string Dl() {
            return ResourceLookup2.GetString("Dl", bmz);
        }
        
        public static string Dm() {
            return ResourceLookup2.GetString("Dm", bmz);
        }
        
        public static string Dn() {
            return ResourceLookup2.GetString("Dn", bmz);
        }
        
        public static string DorvetecGeneralName {
            get {
                return ResourceLookup2.GetString("DorvetecGeneralName", bmz);
            }
        }
        
        public static string DorvetecStepLogicName {
            get {
                return ResourceLookup2.GetString("DorvetecStepLogicName", bmz);
            }
        }
        
        public static string Dr() {
            return ResourceLookup2.GetString("Dr", bmz);
        }
        
        public static string Dt() {
            return ResourceLookup2.GetString("Dt", bmz);
        }
        
        public static string Du() {
            return ResourceLookup2.GetString("Du", bmz);
        }
        
        public static string DuplicateExpressionNameFormat() {
            return ResourceLookup2.GetString("DuplicateExpressionNameFormat", bmz);
        }
        
        public static string DuplicateNameFormat() {
            return ResourceLookup2.GetString("DuplicateNameFormat", bmz);
        }
        
        public static string DuplicateNameRenamed() {
            return ResourceLookup2.GetString("DuplicateNameRenamed", bmz);
        }
        
        public static string DuplicatePredecessor() {
            return ResourceLookup2.GetString("DuplicatePredecessor", bmz);
        }
        
        public static string DuplicateSuccessor() {
            return ResourceLookup2.GetString("DuplicateSuccessor", bmz);
        }
        
        public static string DurationDescription() {
            return ResourceLookup2.GetString("DurationDescription", bmz);
        }
        
        public static string DurationDisplayName() {
            return ResourceLookup2.GetString("DurationDisplayName", bmz);
        }
        
        public static string DurationIfDifferentDescription() {
            return ResourceLookup2.GetString("DurationIfDifferentDescription", bmz);
        }
        
        public static string DurationIfDifferentDisplayName() {
            return ResourceLookup2.GetString("DurationIfDifferentDisplayName", bmz);
        }
        
        public static string DurationIfSameDescription() {
            return ResourceLookup2.GetString("DurationIfSameDescription", bmz);
        }
        
        public static string DurationIfSameDisplayName() {
            return ResourceLookup2.GetString("DurationIfSameDisplayName", bmz);
        }
        
        public static string DurationTypeDescription() {
            return ResourceLookup2.GetString("DurationTypeDescription", bmz);
        }
        
        public static string DurationTypeDisplayName() {
            return ResourceLookup2.GetString("DurationTypeDisplayName", bmz);
        }
        
        public static string Dv() {
            return ResourceLookup2.GetString("Dv", bmz);
        }
        
        public static string Dw() {
            return ResourceLookup2.GetString("Dw", bmz);
        }
        
        public static string Dx() {
            return ResourceLookup2.GetString("Dx", bmz);
        }
        
        public static string Dy() {
            return ResourceLookup2.GetString("Dy", bmz);
        }
        
        public static string DynamicPropertyValuesDescription() {
            return ResourceLookup2.GetString("DynamicPropertyValuesDescription", bmz);
        }
        
        public static string DynamicPropertyValuesName() {
            return ResourceLookup2.GetString("DynamicPropertyValuesName", bmz);
        }
        
        public static string DynamicSelectionRuleDescription() {
            return ResourceLookup2.GetString("DynamicSelectionRuleDescription", bmz);
        }
        
        public static string DynamicSelectionRuleDisplayName() {
            return ResourceLookup2.GetString("DynamicSelectionRuleDisplayName", bmz);
        }
        
        public static string EA() {
            return ResourceLookup2.GetString("EA", bmz);
        }
        
        public static string EB() {
            return ResourceLookup2.GetString("EB", bmz);
        }
        
        public static string ED() {
            return ResourceLookup2.GetString("ED", bmz);
        }
        
        public static string EE() {
            return ResourceLookup2.GetString("EE", bmz);
        }
        
        public static string EF() {
            return ResourceLookup2.GetString("EF", bmz);
        }
        
        public static string EG() {
            return ResourceLookup2.GetString("EG", bmz);
        }
        
        public static string EJ() {
            return ResourceLookup2.GetString("EJ", bmz);
        }
        
        public static string EK() {
            return ResourceLookup2.GetString("EK", bmz);
        }
        
        public static string EL() {
            return ResourceLookup2.GetString("EL", bmz);
        }
        
        public static string EQ() {
            return ResourceLookup2.GetString("EQ", bmz);
        }
        
        public static string ES() {
            return ResourceLookup2.GetString("ES", bmz);
        }
        
        public static string EW() {
            return ResourceLookup2.GetString("EW", bmz);
        }
        
        public static string EX() {
            return ResourceLookup2.GetString("EX", bmz);
        }
        
        public static string EY() {
            return ResourceLookup2.GetString("EY", bmz);
        }
        
        public static string EZ() {
            return ResourceLookup2.GetString("EZ", bmz);
        }
        
        public static string Ea() {
            return ResourceLookup2.GetString("Ea", bmz);
        }
        
        public static string Eb() {
            return ResourceLookup2.GetString("Eb", bmz);
        }
        
        public static string Ed() {
            return ResourceLookup2.GetString("Ed", bmz);
        }
        
        public static string Ee() {
            return ResourceLookup2.GetString("Ee", bmz);
        }
        
        public static string Ef() {
            return ResourceLookup2.GetString("Ef", bmz);
        }
        
        public static string Eg() {
            return ResourceLookup2.GetString("Eg", bmz);
        }
        
        public static string Ei() {
            return ResourceLookup2.GetString("Ei", bmz);
        }
        
        public static string Ej() {
            return ResourceLookup2.GetString("Ej", bmz);
        }
        
        public static string Ek() {
            return ResourceLookup2.GetString("Ek", bmz);
        }
        
        public static string ElementDefinitionMismatch() {
            return ResourceLookup2.GetString("ElementDefinitionMismatch", bmz);
        }
        
        public static string ElementNotInObject() {
            return ResourceLookup2.GetString("ElementNotInObject", bmz);
        }
        
        public static string ElementObjUI_Owner_Object() {
            return ResourceLookup2.GetString("ElementObjUI_Owner_Object", bmz);
        }
        
        public static string ElementObjUI_Owner_Type() {
            return ResourceLookup2.GetString("ElementObjUI_Owner_Type", bmz);
        }
        
        public static string ElementObjUI_Queue_State_Name() {
            return ResourceLookup2.GetString("ElementObjUI_Queue_State_Name", bmz);
        }
        
        public static string EmptyIndexExpression() {
            return ResourceLookup2.GetString("EmptyIndexExpression", bmz);
        }
        
        public static string EmptyPopulation() {
            return ResourceLookup2.GetString("EmptyPopulation", bmz);
        }
        
        public static string EnabledHelp() {
            return ResourceLookup2.GetString("EnabledHelp", bmz);
        }
        
        public static string EnabledLabel() {
            return ResourceLookup2.GetString("EnabledLabel", bmz);
        }
        
        public static string EnabledStateDescription() {
            return ResourceLookup2.GetString("EnabledStateDescription", bmz);
        }
        
        public static string EndBeforeStartFormat() {
            return ResourceLookup2.GetString("EndBeforeStartFormat", bmz);
        }
        
        public static string EndRowDescription() {
            return ResourceLookup2.GetString("EndRowDescription", bmz);
        }
        
        public static string EndRowPropertyName() {
            return ResourceLookup2.GetString("EndRowPropertyName", bmz);
        }
        
        public static System.Drawing.Bitmap Entity {
            get {
                return (System.Drawing.Bitmap)ResourceLookup2.GetObject("Entity", bmz);
            }
        }
        
        public static string EntityBalked() {
            return ResourceLookup2.GetString("EntityBalked", bmz);
        }
        
        public static string EntityBalkedWhileWaiting() {
            return ResourceLookup2.GetString("EntityBalkedWhileWaiting", bmz);
        }
        
        public static string EntityDescription() {
            return ResourceLookup2.GetString("EntityDescription", bmz);
        }
        
        public static string EntityDisplayName() {
            return ResourceLookup2.GetString("EntityDisplayName", bmz);
        }
        
        public static string EntityEnteringStation() {
            return ResourceLookup2.GetString("EntityEnteringStation", bmz);
        }
        
        public static string EntityMovementRateDescription {
            get {
                return ResourceLookup2.GetString("EntityMovementRateDescription", bmz);
            }
        }
        
        public static string EntityMovementRateDisplayName {
            get {
                return ResourceLookup2.GetString("EntityMovementRateDisplayName", bmz);
            }
        }
        
        public static string EntityName() {
            return ResourceLookup2.GetString("EntityName", bmz);
        }
        
        public static string EntityObjectDescription {
            get {
                return ResourceLookup2.GetString("EntityObjectDescription", bmz);
            }
        }
        
        public static string EntityObjectDisplayName {
            get {
                return ResourceLookup2.GetString("EntityObjectDisplayName", bmz);
            }
        }
        
        public static string EntityRemovedFromQueue() {
            return ResourceLookup2.GetString("EntityRemovedFromQueue", bmz);
        }
        
        public static string EntityReneging() {
            return ResourceLookup2.GetString("EntityReneging", bmz);
        }
        
        public static string EntityToFollowDescription() {
            return ResourceLookup2.GetString("EntityToFollowDescription", bmz);
        }
        
        public static string EntityToFollowDisplayName() {
            return ResourceLookup2.GetString("EntityToFollowDisplayName", bmz);
        }
        
        public static string EntityWaitingToEnterStation() {
            return ResourceLookup2.GetString("EntityWaitingToEnterStation", bmz);
        }
        
        public static string EntriesCategory() {
            return ResourceLookup2.GetString("EntriesCategory", bmz);
        }
        
        public static string EpsilonHelp() {
            return ResourceLookup2.GetString("EpsilonHelp", bmz);
        }
        
        public static string EpsilonLabel() {
            return ResourceLookup2.GetString("EpsilonLabel", bmz);
        }
        
        public static string EquationDisplay() {
            return ResourceLookup2.GetString("EquationDisplay", bmz);
        }
        
        public static string Er() {
            return ResourceLookup2.GetString("Er", bmz);
        }
        
        public static string ErrorElementLine() {
            return ResourceLookup2.GetString("ErrorElementLine", bmz);
        }
        
        public static string ErrorEntityAlreadyInStation {
            get {
                return ResourceLookup2.GetString("ErrorEntityAlreadyInStation", bmz);
            }
        }
        
        public static string ErrorEntityLine() {
            return ResourceLookup2.GetString("ErrorEntityLine", bmz);
        }
        
        public static string ErrorInstanceLine() {
            return ResourceLookup2.GetString("ErrorInstanceLine", bmz);
        }
        
        public static string ErrorInvalidMaxFlowRate {
            get {
                return ResourceLookup2.GetString("ErrorInvalidMaxFlowRate", bmz);
            }
        }
        
        public static string ErrorInvalidMergeProportion {
            get {
                return ResourceLookup2.GetString("ErrorInvalidMergeProportion", bmz);
            }
        }
        
        public static string ErrorInvalidOutputYieldFactor {
            get {
                return ResourceLookup2.GetString("ErrorInvalidOutputYieldFactor", bmz);
            }
        }
        
        public static string ErrorObjectLine() {
            return ResourceLookup2.GetString("ErrorObjectLine", bmz);
        }
        
        public static string ErrorProcessLine() {
            return ResourceLookup2.GetString("ErrorProcessLine", bmz);
        }
        
        public static string ErrorPropertyLine() {
            return ResourceLookup2.GetString("ErrorPropertyLine", bmz);
        }
        
        public static string ErrorPropertyValueLine() {
            return ResourceLookup2.GetString("ErrorPropertyValueLine", bmz);
        }
        
        public static string ErrorRemoveDuringAllocation {
            get {
                return ResourceLookup2.GetString("ErrorRemoveDuringAllocation", bmz);
            }
        }
        
        public static string ErrorTimeHeading() {
            return ResourceLookup2.GetString("ErrorTimeHeading", bmz);
        }
        
        public static string ErrorTokenLine() {
            return ResourceLookup2.GetString("ErrorTokenLine", bmz);
        }
        
        public static string ErrorTokenTimeHeading() {
            return ResourceLookup2.GetString("ErrorTokenTimeHeading", bmz);
        }
        
        public static string ErrorTraceNameLine() {
            return ResourceLookup2.GetString("ErrorTraceNameLine", bmz);
        }
        
        public static string Es() {
            return ResourceLookup2.GetString("Es", bmz);
        }
        
        public static string Eu() {
            return ResourceLookup2.GetString("Eu", bmz);
        }
        
        public static string Ev() {
            return ResourceLookup2.GetString("Ev", bmz);
        }
        
        public static string EvaluateRouteRequestsTriggerConditionDescription {
            get {
                return ResourceLookup2.GetString("EvaluateRouteRequestsTriggerConditionDescription", bmz);
            }
        }
        
        public static string EvaluateRouteRequestsTriggerConditionTitle {
            get {
                return ResourceLookup2.GetString("EvaluateRouteRequestsTriggerConditionTitle", bmz);
            }
        }
        
        public static string EvaluateRouteRequestsTriggeringEventDescription {
            get {
                return ResourceLookup2.GetString("EvaluateRouteRequestsTriggeringEventDescription", bmz);
            }
        }
        
        public static string EvaluateRouteRequestsTriggeringEventTitle {
            get {
                return ResourceLookup2.GetString("EvaluateRouteRequestsTriggeringEventTitle", bmz);
            }
        }
        
        public static string EvaluateRouteRequestsTriggersDescription {
            get {
                return ResourceLookup2.GetString("EvaluateRouteRequestsTriggersDescription", bmz);
            }
        }
        
        public static string EvaluateRouteRequestsTriggersTitle {
            get {
                return ResourceLookup2.GetString("EvaluateRouteRequestsTriggersTitle", bmz);
            }
        }
        
        public static string EvaluatingBalkCondition() {
            return ResourceLookup2.GetString("EvaluatingBalkCondition", bmz);
        }
        
        public static string EvaluatingBalkProbability() {
            return ResourceLookup2.GetString("EvaluatingBalkProbability", bmz);
        }
        
        public static string EvaluationTypeHelp() {
            return ResourceLookup2.GetString("EvaluationTypeHelp", bmz);
        }
        
        public static string EvaluationTypeProperty() {
            return ResourceLookup2.GetString("EvaluationTypeProperty", bmz);
        }
        
        public static string EventDescription() {
            return ResourceLookup2.GetString("EventDescription", bmz);
        }
        
        public static string Ew() {
            return ResourceLookup2.GetString("Ew", bmz);
        }
        
        public static string Ex() {
            return ResourceLookup2.GetString("Ex", bmz);
        }
        
        public static string ExceptionDateDescription() {
            return ResourceLookup2.GetString("ExceptionDateDescription", bmz);
        }
        
        public static string ExceptionDateDisplayName() {
            return ResourceLookup2.GetString("ExceptionDateDisplayName", bmz);
        }
        
        public static string ExceptionDayPatternDescription() {
            return ResourceLookup2.GetString("ExceptionDayPatternDescription", bmz);
        }
        
        public static string ExceptionDayPatternDisplayName() {
            return ResourceLookup2.GetString("ExceptionDayPatternDisplayName", bmz);
        }
        
        public static string ExceptionDetailsCategory() {
            return ResourceLookup2.GetString("ExceptionDetailsCategory", bmz);
        }
        
        public static string ExceptionEndTimeDescription() {
            return ResourceLookup2.GetString("ExceptionEndTimeDescription", bmz);
        }
        
        public static string ExceptionEndTimeDisplayName() {
            return ResourceLookup2.GetString("ExceptionEndTimeDisplayName", bmz);
        }
        
        public static string ExceptionStartTimeDescription() {
            return ResourceLookup2.GetString("ExceptionStartTimeDescription", bmz);
        }
        
        public static string ExceptionStartTimeDisplayName() {
            return ResourceLookup2.GetString("ExceptionStartTimeDisplayName", bmz);
        }
        
        public static string ExceptionTypeDescription() {
            return ResourceLookup2.GetString("ExceptionTypeDescription", bmz);
        }
        
        public static string ExceptionTypeDisplayName() {
            return ResourceLookup2.GetString("ExceptionTypeDisplayName", bmz);
        }
        
        public static string ExceptionValueDescription() {
            return ResourceLookup2.GetString("ExceptionValueDescription", bmz);
        }
        
        public static string ExceptionValueDisplayName() {
            return ResourceLookup2.GetString("ExceptionValueDisplayName", bmz);
        }
        
        public static string Execute_DebugExpressionStrTemp() {
            return ResourceLookup2.GetString("Execute_DebugExpressionStrTemp", bmz);
        }
        
        public static string Execute_DebugTokenFound() {
            return ResourceLookup2.GetString("Execute_DebugTokenFound", bmz);
        }
        
        public static string Execute_DebugTokenNotFound() {
            return ResourceLookup2.GetString("Execute_DebugTokenNotFound", bmz);
        }
        
        public static string ExecutingTokenHasScheduledEvent() {
            return ResourceLookup2.GetString("ExecutingTokenHasScheduledEvent", bmz);
        }
        
        public static string ExitsToolTip_Found() {
            return ResourceLookup2.GetString("ExitsToolTip_Found", bmz);
        }
        
        public static string Exits_Found() {
            return ResourceLookup2.GetString("Exits_Found", bmz);
        }
        
        public static string ExpectedOperationTimeExpressionDescription {
            get {
                return ResourceLookup2.GetString("ExpectedOperationTimeExpressionDescription", bmz);
            }
        }
        
        public static string ExpectedOperationTimeExpressionDisplayName {
            get {
                return ResourceLookup2.GetString("ExpectedOperationTimeExpressionDisplayName", bmz);
            }
        }
        
        public static string ExpectedSetupTimeExpressionDescription {
            get {
                return ResourceLookup2.GetString("ExpectedSetupTimeExpressionDescription", bmz);
            }
        }
        
        public static string ExpectedSetupTimeExpressionDisplayName {
            get {
                return ResourceLookup2.GetString("ExpectedSetupTimeExpressionDisplayName", bmz);
            }
        }
        
        public static string ExperimentObjectClassName() {
            return ResourceLookup2.GetString("ExperimentObjectClassName", bmz);
        }
        
        public static string ExportBindingFormat() {
            return ResourceLookup2.GetString("ExportBindingFormat", bmz);
        }
        
        public static string ExportBindingWithConfigurationFormat() {
            return ResourceLookup2.GetString("ExportBindingWithConfigurationFormat", bmz);
        }
        
        public static string ExpressionCategory() {
            return ResourceLookup2.GetString("ExpressionCategory", bmz);
        }
        
        public static string ExpressionDescription() {
            return ResourceLookup2.GetString("ExpressionDescription", bmz);
        }
        
        public static string ExpressionDisplayName() {
            return ResourceLookup2.GetString("ExpressionDisplayName", bmz);
        }
        
        public static string ExpressionMissingFormat() {
            return ResourceLookup2.GetString("ExpressionMissingFormat", bmz);
        }
        
        public static string ExpressionNotNumericFormat() {
            return ResourceLookup2.GetString("ExpressionNotNumericFormat", bmz);
        }
        
        public static string ExpressionNotResolved() {
            return ResourceLookup2.GetString("ExpressionNotResolved", bmz);
        }
        
        public static string ExpressionProperty() {
            return ResourceLookup2.GetString("ExpressionProperty", bmz);
        }
        
        public static string Ey() {
            return ResourceLookup2.GetString("Ey", bmz);
        }
        
        public static string Ez() {
            return ResourceLookup2.GetString("Ez", bmz);
        }
        
        public static string FA() {
            return ResourceLookup2.GetString("FA", bmz);
        }
        
        public static string FB() {
            return ResourceLookup2.GetString("FB", bmz);
        }
        
        public static string FC() {
            return ResourceLookup2.GetString("FC", bmz);
        }
        
        public static string FD() {
            return ResourceLookup2.GetString("FD", bmz);
        }
        
        public static string FE() {
            return ResourceLookup2.GetString("FE", bmz);
        }
        
        public static string FF() {
            return ResourceLookup2.GetString("FF", bmz);
        }
        
        public static string FG() {
            return ResourceLookup2.GetString("FG", bmz);
        }
        
        public static string FH() {
            return ResourceLookup2.GetString("FH", bmz);
        }
        
        public static string FI() {
            return ResourceLookup2.GetString("FI", bmz);
        }
        
        public static string FJ() {
            return ResourceLookup2.GetString("FJ", bmz);
        }
        
        public static string FK() {
            return ResourceLookup2.GetString("FK", bmz);
        }
        
        public static string FL() {
            return ResourceLookup2.GetString("FL", bmz);
        }
        
        public static string FM() {
            return ResourceLookup2.GetString("FM", bmz);
        }
        
        public static string FN() {
            return ResourceLookup2.GetString("FN", bmz);
        }
        
        public static string FO() {
            return ResourceLookup2.GetString("FO", bmz);
        }
        
        public static string FP() {
            return ResourceLookup2.GetString("FP", bmz);
        }
        
        public static string FQ() {
            return ResourceLookup2.GetString("FQ", bmz);
        }
        
        public static string Fa() {
            return ResourceLookup2.GetString("Fa", bmz);
        }
        
        public static string FailTokenQueueLengthTrace {
            get {
                return ResourceLookup2.GetString("FailTokenQueueLengthTrace", bmz);
            }
        }
        
        public static string FailTokenWaitingTrace {
            get {
                return ResourceLookup2.GetString("FailTokenWaitingTrace", bmz);
            }
        }
        
        public static string FailedExitDescription {
            get {
                return ResourceLookup2.GetString("FailedExitDescription", bmz);
            }
        }
        
        public static string FailedExitDisplayName {
            get {
                return ResourceLookup2.GetString("FailedExitDisplayName", bmz);
            }
        }
        
        public static string FailureStartedTrace {
            get {
                return ResourceLookup2.GetString("FailureStartedTrace", bmz);
            }
        }
        
        public static string Fb() {
            return ResourceLookup2.GetString("Fb", bmz);
        }
        
        public static string Fc() {
            return ResourceLookup2.GetString("Fc", bmz);
        }
        
        public static string Fd() {
            return ResourceLookup2.GetString("Fd", bmz);
        }
        
        public static string Fe() {
            return ResourceLookup2.GetString("Fe", bmz);
        }
        
        public static string FeedforwardNeuralNetworkModelClassName {
            get {
                return ResourceLookup2.GetString("FeedforwardNeuralNetworkModelClassName", bmz);
            }
        }
        
        public static string FeedforwardNeuralNetworkModelDescription {
            get {
                return ResourceLookup2.GetString("FeedforwardNeuralNetworkModelDescription", bmz);
            }
        }
        
        public static string Ff() {
            return ResourceLookup2.GetString("Ff", bmz);
        }
        
        public static string Fg() {
            return ResourceLookup2.GetString("Fg", bmz);
        }
        
        public static string Fh() {
            return ResourceLookup2.GetString("Fh", bmz);
        }
        
        public static string Fi() {
            return ResourceLookup2.GetString("Fi", bmz);
        }
        
        public static string FinalVelocityTrace() {
            return ResourceLookup2.GetString("FinalVelocityTrace", bmz);
        }
        
        public static string FinancialsCategory() {
            return ResourceLookup2.GetString("FinancialsCategory", bmz);
        }
        
        public static string FinancialsCategoryName() {
            return ResourceLookup2.GetString("FinancialsCategoryName", bmz);
        }
        
        public static System.Drawing.Bitmap Fixed {
            get {
                return (System.Drawing.Bitmap)ResourceLookup2.GetObject("Fixed", bmz);
            }
        }
        
        public static string FixedInstanceName {
            get {
                return ResourceLookup2.GetString("FixedInstanceName", bmz);
            }
        }
        
        public static string Fj() {
            return ResourceLookup2.GetString("Fj", bmz);
        }
        
        public static string Fk() {
            return ResourceLookup2.GetString("Fk", bmz);
        }
        
        public static string Fl() {
            return ResourceLookup2.GetString("Fl", bmz);
        }
        
        public static string Fm() {
            return ResourceLookup2.GetString("Fm", bmz);
        }
        
        public static string Fn() {
            return ResourceLookup2.GetString("Fn", bmz);
        }
        
        public static string Fo() {
            return ResourceLookup2.GetString("Fo", bmz);
        }
        
        public static string ForeignElementLine() {
            return ResourceLookup2.GetString("ForeignElementLine", bmz);
        }
        
        public static string ForeignKeyClassDescription {
            get {
                return ResourceLookup2.GetString("ForeignKeyClassDescription", bmz);
            }
        }
        
        public static string ForeignKeyClassName {
            get {
                return ResourceLookup2.GetString("ForeignKeyClassName", bmz);
            }
        }
        
        public static string ForeignTableFunctionNotAllowed() {
            return ResourceLookup2.GetString("ForeignTableFunctionNotAllowed", bmz);
        }
        
        public static string Fp() {
            return ResourceLookup2.GetString("Fp", bmz);
        }
        
        public static string Fq() {
            return ResourceLookup2.GetString("Fq", bmz);
        }
        
        public static string FreeSpaceAvailableProcessDescription() {
            return ResourceLookup2.GetString("FreeSpaceAvailableProcessDescription", bmz);
        }
        
        public static string FreeSpaceAvailableProcessName() {
            return ResourceLookup2.GetString("FreeSpaceAvailableProcessName", bmz);
        }
        
        public static string FrozenHelp() {
            return ResourceLookup2.GetString("FrozenHelp", bmz);
        }
        
        public static string FrozenLabel() {
            return ResourceLookup2.GetString("FrozenLabel", bmz);
        }
        
        public static string FunctionNotAvailable() {
            return ResourceLookup2.GetString("FunctionNotAvailable", bmz);
        }
        
        public static string FunctionTableClassDescription() {
            return ResourceLookup2.GetString("FunctionTableClassDescription", bmz);
        }
        
        public static string FunctionTableClassName() {
            return ResourceLookup2.GetString("FunctionTableClassName", bmz);
        }
        
        public static string FunctionTableWithThatNameAlreadyExists() {
            return ResourceLookup2.GetString("FunctionTableWithThatNameAlreadyExists", bmz);
        }
        
        public static string GA() {
            return ResourceLookup2.GetString("GA", bmz);
        }
        
        public static string GB() {
            return ResourceLookup2.GetString("GB", bmz);
        }
        
        public static string GC() {
            return ResourceLookup2.GetString("GC", bmz);
        }
        
        public static string GD() {
            return ResourceLookup2.GetString("GD", bmz);
        }
        
        public static string GE() {
            return ResourceLookup2.GetString("GE", bmz);
        }
        
        public static string GF() {
            return ResourceLookup2.GetString("GF", bmz);
        }
        
        public static string GG() {
            return ResourceLookup2.GetString("GG", bmz);
        }
        
        public static string GH() {
            return ResourceLookup2.GetString("GH", bmz);
        }
        
        public static string GK() {
            return ResourceLookup2.GetString("GK", bmz);
        }
        
        public static string GL() {
            return ResourceLookup2.GetString("GL", bmz);
        }
        
        public static string GM() {
            return ResourceLookup2.GetString("GM", bmz);
        }
        
        public static string GQ() {
            return ResourceLookup2.GetString("GQ", bmz);
        }
        
        public static string GR() {
            return ResourceLookup2.GetString("GR", bmz);
        }
        
        public static string GS() {
            return ResourceLookup2.GetString("GS", bmz);
        }
        
        public static string GT() {
            return ResourceLookup2.GetString("GT", bmz);
        }
        
        public static string GU() {
            return ResourceLookup2.GetString("GU", bmz);
        }
        
        public static string GV() {
            return ResourceLookup2.GetString("GV", bmz);
        }
        
        public static string GW() {
            return ResourceLookup2.GetString("GW", bmz);
        }
        
        public static string GX() {
            return ResourceLookup2.GetString("GX", bmz);
        }
        
        public static string Ga() {
            return ResourceLookup2.GetString("Ga", bmz);
        }
        
        public static string GanttColorTypeHelp() {
            return ResourceLookup2.GetString("GanttColorTypeHelp", bmz);
        }
        
        public static string GanttColorTypeProperty() {
            return ResourceLookup2.GetString("GanttColorTypeProperty", bmz);
        }
        
        public static string GanttDisplayTypeHelp() {
            return ResourceLookup2.GetString("GanttDisplayTypeHelp", bmz);
        }
        
        public static string GanttDisplayTypeProperty() {
            return ResourceLookup2.GetString("GanttDisplayTypeProperty", bmz);
        }
        
        public static string GanttItemTextTypeHelp() {
            return ResourceLookup2.GetString("GanttItemTextTypeHelp", bmz);
        }
        
        public static string GanttItemTextTypeProperty() {
            return ResourceLookup2.GetString("GanttItemTextTypeProperty", bmz);
        }
        
        public static string Gb() {
            return ResourceLookup2.GetString("Gb", bmz);
        }
        
        public static string Gc() {
            return ResourceLookup2.GetString("Gc", bmz);
        }
        
        public static string Gd() {
            return ResourceLookup2.GetString("Gd", bmz);
        }
        
        public static string Ge() {
            return ResourceLookup2.GetString("Ge", bmz);
        }
        
        public static string General() {
            return ResourceLookup2.GetString("General", bmz);
        }
        
        public static string GeneralCategory() {
            return ResourceLookup2.GetString("GeneralCategory", bmz);
        }
        
        public static string GetAttachedCategoryName() {
            return ResourceLookup2.GetString("GetAttachedCategoryName", bmz);
        }
        
        public static string ResponsesCategory() {
            return ResourceLookup2.GetString("ResponsesCategory", bmz);
        }
        
        public static string AnchorCategoryName() {
            return ResourceLookup2.GetString("AnchorCategoryName", bmz);
        }
        
        public static string ColorNamespaceDescription() {
            return ResourceLookup2.GetString("ColorNamespaceDescription", bmz);
        }
        
        public static string ColorFromRgbDescription() {
            return ResourceLookup2.GetString("ColorFromRgbDescription", bmz);
        }
        
        public static string StringNamespaceDescription() {
            return ResourceLookup2.GetString("StringNamespaceDescription", bmz);
        }
        
        public static string MathNamespaceDescription() {
            return ResourceLookup2.GetString("MathNamespaceDescription", bmz);
        }
        
        public static string RandomNamespaceDescription() {
            return ResourceLookup2.GetString("RandomNamespaceDescription", bmz);
        }
        
        public static string RunNamespaceDescription() {
            return ResourceLookup2.GetString("RunNamespaceDescription", bmz);
        }
        
        public static string DateTimeNamespaceDescription() {
            return ResourceLookup2.GetString("DateTimeNamespaceDescription", bmz);
        }
        
        public static string InfinityKeywordDescription() {
            return ResourceLookup2.GetString("InfinityKeywordDescription", bmz);
        }
        
        public static string NaNKeywordDescription() {
            return ResourceLookup2.GetString("NaNKeywordDescription", bmz);
        }
        
        public static string TrueKeywordDescription() {
            return ResourceLookup2.GetString("TrueKeywordDescription", bmz);
        }
        
        public static string FalseKeywordDescription() {
            return ResourceLookup2.GetString("FalseKeywordDescription", bmz);
        }
        
        public static string GetBomItemOutsideRangeTrace() {
            return ResourceLookup2.GetString("GetBomItemOutsideRangeTrace", bmz);
        }
        
        public static string GetBomItemValidityFalseTrace() {
            return ResourceLookup2.GetString("GetBomItemValidityFalseTrace", bmz);
        }
        
        public static string GetCheckingBomItemRangeTrace() {
            return ResourceLookup2.GetString("GetCheckingBomItemRangeTrace", bmz);
        }
        
        public static string GetCheckingBomItemValidityTrace() {
            return ResourceLookup2.GetString("GetCheckingBomItemValidityTrace", bmz);
        }
        
        public static string GetCheckingComponentRangeTrace() {
            return ResourceLookup2.GetString("GetCheckingComponentRangeTrace", bmz);
        }
        
        public static string GetCheckingComponentValidityTrace() {
            return ResourceLookup2.GetString("GetCheckingComponentValidityTrace", bmz);
        }
        
        public static string GetCollectionNameFormat() {
            return ResourceLookup2.GetString("GetCollectionNameFormat", bmz);
        }
        
        public static string GetComponentOutsideRangeTrace() {
            return ResourceLookup2.GetString("GetComponentOutsideRangeTrace", bmz);
        }
        
        public static string GetComponentValidityFalseTrace() {
            return ResourceLookup2.GetString("GetComponentValidityFalseTrace", bmz);
        }
        
        public static string GetDataSourceCategory() {
            return ResourceLookup2.GetString("GetDataSourceCategory", bmz);
        }
        
        public static string GetDefaultInstanceName() {
            return ResourceLookup2.GetString("GetDefaultInstanceName", bmz);
        }
        
        public static string GetGeneralCategory() {
            return ResourceLookup2.GetString("GetGeneralCategory", bmz);
        }
        
        public static string GetKeyDescription() {
            return ResourceLookup2.GetString("GetKeyDescription", bmz);
        }
        
        public static string GetKeyName() {
            return ResourceLookup2.GetString("GetKeyName", bmz);
        }
        
        public static string GetModelLogExpressionWarnings() {
            return ResourceLookup2.GetString("GetModelLogExpressionWarnings", bmz);
        }
        
        public static string GetModelStateLogExpressionWarningFormat() {
            return ResourceLookup2.GetString("GetModelStateLogExpressionWarningFormat", bmz);
        }
        
        public static string GetModelTallyExpressionWarnings() {
            return ResourceLookup2.GetString("GetModelTallyExpressionWarnings", bmz);
        }
        
        public static string GetModelTallyLogExpressionWarningFormat() {
            return ResourceLookup2.GetString("GetModelTallyLogExpressionWarningFormat", bmz);
        }
        
        public static string GetNotNumericPropertyMessage() {
            return ResourceLookup2.GetString("GetNotNumericPropertyMessage", bmz);
        }
        
        public static string GetPropertiesCategory() {
            return ResourceLookup2.GetString("GetPropertiesCategory", bmz);
        }
        
        public static string GetPropertyValueDescription() {
            return ResourceLookup2.GetString("GetPropertyValueDescription", bmz);
        }
        
        public static string GetPropertyValueName() {
            return ResourceLookup2.GetString("GetPropertyValueName", bmz);
        }
        
        public static string GetResourceText() {
            return ResourceLookup2.GetString("GetResourceText", bmz);
        }
        
        public static string GetStateCategory() {
            return ResourceLookup2.GetString("GetStateCategory", bmz);
        }
        
        public static string GetStateObservationLogExpressionDescription() {
            return ResourceLookup2.GetString("GetStateObservationLogExpressionDescription", bmz);
        }
        
        public static string GetTallyObservationLogExpressionDescription() {
            return ResourceLookup2.GetString("GetTallyObservationLogExpressionDescription", bmz);
        }
        
        public static string GetUnknownPropertyMessage() {
            return ResourceLookup2.GetString("GetUnknownPropertyMessage", bmz);
        }
        
        public static string GetValueDescription() {
            return ResourceLookup2.GetString("GetValueDescription", bmz);
        }
        
        public static string GetValueName() {
            return ResourceLookup2.GetString("GetValueName", bmz);
        }
        
        public static string Gf() {
            return ResourceLookup2.GetString("Gf", bmz);
        }
        
        public static string Gg() {
            return ResourceLookup2.GetString("Gg", bmz);
        }
        
        public static string Gj() {
            return ResourceLookup2.GetString("Gj", bmz);
        }
        
        public static string Gk() {
            return ResourceLookup2.GetString("Gk", bmz);
        }
        
        public static string Gl() {
            return ResourceLookup2.GetString("Gl", bmz);
        }
        
        public static string Gp() {
            return ResourceLookup2.GetString("Gp", bmz);
        }
        
        public static string Gr() {
            return ResourceLookup2.GetString("Gr", bmz);
        }
        
        public static string GridUnitPropertyDescription() {
            return ResourceLookup2.GetString("GridUnitPropertyDescription", bmz);
        }
        
        public static string GridUnitPropertyDisplayName() {
            return ResourceLookup2.GetString("GridUnitPropertyDisplayName", bmz);
        }
        
        public static string GroupAlreadyLinked() {
            return ResourceLookup2.GetString("GroupAlreadyLinked", bmz);
        }
        
        public static string GroupName_Table_Name() {
            return ResourceLookup2.GetString("GroupName_Table_Name", bmz);
        }
        
        public static string Gs() {
            return ResourceLookup2.GetString("Gs", bmz);
        }
        
        public static string Gt() {
            return ResourceLookup2.GetString("Gt", bmz);
        }
        
        public static string Gu() {
            return ResourceLookup2.GetString("Gu", bmz);
        }
        
        public static string Gv() {
            return ResourceLookup2.GetString("Gv", bmz);
        }
        
        public static string Gw() {
            return ResourceLookup2.GetString("Gw", bmz);
        }
        
        public static string Gy() {
            return ResourceLookup2.GetString("Gy", bmz);
        }
        
        public static string HO() {
            return ResourceLookup2.GetString("HO", bmz);
        }
        
        public static string HP() {
            return ResourceLookup2.GetString("HP", bmz);
        }
        
        public static string HeightDescription() {
            return ResourceLookup2.GetString("HeightDescription", bmz);
        }
        
        public static string HeightDisplayName() {
            return ResourceLookup2.GetString("HeightDisplayName", bmz);
        }
        
        public static string HeightParameterDescription() {
            return ResourceLookup2.GetString("HeightParameterDescription", bmz);
        }
        
        public static string HeightRateParameterDescription() {
            return ResourceLookup2.GetString("HeightRateParameterDescription", bmz);
        }
        
        public static string HiddenHelp() {
            return ResourceLookup2.GetString("HiddenHelp", bmz);
        }
        
        public static string HiddenLabel() {
            return ResourceLookup2.GetString("HiddenLabel", bmz);
        }
        
        public static string Hp() {
            return ResourceLookup2.GetString("Hp", bmz);
        }
        
        public static string IN() {
            return ResourceLookup2.GetString("IN", bmz);
        }
        
        public static string IconHelp() {
            return ResourceLookup2.GetString("IconHelp", bmz);
        }
        
        public static string IconLabel() {
            return ResourceLookup2.GetString("IconLabel", bmz);
        }
        
        public static string IdleCostRateDescription() {
            return ResourceLookup2.GetString("IdleCostRateDescription", bmz);
        }
        
        public static string IdleCostRateDisplayName() {
            return ResourceLookup2.GetString("IdleCostRateDisplayName", bmz);
        }
        
        public static string IgnoreZeroValuesDescription() {
            return ResourceLookup2.GetString("IgnoreZeroValuesDescription", bmz);
        }
        
        public static string IgnoreZeroValuesPropertyName() {
            return ResourceLookup2.GetString("IgnoreZeroValuesPropertyName", bmz);
        }
        
        public static string ImportBindingFormat() {
            return ResourceLookup2.GetString("ImportBindingFormat", bmz);
        }
        
        public static string ImportBindingWithConfigurationFormat() {
            return ResourceLookup2.GetString("ImportBindingWithConfigurationFormat", bmz);
        }
        
        public static string ImportFailedFormat() {
            return ResourceLookup2.GetString("ImportFailedFormat", bmz);
        }
        
        public static string ImportSucceededFormat() {
            return ResourceLookup2.GetString("ImportSucceededFormat", bmz);
        }
        
        public static string ImportersGroupName() {
            return ResourceLookup2.GetString("ImportersGroupName", bmz);
        }
        
        public static string ImportingTablesFormat() {
            return ResourceLookup2.GetString("ImportingTablesFormat", bmz);
        }
        
        public static string IncludeInPlanDescription() {
            return ResourceLookup2.GetString("IncludeInPlanDescription", bmz);
        }
        
        public static string IncludeInPlanDisplayName() {
            return ResourceLookup2.GetString("IncludeInPlanDisplayName", bmz);
        }
        
        public static string IncompatibleListType() {
            return ResourceLookup2.GetString("IncompatibleListType", bmz);
        }
        
        public static string IncompatibleStateDataType() {
            return ResourceLookup2.GetString("IncompatibleStateDataType", bmz);
        }
        
        public static string IncompatibleStateUnitType() {
            return ResourceLookup2.GetString("IncompatibleStateUnitType", bmz);
        }
        
        public static string IncompleteFunction() {
            return ResourceLookup2.GetString("IncompleteFunction", bmz);
        }
        
        public static string IncompleteReference() {
            return ResourceLookup2.GetString("IncompleteReference", bmz);
        }
        
        public static string IncompleteRowReference() {
            return ResourceLookup2.GetString("IncompleteRowReference", bmz);
        }
        
        public static string IndexOutOfRange {
            get {
                return ResourceLookup2.GetString("IndexOutOfRange", bmz);
            }
        }
        
        public static string IndexOutOfRangeMessage() {
            return ResourceLookup2.GetString("IndexOutOfRangeMessage", bmz);
        }
        
        public static string IndexRequired() {
            return ResourceLookup2.GetString("IndexRequired", bmz);
        }
        
        public static string IndexRequiredForMatrix() {
            return ResourceLookup2.GetString("IndexRequiredForMatrix", bmz);
        }
        
        public static string IndexingRequiresAgent() {
            return ResourceLookup2.GetString("IndexingRequiresAgent", bmz);
        }
        
        public static string InheritanceChain() {
            return ResourceLookup2.GetString("InheritanceChain", bmz);
        }
        
        public static string InitialCapacityDescription() {
            return ResourceLookup2.GetString("InitialCapacityDescription", bmz);
        }
        
        public static string InitialCapacityDisplayName() {
            return ResourceLookup2.GetString("InitialCapacityDisplayName", bmz);
        }
        
        public static string InitialCategory() {
            return ResourceLookup2.GetString("InitialCategory", bmz);
        }
        
        public static string InitialCostDescription() {
            return ResourceLookup2.GetString("InitialCostDescription", bmz);
        }
        
        public static string InitialCostDisplayName() {
            return ResourceLookup2.GetString("InitialCostDisplayName", bmz);
        }
        
        public static string InitialCostRateDescription() {
            return ResourceLookup2.GetString("InitialCostRateDescription", bmz);
        }
        
        public static string InitialCostRateDisplayName() {
            return ResourceLookup2.GetString("InitialCostRateDisplayName", bmz);
        }
        
        public static string InitialHeadingDescription() {
            return ResourceLookup2.GetString("InitialHeadingDescription", bmz);
        }
        
        public static string InitialHeadingName() {
            return ResourceLookup2.GetString("InitialHeadingName", bmz);
        }
        
        public static string InitialPitchDescription() {
            return ResourceLookup2.GetString("InitialPitchDescription", bmz);
        }
        
        public static string InitialPitchName() {
            return ResourceLookup2.GetString("InitialPitchName", bmz);
        }
        
        public static string InitialQuantityPropertyDescription() {
            return ResourceLookup2.GetString("InitialQuantityPropertyDescription", bmz);
        }
        
        public static string InitialQuantityPropertyTitle() {
            return ResourceLookup2.GetString("InitialQuantityPropertyTitle", bmz);
        }
        
        public static string InitialRateDescription {
            get {
                return ResourceLookup2.GetString("InitialRateDescription", bmz);
            }
        }
        
        public static string InitialRateDisplayName {
            get {
                return ResourceLookup2.GetString("InitialRateDisplayName", bmz);
            }
        }
        
        public static string InitialRollDescription() {
            return ResourceLookup2.GetString("InitialRollDescription", bmz);
        }
        
        public static string InitialRollName() {
            return ResourceLookup2.GetString("InitialRollName", bmz);
        }
        
        public static string InitialStateCategory() {
            return ResourceLookup2.GetString("InitialStateCategory", bmz);
        }
        
        public static string InitialThresholdValueDescription() {
            return ResourceLookup2.GetString("InitialThresholdValueDescription", bmz);
        }
        
        public static string InitialThresholdValueDisplayName() {
            return ResourceLookup2.GetString("InitialThresholdValueDisplayName", bmz);
        }
        
        public static string InitialTotalCapacityDescription() {
            return ResourceLookup2.GetString("InitialTotalCapacityDescription", bmz);
        }
        
        public static string InitialTotalCapacityDisplayName() {
            return ResourceLookup2.GetString("InitialTotalCapacityDisplayName", bmz);
        }
        
        public static string InitialValueCategory {
            get {
                return ResourceLookup2.GetString("InitialValueCategory", bmz);
            }
        }
        
        public static string InitialValueHelp() {
            return ResourceLookup2.GetString("InitialValueHelp", bmz);
        }
        
        public static string InitialValueLabel() {
            return ResourceLookup2.GetString("InitialValueLabel", bmz);
        }
        
        public static string InitialVolumeCapacityDescription() {
            return ResourceLookup2.GetString("InitialVolumeCapacityDescription", bmz);
        }
        
        public static string InitialVolumeCapacityDisplayName() {
            return ResourceLookup2.GetString("InitialVolumeCapacityDisplayName", bmz);
        }
        
        public static string InitialWeightCapacityDescription() {
            return ResourceLookup2.GetString("InitialWeightCapacityDescription", bmz);
        }
        
        public static string InitialWeightCapacityDisplayName() {
            return ResourceLookup2.GetString("InitialWeightCapacityDisplayName", bmz);
        }
        
        public static string InitialXDescription() {
            return ResourceLookup2.GetString("InitialXDescription", bmz);
        }
        
        public static string InitialXName() {
            return ResourceLookup2.GetString("InitialXName", bmz);
        }
        
        public static string InitialYDescription() {
            return ResourceLookup2.GetString("InitialYDescription", bmz);
        }
        
        public static string InitialYName() {
            return ResourceLookup2.GetString("InitialYName", bmz);
        }
        
        public static string InitialZDescription() {
            return ResourceLookup2.GetString("InitialZDescription", bmz);
        }
        
        public static string InitialZName() {
            return ResourceLookup2.GetString("InitialZName", bmz);
        }
        
        public static string InitiallyEnabledDescription() {
            return ResourceLookup2.GetString("InitiallyEnabledDescription", bmz);
        }
        
        public static string InitiallyEnabledDisplayName() {
            return ResourceLookup2.GetString("InitiallyEnabledDisplayName", bmz);
        }
        
        public static string InlineProcessBreakpointProblemMessage() {
            return ResourceLookup2.GetString("InlineProcessBreakpointProblemMessage", bmz);
        }
        
        public static string InlineProcessBreakpointProblemTitle() {
            return ResourceLookup2.GetString("InlineProcessBreakpointProblemTitle", bmz);
        }
        
        public static string InputArgumentDescriptionDescription() {
            return ResourceLookup2.GetString("InputArgumentDescriptionDescription", bmz);
        }
        
        public static string InputArgumentDescriptionDisplayName() {
            return ResourceLookup2.GetString("InputArgumentDescriptionDisplayName", bmz);
        }
        
        public static string InputArgumentNameDescription() {
            return ResourceLookup2.GetString("InputArgumentNameDescription", bmz);
        }
        
        public static string InputArgumentNameDisplayName() {
            return ResourceLookup2.GetString("InputArgumentNameDisplayName", bmz);
        }
        
        public static string InputArgumentStateVariableDescription() {
            return ResourceLookup2.GetString("InputArgumentStateVariableDescription", bmz);
        }
        
        public static string InputArgumentStateVariableDisplayName() {
            return ResourceLookup2.GetString("InputArgumentStateVariableDisplayName", bmz);
        }
        
        public static string InputArgumentsDescription() {
            return ResourceLookup2.GetString("InputArgumentsDescription", bmz);
        }
        
        public static string InputArgumentsDisplayName() {
            return ResourceLookup2.GetString("InputArgumentsDisplayName", bmz);
        }
        
        public static string InputCountMismatch {
            get {
                return ResourceLookup2.GetString("InputCountMismatch", bmz);
            }
        }
        
        public static string InputUncertaintyReplicationMismatch() {
            return ResourceLookup2.GetString("InputUncertaintyReplicationMismatch", bmz);
        }
        
        public static string IntegerStateDescription() {
            return ResourceLookup2.GetString("IntegerStateDescription", bmz);
        }
        
        public static string IntegerStateName() {
            return ResourceLookup2.GetString("IntegerStateName", bmz);
        }
        
        public static string InteractionHelp() {
            return ResourceLookup2.GetString("InteractionHelp", bmz);
        }
        
        public static string InteractionLabel() {
            return ResourceLookup2.GetString("InteractionLabel", bmz);
        }
        
        public static string InterruptibleDescription {
            get {
                return ResourceLookup2.GetString("InterruptibleDescription", bmz);
            }
        }
        
        public static string InterruptibleDisplayName {
            get {
                return ResourceLookup2.GetString("InterruptibleDisplayName", bmz);
            }
        }
        
        public static string InvalidArgumentRange {
            get {
                return ResourceLookup2.GetString("InvalidArgumentRange", bmz);
            }
        }
        
        public static string InvalidBooleanValue() {
            return ResourceLookup2.GetString("InvalidBooleanValue", bmz);
        }
        
        public static string InvalidConstantForInitializeValue() {
            return ResourceLookup2.GetString("InvalidConstantForInitializeValue", bmz);
        }
        
        public static string InvalidConversion() {
            return ResourceLookup2.GetString("InvalidConversion", bmz);
        }
        
        public static string InvalidExpression() {
            return ResourceLookup2.GetString("InvalidExpression", bmz);
        }
        
        public static string InvalidListTypeFormat {
            get {
                return ResourceLookup2.GetString("InvalidListTypeFormat", bmz);
            }
        }
        
        public static string InvalidNumericValue() {
            return ResourceLookup2.GetString("InvalidNumericValue", bmz);
        }
        
        public static string InvalidProbability() {
            return ResourceLookup2.GetString("InvalidProbability", bmz);
        }
        
        public static string InvalidReference() {
            return ResourceLookup2.GetString("InvalidReference", bmz);
        }
        
        public static string InvalidReferenceFormat() {
            return ResourceLookup2.GetString("InvalidReferenceFormat", bmz);
        }
        
        public static string InvalidResourceCount() {
            return ResourceLookup2.GetString("InvalidResourceCount", bmz);
        }
        
        public static string InvalidResourceCountInObject() {
            return ResourceLookup2.GetString("InvalidResourceCountInObject", bmz);
        }
        
        public static string InvalidRowReferenceFormat() {
            return ResourceLookup2.GetString("InvalidRowReferenceFormat", bmz);
        }
        
        public static string InvalidSelectionRuleReference() {
            return ResourceLookup2.GetString("InvalidSelectionRuleReference", bmz);
        }
        
        public static string InvalidStringFormat {
            get {
                return ResourceLookup2.GetString("InvalidStringFormat", bmz);
            }
        }
        
        public static string InvalidTableColumnFormat() {
            return ResourceLookup2.GetString("InvalidTableColumnFormat", bmz);
        }
        
        public static string InvalidTableKeyError {
            get {
                return ResourceLookup2.GetString("InvalidTableKeyError", bmz);
            }
        }
        
        public static string InvalidTableName() {
            return ResourceLookup2.GetString("InvalidTableName", bmz);
        }
        
        public static string InvalidTaskDependencyNotificationTypeDescription() {
            return ResourceLookup2.GetString("InvalidTaskDependencyNotificationTypeDescription", bmz);
        }
        
        public static string InvalidTaskDependencyNotificationTypeDisplayName() {
            return ResourceLookup2.GetString("InvalidTaskDependencyNotificationTypeDisplayName", bmz);
        }
        
        public static string InvalidUnits() {
            return ResourceLookup2.GetString("InvalidUnits", bmz);
        }
        
        public static string InvalidUnitsInObject() {
            return ResourceLookup2.GetString("InvalidUnitsInObject", bmz);
        }
        
        public static string InvalidValueForParameter {
            get {
                return ResourceLookup2.GetString("InvalidValueForParameter", bmz);
            }
        }
        
        public static string InventoryImage() {
            return ResourceLookup2.GetString("InventoryImage", bmz);
        }
        
        public static string InventoryReviewLogColumnDescription() {
            return ResourceLookup2.GetString("InventoryReviewLogColumnDescription", bmz);
        }
        
        public static string InventoryReviewNameNotAllowedContent() {
            return ResourceLookup2.GetString("InventoryReviewNameNotAllowedContent", bmz);
        }
        
        public static string InventoryReviewNameNotAllowedHeader() {
            return ResourceLookup2.GetString("InventoryReviewNameNotAllowedHeader", bmz);
        }
        
        public static string InventorySiteType() {
            return ResourceLookup2.GetString("InventorySiteType", bmz);
        }
        
        public static string InventorySiteType_Description() {
            return ResourceLookup2.GetString("InventorySiteType_Description", bmz);
        }
        
        public static string Io() {
            return ResourceLookup2.GetString("Io", bmz);
        }
        
        public static string ItemAlreadyLinked() {
            return ResourceLookup2.GetString("ItemAlreadyLinked", bmz);
        }
        
        public static string ItemNotFound() {
            return ResourceLookup2.GetString("ItemNotFound", bmz);
        }
        
        public static string JC() {
            return ResourceLookup2.GetString("JC", bmz);
        }
        
        public static string JD() {
            return ResourceLookup2.GetString("JD", bmz);
        }
        
        public static string JE() {
            return ResourceLookup2.GetString("JE", bmz);
        }
        
        public static string JF() {
            return ResourceLookup2.GetString("JF", bmz);
        }
        
        public static string JG() {
            return ResourceLookup2.GetString("JG", bmz);
        }
        
        public static string JH() {
            return ResourceLookup2.GetString("JH", bmz);
        }
        
        public static string JJ() {
            return ResourceLookup2.GetString("JJ", bmz);
        }
        
        public static string JK() {
            return ResourceLookup2.GetString("JK", bmz);
        }
        
        public static string JL() {
            return ResourceLookup2.GetString("JL", bmz);
        }
        
        public static string JM() {
            return ResourceLookup2.GetString("JM", bmz);
        }
        
        public static string JN() {
            return ResourceLookup2.GetString("JN", bmz);
        }
        
        public static string JO() {
            return ResourceLookup2.GetString("JO", bmz);
        }
        
        public static string JP() {
            return ResourceLookup2.GetString("JP", bmz);
        }
        
        public static string JQ() {
            return ResourceLookup2.GetString("JQ", bmz);
        }
        
        public static string JT() {
            return ResourceLookup2.GetString("JT", bmz);
        }
        
        public static string JV() {
            return ResourceLookup2.GetString("JV", bmz);
        }
        
        public static string JY() {
            return ResourceLookup2.GetString("JY", bmz);
        }
        
        public static string JZ() {
            return ResourceLookup2.GetString("JZ", bmz);
        }
        
        public static string Jc() {
            return ResourceLookup2.GetString("Jc", bmz);
        }
        
        public static string Jd() {
            return ResourceLookup2.GetString("Jd", bmz);
        }
        
        public static string Je() {
            return ResourceLookup2.GetString("Je", bmz);
        }
        
        public static string Jf() {
            return ResourceLookup2.GetString("Jf", bmz);
        }
        
        public static string Jg() {
            return ResourceLookup2.GetString("Jg", bmz);
        }
        
        public static string Jh() {
            return ResourceLookup2.GetString("Jh", bmz);
        }
        
        public static string Ji() {
            return ResourceLookup2.GetString("Ji", bmz);
        }
        
        public static string Jj() {
            return ResourceLookup2.GetString("Jj", bmz);
        }
        
        public static string Jk() {
            return ResourceLookup2.GetString("Jk", bmz);
        }
        
        public static string Jl() {
            return ResourceLookup2.GetString("Jl", bmz);
        }
        
        public static string Jm() {
            return ResourceLookup2.GetString("Jm", bmz);
        }
        
        public static string Jn() {
            return ResourceLookup2.GetString("Jn", bmz);
        }
        
        public static string Jo() {
            return ResourceLookup2.GetString("Jo", bmz);
        }
        
        public static string Jp() {
            return ResourceLookup2.GetString("Jp", bmz);
        }
        
        public static string Jr() {
            return ResourceLookup2.GetString("Jr", bmz);
        }
        
        public static string Js() {
            return ResourceLookup2.GetString("Js", bmz);
        }
        
        public static string Jt() {
            return ResourceLookup2.GetString("Jt", bmz);
        }
        
        public static string Jx() {
            return ResourceLookup2.GetString("Jx", bmz);
        }
        
        public static string Jz() {
            return ResourceLookup2.GetString("Jz", bmz);
        }
        
        public static string KP() {
            return ResourceLookup2.GetString("KP", bmz);
        }
        
        public static string KQ() {
            return ResourceLookup2.GetString("KQ", bmz);
        }
        
        public static string KV() {
            return ResourceLookup2.GetString("KV", bmz);
        }
        
        public static string KZ() {
            return ResourceLookup2.GetString("KZ", bmz);
        }
        
        public static string KeyColumnRequired() {
            return ResourceLookup2.GetString("KeyColumnRequired", bmz);
        }
        
        public static string Ko() {
            return ResourceLookup2.GetString("Ko", bmz);
        }
        
        public static string Kp() {
            return ResourceLookup2.GetString("Kp", bmz);
        }
        
        public static string Kq() {
            return ResourceLookup2.GetString("Kq", bmz);
        }
        
        public static string Kv() {
            return ResourceLookup2.GetString("Kv", bmz);
        }
        
        public static string Kw() {
            return ResourceLookup2.GetString("Kw", bmz);
        }
        
        public static string LA() {
            return ResourceLookup2.GetString("LA", bmz);
        }
        
        public static string LF() {
            return ResourceLookup2.GetString("LF", bmz);
        }
        
        public static string LH() {
            return ResourceLookup2.GetString("LH", bmz);
        }
        
        public static string LI() {
            return ResourceLookup2.GetString("LI", bmz);
        }
        
        public static string LK() {
            return ResourceLookup2.GetString("LK", bmz);
        }
        
        public static string LO() {
            return ResourceLookup2.GetString("LO", bmz);
        }
        
        public static string LP() {
            return ResourceLookup2.GetString("LP", bmz);
        }
        
        public static string La() {
            return ResourceLookup2.GetString("La", bmz);
        }
        
        public static string Layout() {
            return ResourceLookup2.GetString("Layout", bmz);
        }
        
        public static string Le() {
            return ResourceLookup2.GetString("Le", bmz);
        }
        
        public static string LengthDescription() {
            return ResourceLookup2.GetString("LengthDescription", bmz);
        }
        
        public static string LengthDisplayName() {
            return ResourceLookup2.GetString("LengthDisplayName", bmz);
        }
        
        public static string LengthParameterDescription() {
            return ResourceLookup2.GetString("LengthParameterDescription", bmz);
        }
        
        public static string LengthRateParameterDescription() {
            return ResourceLookup2.GetString("LengthRateParameterDescription", bmz);
        }
        
        public static string Lf() {
            return ResourceLookup2.GetString("Lf", bmz);
        }
        
        public static string Lg() {
            return ResourceLookup2.GetString("Lg", bmz);
        }
        
        public static string Lh() {
            return ResourceLookup2.GetString("Lh", bmz);
        }
        
        public static string LibraryVisibilityHelp() {
            return ResourceLookup2.GetString("LibraryVisibilityHelp", bmz);
        }
        
        public static string LibraryVisibilityLabel() {
            return ResourceLookup2.GetString("LibraryVisibilityLabel", bmz);
        }
        
        public static System.Drawing.Bitmap Link {
            get {
                return (System.Drawing.Bitmap)ResourceLookup2.GetObject("Link", bmz);
            }
        }
        
        public static string LinkPropertyClassName() {
            return ResourceLookup2.GetString("LinkPropertyClassName", bmz);
        }
        
        public static string LinkPropertyDescription() {
            return ResourceLookup2.GetString("LinkPropertyDescription", bmz);
        }
        
        public static string ListKeywordDescription() {
            return ResourceLookup2.GetString("ListKeywordDescription", bmz);
        }
        
        public static string ListOwnerNotObject() {
            return ResourceLookup2.GetString("ListOwnerNotObject", bmz);
        }
        
        public static string ListParameterNotAllowed() {
            return ResourceLookup2.GetString("ListParameterNotAllowed", bmz);
        }
        
        public static string Lo() {
            return ResourceLookup2.GetString("Lo", bmz);
        }
        
        public static string LoadActionHelp() {
            return ResourceLookup2.GetString("LoadActionHelp", bmz);
        }
        
        public static string LoadActionLabel() {
            return ResourceLookup2.GetString("LoadActionLabel", bmz);
        }
        
        public static string LocationsSection {
            get {
                return ResourceLookup2.GetString("LocationsSection", bmz);
            }
        }
        
        public static string LockedHelp() {
            return ResourceLookup2.GetString("LockedHelp", bmz);
        }
        
        public static string LockedLabel() {
            return ResourceLookup2.GetString("LockedLabel", bmz);
        }
        
        public static string LogExpressionClassDescription() {
            return ResourceLookup2.GetString("LogExpressionClassDescription", bmz);
        }
        
        public static string LogExpressionClassName() {
            return ResourceLookup2.GetString("LogExpressionClassName", bmz);
        }
        
        public static string LogInventoryReviewsPropertyDescription() {
            return ResourceLookup2.GetString("LogInventoryReviewsPropertyDescription", bmz);
        }
        
        public static string LogInventoryReviewsPropertyTitle() {
            return ResourceLookup2.GetString("LogInventoryReviewsPropertyTitle", bmz);
        }
        
        public static string LogResourceUsageDescription() {
            return ResourceLookup2.GetString("LogResourceUsageDescription", bmz);
        }
        
        public static string LogResourceUsageDisplayName() {
            return ResourceLookup2.GetString("LogResourceUsageDisplayName", bmz);
        }
        
        public static string LogTasksDescription() {
            return ResourceLookup2.GetString("LogTasksDescription", bmz);
        }
        
        public static string LogTasksDisplayName() {
            return ResourceLookup2.GetString("LogTasksDisplayName", bmz);
        }
        
        public static string LoggingCategory() {
            return ResourceLookup2.GetString("LoggingCategory", bmz);
        }
        
        public static string Logic {
            get {
                return ResourceLookup2.GetString("Logic", bmz);
            }
        }
        
        public static string LogicCategory() {
            return ResourceLookup2.GetString("LogicCategory", bmz);
        }
        
        public static string LoopbackBranchTypeDescription() {
            return ResourceLookup2.GetString("LoopbackBranchTypeDescription", bmz);
        }
        
        public static string LoopbackBranchTypeDisplayName() {
            return ResourceLookup2.GetString("LoopbackBranchTypeDisplayName", bmz);
        }
        
        public static string LoopbackBranchesDescription() {
            return ResourceLookup2.GetString("LoopbackBranchesDescription", bmz);
        }
        
        public static string LoopbackBranchesDisplayName() {
            return ResourceLookup2.GetString("LoopbackBranchesDisplayName", bmz);
        }
        
        public static string LoopbackConditionOrProbabilityDescription() {
            return ResourceLookup2.GetString("LoopbackConditionOrProbabilityDescription", bmz);
        }
        
        public static string LoopbackConditionOrProbabilityDisplayName() {
            return ResourceLookup2.GetString("LoopbackConditionOrProbabilityDisplayName", bmz);
        }
        
        public static string LoopbackFromTaskIdNumberDescription() {
            return ResourceLookup2.GetString("LoopbackFromTaskIdNumberDescription", bmz);
        }
        
        public static string LoopbackFromTaskIdNumberDisplayName() {
            return ResourceLookup2.GetString("LoopbackFromTaskIdNumberDisplayName", bmz);
        }
        
        public static string LoopbackFromTaskSequenceNumberDescription() {
            return ResourceLookup2.GetString("LoopbackFromTaskSequenceNumberDescription", bmz);
        }
        
        public static string LoopbackFromTaskSequenceNumberDisplayName() {
            return ResourceLookup2.GetString("LoopbackFromTaskSequenceNumberDisplayName", bmz);
        }
        
        public static string LoopbackGroupName() {
            return ResourceLookup2.GetString("LoopbackGroupName", bmz);
        }
        
        public static string LoopbackToTaskIdNumberDescription() {
            return ResourceLookup2.GetString("LoopbackToTaskIdNumberDescription", bmz);
        }
        
        public static string LoopbackToTaskIdNumberDisplayName() {
            return ResourceLookup2.GetString("LoopbackToTaskIdNumberDisplayName", bmz);
        }
        
        public static string LoopbackToTaskSequenceNumberDescription() {
            return ResourceLookup2.GetString("LoopbackToTaskSequenceNumberDescription", bmz);
        }
        
        public static string LoopbackToTaskSequenceNumberDisplayName() {
            return ResourceLookup2.GetString("LoopbackToTaskSequenceNumberDisplayName", bmz);
        }
        
        public static string Ly() {
            return ResourceLookup2.GetString("Ly", bmz);
        }
        
        public static string MB() {
            return ResourceLookup2.GetString("MB", bmz);
        }
        
        public static string MC() {
            return ResourceLookup2.GetString("MC", bmz);
        }
        
        public static string MD() {
            return ResourceLookup2.GetString("MD", bmz);
        }
        
        public static string MP() {
            return ResourceLookup2.GetString("MP", bmz);
        }
        
        public static string MQ() {
            return ResourceLookup2.GetString("MQ", bmz);
        }
        
        public static string MR() {
            return ResourceLookup2.GetString("MR", bmz);
        }
        
        public static string MS() {
            return ResourceLookup2.GetString("MS", bmz);
        }
        
        public static string MV() {
            return ResourceLookup2.GetString("MV", bmz);
        }
        
        public static string MZ() {
            return ResourceLookup2.GetString("MZ", bmz);
        }
        
        public static string MainCategory() {
            return ResourceLookup2.GetString("MainCategory", bmz);
        }
        
        public static string MainCategoryName() {
            return ResourceLookup2.GetString("MainCategoryName", bmz);
        }
        
        public static string MatchConditionDescription() {
            return ResourceLookup2.GetString("MatchConditionDescription", bmz);
        }
        
        public static string MatchConditionName() {
            return ResourceLookup2.GetString("MatchConditionName", bmz);
        }
        
        public static string MatchingRule() {
            return ResourceLookup2.GetString("MatchingRule", bmz);
        }
        
        public static string MatchingRule_Description() {
            return ResourceLookup2.GetString("MatchingRule_Description", bmz);
        }
        
        public static string MaterialAvailabilityCheckTrace() {
            return ResourceLookup2.GetString("MaterialAvailabilityCheckTrace", bmz);
        }
        
        public static string MaterialConsumptionTypeDescription() {
            return ResourceLookup2.GetString("MaterialConsumptionTypeDescription", bmz);
        }
        
        public static string MaterialConsumptionTypeDisplayName() {
            return ResourceLookup2.GetString("MaterialConsumptionTypeDisplayName", bmz);
        }
        
        public static string MaterialName() {
            return ResourceLookup2.GetString("MaterialName", bmz);
        }
        
        public static string MaterialNamePropertyDescription() {
            return ResourceLookup2.GetString("MaterialNamePropertyDescription", bmz);
        }
        
        public static string MaterialNamePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("MaterialNamePropertyDisplayName", bmz);
            }
        }
        
        public static string MaterialNamePropertyTitle() {
            return ResourceLookup2.GetString("MaterialNamePropertyTitle", bmz);
        }
        
        public static string MaterialName_Description() {
            return ResourceLookup2.GetString("MaterialName_Description", bmz);
        }
        
        public static string MaterialProductionTypeDescription() {
            return ResourceLookup2.GetString("MaterialProductionTypeDescription", bmz);
        }
        
        public static string MaterialProductionTypeDisplayName() {
            return ResourceLookup2.GetString("MaterialProductionTypeDisplayName", bmz);
        }
        
        public static string MaterialUnavailableTrace() {
            return ResourceLookup2.GetString("MaterialUnavailableTrace", bmz);
        }
        
        public static string MaterialUsageLogColumnDescription() {
            return ResourceLookup2.GetString("MaterialUsageLogColumnDescription", bmz);
        }
        
        public static string MaterialUsageNameNotAllowedContent() {
            return ResourceLookup2.GetString("MaterialUsageNameNotAllowedContent", bmz);
        }
        
        public static string MaterialUsageNameNotAllowedHeader() {
            return ResourceLookup2.GetString("MaterialUsageNameNotAllowedHeader", bmz);
        }
        
        public static string MaterialsCategoryName() {
            return ResourceLookup2.GetString("MaterialsCategoryName", bmz);
        }
        
        public static string MatrixCellArgumentsDescription {
            get {
                return ResourceLookup2.GetString("MatrixCellArgumentsDescription", bmz);
            }
        }
        
        public static string Mb() {
            return ResourceLookup2.GetString("Mb", bmz);
        }
        
        public static string Mc() {
            return ResourceLookup2.GetString("Mc", bmz);
        }
        
        public static string Md() {
            return ResourceLookup2.GetString("Md", bmz);
        }
        
        public static string MeanIntervalFormat() {
            return ResourceLookup2.GetString("MeanIntervalFormat", bmz);
        }
        
        public static string MemberMatchExpression() {
            return ResourceLookup2.GetString("MemberMatchExpression", bmz);
        }
        
        public static string MemberMatchExpression_Description() {
            return ResourceLookup2.GetString("MemberMatchExpression_Description", bmz);
        }
        
        public static string MemberQueue_Description() {
            return ResourceLookup2.GetString("MemberQueue_Description", bmz);
        }
        
        public static string MemberRankingExpression() {
            return ResourceLookup2.GetString("MemberRankingExpression", bmz);
        }
        
        public static string MemberRankingExpression_Description() {
            return ResourceLookup2.GetString("MemberRankingExpression_Description", bmz);
        }
        
        public static string MemberRankingRule() {
            return ResourceLookup2.GetString("MemberRankingRule", bmz);
        }
        
        public static string MemberRankingRule_Description() {
            return ResourceLookup2.GetString("MemberRankingRule_Description", bmz);
        }
        
        public static string MisplacedComma() {
            return ResourceLookup2.GetString("MisplacedComma", bmz);
        }
        
        public static string MissingNameAfterSpecifier() {
            return ResourceLookup2.GetString("MissingNameAfterSpecifier", bmz);
        }
        
        public static string MissingPredecessor() {
            return ResourceLookup2.GetString("MissingPredecessor", bmz);
        }
        
        public static string MissingSuccessor() {
            return ResourceLookup2.GetString("MissingSuccessor", bmz);
        }
        
        public static string Mm() {
            return ResourceLookup2.GetString("Mm", bmz);
        }
        
        public static string ModelLoadFailedFormat() {
            return ResourceLookup2.GetString("ModelLoadFailedFormat", bmz);
        }
        
        public static string ModelNameHelp() {
            return ResourceLookup2.GetString("ModelNameHelp", bmz);
        }
        
        public static string ModelNameLabel() {
            return ResourceLookup2.GetString("ModelNameLabel", bmz);
        }
        
        public static string ModelValidationErrors() {
            return ResourceLookup2.GetString("ModelValidationErrors", bmz);
        }
        
        public static string MonitorDescription() {
            return ResourceLookup2.GetString("MonitorDescription", bmz);
        }
        
        public static string MonitorFiringEventTrace() {
            return ResourceLookup2.GetString("MonitorFiringEventTrace", bmz);
        }
        
        public static string MonitorThresholdCrossTrace() {
            return ResourceLookup2.GetString("MonitorThresholdCrossTrace", bmz);
        }
        
        public static string MonitorTypeDescription() {
            return ResourceLookup2.GetString("MonitorTypeDescription", bmz);
        }
        
        public static string MonitorTypeDisplayName() {
            return ResourceLookup2.GetString("MonitorTypeDisplayName", bmz);
        }
        
        public static string MonitorValueChangeTrace() {
            return ResourceLookup2.GetString("MonitorValueChangeTrace", bmz);
        }
        
        public static string MonitoredInitialThresholdValueDescription() {
            return ResourceLookup2.GetString("MonitoredInitialThresholdValueDescription", bmz);
        }
        
        public static string MonitoredInitialThresholdValueDisplayName() {
            return ResourceLookup2.GetString("MonitoredInitialThresholdValueDisplayName", bmz);
        }
        
        public static string MonitoredStateVariablesDescription() {
            return ResourceLookup2.GetString("MonitoredStateVariablesDescription", bmz);
        }
        
        public static string MonitoredStateVariablesDisplayName() {
            return ResourceLookup2.GetString("MonitoredStateVariablesDisplayName", bmz);
        }
        
        public static string MoveStepBeginMessage {
            get {
                return ResourceLookup2.GetString("MoveStepBeginMessage", bmz);
            }
        }
        
        public static string MoveStepEndMessaggeNodeNoEligibleVisits {
            get {
                return ResourceLookup2.GetString("MoveStepEndMessaggeNodeNoEligibleVisits", bmz);
            }
        }
        
        public static string MoveStepEndMessaggeVisitFound {
            get {
                return ResourceLookup2.GetString("MoveStepEndMessaggeVisitFound", bmz);
            }
        }
        
        public static string MoveStepLoadingTransporterMessage {
            get {
                return ResourceLookup2.GetString("MoveStepLoadingTransporterMessage", bmz);
            }
        }
        
        public static string MovementRateInvalid() {
            return ResourceLookup2.GetString("MovementRateInvalid", bmz);
        }
        
        public static string Mp() {
            return ResourceLookup2.GetString("Mp", bmz);
        }
        
        public static string Mq() {
            return ResourceLookup2.GetString("Mq", bmz);
        }
        
        public static string Mr() {
            return ResourceLookup2.GetString("Mr", bmz);
        }
        
        public static string MustSimultaneouslyBatch() {
            return ResourceLookup2.GetString("MustSimultaneouslyBatch", bmz);
        }
        
        public static string MustSimultaneouslyBatch_Description() {
            return ResourceLookup2.GetString("MustSimultaneouslyBatch_Description", bmz);
        }
        
        public static string My() {
            return ResourceLookup2.GetString("My", bmz);
        }
        
        public static string ND() {
            return ResourceLookup2.GetString("ND", bmz);
        }
        
        public static string NE() {
            return ResourceLookup2.GetString("NE", bmz);
        }
        
        public static string NF() {
            return ResourceLookup2.GetString("NF", bmz);
        }
        
        public static string NG() {
            return ResourceLookup2.GetString("NG", bmz);
        }
        
        public static string NM() {
            return ResourceLookup2.GetString("NM", bmz);
        }
        
        public static string NO() {
            return ResourceLookup2.GetString("NO", bmz);
        }
        
        public static string NS() {
            return ResourceLookup2.GetString("NS", bmz);
        }
        
        public static string NT() {
            return ResourceLookup2.GetString("NT", bmz);
        }
        
        public static string NameCaption() {
            return ResourceLookup2.GetString("NameCaption", bmz);
        }
        
        public static string NameDescription() {
            return ResourceLookup2.GetString("NameDescription", bmz);
        }
        
        public static string NameHelp() {
            return ResourceLookup2.GetString("NameHelp", bmz);
        }
        
        public static string NameLabel() {
            return ResourceLookup2.GetString("NameLabel", bmz);
        }
        
        public static string NameName() {
            return ResourceLookup2.GetString("NameName", bmz);
        }
        
        public static string NameProperty() {
            return ResourceLookup2.GetString("NameProperty", bmz);
        }
        
        public static string Nd() {
            return ResourceLookup2.GetString("Nd", bmz);
        }
        
        public static string Ne() {
            return ResourceLookup2.GetString("Ne", bmz);
        }
        
        public static string NegativeChangeoverTimeMessage {
            get {
                return ResourceLookup2.GetString("NegativeChangeoverTimeMessage", bmz);
            }
        }
        
        public static string NegativeCostAmount() {
            return ResourceLookup2.GetString("NegativeCostAmount", bmz);
        }
        
        public static string NegativeDelayError {
            get {
                return ResourceLookup2.GetString("NegativeDelayError", bmz);
            }
        }
        
        public static string NegativeDistanceError {
            get {
                return ResourceLookup2.GetString("NegativeDistanceError", bmz);
            }
        }
        
        public static string NegativeRandomNumberStream {
            get {
                return ResourceLookup2.GetString("NegativeRandomNumberStream", bmz);
            }
        }
        
        public static string NegativeRandomNumberStreamError() {
            return ResourceLookup2.GetString("NegativeRandomNumberStreamError", bmz);
        }
        
        public static string NegativeResourceUsageCostRateWarning() {
            return ResourceLookup2.GetString("NegativeResourceUsageCostRateWarning", bmz);
        }
        
        public static string NegativeSizeErrorFormat() {
            return ResourceLookup2.GetString("NegativeSizeErrorFormat", bmz);
        }
        
        public static string NegativeSubstringLength {
            get {
                return ResourceLookup2.GetString("NegativeSubstringLength", bmz);
            }
        }
        
        public static string NegativeWaitDuration() {
            return ResourceLookup2.GetString("NegativeWaitDuration", bmz);
        }
        
        public static string Networks_Network_Name() {
            return ResourceLookup2.GetString("Networks_Network_Name", bmz);
        }
        
        public static string NewStocksRankingExpressionDescription {
            get {
                return ResourceLookup2.GetString("NewStocksRankingExpressionDescription", bmz);
            }
        }
        
        public static string NewStocksRankingExpressionDisplayName {
            get {
                return ResourceLookup2.GetString("NewStocksRankingExpressionDisplayName", bmz);
            }
        }
        
        public static string NewStocksRankingRuleDescription {
            get {
                return ResourceLookup2.GetString("NewStocksRankingRuleDescription", bmz);
            }
        }
        
        public static string NewStocksRankingRuleDisplayName {
            get {
                return ResourceLookup2.GetString("NewStocksRankingRuleDisplayName", bmz);
            }
        }
        
        public static string NewValueDescription() {
            return ResourceLookup2.GetString("NewValueDescription", bmz);
        }
        
        public static string NewValueDisplayName() {
            return ResourceLookup2.GetString("NewValueDisplayName", bmz);
        }
        
        public static string Nf() {
            return ResourceLookup2.GetString("Nf", bmz);
        }
        
        public static string Ng() {
            return ResourceLookup2.GetString("Ng", bmz);
        }
        
        public static string Nl() {
            return ResourceLookup2.GetString("Nl", bmz);
        }
        
        public static string Nn() {
            return ResourceLookup2.GetString("Nn", bmz);
        }
        
        public static string NoDataProviderFormat() {
            return ResourceLookup2.GetString("NoDataProviderFormat", bmz);
        }
        
        public static string NoInputParameterResults() {
            return ResourceLookup2.GetString("NoInputParameterResults", bmz);
        }
        
        public static string NoInputUncertaintyBootstraps() {
            return ResourceLookup2.GetString("NoInputUncertaintyBootstraps", bmz);
        }
        
        public static string NoMatchingColumnsMessage() {
            return ResourceLookup2.GetString("NoMatchingColumnsMessage", bmz);
        }
        
        public static string NoMovementCharacteristicsErrorFormat() {
            return ResourceLookup2.GetString("NoMovementCharacteristicsErrorFormat", bmz);
        }
        
        public static string NoProcessingSegmentError() {
            return ResourceLookup2.GetString("NoProcessingSegmentError", bmz);
        }
        
        public static string NoReplicationsCompleted() {
            return ResourceLookup2.GetString("NoReplicationsCompleted", bmz);
        }
        
        public static string NoResponseResults() {
            return ResourceLookup2.GetString("NoResponseResults", bmz);
        }
        
        public static string NoValidCellsFormat() {
            return ResourceLookup2.GetString("NoValidCellsFormat", bmz);
        }
        
        public static System.Drawing.Bitmap Node {
            get {
                return (System.Drawing.Bitmap)ResourceLookup2.GetObject("Node", bmz);
            }
        }
        
        public static string NodeDefaultDescription() {
            return ResourceLookup2.GetString("NodeDefaultDescription", bmz);
        }
        
        public static string NodeListDescription() {
            return ResourceLookup2.GetString("NodeListDescription", bmz);
        }
        
        public static string NodeListDisplayName() {
            return ResourceLookup2.GetString("NodeListDisplayName", bmz);
        }
        
        public static string Nodes_Node_List_Name() {
            return ResourceLookup2.GetString("Nodes_Node_List_Name", bmz);
        }
        
        public static string Nodes_Node_Name_() {
            return ResourceLookup2.GetString("Nodes_Node_Name_", bmz);
        }
        
        public static string NoneText() {
            return ResourceLookup2.GetString("NoneText", bmz);
        }
        
        public static string NotCreatingMaterialConstraint() {
            return ResourceLookup2.GetString("NotCreatingMaterialConstraint", bmz);
        }
        
        public static string NotEnoughObservations() {
            return ResourceLookup2.GetString("NotEnoughObservations", bmz);
        }
        
        public static string NotSpecified() {
            return ResourceLookup2.GetString("NotSpecified", bmz);
        }
        
        public static string Ns() {
            return ResourceLookup2.GetString("Ns", bmz);
        }
        
        public static string Ny() {
            return ResourceLookup2.GetString("Ny", bmz);
        }
        
        public static string OA() {
            return ResourceLookup2.GetString("OA", bmz);
        }
        
        public static string OE() {
            return ResourceLookup2.GetString("OE", bmz);
        }
        
        public static string OF() {
            return ResourceLookup2.GetString("OF", bmz);
        }
        
        public static string OG() {
            return ResourceLookup2.GetString("OG", bmz);
        }
        
        public static string OH() {
            return ResourceLookup2.GetString("OH", bmz);
        }
        
        public static string OK() {
            return ResourceLookup2.GetString("OK", bmz);
        }
        
        public static string OL() {
            return ResourceLookup2.GetString("OL", bmz);
        }
        
        public static string OM() {
            return ResourceLookup2.GetString("OM", bmz);
        }
        
        public static string OZ() {
            return ResourceLookup2.GetString("OZ", bmz);
        }
        
        public static string ObjUsed_Objects_Used() {
            return ResourceLookup2.GetString("ObjUsed_Objects_Used", bmz);
        }
        
        public static string ObjectClassHelp() {
            return ResourceLookup2.GetString("ObjectClassHelp", bmz);
        }
        
        public static string ObjectClassLabel() {
            return ResourceLookup2.GetString("ObjectClassLabel", bmz);
        }
        
        public static string ObjectDefinitionMismatch() {
            return ResourceLookup2.GetString("ObjectDefinitionMismatch", bmz);
        }
        
        public static string ObjectDescription() {
            return ResourceLookup2.GetString("ObjectDescription", bmz);
        }
        
        public static string ObjectDisplayName() {
            return ResourceLookup2.GetString("ObjectDisplayName", bmz);
        }
        
        public static string ObjectOrElementDescription() {
            return ResourceLookup2.GetString("ObjectOrElementDescription", bmz);
        }
        
        public static string ObjectOrElementDisplayName() {
            return ResourceLookup2.GetString("ObjectOrElementDisplayName", bmz);
        }
        
        public static string ObjectReferenceIsNull() {
            return ResourceLookup2.GetString("ObjectReferenceIsNull", bmz);
        }
        
        public static string ObjectResourcesCategory() {
            return ResourceLookup2.GetString("ObjectResourcesCategory", bmz);
        }
        
        public static string ObjectTypeDescription() {
            return ResourceLookup2.GetString("ObjectTypeDescription", bmz);
        }
        
        public static string ObjectTypeDisplayName() {
            return ResourceLookup2.GetString("ObjectTypeDisplayName", bmz);
        }
        
        public static string ObjectTypeName() {
            return ResourceLookup2.GetString("ObjectTypeName", bmz);
        }
        
        public static string ObjectWithoutResourceState() {
            return ResourceLookup2.GetString("ObjectWithoutResourceState", bmz);
        }
        
        public static string Objects_Save_Number_Found_In_() {
            return ResourceLookup2.GetString("Objects_Save_Number_Found_In_", bmz);
        }
        
        public static string Objects_Search_Expression() {
            return ResourceLookup2.GetString("Objects_Search_Expression", bmz);
        }
        
        public static string Objects_Search_Related_Rows_Only() {
            return ResourceLookup2.GetString("Objects_Search_Related_Rows_Only", bmz);
        }
        
        public static string ObservationCountsDiffer() {
            return ResourceLookup2.GetString("ObservationCountsDiffer", bmz);
        }
        
        public static string ObtainingDataFormat() {
            return ResourceLookup2.GetString("ObtainingDataFormat", bmz);
        }
        
        public static string Od() {
            return ResourceLookup2.GetString("Od", bmz);
        }
        
        public static string Oe() {
            return ResourceLookup2.GetString("Oe", bmz);
        }
        
        public static string Of() {
            return ResourceLookup2.GetString("Of", bmz);
        }
        
        public static string Og() {
            return ResourceLookup2.GetString("Og", bmz);
        }
        
        public static string Oh() {
            return ResourceLookup2.GetString("Oh", bmz);
        }
        
        public static string Oj() {
            return ResourceLookup2.GetString("Oj", bmz);
        }
        
        public static string Ok() {
            return ResourceLookup2.GetString("Ok", bmz);
        }
        
        public static string OkExitDescription {
            get {
                return ResourceLookup2.GetString("OkExitDescription", bmz);
            }
        }
        
        public static string OkExitDisplayName {
            get {
                return ResourceLookup2.GetString("OkExitDisplayName", bmz);
            }
        }
        
        public static string Ol() {
            return ResourceLookup2.GetString("Ol", bmz);
        }
        
        public static string Om() {
            return ResourceLookup2.GetString("Om", bmz);
        }
        
        public static string OnAssignedDestinationProcessDescription {
            get {
                return ResourceLookup2.GetString("OnAssignedDestinationProcessDescription", bmz);
            }
        }
        
        public static string OnAssignedDestinationProcessTitle {
            get {
                return ResourceLookup2.GetString("OnAssignedDestinationProcessTitle", bmz);
            }
        }
        
        public static string OnBalkedAtBackorderProcessPropertyDescription() {
            return ResourceLookup2.GetString("OnBalkedAtBackorderProcessPropertyDescription", bmz);
        }
        
        public static string OnBalkedAtBackorderProcessPropertyTitle() {
            return ResourceLookup2.GetString("OnBalkedAtBackorderProcessPropertyTitle", bmz);
        }
        
        public static string OnConfirmingDestinationAssignmentProcessDescription {
            get {
                return ResourceLookup2.GetString("OnConfirmingDestinationAssignmentProcessDescription", bmz);
            }
        }
        
        public static string OnConfirmingDestinationAssignmentProcessTitle {
            get {
                return ResourceLookup2.GetString("OnConfirmingDestinationAssignmentProcessTitle", bmz);
            }
        }
        
        public static string OnEvaluatingRouteRequestProcessDescription {
            get {
                return ResourceLookup2.GetString("OnEvaluatingRouteRequestProcessDescription", bmz);
            }
        }
        
        public static string OnEvaluatingRouteRequestProcessTitle {
            get {
                return ResourceLookup2.GetString("OnEvaluatingRouteRequestProcessTitle", bmz);
            }
        }
        
        public static string OnRenegedBackorderProcessPropertyDescription() {
            return ResourceLookup2.GetString("OnRenegedBackorderProcessPropertyDescription", bmz);
        }
        
        public static string OnRenegedBackorderProcessPropertyTitle() {
            return ResourceLookup2.GetString("OnRenegedBackorderProcessPropertyTitle", bmz);
        }
        
        public static string OnReplenishmentOrderProcessPropertyDescription() {
            return ResourceLookup2.GetString("OnReplenishmentOrderProcessPropertyDescription", bmz);
        }
        
        public static string OnReplenishmentOrderProcessPropertyTitle() {
            return ResourceLookup2.GetString("OnReplenishmentOrderProcessPropertyTitle", bmz);
        }
        
        public static string OnStartingRouteRequestQueueSearchProcessDescription {
            get {
                return ResourceLookup2.GetString("OnStartingRouteRequestQueueSearchProcessDescription", bmz);
            }
        }
        
        public static string OnStartingRouteRequestQueueSearchProcessTitle {
            get {
                return ResourceLookup2.GetString("OnStartingRouteRequestQueueSearchProcessTitle", bmz);
            }
        }
        
        public static string OperationAlreadyInProgressError() {
            return ResourceLookup2.GetString("OperationAlreadyInProgressError", bmz);
        }
        
        public static string OperationNameDescription() {
            return ResourceLookup2.GetString("OperationNameDescription", bmz);
        }
        
        public static string OperationNameDisplayName() {
            return ResourceLookup2.GetString("OperationNameDisplayName", bmz);
        }
        
        public static string OperationsCategory() {
            return ResourceLookup2.GetString("OperationsCategory", bmz);
        }
        
        public static string Options() {
            return ResourceLookup2.GetString("Options", bmz);
        }
        
        public static string OtherCategory() {
            return ResourceLookup2.GetString("OtherCategory", bmz);
        }
        
        public static string OtherCategoryName {
            get {
                return ResourceLookup2.GetString("OtherCategoryName", bmz);
            }
        }
        
        public static string OutputStatisticLabel() {
            return ResourceLookup2.GetString("OutputStatisticLabel", bmz);
        }
        
        public static string Oy() {
            return ResourceLookup2.GetString("Oy", bmz);
        }
        
        public static string PA() {
            return ResourceLookup2.GetString("PA", bmz);
        }
        
        public static string PB() {
            return ResourceLookup2.GetString("PB", bmz);
        }
        
        public static string PC() {
            return ResourceLookup2.GetString("PC", bmz);
        }
        
        public static string PD() {
            return ResourceLookup2.GetString("PD", bmz);
        }
        
        public static string PE() {
            return ResourceLookup2.GetString("PE", bmz);
        }
        
        public static string PG() {
            return ResourceLookup2.GetString("PG", bmz);
        }
        
        public static string PI() {
            return ResourceLookup2.GetString("PI", bmz);
        }
        
        public static string PR() {
            return ResourceLookup2.GetString("PR", bmz);
        }
        
        public static string PS() {
            return ResourceLookup2.GetString("PS", bmz);
        }
        
        public static string PT() {
            return ResourceLookup2.GetString("PT", bmz);
        }
        
        public static string PU() {
            return ResourceLookup2.GetString("PU", bmz);
        }
        
        public static string PV() {
            return ResourceLookup2.GetString("PV", bmz);
        }
        
        public static string PW() {
            return ResourceLookup2.GetString("PW", bmz);
        }
        
        public static string PX() {
            return ResourceLookup2.GetString("PX", bmz);
        }
        
        public static string PY() {
            return ResourceLookup2.GetString("PY", bmz);
        }
        
        public static string PZ() {
            return ResourceLookup2.GetString("PZ", bmz);
        }
        
        public static string Pa() {
            return ResourceLookup2.GetString("Pa", bmz);
        }
        
        public static string ParametersCategoryName() {
            return ResourceLookup2.GetString("ParametersCategoryName", bmz);
        }
        
        public static string ParametersToolTip_Collections_Collection_Type() {
            return ResourceLookup2.GetString("ParametersToolTip_Collections_Collection_Type", bmz);
        }
        
        public static string ParametersToolTip_Collections_Object_Instance_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_Collections_Object_Instance_Name", bmz);
        }
        
        public static string ParametersToolTip_Collections_Object_List_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_Collections_Object_List_Name", bmz);
        }
        
        public static string ParametersToolTip_Collections_Save_Index_As() {
            return ResourceLookup2.GetString("ParametersToolTip_Collections_Save_Index_As", bmz);
        }
        
        public static string ParametersToolTip_Collections_Starting_Index() {
            return ResourceLookup2.GetString("ParametersToolTip_Collections_Starting_Index", bmz);
        }
        
        public static string ParametersToolTip_ElementObjUI_Owner_Object() {
            return ResourceLookup2.GetString("ParametersToolTip_ElementObjUI_Owner_Object", bmz);
        }
        
        public static string ParametersToolTip_ElementObjUI_Owner_Type() {
            return ResourceLookup2.GetString("ParametersToolTip_ElementObjUI_Owner_Type", bmz);
        }
        
        public static string ParametersToolTip_ElementObjUI_Queue_State_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_ElementObjUI_Queue_State_Name", bmz);
        }
        
        public static string ParametersToolTip_Entity_Type() {
            return ResourceLookup2.GetString("ParametersToolTip_Entity_Type", bmz);
        }
        
        public static string ParametersToolTip_Networks_Network_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_Networks_Network_Name", bmz);
        }
        
        public static string ParametersToolTip_Nodes_Node_List_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_Nodes_Node_List_Name", bmz);
        }
        
        public static string ParametersToolTip_Nodes_Node_Name_() {
            return ResourceLookup2.GetString("ParametersToolTip_Nodes_Node_Name_", bmz);
        }
        
        public static string ParametersToolTip_Objects_Save_Number_Found_In_() {
            return ResourceLookup2.GetString("ParametersToolTip_Objects_Save_Number_Found_In_", bmz);
        }
        
        public static string ParametersToolTip_Objects_Search_Expression() {
            return ResourceLookup2.GetString("ParametersToolTip_Objects_Search_Expression", bmz);
        }
        
        public static string ParametersToolTip_Objects_Search_Related_Rows_Only() {
            return ResourceLookup2.GetString("ParametersToolTip_Objects_Search_Related_Rows_Only", bmz);
        }
        
        public static string ParametersToolTip_Original_() {
            return ResourceLookup2.GetString("ParametersToolTip_Original_", bmz);
        }
        
        public static string ParametersToolTip_Resources_Resource_Object() {
            return ResourceLookup2.GetString("ParametersToolTip_Resources_Resource_Object", bmz);
        }
        
        public static string ParametersToolTip_Resources_Resource_Type() {
            return ResourceLookup2.GetString("ParametersToolTip_Resources_Resource_Type", bmz);
        }
        
        public static string ParametersToolTip_Search_Limit() {
            return ResourceLookup2.GetString("ParametersToolTip_Search_Limit", bmz);
        }
        
        public static string ParametersToolTip_Search_Match_Condition() {
            return ResourceLookup2.GetString("ParametersToolTip_Search_Match_Condition", bmz);
        }
        
        public static string ParametersToolTip_Search_Search_Method() {
            return ResourceLookup2.GetString("ParametersToolTip_Search_Search_Method", bmz);
        }
        
        public static string ParametersToolTip_Search_Token_Wait_Action() {
            return ResourceLookup2.GetString("ParametersToolTip_Search_Token_Wait_Action", bmz);
        }
        
        public static string ParametersToolTip_TableRows_Copy_Over_Table_Row_References_To_Token() {
            return ResourceLookup2.GetString("ParametersToolTip_TableRows_Copy_Over_Table_Row_References_To_Token", bmz);
        }
        
        public static string ParametersToolTip_Tables_Ending_Index() {
            return ResourceLookup2.GetString("ParametersToolTip_Tables_Ending_Index", bmz);
        }
        
        public static string ParametersToolTip_Tables_Set_Table_Row_Conflict_Resolution() {
            return ResourceLookup2.GetString("ParametersToolTip_Tables_Set_Table_Row_Conflict_Resolution", bmz);
        }
        
        public static string ParametersToolTip_Tables_Table_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_Tables_Table_Name", bmz);
        }
        
        public static string ParametersToolTip_Testers_Condition() {
            return ResourceLookup2.GetString("ParametersToolTip_Testers_Condition", bmz);
        }
        
        public static string ParametersToolTip_TransportersUsed_Transporter_List_Name() {
            return ResourceLookup2.GetString("ParametersToolTip_TransportersUsed_Transporter_List_Name", bmz);
        }
        
        public static string ParametersToolTip_Variables_Save_Search_Expression_() {
            return ResourceLookup2.GetString("ParametersToolTip_Variables_Save_Search_Expression_", bmz);
        }
        
        public static string Parameters_Original_() {
            return ResourceLookup2.GetString("Parameters_Original_", bmz);
        }
        
        public static string ParentCategoryName() {
            return ResourceLookup2.GetString("ParentCategoryName", bmz);
        }
        
        public static string ParentCostCenterDescription() {
            return ResourceLookup2.GetString("ParentCostCenterDescription", bmz);
        }
        
        public static string ParentCostCenterDisplayName() {
            return ResourceLookup2.GetString("ParentCostCenterDisplayName", bmz);
        }
        
        public static string ParentDescription() {
            return ResourceLookup2.GetString("ParentDescription", bmz);
        }
        
        public static string ParentEntityDescription() {
            return ResourceLookup2.GetString("ParentEntityDescription", bmz);
        }
        
        public static string ParentEntityName() {
            return ResourceLookup2.GetString("ParentEntityName", bmz);
        }
        
        public static string ParentEntityTypeDescription() {
            return ResourceLookup2.GetString("ParentEntityTypeDescription", bmz);
        }
        
        public static string ParentEntityTypeName() {
            return ResourceLookup2.GetString("ParentEntityTypeName", bmz);
        }
        
        public static string ParentMatchExpression() {
            return ResourceLookup2.GetString("ParentMatchExpression", bmz);
        }
        
        public static string ParentMatchExpression_Description() {
            return ResourceLookup2.GetString("ParentMatchExpression_Description", bmz);
        }
        
        public static string ParentName() {
            return ResourceLookup2.GetString("ParentName", bmz);
        }
        
        public static string ParentNameHelp() {
            return ResourceLookup2.GetString("ParentNameHelp", bmz);
        }
        
        public static string ParentNameLabel() {
            return ResourceLookup2.GetString("ParentNameLabel", bmz);
        }
        
        public static string ParentObjectLine() {
            return ResourceLookup2.GetString("ParentObjectLine", bmz);
        }
        
        public static string ParentQueue_Description() {
            return ResourceLookup2.GetString("ParentQueue_Description", bmz);
        }
        
        public static string ParentRankingExpression() {
            return ResourceLookup2.GetString("ParentRankingExpression", bmz);
        }
        
        public static string ParentRankingExpression_Description() {
            return ResourceLookup2.GetString("ParentRankingExpression_Description", bmz);
        }
        
        public static string ParentRankingRule() {
            return ResourceLookup2.GetString("ParentRankingRule", bmz);
        }
        
        public static string ParentRankingRule_Description() {
            return ResourceLookup2.GetString("ParentRankingRule_Description", bmz);
        }
        
        public static string ParentStorageAreaNameDescription() {
            return ResourceLookup2.GetString("ParentStorageAreaNameDescription", bmz);
        }
        
        public static string ParentStorageAreaNameDisplayName() {
            return ResourceLookup2.GetString("ParentStorageAreaNameDisplayName", bmz);
        }
        
        public static string ParentStorageAreaNamePropertyDescription {
            get {
                return ResourceLookup2.GetString("ParentStorageAreaNamePropertyDescription", bmz);
            }
        }
        
        public static string ParentStorageAreaNamePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("ParentStorageAreaNamePropertyDisplayName", bmz);
            }
        }
        
        public static string PartNamePropertyName {
            get {
                return ResourceLookup2.GetString("PartNamePropertyName", bmz);
            }
        }
        
        public static string PathPlannerLabel() {
            return ResourceLookup2.GetString("PathPlannerLabel", bmz);
        }
        
        public static string Pb() {
            return ResourceLookup2.GetString("Pb", bmz);
        }
        
        public static string Pc() {
            return ResourceLookup2.GetString("Pc", bmz);
        }
        
        public static string Pd() {
            return ResourceLookup2.GetString("Pd", bmz);
        }
        
        public static string PeriodExceptionDescriptionDescription() {
            return ResourceLookup2.GetString("PeriodExceptionDescriptionDescription", bmz);
        }
        
        public static string PeriodExceptionDescriptionDisplayName() {
            return ResourceLookup2.GetString("PeriodExceptionDescriptionDisplayName", bmz);
        }
        
        public static string Pf() {
            return ResourceLookup2.GetString("Pf", bmz);
        }
        
        public static string PhysicalCharacteristicsCategory() {
            return ResourceLookup2.GetString("PhysicalCharacteristicsCategory", bmz);
        }
        
        public static string PinnedHelp() {
            return ResourceLookup2.GetString("PinnedHelp", bmz);
        }
        
        public static string PinnedLabel() {
            return ResourceLookup2.GetString("PinnedLabel", bmz);
        }
        
        public static string Pk() {
            return ResourceLookup2.GetString("Pk", bmz);
        }
        
        public static string PlanEntityVisitStepBeginMessage {
            get {
                return ResourceLookup2.GetString("PlanEntityVisitStepBeginMessage", bmz);
            }
        }
        
        public static string PlanEntityVisitStepMessageNoEligibleVisitsFormat {
            get {
                return ResourceLookup2.GetString("PlanEntityVisitStepMessageNoEligibleVisitsFormat", bmz);
            }
        }
        
        public static string PlanPathConditionDescription() {
            return ResourceLookup2.GetString("PlanPathConditionDescription", bmz);
        }
        
        public static string PlanPathConditionDisplayName() {
            return ResourceLookup2.GetString("PlanPathConditionDisplayName", bmz);
        }
        
        public static string PlanPathConditionFailedTrace() {
            return ResourceLookup2.GetString("PlanPathConditionFailedTrace", bmz);
        }
        
        public static string PlanPathConditionInvokedTrace() {
            return ResourceLookup2.GetString("PlanPathConditionInvokedTrace", bmz);
        }
        
        public static string PlanPathSkippedTrace() {
            return ResourceLookup2.GetString("PlanPathSkippedTrace", bmz);
        }
        
        public static string PlanVisit_StepDescription {
            get {
                return ResourceLookup2.GetString("PlanVisit_StepDescription", bmz);
            }
        }
        
        public static string Plan_VisitSelectionGoal {
            get {
                return ResourceLookup2.GetString("Plan_VisitSelectionGoal", bmz);
            }
        }
        
        public static string PopulationIndexOutOfRange() {
            return ResourceLookup2.GetString("PopulationIndexOutOfRange", bmz);
        }
        
        public static string PopulationIsEmpty() {
            return ResourceLookup2.GetString("PopulationIsEmpty", bmz);
        }
        
        public static string PortalDescriptionLabel() {
            return ResourceLookup2.GetString("PortalDescriptionLabel", bmz);
        }
        
        public static string PortalLinkLabel() {
            return ResourceLookup2.GetString("PortalLinkLabel", bmz);
        }
        
        public static string PoseElementClassName() {
            return ResourceLookup2.GetString("PoseElementClassName", bmz);
        }
        
        public static string PoseElementDescription() {
            return ResourceLookup2.GetString("PoseElementDescription", bmz);
        }
        
        public static string PoseHeadingDescription() {
            return ResourceLookup2.GetString("PoseHeadingDescription", bmz);
        }
        
        public static string PosePitchDescription() {
            return ResourceLookup2.GetString("PosePitchDescription", bmz);
        }
        
        public static string PoseRollDescription() {
            return ResourceLookup2.GetString("PoseRollDescription", bmz);
        }
        
        public static string PoseXDescription() {
            return ResourceLookup2.GetString("PoseXDescription", bmz);
        }
        
        public static string PoseYDescription() {
            return ResourceLookup2.GetString("PoseYDescription", bmz);
        }
        
        public static string PoseZDescription() {
            return ResourceLookup2.GetString("PoseZDescription", bmz);
        }
        
        public static string Pr() {
            return ResourceLookup2.GetString("Pr", bmz);
        }
        
        public static string PreferentMoveMessagsge {
            get {
                return ResourceLookup2.GetString("PreferentMoveMessagsge", bmz);
            }
        }
        
        public static string PriorUsageCountDescription() {
            return ResourceLookup2.GetString("PriorUsageCountDescription", bmz);
        }
        
        public static string PriorUsageCountDisplayName() {
            return ResourceLookup2.GetString("PriorUsageCountDisplayName", bmz);
        }
        
        public static string ProbabilityOutOfRange {
            get {
                return ResourceLookup2.GetString("ProbabilityOutOfRange", bmz);
            }
        }
        
        public static string Problem_LinkSelectionWeight {
            get {
                return ResourceLookup2.GetString("Problem_LinkSelectionWeight", bmz);
            }
        }
        
        public static string ProcessDescription() {
            return ResourceLookup2.GetString("ProcessDescription", bmz);
        }
        
        public static string ProcessLogicCategory() {
            return ResourceLookup2.GetString("ProcessLogicCategory", bmz);
        }
        
        public static string ProcessLogicCategoryName() {
            return ResourceLookup2.GetString("ProcessLogicCategoryName", bmz);
        }
        
        public static string ProcessNotExecuted() {
            return ResourceLookup2.GetString("ProcessNotExecuted", bmz);
        }
        
        public static string ProcessNotStarted() {
            return ResourceLookup2.GetString("ProcessNotStarted", bmz);
        }
        
        public static string ProcessTokensRemaining() {
            return ResourceLookup2.GetString("ProcessTokensRemaining", bmz);
        }
        
        public static string ProcessingSegmentBatchStepTrace() {
            return ResourceLookup2.GetString("ProcessingSegmentBatchStepTrace", bmz);
        }
        
        public static string ProcessingSegmentBusyError() {
            return ResourceLookup2.GetString("ProcessingSegmentBusyError", bmz);
        }
        
        public static string ProcessingSegmentCompletedTrace() {
            return ResourceLookup2.GetString("ProcessingSegmentCompletedTrace", bmz);
        }
        
        public static string ProcessingSegmentStepTrace() {
            return ResourceLookup2.GetString("ProcessingSegmentStepTrace", bmz);
        }
        
        public static string Produce_BOMGroupName {
            get {
                return ResourceLookup2.GetString("Produce_BOMGroupName", bmz);
            }
        }
        
        public static string Produce_BOMName {
            get {
                return ResourceLookup2.GetString("Produce_BOMName", bmz);
            }
        }
        
        public static string Produce_ImmediatelyTryAllocate {
            get {
                return ResourceLookup2.GetString("Produce_ImmediatelyTryAllocate", bmz);
            }
        }
        
        public static string Produce_LotID {
            get {
                return ResourceLookup2.GetString("Produce_LotID", bmz);
            }
        }
        
        public static string Produce_MaterialsList {
            get {
                return ResourceLookup2.GetString("Produce_MaterialsList", bmz);
            }
        }
        
        public static string Produce_OnProducedProcess {
            get {
                return ResourceLookup2.GetString("Produce_OnProducedProcess", bmz);
            }
        }
        
        public static string Produce_OwnerObjectProperty {
            get {
                return ResourceLookup2.GetString("Produce_OwnerObjectProperty", bmz);
            }
        }
        
        public static string Produce_OwnerTypeProperty {
            get {
                return ResourceLookup2.GetString("Produce_OwnerTypeProperty", bmz);
            }
        }
        
        public static string Produce_ProduceOperationMaterialsProperty {
            get {
                return ResourceLookup2.GetString("Produce_ProduceOperationMaterialsProperty", bmz);
            }
        }
        
        public static string Produce_ProductionDelayTime {
            get {
                return ResourceLookup2.GetString("Produce_ProductionDelayTime", bmz);
            }
        }
        
        public static string Produce_ProductionType {
            get {
                return ResourceLookup2.GetString("Produce_ProductionType", bmz);
            }
        }
        
        public static string Produce_Quantity {
            get {
                return ResourceLookup2.GetString("Produce_Quantity", bmz);
            }
        }
        
        public static string Produce_RecordAsOrderReceivedCondition {
            get {
                return ResourceLookup2.GetString("Produce_RecordAsOrderReceivedCondition", bmz);
            }
        }
        
        public static string Produce_SkipProductionCondition {
            get {
                return ResourceLookup2.GetString("Produce_SkipProductionCondition", bmz);
            }
        }
        
        public static string Produce_StepDescription {
            get {
                return ResourceLookup2.GetString("Produce_StepDescription", bmz);
            }
        }
        
        public static string ProducedMaterialNameDescription() {
            return ResourceLookup2.GetString("ProducedMaterialNameDescription", bmz);
        }
        
        public static string ProducedMaterialNameDisplayName() {
            return ResourceLookup2.GetString("ProducedMaterialNameDisplayName", bmz);
        }
        
        public static string ProducedMaterialQuantityDescription() {
            return ResourceLookup2.GetString("ProducedMaterialQuantityDescription", bmz);
        }
        
        public static string ProducedMaterialQuantityDisplayName() {
            return ResourceLookup2.GetString("ProducedMaterialQuantityDisplayName", bmz);
        }
        
        public static string ProductionObject_EntityObjectPropertyName {
            get {
                return ResourceLookup2.GetString("ProductionObject_EntityObjectPropertyName", bmz);
            }
        }
        
        public static string ProductionObject_EntityPropertyName {
            get {
                return ResourceLookup2.GetString("ProductionObject_EntityPropertyName", bmz);
            }
        }
        
        public static string ProjectedAllocationAvailableTrace() {
            return ResourceLookup2.GetString("ProjectedAllocationAvailableTrace", bmz);
        }
        
        public static string ProjectedAllocationLimitedTrace() {
            return ResourceLookup2.GetString("ProjectedAllocationLimitedTrace", bmz);
        }
        
        public static string ProjectedAllocationPartialRejectedTrace() {
            return ResourceLookup2.GetString("ProjectedAllocationPartialRejectedTrace", bmz);
        }
        
        public static string ProjectedAllocationRequestTrace() {
            return ResourceLookup2.GetString("ProjectedAllocationRequestTrace", bmz);
        }
        
        public static string ProjectedAllocationSetTrace() {
            return ResourceLookup2.GetString("ProjectedAllocationSetTrace", bmz);
        }
        
        public static string PropCombinedDesc_Scan() {
            return ResourceLookup2.GetString("PropCombinedDesc_Scan", bmz);
        }
        
        public static string PropCombinedDesc_Search() {
            return ResourceLookup2.GetString("PropCombinedDesc_Search", bmz);
        }
        
        public static string PropertyMemberDescription_LinkDefaultHeight {
            get {
                return ResourceLookup2.GetString("PropertyMemberDescription_LinkDefaultHeight", bmz);
            }
        }
        
        public static string PropertyMemberDescription_LinkDefaultWidth {
            get {
                return ResourceLookup2.GetString("PropertyMemberDescription_LinkDefaultWidth", bmz);
            }
        }
        
        public static string PropertyMemberName_LinkDefaultHeight {
            get {
                return ResourceLookup2.GetString("PropertyMemberName_LinkDefaultHeight", bmz);
            }
        }
        
        public static string PropertyMemberName_LinkDefaultWidth {
            get {
                return ResourceLookup2.GetString("PropertyMemberName_LinkDefaultWidth", bmz);
            }
        }
        
        public static string PropertyOf_Produce_BOMGroupName {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_BOMGroupName", bmz);
            }
        }
        
        public static string PropertyOf_Produce_BOMName {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_BOMName", bmz);
            }
        }
        
        public static string PropertyOf_Produce_ImmediatelyTryAllocate {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_ImmediatelyTryAllocate", bmz);
            }
        }
        
        public static string PropertyOf_Produce_LotID {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_LotID", bmz);
            }
        }
        
        public static string PropertyOf_Produce_MaterialsList {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_MaterialsList", bmz);
            }
        }
        
        public static string PropertyOf_Produce_MaterialsOnProducedProcess {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_MaterialsOnProducedProcess", bmz);
            }
        }
        
        public static string PropertyOf_Produce_MaterialsRecordAsOrderReceivedCondition {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_MaterialsRecordAsOrderReceivedCondition", bmz);
            }
        }
        
        public static string PropertyOf_Produce_OnProducedProcess {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_OnProducedProcess", bmz);
            }
        }
        
        public static string PropertyOf_Produce_OwnerObjectProperty {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_OwnerObjectProperty", bmz);
            }
        }
        
        public static string PropertyOf_Produce_OwnerTypeProperty {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_OwnerTypeProperty", bmz);
            }
        }
        
        public static string PropertyOf_Produce_ProduceOperationMaterialsProperty {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_ProduceOperationMaterialsProperty", bmz);
            }
        }
        
        public static string PropertyOf_Produce_ProductionDelayTime {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_ProductionDelayTime", bmz);
            }
        }
        
        public static string PropertyOf_Produce_ProductionType {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_ProductionType", bmz);
            }
        }
        
        public static string PropertyOf_Produce_Quantity {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_Quantity", bmz);
            }
        }
        
        public static string PropertyOf_Produce_RecordAsOrderReceivedCondition {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_RecordAsOrderReceivedCondition", bmz);
            }
        }
        
        public static string PropertyOf_Produce_SkipProductionCondition {
            get {
                return ResourceLookup2.GetString("PropertyOf_Produce_SkipProductionCondition", bmz);
            }
        }
        
        public static string PropertyOf_Transporter_Move_FromSiteObjectProperty {
            get {
                return ResourceLookup2.GetString("PropertyOf_Transporter_Move_FromSiteObjectProperty", bmz);
            }
        }
        
        public static string PropertyOf_Transporter_Move_FromSiteTypeProperty {
            get {
                return ResourceLookup2.GetString("PropertyOf_Transporter_Move_FromSiteTypeProperty", bmz);
            }
        }
        
        public static string Property_AutoAlignCells_Description {
            get {
                return ResourceLookup2.GetString("Property_AutoAlignCells_Description", bmz);
            }
        }
        
        public static string Property_AutoAlignCells_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_AutoAlignCells_DisplayName", bmz);
            }
        }
        
        public static string Property_CellSize_Description {
            get {
                return ResourceLookup2.GetString("Property_CellSize_Description", bmz);
            }
        }
        
        public static string Property_CellSize_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_CellSize_DisplayName", bmz);
            }
        }
        
        public static string Property_CellSpacingType_Description {
            get {
                return ResourceLookup2.GetString("Property_CellSpacingType_Description", bmz);
            }
        }
        
        public static string Property_CellSpacingType_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_CellSpacingType_DisplayName", bmz);
            }
        }
        
        public static string Property_Color_Tooltip {
            get {
                return ResourceLookup2.GetString("Property_Color_Tooltip", bmz);
            }
        }
        
        public static string Property_Condition_PlanVisitFailedCondition {
            get {
                return ResourceLookup2.GetString("Property_Condition_PlanVisitFailedCondition", bmz);
            }
        }
        
        public static string Property_Condition_PlanVisitSuccessCondition {
            get {
                return ResourceLookup2.GetString("Property_Condition_PlanVisitSuccessCondition", bmz);
            }
        }
        
        public static string Property_CrossSectionShape_Description {
            get {
                return ResourceLookup2.GetString("Property_CrossSectionShape_Description", bmz);
            }
        }
        
        public static string Property_CrossSectionShape_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_CrossSectionShape_DisplayName", bmz);
            }
        }
        
        public static string Property_CrossSectionTrapezoidRatio_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_CrossSectionTrapezoidRatio_DisplayName", bmz);
            }
        }
        
        public static string Property_DrawnToScale_Description {
            get {
                return ResourceLookup2.GetString("Property_DrawnToScale_Description", bmz);
            }
        }
        
        public static string Property_DrawnToScale_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_DrawnToScale_DisplayName", bmz);
            }
        }
        
        public static string Property_EntityAlignment_Description {
            get {
                return ResourceLookup2.GetString("Property_EntityAlignment_Description", bmz);
            }
        }
        
        public static string Property_EntityAlignment_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_EntityAlignment_DisplayName", bmz);
            }
        }
        
        public static string Property_EntryRankingExpression_Description {
            get {
                return ResourceLookup2.GetString("Property_EntryRankingExpression_Description", bmz);
            }
        }
        
        public static string Property_EntryRankingExpression_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_EntryRankingExpression_DisplayName", bmz);
            }
        }
        
        public static string Property_EntryRankingRule_Description {
            get {
                return ResourceLookup2.GetString("Property_EntryRankingRule_Description", bmz);
            }
        }
        
        public static string Property_EntryRankingRule_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_EntryRankingRule_DisplayName", bmz);
            }
        }
        
        public static string Property_InitialDesiredDirection_Description {
            get {
                return ResourceLookup2.GetString("Property_InitialDesiredDirection_Description", bmz);
            }
        }
        
        public static string Property_InitialDesiredDirection_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_InitialDesiredDirection_DisplayName", bmz);
            }
        }
        
        public static string Property_InitialDesiredSpeed_Description {
            get {
                return ResourceLookup2.GetString("Property_InitialDesiredSpeed_Description", bmz);
            }
        }
        
        public static string Property_InitialDesiredSpeed_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_InitialDesiredSpeed_DisplayName", bmz);
            }
        }
        
        public static string Property_InitialTravelerCapacity_Description {
            get {
                return ResourceLookup2.GetString("Property_InitialTravelerCapacity_Description", bmz);
            }
        }
        
        public static string Property_InitialTravelerCapacity_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_InitialTravelerCapacity_DisplayName", bmz);
            }
        }
        
        public static string Property_LinkColor_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_LinkColor_DisplayName", bmz);
            }
        }
        
        public static string Property_LinkType_Description {
            get {
                return ResourceLookup2.GetString("Property_LinkType_Description", bmz);
            }
        }
        
        public static string Property_LinkType_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_LinkType_DisplayName", bmz);
            }
        }
        
        public static string Property_LogicalLength_Description {
            get {
                return ResourceLookup2.GetString("Property_LogicalLength_Description", bmz);
            }
        }
        
        public static string Property_LogicalLength_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_LogicalLength_DisplayName", bmz);
            }
        }
        
        public static string Property_NumberOfCells_Description {
            get {
                return ResourceLookup2.GetString("Property_NumberOfCells_Description", bmz);
            }
        }
        
        public static string Property_NumberOfCells_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_NumberOfCells_DisplayName", bmz);
            }
        }
        
        public static string Property_PartNamePropertyName {
            get {
                return ResourceLookup2.GetString("Property_PartNamePropertyName", bmz);
            }
        }
        
        public static string Property_Plan_VisitSelectionGoal {
            get {
                return ResourceLookup2.GetString("Property_Plan_VisitSelectionGoal", bmz);
            }
        }
        
        public static string Property_ProductionObject_EntityObjectPropertyName {
            get {
                return ResourceLookup2.GetString("Property_ProductionObject_EntityObjectPropertyName", bmz);
            }
        }
        
        public static string Property_ProductionObject_EntityPropertyName {
            get {
                return ResourceLookup2.GetString("Property_ProductionObject_EntityPropertyName", bmz);
            }
        }
        
        public static string Property_SelectionWeight_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_SelectionWeight_DisplayName", bmz);
            }
        }
        
        public static string Property_TrafficDirectionRule_Description {
            get {
                return ResourceLookup2.GetString("Property_TrafficDirectionRule_Description", bmz);
            }
        }
        
        public static string Property_TrafficDirectionRule_DisplayName {
            get {
                return ResourceLookup2.GetString("Property_TrafficDirectionRule_DisplayName", bmz);
            }
        }
        
        public static string Property_TrapezoidRatio_Description {
            get {
                return ResourceLookup2.GetString("Property_TrapezoidRatio_Description", bmz);
            }
        }
        
        public static string ProportionIntervalFormat() {
            return ResourceLookup2.GetString("ProportionIntervalFormat", bmz);
        }
        
        public static string ProviderDataSummary() {
            return ResourceLookup2.GetString("ProviderDataSummary", bmz);
        }
        
        public static string Ps() {
            return ResourceLookup2.GetString("Ps", bmz);
        }
        
        public static string Pt() {
            return ResourceLookup2.GetString("Pt", bmz);
        }
        
        public static string Pu() {
            return ResourceLookup2.GetString("Pu", bmz);
        }
        
        public static string PublicHelp() {
            return ResourceLookup2.GetString("PublicHelp", bmz);
        }
        
        public static string PublicLabel() {
            return ResourceLookup2.GetString("PublicLabel", bmz);
        }
        
        public static string Pv() {
            return ResourceLookup2.GetString("Pv", bmz);
        }
        
        public static string Pw() {
            return ResourceLookup2.GetString("Pw", bmz);
        }
        
        public static string Px() {
            return ResourceLookup2.GetString("Px", bmz);
        }
        
        public static string Py() {
            return ResourceLookup2.GetString("Py", bmz);
        }
        
        public static string Pz() {
            return ResourceLookup2.GetString("Pz", bmz);
        }
        
        public static string QF() {
            return ResourceLookup2.GetString("QF", bmz);
        }
        
        public static string QH() {
            return ResourceLookup2.GetString("QH", bmz);
        }
        
        public static string QJ() {
            return ResourceLookup2.GetString("QJ", bmz);
        }
        
        public static string QL() {
            return ResourceLookup2.GetString("QL", bmz);
        }
        
        public static string QM() {
            return ResourceLookup2.GetString("QM", bmz);
        }
        
        public static string QP() {
            return ResourceLookup2.GetString("QP", bmz);
        }
        
        public static string QS() {
            return ResourceLookup2.GetString("QS", bmz);
        }
        
        public static string QT() {
            return ResourceLookup2.GetString("QT", bmz);
        }
        
        public static string QU() {
            return ResourceLookup2.GetString("QU", bmz);
        }
        
        public static string QV() {
            return ResourceLookup2.GetString("QV", bmz);
        }
        
        public static string QW() {
            return ResourceLookup2.GetString("QW", bmz);
        }
        
        public static string QX() {
            return ResourceLookup2.GetString("QX", bmz);
        }
        
        public static string QY() {
            return ResourceLookup2.GetString("QY", bmz);
        }
        
        public static string QZ() {
            return ResourceLookup2.GetString("QZ", bmz);
        }
        
        public static string Qf() {
            return ResourceLookup2.GetString("Qf", bmz);
        }
        
        public static string Qh() {
            return ResourceLookup2.GetString("Qh", bmz);
        }
        
        public static string Qj() {
            return ResourceLookup2.GetString("Qj", bmz);
        }
        
        public static string Ql() {
            return ResourceLookup2.GetString("Ql", bmz);
        }
        
        public static string Qm() {
            return ResourceLookup2.GetString("Qm", bmz);
        }
        
        public static string Qp() {
            return ResourceLookup2.GetString("Qp", bmz);
        }
        
        public static string Qs() {
            return ResourceLookup2.GetString("Qs", bmz);
        }
        
        public static string Qt() {
            return ResourceLookup2.GetString("Qt", bmz);
        }
        
        public static string Quantity() {
            return ResourceLookup2.GetString("Quantity", bmz);
        }
        
        public static string QuantityInStockDescription() {
            return ResourceLookup2.GetString("QuantityInStockDescription", bmz);
        }
        
        public static string QuantityOnOrderDescription() {
            return ResourceLookup2.GetString("QuantityOnOrderDescription", bmz);
        }
        
        public static string QuantityPropertyDescription {
            get {
                return ResourceLookup2.GetString("QuantityPropertyDescription", bmz);
            }
        }
        
        public static string QuantityPropertyDisplayName {
            get {
                return ResourceLookup2.GetString("QuantityPropertyDisplayName", bmz);
            }
        }
        
        public static string Quantity_Description() {
            return ResourceLookup2.GetString("Quantity_Description", bmz);
        }
        
        public static string Queue_where_stocks_wait_for_storage {
            get {
                return ResourceLookup2.GetString("Queue_where_stocks_wait_for_storage", bmz);
            }
        }
        
        public static string Qv() {
            return ResourceLookup2.GetString("Qv", bmz);
        }
        
        public static string Qw() {
            return ResourceLookup2.GetString("Qw", bmz);
        }
        
        public static string Qx() {
            return ResourceLookup2.GetString("Qx", bmz);
        }
        
        public static string Qy() {
            return ResourceLookup2.GetString("Qy", bmz);
        }
        
        public static string Qz() {
            return ResourceLookup2.GetString("Qz", bmz);
        }
        
        public static string RB() {
            return ResourceLookup2.GetString("RB", bmz);
        }
        
        public static string RC() {
            return ResourceLookup2.GetString("RC", bmz);
        }
        
        public static string RD() {
            return ResourceLookup2.GetString("RD", bmz);
        }
        
        public static string RE() {
            return ResourceLookup2.GetString("RE", bmz);
        }
        
        public static string RF() {
            return ResourceLookup2.GetString("RF", bmz);
        }
        
        public static string RG() {
            return ResourceLookup2.GetString("RG", bmz);
        }
        
        public static string RH() {
            return ResourceLookup2.GetString("RH", bmz);
        }
        
        public static string RI() {
            return ResourceLookup2.GetString("RI", bmz);
        }
        
        public static string RJ() {
            return ResourceLookup2.GetString("RJ", bmz);
        }
        
        public static string RK() {
            return ResourceLookup2.GetString("RK", bmz);
        }
        
        public static string RandomNumberStreamDescription() {
            return ResourceLookup2.GetString("RandomNumberStreamDescription", bmz);
        }
        
        public static string RandomNumberStreamDisplayName() {
            return ResourceLookup2.GetString("RandomNumberStreamDisplayName", bmz);
        }
        
        public static string RandomRowHelp() {
            return ResourceLookup2.GetString("RandomRowHelp", bmz);
        }
        
        public static string RandomStreamDescription() {
            return ResourceLookup2.GetString("RandomStreamDescription", bmz);
        }
        
        public static string RandomStreamPropertyName() {
            return ResourceLookup2.GetString("RandomStreamPropertyName", bmz);
        }
        
        public static string RandomValueHelp() {
            return ResourceLookup2.GetString("RandomValueHelp", bmz);
        }
        
        public static string RankingExpressionDescription() {
            return ResourceLookup2.GetString("RankingExpressionDescription", bmz);
        }
        
        public static string RankingExpressionDisplayName() {
            return ResourceLookup2.GetString("RankingExpressionDisplayName", bmz);
        }
        
        public static string RankingRuleDescription() {
            return ResourceLookup2.GetString("RankingRuleDescription", bmz);
        }
        
        public static string RankingRuleDisplayName() {
            return ResourceLookup2.GetString("RankingRuleDisplayName", bmz);
        }
        
        public static string RateClassDescription {
            get {
                return ResourceLookup2.GetString("RateClassDescription", bmz);
            }
        }
        
        public static string RateClassName {
            get {
                return ResourceLookup2.GetString("RateClassName", bmz);
            }
        }
        
        public static string RateParameterName {
            get {
                return ResourceLookup2.GetString("RateParameterName", bmz);
            }
        }
        
        public static string Rb() {
            return ResourceLookup2.GetString("Rb", bmz);
        }
        
        public static string Rc() {
            return ResourceLookup2.GetString("Rc", bmz);
        }
        
        public static string Rd() {
            return ResourceLookup2.GetString("Rd", bmz);
        }
        
        public static string Re() {
            return ResourceLookup2.GetString("Re", bmz);
        }
        
        public static string ReadOnlyHelp() {
            return ResourceLookup2.GetString("ReadOnlyHelp", bmz);
        }
        
        public static string ReadOnlyLabel() {
            return ResourceLookup2.GetString("ReadOnlyLabel", bmz);
        }
        
        public static string RealStateDescription() {
            return ResourceLookup2.GetString("RealStateDescription", bmz);
        }
        
        public static string RealStateName() {
            return ResourceLookup2.GetString("RealStateName", bmz);
        }
        
        public static string RecordEntityStatisticsDescription {
            get {
                return ResourceLookup2.GetString("RecordEntityStatisticsDescription", bmz);
            }
        }
        
        public static string RecordEntityStatisticsDisplayName {
            get {
                return ResourceLookup2.GetString("RecordEntityStatisticsDisplayName", bmz);
            }
        }
        
        public static string RecordingCategory() {
            return ResourceLookup2.GetString("RecordingCategory", bmz);
        }
        
        public static string ReleaseBatchEarlyConditionOrProbability() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyConditionOrProbability", bmz);
        }
        
        public static string ReleaseBatchEarlyConditionOrProbability_Description() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyConditionOrProbability_Description", bmz);
        }
        
        public static string ReleaseBatchEarlyDecisionType() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyDecisionType", bmz);
        }
        
        public static string ReleaseBatchEarlyDecisionType_Description() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyDecisionType_Description", bmz);
        }
        
        public static string ReleaseBatchEarlyTriggerType() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyTriggerType", bmz);
        }
        
        public static string ReleaseBatchEarlyTriggerType_Description() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyTriggerType_Description", bmz);
        }
        
        public static string ReleaseBatchEarlyTriggeringEventName() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyTriggeringEventName", bmz);
        }
        
        public static string ReleaseBatchEarlyTriggeringEventName_Description() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyTriggeringEventName_Description", bmz);
        }
        
        public static string ReleaseBatchEarlyTriggersRepeatGroup() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyTriggersRepeatGroup", bmz);
        }
        
        public static string ReleaseBatchEarlyTriggersRepeatGroup_Description() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyTriggersRepeatGroup_Description", bmz);
        }
        
        public static string ReleaseBatchEarlyWaitDuration() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyWaitDuration", bmz);
        }
        
        public static string ReleaseBatchEarlyWaitDuration_Description() {
            return ResourceLookup2.GetString("ReleaseBatchEarlyWaitDuration_Description", bmz);
        }
        
        public static string ReleaseImmediatelyTryAllocateDescription() {
            return ResourceLookup2.GetString("ReleaseImmediatelyTryAllocateDescription", bmz);
        }
        
        public static string ReleaseImmediatelyTryAllocateDisplayName() {
            return ResourceLookup2.GetString("ReleaseImmediatelyTryAllocateDisplayName", bmz);
        }
        
        public static string ReleaseKeepReservedConditionDescription() {
            return ResourceLookup2.GetString("ReleaseKeepReservedConditionDescription", bmz);
        }
        
        public static string ReleaseKeepReservedConditionDisplayName() {
            return ResourceLookup2.GetString("ReleaseKeepReservedConditionDisplayName", bmz);
        }
        
        public static string ReleaseNumberOfResourcesDescription() {
            return ResourceLookup2.GetString("ReleaseNumberOfResourcesDescription", bmz);
        }
        
        public static string ReleaseNumberOfResourcesDisplayName() {
            return ResourceLookup2.GetString("ReleaseNumberOfResourcesDisplayName", bmz);
        }
        
        public static string ReleaseOnReleasedProcessDescription() {
            return ResourceLookup2.GetString("ReleaseOnReleasedProcessDescription", bmz);
        }
        
        public static string ReleaseOnReleasedProcessDisplayName() {
            return ResourceLookup2.GetString("ReleaseOnReleasedProcessDisplayName", bmz);
        }
        
        public static string ReleaseOperationResourcesDescription() {
            return ResourceLookup2.GetString("ReleaseOperationResourcesDescription", bmz);
        }
        
        public static string ReleaseOperationResourcesDisplayName() {
            return ResourceLookup2.GetString("ReleaseOperationResourcesDisplayName", bmz);
        }
        
        public static string ReleaseOrderDescription() {
            return ResourceLookup2.GetString("ReleaseOrderDescription", bmz);
        }
        
        public static string ReleaseOrderDisplayName() {
            return ResourceLookup2.GetString("ReleaseOrderDisplayName", bmz);
        }
        
        public static string ReleaseOwnerObjectDescription() {
            return ResourceLookup2.GetString("ReleaseOwnerObjectDescription", bmz);
        }
        
        public static string ReleaseOwnerObjectDisplayName() {
            return ResourceLookup2.GetString("ReleaseOwnerObjectDisplayName", bmz);
        }
        
        public static string ReleaseOwnerTypeDescription() {
            return ResourceLookup2.GetString("ReleaseOwnerTypeDescription", bmz);
        }
        
        public static string ReleaseOwnerTypeDisplayName() {
            return ResourceLookup2.GetString("ReleaseOwnerTypeDisplayName", bmz);
        }
        
        public static string ReleaseQuantityTypeDescription() {
            return ResourceLookup2.GetString("ReleaseQuantityTypeDescription", bmz);
        }
        
        public static string ReleaseQuantityTypeDisplayName() {
            return ResourceLookup2.GetString("ReleaseQuantityTypeDisplayName", bmz);
        }
        
        public static string ReleaseReservationTimeoutDescription() {
            return ResourceLookup2.GetString("ReleaseReservationTimeoutDescription", bmz);
        }
        
        public static string ReleaseReservationTimeoutDisplayName() {
            return ResourceLookup2.GetString("ReleaseReservationTimeoutDisplayName", bmz);
        }
        
        public static string ReleaseResourceListNameDescription() {
            return ResourceLookup2.GetString("ReleaseResourceListNameDescription", bmz);
        }
        
        public static string ReleaseResourceListNameDisplayName() {
            return ResourceLookup2.GetString("ReleaseResourceListNameDisplayName", bmz);
        }
        
        public static string ReleaseResourceNameDescription() {
            return ResourceLookup2.GetString("ReleaseResourceNameDescription", bmz);
        }
        
        public static string ReleaseResourceNameDisplayName() {
            return ResourceLookup2.GetString("ReleaseResourceNameDisplayName", bmz);
        }
        
        public static string ReleaseResourceReleasesDescription() {
            return ResourceLookup2.GetString("ReleaseResourceReleasesDescription", bmz);
        }
        
        public static string ReleaseResourceReleasesDisplayName() {
            return ResourceLookup2.GetString("ReleaseResourceReleasesDisplayName", bmz);
        }
        
        public static string ReleaseResourceTypeDescription() {
            return ResourceLookup2.GetString("ReleaseResourceTypeDescription", bmz);
        }
        
        public static string ReleaseResourceTypeDisplayName() {
            return ResourceLookup2.GetString("ReleaseResourceTypeDisplayName", bmz);
        }
        
        public static string ReleaseSeizedResourcesFilterTaskDescription() {
            return ResourceLookup2.GetString("ReleaseSeizedResourcesFilterTaskDescription", bmz);
        }
        
        public static string ReleaseSeizedResourcesFilterTaskDisplayName() {
            return ResourceLookup2.GetString("ReleaseSeizedResourcesFilterTaskDisplayName", bmz);
        }
        
        public static string ReleaseSeizedResourcesFilterTokenDescription() {
            return ResourceLookup2.GetString("ReleaseSeizedResourcesFilterTokenDescription", bmz);
        }
        
        public static string ReleaseSeizedResourcesFilterTokenDisplayName() {
            return ResourceLookup2.GetString("ReleaseSeizedResourcesFilterTokenDisplayName", bmz);
        }
        
        public static string ReleaseSeizedResourcesFilterTypeDescription() {
            return ResourceLookup2.GetString("ReleaseSeizedResourcesFilterTypeDescription", bmz);
        }
        
        public static string ReleaseSeizedResourcesFilterTypeDisplayName() {
            return ResourceLookup2.GetString("ReleaseSeizedResourcesFilterTypeDisplayName", bmz);
        }
        
        public static string ReleaseSelectionConditionDescription() {
            return ResourceLookup2.GetString("ReleaseSelectionConditionDescription", bmz);
        }
        
        public static string ReleaseSelectionConditionDisplayName() {
            return ResourceLookup2.GetString("ReleaseSelectionConditionDisplayName", bmz);
        }
        
        public static string ReleaseSkipReleaseConditionDescription() {
            return ResourceLookup2.GetString("ReleaseSkipReleaseConditionDescription", bmz);
        }
        
        public static string ReleaseSkipReleaseConditionDisplayName() {
            return ResourceLookup2.GetString("ReleaseSkipReleaseConditionDisplayName", bmz);
        }
        
        public static string ReleaseStepCategory() {
            return ResourceLookup2.GetString("ReleaseStepCategory", bmz);
        }
        
        public static string ReleaseUnitsPerResourceDescription() {
            return ResourceLookup2.GetString("ReleaseUnitsPerResourceDescription", bmz);
        }
        
        public static string ReleaseUnitsPerResourceDisplayName() {
            return ResourceLookup2.GetString("ReleaseUnitsPerResourceDisplayName", bmz);
        }
        
        public static string ReleaseUseStrictListReferencingDescription() {
            return ResourceLookup2.GetString("ReleaseUseStrictListReferencingDescription", bmz);
        }
        
        public static string ReleaseUseStrictListReferencingDisplayName() {
            return ResourceLookup2.GetString("ReleaseUseStrictListReferencingDisplayName", bmz);
        }
        
        public static string Released_stock_location_0_of_Storage_1 {
            get {
                return ResourceLookup2.GetString("Released_stock_location_0_of_Storage_1", bmz);
            }
        }
        
        public static string ReleasesCategory() {
            return ResourceLookup2.GetString("ReleasesCategory", bmz);
        }
        
        public static string RemovalOrderDescription() {
            return ResourceLookup2.GetString("RemovalOrderDescription", bmz);
        }
        
        public static string RemovalOrderName() {
            return ResourceLookup2.GetString("RemovalOrderName", bmz);
        }
        
        public static string RemovalTypeDescription() {
            return ResourceLookup2.GetString("RemovalTypeDescription", bmz);
        }
        
        public static string RemovalTypeDisplayName() {
            return ResourceLookup2.GetString("RemovalTypeDisplayName", bmz);
        }
        
        public static string RemoveFromQueueStepElementDefinitionDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepElementDefinitionDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepObjectPropertyDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepObjectPropertyDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepObjectPropertyName {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepObjectPropertyName", bmz);
            }
        }
        
        public static string RemoveFromQueueStepOriginalObjectPropertyDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepOriginalObjectPropertyDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepOriginalObjectPropertyName {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepOriginalObjectPropertyName", bmz);
            }
        }
        
        public static string RemoveFromQueueStepOutputStateText {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepOutputStateText", bmz);
            }
        }
        
        public static string RemoveFromQueueStepOutputText {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepOutputText", bmz);
            }
        }
        
        public static string RemoveFromQueueStepRankIndexPropertyDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepRankIndexPropertyDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepRankIndexPropertyName {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepRankIndexPropertyName", bmz);
            }
        }
        
        public static string RemoveFromQueueStepSavedRemovedNumberPropertyDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepSavedRemovedNumberPropertyDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepSavedRemovedNumberPropertyName {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepSavedRemovedNumberPropertyName", bmz);
            }
        }
        
        public static string RemoveFromQueueStepStateNamePropertyDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepStateNamePropertyDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepStateNamePropertyName {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepStateNamePropertyName", bmz);
            }
        }
        
        public static string RemoveFromQueueStepTokenObjectTypeDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepTokenObjectTypeDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepTokenObjectTypeProperty {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepTokenObjectTypeProperty", bmz);
            }
        }
        
        public static string RemoveFromQueueStepTokenWaitActionPropertyDescription {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepTokenWaitActionPropertyDescription", bmz);
            }
        }
        
        public static string RemoveFromQueueStepTokenWaitActionPropertyName {
            get {
                return ResourceLookup2.GetString("RemoveFromQueueStepTokenWaitActionPropertyName", bmz);
            }
        }
        
        public static string RemoveRowsIcon() {
            return ResourceLookup2.GetString("RemoveRowsIcon", bmz);
        }
        
        public static string RemoveStepStockElementDefinitionDescription {
            get {
                return ResourceLookup2.GetString("RemoveStepStockElementDefinitionDescription", bmz);
            }
        }
        
        public static string RemoveStorageLocationsStepElementDefinitionDescription {
            get {
                return ResourceLookup2.GetString("RemoveStorageLocationsStepElementDefinitionDescription", bmz);
            }
        }
        
        public static string RepairNotFailedTrace {
            get {
                return ResourceLookup2.GetString("RepairNotFailedTrace", bmz);
            }
        }
        
        public static string RepairStartedTrace {
            get {
                return ResourceLookup2.GetString("RepairStartedTrace", bmz);
            }
        }
        
        public static string RepeatGroupNotCallable() {
            return ResourceLookup2.GetString("RepeatGroupNotCallable", bmz);
        }
        
        public static string RepeatStartDateTimeExpression() {
            return ResourceLookup2.GetString("RepeatStartDateTimeExpression", bmz);
        }
        
        public static string RepeatStartFromStartOfSimulation() {
            return ResourceLookup2.GetString("RepeatStartFromStartOfSimulation", bmz);
        }
        
        public static string RepeatStartOffsetFromSunday() {
            return ResourceLookup2.GetString("RepeatStartOffsetFromSunday", bmz);
        }
        
        public static string RepeatStartSpecificDateTime() {
            return ResourceLookup2.GetString("RepeatStartSpecificDateTime", bmz);
        }
        
        public static string ReplenishmentPolicyClassName() {
            return ResourceLookup2.GetString("ReplenishmentPolicyClassName", bmz);
        }
        
        public static string ReplenishmentPolicyDescription() {
            return ResourceLookup2.GetString("ReplenishmentPolicyDescription", bmz);
        }
        
        public static string ReplenishmentPolicyPropertyDescription() {
            return ResourceLookup2.GetString("ReplenishmentPolicyPropertyDescription", bmz);
        }
        
        public static string ReplenishmentPolicyPropertyTitle() {
            return ResourceLookup2.GetString("ReplenishmentPolicyPropertyTitle", bmz);
        }
        
        public static string ReplicationOutOfComputeTime() {
            return ResourceLookup2.GetString("ReplicationOutOfComputeTime", bmz);
        }
        
        public static string RequestProcessingTrace() {
            return ResourceLookup2.GetString("RequestProcessingTrace", bmz);
        }
        
        public static string RequestQueueDescription() {
            return ResourceLookup2.GetString("RequestQueueDescription", bmz);
        }
        
        public static string RequestQueueScanTrace() {
            return ResourceLookup2.GetString("RequestQueueScanTrace", bmz);
        }
        
        public static string RequestRankingExpressionDescription() {
            return ResourceLookup2.GetString("RequestRankingExpressionDescription", bmz);
        }
        
        public static string RequestRankingExpressionDisplayName() {
            return ResourceLookup2.GetString("RequestRankingExpressionDisplayName", bmz);
        }
        
        public static string RequestRankingRuleDescription() {
            return ResourceLookup2.GetString("RequestRankingRuleDescription", bmz);
        }
        
        public static string RequestRankingRuleDisplayName() {
            return ResourceLookup2.GetString("RequestRankingRuleDisplayName", bmz);
        }
        
        public static string RequiredNodeDescription() {
            return ResourceLookup2.GetString("RequiredNodeDescription", bmz);
        }
        
        public static string RequiredNodeDisplayName() {
            return ResourceLookup2.GetString("RequiredNodeDisplayName", bmz);
        }
        
        public static string RequiredResourceDescription() {
            return ResourceLookup2.GetString("RequiredResourceDescription", bmz);
        }
        
        public static string RequiredResourceDisplayName() {
            return ResourceLookup2.GetString("RequiredResourceDisplayName", bmz);
        }
        
        public static string RequiredValueMissing() {
            return ResourceLookup2.GetString("RequiredValueMissing", bmz);
        }
        
        public static string ResourceCostsCategory() {
            return ResourceLookup2.GetString("ResourceCostsCategory", bmz);
        }
        
        public static string ResourceListDescription() {
            return ResourceLookup2.GetString("ResourceListDescription", bmz);
        }
        
        public static string ResourceListDisplayName() {
            return ResourceLookup2.GetString("ResourceListDisplayName", bmz);
        }
        
        public static string ResourceListEmpty() {
            return ResourceLookup2.GetString("ResourceListEmpty", bmz);
        }
        
        public static string ResourceListEmptyInObject() {
            return ResourceLookup2.GetString("ResourceListEmptyInObject", bmz);
        }
        
        public static string ResourceLogicHelp() {
            return ResourceLookup2.GetString("ResourceLogicHelp", bmz);
        }
        
        public static string ResourceLogicLabel() {
            return ResourceLookup2.GetString("ResourceLogicLabel", bmz);
        }
        
        public static string ResourceLogicRequiredError() {
            return ResourceLookup2.GetString("ResourceLogicRequiredError", bmz);
        }
        
        public static string ResourceOrListDescription() {
            return ResourceLookup2.GetString("ResourceOrListDescription", bmz);
        }
        
        public static string ResourceOrListDisplayName() {
            return ResourceLookup2.GetString("ResourceOrListDisplayName", bmz);
        }
        
        public static string ResourceUsageCostRateDescription() {
            return ResourceLookup2.GetString("ResourceUsageCostRateDescription", bmz);
        }
        
        public static string ResourceUsageCostRateDisplayName() {
            return ResourceLookup2.GetString("ResourceUsageCostRateDisplayName", bmz);
        }
        
        public static string ResourceUsageRecordClassName() {
            return ResourceLookup2.GetString("ResourceUsageRecordClassName", bmz);
        }
        
        public static string ResourceUsageRecordDescription() {
            return ResourceLookup2.GetString("ResourceUsageRecordDescription", bmz);
        }
        
        public static string Resources_Resource_Object() {
            return ResourceLookup2.GetString("Resources_Resource_Object", bmz);
        }
        
        public static string Resources_Resource_Type() {
            return ResourceLookup2.GetString("Resources_Resource_Type", bmz);
        }
        
        public static string ResultsCategoryName() {
            return ResourceLookup2.GetString("ResultsCategoryName", bmz);
        }
        
        public static string ResumeBatchLogicTraceFormat() {
            return ResourceLookup2.GetString("ResumeBatchLogicTraceFormat", bmz);
        }
        
        public static string ResumedTokensTraceFormat() {
            return ResourceLookup2.GetString("ResumedTokensTraceFormat", bmz);
        }
        
        public static string ResumeFlowRegulatorTraceFormat() {
            return ResourceLookup2.GetString("ResumeFlowRegulatorTraceFormat", bmz);
        }
        
        public static string ResumeMovementTraceFormat() {
            return ResourceLookup2.GetString("ResumeMovementTraceFormat", bmz);
        }
        
        public static string ResumeProcessTraceFormat() {
            return ResourceLookup2.GetString("ResumeProcessTraceFormat", bmz);
        }
        
        public static string ResumeTokenTraceFormat() {
            return ResourceLookup2.GetString("ResumeTokenTraceFormat", bmz);
        }
        
        public static string ReturnValueDescription() {
            return ResourceLookup2.GetString("ReturnValueDescription", bmz);
        }
        
        public static string ReturnValueDescriptionDescription() {
            return ResourceLookup2.GetString("ReturnValueDescriptionDescription", bmz);
        }
        
        public static string ReturnValueDescriptionDisplayName() {
            return ResourceLookup2.GetString("ReturnValueDescriptionDisplayName", bmz);
        }
        
        public static string ReturnValueExpressionDescription() {
            return ResourceLookup2.GetString("ReturnValueExpressionDescription", bmz);
        }
        
        public static string ReturnValueExpressionDisplayName() {
            return ResourceLookup2.GetString("ReturnValueExpressionDisplayName", bmz);
        }
        
        public static string ReturnValueNameDescription() {
            return ResourceLookup2.GetString("ReturnValueNameDescription", bmz);
        }
        
        public static string ReturnValueNameDisplayName() {
            return ResourceLookup2.GetString("ReturnValueNameDisplayName", bmz);
        }
        
        public static string ReturnValueStateDescription() {
            return ResourceLookup2.GetString("ReturnValueStateDescription", bmz);
        }
        
        public static string ReturnValuesDescription() {
            return ResourceLookup2.GetString("ReturnValuesDescription", bmz);
        }
        
        public static string ReturnValuesDisplayName() {
            return ResourceLookup2.GetString("ReturnValuesDisplayName", bmz);
        }
        
        public static string ReviewPeriodPropertyDescription() {
            return ResourceLookup2.GetString("ReviewPeriodPropertyDescription", bmz);
        }
        
        public static string ReviewPeriodPropertyTitle() {
            return ResourceLookup2.GetString("ReviewPeriodPropertyTitle", bmz);
        }
        
        public static string ReviewTimerNamePropertyDescription() {
            return ResourceLookup2.GetString("ReviewTimerNamePropertyDescription", bmz);
        }
        
        public static string ReviewTimerNamePropertyTitle() {
            return ResourceLookup2.GetString("ReviewTimerNamePropertyTitle", bmz);
        }
        
        public static string Rf() {
            return ResourceLookup2.GetString("Rf", bmz);
        }
        
        public static string Rg() {
            return ResourceLookup2.GetString("Rg", bmz);
        }
        
        public static string Rh() {
            return ResourceLookup2.GetString("Rh", bmz);
        }
        
        public static string Ri() {
            return ResourceLookup2.GetString("Ri", bmz);
        }
        
        public static string RiskAnalysisStarting() {
            return ResourceLookup2.GetString("RiskAnalysisStarting", bmz);
        }
        
        public static string Rj() {
            return ResourceLookup2.GetString("Rj", bmz);
        }
        
        public static string Rk() {
            return ResourceLookup2.GetString("Rk", bmz);
        }
        
        public static string RouteConstraintCategory() {
            return ResourceLookup2.GetString("RouteConstraintCategory", bmz);
        }
        
        public static string RouteProcessing {
            get {
                return ResourceLookup2.GetString("RouteProcessing", bmz);
            }
        }
        
        public static string RouteRequestDynamicSelectionRule {
            get {
                return ResourceLookup2.GetString("RouteRequestDynamicSelectionRule", bmz);
            }
        }
        
        public static string RouteRequestDynamicSelectionRuleDescription {
            get {
                return ResourceLookup2.GetString("RouteRequestDynamicSelectionRuleDescription", bmz);
            }
        }
        
        public static string RouteRequestQueueDescription {
            get {
                return ResourceLookup2.GetString("RouteRequestQueueDescription", bmz);
            }
        }
        
        public static string RouteRequestRankingExpression {
            get {
                return ResourceLookup2.GetString("RouteRequestRankingExpression", bmz);
            }
        }
        
        public static string RouteRequestRankingExpressionDescription {
            get {
                return ResourceLookup2.GetString("RouteRequestRankingExpressionDescription", bmz);
            }
        }
        
        public static string RouteRequestRankingRule {
            get {
                return ResourceLookup2.GetString("RouteRequestRankingRule", bmz);
            }
        }
        
        public static string RouteRequestRankingRuleDescription {
            get {
                return ResourceLookup2.GetString("RouteRequestRankingRuleDescription", bmz);
            }
        }
        
        public static string RouterAllNodesBlocked {
            get {
                return ResourceLookup2.GetString("RouterAllNodesBlocked", bmz);
            }
        }
        
        public static string RouterConfirmationNotAllowed {
            get {
                return ResourceLookup2.GetString("RouterConfirmationNotAllowed", bmz);
            }
        }
        
        public static string RouterDestinationAssigned {
            get {
                return ResourceLookup2.GetString("RouterDestinationAssigned", bmz);
            }
        }
        
        public static string RouterRequestSelected {
            get {
                return ResourceLookup2.GetString("RouterRequestSelected", bmz);
            }
        }
        
        public static string RouterSearchNotAllowed {
            get {
                return ResourceLookup2.GetString("RouterSearchNotAllowed", bmz);
            }
        }
        
        public static string RouterTryingSelection {
            get {
                return ResourceLookup2.GetString("RouterTryingSelection", bmz);
            }
        }
        
        public static string RoutingGroupDescription() {
            return ResourceLookup2.GetString("RoutingGroupDescription", bmz);
        }
        
        public static string RoutingGroupDisplayName() {
            return ResourceLookup2.GetString("RoutingGroupDisplayName", bmz);
        }
        
        public static string RowForKeyHelp() {
            return ResourceLookup2.GetString("RowForKeyHelp", bmz);
        }
        
        public static string RowNotActiveMessage() {
            return ResourceLookup2.GetString("RowNotActiveMessage", bmz);
        }
        
        public static string RowReferencesFormat() {
            return ResourceLookup2.GetString("RowReferencesFormat", bmz);
        }
        
        public static string RowsLabel() {
            return ResourceLookup2.GetString("RowsLabel", bmz);
        }
        
        public static string RunnableHelp() {
            return ResourceLookup2.GetString("RunnableHelp", bmz);
        }
        
        public static string RunnableLabel() {
            return ResourceLookup2.GetString("RunnableLabel", bmz);
        }
        
        public static string S() {
            return ResourceLookup2.GetString("S", bmz);
        }
        
        public static string SA() {
            return ResourceLookup2.GetString("SA", bmz);
        }
        
        public static string SB() {
            return ResourceLookup2.GetString("SB", bmz);
        }
        
        public static string SC() {
            return ResourceLookup2.GetString("SC", bmz);
        }
        
        public static string SD() {
            return ResourceLookup2.GetString("SD", bmz);
        }
        
        public static string SE() {
            return ResourceLookup2.GetString("SE", bmz);
        }
        
        public static string SF() {
            return ResourceLookup2.GetString("SF", bmz);
        }
        
        public static string SG() {
            return ResourceLookup2.GetString("SG", bmz);
        }
        
        public static string Sa() {
            return ResourceLookup2.GetString("Sa", bmz);
        }
        
        public static string SaveStockQuantReferencePropertyDescription {
            get {
                return ResourceLookup2.GetString("SaveStockQuantReferencePropertyDescription", bmz);
            }
        }
        
        public static string SaveStockQuantReferencePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("SaveStockQuantReferencePropertyDisplayName", bmz);
            }
        }
        
        public static string Sb() {
            return ResourceLookup2.GetString("Sb", bmz);
        }
        
        public static string Sc() {
            return ResourceLookup2.GetString("Sc", bmz);
        }
        
        public static string ScenarioNameExists() {
            return ResourceLookup2.GetString("ScenarioNameExists", bmz);
        }
        
        public static string ScheduleRunUnavailable() {
            return ResourceLookup2.GetString("ScheduleRunUnavailable", bmz);
        }
        
        public static string Sd() {
            return ResourceLookup2.GetString("Sd", bmz);
        }
        
        public static string Se() {
            return ResourceLookup2.GetString("Se", bmz);
        }
        
        public static string SealedHelp() {
            return ResourceLookup2.GetString("SealedHelp", bmz);
        }
        
        public static string SealedLabel() {
            return ResourceLookup2.GetString("SealedLabel", bmz);
        }
        
        public static string SearchCreatedTokenTrace {
            get {
                return ResourceLookup2.GetString("SearchCreatedTokenTrace", bmz);
            }
        }
        
        public static string Search_Limit() {
            return ResourceLookup2.GetString("Search_Limit", bmz);
        }
        
        public static string Search_Match_Condition() {
            return ResourceLookup2.GetString("Search_Match_Condition", bmz);
        }
        
        public static string Search_Search_Method() {
            return ResourceLookup2.GetString("Search_Search_Method", bmz);
        }
        
        public static string Search_Token_Wait_Action() {
            return ResourceLookup2.GetString("Search_Token_Wait_Action", bmz);
        }
        
        public static string SecondaryDescriptionHelp() {
            return ResourceLookup2.GetString("SecondaryDescriptionHelp", bmz);
        }
        
        public static string SecondaryDescriptionLabel() {
            return ResourceLookup2.GetString("SecondaryDescriptionLabel", bmz);
        }
        
        public static string SecondaryNameHelp() {
            return ResourceLookup2.GetString("SecondaryNameHelp", bmz);
        }
        
        public static string SecondaryNameLabel() {
            return ResourceLookup2.GetString("SecondaryNameLabel", bmz);
        }
        
        public static string SectionNameFlow() {
            return ResourceLookup2.GetString("SectionNameFlow", bmz);
        }
        
        public static string SectionNameGeneral() {
            return ResourceLookup2.GetString("SectionNameGeneral", bmz);
        }
        
        public static string SeizeLocationDescription() {
            return ResourceLookup2.GetString("SeizeLocationDescription", bmz);
        }
        
        public static string SeizeLocationDisplayName() {
            return ResourceLookup2.GetString("SeizeLocationDisplayName", bmz);
        }
        
        public static string SelectDropoffFailedExitDescription() {
            return ResourceLookup2.GetString("SelectDropoffFailedExitDescription", bmz);
        }
        
        public static string SelectDropoffFailedExitDisplayName() {
            return ResourceLookup2.GetString("SelectDropoffFailedExitDisplayName", bmz);
        }
        
        public static string SelectDropoffOkExitDescription() {
            return ResourceLookup2.GetString("SelectDropoffOkExitDescription", bmz);
        }
        
        public static string SelectDropoffOkExitDisplayName() {
            return ResourceLookup2.GetString("SelectDropoffOkExitDisplayName", bmz);
        }
        
        public static string SelectDropoffSelectionGoalDescription() {
            return ResourceLookup2.GetString("SelectDropoffSelectionGoalDescription", bmz);
        }
        
        public static string SelectDropoffSelectionGoalDisplayName() {
            return ResourceLookup2.GetString("SelectDropoffSelectionGoalDisplayName", bmz);
        }
        
        public static string SelectDropoffStepDescription() {
            return ResourceLookup2.GetString("SelectDropoffStepDescription", bmz);
        }
        
        public static string SelectDropoffTraceNoneSelected() {
            return ResourceLookup2.GetString("SelectDropoffTraceNoneSelected", bmz);
        }
        
        public static string SelectDropoffTraceNotAllowed() {
            return ResourceLookup2.GetString("SelectDropoffTraceNotAllowed", bmz);
        }
        
        public static string SelectDropoffTraceSelected() {
            return ResourceLookup2.GetString("SelectDropoffTraceSelected", bmz);
        }
        
        public static string SelectDropoffTraceStart() {
            return ResourceLookup2.GetString("SelectDropoffTraceStart", bmz);
        }
        
        public static string SelectDropoffTransporterObjectDescription() {
            return ResourceLookup2.GetString("SelectDropoffTransporterObjectDescription", bmz);
        }
        
        public static string SelectDropoffTransporterObjectDisplayName() {
            return ResourceLookup2.GetString("SelectDropoffTransporterObjectDisplayName", bmz);
        }
        
        public static string SelectDropoffTransporterTypeDescription() {
            return ResourceLookup2.GetString("SelectDropoffTransporterTypeDescription", bmz);
        }
        
        public static string SelectDropoffTransporterTypeDisplayName() {
            return ResourceLookup2.GetString("SelectDropoffTransporterTypeDisplayName", bmz);
        }
        
        public static string SelectVisitEntityObjectDescription() {
            return ResourceLookup2.GetString("SelectVisitEntityObjectDescription", bmz);
        }
        
        public static string SelectVisitEntityObjectDisplayName() {
            return ResourceLookup2.GetString("SelectVisitEntityObjectDisplayName", bmz);
        }
        
        public static string SelectVisitEntityTypeDescription() {
            return ResourceLookup2.GetString("SelectVisitEntityTypeDescription", bmz);
        }
        
        public static string SelectVisitEntityTypeDisplayName() {
            return ResourceLookup2.GetString("SelectVisitEntityTypeDisplayName", bmz);
        }
        
        public static string SelectVisitFailedExitDescription() {
            return ResourceLookup2.GetString("SelectVisitFailedExitDescription", bmz);
        }
        
        public static string SelectVisitFailedExitDisplayName() {
            return ResourceLookup2.GetString("SelectVisitFailedExitDisplayName", bmz);
        }
        
        public static string SelectVisitOkExitDescription() {
            return ResourceLookup2.GetString("SelectVisitOkExitDescription", bmz);
        }
        
        public static string SelectVisitOkExitDisplayName() {
            return ResourceLookup2.GetString("SelectVisitOkExitDisplayName", bmz);
        }
        
        public static string SelectVisitSelectionGoalDescription() {
            return ResourceLookup2.GetString("SelectVisitSelectionGoalDescription", bmz);
        }
        
        public static string SelectVisitSelectionGoalDisplayName() {
            return ResourceLookup2.GetString("SelectVisitSelectionGoalDisplayName", bmz);
        }
        
        public static string SelectVisitStepDescription() {
            return ResourceLookup2.GetString("SelectVisitStepDescription", bmz);
        }
        
        public static string SelectVisitTraceNoneSelected() {
            return ResourceLookup2.GetString("SelectVisitTraceNoneSelected", bmz);
        }
        
        public static string SelectVisitTraceSelected() {
            return ResourceLookup2.GetString("SelectVisitTraceSelected", bmz);
        }
        
        public static string SelectVisitTraceStart() {
            return ResourceLookup2.GetString("SelectVisitTraceStart", bmz);
        }
        
        public static string Selected_existing_stock_in_0_of_Storage_1_for_addition_of_Material_Volume_2_for_stock_type_3 {
            get {
                return ResourceLookup2.GetString("Selected_existing_stock_in_0_of_Storage_1_for_addition_of_Material_Volume_2_for_stock_type_3", bmz);
            }
        }
        
        public static string Selected_existing_stock_in_0_of_Storage_1_for_removal_of_Material_Volume_2_for_stock_type_3 {
            get {
                return ResourceLookup2.GetString("Selected_existing_stock_in_0_of_Storage_1_for_removal_of_Material_Volume_2_for_stock_type_3", bmz);
            }
        }
        
        public static string SelectionRulePropertyClassName() {
            return ResourceLookup2.GetString("SelectionRulePropertyClassName", bmz);
        }
        
        public static string SelectionRulePropertyDescription() {
            return ResourceLookup2.GetString("SelectionRulePropertyDescription", bmz);
        }
        
        public static string SetNetworkEntityObjectDescription() {
            return ResourceLookup2.GetString("SetNetworkEntityObjectDescription", bmz);
        }
        
        public static string SetNetworkEntityObjectDisplayName() {
            return ResourceLookup2.GetString("SetNetworkEntityObjectDisplayName", bmz);
        }
        
        public static string SetNetworkEntityTypeDescription() {
            return ResourceLookup2.GetString("SetNetworkEntityTypeDescription", bmz);
        }
        
        public static string SetNetworkEntityTypeDisplayName() {
            return ResourceLookup2.GetString("SetNetworkEntityTypeDisplayName", bmz);
        }
        
        public static string SetNetworkNewNetworkNameDescription() {
            return ResourceLookup2.GetString("SetNetworkNewNetworkNameDescription", bmz);
        }
        
        public static string SetNetworkNewNetworkNameDisplayName() {
            return ResourceLookup2.GetString("SetNetworkNewNetworkNameDisplayName", bmz);
        }
        
        public static string SetNetworkStepDescription() {
            return ResourceLookup2.GetString("SetNetworkStepDescription", bmz);
        }
        
        public static string SetNetworkTrace() {
            return ResourceLookup2.GetString("SetNetworkTrace", bmz);
        }
        
        public static string SetNodeAutoClearDescription() {
            return ResourceLookup2.GetString("SetNodeAutoClearDescription", bmz);
        }
        
        public static string SetNodeAutoClearDisplayName() {
            return ResourceLookup2.GetString("SetNodeAutoClearDisplayName", bmz);
        }
        
        public static string SetNodeConstraintLogicNameDescription() {
            return ResourceLookup2.GetString("SetNodeConstraintLogicNameDescription", bmz);
        }
        
        public static string SetNodeConstraintLogicNameDisplayName() {
            return ResourceLookup2.GetString("SetNodeConstraintLogicNameDisplayName", bmz);
        }
        
        public static string SetNodeDestinationTypeDescription() {
            return ResourceLookup2.GetString("SetNodeDestinationTypeDescription", bmz);
        }
        
        public static string SetNodeDestinationTypeDisplayName() {
            return ResourceLookup2.GetString("SetNodeDestinationTypeDisplayName", bmz);
        }
        
        public static string SetNodeEntityObjectDescription() {
            return ResourceLookup2.GetString("SetNodeEntityObjectDescription", bmz);
        }
        
        public static string SetNodeEntityObjectDisplayName() {
            return ResourceLookup2.GetString("SetNodeEntityObjectDisplayName", bmz);
        }
        
        public static string SetNodeEntityTypeDescription() {
            return ResourceLookup2.GetString("SetNodeEntityTypeDescription", bmz);
        }
        
        public static string SetNodeEntityTypeDisplayName() {
            return ResourceLookup2.GetString("SetNodeEntityTypeDisplayName", bmz);
        }
        
        public static string SetNodeMatchConditionDescription() {
            return ResourceLookup2.GetString("SetNodeMatchConditionDescription", bmz);
        }
        
        public static string SetNodeMatchConditionDisplayName() {
            return ResourceLookup2.GetString("SetNodeMatchConditionDisplayName", bmz);
        }
        
        public static string SetNodeNodeIdNumberDescription() {
            return ResourceLookup2.GetString("SetNodeNodeIdNumberDescription", bmz);
        }
        
        public static string SetNodeNodeIdNumberDisplayName() {
            return ResourceLookup2.GetString("SetNodeNodeIdNumberDisplayName", bmz);
        }
        
        public static string SetNodeNodeNameDescription() {
            return ResourceLookup2.GetString("SetNodeNodeNameDescription", bmz);
        }
        
        public static string SetNodeNodeNameDisplayName() {
            return ResourceLookup2.GetString("SetNodeNodeNameDisplayName", bmz);
        }
        
        public static string SetNodeRouteConstraintLogicDescription() {
            return ResourceLookup2.GetString("SetNodeRouteConstraintLogicDescription", bmz);
        }
        
        public static string SetNodeRouteConstraintLogicDisplayName() {
            return ResourceLookup2.GetString("SetNodeRouteConstraintLogicDisplayName", bmz);
        }
        
        public static string SetNodeStepDescription() {
            return ResourceLookup2.GetString("SetNodeStepDescription", bmz);
        }
        
        public static string Setup {
            get {
                return ResourceLookup2.GetString("Setup", bmz);
            }
        }
        
        public static string Sf() {
            return ResourceLookup2.GetString("Sf", bmz);
        }
        
        public static string Sg() {
            return ResourceLookup2.GetString("Sg", bmz);
        }
        
        public static string ShowInDropdownsHelp() {
            return ResourceLookup2.GetString("ShowInDropdownsHelp", bmz);
        }
        
        public static string ShowInDropdownsProperty() {
            return ResourceLookup2.GetString("ShowInDropdownsProperty", bmz);
        }
        
        public static string ShowInTooltipsHelp() {
            return ResourceLookup2.GetString("ShowInTooltipsHelp", bmz);
        }
        
        public static string ShowInTooltipsProperty() {
            return ResourceLookup2.GetString("ShowInTooltipsProperty", bmz);
        }
        
        public static string SiteObjectName() {
            return ResourceLookup2.GetString("SiteObjectName", bmz);
        }
        
        public static string SiteObjectName_Description() {
            return ResourceLookup2.GetString("SiteObjectName_Description", bmz);
        }
        
        public static string SitePropertyDescription() {
            return ResourceLookup2.GetString("SitePropertyDescription", bmz);
        }
        
        public static string SitePropertyTitle() {
            return ResourceLookup2.GetString("SitePropertyTitle", bmz);
        }
        
        public static string SizeCategory() {
            return ResourceLookup2.GetString("SizeCategory", bmz);
        }
        
        public static string SizeCategoryName() {
            return ResourceLookup2.GetString("SizeCategoryName", bmz);
        }
        
        public static string SizeDescription() {
            return ResourceLookup2.GetString("SizeDescription", bmz);
        }
        
        public static string SkipAssignmentConditionDescription() {
            return ResourceLookup2.GetString("SkipAssignmentConditionDescription", bmz);
        }
        
        public static string SkipAssignmentConditionDisplayName() {
            return ResourceLookup2.GetString("SkipAssignmentConditionDisplayName", bmz);
        }
        
        public static string SkipStockRemovalConditionPropertyDescription {
            get {
                return ResourceLookup2.GetString("SkipStockRemovalConditionPropertyDescription", bmz);
            }
        }
        
        public static string SkipStockRemovalConditionPropertyDisplayName {
            get {
                return ResourceLookup2.GetString("SkipStockRemovalConditionPropertyDisplayName", bmz);
            }
        }
        
        public static string SkipStorageLocationAdditionConditionDescription() {
            return ResourceLookup2.GetString("SkipStorageLocationAdditionConditionDescription", bmz);
        }
        
        public static string SkipStorageLocationAdditionConditionDisplayName() {
            return ResourceLookup2.GetString("SkipStorageLocationAdditionConditionDisplayName", bmz);
        }
        
        public static string SkipStorageLocationRemovalConditionPropertyDescription {
            get {
                return ResourceLookup2.GetString("SkipStorageLocationRemovalConditionPropertyDescription", bmz);
            }
        }
        
        public static string SkipStorageLocationRemovalConditionPropertyDisplayName {
            get {
                return ResourceLookup2.GetString("SkipStorageLocationRemovalConditionPropertyDisplayName", bmz);
            }
        }
        
        public static string SlowDownTrace() {
            return ResourceLookup2.GetString("SlowDownTrace", bmz);
        }
        
        public static string SpeedUpTrace() {
            return ResourceLookup2.GetString("SpeedUpTrace", bmz);
        }
        
        public static string StandardPropertyCategory() {
            return ResourceLookup2.GetString("StandardPropertyCategory", bmz);
        }
        
        public static string StartOffsetHelp() {
            return ResourceLookup2.GetString("StartOffsetHelp", bmz);
        }
        
        public static string StartOffsetLabel() {
            return ResourceLookup2.GetString("StartOffsetLabel", bmz);
        }
        
        public static string StartOperationStepDescription() {
            return ResourceLookup2.GetString("StartOperationStepDescription", bmz);
        }
        
        public static string StartOperationTrace() {
            return ResourceLookup2.GetString("StartOperationTrace", bmz);
        }
        
        public static string StartRowDescription() {
            return ResourceLookup2.GetString("StartRowDescription", bmz);
        }
        
        public static string StartRowPropertyName() {
            return ResourceLookup2.GetString("StartRowPropertyName", bmz);
        }
        
        public static string StartTasksStepDescription() {
            return ResourceLookup2.GetString("StartTasksStepDescription", bmz);
        }
        
        public static string StateArrayNotIndexed() {
            return ResourceLookup2.GetString("StateArrayNotIndexed", bmz);
        }
        
        public static string StateAssignmentTrace() {
            return ResourceLookup2.GetString("StateAssignmentTrace", bmz);
        }
        
        public static string StateAssignmentTypeMismatch() {
            return ResourceLookup2.GetString("StateAssignmentTypeMismatch", bmz);
        }
        
        public static string StateFunctionNotFound() {
            return ResourceLookup2.GetString("StateFunctionNotFound", bmz);
        }
        
        public static string StateNotAvailable() {
            return ResourceLookup2.GetString("StateNotAvailable", bmz);
        }
        
        public static string StateStatisticImage {
            get {
                return ResourceLookup2.GetString("StateStatisticImage", bmz);
            }
        }
        
        public static string StateVariableNameDescription() {
            return ResourceLookup2.GetString("StateVariableNameDescription", bmz);
        }
        
        public static string StateVariableNameDisplayName() {
            return ResourceLookup2.GetString("StateVariableNameDisplayName", bmz);
        }
        
        public static string State_AvailableVolumeIn_Description {
            get {
                return ResourceLookup2.GetString("State_AvailableVolumeIn_Description", bmz);
            }
        }
        
        public static string State_AvailableWeightIn_Description {
            get {
                return ResourceLookup2.GetString("State_AvailableWeightIn_Description", bmz);
            }
        }
        
        public static string State_Capacity_Description {
            get {
                return ResourceLookup2.GetString("State_Capacity_Description", bmz);
            }
        }
        
        public static string State_Contents_Description {
            get {
                return ResourceLookup2.GetString("State_Contents_Description", bmz);
            }
        }
        
        public static string State_CurrentVolumeFlowIn_Description {
            get {
                return ResourceLookup2.GetString("State_CurrentVolumeFlowIn_Description", bmz);
            }
        }
        
        public static string State_CurrentVolumeFlowOut_Description {
            get {
                return ResourceLookup2.GetString("State_CurrentVolumeFlowOut_Description", bmz);
            }
        }
        
        public static string State_CurrentWeightFlowIn_Description {
            get {
                return ResourceLookup2.GetString("State_CurrentWeightFlowIn_Description", bmz);
            }
        }
        
        public static string State_CurrentWeightFlowOut_Description {
            get {
                return ResourceLookup2.GetString("State_CurrentWeightFlowOut_Description", bmz);
            }
        }
        
        public static string State_DesiredDirection_Description {
            get {
                return ResourceLookup2.GetString("State_DesiredDirection_Description", bmz);
            }
        }
        
        public static string State_DesiredSpeed_Description {
            get {
                return ResourceLookup2.GetString("State_DesiredSpeed_Description", bmz);
            }
        }
        
        public static string State_DistanceToEnd_Description {
            get {
                return ResourceLookup2.GetString("State_DistanceToEnd_Description", bmz);
            }
        }
        
        public static string State_EntryQueue_Description {
            get {
                return ResourceLookup2.GetString("State_EntryQueue_Description", bmz);
            }
        }
        
        public static string State_Movement_Description {
            get {
                return ResourceLookup2.GetString("State_Movement_Description", bmz);
            }
        }
        
        public static string State_TransferInState_Description {
            get {
                return ResourceLookup2.GetString("State_TransferInState_Description", bmz);
            }
        }
        
        public static string StatesFormat() {
            return ResourceLookup2.GetString("StatesFormat", bmz);
        }
        
        public static string StatesGroup() {
            return ResourceLookup2.GetString("StatesGroup", bmz);
        }
        
        public static string StationBalkConditionOrProbabilityDescription() {
            return ResourceLookup2.GetString("StationBalkConditionOrProbabilityDescription", bmz);
        }
        
        public static string StationBalkConditionOrProbabilityDisplayName() {
            return ResourceLookup2.GetString("StationBalkConditionOrProbabilityDisplayName", bmz);
        }
        
        public static string StationBalkEnteringDecisionTypeDescription() {
            return ResourceLookup2.GetString("StationBalkEnteringDecisionTypeDescription", bmz);
        }
        
        public static string StationBalkEnteringDecisionTypeDisplayName() {
            return ResourceLookup2.GetString("StationBalkEnteringDecisionTypeDisplayName", bmz);
        }
        
        public static string StationCapacityChangedEventDescription() {
            return ResourceLookup2.GetString("StationCapacityChangedEventDescription", bmz);
        }
        
        public static string StationContentsRankingExpressionDescription() {
            return ResourceLookup2.GetString("StationContentsRankingExpressionDescription", bmz);
        }
        
        public static string StationContentsRankingExpressionDisplayName() {
            return ResourceLookup2.GetString("StationContentsRankingExpressionDisplayName", bmz);
        }
        
        public static string StationContentsRankingRuleDescription() {
            return ResourceLookup2.GetString("StationContentsRankingRuleDescription", bmz);
        }
        
        public static string StationContentsRankingRuleDisplayName() {
            return ResourceLookup2.GetString("StationContentsRankingRuleDisplayName", bmz);
        }
        
        public static string StationContentsStateDescription() {
            return ResourceLookup2.GetString("StationContentsStateDescription", bmz);
        }
        
        public static string StationCostPerUseDescription() {
            return ResourceLookup2.GetString("StationCostPerUseDescription", bmz);
        }
        
        public static string StationCostPerUseDisplayName() {
            return ResourceLookup2.GetString("StationCostPerUseDisplayName", bmz);
        }
        
        public static string StationCostStateDescription() {
            return ResourceLookup2.GetString("StationCostStateDescription", bmz);
        }
        
        public static string StationCostStateParameterName() {
            return ResourceLookup2.GetString("StationCostStateParameterName", bmz);
        }
        
        public static string StationCurrentCapacityStateDescription() {
            return ResourceLookup2.GetString("StationCurrentCapacityStateDescription", bmz);
        }
        
        public static string StationDescription() {
            return ResourceLookup2.GetString("StationDescription", bmz);
        }
        
        public static string StationEnteredEventDescription() {
            return ResourceLookup2.GetString("StationEnteredEventDescription", bmz);
        }
        
        public static string StationEntryDynamicSelectionRuleDescription() {
            return ResourceLookup2.GetString("StationEntryDynamicSelectionRuleDescription", bmz);
        }
        
        public static string StationEntryDynamicSelectionRuleDisplayName() {
            return ResourceLookup2.GetString("StationEntryDynamicSelectionRuleDisplayName", bmz);
        }
        
        public static string StationEntryQueueStateDescription() {
            return ResourceLookup2.GetString("StationEntryQueueStateDescription", bmz);
        }
        
        public static string StationEntryRankingExpressionDescription() {
            return ResourceLookup2.GetString("StationEntryRankingExpressionDescription", bmz);
        }
        
        public static string StationEntryRankingExpressionDisplayName() {
            return ResourceLookup2.GetString("StationEntryRankingExpressionDisplayName", bmz);
        }
        
        public static string StationEntryRankingRuleDescription() {
            return ResourceLookup2.GetString("StationEntryRankingRuleDescription", bmz);
        }
        
        public static string StationEntryRankingRuleDisplayName() {
            return ResourceLookup2.GetString("StationEntryRankingRuleDisplayName", bmz);
        }
        
        public static string StationExitedEventDescription() {
            return ResourceLookup2.GetString("StationExitedEventDescription", bmz);
        }
        
        public static string StationHoldingCostRateDescription() {
            return ResourceLookup2.GetString("StationHoldingCostRateDescription", bmz);
        }
        
        public static string StationHoldingCostRateDisplayName() {
            return ResourceLookup2.GetString("StationHoldingCostRateDisplayName", bmz);
        }
        
        public static string StationInitialCapacityDescription() {
            return ResourceLookup2.GetString("StationInitialCapacityDescription", bmz);
        }
        
        public static string StationInitialCapacityDisplayName() {
            return ResourceLookup2.GetString("StationInitialCapacityDisplayName", bmz);
        }
        
        public static string StationOnBalkedEnteringProcessDescription() {
            return ResourceLookup2.GetString("StationOnBalkedEnteringProcessDescription", bmz);
        }
        
        public static string StationOnBalkedEnteringProcessDisplayName() {
            return ResourceLookup2.GetString("StationOnBalkedEnteringProcessDisplayName", bmz);
        }
        
        public static string StationOnRenegedProcessDescription() {
            return ResourceLookup2.GetString("StationOnRenegedProcessDescription", bmz);
        }
        
        public static string StationOnRenegedProcessDisplayName() {
            return ResourceLookup2.GetString("StationOnRenegedProcessDisplayName", bmz);
        }
        
        public static string StationParentCostCenterDescription() {
            return ResourceLookup2.GetString("StationParentCostCenterDescription", bmz);
        }
        
        public static string StationParentCostCenterDisplayName() {
            return ResourceLookup2.GetString("StationParentCostCenterDisplayName", bmz);
        }
        
        public static string StationRedirectExternalNodeNameDescription() {
            return ResourceLookup2.GetString("StationRedirectExternalNodeNameDescription", bmz);
        }
        
        public static string StationRedirectExternalNodeNameDisplayName() {
            return ResourceLookup2.GetString("StationRedirectExternalNodeNameDisplayName", bmz);
        }
        
        public static string StationRedirectLocationTypeDescription() {
            return ResourceLookup2.GetString("StationRedirectLocationTypeDescription", bmz);
        }
        
        public static string StationRedirectLocationTypeDisplayName() {
            return ResourceLookup2.GetString("StationRedirectLocationTypeDisplayName", bmz);
        }
        
        public static string StationRedirectStationNameDescription() {
            return ResourceLookup2.GetString("StationRedirectStationNameDescription", bmz);
        }
        
        public static string StationRedirectStationNameDisplayName() {
            return ResourceLookup2.GetString("StationRedirectStationNameDisplayName", bmz);
        }
        
        public static string StationRenegeConditionOrProbabilityDescription() {
            return ResourceLookup2.GetString("StationRenegeConditionOrProbabilityDescription", bmz);
        }
        
        public static string StationRenegeConditionOrProbabilityDisplayName() {
            return ResourceLookup2.GetString("StationRenegeConditionOrProbabilityDisplayName", bmz);
        }
        
        public static string StationRenegeDecisionTypeDescription() {
            return ResourceLookup2.GetString("StationRenegeDecisionTypeDescription", bmz);
        }
        
        public static string StationRenegeDecisionTypeDisplayName() {
            return ResourceLookup2.GetString("StationRenegeDecisionTypeDisplayName", bmz);
        }
        
        public static string StationRenegeTriggerStartBoundaryDescription() {
            return ResourceLookup2.GetString("StationRenegeTriggerStartBoundaryDescription", bmz);
        }
        
        public static string StationRenegeTriggerStartBoundaryDisplayName() {
            return ResourceLookup2.GetString("StationRenegeTriggerStartBoundaryDisplayName", bmz);
        }
        
        public static string StationRenegeTriggerTypeDescription() {
            return ResourceLookup2.GetString("StationRenegeTriggerTypeDescription", bmz);
        }
        
        public static string StationRenegeTriggerTypeDisplayName() {
            return ResourceLookup2.GetString("StationRenegeTriggerTypeDisplayName", bmz);
        }
        
        public static string StationRenegeTriggeringEventNameDescription() {
            return ResourceLookup2.GetString("StationRenegeTriggeringEventNameDescription", bmz);
        }
        
        public static string StationRenegeTriggeringEventNameDisplayName() {
            return ResourceLookup2.GetString("StationRenegeTriggeringEventNameDisplayName", bmz);
        }
        
        public static string StationRenegeTriggersDescription() {
            return ResourceLookup2.GetString("StationRenegeTriggersDescription", bmz);
        }
        
        public static string StationRenegeTriggersDisplayName() {
            return ResourceLookup2.GetString("StationRenegeTriggersDisplayName", bmz);
        }
        
        public static string StationRenegeWaitDurationDescription() {
            return ResourceLookup2.GetString("StationRenegeWaitDurationDescription", bmz);
        }
        
        public static string StationRenegeWaitDurationDisplayName() {
            return ResourceLookup2.GetString("StationRenegeWaitDurationDisplayName", bmz);
        }
        
        public static string StationTransferInStateDescription() {
            return ResourceLookup2.GetString("StationTransferInStateDescription", bmz);
        }
        
        public static string StatisticConfidenceLevel_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("StatisticConfidenceLevel_DefinitionDescription", bmz);
            }
        }
        
        public static string StatisticConfidenceLevel_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticConfidenceLevel_DisplayName", bmz);
            }
        }
        
        public static string StatisticDataCategory_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("StatisticDataCategory_DefinitionDescription", bmz);
            }
        }
        
        public static string StatisticDataCategory_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticDataCategory_DisplayName", bmz);
            }
        }
        
        public static string StatisticDataItem_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("StatisticDataItem_DefinitionDescription", bmz);
            }
        }
        
        public static string StatisticDataItem_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticDataItem_DisplayName", bmz);
            }
        }
        
        public static string StatisticDataSource_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("StatisticDataSource_DefinitionDescription", bmz);
            }
        }
        
        public static string StatisticDataSource_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticDataSource_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_Category_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_Category_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_Category_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_Category_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_ConfidenceLevel_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_ConfidenceLevel_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_ConfidenceLevel_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_ConfidenceLevel_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_DataItem_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_DataItem_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_DataItem_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_DataItem_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_DataSource_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_DataSource_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_DataSource_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_DataSource_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_DisplayCategory_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_DisplayCategory_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_DisplayCategory_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_DisplayCategory_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_LogObservations_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_LogObservations_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_LogObservations_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_LogObservations_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_StateVariableName_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_StateVariableName_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_StateVariableName_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_StateVariableName_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_Property_StoppingCondition_Description {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_StoppingCondition_Description", bmz);
            }
        }
        
        public static string StatisticElement_Property_StoppingCondition_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticElement_Property_StoppingCondition_DisplayName", bmz);
            }
        }
        
        public static string StatisticElement_StoppingConditionTrace {
            get {
                return ResourceLookup2.GetString("StatisticElement_StoppingConditionTrace", bmz);
            }
        }
        
        public static string StatisticLogObservations_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("StatisticLogObservations_DefinitionDescription", bmz);
            }
        }
        
        public static string StatisticLogObservations_DisplayName {
            get {
                return ResourceLookup2.GetString("StatisticLogObservations_DisplayName", bmz);
            }
        }
        
        public static string StatisticStopTraceFormat() {
            return ResourceLookup2.GetString("StatisticStopTraceFormat", bmz);
        }
        
        public static string StatisticsCategory {
            get {
                return ResourceLookup2.GetString("StatisticsCategory", bmz);
            }
        }
        
        public static string SteeringBehaviorDescription() {
            return ResourceLookup2.GetString("SteeringBehaviorDescription", bmz);
        }
        
        public static string SteeringBehaviorName() {
            return ResourceLookup2.GetString("SteeringBehaviorName", bmz);
        }
        
        public static string SteeringBehaviorNotFound() {
            return ResourceLookup2.GetString("SteeringBehaviorNotFound", bmz);
        }
        
        public static string StepDurationLtZeroErrorMessageFormat {
            get {
                return ResourceLookup2.GetString("StepDurationLtZeroErrorMessageFormat", bmz);
            }
        }
        
        public static string StepHasNoAlternateExit() {
            return ResourceLookup2.GetString("StepHasNoAlternateExit", bmz);
        }
        
        public static string StipulateArrivalInvalidTrace() {
            return ResourceLookup2.GetString("StipulateArrivalInvalidTrace", bmz);
        }
        
        public static string StipulateArrivalTrace() {
            return ResourceLookup2.GetString("StipulateArrivalTrace", bmz);
        }
        
        public static string StipulateBatchInvalidTrace() {
            return ResourceLookup2.GetString("StipulateBatchInvalidTrace", bmz);
        }
        
        public static string StipulateBatchTrace() {
            return ResourceLookup2.GetString("StipulateBatchTrace", bmz);
        }
        
        public static string StipulateDownstreamInvalidTrace() {
            return ResourceLookup2.GetString("StipulateDownstreamInvalidTrace", bmz);
        }
        
        public static string StipulateDownstreamTrace() {
            return ResourceLookup2.GetString("StipulateDownstreamTrace", bmz);
        }
        
        public static string StipulateOffsetInvalidTrace() {
            return ResourceLookup2.GetString("StipulateOffsetInvalidTrace", bmz);
        }
        
        public static string StipulateOffsetTrace() {
            return ResourceLookup2.GetString("StipulateOffsetTrace", bmz);
        }
        
        public static string StipulateStepDescription() {
            return ResourceLookup2.GetString("StipulateStepDescription", bmz);
        }
        
        public static string StipulationTypeDescription() {
            return ResourceLookup2.GetString("StipulationTypeDescription", bmz);
        }
        
        public static string StipulationTypeDisplayName() {
            return ResourceLookup2.GetString("StipulationTypeDisplayName", bmz);
        }
        
        public static string StockInventory() {
            return ResourceLookup2.GetString("StockInventory", bmz);
        }
        
        public static string StockQuantDescription() {
            return ResourceLookup2.GetString("StockQuantDescription", bmz);
        }
        
        public static string StockQuantSelectionPropertyDescription {
            get {
                return ResourceLookup2.GetString("StockQuantSelectionPropertyDescription", bmz);
            }
        }
        
        public static string StockQuantSelectionPropertyDisplayName {
            get {
                return ResourceLookup2.GetString("StockQuantSelectionPropertyDisplayName", bmz);
            }
        }
        
        public static string StockRemovalTypePropertyDescription {
            get {
                return ResourceLookup2.GetString("StockRemovalTypePropertyDescription", bmz);
            }
        }
        
        public static string StockRemovalTypePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("StockRemovalTypePropertyDisplayName", bmz);
            }
        }
        
        public static string StockRemovalsPropertyDescription {
            get {
                return ResourceLookup2.GetString("StockRemovalsPropertyDescription", bmz);
            }
        }
        
        public static string StockRemovalsPropertyDisplayName {
            get {
                return ResourceLookup2.GetString("StockRemovalsPropertyDisplayName", bmz);
            }
        }
        
        public static string StockRequirementBackorderClearedTrace() {
            return ResourceLookup2.GetString("StockRequirementBackorderClearedTrace", bmz);
        }
        
        public static string StockRequirementBackorderTimeoutTrace() {
            return ResourceLookup2.GetString("StockRequirementBackorderTimeoutTrace", bmz);
        }
        
        public static string StockRequirementBackorderedTrace() {
            return ResourceLookup2.GetString("StockRequirementBackorderedTrace", bmz);
        }
        
        public static string StockRequirementCompletedTrace() {
            return ResourceLookup2.GetString("StockRequirementCompletedTrace", bmz);
        }
        
        public static string StockRequirementQueuedTrace() {
            return ResourceLookup2.GetString("StockRequirementQueuedTrace", bmz);
        }
        
        public static string StockReservationReferencePropertyDescription {
            get {
                return ResourceLookup2.GetString("StockReservationReferencePropertyDescription", bmz);
            }
        }
        
        public static string StockReservationReferencePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("StockReservationReferencePropertyDisplayName", bmz);
            }
        }
        
        public static string StoppingCondition_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("StoppingCondition_DefinitionDescription", bmz);
            }
        }
        
        public static string StoppingCondition_DisplayName {
            get {
                return ResourceLookup2.GetString("StoppingCondition_DisplayName", bmz);
            }
        }
        
        public static string StorageBinIcon() {
            return ResourceLookup2.GetString("StorageBinIcon", bmz);
        }
        
        public static string StorageBinNamePropertyDescription {
            get {
                return ResourceLookup2.GetString("StorageBinNamePropertyDescription", bmz);
            }
        }
        
        public static string StorageBinNamePropertyDisplayName {
            get {
                return ResourceLookup2.GetString("StorageBinNamePropertyDisplayName", bmz);
            }
        }
        
        public static string StorageLocationAdditionsDescription() {
            return ResourceLookup2.GetString("StorageLocationAdditionsDescription", bmz);
        }
        
        public static string StorageLocationAdditionsDisplayName() {
            return ResourceLookup2.GetString("StorageLocationAdditionsDisplayName", bmz);
        }
        
        public static string StorageLocationRemovalsPropertyDescription {
            get {
                return ResourceLookup2.GetString("StorageLocationRemovalsPropertyDescription", bmz);
            }
        }
        
        public static string StorageLocationRemovalsPropertyDisplayName {
            get {
                return ResourceLookup2.GetString("StorageLocationRemovalsPropertyDisplayName", bmz);
            }
        }
        
        public static string Storage_Description {
            get {
                return ResourceLookup2.GetString("Storage_Description", bmz);
            }
        }
        
        public static string T() {
            return ResourceLookup2.GetString("T", bmz);
        }
        
        public static string TableAndColumnPropertyDescription() {
            return ResourceLookup2.GetString("TableAndColumnPropertyDescription", bmz);
        }
        
        public static string TableAndColumnPropertyName() {
            return ResourceLookup2.GetString("TableAndColumnPropertyName", bmz);
        }
        
        public static string TableColumnDescription() {
            return ResourceLookup2.GetString("TableColumnDescription", bmz);
        }
        
        public static string TableColumnPropertyName() {
            return ResourceLookup2.GetString("TableColumnPropertyName", bmz);
        }
        
        public static string TableImportCancelled() {
            return ResourceLookup2.GetString("TableImportCancelled", bmz);
        }
        
        public static string TableKeyPropertyDescription {
            get {
                return ResourceLookup2.GetString("TableKeyPropertyDescription", bmz);
            }
        }
        
        public static string TableKeyPropertyName {
            get {
                return ResourceLookup2.GetString("TableKeyPropertyName", bmz);
            }
        }
        
        public static string TableNameDescription() {
            return ResourceLookup2.GetString("TableNameDescription", bmz);
        }
        
        public static string TableNameDisplayName() {
            return ResourceLookup2.GetString("TableNameDisplayName", bmz);
        }
        
        public static string TableNotCallable() {
            return ResourceLookup2.GetString("TableNotCallable", bmz);
        }
        
        public static string TableNotFound() {
            return ResourceLookup2.GetString("TableNotFound", bmz);
        }
        
        public static string TableNotFoundFormat() {
            return ResourceLookup2.GetString("TableNotFoundFormat", bmz);
        }
        
        public static string TableNotSelectable() {
            return ResourceLookup2.GetString("TableNotSelectable", bmz);
        }
        
        public static string TableNotTimeIndexed() {
            return ResourceLookup2.GetString("TableNotTimeIndexed", bmz);
        }
        
        public static string TableReferencesFormat() {
            return ResourceLookup2.GetString("TableReferencesFormat", bmz);
        }
        
        public static string TableRows_Copy_Over_Table_Row_References_To_Token() {
            return ResourceLookup2.GetString("TableRows_Copy_Over_Table_Row_References_To_Token", bmz);
        }
        
        public static string TableScheduleClassName() {
            return ResourceLookup2.GetString("TableScheduleClassName", bmz);
        }
        
        public static string TableScheduleCostMultiplier() {
            return ResourceLookup2.GetString("TableScheduleCostMultiplier", bmz);
        }
        
        public static string TableScheduleCostMultiplierDescription() {
            return ResourceLookup2.GetString("TableScheduleCostMultiplierDescription", bmz);
        }
        
        public static string TableScheduleDescription() {
            return ResourceLookup2.GetString("TableScheduleDescription", bmz);
        }
        
        public static string TableScheduleEndDateTime() {
            return ResourceLookup2.GetString("TableScheduleEndDateTime", bmz);
        }
        
        public static string TableScheduleEndDateTimeDescription() {
            return ResourceLookup2.GetString("TableScheduleEndDateTimeDescription", bmz);
        }
        
        public static string TableScheduleExceptionCostMultiplier() {
            return ResourceLookup2.GetString("TableScheduleExceptionCostMultiplier", bmz);
        }
        
        public static string TableScheduleExceptionCostMultiplierDescription() {
            return ResourceLookup2.GetString("TableScheduleExceptionCostMultiplierDescription", bmz);
        }
        
        public static string TableScheduleExceptionEndDateTime() {
            return ResourceLookup2.GetString("TableScheduleExceptionEndDateTime", bmz);
        }
        
        public static string TableScheduleExceptionEndDateTimeDescription() {
            return ResourceLookup2.GetString("TableScheduleExceptionEndDateTimeDescription", bmz);
        }
        
        public static string TableScheduleExceptionScheduleValue() {
            return ResourceLookup2.GetString("TableScheduleExceptionScheduleValue", bmz);
        }
        
        public static string TableScheduleExceptionScheduleValueDescription() {
            return ResourceLookup2.GetString("TableScheduleExceptionScheduleValueDescription", bmz);
        }
        
        public static string TableScheduleExceptionStartDateTime() {
            return ResourceLookup2.GetString("TableScheduleExceptionStartDateTime", bmz);
        }
        
        public static string TableScheduleExceptionStartDateTimeDescription() {
            return ResourceLookup2.GetString("TableScheduleExceptionStartDateTimeDescription", bmz);
        }
        
        public static string TableScheduleExceptionTableName() {
            return ResourceLookup2.GetString("TableScheduleExceptionTableName", bmz);
        }
        
        public static string TableScheduleExceptionTableNameDescription() {
            return ResourceLookup2.GetString("TableScheduleExceptionTableNameDescription", bmz);
        }
        
        public static string TableScheduleGroup() {
            return ResourceLookup2.GetString("TableScheduleGroup", bmz);
        }
        
        public static string TableScheduleName() {
            return ResourceLookup2.GetString("TableScheduleName", bmz);
        }
        
        public static string TableScheduleNameDescription() {
            return ResourceLookup2.GetString("TableScheduleNameDescription", bmz);
        }
        
        public static string TableScheduleObjectType() {
            return ResourceLookup2.GetString("TableScheduleObjectType", bmz);
        }
        
        public static string TableScheduleOffsetCalculationType() {
            return ResourceLookup2.GetString("TableScheduleOffsetCalculationType", bmz);
        }
        
        public static string TableScheduleOffsetCalculationTypeDescription() {
            return ResourceLookup2.GetString("TableScheduleOffsetCalculationTypeDescription", bmz);
        }
        
        public static string TableScheduleRepeatStartDateTime() {
            return ResourceLookup2.GetString("TableScheduleRepeatStartDateTime", bmz);
        }
        
        public static string TableScheduleRepeatStartDateTimeDescription() {
            return ResourceLookup2.GetString("TableScheduleRepeatStartDateTimeDescription", bmz);
        }
        
        public static string TableScheduleRepeatStartOffset() {
            return ResourceLookup2.GetString("TableScheduleRepeatStartOffset", bmz);
        }
        
        public static string TableScheduleRepeatStartOffsetDescription() {
            return ResourceLookup2.GetString("TableScheduleRepeatStartOffsetDescription", bmz);
        }
        
        public static string TableScheduleRepeatStartType() {
            return ResourceLookup2.GetString("TableScheduleRepeatStartType", bmz);
        }
        
        public static string TableScheduleRepeatStartTypeDescription() {
            return ResourceLookup2.GetString("TableScheduleRepeatStartTypeDescription", bmz);
        }
        
        public static string TableScheduleRepeating() {
            return ResourceLookup2.GetString("TableScheduleRepeating", bmz);
        }
        
        public static string TableScheduleRepeatingDescription() {
            return ResourceLookup2.GetString("TableScheduleRepeatingDescription", bmz);
        }
        
        public static string TableScheduleRepeatingIntervalSize() {
            return ResourceLookup2.GetString("TableScheduleRepeatingIntervalSize", bmz);
        }
        
        public static string TableScheduleRepeatingIntervalSizeDescription() {
            return ResourceLookup2.GetString("TableScheduleRepeatingIntervalSizeDescription", bmz);
        }
        
        public static string TableScheduleRepeatingStartExpression() {
            return ResourceLookup2.GetString("TableScheduleRepeatingStartExpression", bmz);
        }
        
        public static string TableScheduleRepeatingStartExpressionDescription() {
            return ResourceLookup2.GetString("TableScheduleRepeatingStartExpressionDescription", bmz);
        }
        
        public static string TableScheduleScheduleValue() {
            return ResourceLookup2.GetString("TableScheduleScheduleValue", bmz);
        }
        
        public static string TableScheduleScheduleValueDescription() {
            return ResourceLookup2.GetString("TableScheduleScheduleValueDescription", bmz);
        }
        
        public static string TableScheduleStartDateTime() {
            return ResourceLookup2.GetString("TableScheduleStartDateTime", bmz);
        }
        
        public static string TableScheduleStartDateTimeDescription() {
            return ResourceLookup2.GetString("TableScheduleStartDateTimeDescription", bmz);
        }
        
        public static string TableScheduleSummaryFormat() {
            return ResourceLookup2.GetString("TableScheduleSummaryFormat", bmz);
        }
        
        public static string TableScheduleSummaryWithExceptionsFormat() {
            return ResourceLookup2.GetString("TableScheduleSummaryWithExceptionsFormat", bmz);
        }
        
        public static string TableScheduleTableName() {
            return ResourceLookup2.GetString("TableScheduleTableName", bmz);
        }
        
        public static string TableScheduleTableNameDescription() {
            return ResourceLookup2.GetString("TableScheduleTableNameDescription", bmz);
        }
        
        public static string TableValueTypeName() {
            return ResourceLookup2.GetString("TableValueTypeName", bmz);
        }
        
        public static string Tables_Ending_Index() {
            return ResourceLookup2.GetString("Tables_Ending_Index", bmz);
        }
        
        public static string Tables_Set_Table_Row_Conflict_Resolution() {
            return ResourceLookup2.GetString("Tables_Set_Table_Row_Conflict_Resolution", bmz);
        }
        
        public static string Tables_Table_Name() {
            return ResourceLookup2.GetString("Tables_Table_Name", bmz);
        }
        
        public static string TallyStatistic_Description {
            get {
                return ResourceLookup2.GetString("TallyStatistic_Description", bmz);
            }
        }
        
        public static string TaskAutoCancelTriggerDescription() {
            return ResourceLookup2.GetString("TaskAutoCancelTriggerDescription", bmz);
        }
        
        public static string TaskAutoCancelTriggerDisplayName() {
            return ResourceLookup2.GetString("TaskAutoCancelTriggerDisplayName", bmz);
        }
        
        public static string TaskBranchTypeDescription() {
            return ResourceLookup2.GetString("TaskBranchTypeDescription", bmz);
        }
        
        public static string TaskBranchTypeDisplayName() {
            return ResourceLookup2.GetString("TaskBranchTypeDisplayName", bmz);
        }
        
        public static string TaskConditionOrProbabilityDescription() {
            return ResourceLookup2.GetString("TaskConditionOrProbabilityDescription", bmz);
        }
        
        public static string TaskConditionOrProbabilityDisplayName() {
            return ResourceLookup2.GetString("TaskConditionOrProbabilityDisplayName", bmz);
        }
        
        public static string TaskGroupName() {
            return ResourceLookup2.GetString("TaskGroupName", bmz);
        }
        
        public static string TaskIdNumberDescription() {
            return ResourceLookup2.GetString("TaskIdNumberDescription", bmz);
        }
        
        public static string TaskIdNumberDisplayName() {
            return ResourceLookup2.GetString("TaskIdNumberDisplayName", bmz);
        }
        
        public static string TaskImmediatePredecessorsDescription() {
            return ResourceLookup2.GetString("TaskImmediatePredecessorsDescription", bmz);
        }
        
        public static string TaskImmediatePredecessorsDisplayName() {
            return ResourceLookup2.GetString("TaskImmediatePredecessorsDisplayName", bmz);
        }
        
        public static string TaskImmediateSuccessorsDescription() {
            return ResourceLookup2.GetString("TaskImmediateSuccessorsDescription", bmz);
        }
        
        public static string TaskImmediateSuccessorsDisplayName() {
            return ResourceLookup2.GetString("TaskImmediateSuccessorsDisplayName", bmz);
        }
        
        public static string TaskLogExpressionDescription() {
            return ResourceLookup2.GetString("TaskLogExpressionDescription", bmz);
        }
        
        public static string TaskLogExpressionWarningContent() {
            return ResourceLookup2.GetString("TaskLogExpressionWarningContent", bmz);
        }
        
        public static string TaskLogExpressionWarningHeading() {
            return ResourceLookup2.GetString("TaskLogExpressionWarningHeading", bmz);
        }
        
        public static string TaskLogicCategory() {
            return ResourceLookup2.GetString("TaskLogicCategory", bmz);
        }
        
        public static string TaskNameDescription() {
            return ResourceLookup2.GetString("TaskNameDescription", bmz);
        }
        
        public static string TaskNameDisplayName() {
            return ResourceLookup2.GetString("TaskNameDisplayName", bmz);
        }
        
        public static string TaskNeverReady() {
            return ResourceLookup2.GetString("TaskNeverReady", bmz);
        }
        
        public static string TaskPrecedenceMethodDescription() {
            return ResourceLookup2.GetString("TaskPrecedenceMethodDescription", bmz);
        }
        
        public static string TaskPrecedenceMethodDisplayName() {
            return ResourceLookup2.GetString("TaskPrecedenceMethodDisplayName", bmz);
        }
        
        public static string TaskProcessNameDescription() {
            return ResourceLookup2.GetString("TaskProcessNameDescription", bmz);
        }
        
        public static string TaskProcessNameDisplayName() {
            return ResourceLookup2.GetString("TaskProcessNameDisplayName", bmz);
        }
        
        public static string TaskSequenceDescription() {
            return ResourceLookup2.GetString("TaskSequenceDescription", bmz);
        }
        
        public static string TaskSequenceFinished() {
            return ResourceLookup2.GetString("TaskSequenceFinished", bmz);
        }
        
        public static string TaskSequenceNameDescription() {
            return ResourceLookup2.GetString("TaskSequenceNameDescription", bmz);
        }
        
        public static string TaskSequenceNameDisplayName() {
            return ResourceLookup2.GetString("TaskSequenceNameDisplayName", bmz);
        }
        
        public static string TaskSequenceNumberDescription() {
            return ResourceLookup2.GetString("TaskSequenceNumberDescription", bmz);
        }
        
        public static string TaskSequenceNumberDisplayName() {
            return ResourceLookup2.GetString("TaskSequenceNumberDisplayName", bmz);
        }
        
        public static string TaskSequenceStarted() {
            return ResourceLookup2.GetString("TaskSequenceStarted", bmz);
        }
        
        public static string TasksDescription() {
            return ResourceLookup2.GetString("TasksDescription", bmz);
        }
        
        public static string TasksDisplayName() {
            return ResourceLookup2.GetString("TasksDisplayName", bmz);
        }
        
        public static string Testers_Condition() {
            return ResourceLookup2.GetString("Testers_Condition", bmz);
        }
        
        public static string TheElementStepAttemptedToRemoveObjectFromIProcessModelObjectOrElementTypeRemoval {
            get {
                return ResourceLookup2.GetString("TheElementStepAttemptedToRemoveObjectFromIProcessModelObjectOrElementTypeRemoval", bmz);
            }
        }
        
        public static string TheElementStepAttemptedToRemoveQueueQueueQueueCannotRemoveObjectsAsQueueCanContainMultipleStreamsOfObjects {
            get {
                return ResourceLookup2.GetString("TheElementStepAttemptedToRemoveQueueQueueQueueCannotRemoveObjectsAsQueueCanContainMultipleStreamsOfObjects", bmz);
            }
        }
        
        public static string TheElementStepAttemptedToRemoveRowFromTableObjectTypeTableNameTheRowHadRelationshipsToRowsInOtherTables {
            get {
                return ResourceLookup2.GetString("TheElementStepAttemptedToRemoveRowFromTableObjectTypeTableNameTheRowHadRelationshipsToRowsInOtherTables", bmz);
            }
        }
        
        public static string TheElementStepWasAskedToRemoveStockFromItsAssignedStockReservationReferenceButTheReservationsTypeWasNotRemoval {
            get {
                return ResourceLookup2.GetString("TheElementStepWasAskedToRemoveStockFromItsAssignedStockReservationReferenceButTheReservationsTypeWasNotRemoval", bmz);
            }
        }
        
        public static string TheStepAskedTheItemWithRankOfXWasRemovedFromQueueQueueNameButTheQueueContainedYItems {
            get {
                return ResourceLookup2.GetString("TheStepAskedTheItemWithRankOfXWasRemovedFromQueueQueueNameButTheQueueContainedYItems", bmz);
            }
        }
        
        public static string TheStepAskedTheItemWithRankOfXWasRemovedFromQueueQueueNameButTheQueueWasEmpty {
            get {
                return ResourceLookup2.GetString("TheStepAskedTheItemWithRankOfXWasRemovedFromQueueQueueNameButTheQueueWasEmpty", bmz);
            }
        }
        
        public static string ThresholdStateVariableNameDescription() {
            return ResourceLookup2.GetString("ThresholdStateVariableNameDescription", bmz);
        }
        
        public static string ThresholdStateVariableNameDisplayName() {
            return ResourceLookup2.GetString("ThresholdStateVariableNameDisplayName", bmz);
        }
        
        public static string TiesTheElementRemovedRowFromTableObjectTypeTableName {
            get {
                return ResourceLookup2.GetString("TiesTheElementRemovedRowFromTableObjectTypeTableName", bmz);
            }
        }
        
        public static string TiesTheElementRemovedTheEntireContentOfTableObjectTypeTableName {
            get {
                return ResourceLookup2.GetString("TiesTheElementRemovedTheEntireContentOfTableObjectTypeTableName", bmz);
            }
        }
        
        public static string TimeIndexedIntervalDescription() {
            return ResourceLookup2.GetString("TimeIndexedIntervalDescription", bmz);
        }
        
        public static string TimeIndexedOffsetDescription() {
            return ResourceLookup2.GetString("TimeIndexedOffsetDescription", bmz);
        }
        
        public static string TimeIndexedRowDescription() {
            return ResourceLookup2.GetString("TimeIndexedRowDescription", bmz);
        }
        
        public static string TimeUnitsHelp() {
            return ResourceLookup2.GetString("TimeUnitsHelp", bmz);
        }
        
        public static string TokenClassMissing() {
            return ResourceLookup2.GetString("TokenClassMissing", bmz);
        }
        
        public static string TokenClassNameDescription() {
            return ResourceLookup2.GetString("TokenClassNameDescription", bmz);
        }
        
        public static string TokenClassNameDisplayName() {
            return ResourceLookup2.GetString("TokenClassNameDisplayName", bmz);
        }
        
        public static string TokenOnAssociatedObjectDestroyedActionDescription() {
            return ResourceLookup2.GetString("TokenOnAssociatedObjectDestroyedActionDescription", bmz);
        }
        
        public static string TokenOnAssociatedObjectDestroyedActionDisplayName() {
            return ResourceLookup2.GetString("TokenOnAssociatedObjectDestroyedActionDisplayName", bmz);
        }
        
        public static string TokenOnAssociatedObjectTransferRequestedActionDescription() {
            return ResourceLookup2.GetString("TokenOnAssociatedObjectTransferRequestedActionDescription", bmz);
        }
        
        public static string TokenOnAssociatedObjectTransferRequestedActionDisplayName() {
            return ResourceLookup2.GetString("TokenOnAssociatedObjectTransferRequestedActionDisplayName", bmz);
        }
        
        public static string TokenWaitActionDescription() {
            return ResourceLookup2.GetString("TokenWaitActionDescription", bmz);
        }
        
        public static string TokenWaitActionDisplayName() {
            return ResourceLookup2.GetString("TokenWaitActionDisplayName", bmz);
        }
        
        public static string TokensInProcessFunctionErrorMessageFormat() {
            return ResourceLookup2.GetString("TokensInProcessFunctionErrorMessageFormat", bmz);
        }
        
        public static string ToleranceHelp() {
            return ResourceLookup2.GetString("ToleranceHelp", bmz);
        }
        
        public static string ToleranceLabel() {
            return ResourceLookup2.GetString("ToleranceLabel", bmz);
        }
        
        public static string TooFewParameters() {
            return ResourceLookup2.GetString("TooFewParameters", bmz);
        }
        
        public static string TooManyParameters() {
            return ResourceLookup2.GetString("TooManyParameters", bmz);
        }
        
        public static string TopLevelModelNameWarning() {
            return ResourceLookup2.GetString("TopLevelModelNameWarning", bmz);
        }
        
        public static string TopLevelModelNameWarningDetail() {
            return ResourceLookup2.GetString("TopLevelModelNameWarningDetail", bmz);
        }
        
        public static string TraceAddingStorageArea() {
            return ResourceLookup2.GetString("TraceAddingStorageArea", bmz);
        }
        
        public static string TraceAddingStorageBin() {
            return ResourceLookup2.GetString("TraceAddingStorageBin", bmz);
        }
        
        public static string TraceAllRequirementsProcessed() {
            return ResourceLookup2.GetString("TraceAllRequirementsProcessed", bmz);
        }
        
        public static string TraceAllocated() {
            return ResourceLookup2.GetString("TraceAllocated", bmz);
        }
        
        public static string TraceAllocationFailed() {
            return ResourceLookup2.GetString("TraceAllocationFailed", bmz);
        }
        
        public static string TraceAlreadyDisengaged {
            get {
                return ResourceLookup2.GetString("TraceAlreadyDisengaged", bmz);
            }
        }
        
        public static string TraceAttemptingAllocation() {
            return ResourceLookup2.GetString("TraceAttemptingAllocation", bmz);
        }
        
        public static string TraceAvailableResourceCount() {
            return ResourceLookup2.GetString("TraceAvailableResourceCount", bmz);
        }
        
        public static string TraceAvailableUnits() {
            return ResourceLookup2.GetString("TraceAvailableUnits", bmz);
        }
        
        public static string TraceBreakpointActivated {
            get {
                return ResourceLookup2.GetString("TraceBreakpointActivated", bmz);
            }
        }
        
        public static string TraceBreakpointActivatedInOtherModel {
            get {
                return ResourceLookup2.GetString("TraceBreakpointActivatedInOtherModel", bmz);
            }
        }
        
        public static string TraceCannotDisengage {
            get {
                return ResourceLookup2.GetString("TraceCannotDisengage", bmz);
            }
        }
        
        public static string TraceCheckingAllResources() {
            return ResourceLookup2.GetString("TraceCheckingAllResources", bmz);
        }
        
        public static string TraceCheckingForcedSchedule() {
            return ResourceLookup2.GetString("TraceCheckingForcedSchedule", bmz);
        }
        
        public static string TraceCheckingResourceAvailability() {
            return ResourceLookup2.GetString("TraceCheckingResourceAvailability", bmz);
        }
        
        public static string TraceConditionValue {
            get {
                return ResourceLookup2.GetString("TraceConditionValue", bmz);
            }
        }
        
        public static string TraceDelayEnding {
            get {
                return ResourceLookup2.GetString("TraceDelayEnding", bmz);
            }
        }
        
        public static string TraceDelayImmediate {
            get {
                return ResourceLookup2.GetString("TraceDelayImmediate", bmz);
            }
        }
        
        public static string TraceDelayResumed {
            get {
                return ResourceLookup2.GetString("TraceDelayResumed", bmz);
            }
        }
        
        public static string TraceDelayScheduled {
            get {
                return ResourceLookup2.GetString("TraceDelayScheduled", bmz);
            }
        }
        
        public static string TraceDelayZero {
            get {
                return ResourceLookup2.GetString("TraceDelayZero", bmz);
            }
        }
        
        public static string TraceDisengageMovementRate {
            get {
                return ResourceLookup2.GetString("TraceDisengageMovementRate", bmz);
            }
        }
        
        public static string TraceDisengaging {
            get {
                return ResourceLookup2.GetString("TraceDisengaging", bmz);
            }
        }
        
        public static string TraceEntityFormat() {
            return ResourceLookup2.GetString("TraceEntityFormat", bmz);
        }
        
        public static string TraceFlagDescription() {
            return ResourceLookup2.GetString("TraceFlagDescription", bmz);
        }
        
        public static string TraceFlowRequestAllocated {
            get {
                return ResourceLookup2.GetString("TraceFlowRequestAllocated", bmz);
            }
        }
        
        public static string TraceFlowRequestReceived {
            get {
                return ResourceLookup2.GetString("TraceFlowRequestReceived", bmz);
            }
        }
        
        public static string TraceFlowRequestsFinished {
            get {
                return ResourceLookup2.GetString("TraceFlowRequestsFinished", bmz);
            }
        }
        
        public static string TraceForcedScheduleUnavailable() {
            return ResourceLookup2.GetString("TraceForcedScheduleUnavailable", bmz);
        }
        
        public static string TraceHeading() {
            return ResourceLookup2.GetString("TraceHeading", bmz);
        }
        
        public static string TraceInsufficientUnits() {
            return ResourceLookup2.GetString("TraceInsufficientUnits", bmz);
        }
        
        public static string TraceNextFlowRequest {
            get {
                return ResourceLookup2.GetString("TraceNextFlowRequest", bmz);
            }
        }
        
        public static string TraceNoUnitsRemaining() {
            return ResourceLookup2.GetString("TraceNoUnitsRemaining", bmz);
        }
        
        public static string TraceNonPositiveUnits() {
            return ResourceLookup2.GetString("TraceNonPositiveUnits", bmz);
        }
        
        public static string TraceObjectDestroyed {
            get {
                return ResourceLookup2.GetString("TraceObjectDestroyed", bmz);
            }
        }
        
        public static string TraceObjectFormat() {
            return ResourceLookup2.GetString("TraceObjectFormat", bmz);
        }
        
        public static string TraceObjectNotDestroyable {
            get {
                return ResourceLookup2.GetString("TraceObjectNotDestroyable", bmz);
            }
        }
        
        public static string TraceOutflowBlocked {
            get {
                return ResourceLookup2.GetString("TraceOutflowBlocked", bmz);
            }
        }
        
        public static string TraceOutflowStarting {
            get {
                return ResourceLookup2.GetString("TraceOutflowStarting", bmz);
            }
        }
        
        public static string TraceOutputSwitch {
            get {
                return ResourceLookup2.GetString("TraceOutputSwitch", bmz);
            }
        }
        
        public static string TraceOutputSwitchRestart {
            get {
                return ResourceLookup2.GetString("TraceOutputSwitchRestart", bmz);
            }
        }
        
        public static string TraceProbabilityValue {
            get {
                return ResourceLookup2.GetString("TraceProbabilityValue", bmz);
            }
        }
        
        public static string TraceProcessFormat() {
            return ResourceLookup2.GetString("TraceProcessFormat", bmz);
        }
        
        public static string TraceRegisteringWaitStates() {
            return ResourceLookup2.GetString("TraceRegisteringWaitStates", bmz);
        }
        
        public static string TraceRegulatorAllocation {
            get {
                return ResourceLookup2.GetString("TraceRegulatorAllocation", bmz);
            }
        }
        
        public static string TraceReleaseRuleFailed() {
            return ResourceLookup2.GetString("TraceReleaseRuleFailed", bmz);
        }
        
        public static string TraceRequirementCancelled() {
            return ResourceLookup2.GetString("TraceRequirementCancelled", bmz);
        }
        
        public static string TraceRequirementCompleting() {
            return ResourceLookup2.GetString("TraceRequirementCompleting", bmz);
        }
        
        public static string TraceRequirementSatisfied() {
            return ResourceLookup2.GetString("TraceRequirementSatisfied", bmz);
        }
        
        public static string TraceResourceUnavailable() {
            return ResourceLookup2.GetString("TraceResourceUnavailable", bmz);
        }
        
        public static string TraceSeizeRuleFailed() {
            return ResourceLookup2.GetString("TraceSeizeRuleFailed", bmz);
        }
        
        public static string TraceSelectionConditionFailed() {
            return ResourceLookup2.GetString("TraceSelectionConditionFailed", bmz);
        }
        
        public static string TraceTakingFalseExit {
            get {
                return ResourceLookup2.GetString("TraceTakingFalseExit", bmz);
            }
        }
        
        public static string TraceTakingTrueExit {
            get {
                return ResourceLookup2.GetString("TraceTakingTrueExit", bmz);
            }
        }
        
        public static string TraceTimeFormat() {
            return ResourceLookup2.GetString("TraceTimeFormat", bmz);
        }
        
        public static string TraceTimeOnlyFormat() {
            return ResourceLookup2.GetString("TraceTimeOnlyFormat", bmz);
        }
        
        public static string TraceTokenFormat() {
            return ResourceLookup2.GetString("TraceTokenFormat", bmz);
        }
        
        public static string TraceTravelingEntityFormat() {
            return ResourceLookup2.GetString("TraceTravelingEntityFormat", bmz);
        }
        
        public static string TraceUnitsRequired() {
            return ResourceLookup2.GetString("TraceUnitsRequired", bmz);
        }
        
        public static string TraceUpdatingForcedSchedule() {
            return ResourceLookup2.GetString("TraceUpdatingForcedSchedule", bmz);
        }
        
        public static string TraitFilterHelp() {
            return ResourceLookup2.GetString("TraitFilterHelp", bmz);
        }
        
        public static string TraitFilterProperty() {
            return ResourceLookup2.GetString("TraitFilterProperty", bmz);
        }
        
        public static string TransferInConditionDescription {
            get {
                return ResourceLookup2.GetString("TransferInConditionDescription", bmz);
            }
        }
        
        public static string TransferInConditionDisplayName {
            get {
                return ResourceLookup2.GetString("TransferInConditionDisplayName", bmz);
            }
        }
        
        public static string TransferInConstraintsTypeDescription {
            get {
                return ResourceLookup2.GetString("TransferInConstraintsTypeDescription", bmz);
            }
        }
        
        public static string TransferInConstraintsTypeDisplayName {
            get {
                return ResourceLookup2.GetString("TransferInConstraintsTypeDisplayName", bmz);
            }
        }
        
        public static string TransferOutConditionDescription {
            get {
                return ResourceLookup2.GetString("TransferOutConditionDescription", bmz);
            }
        }
        
        public static string TransferOutConditionDisplayName {
            get {
                return ResourceLookup2.GetString("TransferOutConditionDisplayName", bmz);
            }
        }
        
        public static string TransferOutConstraintsTypeDescription {
            get {
                return ResourceLookup2.GetString("TransferOutConstraintsTypeDescription", bmz);
            }
        }
        
        public static string TransferOutConstraintsTypeDisplayName {
            get {
                return ResourceLookup2.GetString("TransferOutConstraintsTypeDisplayName", bmz);
            }
        }
        
        public static string TransferPointNotAvailable() {
            return ResourceLookup2.GetString("TransferPointNotAvailable", bmz);
        }
        
        public static System.Drawing.Bitmap Transporter {
            get {
                return (System.Drawing.Bitmap)ResourceLookup2.GetObject("Transporter", bmz);
            }
        }
        
        public static string TransporterClosedMessage {
            get {
                return ResourceLookup2.GetString("TransporterClosedMessage", bmz);
            }
        }
        
        public static string TransporterRideClassNameFormat() {
            return ResourceLookup2.GetString("TransporterRideClassNameFormat", bmz);
        }
        
        public static string TransporterRideDescription() {
            return ResourceLookup2.GetString("TransporterRideDescription", bmz);
        }
        
        public static string TransporterUsageLogExpressionPropertyDescription() {
            return ResourceLookup2.GetString("TransporterUsageLogExpressionPropertyDescription", bmz);
        }
        
        public static string TransporterUsageLogExpressionWarningContent() {
            return ResourceLookup2.GetString("TransporterUsageLogExpressionWarningContent", bmz);
        }
        
        public static string TransporterUsageLogExpressionWarningHeading() {
            return ResourceLookup2.GetString("TransporterUsageLogExpressionWarningHeading", bmz);
        }
        
        public static string Transporter_Move_FromSiteObjectProperty {
            get {
                return ResourceLookup2.GetString("Transporter_Move_FromSiteObjectProperty", bmz);
            }
        }
        
        public static string Transporter_Move_FromSiteTypeProperty {
            get {
                return ResourceLookup2.GetString("Transporter_Move_FromSiteTypeProperty", bmz);
            }
        }
        
        public static string TransportersUsed_Transporter_List_Name() {
            return ResourceLookup2.GetString("TransportersUsed_Transporter_List_Name", bmz);
        }
        
        public static string TravelSteeringBehaviorPropertyClassName() {
            return ResourceLookup2.GetString("TravelSteeringBehaviorPropertyClassName", bmz);
        }
        
        public static string TravelSteeringBehaviorPropertyDescription() {
            return ResourceLookup2.GetString("TravelSteeringBehaviorPropertyDescription", bmz);
        }
        
        public static string TravelStepDescription() {
            return ResourceLookup2.GetString("TravelStepDescription", bmz);
        }
        
        public static string TravelTokenWaitActionDescription() {
            return ResourceLookup2.GetString("TravelTokenWaitActionDescription", bmz);
        }
        
        public static string TravelTokenWaitActionName() {
            return ResourceLookup2.GetString("TravelTokenWaitActionName", bmz);
        }
        
        public static string TriggerConditionDescription() {
            return ResourceLookup2.GetString("TriggerConditionDescription", bmz);
        }
        
        public static string TriggerConditionDisplayName() {
            return ResourceLookup2.GetString("TriggerConditionDisplayName", bmz);
        }
        
        public static string TriggerProperties() {
            return ResourceLookup2.GetString("TriggerProperties", bmz);
        }
        
        public static string TriggeredProcessNameDescription() {
            return ResourceLookup2.GetString("TriggeredProcessNameDescription", bmz);
        }
        
        public static string TriggeredProcessNameDisplayName() {
            return ResourceLookup2.GetString("TriggeredProcessNameDisplayName", bmz);
        }
        
        public static string TriggeringEventConditionDescription() {
            return ResourceLookup2.GetString("TriggeringEventConditionDescription", bmz);
        }
        
        public static string TriggeringEventConditionDisplayName() {
            return ResourceLookup2.GetString("TriggeringEventConditionDisplayName", bmz);
        }
        
        public static string TriggeringEventNameDescription() {
            return ResourceLookup2.GetString("TriggeringEventNameDescription", bmz);
        }
        
        public static string TriggeringEventNameDisplayName() {
            return ResourceLookup2.GetString("TriggeringEventNameDisplayName", bmz);
        }
        
        public static string Triggers {
            get {
                return ResourceLookup2.GetString("Triggers", bmz);
            }
        }
        
        public static string U() {
            return ResourceLookup2.GetString("U", bmz);
        }
        
        public static string UG() {
            return ResourceLookup2.GetString("UG", bmz);
        }
        
        public static string UH() {
            return ResourceLookup2.GetString("UH", bmz);
        }
        
        public static string UN() {
            return ResourceLookup2.GetString("UN", bmz);
        }
        
        public static string UO() {
            return ResourceLookup2.GetString("UO", bmz);
        }
        
        public static string UP() {
            return ResourceLookup2.GetString("UP", bmz);
        }
        
        public static string UR() {
            return ResourceLookup2.GetString("UR", bmz);
        }
        
        public static string US() {
            return ResourceLookup2.GetString("US", bmz);
        }
        
        public static string UT() {
            return ResourceLookup2.GetString("UT", bmz);
        }
        
        public static string UU() {
            return ResourceLookup2.GetString("UU", bmz);
        }
        
        public static string Ul() {
            return ResourceLookup2.GetString("Ul", bmz);
        }
        
        public static string Um() {
            return ResourceLookup2.GetString("Um", bmz);
        }
        
        public static string Un() {
            return ResourceLookup2.GetString("Un", bmz);
        }
        
        public static string UnBatchStepDescription() {
            return ResourceLookup2.GetString("UnBatchStepDescription", bmz);
        }
        
        public static string UnBatchTokenWaitActionDescription() {
            return ResourceLookup2.GetString("UnBatchTokenWaitActionDescription", bmz);
        }
        
        public static string UnBatchTokenWaitActionName() {
            return ResourceLookup2.GetString("UnBatchTokenWaitActionName", bmz);
        }
        
        public static string UnSetRowAllElementTableEmpty() {
            return ResourceLookup2.GetString("UnSetRowAllElementTableEmpty", bmz);
        }
        
        public static string UnSetRowAllElementTableNotFound() {
            return ResourceLookup2.GetString("UnSetRowAllElementTableNotFound", bmz);
        }
        
        public static string UnSetRowAllTokenTableEmpty() {
            return ResourceLookup2.GetString("UnSetRowAllTokenTableEmpty", bmz);
        }
        
        public static string UnSetRowAllTokenTableNotFound() {
            return ResourceLookup2.GetString("UnSetRowAllTokenTableNotFound", bmz);
        }
        
        public static string UnSetRowElementTableEmpty() {
            return ResourceLookup2.GetString("UnSetRowElementTableEmpty", bmz);
        }
        
        public static string UnSetRowElementTableError() {
            return ResourceLookup2.GetString("UnSetRowElementTableError", bmz);
        }
        
        public static string UnSetRowTokenTableEmpty() {
            return ResourceLookup2.GetString("UnSetRowTokenTableEmpty", bmz);
        }
        
        public static string UnSetRowTokenTableError() {
            return ResourceLookup2.GetString("UnSetRowTokenTableError", bmz);
        }
        
        public static string UnSubscribeEventNameDescription() {
            return ResourceLookup2.GetString("UnSubscribeEventNameDescription", bmz);
        }
        
        public static string UnSubscribeEventNameDisplayName() {
            return ResourceLookup2.GetString("UnSubscribeEventNameDisplayName", bmz);
        }
        
        public static string UnSubscribeEventTypeDescription() {
            return ResourceLookup2.GetString("UnSubscribeEventTypeDescription", bmz);
        }
        
        public static string UnSubscribeEventTypeDisplayName() {
            return ResourceLookup2.GetString("UnSubscribeEventTypeDisplayName", bmz);
        }
        
        public static string UnSubscribeEventsDescription() {
            return ResourceLookup2.GetString("UnSubscribeEventsDescription", bmz);
        }
        
        public static string UnSubscribeEventsDisplayName() {
            return ResourceLookup2.GetString("UnSubscribeEventsDisplayName", bmz);
        }
        
        public static string UnSubscribeProcessNameDescription() {
            return ResourceLookup2.GetString("UnSubscribeProcessNameDescription", bmz);
        }
        
        public static string UnSubscribeProcessNameDisplayName() {
            return ResourceLookup2.GetString("UnSubscribeProcessNameDisplayName", bmz);
        }
        
        public static string UnSubscribeStepDescription() {
            return ResourceLookup2.GetString("UnSubscribeStepDescription", bmz);
        }
        
        public static string UnexpectedElement() {
            return ResourceLookup2.GetString("UnexpectedElement", bmz);
        }
        
        public static string UnexpectedStateMember() {
            return ResourceLookup2.GetString("UnexpectedStateMember", bmz);
        }
        
        public static string UnitTypeDescription() {
            return ResourceLookup2.GetString("UnitTypeDescription", bmz);
        }
        
        public static string UnitTypeDisplayName() {
            return ResourceLookup2.GetString("UnitTypeDisplayName", bmz);
        }
        
        public static string UnitTypeHelp() {
            return ResourceLookup2.GetString("UnitTypeHelp", bmz);
        }
        
        public static string UnitTypeLabel() {
            return ResourceLookup2.GetString("UnitTypeLabel", bmz);
        }
        
        public static string UnitTypeProperty() {
            return ResourceLookup2.GetString("UnitTypeProperty", bmz);
        }
        
        public static string UnitTypePropertyHelp() {
            return ResourceLookup2.GetString("UnitTypePropertyHelp", bmz);
        }
        
        public static string UnitTypePropertyLabel() {
            return ResourceLookup2.GetString("UnitTypePropertyLabel", bmz);
        }
        
        public static string UnitTypePropertyNotFound() {
            return ResourceLookup2.GetString("UnitTypePropertyNotFound", bmz);
        }
        
        public static string UnitType_DefinitionDescription {
            get {
                return ResourceLookup2.GetString("UnitType_DefinitionDescription", bmz);
            }
        }
        
        public static string UnitType_DisplayName {
            get {
                return ResourceLookup2.GetString("UnitType_DisplayName", bmz);
            }
        }
        
        public static string UnitsDescription() {
            return ResourceLookup2.GetString("UnitsDescription", bmz);
        }
        
        public static string UnitsHelp() {
            return ResourceLookup2.GetString("UnitsHelp", bmz);
        }
        
        public static string UnitsLabel() {
            return ResourceLookup2.GetString("UnitsLabel", bmz);
        }
        
        public static string UnitsName() {
            return ResourceLookup2.GetString("UnitsName", bmz);
        }
        
        public static string UnitsProperty() {
            return ResourceLookup2.GetString("UnitsProperty", bmz);
        }
        
        public static string UnknownElementMember() {
            return ResourceLookup2.GetString("UnknownElementMember", bmz);
        }
        
        public static string UnknownListType() {
            return ResourceLookup2.GetString("UnknownListType", bmz);
        }
        
        public static string UnknownName() {
            return ResourceLookup2.GetString("UnknownName", bmz);
        }
        
        public static string UnknownObjectMember() {
            return ResourceLookup2.GetString("UnknownObjectMember", bmz);
        }
        
        public static string UnknownObjectType() {
            return ResourceLookup2.GetString("UnknownObjectType", bmz);
        }
        
        public static string UnknownStateFunction() {
            return ResourceLookup2.GetString("UnknownStateFunction", bmz);
        }
        
        public static string UnresolvedInContext() {
            return ResourceLookup2.GetString("UnresolvedInContext", bmz);
        }
        
        public static string UnsubscribeResumed() {
            return ResourceLookup2.GetString("UnsubscribeResumed", bmz);
        }
        
        public static string UnsubscribeStopped() {
            return ResourceLookup2.GetString("UnsubscribeStopped", bmz);
        }
        
        public static string Uo() {
            return ResourceLookup2.GetString("Uo", bmz);
        }
        
        public static string Up() {
            return ResourceLookup2.GetString("Up", bmz);
        }
        
        public static string UpdateCountHelp() {
            return ResourceLookup2.GetString("UpdateCountHelp", bmz);
        }
        
        public static string UpdateCountLabel() {
            return ResourceLookup2.GetString("UpdateCountLabel", bmz);
        }
        
        public static string UpdateEnabledHelp() {
            return ResourceLookup2.GetString("UpdateEnabledHelp", bmz);
        }
        
        public static string UpdateEnabledLabel() {
            return ResourceLookup2.GetString("UpdateEnabledLabel", bmz);
        }
        
        public static string UpdateIntervalHelp() {
            return ResourceLookup2.GetString("UpdateIntervalHelp", bmz);
        }
        
        public static string Uq() {
            return ResourceLookup2.GetString("Uq", bmz);
        }
        
        public static string Ur() {
            return ResourceLookup2.GetString("Ur", bmz);
        }
        
        public static string Us() {
            return ResourceLookup2.GetString("Us", bmz);
        }
        
        public static string UsageCostRateDescription() {
            return ResourceLookup2.GetString("UsageCostRateDescription", bmz);
        }
        
        public static string UsageCostRateDisplayName() {
            return ResourceLookup2.GetString("UsageCostRateDisplayName", bmz);
        }
        
        public static string Ut() {
            return ResourceLookup2.GetString("Ut", bmz);
        }
        
        public static string Uu() {
            return ResourceLookup2.GetString("Uu", bmz);
        }
        
        public static string V() {
            return ResourceLookup2.GetString("V", bmz);
        }
        
        public static string VB() {
            return ResourceLookup2.GetString("VB", bmz);
        }
        
        public static string VC() {
            return ResourceLookup2.GetString("VC", bmz);
        }
        
        public static string VD() {
            return ResourceLookup2.GetString("VD", bmz);
        }
        
        public static string VF() {
            return ResourceLookup2.GetString("VF", bmz);
        }
        
        public static string VG() {
            return ResourceLookup2.GetString("VG", bmz);
        }
        
        public static string VH() {
            return ResourceLookup2.GetString("VH", bmz);
        }
        
        public static string VI() {
            return ResourceLookup2.GetString("VI", bmz);
        }
        
        public static string VM() {
            return ResourceLookup2.GetString("VM", bmz);
        }
        
        public static string VN() {
            return ResourceLookup2.GetString("VN", bmz);
        }
        
        public static string VO() {
            return ResourceLookup2.GetString("VO", bmz);
        }
        
        public static string VS() {
            return ResourceLookup2.GetString("VS", bmz);
        }
        
        public static string VV() {
            return ResourceLookup2.GetString("VV", bmz);
        }
        
        public static string VW() {
            return ResourceLookup2.GetString("VW", bmz);
        }
        
        public static string VX() {
            return ResourceLookup2.GetString("VX", bmz);
        }
        
        public static string Va() {
            return ResourceLookup2.GetString("Va", bmz);
        }
        
        public static string ValidationErrorsPresent() {
            return ResourceLookup2.GetString("ValidationErrorsPresent", bmz);
        }
        
        public static string ValueCategoryName() {
            return ResourceLookup2.GetString("ValueCategoryName", bmz);
        }
        
        public static string ValueCountFormat() {
            return ResourceLookup2.GetString("ValueCountFormat", bmz);
        }
        
        public static string ValueRequired() {
            return ResourceLookup2.GetString("ValueRequired", bmz);
        }
        
        public static string ValueTruncatedToInteger() {
            return ResourceLookup2.GetString("ValueTruncatedToInteger", bmz);
        }
        
        public static string Variables_Save_Search_Expression_() {
            return ResourceLookup2.GetString("Variables_Save_Search_Expression_", bmz);
        }
        
        public static string Vc() {
            return ResourceLookup2.GetString("Vc", bmz);
        }
        
        public static string Vd() {
            return ResourceLookup2.GetString("Vd", bmz);
        }
        
        public static string VerboseHelp() {
            return ResourceLookup2.GetString("VerboseHelp", bmz);
        }
        
        public static string VerboseLabel() {
            return ResourceLookup2.GetString("VerboseLabel", bmz);
        }
        
        public static string VersionHelp() {
            return ResourceLookup2.GetString("VersionHelp", bmz);
        }
        
        public static string VersionLabel() {
            return ResourceLookup2.GetString("VersionLabel", bmz);
        }
        
        public static string Vf() {
            return ResourceLookup2.GetString("Vf", bmz);
        }
        
        public static string Vg() {
            return ResourceLookup2.GetString("Vg", bmz);
        }
        
        public static string Vh() {
            return ResourceLookup2.GetString("Vh", bmz);
        }
        
        public static string Vi() {
            return ResourceLookup2.GetString("Vi", bmz);
        }
        
        public static string VisitNodeEntityHasBeenVisited() {
            return ResourceLookup2.GetString("VisitNodeEntityHasBeenVisited", bmz);
        }
        
        public static string VisitNodeMoveIllegal() {
            return ResourceLookup2.GetString("VisitNodeMoveIllegal", bmz);
        }
        
        public static string VisitNodeStepDescription() {
            return ResourceLookup2.GetString("VisitNodeStepDescription", bmz);
        }
        
        public static string VisitRequestAccepted() {
            return ResourceLookup2.GetString("VisitRequestAccepted", bmz);
        }
        
        public static string VisitRequestCancelled() {
            return ResourceLookup2.GetString("VisitRequestCancelled", bmz);
        }
        
        public static string VisitRequestCompleted() {
            return ResourceLookup2.GetString("VisitRequestCompleted", bmz);
        }
        
        public static string VisitableModelObjectNotFound() {
            return ResourceLookup2.GetString("VisitableModelObjectNotFound", bmz);
        }
        
        public static string VisitorCannotReachDestination() {
            return ResourceLookup2.GetString("VisitorCannotReachDestination", bmz);
        }
        
        public static string VisitorCannotServeResource() {
            return ResourceLookup2.GetString("VisitorCannotServeResource", bmz);
        }
        
        public static string Vl() {
            return ResourceLookup2.GetString("Vl", bmz);
        }
        
        public static string Vm() {
            return ResourceLookup2.GetString("Vm", bmz);
        }
        
        public static string Vn() {
            return ResourceLookup2.GetString("Vn", bmz);
        }
        
        public static string VolumeDescription() {
            return ResourceLookup2.GetString("VolumeDescription", bmz);
        }
        
        public static string VolumeDisplayName() {
            return ResourceLookup2.GetString("VolumeDisplayName", bmz);
        }
        
        public static string Vs() {
            return ResourceLookup2.GetString("Vs", bmz);
        }
        
        public static string Vv() {
            return ResourceLookup2.GetString("Vv", bmz);
        }
        
        public static string Vw() {
            return ResourceLookup2.GetString("Vw", bmz);
        }
        
        public static string Vx() {
            return ResourceLookup2.GetString("Vx", bmz);
        }
        
        public static string W() {
            return ResourceLookup2.GetString("W", bmz);
        }
        
        public static string WC() {
            return ResourceLookup2.GetString("WC", bmz);
        }
        
        public static string WD() {
            return ResourceLookup2.GetString("WD", bmz);
        }
        
        public static string WE() {
            return ResourceLookup2.GetString("WE", bmz);
        }
        
        public static string WF() {
            return ResourceLookup2.GetString("WF", bmz);
        }
        
        public static string WG() {
            return ResourceLookup2.GetString("WG", bmz);
        }
        
        public static string WH() {
            return ResourceLookup2.GetString("WH", bmz);
        }
        
        public static string WI() {
            return ResourceLookup2.GetString("WI", bmz);
        }
        
        public static string WJ() {
            return ResourceLookup2.GetString("WJ", bmz);
        }
        
        public static string WK() {
            return ResourceLookup2.GetString("WK", bmz);
        }
        
        public static string WL() {
            return ResourceLookup2.GetString("WL", bmz);
        }
        
        public static string WM() {
            return ResourceLookup2.GetString("WM", bmz);
        }
        
        public static string WN() {
            return ResourceLookup2.GetString("WN", bmz);
        }
        
        public static string WV() {
            return ResourceLookup2.GetString("WV", bmz);
        }
        
        public static string WaitEventConditionDescription() {
            return ResourceLookup2.GetString("WaitEventConditionDescription", bmz);
        }
        
        public static string WaitEventConditionDisplayName() {
            return ResourceLookup2.GetString("WaitEventConditionDisplayName", bmz);
        }
        
        public static string WaitEventNameDescription() {
            return ResourceLookup2.GetString("WaitEventNameDescription", bmz);
        }
        
        public static string WaitEventNameDisplayName() {
            return ResourceLookup2.GetString("WaitEventNameDisplayName", bmz);
        }
        
        public static string WaitEventsDescription() {
            return ResourceLookup2.GetString("WaitEventsDescription", bmz);
        }
        
        public static string WaitEventsDisplayName() {
            return ResourceLookup2.GetString("WaitEventsDisplayName", bmz);
        }
        
        public static string WaitReplaceToken() {
            return ResourceLookup2.GetString("WaitReplaceToken", bmz);
        }
        
        public static string WaitStepDescription() {
            return ResourceLookup2.GetString("WaitStepDescription", bmz);
        }
        
        public static string WaitSubscribeToEvent() {
            return ResourceLookup2.GetString("WaitSubscribeToEvent", bmz);
        }
        
        public static string WaitSubscribedToken() {
            return ResourceLookup2.GetString("WaitSubscribedToken", bmz);
        }
        
        public static string WaitTimeoutEntry() {
            return ResourceLookup2.GetString("WaitTimeoutEntry", bmz);
        }
        
        public static string WaitTokenWaitActionDescription() {
            return ResourceLookup2.GetString("WaitTokenWaitActionDescription", bmz);
        }
        
        public static string WaitTokenWaitActionDisplayName() {
            return ResourceLookup2.GetString("WaitTokenWaitActionDisplayName", bmz);
        }
        
        public static string Wc() {
            return ResourceLookup2.GetString("Wc", bmz);
        }
        
        public static string Wd() {
            return ResourceLookup2.GetString("Wd", bmz);
        }
        
        public static string We() {
            return ResourceLookup2.GetString("We", bmz);
        }
        
        public static string Wf() {
            return ResourceLookup2.GetString("Wf", bmz);
        }
        
        public static string Wg() {
            return ResourceLookup2.GetString("Wg", bmz);
        }
        
        public static string Wh() {
            return ResourceLookup2.GetString("Wh", bmz);
        }
        
        public static string WhenComponentIsValid() {
            return ResourceLookup2.GetString("WhenComponentIsValid", bmz);
        }
        
        public static string Wi() {
            return ResourceLookup2.GetString("Wi", bmz);
        }
        
        public static string WidthDescription() {
            return ResourceLookup2.GetString("WidthDescription", bmz);
        }
        
        public static string WidthDisplayName() {
            return ResourceLookup2.GetString("WidthDisplayName", bmz);
        }
        
        public static string WidthParameterDescription() {
            return ResourceLookup2.GetString("WidthParameterDescription", bmz);
        }
        
        public static string WidthRateParameterDescription() {
            return ResourceLookup2.GetString("WidthRateParameterDescription", bmz);
        }
        
        public static string Wj() {
            return ResourceLookup2.GetString("Wj", bmz);
        }
        
        public static string Wk() {
            return ResourceLookup2.GetString("Wk", bmz);
        }
        
        public static string Wl() {
            return ResourceLookup2.GetString("Wl", bmz);
        }
        
        public static string Wm() {
            return ResourceLookup2.GetString("Wm", bmz);
        }
        
        public static string Wn() {
            return ResourceLookup2.GetString("Wn", bmz);
        }
        
        public static string WorkDayExceptionsDescription() {
            return ResourceLookup2.GetString("WorkDayExceptionsDescription", bmz);
        }
        
        public static string WorkDayExceptionsDisplayName() {
            return ResourceLookup2.GetString("WorkDayExceptionsDisplayName", bmz);
        }
        
        public static string WorkPeriodExceptionsDescription() {
            return ResourceLookup2.GetString("WorkPeriodExceptionsDescription", bmz);
        }
        
        public static string WorkPeriodExceptionsDisplayName() {
            return ResourceLookup2.GetString("WorkPeriodExceptionsDisplayName", bmz);
        }
        
        public static string WorkScheduleDescription() {
            return ResourceLookup2.GetString("WorkScheduleDescription", bmz);
        }
        
        public static string WorkScheduleDisplayName() {
            return ResourceLookup2.GetString("WorkScheduleDisplayName", bmz);
        }
        
        public static string WrongRunSpaceType() {
            return ResourceLookup2.GetString("WrongRunSpaceType", bmz);
        }
        
        public static string Wv() {
            return ResourceLookup2.GetString("Wv", bmz);
        }
        
        public static string X() {
            return ResourceLookup2.GetString("X", bmz);
        }
        
        public static string XA() {
            return ResourceLookup2.GetString("XA", bmz);
        }
        
        public static string XB() {
            return ResourceLookup2.GetString("XB", bmz);
        }
        
        public static string XC() {
            return ResourceLookup2.GetString("XC", bmz);
        }
        
        public static string XD() {
            return ResourceLookup2.GetString("XD", bmz);
        }
        
        public static string XE() {
            return ResourceLookup2.GetString("XE", bmz);
        }
        
        public static string XF() {
            return ResourceLookup2.GetString("XF", bmz);
        }
        
        public static string XG() {
            return ResourceLookup2.GetString("XG", bmz);
        }
        
        public static string XH() {
            return ResourceLookup2.GetString("XH", bmz);
        }
        
        public static string XW() {
            return ResourceLookup2.GetString("XW", bmz);
        }
        
        public static string XX() {
            return ResourceLookup2.GetString("XX", bmz);
        }
        
        public static string XY() {
            return ResourceLookup2.GetString("XY", bmz);
        }
        
        public static string XZ() {
            return ResourceLookup2.GetString("XZ", bmz);
        }
        
        public static string Xa() {
            return ResourceLookup2.GetString("Xa", bmz);
        }
        
        public static string Xb() {
            return ResourceLookup2.GetString("Xb", bmz);
        }
        
        public static string Xc() {
            return ResourceLookup2.GetString("Xc", bmz);
        }
        
        public static string Xd() {
            return ResourceLookup2.GetString("Xd", bmz);
        }
        
        public static string Xe() {
            return ResourceLookup2.GetString("Xe", bmz);
        }
        
        public static string Xf() {
            return ResourceLookup2.GetString("Xf", bmz);
        }
        
        public static string Xg() {
            return ResourceLookup2.GetString("Xg", bmz);
        }
        
        public static string XmlObjectNotInstantiated() {
            return ResourceLookup2.GetString("XmlObjectNotInstantiated", bmz);
        }
        
        public static string Xs() {
            return ResourceLookup2.GetString("Xs", bmz);
        }
        
        public static string Xv() {
            return ResourceLookup2.GetString("Xv", bmz);
        }
        
        public static string Xw() {
            return ResourceLookup2.GetString("Xw", bmz);
        }
        
        public static string Xx() {
            return ResourceLookup2.GetString("Xx", bmz);
        }
        
        public static string Xy() {
            return ResourceLookup2.GetString("Xy", bmz);
        }
        
        public static string Xz() {
            return ResourceLookup2.GetString("Xz", bmz);
        }
        
        public static string Y() {
            return ResourceLookup2.GetString("Y", bmz);
        }
        
        public static string YD() {
            return ResourceLookup2.GetString("YD", bmz);
        }
        
        public static string YE() {
            return ResourceLookup2.GetString("YE", bmz);
        }
        
        public static string YF() {
            return ResourceLookup2.GetString("YF", bmz);
        }
        
        public static string YG() {
            return ResourceLookup2.GetString("YG", bmz);
        }
        
        public static string YH() {
            return ResourceLookup2.GetString("YH", bmz);
        }
        
        public static string YI() {
            return ResourceLookup2.GetString("YI", bmz);
        }
        
        public static string YJ() {
            return ResourceLookup2.GetString("YJ", bmz);
        }
        
        public static string YK() {
            return ResourceLookup2.GetString("YK", bmz);
        }
        
        public static string YL() {
            return ResourceLookup2.GetString("YL", bmz);
        }
        
        public static string YM() {
            return ResourceLookup2.GetString("YM", bmz);
        }
        
        public static string YN() {
            return ResourceLookup2.GetString("YN", bmz);
        }
        
        public static string Yc() {
            return ResourceLookup2.GetString("Yc", bmz);
        }
        
        public static string Yd() {
            return ResourceLookup2.GetString("Yd", bmz);
        }
        
        public static string Ye() {
            return ResourceLookup2.GetString("Ye", bmz);
        }
        
        public static string Yf() {
            return ResourceLookup2.GetString("Yf", bmz);
        }
        
        public static string Yg() {
            return ResourceLookup2.GetString("Yg", bmz);
        }
        
        public static string Yh() {
            return ResourceLookup2.GetString("Yh", bmz);
        }
        
        public static string Yi() {
            return ResourceLookup2.GetString("Yi", bmz);
        }
        
        public static string Yj() {
            return ResourceLookup2.GetString("Yj", bmz);
        }
        
        public static string Yk() {
            return ResourceLookup2.GetString("Yk", bmz);
        }
        
        public static string Yl() {
            return ResourceLookup2.GetString("Yl", bmz);
        }
        
        public static string Ym() {
            return ResourceLookup2.GetString("Ym", bmz);
        }
        
        public static string Z() {
            return ResourceLookup2.GetString("Z", bmz);
        }
        
        public static string ZC() {
            return ResourceLookup2.GetString("ZC", bmz);
        }
        
        public static string ZD() {
            return ResourceLookup2.GetString("ZD", bmz);
        }
        
        public static string ZE() {
            return ResourceLookup2.GetString("ZE", bmz);
        }
        
        public static string ZF() {
            return ResourceLookup2.GetString("ZF", bmz);
        }
        
        public static string ZG() {
            return ResourceLookup2.GetString("ZG", bmz);
        }
        
        public static string ZH() {
            return ResourceLookup2.GetString("ZH", bmz);
        }
        
        public static string ZI() {
            return ResourceLookup2.GetString("ZI", bmz);
        }
        
        public static string ZJ() {
            return ResourceLookup2.GetString("ZJ", bmz);
        }
        
        public static string ZL() {
            return ResourceLookup2.GetString("ZL", bmz);
        }
        
        public static string ZO() {
            return ResourceLookup2.GetString("ZO", bmz);
        }
        
        public static string ZP() {
            return ResourceLookup2.GetString("ZP", bmz);
        }
        
        public static string ZQ() {
            return ResourceLookup2.GetString("ZQ", bmz);
        }
        
        public static string ZR() {
            return ResourceLookup2.GetString("ZR", bmz);
        }
        
        public static string ZS() {
            return ResourceLookup2.GetString("ZS", bmz);
        }
        
        public static string ZT() {
            return ResourceLookup2.GetString("ZT", bmz);
        }
        
        public static string ZU() {
            return ResourceLookup2.GetString("ZU", bmz);
        }
        
        public static string ZV() {
            return ResourceLookup2.GetString("ZV", bmz);
        }
        
        public static string ZW() {
            return ResourceLookup2.GetString("ZW", bmz);
        }
        
        public static string ZX() {
            return ResourceLookup2.GetString("ZX", bmz);
        }
        
        public static string ZY() {
            return ResourceLookup2.GetString("ZY", bmz);
        }
        
        public static string ZZ() {
            return ResourceLookup2.GetString("ZZ", bmz);
        }
        
        public static string Zb() {
            return ResourceLookup2.GetString("Zb", bmz);
        }
        
        public static string Zc() {
            return ResourceLookup2.GetString("Zc", bmz);
        }
        
        public static string Zd() {
            return ResourceLookup2.GetString("Zd", bmz);
        }
        
        public static string Ze() {
            return ResourceLookup2.GetString("Ze", bmz);
        }
        
        public static string ZeroSubstringStartPosition {
            get {
                return ResourceLookup2.GetString("ZeroSubstringStartPosition", bmz);
            }
        }
        
        public static string Zf() {
            return ResourceLookup2.GetString("Zf", bmz);
        }
        
        public static string Zh() {
            return ResourceLookup2.GetString("Zh", bmz);
        }
        
        public static string Zi() {
            return ResourceLookup2.GetString("Zi", bmz);
        }
        
        public static string Zk() {
            return ResourceLookup2.GetString("Zk", bmz);
        }
        
        public static string Zn() {
            return ResourceLookup2.GetString("Zn", bmz);
        }
        
        public static string Zo() {
            return ResourceLookup2.GetString("Zo", bmz);
        }
        
        public static string Zp() {
            return ResourceLookup2.GetString("Zp", bmz);
        }
        
        public static string Zq() {
            return ResourceLookup2.GetString("Zq", bmz);
        }
        
        public static string Zr() {
            return ResourceLookup2.GetString("Zr", bmz);
        }
        
        public static string Zs() {
            return ResourceLookup2.GetString("Zs", bmz);
        }
        
        public static string Zu() {
            return ResourceLookup2.GetString("Zu", bmz);
        }
        
        public static string Zv() {
            return ResourceLookup2.GetString("Zv", bmz);
        }
        
        public static string Zw() {
            return ResourceLookup2.GetString("Zw", bmz);
        }
        
        public static string Zx() {
            return ResourceLookup2.GetString("Zx", bmz);
        }
        
        public static string Zy() {
            return ResourceLookup2.GetString("Zy", bmz);
        }
        
        public static string Zz() {
            return ResourceLookup2.GetString("Zz", bmz);
        }
        
        public static string _0_of_Material_Volume_added_to_stock_in_1_of_Storage_2 {
            get {
                return ResourceLookup2.GetString("_0_of_Material_Volume_added_to_stock_in_1_of_Storage_2", bmz);
            }
        }
        
        public static string _0_of_Material_Volume_taken_from_stock_in_1_of_Storage_2 {
            get {
                return ResourceLookup2.GetString("_0_of_Material_Volume_taken_from_stock_in_1_of_Storage_2", bmz);
            }
        }
        
        public static string _1_is_an_invalid_Material_Volume_for_Storage_2 {
            get {
                return ResourceLookup2.GetString("_1_is_an_invalid_Material_Volume_for_Storage_2", bmz);
            }
        }
        
        public static string _1_is_an_invalid_Material_Volume_to_release_from_Storage_2 {
            get {
                return ResourceLookup2.GetString("_1_is_an_invalid_Material_Volume_to_release_from_Storage_2", bmz);
            }
        }
        
        public static string _1_is_too_large_a_unit_of_Material_Volume_for_Storage_2 {
            get {
                return ResourceLookup2.GetString("_1_is_too_large_a_unit_of_Material_Volume_for_Storage_2", bmz);
            }
        }
        
        public static string _1_is_too_large_a_unit_of_Material_Volume_to_release_from_Storage_2 {
            get {
                return ResourceLookup2.GetString("_1_is_too_large_a_unit_of_Material_Volume_to_release_from_Storage_2", bmz);
            }
        }
        
        public static string _Basic {
            get {
                return ResourceLookup2.GetString("_Basic", bmz);
            }
        }
        
        public static string _Observations {
            get {
                return ResourceLookup2.GetString("_Observations", bmz);
            }
        }
        
        public static string _Reporting {
            get {
                return ResourceLookup2.GetString("_Reporting", bmz);
            }
        }
        
        public static string aA() {
            return ResourceLookup2.GetString("aA", bmz);
        }
        
        public static string aAL() {
            return ResourceLookup2.GetString("aAL", bmz);
        }
        
        public static string aAM() {
            return ResourceLookup2.GetString("aAM", bmz);
        }
        
        public static string aAN() {
            return ResourceLookup2.GetString("aAN", bmz);
        }
        
        public static string aAO() {
            return ResourceLookup2.GetString("aAO", bmz);
        }
        
        public static string aAP() {
            return ResourceLookup2.GetString("aAP", bmz);
        }
        
        public static string aAQ() {
            return ResourceLookup2.GetString("aAQ", bmz);
        }
        
        public static string aAl() {
            return ResourceLookup2.GetString("aAl", bmz);
        }
        
        public static string aAm() {
            return ResourceLookup2.GetString("aAm", bmz);
        }
        
        public static string aAn() {
            return ResourceLookup2.GetString("aAn", bmz);
        }
        
        public static string aAo() {
            return ResourceLookup2.GetString("aAo", bmz);
        }
        
        public static string aAp() {
            return ResourceLookup2.GetString("aAp", bmz);
        }
        
        public static string aAq() {
            return ResourceLookup2.GetString("aAq", bmz);
        }
        
        public static string aB() {
            return ResourceLookup2.GetString("aB", bmz);
        }
        
        public static string aBA() {
            return ResourceLookup2.GetString("aBA", bmz);
        }
        
        public static string aBB() {
            return ResourceLookup2.GetString("aBB", bmz);
        }
        
        public static string aBC() {
            return ResourceLookup2.GetString("aBC", bmz);
        }
        
        public static string aBD() {
            return ResourceLookup2.GetString("aBD", bmz);
        }
        
        public static string aBE() {
            return ResourceLookup2.GetString("aBE", bmz);
        }
        
        public static string aBF() {
            return ResourceLookup2.GetString("aBF", bmz);
        }
        
        public static string aBG() {
            return ResourceLookup2.GetString("aBG", bmz);
        }
        
        public static string aBH() {
            return ResourceLookup2.GetString("aBH", bmz);
        }
        
        public static string aBI() {
            return ResourceLookup2.GetString("aBI", bmz);
        }
        
        public static string aBJ() {
            return ResourceLookup2.GetString("aBJ", bmz);
        }
        
        public static string aBa() {
            return ResourceLookup2.GetString("aBa", bmz);
        }
        
        public static string aBb() {
            return ResourceLookup2.GetString("aBb", bmz);
        }
        
        public static string aBc() {
            return ResourceLookup2.GetString("aBc", bmz);
        }
        
        public static string aBd() {
            return ResourceLookup2.GetString("aBd", bmz);
        }
        
        public static string aBe() {
            return ResourceLookup2.GetString("aBe", bmz);
        }
        
        public static string aBf() {
            return ResourceLookup2.GetString("aBf", bmz);
        }
        
        public static string aBg() {
            return ResourceLookup2.GetString("aBg", bmz);
        }
        
        public static string aBh() {
            return ResourceLookup2.GetString("aBh", bmz);
        }
        
        public static string aBj() {
            return ResourceLookup2.GetString("aBj", bmz);
        }
        
        public static string aC() {
            return ResourceLookup2.GetString("aC", bmz);
        }
        
        public static string aCW() {
            return ResourceLookup2.GetString("aCW", bmz);
        }
        
        public static string aCX() {
            return ResourceLookup2.GetString("aCX", bmz);
        }
        
        public static string aCY() {
            return ResourceLookup2.GetString("aCY", bmz);
        }
        
        public static string aCs() {
            return ResourceLookup2.GetString("aCs", bmz);
        }
        
        public static string aCw() {
            return ResourceLookup2.GetString("aCw", bmz);
        }
        
        public static string aCx() {
            return ResourceLookup2.GetString("aCx", bmz);
        }
        
        public static string aD() {
            return ResourceLookup2.GetString("aD", bmz);
        }
        
        public static string aDL() {
            return ResourceLookup2.GetString("aDL", bmz);
        }
        
        public static string aDN() {
            return ResourceLookup2.GetString("aDN", bmz);
        }
        
        public static string aDO() {
            return ResourceLookup2.GetString("aDO", bmz);
        }
        
        public static string aDP() {
            return ResourceLookup2.GetString("aDP", bmz);
        }
        
        public static string aDQ() {
            return ResourceLookup2.GetString("aDQ", bmz);
        }
        
        public static string aDR() {
            return ResourceLookup2.GetString("aDR", bmz);
        }
        
        public static string aDS() {
            return ResourceLookup2.GetString("aDS", bmz);
        }
        
        public static string aDT() {
            return ResourceLookup2.GetString("aDT", bmz);
        }
        
        public static string aDU() {
            return ResourceLookup2.GetString("aDU", bmz);
        }
        
        public static string aDV() {
            return ResourceLookup2.GetString("aDV", bmz);
        }
        
        public static string aDW() {
            return ResourceLookup2.GetString("aDW", bmz);
        }
        
        public static string aDX() {
            return ResourceLookup2.GetString("aDX", bmz);
        }
        
        public static string aDY() {
            return ResourceLookup2.GetString("aDY", bmz);
        }
        
        public static string aDZ() {
            return ResourceLookup2.GetString("aDZ", bmz);
        }
        
        public static string aDl() {
            return ResourceLookup2.GetString("aDl", bmz);
        }
        
        public static string aDn() {
            return ResourceLookup2.GetString("aDn", bmz);
        }
        
        public static string aDo() {
            return ResourceLookup2.GetString("aDo", bmz);
        }
        
        public static string aDp() {
            return ResourceLookup2.GetString("aDp", bmz);
        }
        
        public static string aDq() {
            return ResourceLookup2.GetString("aDq", bmz);
        }
        
        public static string aDr() {
            return ResourceLookup2.GetString("aDr", bmz);
        }
        
        public static string aDs() {
            return ResourceLookup2.GetString("aDs", bmz);
        }
        
        public static string aDt() {
            return ResourceLookup2.GetString("aDt", bmz);
        }
        
        public static string aDu() {
            return ResourceLookup2.GetString("aDu", bmz);
        }
        
        public static string aDv() {
            return ResourceLookup2.GetString("aDv", bmz);
        }
        
        public static string aDw() {
            return ResourceLookup2.GetString("aDw", bmz);
        }
        
        public static string aDx() {
            return ResourceLookup2.GetString("aDx", bmz);
        }
        
        public static string aDy() {
            return ResourceLookup2.GetString("aDy", bmz);
        }
        
        public static string aDz() {
            return ResourceLookup2.GetString("aDz", bmz);
        }
        
        public static string aE() {
            return ResourceLookup2.GetString("aE", bmz);
        }
        
        public static string aF() {
            return ResourceLookup2.GetString("aF", bmz);
        }
        
        public static string aFA() {
            return ResourceLookup2.GetString("aFA", bmz);
        }
        
        public static string aFB() {
            return ResourceLookup2.GetString("aFB", bmz);
        }
        
        public static string aFC() {
            return ResourceLookup2.GetString("aFC", bmz);
        }
        
        public static string aFD() {
            return ResourceLookup2.GetString("aFD", bmz);
        }
        
        public static string aFE() {
            return ResourceLookup2.GetString("aFE", bmz);
        }
        
        public static string aFG() {
            return ResourceLookup2.GetString("aFG", bmz);
        }
        
        public static string aFH() {
            return ResourceLookup2.GetString("aFH", bmz);
        }
        
        public static string aFI() {
            return ResourceLookup2.GetString("aFI", bmz);
        }
        
        public static string aFJ() {
            return ResourceLookup2.GetString("aFJ", bmz);
        }
        
        public static string aFK() {
            return ResourceLookup2.GetString("aFK", bmz);
        }
        
        public static string aFL() {
            return ResourceLookup2.GetString("aFL", bmz);
        }
        
        public static string aFM() {
            return ResourceLookup2.GetString("aFM", bmz);
        }
        
        public static string aFN() {
            return ResourceLookup2.GetString("aFN", bmz);
        }
        
        public static string aFO() {
            return ResourceLookup2.GetString("aFO", bmz);
        }
        
        public static string aFP() {
            return ResourceLookup2.GetString("aFP", bmz);
        }
        
        public static string aFQ() {
            return ResourceLookup2.GetString("aFQ", bmz);
        }
        
        public static string aFR() {
            return ResourceLookup2.GetString("aFR", bmz);
        }
        
        public static string aFS() {
            return ResourceLookup2.GetString("aFS", bmz);
        }
        
        public static string aFT() {
            return ResourceLookup2.GetString("aFT", bmz);
        }
        
        public static string aFU() {
            return ResourceLookup2.GetString("aFU", bmz);
        }
        
        public static string aFV() {
            return ResourceLookup2.GetString("aFV", bmz);
        }
        
        public static string aFW() {
            return ResourceLookup2.GetString("aFW", bmz);
        }
        
        public static string aFX() {
            return ResourceLookup2.GetString("aFX", bmz);
        }
        
        public static string aFZ() {
            return ResourceLookup2.GetString("aFZ", bmz);
        }
        
        public static string aFa() {
            return ResourceLookup2.GetString("aFa", bmz);
        }
        
        public static string aFb() {
            return ResourceLookup2.GetString("aFb", bmz);
        }
        
        public static string aFc() {
            return ResourceLookup2.GetString("aFc", bmz);
        }
        
        public static string aFd() {
            return ResourceLookup2.GetString("aFd", bmz);
        }
        
        public static string aFf() {
            return ResourceLookup2.GetString("aFf", bmz);
        }
        
        public static string aFg() {
            return ResourceLookup2.GetString("aFg", bmz);
        }
        
        public static string aFh() {
            return ResourceLookup2.GetString("aFh", bmz);
        }
        
        public static string aFi() {
            return ResourceLookup2.GetString("aFi", bmz);
        }
        
        public static string aFj() {
            return ResourceLookup2.GetString("aFj", bmz);
        }
        
        public static string aFk() {
            return ResourceLookup2.GetString("aFk", bmz);
        }
        
        public static string aFl() {
            return ResourceLookup2.GetString("aFl", bmz);
        }
        
        public static string aFm() {
            return ResourceLookup2.GetString("aFm", bmz);
        }
        
        public static string aFn() {
            return ResourceLookup2.GetString("aFn", bmz);
        }
        
        public static string aFo() {
            return ResourceLookup2.GetString("aFo", bmz);
        }
        
        public static string aFp() {
            return ResourceLookup2.GetString("aFp", bmz);
        }
        
        public static string aFq() {
            return ResourceLookup2.GetString("aFq", bmz);
        }
        
        public static string aFr() {
            return ResourceLookup2.GetString("aFr", bmz);
        }
        
        public static string aFs() {
            return ResourceLookup2.GetString("aFs", bmz);
        }
        
        public static string aFt() {
            return ResourceLookup2.GetString("aFt", bmz);
        }
        
        public static string aFu() {
            return ResourceLookup2.GetString("aFu", bmz);
        }
        
        public static string aFv() {
            return ResourceLookup2.GetString("aFv", bmz);
        }
        
        public static string aFw() {
            return ResourceLookup2.GetString("aFw", bmz);
        }
        
        public static string aFy() {
            return ResourceLookup2.GetString("aFy", bmz);
        }
        
        public static string aFz() {
            return ResourceLookup2.GetString("aFz", bmz);
        }
        
        public static string aGA() {
            return ResourceLookup2.GetString("aGA", bmz);
        }
        
        public static string aGL() {
            return ResourceLookup2.GetString("aGL", bmz);
        }
        
        public static string aGM() {
            return ResourceLookup2.GetString("aGM", bmz);
        }
        
        public static string aGN() {
            return ResourceLookup2.GetString("aGN", bmz);
        }
        
        public static string aGO() {
            return ResourceLookup2.GetString("aGO", bmz);
        }
        
        public static string aGP() {
            return ResourceLookup2.GetString("aGP", bmz);
        }
        
        public static string aGQ() {
            return ResourceLookup2.GetString("aGQ", bmz);
        }
        
        public static string aGR() {
            return ResourceLookup2.GetString("aGR", bmz);
        }
        
        public static string aGS() {
            return ResourceLookup2.GetString("aGS", bmz);
        }
        
        public static string aGT() {
            return ResourceLookup2.GetString("aGT", bmz);
        }
        
        public static string aGU() {
            return ResourceLookup2.GetString("aGU", bmz);
        }
        
        public static string aGV() {
            return ResourceLookup2.GetString("aGV", bmz);
        }
        
        public static string aGW() {
            return ResourceLookup2.GetString("aGW", bmz);
        }
        
        public static string aGX() {
            return ResourceLookup2.GetString("aGX", bmz);
        }
        
        public static string aGY() {
            return ResourceLookup2.GetString("aGY", bmz);
        }
        
        public static string aGZ() {
            return ResourceLookup2.GetString("aGZ", bmz);
        }
        
        public static string aGi() {
            return ResourceLookup2.GetString("aGi", bmz);
        }
        
        public static string aGk() {
            return ResourceLookup2.GetString("aGk", bmz);
        }
        
        public static string aGl() {
            return ResourceLookup2.GetString("aGl", bmz);
        }
        
        public static string aGm() {
            return ResourceLookup2.GetString("aGm", bmz);
        }
        
        public static string aGn() {
            return ResourceLookup2.GetString("aGn", bmz);
        }
        
        public static string aGo() {
            return ResourceLookup2.GetString("aGo", bmz);
        }
        
        public static string aGp() {
            return ResourceLookup2.GetString("aGp", bmz);
        }
        
        public static string aGq() {
            return ResourceLookup2.GetString("aGq", bmz);
        }
        
        public static string aGr() {
            return ResourceLookup2.GetString("aGr", bmz);
        }
        
        public static string aGs() {
            return ResourceLookup2.GetString("aGs", bmz);
        }
        
        public static string aGt() {
            return ResourceLookup2.GetString("aGt", bmz);
        }
        
        public static string aGu() {
            return ResourceLookup2.GetString("aGu", bmz);
        }
        
        public static string aGv() {
            return ResourceLookup2.GetString("aGv", bmz);
        }
        
        public static string aGw() {
            return ResourceLookup2.GetString("aGw", bmz);
        }
        
        public static string aGx() {
            return ResourceLookup2.GetString("aGx", bmz);
        }
        
        public static string aGy() {
            return ResourceLookup2.GetString("aGy", bmz);
        }
        
        public static string aGz() {
            return ResourceLookup2.GetString("aGz", bmz);
        }
        
        public static string aHC() {
            return ResourceLookup2.GetString("aHC", bmz);
        }
        
        public static string aHG() {
            return ResourceLookup2.GetString("aHG", bmz);
        }
        
        public static string aHH() {
            return ResourceLookup2.GetString("aHH", bmz);
        }
        
        public static string aHJ() {
            return ResourceLookup2.GetString("aHJ", bmz);
        }
        
        public static string aHL() {
            return ResourceLookup2.GetString("aHL", bmz);
        }
        
        public static string aHM() {
            return ResourceLookup2.GetString("aHM", bmz);
        }
        
        public static string aHN() {
            return ResourceLookup2.GetString("aHN", bmz);
        }
        
        public static string aHO() {
            return ResourceLookup2.GetString("aHO", bmz);
        }
        
        public static string aHP() {
            return ResourceLookup2.GetString("aHP", bmz);
        }
        
        public static string aHQ() {
            return ResourceLookup2.GetString("aHQ", bmz);
        }
        
        public static string aHR() {
            return ResourceLookup2.GetString("aHR", bmz);
        }
        
        public static string aHS() {
            return ResourceLookup2.GetString("aHS", bmz);
        }
        
        public static string aHT() {
            return ResourceLookup2.GetString("aHT", bmz);
        }
        
        public static string aHW() {
            return ResourceLookup2.GetString("aHW", bmz);
        }
        
        public static string aHb() {
            return ResourceLookup2.GetString("aHb", bmz);
        }
        
        public static string aHc() {
            return ResourceLookup2.GetString("aHc", bmz);
        }
        
        public static string aHd() {
            return ResourceLookup2.GetString("aHd", bmz);
        }
        
        public static string aHf() {
            return ResourceLookup2.GetString("aHf", bmz);
        }
        
        public static string aHg() {
            return ResourceLookup2.GetString("aHg", bmz);
        }
        
        public static string aHi() {
            return ResourceLookup2.GetString("aHi", bmz);
        }
        
        public static string aHm() {
            return ResourceLookup2.GetString("aHm", bmz);
        }
        
        public static string aHo() {
            return ResourceLookup2.GetString("aHo", bmz);
        }
        
        public static string aHp() {
            return ResourceLookup2.GetString("aHp", bmz);
        }
        
        public static string aHq() {
            return ResourceLookup2.GetString("aHq", bmz);
        }
        
        public static string aHr() {
            return ResourceLookup2.GetString("aHr", bmz);
        }
        
        public static string aHs() {
            return ResourceLookup2.GetString("aHs", bmz);
        }
        
        public static string aHw() {
            return ResourceLookup2.GetString("aHw", bmz);
        }
        
        public static string aID() {
            return ResourceLookup2.GetString("aID", bmz);
        }
        
        public static string aIE() {
            return ResourceLookup2.GetString("aIE", bmz);
        }
        
        public static string aIF() {
            return ResourceLookup2.GetString("aIF", bmz);
        }
        
        public static string aIG() {
            return ResourceLookup2.GetString("aIG", bmz);
        }
        
        public static string aIH() {
            return ResourceLookup2.GetString("aIH", bmz);
        }
        
        public static string aII() {
            return ResourceLookup2.GetString("aII", bmz);
        }
        
        public static string aIJ() {
            return ResourceLookup2.GetString("aIJ", bmz);
        }
        
        public static string aIK() {
            return ResourceLookup2.GetString("aIK", bmz);
        }
        
        public static string aIL() {
            return ResourceLookup2.GetString("aIL", bmz);
        }
        
        public static string aIM() {
            return ResourceLookup2.GetString("aIM", bmz);
        }
        
        public static string aIN() {
            return ResourceLookup2.GetString("aIN", bmz);
        }
        
        public static string aIO() {
            return ResourceLookup2.GetString("aIO", bmz);
        }
        
        public static string aIP() {
            return ResourceLookup2.GetString("aIP", bmz);
        }
        
        public static string aIQ() {
            return ResourceLookup2.GetString("aIQ", bmz);
        }
        
        public static string aIR() {
            return ResourceLookup2.GetString("aIR", bmz);
        }
        
        public static string aIS() {
            return ResourceLookup2.GetString("aIS", bmz);
        }
        
        public static string aIT() {
            return ResourceLookup2.GetString("aIT", bmz);
        }
        
        public static string aIU() {
            return ResourceLookup2.GetString("aIU", bmz);
        }
        
        public static string aIV() {
            return ResourceLookup2.GetString("aIV", bmz);
        }
        
        public static string aIW() {
            return ResourceLookup2.GetString("aIW", bmz);
        }
        
        public static string aIX() {
            return ResourceLookup2.GetString("aIX", bmz);
        }
        
        public static string aIY() {
            return ResourceLookup2.GetString("aIY", bmz);
        }
        
        public static string aIZ() {
            return ResourceLookup2.GetString("aIZ", bmz);
        }
        
        public static string aId() {
            return ResourceLookup2.GetString("aId", bmz);
        }
        
        public static string aIe() {
            return ResourceLookup2.GetString("aIe", bmz);
        }
        
        public static string aIf() {
            return ResourceLookup2.GetString("aIf", bmz);
        }
        
        public static string aIg() {
            return ResourceLookup2.GetString("aIg", bmz);
        }
        
        public static string aIh() {
            return ResourceLookup2.GetString("aIh", bmz);
        }
        
        public static string aIi() {
            return ResourceLookup2.GetString("aIi", bmz);
        }
        
        public static string aIj() {
            return ResourceLookup2.GetString("aIj", bmz);
        }
        
        public static string aIk() {
            return ResourceLookup2.GetString("aIk", bmz);
        }
        
        public static string aIl() {
            return ResourceLookup2.GetString("aIl", bmz);
        }
        
        public static string aIm() {
            return ResourceLookup2.GetString("aIm", bmz);
        }
        
        public static string aIn() {
            return ResourceLookup2.GetString("aIn", bmz);
        }
        
        public static string aIo() {
            return ResourceLookup2.GetString("aIo", bmz);
        }
        
        public static string aIp() {
            return ResourceLookup2.GetString("aIp", bmz);
        }
        
        public static string aIq() {
            return ResourceLookup2.GetString("aIq", bmz);
        }
        
        public static string aIr() {
            return ResourceLookup2.GetString("aIr", bmz);
        }
        
        public static string aIs() {
            return ResourceLookup2.GetString("aIs", bmz);
        }
        
        public static string aIt() {
            return ResourceLookup2.GetString("aIt", bmz);
        }
        
        public static string aIu() {
            return ResourceLookup2.GetString("aIu", bmz);
        }
        
        public static string aIv() {
            return ResourceLookup2.GetString("aIv", bmz);
        }
        
        public static string aIw() {
            return ResourceLookup2.GetString("aIw", bmz);
        }
        
        public static string aIx() {
            return ResourceLookup2.GetString("aIx", bmz);
        }
        
        public static string aIy() {
            return ResourceLookup2.GetString("aIy", bmz);
        }
        
        public static string aIz() {
            return ResourceLookup2.GetString("aIz", bmz);
        }
        
        public static string aJA() {
            return ResourceLookup2.GetString("aJA", bmz);
        }
        
        public static string aJB() {
            return ResourceLookup2.GetString("aJB", bmz);
        }
        
        public static string aJC() {
            return ResourceLookup2.GetString("aJC", bmz);
        }
        
        public static string aJE() {
            return ResourceLookup2.GetString("aJE", bmz);
        }
        
        public static string aJR() {
            return ResourceLookup2.GetString("aJR", bmz);
        }
        
        public static string aJS() {
            return ResourceLookup2.GetString("aJS", bmz);
        }
        
        public static string aJT() {
            return ResourceLookup2.GetString("aJT", bmz);
        }
        
        public static string aJU() {
            return ResourceLookup2.GetString("aJU", bmz);
        }
        
        public static string aJV() {
            return ResourceLookup2.GetString("aJV", bmz);
        }
        
        public static string aJW() {
            return ResourceLookup2.GetString("aJW", bmz);
        }
        
        public static string aJX() {
            return ResourceLookup2.GetString("aJX", bmz);
        }
        
        public static string aJY() {
            return ResourceLookup2.GetString("aJY", bmz);
        }
        
        public static string aJZ() {
            return ResourceLookup2.GetString("aJZ", bmz);
        }
        
        public static string aJa() {
            return ResourceLookup2.GetString("aJa", bmz);
        }
        
        public static string aJc() {
            return ResourceLookup2.GetString("aJc", bmz);
        }
        
        public static string aJd() {
            return ResourceLookup2.GetString("aJd", bmz);
        }
        
        public static string aJr() {
            return ResourceLookup2.GetString("aJr", bmz);
        }
        
        public static string aJs() {
            return ResourceLookup2.GetString("aJs", bmz);
        }
        
        public static string aJt() {
            return ResourceLookup2.GetString("aJt", bmz);
        }
        
        public static string aJu() {
            return ResourceLookup2.GetString("aJu", bmz);
        }
        
        public static string aJv() {
            return ResourceLookup2.GetString("aJv", bmz);
        }
        
        public static string aJw() {
            return ResourceLookup2.GetString("aJw", bmz);
        }
        
        public static string aJx() {
            return ResourceLookup2.GetString("aJx", bmz);
        }
        
        public static string aJy() {
            return ResourceLookup2.GetString("aJy", bmz);
        }
        
        public static string aJz() {
            return ResourceLookup2.GetString("aJz", bmz);
        }
        
        public static string aKH() {
            return ResourceLookup2.GetString("aKH", bmz);
        }
        
        public static string aKI() {
            return ResourceLookup2.GetString("aKI", bmz);
        }
        
        public static string aKc() {
            return ResourceLookup2.GetString("aKc", bmz);
        }
        
        public static string aKg() {
            return ResourceLookup2.GetString("aKg", bmz);
        }
        
        public static string aKh() {
            return ResourceLookup2.GetString("aKh", bmz);
        }
        
        public static string aLE() {
            return ResourceLookup2.GetString("aLE", bmz);
        }
        
        public static string aLF() {
            return ResourceLookup2.GetString("aLF", bmz);
        }
        
        public static string aLG() {
            return ResourceLookup2.GetString("aLG", bmz);
        }
        
        public static string aLH() {
            return ResourceLookup2.GetString("aLH", bmz);
        }
        
        public static string aLI() {
            return ResourceLookup2.GetString("aLI", bmz);
        }
        
        public static string aLM() {
            return ResourceLookup2.GetString("aLM", bmz);
        }
        
        public static string aLN() {
            return ResourceLookup2.GetString("aLN", bmz);
        }
        
        public static string aLQ() {
            return ResourceLookup2.GetString("aLQ", bmz);
        }
        
        public static string aLR() {
            return ResourceLookup2.GetString("aLR", bmz);
        }
        
        public static string aLS() {
            return ResourceLookup2.GetString("aLS", bmz);
        }
        
        public static string aLT() {
            return ResourceLookup2.GetString("aLT", bmz);
        }
        
        public static string aLU() {
            return ResourceLookup2.GetString("aLU", bmz);
        }
        
        public static string aLV() {
            return ResourceLookup2.GetString("aLV", bmz);
        }
        
        public static string aLW() {
            return ResourceLookup2.GetString("aLW", bmz);
        }
        
        public static string aLX() {
            return ResourceLookup2.GetString("aLX", bmz);
        }
        
        public static string aLd() {
            return ResourceLookup2.GetString("aLd", bmz);
        }
        
        public static string aLe() {
            return ResourceLookup2.GetString("aLe", bmz);
        }
        
        public static string aLf() {
            return ResourceLookup2.GetString("aLf", bmz);
        }
        
        public static string aLg() {
            return ResourceLookup2.GetString("aLg", bmz);
        }
        
        public static string aLh() {
            return ResourceLookup2.GetString("aLh", bmz);
        }
        
        public static string aLi() {
            return ResourceLookup2.GetString("aLi", bmz);
        }
        
        public static string aLl() {
            return ResourceLookup2.GetString("aLl", bmz);
        }
        
        public static string aLm() {
            return ResourceLookup2.GetString("aLm", bmz);
        }
        
        public static string aLn() {
            return ResourceLookup2.GetString("aLn", bmz);
        }
        
        public static string aLp() {
            return ResourceLookup2.GetString("aLp", bmz);
        }
        
        public static string aLq() {
            return ResourceLookup2.GetString("aLq", bmz);
        }
        
        public static string aLr() {
            return ResourceLookup2.GetString("aLr", bmz);
        }
        
        public static string aLs() {
            return ResourceLookup2.GetString("aLs", bmz);
        }
        
        public static string aLt() {
            return ResourceLookup2.GetString("aLt", bmz);
        }
        
        public static string aLu() {
            return ResourceLookup2.GetString("aLu", bmz);
        }
        
        public static string aLv() {
            return ResourceLookup2.GetString("aLv", bmz);
        }
        
        public static string aLw() {
            return ResourceLookup2.GetString("aLw", bmz);
        }
        
        public static string aLx() {
            return ResourceLookup2.GetString("aLx", bmz);
        }
        
        public static string aM() {
            return ResourceLookup2.GetString("aM", bmz);
        }
        
        public static string aME() {
            return ResourceLookup2.GetString("aME", bmz);
        }
        
        public static string aMK() {
            return ResourceLookup2.GetString("aMK", bmz);
        }
        
        public static string aML() {
            return ResourceLookup2.GetString("aML", bmz);
        }
        
        public static string aMM() {
            return ResourceLookup2.GetString("aMM", bmz);
        }
        
        public static string aMN() {
            return ResourceLookup2.GetString("aMN", bmz);
        }
        
        public static string aMO() {
            return ResourceLookup2.GetString("aMO", bmz);
        }
        
        public static string aMP() {
            return ResourceLookup2.GetString("aMP", bmz);
        }
        
        public static string aMV() {
            return ResourceLookup2.GetString("aMV", bmz);
        }
        
        public static string aMW() {
            return ResourceLookup2.GetString("aMW", bmz);
        }
        
        public static string aMX() {
            return ResourceLookup2.GetString("aMX", bmz);
        }
        
        public static string aMY() {
            return ResourceLookup2.GetString("aMY", bmz);
        }
        
        public static string aMe() {
            return ResourceLookup2.GetString("aMe", bmz);
        }
        
        public static string aMj() {
            return ResourceLookup2.GetString("aMj", bmz);
        }
        
        public static string aMk() {
            return ResourceLookup2.GetString("aMk", bmz);
        }
        
        public static string aMl() {
            return ResourceLookup2.GetString("aMl", bmz);
        }
        
        public static string aMn() {
            return ResourceLookup2.GetString("aMn", bmz);
        }
        
        public static string aMo() {
            return ResourceLookup2.GetString("aMo", bmz);
        }
        
        public static string aMu() {
            return ResourceLookup2.GetString("aMu", bmz);
        }
        
        public static string aMv() {
            return ResourceLookup2.GetString("aMv", bmz);
        }
        
        public static string aMw() {
            return ResourceLookup2.GetString("aMw", bmz);
        }
        
        public static string aMx() {
            return ResourceLookup2.GetString("aMx", bmz);
        }
        
        public static string aN() {
            return ResourceLookup2.GetString("aN", bmz);
        }
        
        public static string aNB() {
            return ResourceLookup2.GetString("aNB", bmz);
        }
        
        public static string aNE() {
            return ResourceLookup2.GetString("aNE", bmz);
        }
        
        public static string aNF() {
            return ResourceLookup2.GetString("aNF", bmz);
        }
        
        public static string aNG() {
            return ResourceLookup2.GetString("aNG", bmz);
        }
        
        public static string aNH() {
            return ResourceLookup2.GetString("aNH", bmz);
        }
        
        public static string aNI() {
            return ResourceLookup2.GetString("aNI", bmz);
        }
        
        public static string aNJ() {
            return ResourceLookup2.GetString("aNJ", bmz);
        }
        
        public static string aNK() {
            return ResourceLookup2.GetString("aNK", bmz);
        }
        
        public static string aNL() {
            return ResourceLookup2.GetString("aNL", bmz);
        }
        
        public static string aNM() {
            return ResourceLookup2.GetString("aNM", bmz);
        }
        
        public static string aNN() {
            return ResourceLookup2.GetString("aNN", bmz);
        }
        
        public static string aNO() {
            return ResourceLookup2.GetString("aNO", bmz);
        }
        
        public static string aNP() {
            return ResourceLookup2.GetString("aNP", bmz);
        }
        
        public static string aNQ() {
            return ResourceLookup2.GetString("aNQ", bmz);
        }
        
        public static string aNR() {
            return ResourceLookup2.GetString("aNR", bmz);
        }
        
        public static string aNS() {
            return ResourceLookup2.GetString("aNS", bmz);
        }
        
        public static string aNT() {
            return ResourceLookup2.GetString("aNT", bmz);
        }
        
        public static string aNU() {
            return ResourceLookup2.GetString("aNU", bmz);
        }
        
        public static string aNV() {
            return ResourceLookup2.GetString("aNV", bmz);
        }
        
        public static string aNW() {
            return ResourceLookup2.GetString("aNW", bmz);
        }
        
        public static string aNX() {
            return ResourceLookup2.GetString("aNX", bmz);
        }
        
        public static string aNY() {
            return ResourceLookup2.GetString("aNY", bmz);
        }
        
        public static string aNZ() {
            return ResourceLookup2.GetString("aNZ", bmz);
        }
        
        public static string aNa() {
            return ResourceLookup2.GetString("aNa", bmz);
        }
        
        public static string aNd() {
            return ResourceLookup2.GetString("aNd", bmz);
        }
        
        public static string aNe() {
            return ResourceLookup2.GetString("aNe", bmz);
        }
        
        public static string aNf() {
            return ResourceLookup2.GetString("aNf", bmz);
        }
        
        public static string aNg() {
            return ResourceLookup2.GetString("aNg", bmz);
        }
        
        public static string aNh() {
            return ResourceLookup2.GetString("aNh", bmz);
        }
        
        public static string aNi() {
            return ResourceLookup2.GetString("aNi", bmz);
        }
        
        public static string aNj() {
            return ResourceLookup2.GetString("aNj", bmz);
        }
        
        public static string aNk() {
            return ResourceLookup2.GetString("aNk", bmz);
        }
        
        public static string aNl() {
            return ResourceLookup2.GetString("aNl", bmz);
        }
        
        public static string aNm() {
            return ResourceLookup2.GetString("aNm", bmz);
        }
        
        public static string aNn() {
            return ResourceLookup2.GetString("aNn", bmz);
        }
        
        public static string aNo() {
            return ResourceLookup2.GetString("aNo", bmz);
        }
        
        public static string aNp() {
            return ResourceLookup2.GetString("aNp", bmz);
        }
        
        public static string aNq() {
            return ResourceLookup2.GetString("aNq", bmz);
        }
        
        public static string aNr() {
            return ResourceLookup2.GetString("aNr", bmz);
        }
        
        public static string aNs() {
            return ResourceLookup2.GetString("aNs", bmz);
        }
        
        public static string aNt() {
            return ResourceLookup2.GetString("aNt", bmz);
        }
        
        public static string aNu() {
            return ResourceLookup2.GetString("aNu", bmz);
        }
        
        public static string aNv() {
            return ResourceLookup2.GetString("aNv", bmz);
        }
        
        public static string aNw() {
            return ResourceLookup2.GetString("aNw", bmz);
        }
        
        public static string aNx() {
            return ResourceLookup2.GetString("aNx", bmz);
        }
        
        public static string aNy() {
            return ResourceLookup2.GetString("aNy", bmz);
        }
        
        public static string aNz() {
            return ResourceLookup2.GetString("aNz", bmz);
        }
        
        public static string aO() {
            return ResourceLookup2.GetString("aO", bmz);
        }
        
        public static string aOA() {
            return ResourceLookup2.GetString("aOA", bmz);
        }
        
        public static string aOB() {
            return ResourceLookup2.GetString("aOB", bmz);
        }
        
        public static string aOC() {
            return ResourceLookup2.GetString("aOC", bmz);
        }
        
        public static string aOD() {
            return ResourceLookup2.GetString("aOD", bmz);
        }
        
        public static string aOE() {
            return ResourceLookup2.GetString("aOE", bmz);
        }
        
        public static string aOF() {
            return ResourceLookup2.GetString("aOF", bmz);
        }
        
        public static string aOG() {
            return ResourceLookup2.GetString("aOG", bmz);
        }
        
        public static string aOH() {
            return ResourceLookup2.GetString("aOH", bmz);
        }
        
        public static string aOI() {
            return ResourceLookup2.GetString("aOI", bmz);
        }
        
        public static string aOJ() {
            return ResourceLookup2.GetString("aOJ", bmz);
        }
        
        public static string aOK() {
            return ResourceLookup2.GetString("aOK", bmz);
        }
        
        public static string aOa() {
            return ResourceLookup2.GetString("aOa", bmz);
        }
        
        public static string aOb() {
            return ResourceLookup2.GetString("aOb", bmz);
        }
        
        public static string aOc() {
            return ResourceLookup2.GetString("aOc", bmz);
        }
        
        public static string aOd() {
            return ResourceLookup2.GetString("aOd", bmz);
        }
        
        public static string aOe() {
            return ResourceLookup2.GetString("aOe", bmz);
        }
        
        public static string aOf() {
            return ResourceLookup2.GetString("aOf", bmz);
        }
        
        public static string aOg() {
            return ResourceLookup2.GetString("aOg", bmz);
        }
        
        public static string aOh() {
            return ResourceLookup2.GetString("aOh", bmz);
        }
        
        public static string aOi() {
            return ResourceLookup2.GetString("aOi", bmz);
        }
        
        public static string aOj() {
            return ResourceLookup2.GetString("aOj", bmz);
        }
        
        public static string aP() {
            return ResourceLookup2.GetString("aP", bmz);
        }
        
        public static string aPC() {
            return ResourceLookup2.GetString("aPC", bmz);
        }
        
        public static string aPD() {
            return ResourceLookup2.GetString("aPD", bmz);
        }
        
        public static string aPE() {
            return ResourceLookup2.GetString("aPE", bmz);
        }
        
        public static string aPF() {
            return ResourceLookup2.GetString("aPF", bmz);
        }
        
        public static string aPH() {
            return ResourceLookup2.GetString("aPH", bmz);
        }
        
        public static string aPI() {
            return ResourceLookup2.GetString("aPI", bmz);
        }
        
        public static string aPJ() {
            return ResourceLookup2.GetString("aPJ", bmz);
        }
        
        public static string aPK() {
            return ResourceLookup2.GetString("aPK", bmz);
        }
        
        public static string aPL() {
            return ResourceLookup2.GetString("aPL", bmz);
        }
        
        public static string aPM() {
            return ResourceLookup2.GetString("aPM", bmz);
        }
        
        public static string aPN() {
            return ResourceLookup2.GetString("aPN", bmz);
        }
        
        public static string aPO() {
            return ResourceLookup2.GetString("aPO", bmz);
        }
        
        public static string aPP() {
            return ResourceLookup2.GetString("aPP", bmz);
        }
        
        public static string aPc() {
            return ResourceLookup2.GetString("aPc", bmz);
        }
        
        public static string aPd() {
            return ResourceLookup2.GetString("aPd", bmz);
        }
        
        public static string aPe() {
            return ResourceLookup2.GetString("aPe", bmz);
        }
        
        public static string aPf() {
            return ResourceLookup2.GetString("aPf", bmz);
        }
        
        public static string aPi() {
            return ResourceLookup2.GetString("aPi", bmz);
        }
        
        public static string aPj() {
            return ResourceLookup2.GetString("aPj", bmz);
        }
        
        public static string aPk() {
            return ResourceLookup2.GetString("aPk", bmz);
        }
        
        public static string aPl() {
            return ResourceLookup2.GetString("aPl", bmz);
        }
        
        public static string aPm() {
            return ResourceLookup2.GetString("aPm", bmz);
        }
        
        public static string aPn() {
            return ResourceLookup2.GetString("aPn", bmz);
        }
        
        public static string aPo() {
            return ResourceLookup2.GetString("aPo", bmz);
        }
        
        public static string aPp() {
            return ResourceLookup2.GetString("aPp", bmz);
        }
        
        public static string aQ() {
            return ResourceLookup2.GetString("aQ", bmz);
        }
        
        public static string aQT() {
            return ResourceLookup2.GetString("aQT", bmz);
        }
        
        public static string aQV() {
            return ResourceLookup2.GetString("aQV", bmz);
        }
        
        public static string aQW() {
            return ResourceLookup2.GetString("aQW", bmz);
        }
        
        public static string aQX() {
            return ResourceLookup2.GetString("aQX", bmz);
        }
        
        public static string aQY() {
            return ResourceLookup2.GetString("aQY", bmz);
        }
        
        public static string aQs() {
            return ResourceLookup2.GetString("aQs", bmz);
        }
        
        public static string aQv() {
            return ResourceLookup2.GetString("aQv", bmz);
        }
        
        public static string aQw() {
            return ResourceLookup2.GetString("aQw", bmz);
        }
        
        public static string aQx() {
            return ResourceLookup2.GetString("aQx", bmz);
        }
        
        public static string aQz() {
            return ResourceLookup2.GetString("aQz", bmz);
        }
        
        public static string aR() {
            return ResourceLookup2.GetString("aR", bmz);
        }
        
        public static string aRA() {
            return ResourceLookup2.GetString("aRA", bmz);
        }
        
        public static string aRB() {
            return ResourceLookup2.GetString("aRB", bmz);
        }
        
        public static string aRD() {
            return ResourceLookup2.GetString("aRD", bmz);
        }
        
        public static string aRE() {
            return ResourceLookup2.GetString("aRE", bmz);
        }
        
        public static string aRF() {
            return ResourceLookup2.GetString("aRF", bmz);
        }
        
        public static string aRG() {
            return ResourceLookup2.GetString("aRG", bmz);
        }
        
        public static string aRH() {
            return ResourceLookup2.GetString("aRH", bmz);
        }
        
        public static string aRI() {
            return ResourceLookup2.GetString("aRI", bmz);
        }
        
        public static string aRJ() {
            return ResourceLookup2.GetString("aRJ", bmz);
        }
        
        public static string aRK() {
            return ResourceLookup2.GetString("aRK", bmz);
        }
        
        public static string aRL() {
            return ResourceLookup2.GetString("aRL", bmz);
        }
        
        public static string aRT() {
            return ResourceLookup2.GetString("aRT", bmz);
        }
        
        public static string aRU() {
            return ResourceLookup2.GetString("aRU", bmz);
        }
        
        public static string aRV() {
            return ResourceLookup2.GetString("aRV", bmz);
        }
        
        public static string aRW() {
            return ResourceLookup2.GetString("aRW", bmz);
        }
        
        public static string aRX() {
            return ResourceLookup2.GetString("aRX", bmz);
        }
        
        public static string aRY() {
            return ResourceLookup2.GetString("aRY", bmz);
        }
        
        public static string aRZ() {
            return ResourceLookup2.GetString("aRZ", bmz);
        }
        
        public static string aRa() {
            return ResourceLookup2.GetString("aRa", bmz);
        }
        
        public static string aRc() {
            return ResourceLookup2.GetString("aRc", bmz);
        }
        
        public static string aRd() {
            return ResourceLookup2.GetString("aRd", bmz);
        }
        
        public static string aRe() {
            return ResourceLookup2.GetString("aRe", bmz);
        }
        
        public static string aRf() {
            return ResourceLookup2.GetString("aRf", bmz);
        }
        
        public static string aRg() {
            return ResourceLookup2.GetString("aRg", bmz);
        }
        
        public static string aRh() {
            return ResourceLookup2.GetString("aRh", bmz);
        }
        
        public static string aRi() {
            return ResourceLookup2.GetString("aRi", bmz);
        }
        
        public static string aRj() {
            return ResourceLookup2.GetString("aRj", bmz);
        }
        
        public static string aRk() {
            return ResourceLookup2.GetString("aRk", bmz);
        }
        
        public static string aRt() {
            return ResourceLookup2.GetString("aRt", bmz);
        }
        
        public static string aRu() {
            return ResourceLookup2.GetString("aRu", bmz);
        }
        
        public static string aRv() {
            return ResourceLookup2.GetString("aRv", bmz);
        }
        
        public static string aRw() {
            return ResourceLookup2.GetString("aRw", bmz);
        }
        
        public static string aRx() {
            return ResourceLookup2.GetString("aRx", bmz);
        }
        
        public static string aRy() {
            return ResourceLookup2.GetString("aRy", bmz);
        }
        
        public static string aRz() {
            return ResourceLookup2.GetString("aRz", bmz);
        }
        
        public static string aS() {
            return ResourceLookup2.GetString("aS", bmz);
        }
        
        public static string aSA() {
            return ResourceLookup2.GetString("aSA", bmz);
        }
        
        public static string aSC() {
            return ResourceLookup2.GetString("aSC", bmz);
        }
        
        public static string aSD() {
            return ResourceLookup2.GetString("aSD", bmz);
        }
        
        public static string aSE() {
            return ResourceLookup2.GetString("aSE", bmz);
        }
        
        public static string aSF() {
            return ResourceLookup2.GetString("aSF", bmz);
        }
        
        public static string aSG() {
            return ResourceLookup2.GetString("aSG", bmz);
        }
        
        public static string aSH() {
            return ResourceLookup2.GetString("aSH", bmz);
        }
        
        public static string aSL() {
            return ResourceLookup2.GetString("aSL", bmz);
        }
        
        public static string aSM() {
            return ResourceLookup2.GetString("aSM", bmz);
        }
        
        public static string aSN() {
            return ResourceLookup2.GetString("aSN", bmz);
        }
        
        public static string aSQ() {
            return ResourceLookup2.GetString("aSQ", bmz);
        }
        
        public static string aSR() {
            return ResourceLookup2.GetString("aSR", bmz);
        }
        
        public static string aSS() {
            return ResourceLookup2.GetString("aSS", bmz);
        }
        
        public static string aST() {
            return ResourceLookup2.GetString("aST", bmz);
        }
        
        public static string aSU() {
            return ResourceLookup2.GetString("aSU", bmz);
        }
        
        public static string aSV() {
            return ResourceLookup2.GetString("aSV", bmz);
        }
        
        public static string aSW() {
            return ResourceLookup2.GetString("aSW", bmz);
        }
        
        public static string aSX() {
            return ResourceLookup2.GetString("aSX", bmz);
        }
        
        public static string aSY() {
            return ResourceLookup2.GetString("aSY", bmz);
        }
        
        public static string aSc() {
            return ResourceLookup2.GetString("aSc", bmz);
        }
        
        public static string aSd() {
            return ResourceLookup2.GetString("aSd", bmz);
        }
        
        public static string aSe() {
            return ResourceLookup2.GetString("aSe", bmz);
        }
        
        public static string aSf() {
            return ResourceLookup2.GetString("aSf", bmz);
        }
        
        public static string aSg() {
            return ResourceLookup2.GetString("aSg", bmz);
        }
        
        public static string aSh() {
            return ResourceLookup2.GetString("aSh", bmz);
        }
        
        public static string aSl() {
            return ResourceLookup2.GetString("aSl", bmz);
        }
        
        public static string aSm() {
            return ResourceLookup2.GetString("aSm", bmz);
        }
        
        public static string aSq() {
            return ResourceLookup2.GetString("aSq", bmz);
        }
        
        public static string aSr() {
            return ResourceLookup2.GetString("aSr", bmz);
        }
        
        public static string aSs() {
            return ResourceLookup2.GetString("aSs", bmz);
        }
        
        public static string aSt() {
            return ResourceLookup2.GetString("aSt", bmz);
        }
        
        public static string aSu() {
            return ResourceLookup2.GetString("aSu", bmz);
        }
        
        public static string aSw() {
            return ResourceLookup2.GetString("aSw", bmz);
        }
        
        public static string aSx() {
            return ResourceLookup2.GetString("aSx", bmz);
        }
        
        public static string aSy() {
            return ResourceLookup2.GetString("aSy", bmz);
        }
        
        public static string aTO() {
            return ResourceLookup2.GetString("aTO", bmz);
        }
        
        public static string aTS() {
            return ResourceLookup2.GetString("aTS", bmz);
        }
        
        public static string aTT() {
            return ResourceLookup2.GetString("aTT", bmz);
        }
        
        public static string aTU() {
            return ResourceLookup2.GetString("aTU", bmz);
        }
        
        public static string aTV() {
            return ResourceLookup2.GetString("aTV", bmz);
        }
        
        public static string aTW() {
            return ResourceLookup2.GetString("aTW", bmz);
        }
        
        public static string aTX() {
            return ResourceLookup2.GetString("aTX", bmz);
        }
        
        public static string aTY() {
            return ResourceLookup2.GetString("aTY", bmz);
        }
        
        public static string aTZ() {
            return ResourceLookup2.GetString("aTZ", bmz);
        }
        
        public static string aTo() {
            return ResourceLookup2.GetString("aTo", bmz);
        }
        
        public static string aTs() {
            return ResourceLookup2.GetString("aTs", bmz);
        }
        
        public static string aTt() {
            return ResourceLookup2.GetString("aTt", bmz);
        }
        
        public static string aTu() {
            return ResourceLookup2.GetString("aTu", bmz);
        }
        
        public static string aTv() {
            return ResourceLookup2.GetString("aTv", bmz);
        }
        
        public static string aTw() {
            return ResourceLookup2.GetString("aTw", bmz);
        }
        
        public static string aTx() {
            return ResourceLookup2.GetString("aTx", bmz);
        }
        
        public static string aTy() {
            return ResourceLookup2.GetString("aTy", bmz);
        }
        
        public static string aTz() {
            return ResourceLookup2.GetString("aTz", bmz);
        }
        
        public static string aUA() {
            return ResourceLookup2.GetString("aUA", bmz);
        }
        
        public static string aUB() {
            return ResourceLookup2.GetString("aUB", bmz);
        }
        
        public static string aUS() {
            return ResourceLookup2.GetString("aUS", bmz);
        }
        
        public static string aUT() {
            return ResourceLookup2.GetString("aUT", bmz);
        }
        
        public static string aUU() {
            return ResourceLookup2.GetString("aUU", bmz);
        }
        
        public static string aUV() {
            return ResourceLookup2.GetString("aUV", bmz);
        }
        
        public static string aUW() {
            return ResourceLookup2.GetString("aUW", bmz);
        }
        
        public static string aUX() {
            return ResourceLookup2.GetString("aUX", bmz);
        }
        
        public static string aUY() {
            return ResourceLookup2.GetString("aUY", bmz);
        }
        
        public static string aUZ() {
            return ResourceLookup2.GetString("aUZ", bmz);
        }
        
        public static string aUa() {
            return ResourceLookup2.GetString("aUa", bmz);
        }
        
        public static string aUr() {
            return ResourceLookup2.GetString("aUr", bmz);
        }
        
        public static string aUs() {
            return ResourceLookup2.GetString("aUs", bmz);
        }
        
        public static string aUt() {
            return ResourceLookup2.GetString("aUt", bmz);
        }
        
        public static string aUu() {
            return ResourceLookup2.GetString("aUu", bmz);
        }
        
        public static string aUv() {
            return ResourceLookup2.GetString("aUv", bmz);
        }
        
        public static string aUw() {
            return ResourceLookup2.GetString("aUw", bmz);
        }
        
        public static string aUx() {
            return ResourceLookup2.GetString("aUx", bmz);
        }
        
        public static string aUy() {
            return ResourceLookup2.GetString("aUy", bmz);
        }
        
        public static string aUz() {
            return ResourceLookup2.GetString("aUz", bmz);
        }
        
        public static string aVA() {
            return ResourceLookup2.GetString("aVA", bmz);
        }
        
        public static string aVB() {
            return ResourceLookup2.GetString("aVB", bmz);
        }
        
        public static string aVF() {
            return ResourceLookup2.GetString("aVF", bmz);
        }
        
        public static string aVG() {
            return ResourceLookup2.GetString("aVG", bmz);
        }
        
        public static string aVL() {
            return ResourceLookup2.GetString("aVL", bmz);
        }
        
        public static string aVM() {
            return ResourceLookup2.GetString("aVM", bmz);
        }
        
        public static string aVN() {
            return ResourceLookup2.GetString("aVN", bmz);
        }
        
        public static string aVO() {
            return ResourceLookup2.GetString("aVO", bmz);
        }
        
        public static string aVQ() {
            return ResourceLookup2.GetString("aVQ", bmz);
        }
        
        public static string aVR() {
            return ResourceLookup2.GetString("aVR", bmz);
        }
        
        public static string aVS() {
            return ResourceLookup2.GetString("aVS", bmz);
        }
        
        public static string aVT() {
            return ResourceLookup2.GetString("aVT", bmz);
        }
        
        public static string aVV() {
            return ResourceLookup2.GetString("aVV", bmz);
        }
        
        public static string aVW() {
            return ResourceLookup2.GetString("aVW", bmz);
        }
        
        public static string aVX() {
            return ResourceLookup2.GetString("aVX", bmz);
        }
        
        public static string aVY() {
            return ResourceLookup2.GetString("aVY", bmz);
        }
        
        public static string aVZ() {
            return ResourceLookup2.GetString("aVZ", bmz);
        }
        
        public static string aVa() {
            return ResourceLookup2.GetString("aVa", bmz);
        }
        
        public static string aVb() {
            return ResourceLookup2.GetString("aVb", bmz);
        }
        
        public static string aVe() {
            return ResourceLookup2.GetString("aVe", bmz);
        }
        
        public static string aVf() {
            return ResourceLookup2.GetString("aVf", bmz);
        }
        
        public static string aVi() {
            return ResourceLookup2.GetString("aVi", bmz);
        }
        
        public static string aVj() {
            return ResourceLookup2.GetString("aVj", bmz);
        }
        
        public static string aVl() {
            return ResourceLookup2.GetString("aVl", bmz);
        }
        
        public static string aVm() {
            return ResourceLookup2.GetString("aVm", bmz);
        }
        
        public static string aVn() {
            return ResourceLookup2.GetString("aVn", bmz);
        }
        
        public static string aVq() {
            return ResourceLookup2.GetString("aVq", bmz);
        }
        
        public static string aVr() {
            return ResourceLookup2.GetString("aVr", bmz);
        }
        
        public static string aVs() {
            return ResourceLookup2.GetString("aVs", bmz);
        }
        
        public static string aVt() {
            return ResourceLookup2.GetString("aVt", bmz);
        }
        
        public static string aVu() {
            return ResourceLookup2.GetString("aVu", bmz);
        }
        
        public static string aVv() {
            return ResourceLookup2.GetString("aVv", bmz);
        }
        
        public static string aVw() {
            return ResourceLookup2.GetString("aVw", bmz);
        }
        
        public static string aVx() {
            return ResourceLookup2.GetString("aVx", bmz);
        }
        
        public static string aVy() {
            return ResourceLookup2.GetString("aVy", bmz);
        }
        
        public static string aWE() {
            return ResourceLookup2.GetString("aWE", bmz);
        }
        
        public static string aWF() {
            return ResourceLookup2.GetString("aWF", bmz);
        }
        
        public static string aWG() {
            return ResourceLookup2.GetString("aWG", bmz);
        }
        
        public static string aWH() {
            return ResourceLookup2.GetString("aWH", bmz);
        }
        
        public static string aWI() {
            return ResourceLookup2.GetString("aWI", bmz);
        }
        
        public static string aWJ() {
            return ResourceLookup2.GetString("aWJ", bmz);
        }
        
        public static string aWK() {
            return ResourceLookup2.GetString("aWK", bmz);
        }
        
        public static string aWL() {
            return ResourceLookup2.GetString("aWL", bmz);
        }
        
        public static string aWM() {
            return ResourceLookup2.GetString("aWM", bmz);
        }
        
        public static string aWN() {
            return ResourceLookup2.GetString("aWN", bmz);
        }
        
        public static string aWO() {
            return ResourceLookup2.GetString("aWO", bmz);
        }
        
        public static string aWP() {
            return ResourceLookup2.GetString("aWP", bmz);
        }
        
        public static string aWQ() {
            return ResourceLookup2.GetString("aWQ", bmz);
        }
        
        public static string aWR() {
            return ResourceLookup2.GetString("aWR", bmz);
        }
        
        public static string aWS() {
            return ResourceLookup2.GetString("aWS", bmz);
        }
        
        public static string aWT() {
            return ResourceLookup2.GetString("aWT", bmz);
        }
        
        public static string aWU() {
            return ResourceLookup2.GetString("aWU", bmz);
        }
        
        public static string aWV() {
            return ResourceLookup2.GetString("aWV", bmz);
        }
        
        public static string aWW() {
            return ResourceLookup2.GetString("aWW", bmz);
        }
        
        public static string aWX() {
            return ResourceLookup2.GetString("aWX", bmz);
        }
        
        public static string aWY() {
            return ResourceLookup2.GetString("aWY", bmz);
        }
        
        public static string aWZ() {
            return ResourceLookup2.GetString("aWZ", bmz);
        }
        
        public static string aWe() {
            return ResourceLookup2.GetString("aWe", bmz);
        }
        
        public static string aWf() {
            return ResourceLookup2.GetString("aWf", bmz);
        }
        
        public static string aWg() {
            return ResourceLookup2.GetString("aWg", bmz);
        }
        
        public static string aWh() {
            return ResourceLookup2.GetString("aWh", bmz);
        }
        
        public static string aWi() {
            return ResourceLookup2.GetString("aWi", bmz);
        }
        
        public static string aWj() {
            return ResourceLookup2.GetString("aWj", bmz);
        }
        
        public static string aWk() {
            return ResourceLookup2.GetString("aWk", bmz);
        }
        
        public static string aWl() {
            return ResourceLookup2.GetString("aWl", bmz);
        }
        
        public static string aWm() {
            return ResourceLookup2.GetString("aWm", bmz);
        }
        
        public static string aWn() {
            return ResourceLookup2.GetString("aWn", bmz);
        }
        
        public static string aWo() {
            return ResourceLookup2.GetString("aWo", bmz);
        }
        
        public static string aWp() {
            return ResourceLookup2.GetString("aWp", bmz);
        }
        
        public static string aWq() {
            return ResourceLookup2.GetString("aWq", bmz);
        }
        
        public static string aWr() {
            return ResourceLookup2.GetString("aWr", bmz);
        }
        
        public static string aWs() {
            return ResourceLookup2.GetString("aWs", bmz);
        }
        
        public static string aWt() {
            return ResourceLookup2.GetString("aWt", bmz);
        }
        
        public static string aWu() {
            return ResourceLookup2.GetString("aWu", bmz);
        }
        
        public static string aWv() {
            return ResourceLookup2.GetString("aWv", bmz);
        }
        
        public static string aWw() {
            return ResourceLookup2.GetString("aWw", bmz);
        }
        
        public static string aWx() {
            return ResourceLookup2.GetString("aWx", bmz);
        }
        
        public static string aWy() {
            return ResourceLookup2.GetString("aWy", bmz);
        }
        
        public static string aWz() {
            return ResourceLookup2.GetString("aWz", bmz);
        }
        
        public static string aXF() {
            return ResourceLookup2.GetString("aXF", bmz);
        }
        
        public static string aXQ() {
            return ResourceLookup2.GetString("aXQ", bmz);
        }
        
        public static string aXS() {
            return ResourceLookup2.GetString("aXS", bmz);
        }
        
        public static string aXY() {
            return ResourceLookup2.GetString("aXY", bmz);
        }
        
        public static string aXZ() {
            return ResourceLookup2.GetString("aXZ", bmz);
        }
        
        public static string aXp() {
            return ResourceLookup2.GetString("aXp", bmz);
        }
        
        public static string aXq() {
            return ResourceLookup2.GetString("aXq", bmz);
        }
        
        public static string aXr() {
            return ResourceLookup2.GetString("aXr", bmz);
        }
        
        public static string aXy() {
            return ResourceLookup2.GetString("aXy", bmz);
        }
        
        public static string aXz() {
            return ResourceLookup2.GetString("aXz", bmz);
        }
        
        public static string aYC() {
            return ResourceLookup2.GetString("aYC", bmz);
        }
        
        public static string aYD() {
            return ResourceLookup2.GetString("aYD", bmz);
        }
        
        public static string aYJ() {
            return ResourceLookup2.GetString("aYJ", bmz);
        }
        
        public static string aYK() {
            return ResourceLookup2.GetString("aYK", bmz);
        }
        
        public static string aYO() {
            return ResourceLookup2.GetString("aYO", bmz);
        }
        
        public static string aYR() {
            return ResourceLookup2.GetString("aYR", bmz);
        }
        
        public static string aYS() {
            return ResourceLookup2.GetString("aYS", bmz);
        }
        
        public static string aYT() {
            return ResourceLookup2.GetString("aYT", bmz);
        }
        
        public static string aYU() {
            return ResourceLookup2.GetString("aYU", bmz);
        }
        
        public static string aYV() {
            return ResourceLookup2.GetString("aYV", bmz);
        }
        
        public static string aYW() {
            return ResourceLookup2.GetString("aYW", bmz);
        }
        
        public static string aYX() {
            return ResourceLookup2.GetString("aYX", bmz);
        }
        
        public static string aYb() {
            return ResourceLookup2.GetString("aYb", bmz);
        }
        
        public static string aYc() {
            return ResourceLookup2.GetString("aYc", bmz);
        }
        
        public static string aYi() {
            return ResourceLookup2.GetString("aYi", bmz);
        }
        
        public static string aYj() {
            return ResourceLookup2.GetString("aYj", bmz);
        }
        
        public static string aYo() {
            return ResourceLookup2.GetString("aYo", bmz);
        }
        
        public static string aYr() {
            return ResourceLookup2.GetString("aYr", bmz);
        }
        
        public static string aYs() {
            return ResourceLookup2.GetString("aYs", bmz);
        }
        
        public static string aYt() {
            return ResourceLookup2.GetString("aYt", bmz);
        }
        
        public static string aYu() {
            return ResourceLookup2.GetString("aYu", bmz);
        }
        
        public static string aYv() {
            return ResourceLookup2.GetString("aYv", bmz);
        }
        
        public static string aYw() {
            return ResourceLookup2.GetString("aYw", bmz);
        }
        
        public static string aa() {
            return ResourceLookup2.GetString("aa", bmz);
        }
        
        public static string aaB() {
            return ResourceLookup2.GetString("aaB", bmz);
        }
        
        public static string aaC() {
            return ResourceLookup2.GetString("aaC", bmz);
        }
        
        public static string aaD() {
            return ResourceLookup2.GetString("aaD", bmz);
        }
        
        public static string aaE() {
            return ResourceLookup2.GetString("aaE", bmz);
        }
        
        public static string aaF() {
            return ResourceLookup2.GetString("aaF", bmz);
        }
        
        public static string aaG() {
            return ResourceLookup2.GetString("aaG", bmz);
        }
        
        public static string aaJ() {
            return ResourceLookup2.GetString("aaJ", bmz);
        }
        
        public static string aaK() {
            return ResourceLookup2.GetString("aaK", bmz);
        }
        
        public static string aaO() {
            return ResourceLookup2.GetString("aaO", bmz);
        }
        
        public static string aaP() {
            return ResourceLookup2.GetString("aaP", bmz);
        }
        
        public static string aaR() {
            return ResourceLookup2.GetString("aaR", bmz);
        }
        
        public static string aaT() {
            return ResourceLookup2.GetString("aaT", bmz);
        }
        
        public static string aaU() {
            return ResourceLookup2.GetString("aaU", bmz);
        }
        
        public static string aaV() {
            return ResourceLookup2.GetString("aaV", bmz);
        }
        
        public static string aaW() {
            return ResourceLookup2.GetString("aaW", bmz);
        }
        
        public static string aaX() {
            return ResourceLookup2.GetString("aaX", bmz);
        }
        
        public static string aaY() {
            return ResourceLookup2.GetString("aaY", bmz);
        }
        
        public static string aaZ() {
            return ResourceLookup2.GetString("aaZ", bmz);
        }
        
        public static string aaa() {
            return ResourceLookup2.GetString("aaa", bmz);
        }
        
        public static string aab() {
            return ResourceLookup2.GetString("aab", bmz);
        }
        
        public static string aac() {
            return ResourceLookup2.GetString("aac", bmz);
        }
        
        public static string aad() {
            return ResourceLookup2.GetString("aad", bmz);
        }
        
        public static string aae() {
            return ResourceLookup2.GetString("aae", bmz);
        }
        
        public static string aag() {
            return ResourceLookup2.GetString("aag", bmz);
        }
        
        public static string aai() {
            return ResourceLookup2.GetString("aai", bmz);
        }
        
        public static string aaj() {
            return ResourceLookup2.GetString("aaj", bmz);
        }
        
        public static string aao() {
            return ResourceLookup2.GetString("aao", bmz);
        }
        
        public static string aap() {
            return ResourceLookup2.GetString("aap", bmz);
        }
        
        public static string aaq() {
            return ResourceLookup2.GetString("aaq", bmz);
        }
        
        public static string aas() {
            return ResourceLookup2.GetString("aas", bmz);
        }
        
        public static string aat() {
            return ResourceLookup2.GetString("aat", bmz);
        }
        
        public static string aau() {
            return ResourceLookup2.GetString("aau", bmz);
        }
        
        public static string aav() {
            return ResourceLookup2.GetString("aav", bmz);
        }
        
        public static string aaw() {
            return ResourceLookup2.GetString("aaw", bmz);
        }
        
        public static string aax() {
            return ResourceLookup2.GetString("aax", bmz);
        }
        
        public static string aay() {
            return ResourceLookup2.GetString("aay", bmz);
        }
        
        public static string ab() {
            return ResourceLookup2.GetString("ab", bmz);
        }
        
        public static string abl() {
            return ResourceLookup2.GetString("abl", bmz);
        }
        
        public static string abm() {
            return ResourceLookup2.GetString("abm", bmz);
        }
        
        public static string ac() {
            return ResourceLookup2.GetString("ac", bmz);
        }
        
        public static string acA() {
            return ResourceLookup2.GetString("acA", bmz);
        }
        
        public static string acB() {
            return ResourceLookup2.GetString("acB", bmz);
        }
        
        public static string acN() {
            return ResourceLookup2.GetString("acN", bmz);
        }
        
        public static string acP() {
            return ResourceLookup2.GetString("acP", bmz);
        }
        
        public static string acQ() {
            return ResourceLookup2.GetString("acQ", bmz);
        }
        
        public static string acS() {
            return ResourceLookup2.GetString("acS", bmz);
        }
        
        public static string acT() {
            return ResourceLookup2.GetString("acT", bmz);
        }
        
        public static string acU() {
            return ResourceLookup2.GetString("acU", bmz);
        }
        
        public static string acX() {
            return ResourceLookup2.GetString("acX", bmz);
        }
        
        public static string acn() {
            return ResourceLookup2.GetString("acn", bmz);
        }
        
        public static string aco() {
            return ResourceLookup2.GetString("aco", bmz);
        }
        
        public static string acp() {
            return ResourceLookup2.GetString("acp", bmz);
        }
        
        public static string acs() {
            return ResourceLookup2.GetString("acs", bmz);
        }
        
        public static string act() {
            return ResourceLookup2.GetString("act", bmz);
        }
        
        public static string acu() {
            return ResourceLookup2.GetString("acu", bmz);
        }
        
        public static string acw() {
            return ResourceLookup2.GetString("acw", bmz);
        }
        
        public static string ad() {
            return ResourceLookup2.GetString("ad", bmz);
        }
        
        public static string adA() {
            return ResourceLookup2.GetString("adA", bmz);
        }
        
        public static string adB() {
            return ResourceLookup2.GetString("adB", bmz);
        }
        
        public static string adC() {
            return ResourceLookup2.GetString("adC", bmz);
        }
        
        public static string ada() {
            return ResourceLookup2.GetString("ada", bmz);
        }
        
        public static string adb() {
            return ResourceLookup2.GetString("adb", bmz);
        }
        
        public static string ae() {
            return ResourceLookup2.GetString("ae", bmz);
        }
        
        public static string aeB() {
            return ResourceLookup2.GetString("aeB", bmz);
        }
        
        public static string aeC() {
            return ResourceLookup2.GetString("aeC", bmz);
        }
        
        public static string aeD() {
            return ResourceLookup2.GetString("aeD", bmz);
        }
        
        public static string aeE() {
            return ResourceLookup2.GetString("aeE", bmz);
        }
        
        public static string aeJ() {
            return ResourceLookup2.GetString("aeJ", bmz);
        }
        
        public static string aeK() {
            return ResourceLookup2.GetString("aeK", bmz);
        }
        
        public static string aeL() {
            return ResourceLookup2.GetString("aeL", bmz);
        }
        
        public static string aeM() {
            return ResourceLookup2.GetString("aeM", bmz);
        }
        
        public static string aeN() {
            return ResourceLookup2.GetString("aeN", bmz);
        }
        
        public static string aeO() {
            return ResourceLookup2.GetString("aeO", bmz);
        }
        
        public static string aeP() {
            return ResourceLookup2.GetString("aeP", bmz);
        }
        
        public static string aeQ() {
            return ResourceLookup2.GetString("aeQ", bmz);
        }
        
        public static string aeR() {
            return ResourceLookup2.GetString("aeR", bmz);
        }
        
        public static string aeS() {
            return ResourceLookup2.GetString("aeS", bmz);
        }
        
        public static string aeT() {
            return ResourceLookup2.GetString("aeT", bmz);
        }
        
        public static string aeU() {
            return ResourceLookup2.GetString("aeU", bmz);
        }
        
        public static string aeV() {
            return ResourceLookup2.GetString("aeV", bmz);
        }
        
        public static string aeW() {
            return ResourceLookup2.GetString("aeW", bmz);
        }
        
        public static string aeX() {
            return ResourceLookup2.GetString("aeX", bmz);
        }
        
        public static string aeY() {
            return ResourceLookup2.GetString("aeY", bmz);
        }
        
        public static string aeZ() {
            return ResourceLookup2.GetString("aeZ", bmz);
        }
        
        public static string aeb() {
            return ResourceLookup2.GetString("aeb", bmz);
        }
        
        public static string aec() {
            return ResourceLookup2.GetString("aec", bmz);
        }
        
        public static string aee() {
            return ResourceLookup2.GetString("aee", bmz);
        }
        
        public static string aei() {
            return ResourceLookup2.GetString("aei", bmz);
        }
        
        public static string aej() {
            return ResourceLookup2.GetString("aej", bmz);
        }
        
        public static string aek() {
            return ResourceLookup2.GetString("aek", bmz);
        }
        
        public static string ael() {
            return ResourceLookup2.GetString("ael", bmz);
        }
        
        public static string aem() {
            return ResourceLookup2.GetString("aem", bmz);
        }
        
        public static string aen() {
            return ResourceLookup2.GetString("aen", bmz);
        }
        
        public static string aeo() {
            return ResourceLookup2.GetString("aeo", bmz);
        }
        
        public static string aep() {
            return ResourceLookup2.GetString("aep", bmz);
        }
        
        public static string aeq() {
            return ResourceLookup2.GetString("aeq", bmz);
        }
        
        public static string aer() {
            return ResourceLookup2.GetString("aer", bmz);
        }
        
        public static string aes() {
            return ResourceLookup2.GetString("aes", bmz);
        }
        
        public static string aet() {
            return ResourceLookup2.GetString("aet", bmz);
        }
        
        public static string aeu() {
            return ResourceLookup2.GetString("aeu", bmz);
        }
        
        public static string aev() {
            return ResourceLookup2.GetString("aev", bmz);
        }
        
        public static string aew() {
            return ResourceLookup2.GetString("aew", bmz);
        }
        
        public static string aex() {
            return ResourceLookup2.GetString("aex", bmz);
        }
        
        public static string aey() {
            return ResourceLookup2.GetString("aey", bmz);
        }
        
        public static string aez() {
            return ResourceLookup2.GetString("aez", bmz);
        }
        
        public static string afA() {
            return ResourceLookup2.GetString("afA", bmz);
        }
        
        public static string afB() {
            return ResourceLookup2.GetString("afB", bmz);
        }
        
        public static string afD() {
            return ResourceLookup2.GetString("afD", bmz);
        }
        
        public static string afE() {
            return ResourceLookup2.GetString("afE", bmz);
        }
        
        public static string afF() {
            return ResourceLookup2.GetString("afF", bmz);
        }
        
        public static string afG() {
            return ResourceLookup2.GetString("afG", bmz);
        }
        
        public static string afH() {
            return ResourceLookup2.GetString("afH", bmz);
        }
        
        public static string afI() {
            return ResourceLookup2.GetString("afI", bmz);
        }
        
        public static string afJ() {
            return ResourceLookup2.GetString("afJ", bmz);
        }
        
        public static string afK() {
            return ResourceLookup2.GetString("afK", bmz);
        }
        
        public static string afM() {
            return ResourceLookup2.GetString("afM", bmz);
        }
        
        public static string afN() {
            return ResourceLookup2.GetString("afN", bmz);
        }
        
        public static string afO() {
            return ResourceLookup2.GetString("afO", bmz);
        }
        
        public static string afP() {
            return ResourceLookup2.GetString("afP", bmz);
        }
        
        public static string afS() {
            return ResourceLookup2.GetString("afS", bmz);
        }
        
        public static string afT() {
            return ResourceLookup2.GetString("afT", bmz);
        }
        
        public static string afU() {
            return ResourceLookup2.GetString("afU", bmz);
        }
        
        public static string afV() {
            return ResourceLookup2.GetString("afV", bmz);
        }
        
        public static string afW() {
            return ResourceLookup2.GetString("afW", bmz);
        }
        
        public static string afX() {
            return ResourceLookup2.GetString("afX", bmz);
        }
        
        public static string afY() {
            return ResourceLookup2.GetString("afY", bmz);
        }
        
        public static string afZ() {
            return ResourceLookup2.GetString("afZ", bmz);
        }
        
        public static string afa() {
            return ResourceLookup2.GetString("afa", bmz);
        }
        
        public static string afc() {
            return ResourceLookup2.GetString("afc", bmz);
        }
        
        public static string afd() {
            return ResourceLookup2.GetString("afd", bmz);
        }
        
        public static string afe() {
            return ResourceLookup2.GetString("afe", bmz);
        }
        
        public static string aff() {
            return ResourceLookup2.GetString("aff", bmz);
        }
        
        public static string afg() {
            return ResourceLookup2.GetString("afg", bmz);
        }
        
        public static string afh() {
            return ResourceLookup2.GetString("afh", bmz);
        }
        
        public static string afi() {
            return ResourceLookup2.GetString("afi", bmz);
        }
        
        public static string afj() {
            return ResourceLookup2.GetString("afj", bmz);
        }
        
        public static string afl() {
            return ResourceLookup2.GetString("afl", bmz);
        }
        
        public static string afm() {
            return ResourceLookup2.GetString("afm", bmz);
        }
        
        public static string afn() {
            return ResourceLookup2.GetString("afn", bmz);
        }
        
        public static string afo() {
            return ResourceLookup2.GetString("afo", bmz);
        }
        
        public static string afr() {
            return ResourceLookup2.GetString("afr", bmz);
        }
        
        public static string afs() {
            return ResourceLookup2.GetString("afs", bmz);
        }
        
        public static string aft() {
            return ResourceLookup2.GetString("aft", bmz);
        }
        
        public static string afu() {
            return ResourceLookup2.GetString("afu", bmz);
        }
        
        public static string afv() {
            return ResourceLookup2.GetString("afv", bmz);
        }
        
        public static string afw() {
            return ResourceLookup2.GetString("afw", bmz);
        }
        
        public static string afx() {
            return ResourceLookup2.GetString("afx", bmz);
        }
        
        public static string afy() {
            return ResourceLookup2.GetString("afy", bmz);
        }
        
        public static string afz() {
            return ResourceLookup2.GetString("afz", bmz);
        }
        
        public static string agA() {
            return ResourceLookup2.GetString("agA", bmz);
        }
        
        public static string agB() {
            return ResourceLookup2.GetString("agB", bmz);
        }
        
        public static string agC() {
            return ResourceLookup2.GetString("agC", bmz);
        }
        
        public static string aga() {
            return ResourceLookup2.GetString("aga", bmz);
        }
        
        public static string agb() {
            return ResourceLookup2.GetString("agb", bmz);
        }
        
        public static string aiA() {
            return ResourceLookup2.GetString("aiA", bmz);
        }
        
        public static string aiB() {
            return ResourceLookup2.GetString("aiB", bmz);
        }
        
        public static string aiC() {
            return ResourceLookup2.GetString("aiC", bmz);
        }
        
        public static string aiD() {
            return ResourceLookup2.GetString("aiD", bmz);
        }
        
        public static string aiE() {
            return ResourceLookup2.GetString("aiE", bmz);
        }
        
        public static string aiF() {
            return ResourceLookup2.GetString("aiF", bmz);
        }
        
        public static string aiG() {
            return ResourceLookup2.GetString("aiG", bmz);
        }
        
        public static string aiH() {
            return ResourceLookup2.GetString("aiH", bmz);
        }
        
        public static string aiI() {
            return ResourceLookup2.GetString("aiI", bmz);
        }
        
        public static string aiJ() {
            return ResourceLookup2.GetString("aiJ", bmz);
        }
        
        public static string aiK() {
            return ResourceLookup2.GetString("aiK", bmz);
        }
        
        public static string aiR() {
            return ResourceLookup2.GetString("aiR", bmz);
        }
        
        public static string aiT() {
            return ResourceLookup2.GetString("aiT", bmz);
        }
        
        public static string aia() {
            return ResourceLookup2.GetString("aia", bmz);
        }
        
        public static string aib() {
            return ResourceLookup2.GetString("aib", bmz);
        }
        
        public static string aic() {
            return ResourceLookup2.GetString("aic", bmz);
        }
        
        public static string aid() {
            return ResourceLookup2.GetString("aid", bmz);
        }
        
        public static string aie() {
            return ResourceLookup2.GetString("aie", bmz);
        }
        
        public static string aif() {
            return ResourceLookup2.GetString("aif", bmz);
        }
        
        public static string aig() {
            return ResourceLookup2.GetString("aig", bmz);
        }
        
        public static string aih() {
            return ResourceLookup2.GetString("aih", bmz);
        }
        
        public static string aii() {
            return ResourceLookup2.GetString("aii", bmz);
        }
        
        public static string aij() {
            return ResourceLookup2.GetString("aij", bmz);
        }
        
        public static string aik() {
            return ResourceLookup2.GetString("aik", bmz);
        }
        
        public static string aiq() {
            return ResourceLookup2.GetString("aiq", bmz);
        }
        
        public static string ais() {
            return ResourceLookup2.GetString("ais", bmz);
        }
        
        public static string aiz() {
            return ResourceLookup2.GetString("aiz", bmz);
        }
        
        public static string ajC() {
            return ResourceLookup2.GetString("ajC", bmz);
        }
        
        public static string ajD() {
            return ResourceLookup2.GetString("ajD", bmz);
        }
        
        public static string ajE() {
            return ResourceLookup2.GetString("ajE", bmz);
        }
        
        public static string ajF() {
            return ResourceLookup2.GetString("ajF", bmz);
        }
        
        public static string ajG() {
            return ResourceLookup2.GetString("ajG", bmz);
        }
        
        public static string ajc() {
            return ResourceLookup2.GetString("ajc", bmz);
        }
        
        public static string ajd() {
            return ResourceLookup2.GetString("ajd", bmz);
        }
        
        public static string aje() {
            return ResourceLookup2.GetString("aje", bmz);
        }
        
        public static string ajf() {
            return ResourceLookup2.GetString("ajf", bmz);
        }
        
        public static string ajg() {
            return ResourceLookup2.GetString("ajg", bmz);
        }
        
        public static string ajz() {
            return ResourceLookup2.GetString("ajz", bmz);
        }
        
        public static string al() {
            return ResourceLookup2.GetString("al", bmz);
        }
        
        public static string alC() {
            return ResourceLookup2.GetString("alC", bmz);
        }
        
        public static string alD() {
            return ResourceLookup2.GetString("alD", bmz);
        }
        
        public static string alE() {
            return ResourceLookup2.GetString("alE", bmz);
        }
        
        public static string alF() {
            return ResourceLookup2.GetString("alF", bmz);
        }
        
        public static string alJ() {
            return ResourceLookup2.GetString("alJ", bmz);
        }
        
        public static string alK() {
            return ResourceLookup2.GetString("alK", bmz);
        }
        
        public static string alM() {
            return ResourceLookup2.GetString("alM", bmz);
        }
        
        public static string alN() {
            return ResourceLookup2.GetString("alN", bmz);
        }
        
        public static string alP() {
            return ResourceLookup2.GetString("alP", bmz);
        }
        
        public static string alQ() {
            return ResourceLookup2.GetString("alQ", bmz);
        }
        
        public static string alS() {
            return ResourceLookup2.GetString("alS", bmz);
        }
        
        public static string alb() {
            return ResourceLookup2.GetString("alb", bmz);
        }
        
        public static string alc() {
            return ResourceLookup2.GetString("alc", bmz);
        }
        
        public static string ald() {
            return ResourceLookup2.GetString("ald", bmz);
        }
        
        public static string alg() {
            return ResourceLookup2.GetString("alg", bmz);
        }
        
        public static string alj() {
            return ResourceLookup2.GetString("alj", bmz);
        }
        
        public static string alm() {
            return ResourceLookup2.GetString("alm", bmz);
        }
        
        public static string aln() {
            return ResourceLookup2.GetString("aln", bmz);
        }
        
        public static string alp() {
            return ResourceLookup2.GetString("alp", bmz);
        }
        
        public static string als() {
            return ResourceLookup2.GetString("als", bmz);
        }
        
        public static string am() {
            return ResourceLookup2.GetString("am", bmz);
        }
        
        public static string an() {
            return ResourceLookup2.GetString("an", bmz);
        }
        
        public static string anA() {
            return ResourceLookup2.GetString("anA", bmz);
        }
        
        public static string anB() {
            return ResourceLookup2.GetString("anB", bmz);
        }
        
        public static string anC() {
            return ResourceLookup2.GetString("anC", bmz);
        }
        
        public static string anD() {
            return ResourceLookup2.GetString("anD", bmz);
        }
        
        public static string anE() {
            return ResourceLookup2.GetString("anE", bmz);
        }
        
        public static string anF() {
            return ResourceLookup2.GetString("anF", bmz);
        }
        
        public static string anG() {
            return ResourceLookup2.GetString("anG", bmz);
        }
        
        public static string anH() {
            return ResourceLookup2.GetString("anH", bmz);
        }
        
        public static string anI() {
            return ResourceLookup2.GetString("anI", bmz);
        }
        
        public static string anJ() {
            return ResourceLookup2.GetString("anJ", bmz);
        }
        
        public static string anK() {
            return ResourceLookup2.GetString("anK", bmz);
        }
        
        public static string anM() {
            return ResourceLookup2.GetString("anM", bmz);
        }
        
        public static string anN() {
            return ResourceLookup2.GetString("anN", bmz);
        }
        
        public static string anO() {
            return ResourceLookup2.GetString("anO", bmz);
        }
        
        public static string anP() {
            return ResourceLookup2.GetString("anP", bmz);
        }
        
        public static string anQ() {
            return ResourceLookup2.GetString("anQ", bmz);
        }
        
        public static string anU() {
            return ResourceLookup2.GetString("anU", bmz);
        }
        
        public static string anX() {
            return ResourceLookup2.GetString("anX", bmz);
        }
        
        public static string anY() {
            return ResourceLookup2.GetString("anY", bmz);
        }
        
        public static string anZ() {
            return ResourceLookup2.GetString("anZ", bmz);
        }
        
        public static string ana() {
            return ResourceLookup2.GetString("ana", bmz);
        }
        
        public static string anb() {
            return ResourceLookup2.GetString("anb", bmz);
        }
        
        public static string anc() {
            return ResourceLookup2.GetString("anc", bmz);
        }
        
        public static string and() {
            return ResourceLookup2.GetString("and", bmz);
        }
        
        public static string ane() {
            return ResourceLookup2.GetString("ane", bmz);
        }
        
        public static string anf() {
            return ResourceLookup2.GetString("anf", bmz);
        }
        
        public static string ang() {
            return ResourceLookup2.GetString("ang", bmz);
        }
        
        public static string anh() {
            return ResourceLookup2.GetString("anh", bmz);
        }
        
        public static string ani() {
            return ResourceLookup2.GetString("ani", bmz);
        }
        
        public static string anj() {
            return ResourceLookup2.GetString("anj", bmz);
        }
        
        public static string ank() {
            return ResourceLookup2.GetString("ank", bmz);
        }
        
        public static string anm() {
            return ResourceLookup2.GetString("anm", bmz);
        }
        
        public static string ann() {
            return ResourceLookup2.GetString("ann", bmz);
        }
        
        public static string anp() {
            return ResourceLookup2.GetString("anp", bmz);
        }
        
        public static string anq() {
            return ResourceLookup2.GetString("anq", bmz);
        }
        
        public static string ans() {
            return ResourceLookup2.GetString("ans", bmz);
        }
        
        public static string ant() {
            return ResourceLookup2.GetString("ant", bmz);
        }
        
        public static string anw() {
            return ResourceLookup2.GetString("anw", bmz);
        }
        
        public static string anx() {
            return ResourceLookup2.GetString("anx", bmz);
        }
        
        public static string any() {
            return ResourceLookup2.GetString("any", bmz);
        }
        
        public static string anz() {
            return ResourceLookup2.GetString("anz", bmz);
        }
        
        public static string ao() {
            return ResourceLookup2.GetString("ao", bmz);
        }
        
        public static string aoM() {
            return ResourceLookup2.GetString("aoM", bmz);
        }
        
        public static string aoN() {
            return ResourceLookup2.GetString("aoN", bmz);
        }
        
        public static string aoO() {
            return ResourceLookup2.GetString("aoO", bmz);
        }
        
        public static string aoP() {
            return ResourceLookup2.GetString("aoP", bmz);
        }
        
        public static string aoQ() {
            return ResourceLookup2.GetString("aoQ", bmz);
        }
        
        public static string aol() {
            return ResourceLookup2.GetString("aol", bmz);
        }
        
        public static string aom() {
            return ResourceLookup2.GetString("aom", bmz);
        }
        
        public static string aon() {
            return ResourceLookup2.GetString("aon", bmz);
        }
        
        public static string aoo() {
            return ResourceLookup2.GetString("aoo", bmz);
        }
        
        public static string aop() {
            return ResourceLookup2.GetString("aop", bmz);
        }
        
        public static string ap() {
            return ResourceLookup2.GetString("ap", bmz);
        }
        
        public static string apN() {
            return ResourceLookup2.GetString("apN", bmz);
        }
        
        public static string apO() {
            return ResourceLookup2.GetString("apO", bmz);
        }
        
        public static string apn() {
            return ResourceLookup2.GetString("apn", bmz);
        }
        
        public static string aq() {
            return ResourceLookup2.GetString("aq", bmz);
        }
        
        public static string aqA() {
            return ResourceLookup2.GetString("aqA", bmz);
        }
        
        public static string aqG() {
            return ResourceLookup2.GetString("aqG", bmz);
        }
        
        public static string aqH() {
            return ResourceLookup2.GetString("aqH", bmz);
        }
        
        public static string aqI() {
            return ResourceLookup2.GetString("aqI", bmz);
        }
        
        public static string aqJ() {
            return ResourceLookup2.GetString("aqJ", bmz);
        }
        
        public static string aqK() {
            return ResourceLookup2.GetString("aqK", bmz);
        }
        
        public static string aqL() {
            return ResourceLookup2.GetString("aqL", bmz);
        }
        
        public static string aqO() {
            return ResourceLookup2.GetString("aqO", bmz);
        }
        
        public static string aqP() {
            return ResourceLookup2.GetString("aqP", bmz);
        }
        
        public static string aqQ() {
            return ResourceLookup2.GetString("aqQ", bmz);
        }
        
        public static string aqR() {
            return ResourceLookup2.GetString("aqR", bmz);
        }
        
        public static string aqS() {
            return ResourceLookup2.GetString("aqS", bmz);
        }
        
        public static string aqT() {
            return ResourceLookup2.GetString("aqT", bmz);
        }
        
        public static string aqU() {
            return ResourceLookup2.GetString("aqU", bmz);
        }
        
        public static string aqY() {
            return ResourceLookup2.GetString("aqY", bmz);
        }
        
        public static string aqZ() {
            return ResourceLookup2.GetString("aqZ", bmz);
        }
        
        public static string aqg() {
            return ResourceLookup2.GetString("aqg", bmz);
        }
        
        public static string aqh() {
            return ResourceLookup2.GetString("aqh", bmz);
        }
        
        public static string aqi() {
            return ResourceLookup2.GetString("aqi", bmz);
        }
        
        public static string aqj() {
            return ResourceLookup2.GetString("aqj", bmz);
        }
        
        public static string aqk() {
            return ResourceLookup2.GetString("aqk", bmz);
        }
        
        public static string aqn() {
            return ResourceLookup2.GetString("aqn", bmz);
        }
        
        public static string aqp() {
            return ResourceLookup2.GetString("aqp", bmz);
        }
        
        public static string aqq() {
            return ResourceLookup2.GetString("aqq", bmz);
        }
        
        public static string aqr() {
            return ResourceLookup2.GetString("aqr", bmz);
        }
        
        public static string aqs() {
            return ResourceLookup2.GetString("aqs", bmz);
        }
        
        public static string aqt() {
            return ResourceLookup2.GetString("aqt", bmz);
        }
        
        public static string aqu() {
            return ResourceLookup2.GetString("aqu", bmz);
        }
        
        public static string aqx() {
            return ResourceLookup2.GetString("aqx", bmz);
        }
        
        public static string aqz() {
            return ResourceLookup2.GetString("aqz", bmz);
        }
        
        public static string ar() {
            return ResourceLookup2.GetString("ar", bmz);
        }
        
        public static string arA() {
            return ResourceLookup2.GetString("arA", bmz);
        }
        
        public static string arB() {
            return ResourceLookup2.GetString("arB", bmz);
        }
        
        public static string arD() {
            return ResourceLookup2.GetString("arD", bmz);
        }
        
        public static string arF() {
            return ResourceLookup2.GetString("arF", bmz);
        }
        
        public static string arI() {
            return ResourceLookup2.GetString("arI", bmz);
        }
        
        public static string arJ() {
            return ResourceLookup2.GetString("arJ", bmz);
        }
        
        public static string arK() {
            return ResourceLookup2.GetString("arK", bmz);
        }
        
        public static string arL() {
            return ResourceLookup2.GetString("arL", bmz);
        }
        
        public static string arM() {
            return ResourceLookup2.GetString("arM", bmz);
        }
        
        public static string arN() {
            return ResourceLookup2.GetString("arN", bmz);
        }
        
        public static string arO() {
            return ResourceLookup2.GetString("arO", bmz);
        }
        
        public static string arP() {
            return ResourceLookup2.GetString("arP", bmz);
        }
        
        public static string arQ() {
            return ResourceLookup2.GetString("arQ", bmz);
        }
        
        public static string arR() {
            return ResourceLookup2.GetString("arR", bmz);
        }
        
        public static string arS() {
            return ResourceLookup2.GetString("arS", bmz);
        }
        
        public static string arT() {
            return ResourceLookup2.GetString("arT", bmz);
        }
        
        public static string arU() {
            return ResourceLookup2.GetString("arU", bmz);
        }
        
        public static string arV() {
            return ResourceLookup2.GetString("arV", bmz);
        }
        
        public static string arW() {
            return ResourceLookup2.GetString("arW", bmz);
        }
        
        public static string arX() {
            return ResourceLookup2.GetString("arX", bmz);
        }
        
        public static string arY() {
            return ResourceLookup2.GetString("arY", bmz);
        }
        
        public static string arZ() {
            return ResourceLookup2.GetString("arZ", bmz);
        }
        
        public static string ara() {
            return ResourceLookup2.GetString("ara", bmz);
        }
        
        public static string arb() {
            return ResourceLookup2.GetString("arb", bmz);
        }
        
        public static string arc() {
            return ResourceLookup2.GetString("arc", bmz);
        }
        
        public static string ard() {
            return ResourceLookup2.GetString("ard", bmz);
        }
        
        public static string are() {
            return ResourceLookup2.GetString("are", bmz);
        }
        
        public static string ari() {
            return ResourceLookup2.GetString("ari", bmz);
        }
        
        public static string arj() {
            return ResourceLookup2.GetString("arj", bmz);
        }
        
        public static string ark() {
            return ResourceLookup2.GetString("ark", bmz);
        }
        
        public static string arl() {
            return ResourceLookup2.GetString("arl", bmz);
        }
        
        public static string arm() {
            return ResourceLookup2.GetString("arm", bmz);
        }
        
        public static string arn() {
            return ResourceLookup2.GetString("arn", bmz);
        }
        
        public static string aro() {
            return ResourceLookup2.GetString("aro", bmz);
        }
        
        public static string arp() {
            return ResourceLookup2.GetString("arp", bmz);
        }
        
        public static string arq() {
            return ResourceLookup2.GetString("arq", bmz);
        }
        
        public static string arr() {
            return ResourceLookup2.GetString("arr", bmz);
        }
        
        public static string ars() {
            return ResourceLookup2.GetString("ars", bmz);
        }
        
        public static string art() {
            return ResourceLookup2.GetString("art", bmz);
        }
        
        public static string aru() {
            return ResourceLookup2.GetString("aru", bmz);
        }
        
        public static string arv() {
            return ResourceLookup2.GetString("arv", bmz);
        }
        
        public static string arw() {
            return ResourceLookup2.GetString("arw", bmz);
        }
        
        public static string arx() {
            return ResourceLookup2.GetString("arx", bmz);
        }
        
        public static string ary() {
            return ResourceLookup2.GetString("ary", bmz);
        }
        
        public static string arz() {
            return ResourceLookup2.GetString("arz", bmz);
        }
        
        public static string asI() {
            return ResourceLookup2.GetString("asI", bmz);
        }
        
        public static string asJ() {
            return ResourceLookup2.GetString("asJ", bmz);
        }
        
        public static string asK() {
            return ResourceLookup2.GetString("asK", bmz);
        }
        
        public static string asL() {
            return ResourceLookup2.GetString("asL", bmz);
        }
        
        public static string asM() {
            return ResourceLookup2.GetString("asM", bmz);
        }
        
        public static string asN() {
            return ResourceLookup2.GetString("asN", bmz);
        }
        
        public static string asR() {
            return ResourceLookup2.GetString("asR", bmz);
        }
        
        public static string asS() {
            return ResourceLookup2.GetString("asS", bmz);
        }
        
        public static string asT() {
            return ResourceLookup2.GetString("asT", bmz);
        }
        
        public static string asU() {
            return ResourceLookup2.GetString("asU", bmz);
        }
        
        public static string asV() {
            return ResourceLookup2.GetString("asV", bmz);
        }
        
        public static string asW() {
            return ResourceLookup2.GetString("asW", bmz);
        }
        
        public static string asX() {
            return ResourceLookup2.GetString("asX", bmz);
        }
        
        public static string asa() {
            return ResourceLookup2.GetString("asa", bmz);
        }
        
        public static string ash() {
            return ResourceLookup2.GetString("ash", bmz);
        }
        
        public static string asi() {
            return ResourceLookup2.GetString("asi", bmz);
        }
        
        public static string asj() {
            return ResourceLookup2.GetString("asj", bmz);
        }
        
        public static string ask() {
            return ResourceLookup2.GetString("ask", bmz);
        }
        
        public static string asl() {
            return ResourceLookup2.GetString("asl", bmz);
        }
        
        public static string asm() {
            return ResourceLookup2.GetString("asm", bmz);
        }
        
        public static string asr() {
            return ResourceLookup2.GetString("asr", bmz);
        }
        
        public static string ass() {
            return ResourceLookup2.GetString("ass", bmz);
        }
        
        public static string ast() {
            return ResourceLookup2.GetString("ast", bmz);
        }
        
        public static string asu() {
            return ResourceLookup2.GetString("asu", bmz);
        }
        
        public static string asv() {
            return ResourceLookup2.GetString("asv", bmz);
        }
        
        public static string asw() {
            return ResourceLookup2.GetString("asw", bmz);
        }
        
        public static string atA() {
            return ResourceLookup2.GetString("atA", bmz);
        }
        
        public static string atB() {
            return ResourceLookup2.GetString("atB", bmz);
        }
        
        public static string atC() {
            return ResourceLookup2.GetString("atC", bmz);
        }
        
        public static string atD() {
            return ResourceLookup2.GetString("atD", bmz);
        }
        
        public static string atI() {
            return ResourceLookup2.GetString("atI", bmz);
        }
        
        public static string atJ() {
            return ResourceLookup2.GetString("atJ", bmz);
        }
        
        public static string atK() {
            return ResourceLookup2.GetString("atK", bmz);
        }
        
        public static string atL() {
            return ResourceLookup2.GetString("atL", bmz);
        }
        
        public static string atM() {
            return ResourceLookup2.GetString("atM", bmz);
        }
        
        public static string atO() {
            return ResourceLookup2.GetString("atO", bmz);
        }
        
        public static string atP() {
            return ResourceLookup2.GetString("atP", bmz);
        }
        
        public static string atQ() {
            return ResourceLookup2.GetString("atQ", bmz);
        }
        
        public static string atU() {
            return ResourceLookup2.GetString("atU", bmz);
        }
        
        public static string atW() {
            return ResourceLookup2.GetString("atW", bmz);
        }
        
        public static string atX() {
            return ResourceLookup2.GetString("atX", bmz);
        }
        
        public static string atY() {
            return ResourceLookup2.GetString("atY", bmz);
        }
        
        public static string atZ() {
            return ResourceLookup2.GetString("atZ", bmz);
        }
        
        public static string ata() {
            return ResourceLookup2.GetString("ata", bmz);
        }
        
        public static string atb() {
            return ResourceLookup2.GetString("atb", bmz);
        }
        
        public static string atc() {
            return ResourceLookup2.GetString("atc", bmz);
        }
        
        public static string atd() {
            return ResourceLookup2.GetString("atd", bmz);
        }
        
        public static string atj() {
            return ResourceLookup2.GetString("atj", bmz);
        }
        
        public static string atk() {
            return ResourceLookup2.GetString("atk", bmz);
        }
        
        public static string atl() {
            return ResourceLookup2.GetString("atl", bmz);
        }
        
        public static string atm() {
            return ResourceLookup2.GetString("atm", bmz);
        }
        
        public static string atn() {
            return ResourceLookup2.GetString("atn", bmz);
        }
        
        public static string ato() {
            return ResourceLookup2.GetString("ato", bmz);
        }
        
        public static string atp() {
            return ResourceLookup2.GetString("atp", bmz);
        }
        
        public static string atq() {
            return ResourceLookup2.GetString("atq", bmz);
        }
        
        public static string atu() {
            return ResourceLookup2.GetString("atu", bmz);
        }
        
        public static string atw() {
            return ResourceLookup2.GetString("atw", bmz);
        }
        
        public static string atx() {
            return ResourceLookup2.GetString("atx", bmz);
        }
        
        public static string aty() {
            return ResourceLookup2.GetString("aty", bmz);
        }
        
        public static string atz() {
            return ResourceLookup2.GetString("atz", bmz);
        }
        
        public static string auA() {
            return ResourceLookup2.GetString("auA", bmz);
        }
        
        public static string auB() {
            return ResourceLookup2.GetString("auB", bmz);
        }
        
        public static string auC() {
            return ResourceLookup2.GetString("auC", bmz);
        }
        
        public static string auD() {
            return ResourceLookup2.GetString("auD", bmz);
        }
        
        public static string auE() {
            return ResourceLookup2.GetString("auE", bmz);
        }
        
        public static string auF() {
            return ResourceLookup2.GetString("auF", bmz);
        }
        
        public static string auG() {
            return ResourceLookup2.GetString("auG", bmz);
        }
        
        public static string auH() {
            return ResourceLookup2.GetString("auH", bmz);
        }
        
        public static string auI() {
            return ResourceLookup2.GetString("auI", bmz);
        }
        
        public static string auJ() {
            return ResourceLookup2.GetString("auJ", bmz);
        }
        
        public static string auK() {
            return ResourceLookup2.GetString("auK", bmz);
        }
        
        public static string auL() {
            return ResourceLookup2.GetString("auL", bmz);
        }
        
        public static string auM() {
            return ResourceLookup2.GetString("auM", bmz);
        }
        
        public static string auN() {
            return ResourceLookup2.GetString("auN", bmz);
        }
        
        public static string auO() {
            return ResourceLookup2.GetString("auO", bmz);
        }
        
        public static string auP() {
            return ResourceLookup2.GetString("auP", bmz);
        }
        
        public static string auQ() {
            return ResourceLookup2.GetString("auQ", bmz);
        }
        
        public static string auR() {
            return ResourceLookup2.GetString("auR", bmz);
        }
        
        public static string auS() {
            return ResourceLookup2.GetString("auS", bmz);
        }
        
        public static string auY() {
            return ResourceLookup2.GetString("auY", bmz);
        }
        
        public static string auZ() {
            return ResourceLookup2.GetString("auZ", bmz);
        }
        
        public static string aua() {
            return ResourceLookup2.GetString("aua", bmz);
        }
        
        public static string aub() {
            return ResourceLookup2.GetString("aub", bmz);
        }
        
        public static string auc() {
            return ResourceLookup2.GetString("auc", bmz);
        }
        
        public static string aud() {
            return ResourceLookup2.GetString("aud", bmz);
        }
        
        public static string aue() {
            return ResourceLookup2.GetString("aue", bmz);
        }
        
        public static string auf() {
            return ResourceLookup2.GetString("auf", bmz);
        }
        
        public static string aug() {
            return ResourceLookup2.GetString("aug", bmz);
        }
        
        public static string auh() {
            return ResourceLookup2.GetString("auh", bmz);
        }
        
        public static string aui() {
            return ResourceLookup2.GetString("aui", bmz);
        }
        
        public static string auj() {
            return ResourceLookup2.GetString("auj", bmz);
        }
        
        public static string auk() {
            return ResourceLookup2.GetString("auk", bmz);
        }
        
        public static string aul() {
            return ResourceLookup2.GetString("aul", bmz);
        }
        
        public static string aum() {
            return ResourceLookup2.GetString("aum", bmz);
        }
        
        public static string aun() {
            return ResourceLookup2.GetString("aun", bmz);
        }
        
        public static string auo() {
            return ResourceLookup2.GetString("auo", bmz);
        }
        
        public static string aup() {
            return ResourceLookup2.GetString("aup", bmz);
        }
        
        public static string auq() {
            return ResourceLookup2.GetString("auq", bmz);
        }
        
        public static string aur() {
            return ResourceLookup2.GetString("aur", bmz);
        }
        
        public static string aus() {
            return ResourceLookup2.GetString("aus", bmz);
        }
        
        public static string auy() {
            return ResourceLookup2.GetString("auy", bmz);
        }
        
        public static string auz() {
            return ResourceLookup2.GetString("auz", bmz);
        }
        
        public static string avA() {
            return ResourceLookup2.GetString("avA", bmz);
        }
        
        public static string avB() {
            return ResourceLookup2.GetString("avB", bmz);
        }
        
        public static string avD() {
            return ResourceLookup2.GetString("avD", bmz);
        }
        
        public static string avE() {
            return ResourceLookup2.GetString("avE", bmz);
        }
        
        public static string avF() {
            return ResourceLookup2.GetString("avF", bmz);
        }
        
        public static string avG() {
            return ResourceLookup2.GetString("avG", bmz);
        }
        
        public static string avH() {
            return ResourceLookup2.GetString("avH", bmz);
        }
        
        public static string avI() {
            return ResourceLookup2.GetString("avI", bmz);
        }
        
        public static string avJ() {
            return ResourceLookup2.GetString("avJ", bmz);
        }
        
        public static string avK() {
            return ResourceLookup2.GetString("avK", bmz);
        }
        
        public static string avL() {
            return ResourceLookup2.GetString("avL", bmz);
        }
        
        public static string avM() {
            return ResourceLookup2.GetString("avM", bmz);
        }
        
        public static string avN() {
            return ResourceLookup2.GetString("avN", bmz);
        }
        
        public static string avO() {
            return ResourceLookup2.GetString("avO", bmz);
        }
        
        public static string avP() {
            return ResourceLookup2.GetString("avP", bmz);
        }
        
        public static string avU() {
            return ResourceLookup2.GetString("avU", bmz);
        }
        
        public static string avV() {
            return ResourceLookup2.GetString("avV", bmz);
        }
        
        public static string avW() {
            return ResourceLookup2.GetString("avW", bmz);
        }
        
        public static string avX() {
            return ResourceLookup2.GetString("avX", bmz);
        }
        
        public static string ava() {
            return ResourceLookup2.GetString("ava", bmz);
        }
        
        public static string avb() {
            return ResourceLookup2.GetString("avb", bmz);
        }
        
        public static string avc() {
            return ResourceLookup2.GetString("avc", bmz);
        }
        
        public static string avd() {
            return ResourceLookup2.GetString("avd", bmz);
        }
        
        public static string avg() {
            return ResourceLookup2.GetString("avg", bmz);
        }
        
        public static string avh() {
            return ResourceLookup2.GetString("avh", bmz);
        }
        
        public static string avi() {
            return ResourceLookup2.GetString("avi", bmz);
        }
        
        public static string avj() {
            return ResourceLookup2.GetString("avj", bmz);
        }
        
        public static string avk() {
            return ResourceLookup2.GetString("avk", bmz);
        }
        
        public static string avl() {
            return ResourceLookup2.GetString("avl", bmz);
        }
        
        public static string avm() {
            return ResourceLookup2.GetString("avm", bmz);
        }
        
        public static string avn() {
            return ResourceLookup2.GetString("avn", bmz);
        }
        
        public static string avo() {
            return ResourceLookup2.GetString("avo", bmz);
        }
        
        public static string avt() {
            return ResourceLookup2.GetString("avt", bmz);
        }
        
        public static string avu() {
            return ResourceLookup2.GetString("avu", bmz);
        }
        
        public static string avv() {
            return ResourceLookup2.GetString("avv", bmz);
        }
        
        public static string avw() {
            return ResourceLookup2.GetString("avw", bmz);
        }
        
        public static string awD() {
            return ResourceLookup2.GetString("awD", bmz);
        }
        
        public static string awE() {
            return ResourceLookup2.GetString("awE", bmz);
        }
        
        public static string awF() {
            return ResourceLookup2.GetString("awF", bmz);
        }
        
        public static string awH() {
            return ResourceLookup2.GetString("awH", bmz);
        }
        
        public static string awb() {
            return ResourceLookup2.GetString("awb", bmz);
        }
        
        public static string awd() {
            return ResourceLookup2.GetString("awd", bmz);
        }
        
        public static string awe() {
            return ResourceLookup2.GetString("awe", bmz);
        }
        
        public static string awf() {
            return ResourceLookup2.GetString("awf", bmz);
        }
        
        public static string awg() {
            return ResourceLookup2.GetString("awg", bmz);
        }
        
        public static string axA() {
            return ResourceLookup2.GetString("axA", bmz);
        }
        
        public static string axB() {
            return ResourceLookup2.GetString("axB", bmz);
        }
        
        public static string axC() {
            return ResourceLookup2.GetString("axC", bmz);
        }
        
        public static string axD() {
            return ResourceLookup2.GetString("axD", bmz);
        }
        
        public static string axE() {
            return ResourceLookup2.GetString("axE", bmz);
        }
        
        public static string axF() {
            return ResourceLookup2.GetString("axF", bmz);
        }
        
        public static string axG() {
            return ResourceLookup2.GetString("axG", bmz);
        }
        
        public static string axH() {
            return ResourceLookup2.GetString("axH", bmz);
        }
        
        public static string axI() {
            return ResourceLookup2.GetString("axI", bmz);
        }
        
        public static string axJ() {
            return ResourceLookup2.GetString("axJ", bmz);
        }
        
        public static string axK() {
            return ResourceLookup2.GetString("axK", bmz);
        }
        
        public static string axL() {
            return ResourceLookup2.GetString("axL", bmz);
        }
        
        public static string axM() {
            return ResourceLookup2.GetString("axM", bmz);
        }
        
        public static string axN() {
            return ResourceLookup2.GetString("axN", bmz);
        }
        
        public static string axO() {
            return ResourceLookup2.GetString("axO", bmz);
        }
        
        public static string axP() {
            return ResourceLookup2.GetString("axP", bmz);
        }
        
        public static string axQ() {
            return ResourceLookup2.GetString("axQ", bmz);
        }
        
        public static string axR() {
            return ResourceLookup2.GetString("axR", bmz);
        }
        
        public static string axS() {
            return ResourceLookup2.GetString("axS", bmz);
        }
        
        public static string axT() {
            return ResourceLookup2.GetString("axT", bmz);
        }
        
        public static string axU() {
            return ResourceLookup2.GetString("axU", bmz);
        }
        
        public static string axa() {
            return ResourceLookup2.GetString("axa", bmz);
        }
        
        public static string axb() {
            return ResourceLookup2.GetString("axb", bmz);
        }
        
        public static string axc() {
            return ResourceLookup2.GetString("axc", bmz);
        }
        
        public static string axd() {
            return ResourceLookup2.GetString("axd", bmz);
        }
        
        public static string axe() {
            return ResourceLookup2.GetString("axe", bmz);
        }
        
        public static string axf() {
            return ResourceLookup2.GetString("axf", bmz);
        }
        
        public static string axg() {
            return ResourceLookup2.GetString("axg", bmz);
        }
        
        public static string axh() {
            return ResourceLookup2.GetString("axh", bmz);
        }
        
        public static string axi() {
            return ResourceLookup2.GetString("axi", bmz);
        }
        
        public static string axj() {
            return ResourceLookup2.GetString("axj", bmz);
        }
        
        public static string axk() {
            return ResourceLookup2.GetString("axk", bmz);
        }
        
        public static string axl() {
            return ResourceLookup2.GetString("axl", bmz);
        }
        
        public static string axm() {
            return ResourceLookup2.GetString("axm", bmz);
        }
        
        public static string axn() {
            return ResourceLookup2.GetString("axn", bmz);
        }
        
        public static string axo() {
            return ResourceLookup2.GetString("axo", bmz);
        }
        
        public static string axp() {
            return ResourceLookup2.GetString("axp", bmz);
        }
        
        public static string axq() {
            return ResourceLookup2.GetString("axq", bmz);
        }
        
        public static string axr() {
            return ResourceLookup2.GetString("axr", bmz);
        }
        
        public static string axs() {
            return ResourceLookup2.GetString("axs", bmz);
        }
        
        public static string axt() {
            return ResourceLookup2.GetString("axt", bmz);
        }
        
        public static string axu() {
            return ResourceLookup2.GetString("axu", bmz);
        }
        
        public static string bD() {
            return ResourceLookup2.GetString("bD", bmz);
        }
        
        public static string bE() {
            return ResourceLookup2.GetString("bE", bmz);
        }
        
        public static string bH() {
            return ResourceLookup2.GetString("bH", bmz);
        }
        
        public static string bI() {
            return ResourceLookup2.GetString("bI", bmz);
        }
        
        public static string bJ() {
            return ResourceLookup2.GetString("bJ", bmz);
        }
        
        public static string bK() {
            return ResourceLookup2.GetString("bK", bmz);
        }
        
        public static string bL() {
            return ResourceLookup2.GetString("bL", bmz);
        }
        
        public static string bM() {
            return ResourceLookup2.GetString("bM", bmz);
        }
        
        public static string bN() {
            return ResourceLookup2.GetString("bN", bmz);
        }
        
        public static string bO() {
            return ResourceLookup2.GetString("bO", bmz);
        }
        
        public static string bP() {
            return ResourceLookup2.GetString("bP", bmz);
        }
        
        public static string bQ() {
            return ResourceLookup2.GetString("bQ", bmz);
        }
        
        public static string bR() {
            return ResourceLookup2.GetString("bR", bmz);
        }
        
        public static string bd() {
            return ResourceLookup2.GetString("bd", bmz);
        }
        
        public static string be() {
            return ResourceLookup2.GetString("be", bmz);
        }
        
        public static string bh() {
            return ResourceLookup2.GetString("bh", bmz);
        }
        
        public static string bi() {
            return ResourceLookup2.GetString("bi", bmz);
        }
        
        public static string bj() {
            return ResourceLookup2.GetString("bj", bmz);
        }
        
        public static string bk() {
            return ResourceLookup2.GetString("bk", bmz);
        }
        
        public static string bl() {
            return ResourceLookup2.GetString("bl", bmz);
        }
        
        public static string bm() {
            return ResourceLookup2.GetString("bm", bmz);
        }
        
        public static string bn() {
            return ResourceLookup2.GetString("bn", bmz);
        }
        
        public static string bo() {
            return ResourceLookup2.GetString("bo", bmz);
        }
        
        public static string bp() {
            return ResourceLookup2.GetString("bp", bmz);
        }
        
        public static string bq() {
            return ResourceLookup2.GetString("bq", bmz);
        }
        
        public static string cB() {
            return ResourceLookup2.GetString("cB", bmz);
        }
        
        public static string cC() {
            return ResourceLookup2.GetString("cC", bmz);
        }
        
        public static string cD() {
            return ResourceLookup2.GetString("cD", bmz);
        }
        
        public static string cE() {
            return ResourceLookup2.GetString("cE", bmz);
        }
        
        public static string cF() {
            return ResourceLookup2.GetString("cF", bmz);
        }
        
        public static string cG() {
            return ResourceLookup2.GetString("cG", bmz);
        }
        
        public static string cM() {
            return ResourceLookup2.GetString("cM", bmz);
        }
        
        public static string cO() {
            return ResourceLookup2.GetString("cO", bmz);
        }
        
        public static string cP() {
            return ResourceLookup2.GetString("cP", bmz);
        }
        
        public static string cR() {
            return ResourceLookup2.GetString("cR", bmz);
        }
        
        public static string cS() {
            return ResourceLookup2.GetString("cS", bmz);
        }
        
        public static string cT() {
            return ResourceLookup2.GetString("cT", bmz);
        }
        
        public static string cU() {
            return ResourceLookup2.GetString("cU", bmz);
        }
        
        public static string cV() {
            return ResourceLookup2.GetString("cV", bmz);
        }
        
        public static string cX() {
            return ResourceLookup2.GetString("cX", bmz);
        }
        
        public static string cY() {
            return ResourceLookup2.GetString("cY", bmz);
        }
        
        public static string ca() {
            return ResourceLookup2.GetString("ca", bmz);
        }
        
        public static string cb() {
            return ResourceLookup2.GetString("cb", bmz);
        }
        
        public static string cc() {
            return ResourceLookup2.GetString("cc", bmz);
        }
        
        public static string cd() {
            return ResourceLookup2.GetString("cd", bmz);
        }
        
        public static string ce() {
            return ResourceLookup2.GetString("ce", bmz);
        }
        
        public static string cf() {
            return ResourceLookup2.GetString("cf", bmz);
        }
        
        public static string cm() {
            return ResourceLookup2.GetString("cm", bmz);
        }
        
        public static string co() {
            return ResourceLookup2.GetString("co", bmz);
        }
        
        public static string cp() {
            return ResourceLookup2.GetString("cp", bmz);
        }
        
        public static string cq() {
            return ResourceLookup2.GetString("cq", bmz);
        }
        
        public static string cr() {
            return ResourceLookup2.GetString("cr", bmz);
        }
        
        public static string cs() {
            return ResourceLookup2.GetString("cs", bmz);
        }
        
        public static string cu() {
            return ResourceLookup2.GetString("cu", bmz);
        }
        
        public static string cv() {
            return ResourceLookup2.GetString("cv", bmz);
        }
        
        public static string cw() {
            return ResourceLookup2.GetString("cw", bmz);
        }
        
        public static string cx() {
            return ResourceLookup2.GetString("cx", bmz);
        }
        
        public static string cz() {
            return ResourceLookup2.GetString("cz", bmz);
        }
        
        public static string dB() {
            return ResourceLookup2.GetString("dB", bmz);
        }
        
        public static string dE() {
            return ResourceLookup2.GetString("dE", bmz);
        }
        
        public static string dF() {
            return ResourceLookup2.GetString("dF", bmz);
        }
        
        public static string dG() {
            return ResourceLookup2.GetString("dG", bmz);
        }
        
        public static string dH() {
            return ResourceLookup2.GetString("dH", bmz);
        }
        
        public static string dI() {
            return ResourceLookup2.GetString("dI", bmz);
        }
        
        public static string dJ() {
            return ResourceLookup2.GetString("dJ", bmz);
        }
        
        public static string dK() {
            return ResourceLookup2.GetString("dK", bmz);
        }
        
        public static string dL() {
            return ResourceLookup2.GetString("dL", bmz);
        }
        
        public static string dM() {
            return ResourceLookup2.GetString("dM", bmz);
        }
        
        public static string dN() {
            return ResourceLookup2.GetString("dN", bmz);
        }
        
        public static string dO() {
            return ResourceLookup2.GetString("dO", bmz);
        }
        
        public static string dP() {
            return ResourceLookup2.GetString("dP", bmz);
        }
        
        public static string dQ() {
            return ResourceLookup2.GetString("dQ", bmz);
        }
        
        public static string dR() {
            return ResourceLookup2.GetString("dR", bmz);
        }
        
        public static string dS() {
            return ResourceLookup2.GetString("dS", bmz);
        }
        
        public static string dT() {
            return ResourceLookup2.GetString("dT", bmz);
        }
        
        public static string dU() {
            return ResourceLookup2.GetString("dU", bmz);
        }
        
        public static string dV() {
            return ResourceLookup2.GetString("dV", bmz);
        }
        
        public static string dW() {
            return ResourceLookup2.GetString("dW", bmz);
        }
        
        public static string dX() {
            return ResourceLookup2.GetString("dX", bmz);
        }
        
        public static string dY() {
            return ResourceLookup2.GetString("dY", bmz);
        }
        
        public static string dZ() {
            return ResourceLookup2.GetString("dZ", bmz);
        }
        
        public static string db() {
            return ResourceLookup2.GetString("db", bmz);
        }
        
        public static string dc() {
            return ResourceLookup2.GetString("dc", bmz);
        }
        
        public static string dd() {
            return ResourceLookup2.GetString("dd", bmz);
        }
        
        public static string de() {
            return ResourceLookup2.GetString("de", bmz);
        }
        
        public static string df() {
            return ResourceLookup2.GetString("df", bmz);
        }
        
        public static string dg() {
            return ResourceLookup2.GetString("dg", bmz);
        }
        
        public static string dh() {
            return ResourceLookup2.GetString("dh", bmz);
        }
        
        public static string di() {
            return ResourceLookup2.GetString("di", bmz);
        }
        
        public static string dj() {
            return ResourceLookup2.GetString("dj", bmz);
        }
        
        public static string dk() {
            return ResourceLookup2.GetString("dk", bmz);
        }
        
        public static string dl() {
            return ResourceLookup2.GetString("dl", bmz);
        }
        
        public static string dm() {
            return ResourceLookup2.GetString("dm", bmz);
        }
        
        public static string @do() {
            return ResourceLookup2.GetString("do", bmz);
        }
        
        public static string dp() {
            return ResourceLookup2.GetString("dp", bmz);
        }
        
        public static string dq() {
            return ResourceLookup2.GetString("dq", bmz);
        }
        
        public static string dr() {
            return ResourceLookup2.GetString("dr", bmz);
        }
        
        public static string ds() {
            return ResourceLookup2.GetString("ds", bmz);
        }
        
        public static string dt() {
            return ResourceLookup2.GetString("dt", bmz);
        }
        
        public static string du() {
            return ResourceLookup2.GetString("du", bmz);
        }
        
        public static string dv() {
            return ResourceLookup2.GetString("dv", bmz);
        }
        
        public static string dw() {
            return ResourceLookup2.GetString("dw", bmz);
        }
        
        public static string dx() {
            return ResourceLookup2.GetString("dx", bmz);
        }
        
        public static string dy() {
            return ResourceLookup2.GetString("dy", bmz);
        }
        
        public static string dz() {
            return ResourceLookup2.GetString("dz", bmz);
        }
        
        public static string eA() {
            return ResourceLookup2.GetString("eA", bmz);
        }
        
        public static string eB() {
            return ResourceLookup2.GetString("eB", bmz);
        }
        
        public static string eC() {
            return ResourceLookup2.GetString("eC", bmz);
        }
        
        public static string eD() {
            return ResourceLookup2.GetString("eD", bmz);
        }
        
        public static string eE() {
            return ResourceLookup2.GetString("eE", bmz);
        }
        
        public static string eF() {
            return ResourceLookup2.GetString("eF", bmz);
        }
        
        public static string eG() {
            return ResourceLookup2.GetString("eG", bmz);
        }
        
        public static string eH() {
            return ResourceLookup2.GetString("eH", bmz);
        }
        
        public static string eI() {
            return ResourceLookup2.GetString("eI", bmz);
        }
        
        public static string eJ() {
            return ResourceLookup2.GetString("eJ", bmz);
        }
        
        public static string eK() {
            return ResourceLookup2.GetString("eK", bmz);
        }
        
        public static string eL() {
            return ResourceLookup2.GetString("eL", bmz);
        }
        
        public static string eM() {
            return ResourceLookup2.GetString("eM", bmz);
        }
        
        public static string eN() {
            return ResourceLookup2.GetString("eN", bmz);
        }
        
        public static string eO() {
            return ResourceLookup2.GetString("eO", bmz);
        }
        
        public static string eP() {
            return ResourceLookup2.GetString("eP", bmz);
        }
        
        public static string eQ() {
            return ResourceLookup2.GetString("eQ", bmz);
        }
        
        public static string eR() {
            return ResourceLookup2.GetString("eR", bmz);
        }
        
        public static string eS() {
            return ResourceLookup2.GetString("eS", bmz);
        }
        
        public static string eT() {
            return ResourceLookup2.GetString("eT", bmz);
        }
        
        public static string eU() {
            return ResourceLookup2.GetString("eU", bmz);
        }
        
        public static string eV() {
            return ResourceLookup2.GetString("eV", bmz);
        }
        
        public static string eW() {
            return ResourceLookup2.GetString("eW", bmz);
        }
        
        public static string eX() {
            return ResourceLookup2.GetString("eX", bmz);
        }
        
        public static string eY() {
            return ResourceLookup2.GetString("eY", bmz);
        }
        
        public static string eZ() {
            return ResourceLookup2.GetString("eZ", bmz);
        }
        
        public static string ea() {
            return ResourceLookup2.GetString("ea", bmz);
        }
        
        public static string eb() {
            return ResourceLookup2.GetString("eb", bmz);
        }
        
        public static string ec() {
            return ResourceLookup2.GetString("ec", bmz);
        }
        
        public static string ed() {
            return ResourceLookup2.GetString("ed", bmz);
        }
        
        public static string ee() {
            return ResourceLookup2.GetString("ee", bmz);
        }
        
        public static string ef() {
            return ResourceLookup2.GetString("ef", bmz);
        }
        
        public static string eg() {
            return ResourceLookup2.GetString("eg", bmz);
        }
        
        public static string eh() {
            return ResourceLookup2.GetString("eh", bmz);
        }
        
        public static string ei() {
            return ResourceLookup2.GetString("ei", bmz);
        }
        
        public static string ej() {
            return ResourceLookup2.GetString("ej", bmz);
        }
        
        public static string ek() {
            return ResourceLookup2.GetString("ek", bmz);
        }
        
        public static string el() {
            return ResourceLookup2.GetString("el", bmz);
        }
        
        public static string em() {
            return ResourceLookup2.GetString("em", bmz);
        }
        
        public static string en() {
            return ResourceLookup2.GetString("en", bmz);
        }
        
        public static string eo() {
            return ResourceLookup2.GetString("eo", bmz);
        }
        
        public static string ep() {
            return ResourceLookup2.GetString("ep", bmz);
        }
        
        public static string eq() {
            return ResourceLookup2.GetString("eq", bmz);
        }
        
        public static string er() {
            return ResourceLookup2.GetString("er", bmz);
        }
        
        public static string es() {
            return ResourceLookup2.GetString("es", bmz);
        }
        
        public static string et() {
            return ResourceLookup2.GetString("et", bmz);
        }
        
        public static string eu() {
            return ResourceLookup2.GetString("eu", bmz);
        }
        
        public static string ev() {
            return ResourceLookup2.GetString("ev", bmz);
        }
        
        public static string ew() {
            return ResourceLookup2.GetString("ew", bmz);
        }
        
        public static string ex() {
            return ResourceLookup2.GetString("ex", bmz);
        }
        
        public static string ey() {
            return ResourceLookup2.GetString("ey", bmz);
        }
        
        public static string ez() {
            return ResourceLookup2.GetString("ez", bmz);
        }
        
        public static string fE() {
            return ResourceLookup2.GetString("fE", bmz);
        }
        
        public static string fF() {
            return ResourceLookup2.GetString("fF", bmz);
        }
        
        public static string fG() {
            return ResourceLookup2.GetString("fG", bmz);
        }
        
        public static string fH() {
            return ResourceLookup2.GetString("fH", bmz);
        }
        
        public static string fI() {
            return ResourceLookup2.GetString("fI", bmz);
        }
        
        public static string fJ() {
            return ResourceLookup2.GetString("fJ", bmz);
        }
        
        public static string fK() {
            return ResourceLookup2.GetString("fK", bmz);
        }
        
        public static string fL() {
            return ResourceLookup2.GetString("fL", bmz);
        }
        
        public static string fN() {
            return ResourceLookup2.GetString("fN", bmz);
        }
        
        public static string fP() {
            return ResourceLookup2.GetString("fP", bmz);
        }
        
        public static string fQ() {
            return ResourceLookup2.GetString("fQ", bmz);
        }
        
        public static string fR() {
            return ResourceLookup2.GetString("fR", bmz);
        }
        
        public static string fS() {
            return ResourceLookup2.GetString("fS", bmz);
        }
        
        public static string fT() {
            return ResourceLookup2.GetString("fT", bmz);
        }
        
        public static string fU() {
            return ResourceLookup2.GetString("fU", bmz);
        }
        
        public static string fV() {
            return ResourceLookup2.GetString("fV", bmz);
        }
        
        public static string fW() {
            return ResourceLookup2.GetString("fW", bmz);
        }
        
        public static string fX() {
            return ResourceLookup2.GetString("fX", bmz);
        }
        
        public static string fY() {
            return ResourceLookup2.GetString("fY", bmz);
        }
        
        public static string fZ() {
            return ResourceLookup2.GetString("fZ", bmz);
        }
        
        public static string fd() {
            return ResourceLookup2.GetString("fd", bmz);
        }
        
        public static string fe() {
            return ResourceLookup2.GetString("fe", bmz);
        }
        
        public static string ff() {
            return ResourceLookup2.GetString("ff", bmz);
        }
        
        public static string fg() {
            return ResourceLookup2.GetString("fg", bmz);
        }
        
        public static string fh() {
            return ResourceLookup2.GetString("fh", bmz);
        }
        
        public static string fi() {
            return ResourceLookup2.GetString("fi", bmz);
        }
        
        public static string fj() {
            return ResourceLookup2.GetString("fj", bmz);
        }
        
        public static string fl() {
            return ResourceLookup2.GetString("fl", bmz);
        }
        
        public static string fm() {
            return ResourceLookup2.GetString("fm", bmz);
        }
        
        public static string fo() {
            return ResourceLookup2.GetString("fo", bmz);
        }
        
        public static string fp() {
            return ResourceLookup2.GetString("fp", bmz);
        }
        
        public static string fq() {
            return ResourceLookup2.GetString("fq", bmz);
        }
        
        public static string fr() {
            return ResourceLookup2.GetString("fr", bmz);
        }
        
        public static string fs() {
            return ResourceLookup2.GetString("fs", bmz);
        }
        
        public static string ft() {
            return ResourceLookup2.GetString("ft", bmz);
        }
        
        public static string fu() {
            return ResourceLookup2.GetString("fu", bmz);
        }
        
        public static string fv() {
            return ResourceLookup2.GetString("fv", bmz);
        }
        
        public static string fw() {
            return ResourceLookup2.GetString("fw", bmz);
        }
        
        public static string fx() {
            return ResourceLookup2.GetString("fx", bmz);
        }
        
        public static string fy() {
            return ResourceLookup2.GetString("fy", bmz);
        }
        
        public static string fz() {
            return ResourceLookup2.GetString("fz", bmz);
        }
        
        public static string gA() {
            return ResourceLookup2.GetString("gA", bmz);
        }
        
        public static string gG() {
            return ResourceLookup2.GetString("gG", bmz);
        }
        
        public static string gS() {
            return ResourceLookup2.GetString("gS", bmz);
        }
        
        public static string gW() {
            return ResourceLookup2.GetString("gW", bmz);
        }
        
        public static string gX() {
            return ResourceLookup2.GetString("gX", bmz);
        }
        
        public static string gf() {
            return ResourceLookup2.GetString("gf", bmz);
        }
        
        public static string gg() {
            return ResourceLookup2.GetString("gg", bmz);
        }
        
        public static string gp() {
            return ResourceLookup2.GetString("gp", bmz);
        }
        
        public static string gw() {
            return ResourceLookup2.GetString("gw", bmz);
        }
        
        public static string hM() {
            return ResourceLookup2.GetString("hM", bmz);
        }
        
        public static string hN() {
            return ResourceLookup2.GetString("hN", bmz);
        }
        
        public static string hO() {
            return ResourceLookup2.GetString("hO", bmz);
        }
        
        public static string hP() {
            return ResourceLookup2.GetString("hP", bmz);
        }
        
        public static string hT() {
            return ResourceLookup2.GetString("hT", bmz);
        }
        
        public static string hl() {
            return ResourceLookup2.GetString("hl", bmz);
        }
        
        public static string hm() {
            return ResourceLookup2.GetString("hm", bmz);
        }
        
        public static string hn() {
            return ResourceLookup2.GetString("hn", bmz);
        }
        
        public static string ho() {
            return ResourceLookup2.GetString("ho", bmz);
        }
        
        public static string hp() {
            return ResourceLookup2.GetString("hp", bmz);
        }
        
        public static string ht() {
            return ResourceLookup2.GetString("ht", bmz);
        }
        
        public static string iA() {
            return ResourceLookup2.GetString("iA", bmz);
        }
        
        public static string iB() {
            return ResourceLookup2.GetString("iB", bmz);
        }
        
        public static string iC() {
            return ResourceLookup2.GetString("iC", bmz);
        }
        
        public static string iD() {
            return ResourceLookup2.GetString("iD", bmz);
        }
        
        public static string iE() {
            return ResourceLookup2.GetString("iE", bmz);
        }
        
        public static string iF() {
            return ResourceLookup2.GetString("iF", bmz);
        }
        
        public static string iG() {
            return ResourceLookup2.GetString("iG", bmz);
        }
        
        public static string iH() {
            return ResourceLookup2.GetString("iH", bmz);
        }
        
        public static string iI() {
            return ResourceLookup2.GetString("iI", bmz);
        }
        
        public static string iJ() {
            return ResourceLookup2.GetString("iJ", bmz);
        }
        
        public static string iK() {
            return ResourceLookup2.GetString("iK", bmz);
        }
        
        public static string iL() {
            return ResourceLookup2.GetString("iL", bmz);
        }
        
        public static string iM() {
            return ResourceLookup2.GetString("iM", bmz);
        }
        
        public static string iO() {
            return ResourceLookup2.GetString("iO", bmz);
        }
        
        public static string iP() {
            return ResourceLookup2.GetString("iP", bmz);
        }
        
        public static string iQ() {
            return ResourceLookup2.GetString("iQ", bmz);
        }
        
        public static string iR() {
            return ResourceLookup2.GetString("iR", bmz);
        }
        
        public static string iS() {
            return ResourceLookup2.GetString("iS", bmz);
        }
        
        public static string iT() {
            return ResourceLookup2.GetString("iT", bmz);
        }
        
        public static string iU() {
            return ResourceLookup2.GetString("iU", bmz);
        }
        
        public static string ia() {
            return ResourceLookup2.GetString("ia", bmz);
        }
        
        public static string ib() {
            return ResourceLookup2.GetString("ib", bmz);
        }
        
        public static string ic() {
            return ResourceLookup2.GetString("ic", bmz);
        }
        
        public static string id() {
            return ResourceLookup2.GetString("id", bmz);
        }
        
        public static string ie() {
            return ResourceLookup2.GetString("ie", bmz);
        }
        
        public static string @if() {
            return ResourceLookup2.GetString("if", bmz);
        }
        
        public static string ig() {
            return ResourceLookup2.GetString("ig", bmz);
        }
        
        public static string ih() {
            return ResourceLookup2.GetString("ih", bmz);
        }
        
        public static string ii() {
            return ResourceLookup2.GetString("ii", bmz);
        }
        
        public static string ij() {
            return ResourceLookup2.GetString("ij", bmz);
        }
        
        public static string ik() {
            return ResourceLookup2.GetString("ik", bmz);
        }
        
        public static string il() {
            return ResourceLookup2.GetString("il", bmz);
        }
        
        public static string io() {
            return ResourceLookup2.GetString("io", bmz);
        }
        
        public static string iq() {
            return ResourceLookup2.GetString("iq", bmz);
        }
        
        public static string it() {
            return ResourceLookup2.GetString("it", bmz);
        }
        
        public static string iv() {
            return ResourceLookup2.GetString("iv", bmz);
        }
        
        public static string iw() {
            return ResourceLookup2.GetString("iw", bmz);
        }
        
        public static string iz() {
            return ResourceLookup2.GetString("iz", bmz);
        }
        
        public static string jA() {
            return ResourceLookup2.GetString("jA", bmz);
        }
        
        public static string jB() {
            return ResourceLookup2.GetString("jB", bmz);
        }
        
        public static string jC() {
            return ResourceLookup2.GetString("jC", bmz);
        }
        
        public static string jD() {
            return ResourceLookup2.GetString("jD", bmz);
        }
        
        public static string jE() {
            return ResourceLookup2.GetString("jE", bmz);
        }
        
        public static string jF() {
            return ResourceLookup2.GetString("jF", bmz);
        }
        
        public static string jG() {
            return ResourceLookup2.GetString("jG", bmz);
        }
        
        public static string jH() {
            return ResourceLookup2.GetString("jH", bmz);
        }
        
        public static string jI() {
            return ResourceLookup2.GetString("jI", bmz);
        }
        
        public static string jP() {
            return ResourceLookup2.GetString("jP", bmz);
        }
        
        public static string jb() {
            return ResourceLookup2.GetString("jb", bmz);
        }
        
        public static string jc() {
            return ResourceLookup2.GetString("jc", bmz);
        }
        
        public static string jd() {
            return ResourceLookup2.GetString("jd", bmz);
        }
        
        public static string je() {
            return ResourceLookup2.GetString("je", bmz);
        }
        
        public static string jf() {
            return ResourceLookup2.GetString("jf", bmz);
        }
        
        public static string jg() {
            return ResourceLookup2.GetString("jg", bmz);
        }
        
        public static string jh() {
            return ResourceLookup2.GetString("jh", bmz);
        }
        
        public static string ji() {
            return ResourceLookup2.GetString("ji", bmz);
        }
        
        public static string jo() {
            return ResourceLookup2.GetString("jo", bmz);
        }
        
        public static string ju() {
            return ResourceLookup2.GetString("ju", bmz);
        }
        
        public static string kA() {
            return ResourceLookup2.GetString("kA", bmz);
        }
        
        public static string kB() {
            return ResourceLookup2.GetString("kB", bmz);
        }
        
        public static string kC() {
            return ResourceLookup2.GetString("kC", bmz);
        }
        
        public static string kD() {
            return ResourceLookup2.GetString("kD", bmz);
        }
        
        public static string kE() {
            return ResourceLookup2.GetString("kE", bmz);
        }
        
        public static string kF() {
            return ResourceLookup2.GetString("kF", bmz);
        }
        
        public static string kG() {
            return ResourceLookup2.GetString("kG", bmz);
        }
        
        public static string kH() {
            return ResourceLookup2.GetString("kH", bmz);
        }
        
        public static string kI() {
            return ResourceLookup2.GetString("kI", bmz);
        }
        
        public static string kL() {
            return ResourceLookup2.GetString("kL", bmz);
        }
        
        public static string kM() {
            return ResourceLookup2.GetString("kM", bmz);
        }
        
        public static string kN() {
            return ResourceLookup2.GetString("kN", bmz);
        }
        
        public static string kP() {
            return ResourceLookup2.GetString("kP", bmz);
        }
        
        public static string kT() {
            return ResourceLookup2.GetString("kT", bmz);
        }
        
        public static string kZ() {
            return ResourceLookup2.GetString("kZ", bmz);
        }
        
        public static string ka() {
            return ResourceLookup2.GetString("ka", bmz);
        }
        
        public static string kd() {
            return ResourceLookup2.GetString("kd", bmz);
        }
        
        public static string ke() {
            return ResourceLookup2.GetString("ke", bmz);
        }
        
        public static string kf() {
            return ResourceLookup2.GetString("kf", bmz);
        }
        
        public static string kh() {
            return ResourceLookup2.GetString("kh", bmz);
        }
        
        public static string ki() {
            return ResourceLookup2.GetString("ki", bmz);
        }
        
        public static string kk() {
            return ResourceLookup2.GetString("kk", bmz);
        }
        
        public static string km() {
            return ResourceLookup2.GetString("km", bmz);
        }
        
        public static string kn() {
            return ResourceLookup2.GetString("kn", bmz);
        }
        
        public static string ko() {
            return ResourceLookup2.GetString("ko", bmz);
        }
        
        public static string kp() {
            return ResourceLookup2.GetString("kp", bmz);
        }
        
        public static string kr() {
            return ResourceLookup2.GetString("kr", bmz);
        }
        
        public static string kx() {
            return ResourceLookup2.GetString("kx", bmz);
        }
        
        public static string kz() {
            return ResourceLookup2.GetString("kz", bmz);
        }
        
        public static string lB() {
            return ResourceLookup2.GetString("lB", bmz);
        }
        
        public static string lC() {
            return ResourceLookup2.GetString("lC", bmz);
        }
        
        public static string lD() {
            return ResourceLookup2.GetString("lD", bmz);
        }
        
        public static string lE() {
            return ResourceLookup2.GetString("lE", bmz);
        }
        
        public static string lI() {
            return ResourceLookup2.GetString("lI", bmz);
        }
        
        public static string lJ() {
            return ResourceLookup2.GetString("lJ", bmz);
        }
        
        public static string lK() {
            return ResourceLookup2.GetString("lK", bmz);
        }
        
        public static string lL() {
            return ResourceLookup2.GetString("lL", bmz);
        }
        
        public static string lN() {
            return ResourceLookup2.GetString("lN", bmz);
        }
        
        public static string lO() {
            return ResourceLookup2.GetString("lO", bmz);
        }
        
        public static string lR() {
            return ResourceLookup2.GetString("lR", bmz);
        }
        
        public static string lU() {
            return ResourceLookup2.GetString("lU", bmz);
        }
        
        public static string lV() {
            return ResourceLookup2.GetString("lV", bmz);
        }
        
        public static string lW() {
            return ResourceLookup2.GetString("lW", bmz);
        }
        
        public static string lZ() {
            return ResourceLookup2.GetString("lZ", bmz);
        }
        
        public static string la() {
            return ResourceLookup2.GetString("la", bmz);
        }
        
        public static string lb() {
            return ResourceLookup2.GetString("lb", bmz);
        }
        
        public static string lc() {
            return ResourceLookup2.GetString("lc", bmz);
        }
        
        public static string le() {
            return ResourceLookup2.GetString("le", bmz);
        }
        
        public static string lh() {
            return ResourceLookup2.GetString("lh", bmz);
        }
        
        public static string li() {
            return ResourceLookup2.GetString("li", bmz);
        }
        
        public static string lj() {
            return ResourceLookup2.GetString("lj", bmz);
        }
        
        public static string lm() {
            return ResourceLookup2.GetString("lm", bmz);
        }
        
        public static string ln() {
            return ResourceLookup2.GetString("ln", bmz);
        }
        
        public static string lo() {
            return ResourceLookup2.GetString("lo", bmz);
        }
        
        public static string lp() {
            return ResourceLookup2.GetString("lp", bmz);
        }
        
        public static string lq() {
            return ResourceLookup2.GetString("lq", bmz);
        }
        
        public static string lr() {
            return ResourceLookup2.GetString("lr", bmz);
        }
        
        public static string lu() {
            return ResourceLookup2.GetString("lu", bmz);
        }
        
        public static string lv() {
            return ResourceLookup2.GetString("lv", bmz);
        }
        
        public static string lz() {
            return ResourceLookup2.GetString("lz", bmz);
        }
        
        public static string mA() {
            return ResourceLookup2.GetString("mA", bmz);
        }
        
        public static string mC() {
            return ResourceLookup2.GetString("mC", bmz);
        }
        
        public static string mD() {
            return ResourceLookup2.GetString("mD", bmz);
        }
        
        public static string mE() {
            return ResourceLookup2.GetString("mE", bmz);
        }
        
        public static string mF() {
            return ResourceLookup2.GetString("mF", bmz);
        }
        
        public static string mG() {
            return ResourceLookup2.GetString("mG", bmz);
        }
        
        public static string mH() {
            return ResourceLookup2.GetString("mH", bmz);
        }
        
        public static string mI() {
            return ResourceLookup2.GetString("mI", bmz);
        }
        
        public static string mJ() {
            return ResourceLookup2.GetString("mJ", bmz);
        }
        
        public static string mK() {
            return ResourceLookup2.GetString("mK", bmz);
        }
        
        public static string mO() {
            return ResourceLookup2.GetString("mO", bmz);
        }
        
        public static string mP() {
            return ResourceLookup2.GetString("mP", bmz);
        }
        
        public static string mQ() {
            return ResourceLookup2.GetString("mQ", bmz);
        }
        
        public static string mS() {
            return ResourceLookup2.GetString("mS", bmz);
        }
        
        public static string mT() {
            return ResourceLookup2.GetString("mT", bmz);
        }
        
        public static string mV() {
            return ResourceLookup2.GetString("mV", bmz);
        }
        
        public static string mX() {
            return ResourceLookup2.GetString("mX", bmz);
        }
        
        public static string mY() {
            return ResourceLookup2.GetString("mY", bmz);
        }
        
        public static string mZ() {
            return ResourceLookup2.GetString("mZ", bmz);
        }
        
        public static string mc() {
            return ResourceLookup2.GetString("mc", bmz);
        }
        
        public static string md() {
            return ResourceLookup2.GetString("md", bmz);
        }
        
        public static string me() {
            return ResourceLookup2.GetString("me", bmz);
        }
        
        public static string mf() {
            return ResourceLookup2.GetString("mf", bmz);
        }
        
        public static string mg() {
            return ResourceLookup2.GetString("mg", bmz);
        }
        
        public static string mh() {
            return ResourceLookup2.GetString("mh", bmz);
        }
        
        public static string mi() {
            return ResourceLookup2.GetString("mi", bmz);
        }
        
        public static string mj() {
            return ResourceLookup2.GetString("mj", bmz);
        }
        
        public static string mn() {
            return ResourceLookup2.GetString("mn", bmz);
        }
        
        public static string mo() {
            return ResourceLookup2.GetString("mo", bmz);
        }
        
        public static string mp() {
            return ResourceLookup2.GetString("mp", bmz);
        }
        
        public static string mq() {
            return ResourceLookup2.GetString("mq", bmz);
        }
        
        public static string mr() {
            return ResourceLookup2.GetString("mr", bmz);
        }
        
        public static string ms() {
            return ResourceLookup2.GetString("ms", bmz);
        }
        
        public static string mt() {
            return ResourceLookup2.GetString("mt", bmz);
        }
        
        public static string mw() {
            return ResourceLookup2.GetString("mw", bmz);
        }
        
        public static string mx() {
            return ResourceLookup2.GetString("mx", bmz);
        }
        
        public static string my() {
            return ResourceLookup2.GetString("my", bmz);
        }
        
        public static string mz() {
            return ResourceLookup2.GetString("mz", bmz);
        }
        
        public static string nA() {
            return ResourceLookup2.GetString("nA", bmz);
        }
        
        public static string nD() {
            return ResourceLookup2.GetString("nD", bmz);
        }
        
        public static string nE() {
            return ResourceLookup2.GetString("nE", bmz);
        }
        
        public static string nK() {
            return ResourceLookup2.GetString("nK", bmz);
        }
        
        public static string nO() {
            return ResourceLookup2.GetString("nO", bmz);
        }
        
        public static string nR() {
            return ResourceLookup2.GetString("nR", bmz);
        }
        
        public static string nU() {
            return ResourceLookup2.GetString("nU", bmz);
        }
        
        public static string nV() {
            return ResourceLookup2.GetString("nV", bmz);
        }
        
        public static string nX() {
            return ResourceLookup2.GetString("nX", bmz);
        }
        
        public static string nc() {
            return ResourceLookup2.GetString("nc", bmz);
        }
        
        public static string ne() {
            return ResourceLookup2.GetString("ne", bmz);
        }
        
        public static string nf() {
            return ResourceLookup2.GetString("nf", bmz);
        }
        
        public static string nk() {
            return ResourceLookup2.GetString("nk", bmz);
        }
        
        public static string no() {
            return ResourceLookup2.GetString("no", bmz);
        }
        
        public static string nr() {
            return ResourceLookup2.GetString("nr", bmz);
        }
        
        public static string ns() {
            return ResourceLookup2.GetString("ns", bmz);
        }
        
        public static string nu() {
            return ResourceLookup2.GetString("nu", bmz);
        }
        
        public static string nx() {
            return ResourceLookup2.GetString("nx", bmz);
        }
        
        public static string nz() {
            return ResourceLookup2.GetString("nz", bmz);
        }
        
        public static string oD() {
            return ResourceLookup2.GetString("oD", bmz);
        }
        
        public static string oE() {
            return ResourceLookup2.GetString("oE", bmz);
        }
        
        public static string oF() {
            return ResourceLookup2.GetString("oF", bmz);
        }
        
        public static string oH() {
            return ResourceLookup2.GetString("oH", bmz);
        }
        
        public static string oI() {
            return ResourceLookup2.GetString("oI", bmz);
        }
        
        public static string oJ() {
            return ResourceLookup2.GetString("oJ", bmz);
        }
        
        public static string oK() {
            return ResourceLookup2.GetString("oK", bmz);
        }
        
        public static string oL() {
            return ResourceLookup2.GetString("oL", bmz);
        }
        
        public static string oM() {
            return ResourceLookup2.GetString("oM", bmz);
        }
        
        public static string oN() {
            return ResourceLookup2.GetString("oN", bmz);
        }
        
        public static string oO() {
            return ResourceLookup2.GetString("oO", bmz);
        }
        
        public static string oP() {
            return ResourceLookup2.GetString("oP", bmz);
        }
        
        public static string oQ() {
            return ResourceLookup2.GetString("oQ", bmz);
        }
        
        public static string oR() {
            return ResourceLookup2.GetString("oR", bmz);
        }
        
        public static string oS() {
            return ResourceLookup2.GetString("oS", bmz);
        }
        
        public static string oT() {
            return ResourceLookup2.GetString("oT", bmz);
        }
        
        public static string oU() {
            return ResourceLookup2.GetString("oU", bmz);
        }
        
        public static string oV() {
            return ResourceLookup2.GetString("oV", bmz);
        }
        
        public static string oW() {
            return ResourceLookup2.GetString("oW", bmz);
        }
        
        public static string oX() {
            return ResourceLookup2.GetString("oX", bmz);
        }
        
        public static string oY() {
            return ResourceLookup2.GetString("oY", bmz);
        }
        
        public static string oZ() {
            return ResourceLookup2.GetString("oZ", bmz);
        }
        
        public static string oc() {
            return ResourceLookup2.GetString("oc", bmz);
        }
        
        public static string od() {
            return ResourceLookup2.GetString("od", bmz);
        }
        
        public static string oe() {
            return ResourceLookup2.GetString("oe", bmz);
        }
        
        public static string of() {
            return ResourceLookup2.GetString("of", bmz);
        }
        
        public static string og() {
            return ResourceLookup2.GetString("og", bmz);
        }
        
        public static string oh() {
            return ResourceLookup2.GetString("oh", bmz);
        }
        
        public static string oi() {
            return ResourceLookup2.GetString("oi", bmz);
        }
        
        public static string oj() {
            return ResourceLookup2.GetString("oj", bmz);
        }
        
        public static string ok() {
            return ResourceLookup2.GetString("ok", bmz);
        }
        
        public static string ol() {
            return ResourceLookup2.GetString("ol", bmz);
        }
        
        public static string om() {
            return ResourceLookup2.GetString("om", bmz);
        }
        
        public static string on() {
            return ResourceLookup2.GetString("on", bmz);
        }
        
        public static string oo() {
            return ResourceLookup2.GetString("oo", bmz);
        }
        
        public static string op() {
            return ResourceLookup2.GetString("op", bmz);
        }
        
        public static string oq() {
            return ResourceLookup2.GetString("oq", bmz);
        }
        
        public static string or() {
            return ResourceLookup2.GetString("or", bmz);
        }
        
        public static string os() {
            return ResourceLookup2.GetString("os", bmz);
        }
        
        public static string ot() {
            return ResourceLookup2.GetString("ot", bmz);
        }
        
        public static string ou() {
            return ResourceLookup2.GetString("ou", bmz);
        }
        
        public static string ov() {
            return ResourceLookup2.GetString("ov", bmz);
        }
        
        public static string ow() {
            return ResourceLookup2.GetString("ow", bmz);
        }
        
        public static string oy() {
            return ResourceLookup2.GetString("oy", bmz);
        }
        
        public static string oz() {
            return ResourceLookup2.GetString("oz", bmz);
        }
        
        public static string pA() {
            return ResourceLookup2.GetString("pA", bmz);
        }
        
        public static string pB() {
            return ResourceLookup2.GetString("pB", bmz);
        }
        
        public static string pC() {
            return ResourceLookup2.GetString("pC", bmz);
        }
        
        public static string pG() {
            return ResourceLookup2.GetString("pG", bmz);
        }
        
        public static string pH() {
            return ResourceLookup2.GetString("pH", bmz);
        }
        
        public static string pJ() {
            return ResourceLookup2.GetString("pJ", bmz);
        }
        
        public static string pK() {
            return ResourceLookup2.GetString("pK", bmz);
        }
        
        public static string pL() {
            return ResourceLookup2.GetString("pL", bmz);
        }
        
        public static string pM() {
            return ResourceLookup2.GetString("pM", bmz);
        }
        
        public static string pN() {
            return ResourceLookup2.GetString("pN", bmz);
        }
        
        public static string pO() {
            return ResourceLookup2.GetString("pO", bmz);
        }
        
        public static string pP() {
            return ResourceLookup2.GetString("pP", bmz);
        }
        
        public static string pQ() {
            return ResourceLookup2.GetString("pQ", bmz);
        }
        
        public static string pR() {
            return ResourceLookup2.GetString("pR", bmz);
        }
        
        public static string pS() {
            return ResourceLookup2.GetString("pS", bmz);
        }
        
        public static string pT() {
            return ResourceLookup2.GetString("pT", bmz);
        }
        
        public static string pU() {
            return ResourceLookup2.GetString("pU", bmz);
        }
        
        public static string pa() {
            return ResourceLookup2.GetString("pa", bmz);
        }
        
        public static string pb() {
            return ResourceLookup2.GetString("pb", bmz);
        }
        
        public static string pc() {
            return ResourceLookup2.GetString("pc", bmz);
        }
        
        public static string pg() {
            return ResourceLookup2.GetString("pg", bmz);
        }
        
        public static string ph() {
            return ResourceLookup2.GetString("ph", bmz);
        }
        
        public static string pj() {
            return ResourceLookup2.GetString("pj", bmz);
        }
        
        public static string pk() {
            return ResourceLookup2.GetString("pk", bmz);
        }
        
        public static string pl() {
            return ResourceLookup2.GetString("pl", bmz);
        }
        
        public static string pm() {
            return ResourceLookup2.GetString("pm", bmz);
        }
        
        public static string pn() {
            return ResourceLookup2.GetString("pn", bmz);
        }
        
        public static string po() {
            return ResourceLookup2.GetString("po", bmz);
        }
        
        public static string pp() {
            return ResourceLookup2.GetString("pp", bmz);
        }
        
        public static string pq() {
            return ResourceLookup2.GetString("pq", bmz);
        }
        
        public static string pr() {
            return ResourceLookup2.GetString("pr", bmz);
        }
        
        public static string ps() {
            return ResourceLookup2.GetString("ps", bmz);
        }
        
        public static string pt() {
            return ResourceLookup2.GetString("pt", bmz);
        }
        
        public static string pu() {
            return ResourceLookup2.GetString("pu", bmz);
        }
        
        public static string qA() {
            return ResourceLookup2.GetString("qA", bmz);
        }
        
        public static string qB() {
            return ResourceLookup2.GetString("qB", bmz);
        }
        
        public static string qC() {
            return ResourceLookup2.GetString("qC", bmz);
        }
        
        public static string qD() {
            return ResourceLookup2.GetString("qD", bmz);
        }
        
        public static string qE() {
            return ResourceLookup2.GetString("qE", bmz);
        }
        
        public static string qF() {
            return ResourceLookup2.GetString("qF", bmz);
        }
        
        public static string qG() {
            return ResourceLookup2.GetString("qG", bmz);
        }
        
        public static string qH() {
            return ResourceLookup2.GetString("qH", bmz);
        }
        
        public static string qI() {
            return ResourceLookup2.GetString("qI", bmz);
        }
        
        public static string qJ() {
            return ResourceLookup2.GetString("qJ", bmz);
        }
        
        public static string qK() {
            return ResourceLookup2.GetString("qK", bmz);
        }
        
        public static string qL() {
            return ResourceLookup2.GetString("qL", bmz);
        }
        
        public static string qM() {
            return ResourceLookup2.GetString("qM", bmz);
        }
        
        public static string qN() {
            return ResourceLookup2.GetString("qN", bmz);
        }
        
        public static string qO() {
            return ResourceLookup2.GetString("qO", bmz);
        }
        
        public static string qP() {
            return ResourceLookup2.GetString("qP", bmz);
        }
        
        public static string qQ() {
            return ResourceLookup2.GetString("qQ", bmz);
        }
        
        public static string qR() {
            return ResourceLookup2.GetString("qR", bmz);
        }
        
        public static string qS() {
            return ResourceLookup2.GetString("qS", bmz);
        }
        
        public static string qT() {
            return ResourceLookup2.GetString("qT", bmz);
        }
        
        public static string qV() {
            return ResourceLookup2.GetString("qV", bmz);
        }
        
        public static string qa() {
            return ResourceLookup2.GetString("qa", bmz);
        }
        
        public static string qb() {
            return ResourceLookup2.GetString("qb", bmz);
        }
        
        public static string qc() {
            return ResourceLookup2.GetString("qc", bmz);
        }
        
        public static string qd() {
            return ResourceLookup2.GetString("qd", bmz);
        }
        
        public static string qe() {
            return ResourceLookup2.GetString("qe", bmz);
        }
        
        public static string qf() {
            return ResourceLookup2.GetString("qf", bmz);
        }
        
        public static string qg() {
            return ResourceLookup2.GetString("qg", bmz);
        }
        
        public static string qh() {
            return ResourceLookup2.GetString("qh", bmz);
        }
        
        public static string qi() {
            return ResourceLookup2.GetString("qi", bmz);
        }
        
        public static string qj() {
            return ResourceLookup2.GetString("qj", bmz);
        }
        
        public static string qk() {
            return ResourceLookup2.GetString("qk", bmz);
        }
        
        public static string ql() {
            return ResourceLookup2.GetString("ql", bmz);
        }
        
        public static string qm() {
            return ResourceLookup2.GetString("qm", bmz);
        }
        
        public static string qn() {
            return ResourceLookup2.GetString("qn", bmz);
        }
        
        public static string qo() {
            return ResourceLookup2.GetString("qo", bmz);
        }
        
        public static string qp() {
            return ResourceLookup2.GetString("qp", bmz);
        }
        
        public static string qq() {
            return ResourceLookup2.GetString("qq", bmz);
        }
        
        public static string qr() {
            return ResourceLookup2.GetString("qr", bmz);
        }
        
        public static string qs() {
            return ResourceLookup2.GetString("qs", bmz);
        }
        
        public static string qt() {
            return ResourceLookup2.GetString("qt", bmz);
        }
        
        public static string qu() {
            return ResourceLookup2.GetString("qu", bmz);
        }
        
        public static string r() {
            return ResourceLookup2.GetString("r", bmz);
        }
        
        public static string rV() {
            return ResourceLookup2.GetString("rV", bmz);
        }
        
        public static string rY() {
            return ResourceLookup2.GetString("rY", bmz);
        }
        
        public static string rZ() {
            return ResourceLookup2.GetString("rZ", bmz);
        }
        
        public static string rv() {
            return ResourceLookup2.GetString("rv", bmz);
        }
        
        public static string rx() {
            return ResourceLookup2.GetString("rx", bmz);
        }
        
        public static string ry() {
            return ResourceLookup2.GetString("ry", bmz);
        }
        
        public static string rz() {
            return ResourceLookup2.GetString("rz", bmz);
        }
        
        public static string s() {
            return ResourceLookup2.GetString("s", bmz);
        }
        
        public static string sT() {
            return ResourceLookup2.GetString("sT", bmz);
        }
        
        public static string sU() {
            return ResourceLookup2.GetString("sU", bmz);
        }
        
        public static string sV() {
            return ResourceLookup2.GetString("sV", bmz);
        }
        
        public static string sW() {
            return ResourceLookup2.GetString("sW", bmz);
        }
        
        public static string sX() {
            return ResourceLookup2.GetString("sX", bmz);
        }
        
        public static string st() {
            return ResourceLookup2.GetString("st", bmz);
        }
        
        public static string su() {
            return ResourceLookup2.GetString("su", bmz);
        }
        
        public static string sv() {
            return ResourceLookup2.GetString("sv", bmz);
        }
        
        public static string sw() {
            return ResourceLookup2.GetString("sw", bmz);
        }
        
        public static string t() {
            return ResourceLookup2.GetString("t", bmz);
        }
        
        public static string tP() {
            return ResourceLookup2.GetString("tP", bmz);
        }
        
        public static string tQ() {
            return ResourceLookup2.GetString("tQ", bmz);
        }
        
        public static string tS() {
            return ResourceLookup2.GetString("tS", bmz);
        }
        
        public static string tT() {
            return ResourceLookup2.GetString("tT", bmz);
        }
        
        public static string to() {
            return ResourceLookup2.GetString("to", bmz);
        }
        
        public static string tp() {
            return ResourceLookup2.GetString("tp", bmz);
        }
        
        public static string ts() {
            return ResourceLookup2.GetString("ts", bmz);
        }
        
        public static string u() {
            return ResourceLookup2.GetString("u", bmz);
        }
        
        public static string uD() {
            return ResourceLookup2.GetString("uD", bmz);
        }
        
        public static string uJ() {
            return ResourceLookup2.GetString("uJ", bmz);
        }
        
        public static string uK() {
            return ResourceLookup2.GetString("uK", bmz);
        }
        
        public static string uL() {
            return ResourceLookup2.GetString("uL", bmz);
        }
        
        public static string uM() {
            return ResourceLookup2.GetString("uM", bmz);
        }
        
        public static string uN() {
            return ResourceLookup2.GetString("uN", bmz);
        }
        
        public static string uP() {
            return ResourceLookup2.GetString("uP", bmz);
        }
        
        public static string uQ() {
            return ResourceLookup2.GetString("uQ", bmz);
        }
        
        public static string uR() {
            return ResourceLookup2.GetString("uR", bmz);
        }
        
        public static string uS() {
            return ResourceLookup2.GetString("uS", bmz);
        }
        
        public static string uT() {
            return ResourceLookup2.GetString("uT", bmz);
        }
        
        public static string uU() {
            return ResourceLookup2.GetString("uU", bmz);
        }
        
        public static string uV() {
            return ResourceLookup2.GetString("uV", bmz);
        }
        
        public static string uc() {
            return ResourceLookup2.GetString("uc", bmz);
        }
        
        public static string ui() {
            return ResourceLookup2.GetString("ui", bmz);
        }
        
        public static string uj() {
            return ResourceLookup2.GetString("uj", bmz);
        }
        
        public static string uk() {
            return ResourceLookup2.GetString("uk", bmz);
        }
        
        public static string ul() {
            return ResourceLookup2.GetString("ul", bmz);
        }
        
        public static string um() {
            return ResourceLookup2.GetString("um", bmz);
        }
        
        public static string un() {
            return ResourceLookup2.GetString("un", bmz);
        }
        
        public static string up() {
            return ResourceLookup2.GetString("up", bmz);
        }
        
        public static string uq() {
            return ResourceLookup2.GetString("uq", bmz);
        }
        
        public static string ur() {
            return ResourceLookup2.GetString("ur", bmz);
        }
        
        public static string us() {
            return ResourceLookup2.GetString("us", bmz);
        }
        
        public static string ut() {
            return ResourceLookup2.GetString("ut", bmz);
        }
        
        public static string uu() {
            return ResourceLookup2.GetString("uu", bmz);
        }
        
        public static string uv() {
            return ResourceLookup2.GetString("uv", bmz);
        }
        
        public static string v() {
            return ResourceLookup2.GetString("v", bmz);
        }
        
        public static string vB() {
            return ResourceLookup2.GetString("vB", bmz);
        }
        
        public static string vC() {
            return ResourceLookup2.GetString("vC", bmz);
        }
        
        public static string vI() {
            return ResourceLookup2.GetString("vI", bmz);
        }
        
        public static string vJ() {
            return ResourceLookup2.GetString("vJ", bmz);
        }
        
        public static string vb() {
            return ResourceLookup2.GetString("vb", bmz);
        }
        
        public static string vc() {
            return ResourceLookup2.GetString("vc", bmz);
        }
        
        public static string vi() {
            return ResourceLookup2.GetString("vi", bmz);
        }
        
        public static string w() {
            return ResourceLookup2.GetString("w", bmz);
        }
        
        public static string wB() {
            return ResourceLookup2.GetString("wB", bmz);
        }
        
        public static string wG() {
            return ResourceLookup2.GetString("wG", bmz);
        }
        
        public static string wH() {
            return ResourceLookup2.GetString("wH", bmz);
        }
        
        public static string wI() {
            return ResourceLookup2.GetString("wI", bmz);
        }
        
        public static string wK() {
            return ResourceLookup2.GetString("wK", bmz);
        }
        
        public static string wL() {
            return ResourceLookup2.GetString("wL", bmz);
        }
        
        public static string wM() {
            return ResourceLookup2.GetString("wM", bmz);
        }
        
        public static string wN() {
            return ResourceLookup2.GetString("wN", bmz);
        }
        
        public static string wO() {
            return ResourceLookup2.GetString("wO", bmz);
        }
        
        public static string wP() {
            return ResourceLookup2.GetString("wP", bmz);
        }
        
        public static string wQ() {
            return ResourceLookup2.GetString("wQ", bmz);
        }
        
        public static string wR() {
            return ResourceLookup2.GetString("wR", bmz);
        }
        
        public static string wS() {
            return ResourceLookup2.GetString("wS", bmz);
        }
        
        public static string wT() {
            return ResourceLookup2.GetString("wT", bmz);
        }
        
        public static string wU() {
            return ResourceLookup2.GetString("wU", bmz);
        }
        
        public static string wV() {
            return ResourceLookup2.GetString("wV", bmz);
        }
        
        public static string wW() {
            return ResourceLookup2.GetString("wW", bmz);
        }
        
        public static string wX() {
            return ResourceLookup2.GetString("wX", bmz);
        }
        
        public static string wY() {
            return ResourceLookup2.GetString("wY", bmz);
        }
        
        public static string wa() {
            return ResourceLookup2.GetString("wa", bmz);
        }
        
        public static string wf() {
            return ResourceLookup2.GetString("wf", bmz);
        }
        
        public static string wg() {
            return ResourceLookup2.GetString("wg", bmz);
        }
        
        public static string wh() {
            return ResourceLookup2.GetString("wh", bmz);
        }
        
        public static string wk() {
            return ResourceLookup2.GetString("wk", bmz);
        }
        
        public static string wl() {
            return ResourceLookup2.GetString("wl", bmz);
        }
        
        public static string wm() {
            return ResourceLookup2.GetString("wm", bmz);
        }
        
        public static string wn() {
            return ResourceLookup2.GetString("wn", bmz);
        }
        
        public static string wo() {
            return ResourceLookup2.GetString("wo", bmz);
        }
        
        public static string wp() {
            return ResourceLookup2.GetString("wp", bmz);
        }
        
        public static string wq() {
            return ResourceLookup2.GetString("wq", bmz);
        }
        
        public static string wr() {
            return ResourceLookup2.GetString("wr", bmz);
        }
        
        public static string ws() {
            return ResourceLookup2.GetString("ws", bmz);
        }
        
        public static string wt() {
            return ResourceLookup2.GetString("wt", bmz);
        }
        
        public static string wu() {
            return ResourceLookup2.GetString("wu", bmz);
        }
        
        public static string wv() {
            return ResourceLookup2.GetString("wv", bmz);
        }
        
        public static string ww() {
            return ResourceLookup2.GetString("ww", bmz);
        }
        
        public static string wy() {
            return ResourceLookup2.GetString("wy", bmz);
        }
        
        public static string wz() {
            return ResourceLookup2.GetString("wz", bmz);
        }
        
        public static string x() {
            return ResourceLookup2.GetString("x", bmz);
        }
        
        public static string xA() {
            return ResourceLookup2.GetString("xA", bmz);
        }
        
        public static string xF() {
            return ResourceLookup2.GetString("xF", bmz);
        }
        
        public static string xJ() {
            return ResourceLookup2.GetString("xJ", bmz);
        }
        
        public static string xK() {
            return ResourceLookup2.GetString("xK", bmz);
        }
        
        public static string xN() {
            return ResourceLookup2.GetString("xN", bmz);
        }
        
        public static string xO() {
            return ResourceLookup2.GetString("xO", bmz);
        }
        
        public static string xP() {
            return ResourceLookup2.GetString("xP", bmz);
        }
        
        public static string xQ() {
            return ResourceLookup2.GetString("xQ", bmz);
        }
        
        public static string xV() {
            return ResourceLookup2.GetString("xV", bmz);
        }
        
        public static string xW() {
            return ResourceLookup2.GetString("xW", bmz);
        }
        
        public static string xX() {
            return ResourceLookup2.GetString("xX", bmz);
        }
        
        public static string xY() {
            return ResourceLookup2.GetString("xY", bmz);
        }
        
        public static string xZ() {
            return ResourceLookup2.GetString("xZ", bmz);
        }
        
        public static string xa() {
            return ResourceLookup2.GetString("xa", bmz);
        }
        
        public static string xe() {
            return ResourceLookup2.GetString("xe", bmz);
        }
        
        public static string xj() {
            return ResourceLookup2.GetString("xj", bmz);
        }
        
        public static string xk() {
            return ResourceLookup2.GetString("xk", bmz);
        }
        
        public static string xm() {
            return ResourceLookup2.GetString("xm", bmz);
        }
        
        public static string xn() {
            return ResourceLookup2.GetString("xn", bmz);
        }
        
        public static string xo() {
            return ResourceLookup2.GetString("xo", bmz);
        }
        
        public static string xp() {
            return ResourceLookup2.GetString("xp", bmz);
        }
        
        public static string xu() {
            return ResourceLookup2.GetString("xu", bmz);
        }
        
        public static string xv() {
            return ResourceLookup2.GetString("xv", bmz);
        }
        
        public static string xw() {
            return ResourceLookup2.GetString("xw", bmz);
        }
        
        public static string xx() {
            return ResourceLookup2.GetString("xx", bmz);
        }
        
        public static string xy() {
            return ResourceLookup2.GetString("xy", bmz);
        }
        
        public static string y() {
            return ResourceLookup2.GetString("y", bmz);
        }
        
        public static string z() {
            return ResourceLookup2.GetString("z", bmz);
        }
        
        public static string zA() {
            return ResourceLookup2.GetString("zA", bmz);
        }
        
        public static string zB() {
            return ResourceLookup2.GetString("zB", bmz);
        }
        
        public static string zC() {
            return ResourceLookup2.GetString("zC", bmz);
        }
        
        public static string zD() {
            return ResourceLookup2.GetString("zD", bmz);
        }
        
        public static string zE() {
            return ResourceLookup2.GetString("zE", bmz);
        }
        
        public static string zF() {
            return ResourceLookup2.GetString("zF", bmz);
        }
        
        public static string zG() {
            return ResourceLookup2.GetString("zG", bmz);
        }
        
        public static string zH() {
            return ResourceLookup2.GetString("zH", bmz);
        }
        
        public static string zI() {
            return ResourceLookup2.GetString("zI", bmz);
        }
        
        public static string zJ() {
            return ResourceLookup2.GetString("zJ", bmz);
        }
        
        public static string zN() {
            return ResourceLookup2.GetString("zN", bmz);
        }
        
        public static string zO() {
            return ResourceLookup2.GetString("zO", bmz);
        }
        
        public static string zQ() {
            return ResourceLookup2.GetString("zQ", bmz);
        }
        
        public static string za() {
            return ResourceLookup2.GetString("za", bmz);
        }
        
        public static string zb() {
            return ResourceLookup2.GetString("zb", bmz);
        }
        
        public static string zc() {
            return ResourceLookup2.GetString("zc", bmz);
        }
        
        public static string zd() {
            return ResourceLookup2.GetString("zd", bmz);
        }
        
        public static string ze() {
            return ResourceLookup2.GetString("ze", bmz);
        }
        
        public static string zf() {
            return ResourceLookup2.GetString("zf", bmz);
        }
        
        public static string zg() {
            return ResourceLookup2.GetString("zg", bmz);
        }
        
        public static string zh() {
            return ResourceLookup2.GetString("zh", bmz);
        }
        
        public static string zi() {
            return ResourceLookup2.GetString("zi", bmz);
        }
        
        public static string zj() {
            return ResourceLookup2.GetString("zj", bmz);
        }
        
        public static string zn() {
            return ResourceLookup2.GetString("zn", bmz);
        }
        
        public static string AdvancedOptionsCategoryName() {
            return ResourceLookup2.GetString("AdvancedOptionsCategoryName", bmz);
        }
        
        public static string ReservationMethodDescription() {
            return ResourceLookup2.GetString("ReservationMethodDescription", bmz);
        }
        
        public static string ReservationMethodDisplayName() {
            return ResourceLookup2.GetString("ReservationMethodDisplayName", bmz);
        }
        
        public static string RideStepDescription() {
            return ResourceLookup2.GetString("RideStepDescription", bmz);
        }
        
        public static string SelectionConditionDescription() {
            return ResourceLookup2.GetString("SelectionConditionDescription", bmz);
        }
        
        public static string SelectionConditionDisplayName() {
            return ResourceLookup2.GetString("SelectionConditionDisplayName", bmz);
        }
        
        public static string SelectionGoalDescription() {
            return ResourceLookup2.GetString("SelectionGoalDescription", bmz);
        }
        
        public static string SelectionGoalDisplayName() {
            return ResourceLookup2.GetString("SelectionGoalDisplayName", bmz);
        }
        
        public static string SelectionValueExpressionDescription() {
            return ResourceLookup2.GetString("SelectionValueExpressionDescription", bmz);
        }
        
        public static string SelectionValueExpressionDisplayName() {
            return ResourceLookup2.GetString("SelectionValueExpressionDisplayName", bmz);
        }
        
        public static string TransportLogicCategoryName() {
            return ResourceLookup2.GetString("TransportLogicCategoryName", bmz);
        }
        
        public static string TransporterListNameDescription() {
            return ResourceLookup2.GetString("TransporterListNameDescription", bmz);
        }
        
        public static string TransporterListNameDisplayName() {
            return ResourceLookup2.GetString("TransporterListNameDisplayName", bmz);
        }
        
        public static string TransporterNameDescription() {
            return ResourceLookup2.GetString("TransporterNameDescription", bmz);
        }
        
        public static string TransporterNameDisplayName() {
            return ResourceLookup2.GetString("TransporterNameDisplayName", bmz);
        }
        
        public static string TransporterTypeDescription() {
            return ResourceLookup2.GetString("TransporterTypeDescription", bmz);
        }
        
        public static string TransporterTypeDisplayName() {
            return ResourceLookup2.GetString("TransporterTypeDisplayName", bmz);
        }
    }
}
