/*
 * Exposes localized text entries as static accessors on the internal LocalizedStrings class. Each
 * accessor makes one call that looks up a fixed resource key through the class's ResourceManager
 * member, using the resourceCulture member. No accessor takes arguments, caches a result, formats
 * text or checks what comes back. Whatever the lookup returns goes straight to the caller, so
 * every call does a fresh lookup that follows the value of resourceCulture at that moment. Every
 * entry is a parameterless method except ModelExportTimeFormat and ModelRunCompletionTimeFormat,
 * which are read-only properties.
 */
namespace App.Support2 {
    
    
    internal partial class LocalizedStrings {
        
        /// <summary>
        /// The key literal and the method name are spelled the same here. Only the literal decides
        /// which resource entry is fetched. Renaming the method leaves the lookup intact, but
        /// editing the literal needs an entry under the new spelling.
        /// </summary>
        internal static string HistogramDataInformation() {
            return ResourceManager.GetString("HistogramDataInformation", resourceCulture);
        }
        
        /// <summary>
        /// The key keeps an underscore before LongDescription that the method name drops, and most
        /// description accessors below follow this pattern. A search of the resources by method
        /// name will miss the entry, so search for the literal
        /// ImportAllActiveBoundGridData_LongDescription instead.
        /// </summary>
        internal static string ImportAllActiveBoundGridDataLongDescription() {
            return ResourceManager.GetString("ImportAllActiveBoundGridData_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// Shares its stem with the previous accessor and differs only in the suffix,
        /// _ShortDescription against _LongDescription. Swapping the two calls compiles and runs
        /// without complaint but shows the other text.
        /// </summary>
        internal static string ImportAllActiveBoundGridDataShortDescription() {
            return ResourceManager.GetString("ImportAllActiveBoundGridData_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// Differs from the ImportAllActiveBoundGridData keys only by the missing word Active. Four
        /// keys share these near-identical stems, so a one-word slip in a literal points at a
        /// neighbouring entry instead of failing.
        /// </summary>
        internal static string ImportAllBoundGridDataLongDescription() {
            return ResourceManager.GetString("ImportAllBoundGridData_LongDescription", resourceCulture);
        }
        
        internal static string ImportAllBoundGridDataShortDescription() {
            return ResourceManager.GetString("ImportAllBoundGridData_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// Ends in _Notification rather than a description suffix, and the method name folds that
        /// into ImportAllForSelectedBindingNotification. The text comes back exactly as stored,
        /// with nothing substituted.
        /// </summary>
        internal static string ImportAllForSelectedBindingNotification() {
            return ResourceManager.GetString("ImportAllForSelectedBinding_Notification", resourceCulture);
        }
        
        /// <summary>
        /// ImportBoundGridData uses the same underscore rule for its long and short keys. Three
        /// long/short pairs, on nearly identical stems, now sit side by side.
        /// </summary>
        internal static string ImportBoundGridDataLongDescription() {
            return ResourceManager.GetString("ImportBoundGridData_LongDescription", resourceCulture);
        }
        
        internal static string ImportBoundGridDataShortDescription() {
            return ResourceManager.GetString("ImportBoundGridData_ShortDescription", resourceCulture);
        }
        
        internal static string ImportDashboardReportLongDescription() {
            return ResourceManager.GetString("ImportDashboardReport_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// ImportDashboardTitle has no underscore, while the key just before it does
        /// (ImportDashboardReport_LongDescription). The stems also differ, Dashboard against
        /// DashboardReport, so the two do not form a matched pair.
        /// </summary>
        internal static string ImportDashboardTitle() {
            return ResourceManager.GetString("ImportDashboardTitle", resourceCulture);
        }
        
        /// <summary>
        /// Among these accessors, only a long-description key uses the ImportForDataConnector stem.
        /// </summary>
        internal static string ImportForDataConnectorLongDescription() {
            return ResourceManager.GetString("ImportForDataConnector_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// ImportingMaterialNotification and ImportingSkyBoxMessage end differently, in
        /// Notification and Message. Each must be requested by its exact accessor, because no
        /// shared base key ties them together.
        /// </summary>
        internal static string ImportingMaterialNotification() {
            return ResourceManager.GetString("ImportingMaterialNotification", resourceCulture);
        }
        
        internal static string ImportingSkyBoxMessage() {
            return ResourceManager.GetString("ImportingSkyBoxMessage", resourceCulture);
        }
        
        /// <summary>
        /// The ImportMode keys come in two stems, Automatic and Manual, each with a long and a
        /// short key, four lookups in all. Pairing Automatic long with Manual short compiles fine
        /// but gives mismatched texts.
        /// </summary>
        internal static string ImportModeAutomaticLongDescription() {
            return ResourceManager.GetString("ImportModeAutomatic_LongDescription", resourceCulture);
        }
        
        internal static string ImportModeAutomaticShortDescription() {
            return ResourceManager.GetString("ImportModeAutomatic_ShortDescription", resourceCulture);
        }
        
        internal static string ImportModeManualLongDescription() {
            return ResourceManager.GetString("ImportModeManual_LongDescription", resourceCulture);
        }
        
        internal static string ImportModeManualShortDescription() {
            return ResourceManager.GetString("ImportModeManual_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// The ImportNewSkyBoxCommandInfo keys put CommandInfo before the underscore.
        /// ImportingSkyBoxMessage also contains SkyBox but is an unrelated entry with no suffix.
        /// </summary>
        internal static string ImportNewSkyBoxCommandInfoLongDescription() {
            return ResourceManager.GetString("ImportNewSkyBoxCommandInfo_LongDescription", resourceCulture);
        }
        
        internal static string ImportNewSkyBoxCommandInfoShortDescription() {
            return ResourceManager.GetString("ImportNewSkyBoxCommandInfo_ShortDescription", resourceCulture);
        }
        
        internal static string ImportOptionsTitle() {
            return ResourceManager.GetString("ImportOptionsTitle", resourceCulture);
        }
        
        /// <summary>
        /// Uses _Description and _DisplayName instead of the Long/Short suffixes. ImportScript is
        /// the stem of both, so these two belong together the way the long and short pairs do
        /// elsewhere.
        /// </summary>
        internal static string ImportScriptDescription() {
            return ResourceManager.GetString("ImportScript_Description", resourceCulture);
        }
        
        internal static string ImportScriptDisplayName() {
            return ResourceManager.GetString("ImportScript_DisplayName", resourceCulture);
        }
        
        /// <summary>
        /// The long description carries an underscore (ImportTableReport_LongDescription) while the
        /// next title key has none (ImportTableReportTitle). Both literals must be copied exactly
        /// when adding a sibling key.
        /// </summary>
        internal static string ImportTableReportLongDescription() {
            return ResourceManager.GetString("ImportTableReport_LongDescription", resourceCulture);
        }
        
        internal static string ImportTableReportTitle() {
            return ResourceManager.GetString("ImportTableReportTitle", resourceCulture);
        }
        
        internal static string ImportToTableLongDescription() {
            return ResourceManager.GetString("ImportToTable_LongDescription", resourceCulture);
        }
        
        internal static string InheritedItemGroupHeading() {
            return ResourceManager.GetString("InheritedItemGroupHeading", resourceCulture);
        }
        
        /// <summary>
        /// Three neighbouring view keys have different shapes: InputAnalysisViewTitle,
        /// InputParametersViewTile with plural Parameters, and InputParameterView_Description with
        /// singular Parameter and an underscore. None of them can be built from another by pattern.
        /// </summary>
        internal static string InputAnalysisViewTitle() {
            return ResourceManager.GetString("InputAnalysisViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// The key literal reads InputParametersViewTile, the same as the method name. A change to
        /// either spelling must also be made in the resource entry, or the lookup will not find it.
        /// </summary>
        internal static string InputParametersViewTile() {
            return ResourceManager.GetString("InputParametersViewTile", resourceCulture);
        }
        
        internal static string InputParameterViewDescription() {
            return ResourceManager.GetString("InputParameterView_Description", resourceCulture);
        }
        
        /// <summary>
        /// Only this long description uses the InputUncertaintyReplicationsPerBootstrap stem among
        /// these accessors. The underscore again comes before LongDescription.
        /// </summary>
        internal static string InputUncertaintyReplicationsPerBootstrapLongDescription() {
            return ResourceManager.GetString("InputUncertaintyReplicationsPerBootstrap_LongDescription", resourceCulture);
        }
        
        internal static string InstanceDashboardViewTitle() {
            return ResourceManager.GetString("InstanceDashboardViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// The underscore here splits the view name from EmptyNotification
        /// (InteractiveGanttView_EmptyNotification). PlanAndRiskGanttViewEmptyNotification further
        /// down has no underscore, so the two Gantt keys have different shapes.
        /// </summary>
        internal static string InteractiveGanttViewEmptyNotification() {
            return ResourceManager.GetString("InteractiveGanttView_EmptyNotification", resourceCulture);
        }
        
        /// <summary>
        /// InteractiveLogsDescription and InteractiveLogsDescription_Enterprise are two separate
        /// entries. Nothing here chooses between them: the caller decides which one to request, and
        /// each accessor returns only its own entry.
        /// </summary>
        internal static string InteractiveLogsDescription() {
            return ResourceManager.GetString("InteractiveLogsDescription", resourceCulture);
        }
        
        internal static string InteractiveLogsDescriptionEnterprise() {
            return ResourceManager.GetString("InteractiveLogsDescription_Enterprise", resourceCulture);
        }
        
        internal static string InteractiveLogsTitle() {
            return ResourceManager.GetString("InteractiveLogsTitle", resourceCulture);
        }
        
        /// <summary>
        /// InteractiveResultsGridViewDisplayName matches MbdsResultsGridViewDisplayName further
        /// down in shape. Neither key uses an underscore.
        /// </summary>
        internal static string InteractiveResultsGridViewDisplayName() {
            return ResourceManager.GetString("InteractiveResultsGridViewDisplayName", resourceCulture);
        }
        
        internal static string InvalidNameError() {
            return ResourceManager.GetString("InvalidNameError", resourceCulture);
        }
        
        /// <summary>
        /// The key has three underscores, InventoryReviewLog_Interactive_EmptyList_Notification,
        /// and the method name removes all of them. The Planning variant that follows differs only
        /// in the middle segment.
        /// </summary>
        internal static string InventoryReviewLogInteractiveEmptyListNotification() {
            return ResourceManager.GetString("InventoryReviewLog_Interactive_EmptyList_Notification", resourceCulture);
        }
        
        internal static string InventoryReviewLogPlanningEmptyListNotification() {
            return ResourceManager.GetString("InventoryReviewLog_Planning_EmptyList_Notification", resourceCulture);
        }
        
        /// <summary>
        /// InventoryReviewLogView_Description has an underscore, while InventoryReviewLogViewTitle
        /// does not. The same split appears for the material usage log and lookup table views.
        /// </summary>
        internal static string InventoryReviewLogViewDescription() {
            return ResourceManager.GetString("InventoryReviewLogView_Description", resourceCulture);
        }
        
        internal static string InventoryReviewLogViewTitle() {
            return ResourceManager.GetString("InventoryReviewLogViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// Here the underscore follows the word Label (Label_CreateLinkRoute). In the
        /// LabelCharacterWidth and LabelText keys right after it, the underscore comes before
        /// LongDescription instead.
        /// </summary>
        internal static string LabelCreateLinkRoute() {
            return ResourceManager.GetString("Label_CreateLinkRoute", resourceCulture);
        }
        
        internal static string LabelCharacterWidthLongDescription() {
            return ResourceManager.GetString("LabelCharacterWidth_LongDescription", resourceCulture);
        }
        
        internal static string LabelTextLongDescription() {
            return ResourceManager.GetString("LabelText_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// LabelTextAttachedPrompt and LabelTextPrompt are separate entries whose keys differ only
        /// in the word Attached. The caller chooses between them.
        /// </summary>
        internal static string LabelTextAttachedPrompt() {
            return ResourceManager.GetString("LabelTextAttachedPrompt", resourceCulture);
        }
        
        internal static string LabelTextPrompt() {
            return ResourceManager.GetString("LabelTextPrompt", resourceCulture);
        }
        
        internal static string LabelTextTitle() {
            return ResourceManager.GetString("LabelTextTitle", resourceCulture);
        }
        
        /// <summary>
        /// LayerName_Prompt_ForSelectedObjects extends LayerName_Prompt by one more segment. The
        /// two keys share a prefix but are fetched independently, and neither accessor falls back
        /// to the other.
        /// </summary>
        internal static string LayerNamePrompt() {
            return ResourceManager.GetString("LayerName_Prompt", resourceCulture);
        }
        
        internal static string LayerNamePromptForSelectedObjects() {
            return ResourceManager.GetString("LayerName_Prompt_ForSelectedObjects", resourceCulture);
        }
        
        internal static string LicensedTitleText() {
            return ResourceManager.GetString("LicensedTitleText", resourceCulture);
        }
        
        /// <summary>
        /// Six accessors share the Licensing_ prefix: license expired, expiring and not started,
        /// maintenance expired and expiring, and roam ending. Each fetches one stored message and
        /// fills in nothing.
        /// </summary>
        internal static string LicensingLicenseExpiredMessage() {
            return ResourceManager.GetString("Licensing_LicenseExpiredMessage", resourceCulture);
        }
        
        internal static string LicensingLicenseExpiringMessage() {
            return ResourceManager.GetString("Licensing_LicenseExpiringMessage", resourceCulture);
        }
        
        internal static string LicensingLicenseNotStartedMessage() {
            return ResourceManager.GetString("Licensing_LicenseNotStartedMessage", resourceCulture);
        }
        
        internal static string LicensingMaintenanceExpiredMessage() {
            return ResourceManager.GetString("Licensing_MaintenanceExpiredMessage", resourceCulture);
        }
        
        internal static string LicensingMaintenanceExpiringMessage() {
            return ResourceManager.GetString("Licensing_MaintenanceExpiringMessage", resourceCulture);
        }
        
        internal static string LicensingRoamEndingMessage() {
            return ResourceManager.GetString("Licensing_RoamEndingMessage", resourceCulture);
        }
        
        /// <summary>
        /// LineStyle_LongDescription and LineWidth_LongDescription differ in one word and are
        /// fetched separately.
        /// </summary>
        internal static string LineStyleLongDescription() {
            return ResourceManager.GetString("LineStyle_LongDescription", resourceCulture);
        }
        
        internal static string LineWidthLongDescription() {
            return ResourceManager.GetString("LineWidth_LongDescription", resourceCulture);
        }
        
        internal static string ListDataViewTitle() {
            return ResourceManager.GetString("ListDataViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// ListFileStores has a long and a short key, with the usual underscore before each suffix.
        /// </summary>
        internal static string ListFileStoresLongDescription() {
            return ResourceManager.GetString("ListFileStores_LongDescription", resourceCulture);
        }
        
        internal static string ListFileStoresShortDescription() {
            return ResourceManager.GetString("ListFileStores_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// This key starts with List (ListLoadGISLinkVertexData_LongDescription). The other
        /// LoadGISLinkVertexData keys, the menu item and prompt title next and the ReduceVertices
        /// pair near the end, start with Load. Each must be spelled out in full.
        /// </summary>
        internal static string ListLoadGISLinkVertexDataLongDescription() {
            return ResourceManager.GetString("ListLoadGISLinkVertexData_LongDescription", resourceCulture);
        }
        
        internal static string ListViewDescription() {
            return ResourceManager.GetString("ListView_Description", resourceCulture);
        }
        
        internal static string LoadGISLinkVertexDataMenuItem() {
            return ResourceManager.GetString("LoadGISLinkVertexDataMenuItem", resourceCulture);
        }
        
        internal static string LoadGISLinkVertexDataPromptTitle() {
            return ResourceManager.GetString("LoadGISLinkVertexDataPromptTitle", resourceCulture);
        }
        
        /// <summary>
        /// LoadingExternalDependenciesWarning, LoadingNewerFileWarning and
        /// LoadingNewerVersionWarning all end in Warning. LoadingNewerVersionWarningHeader adds
        /// Header to the last of these and is a separate entry.
        /// </summary>
        internal static string LoadingExternalDependenciesWarning() {
            return ResourceManager.GetString("LoadingExternalDependenciesWarning", resourceCulture);
        }
        
        internal static string LoadingNewerFileWarning() {
            return ResourceManager.GetString("LoadingNewerFileWarning", resourceCulture);
        }
        
        internal static string LoadingNewerVersionWarning() {
            return ResourceManager.GetString("LoadingNewerVersionWarning", resourceCulture);
        }
        
        internal static string LoadingNewerVersionWarningHeader() {
            return ResourceManager.GetString("LoadingNewerVersionWarningHeader", resourceCulture);
        }
        
        internal static string LoadingSimBitsProgressText() {
            return ResourceManager.GetString("LoadingSimBitsProgressText", resourceCulture);
        }
        
        /// <summary>
        /// LoadingStainedDetailsWarning and LoadWithStainedWarningHeader both contain Stained but
        /// begin differently, Loading against Load. LoadWithWarningsHeader and
        /// LoadWithWarningsMessage then form a header/message pair.
        /// </summary>
        internal static string LoadingStainedDetailsWarning() {
            return ResourceManager.GetString("LoadingStainedDetailsWarning", resourceCulture);
        }
        
        internal static string LoadWithStainedWarningHeader() {
            return ResourceManager.GetString("LoadWithStainedWarningHeader", resourceCulture);
        }
        
        internal static string LoadWithWarningsHeader() {
            return ResourceManager.GetString("LoadWithWarningsHeader", resourceCulture);
        }
        
        internal static string LoadWithWarningsMessage() {
            return ResourceManager.GetString("LoadWithWarningsMessage", resourceCulture);
        }
        
        internal static string LockEditsLongDescription() {
            return ResourceManager.GetString("LockEdits_LongDescription", resourceCulture);
        }
        
        internal static string LogTypeLabel() {
            return ResourceManager.GetString("LogTypeLabel", resourceCulture);
        }
        
        /// <summary>
        /// LookupTableView_Description and LookupTableViewTitle show the same split as the
        /// inventory log view pair: an underscore in the description key and none in the title key.
        /// </summary>
        internal static string LookupTableViewDescription() {
            return ResourceManager.GetString("LookupTableView_Description", resourceCulture);
        }
        
        internal static string LookupTableViewTitle() {
            return ResourceManager.GetString("LookupTableViewTitle", resourceCulture);
        }
        
        internal static string ManageLicensesLongDescription() {
            return ResourceManager.GetString("ManageLicenses_LongDescription", resourceCulture);
        }
        
        internal static string MaterialArrivalViewTitle() {
            return ResourceManager.GetString("MaterialArrivalViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// MaterialUsageLog_Interactive_EmptyList_Notification and its Planning twin mirror the
        /// InventoryReviewLog pair segment for segment, with the same three underscores.
        /// </summary>
        internal static string MaterialUsageLogInteractiveEmptyListNotification() {
            return ResourceManager.GetString("MaterialUsageLog_Interactive_EmptyList_Notification", resourceCulture);
        }
        
        internal static string MaterialUsageLogPlanningEmptyListNotification() {
            return ResourceManager.GetString("MaterialUsageLog_Planning_EmptyList_Notification", resourceCulture);
        }
        
        internal static string MaterialUsageLogViewDescription() {
            return ResourceManager.GetString("MaterialUsageLogView_Description", resourceCulture);
        }
        
        internal static string MaterialUsageLogViewTitle() {
            return ResourceManager.GetString("MaterialUsageLogViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// The Mbds keys begin here and run through MbdsResultsViewTitle. Most come as
        /// Description/Title pairs for entity workflow, interactive entity workflow, logs, resource
        /// plan and results. MbdsInteractiveResourcePlanTitle has no matching description, and the
        /// results area adds two more keys.
        /// </summary>
        internal static string MbdsEntityWorkflowDescription() {
            return ResourceManager.GetString("MbdsEntityWorkflowDescription", resourceCulture);
        }
        
        internal static string MbdsEntityWorkflowTitle() {
            return ResourceManager.GetString("MbdsEntityWorkflowTitle", resourceCulture);
        }
        
        internal static string MbdsInteractiveEntityWorkflowDescription() {
            return ResourceManager.GetString("MbdsInteractiveEntityWorkflowDescription", resourceCulture);
        }
        
        internal static string MbdsInteractiveEntityWorkflowTitle() {
            return ResourceManager.GetString("MbdsInteractiveEntityWorkflowTitle", resourceCulture);
        }
        
        internal static string MbdsInteractiveResourcePlanTitle() {
            return ResourceManager.GetString("MbdsInteractiveResourcePlanTitle", resourceCulture);
        }
        
        internal static string MbdsLogsDescription() {
            return ResourceManager.GetString("MbdsLogsDescription", resourceCulture);
        }
        
        internal static string MbdsLogsTitle() {
            return ResourceManager.GetString("MbdsLogsTitle", resourceCulture);
        }
        
        internal static string MbdsResourcePlanDescription() {
            return ResourceManager.GetString("MbdsResourcePlanDescription", resourceCulture);
        }
        
        internal static string MbdsResourcePlanTitle() {
            return ResourceManager.GetString("MbdsResourcePlanTitle", resourceCulture);
        }
        
        internal static string MbdsResultsDescription() {
            return ResourceManager.GetString("MbdsResultsDescription", resourceCulture);
        }
        
        /// <summary>
        /// MbdsResultsTitle and MbdsResultsViewTitle are separate keys that differ by the word
        /// View. The accessor a caller picks decides which stored text appears.
        /// </summary>
        internal static string MbdsResultsGridViewDisplayName() {
            return ResourceManager.GetString("MbdsResultsGridViewDisplayName", resourceCulture);
        }
        
        internal static string MbdsResultsTitle() {
            return ResourceManager.GetString("MbdsResultsTitle", resourceCulture);
        }
        
        internal static string MbdsResultsViewTitle() {
            return ResourceManager.GetString("MbdsResultsViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// The key ends in Format, but the accessor takes no arguments and formats nothing: it
        /// returns the stored text, and any placeholders are left for the caller to fill.
        /// BindingEditorTitleFormat and ExperimentViewTitleFormat below work the same way.
        /// </summary>
        internal static string ModeDescriptionFormat() {
            return ResourceManager.GetString("ModeDescriptionFormat", resourceCulture);
        }
        
        internal static string ModelHelperOperationCancelledNotification() {
            return ResourceManager.GetString("ModelHelperOperationCancelledNotification", resourceCulture);
        }
        
        /// <summary>
        /// The key extends the previous one with the suffix _NoReasonGiven. The two entries are
        /// fetched separately, and the caller chooses which to request.
        /// </summary>
        internal static string ModelHelperOperationCancelledNotificationNoReasonGiven() {
            return ResourceManager.GetString("ModelHelperOperationCancelledNotification_NoReasonGiven", resourceCulture);
        }
        
        /// <summary>
        /// The ModelLocation keys start with a long/short pair and then split by suffix.
        /// ViaAddress, ViaCurrentLocation and ViaLatitudeLongitude each have a long and a short
        /// key.
        /// </summary>
        internal static string ModelLocationLongDescription() {
            return ResourceManager.GetString("ModelLocation_LongDescription", resourceCulture);
        }
        
        internal static string ModelLocationShortDescription() {
            return ResourceManager.GetString("ModelLocation_ShortDescription", resourceCulture);
        }
        
        /// <summary>
        /// This title key uses the short form ViaLatLon between two underscores,
        /// ModelLocation_ViaLatLon_Title. The description keys below spell out
        /// ViaLatitudeLongitude, so the two families cannot be built from one shared stem.
        /// </summary>
        internal static string ModelLocationViaLatLonTitle() {
            return ResourceManager.GetString("ModelLocation_ViaLatLon_Title", resourceCulture);
        }
        
        internal static string ModelLocationViaAddressLongDescription() {
            return ResourceManager.GetString("ModelLocationViaAddress_LongDescription", resourceCulture);
        }
        
        internal static string ModelLocationViaAddressShortDescription() {
            return ResourceManager.GetString("ModelLocationViaAddress_ShortDescription", resourceCulture);
        }
        
        internal static string ModelLocationViaCurrentLocationLongDescription() {
            return ResourceManager.GetString("ModelLocationViaCurrentLocation_LongDescription", resourceCulture);
        }
        
        internal static string ModelLocationViaCurrentLocationShortDescription() {
            return ResourceManager.GetString("ModelLocationViaCurrentLocation_ShortDescription", resourceCulture);
        }
        
        internal static string ModelLocationViaLatitudeLongitudeLongDescription() {
            return ResourceManager.GetString("ModelLocationViaLatitudeLongitude_LongDescription", resourceCulture);
        }
        
        internal static string ModelLocationViaLatitudeLongitudeShortDescription() {
            return ResourceManager.GetString("ModelLocationViaLatitudeLongitude_ShortDescription", resourceCulture);
        }
        
        internal static string ModelsViewDescription() {
            return ResourceManager.GetString("ModelsView_Description", resourceCulture);
        }
        
        internal static string ModelsViewTitle() {
            return ResourceManager.GetString("ModelsViewTitle", resourceCulture);
        }
        
        internal static string MoveObjectLongDescription() {
            return ResourceManager.GetString("MoveObject_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// The MoveObject_To keys put the underscore right after MoveObject, and
        /// MoveObject_ToAddress_Title adds a second one. MoveObject_ToLatLon reuses the short
        /// LatLon form from the ModelLocation title key.
        /// </summary>
        internal static string MoveObjectToAddress() {
            return ResourceManager.GetString("MoveObject_ToAddress", resourceCulture);
        }
        
        internal static string MoveObjectToAddressTitle() {
            return ResourceManager.GetString("MoveObject_ToAddress_Title", resourceCulture);
        }
        
        internal static string MoveObjectToCurrentLocation() {
            return ResourceManager.GetString("MoveObject_ToCurrentLocation", resourceCulture);
        }
        
        internal static string MoveObjectToLatLon() {
            return ResourceManager.GetString("MoveObject_ToLatLon", resourceCulture);
        }
        
        /// <summary>
        /// MoveProcessDown and MoveProcessUp differ by one word. Swapping them compiles fine but
        /// returns the other description.
        /// </summary>
        internal static string MoveProcessDownLongDescription() {
            return ResourceManager.GetString("MoveProcessDown_LongDescription", resourceCulture);
        }
        
        internal static string MoveProcessUpLongDescription() {
            return ResourceManager.GetString("MoveProcessUp_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// Three MoveSelectedObjectsTo keys differ in one word each, ActiveLayer, NewLayer and
        /// SpecificLayer, and all end in _LongDescription.
        /// </summary>
        internal static string MoveSelectedObjectsToActiveLayerLongDescription() {
            return ResourceManager.GetString("MoveSelectedObjectsToActiveLayer_LongDescription", resourceCulture);
        }
        
        internal static string MoveSelectedObjectsToNewLayerLongDescription() {
            return ResourceManager.GetString("MoveSelectedObjectsToNewLayer_LongDescription", resourceCulture);
        }
        
        internal static string MoveSelectedObjectsToSpecificLayerLongDescription() {
            return ResourceManager.GetString("MoveSelectedObjectsToSpecificLayer_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// Both NamedPivotView keys share the prefix NamedPivotView_HeadingWith and end in Origin
        /// or Private. They are separate entries, and nothing here combines them.
        /// </summary>
        internal static string NamedPivotViewHeadingWithOrigin() {
            return ResourceManager.GetString("NamedPivotView_HeadingWithOrigin", resourceCulture);
        }
        
        internal static string NamedPivotViewHeadingWithPrivate() {
            return ResourceManager.GetString("NamedPivotView_HeadingWithPrivate", resourceCulture);
        }
        
        /// <summary>
        /// NameForNamedViewError, NameMustHaveCharacters and InvalidNameError earlier only fetch
        /// text. None of these accessors inspects or validates a name, whatever its key says.
        /// </summary>
        internal static string NameForNamedViewError() {
            return ResourceManager.GetString("NameForNamedViewError", resourceCulture);
        }
        
        internal static string NameMustHaveCharacters() {
            return ResourceManager.GetString("NameMustHaveCharacters", resourceCulture);
        }
        
        internal static string NavigationTitle() {
            return ResourceManager.GetString("NavigationTitle", resourceCulture);
        }
        
        /// <summary>
        /// NavigationTitle_WithProjectItem extends NavigationTitle with a suffix. The two are
        /// looked up separately, with no fallback from one to the other.
        /// </summary>
        internal static string NavigationTitleWithProjectItem() {
            return ResourceManager.GetString("NavigationTitle_WithProjectItem", resourceCulture);
        }
        
        internal static string NeedLicensedDorvetecToSaveError() {
            return ResourceManager.GetString("NeedLicensedDorvetecToSaveError", resourceCulture);
        }
        
        internal static string NeuralNetworkModelViewDescription() {
            return ResourceManager.GetString("NeuralNetworkModelView_Description", resourceCulture);
        }
        
        internal static string NeuralNetworkModelViewTitle() {
            return ResourceManager.GetString("NeuralNetworkModelViewTitle", resourceCulture);
        }
        
        internal static string NewModelPasswordPrompt() {
            return ResourceManager.GetString("NewModelPasswordPrompt", resourceCulture);
        }
        
        /// <summary>
        /// NewProject_LongDescription and NewProjectFromTemplate_LongDescription share a prefix.
        /// NewProjectTitleBar after them has no underscore.
        /// </summary>
        internal static string NewProjectLongDescription() {
            return ResourceManager.GetString("NewProject_LongDescription", resourceCulture);
        }
        
        internal static string NewProjectFromTemplateLongDescription() {
            return ResourceManager.GetString("NewProjectFromTemplate_LongDescription", resourceCulture);
        }
        
        internal static string NewProjectTitleBar() {
            return ResourceManager.GetString("NewProjectTitleBar", resourceCulture);
        }
        
        /// <summary>
        /// NoAvailableNetworks_MenuPlaceholder and NothingToReference_MenuPlaceholder below share
        /// the _MenuPlaceholder suffix. Other No keys here, such as NoAvailableSchemas and
        /// NoQueuesAvailable, have no underscore.
        /// </summary>
        internal static string NoAvailableNetworksMenuPlaceholder() {
            return ResourceManager.GetString("NoAvailableNetworks_MenuPlaceholder", resourceCulture);
        }
        
        internal static string NoAvailableSchemas() {
            return ResourceManager.GetString("NoAvailableSchemas", resourceCulture);
        }
        
        internal static string NoListStatesAvailable() {
            return ResourceManager.GetString("NoListStatesAvailable", resourceCulture);
        }
        
        /// <summary>
        /// NoModelingHelperAddIn_Description and NoModelingHelperAddIn_Title form a pair that uses
        /// Description and Title instead of the Long/Short suffixes.
        /// </summary>
        internal static string NoModelingHelperAddInDescription() {
            return ResourceManager.GetString("NoModelingHelperAddIn_Description", resourceCulture);
        }
        
        internal static string NoModelingHelperAddInTitle() {
            return ResourceManager.GetString("NoModelingHelperAddIn_Title", resourceCulture);
        }
        
        internal static string NoProjectActiveProjectItem() {
            return ResourceManager.GetString("NoProjectActiveProjectItem", resourceCulture);
        }
        
        internal static string NoQueuesAvailable() {
            return ResourceManager.GetString("NoQueuesAvailable", resourceCulture);
        }
        
        internal static string NoSelectedSymbolLookTitle() {
            return ResourceManager.GetString("NoSelectedSymbolLookTitle", resourceCulture);
        }
        
        internal static string NothingToImportIntoTable() {
            return ResourceManager.GetString("NothingToImportIntoTable", resourceCulture);
        }
        
        internal static string NothingToReferenceMenuPlaceholder() {
            return ResourceManager.GetString("NothingToReference_MenuPlaceholder", resourceCulture);
        }
        
        internal static string NotifyModelMustBeUnprotectedForCopy() {
            return ResourceManager.GetString("NotifyModelMustBeUnprotectedForCopy", resourceCulture);
        }
        
        internal static string NotTracingStatus() {
            return ResourceManager.GetString("NotTracingStatus", resourceCulture);
        }
        
        internal static string NoValueText() {
            return ResourceManager.GetString("NoValueText", resourceCulture);
        }
        
        internal static string ObjectHeightLongDescription() {
            return ResourceManager.GetString("ObjectHeight_LongDescription", resourceCulture);
        }
        
        internal static string ObjectListWindowTitle() {
            return ResourceManager.GetString("ObjectListWindowTitle", resourceCulture);
        }
        
        /// <summary>
        /// ObjectUpdateBaseClass and ObjectUpdateInternalCopy use the singular ObjectUpdate, while
        /// ObjectUpdatesPrompt and ObjectUpdatesTitle use the plural. The s must be kept exactly as
        /// written in each literal.
        /// </summary>
        internal static string ObjectUpdateBaseClass() {
            return ResourceManager.GetString("ObjectUpdateBaseClass", resourceCulture);
        }
        
        internal static string ObjectUpdateInternalCopy() {
            return ResourceManager.GetString("ObjectUpdateInternalCopy", resourceCulture);
        }
        
        internal static string ObjectUpdatesPrompt() {
            return ResourceManager.GetString("ObjectUpdatesPrompt", resourceCulture);
        }
        
        internal static string ObjectUpdatesTitle() {
            return ResourceManager.GetString("ObjectUpdatesTitle", resourceCulture);
        }
        
        internal static string OldFileNotSupportedMessage() {
            return ResourceManager.GetString("OldFileNotSupportedMessage", resourceCulture);
        }
        
        /// <summary>
        /// OpenCodeDirectory_LongDescription and OpenCodeDirectoryInExplorer_LongDescription share
        /// a prefix but are separate entries.
        /// </summary>
        internal static string OpenCodeDirectoryLongDescription() {
            return ResourceManager.GetString("OpenCodeDirectory_LongDescription", resourceCulture);
        }
        
        internal static string OpenCodeDirectoryInExplorerLongDescription() {
            return ResourceManager.GetString("OpenCodeDirectoryInExplorer_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// OpenDashboardView has three keys: the bare stem, _Caption and _LongDescription. The bare
        /// key is its own entry, not a shortcut for either suffixed one.
        /// </summary>
        internal static string OpenDashboardView() {
            return ResourceManager.GetString("OpenDashboardView", resourceCulture);
        }
        
        internal static string OpenDashboardViewCaption() {
            return ResourceManager.GetString("OpenDashboardView_Caption", resourceCulture);
        }
        
        internal static string OpenDashboardViewLongDescription() {
            return ResourceManager.GetString("OpenDashboardView_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// OpenDataScriptFolder, OpenExportScriptDataFolder, OpenImportScriptDataFolder and
        /// OpenScriptDataFolder are four separate long descriptions. The word order differs:
        /// DataScript in the first key, ScriptData in the others.
        /// </summary>
        internal static string OpenDataScriptFolderLongDescription() {
            return ResourceManager.GetString("OpenDataScriptFolder_LongDescription", resourceCulture);
        }
        
        internal static string OpenDataViewCaption() {
            return ResourceManager.GetString("OpenDataView_Caption", resourceCulture);
        }
        
        internal static string OpenDataViewLongDescription() {
            return ResourceManager.GetString("OpenDataView_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// The experiment design and experiment results views each have Caption, LongDescription
        /// and ShortDescription keys, six lookups in all. The data, external, facility, interface
        /// and process views have only Caption and LongDescription.
        /// </summary>
        internal static string OpenExperimentDesignViewCaption() {
            return ResourceManager.GetString("OpenExperimentDesignView_Caption", resourceCulture);
        }
        
        internal static string OpenExperimentDesignViewLongDescription() {
            return ResourceManager.GetString("OpenExperimentDesignView_LongDescription", resourceCulture);
        }
        
        internal static string OpenExperimentDesignViewShortDescription() {
            return ResourceManager.GetString("OpenExperimentDesignView_ShortDescription", resourceCulture);
        }
        
        internal static string OpenExperimentResultsViewCaption() {
            return ResourceManager.GetString("OpenExperimentResultsView_Caption", resourceCulture);
        }
        
        internal static string OpenExperimentResultsViewLongDescription() {
            return ResourceManager.GetString("OpenExperimentResultsView_LongDescription", resourceCulture);
        }
        
        internal static string OpenExperimentResultsViewShortDescription() {
            return ResourceManager.GetString("OpenExperimentResultsView_ShortDescription", resourceCulture);
        }
        
        internal static string OpenExportScriptDataFolderLongDescription() {
            return ResourceManager.GetString("OpenExportScriptDataFolder_LongDescription", resourceCulture);
        }
        
        internal static string OpenExternalViewCaption() {
            return ResourceManager.GetString("OpenExternalView_Caption", resourceCulture);
        }
        
        internal static string OpenExternalViewLongDescription() {
            return ResourceManager.GetString("OpenExternalView_LongDescription", resourceCulture);
        }
        
        internal static string OpenFacilityViewCaption() {
            return ResourceManager.GetString("OpenFacilityView_Caption", resourceCulture);
        }
        
        internal static string OpenFacilityViewLongDescription() {
            return ResourceManager.GetString("OpenFacilityView_LongDescription", resourceCulture);
        }
        
        internal static string OpenImportScriptDataFolderLongDescription() {
            return ResourceManager.GetString("OpenImportScriptDataFolder_LongDescription", resourceCulture);
        }
        
        internal static string OpenInterfaceViewCaption() {
            return ResourceManager.GetString("OpenInterfaceView_Caption", resourceCulture);
        }
        
        internal static string OpenInterfaceViewLongDescription() {
            return ResourceManager.GetString("OpenInterfaceView_LongDescription", resourceCulture);
        }
        
        internal static string OpenLibraryLongDescription() {
            return ResourceManager.GetString("OpenLibrary_LongDescription", resourceCulture);
        }
        
        internal static string OpenProcessViewCaption() {
            return ResourceManager.GetString("OpenProcessView_Caption", resourceCulture);
        }
        
        internal static string OpenProcessViewLongDescription() {
            return ResourceManager.GetString("OpenProcessView_LongDescription", resourceCulture);
        }
        
        internal static string OpenProjectLongDescription() {
            return ResourceManager.GetString("OpenProject_LongDescription", resourceCulture);
        }
        
        internal static string OpenProjectInfoTitle() {
            return ResourceManager.GetString("OpenProjectInfoTitle", resourceCulture);
        }
        
        /// <summary>
        /// The OpenReportDesignerFor keys come as four long/short pairs: ConstraintLog,
        /// ResourceStateLog, ResourceUsageLog and Results. Each pair is identical up to the
        /// underscore.
        /// </summary>
        internal static string OpenReportDesignerForConstraintLogLongDescription() {
            return ResourceManager.GetString("OpenReportDesignerForConstraintLog_LongDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForConstraintLogShortDescription() {
            return ResourceManager.GetString("OpenReportDesignerForConstraintLog_ShortDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForResourceStateLogLongDescription() {
            return ResourceManager.GetString("OpenReportDesignerForResourceStateLog_LongDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForResourceStateLogShortDescription() {
            return ResourceManager.GetString("OpenReportDesignerForResourceStateLog_ShortDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForResourceUsageLogLongDescription() {
            return ResourceManager.GetString("OpenReportDesignerForResourceUsageLog_LongDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForResourceUsageLogShortDescription() {
            return ResourceManager.GetString("OpenReportDesignerForResourceUsageLog_ShortDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForResultsLongDescription() {
            return ResourceManager.GetString("OpenReportDesignerForResults_LongDescription", resourceCulture);
        }
        
        internal static string OpenReportDesignerForResultsShortDescription() {
            return ResourceManager.GetString("OpenReportDesignerForResults_ShortDescription", resourceCulture);
        }
        
        internal static string OpenResultsViewLongDescription() {
            return ResourceManager.GetString("OpenResultsView_LongDescription", resourceCulture);
        }
        
        internal static string OpenScriptDataFolderLongDescription() {
            return ResourceManager.GetString("OpenScriptDataFolder_LongDescription", resourceCulture);
        }
        
        internal static string OpenWebSiteToDownloadExternalSymbolLongDescription() {
            return ResourceManager.GetString("OpenWebSiteToDownloadExternalSymbol_LongDescription", resourceCulture);
        }
        
        /// <summary>
        /// OperationalDataTableView_Description and OperationalDataViewTitle use different stems,
        /// DataTableView against DataView. The facility keys just after use OperationalFacilityView
        /// for both.
        /// </summary>
        internal static string OperationalDataTableViewDescription() {
            return ResourceManager.GetString("OperationalDataTableView_Description", resourceCulture);
        }
        
        internal static string OperationalDataViewTitle() {
            return ResourceManager.GetString("OperationalDataViewTitle", resourceCulture);
        }
        
        internal static string OperationalFacilityViewDescription() {
            return ResourceManager.GetString("OperationalFacilityView_Description", resourceCulture);
        }
        
        internal static string OperationalFacilityViewTitle() {
            return ResourceManager.GetString("OperationalFacilityViewTitle", resourceCulture);
        }
        
        internal static string OperationalPlanningsReportViewTitle() {
            return ResourceManager.GetString("OperationalPlanningsReportViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// From here the keys leave the alphabetical order of the run above and start again at
        /// BindingEditorTitleFormat. Position in the class does not affect lookup, because each
        /// accessor resolves only through its own literal.
        /// </summary>
        internal static string BindingEditorTitleFormat() {
            return ResourceManager.GetString("BindingEditorTitleFormat", resourceCulture);
        }
        
        internal static string DeleteConfigurationQuestion() {
            return ResourceManager.GetString("DeleteConfigurationQuestion", resourceCulture);
        }
        
        /// <summary>
        /// EmptyInteractiveList and EmptyPlanningList are separate from InteractiveResultsListEmpty
        /// and PlanningResultsListEmpty, which use the same words in another order.
        /// </summary>
        internal static string EmptyInteractiveList() {
            return ResourceManager.GetString("EmptyInteractiveList", resourceCulture);
        }
        
        internal static string EmptyPlanningList() {
            return ResourceManager.GetString("EmptyPlanningList", resourceCulture);
        }
        
        internal static string ExperimentReportViewTitle() {
            return ResourceManager.GetString("ExperimentReportViewTitle", resourceCulture);
        }
        
        internal static string ExperimentViewTitleFormat() {
            return ResourceManager.GetString("ExperimentViewTitleFormat", resourceCulture);
        }
        
        /// <summary>
        /// ExportingBindingProgress and ImportingBindingProgress further down differ only in their
        /// first word. ExportingLogStatus ends in Status rather than Progress.
        /// </summary>
        internal static string ExportingBindingProgress() {
            return ResourceManager.GetString("ExportingBindingProgress", resourceCulture);
        }
        
        internal static string ExportingLogStatus() {
            return ResourceManager.GetString("ExportingLogStatus", resourceCulture);
        }
        
        /// <summary>
        /// FailedToOpenProjectUnexpected and FailedToOpenProjectUnhandled differ only in the last
        /// word. Each accessor returns only its own entry.
        /// </summary>
        internal static string FailedToOpenProjectUnexpected() {
            return ResourceManager.GetString("FailedToOpenProjectUnexpected", resourceCulture);
        }
        
        internal static string FailedToOpenProjectUnhandled() {
            return ResourceManager.GetString("FailedToOpenProjectUnhandled", resourceCulture);
        }
        
        internal static string ImportingBindingProgress() {
            return ResourceManager.GetString("ImportingBindingProgress", resourceCulture);
        }
        
        internal static string InputSensitivityViewTitle() {
            return ResourceManager.GetString("InputSensitivityViewTitle", resourceCulture);
        }
        
        internal static string InteractiveResultsListEmpty() {
            return ResourceManager.GetString("InteractiveResultsListEmpty", resourceCulture);
        }
        
        /// <summary>
        /// JZ and Jz further down are two distinct methods, because C# names are case-sensitive,
        /// and each passes its own key spelling to the lookup unchanged. The same holds for other
        /// short names that differ only in case, such as Jx and jx, or Jy and jy.
        /// </summary>
        internal static string JZ() {
            return ResourceManager.GetString("JZ", resourceCulture);
        }
        
        internal static string Jx() {
            return ResourceManager.GetString("Jx", resourceCulture);
        }
        
        internal static string Jy() {
            return ResourceManager.GetString("Jy", resourceCulture);
        }
        
        internal static string Jz() {
            return ResourceManager.GetString("Jz", resourceCulture);
        }
        
        /// <summary>
        /// Each short accessor in this run passes a key identical to its method name, so the
        /// literal and the name must change together. KQ, Kq and the lowercase kQ and kq later are
        /// four separate methods with four separate literals.
        /// </summary>
        internal static string KA() {
            return ResourceManager.GetString("KA", resourceCulture);
        }
        
        internal static string KB() {
            return ResourceManager.GetString("KB", resourceCulture);
        }
        
        internal static string KD() {
            return ResourceManager.GetString("KD", resourceCulture);
        }
        
        internal static string KE() {
            return ResourceManager.GetString("KE", resourceCulture);
        }
        
        internal static string KF() {
            return ResourceManager.GetString("KF", resourceCulture);
        }
        
        internal static string KM() {
            return ResourceManager.GetString("KM", resourceCulture);
        }
        
        internal static string KP() {
            return ResourceManager.GetString("KP", resourceCulture);
        }
        
        internal static string KQ() {
            return ResourceManager.GetString("KQ", resourceCulture);
        }
        
        internal static string KR() {
            return ResourceManager.GetString("KR", resourceCulture);
        }
        
        internal static string KS() {
            return ResourceManager.GetString("KS", resourceCulture);
        }
        
        internal static string KX() {
            return ResourceManager.GetString("KX", resourceCulture);
        }
        
        internal static string Kc() {
            return ResourceManager.GetString("Kc", resourceCulture);
        }
        
        internal static string Kd() {
            return ResourceManager.GetString("Kd", resourceCulture);
        }
        
        internal static string Ke() {
            return ResourceManager.GetString("Ke", resourceCulture);
        }
        
        internal static string Ko() {
            return ResourceManager.GetString("Ko", resourceCulture);
        }
        
        internal static string Kp() {
            return ResourceManager.GetString("Kp", resourceCulture);
        }
        
        internal static string Kq() {
            return ResourceManager.GetString("Kq", resourceCulture);
        }
        
        internal static string Kr() {
            return ResourceManager.GetString("Kr", resourceCulture);
        }
        
        internal static string Kx() {
            return ResourceManager.GetString("Kx", resourceCulture);
        }
        
        /// <summary>
        /// The L run follows the same rule. LB through LO in capitals, and Lj through Lo with a
        /// lowercase second letter, are all distinct methods, each tied only to its own literal.
        /// </summary>
        internal static string LB() {
            return ResourceManager.GetString("LB", resourceCulture);
        }
        
        internal static string LC() {
            return ResourceManager.GetString("LC", resourceCulture);
        }
        
        internal static string LI() {
            return ResourceManager.GetString("LI", resourceCulture);
        }
        
        internal static string LK() {
            return ResourceManager.GetString("LK", resourceCulture);
        }
        
        internal static string LL() {
            return ResourceManager.GetString("LL", resourceCulture);
        }
        
        internal static string LM() {
            return ResourceManager.GetString("LM", resourceCulture);
        }
        
        internal static string LN() {
            return ResourceManager.GetString("LN", resourceCulture);
        }
        
        internal static string LO() {
            return ResourceManager.GetString("LO", resourceCulture);
        }
        
        internal static string Lj() {
            return ResourceManager.GetString("Lj", resourceCulture);
        }
        
        internal static string Lk() {
            return ResourceManager.GetString("Lk", resourceCulture);
        }
        
        internal static string Ll() {
            return ResourceManager.GetString("Ll", resourceCulture);
        }
        
        internal static string Lm() {
            return ResourceManager.GetString("Lm", resourceCulture);
        }
        
        internal static string Ln() {
            return ResourceManager.GetString("Ln", resourceCulture);
        }
        
        internal static string Lo() {
            return ResourceManager.GetString("Lo", resourceCulture);
        }
        
        /// <summary>
        /// The LoadGISLinkVertexDataReduceVertices keys share the LoadGISLinkVertexData prefix but
        /// have no underscore before Description or Name.
        /// </summary>
        internal static string LoadGISLinkVertexDataReduceVerticesDescription() {
            return ResourceManager.GetString("LoadGISLinkVertexDataReduceVerticesDescription", resourceCulture);
        }
        
        internal static string LoadGISLinkVertexDataReduceVerticesName() {
            return ResourceManager.GetString("LoadGISLinkVertexDataReduceVerticesName", resourceCulture);
        }
        
        /// <summary>
        /// Unlike every other accessor in this class, this is a read-only property, so callers
        /// write LocalizedStrings.ModelExportTimeFormat without parentheses. The getter still looks
        /// up afresh on each read. Turning it into a method, or another accessor into a property,
        /// means changing every call site.
        /// </summary>
        internal static string ModelExportTimeFormat {
            get {
                return ResourceManager.GetString("ModelExportTimeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// The second property, and it behaves like ModelExportTimeFormat: it fetches on each read
        /// and returns the text unformatted, even though the key ends in Format.
        /// </summary>
        internal static string ModelRunCompletionTimeFormat {
            get {
                return ResourceManager.GetString("ModelRunCompletionTimeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// PathDecoratorsViewDescription has no underscore, unlike ListView_Description and
        /// ModelsView_Description earlier. The key must be copied as written, not inferred from
        /// that pattern.
        /// </summary>
        internal static string PathDecoratorsViewDescription() {
            return ResourceManager.GetString("PathDecoratorsViewDescription", resourceCulture);
        }
        
        /// <summary>
        /// Three PeriodicStatisticLog view titles differ only in the word Output, State or Tally.
        /// </summary>
        internal static string PeriodicOutputStatisticLogViewTitle() {
            return ResourceManager.GetString("PeriodicOutputStatisticLogViewTitle", resourceCulture);
        }
        
        internal static string PeriodicStateStatisticLogViewTitle() {
            return ResourceManager.GetString("PeriodicStateStatisticLogViewTitle", resourceCulture);
        }
        
        internal static string PeriodicTallyStatisticLogViewTitle() {
            return ResourceManager.GetString("PeriodicTallyStatisticLogViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// PlanAndRiskGanttViewEmptyNotification has no underscore, while
        /// InteractiveGanttView_EmptyNotification earlier has one.
        /// </summary>
        internal static string PlanAndRiskGanttViewEmptyNotification() {
            return ResourceManager.GetString("PlanAndRiskGanttViewEmptyNotification", resourceCulture);
        }
        
        internal static string PlanningResultsListEmpty() {
            return ResourceManager.GetString("PlanningResultsListEmpty", resourceCulture);
        }
        
        internal static string ProcessListViewTitle() {
            return ResourceManager.GetString("ProcessListViewTitle", resourceCulture);
        }
        
        internal static string RateTableViewTitle() {
            return ResourceManager.GetString("RateTableViewTitle", resourceCulture);
        }
        
        /// <summary>
        /// RenameBinding has prompt, title and validation-error keys. RenameConfiguration after it
        /// has only prompt and title.
        /// </summary>
        internal static string RenameBindingPrompt() {
            return ResourceManager.GetString("RenameBindingPrompt", resourceCulture);
        }
        
        internal static string RenameBindingTitle() {
            return ResourceManager.GetString("RenameBindingTitle", resourceCulture);
        }

        internal static string RenameBindingValidationError() {
            return ResourceManager.GetString("RenameBindingValidationError", resourceCulture);
        }
        
        internal static string RenameConfigurationPrompt() {
            return ResourceManager.GetString("RenameConfigurationPrompt", resourceCulture);
        }
        
        internal static string RenameConfigurationTitle() {
            return ResourceManager.GetString("RenameConfigurationTitle", resourceCulture);
        }
        
        /// <summary>
        /// Replication has three outcome keys: canceled, completed and error. Run has only canceled
        /// and completed. These keys spell Canceled with one l, while the ModelHelper keys spell
        /// Cancelled with two, and each literal keeps its own spelling.
        /// </summary>
        internal static string ReplicationCanceledMessage() {
            return ResourceManager.GetString("ReplicationCanceledMessage", resourceCulture);
        }
        
        internal static string ReplicationCompletedMessage() {
            return ResourceManager.GetString("ReplicationCompletedMessage", resourceCulture);
        }
        
        internal static string ReplicationErrorMessage() {
            return ResourceManager.GetString("ReplicationErrorMessage", resourceCulture);
        }
        
        /// <summary>
        /// Four Resource log view titles, Info, Usage, State and Capacity, each fetched by its own
        /// key.
        /// </summary>
        internal static string ResourceInfoLogViewTitle() {
            return ResourceManager.GetString("ResourceInfoLogViewTitle", resourceCulture);
        }
        
        internal static string ResourceUsageLogViewTitle() {
            return ResourceManager.GetString("ResourceUsageLogViewTitle", resourceCulture);
        }
        
        internal static string ResourceStateLogViewTitle() {
            return ResourceManager.GetString("ResourceStateLogViewTitle", resourceCulture);
        }
        
        internal static string ResourceCapacityLogViewTitle() {
            return ResourceManager.GetString("ResourceCapacityLogViewTitle", resourceCulture);
        }
        
        internal static string RunCanceledMessage() {
            return ResourceManager.GetString("RunCanceledMessage", resourceCulture);
        }
        
        internal static string RunCompletedMessage() {
            return ResourceManager.GetString("RunCompletedMessage", resourceCulture);
        }
        
        /// <summary>
        /// These two notifications use the same words as the InventoryReviewLog and
        /// MaterialUsageLog notifications but have no underscores, so the families cannot share one
        /// key pattern.
        /// </summary>
        internal static string RuntimeLogInteractiveStateEmptyListNotification() {
            return ResourceManager.GetString("RuntimeLogInteractiveStateEmptyListNotification", resourceCulture);
        }
        
        internal static string RuntimeLogPlanningStateEmptyListNotification() {
            return ResourceManager.GetString("RuntimeLogPlanningStateEmptyListNotification", resourceCulture);
        }
        
        internal static string ScriptsUpdatedMessage() {
            return ResourceManager.GetString("ScriptsUpdatedMessage", resourceCulture);
        }
        
        /// <summary>
        /// The key writes LongDescription without an underscore, unlike most description keys.
        /// </summary>
        internal static string SelectNeuralNetworkModelsForGenerateTrainingDataLongDescription() {
            return ResourceManager.GetString("SelectNeuralNetworkModelsForGenerateTrainingDataLongDescription", resourceCulture);
        }
        
        /// <summary>
        /// UnlockModelPromptText and UnlockModelPromptTitle form a text/title pair, separate from
        /// NewModelPasswordPrompt earlier.
        /// </summary>
        internal static string UnlockModelPromptText() {
            return ResourceManager.GetString("UnlockModelPromptText", resourceCulture);
        }
        
        internal static string UnlockModelPromptTitle() {
            return ResourceManager.GetString("UnlockModelPromptTitle", resourceCulture);
        }
        
        /// <summary>
        /// The short keys with a lowercase first letter start here. jx and jy match Jx and Jy
        /// earlier except for the case of the first letter, and kb, kQ and kq sit beside KB, KQ and
        /// Kq. Each method passes its exact literal, so calling the wrong case fetches whatever
        /// entry that spelling names.
        /// </summary>
        internal static string jA() {
            return ResourceManager.GetString("jA", resourceCulture);
        }
        
        internal static string jB() {
            return ResourceManager.GetString("jB", resourceCulture);
        }
        
        internal static string jC() {
            return ResourceManager.GetString("jC", resourceCulture);
        }
        
        internal static string jD() {
            return ResourceManager.GetString("jD", resourceCulture);
        }
        
        internal static string jM() {
            return ResourceManager.GetString("jM", resourceCulture);
        }
        
        internal static string jN() {
            return ResourceManager.GetString("jN", resourceCulture);
        }
        
        internal static string jP() {
            return ResourceManager.GetString("jP", resourceCulture);
        }
        
        internal static string jQ() {
            return ResourceManager.GetString("jQ", resourceCulture);
        }
        
        internal static string jR() {
            return ResourceManager.GetString("jR", resourceCulture);
        }
        
        internal static string jU() {
            return ResourceManager.GetString("jU", resourceCulture);
        }
        
        internal static string jW() {
            return ResourceManager.GetString("jW", resourceCulture);
        }
        
        internal static string jY() {
            return ResourceManager.GetString("jY", resourceCulture);
        }
        
        internal static string jc() {
            return ResourceManager.GetString("jc", resourceCulture);
        }
        
        internal static string jk() {
            return ResourceManager.GetString("jk", resourceCulture);
        }
        
        internal static string jl() {
            return ResourceManager.GetString("jl", resourceCulture);
        }
        
        internal static string jr() {
            return ResourceManager.GetString("jr", resourceCulture);
        }
        
        internal static string jt() {
            return ResourceManager.GetString("jt", resourceCulture);
        }
        
        internal static string jx() {
            return ResourceManager.GetString("jx", resourceCulture);
        }
        
        internal static string jy() {
            return ResourceManager.GetString("jy", resourceCulture);
        }
        
        internal static string kC() {
            return ResourceManager.GetString("kC", resourceCulture);
        }
        
        internal static string kI() {
            return ResourceManager.GetString("kI", resourceCulture);
        }
        
        internal static string kL() {
            return ResourceManager.GetString("kL", resourceCulture);
        }
        
        internal static string kQ() {
            return ResourceManager.GetString("kQ", resourceCulture);
        }
        
        internal static string kU() {
            return ResourceManager.GetString("kU", resourceCulture);
        }
        
        internal static string kZ() {
            return ResourceManager.GetString("kZ", resourceCulture);
        }
        
        internal static string kb() {
            return ResourceManager.GetString("kb", resourceCulture);
        }
        
        internal static string kl() {
            return ResourceManager.GetString("kl", resourceCulture);
        }
        
        /// <summary>
        /// kq shares its letters with KQ, Kq and kQ. Only the exact literal here ties it to its
        /// entry.
        /// </summary>
        internal static string kq() {
            return ResourceManager.GetString("kq", resourceCulture);
        }
    }
}
