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
    }
}
