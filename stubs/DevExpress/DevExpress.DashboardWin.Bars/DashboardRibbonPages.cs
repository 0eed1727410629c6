// Stand-in for the dashboard designer's ribbon pages, page groups and contextual categories (DevExpress.DashboardWin.Bars).
namespace DevExpress.DashboardWin.Bars
{
    public class BoundImageToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class BubbleMapToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class CardsToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class ChartLayoutPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ChartLegendPositionPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ChartStylePageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ChartToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class ChoroplethMapToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class ColoringOptionsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class CommonItemDesignRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ContentArrangementRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class DashboardDesignRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class DashboardItemDesignRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
    }

    public class DataRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
    }

    public class DataSourceFilteringRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class DataSourceRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
    }

    public class DataSourceRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class DateFilterInteractivityRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class DateFilterLayoutRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class DateFilterToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class ExtractSourceRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class FederationDataSourceQueryRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class FileRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class FilterElementItemOptionsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class FilterElementToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class FilterElementTypeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class FilteringRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GaugeStyleRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GaugesLabelsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GaugesToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class GeoPointMapClusterizationRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GeoPointMapToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class GridColumnWidthModeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GridFilterRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GridLayoutRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GridStyleRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GridToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class GroupOperationRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class GroupToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class HistoryRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class HomeRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
    }

    public class ImageAlignmentRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ImageOpenRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ImageSizeModeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ImageToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class InsertRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class InteractivitySettingsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ItemOperationRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class MapLegendPositionPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class MapNavigationPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class MapShapeLabelsAttributePageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class MapShapefileRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class MasterFilterRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class MongoDBDataSourceQueryRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PieLabelsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PieMapOptionsPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PieMapToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class PieStyleRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PiesToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class PivotInitialStateRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PivotLayoutRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class PivotToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class QuickAccessHistoryRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class RangeFilterInteractivityRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class RangeFilterSeriesTypeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class RangeFilterToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class ScatterChartLayoutPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ScatterChartLegendPositionPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ScatterChartPointLabelPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class ScatterChartToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class SkinPaletteGalleryRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class SkinsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class SqlDataSourceQueryRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TabContainerOperationRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TabContainerReorderTabsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TabContainerToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class TabPageLayoutRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TabPageOperationRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TabPageToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class TargetDimensionsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TextBoxEditingRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TextBoxEditorRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class TextBoxToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class TreeViewLayoutRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TreeViewOptionsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TreemapGroupLabelsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TreemapLayoutRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TreemapTileLabelsRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }

    public class TreemapToolsRibbonPageCategory : DevExpress.XtraBars.Ribbon.RibbonPageCategory
    {
    }

    public class ViewRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage
    {
    }

    public class WeightedLegendPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup
    {
    }
}
