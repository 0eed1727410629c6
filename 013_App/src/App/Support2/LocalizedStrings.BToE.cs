/*
 * Exposes localized strings and one bitmap as static methods, each fetching a single named entry
 * from the class's ResourceManager with the class's resourceCulture. Nothing is cached here, so
 * every call goes back to the ResourceManager, and a change of resourceCulture or of the current
 * UI culture shows up on the next call. A method's result is exactly the entry stored under its
 * key literal, so the literal, not the method name, ties a caller to the resource data. A key that
 * no resource set on the culture fallback chain holds comes back as null rather than raising an
 * error.
 */
namespace App.Support2 {
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class LocalizedStrings {

        /// <summary>
        /// SpecialNameAttribute sets the specialname flag on this method in metadata. The lookup
        /// below does not depend on it, and every accessor in this class section carries the same
        /// attribute, so a new accessor added beside them would normally copy it to stay uniform.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BootstrapFixedProcessorLongDescription() {
            // Key literals keep underscores that the method names drop, so this method reads
            // "BootstrapFixedProcessor_LongDescription". Renaming the method leaves the lookup
            // intact. Editing this literal so it no longer matches a resource entry makes
            // GetString return null instead of the text.
            return ResourceManager.GetString("BootstrapFixedProcessor_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BootstrapFixedProcessorShortDescription() {
            // Short and long descriptions are stored as separate entries, and this accessor reads
            // only the _ShortDescription key. Each text can therefore be translated or changed on
            // its own, and a missing short entry is not filled in from the long one.
            return ResourceManager.GetString("BootstrapFixedProcessor_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BreakpointSetFacilityLongDescription() {
            // Here the key has two underscores: "BreakpointSet_Facility_LongDescription" backs
            // BreakpointSetFacilityLongDescription. A key cannot be rebuilt from a method name by
            // inserting a single underscore before the suffix, so check each literal when editing.
            return ResourceManager.GetString("BreakpointSet_Facility_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BreakpointSetProcessLongDescription() {
            // This accessor shares the BreakpointSet_ prefix with the facility variant above, and
            // only the middle segment differs. A slip in that segment would fetch the sibling's
            // text if such an entry exists, or null if none does, without any error here.
            return ResourceManager.GetString("BreakpointSet_Process_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BrowseTitle() {
            // When no resource set on the fallback chain holds the key, GetString returns null. A
            // caller that puts this title straight into a control or a string operation has to
            // allow for that null.
            return ResourceManager.GetString("BrowseTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BrowseTitleWithProjectItem() {
            // BrowseTitle, BrowseTitle_WithProjectItem and
            // BrowseTitle_WithProjectItemAndSelectedObject are three independent entries, not one
            // template with optional parts. Choosing among them, and supplying whatever the chosen
            // text needs, is left to the caller.
            return ResourceManager.GetString("BrowseTitle_WithProjectItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BrowseTitleWithProjectItemAndSelectedObject() {
            // The key grows by one segment per extra piece of context, and each variant is a full
            // entry. A translation for one variant does not carry over to the others.
            return ResourceManager.GetString("BrowseTitle_WithProjectItemAndSelectedObject", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BugReportEmailContent() {
            // The stored text comes back exactly as held in the resource. Nothing here formats,
            // trims or escapes it, so any placeholders, line breaks or markup in the entry reach
            // the caller unchanged.
            return ResourceManager.GetString("BugReportEmailContent", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CameraSequencesPrompt() {
            // CameraSequencesPrompt and CameraSequencesTitle are separate lookups. Two calls made
            // on either side of a culture change can come back in different languages, because
            // neither call remembers the other.
            return ResourceManager.GetString("CameraSequencesPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CameraSequencesTitle() {
            // Title keys such as this one have no underscore, so key and method name are the same
            // text.
            return ResourceManager.GetString("CameraSequencesTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CameraWatchTypeFollowBehind() {
            // Nothing here maps a value to one of the four CameraWatchType_ keys. Each key has its
            // own fixed accessor, and picking the right one for a given watch type happens
            // wherever these methods are called.
            return ResourceManager.GetString("CameraWatchType_FollowBehind", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CameraWatchTypeGoInFront() {
            // The suffix after CameraWatchType_ is copied into the method name without the
            // underscore, as with FollowBehind above, KeepCenter and Watch below.
            return ResourceManager.GetString("CameraWatchType_GoInFront", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CameraWatchTypeKeepCenter() {
            return ResourceManager.GetString("CameraWatchType_KeepCenter", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CameraWatchTypeWatch() {
            // Watch is the shortest of the four CameraWatchType_ keys. It is still a distinct
            // entry and does not act as a default for the others.
            return ResourceManager.GetString("CameraWatchType_Watch", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CancelExperimentLongDescription() {
            // When resourceCulture is null, the ResourceManager uses the current UI culture of the
            // calling thread. The same text may then differ between threads with different UI
            // cultures.
            return ResourceManager.GetString("CancelExperiment_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CancelRun() {
            // Here the key equals the method name and has no suffix. The same holds for
            // ContinueRun further down, so these two look the same as the title accessors, with no
            // Description segment.
            return ResourceManager.GetString("CancelRun", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CantApplyPathDecorator() {
            // Messages starting with Cant are plain strings like the rest. This accessor neither
            // throws nor logs on its own. It only returns the stored text for the caller to show
            // or use.
            return ResourceManager.GetString("CantApplyPathDecorator", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CantCloseProjectBecauseModelOrExperimentRunning() {
            return ResourceManager.GetString("CantCloseProjectBecauseModelOrExperimentRunning", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CantImportGeometry() {
            // CantImportGeometry is read under its own key and is not combined with the 32bit or
            // linked variants that follow.
            return ResourceManager.GetString("CantImportGeometry", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CantImportGeometry32bit() {
            // The digits and lowercase "bit" are part of the key as written, so
            // "CantImportGeometry32bit" must match the entry name character for character.
            return ResourceManager.GetString("CantImportGeometry32bit", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CantImportLinkedGeometry() {
            // CantImportLinkedGeometry is a separate entry. A caller that hits a missing entry
            // here gets null, not the general CantImportGeometry text.
            return ResourceManager.GetString("CantImportLinkedGeometry", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CantPlaceSymbol() {
            // Like the other Cant messages, the result is text only. Any decision about whether
            // placing a symbol failed is made outside this method.
            return ResourceManager.GetString("CantPlaceSymbol", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeBackgroundColorLongDescription() {
            // The _LongDescription suffix follows the same pattern as the other command
            // descriptions. The key "ChangeBackgroundColor_LongDescription" maps to a name without
            // the underscore.
            return ResourceManager.GetString("ChangeBackgroundColor_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeDescriptionTitle() {
            // ChangeDescriptionTitle is looked up under a key identical to its method name.
            return ResourceManager.GetString("ChangeDescriptionTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeDescriptionPrompt() {
            // The literal's spelling, not the method's, decides which entry is read. Here the key
            // text "ChangeDescrptionPrompt" differs from both the method name and the title key
            // above. Whoever edits either side must keep the literal identical to the resource
            // entry's name, or the lookup yields null.
            return ResourceManager.GetString("ChangeDescrptionPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeMapLongDescription() {
            return ResourceManager.GetString("ChangeMap_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeoverMatrixViewDescription() {
            // The description key uses an underscore ("ChangeoverMatrixView_Description"), while
            // the title key below does not ("ChangeoverMatrixViewTitle"). The pair follows two
            // patterns, so renaming the view's resources means checking both literals separately.
            return ResourceManager.GetString("ChangeoverMatrixView_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeoverMatrixViewTitle() {
            // This is the title half of the pair above, read under a key with no underscore.
            return ResourceManager.GetString("ChangeoverMatrixViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeSkyBoxLongDescription() {
            return ResourceManager.GetString("ChangeSkyBox_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChangeTableToRepeatGroupLongDescription() {
            // The key and method differ only by the underscore before LongDescription. Changing
            // the wording of the text needs no code change here.
            return ResourceManager.GetString("ChangeTableToRepeatGroup_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CheckForObjectUpdatesLongDescription() {
            // Each call fetches this description anew, so its value tracks culture changes between
            // calls.
            return ResourceManager.GetString("CheckForObjectUpdates_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChooseCopyModelFromLibraryLongDescription() {
            // This key is a prefix of the one in the next accessor, but ResourceManager matches
            // whole names. Neither entry stands in for the other when missing.
            return ResourceManager.GetString("ChooseCopyModelFromLibrary_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChooseCopyModelFromLibraryForModificationLongDescription() {
            // ChooseCopyModelFromLibraryForModification_LongDescription is the longer sibling of
            // the key above. It is looked up independently and returns null on its own if absent.
            return ResourceManager.GetString("ChooseCopyModelFromLibraryForModification_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ChooseSubclassModelFromLibraryLongDescription() {
            // ChooseSubclassModelFromLibrary_LongDescription follows the same shape as the two
            // copy variants. Only the Subclass segment distinguishes its key.
            return ResourceManager.GetString("ChooseSubclassModelFromLibrary_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClassicBindingDescriptorGroup() {
            // ClassicBindingDescriptor_Group and ClassicBindingDescriptor_Type are separate labels
            // under a shared prefix. Their suffixes are Group and Type rather than a Description
            // form.
            return ResourceManager.GetString("ClassicBindingDescriptor_Group", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClassicBindingDescriptorType() {
            // Like every accessor here, the result is a string looked up by name. No type or group
            // object is built from it.
            return ResourceManager.GetString("ClassicBindingDescriptor_Type", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearAllTablesLongDescription() {
            // The ClearAllTables entries come as a Long/Short pair, and this accessor returns the
            // long one.
            return ResourceManager.GetString("ClearAllTables_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearAllTablesShortDescription() {
            // This is the short half of the ClearAllTables pair. A caller wanting both texts makes
            // two calls, each doing its own lookup.
            return ResourceManager.GetString("ClearAllTables_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearAllTablesInActiveBindingLongDescription() {
            // The InActiveBinding segment sits before the suffix, so the key reads
            // "ClearAllTablesInActiveBinding_LongDescription", not
            // "ClearAllTables_InActiveBinding_...".
            return ResourceManager.GetString("ClearAllTablesInActiveBinding_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearAllTablesInActiveBindingShortDescription() {
            // This is the short text for the InActiveBinding variant. It is unrelated in storage
            // to the plain ClearAllTables short text.
            return ResourceManager.GetString("ClearAllTablesInActiveBinding_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearAllTablesInCategoryLongDescription() {
            // The InCategory variant is built the same way as the InActiveBinding one, with the
            // qualifier fused into the part before the underscore.
            return ResourceManager.GetString("ClearAllTablesInCategory_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearAllTablesInCategoryShortDescription() {
            // This is the short text for the InCategory variant, under its own key.
            return ResourceManager.GetString("ClearAllTablesInCategory_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearCurrentTableLongDescription() {
            // ClearCurrentTable is the fourth clear operation with its own Long/Short pair of
            // entries.
            return ResourceManager.GetString("ClearCurrentTable_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearCurrentTableShortDescription() {
            // This is the short description for ClearCurrentTable. Its key differs from the long
            // one only in the suffix.
            return ResourceManager.GetString("ClearCurrentTable_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearExperimentationAddInLongDescription() {
            // The key names ClearExperimentationAddIn with a LongDescription suffix. Only the long
            // text is read by the accessors in this class section.
            return ResourceManager.GetString("ClearExperimentationAddIn_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearInteractiveResultsLongDescription() {
            // ClearInteractiveResults has both long and short entries, read by this method and the
            // next.
            return ResourceManager.GetString("ClearInteractiveResults_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearInteractiveResultsShortDescription() {
            // This is the short entry for ClearInteractiveResults. Each text is independent, so a
            // missing short entry yields null here even if the long one exists.
            return ResourceManager.GetString("ClearInteractiveResults_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearMaterialLongDescription() {
            // ClearMaterial_LongDescription is read like the other command descriptions.
            return ResourceManager.GetString("ClearMaterial_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ClearNeuralNetworkModelTrainingDataLongDescription() {
            // This long key still resolves in one lookup. Its length makes typos easy to miss, and
            // a mistyped literal returns null rather than failing at build time.
            return ResourceManager.GetString("ClearNeuralNetworkModelTrainingData_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CloseProjectLongDescription() {
            // CloseProject_LongDescription is one of the plain Long-only descriptions.
            return ResourceManager.GetString("CloseProject_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CoarseStepLongDescription() {
            // CoarseStep_LongDescription has only a long form among the accessors here.
            return ResourceManager.GetString("CoarseStep_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ConstraintLogViewDescription() {
            // ConstraintLogView uses the same split as ChangeoverMatrixView: an underscore before
            // Description and none before Title.
            return ResourceManager.GetString("ConstraintLogView_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ConstraintLogViewTitle() {
            // This is the title key for ConstraintLogView, written without an underscore.
            return ResourceManager.GetString("ConstraintLogViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ContinueRun() {
            // The key is exactly "ContinueRun", matching the CancelRun accessor's suffix-free
            // style.
            return ResourceManager.GetString("ContinueRun", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ContributionToUncertaintyChartSubTitle() {
            // The chart's title, subtitle and tooltip are three separate entries. This one reads
            // the subtitle.
            return ResourceManager.GetString("ContributionToUncertaintyChartSubTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ContributionToUncertaintyChartSubTitleTooltip() {
            // The Tooltip suffix is appended with no underscore:
            // "ContributionToUncertaintyChartSubTitleTooltip". The text is still its own entry,
            // not derived from the subtitle.
            return ResourceManager.GetString("ContributionToUncertaintyChartSubTitleTooltip", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ContributionToUncertaintyChartTitle() {
            // This is the main title of the same chart, fetched independently of its subtitle and
            // tooltip.
            return ResourceManager.GetString("ContributionToUncertaintyChartTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ConversionOldFileRenamedOk() {
            // ConversionOldFileRenamedOk and ConversionSuccessful are separate message entries.
            // Which to show is decided by the caller.
            return ResourceManager.GetString("ConversionOldFileRenamedOk", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ConversionSuccessful() {
            // The key and method name are identical here.
            return ResourceManager.GetString("ConversionSuccessful", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CopyLongDescription() {
            // The key "Copy_LongDescription" is short and generic. It is still matched as a whole
            // name, so it does not collide with CopySMOREPlotImage_LongDescription.
            return ResourceManager.GetString("Copy_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CopySMOREPlotImageLongDescription() {
            // The upper-case SMORE segment is part of the key text and is kept as written in both
            // the literal and the method name.
            return ResourceManager.GetString("CopySMOREPlotImage_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateBindingPrompt() {
            // Unlike the CameraSequences pair, CreateBinding puts Prompt, Title and
            // ValidationError after an underscore.
            return ResourceManager.GetString("CreateBinding_Prompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateBindingTitle() {
            // This is the title entry for CreateBinding. It is read on its own, with no link to
            // the prompt text in the resource data.
            return ResourceManager.GetString("CreateBinding_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateBindingValidationError() {
            // A validation message is only text here. This accessor performs no validation and
            // returns whatever entry is stored under CreateBinding_ValidationError.
            return ResourceManager.GetString("CreateBinding_ValidationError", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateDataScriptLongDescription() {
            // CreateDataScript has a long description only among these accessors.
            return ResourceManager.GetString("CreateDataScript_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateDocumentationReportLongDescription() {
            // CreateDocumentationReport_LongDescription follows the common command-description
            // pattern.
            return ResourceManager.GetString("CreateDocumentationReport_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateExportScriptLongDescription() {
            // The export-script and import-script descriptions come as two Long/Short pairs with
            // parallel keys.
            return ResourceManager.GetString("CreateExportScript_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateExportScriptShortDescription() {
            // This is the short form for CreateExportScript.
            return ResourceManager.GetString("CreateExportScript_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateImportScriptLongDescription() {
            // This is the long form for CreateImportScript, the import counterpart of the export
            // pair above.
            return ResourceManager.GetString("CreateImportScript_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateImportScriptShortDescription() {
            // This is the short form for CreateImportScript.
            return ResourceManager.GetString("CreateImportScript_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewExportBindingMenuHeader() {
            // MenuHeader is appended without an underscore in both the export and import keys.
            return ResourceManager.GetString("CreateNewExportBindingMenuHeader", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewImportBindingMenuHeader() {
            // This is the import counterpart of the export menu header above, read under its own
            // key.
            return ResourceManager.GetString("CreateNewImportBindingMenuHeader", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewInputParameterMenuItem() {
            // The menu item key has an underscore ("CreateNewInputParameter_MenuItem"), while the
            // prompt and title keys below do not. The three InputParameter texts therefore do not
            // share one naming pattern.
            return ResourceManager.GetString("CreateNewInputParameter_MenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewInputParameterPrompt() {
            // CreateNewInputParameterPrompt is read under a key identical to its method name.
            return ResourceManager.GetString("CreateNewInputParameterPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewInputParameterTitle() {
            // This is the title for the same input parameter creation, under a key without an
            // underscore.
            return ResourceManager.GetString("CreateNewInputParameterTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewLayerMenuItem() {
            // Compare this with CreateNewNetworkMenuItem below. "CreateNewLayer_MenuItem" has an
            // underscore, while "CreateNewNetworkMenuItem" does not. This is a worked case showing
            // that each literal has to be read rather than inferred.
            return ResourceManager.GetString("CreateNewLayer_MenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewNetworkMenuItem() {
            // The network menu item key carries no underscore, matching its prompt and title keys.
            return ResourceManager.GetString("CreateNewNetworkMenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewNetworkPrompt() {
            // The Network prompt and title keys share their prefix with the menu item above.
            return ResourceManager.GetString("CreateNewNetworkPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewNetworkTitle() {
            // This is the title entry for a new network.
            return ResourceManager.GetString("CreateNewNetworkTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewNodeListMenuItem() {
            // NodeList, ObjectList and TransporterList each have MenuItem, Prompt and Title
            // entries with no underscores.
            return ResourceManager.GetString("CreateNewNodeListMenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewNodeListPrompt() {
            // This is the prompt entry for a new node list.
            return ResourceManager.GetString("CreateNewNodeListPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewNodeListTitle() {
            // This is the title entry for a new node list.
            return ResourceManager.GetString("CreateNewNodeListTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewObjectListMenuItem() {
            // This is the menu item entry for a new object list.
            return ResourceManager.GetString("CreateNewObjectListMenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewObjectListPrompt() {
            // This is the prompt entry for a new object list.
            return ResourceManager.GetString("CreateNewObjectListPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewObjectListTitle() {
            // This is the title entry for a new object list.
            return ResourceManager.GetString("CreateNewObjectListTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewPropertyPrompt() {
            // The property prompt and title are plain keys. The referenced-property menu item
            // below uses an underscore instead.
            return ResourceManager.GetString("CreateNewPropertyPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewPropertyTitle() {
            // This is the title entry for a new property.
            return ResourceManager.GetString("CreateNewPropertyTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewReferencedPropertyMenuItem() {
            // "CreateNewReferencedProperty_MenuItem" carries an underscore, unlike the list menu
            // items above.
            return ResourceManager.GetString("CreateNewReferencedProperty_MenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewTitleFormat() {
            // The text is returned unformatted. Any composition with other values happens in the
            // caller, so a mismatch between the entry's placeholders and the caller's arguments
            // would only surface there.
            return ResourceManager.GetString("CreateNewTitleFormat", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewTransporterListMenuItem() {
            // This is the menu item entry for a new transporter list.
            return ResourceManager.GetString("CreateNewTransporterListMenuItem", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewTransporterListPrompt() {
            // This is the prompt entry for a new transporter list.
            return ResourceManager.GetString("CreateNewTransporterListPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewTransporterListTitle() {
            // This is the title entry for a new transporter list.
            return ResourceManager.GetString("CreateNewTransporterListTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateNewValuePrompt() {
            // CreateNewValuePrompt has no matching title accessor among these methods.
            return ResourceManager.GetString("CreateNewValuePrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateObjectFromInstanceNameDefaultFormat() {
            // The DefaultFormat entry is returned as stored, with no values substituted here.
            return ResourceManager.GetString("CreateObjectFromInstanceName_DefaultFormat", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateObjectFromInstanceNamePrompt() {
            // The CreateObjectFromInstanceName_ prefix groups a format, a prompt and a title under
            // underscore-separated keys.
            return ResourceManager.GetString("CreateObjectFromInstanceName_Prompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CreateObjectFromInstanceNameTitle() {
            // This is the title entry in the same group.
            return ResourceManager.GetString("CreateObjectFromInstanceName_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CurrentExperimentationAddInLongDescription() {
            // CurrentExperimentationAddIn pairs by name with ClearExperimentationAddIn above, but
            // each is an independent entry.
            return ResourceManager.GetString("CurrentExperimentationAddIn_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CutLongDescription() {
            // "Cut_LongDescription" is matched as a whole name, like Copy_LongDescription.
            return ResourceManager.GetString("Cut_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CycleNamedPivotViewsLongDescription() {
            // CycleNamedPivotViews, CycleNamedViews and CycleOpenViews each have a long
            // description.
            return ResourceManager.GetString("CycleNamedPivotViews_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CycleNamedViewsLongDescription() {
            // This is the description for cycling named views.
            return ResourceManager.GetString("CycleNamedViews_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CycleOpenViewsLongDescription() {
            // This is the description for cycling open views.
            return ResourceManager.GetString("CycleOpenViews_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string CycleViewCaption() {
            // The Caption suffix follows an underscore: "CycleView_Caption".
            return ResourceManager.GetString("CycleView_Caption", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardNamePrompt() {
            // DashboardNamePrompt is read under a key identical to its method name.
            return ResourceManager.GetString("DashboardNamePrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardReportsOrderNotUpdatedMessage() {
            // This key nests a message under a DashboardReports_ prefix, one segment deep.
            return ResourceManager.GetString("DashboardReports_OrderNotUpdatedMessage", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardReportsRearrangePrompt() {
            // Two underscores here: "DashboardReports_Rearrange_Prompt" backs
            // DashboardReportsRearrangePrompt.
            return ResourceManager.GetString("DashboardReports_Rearrange_Prompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardReportsRearrangeTitle() {
            // This is the title counterpart to the Rearrange prompt, also two segments deep.
            return ResourceManager.GetString("DashboardReports_Rearrange_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardReportTraitsLongDescription() {
            // DashboardReportTraits_LongDescription is a single entry with no short form here.
            return ResourceManager.GetString("DashboardReportTraits_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardReportViewDescription() {
            // The dashboard report view again uses an underscore for Description and none for
            // Title.
            return ResourceManager.GetString("DashboardReportView_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardReportViewTitle() {
            // This is the title key for the dashboard report view.
            return ResourceManager.GetString("DashboardReportViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardViewDescription() {
            // This is the description entry for the dashboard view. The title and a bitmap follow.
            return ResourceManager.GetString("DashboardView_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.Drawing.Bitmap DashboardViewSmall() {
            // GetObject returns the entry as object, using the same culture fallback as GetString,
            // and yields null when no resource set holds the key.
            object obj = ResourceManager.GetObject("DashboardViewSmall", resourceCulture);
            // The explicit cast passes a null result through as a null Bitmap. If the entry holds
            // some other type, it throws InvalidCastException at this call rather than at later
            // use.
            return ((global::System.Drawing.Bitmap)(obj));
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DashboardViewTitle() {
            // This is the title for the dashboard view, alongside the description and image
            // accessors above.
            return ResourceManager.GetString("DashboardViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DataTableViewDescription() {
            // The description key names DataTableView, while the title key below names DataView.
            // The two are looked up independently.
            return ResourceManager.GetString("DataTableView_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DataViewTitle() {
            // DataViewTitle is read under a key identical to its method name.
            return ResourceManager.GetString("DataViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DecisionSupportViewTitle() {
            // DecisionSupportViewTitle has no description accessor beside it here.
            return ResourceManager.GetString("DecisionSupportViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DefinitionsViewTitle() {
            // DefinitionsViewTitle is a title-only entry like the one above.
            return ResourceManager.GetString("DefinitionsViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DeleteSelectedModelLongDescription() {
            // DeleteSelectedModel_LongDescription follows the command-description pattern.
            return ResourceManager.GetString("DeleteSelectedModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DesignAddInExceptionError() {
            // The error text is only returned. No exception is created or raised by this accessor.
            return ResourceManager.GetString("DesignAddInExceptionError", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DisableAllTableFiltersLongDescription() {
            // DisableAllTableFilters has a Long/Short pair, read by this method and the next.
            return ResourceManager.GetString("DisableAllTableFilters_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DisableAllTableFiltersShortDescription() {
            // This is the short form for DisableAllTableFilters.
            return ResourceManager.GetString("DisableAllTableFilters_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DisableRandomnessLongDescription() {
            // DisableRandomness also comes as a Long/Short pair.
            return ResourceManager.GetString("DisableRandomness_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DisableRandomnessShortDescription() {
            // This is the short form for DisableRandomness.
            return ResourceManager.GetString("DisableRandomness_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanDownloadingNotification() {
            // The DownloadPortalPlan_ prefix groups a notification, several Error_ messages and a
            // separate Selection pair.
            return ResourceManager.GetString("DownloadPortalPlan_DownloadingNotification", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanErrorNoAuthorizedPlans() {
            // Error keys nest one level deeper, as in
            // "DownloadPortalPlan_Error_NoAuthorizedPlans".
            return ResourceManager.GetString("DownloadPortalPlan_Error_NoAuthorizedPlans", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanErrorNoDownloadedFile() {
            // The key is read exactly as spelled in the literal,
            // "DownloadPortalPlan_Error_NoDownloadedFIle". Editing its capitalization in code
            // without matching the resource entry's name risks the lookup finding no entry and
            // returning null.
            return ResourceManager.GetString("DownloadPortalPlan_Error_NoDownloadedFIle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanErrorNoPlans() {
            // NoPlans and NoAuthorizedPlans are separate messages under the same Error_ segment.
            return ResourceManager.GetString("DownloadPortalPlan_Error_NoPlans", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanErrorNoResults() {
            // This is the last of the four Error_ entries, read like the others.
            return ResourceManager.GetString("DownloadPortalPlan_Error_NoResults", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanSelectionPrompt() {
            // The Selection pair uses "DownloadPortalPlanSelection_" as its prefix, not
            // "DownloadPortalPlan_Selection_".
            return ResourceManager.GetString("DownloadPortalPlanSelection_Prompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DownloadPortalPlanSelectionTitle() {
            // This is the title half of the selection pair.
            return ResourceManager.GetString("DownloadPortalPlanSelection_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedButtonLongDescription() {
            // The DrawAttached accessors each map to a DrawAttached…_LongDescription key. Each
            // covers one element kind and none has a short form.
            return ResourceManager.GetString("DrawAttachedButton_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedFloorLabelLongDescription() {
            // This is the long description for drawing an attached floor label.
            return ResourceManager.GetString("DrawAttachedFloorLabel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedQueueLongDescription() {
            // This is the long description for drawing an attached queue.
            return ResourceManager.GetString("DrawAttachedQueue_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusBarLongDescription() {
            // Status elements insert "Status" before the element name, as in
            // DrawAttachedStatusBar_LongDescription.
            return ResourceManager.GetString("DrawAttachedStatusBar_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusCircularGaugeLongDescription() {
            // The attached gauge keys name CircularGauge and LinearGauge, while the unattached
            // gauge key below is just StatusGauge.
            return ResourceManager.GetString("DrawAttachedStatusCircularGauge_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusLabelLongDescription() {
            // This is the long description for an attached status label.
            return ResourceManager.GetString("DrawAttachedStatusLabel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusLinearGaugeLongDescription() {
            // This is the linear-gauge counterpart to the circular gauge above.
            return ResourceManager.GetString("DrawAttachedStatusLinearGauge_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusPieLongDescription() {
            // This is the long description for an attached status pie.
            return ResourceManager.GetString("DrawAttachedStatusPie_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusPlotLongDescription() {
            // This is the long description for an attached status plot.
            return ResourceManager.GetString("DrawAttachedStatusPlot_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusStackedBarLongDescription() {
            // StackedBar is one segment of the key, kept in one word.
            return ResourceManager.GetString("DrawAttachedStatusStackedBar_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawAttachedStatusTableLongDescription() {
            // This is the last of the DrawAttached entries, read like the rest.
            return ResourceManager.GetString("DrawAttachedStatusTable_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawButtonLongDescription() {
            // The unattached Draw keys drop the "Attached" segment but otherwise mirror the ones
            // above.
            return ResourceManager.GetString("DrawButton_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawClosedCurveLongDescription() {
            // DrawClosedCurve and DrawCurve are distinct entries.
            return ResourceManager.GetString("DrawClosedCurve_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawCurveLongDescription() {
            // This is the long description for drawing a curve.
            return ResourceManager.GetString("DrawCurve_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawEllipseLongDescription() {
            // This is the long description for drawing an ellipse.
            return ResourceManager.GetString("DrawEllipse_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawExternalQueueLongDescription() {
            // ExternalQueue has only a long description, unlike DrawQueue below.
            return ResourceManager.GetString("DrawExternalQueue_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawFloorLabelLongDescription() {
            // This is the unattached counterpart of DrawAttachedFloorLabel.
            return ResourceManager.GetString("DrawFloorLabel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawLabelLongDescription() {
            // This is the long description for drawing a label.
            return ResourceManager.GetString("DrawLabel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawPolygonLongDescription() {
            // This is the long description for drawing a polygon.
            return ResourceManager.GetString("DrawPolygon_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawPolylineLongDescription() {
            // This is the long description for drawing a polyline.
            return ResourceManager.GetString("DrawPolyline_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawQueueLongDescription() {
            // DrawQueue and DrawQueueSet are the only Draw accessors here that also read a
            // _ShortDescription key.
            return ResourceManager.GetString("DrawQueue_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawQueueShortDescription() {
            // This is the short form for DrawQueue, looked up independently of its long form.
            return ResourceManager.GetString("DrawQueue_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawQueueSetLongDescription() {
            // This is the long form for DrawQueueSet.
            return ResourceManager.GetString("DrawQueueSet_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawQueueSetShortDescription() {
            // This is the short form for DrawQueueSet.
            return ResourceManager.GetString("DrawQueueSet_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawRectangleLongDescription() {
            // This is the long description for drawing a rectangle.
            return ResourceManager.GetString("DrawRectangle_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusBarLongDescription() {
            // This is the unattached counterpart of DrawAttachedStatusBar.
            return ResourceManager.GetString("DrawStatusBar_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusGaugeLongDescription() {
            // The key is "DrawStatusGauge_LongDescription", a single gauge entry with no Circular
            // or Linear split.
            return ResourceManager.GetString("DrawStatusGauge_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusLabelLongDescription() {
            // This is the long description for a status label.
            return ResourceManager.GetString("DrawStatusLabel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusPieLongDescription() {
            // This is the long description for a status pie.
            return ResourceManager.GetString("DrawStatusPie_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusPlotLongDescription() {
            // This is the long description for a status plot.
            return ResourceManager.GetString("DrawStatusPlot_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusStackedBarLongDescription() {
            // This is the long description for a status stacked bar.
            return ResourceManager.GetString("DrawStatusStackedBar_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawStatusTableLongDescription() {
            // This is the long description for a status table.
            return ResourceManager.GetString("DrawStatusTable_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DrawTransferPointLongDescription() {
            // DrawTransferPoint_LongDescription closes the run of Draw entries.
            return ResourceManager.GetString("DrawTransferPoint_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateActiveDashboardReportLongDescription() {
            // The Duplicate entries mix command descriptions, name errors and titles under
            // separate keys.
            return ResourceManager.GetString("DuplicateActiveDashboardReport_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateActiveTableReportLongDescription() {
            // This is the table-report counterpart of the dashboard description above.
            return ResourceManager.GetString("DuplicateActiveTableReport_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateDashboardNameError() {
            // Name-error keys end in NameError with no underscore.
            return ResourceManager.GetString("DuplicateDashboardNameError", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateDashboardTitle() {
            // DuplicateDashboardTitle is read under a key identical to its method name.
            return ResourceManager.GetString("DuplicateDashboardTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateExperimentLongDescription() {
            // DuplicateExperiment_LongDescription follows the command-description pattern.
            return ResourceManager.GetString("DuplicateExperiment_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateLayerNameError() {
            // DuplicateLayerNameError has no matching title accessor here.
            return ResourceManager.GetString("DuplicateLayerNameError", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateTableReportNameError() {
            // This is the table-report name error, parallel to the dashboard one.
            return ResourceManager.GetString("DuplicateTableReportNameError", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string DuplicateTableReportTitle() {
            // This is the table-report title, parallel to DuplicateDashboardTitle.
            return ResourceManager.GetString("DuplicateTableReportTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditActiveDashboardReportLongDescription() {
            // EditActiveDashboardReport has a long description, and its Traits variant has both
            // long and short.
            return ResourceManager.GetString("EditActiveDashboardReport_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditActiveDashboardReportTraitsLongDescription() {
            // The Traits segment is fused into the part before the underscore.
            return ResourceManager.GetString("EditActiveDashboardReportTraits_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditActiveDashboardReportTraitsShortDescription() {
            // This is the short form for the dashboard report traits.
            return ResourceManager.GetString("EditActiveDashboardReportTraits_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditActiveTableReportLongDescription() {
            // The table-report edit entries mirror the dashboard ones key for key.
            return ResourceManager.GetString("EditActiveTableReport_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditActiveTableReportTraitsLongDescription() {
            // This is the long form for the table report traits.
            return ResourceManager.GetString("EditActiveTableReportTraits_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditActiveTableReportTraitsShortDescription() {
            // This is the short form for the table report traits.
            return ResourceManager.GetString("EditActiveTableReportTraits_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditCameraSequencesLongDescription() {
            // EditCameraSequences_LongDescription is read like the other command descriptions.
            return ResourceManager.GetString("EditCameraSequences_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditInternalReferencesDescription() {
            // EditInternalReferences has both a _Description and a _LongDescription entry. They
            // are different keys and can hold different texts.
            return ResourceManager.GetString("EditInternalReferences_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditInternalReferencesLongDescription() {
            // This is the long description, separate from the _Description entry above.
            return ResourceManager.GetString("EditInternalReferences_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditInternalReferencesTitle() {
            // The title uses an underscore here ("EditInternalReferences_Title"), unlike
            // EditNamedViewTitle below.
            return ResourceManager.GetString("EditInternalReferences_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditNamedViewPrompt() {
            // EditNamedViewPrompt is read under a key identical to its method name.
            return ResourceManager.GetString("EditNamedViewPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EditNamedViewTitle() {
            // This is the title for the named-view edit.
            return ResourceManager.GetString("EditNamedViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ElementViewDescription() {
            // ElementView again uses an underscore only for Description.
            return ResourceManager.GetString("ElementView_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ElementViewTitle() {
            // This is the title key for the element view, with no underscore.
            return ResourceManager.GetString("ElementViewTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EmptyOperationalTableViewNotification() {
            // The operational and plain empty-table notifications are two entries.
            return ResourceManager.GetString("EmptyOperationalTableViewNotification", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EmptyTableViewNotification() {
            // This is the general empty-table notification.
            return ResourceManager.GetString("EmptyTableViewNotification", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAppendAndUpdateTableImportTypeLongDescription() {
            // The Enable accessors come in Long/Short pairs through this section.
            return ResourceManager.GetString("EnableAppendAndUpdateTableImportType_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAppendAndUpdateTableImportTypeShortDescription() {
            // This is the short form for EnableAppendAndUpdateTableImportType.
            return ResourceManager.GetString("EnableAppendAndUpdateTableImportType_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticBoundTableImportingLongDescription() {
            // This is the long form for EnableAutomaticBoundTableImporting.
            return ResourceManager.GetString("EnableAutomaticBoundTableImporting_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticBoundTableImportingShortDescription() {
            // This is the short form for EnableAutomaticBoundTableImporting.
            return ResourceManager.GetString("EnableAutomaticBoundTableImporting_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticBoundTableLogExportingLongDescription() {
            // This is the long form for EnableAutomaticBoundTableLogExporting.
            return ResourceManager.GetString("EnableAutomaticBoundTableLogExporting_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticBoundTableLogExportingShortDescription() {
            // This is the short form for EnableAutomaticBoundTableLogExporting.
            return ResourceManager.GetString("EnableAutomaticBoundTableLogExporting_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticExportForEndOfExperimentReplicationRunLongDescription() {
            // The long literal still has to match its entry character for character. One wrong
            // letter yields null with no build-time error.
            return ResourceManager.GetString("EnableAutomaticExportForEndOfExperimentReplicationRun_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticExportForEndOfExperimentReplicationRunShortDescription() {
            // This is the short form paired with the key above. Only the suffix differs.
            return ResourceManager.GetString("EnableAutomaticExportForEndOfExperimentReplicationRun_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string EnableAutomaticExportForEndOfPlanRunLongDescription() {
            // Like the others, this returns null when neither resourceCulture's resources nor any
            // fallback culture hold "EnableAutomaticExportForEndOfPlanRun_LongDescription".
            return ResourceManager.GetString("EnableAutomaticExportForEndOfPlanRun_LongDescription", resourceCulture);
        }
    }
}
