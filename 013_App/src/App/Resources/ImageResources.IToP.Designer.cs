#pragma warning disable 1591

namespace App.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class ImageResources {
        
        internal static global::System.Drawing.Bitmap InputAnalysisViewSmall {
            get {
                object obj = Manager.GetObject("InputAnalysisViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterDistributionLarge {
            get {
                object obj = Manager.GetObject("InputParameterDistributionLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterDistributionSmall {
            get {
                object obj = Manager.GetObject("InputParameterDistributionSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterLarge {
            get {
                object obj = Manager.GetObject("InputParameterLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterSmall {
            get {
                object obj = Manager.GetObject("InputParameterSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterTableColumnLarge {
            get {
                object obj = Manager.GetObject("InputParameterTableColumnLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterTableColumnSmall {
            get {
                object obj = Manager.GetObject("InputParameterTableColumnSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterViewLarge {
            get {
                object obj = Manager.GetObject("InputParameterViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputParameterViewSmall {
            get {
                object obj = Manager.GetObject("InputParameterViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputSensitivityViewLarge {
            get {
                object obj = Manager.GetObject("InputSensitivityViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputSensitivityViewSmall {
            get {
                object obj = Manager.GetObject("InputSensitivityViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputUncertaintyViewLarge {
            get {
                object obj = Manager.GetObject("InputUncertaintyViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InputUncertaintyViewSmall {
            get {
                object obj = Manager.GetObject("InputUncertaintyViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InsertNodeIntoLinkLarge {
            get {
                object obj = Manager.GetObject("InsertNodeIntoLinkLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InsertNodeIntoLinkSmall {
            get {
                object obj = Manager.GetObject("InsertNodeIntoLinkSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InsertTableRowLarge {
            get {
                object obj = Manager.GetObject("InsertTableRowLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InsertTableRowSmall {
            get {
                object obj = Manager.GetObject("InsertTableRowSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap IntegerStateLarge {
            get {
                object obj = Manager.GetObject("IntegerStateLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap IntegerStateSmall {
            get {
                object obj = Manager.GetObject("IntegerStateSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InteractiveLogsViewLarge {
            get {
                object obj = Manager.GetObject("InteractiveLogsViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InteractiveLogsViewSmall {
            get {
                object obj = Manager.GetObject("InteractiveLogsViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InventoryElementLarge {
            get {
                object obj = Manager.GetObject("InventoryElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InventoryElementSmall {
            get {
                object obj = Manager.GetObject("InventoryElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InventoryReviewLogViewLarge {
            get {
                object obj = Manager.GetObject("InventoryReviewLogViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap InventoryReviewLogViewSmall {
            get {
                object obj = Manager.GetObject("InventoryReviewLogViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LevelStateLarge {
            get {
                object obj = Manager.GetObject("LevelStateLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LevelStateSmall {
            get {
                object obj = Manager.GetObject("LevelStateSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string LicenseFileFilter {
            get {
                return Manager.GetString("LicenseFileFilter", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap LineStylesLarge {
            get {
                object obj = Manager.GetObject("LineStylesLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LineStylesSmall {
            get {
                object obj = Manager.GetObject("LineStylesSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LinkModelLarge {
            get {
                object obj = Manager.GetObject("LinkModelLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LinkModelSmall {
            get {
                object obj = Manager.GetObject("LinkModelSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListDataViewLarge {
            get {
                object obj = Manager.GetObject("ListDataViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListDataViewSmall {
            get {
                object obj = Manager.GetObject("ListDataViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListReferenceStateLarge {
            get {
                object obj = Manager.GetObject("ListReferenceStateLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListReferenceStateSmall {
            get {
                object obj = Manager.GetObject("ListReferenceStateSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListStateLarge {
            get {
                object obj = Manager.GetObject("ListStateLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListStateSmall {
            get {
                object obj = Manager.GetObject("ListStateSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string LoadingLibrary {
            get {
                return Manager.GetString("LoadingLibrary", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap LockSmall {
            get {
                object obj = Manager.GetObject("LockSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LookupTableLarge {
            get {
                object obj = Manager.GetObject("LookupTableLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap LookupTableSmall {
            get {
                object obj = Manager.GetObject("LookupTableSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ManageNamedPivotViewsLarge {
            get {
                object obj = Manager.GetObject("ManageNamedPivotViewsLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ManageNamedPivotViewsSmall {
            get {
                object obj = Manager.GetObject("ManageNamedPivotViewsSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ManageNamedViewsLarge {
            get {
                object obj = Manager.GetObject("ManageNamedViewsLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ManageNamedViewsSmall {
            get {
                object obj = Manager.GetObject("ManageNamedViewsSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MapiSendMailFailureMessage {
            get {
                return Manager.GetString("MAPISendMailFailureMessage", resourceCulture);
            }
        }
        
        internal static string MapiSendMailFailureTitle {
            get {
                return Manager.GetString("MAPISendMailFailureTitle", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap MaterialElementLarge {
            get {
                object obj = Manager.GetObject("MaterialElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MaterialElementSmall {
            get {
                object obj = Manager.GetObject("MaterialElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MaterialUsageLogViewLarge {
            get {
                object obj = Manager.GetObject("MaterialUsageLogViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MaterialUsageLogViewSmall {
            get {
                object obj = Manager.GetObject("MaterialUsageLogViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MathLarge {
            get {
                object obj = Manager.GetObject("MathLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MathSmall {
            get {
                object obj = Manager.GetObject("MathSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsEntitiesViewLarge {
            get {
                object obj = Manager.GetObject("MBDSEntitiesViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsEntitiesViewSmall {
            get {
                object obj = Manager.GetObject("MBDSEntitiesViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsLogsViewLarge {
            get {
                object obj = Manager.GetObject("MBDSLogsViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsLogsViewSmall {
            get {
                object obj = Manager.GetObject("MBDSLogsViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsResourcesViewLarge {
            get {
                object obj = Manager.GetObject("MBDSResourcesViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsResourcesViewSmall {
            get {
                object obj = Manager.GetObject("MBDSResourcesViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsResultsViewLarge {
            get {
                object obj = Manager.GetObject("MbdsResultsViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsResultsViewSmall {
            get {
                object obj = Manager.GetObject("MBDSResultsViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsTableViewLarge {
            get {
                object obj = Manager.GetObject("MBDSTableViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsTableViewSmall {
            get {
                object obj = Manager.GetObject("MBDSTableViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsViewLarge {
            get {
                object obj = Manager.GetObject("MBDSViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MbdsViewSmall {
            get {
                object obj = Manager.GetObject("MBDSViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MessageBoxDontShowThisAgainText {
            get {
                return Manager.GetString("MessageBox_DontShowThisAgain_Text", resourceCulture);
            }
        }
        
        internal static string MessageBoxTitleError {
            get {
                return Manager.GetString("MessageBoxTitle_Error", resourceCulture);
            }
        }
        
        internal static string MessageBoxTitleInformation {
            get {
                return Manager.GetString("MessageBoxTitle_Information", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap ModelingHelperAddInLarge {
            get {
                object obj = Manager.GetObject("ModelingHelperAddInLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ModelingHelperAddInSmall {
            get {
                object obj = Manager.GetObject("ModelingHelperAddInSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ModelLocationLarge {
            get {
                object obj = Manager.GetObject("ModelLocationLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ModelLocationSmall {
            get {
                object obj = Manager.GetObject("ModelLocationSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ModelsViewLarge {
            get {
                object obj = Manager.GetObject("ModelsViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ModelsViewSmall {
            get {
                object obj = Manager.GetObject("ModelsViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MonitorElementLarge {
            get {
                object obj = Manager.GetObject("MonitorElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MonitorElementSmall {
            get {
                object obj = Manager.GetObject("MonitorElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveDownLarge {
            get {
                object obj = Manager.GetObject("MoveDownLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveDownSmall {
            get {
                object obj = Manager.GetObject("MoveDownSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableColumnLeftLarge {
            get {
                object obj = Manager.GetObject("MoveTableColumnLeftLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableColumnLeftSmall {
            get {
                object obj = Manager.GetObject("MoveTableColumnLeftSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableColumnRightLarge {
            get {
                object obj = Manager.GetObject("MoveTableColumnRightLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableColumnRightSmall {
            get {
                object obj = Manager.GetObject("MoveTableColumnRightSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableStateLeftLarge {
            get {
                object obj = Manager.GetObject("MoveTableStateLeftLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableStateLeftSmall {
            get {
                object obj = Manager.GetObject("MoveTableStateLeftSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableStateRightLarge {
            get {
                object obj = Manager.GetObject("MoveTableStateRightLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveTableStateRightSmall {
            get {
                object obj = Manager.GetObject("MoveTableStateRightSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveToLayerLarge {
            get {
                object obj = Manager.GetObject("MoveToLayerLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveToLayerSmall {
            get {
                object obj = Manager.GetObject("MoveToLayerSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveUpLarge {
            get {
                object obj = Manager.GetObject("MoveUpLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap MoveUpSmall {
            get {
                object obj = Manager.GetObject("MoveUpSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NetworkElementLarge {
            get {
                object obj = Manager.GetObject("NetworkElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NetworkElementSmall {
            get {
                object obj = Manager.GetObject("NetworkElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NeuralNetworkElementLarge {
            get {
                object obj = Manager.GetObject("NeuralNetworkElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NeuralNetworkElementSmall {
            get {
                object obj = Manager.GetObject("NeuralNetworkElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NeuralNetworkModelLarge {
            get {
                object obj = Manager.GetObject("NeuralNetworkModelLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NeuralNetworkModelSmall {
            get {
                object obj = Manager.GetObject("NeuralNetworkModelSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NewProjectFromTemplateLarge {
            get {
                object obj = Manager.GetObject("NewProjectFromTemplateLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NewProjectFromTemplateSmall {
            get {
                object obj = Manager.GetObject("NewProjectFromTemplateSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NewProjectLarge {
            get {
                object obj = Manager.GetObject("NewProjectLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NewProjectSmall {
            get {
                object obj = Manager.GetObject("NewProjectSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NewSettingsInformation {
            get {
                return Manager.GetString("NewSettingsInformation", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeLinkMergeTypeMergeLarge {
            get {
                object obj = Manager.GetObject("NodeLinkMergeTypeMergeLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeLinkMergeTypeMergeSmall {
            get {
                object obj = Manager.GetObject("NodeLinkMergeTypeMergeSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeLinkMergeTypeNoneLarge {
            get {
                object obj = Manager.GetObject("NodeLinkMergeTypeNoneLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeLinkMergeTypeNoneSmall {
            get {
                object obj = Manager.GetObject("NodeLinkMergeTypeNoneSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeListLarge {
            get {
                object obj = Manager.GetObject("NodeListLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeListSmall {
            get {
                object obj = Manager.GetObject("NodeListSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeModelLarge {
            get {
                object obj = Manager.GetObject("NodeModelLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap NodeModelSmall {
            get {
                object obj = Manager.GetObject("NodeModelSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectListLarge {
            get {
                object obj = Manager.GetObject("ObjectListLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectListSmall {
            get {
                object obj = Manager.GetObject("ObjectListSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectListWindowLarge {
            get {
                object obj = Manager.GetObject("ObjectListWindowLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectListWindowSmall {
            get {
                object obj = Manager.GetObject("ObjectListWindowSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ObjectListWindowTitle {
            get {
                return Manager.GetString("ObjectListWindowTitle", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectPropertyLarge {
            get {
                object obj = Manager.GetObject("ObjectPropertyLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectPropertySmall {
            get {
                object obj = Manager.GetObject("ObjectPropertySmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectReferenceStateLarge {
            get {
                object obj = Manager.GetObject("ObjectReferenceStateLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ObjectReferenceStateSmall {
            get {
                object obj = Manager.GetObject("ObjectReferenceStateSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string OkText {
            get {
                return Manager.GetString("OkText", resourceCulture);
            }
        }
        
        internal static string OldFileLoaderMissing {
            get {
                return Manager.GetString("OldFileLoaderMissing", resourceCulture);
            }
        }
        
        internal static string OnnxFileFilter {
            get {
                return Manager.GetString("OnnxFileFilter", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenLibraryLarge {
            get {
                object obj = Manager.GetObject("OpenLibraryLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenLibrarySmall {
            get {
                object obj = Manager.GetObject("OpenLibrarySmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenPortalPlanProjectLarge {
            get {
                object obj = Manager.GetObject("OpenPortalPlanProjectLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenPortalPlanProjectSmall {
            get {
                object obj = Manager.GetObject("OpenPortalPlanProjectSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenProjectLarge {
            get {
                object obj = Manager.GetObject("OpenProjectLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenProjectSmall {
            get {
                object obj = Manager.GetObject("OpenProjectSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenScriptDataFolderLarge {
            get {
                object obj = Manager.GetObject("OpenScriptDataFolderLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenScriptDataFolderSmall {
            get {
                object obj = Manager.GetObject("OpenScriptDataFolderSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenWebSiteToDownloadExternalSymbolLarge {
            get {
                object obj = Manager.GetObject("OpenWebSiteToDownloadExternalSymbolLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OpenWebSiteToDownloadExternalSymbolSmall {
            get {
                object obj = Manager.GetObject("OpenWebSiteToDownloadExternalSymbolSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OperationElementLarge {
            get {
                object obj = Manager.GetObject("OperationElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OperationElementSmall {
            get {
                object obj = Manager.GetObject("OperationElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OutputStatsElementLarge {
            get {
                object obj = Manager.GetObject("OutputStatsElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OutputStatsElementSmall {
            get {
                object obj = Manager.GetObject("OutputStatsElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OutputWindowLarge {
            get {
                object obj = Manager.GetObject("OutputWindowLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OutputWindowSmall {
            get {
                object obj = Manager.GetObject("OutputWindowSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string OutputWindowTitle {
            get {
                return Manager.GetString("OutputWindowTitle", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap OverrideProcessLarge {
            get {
                object obj = Manager.GetObject("OverrideProcessLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OverrideProcessSmall {
            get {
                object obj = Manager.GetObject("OverrideProcessSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PasteLarge {
            get {
                object obj = Manager.GetObject("PasteLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PasteSmall {
            get {
                object obj = Manager.GetObject("PasteSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PathDecoratorFileFilter {
            get {
                return Manager.GetString("PathDecoratorFileFilter", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap PathDecoratorRepeatingPartSmall {
            get {
                object obj = Manager.GetObject("PathDecoratorRepeatingPartSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathDecoratorRepeatPartLarge {
            get {
                object obj = Manager.GetObject("PathDecoratorRepeatPartLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathDecoratorsViewLarge {
            get {
                object obj = Manager.GetObject("PathDecoratorsViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathDecoratorsViewSmall {
            get {
                object obj = Manager.GetObject("PathDecoratorsViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathDecoratorViewLarge {
            get {
                object obj = Manager.GetObject("PathDecoratorViewLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathDecoratorViewSmall {
            get {
                object obj = Manager.GetObject("PathDecoratorViewSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathPlannerElementLarge {
            get {
                object obj = Manager.GetObject("PathPlannerElementLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PathPlannerElementSmall {
            get {
                object obj = Manager.GetObject("PathPlannerElementSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap PauseLarge {
            get {
                object obj = Manager.GetObject("PauseLarge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}

#pragma warning restore 1591
