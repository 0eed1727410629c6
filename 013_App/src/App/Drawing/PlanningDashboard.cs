/*
 * Builds a dashboard report over the First section of the store through that section's planning
 * accessors. It reads values and reads or writes per-source cache info, and gives its ids a
 * "_Planning" suffix.
 */
using Commands;
using App.Adapters;
using AddInRegistry;

namespace App.Drawing
{
    class PlanningDashboard : DashboardReportBase
    {
        public PlanningDashboard(ProjectController relObj, ExperimentRunner dashObj) : base(relObj, dashObj)
        {
        }

        /// <summary>
        /// Uses the same section kind as InteractiveDashboard2, so the two reports share one
        /// section view and differ only in their accessors and id suffix.
        /// </summary>
        public override ExperimentRunner.SectionKind DashboardType
        {
            get { return ExperimentRunner.SectionKind.First; }
        }

        protected override object GetDataCore(string dataSourceName)
        {
            return dashboardStore.GetSectionView(DashboardType).GetPlanningValue(dataSourceName, (object)dashboardStore);
        }

        public override string GetDataCacheInfo(string dataSourceName)
        {
            return dashboardStore.GetSectionView(DashboardType).GetPlanningCacheInfo(dataSourceName);
        }

        public override void SetDataCacheInfo(string dataSourceName, string cacheInfo)
        {
            // Planning cache info is set through its own accessor, separate from the interactive
            // one.
            dashboardStore.GetSectionView(DashboardType).SetPlanningCacheInfo(dataSourceName, cacheInfo);
        }

        public override string DashboardIdPrefix
        {
            get
            {
                return dashboardStore.Name + "_Planning";
            }
        }
    }
}
