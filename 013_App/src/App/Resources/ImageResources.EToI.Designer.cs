using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;

namespace App.Resources
{
    internal partial class ImageResources
    {
        internal static global::System.Drawing.Bitmap ExportMaterialUsageLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportMaterialUsageLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportModelResultsLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportModelResultsLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportModelResultsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportModelResultsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportNeuralNetworkModelToOnnxLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportNeuralNetworkModelToOnnxLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportNeuralNetworkModelToOnnxSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportNeuralNetworkModelToOnnxSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPeriodicOutputStatisticLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPeriodicOutputStatisticLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPeriodicOutputStatisticLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPeriodicOutputStatisticLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPeriodicStateStatisticLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPeriodicStateStatisticLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPeriodicStateStatisticLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPeriodicStateStatisticLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPeriodicTallyStatisticLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPeriodicTallyStatisticLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPeriodicTallyStatisticLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPeriodicTallyStatisticLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPlanForDataConnectorLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPlanForDataConnectorLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPlanForDataConnectorSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPlanForDataConnectorSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPlanResultsLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPlanResultsLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPlanResultsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPlanResultsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPortalModelingErrorsLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPortalModelingErrorsLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportPortalModelingErrorsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportPortalModelingErrorsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceCapacityLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceCapacityLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceCapacityLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceCapacityLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceInfoLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceInfoLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceInfoLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceInfoLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceStateLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceStateLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceStateLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceStateLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceUsageLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceUsageLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResourceUsageLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResourceUsageLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResponseDetailLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResponseDetailLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResponseDetailSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResponseDetailSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResponseSummaryLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResponseSummaryLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportResponseSummarySmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportResponseSummarySmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportStateObservationLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportStateObservationLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportStateObservationLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportStateObservationLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTableLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTableLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTableReportLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTableReportLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTableReportSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTableReportSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTableSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTableSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTallyObservationLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTallyObservationLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTallyObservationLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTallyObservationLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTaskLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTaskLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTaskLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTaskLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTaskStateLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTaskStateLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTaskStateLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTaskStateLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTransporterUsageLogLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTransporterUsageLogLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExportTransporterUsageLogSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExportTransporterUsageLogSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExpressionFunctionsViewLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExpressionFunctionsViewLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExpressionFunctionsViewSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExpressionFunctionsViewSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExternallyVisibleLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExternallyVisibleLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExternallyVisibleSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExternallyVisibleSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExternalViewLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExternalViewLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ExternalViewSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ExternalViewSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FacilityViewLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FacilityViewLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FacilityViewSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FacilityViewSmall", resourceCulture);
        }

        internal static string FailedToLoadLibraryMessage()
        {
            return Manager.GetString("FailedToLoadLibraryMessage", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FailureElementLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FailureElementLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FailureElementSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FailureElementSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FastForwardLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FastForwardLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FastForwardSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FastForwardSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FilterLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FilterLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FilterSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FilterSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FinancialsLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FinancialsLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FinancialsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FinancialsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FixedModelLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FixedModelLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap FixedModelSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("FixedModelSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ForeignKeyPropertyLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ForeignKeyPropertyLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ForeignKeyPropertySmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ForeignKeyPropertySmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ForeignKeyStateLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ForeignKeyStateLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ForeignKeyStateSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ForeignKeyStateSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToCustomDateLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToCustomDateLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToCustomDateSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToCustomDateSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToFirstDayOfMonthLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToFirstDayOfMonthLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToFirstDayOfMonthSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToFirstDayOfMonthSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToFirstDayOfWeekLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToFirstDayOfWeekLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToFirstDayOfWeekSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToFirstDayOfWeekSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToTodayLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToTodayLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttGoToTodaySmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttGoToTodaySmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttShowFilteredOutItemsLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttShowFilteredOutItemsLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttShowFilteredOutItemsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttShowFilteredOutItemsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewByOwnerSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewByOwnerSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewByResourceSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewByResourceSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewCapacityPlotsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewCapacityPlotsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewConstraintsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewConstraintsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewExceptionsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewExceptionsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewPopulationMembersSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewPopulationMembersSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewResourceStatesSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewResourceStatesSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewRidersOnResourceRowSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewRidersOnResourceRowSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewRidersOnSubRowSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewRidersOnSubRowSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewStateStatisticsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewStateStatisticsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewSummariesSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewSummariesSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewTableColumnsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewTableColumnsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewTargetsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewTargetsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewTaskConstraintsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewTaskConstraintsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewTaskResourceUsagesSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewTaskResourceUsagesSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewTasksSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewTasksSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewZoomInLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewZoomInLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewZoomInSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewZoomInSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewZoomOutLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewZoomOutLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttViewZoomOutSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttViewZoomOutSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomAllLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomAllLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomAllSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomAllSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomDayLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomDayLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomDaySmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomDaySmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomHourLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomHourLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomHourSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomHourSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomMonthLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomMonthLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomMonthSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomMonthSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomRangeLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomRangeLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomRangeSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomRangeSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomWeekLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomWeekLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomWeekSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomWeekSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomYearLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomYearLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GanttZoomYearSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GanttZoomYearSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GenerateExpressionReferenceGuideLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GenerateExpressionReferenceGuideLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GenerateExpressionReferenceGuideSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GenerateExpressionReferenceGuideSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GenerateScenariosLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GenerateScenariosLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GenerateScenariosSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GenerateScenariosSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap Get3DModelsLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("Get3DModelsLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap Get3DModelsSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("Get3DModelsSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GoToCurrentStepLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GoToCurrentStepLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GoToCurrentStepSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GoToCurrentStepSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GoToNextStepLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GoToNextStepLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap GoToNextStepSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("GoToNextStepSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap Help()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("Help", resourceCulture);
        }

        internal static string HelpFileNotFound()
        {
            return Manager.GetString("HelpFileNotFound", resourceCulture);
        }

        internal static string ImageFileFilter()
        {
            return Manager.GetString("ImageFileFilter", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportAllTablesForActiveBindingLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportAllTablesForActiveBindingLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportAllTablesForActiveBindingSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportAllTablesForActiveBindingSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportAllTablesLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportAllTablesLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportAllTablesSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportAllTablesSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportDashboardReportLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportDashboardReportLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportDashboardReportSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportDashboardReportSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportForDataConnectorLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportForDataConnectorLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportForDataConnectorSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportForDataConnectorSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportGeometryLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportGeometryLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportGeometrySmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportGeometrySmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportGridDataLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportGridDataLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportGridDataSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportGridDataSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportSkyBoxLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportSkyBoxLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportSkyBoxSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportSkyBoxSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableAtStartOfRunLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableAtStartOfRunLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableAtStartOfRunSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableAtStartOfRunSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableManuallyLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableManuallyLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableManuallySmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableManuallySmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableReportLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableReportLarge", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableReportSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableReportSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap ImportTableSmall()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("ImportTableSmall", resourceCulture);
        }

        internal static global::System.Drawing.Bitmap InputAnalysisViewLarge()
        {
            return (global::System.Drawing.Bitmap)Manager.GetObject("InputAnalysisViewLarge", resourceCulture);
        }

        /// <summary>The vector image of the dashboard designer's axis scale settings button.</summary>
        internal static global::DevExpress.Utils.Svg.SvgImage ChartAxesScaleSettings
        {
            get { return (global::DevExpress.Utils.Svg.SvgImage)Manager.GetObject("ChartAxesScaleSettings", resourceCulture); }
        }
    }
}
