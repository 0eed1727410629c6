/*
 * Immutable carrier of one replication's number and its scenario and experiment names, handed to
 * grid data exporters through IGridDataOpenExportReplicationContext.
 */
using System;
using GalteZa.Extensions;

namespace App.Support
{
    internal class ExportReplicationContext : IGridDataOpenExportReplicationContext
    {
        readonly int replicationNumber;
        public int ReplicationNumber
        {
            get { return replicationNumber; }
        }

        readonly String scenarioName;
        public String ScenarioName
        {
            get { return scenarioName; }
        }

        readonly String experimentName;
        public String ExperimentName
        {
            get { return experimentName; }
        }

        /// <summary>
        /// Arguments are stored as given with no validation, so null names pass straight through to
        /// the getters.
        /// </summary>
        public ExportReplicationContext(int replication, string scenarioName, string experimentName)
        {
            replicationNumber = replication;
            this.scenarioName = scenarioName;
            this.experimentName = experimentName;
        }
    }
}
