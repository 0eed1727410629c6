/*
 * Builds a dashboard report over the First section of the store. Its data values and cache info
 * are read and written through that section's interactive accessors. Each call looks the section
 * view up again, and the report allows continuous reload on run.
 */
using Commands;
using App.Adapters;
using AddInRegistry;

namespace App.Drawing
{
    class InteractiveDashboard2 : DashboardReportBase
    {
        public InteractiveDashboard2(ProjectController relObj, ExperimentRunner dashObj) : base(relObj, dashObj)
        {
        }

        public override ExperimentRunner.SectionKind DashboardType
        {
            get { return ExperimentRunner.SectionKind.First; }
        }

        /// <summary>
        /// This is hard-coded true, so this report always allows continuous reload when run;
        /// PlanningDashboard does not override this property.
        /// </summary>
        public override bool ShouldAllowContinuousReloadOnRun
        {
            get { return true; }
        }

        protected override object GetDataCore(string dataSourceName)
        {
            // The store itself is passed as the second argument alongside the data source name.
            return dashboardStore.GetSectionView(DashboardType).GetInteractiveValue(dataSourceName, (object)dashboardStore);
        }

        public override string GetDataCacheInfo(string dataSourceName)
        {
            return dashboardStore.GetSectionView(DashboardType).GetInteractiveCacheInfo(dataSourceName);
        }

        public override void SetDataCacheInfo(string dataSourceName, string cacheInfo)
        {
            dashboardStore.GetSectionView(DashboardType).SetInteractiveCacheInfo(dataSourceName, cacheInfo);
        }

        public override string DashboardIdPrefix
        {
            get
            {
                // For example, a store named "Run1" gives "Run1_Interactive", which keeps its ids
                // apart from the planning report's "Run1_Planning".
                return dashboardStore.Name + "_Interactive";
            }
        }
    }
}
