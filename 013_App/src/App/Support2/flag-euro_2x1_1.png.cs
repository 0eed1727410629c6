/*
 * Looks up display text by key. Each static method passes a fixed string literal, which matches
 * its own name, to ResourceManager.GetString together with the class's resourceCulture value, and
 * returns what comes back. The methods hold no state and cache nothing, so every call repeats the
 * lookup against whatever resourceCulture holds at that moment. No call order is required. Every
 * string is returned exactly as stored: any placeholders are filled by the caller, because none of
 * these methods takes arguments.
 */
namespace App.Support2
{
  using System.Runtime.CompilerServices;

  internal partial class LocalizedStrings
  {
    /// <summary>
    /// SpecialNameAttribute sets the special-name flag in each method's metadata. The method body
    /// never reads it, so the returned text is the same with or without it.
    /// </summary>
    [SpecialName]
    internal static string EnableAutomaticExportForEndOfPlanRun_ShortDescription()
    {
      // The literal has to match a resource entry name character for character. The compiler does
      // not check it, so a typo shows up only at run time, as whatever GetString yields for an
      // unknown name, and not as a build error.
      return ResourceManager.GetString("EnableAutomaticExportForEndOfPlanRun_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Long and short descriptions of one setting are separate keys, so each can be translated or
    /// reworded on its own. A caller that shows both needs two calls.
    /// </summary>
    [SpecialName]
    internal static string EnableAutomaticExportForEndOfRiskAnalysisRun_LongDescription()
    {
      // Nothing is cached. Each call reads resourceCulture again and repeats the lookup, so a
      // change to that value affects the next call without any reset.
      return ResourceManager.GetString("EnableAutomaticExportForEndOfRiskAnalysisRun_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Whatever GetString returns is handed back unchanged. No null check and no fallback text is
    /// applied here, so callers receive the lookup result as it is.
    /// </summary>
    [SpecialName]
    internal static string EnableAutomaticExportForEndOfRiskAnalysisRun_ShortDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportForEndOfRiskAnalysisRun_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The plan-publish pair follows the same pattern as the end-of-run pairs above. Only the
    /// literal differs, so adding another trigger means adding two methods with matching keys.
    /// </summary>
    [SpecialName]
    internal static string EnableAutomaticExportForPlanPublish_LongDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportForPlanPublish_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableAutomaticExportForPlanPublish_ShortDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportForPlanPublish_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Project-saving text for the general automatic export. Compare the nearly identical keys just
    /// below before editing either pair.
    /// </summary>
    [SpecialName]
    internal static string EnableAutomaticExportForProjectSaving_LongDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportForProjectSaving_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableAutomaticExportForProjectSaving_ShortDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportForProjectSaving_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// This key differs from EnableAutomaticExportForProjectSaving_* only by the word Plan after
    /// Export. The two pairs are distinct entries, and a caller bound to one will not see edits
    /// made to the other.
    /// </summary>
    [SpecialName]
    internal static string EnableAutomaticExportPlanForProjectSaving_LongDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportPlanForProjectSaving_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableAutomaticExportPlanForProjectSaving_ShortDescription()
    {
      return ResourceManager.GetString("EnableAutomaticExportPlanForProjectSaving_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Renaming this method with a refactoring tool leaves the literal untouched. The lookup keeps
    /// working because the literal, not the method name, is what reaches GetString.
    /// </summary>
    [SpecialName]
    internal static string EnableExternalBreakpoints_LongDescription()
    {
      return ResourceManager.GetString("EnableExternalBreakpoints_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableExternalBreakpoints_ShortDescription()
    {
      return ResourceManager.GetString("EnableExternalBreakpoints_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Like the pairs above, the short and long texts are fetched by two independent methods.
    /// Removing one does not affect the other.
    /// </summary>
    [SpecialName]
    internal static string EnableGenerateProfileReport_LongDescription()
    {
      return ResourceManager.GetString("EnableGenerateProfileReport_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableGenerateProfileReport_ShortDescription()
    {
      return ResourceManager.GetString("EnableGenerateProfileReport_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Returns text only. Whether the feature it describes is available is not checked here.
    /// </summary>
    [SpecialName]
    internal static string EnableHeadMounted3dDisplay_LongDescription()
    {
      return ResourceManager.GetString("EnableHeadMounted3dDisplay_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableHeadMounted3dDisplay_ShortDescription()
    {
      return ResourceManager.GetString("EnableHeadMounted3dDisplay_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The import-related keys here and below each name their own entry. Their wording is not
    /// shared, even where the feature names overlap.
    /// </summary>
    [SpecialName]
    internal static string EnableImportForExperimentScenarios_LongDescription()
    {
      return ResourceManager.GetString("EnableImportForExperimentScenarios_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableImportForExperimentScenarios_ShortDescription()
    {
      return ResourceManager.GetString("EnableImportForExperimentScenarios_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableImportOnModelLoad_LongDescription()
    {
      return ResourceManager.GetString("EnableImportOnModelLoad_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableImportOnModelLoad_ShortDescription()
    {
      return ResourceManager.GetString("EnableImportOnModelLoad_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The key is passed as a literal. Building it from a variable or changing its case would look
    /// up a different entry name.
    /// </summary>
    [SpecialName]
    internal static string EnableInteractiveLogging_LongDescription()
    {
      return ResourceManager.GetString("EnableInteractiveLogging_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableInteractiveLogging_ShortDescription()
    {
      return ResourceManager.GetString("EnableInteractiveLogging_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableManualImportForOperationalPlanning_LongDescription()
    {
      return ResourceManager.GetString("EnableManualImportForOperationalPlanning_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnableManualImportForOperationalPlanning_ShortDescription()
    {
      return ResourceManager.GetString("EnableManualImportForOperationalPlanning_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Unlike its neighbours, this key has no _ShortDescription or _LongDescription suffix, so it
    /// names a single standalone entry.
    /// </summary>
    [SpecialName]
    internal static string EnableModelingHelperSuspendUndoRedoQuestion()
    {
      return ResourceManager.GetString("EnableModelingHelperSuspendUndoRedoQuestion", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Only the long description of this setting is looked up in these methods. No matching
    /// _ShortDescription accessor sits beside it.
    /// </summary>
    [SpecialName]
    internal static string EnableProcessReordering_LongDescription()
    {
      return ResourceManager.GetString("EnableProcessReordering_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The debugging and network-access pairs that follow are separate entries. Each method touches
    /// only its own key.
    /// </summary>
    [SpecialName]
    internal static string EnablePythonDebugging_LongDescription()
    {
      return ResourceManager.GetString("EnablePythonDebugging_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnablePythonDebugging_ShortDescription()
    {
      return ResourceManager.GetString("EnablePythonDebugging_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnablePythonNetworkAccess_LongDescription()
    {
      return ResourceManager.GetString("EnablePythonNetworkAccess_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EnablePythonNetworkAccess_ShortDescription()
    {
      return ResourceManager.GetString("EnablePythonNetworkAccess_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// As with EnableProcessReordering, only a long description is fetched for this setting.
    /// </summary>
    [SpecialName]
    internal static string EnableRealTimeClock_LongDescription()
    {
      return ResourceManager.GetString("EnableRealTimeClock_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// A prompt string. Reading the user's answer is left to whatever dialog displays it.
    /// </summary>
    [SpecialName]
    internal static string EnterNameForNewFormat()
    {
      return ResourceManager.GetString("EnterNameForNewFormat", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// View titles such as this one are fetched on each call rather than stored. A window that
    /// reads its title once keeps that text even if resourceCulture changes later.
    /// </summary>
    [SpecialName]
    internal static string EntityGanttViewTitle()
    {
      return ResourceManager.GetString("EntityGanttViewTitle", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EntityStatesWindowTitle()
    {
      return ResourceManager.GetString("EntityStatesWindowTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The text comes back as stored. Any object name it mentions must be inserted by the caller,
    /// because this method receives no object.
    /// </summary>
    [SpecialName]
    internal static string EntityStateViewError_ObjectNotFound()
    {
      return ResourceManager.GetString("EntityStateViewError_ObjectNotFound", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The Error_ entries here and below supply message text only. Raising, logging or showing the
    /// error happens in the callers.
    /// </summary>
    [SpecialName]
    internal static string Error_AddOnnxNeuralNetworkModel()
    {
      return ResourceManager.GetString("Error_AddOnnxNeuralNetworkModel", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_CannotFindDashboardDatasources()
    {
      return ResourceManager.GetString("Error_CannotFindDashboardDatasources", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The method does not search for any tool itself. It only returns the message a caller shows
    /// after its own search fails.
    /// </summary>
    [SpecialName]
    internal static string Error_CantFindCmgen()
    {
      return ResourceManager.GetString("Error_CantFindCmgen", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_CantFindGenerateKTX()
    {
      return ResourceManager.GetString("Error_CantFindGenerateKTX", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_CouldNotCreateLinkRoute()
    {
      return ResourceManager.GetString("Error_CouldNotCreateLinkRoute", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_CouldNotFindAddress()
    {
      return ResourceManager.GetString("Error_CouldNotFindAddress", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Pure text lookup. No location service is contacted by this method.
    /// </summary>
    [SpecialName]
    internal static string Error_CouldNotGetComputersCurrentLocation()
    {
      return ResourceManager.GetString("Error_CouldNotGetComputersCurrentLocation", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_CouldNotLoadXSLTransformFile()
    {
      return ResourceManager.GetString("Error_CouldNotLoadXSLTransformFile", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_DashboardFailedToLoad()
    {
      return ResourceManager.GetString("Error_DashboardFailedToLoad", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The duplicate check is not done here. The caller detects duplicate names and then fetches
    /// this text.
    /// </summary>
    [SpecialName]
    internal static string Error_DuplicateScenarioNames()
    {
      return ResourceManager.GetString("Error_DuplicateScenarioNames", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The decision about whether saving on close is allowed is made elsewhere. This returns only
    /// the message for that case.
    /// </summary>
    [SpecialName]
    internal static string Error_FileFromFutureCantSaveOnClose()
    {
      return ResourceManager.GetString("Error_FileFromFutureCantSaveOnClose", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// No range check happens here. Deciding that a row index is out of range is left to the
    /// caller, which then asks for this text.
    /// </summary>
    [SpecialName]
    internal static string Error_GoToTableRow_IndexOutOfRange()
    {
      return ResourceManager.GetString("Error_GoToTableRow_IndexOutOfRange", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_LicensingFailure()
    {
      return ResourceManager.GetString("Error_LicensingFailure", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The event-list and state-list messages have parallel keys, and their bodies differ only in
    /// the literal. When copying one to make another, change both the method name and the string.
    /// </summary>
    [SpecialName]
    internal static string Error_ModifyEventListWhileRunningModels()
    {
      return ResourceManager.GetString("Error_ModifyEventListWhileRunningModels", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Error_ModifyStateListWhileRunningModels()
    {
      return ResourceManager.GetString("Error_ModifyStateListWhileRunningModels", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Paired in theme with Error_AddOnnxNeuralNetworkModel above, but stored as a separate entry
    /// with its own wording.
    /// </summary>
    [SpecialName]
    internal static string Error_UpdateNeuralNetworkModelFromOnnx()
    {
      return ResourceManager.GetString("Error_UpdateNeuralNetworkModelFromOnnx", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// ErrorXxx keys without an underscore sit beside Error_Xxx keys. The literal must be copied
    /// exactly, including whether the underscore is present.
    /// </summary>
    [SpecialName]
    internal static string ErrorConvertNotOverwriteExistingFile()
    {
      return ResourceManager.GetString("ErrorConvertNotOverwriteExistingFile", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ErrorConvertOldFileFailed()
    {
      return ResourceManager.GetString("ErrorConvertOldFileFailed", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ErrorImportingGeometry()
    {
      return ResourceManager.GetString("ErrorImportingGeometry", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Returned unformatted. If the stored text holds a count placeholder, the caller must supply
    /// the count when formatting it.
    /// </summary>
    [SpecialName]
    internal static string ErrorWindowTitle_WithCount()
    {
      return ResourceManager.GetString("ErrorWindowTitle_WithCount", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The title and the description for the events view come from two different keys:
    /// EventsViewTitle and EventView_Description.
    /// </summary>
    [SpecialName]
    internal static string EventsViewTitle()
    {
      return ResourceManager.GetString("EventsViewTitle", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string EventView_Description()
    {
      return ResourceManager.GetString("EventView_Description", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExitApplication_LongDescription()
    {
      return ResourceManager.GetString("ExitApplication_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExitApplicationKeepingLicense_LongDescription()
    {
      return ResourceManager.GetString("ExitApplicationKeepingLicense_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Text only. Whether an experiment can run is decided by the caller.
    /// </summary>
    [SpecialName]
    internal static string ExperimentCouldNotBeRun()
    {
      return ResourceManager.GetString("ExperimentCouldNotBeRun", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Returned raw. If a caller passes it to string.Format, the placeholders in the stored text
    /// must match the arguments that caller supplies, or formatting fails at run time.
    /// </summary>
    [SpecialName]
    internal static string ExperimentDescriptionFormat()
    {
      return ResourceManager.GetString("ExperimentDescriptionFormat", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExperimentDesignViewTitle()
    {
      return ResourceManager.GetString("ExperimentDesignViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The prompt and title for the same dialog are separate entries, so a dialog showing both
    /// fetches each with its own call.
    /// </summary>
    [SpecialName]
    internal static string ExperimentPasteSelectModelPrompt()
    {
      return ResourceManager.GetString("ExperimentPasteSelectModelPrompt", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExperimentPasteSelectModelTitle()
    {
      return ResourceManager.GetString("ExperimentPasteSelectModelTitle", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExperimentResponseViewTitle()
    {
      return ResourceManager.GetString("ExperimentResponseViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// A display name distinct from ExperimentResultsViewTitle below. The two keys can hold
    /// different wording for the same results.
    /// </summary>
    [SpecialName]
    internal static string ExperimentResultsGridViewDisplayName()
    {
      return ResourceManager.GetString("ExperimentResultsGridViewDisplayName", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExperimentResultsViewTitle()
    {
      return ResourceManager.GetString("ExperimentResultsViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// ExperimentsView_Description puts an underscore before Description, while the view title key
    /// has none. Both forms occur here and must be matched exactly.
    /// </summary>
    [SpecialName]
    internal static string ExperimentsView_Description()
    {
      return ResourceManager.GetString("ExperimentsView_Description", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExperimentsViewTitle()
    {
      return ResourceManager.GetString("ExperimentsViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Three keys cover explicit selections: description, view title and watch-node name. Each is
    /// looked up on its own, so changing one leaves the others as they were.
    /// </summary>
    [SpecialName]
    internal static string ExplicitSelection_Description()
    {
      return ResourceManager.GetString("ExplicitSelection_Description", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExplicitSelectionsViewTitle()
    {
      return ResourceManager.GetString("ExplicitSelectionsViewTitle", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExplicitSelectionsWatchNodeName()
    {
      return ResourceManager.GetString("ExplicitSelectionsWatchNodeName", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The long descriptions for export commands follow. Most of these commands have no
    /// short-description key among these methods.
    /// </summary>
    [SpecialName]
    internal static string ExportActiveDashboardReport_LongDescription()
    {
      return ResourceManager.GetString("ExportActiveDashboardReport_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportActiveTableReport_LongDescription()
    {
      return ResourceManager.GetString("ExportActiveTableReport_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The Interactive and Plan variants below are four separate entries. Choosing which to show
    /// depends on the caller's mode, not on anything here.
    /// </summary>
    [SpecialName]
    internal static string ExportAllActiveBoundGridDataForInteractive_LongDescription()
    {
      return ResourceManager.GetString("ExportAllActiveBoundGridDataForInteractive_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportAllActiveBoundGridDataForInteractive_ShortDescription()
    {
      return ResourceManager.GetString("ExportAllActiveBoundGridDataForInteractive_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportAllActiveBoundGridDataForPlan_LongDescription()
    {
      return ResourceManager.GetString("ExportAllActiveBoundGridDataForPlan_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportAllActiveBoundGridDataForPlan_ShortDescription()
    {
      return ResourceManager.GetString("ExportAllActiveBoundGridDataForPlan_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The unqualified "all bound grid data" pair is separate from the Interactive and Plan
    /// variants above.
    /// </summary>
    [SpecialName]
    internal static string ExportAllBoundGridData_LongDescription()
    {
      return ResourceManager.GetString("ExportAllBoundGridData_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportAllBoundGridData_ShortDescription()
    {
      return ResourceManager.GetString("ExportAllBoundGridData_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBindingOptions_LongDescription()
    {
      return ResourceManager.GetString("ExportBindingOptions_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// _Caption is a third suffix alongside the short and long descriptions, which gives this
    /// export three separate entries.
    /// </summary>
    [SpecialName]
    internal static string ExportBoundGridDataLog_Caption()
    {
      return ResourceManager.GetString("ExportBoundGridDataLog_Caption", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBoundGridDataLog_LongDescription()
    {
      return ResourceManager.GetString("ExportBoundGridDataLog_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBoundGridDataLog_ShortDescription()
    {
      return ResourceManager.GetString("ExportBoundGridDataLog_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The table counterpart of the log caption. Its three suffixes mirror ExportBoundGridDataLog_*
    /// entry for entry.
    /// </summary>
    [SpecialName]
    internal static string ExportBoundGridDataTable_Caption()
    {
      return ResourceManager.GetString("ExportBoundGridDataTable_Caption", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBoundGridDataTable_LongDescription()
    {
      return ResourceManager.GetString("ExportBoundGridDataTable_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBoundGridDataTable_ShortDescription()
    {
      return ResourceManager.GetString("ExportBoundGridDataTable_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// These keys put the same words as ExportBoundGridDataLog_* in a different order. The two
    /// families are separate entries, so whichever key a caller uses decides the text shown.
    /// </summary>
    [SpecialName]
    internal static string ExportBoundLogGridData_LongDescription()
    {
      return ResourceManager.GetString("ExportBoundLogGridData_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBoundLogGridData_ShortDescription()
    {
      return ResourceManager.GetString("ExportBoundLogGridData_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// This repeats the reordering for tables: ExportBoundTableGridData_* is distinct from
    /// ExportBoundGridDataTable_*.
    /// </summary>
    [SpecialName]
    internal static string ExportBoundTableGridData_LongDescription()
    {
      return ResourceManager.GetString("ExportBoundTableGridData_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportBoundTableGridData_ShortDescription()
    {
      return ResourceManager.GetString("ExportBoundTableGridData_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The detail and summary exports each have their own long description. Neither one falls back
    /// to the other here.
    /// </summary>
    [SpecialName]
    internal static string ExportExperimentResultsDetail_LongDescription()
    {
      return ResourceManager.GetString("ExportExperimentResultsDetail_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportExperimentResultsSummary_LongDescription()
    {
      return ResourceManager.GetString("ExportExperimentResultsSummary_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportFromTable_LongDescription()
    {
      return ResourceManager.GetString("ExportFromTable_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The data-connector export texts for interactive runs and for plans are separate keys,
    /// parallel to the bound-grid variants.
    /// </summary>
    [SpecialName]
    internal static string ExportInteractiveForDataConnector_LongDescription()
    {
      return ResourceManager.GetString("ExportInteractiveForDataConnector_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportModelProperties_LongDescription()
    {
      return ResourceManager.GetString("ExportModelProperties_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportModelResults_LongDescription()
    {
      return ResourceManager.GetString("ExportModelResults_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportNeuralNetworkModelToOnnx_LongDescription()
    {
      return ResourceManager.GetString("ExportNeuralNetworkModelToOnnx_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportPlanForDataConnector_LongDescription()
    {
      return ResourceManager.GetString("ExportPlanForDataConnector_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportPlanResults_LongDescription()
    {
      return ResourceManager.GetString("ExportPlanResults_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The export script has both a description and a display name. Callers needing a label and a
    /// longer explanation fetch both.
    /// </summary>
    [SpecialName]
    internal static string ExportScript_Description()
    {
      return ResourceManager.GetString("ExportScript_Description", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExportScript_DisplayName()
    {
      return ResourceManager.GetString("ExportScript_DisplayName", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The title, watch-node name and description for expression functions are three keys.
    /// FunctionsWatchNodeName further down is yet another separate entry.
    /// </summary>
    [SpecialName]
    internal static string ExpressionFunctionsViewTitle()
    {
      return ResourceManager.GetString("ExpressionFunctionsViewTitle", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExpressionFunctionsWatchNodeName()
    {
      return ResourceManager.GetString("ExpressionFunctionsWatchNodeName", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExpressionFunctionView_Description()
    {
      return ResourceManager.GetString("ExpressionFunctionView_Description", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Title text for additional external symbols, separate from ExternalViewTitle below.
    /// </summary>
    [SpecialName]
    internal static string ExternalAdditionalSymbolsViewTitle()
    {
      return ResourceManager.GetString("ExternalAdditionalSymbolsViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// A prompt and title pair for naming an external node. The name the user enters is handled by
    /// the caller.
    /// </summary>
    [SpecialName]
    internal static string ExternalNodeNamePrompt()
    {
      return ResourceManager.GetString("ExternalNodeNamePrompt", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExternalNodeNameTitle()
    {
      return ResourceManager.GetString("ExternalNodeNameTitle", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExternalView_Description()
    {
      return ResourceManager.GetString("ExternalView_Description", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExternalViewTitle()
    {
      return ResourceManager.GetString("ExternalViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The extrusion name and description are fetched separately, so a caller can show the short
    /// name without the description.
    /// </summary>
    [SpecialName]
    internal static string ExtrusionDescription()
    {
      return ResourceManager.GetString("ExtrusionDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string ExtrusionName()
    {
      return ResourceManager.GetString("ExtrusionName", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FacilityViewTitle()
    {
      return ResourceManager.GetString("FacilityViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The file-loading failures that follow split into general, unknown-extension and with-reason
    /// texts. The caller chooses among them from what it observed.
    /// </summary>
    [SpecialName]
    internal static string FailedToLoadDocument()
    {
      return ResourceManager.GetString("FailedToLoadDocument", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FailedToLoadFile_UnknownExtension()
    {
      return ResourceManager.GetString("FailedToLoadFile_UnknownExtension", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FailedToOpenProject()
    {
      return ResourceManager.GetString("FailedToOpenProject", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// No platform or memory check happens here. Choosing this text over FailedToOpenProject is up
    /// to the caller.
    /// </summary>
    [SpecialName]
    internal static string FailedToOpenProjectOutOfMemoryOnX86()
    {
      return ResourceManager.GetString("FailedToOpenProjectOutOfMemoryOnX86", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Any reason text must be merged in by the caller. The method has no parameter to carry it.
    /// </summary>
    [SpecialName]
    internal static string FailedToOpenProjectWithReason()
    {
      return ResourceManager.GetString("FailedToOpenProjectWithReason", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FastForward_LongDescription()
    {
      return ResourceManager.GetString("FastForward_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Text only. Detecting an empty file is the caller's job.
    /// </summary>
    [SpecialName]
    internal static string FileContainsNoData()
    {
      return ResourceManager.GetString("FileContainsNoData", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Returned as stored. How it is combined with a file name and extension is up to the caller.
    /// </summary>
    [SpecialName]
    internal static string FileNameExt()
    {
      return ResourceManager.GetString("FileNameExt", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The open and save progress texts are separate entries. A progress display fetches the one
    /// matching its operation.
    /// </summary>
    [SpecialName]
    internal static string FileOpenProgress()
    {
      return ResourceManager.GetString("FileOpenProgress", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The two save-failure messages differ by failing step: opening versus verifying the temporary
    /// file. The caller picks whichever matches the step that failed.
    /// </summary>
    [SpecialName]
    internal static string FileSaveFailed_CantOpenTempFile()
    {
      return ResourceManager.GetString("FileSaveFailed_CantOpenTempFile", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FileSaveFailed_CantVerifyTempFile()
    {
      return ResourceManager.GetString("FileSaveFailed_CantVerifyTempFile", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FileSaveProgress()
    {
      return ResourceManager.GetString("FileSaveProgress", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The financial options pair follows the usual short and long split.
    /// </summary>
    [SpecialName]
    internal static string FinancialOptions_LongDescription()
    {
      return ResourceManager.GetString("FinancialOptions_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FinancialOptions_ShortDescription()
    {
      return ResourceManager.GetString("FinancialOptions_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// FindAddress uses _Prompt and _Title suffixes, while GoToRow below uses _Prompt and
    /// _TitleText. The suffixes are not interchangeable.
    /// </summary>
    [SpecialName]
    internal static string FindAddress_Prompt()
    {
      return ResourceManager.GetString("FindAddress_Prompt", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FindAddress_Title()
    {
      return ResourceManager.GetString("FindAddress_Title", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FineStep_LongDescription()
    {
      return ResourceManager.GetString("FineStep_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Path checking is not done here. This supplies only the message for a missing folder.
    /// </summary>
    [SpecialName]
    internal static string FolderPathNotFound()
    {
      return ResourceManager.GetString("FolderPathNotFound", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string FunctionsWatchNodeName()
    {
      return ResourceManager.GetString("FunctionsWatchNodeName", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Gantt navigation commands come in short and long pairs. Each half is its own entry, so
    /// translators can shorten the short text without touching the long one.
    /// </summary>
    [SpecialName]
    internal static string GanttGoToChooseDate_LongDescription()
    {
      return ResourceManager.GetString("GanttGoToChooseDate_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToChooseDate_ShortDescription()
    {
      return ResourceManager.GetString("GanttGoToChooseDate_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToCurrentHome_LongDescription()
    {
      return ResourceManager.GetString("GanttGoToCurrentHome_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToCurrentHome_ShortDescription()
    {
      return ResourceManager.GetString("GanttGoToCurrentHome_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Default text for the recent-dates list, looked up like the rest. Nothing here depends on how
    /// many recent dates exist.
    /// </summary>
    [SpecialName]
    internal static string GanttGoToMruDatesDefaultText()
    {
      return ResourceManager.GetString("GanttGoToMruDatesDefaultText", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToStartOfThisMonth_LongDescription()
    {
      return ResourceManager.GetString("GanttGoToStartOfThisMonth_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToStartOfThisMonth_ShortDescription()
    {
      return ResourceManager.GetString("GanttGoToStartOfThisMonth_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToStartOfThisWeek_LongDescription()
    {
      return ResourceManager.GetString("GanttGoToStartOfThisWeek_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToStartOfThisWeek_ShortDescription()
    {
      return ResourceManager.GetString("GanttGoToStartOfThisWeek_ShortDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToToday_LongDescription()
    {
      return ResourceManager.GetString("GanttGoToToday_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttGoToToday_ShortDescription()
    {
      return ResourceManager.GetString("GanttGoToToday_ShortDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The home-date dialog's prompt and title pair. The date itself is read by the caller.
    /// </summary>
    [SpecialName]
    internal static string GanttHomeDateDialogPrompt()
    {
      return ResourceManager.GetString("GanttHomeDateDialogPrompt", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttHomeDateDialogTitle()
    {
      return ResourceManager.GetString("GanttHomeDateDialogTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Tooltip text for a row with no state value. The check for a missing value belongs to the
    /// caller.
    /// </summary>
    [SpecialName]
    internal static string GanttTooltip_NoStateValue()
    {
      return ResourceManager.GetString("GanttTooltip_NoStateValue", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Long descriptions for the Gantt row types follow, one key per row type, and no short
    /// descriptions sit beside them.
    /// </summary>
    [SpecialName]
    internal static string GanttViewCapacityRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewCapacityRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewConstraintRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewConstraintRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewExceptionRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewExceptionRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The two column headings are separate entries, so each can be relabelled without affecting
    /// the other.
    /// </summary>
    [SpecialName]
    internal static string GanttViewHeading_Owner()
    {
      return ResourceManager.GetString("GanttViewHeading_Owner", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewHeading_Resource()
    {
      return ResourceManager.GetString("GanttViewHeading_Resource", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewPopulationRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewPopulationRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The description for showing filtered-out items is unrelated to the row-type keys around it,
    /// apart from sharing the GanttView prefix.
    /// </summary>
    [SpecialName]
    internal static string GanttViewShowFilteredOutItems_LongDescription()
    {
      return ResourceManager.GetString("GanttViewShowFilteredOutItems_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewStateRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewStateRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewStateStatisticRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewStateStatisticRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewSummaryRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewSummaryRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewTaskConstraintRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewTaskConstraintRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewTaskResourceUsageRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewTaskResourceUsageRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewTaskRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewTaskRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewTimeIndexedTableRows_LongDescription()
    {
      return ResourceManager.GetString("GanttViewTimeIndexedTableRows_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Not the same key as EntityGanttViewTitle above. Each Gantt view takes its title from its own
    /// entry.
    /// </summary>
    [SpecialName]
    internal static string GanttViewTitle()
    {
      return ResourceManager.GetString("GanttViewTitle", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The main-row and sub-row visibility texts for transporter riders are separate entries that
    /// differ only in their last word.
    /// </summary>
    [SpecialName]
    internal static string GanttViewTransporterRidersVisibilityMainRow_LongDescription()
    {
      return ResourceManager.GetString("GanttViewTransporterRidersVisibilityMainRow_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewTransporterRidersVisibilitySubRow_LongDescription()
    {
      return ResourceManager.GetString("GanttViewTransporterRidersVisibilitySubRow_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The zoom in, zoom out and zoom range descriptions are three separate keys that share no
    /// text.
    /// </summary>
    [SpecialName]
    internal static string GanttViewZoomIn_LongDescription()
    {
      return ResourceManager.GetString("GanttViewZoomIn_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewZoomOut_LongDescription()
    {
      return ResourceManager.GetString("GanttViewZoomOut_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GanttViewZoomRange_LongDescription()
    {
      return ResourceManager.GetString("GanttViewZoomRange_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The gauge scale maximum, scale minimum and tick descriptions are separate entries. Nothing
    /// here relates their wording.
    /// </summary>
    [SpecialName]
    internal static string GaugeScaleMax_LongDescription()
    {
      return ResourceManager.GetString("GaugeScaleMax_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GaugeScaleMin_LongDescription()
    {
      return ResourceManager.GetString("GaugeScaleMin_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GaugeTicks_LongDescription()
    {
      return ResourceManager.GetString("GaugeTicks_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Describes generating training data. No data is produced by this lookup.
    /// </summary>
    [SpecialName]
    internal static string GenerateNeuralNetworkModelTrainingData_LongDescription()
    {
      return ResourceManager.GetString("GenerateNeuralNetworkModelTrainingData_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// A progress message returned unformatted. Any scenario count must be added by the caller.
    /// </summary>
    [SpecialName]
    internal static string GeneratingScenariosProgressText()
    {
      return ResourceManager.GetString("GeneratingScenariosProgressText", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// A general none-selected phrase, fetched on demand like the others, so callers in different
    /// places get the same stored wording.
    /// </summary>
    [SpecialName]
    internal static string GenericNoneSelectedPhrase()
    {
      return ResourceManager.GetString("GenericNoneSelectedPhrase", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The GoTo command descriptions follow, each with its own long-description key and no short
    /// form.
    /// </summary>
    [SpecialName]
    internal static string GoToCurrentStep_LongDescription()
    {
      return ResourceManager.GetString("GoToCurrentStep_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GoToNamedPivotView_LongDescription()
    {
      return ResourceManager.GetString("GoToNamedPivotView_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GoToNamedView_LongDescription()
    {
      return ResourceManager.GetString("GoToNamedView_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GoToNextStep_LongDescription()
    {
      return ResourceManager.GetString("GoToNextStep_LongDescription", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GoToProcessWatch_LongDescription()
    {
      return ResourceManager.GetString("GoToProcessWatch_LongDescription", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Uses the _TitleText suffix rather than _Title. The literal must keep that exact spelling.
    /// </summary>
    [SpecialName]
    internal static string GoToRow_Prompt()
    {
      return ResourceManager.GetString("GoToRow_Prompt", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GoToRow_TitleText()
    {
      return ResourceManager.GetString("GoToRow_TitleText", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Text shown when a step cannot be found. The search itself happens in the caller.
    /// </summary>
    [SpecialName]
    internal static string GoToStep_CouldNotFindStep()
    {
      return ResourceManager.GetString("GoToStep_CouldNotFindStep", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Each grid-data failure has a plain form and a WithReason form. The caller picks one
    /// depending on whether it has reason text to insert.
    /// </summary>
    [SpecialName]
    internal static string GridDataBindFailed()
    {
      return ResourceManager.GetString("GridDataBindFailed", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GridDataBindFailedWithReason()
    {
      return ResourceManager.GetString("GridDataBindFailedWithReason", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The export failure keys come as a plain form, a with-reason form and the warning below. All
    /// three are separate entries.
    /// </summary>
    [SpecialName]
    internal static string GridDataExportFailed()
    {
      return ResourceManager.GetString("GridDataExportFailed", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GridDataExportFailedWithReason()
    {
      return ResourceManager.GetString("GridDataExportFailedWithReason", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// A warning rather than a failure. Whether the export goes on after it is shown is decided by
    /// the caller.
    /// </summary>
    [SpecialName]
    internal static string GridDataExportWarning()
    {
      return ResourceManager.GetString("GridDataExportWarning", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// Import failures mirror the export pair above, with a plain form and a with-reason form.
    /// </summary>
    [SpecialName]
    internal static string GridDataImportFailed()
    {
      return ResourceManager.GetString("GridDataImportFailed", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string GridDataImportFailedWithReason()
    {
      return ResourceManager.GetString("GridDataImportFailedWithReason", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The histogram labels for count, filter, max, mean, min and standard deviation are one key
    /// each. The statistics themselves are computed elsewhere; these methods supply only the
    /// labels.
    /// </summary>
    [SpecialName]
    internal static string Histogram_Count()
    {
      return ResourceManager.GetString("Histogram_Count", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Histogram_Filter()
    {
      return ResourceManager.GetString("Histogram_Filter", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Histogram_Max()
    {
      return ResourceManager.GetString("Histogram_Max", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Histogram_Mean()
    {
      return ResourceManager.GetString("Histogram_Mean", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Histogram_Min()
    {
      return ResourceManager.GetString("Histogram_Min", LocalizedStrings.resourceCulture);
    }

    [SpecialName]
    internal static string Histogram_StdDev()
    {
      return ResourceManager.GetString("Histogram_StdDev", LocalizedStrings.resourceCulture);
    }

    /// <summary>
    /// The histogram title is fetched the same way as its labels. Like every accessor here, it
    /// reads resourceCulture anew on each call.
    /// </summary>
    [SpecialName]
    internal static string Histogram_Title()
    {
      return ResourceManager.GetString("Histogram_Title", LocalizedStrings.resourceCulture);
    }
  }
}
