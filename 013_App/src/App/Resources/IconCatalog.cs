/*
 * Gathers application images, and a few strings, from ImageResources into static readonly fields
 * in four classes. Each class fills its fields once, in declaration order, in its static
 * initializer the first time that class is used. An exception from any ImageResources member used
 * there makes the whole class fail with a TypeInitializationException. Every user shares the same
 * Image instances, so no caller may dispose one.
 */
namespace App.Resources
{
    using System.Drawing;

    /// <summary>
    /// Numbered icons, mostly in pairs of neighbouring fields. Where the source names show the
    /// size, the lower number is usually Small but in several pairs is Large, so pick a field by
    /// its source member rather than by odd or even number.
    /// </summary>
    internal class IconCatalog
    {
        /// <summary>
        /// Method calls such as FacilityViewSmall() and properties such as TokenSmall both end up
        /// as one stored reference, and each method is called only once, by the initializer.
        /// </summary>
        public static readonly Image CatalogIcon001 = ImageResources.FacilityViewSmall();
        public static readonly Image CatalogIcon002 = ImageResources.FacilityViewLarge();
        /// <summary>
        /// Which of 003 to 008 is small or large cannot be read from the member names.
        /// </summary>
        public static readonly Image CatalogIcon003 = ImageResources.fw();
        public static readonly Image CatalogIcon004 = ImageResources.fW();
        public static readonly Image CatalogIcon005 = ImageResources.fv();
        public static readonly Image CatalogIcon006 = ImageResources.fV();
        public static readonly Image CatalogIcon007 = ImageResources.CR();
        public static readonly Image CatalogIcon008 = ImageResources.Co();
        public static readonly Image CatalogIcon009 = ImageResources.TokenSmall;
        public static readonly Image CatalogIcon010 = ImageResources.TokenLarge;
        public static readonly Image CatalogIcon011 = ImageResources.Hj();
        public static readonly Image CatalogIcon012 = ImageResources.HJ();
        public static readonly Image CatalogIcon013 = ImageResources.ExternalViewSmall();
        public static readonly Image CatalogIcon014 = ImageResources.ExternalViewLarge();
        public static readonly Image CatalogIcon015 = ImageResources.AddAdditionalSymbolSmallImage;
        public static readonly Image CatalogIcon016 = ImageResources.AddAdditionalSymbolLargeImage;
        public static readonly Image CatalogIcon017 = ImageResources.bC();
        public static readonly Image CatalogIcon018 = ImageResources.bb();
        public static readonly Image CatalogIcon019 = ImageResources.bG();
        public static readonly Image CatalogIcon020 = ImageResources.bf();
        public static readonly Image CatalogIcon021 = ImageResources.GC();
        public static readonly Image CatalogIcon022 = ImageResources.Gc();
        /// <summary>
        /// 023 and 024 reverse the usual order: the Large icon is stored first.
        /// </summary>
        public static readonly Image CatalogIcon023 = ImageResources.StateViewLarge();
        public static readonly Image CatalogIcon024 = ImageResources.StateViewSmall();
        public static readonly Image CatalogIcon025 = ImageResources.ca();
        public static readonly Image CatalogIcon026 = ImageResources.cB();
        /// <summary>
        /// 027 to 030 also store Large before Small, and 029/030 use properties where 027/028 call
        /// methods.
        /// </summary>
        public static readonly Image CatalogIcon027 = ImageResources.ExpressionFunctionsViewLarge();
        public static readonly Image CatalogIcon028 = ImageResources.ExpressionFunctionsViewSmall();
        public static readonly Image CatalogIcon029 = ImageResources.InputParameterViewLarge;
        public static readonly Image CatalogIcon030 = ImageResources.InputParameterViewSmall;
        public static readonly Image CatalogIcon031 = ImageResources.Hi();
        public static readonly Image CatalogIcon032 = ImageResources.HI();
        public static readonly Image CatalogIcon033 = ImageResources.ListDataViewSmall;
        public static readonly Image CatalogIcon034 = ImageResources.ListDataViewLarge;
        public static readonly Image CatalogIcon035 = ImageResources.ChangeoverMatrixSmallImage;
        public static readonly Image CatalogIcon036 = ImageResources.ChangeoverMatrixLargeImage;
        public static readonly Image CatalogIcon037 = ImageResources.TableViewSmall;
        public static readonly Image CatalogIcon038 = ImageResources.TableViewLarge;
        public static readonly Image CatalogIcon039 = ImageResources.TableBindingsViewSmall;
        public static readonly Image CatalogIcon040 = ImageResources.TableBindingsViewLarge;
        public static readonly Image CatalogIcon041 = ImageResources.MaterialElementSmall;
        public static readonly Image CatalogIcon042 = ImageResources.MaterialElementLarge;
        public static readonly Image CatalogIcon043 = ImageResources.LookupTableSmall;
        public static readonly Image CatalogIcon044 = ImageResources.LookupTableLarge;
        public static readonly Image CatalogIcon045 = ImageResources.Go();
        public static readonly Image CatalogIcon046 = ImageResources.GO();
        public static readonly Image CatalogIcon047 = ImageResources.NeuralNetworkModelSmall;
        public static readonly Image CatalogIcon048 = ImageResources.NeuralNetworkModelLarge;
        public static readonly Image CatalogIcon049 = ImageResources.MbdsViewSmall;
        public static readonly Image CatalogIcon050 = ImageResources.MbdsViewLarge;
        public static readonly Image CatalogIcon051 = ImageResources.MbdsResourcesViewSmall;
        public static readonly Image CatalogIcon052 = ImageResources.MbdsResourcesViewLarge;
        public static readonly Image CatalogIcon053 = ImageResources.MbdsEntitiesViewSmall;
        public static readonly Image CatalogIcon054 = ImageResources.MbdsEntitiesViewLarge;
        public static readonly Image CatalogIcon055 = ImageResources.MbdsLogsViewSmall;
        public static readonly Image CatalogIcon056 = ImageResources.MbdsLogsViewLarge;
        public static readonly Image CatalogIcon057 = ImageResources.InteractiveLogsViewSmall;
        public static readonly Image CatalogIcon058 = ImageResources.InteractiveLogsViewLarge;
        public static readonly Image CatalogIcon059 = ImageResources.gP();
        public static readonly Image CatalogIcon060 = ImageResources.go();
        public static readonly Image CatalogIcon061 = ImageResources.gO();
        public static readonly Image CatalogIcon062 = ImageResources.gn();
        public static readonly Image CatalogIcon063 = ImageResources.gM();
        public static readonly Image CatalogIcon064 = ImageResources.gl();
        /// <summary>
        /// Log view icons run from 065 to 080 as eight Small/Large pairs; only 069/070 come from
        /// method calls.
        /// </summary>
        public static readonly Image CatalogIcon065 = ImageResources.ConstraintLogViewSmallImage;
        public static readonly Image CatalogIcon066 = ImageResources.ConstraintLogViewLargeImage;
        public static readonly Image CatalogIcon067 = ImageResources.TransporterUsageLogViewSmall;
        public static readonly Image CatalogIcon068 = ImageResources.TransporterUsageLogViewLarge;
        public static readonly Image CatalogIcon069 = ImageResources.StateObservationLogViewSmall();
        public static readonly Image CatalogIcon070 = ImageResources.StateObservationLogViewLarge();
        public static readonly Image CatalogIcon071 = ImageResources.TallyObservationLogViewSmall;
        public static readonly Image CatalogIcon072 = ImageResources.TallyObservationLogViewLarge;
        public static readonly Image CatalogIcon073 = ImageResources.MaterialUsageLogViewSmall;
        public static readonly Image CatalogIcon074 = ImageResources.MaterialUsageLogViewLarge;
        public static readonly Image CatalogIcon075 = ImageResources.InventoryReviewLogViewSmall;
        public static readonly Image CatalogIcon076 = ImageResources.InventoryReviewLogViewLarge;
        public static readonly Image CatalogIcon077 = ImageResources.TaskLogViewSmall;
        public static readonly Image CatalogIcon078 = ImageResources.TaskLogViewLarge;
        public static readonly Image CatalogIcon079 = ImageResources.TaskStateLogViewSmall;
        public static readonly Image CatalogIcon080 = ImageResources.TaskStateLogViewLarge;
        public static readonly Image CatalogIcon081 = ImageResources.gN();
        public static readonly Image CatalogIcon082 = ImageResources.gm();
        public static readonly Image CatalogIcon083 = ImageResources.fP();
        public static readonly Image CatalogIcon084 = ImageResources.fo();
        public static readonly Image CatalogIcon085 = ImageResources.fQ();
        public static readonly Image CatalogIcon086 = ImageResources.fp();
        public static readonly Image CatalogIcon087 = ImageResources.fS();
        public static readonly Image CatalogIcon088 = ImageResources.fr();
        public static readonly Image CatalogIcon089 = ImageResources.MbdsTableViewSmall;
        public static readonly Image CatalogIcon090 = ImageResources.MbdsTableViewLarge;
        /// <summary>
        /// 091/092 store Large before Small, unlike the neighbouring 089/090 and 093/094.
        /// </summary>
        public static readonly Image CatalogIcon091 = ImageResources.MbdsResultsViewLarge;
        public static readonly Image CatalogIcon092 = ImageResources.MbdsResultsViewSmall;
        public static readonly Image CatalogIcon093 = ImageResources.TargetPerformanceSummaryViewSmall;
        public static readonly Image CatalogIcon094 = ImageResources.TargetPerformanceSummaryViewLarge;
        public static readonly Image CatalogIcon095 = ImageResources.TargetPerformanceDetailViewSmall;
        public static readonly Image CatalogIcon096 = ImageResources.TargetPerformanceDetailViewLarge;
        public static readonly Image CatalogIcon097 = ImageResources.TargetResultsViewSmall;
        public static readonly Image CatalogIcon098 = ImageResources.TargetResultsViewLarge;
        public static readonly Image CatalogIcon099 = ImageResources.gr();
        public static readonly Image CatalogIcon100 = ImageResources.gR();
        public static readonly Image CatalogIcon101 = ImageResources.bD();
        public static readonly Image CatalogIcon102 = ImageResources.bc();
        public static readonly Image CatalogIcon103 = ImageResources.SymbolViewSmall;
        public static readonly Image CatalogIcon104 = ImageResources.SymbolViewLarge;
        public static readonly Image CatalogIcon105 = ImageResources.SymbolLookViewSmall;
        public static readonly Image CatalogIcon106 = ImageResources.SymbolLookViewLarge;
        public static readonly Image CatalogIcon107 = ImageResources.PathDecoratorViewSmall;
        public static readonly Image CatalogIcon108 = ImageResources.PathDecoratorViewLarge;
        public static readonly Image CatalogIcon109 = ImageResources.gH();
        public static readonly Image CatalogIcon110 = ImageResources.gg();
        public static readonly Image CatalogIcon111 = ImageResources.TableReportViewSmall;
        public static readonly Image CatalogIcon112 = ImageResources.TableReportViewLarge;
        public static readonly Image CatalogIcon113 = ImageResources.ft();
        public static readonly Image CatalogIcon114 = ImageResources.fT();
        public static readonly Image CatalogIcon115 = ImageResources.bB();
        public static readonly Image CatalogIcon116 = ImageResources.ba();
        public static readonly Image CatalogIcon117 = ImageResources.ModelsViewSmall;
        public static readonly Image CatalogIcon118 = ImageResources.ModelsViewLarge;
        public static readonly Image CatalogIcon119 = ImageResources.cI();
        public static readonly Image CatalogIcon120 = ImageResources.ch();
        public static readonly Image CatalogIcon121 = ImageResources.SymbolsViewSmall;
        public static readonly Image CatalogIcon122 = ImageResources.SymbolViewLarge;
        /// <summary>
        /// Every pair from 123 to 130 stores Large before Small.
        /// </summary>
        public static readonly Image CatalogIcon123 = ImageResources.TexturesViewLarge;
        public static readonly Image CatalogIcon124 = ImageResources.TexturesViewSmall;
        public static readonly Image CatalogIcon125 = ImageResources.SkyBoxesViewLarge();
        public static readonly Image CatalogIcon126 = ImageResources.SkyBoxesViewSmall();
        public static readonly Image CatalogIcon127 = ImageResources.PathDecoratorsViewLarge;
        public static readonly Image CatalogIcon128 = ImageResources.PathDecoratorsViewSmall;
        public static readonly Image CatalogIcon129 = ImageResources.StartViewLarge();
        public static readonly Image CatalogIcon130 = ImageResources.StartViewSmall();
        public static readonly Image CatalogIcon131 = ImageResources.cF();
        public static readonly Image CatalogIcon132 = ImageResources.ce();
        public static readonly Image CatalogIcon133 = ImageResources.cH();
        public static readonly Image CatalogIcon134 = ImageResources.cg();
        public static readonly Image CatalogIcon135 = ImageResources.cG();
        public static readonly Image CatalogIcon136 = ImageResources.cf();
        /// <summary>
        /// 137/138 mix access styles: the Small icon is read from a property, the Large one from a
        /// method call.
        /// </summary>
        public static readonly Image CatalogIcon137 = ImageResources.InputAnalysisViewSmall;
        public static readonly Image CatalogIcon138 = ImageResources.InputAnalysisViewLarge();
        public static readonly Image CatalogIcon139 = ImageResources.InputSensitivityViewSmall;
        public static readonly Image CatalogIcon140 = ImageResources.InputSensitivityViewLarge;
        public static readonly Image CatalogIcon141 = ImageResources.InputUncertaintyViewSmall;
        public static readonly Image CatalogIcon142 = ImageResources.InputUncertaintyViewLarge;
    }

    /// <summary>
    /// Holds two strings and four images; its static initializer runs when ResourceCatalog is first
    /// used, separately from IconCatalog's.
    /// </summary>
    internal class ResourceCatalog
    {
        public static readonly string ResourceText1 = ImageResources.gv();
        public static readonly Image ResourceImage1 = ImageResources.gX();
        public static readonly Image ResourceImage2 = ImageResources.gz();
        public static readonly string ResourceText2 = ImageResources.gV();
        public static readonly Image ResourceImage3 = ImageResources.PauseLarge;
        public static readonly Image ResourceImage4 = ImageResources.fO();
    }

    /// <summary>
    /// Four Large/Small pairs for Gantt navigation to today, the first day of the week, the first
    /// day of the month and a custom date, each with Large first.
    /// </summary>
    internal class MenuIconCatalog
    {
        public static readonly Image MenuIcon1 = ImageResources.GanttGoToTodayLarge();
        public static readonly Image MenuIcon2 = ImageResources.GanttGoToTodaySmall();
        public static readonly Image MenuIcon3 = ImageResources.GanttGoToFirstDayOfWeekLarge();
        public static readonly Image MenuIcon4 = ImageResources.GanttGoToFirstDayOfWeekSmall();
        public static readonly Image MenuIcon5 = ImageResources.GanttGoToFirstDayOfMonthLarge();
        public static readonly Image MenuIcon6 = ImageResources.GanttGoToFirstDayOfMonthSmall();
        public static readonly Image MenuIcon7 = ImageResources.GanttGoToCustomDateLarge();
        public static readonly Image MenuIcon8 = ImageResources.GanttGoToCustomDateSmall();
    }

    /// <summary>
    /// Single images, without small/large partners.
    /// </summary>
    internal class ButtonIconCatalog
    {
        public static readonly Image ButtonIcon1 = ImageResources.GA();
        public static readonly Image ButtonIcon2 = ImageResources.OpenProjectLarge;
        public static readonly Image ButtonIcon3 = ImageResources.fs();
        public static readonly Image ButtonIcon4 = ImageResources.Unpinned;
        public static readonly Image ButtonIcon5 = ImageResources.bJ();
    }
}
