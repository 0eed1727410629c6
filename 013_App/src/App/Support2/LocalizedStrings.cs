/*
 * Looks up localized text by fixed resource key, one static accessor per key. Each accessor passes
 * its key string and the resourceCulture member to the shared ResourceManager's GetString and
 * returns the result unchanged. The class keeps no state of its own, so those two members are the
 * only shared inputs, and every call reads them again. Changing resourceCulture between calls
 * therefore changes what later calls return. The accessors never call one another and can be used
 * in any order. Each method name here is its key with the underscores removed, so
 * Action_RenameLayer becomes ActionRenameLayer.
 */
namespace App.Support2
{
    internal partial class LocalizedStrings
    {
        /// <summary>
        /// The SpecialName attribute is metadata only; the returned text comes entirely from the
        /// lookup in the body. There is no null check, caching or fallback text here, so whatever
        /// GetString yields for this key, including for a key absent from the resources, goes
        /// straight to the caller.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionRenameLayer() {
            return ResourceManager.GetString("Action_RenameLayer", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionRenameTableReport() {
            return ResourceManager.GetString("Action_RenameTableReport", resourceCulture);
        }

        /// <summary>
        /// The three reorder accessors that follow pair a kind of item with a container: baselines
        /// and experiments within a model, and models within a project. Each pairing has its own
        /// key, so the text for one pairing can change without affecting the others.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReorderBaselineWithinModel() {
            return ResourceManager.GetString("Action_ReorderBaselineWithinModel", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReorderExperimentWithinModel() {
            return ResourceManager.GetString("Action_ReorderExperimentWithinModel", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReorderModelWithinProject() {
            return ResourceManager.GetString("Action_ReorderModelWithinProject", resourceCulture);
        }

        /// <summary>
        /// Property rows have their own reorder key, separate from the model and project reorder
        /// keys around it, so changing that text means editing the Action_ReorderPropertyRows
        /// entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReorderPropertyRows() {
            return ResourceManager.GetString("Action_ReorderPropertyRows", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReorderSymbolWithinProject() {
            return ResourceManager.GetString("Action_ReorderSymbolWithinProject", resourceCulture);
        }

        /// <summary>
        /// Three keys cover instance replacement: the plain one here and the MultipleLinks and
        /// MultipleNodes ones below. These accessors do not choose between them; the caller picks
        /// the accessor that fits its case, and each key carries its own text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReplaceInstance() {
            return ResourceManager.GetString("Action_ReplaceInstance", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReplaceInstanceMultipleLinks() {
            return ResourceManager.GetString("Action_ReplaceInstanceMultipleLinks", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionReplaceInstanceMultipleNodes() {
            return ResourceManager.GetString("Action_ReplaceInstanceMultipleNodes", resourceCulture);
        }

        /// <summary>
        /// Resizing to graphic size and rotating an object have separate Action_ keys, so wording
        /// for one never leaks into the other.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionResizeInstanceToGraphicSize() {
            return ResourceManager.GetString("Action_ResizeInstanceToGraphicSize", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionRestoreProcess() {
            return ResourceManager.GetString("Action_RestoreProcess", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionRotateObject() {
            return ResourceManager.GetString("Action_RotateObject", resourceCulture);
        }

        /// <summary>
        /// Active layer, layer locked and layer visible each have a distinct Action_ key, in
        /// addition to Action_RenameLayer above. A new layer operation needs a new resource entry
        /// and a matching accessor that follows the same key-to-name rule.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetActiveLayer() {
            return ResourceManager.GetString("Action_SetActiveLayer", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetAdditionalDashboardDatasources() {
            return ResourceManager.GetString("Action_SetAdditionalDashboardDatasources", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetAnimationSpeed() {
            return ResourceManager.GetString("Action_SetAnimationSpeed", resourceCulture);
        }

        /// <summary>
        /// Only the key literal ties this accessor to its text. Renaming the method alone keeps the
        /// same text, while renaming the literal alone points the call at a different resource
        /// entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetCurrencyExchangeRates() {
            return ResourceManager.GetString("Action_SetCurrencyExchangeRates", resourceCulture);
        }

        /// <summary>
        /// The ending and starting date-time keys are separate entries. They are not ordered as a
        /// pair here: starting comes later because the entries follow key order, and that order has
        /// no runtime effect.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetEndingDateTime() {
            return ResourceManager.GetString("Action_SetEndingDateTime", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetExperimentAddIn() {
            return ResourceManager.GetString("Action_SetExperimentAddIn", resourceCulture);
        }

        /// <summary>
        /// The key and the method name are used as they stand, with Action at both ends of the key;
        /// the accessor name drops only the underscore.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetIntelligentObjectInstanceNameAction() {
            return ResourceManager.GetString("Action_SetIntelligentObjectInstanceNameAction", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetLayerLocked() {
            return ResourceManager.GetString("Action_SetLayerLocked", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetLayerVisible() {
            return ResourceManager.GetString("Action_SetLayerVisible", resourceCulture);
        }

        /// <summary>
        /// Setting and unsetting a property as key use two separate entries,
        /// Action_SetPropertyAsKey here and Action_UnsetPropertyAsKey further down. The same split
        /// applies to states, so the text for each direction can be worded on its own.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetPropertyAsKey() {
            return ResourceManager.GetString("Action_SetPropertyAsKey", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStartingDateTime() {
            return ResourceManager.GetString("Action_SetStartingDateTime", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStateAsKey() {
            return ResourceManager.GetString("Action_SetStateAsKey", resourceCulture);
        }

        /// <summary>
        /// Nine status-unit keys follow, one per kind of quantity: area flow rate, area, length,
        /// mass flow rate, mass, rate, time, volume flow rate and volume. No accessor builds a key
        /// from a unit name at run time, so a new unit kind needs its own resource entry and its
        /// own accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusAreaFlowRateUnits() {
            return ResourceManager.GetString("Action_SetStatusAreaFlowRateUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusAreaUnits() {
            return ResourceManager.GetString("Action_SetStatusAreaUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusLengthUnits() {
            return ResourceManager.GetString("Action_SetStatusLengthUnits", resourceCulture);
        }

        /// <summary>
        /// Mass and mass flow rate are separate keys, just as area and volume each have a plain key
        /// and a flow-rate key. The flow-rate key of a pair is not derived from the plain one.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusMassFlowRateUnits() {
            return ResourceManager.GetString("Action_SetStatusMassFlowRateUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusMassUnits() {
            return ResourceManager.GetString("Action_SetStatusMassUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusRateUnits() {
            return ResourceManager.GetString("Action_SetStatusRateUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusTimeUnits() {
            return ResourceManager.GetString("Action_SetStatusTimeUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusVolumeFlowRateUnits() {
            return ResourceManager.GetString("Action_SetStatusVolumeFlowRateUnits", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSetStatusVolumeUnits() {
            return ResourceManager.GetString("Action_SetStatusVolumeUnits", resourceCulture);
        }

        /// <summary>
        /// Subclassing a model and subclassing a model from a library are two entries. The library
        /// variant's key extends the plain key's text, but it is looked up on its own.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSubclassModel() {
            return ResourceManager.GetString("Action_SubclassModel", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionSubclassModelFromLibrary() {
            return ResourceManager.GetString("Action_SubclassModelFromLibrary", resourceCulture);
        }

        /// <summary>
        /// Training and untraining a neural network model, and updating one from ONNX, each have a
        /// separate Action_ key. These accessors share no wording, so each entry must be translated
        /// by itself.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionTrainNeuralNetworkModel() {
            return ResourceManager.GetString("Action_TrainNeuralNetworkModel", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUnbindExternalDataFromItem() {
            return ResourceManager.GetString("Action_UnbindExternalDataFromItem", resourceCulture);
        }

        /// <summary>
        /// The unprotect action key is independent of the AfterModelProtectMessage key used later;
        /// the two texts are maintained separately.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUnprotectModel() {
            return ResourceManager.GetString("Action_UnprotectModel", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUnsetPropertyAsKey() {
            return ResourceManager.GetString("Action_UnsetPropertyAsKey", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUnsetStateAsKey() {
            return ResourceManager.GetString("Action_UnsetStateAsKey", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUntrainNeuralNetworkModel() {
            return ResourceManager.GetString("Action_UntrainNeuralNetworkModel", resourceCulture);
        }

        /// <summary>
        /// This is the last Action_ entry. The entries from here on use keys ending in suffixes
        /// such as _LongDescription and _ShortDescription, plus some keys with no underscore at
        /// all.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUpdateDefinitionPropertyDefaultsFromInstance() {
            return ResourceManager.GetString("Action_UpdateDefinitionPropertyDefaultsFromInstance", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ActionUpdateNeuralNetworkModelFromOnnx() {
            return ResourceManager.GetString("Action_UpdateNeuralNetworkModelFromOnnx", resourceCulture);
        }

        /// <summary>
        /// Some items have only a long-description key, as here. There is no short-description
        /// accessor for them, so a caller that needs one requires a new resource entry and a new
        /// method.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddAdditionalSymbolLongDescription() {
            return ResourceManager.GetString("AddAdditionalSymbol_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Many items come as a long and short pair, and each half is a separate lookup:
        /// AddBooleanState_LongDescription and AddBooleanState_ShortDescription are stored and
        /// translated independently, with no fallback between them.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddBooleanStateLongDescription() {
            return ResourceManager.GetString("AddBooleanState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddBooleanStateShortDescription() {
            return ResourceManager.GetString("AddBooleanState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddChangeoverMatrixLongDescription() {
            return ResourceManager.GetString("AddChangeoverMatrix_LongDescription", resourceCulture);
        }

        /// <summary>
        /// The state kinds through this section (Boolean, continuous, date-time, discrete, integer,
        /// level, list, string, and the reference states) each have their own pair of keys. None of
        /// the accessors takes the state kind as a parameter.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddContinuousStateLongDescription() {
            return ResourceManager.GetString("AddContinuousState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddContinuousStateShortDescription() {
            return ResourceManager.GetString("AddContinuousState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDashboardReportLongDescription() {
            return ResourceManager.GetString("AddDashboardReport_LongDescription", resourceCulture);
        }

        /// <summary>
        /// This key has no underscore, so the method name equals the key exactly. The other
        /// dashboard key, AddDashboardReport_LongDescription, does use an underscore, so the two
        /// spellings cannot be derived from each other.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDashboardTitle() {
            return ResourceManager.GetString("AddDashboardTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDataTableLongDescription() {
            return ResourceManager.GetString("AddDataTable_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDataTableShortDescription() {
            return ResourceManager.GetString("AddDataTable_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Under the same prefix this key uses an underscore, while the Prompt and Title keys that
        /// follow do not. GetString therefore looks up AddDataTablesFromSchemaTitle, not
        /// AddDataTablesFromSchema_Title, so each literal must be copied exactly from the resource
        /// entry rather than rebuilt from a pattern.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDataTablesFromSchemaShortDescription() {
            return ResourceManager.GetString("AddDataTablesFromSchema_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDataTablesFromSchemaPrompt() {
            return ResourceManager.GetString("AddDataTablesFromSchemaPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDataTablesFromSchemaTitle() {
            return ResourceManager.GetString("AddDataTablesFromSchemaTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDateTimeStateLongDescription() {
            return ResourceManager.GetString("AddDateTimeState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDateTimeStateShortDescription() {
            return ResourceManager.GetString("AddDateTimeState_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Day pattern, work schedule and table work schedule each have their own long-description
        /// key, found in separate places because the entries follow key order.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDayPatternLongDescription() {
            return ResourceManager.GetString("AddDayPattern_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDiscreteStateLongDescription() {
            return ResourceManager.GetString("AddDiscreteState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddDiscreteStateShortDescription() {
            return ResourceManager.GetString("AddDiscreteState_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Element reference properties and element reference states have different keys. A
        /// property has only a long-description entry, while a state has both a long and a short
        /// entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddElementReferencePropertyLongDescription() {
            return ResourceManager.GetString("AddElementReferenceProperty_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddElementReferenceStateLongDescription() {
            return ResourceManager.GetString("AddElementReferenceState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddElementReferenceStateShortDescription() {
            return ResourceManager.GetString("AddElementReferenceState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddEventLongDescription() {
            return ResourceManager.GetString("AddEvent_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddEventShortDescription() {
            return ResourceManager.GetString("AddEvent_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Experiment constraints and experiment responses each have only a long-description key
        /// here.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddExperimentConstraintLongDescription() {
            return ResourceManager.GetString("AddExperimentConstraint_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddExperimentResponseLongDescription() {
            return ResourceManager.GetString("AddExperimentResponse_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddExpressionFunctionLongDescription() {
            return ResourceManager.GetString("AddExpressionFunction_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddExpressionFunctionShortDescription() {
            return ResourceManager.GetString("AddExpressionFunction_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddFeedforwardNeuralNetworkModelLongDescription() {
            return ResourceManager.GetString("AddFeedforwardNeuralNetworkModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddFeedforwardNeuralNetworkModelShortDescription() {
            return ResourceManager.GetString("AddFeedforwardNeuralNetworkModel_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Foreign-key states and the later table foreign-key property have separate keys, so
        /// changing one wording leaves the other untouched.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddForeignKeyStateLongDescription() {
            return ResourceManager.GetString("AddForeignKeyState_LongDescription", resourceCulture);
        }

        /// <summary>
        /// This key has two underscores, and both are removed in the method name:
        /// AddGridDataAddInConfiguration_Error_NameMustBeUnique becomes
        /// AddGridDataAddInConfigurationErrorNameMustBeUnique. Under this rule the keys A_B_C and
        /// AB_C would both map to the method name ABC, so two such keys could not each have an
        /// accessor.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddGridDataAddInConfigurationErrorNameMustBeUnique() {
            return ResourceManager.GetString("AddGridDataAddInConfiguration_Error_NameMustBeUnique", resourceCulture);
        }

        /// <summary>
        /// This accessor and the uniqueness one above share the prefix
        /// AddGridDataAddInConfiguration_Error_. The accessors only return text; checking a name's
        /// uniqueness or its characters happens in whatever code calls them.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddGridDataAddInConfigurationErrorNameMustHaveCharacters() {
            return ResourceManager.GetString("AddGridDataAddInConfiguration_Error_NameMustHaveCharacters", resourceCulture);
        }

        /// <summary>
        /// These Prompt and Title keys for the same dialog have no underscore, unlike the error
        /// keys just above.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddGridDataAddInConfigurationPrompt() {
            return ResourceManager.GetString("AddGridDataAddInConfigurationPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddGridDataAddInConfigurationTitle() {
            return ResourceManager.GetString("AddGridDataAddInConfigurationTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddGridDataConfigurationLongDescription() {
            return ResourceManager.GetString("AddGridDataConfiguration_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Input parameters come in three forms (distribution, expression, table column), each with
        /// a long and short key. There is no shared input-parameter text they fall back on.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddInputParameterDistributionLongDescription() {
            return ResourceManager.GetString("AddInputParameterDistribution_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddInputParameterDistributionShortDescription() {
            return ResourceManager.GetString("AddInputParameterDistribution_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddInputParameterExpressionLongDescription() {
            return ResourceManager.GetString("AddInputParameterExpression_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddInputParameterExpressionShortDescription() {
            return ResourceManager.GetString("AddInputParameterExpression_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddInputParameterTableColumnLongDescription() {
            return ResourceManager.GetString("AddInputParameterTableColumn_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddInputParameterTableColumnShortDescription() {
            return ResourceManager.GetString("AddInputParameterTableColumn_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddIntegerStateLongDescription() {
            return ResourceManager.GetString("AddIntegerState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddIntegerStateShortDescription() {
            return ResourceManager.GetString("AddIntegerState_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// This entry sits between AddIntegerState and AddLayer because the entries follow key
        /// order without regard to letter case. The order only eases finding entries and has no
        /// effect at run time.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AdditionalImportInformation() {
            return ResourceManager.GetString("AdditionalImportInformation", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddLayerLongDescription() {
            return ResourceManager.GetString("AddLayer_LongDescription", resourceCulture);
        }

        /// <summary>
        /// The key AddLayer_Title yields the method name AddLayerTitle. A resource key spelled
        /// AddLayerTitle would need the same method name, so only one of the two could have an
        /// accessor in this class.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddLayerTitle() {
            return ResourceManager.GetString("AddLayer_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddLevelStateLongDescription() {
            return ResourceManager.GetString("AddLevelState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddLevelStateShortDescription() {
            return ResourceManager.GetString("AddLevelState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddListReferenceStateLongDescription() {
            return ResourceManager.GetString("AddListReferenceState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddListReferenceStateShortDescription() {
            return ResourceManager.GetString("AddListReferenceState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddListStateLongDescription() {
            return ResourceManager.GetString("AddListState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddListStateShortDescription() {
            return ResourceManager.GetString("AddListState_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Log expressions, lookup tables, rate tables and sequence tables each have their own key.
        /// Only the sequence table here also has a short-description key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddLogExpressionLongDescription() {
            return ResourceManager.GetString("AddLogExpression_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddLookupTableLongDescription() {
            return ResourceManager.GetString("AddLookupTable_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Named pivot views and named views have separate long-description keys. The named-view
        /// dialog title that follows uses AddNamedViewTitle, with no underscore, so its key does
        /// not follow the _LongDescription style of its neighbours.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNamedPivotViewLongDescription() {
            return ResourceManager.GetString("AddNamedPivotView_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNamedViewLongDescription() {
            return ResourceManager.GetString("AddNamedView_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNamedViewTitle() {
            return ResourceManager.GetString("AddNamedViewTitle", resourceCulture);
        }

        /// <summary>
        /// A plain neural network model key sits beside the feedforward and ONNX variants. Each
        /// variant text is looked up by itself, and none of them is built from the plain one.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNeuralNetworkModelLongDescription() {
            return ResourceManager.GetString("AddNeuralNetworkModel_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Agent, entity, fixed, link, node and transporter models each have a long and short key,
        /// and the generic AddNewModel pair is separate again. An accessor for a new model kind
        /// needs both resource entries if both texts are wanted.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewAgentModelLongDescription() {
            return ResourceManager.GetString("AddNewAgentModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewAgentModelShortDescription() {
            return ResourceManager.GetString("AddNewAgentModel_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewEntityModelLongDescription() {
            return ResourceManager.GetString("AddNewEntityModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewEntityModelShortDescription() {
            return ResourceManager.GetString("AddNewEntityModel_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewExperimentLongDescription() {
            return ResourceManager.GetString("AddNewExperiment_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewFixedModelLongDescription() {
            return ResourceManager.GetString("AddNewFixedModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewFixedModelShortDescription() {
            return ResourceManager.GetString("AddNewFixedModel_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewLinkModelLongDescription() {
            return ResourceManager.GetString("AddNewLinkModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewLinkModelShortDescription() {
            return ResourceManager.GetString("AddNewLinkModel_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewMaterialLongDescription() {
            return ResourceManager.GetString("AddNewMaterial_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewMaterialShortDescription() {
            return ResourceManager.GetString("AddNewMaterial_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewModelLongDescription() {
            return ResourceManager.GetString("AddNewModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewModelShortDescription() {
            return ResourceManager.GetString("AddNewModel_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewNodeModelLongDescription() {
            return ResourceManager.GetString("AddNewNodeModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewNodeModelShortDescription() {
            return ResourceManager.GetString("AddNewNodeModel_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// The path decorator has a long-description key only, so no short text for it can be
        /// fetched through this class.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewPathDecoratorLongDescription() {
            return ResourceManager.GetString("AddNewPathDecorator_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewTransporterModelLongDescription() {
            return ResourceManager.GetString("AddNewTransporterModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNewTransporterModelShortDescription() {
            return ResourceManager.GetString("AddNewTransporterModel_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Node, object and transporter lists, and the string list, each have only a
        /// long-description key.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddNodeListLongDescription() {
            return ResourceManager.GetString("AddNodeList_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddObjectListLongDescription() {
            return ResourceManager.GetString("AddObjectList_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddObjectReferencePropertyLongDescription() {
            return ResourceManager.GetString("AddObjectReferenceProperty_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddObjectReferenceStateLongDescription() {
            return ResourceManager.GetString("AddObjectReferenceState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddObjectReferenceStateShortDescription() {
            return ResourceManager.GetString("AddObjectReferenceState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddOnnxNeuralNetworkModelLongDescription() {
            return ResourceManager.GetString("AddOnnxNeuralNetworkModel_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddOnnxNeuralNetworkModelShortDescription() {
            return ResourceManager.GetString("AddOnnxNeuralNetworkModel_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// The output table has both long and short keys, unlike most other table kinds in this
        /// class.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddOutputTableLongDescription() {
            return ResourceManager.GetString("AddOutputTable_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddOutputTableShortDescription() {
            return ResourceManager.GetString("AddOutputTable_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddProcessLongDescription() {
            return ResourceManager.GetString("AddProcess_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddRateTableLongDescription() {
            return ResourceManager.GetString("AddRateTable_LongDescription", resourceCulture);
        }

        /// <summary>
        /// These keys use _Description and _Title rather than _LongDescription, so their names do
        /// not follow the description pattern used nearby.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddRemoveExplicitReferencesDescription() {
            return ResourceManager.GetString("AddRemoveExplicitReferences_Description", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddRemoveExplicitReferencesTitle() {
            return ResourceManager.GetString("AddRemoveExplicitReferences_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddRepeatGroupLongDescription() {
            return ResourceManager.GetString("AddRepeatGroup_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddSequenceTableLongDescription() {
            return ResourceManager.GetString("AddSequenceTable_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddSequenceTableShortDescription() {
            return ResourceManager.GetString("AddSequenceTable_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStandardPropertyLongDescription() {
            return ResourceManager.GetString("AddStandardProperty_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Prompt and Title for adding a state to a model are keys without underscores, so the
        /// method names equal the keys.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStateToModelPrompt() {
            return ResourceManager.GetString("AddStateToModelPrompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStateToModelTitle() {
            return ResourceManager.GetString("AddStateToModelTitle", resourceCulture);
        }

        /// <summary>
        /// The stock quant reference and stock reservation reference states each have both long and
        /// short keys, like the other reference states.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStockQuantReferenceStateLongDescription() {
            return ResourceManager.GetString("AddStockQuantReferenceState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStockQuantReferenceStateShortDescription() {
            return ResourceManager.GetString("AddStockQuantReferenceState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStockReservationReferenceStateLongDescription() {
            return ResourceManager.GetString("AddStockReservationReferenceState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStockReservationReferenceStateShortDescription() {
            return ResourceManager.GetString("AddStockReservationReferenceState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStringListLongDescription() {
            return ResourceManager.GetString("AddStringList_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStringStateLongDescription() {
            return ResourceManager.GetString("AddStringState_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddStringStateShortDescription() {
            return ResourceManager.GetString("AddStringState_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTableForeignKeyPropertyLongDescription() {
            return ResourceManager.GetString("AddTableForeignKeyProperty_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTableReportLongDescription() {
            return ResourceManager.GetString("AddTableReport_LongDescription", resourceCulture);
        }

        /// <summary>
        /// This label key is separate from the table report title and long description. A caller
        /// that wants different text when a model has no tables chooses this accessor itself;
        /// nothing here tests for that condition.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTableReportNoTablesInModelLabel() {
            return ResourceManager.GetString("AddTableReportNoTablesInModelLabel", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTableReportTitle() {
            return ResourceManager.GetString("AddTableReportTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTableTargetLongDescription() {
            return ResourceManager.GetString("AddTableTarget_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTableWorkScheduleLongDescription() {
            return ResourceManager.GetString("AddTableWorkSchedule_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTokenLongDescription() {
            return ResourceManager.GetString("AddToken_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddTransporterListLongDescription() {
            return ResourceManager.GetString("AddTransporterList_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AddWorkScheduleLongDescription() {
            return ResourceManager.GetString("AddWorkSchedule_LongDescription", resourceCulture);
        }

        /// <summary>
        /// The AdvancedAnimation_Title key keeps its underscore before Title, unlike
        /// ApplicationSettingsTitle and AddTableReportTitle, which have none.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AdvancedAnimationTitle() {
            return ResourceManager.GetString("AdvancedAnimation_Title", resourceCulture);
        }

        /// <summary>
        /// The message is returned as stored, with nothing inserted into it. If the resource text
        /// has placeholders, the caller must fill them in, for example with string.Format.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AfterModelProtectMessage() {
            return ResourceManager.GetString("AfterModelProtectMessage", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AlwaysVerticallyOrientEntitiesOnLinkLongDescription() {
            return ResourceManager.GetString("AlwaysVerticallyOrientEntitiesOnLink_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AnimateNodeParkingQueueLongDescription() {
            return ResourceManager.GetString("AnimateNodeParkingQueue_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Animation frame time and animation speed have separate long-description keys.
        /// Action_SetAnimationSpeed above is a third, independent entry.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AnimationFrameTimeLongDescription() {
            return ResourceManager.GetString("AnimationFrameTime_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AnimationSpeedLongDescription() {
            return ResourceManager.GetString("AnimationSpeed_LongDescription", resourceCulture);
        }

        /// <summary>
        /// The hint and title for application settings are two lookups. A screen that shows both
        /// makes two calls, and each call reads resourceCulture again.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplicationSettingsHint() {
            return ResourceManager.GetString("ApplicationSettingsHint", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplicationSettingsTitle() {
            return ResourceManager.GetString("ApplicationSettingsTitle", resourceCulture);
        }

        /// <summary>
        /// Dashboard and table report traits each have a long and short key. The two report kinds
        /// share no text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyActiveDashboardReportTraitsLongDescription() {
            return ResourceManager.GetString("ApplyActiveDashboardReportTraits_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyActiveDashboardReportTraitsShortDescription() {
            return ResourceManager.GetString("ApplyActiveDashboardReportTraits_ShortDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyActiveTableReportTraitsLongDescription() {
            return ResourceManager.GetString("ApplyActiveTableReportTraits_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyActiveTableReportTraitsShortDescription() {
            return ResourceManager.GetString("ApplyActiveTableReportTraits_ShortDescription", resourceCulture);
        }

        /// <summary>
        /// Export and import binding menu headers are separate keys, so the menu text for each
        /// direction is translated on its own.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyExistingExportBindingMenuHeader() {
            return ResourceManager.GetString("ApplyExistingExportBindingMenuHeader", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyExistingImportBindingMenuHeader() {
            return ResourceManager.GetString("ApplyExistingImportBindingMenuHeader", resourceCulture);
        }

        /// <summary>
        /// Applying a material colour and applying a selected material use two long-description
        /// keys, separate from the AddNewMaterial pair.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplyMaterialColorLongDescription() {
            return ResourceManager.GetString("ApplyMaterialColor_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string ApplySelectedMaterialLongDescription() {
            return ResourceManager.GetString("ApplySelectedMaterial_LongDescription", resourceCulture);
        }

        /// <summary>
        /// The Ask keys that follow hold question text only. These accessors do not show a dialog
        /// or read an answer; the caller does both.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskApplyCameraToNamedView() {
            return ResourceManager.GetString("AskApplyCameraToNamedView", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskCloneObject() {
            return ResourceManager.GetString("AskCloneObject", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskConvertAndOpenOldFile() {
            return ResourceManager.GetString("AskConvertAndOpenOldFile", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskImportLargeGeometry() {
            return ResourceManager.GetString("AskImportLargeGeometry", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskOpenBackupCopyOfProject() {
            return ResourceManager.GetString("AskOpenBackupCopyOfProject", resourceCulture);
        }

        /// <summary>
        /// The two button-caption keys use the words IndoCurrentSoftware, while the question key
        /// below them uses IntoCurrentSoftware. Each literal is looked up exactly as written, so a
        /// search by one prefix will not find the others, and each entry must be matched to the
        /// resources by hand.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskOpenOlderProjectIndoCurrentSoftwareNoButtonText() {
            return ResourceManager.GetString("AskOpenOlderProjectIndoCurrentSoftwareNoButtonText", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskOpenOlderProjectIndoCurrentSoftwareYesButtonText() {
            return ResourceManager.GetString("AskOpenOlderProjectIndoCurrentSoftwareYesButtonText", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskOpenOlderProjectIntoCurrentSoftware() {
            return ResourceManager.GetString("AskOpenOlderProjectIntoCurrentSoftware", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskRemoveNamedView() {
            return ResourceManager.GetString("AskRemoveNamedView", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskSaveCurrentProject() {
            return ResourceManager.GetString("AskSaveCurrentProject", resourceCulture);
        }

        /// <summary>
        /// This text is returned without the project name put into it. The caller has to combine
        /// the two, as it also does for the plain AskSaveCurrentProject text.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskSaveCurrentProjectWithName() {
            return ResourceManager.GetString("AskSaveCurrentProjectWithName", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskSaveForEveryoneToOpen() {
            return ResourceManager.GetString("AskSaveForEveryoneToOpen", resourceCulture);
        }

        /// <summary>
        /// The debug-save prompt is independent of the other save prompts. Each Ask key is its own
        /// entry with no shared fallback.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AskSaveProjectToHelpDebug() {
            return ResourceManager.GetString("AskSaveProjectToHelpDebug", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AssociatedObjectWatchNodeName() {
            return ResourceManager.GetString("AssociatedObjectWatchNodeName", resourceCulture);
        }

        /// <summary>
        /// The Prompt and Title keys for available animations both keep an underscore, so their
        /// method names drop it: AvailableAnimations_Prompt becomes AvailableAnimationsPrompt.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AvailableAnimationsPrompt() {
            return ResourceManager.GetString("AvailableAnimations_Prompt", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AvailableAnimationsTitle() {
            return ResourceManager.GetString("AvailableAnimations_Title", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string AvailableSchemasCaption() {
            return ResourceManager.GetString("AvailableSchemasCaption", resourceCulture);
        }

        /// <summary>
        /// The paste-error text is fetched like any other entry. The accessor does not inspect the
        /// pasted data, so deciding when paste input is bad happens in the calling code.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BadXmlPaste() {
            return ResourceManager.GetString("BadXmlPaste", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BarAndStackedHeader() {
            return ResourceManager.GetString("BarAndStackedHeader", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BarTitleLongDescription() {
            return ResourceManager.GetString("BarTitle_LongDescription", resourceCulture);
        }

        /// <summary>
        /// The chart title is returned as plain text. Any values shown with the chart must be added
        /// by the caller.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BenefitOfAdditionalSamplesChartTitle() {
            return ResourceManager.GetString("BenefitOfAdditionalSamplesChartTitle", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BindingOptionsLongDescription() {
            return ResourceManager.GetString("BindingOptions_LongDescription", resourceCulture);
        }

        /// <summary>
        /// Binding to an external input node and to an external output node use two keys, so the
        /// text for each direction can differ, apart from the BindingOptions entry above them.
        /// </summary>
        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BindToExternalInputNodeLongDescription() {
            return ResourceManager.GetString("BindToExternalInputNode_LongDescription", resourceCulture);
        }

        [global::System.Runtime.CompilerServices.SpecialName()]
        internal static string BindToExternalOutputNodeLongDescription() {
            return ResourceManager.GetString("BindToExternalOutputNode_LongDescription", resourceCulture);
        }
    }
}
