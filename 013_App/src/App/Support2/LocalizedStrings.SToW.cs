/*
 * Exposes localized text as static methods of the internal partial class LocalizedStrings, one
 * method per resource key. Every method follows the same path: it passes a fixed key literal and
 * the shared resourceCulture to ResourceManager.GetString and returns whatever string that lookup
 * yields. There is no caching, formatting or fallback text of its own. The methods are static and
 * name ResourceManager and resourceCulture without qualification, so both are static members read
 * on every call. They must be usable before any accessor runs, and a change to resourceCulture
 * shows up on the next call. The key literal is the only data that differs between methods.
 */
namespace App.Support2
{
    using System;
    using System.Resources;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class LocalizedStrings {
        /// <summary>
        /// SpecialNameAttribute sets the specialname flag in the method's metadata, which tools and
        /// compilers may read. It has no effect on the string the method returns, and every
        /// accessor in this class carries it.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenDeliverOnYourPromiseBookLongDescription() {
            // GetString looks the key up for resourceCulture. When resourceCulture is null, the
            // lookup uses the current UI culture, and it falls back through parent cultures to the
            // neutral resources. If no resource set in that chain has this key, the result is
            // null, so callers that display or concatenate the value must tolerate null.
            return ResourceManager.GetString("SupportOpenDeliverOnYourPromiseBook_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenCompatibilityNotesLongDescription() {
            // The literal here spells the entry as SupportOpenCompatibiliyNotes, so this is the
            // one accessor whose key does not equal its method name with the underscore removed.
            // The lookup uses the literal, which must match the resource entry character for
            // character or the call yields null.
            return ResourceManager.GetString("SupportOpenCompatibiliyNotes_LongDescription", resourceCulture);
        }
        /// <summary>
        /// The accessor takes no arguments and computes nothing, so the method name is the only
        /// choice a caller makes. Each method maps to its own key literal.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenDeliverOnYourPromiseBookShortDescription() {
            // Long and short descriptions are separate keys. Fetching one never fetches the other,
            // and a missing short entry yields null even when the long entry exists.
            return ResourceManager.GetString("SupportOpenDeliverOnYourPromiseBook_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenPlanningAndSchedulingBookLongDescription() {
            // The method name is the key with its underscore dropped. For example,
            // SupportOpenPlanningAndSchedulingBook plus _LongDescription gives the literal here,
            // and removing the single underscore gives
            // SupportOpenPlanningAndSchedulingBookLongDescription.
            return ResourceManager.GetString("SupportOpenPlanningAndSchedulingBook_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenPlanningAndSchedulingBookShortDescription() {
            // GetString runs on every invocation rather than once when the type loads. If
            // resourceCulture changes between two calls to this method, the two calls can return
            // text for two different cultures.
            return ResourceManager.GetString("SupportOpenPlanningAndSchedulingBook_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenProcessImprovementBookLongDescription() {
            return ResourceManager.GetString("SupportOpenProcessImprovementBook_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenProcessImprovementBookShortDescription() {
            return ResourceManager.GetString("SupportOpenProcessImprovementBook_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenReferenceGuideLongDescription() {
            // Passing resourceCulture to the two-argument GetString overload sends every accessor
            // through one culture member. When that member is null, the result is the same as the
            // single-argument overload, which uses the current UI culture.
            return ResourceManager.GetString("SupportOpenReferenceGuide_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenReferenceGuideShortDescription() {
            // An entry that exists but holds an empty string comes back as an empty string, not
            // null. A caller that tests only for null will treat a blank translation as present.
            return ResourceManager.GetString("SupportOpenReferenceGuide_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenReleaseNotesLongDescription() {
            // No exception handling surrounds the lookup. If no resources can be found for the
            // culture or the neutral fallback, ResourceManager throws
            // MissingManifestResourceException. If the entry is not a string, it throws
            // InvalidOperationException. Both exceptions reach the caller of this accessor
            // unchanged.
            return ResourceManager.GetString("SupportOpenReleaseNotes_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportOpenSoftwareInfoLongDescription() {
            return ResourceManager.GetString("SupportOpenSoftwareInfo_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportProductVersionFormatString() {
            // The name marks this as a format string, yet the accessor applies no formatting. Any
            // placeholders in the entry come back untouched, and the caller must supply the
            // arguments, for example through string.Format. A mismatch between placeholders and
            // arguments surfaces there, not here.
            return ResourceManager.GetString("SupportProductVersion_FormatString", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportQuickStartLongDescription() {
            // QuickStart has a long key and a short key built from one base. SupportQuickStart
            // plus _LongDescription gives this literal, and SupportQuickStart plus
            // _ShortDescription gives the one two methods down.
            return ResourceManager.GetString("SupportQuickStart_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportQuickStartShortDescription() {
            return ResourceManager.GetString("SupportQuickStart_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportSimBitsLongDescription() {
            // The text comes back exactly as stored. Nothing here trims, escapes or substitutes,
            // so any line breaks or markup in the entry reach the caller unchanged.
            return ResourceManager.GetString("SupportSimBits_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecPublicationsLongDescription() {
            // The next several accessors read distinct keys that share one prefix, and nothing
            // here builds the keys from a shared constant. Renaming that prefix in the resources
            // means editing every literal in this block by hand.
            return ResourceManager.GetString("SupportDorvetecPublications_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecPublicationsShortDescription() {
            return ResourceManager.GetString("SupportDorvetecPublications_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecUniversityLongDescription() {
            return ResourceManager.GetString("SupportDorvetecUniversity_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecUniversityShortDescription() {
            // Short descriptions go through the same resourceCulture lookup. A culture that
            // translates only the long entry gets the short one from its parent or the neutral
            // resources instead, because fallback happens per key.
            return ResourceManager.GetString("SupportDorvetecUniversity_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecWebinarsLongDescription() {
            return ResourceManager.GetString("SupportDorvetecWebinars_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecWebinarsShortDescription() {
            return ResourceManager.GetString("SupportDorvetecWebinars_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportDorvetecWebsiteLongDescription() {
            return ResourceManager.GetString("SupportDorvetecWebsite_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportTeachingResourcesLongDescription() {
            // Each call resolves the key again against the current value of resourceCulture. Two
            // callers that set different cultures between calls are not isolated from each other,
            // because the culture member is static and shared by every accessor.
            return ResourceManager.GetString("SupportTeachingResources_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportTeachingResourcesShortDescription() {
            return ResourceManager.GetString("SupportTeachingResources_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportTrainingChoicesLongDescription() {
            // The literal ends in _LongDescription. Only the long form of this base name has an
            // accessor here, so a caller needing a short form has nothing to call for it.
            return ResourceManager.GetString("SupportTrainingChoices_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportUserForumLongDescription() {
            return ResourceManager.GetString("SupportUserForum_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportVersionInfoLongDescription() {
            // SupportVersionInfo_LongDescription and SupportProductVersion_FormatString are
            // separate keys read independently. Nothing here combines them, so any text that
            // merges a version description with a formatted version number is assembled by the
            // caller.
            return ResourceManager.GetString("SupportVersionInfo_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportYouTubeChannelLongDescription() {
            return ResourceManager.GetString("SupportYouTubeChannel_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SupportYouTubeChannelShortDescription() {
            return ResourceManager.GetString("SupportYouTubeChannel_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolAddLookLongDescription() {
            // Keys in this class use two separator styles. Some put an underscore before the
            // suffix, as SymbolAddLook_LongDescription does, while others run the words together,
            // as SymbolDesignViewTitle does two methods down. A key therefore cannot be rebuilt
            // from a method name by one fixed rule and must be copied from its resource entry.
            return ResourceManager.GetString("SymbolAddLook_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolDesignViewTitle() {
            return ResourceManager.GetString("SymbolDesignViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolFileNameExt() {
            // This value comes through the localized lookup like every other, so it is whatever
            // the entry holds for resourceCulture or its fallback. A caller comparing file names
            // against it gets that culture-resolved text, not a constant.
            return ResourceManager.GetString("SymbolFileNameExt", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolLookViewTitle() {
            return ResourceManager.GetString("SymbolLookViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolSelectActiveLookLongDescription() {
            return ResourceManager.GetString("SymbolSelectActiveLook_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolsViewDescription() {
            // SymbolsView_Description has an underscore, but the matching title key
            // SymbolsViewTitle does not. A rename that brings both keys to one style must change
            // the resource entries at the same time, or the lookup whose literal no longer matches
            // returns null.
            return ResourceManager.GetString("SymbolsView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String SymbolsViewTitle() {
            return ResourceManager.GetString("SymbolsViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableBindingsViewDescription() {
            // The title and description of the table bindings view are two independent entries. A
            // culture can translate one and fall back on the other, so the two strings need not
            // come from the same resource set.
            return ResourceManager.GetString("TableBindingsView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableBindingsViewTitle() {
            return ResourceManager.GetString("TableBindingsViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableExportSequenceCollectionName() {
            // The export and import collection names are parallel keys that differ only in their
            // first word. Each returns its own entry, and nothing here checks that the two
            // resolved strings differ.
            return ResourceManager.GetString("TableExportSequenceCollectionName", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableImportSequenceCollectionName() {
            return ResourceManager.GetString("TableImportSequenceCollectionName", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReferencesViewTitle() {
            // The title key here has no underscore, while the description accessor that follows
            // uses TableReferencesView_Description with one. The two literals must each be kept as
            // written.
            return ResourceManager.GetString("TableReferencesViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReferencesViewDescription() {
            return ResourceManager.GetString("TableReferencesView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReferencesWatchNodeCategoryName() {
            // The category name and the node name for table reference watches are fetched by
            // separate calls. A caller showing both makes two lookups, each resolved against
            // resourceCulture at its own moment.
            return ResourceManager.GetString("TableReferencesWatchNodeCategoryName", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReferencesWatchNodeName() {
            return ResourceManager.GetString("TableReferencesWatchNodeName", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportNamePrompt() {
            // This prompt is returned as raw text. Whether a caller shows it alone or inserts a
            // value into it, no argument is taken or checked here.
            return ResourceManager.GetString("TableReportNamePrompt", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportsOrderNotUpdatedMessage() {
            return ResourceManager.GetString("TableReports_OrderNotUpdatedMessage", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportsRearrangePrompt() {
            // The key TableReports_Rearrange_Prompt holds two underscores. Removing both gives
            // TableReportsRearrangePrompt, the method name, and the sibling
            // TableReports_Rearrange_Title key in the next method follows the same two-underscore
            // form.
            return ResourceManager.GetString("TableReports_Rearrange_Prompt", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportsRearrangeTitle() {
            return ResourceManager.GetString("TableReports_Rearrange_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportsViewTitle() {
            return ResourceManager.GetString("TableReportsViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportTraitsLongDescription() {
            // Here the traits key takes the underscore suffix form, while the view title above it,
            // TableReportsViewTitle, does not. Copying a neighbouring literal as a template for a
            // new accessor can therefore carry the wrong separator style.
            return ResourceManager.GetString("TableReportTraits_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableReportViewDescription() {
            return ResourceManager.GetString("TableReportView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableTypeLabel() {
            // A missing TableTypeLabel entry yields null rather than an exception. A label built
            // from it must handle null, or it will show nothing, or throw where the null is
            // dereferenced.
            return ResourceManager.GetString("TableTypeLabel", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TableViewTitle() {
            return ResourceManager.GetString("TableViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TallyObservationLogInteractiveEmptyListNotification() {
            // The key TallyObservationLog_Interactive_EmptyList_Notification has three underscores
            // splitting it into four parts. The Interactive and Planning variants differ only in
            // the second part, so a caller picks between them by choosing an accessor, not by
            // passing a parameter.
            return ResourceManager.GetString("TallyObservationLog_Interactive_EmptyList_Notification", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TallyObservationLogPlanningEmptyListNotification() {
            return ResourceManager.GetString("TallyObservationLog_Planning_EmptyList_Notification", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TallyObservationLogViewDescription() {
            return ResourceManager.GetString("TallyObservationLogView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TallyObservationLogViewTitle() {
            // The description key for this view uses TallyObservationLogView_Description with an
            // underscore, while this title key uses TallyObservationLogViewTitle without one. The
            // pairing is by name only; nothing links the two lookups.
            return ResourceManager.GetString("TallyObservationLogViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TargetPerformanceDetailTitle() {
            return ResourceManager.GetString("TargetPerformanceDetailTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TargetPerformanceSummaryTitle() {
            return ResourceManager.GetString("TargetPerformanceSummaryTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TargetResultsTitle() {
            // The detail, summary and results titles are three unrelated entries. Translating one
            // does not supply the others, and each falls back on its own along the culture chain.
            return ResourceManager.GetString("TargetResultsTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TaskLogViewDescription() {
            // TaskLogView and TaskStateLogView are distinct keys whose names overlap. The lookup
            // matches whole names, not prefixes, so TaskLogView_Description never returns the
            // TaskStateLogView text.
            return ResourceManager.GetString("TaskLogView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TaskLogViewTitle() {
            return ResourceManager.GetString("TaskLogViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TaskStateLogViewDescription() {
            return ResourceManager.GetString("TaskStateLogView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TaskStateLogViewTitle() {
            return ResourceManager.GetString("TaskStateLogViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TexturesViewDescription() {
            // TexturesView_Description follows the underscore style, while TexturesViewTitle in
            // the next method does not. Each literal must match its own entry.
            return ResourceManager.GetString("TexturesView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TexturesViewTitle() {
            return ResourceManager.GetString("TexturesViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TileTextureLongDescription() {
            return ResourceManager.GetString("TileTexture_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TitleBarContent() {
            // TitleBarContent has no suffix, so it cannot be derived from a base name plus a
            // standard ending. The literal is simply the whole key.
            return ResourceManager.GetString("TitleBarContent", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleBreakpointDisplayLongDescription() {
            // Among the Toggle accessors, ToggleTraceEverything and four others have both long and
            // short keys. The rest, starting with this one, have only a long key. Adding a short
            // form for any of them needs both a resource entry and a new accessor.
            return ResourceManager.GetString("ToggleBreakpointDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleEntityStatesDisplayLongDescription() {
            return ResourceManager.GetString("ToggleEntityStatesDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleErrorDisplayLongDescription() {
            return ResourceManager.GetString("ToggleErrorDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleObjectListDisplayLongDescription() {
            return ResourceManager.GetString("ToggleObjectListDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleOutputDisplayLongDescription() {
            return ResourceManager.GetString("ToggleOutputDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleProfileDisplayLongDescription() {
            return ResourceManager.GetString("ToggleProfileDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleSearchDisplayLongDescription() {
            return ResourceManager.GetString("ToggleSearchDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTablePropertyAsKeyLongDescription() {
            return ResourceManager.GetString("ToggleTablePropertyAsKey_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceLongDescription() {
            // ToggleTrace_LongDescription and ToggleTraceDisplay_LongDescription begin alike but
            // are separate entries. Editing the text of one leaves the other untouched. The
            // position of an accessor in the class has no effect on which entry it reads.
            return ResourceManager.GetString("ToggleTrace_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceDisplayLongDescription() {
            return ResourceManager.GetString("ToggleTraceDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceEverythingLongDescription() {
            return ResourceManager.GetString("ToggleTraceEverything_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceEverythingShortDescription() {
            // The short key for ToggleTraceEverything is read on its own. A caller needing both
            // forms makes two calls, each a separate lookup, so a culture change between them can
            // mix languages.
            return ResourceManager.GetString("ToggleTraceEverything_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceJustTopLevelModelLongDescription() {
            return ResourceManager.GetString("ToggleTraceJustTopLevelModel_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceJustTopLevelModelShortDescription() {
            return ResourceManager.GetString("ToggleTraceJustTopLevelModel_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceResolveTableRowLongDescription() {
            // The base ToggleTraceResolveTableRow gains _LongDescription in the method above and
            // _ShortDescription here. The method names are the base plus LongDescription or
            // ShortDescription with the underscore dropped.
            return ResourceManager.GetString("ToggleTraceResolveTableRow_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTraceResolveTableRowShortDescription() {
            return ResourceManager.GetString("ToggleTraceResolveTableRow_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleTrackWithCameraListLongDescription() {
            return ResourceManager.GetString("ToggleTrackWithCameraList_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleUseProcessLevelTraceLongDescription() {
            // The process-level and step-level trace accessors are parallel pairs. Each of the
            // four reads its own entry, and none of them consults the others or any trace setting;
            // they return text only.
            return ResourceManager.GetString("ToggleUseProcessLevelTrace_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleUseProcessLevelTraceShortDescription() {
            return ResourceManager.GetString("ToggleUseProcessLevelTrace_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleUseStepLevelTraceLongDescription() {
            return ResourceManager.GetString("ToggleUseStepLevelTrace_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleUseStepLevelTraceShortDescription() {
            return ResourceManager.GetString("ToggleUseStepLevelTrace_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleWatchLongDescription() {
            // ToggleWatch_LongDescription and ToggleWatchDisplay_LongDescription are separate
            // entries, like the ToggleTrace pair above. Neither falls back on the other when
            // missing, because fallback runs only along the culture chain, never to a similar key.
            return ResourceManager.GetString("ToggleWatch_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ToggleWatchDisplayLongDescription() {
            return ResourceManager.GetString("ToggleWatchDisplay_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TokensViewTitle() {
            // The title key uses the plural TokensViewTitle with no underscore. The description in
            // the next method uses the singular TokenView_Description with an underscore. Each
            // literal must match its own entry exactly.
            return ResourceManager.GetString("TokensViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TokenViewDescription() {
            return ResourceManager.GetString("TokenView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceDisabledStatus() {
            // Status text is fetched fresh on each call. A caller that stores the result keeps the
            // culture in effect at that moment, even if resourceCulture changes later.
            return ResourceManager.GetString("TraceDisabledStatus", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceMemoryWarningContent() {
            // Content, Details and Heading for the trace memory warning are three independent keys
            // under one prefix. Assembling a full warning takes three calls, and any one of them
            // can return null while the others succeed.
            return ResourceManager.GetString("TraceMemoryWarning_Content", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceMemoryWarningDetails() {
            return ResourceManager.GetString("TraceMemoryWarning_Details", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceMemoryWarningHeading() {
            return ResourceManager.GetString("TraceMemoryWarning_Heading", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceStatusFilters() {
            // This and the two accessors that follow return fixed text unconditionally.
            // TraceStatusName and TraceStatusNoName are separate entries, and the choice between
            // them is made by the caller, not here.
            return ResourceManager.GetString("TraceStatusFilters", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceStatusName() {
            return ResourceManager.GetString("TraceStatusName", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceStatusNoName() {
            return ResourceManager.GetString("TraceStatusNoName", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceStatusTraceTypeJustTopLevelModelWarning() {
            // The key has no underscore despite its length, so its method name and key are
            // identical. This is unlike accessors such as TraceMemoryWarning_Heading just above.
            return ResourceManager.GetString("TraceStatusTraceTypeJustTopLevelModelWarning", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceTypeOptionsLongDescription() {
            return ResourceManager.GetString("TraceTypeOptions_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TraceTypeOptionsShortDescription() {
            return ResourceManager.GetString("TraceTypeOptions_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TrainNeuralNetworkModelLongDescription() {
            // The key TrainNeuralNetworkModel_LongDescription_IncompatibleVersion, in the next
            // method, adds a third part after a second underscore to this base key. It is a
            // distinct entry, not a variant chosen by culture or argument, so the caller must call
            // the right accessor.
            return ResourceManager.GetString("TrainNeuralNetworkModel_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TrainNeuralNetworkModelLongDescriptionIncompatibleVersion() {
            return ResourceManager.GetString("TrainNeuralNetworkModel_LongDescription_IncompatibleVersion", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TransporterUsageLogViewDescription() {
            // The transporter usage log view follows the same split as the other log views: an
            // underscore before Description, and none before ViewTitle.
            return ResourceManager.GetString("TransporterUsageLogView_Description", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TransporterUsageLogViewTitle() {
            return ResourceManager.GetString("TransporterUsageLogViewTitle", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String TurnedOffEnableAutomaticBoundTableImporting() {
            // This key has no suffix. Like the other single-word keys, it is matched whole, so a
            // similarly named entry with a suffix would not be found through it.
            return ResourceManager.GetString("TurnedOffEnableAutomaticBoundTableImporting", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UnbindAllTablesInModelPrompt() {
            return ResourceManager.GetString("UnbindAllTablesInModelPrompt", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UnbindExportGridDataLongDescription() {
            // The export unbinding and plain unbinding descriptions read two different keys.
            // UnbindExportGridData_LongDescription does not fall back on
            // UnbindGridData_LongDescription when missing.
            return ResourceManager.GetString("UnbindExportGridData_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UnbindGridDataLongDescription() {
            return ResourceManager.GetString("UnbindGridData_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UndoMultiple() {
            // UndoMultiple, UndoNone and UndoOne are three fixed entries, and none takes a count
            // argument. Choosing among them is left to the caller, and each accessor returns the
            // same text whatever state the caller is in.
            return ResourceManager.GetString("UndoMultiple", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UndoNone() {
            return ResourceManager.GetString("UndoNone", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UndoOne() {
            return ResourceManager.GetString("UndoOne", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UnprotectSelectedModelLongDescription() {
            return ResourceManager.GetString("UnprotectSelectedModel_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UntrainNeuralNetworkModelLongDescription() {
            // This key mirrors TrainNeuralNetworkModel_LongDescription with an Un prefix. The two
            // are unrelated entries as far as the lookup is concerned.
            return ResourceManager.GetString("UntrainNeuralNetworkModel_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateAvailableQuestion() {
            return ResourceManager.GetString("UpdateAvailableQuestion", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateDefinitionExternalViewFromInstanceCaption() {
            // UpdateDefinitionExternalViewFromInstance has Caption, LongDescription and Prompt
            // keys, read by this and the next two accessors. The property defaults variant that
            // follows has only Caption and LongDescription here.
            return ResourceManager.GetString("UpdateDefinitionExternalViewFromInstance_Caption", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateDefinitionExternalViewFromInstanceLongDescription() {
            return ResourceManager.GetString("UpdateDefinitionExternalViewFromInstance_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateDefinitionExternalViewFromInstancePrompt() {
            return ResourceManager.GetString("UpdateDefinitionExternalViewFromInstance_Prompt", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateDefinitionPropertyDefaultsFromInstanceCaption() {
            return ResourceManager.GetString("UpdateDefinitionPropertyDefaultsFromInstance_Caption", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateDefinitionPropertyDefaultsFromInstanceLongDescription() {
            return ResourceManager.GetString("UpdateDefinitionPropertyDefaultsFromInstance_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateIsNotUndoableQuestion() {
            // Question text is returned as plain text. If the entry contains placeholders, they
            // stay unfilled, because no arguments are passed.
            return ResourceManager.GetString("UpdateIsNotUndoableQuestion", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdateNeuralNetworkModelFromOnnxLongDescription() {
            return ResourceManager.GetString("UpdateNeuralNetworkModelFromOnnx_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdatesAvailableButModelHasOverriddenProcesses() {
            // This key and UpdatesAvailableQuestion in the next method are separate entries. Which
            // one a caller shows depends on logic outside this accessor, which does not inspect
            // the model.
            return ResourceManager.GetString("UpdatesAvailableButModelHasOverriddenProcesses", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String UpdatesAvailableQuestion() {
            return ResourceManager.GetString("UpdatesAvailableQuestion", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String VersionInformation() {
            // VersionInformation has no suffix and no underscore, so its literal and method name
            // match exactly.
            return ResourceManager.GetString("VersionInformation", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewAll3DObjectsLongDescription() {
            // From here, the View accessors return long descriptions only. The one exception is
            // ViewObjectSaveLog_Title, which has a title key alongside its long description.
            return ResourceManager.GetString("ViewAll3DObjects_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewAxisLongDescription() {
            return ResourceManager.GetString("ViewAxis_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewBreakpointsLongDescription() {
            return ResourceManager.GetString("ViewBreakpoints_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewDayNightCycleLongDescription() {
            return ResourceManager.GetString("ViewDayNightCycle_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewDynamicLabelsLongDescription() {
            return ResourceManager.GetString("ViewDynamicLabels_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewEntityInstancesDuringRunLongDescription() {
            return ResourceManager.GetString("ViewEntityInstancesDuringRun_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewFlowMaterialLongDescription() {
            return ResourceManager.GetString("ViewFlowMaterial_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewGridLongDescription() {
            return ResourceManager.GetString("ViewGrid_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewLabelsLongDescription() {
            return ResourceManager.GetString("ViewLabels_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewLinkLabelsLongDescription() {
            return ResourceManager.GetString("ViewLinkLabels_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewLinksLongDescription() {
            return ResourceManager.GetString("ViewLinks_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewNetworksLongDescription() {
            return ResourceManager.GetString("ViewNetworks_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewNetworksIntersectionLongDescription() {
            // ViewNetworksIntersection and ViewNetworksUnion are distinct entries next to
            // ViewNetworks. Each accessor reads only its own key, with no sharing between them.
            return ResourceManager.GetString("ViewNetworksIntersection_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewNetworksUnionLongDescription() {
            return ResourceManager.GetString("ViewNetworksUnion_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewNodeLabelsLongDescription() {
            return ResourceManager.GetString("ViewNodeLabels_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewNodesLongDescription() {
            return ResourceManager.GetString("ViewNodes_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewObjectSaveLogLongDescription() {
            return ResourceManager.GetString("ViewObjectSaveLog_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewObjectSaveLogTitle() {
            // The title key uses _Title with an underscore, matching the style of
            // ViewObjectSaveLog_LongDescription just above rather than the joined ViewTitle form
            // used by other view keys.
            return ResourceManager.GetString("ViewObjectSaveLog_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewObjectShadowsLongDescription() {
            return ResourceManager.GetString("ViewObjectShadows_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewOrientationPerspectiveLongDescription() {
            // The three orientation keys differ only in their middle word: Perspective, TopDown,
            // Walking. A caller picks the orientation by calling the matching accessor.
            return ResourceManager.GetString("ViewOrientationPerspective_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewOrientationTopDownLongDescription() {
            return ResourceManager.GetString("ViewOrientationTopDown_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewOrientationWalkingLongDescription() {
            return ResourceManager.GetString("ViewOrientationWalking_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewPolylineArrowsLongDescription() {
            return ResourceManager.GetString("ViewPolylineArrows_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewQueuesLongDescription() {
            return ResourceManager.GetString("ViewQueues_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewQueuesSetsLongDescription() {
            return ResourceManager.GetString("ViewQueuesSets_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewRotateLongDescription() {
            return ResourceManager.GetString("ViewRotate_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewShadowsLongDescription() {
            // ViewShadows_LongDescription and ViewObjectShadows_LongDescription are different
            // keys. The lookup is by exact name, so one never stands in for the other.
            return ResourceManager.GetString("ViewShadows_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewStatusObjectsLongDescription() {
            return ResourceManager.GetString("ViewStatusObjects_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String ViewUserButtonsLongDescription() {
            return ResourceManager.GetString("ViewUserButtons_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningChangesToControlWillResetResults() {
            // Warning_ChangesToControlWillResetResults has one underscore after Warning. Dropping
            // it gives the method name, the same rule used for the suffix keys.
            return ResourceManager.GetString("Warning_ChangesToControlWillResetResults", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningLevelLongDescription() {
            // Five consecutive bases, from WarningLevel to WarningsShowPopup, each have both a
            // long and a short key, read by ten accessors in this block.
            return ResourceManager.GetString("WarningLevel_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningLevelShortDescription() {
            return ResourceManager.GetString("WarningLevel_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsDisabledLongDescription() {
            // The WarningsDisabled long and short entries are independent. A culture missing one
            // falls back for that key alone, so the pair shown together can come from different
            // resource sets.
            return ResourceManager.GetString("WarningsDisabled_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsDisabledShortDescription() {
            return ResourceManager.GetString("WarningsDisabled_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsOnlyToTraceLongDescription() {
            return ResourceManager.GetString("WarningsOnlyToTrace_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsOnlyToTraceShortDescription() {
            return ResourceManager.GetString("WarningsOnlyToTrace_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsReEnableAllLongDescription() {
            return ResourceManager.GetString("WarningsReEnableAll_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsReEnableAllShortDescription() {
            return ResourceManager.GetString("WarningsReEnableAll_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsShowPopupLongDescription() {
            return ResourceManager.GetString("WarningsShowPopup_LongDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningsShowPopupShortDescription() {
            return ResourceManager.GetString("WarningsShowPopup_ShortDescription", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WarningTraceHaltedBecauseTooBig() {
            // This key carries no suffix and starts with Warning, not Warnings. The singular and
            // plural prefixes both occur in this block, so each literal has to be copied as
            // written.
            return ResourceManager.GetString("WarningTraceHaltedBecauseTooBig", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupActivityTitle() {
            // WatchGroup keys take the form WatchGroup_, then a name, then _Title. For example,
            // WatchGroup_BatchLogic_Title loses both underscores to give
            // WatchGroupBatchLogicTitle. Every WatchGroup key here ends in _Title.
            return ResourceManager.GetString("WatchGroup_Activity_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupBatchLogicTitle() {
            return ResourceManager.GetString("WatchGroup_BatchLogic_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupBillOfMaterialsTitle() {
            return ResourceManager.GetString("WatchGroup_BillOfMaterials_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupBillOfMaterialsGroupsTitle() {
            // WatchGroup_BillOfMaterialsGroups_Title extends the BillOfMaterials name from the
            // method above, but the lookup treats it as unrelated. A missing Groups entry does not
            // borrow the shorter key's text.
            return ResourceManager.GetString("WatchGroup_BillOfMaterialsGroups_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupBooleanStateTitle() {
            return ResourceManager.GetString("WatchGroup_BooleanState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupChangeoverLogicTitle() {
            return ResourceManager.GetString("WatchGroup_ChangeoverLogic_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupConstraintLogicTitle() {
            return ResourceManager.GetString("WatchGroup_ConstraintLogic_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupContainerTitle() {
            return ResourceManager.GetString("WatchGroup_Container_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupContinuousStateTitle() {
            return ResourceManager.GetString("WatchGroup_ContinuousState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupCostCenterTitle() {
            return ResourceManager.GetString("WatchGroup_CostCenter_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupCounterTitle() {
            return ResourceManager.GetString("WatchGroup_Counter_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupDateTimeStateTitle() {
            return ResourceManager.GetString("WatchGroup_DateTimeState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupDirectedContinuousStateTitle() {
            // DirectedContinuousState and ContinuousState are separate names inside the WatchGroup
            // pattern. The longer one does not fall back on the shorter.
            return ResourceManager.GetString("WatchGroup_DirectedContinuousState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupDiscreteStateTitle() {
            return ResourceManager.GetString("WatchGroup_DiscreteState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupElementTitle() {
            return ResourceManager.GetString("WatchGroup_Element_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupElementReferenceStateTitle() {
            // ElementReferenceState extends Element in the same way. Each title is resolved on its
            // own through resourceCulture.
            return ResourceManager.GetString("WatchGroup_ElementReferenceState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupExpressionFunctionTitle() {
            return ResourceManager.GetString("WatchGroup_ExpressionFunction_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupFailureTitle() {
            return ResourceManager.GetString("WatchGroup_Failure_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupFunctionTitle() {
            return ResourceManager.GetString("WatchGroup_Function_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupIntegerStateTitle() {
            return ResourceManager.GetString("WatchGroup_IntegerState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupInventoryTitle() {
            return ResourceManager.GetString("WatchGroup_Inventory_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupLinearStateTitle() {
            return ResourceManager.GetString("WatchGroup_LinearState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupListReferenceStateTitle() {
            // ListReferenceState and ListState, in the next method, are distinct entries. A caller
            // choosing a title for a list-like watch group must call the accessor for the exact
            // name.
            return ResourceManager.GetString("WatchGroup_ListReferenceState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupListStateTitle() {
            return ResourceManager.GetString("WatchGroup_ListState_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupMaterialTitle() {
            return ResourceManager.GetString("WatchGroup_Material_Title", resourceCulture);
        }
        [System.Runtime.CompilerServices.SpecialName()]
        internal static global::System.String WatchGroupMonitorTitle() {
            // The last accessor behaves like the rest. A null result means no
            // WatchGroup_Monitor_Title entry exists for any culture in the fallback chain, because
            // GetString reports a missing key by returning null rather than throwing.
            return ResourceManager.GetString("WatchGroup_Monitor_Title", resourceCulture);
        }
    }
}
