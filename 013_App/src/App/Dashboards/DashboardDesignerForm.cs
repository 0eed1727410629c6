/*
 * Declares the fields of a WinForms dashboard designer window and builds its visible layout: a
 * DevExpress ribbon docked at the top and a DashboardDesigner control filling the rest of the
 * form. InitializeComponent creates the ribbon, a home page whose file group links the new, open,
 * save and save-as commands, and a chart tools page category whose design page holds the chart
 * layout group. Bar items are first registered in the ribbon's Items collection and then linked
 * into groups, so the groups hold links rather than the items themselves. Ribbon setup is
 * bracketed by ISupportInitialize BeginInit/EndInit, and form layout is suspended until every
 * control is added, so the ribbon and designer are arranged once. Besides the many ribbon,
 * backstage and rich-text editor fields, the class holds a little document state: a byte buffer,
 * the current file path, a modified flag, a map of chart items, a string-keyed data callback,
 * pending data source names and one dashboard data source.
 */
using System;
using System.ComponentModel;
using Dorvetec;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using DevExpress.DashboardCommon.Viewer;
using DevExpress.DataAccess;
using DevExpress.DataAccess.DataFederation;
using DevExpress.DataAccess.Excel;
using DevExpress.DataAccess.Native;
using DevExpress.XtraPrinting.Native;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWin;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Sql;
using Dorvetec.Containers;
using DevExpress.DashboardCommon.Design;
using Dorvetec.DorvetecEnums;
using Microsoft.Data.SqlClient;
using System.Data.Odbc;
using DevExpress.DashboardWin.Bars;
using DevExpress.XtraReports;
using DevExpress.XtraRichEdit.Design;
using Npgsql;
using RichEditUI = DevExpress.XtraRichEdit.UI;
using RichEditFormsDesign = DevExpress.XtraRichEdit.Forms.Design;

namespace App.Dashboards
{
    internal partial class DashboardDesignerForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Raw byte buffer kept by the form. As a reference-type field it starts as null, so any
        /// reader must handle null before taking Length or indexing into it.
        /// </summary>
        byte[] layoutData;
        /// <summary>
        /// Declared as a public field rather than a property, so any code holding the form can read
        /// or overwrite it directly and no change notification runs. It starts as null, so code
        /// that builds dialog defaults or file names from it must allow for a form that has never
        /// been given a path.
        /// </summary>
        public string CurrentFilePath;
        /// <summary>
        /// Starts false, the default for bool, so a newly constructed form reports no unsaved
        /// changes until some code sets it.
        /// </summary>
        bool dashboardModified;
        /// <summary>
        /// Maps string keys to chart dashboard items. It is null until a dictionary is assigned,
        /// and reading an absent key through the Dictionary indexer throws KeyNotFoundException, so
        /// TryGetValue or ContainsKey avoids that failure; adding a key that is already present
        /// with Add throws ArgumentException.
        /// </summary>
        Dictionary<string, DashboardChartItem> chartItems;
        /// <summary>
        /// Callback that takes a string and returns an untyped object. Invoking it while it is null
        /// throws NullReferenceException, and because the result is object, callers must cast or
        /// type-test it; a wrong cast throws InvalidCastException.
        /// </summary>
        Func<string, object> dataProvider;
        /// <summary>
        /// Array of data source names. It is null by default, and an empty array is a different
        /// case from null, so loops over it need a null check first; a zero-length array simply
        /// runs no iterations.
        /// </summary>
        string[] pendingDataSourceNames;
        /// <summary>
        /// Held through the DevExpress IDashboardDataSource interface, so any concrete dashboard
        /// data source kind can be stored here; it is null until assigned.
        /// </summary>
        DevExpress.DashboardCommon.IDashboardDataSource dashboardDataSource;
        /// <summary>
        /// System.ComponentModel.Container created first in InitializeComponent. Disposing a
        /// Container disposes every component added to it, which is how non-visual designer
        /// components are released together with the form.
        /// </summary>
        IContainer components;
        /// <summary>
        /// The DashboardDesigner control that fills the form. InitializeComponent docks it with
        /// Fill and adds it to Controls before the ribbon. WinForms lays out docked controls in
        /// reverse z-order, so the ribbon, added later and therefore further back, is docked to the
        /// top first and the designer receives the remaining client area. Adding the two in the
        /// opposite order would let the designer claim the whole form and sit beneath the ribbon.
        /// </summary>
        DashboardDesigner designer;
        /// <summary>
        /// The ribbon that owns the bar items, pages and page categories. InitializeComponent adds
        /// items to its Items collection before linking them into a group, adds the home page to
        /// Pages and the chart tools category to PageCategories, and docks it to the top. Its setup
        /// runs between BeginInit and EndInit so the ribbon applies the batch of changes together.
        /// </summary>
        DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl;
        /// <summary>
        /// Backstage view of the ribbon's application menu, typed with the DevExpress dashboard
        /// backstage control.
        /// </summary>
        DashboardBackstageViewControl backstageViewControl;
        /// <summary>
        /// Bar-and-docking controller from the dashboard library's native namespace; such a
        /// controller supplies shared appearance settings to bars and docking panels that are
        /// attached to it.
        /// </summary>
        DevExpress.DashboardWin.Native.DashboardBarAndDockingController barAndDockingController;
        /// <summary>
        /// Client control that hosts content inside a backstage tab, here for the recent dashboards
        /// list declared next.
        /// </summary>
        DevExpress.XtraBars.Ribbon.BackstageViewClientControl backstageClientControl;
        /// <summary>
        /// Recent-dashboards list control and the backstage tab that shows it; together with the
        /// four backstage buttons below they form the backstage file commands.
        /// </summary>
        RecentDashboardsControl recentDashboardsControl;
        DashboardBackstageRecentTab backstageRecentTab;
        /// <summary>
        /// Backstage counterparts of the new, open, save and save-as commands, separate objects
        /// from the ribbon file bar items declared after them.
        /// </summary>
        DashboardBackstageNewButton backstageNewButton;
        DashboardBackstageOpenButton backstageOpenButton;
        DashboardBackstageSaveButton backstageSaveButton;
        DashboardBackstageSaveAsButton backstageSaveAsButton;
        /// <summary>
        /// The four file commands InitializeComponent actually creates. Each is placed in the
        /// ribbon's Items array and then linked into fileGroup in the order new, open, save, save
        /// as, which is the left-to-right order the group shows; removing an item from Items while
        /// leaving its link would leave the group pointing at an item the ribbon does not own.
        /// </summary>
        FileNewBarItem fileNewItem;
        FileOpenBarItem fileOpenItem;
        FileSaveBarItem fileSaveItem;
        FileSaveAsBarItem fileSaveAsItem;
        /// <summary>
        /// Undo and redo commands for the designer's edit history; the quick-access variants
        /// further down are separate item objects of different types.
        /// </summary>
        UndoBarItem undoItem;
        RedoBarItem redoItem;
        /// <summary>
        /// Data source commands: create, delete, and edit or clear a data source filter.
        /// </summary>
        NewDataSourceBarItem newDataSourceItem;
        DeleteDataSourceBarItem deleteDataSourceItem;
        EditDataSourceFilterBarItem editDataSourceFilterItem;
        ClearDataSourceFilterBarItem clearDataSourceFilterItem;
        /// <summary>
        /// Insert commands, one per dashboard item kind; the insert items for maps, images, filter
        /// elements, treemap, scatter chart and tab containers are declared further down.
        /// </summary>
        InsertPivotBarItem insertPivotItem;
        InsertGridBarItem insertGridItem;
        InsertChartBarItem insertChartItem;
        InsertPiesBarItem insertPiesItem;
        InsertGaugesBarItem insertGaugesItem;
        InsertCardsBarItem insertCardsItem;
        InsertChoroplethMapBarItem insertChoroplethMapItem;
        InsertRangeFilterBarItem insertRangeFilterItem;
        InsertTextBoxBarItem insertTextBoxItem;
        /// <summary>
        /// Duplicate and delete commands that act on the currently selected dashboard item.
        /// </summary>
        DuplicateItemBarItem duplicateItem;
        DeleteItemBarItem deleteItem;
        /// <summary>
        /// Dashboard-wide settings: title, currency culture and skins. dashboardSkinsItem is one of
        /// several DashboardSkinsBarItem fields in this class, each a distinct reference.
        /// </summary>
        DashboardTitleBarItem dashboardTitleItem;
        SetCurrencyCultureBarItem setCurrencyCultureItem;
        DashboardSkinsBarItem dashboardSkinsItem;
        /// <summary>
        /// Filtering and interactivity commands: edit or clear an item filter, single and multiple
        /// value master filtering, drill-down, ignoring master filters and cross-data-source
        /// filtering.
        /// </summary>
        EditFilterBarItem editFilterItem;
        ClearFilterBarItem clearFilterItem;
        MasterFilterBarItem masterFilterItem;
        MultipleValuesMasterFilterBarItem multipleValuesMasterFilterItem;
        DrillDownBarItem drillDownItem;
        IgnoreMasterFiltersBarItem ignoreMasterFiltersItem;
        CrossDataSourceFilteringBarItem crossDataSourceFilteringItem;
        /// <summary>
        /// Target-dimension choices for chart and pie interactivity, deciding whether arguments or
        /// series drive filtering; the points variants are declared later.
        /// </summary>
        ChartTargetDimensionsArgumentsBarItem chartArgumentsItem;
        ChartTargetDimensionsSeriesBarItem chartSeriesItem;
        PieTargetDimensionsArgumentsBarItem pieArgumentsItem;
        PieTargetDimensionsSeriesBarItem pieSeriesItem;
        /// <summary>
        /// Content arrangement commands for items that lay out several elements, such as pies,
        /// gauges and cards: automatic, in columns, in rows, and a count.
        /// </summary>
        ContentAutoArrangeBarItem contentAutoArrangeItem;
        ContentArrangeInColumnsBarItem contentArrangeInColumnsItem;
        ContentArrangeInRowsBarItem contentArrangeInRowsItem;
        ContentArrangementCountBarItem contentArrangementCountItem;
        /// <summary>
        /// Repository item holding editor settings for a spin editor; in DevExpress bars a
        /// repository item describes the in-place editor a bar edit item shows, here the kind used
        /// for a numeric arrangement count.
        /// </summary>
        DevExpress.XtraEditors.Repository.RepositoryItemSpinEdit arrangementCountSpinEdit;
        /// <summary>
        /// Chart layout commands: rotation, X and Y axis settings and legend visibility.
        /// </summary>
        ChartRotateBarItem chartRotateItem;
        ChartXAxisSettingsBarItem chartXAxisItem;
        ChartYAxisSettingsBarItem chartYAxisItem;
        ChartShowLegendBarItem chartShowLegendItem;
        /// <summary>
        /// Pie data-label choices. The parent item heads a set of mutually exclusive options, one
        /// per combination of argument, value and percent, plus none.
        /// </summary>
        PieLabelsDataLabelsBarItem pieDataLabelsItem;
        PieLabelsDataLabelsNoneBarItem pieDataLabelsNoneItem;
        PieLabelsDataLabelArgumentBarItem pieDataLabelArgumentItem;
        PieLabelsDataLabelsValueBarItem pieDataLabelValueItem;
        PieLabelsDataLabelsArgumentAndValueBarItem pieDataLabelArgumentAndValueItem;
        PieLabelsDataLabelsPercentBarItem pieDataLabelPercentItem;
        PieLabelsDataLabelsValueAndPercentBarItem pieDataLabelValueAndPercentItem;
        PieLabelsDataLabelsArgumentAndPercentBarItem pieDataLabelArgumentAndPercentItem;
        PieLabelsDataLabelsArgumentValueAndPercentBarItem pieDataLabelArgumentValueAndPercentItem;
        /// <summary>
        /// Pie tooltip choices, mirroring the data-label set: none, argument, value, percent and
        /// their combinations.
        /// </summary>
        PieTooltipsBarItem pieTooltipsItem;
        PieLabelsTooltipsNoneBarItem pieTooltipsNoneItem;
        PieLabelsTooltipsArgumentBarItem pieTooltipArgumentItem;
        PieLabelsTooltipsValueBarItem pieTooltipValueItem;
        PieLabelsTooltipsArgumentAndValueBarItem pieTooltipArgumentAndValueItem;
        PieLabelsTooltipsPercentBarItem pieTooltipPercentItem;
        PieLabelsTooltipsValueAndPercentBarItem pieTooltipValueAndPercentItem;
        PieLabelsTooltipsArgumentAndPercentBarItem pieTooltipArgumentAndPercentItem;
        PieLabelsTooltipsArgumentValueAndPercentBarItem pieTooltipArgumentValueAndPercentItem;
        /// <summary>
        /// Pie style (pie or donut) and the toggle for showing pie captions.
        /// </summary>
        PieStylePieBarItem pieStylePieItem;
        PieStyleDonutBarItem pieStyleDonutItem;
        PieShowCaptionsBarItem pieShowCaptionsItem;
        /// <summary>
        /// Gauge view types, four circular, one three-quarter circular and two linear, plus the
        /// gauge caption toggle.
        /// </summary>
        GaugeStyleFullCircularBarItem gaugeFullCircularItem;
        GaugeStyleHalfCircularBarItem gaugeHalfCircularItem;
        GaugeStyleLeftQuarterCircularBarItem gaugeLeftQuarterCircularItem;
        GaugeStyleRightQuarterCircularBarItem gaugeRightQuarterCircularItem;
        GaugeStyleThreeForthCircularBarItem gaugeThreeForthCircularItem;
        GaugeStyleLinearHorizontalBarItem gaugeLinearHorizontalItem;
        GaugeStyleLinearVerticalBarItem gaugeLinearVerticalItem;
        GaugeShowCaptionsBarItem gaugeShowCaptionsItem;
        /// <summary>
        /// Image item commands: load or import an image, the four size modes (clip, stretch,
        /// squeeze, zoom) and nine alignment positions laid out as a three-by-three grid of top,
        /// center and bottom against left, center and right.
        /// </summary>
        ImageLoadBarItem imageLoadItem;
        ImageImportBarItem imageImportItem;
        ImageSizeModeClipBarItem imageSizeModeClipItem;
        ImageSizeModeStretchBarItem imageSizeModeStretchItem;
        ImageSizeModeSqueezeBarItem imageSizeModeSqueezeItem;
        ImageSizeModeZoomBarItem imageSizeModeZoomItem;
        ImageAlignmentTopLeftBarItem imageAlignTopLeftItem;
        ImageAlignmentCenterLeftBarItem imageAlignCenterLeftItem;
        ImageAlignmentBottomLeftBarItem imageAlignBottomLeftItem;
        ImageAlignmentTopCenterBarItem imageAlignTopCenterItem;
        ImageAlignmentCenterCenterBarItem imageAlignCenterCenterItem;
        ImageAlignmentBottomCenterBarItem imageAlignBottomCenterItem;
        ImageAlignmentTopRightBarItem imageAlignTopRightItem;
        ImageAlignmentCenterRightBarItem imageAlignCenterRightItem;
        ImageAlignmentBottomRightBarItem imageAlignBottomRightItem;
        /// <summary>
        /// Map commands: legend visibility, loading or importing a shapefile, and the built-in
        /// shapefile choices for regions and countries.
        /// </summary>
        MapShowLegendBarItem mapShowLegendItem;
        MapLoadBarItem mapLoadItem;
        MapImportBarItem mapImportItem;
        MapDefaultShapefileBarItem mapDefaultShapefileItem;
        MapWorldCountriesBarItem mapWorldCountriesItem;
        MapEuropeBarItem mapEuropeItem;
        MapAsiaBarItem mapAsiaItem;
        MapNorthAmericaBarItem mapNorthAmericaItem;
        MapSouthAmericaBarItem mapSouthAmericaItem;
        MapAfricaBarItem mapAfricaItem;
        MapUSABarItem mapUsaItem;
        MapCanadaBarItem mapCanadaItem;
        /// <summary>
        /// Undo and redo for the ribbon's quick access toolbar, separate objects from undoItem and
        /// redoItem.
        /// </summary>
        QuickAccessUndoBarItem quickAccessUndoItem;
        QuickAccessRedoBarItem quickAccessRedoItem;
        /// <summary>
        /// Pivot tools contextual category. Like the other tools categories below, it pairs a data
        /// page and an item design page, and each category holds its own instances of shared group
        /// types, because a group object is added to one page's Groups collection, as
        /// InitializeComponent does with chartLayoutGroup.
        /// </summary>
        PivotToolsRibbonPageCategory pivotToolsCategory;
        DataRibbonPage pivotDataPage;
        FilteringRibbonPageGroup pivotFilteringGroup;
        InteractivitySettingsRibbonPageGroup pivotInteractivityGroup;
        DashboardItemDesignRibbonPage pivotItemDesignPage;
        CommonItemDesignRibbonPageGroup pivotCommonItemDesignGroup;
        /// <summary>
        /// Grid tools category with its data page (filtering, master filter, interactivity) and
        /// design page.
        /// </summary>
        GridToolsRibbonPageCategory gridToolsCategory;
        DataRibbonPage gridDataPage;
        FilteringRibbonPageGroup gridFilteringGroup;
        MasterFilterRibbonPageGroup gridMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup gridInteractivityGroup;
        DashboardItemDesignRibbonPage gridItemDesignPage;
        CommonItemDesignRibbonPageGroup gridCommonItemDesignGroup;
        /// <summary>
        /// Chart tools category. InitializeComponent registers this category in the ribbon's
        /// PageCategories, adds chartItemDesignPage to it and chartLayoutGroup to that page; the
        /// other chart pages and groups here are not part of that chain.
        /// </summary>
        ChartToolsRibbonPageCategory chartToolsCategory;
        DataRibbonPage chartDataPage;
        FilteringRibbonPageGroup chartFilteringGroup;
        MasterFilterRibbonPageGroup chartMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup chartInteractivityGroup;
        TargetDimensionsRibbonPageGroup chartTargetDimensionsGroup;
        DashboardItemDesignRibbonPage chartItemDesignPage;
        CommonItemDesignRibbonPageGroup chartCommonItemDesignGroup;
        ChartLayoutPageGroup chartLayoutGroup;
        ChartLegendPositionPageGroup chartLegendPositionGroup;
        ChartStylePageGroup chartStyleGroup;
        /// <summary>
        /// Pie tools category; besides the common data and design groups it carries content
        /// arrangement, label and style groups.
        /// </summary>
        PiesToolsRibbonPageCategory piesToolsCategory;
        DataRibbonPage piesDataPage;
        FilteringRibbonPageGroup piesFilteringGroup;
        MasterFilterRibbonPageGroup piesMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup piesInteractivityGroup;
        TargetDimensionsRibbonPageGroup piesTargetDimensionsGroup;
        DashboardItemDesignRibbonPage piesItemDesignPage;
        CommonItemDesignRibbonPageGroup piesCommonItemDesignGroup;
        ContentArrangementRibbonPageGroup piesContentArrangementGroup;
        PieLabelsRibbonPageGroup piesLabelsGroup;
        PieStyleRibbonPageGroup piesStyleGroup;
        /// <summary>
        /// Gauge tools category with content arrangement, style and label groups.
        /// </summary>
        GaugesToolsRibbonPageCategory gaugesToolsCategory;
        DataRibbonPage gaugesDataPage;
        FilteringRibbonPageGroup gaugesFilteringGroup;
        MasterFilterRibbonPageGroup gaugesMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup gaugesInteractivityGroup;
        DashboardItemDesignRibbonPage gaugesItemDesignPage;
        CommonItemDesignRibbonPageGroup gaugesCommonItemDesignGroup;
        ContentArrangementRibbonPageGroup gaugesContentArrangementGroup;
        GaugeStyleRibbonPageGroup gaugesStyleGroup;
        GaugesLabelsRibbonPageGroup gaugesLabelsGroup;
        /// <summary>
        /// Card tools category; cards share the content arrangement group type with pies and
        /// gauges.
        /// </summary>
        CardsToolsRibbonPageCategory cardsToolsCategory;
        DataRibbonPage cardsDataPage;
        FilteringRibbonPageGroup cardsFilteringGroup;
        MasterFilterRibbonPageGroup cardsMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup cardsInteractivityGroup;
        DashboardItemDesignRibbonPage cardsItemDesignPage;
        CommonItemDesignRibbonPageGroup cardsCommonItemDesignGroup;
        ContentArrangementRibbonPageGroup cardsContentArrangementGroup;
        /// <summary>
        /// Range filter tools category, including the series type group; range filters have no
        /// master filter group here.
        /// </summary>
        RangeFilterToolsRibbonPageCategory rangeFilterToolsCategory;
        DataRibbonPage rangeFilterDataPage;
        FilteringRibbonPageGroup rangeFilterFilteringGroup;
        InteractivitySettingsRibbonPageGroup rangeFilterInteractivityGroup;
        DashboardItemDesignRibbonPage rangeFilterItemDesignPage;
        CommonItemDesignRibbonPageGroup rangeFilterCommonItemDesignGroup;
        RangeFilterSeriesTypeRibbonPageGroup rangeFilterSeriesTypeGroup;
        /// <summary>
        /// Choropleth map tools category with legend position and shapefile groups.
        /// </summary>
        ChoroplethMapToolsRibbonPageCategory choroplethMapToolsCategory;
        DataRibbonPage choroplethDataPage;
        FilteringRibbonPageGroup choroplethFilteringGroup;
        MasterFilterRibbonPageGroup choroplethMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup choroplethInteractivityGroup;
        DashboardItemDesignRibbonPage choroplethItemDesignPage;
        CommonItemDesignRibbonPageGroup choroplethCommonItemDesignGroup;
        MapLegendPositionPageGroup choroplethLegendPositionGroup;
        MapShapefileRibbonPageGroup choroplethShapefileGroup;
        /// <summary>
        /// Geo point map tools category with its own shapefile group.
        /// </summary>
        GeoPointMapToolsRibbonPageCategory geoPointMapToolsCategory;
        DataRibbonPage geoPointDataPage;
        FilteringRibbonPageGroup geoPointFilteringGroup;
        MasterFilterRibbonPageGroup geoPointMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup geoPointInteractivityGroup;
        DashboardItemDesignRibbonPage geoPointItemDesignPage;
        CommonItemDesignRibbonPageGroup geoPointCommonItemDesignGroup;
        MapShapefileRibbonPageGroup geoPointShapefileGroup;
        /// <summary>
        /// Image tools category: design page only, with open, size mode and alignment groups.
        /// </summary>
        ImageToolsRibbonPageCategory imageToolsCategory;
        DashboardItemDesignRibbonPage imageItemDesignPage;
        CommonItemDesignRibbonPageGroup imageCommonItemDesignGroup;
        ImageOpenRibbonPageGroup imageOpenGroup;
        ImageSizeModeRibbonPageGroup imageSizeModeGroup;
        ImageAlignmentRibbonPageGroup imageAlignmentGroup;
        /// <summary>
        /// Text box tools category design page; its data page and editing groups are declared
        /// further down.
        /// </summary>
        TextBoxToolsRibbonPageCategory textBoxToolsCategory;
        DashboardItemDesignRibbonPage textBoxItemDesignPage;
        CommonItemDesignRibbonPageGroup textBoxCommonItemDesignGroup;
        /// <summary>
        /// Home page and its groups. InitializeComponent adds homePage to the ribbon's Pages and
        /// fileGroup to homePage's Groups; history, insert, item operation, dashboard design and
        /// quick-access groups are further groups of the same page type family.
        /// </summary>
        HomeRibbonPage homePage;
        FileRibbonPageGroup fileGroup;
        HistoryRibbonPageGroup historyGroup;
        InsertRibbonPageGroup insertGroup;
        ItemOperationRibbonPageGroup itemOperationGroup;
        DashboardDesignRibbonPageGroup dashboardDesignGroup;
        QuickAccessHistoryRibbonPageGroup quickAccessHistoryGroup;
        /// <summary>
        /// Data source page with the data source and data source filtering groups.
        /// </summary>
        DataSourceRibbonPage dataSourcePage;
        DataSourceRibbonPageGroup dataSourceGroup;
        DataSourceFilteringRibbonPageGroup dataSourceFilteringGroup;
        /// <summary>
        /// View page with the skins group.
        /// </summary>
        ViewRibbonPage viewPage;
        SkinsRibbonPageGroup skinsGroup;
        /// <summary>
        /// Dashboard bar controller; in the dashboard library such a controller binds dashboard bar
        /// items to a designer so their commands act on it.
        /// </summary>
        DashboardBarController dashboardBarController;
        /// <summary>
        /// Data source rename and server mode commands.
        /// </summary>
        RenameDataSourceBarItem renameDataSourceItem;
        ServerModeBarItem serverModeItem;
        /// <summary>
        /// Geo point map insert submenu and the three map kinds it can offer: geo point, bubble and
        /// pie map.
        /// </summary>
        InsertGeoPointMapBarSubItem insertGeoPointMapSubItem;
        InsertGeoPointMapBarItem insertGeoPointMapItem;
        InsertBubbleMapBarItem insertBubbleMapItem;
        InsertPieMapBarItem insertPieMapItem;
        /// <summary>
        /// Group container commands: insert a group, remove data items, transpose, delete a group,
        /// color scheme and group master filter settings.
        /// </summary>
        InsertGroupBarItem insertGroupItem;
        RemoveDataItemsBarItem removeDataItemsItem;
        TransposeItemBarItem transposeItem;
        DeleteGroupBarItem deleteGroupItem;
        DashboardColorSchemeBarItem dashboardColorSchemeItem;
        GroupMasterFilterBarItem groupMasterFilterItem;
        GroupIgnoreMasterFilterBarItem groupIgnoreMasterFilterItem;
        /// <summary>
        /// Item-specific options: geo point clustering, grid lines, banding, merged cells, column
        /// headers, word wrap and column width modes.
        /// </summary>
        GeoPointMapClusterizationBarItem geoPointMapClusterizationItem;
        GridHorizontalLinesBarItem gridHorizontalLinesItem;
        GridVerticalLinesBarItem gridVerticalLinesItem;
        GridBandedRowsBarItem gridBandedRowsItem;
        GridMergeCellsBarItem gridMergeCellsItem;
        GridColumnHeadersBarItem gridColumnHeadersItem;
        GridWordWrapBarItem gridWordWrapItem;
        GridAutoFitToContentsColumnWidthModeBarItem gridAutoFitToContentsItem;
        GridAutoFitToGridColumnWidthModeBarItem gridAutoFitToGridItem;
        ManualGridColumnWidthModeBarItem manualGridColumnWidthItem;
        /// <summary>
        /// Filter element appearance choices: standard or checked combo box, checked or radio list
        /// box, and tree view auto-expand.
        /// </summary>
        ComboBoxStandardTypeBarItem comboBoxStandardTypeItem;
        ComboBoxCheckedTypeBarItem comboBoxCheckedTypeItem;
        ListBoxCheckedTypeBarItem listBoxCheckedTypeItem;
        ListBoxRadioTypeBarItem listBoxRadioTypeItem;
        TreeViewAutoExpandBarItem treeViewAutoExpandItem;
        /// <summary>
        /// Map navigation and labeling commands, weighted legend type choices and the pie map
        /// weighting toggle.
        /// </summary>
        MapLockNavigationBarItem mapLockNavigationItem;
        MapFullExtentBarItem mapFullExtentItem;
        ChoroplethMapShapeLabelsAttributeBarItem choroplethShapeLabelsAttributeItem;
        MapShapeTitleAttributeBarItem mapShapeTitleAttributeItem;
        ChangeWeightedLegendTypeBarItem changeWeightedLegendTypeItem;
        WeightedLegendNoneBarItem weightedLegendNoneItem;
        WeightedLegendLinearBarItem weightedLegendLinearItem;
        WeightedLegendNestedBarItem weightedLegendNestedItem;
        PieMapIsWeightedBarItem pieMapIsWeightedItem;
        /// <summary>
        /// Coloring commands: global or local colors and editing the actual colors.
        /// </summary>
        UseGlobalColorsBarItem useGlobalColorsItem;
        UseLocalColorsBarItem useLocalColorsItem;
        EditActualColorsBarItem editActualColorsItem;
        /// <summary>
        /// Grid style, layout and column width groups and the grid's coloring options group.
        /// </summary>
        GridStyleRibbonPageGroup gridStyleGroup;
        GridLayoutRibbonPageGroup gridLayoutGroup;
        GridColumnWidthModeRibbonPageGroup gridColumnWidthModeGroup;
        ColoringOptionsRibbonPageGroup gridColoringOptionsGroup;
        /// <summary>
        /// Each ColoringOptionsRibbonPageGroup field here and below is a separate instance for a
        /// different tools category.
        /// </summary>
        ColoringOptionsRibbonPageGroup pieMapColoringOptionsGroup;
        /// <summary>
        /// Map navigation and shape label groups for choropleth and geo point maps, plus the geo
        /// point clustering group.
        /// </summary>
        MapNavigationPageGroup choroplethNavigationGroup;
        MapShapeLabelsAttributePageGroup choroplethShapeLabelsGroup;
        GeoPointMapClusterizationRibbonPageGroup geoPointClusterizationGroup;
        MapNavigationPageGroup geoPointNavigationGroup;
        MapShapeLabelsAttributePageGroup geoPointShapeLabelsGroup;
        /// <summary>
        /// Bubble map tools category: data groups including clustering, then design groups for
        /// shapefile, navigation, shape labels, legend position and weighted legend.
        /// </summary>
        BubbleMapToolsRibbonPageCategory bubbleMapToolsCategory;
        DataRibbonPage bubbleMapDataPage;
        FilteringRibbonPageGroup bubbleMapFilteringGroup;
        MasterFilterRibbonPageGroup bubbleMapMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup bubbleMapInteractivityGroup;
        GeoPointMapClusterizationRibbonPageGroup bubbleMapClusterizationGroup;
        DashboardItemDesignRibbonPage bubbleMapItemDesignPage;
        CommonItemDesignRibbonPageGroup bubbleMapCommonItemDesignGroup;
        MapShapefileRibbonPageGroup bubbleMapShapefileGroup;
        MapNavigationPageGroup bubbleMapNavigationGroup;
        MapShapeLabelsAttributePageGroup bubbleMapShapeLabelsGroup;
        MapLegendPositionPageGroup bubbleMapLegendPositionGroup;
        WeightedLegendPageGroup bubbleMapWeightedLegendGroup;
        /// <summary>
        /// Pie map tools category, built like the bubble map one plus a pie map options group.
        /// </summary>
        PieMapToolsRibbonPageCategory pieMapToolsCategory;
        DataRibbonPage pieMapDataPage;
        FilteringRibbonPageGroup pieMapFilteringGroup;
        MasterFilterRibbonPageGroup pieMapMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup pieMapInteractivityGroup;
        GeoPointMapClusterizationRibbonPageGroup pieMapClusterizationGroup;
        DashboardItemDesignRibbonPage pieMapItemDesignPage;
        CommonItemDesignRibbonPageGroup pieMapCommonItemDesignGroup;
        MapShapefileRibbonPageGroup pieMapShapefileGroup;
        MapNavigationPageGroup pieMapNavigationGroup;
        MapShapeLabelsAttributePageGroup pieMapShapeLabelsGroup;
        MapLegendPositionPageGroup pieMapLegendPositionGroup;
        WeightedLegendPageGroup pieMapWeightedLegendGroup;
        PieMapOptionsPageGroup pieMapOptionsGroup;
        /// <summary>
        /// Filter element tools category with type and tree view layout groups.
        /// </summary>
        FilterElementToolsRibbonPageCategory filterElementToolsCategory;
        DataRibbonPage filterElementDataPage;
        FilteringRibbonPageGroup filterElementFilteringGroup;
        InteractivitySettingsRibbonPageGroup filterElementInteractivityGroup;
        DashboardItemDesignRibbonPage filterElementItemDesignPage;
        CommonItemDesignRibbonPageGroup filterElementCommonItemDesignGroup;
        FilterElementTypeRibbonPageGroup filterElementTypeGroup;
        TreeViewLayoutRibbonPageGroup treeViewLayoutGroup;
        /// <summary>
        /// Group tools category: master filter on the data page, common design and group operation
        /// on the design page.
        /// </summary>
        GroupToolsRibbonPageCategory groupToolsCategory;
        DataRibbonPage groupDataPage;
        MasterFilterRibbonPageGroup groupMasterFilterGroup;
        DashboardItemDesignRibbonPage groupItemDesignPage;
        CommonItemDesignRibbonPageGroup groupCommonItemDesignGroup;
        GroupOperationRibbonPageGroup groupOperationGroup;
        /// <summary>
        /// Context menu for dashboard items in the designer surface.
        /// </summary>
        DashboardPopupMenu dashboardPopupMenu;
        /// <summary>
        /// Connection and source editors for SQL, OLAP, object and Entity Framework data sources,
        /// and the conditional formatting rules editor.
        /// </summary>
        EditSqlConnectionBarItem editSqlConnectionItem;
        EditOlapConnectionBarItem editOlapConnectionItem;
        EditObjectDataSourceBarItem editObjectDataSourceItem;
        EditEFDataSourceBarItem editEfDataSourceItem;
        EditRulesBarItem editRulesItem;
        /// <summary>
        /// Filter element option to show an all-values entry, and the group that hosts filter
        /// element options.
        /// </summary>
        FilterElementShowAllValueBarItem filterElementShowAllValueItem;
        FilterElementItemOptionsRibbonPageGroup filterElementItemOptionsGroup;
        /// <summary>
        /// Convert commands that change the selected item into another item kind while keeping its
        /// data bindings where the target kind supports them.
        /// </summary>
        ConvertToPivotBarItem convertToPivotItem;
        ConvertToGridBarItem convertToGridItem;
        ConvertToChartBarItem convertToChartItem;
        ConvertToPieBarItem convertToPieItem;
        ConvertToGaugeBarItem convertToGaugeItem;
        ConvertToCardBarItem convertToCardItem;
        ConvertToChoroplethMapBarItem convertToChoroplethMapItem;
        ConvertGeoPointMapBaseBarItem convertGeoPointMapBaseItem;
        ConvertToGeoPointMapBarItem convertToGeoPointMapItem;
        ConvertToBubbleMapBarItem convertToBubbleMapItem;
        ConvertToPieMapBarItem convertToPieMapItem;
        ConvertToRangeFilterBarItem convertToRangeFilterItem;
        ConvertToComboBoxBarItem convertToComboBoxItem;
        ConvertToListBoxBarItem convertToListBoxItem;
        ConvertToTreeViewBarItem convertToTreeViewItem;
        /// <summary>
        /// A second set of backstage client, recent-dashboards and backstage command fields, typed
        /// like the set near the top of the class but held as distinct references.
        /// </summary>
        DevExpress.XtraBars.Ribbon.BackstageViewClientControl backstageViewClient;
        RecentDashboardsControl recentDashboardsView;
        DashboardBackstageRecentTab backstageRecentTabPage;
        DashboardBackstageNewButton backstageNewCommand;
        DashboardBackstageOpenButton backstageOpenCommand;
        DashboardBackstageSaveButton backstageSaveCommand;
        DashboardBackstageSaveAsButton backstageSaveAsCommand;
        /// <summary>
        /// Excel data source editor and SQL query commands: add, edit, rename, filter and delete a
        /// query.
        /// </summary>
        EditExcelDataSourceBarItem editExcelDataSourceItem;
        AddQueryBarItem addQueryItem;
        EditQueryBarItem editQueryItem;
        RenameQueryBarItem renameQueryItem;
        EditQueryFilterBarItem editQueryFilterItem;
        DeleteQueryBarItem deleteQueryItem;
        /// <summary>
        /// Scatter chart insertion, automatic updates toggle, manual data update, and points-based
        /// target dimensions for charts and pies.
        /// </summary>
        InsertScatterChartBarItem insertScatterChartItem;
        DashboardAutomaticUpdatesBarItem automaticUpdatesItem;
        UpdateDataBarItem updateDataItem;
        ChartTargetDimensionsPointsBarItem chartPointsItem;
        PieTargetDimensionsPointsBarItem piePointsItem;
        /// <summary>
        /// Scatter chart layout commands: rotation, axis settings, point labels and legend.
        /// </summary>
        ScatterChartRotateBarItem scatterChartRotateItem;
        ScatterChartXAxisSettingsBarItem scatterChartXAxisItem;
        ScatterChartYAxisSettingsBarItem scatterChartYAxisItem;
        ScatterChartPointLabelOptionsBarItem scatterChartPointLabelItem;
        ScatterChartShowLegendBarItem scatterChartShowLegendItem;
        /// <summary>
        /// Scatter chart tools category with layout, point label, legend position and coloring
        /// groups.
        /// </summary>
        ScatterChartToolsRibbonPageCategory scatterChartToolsCategory;
        DataRibbonPage scatterChartDataPage;
        FilteringRibbonPageGroup scatterChartFilteringGroup;
        MasterFilterRibbonPageGroup scatterChartMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup scatterChartInteractivityGroup;
        DashboardItemDesignRibbonPage scatterChartItemDesignPage;
        CommonItemDesignRibbonPageGroup scatterChartCommonItemDesignGroup;
        ScatterChartLayoutPageGroup scatterChartLayoutGroup;
        ScatterChartPointLabelPageGroup scatterChartPointLabelGroup;
        ScatterChartLegendPositionPageGroup scatterChartLegendPositionGroup;
        ColoringOptionsRibbonPageGroup scatterChartColoringOptionsGroup;
        /// <summary>
        /// Query group for SQL data sources, followed by a set of convert items bound to that
        /// context, separate from the earlier convert items of the same types.
        /// </summary>
        SqlDataSourceQueryRibbonPageGroup sqlDataSourceQueryGroup;
        ConvertToPivotBarItem queryConvertToPivotItem;
        ConvertToGridBarItem queryConvertToGridItem;
        ConvertToChartBarItem queryConvertToChartItem;
        ConvertToPieBarItem queryConvertToPieItem;
        ConvertToGaugeBarItem queryConvertToGaugeItem;
        ConvertToCardBarItem queryConvertToCardItem;
        ConvertToChoroplethMapBarItem queryConvertToChoroplethMapItem;
        ConvertGeoPointMapBaseBarItem queryConvertGeoPointMapBaseItem;
        ConvertToGeoPointMapBarItem queryConvertToGeoPointMapItem;
        ConvertToBubbleMapBarItem queryConvertToBubbleMapItem;
        ConvertToPieMapBarItem queryConvertToPieMapItem;
        ConvertToRangeFilterBarItem queryConvertToRangeFilterItem;
        ConvertToComboBoxBarItem queryConvertToComboBoxItem;
        ConvertToListBoxBarItem queryConvertToListBoxItem;
        ConvertToTreeViewBarItem queryConvertToTreeViewItem;
        /// <summary>
        /// Data extract commands: extract options, updating the extract, and editing the extract's
        /// source connection, source and query.
        /// </summary>
        EditExtractOptionsBarItem editExtractOptionsItem;
        UpateDataExtractBarItem updateDataExtractItem;
        EditExtractSourceConnectionBarItem editExtractSourceConnectionItem;
        EditExtractSourceBarItem editExtractSourceItem;
        EditExtractSourceQueryBarItem editExtractSourceQueryItem;
        /// <summary>
        /// Image insert submenu (static or data-bound image), text box editing and field insertion,
        /// and range filter date-time periods.
        /// </summary>
        InsertImagesBarSubItem insertImagesSubItem;
        InsertImageBarItem insertImageItem;
        InsertBoundImageBarItem insertBoundImageItem;
        TextBoxEditTextBarItem textBoxEditTextItem;
        TextBoxInsertFieldBarItem textBoxInsertFieldItem;
        RangeFilterEditDateTimePeriodsBarItem rangeFilterEditDateTimePeriodsItem;
        /// <summary>
        /// Rich text editor commands from the XtraRichEdit UI namespace, used when editing text box
        /// content: history, file open and clipboard first.
        /// </summary>
        RichEditUI.UndoItem richEditUndoItem;
        RichEditUI.RedoItem richEditRedoItem;
        RichEditUI.FileOpenItem richEditFileOpenItem;
        RichEditUI.PasteItem richEditPasteItem;
        RichEditUI.CutItem richEditCutItem;
        RichEditUI.CopyItem richEditCopyItem;
        RichEditUI.PasteSpecialItem richEditPasteSpecialItem;
        /// <summary>
        /// Font formatting: a button group for name and size, each with a repository item for its
        /// in-place editor, plus size increase and decrease.
        /// </summary>
        DevExpress.XtraBars.BarButtonGroup richEditFontButtonGroup;
        RichEditUI.ChangeFontNameItem richEditChangeFontNameItem;
        DevExpress.XtraEditors.Repository.RepositoryItemFontEdit richEditFontNameEdit;
        RichEditUI.ChangeFontSizeItem richEditChangeFontSizeItem;
        RepositoryItemRichEditFontSizeEdit richEditFontSizeEdit;
        RichEditUI.FontSizeIncreaseItem richEditFontSizeIncreaseItem;
        RichEditUI.FontSizeDecreaseItem richEditFontSizeDecreaseItem;
        /// <summary>
        /// Character style toggles: bold, italic, single and double underline, single and double
        /// strikeout, superscript and subscript.
        /// </summary>
        DevExpress.XtraBars.BarButtonGroup richEditStyleButtonGroup;
        RichEditUI.ToggleFontBoldItem richEditToggleBoldItem;
        RichEditUI.ToggleFontItalicItem richEditToggleItalicItem;
        RichEditUI.ToggleFontUnderlineItem richEditToggleUnderlineItem;
        RichEditUI.ToggleFontDoubleUnderlineItem richEditToggleDoubleUnderlineItem;
        RichEditUI.ToggleFontStrikeoutItem richEditToggleStrikeoutItem;
        RichEditUI.ToggleFontDoubleStrikeoutItem richEditToggleDoubleStrikeoutItem;
        RichEditUI.ToggleFontSuperscriptItem richEditToggleSuperscriptItem;
        RichEditUI.ToggleFontSubscriptItem richEditToggleSubscriptItem;
        /// <summary>
        /// Font and highlight color, text case choices and clear formatting.
        /// </summary>
        DevExpress.XtraBars.BarButtonGroup richEditColorButtonGroup;
        RichEditUI.ChangeFontColorItem richEditChangeFontColorItem;
        RichEditUI.ChangeFontHighlightColorItem richEditChangeHighlightColorItem;
        RichEditUI.ChangeTextCaseItem richEditChangeTextCaseItem;
        RichEditUI.MakeTextUpperCaseItem richEditUpperCaseItem;
        RichEditUI.MakeTextLowerCaseItem richEditLowerCaseItem;
        RichEditUI.CapitalizeEachWordCaseItem richEditCapitalizeCaseItem;
        RichEditUI.ToggleTextCaseItem richEditToggleTextCaseItem;
        RichEditUI.ClearFormattingItem richEditClearFormattingItem;
        /// <summary>
        /// List, indent, whitespace visibility, alignment and paragraph spacing commands; the
        /// spacing choices are single, one and a half and double.
        /// </summary>
        DevExpress.XtraBars.BarButtonGroup richEditListButtonGroup;
        RichEditUI.ToggleBulletedListItem richEditToggleBulletedListItem;
        RichEditUI.ToggleNumberingListItem richEditToggleNumberingListItem;
        RichEditUI.ToggleMultiLevelListItem richEditToggleMultiLevelListItem;
        DevExpress.XtraBars.BarButtonGroup richEditIndentButtonGroup;
        RichEditUI.DecreaseIndentItem richEditDecreaseIndentItem;
        RichEditUI.IncreaseIndentItem richEditIncreaseIndentItem;
        RichEditUI.ToggleShowWhitespaceItem richEditToggleShowWhitespaceItem;
        DevExpress.XtraBars.BarButtonGroup richEditAlignmentButtonGroup;
        RichEditUI.ToggleParagraphAlignmentLeftItem richEditAlignLeftItem;
        RichEditUI.ToggleParagraphAlignmentCenterItem richEditAlignCenterItem;
        RichEditUI.ToggleParagraphAlignmentRightItem richEditAlignRightItem;
        RichEditUI.ToggleParagraphAlignmentJustifyItem richEditAlignJustifyItem;
        DevExpress.XtraBars.BarButtonGroup richEditSpacingButtonGroup;
        RichEditUI.ChangeParagraphLineSpacingItem richEditChangeLineSpacingItem;
        RichEditUI.SetSingleParagraphSpacingItem richEditSingleSpacingItem;
        RichEditUI.SetSesquialteralParagraphSpacingItem richEditSesquialteralSpacingItem;
        RichEditUI.SetDoubleParagraphSpacingItem richEditDoubleSpacingItem;
        RichEditUI.ShowLineSpacingFormItem richEditShowLineSpacingFormItem;
        RichEditUI.AddSpacingBeforeParagraphItem richEditAddSpacingBeforeItem;
        RichEditUI.RemoveSpacingBeforeParagraphItem richEditRemoveSpacingBeforeItem;
        RichEditUI.AddSpacingAfterParagraphItem richEditAddSpacingAfterItem;
        RichEditUI.RemoveSpacingAfterParagraphItem richEditRemoveSpacingAfterItem;
        /// <summary>
        /// Paragraph shading, style gallery, find and replace, and insert commands for tables,
        /// pictures, bookmarks, hyperlinks and symbols.
        /// </summary>
        RichEditUI.ChangeParagraphBackColorItem richEditChangeParagraphBackColorItem;
        RichEditUI.GalleryChangeStyleItem richEditGalleryChangeStyleItem;
        RichEditUI.FindItem richEditFindItem;
        RichEditUI.ReplaceItem richEditReplaceItem;
        RichEditUI.InsertTableItem richEditInsertTableItem;
        RichEditUI.InsertPictureItem richEditInsertPictureItem;
        RichEditUI.InsertFloatingPictureItem richEditInsertFloatingPictureItem;
        RichEditUI.InsertBookmarkItem richEditInsertBookmarkItem;
        RichEditUI.InsertHyperlinkItem richEditInsertHyperlinkItem;
        RichEditUI.InsertSymbolItem richEditInsertSymbolItem;
        /// <summary>
        /// Page color and table style options: header row, total row, banded rows and first, last
        /// and banded columns.
        /// </summary>
        RichEditUI.ChangePageColorItem richEditChangePageColorItem;
        RichEditUI.ToggleFirstRowItem richEditToggleFirstRowItem;
        RichEditUI.ToggleLastRowItem richEditToggleLastRowItem;
        RichEditUI.ToggleBandedRowsItem richEditToggleBandedRowsItem;
        RichEditUI.ToggleFirstColumnItem richEditToggleFirstColumnItem;
        RichEditUI.ToggleLastColumnItem richEditToggleLastColumnItem;
        RichEditUI.ToggleBandedColumnsItem richEditToggleBandedColumnsItem;
        /// <summary>
        /// Table border settings; the line style and weight items each pair with a repository item
        /// from the forms design namespace that supplies their editor.
        /// </summary>
        RichEditUI.GalleryChangeTableStyleItem richEditGalleryTableStyleItem;
        RichEditUI.ChangeTableBorderLineStyleItem richEditTableBorderLineStyleItem;
        RichEditFormsDesign.RepositoryItemBorderLineStyle richEditBorderLineStyleEdit;
        RichEditUI.ChangeTableBorderLineWeightItem richEditTableBorderWeightItem;
        RichEditFormsDesign.RepositoryItemBorderLineWeight richEditBorderWeightEdit;
        RichEditUI.ChangeTableBorderColorItem richEditTableBorderColorItem;
        RichEditUI.ChangeTableBordersItem richEditChangeTableBordersItem;
        /// <summary>
        /// Per-edge and combined border toggles for selected table cells, plus grid line visibility
        /// and cell shading.
        /// </summary>
        RichEditUI.ToggleTableCellsBottomBorderItem richEditToggleCellBottomBorderItem;
        RichEditUI.ToggleTableCellsTopBorderItem richEditToggleCellTopBorderItem;
        RichEditUI.ToggleTableCellsLeftBorderItem richEditToggleCellLeftBorderItem;
        RichEditUI.ToggleTableCellsRightBorderItem richEditToggleCellRightBorderItem;
        RichEditUI.ResetTableCellsAllBordersItem richEditResetCellBordersItem;
        RichEditUI.ToggleTableCellsAllBordersItem richEditToggleCellAllBordersItem;
        RichEditUI.ToggleTableCellsOutsideBorderItem richEditToggleCellOutsideBorderItem;
        RichEditUI.ToggleTableCellsInsideBorderItem richEditToggleCellInsideBorderItem;
        RichEditUI.ToggleTableCellsInsideHorizontalBorderItem richEditToggleCellInsideHorizontalBorderItem;
        RichEditUI.ToggleTableCellsInsideVerticalBorderItem richEditToggleCellInsideVerticalBorderItem;
        RichEditUI.ToggleShowTableGridLinesItem richEditToggleTableGridLinesItem;
        RichEditUI.ChangeTableCellsShadingItem richEditChangeCellShadingItem;
        /// <summary>
        /// Table selection, properties, deletion, insertion of rows and columns, merging and
        /// splitting.
        /// </summary>
        RichEditUI.SelectTableElementsItem richEditSelectTableElementsItem;
        RichEditUI.SelectTableCellItem richEditSelectTableCellItem;
        RichEditUI.SelectTableColumnItem richEditSelectTableColumnItem;
        RichEditUI.SelectTableRowItem richEditSelectTableRowItem;
        RichEditUI.SelectTableItem richEditSelectTableItem;
        RichEditUI.ShowTablePropertiesFormItem richEditShowTablePropertiesItem;
        RichEditUI.DeleteTableElementsItem richEditDeleteTableElementsItem;
        RichEditUI.ShowDeleteTableCellsFormItem richEditShowDeleteCellsItem;
        RichEditUI.DeleteTableColumnsItem richEditDeleteTableColumnsItem;
        RichEditUI.DeleteTableRowsItem richEditDeleteTableRowsItem;
        RichEditUI.DeleteTableItem richEditDeleteTableItem;
        RichEditUI.InsertTableRowAboveItem richEditInsertRowAboveItem;
        RichEditUI.InsertTableRowBelowItem richEditInsertRowBelowItem;
        RichEditUI.InsertTableColumnToLeftItem richEditInsertColumnLeftItem;
        RichEditUI.InsertTableColumnToRightItem richEditInsertColumnRightItem;
        RichEditUI.MergeTableCellsItem richEditMergeCellsItem;
        RichEditUI.ShowSplitTableCellsForm richEditShowSplitCellsForm;
        RichEditUI.SplitTableItem richEditSplitTableItem;
        /// <summary>
        /// Table autofit modes and the nine cell alignment positions, top, middle and bottom
        /// against left, center and right.
        /// </summary>
        RichEditUI.ToggleTableAutoFitItem richEditToggleAutoFitItem;
        RichEditUI.ToggleTableAutoFitContentsItem richEditToggleAutoFitContentsItem;
        RichEditUI.ToggleTableAutoFitWindowItem richEditToggleAutoFitWindowItem;
        RichEditUI.ToggleTableFixedColumnWidthItem richEditToggleFixedColumnWidthItem;
        RichEditUI.ToggleTableCellsTopLeftAlignmentItem richEditCellTopLeftAlignmentItem;
        RichEditUI.ToggleTableCellsMiddleLeftAlignmentItem richEditCellMiddleLeftAlignmentItem;
        RichEditUI.ToggleTableCellsBottomLeftAlignmentItem richEditCellBottomLeftAlignmentItem;
        RichEditUI.ToggleTableCellsTopCenterAlignmentItem richEditCellTopCenterAlignmentItem;
        RichEditUI.ToggleTableCellsMiddleCenterAlignmentItem richEditCellMiddleCenterAlignmentItem;
        RichEditUI.ToggleTableCellsBottomCenterAlignmentItem richEditCellBottomCenterAlignmentItem;
        RichEditUI.ToggleTableCellsTopRightAlignmentItem richEditCellTopRightAlignmentItem;
        RichEditUI.ToggleTableCellsMiddleRightAlignmentItem richEditCellMiddleRightAlignmentItem;
        RichEditUI.ToggleTableCellsBottomRightAlignmentItem richEditCellBottomRightAlignmentItem;
        RichEditUI.ShowTableOptionsFormItem richEditShowTableOptionsItem;
        /// <summary>
        /// Floating object fill, outline color and outline weight, the weight item editing through
        /// its own repository item.
        /// </summary>
        RichEditUI.ChangeFloatingObjectFillColorItem richEditChangeFloatingFillColorItem;
        RichEditUI.ChangeFloatingObjectOutlineColorItem richEditChangeFloatingOutlineColorItem;
        RichEditUI.ChangeFloatingObjectOutlineWeightItem richEditChangeFloatingOutlineWeightItem;
        RichEditFormsDesign.RepositoryItemFloatingObjectOutlineWeight richEditFloatingOutlineWeightEdit;
        /// <summary>
        /// Text wrap types for floating objects and their nine anchor alignments.
        /// </summary>
        RichEditUI.ChangeFloatingObjectTextWrapTypeItem richEditChangeFloatingTextWrapItem;
        RichEditUI.SetFloatingObjectSquareTextWrapTypeItem richEditFloatingSquareWrapItem;
        RichEditUI.SetFloatingObjectTightTextWrapTypeItem richEditFloatingTightWrapItem;
        RichEditUI.SetFloatingObjectThroughTextWrapTypeItem richEditFloatingThroughWrapItem;
        RichEditUI.SetFloatingObjectTopAndBottomTextWrapTypeItem richEditFloatingTopBottomWrapItem;
        RichEditUI.SetFloatingObjectBehindTextWrapTypeItem richEditFloatingBehindWrapItem;
        RichEditUI.SetFloatingObjectInFrontOfTextWrapTypeItem richEditFloatingInFrontWrapItem;
        RichEditUI.ChangeFloatingObjectAlignmentItem richEditChangeFloatingAlignmentItem;
        RichEditUI.SetFloatingObjectTopLeftAlignmentItem richEditFloatingTopLeftItem;
        RichEditUI.SetFloatingObjectTopCenterAlignmentItem richEditFloatingTopCenterItem;
        RichEditUI.SetFloatingObjectTopRightAlignmentItem richEditFloatingTopRightItem;
        RichEditUI.SetFloatingObjectMiddleLeftAlignmentItem richEditFloatingMiddleLeftItem;
        RichEditUI.SetFloatingObjectMiddleCenterAlignmentItem richEditFloatingMiddleCenterItem;
        RichEditUI.SetFloatingObjectMiddleRightAlignmentItem richEditFloatingMiddleRightItem;
        RichEditUI.SetFloatingObjectBottomLeftAlignmentItem richEditFloatingBottomLeftItem;
        RichEditUI.SetFloatingObjectBottomCenterAlignmentItem richEditFloatingBottomCenterItem;
        RichEditUI.SetFloatingObjectBottomRightAlignmentItem richEditFloatingBottomRightItem;
        /// <summary>
        /// Z-order commands for floating objects, grouped under bring-forward and send-backward
        /// submenus.
        /// </summary>
        RichEditUI.FloatingObjectBringForwardSubItem richEditBringForwardSubItem;
        RichEditUI.FloatingObjectBringForwardItem richEditBringForwardItem;
        RichEditUI.FloatingObjectBringToFrontItem richEditBringToFrontItem;
        RichEditUI.FloatingObjectBringInFrontOfTextItem richEditBringInFrontOfTextItem;
        RichEditUI.FloatingObjectSendBackwardSubItem richEditSendBackwardSubItem;
        RichEditUI.FloatingObjectSendBackwardItem richEditSendBackwardItem;
        RichEditUI.FloatingObjectSendToBackItem richEditSendToBackItem;
        RichEditUI.FloatingObjectSendBehindTextItem richEditSendBehindTextItem;
        /// <summary>
        /// Range filter interactivity and coloring groups, and text box editing, data and coloring
        /// groups.
        /// </summary>
        RangeFilterInteractivityRibbonPageGroup rangeFilterInteractivityPageGroup;
        ColoringOptionsRibbonPageGroup rangeFilterColoringOptionsGroup;
        TextBoxEditingRibbonPageGroup textBoxEditingGroup;
        DataRibbonPage textBoxDataPage;
        FilteringRibbonPageGroup textBoxFilteringGroup;
        InteractivitySettingsRibbonPageGroup textBoxInteractivityGroup;
        ColoringOptionsRibbonPageGroup textBoxColoringOptionsGroup;
        /// <summary>
        /// Bound image tools category with its own size mode and alignment groups, separate
        /// instances from the static image category's groups.
        /// </summary>
        BoundImageToolsRibbonPageCategory boundImageToolsCategory;
        DataRibbonPage boundImageDataPage;
        FilteringRibbonPageGroup boundImageFilteringGroup;
        InteractivitySettingsRibbonPageGroup boundImageInteractivityGroup;
        DashboardItemDesignRibbonPage boundImageItemDesignPage;
        CommonItemDesignRibbonPageGroup boundImageCommonItemDesignGroup;
        ImageSizeModeRibbonPageGroup boundImageSizeModeGroup;
        ImageAlignmentRibbonPageGroup boundImageAlignmentGroup;
        /// <summary>
        /// Rich text editor contextual category and the editor's pages and groups: file, home,
        /// insert, page layout, table design, table layout and floating picture format.
        /// </summary>
        TextBoxEditorRibbonPageCategory textBoxEditorToolsCategory;
        RichEditUI.FileRibbonPage richEditFilePage;
        RichEditUI.CommonRibbonPageGroup richEditCommonGroup;
        RichEditUI.HomeRibbonPage richEditHomePage;
        RichEditUI.ClipboardRibbonPageGroup richEditClipboardGroup;
        RichEditUI.FontRibbonPageGroup richEditFontGroup;
        RichEditUI.ParagraphRibbonPageGroup richEditParagraphGroup;
        RichEditUI.StylesRibbonPageGroup richEditStylesGroup;
        RichEditUI.EditingRibbonPageGroup richEditEditingGroup;
        RichEditUI.InsertRibbonPage richEditInsertPage;
        RichEditUI.TablesRibbonPageGroup richEditTablesGroup;
        RichEditUI.IllustrationsRibbonPageGroup richEditIllustrationsGroup;
        RichEditUI.LinksRibbonPageGroup richEditLinksGroup;
        RichEditUI.SymbolsRibbonPageGroup richEditSymbolsGroup;
        RichEditUI.PageLayoutRibbonPage richEditPageLayoutPage;
        RichEditUI.PageBackgroundRibbonPageGroup richEditPageBackgroundGroup;
        RichEditUI.TableDesignRibbonPage richEditTableDesignPage;
        RichEditUI.TableStyleOptionsRibbonPageGroup richEditTableStyleOptionsGroup;
        RichEditUI.TableStylesRibbonPageGroup richEditTableStylesGroup;
        RichEditUI.TableDrawBordersRibbonPageGroup richEditTableDrawBordersGroup;
        RichEditUI.TableLayoutRibbonPage richEditTableLayoutPage;
        RichEditUI.TableTableRibbonPageGroup richEditTableGroup;
        RichEditUI.TableRowsAndColumnsRibbonPageGroup richEditTableRowsAndColumnsGroup;
        RichEditUI.TableMergeRibbonPageGroup richEditTableMergeGroup;
        RichEditUI.TableCellSizeRibbonPageGroup richEditTableCellSizeGroup;
        RichEditUI.TableAlignmentRibbonPageGroup richEditTableAlignmentGroup;
        RichEditUI.FloatingPictureToolsFormatPage richEditFloatingPictureFormatPage;
        RichEditUI.FloatingPictureToolsShapeStylesPageGroup richEditFloatingPictureShapeStylesGroup;
        RichEditUI.FloatingPictureToolsArrangePageGroup richEditFloatingPictureArrangeGroup;
        /// <summary>
        /// Extract source group and a further set of convert items for the extract context,
        /// including scatter chart and filter element conversions.
        /// </summary>
        ExtractSourceRibbonPageGroup extractSourceGroup;
        ConvertToPivotBarItem extractConvertToPivotItem;
        ConvertToGridBarItem extractConvertToGridItem;
        ConvertToChartBarItem extractConvertToChartItem;
        ConvertToScatterChartBarItem extractConvertToScatterChartItem;
        ConvertToPieBarItem extractConvertToPieItem;
        ConvertToGaugeBarItem extractConvertToGaugeItem;
        ConvertToCardBarItem extractConvertToCardItem;
        ConvertToChoroplethMapBarItem extractConvertToChoroplethMapItem;
        ConvertGeoPointMapBaseBarItem extractConvertGeoPointMapBaseItem;
        ConvertToGeoPointMapBarItem extractConvertToGeoPointMapItem;
        ConvertToBubbleMapBarItem extractConvertToBubbleMapItem;
        ConvertToPieMapBarItem extractConvertToPieMapItem;
        ConvertToRangeFilterBarItem extractConvertToRangeFilterItem;
        ConvertToFilterElementsBaseBarItem extractConvertToFilterElementsItem;
        ConvertToComboBoxBarItem extractConvertToComboBoxItem;
        ConvertToListBoxBarItem extractConvertToListBoxItem;
        ConvertToTreeViewBarItem extractConvertToTreeViewItem;
        /// <summary>
        /// Bar controller for the text box editor ribbon items, distinct from
        /// dashboardBarController.
        /// </summary>
        TextBoxEditorBarController textBoxEditorBarController;
        /// <summary>
        /// Treemap insertion, pivot initial expand state, pie label position, filter element search
        /// and treemap layout algorithm and direction choices.
        /// </summary>
        InsertTreemapBarItem insertTreemapItem;
        PivotInitialStateBarItem pivotInitialStateItem;
        PivotAutoExpandColumnBarItem pivotAutoExpandColumnItem;
        PivotAutoExpandRowBarItem pivotAutoExpandRowItem;
        PieLabelPositionBarItem pieLabelPositionItem;
        PieLabelPositionOutsideBarItem pieLabelPositionOutsideItem;
        PieLabelPositionInsideBarItem pieLabelPositionInsideItem;
        FilterElementEnableSearchBarItem filterElementEnableSearchItem;
        TreemapSliceAndDiceLayoutAlgorithmBarItem treemapSliceAndDiceItem;
        TreemapSquarifiedLayoutAlgorithmBarItem treemapSquarifiedItem;
        TreemapStripedLayoutAlgorithmBarItem treemapStripedItem;
        TreemapLayoutDirectionBarItem treemapLayoutDirectionItem;
        TreemapBottomLeftToTopRightLayoutDirectionBarItem treemapBottomLeftToTopRightItem;
        TreemapBottomRightToTopLeftLayoutDirectionBarItem treemapBottomRightToTopLeftItem;
        TreemapTopLeftToBottomRightLayoutDirectionBarItem treemapTopLeftToBottomRightItem;
        TreemapTopRightToBottomLeftLayoutDirectionBarItem treemapTopRightToBottomLeftItem;
        /// <summary>
        /// Treemap tile and group label and tooltip choices, each set being none, argument, value
        /// or argument and value.
        /// </summary>
        TreemapTileLabelsBarItem treemapTileLabelsItem;
        TreemapTileLabelsNoneBarItem treemapTileLabelsNoneItem;
        TreemapTileLabelsArgumentBarItem treemapTileLabelsArgumentItem;
        TreemapTileLabelsValueBarItem treemapTileLabelsValueItem;
        TreemapTileLabelsArgumentAndValueBarItem treemapTileLabelsArgumentAndValueItem;
        TreemapTileTooltipsBarItem treemapTileTooltipsItem;
        TreemapTileTooltipsNoneBarItem treemapTileTooltipsNoneItem;
        TreemapTileTooltipsArgumentBarItem treemapTileTooltipsArgumentItem;
        TreemapTileTooltipsValueBarItem treemapTileTooltipsValueItem;
        TreemapTileTooltipsArgumentAndValueBarItem treemapTileTooltipsArgumentAndValueItem;
        TreemapGroupLabelsBarItem treemapGroupLabelsItem;
        TreemapGroupLabelsNoneBarItem treemapGroupLabelsNoneItem;
        TreemapGroupLabelsArgumentBarItem treemapGroupLabelsArgumentItem;
        TreemapGroupLabelsValueBarItem treemapGroupLabelsValueItem;
        TreemapGroupLabelsArgumentAndValueBarItem treemapGroupLabelsArgumentAndValueItem;
        TreemapGroupTooltipsBarItem treemapGroupTooltipsItem;
        TreemapGroupTooltipsNoneBarItem treemapGroupTooltipsNoneItem;
        TreemapGroupTooltipsArgumentBarItem treemapGroupTooltipsArgumentItem;
        TreemapGroupTooltipsValueBarItem treemapGroupTooltipsValueItem;
        TreemapGroupTooltipsArgumentAndValueBarItem treemapGroupTooltipsArgumentAndValueItem;
        /// <summary>
        /// Pivot initial state, tree view options and the treemap tools category with layout, label
        /// and coloring groups.
        /// </summary>
        PivotInitialStateRibbonPageGroup pivotInitialStateGroup;
        TreeViewOptionsRibbonPageGroup treeViewOptionsGroup;
        TreemapToolsRibbonPageCategory treemapToolsCategory;
        DataRibbonPage treemapDataPage;
        FilteringRibbonPageGroup treemapFilteringGroup;
        MasterFilterRibbonPageGroup treemapMasterFilterGroup;
        InteractivitySettingsRibbonPageGroup treemapInteractivityGroup;
        DashboardItemDesignRibbonPage treemapItemDesignPage;
        CommonItemDesignRibbonPageGroup treemapCommonItemDesignGroup;
        TreemapLayoutRibbonPageGroup treemapLayoutGroup;
        TreemapTileLabelsRibbonPageGroup treemapTileLabelsGroup;
        TreemapGroupLabelsRibbonPageGroup treemapGroupLabelsGroup;
        ColoringOptionsRibbonPageGroup treemapColoringOptionsGroup;
        /// <summary>
        /// Right-to-left list and indent commands, paragraph direction toggles and extended
        /// justification choices for scripts that use them.
        /// </summary>
        RichEditUI.RtlToggleBulletedListItem richEditRtlToggleBulletedListItem;
        RichEditUI.RtlToggleNumberingListItem richEditRtlToggleNumberingListItem;
        RichEditUI.RtlToggleMultiLevelListItem richEditRtlToggleMultiLevelListItem;
        RichEditUI.RtlDecreaseIndentItem richEditRtlDecreaseIndentItem;
        RichEditUI.RtlIncreaseIndentItem richEditRtlIncreaseIndentItem;
        RichEditUI.ToggleParagraphLeftToRightItem richEditToggleLeftToRightItem;
        RichEditUI.ToggleParagraphRightToLeftItem richEditToggleRightToLeftItem;
        RichEditUI.ToggleParagraphAlignmentArabicJustifyGroupItem richEditArabicJustifyGroupItem;
        RichEditUI.ToggleParagraphAlignmentArabicJustifyItem richEditArabicJustifyItem;
        RichEditUI.ToggleParagraphAlignmentJustifyLowItem richEditJustifyLowItem;
        RichEditUI.ToggleParagraphAlignmentJustifyMediumItem richEditJustifyMediumItem;
        RichEditUI.ToggleParagraphAlignmentJustifyHighItem richEditJustifyHighItem;
        RichEditUI.ToggleParagraphAlignmentDistributeItem richEditDistributeItem;
        RichEditUI.ToggleParagraphAlignmentThaiDistributeItem richEditThaiDistributeItem;
        RichEditUI.SetFloatingObjectInlineTextWrapTypeItem richEditFloatingInlineWrapItem;
        /// <summary>
        /// Tab container commands and federation query commands: add, edit, rename and delete.
        /// </summary>
        InsertTabContainerBarItem insertTabContainerItem;
        DeleteTabContainerBarItem deleteTabContainerItem;
        DeleteTabPageBarItem deleteTabPageItem;
        AddFederationQueryBarItem addFederationQueryItem;
        EditFederationQueryBarItem editFederationQueryItem;
        RenameFederationQueryBarItem renameFederationQueryItem;
        DeleteFederationQueryBarItem deleteFederationQueryItem;
        /// <summary>
        /// Another DashboardSkinsBarItem reference, separate from dashboardSkinsItem, followed by
        /// date filter type, arrangement mode, date picker location and period editing choices.
        /// </summary>
        DashboardSkinsBarItem dashboardSkinsMenuItem;
        DateFilterTypeBarItem dateFilterTypeItem;
        DateFilterExactTypeBarItem dateFilterExactTypeItem;
        DateFilterFromTypeBarItem dateFilterFromTypeItem;
        DateFilterToTypeBarItem dateFilterToTypeItem;
        DateFilterRangeTypeBarItem dateFilterRangeTypeItem;
        DateFilterArrangementModeBarItem dateFilterArrangementModeItem;
        DateFilterAutoHeightArrangementModeBarItem dateFilterAutoHeightItem;
        DateFilterHorizontalArrangementModeBarItem dateFilterHorizontalItem;
        DateFilterVerticalArrangementModeBarItem dateFilterVerticalItem;
        DateFilterDatePickerLocationBarItem dateFilterDatePickerLocationItem;
        DateFilterFarDatePickerLocationBarItem dateFilterFarDatePickerItem;
        DateFilterNearDatePickerLocationBarItem dateFilterNearDatePickerItem;
        DateFilterHiddenDatePickerLocationBarItem dateFilterHiddenDatePickerItem;
        DateFilterEditDateTimePeriodsBarItem dateFilterEditDateTimePeriodsItem;
        /// <summary>
        /// Caption and naming commands for groups and tab pages, tab page master filter settings,
        /// showing an item as a tab page and reordering tabs.
        /// </summary>
        ShowGroupCaptionBarItem showGroupCaptionItem;
        EditGroupNamesBarItem editGroupNamesItem;
        TabPageMasterFilterBarItem tabPageMasterFilterItem;
        TabPageIgnoreMasterFilterBarItem tabPageIgnoreMasterFilterItem;
        ShowTabPageCaptionBarItem showTabPageCaptionItem;
        EditTabPageNamesBarItem editTabPageNamesItem;
        DisplayItemAsTabPageBarItem displayItemAsTabPageItem;
        ReorderTabsBarItem reorderTabsItem;
        /// <summary>
        /// Date filter, tab page and tab container tools categories with their layout, operation
        /// and reorder groups.
        /// </summary>
        DateFilterToolsRibbonPageCategory dateFilterToolsCategory;
        DataRibbonPage dateFilterDataPage;
        InteractivitySettingsRibbonPageGroup dateFilterInteractivityGroup;
        DashboardItemDesignRibbonPage dateFilterItemDesignPage;
        DateFilterLayoutRibbonPageGroup dateFilterLayoutGroup;
        DateFilterInteractivityRibbonPageGroup dateFilterInteractivityPageGroup;
        TabPageToolsRibbonPageCategory tabPageToolsCategory;
        DataRibbonPage tabPageDataPage;
        MasterFilterRibbonPageGroup tabPageMasterFilterGroup;
        DashboardItemDesignRibbonPage tabPageItemDesignPage;
        CommonItemDesignRibbonPageGroup tabPageCommonItemDesignGroup;
        TabPageLayoutRibbonPageGroup tabPageLayoutGroup;
        TabContainerToolsRibbonPageCategory tabContainerToolsCategory;
        DashboardItemDesignRibbonPage tabContainerItemDesignPage;
        TabContainerReorderTabsRibbonPageGroup tabContainerReorderTabsGroup;
        TabContainerOperationRibbonPageGroup tabContainerOperationGroup;
        TabPageOperationRibbonPageGroup tabPageOperationGroup;
        /// <summary>
        /// Federation query and skin palette groups, layout options, and editors for MongoDB, XPO
        /// and JSON data sources with MongoDB query management.
        /// </summary>
        FederationDataSourceQueryRibbonPageGroup federationDataSourceQueryGroup;
        SkinPaletteGalleryRibbonPageGroup skinPaletteGalleryGroup;
        LayoutOptionsBarItem layoutOptionsItem;
        EditMongoDBConnectionBarItem editMongoDbConnectionItem;
        EditXpoConnectionBarItem editXpoConnectionItem;
        EditJsonDataSourceBarItem editJsonDataSourceItem;
        ManageMongoDBQueriesBarItem manageMongoDbQueriesItem;
        RenameMongoDBQueryBarItem renameMongoDbQueryItem;
        DeleteMongoDBQueryBarItem deleteMongoDbQueryItem;
        /// <summary>
        /// Further skin item references, the visible data filter editor and the MongoDB query
        /// group.
        /// </summary>
        DashboardSkinsBarItem dashboardSkinsGalleryItem;
        EditVisibleDataFilterBarItem editVisibleDataFilterItem;
        DashboardSkinsBarItem dashboardSkinsRibbonItem;
        MongoDBDataSourceQueryRibbonPageGroup mongoDbDataSourceQueryGroup;
        DashboardSkinsBarItem dashboardSkinsPaletteItem;
        /// <summary>
        /// Grid filter row and total update commands, rich text watermarks and the grid filter
        /// group with its own common design group.
        /// </summary>
        GridFilterRowBarItem gridFilterRowItem;
        GridUpdateTotalsBarItem gridUpdateTotalsItem;
        RichEditUI.WatermarkItem richEditWatermarkItem;
        RichEditUI.DeleteWatermarkItem richEditDeleteWatermarkItem;
        GridFilterRibbonPageGroup gridFilterGroup;
        CommonItemDesignRibbonPageGroup gridFilterCommonItemDesignGroup;
        /// <summary>
        /// Filter element insert submenu with combo box, list box, tree view and date filter
        /// choices.
        /// </summary>
        InsertFilterElementSubItem insertFilterElementSubItem;
        InsertComboBoxBarItem insertComboBoxItem;
        InsertListBoxBarItem insertListBoxItem;
        InsertTreeViewBarItem insertTreeViewItem;
        InsertDateFilterBarItem insertDateFilterItem;
        /// <summary>
        /// Parent convert command for the selected item and its target kinds, a set that also
        /// covers treemap, date filter, bound image and text box.
        /// </summary>
        ConvertDashboardItemTypeBarItem convertDashboardItemTypeItem;
        ConvertToPivotBarItem convertItemToPivotItem;
        ConvertToGridBarItem convertItemToGridItem;
        ConvertToChartBarItem convertItemToChartItem;
        ConvertToScatterChartBarItem convertItemToScatterChartItem;
        ConvertToPieBarItem convertItemToPieItem;
        ConvertToGaugeBarItem convertItemToGaugeItem;
        ConvertToCardBarItem convertItemToCardItem;
        ConvertToTreemapBarItem convertItemToTreemapItem;
        ConvertToChoroplethMapBarItem convertItemToChoroplethMapItem;
        ConvertGeoPointMapBaseBarItem convertItemToGeoPointMapBaseItem;
        ConvertToGeoPointMapBarItem convertItemToGeoPointMapItem;
        ConvertToBubbleMapBarItem convertItemToBubbleMapItem;
        ConvertToPieMapBarItem convertItemToPieMapItem;
        ConvertToRangeFilterBarItem convertItemToRangeFilterItem;
        ConvertToFilterElementsBaseBarItem convertItemToFilterElementsItem;
        ConvertToComboBoxBarItem convertItemToComboBoxItem;
        ConvertToListBoxBarItem convertItemToListBoxItem;
        ConvertToTreeViewBarItem convertItemToTreeViewItem;
        ConvertToDateFilterBarItem convertItemToDateFilterItem;
        ConvertToBoundImageBarItem convertItemToBoundImageItem;
        ConvertToTextBoxBarItem convertItemToTextBoxItem;
        /// <summary>
        /// Dashboard parameters and calculated field commands, skin theme and palette choices, and
        /// item caption and naming commands.
        /// </summary>
        DashboardParametersBarItem dashboardParametersItem;
        AddCalculatedFieldBarItem addCalculatedFieldItem;
        DashboardSkinsBarItem dashboardSkinsThemeItem;
        DashboardSkinDropDownButtonItem dashboardSkinDropDownItem;
        DashboardSkinPaletteRibbonGalleryBarItem dashboardSkinPaletteGalleryItem;
        ShowItemCaptionBarItem showItemCaptionItem;
        EditItemNamesBarItem editItemNamesItem;
        /// <summary>
        /// Pivot totals and grand totals visibility, split into column and row variants.
        /// </summary>
        PivotShowTotalsBarItem pivotShowTotalsItem;
        PivotShowColumnTotalsBarItem pivotShowColumnTotalsItem;
        PivotShowRowTotalsBarItem pivotShowRowTotalsItem;
        PivotShowGrandTotalsBarItem pivotShowGrandTotalsItem;
        PivotShowColumnGrandTotalsBarItem pivotShowColumnGrandTotalsItem;
        PivotShowRowGrandTotalsBarItem pivotShowRowGrandTotalsItem;
        /// <summary>
        /// Pivot layout type (compact or tabular), row and column total positions, value position
        /// and a reset of these layout options.
        /// </summary>
        PivotLayoutTypeBarItem pivotLayoutTypeItem;
        PivotLayoutTypeCompactBarItem pivotLayoutCompactItem;
        PivotLayoutTypeTabularBarItem pivotLayoutTabularItem;
        PivotRowTotalsPositionBarItem pivotRowTotalsPositionItem;
        PivotRowTotalsPositionTopBarItem pivotRowTotalsTopItem;
        PivotRowTotalsPositionBottomBarItem pivotRowTotalsBottomItem;
        PivotColumnTotalsPositionBarItem pivotColumnTotalsPositionItem;
        PivotColumnTotalsPositionNearBarItem pivotColumnTotalsNearItem;
        PivotColumnTotalsPositionFarBarItem pivotColumnTotalsFarItem;
        PivotValuesPositionBarItem pivotValuesPositionItem;
        PivotValuesPositionColumnsBarItem pivotValuesColumnsItem;
        PivotValuesPositionRowsBarItem pivotValuesRowsItem;
        PivotResetLayoutOptionsBarItem pivotResetLayoutOptionsItem;
        /// <summary>
        /// Galleries for chart, scatter chart, map and weighted legend positions and for chart and
        /// range filter series types, and the pivot layout group that hosts the pivot layout
        /// commands.
        /// </summary>
        GalleryChartLegendPositionItem galleryChartLegendPositionItem;
        GalleryChartSeriesTypeItem galleryChartSeriesTypeItem;
        GalleryScatterChartLegendPositionItem galleryScatterChartLegendPositionItem;
        GalleryRangeFilterSeriesTypeItem galleryRangeFilterSeriesTypeItem;
        GalleryMapLegendPositionItem galleryMapLegendPositionItem;
        GalleryWeightedLegendPositionItem galleryWeightedLegendPositionItem;
        PivotLayoutRibbonPageGroup pivotLayoutGroup;

        /// <summary>
        /// Creates the form's controls: the ribbon, with the home page's file group (new, open,
        /// save and save as) and the chart item's layout group, and the designer filling the rest.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ribbonControl = new DevExpress.XtraBars.Ribbon.RibbonControl();
            designer = new DashboardDesigner();
            homePage = new HomeRibbonPage();
            fileGroup = new FileRibbonPageGroup();
            fileNewItem = new FileNewBarItem();
            fileOpenItem = new FileOpenBarItem();
            fileSaveItem = new FileSaveBarItem();
            fileSaveAsItem = new FileSaveAsBarItem();
            chartToolsCategory = new ChartToolsRibbonPageCategory();
            chartItemDesignPage = new DashboardItemDesignRibbonPage();
            chartLayoutGroup = new ChartLayoutPageGroup();
            ((ISupportInitialize)ribbonControl).BeginInit();
            SuspendLayout();
            ribbonControl.Items.AddRange(new DevExpress.XtraBars.BarItem[] { fileNewItem, fileOpenItem, fileSaveItem, fileSaveAsItem });
            ribbonControl.Pages.Add(homePage);
            ribbonControl.PageCategories.Add(chartToolsCategory);
            ribbonControl.Dock = DockStyle.Top;
            ribbonControl.Name = "ribbonControl";
            homePage.Groups.Add(fileGroup);
            fileGroup.ItemLinks.Add(fileNewItem);
            fileGroup.ItemLinks.Add(fileOpenItem);
            fileGroup.ItemLinks.Add(fileSaveItem);
            fileGroup.ItemLinks.Add(fileSaveAsItem);
            chartToolsCategory.Pages.Add(chartItemDesignPage);
            chartItemDesignPage.Groups.Add(chartLayoutGroup);
            designer.Dock = DockStyle.Fill;
            designer.Name = "designer";
            Controls.Add(designer);
            Controls.Add(ribbonControl);
            Name = "DashboardDesignerForm";
            ((ISupportInitialize)ribbonControl).EndInit();
            ResumeLayout(false);
        }
    }
}
