/*
 * Gives an experiment's dashboard four named data sources and names its top-level XML element
 * ExperimentDashboardReports. Each source is an adapter whose first function casts its argument to
 * Experiment2 and asks it for statistics or response results.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Constraints;
using AgentStatistics;
using Dorvetec.Containers;
using Dorvetec.Experimentation;
using AddInLoader;
using AddInRegistry;
using App.Experimentation;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace ValueProviders
{
    class ExperimentDashboard : DashboardDataStore
    {
        public ExperimentDashboard(ExperimentRunner experiment) : base(experiment)
        {
        }

        protected override string XmlTopLevelElement
        {
            get
            {
                return "ExperimentDashboardReports";
            }
        }

        internal override void FillNameToDatasourceMap(Dictionary<string, ICacheStore> nameToDataSourceMap)
        {
            // The null-conditional cast makes each function return null, rather than throw, when
            // handed anything other than an Experiment2. The second adapter argument is null for
            // all four, whereas StandardDashboard passes a second function for plan results.
            nameToDataSourceMap["Experiment Statistic Summaries"] = new DashboardDataStore.DatasourceAdapter<BindingList<StatisticsReturnValueSummary>>(obj => (obj as Experiment2)?.StatisticsSummaries(), null);
            nameToDataSourceMap["Experiment Statistic Details"] = new DashboardDataStore.DatasourceAdapter<BindingList<StatisticsReturnValueDetail>>(obj => (obj as Experiment2)?.StatisticsDetails(), null);
            nameToDataSourceMap["Response Result Summaries"] = new DashboardDataStore.DatasourceAdapter<BindingList<StatisticCollector>>(obj => (obj as Experiment2)?.GetResponseStatistics(), null);
            nameToDataSourceMap["Response Result Details"] = new DashboardDataStore.DatasourceAdapter<BindingList<ExperimentResponseResultDetail>>(obj => (obj as Experiment2)?.GetResponseResultDetails(), null);
        }
    }
}
