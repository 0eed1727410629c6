// Stand-in for the dashboard designer's ribbon commands (DevExpress.DashboardWin.Bars): each a bar item of the kind it
// shows as (a button, a check button for an on/off option, a sub-menu, a gallery), and the components that link them.
namespace DevExpress.DashboardWin.Bars
{
    public class AddCalculatedFieldBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class AddFederationQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class AddQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ChangeWeightedLegendTypeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ChartRotateBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ChartShowLegendBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ChartTargetDimensionsArgumentsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ChartTargetDimensionsPointsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ChartTargetDimensionsSeriesBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ChartXAxisSettingsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ChartYAxisSettingsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ChoroplethMapShapeLabelsAttributeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ClearDataSourceFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ClearFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ComboBoxCheckedTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ComboBoxStandardTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ContentArrangeInColumnsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ContentArrangeInRowsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ContentArrangementCountBarItem : DevExpress.XtraBars.BarEditItem
    {
    }

    public class ContentAutoArrangeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ConvertDashboardItemTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertGeoPointMapBaseBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToBoundImageBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToBubbleMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToCardBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToChartBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToChoroplethMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToComboBoxBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToDateFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToFilterElementsBaseBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToGaugeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToGeoPointMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToGridBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToListBoxBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToPieBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToPieMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToPivotBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToRangeFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToScatterChartBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToTextBoxBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToTreeViewBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ConvertToTreemapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class CrossDataSourceFilteringBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DashboardAutomaticUpdatesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DashboardBarController : System.ComponentModel.Component
    {
    }

    public class DashboardColorSchemeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DashboardParametersBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DashboardPopupMenu : DevExpress.XtraBars.PopupMenu
    {
    }

    public class DashboardSkinDropDownButtonItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DashboardSkinPaletteRibbonGalleryBarItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class DashboardSkinsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DashboardTitleBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterArrangementModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterAutoHeightArrangementModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterDatePickerLocationBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterEditDateTimePeriodsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterExactTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterFarDatePickerLocationBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterFromTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterHiddenDatePickerLocationBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterHorizontalArrangementModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterNearDatePickerLocationBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DateFilterRangeTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterToTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DateFilterVerticalArrangementModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DeleteDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteFederationQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteGroupBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteItemBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteMongoDBQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteTabContainerBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DeleteTabPageBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DisplayItemAsTabPageBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class DrillDownBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class DuplicateItemBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditActualColorsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditDataSourceFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditEFDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditExcelDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditExtractOptionsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditExtractSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditExtractSourceConnectionBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditExtractSourceQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditFederationQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditGroupNamesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditItemNamesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditJsonDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditMongoDBConnectionBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditObjectDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditOlapConnectionBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditQueryFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditRulesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditSqlConnectionBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditTabPageNamesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditVisibleDataFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class EditXpoConnectionBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class FileNewBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class FileOpenBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class FileSaveAsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class FileSaveBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class FilterElementEnableSearchBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class FilterElementShowAllValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GalleryChartLegendPositionItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class GalleryChartSeriesTypeItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class GalleryMapLegendPositionItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class GalleryRangeFilterSeriesTypeItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class GalleryScatterChartLegendPositionItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class GalleryWeightedLegendPositionItem : DevExpress.XtraBars.Ribbon.RibbonGalleryBarItem
    {
    }

    public class GaugeShowCaptionsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleFullCircularBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleHalfCircularBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleLeftQuarterCircularBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleLinearHorizontalBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleLinearVerticalBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleRightQuarterCircularBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GaugeStyleThreeForthCircularBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GeoPointMapClusterizationBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class GridAutoFitToContentsColumnWidthModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridAutoFitToGridColumnWidthModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridBandedRowsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridColumnHeadersBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridFilterRowBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridHorizontalLinesBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridMergeCellsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridUpdateTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridVerticalLinesBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GridWordWrapBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GroupIgnoreMasterFilterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class GroupMasterFilterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class IgnoreMasterFiltersBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentBottomCenterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentBottomLeftBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentBottomRightBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentCenterCenterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentCenterLeftBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentCenterRightBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentTopCenterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentTopLeftBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageAlignmentTopRightBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageImportBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ImageLoadBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ImageSizeModeClipBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageSizeModeSqueezeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageSizeModeStretchBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ImageSizeModeZoomBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class InsertBoundImageBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertBubbleMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertCardsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertChartBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertChoroplethMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertComboBoxBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertDateFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertFilterElementSubItem : DevExpress.XtraBars.BarSubItem
    {
    }

    public class InsertGaugesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertGeoPointMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertGeoPointMapBarSubItem : DevExpress.XtraBars.BarSubItem
    {
    }

    public class InsertGridBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertGroupBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertImageBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertImagesBarSubItem : DevExpress.XtraBars.BarSubItem
    {
    }

    public class InsertListBoxBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertPieMapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertPiesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertPivotBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertRangeFilterBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertScatterChartBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertTabContainerBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertTextBoxBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertTreeViewBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class InsertTreemapBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class LayoutOptionsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ListBoxCheckedTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ListBoxRadioTypeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ManageMongoDBQueriesBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ManualGridColumnWidthModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapAfricaBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapAsiaBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapCanadaBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapDefaultShapefileBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapEuropeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapFullExtentBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class MapImportBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class MapLoadBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class MapLockNavigationBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapNorthAmericaBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapShapeTitleAttributeBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class MapShowLegendBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapSouthAmericaBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapUSABarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MapWorldCountriesBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MasterFilterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class MultipleValuesMasterFilterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class NewDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class PieLabelPositionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelPositionInsideBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelPositionOutsideBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelArgumentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsArgumentAndPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsArgumentAndValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsArgumentValueAndPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsNoneBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsValueAndPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsDataLabelsValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsArgumentAndPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsArgumentAndValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsArgumentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsArgumentValueAndPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsNoneBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsValueAndPercentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieLabelsTooltipsValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieMapIsWeightedBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieShowCaptionsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieStyleDonutBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieStylePieBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieTargetDimensionsArgumentsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieTargetDimensionsPointsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieTargetDimensionsSeriesBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PieTooltipsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotAutoExpandColumnBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotAutoExpandRowBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotColumnTotalsPositionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotColumnTotalsPositionFarBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotColumnTotalsPositionNearBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotInitialStateBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class PivotLayoutTypeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotLayoutTypeCompactBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotLayoutTypeTabularBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotResetLayoutOptionsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class PivotRowTotalsPositionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotRowTotalsPositionBottomBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotRowTotalsPositionTopBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotShowColumnGrandTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotShowColumnTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotShowGrandTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotShowRowGrandTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotShowRowTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotShowTotalsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotValuesPositionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotValuesPositionColumnsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class PivotValuesPositionRowsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class QuickAccessRedoBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class QuickAccessUndoBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RangeFilterEditDateTimePeriodsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RedoBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RemoveDataItemsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RenameDataSourceBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RenameFederationQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RenameMongoDBQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class RenameQueryBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ReorderTabsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ScatterChartPointLabelOptionsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ScatterChartRotateBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ScatterChartShowLegendBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ScatterChartXAxisSettingsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ScatterChartYAxisSettingsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ServerModeBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class SetCurrencyCultureBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class ShowGroupCaptionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ShowItemCaptionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class ShowTabPageCaptionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TabPageIgnoreMasterFilterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TabPageMasterFilterBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TextBoxEditTextBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TextBoxEditorBarController : System.ComponentModel.Component
    {
    }

    public class TextBoxInsertFieldBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TransposeItemBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreeViewAutoExpandBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapBottomLeftToTopRightLayoutDirectionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapBottomRightToTopLeftLayoutDirectionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapGroupLabelsArgumentAndValueBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapGroupLabelsArgumentBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapGroupLabelsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapGroupLabelsNoneBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapGroupLabelsValueBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapGroupTooltipsArgumentAndValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapGroupTooltipsArgumentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapGroupTooltipsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapGroupTooltipsNoneBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapGroupTooltipsValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapLayoutDirectionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapSliceAndDiceLayoutAlgorithmBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapSquarifiedLayoutAlgorithmBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapStripedLayoutAlgorithmBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTileLabelsArgumentAndValueBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapTileLabelsArgumentBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapTileLabelsBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapTileLabelsNoneBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapTileLabelsValueBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class TreemapTileTooltipsArgumentAndValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTileTooltipsArgumentBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTileTooltipsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTileTooltipsNoneBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTileTooltipsValueBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTopLeftToBottomRightLayoutDirectionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class TreemapTopRightToBottomLeftLayoutDirectionBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class UndoBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class UpateDataExtractBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class UpdateDataBarItem : DevExpress.XtraBars.BarButtonItem
    {
    }

    public class UseGlobalColorsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class UseLocalColorsBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class WeightedLegendLinearBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class WeightedLegendNestedBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }

    public class WeightedLegendNoneBarItem : DevExpress.XtraBars.BarCheckItem
    {
    }
}
