/*
 * Builds the main dashboard's map of named data sources from the model's run logs and tables. Each
 * entry is an adapter over two lambdas, one reading from ResultsWriter and one from
 * PlanResultsWriter. A lambda runs only when it is invoked, so it sees whatever writers the model
 * holds at that time. Which log groups appear depends on the options returned by d() and on the
 * model. The constructor hooks table-list and state changes so that any such change calls
 * ClearDataSources.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Constraints;
using Logs;
using AddInRegistry;
using AgentStatistics;
using App.FunctionBases;
using App.Tables;
using Dorvetec;
using Dorvetec.Containers;
using App.Definitions;
using App.Properties;
using App.Bindings;
using App.Experimentation;
using App.Model;
using AddInLoader;
using Engine;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace ValueProviders
{
    class StandardDashboard : DashboardDataStore
    {
        public StandardDashboard(ExperimentRunner modelEntity) : base(modelEntity)
        {
            // Both subscriptions only call ClearDataSources. The table list matters because
            // FillNameToDatasourceMap adds a Table. entry for each table.
            this.GetModel().GetFacilityModel().GetTables().ListChanged += new ListChangedEventHandler(this.ListChangedHandler);
            modelEntity.AddStateChanged2(new System.EventHandler(this.Model_ModelStateChanged));
        }

        /// <summary>
        /// The run options of the model, which say which logs are kept.
        /// </summary>
        private ExportSettings d() => this.GetModel().GetOptions();

        private void ListChangedHandler(object sender, ListChangedEventArgs e)
        {
            this.ClearDataSources();
        }

        private void Model_ModelStateChanged(object sender, System.EventArgs e)
        {
            this.ClearDataSources();
        }


        protected override string XmlTopLevelElement
        {
            get
            {
                return "DashboardReports";
            }
        }

        /// <summary>
        /// Keys are the names the dashboard looks up; writing through the indexer means a repeated
        /// key replaces the earlier adapter rather than throwing.
        /// </summary>
        internal override void FillNameToDatasourceMap(Dictionary<string, ICacheStore> nameToDataSourceMap)
        {
            // The lambdas ignore their argument and reach the writers through GetModel() each time
            // they run, so they capture nothing beyond this.
            nameToDataSourceMap["State Observation Log"] = new DashboardDataStore.DatasourceAdapter<StateLog>(objSenderObj => this.GetModel().ResultsWriter().e(), objSenderObj => this.GetModel().PlanResultsWriter().e());
            // AddViews is given the same key as the entry set above, so renaming one string means
            // renaming both.
            GroupedTimeViews<StateLog, StateRecord>.AddViews(nameToDataSourceMap, "State Observation Log");
            nameToDataSourceMap["Tally Observation Log"] = new DashboardDataStore.DatasourceAdapter<TallyObservationLog>(objSenderObj => this.GetModel().ResultsWriter().F(), objSenderObj => this.GetModel().PlanResultsWriter().F());
            // Material usage appears only when MaterialUsageLog.ShouldLog agrees for the current
            // options and model; otherwise the key is absent, not empty.
            if (MaterialUsageLog.ShouldLog(this.d(), this.GetModel().Model))
            {
                nameToDataSourceMap["Material Usage Log"] = new DashboardDataStore.DatasourceAdapter<MaterialUsageLog>(objSenderObj => this.GetModel().ResultsWriter().f(), objSenderObj => this.GetModel().PlanResultsWriter().f());
            }
            // The null-conditional with == true treats a null Model as false, so with no model
            // only d().aV() can turn on the periodic logs. The resource group below follows the
            // same pattern.
            if (d().aV() || GetModel().Model?.BW() == true)
            {
                nameToDataSourceMap["Periodic Output Statistic Log"] = new DashboardDataStore.DatasourceAdapter<PeriodicStatisticLog>(objSenderObj => this.GetModel().ResultsWriter().I(), objSenderObj => this.GetModel().PlanResultsWriter().I());
                GroupedTimeViews<PeriodicStatisticLog, PeriodicStatisticRecord>.AddViews(nameToDataSourceMap, "Periodic Output Statistic Log");
                nameToDataSourceMap["Periodic State Statistic Log"] = new DashboardDataStore.DatasourceAdapter<PeriodicStateStatisticLog>(objSenderObj => this.GetModel().ResultsWriter().i(), objSenderObj => this.GetModel().PlanResultsWriter().i());
                GroupedTimeViews<PeriodicStateStatisticLog, PeriodicStateStatisticRecord>.AddViews(nameToDataSourceMap, "Periodic State Statistic Log");
                nameToDataSourceMap["Periodic Tally Statistic Log"] = new DashboardDataStore.DatasourceAdapter<PeriodicTallyLog>(objSenderObj => this.GetModel().ResultsWriter().J(), objSenderObj => this.GetModel().PlanResultsWriter().J());
                GroupedTimeViews<PeriodicTallyLog, PeriodicTallyRecord>.AddViews(nameToDataSourceMap, "Periodic Tally Statistic Log");
            }
            if (d().aT() || GetModel().Model?.Bu() == true)
            {
                nameToDataSourceMap["Resource Usage Log"] = new DashboardDataStore.DatasourceAdapter<ResourceUsageLog>(objSenderObj => this.GetModel().ResultsWriter().C(), objSenderObj => this.GetModel().PlanResultsWriter().C());
                GroupedTimeViews<ResourceUsageLog, ResourceUsageRecord>.AddViews(nameToDataSourceMap, "Resource Usage Log");
                nameToDataSourceMap["Resource State Log"] = new DashboardDataStore.DatasourceAdapter<ResourceStateLog>(objSenderObj => this.GetModel().ResultsWriter().c(), objSenderObj => this.GetModel().PlanResultsWriter().c());
                GroupedTimeViews<ResourceStateLog, IResourceStateRecordImpl>.AddViews(nameToDataSourceMap, "Resource State Log");
                nameToDataSourceMap["Resource Capacity Log"] = new DashboardDataStore.DatasourceAdapter<ResourceCapacityLog>(objSenderObj => this.GetModel().ResultsWriter().D(), objSenderObj => this.GetModel().PlanResultsWriter().D());
                GroupedTimeViews<ResourceCapacityLog, ResourceCapacityRecord>.AddViews(nameToDataSourceMap, "Resource Capacity Log");
                nameToDataSourceMap["Constraint Log"] = new DashboardDataStore.DatasourceAdapter<ConstraintLogList>(objSenderObj => this.GetModel().ResultsWriter().d(), objSenderObj => this.GetModel().PlanResultsWriter().d());
                GroupedTimeViews<ConstraintLogList, ConstraintRecord>.AddViews(nameToDataSourceMap, "Constraint Log");
                nameToDataSourceMap["Transporter Usage Log"] = new DashboardDataStore.DatasourceAdapter<TransporterUsageLog>(objSenderObj => this.GetModel().ResultsWriter().E(), objSenderObj => this.GetModel().PlanResultsWriter().E());
                GroupedTimeViews<TransporterUsageLog, TransporterRideRecord>.AddViews(nameToDataSourceMap, "Transporter Usage Log");
                // Inventory Review Log, like Resource Information Log, gets no grouped views,
                // unlike its neighbours.
                nameToDataSourceMap["Inventory Review Log"] = new DashboardDataStore.DatasourceAdapter<InventoryReviewLog>(objSenderObj => this.GetModel().ResultsWriter().G(), objSenderObj => this.GetModel().PlanResultsWriter().G());
                nameToDataSourceMap["Task Log"] = new DashboardDataStore.DatasourceAdapter<TaskLog>(objSenderObj => this.GetModel().ResultsWriter().g(), objSenderObj => this.GetModel().PlanResultsWriter().g());
                GroupedTimeViews<TaskLog, TaskRecord>.AddViews(nameToDataSourceMap, "Task Log");
                nameToDataSourceMap["Task State Log"] = new DashboardDataStore.DatasourceAdapter<TaskStateLog>(objSenderObj => this.GetModel().ResultsWriter().H(), objSenderObj => this.GetModel().PlanResultsWriter().H());
                GroupedTimeViews<TaskStateLog, TaskStateRecord>.AddViews(nameToDataSourceMap, "Task State Log");
                nameToDataSourceMap["Resource Information Log"] = new DashboardDataStore.DatasourceAdapter<ResourceRecordList2>(objSenderObj => this.GetModel().ResultsWriter().h(), objSenderObj => this.GetModel().PlanResultsWriter().h());
                // interactive results
                if (d().f() == ProcessState.Cancelled)
                {
                    // Nested inside the resource group, so it needs d().aT() or Model?.Bu(), as
                    // well as d().f() equal to ProcessState.Cancelled. Its two sides read the
                    // primary and secondary dispatchers instead of the result writers.
                    nameToDataSourceMap["Interactive Results"] = new DashboardDataStore.DatasourceAdapter<BindingList<StatisticsReturnValue>>(objSenderObj => this.GetModel().GetPrimaryDispatcher().GetReturnValues(), objSenderObj => this.GetModel().GetSecondaryDispatcher().GetReturnValues());
                }
            }
            foreach (Table2 table in this.GetModel().GetFacilityModel().GetTables())
            {
                // Each iteration's table is captured by its own lambda, so every key builds a view
                // of its own table; the first side uses CrM visibility and the second Crm. Two
                // tables with the same name share one key, and the indexer keeps the later one.
                nameToDataSourceMap["Table." + table.Name] = new DashboardDataStore.DatasourceAdapter<TableInnerJoinView>(objSenderObj => new TableInnerJoinView(table, DefinitionVisibility.CrM), objSenderObj => new TableInnerJoinView(table, DefinitionVisibility.Crm));
            }
        }
    }
}
