namespace Annotations
{
    /// <summary>
    /// The texts of the log entries that describe a result (resource owners, states, tasks,
    /// transporter riders, constraints), read from this class's resources.
    /// </summary>
    internal static class InfoResources
    {
        private static global::System.Resources.ResourceManager resourceManager;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get { return resourceManager ??= new global::System.Resources.ResourceManager("Annotations.InfoResources", typeof(InfoResources).Assembly); }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Constraints_ConstraintTitle_Template => ResourceManager.GetString("Constraints_ConstraintTitle_Template", Culture);

        internal static string Constraints_Constraints_Template => ResourceManager.GetString("Constraints_Constraints_Template", Culture);

        internal static string Constraints_Constraints_Until_End_Of_Simulation_Template => ResourceManager.GetString("Constraints_Constraints_Until_End_Of_Simulation_Template", Culture);

        internal static string ReplicationInfo_AdditionalColumns_Template => ResourceManager.GetString("ReplicationInfo_AdditionalColumns_Template", Culture);

        internal static string ResourceIdleOrWorkingInfo_Resource_Title => ResourceManager.GetString("ResourceIdleOrWorkingInfo_Resource_Title", Culture);

        internal static string ResourceIdleOrWorkingInfo_State_Not_Set_Template => ResourceManager.GetString("ResourceIdleOrWorkingInfo_State_Not_Set_Template", Culture);

        internal static string ResourceIdleOrWorkingInfo_State_Not_Set_Until_End_Of_Simulation_Template => ResourceManager.GetString("ResourceIdleOrWorkingInfo_State_Not_Set_Until_End_Of_Simulation_Template", Culture);

        internal static string ResourceOwnerInfo_Capacity_Template => ResourceManager.GetString("ResourceOwnerInfo_Capacity_Template", Culture);

        internal static string ResourceOwnerInfo_Capacity_Title => ResourceManager.GetString("ResourceOwnerInfo_Capacity_Title", Culture);

        internal static string ResourceOwnerInfo_Owner_Template => ResourceManager.GetString("ResourceOwnerInfo_Owner_Template", Culture);

        internal static string ResourceOwnerInfo_State_Template => ResourceManager.GetString("ResourceOwnerInfo_State_Template", Culture);

        internal static string ResourceOwnerInfo_State_Until_End_Of_Simulation_Template => ResourceManager.GetString("ResourceOwnerInfo_State_Until_End_Of_Simulation_Template", Culture);

        internal static string ResourceOwnerInfo_UseInfo_Template => ResourceManager.GetString("ResourceOwnerInfo_UseInfo_Template", Culture);

        internal static string ResourceUser_State_In_UserState_Template => ResourceManager.GetString("ResourceUser_State_In_UserState_Template", Culture);

        internal static string ResourceUser_State_In_UserState_Until_End_Of_Simulation_Template => ResourceManager.GetString("ResourceUser_State_In_UserState_Until_End_Of_Simulation_Template", Culture);

        internal static string Result_AnimateValueObserver_NoRate_Template => ResourceManager.GetString("Result_AnimateValueObserver_NoRate_Template", Culture);

        internal static string Result_AnimateValueObserver_NoRate_Until_End_Of_Simulation_Template => ResourceManager.GetString("Result_AnimateValueObserver_NoRate_Until_End_Of_Simulation_Template", Culture);

        internal static string Result_AnimateValueObserver_Rate_Template => ResourceManager.GetString("Result_AnimateValueObserver_Rate_Template", Culture);

        internal static string Result_AnimateValueObserver_Rate_Until_End_Of_Simulation_Template => ResourceManager.GetString("Result_AnimateValueObserver_Rate_Until_End_Of_Simulation_Template", Culture);

        internal static string Result_ResourceCapacities_ResourceState_Template => ResourceManager.GetString("Result_ResourceCapacities_ResourceState_Template", Culture);

        internal static string Result_ResourceCapacities_ResourceState_Until_End_Of_Simulation_Template => ResourceManager.GetString("Result_ResourceCapacities_ResourceState_Until_End_Of_Simulation_Template", Culture);

        internal static string Result_ResourceCapacities_Resource_Title => ResourceManager.GetString("Result_ResourceCapacities_Resource_Title", Culture);

        internal static string TaskInfo_TaskId_Template => ResourceManager.GetString("TaskInfo_TaskId_Template", Culture);

        internal static string TaskInfo_TaskState_Template => ResourceManager.GetString("TaskInfo_TaskState_Template", Culture);

        internal static string TaskInfo_TaskStates_Title => ResourceManager.GetString("TaskInfo_TaskStates_Title", Culture);

        internal static string TaskSequenceCompleted_TaskSequenceTitle_Template => ResourceManager.GetString("TaskSequenceCompleted_TaskSequenceTitle_Template", Culture);

        internal static string TaskSequenceCompleted_TaskSequence_Template => ResourceManager.GetString("TaskSequenceCompleted_TaskSequence_Template", Culture);

        internal static string TaskSequenceCompleted_TaskSequence_Until_End_Of_Simulation_Template => ResourceManager.GetString("TaskSequenceCompleted_TaskSequence_Until_End_Of_Simulation_Template", Culture);

        internal static string TaskState_TaskId_Template => ResourceManager.GetString("TaskState_TaskId_Template", Culture);

        internal static string TaskState_TaskId_Until_End_Of_Simulation_Template => ResourceManager.GetString("TaskState_TaskId_Until_End_Of_Simulation_Template", Culture);

        internal static string TransporterUsageInfo_RiderTitle_Template => ResourceManager.GetString("TransporterUsageInfo_RiderTitle_Template", Culture);

        internal static string TransporterUsageInfo_UseRiders_LastStaticTime_Template => ResourceManager.GetString("TransporterUsageInfo_UseRiders_LastStaticTime_Template", Culture);

        internal static string TransporterUsageInfo_UseRiders_StaticTime_Template => ResourceManager.GetString("TransporterUsageInfo_UseRiders_StaticTime_Template", Culture);

        internal static string TransporterUsageInfo_UseRiders_Template => ResourceManager.GetString("TransporterUsageInfo_UseRiders_Template", Culture);

        internal static string TransporterUsageInfo_UseRiders_TravelTime_Template => ResourceManager.GetString("TransporterUsageInfo_UseRiders_TravelTime_Template", Culture);

        internal static string TransporterUsageInfo_UseRiders_Until_End_Of_Simulation_Template => ResourceManager.GetString("TransporterUsageInfo_UseRiders_Until_End_Of_Simulation_Template", Culture);
    }
}
