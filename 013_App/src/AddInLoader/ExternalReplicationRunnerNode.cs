/*
 * Runs replication requests on an external node and reports each step back to the requesting
 * client. RunReplicationAsync sends the "received" notice and checks both tokens. It then
 * registers a linked CancellationTokenSource under the request ID so that CancelReplication can
 * reach it, and hands RunReplicationTask to TaskRunner. RunReplicationTask waits for the model and
 * support files, then gets or builds a cached ReplicationResult keyed by the model file and the
 * request's table and export settings. It runs one replication through that result and sends the
 * ended, failed or warning notices. Derived classes supply file access, callbacks, caches, result
 * posting and tracing through the abstract members. The ReplicationResult part loads the model,
 * imports data, applies scenario controls and runs the model under a lock with a wall-clock
 * timeout.
 */
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Diagnostics;
using App.Expressions3;
using App.ResourceLocations;
using App.Tables;
using Resources;
using GalteZa;
using FenleVio;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.OwnerGantt;

namespace AddInLoader
{
    internal abstract class ExternalReplicationRunnerNode : IExternalReplicationRunnerNode, IDisposable
    {
        #region Constructors

        #region Fields

        /// <summary>
        /// -1 means the capacity has not been read yet. NumberOfSimultaneousReplications swaps it
        /// for NumberOfThreads on its first call and returns the stored value after that.
        /// </summary>
        private int _numberOfSimultaneousReplications = -1;
        /// <summary>
        /// Caps two lists. The failure callback in RunReplicationTask sends warnings only while the
        /// count is below this, so at most 9 are sent, and the 9th carries the stopping note.
        /// ImportDataAsync lists at most this many validation errors.
        /// </summary>
        private const int MAX_ERRORS_TO_REPORT = 10;

        #endregion

        #region Private Classes

        /// <summary>
        /// Wraps a client. Every notification is forwarded unchanged, and the three terminal ones
        /// (failed, cancelled, ended) first run a finish callback.
        /// </summary>
        private class NotifyingClient : IExternalReplicationRunnerNodeClient
        {
            #region Fields

            private readonly IExternalReplicationRunnerNodeClient _client;
            /// <summary>
            /// May be null. NotifyFinished checks for null before invoking it, so a wrapper built
            /// without a callback only forwards.
            /// </summary>
            private readonly Action _notifyFinishedCallback;

            #endregion

            #region Constructors

            public NotifyingClient( IExternalReplicationRunnerNodeClient client, Action notifyFinishedCallback )
            {
                _client = client;
                _notifyFinishedCallback = notifyFinishedCallback;
            }

            #endregion

            #region Methods

            private void NotifyFinished()
            {
                if ( _notifyFinishedCallback != null )
                    _notifyFinishedCallback();
            }

            #region General notifications

            public void ReplicationReceived( string requestId )
            {
                _client.ReplicationReceived( requestId );
            }

            public void ReplicationRunning( string requestId )
            {
                _client.ReplicationRunning( requestId );
            }
            
            public void ReplicationStatus( RunReplicationStatus runStatus )
            {
                _client.ReplicationStatus( runStatus );
            }
            
            public void ReplicationWarning( string requestId, string message )
            {
                _client.ReplicationWarning( requestId, message );
            }

            /// <summary>
            /// The finish callback runs before the wrapped client hears of the failure, so it has
            /// already run by the time the client's handler executes.
            /// </summary>
            public void ReplicationFailed( string requestId, string message )
            {
                NotifyFinished();
                _client.ReplicationFailed( requestId, message );
            }

            public void ReplicationCancelled( string requestId )
            {
                NotifyFinished();
                _client.ReplicationCancelled( requestId );
            }

            public void ReplicationEnded( RunReplicationResult result )
            {
                NotifyFinished();
                _client.ReplicationEnded( result );
            }

            #endregion

            #region Data loading notifications
            
            public void InitiateModelRequest( string requestId, string modelFileName, string originalModelFileName, string consoleOutputFile, string userID )
            {
                _client.InitiateModelRequest( requestId, modelFileName, originalModelFileName, consoleOutputFile, userID);
            }

            public void InitiateFileRequest( string requestId, string fileName, string originalFileName, string consoleOutputFile, string userID )
            {
                _client.InitiateFileRequest( requestId, fileName, originalFileName, consoleOutputFile, userID);
            }
            #endregion

            #region Data import/export notifications

            public void DataImportStarted( string requestID, string tableName )
            {
                _client.DataImportStarted( requestID, tableName );
            }

            public void DataImportCompleted( string requestID, string tableName, OperationResult operationResult )
            {
                _client.DataImportCompleted( requestID, tableName, operationResult );
            }

            public void DataExportStarted( string requestID, string connectorName )
            {
                _client.DataExportStarted( requestID, connectorName );
            }
            
            public void DataExportCompleted( string requestID, string connectorName, OperationResult operationResult )
            {
                _client.DataExportCompleted( requestID, connectorName, operationResult );
            }

            public void OutputWindowExportMessage( string requestID, string message )
            {
                _client.OutputWindowExportMessage( requestID, message );
            }

            #endregion

            #endregion
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Returns the logical processor count the runtime reports for this machine.
        /// </summary>
        protected int GetProcessorCount() => Environment.ProcessorCount;

        /// <summary>
        /// Starts the execution of a replication.
        /// </summary>
        /// <param name="request">Run replication request.</param>
        /// <remarks>
        /// This method returns immediately after starting the replication execution.
        /// The calling agent is informed of the progress of the replication through the client callbacks.
        /// </remarks>
        public void RunReplication( RunReplicationRequest request )
        {
            // The returned task is dropped, so this call returns as soon as RunReplicationAsync
            // first yields. Both tokens are None, so only CancelReplication can stop a run started
            // this way.
            RunReplicationAsync( request, CancellationToken.None, CancellationToken.None );
        }

        /// <summary>
        /// Checks the monitor token, which stands for the node's compute-time budget. When it is
        /// set, the client gets ReplicationFailed with the out-of-compute-time message rather than
        /// ReplicationCancelled, and true tells the caller to stop. The callback's own success is
        /// not checked.
        /// </summary>
        private bool TryTaskCancelled(CancellationToken composedCancellationToken, IExternalReplicationRunnerNodeClient exernalClient, RunReplicationRequest request)
        {
            if (composedCancellationToken.IsCancellationRequested)
            {
                TraceInfo("Sending replication failed because of out of compute time.");
                TryMakeCallback(() =>
                {
                    // start computation over alloted task time, so fail this task
                    exernalClient.ReplicationFailed(request.ID, ResourceStrings.ReplicationOutOfComputeTime());
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drives one request from receipt to cleanup. A failed "received" notice, a set monitor
        /// token or a set cancellation token each end the request before anything is registered.
        /// Otherwise the run is tracked in CancellationTokenSources for its whole duration and
        /// removed afterwards.
        /// </summary>
        public async Task RunReplicationAsync( RunReplicationRequest request, CancellationToken cancellationToken, CancellationToken monitorCancellationToken )
        {
            TraceInfo( $"RunReplication BEGIN (id: {request.ID}) with:\r\n\tfileName = {request.FileName}\r\n\texperiment = {request.ExperimentName}, scenario = {request.ScenarioName}, replication = {request.ReplicationNumber}, startingtime = {request.StartingTime}, endinghours = {request.EndingTimeHours}, ConfidenceLevel = {request.ConfidenceInterval}");

            //tell requestor that the request has been received
            var exernalClient = GetCallback();
            // If the client cannot be told the request arrived, nothing is run or registered.
            if ( !TryMakeCallback( () => exernalClient.ReplicationReceived( request.ID ) ) )
                return;

            TraceInfo( $"Sent 'ReplicationReceived' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

            // The monitor token is checked before the ordinary token, so when both are set the
            // client sees a failure for lack of compute time, not a cancellation.
            if (TryTaskCancelled(monitorCancellationToken, exernalClient, request))
                return;

            // Cancellation requested before any work starts is reported straight away; a failure
            // to report it is only traced.
            if ( cancellationToken.IsCancellationRequested )
            {
                TraceInfo( $"Sending replication canceled because cancellation token in RunReplicationAsync for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}." );
                if ( !TryMakeCallback( () => exernalClient.ReplicationCancelled( request.ID ) ) )
                    TraceInfo( $"Failed to report replication canceled of request {request.ID}" );
                return;
            }

            // The linked source is cancelled either when the caller's token is cancelled or when
            // CancelReplication calls Cancel on it. Its token, not the caller's, is what the run
            // observes.
            var monitoringCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource( cancellationToken );
            // make sure the task is known so it can be cancelled by CancelReplication
            CancellationTokenSources.TryAdd( request.ID, monitoringCancellationTokenSource );
            try
            {
                // A TaskCanceledException from the monitored run is swallowed here. Cancellation
                // is reported below, from the state of the registered source.
                await TaskRunner.BeginMonitoringAsync<Task>( () => RunReplicationTask( request, exernalClient, monitoringCancellationTokenSource.Token, monitorCancellationToken ), monitoringCancellationTokenSource.Token );
            }
            catch ( TaskCanceledException )
            {
                // nothing more left to do, so finish
            }

            // if the task was cancelled before it completed
            CancellationTokenSource removedSource;
            // The entry is removed whether or not the run was cancelled, so
            // CancellationTokenSources only holds requests still in flight. A cancellation made
            // during the run is reported here, because RunReplicationTask sends nothing for a
            // Cancelled outcome.
            if ( CancellationTokenSources.TryRemove( request.ID, out removedSource ) )
            {
                if ( removedSource.IsCancellationRequested )
                {
                    TraceInfo( "Sending replication canceled because cancellation token in RunReplicationAsync after RunReplicationTask." );
                    if ( !TryMakeCallback( () => exernalClient.ReplicationCancelled( request.ID ) ) )
                        TraceInfo( $"Failed to report replication canceled of request {request.ID}" );
                }
            }

            TraceInfo( $"RunReplication END (id: {request.ID})" );
        }

        /// <summary>
        /// The actual replication run is done in here
        /// </summary>
        private async Task RunReplicationTask(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client, CancellationToken cancellationToken, CancellationToken monitorCancellationToken)
        {
            TraceInfo($"RunReplicationTask called with:\r\n\tfileName = {request.FileName}\r\n\texperiment = {request.ExperimentName}, scenario = {request.ScenarioName}, replication = {request.ReplicationNumber}, startingtime = {request.StartingTime}, endinghours = {request.EndingTimeHours}, confidenceLevel = {request.ConfidenceInterval}");

            try
            {
                string modelFileName;

                // Returns that are caused by the ordinary token send nothing themselves;
                // RunReplicationAsync reports the cancellation once the task has finished.
                if (cancellationToken.IsCancellationRequested)
                    return;

                // A null file name ends the task without any notification from this method.
                modelFileName = await WaitForModelToBeAvailable(request, client);

                if (modelFileName == null)
                    return;

                await WaitForSupportFilesToBeAvailable(request, client);

                // Will be set later
                RunReplicationRequestTableData[] tableData;

                var modelLoadStart = DateTime.UtcNow;
                TraceInfo($"Getting/loading model for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                // The monitor token is checked again after the waits, because waiting for files
                // can use up the compute-time budget.
                if (TryTaskCancelled(monitorCancellationToken, client, request))
                    return;

                // See if model needs to be loaded and cached
                tableData = request.TableData?.Where(td => !string.IsNullOrWhiteSpace(td.DataFileName)).ToArray() ?? new RunReplicationRequestTableData[0];
                // Table-data entries with a blank data file name were dropped just above, so they
                // neither take part in the cache key nor get imported.
                var tableDataString = RequestData(tableData);
                var exportString = (request.ActiveTableExportBindings != null) ? RequestData(request.ActiveTableExportBindings) : "";
                var exportDataConnectorString = (request.ActiveExportDataConnectorConfigurations != null) ? RequestData(request.ActiveExportDataConnectorConfigurations) : "";
                // Equal keys share one loaded model. For example, the file "m.spfx" with tables
                // (A, a.csv) and (B, b.csv) and no exports gives "m.spfxAa.csvBb.csv" in either
                // table order, because RequestData sorts the items. Null export arrays contribute
                // an empty string here.
                var cacheKey = modelFileName + tableDataString + exportString + exportDataConnectorString;

                // The factory loads the model and also imports the table data, so a cached entry
                // carries data already imported for its key. The two-hour TimeSpan is passed along
                // with the factory.
                var r = await RunnerCache.GetOrAddAsync(cacheKey, () =>
                {
                    void TraceInfoAction(string s) => TraceInfo(s);

                    Task ImportDataAction(AddInRegistry.ExperimentRunner runner) => ImportDataAsync(runner, tableData, request, client);

                    return ReplicationResult.Create(() => GetModelStream(modelFileName), request.ModelName, GetArchiveFactory(),
                       modelFileName, request.ActiveTableExportBindings, request.ActiveExportDataConnectorConfigurations,
                       TraceInfoAction, ImportDataAction, ApplicationContext, request.StartingTime,
                       request.EndingTimeHours, request.ConfidenceInterval);

                }, TimeSpan.FromHours(2));

                TraceInfo($"Got/loaded model, load time: {(DateTime.UtcNow - modelLoadStart).TotalSeconds} seconds for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                // ErrorMessage is set when loading, the data import or model validation failed
                // inside ReplicationResult.Create. It is reported to the client as a model-load
                // failure.
                if (r.ErrorMessage != null)
                {
                    var reportError = string.Format(ResourceStrings.ModelLoadFailedFormat(), r.ErrorMessage);
                    TraceInfo(reportError);
                    TryMakeCallback(() => client.ReplicationFailed(request.ID, reportError));
                    return;
                }

                if (cancellationToken.IsCancellationRequested)
                    return;

                if (TryTaskCancelled(monitorCancellationToken, client, request))
                    return;
                // Captured by the failure callback below and counted across every failure the
                // context raises during this request.
                int errorCount = 0;

                // GetControls builds a fresh scenario instance holding this request's control
                // values, so requests that share the cached model do not share control settings.
                var wr = new ReplicationContext(request, r.ResultTables, r.GetControls(request.ScenarioName, request.Controls),
                    null, null, (job, failure) =>
                {
                    // The count goes up for every failure, even those no longer sent, so once it
                    // reaches the cap nothing more is reported.
                    ++errorCount;
                    if (errorCount < MAX_ERRORS_TO_REPORT)
                    {
                        // At count 9, the last one sent, the message is rebuilt with a note that
                        // reporting stops at 10. Counts from 10 on are dropped.
                        if (errorCount == MAX_ERRORS_TO_REPORT - 1)
                            failure = new WarningEventArgs(failure.GetTime(), null, failure.GetHeading(),
                                $"{failure.GetContent()}\nStopping reporting at {MAX_ERRORS_TO_REPORT} warnings",
                                failure.Details);
                        var message = failure.ToXml();
                        TryMakeCallback(() => client.ReplicationWarning(request.ID, message));
                    }
                });

                TraceInfo($"request Starting Date {request.StartingTime} EndingHours {request.EndingTimeHours}");
                TraceInfo($"Replication running for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                // If the client cannot be told the run has started, the replication is not run.
                if (!TryMakeCallback(() => client.ReplicationRunning(request.ID)))
                    return;

                TraceInfo($"Sent 'ReplicationRunning' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");


                // A wall-clock limit for the run itself. RunReplication cancels the model and
                // reports failure once it is exceeded.
                var timeout = TimeSpan.FromMinutes(5);

                if (cancellationToken.IsCancellationRequested)
                    return;

                if (TryTaskCancelled(monitorCancellationToken, client, request))
                    return;

                TraceInfo($"Running one replication for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                TraceInfo($"workitem startingtime {wr.StartingTime} hours {wr.EndingTimeHours} , s {wr.Model.GetDefinition().StartingTime}, e {wr.Model.GetDefinition().EndingTime}");

                // Blocks until the model run ends. The lambdas turn the run's progress, model
                // warnings, export events and output-window text into client notifications; a
                // failed callback is only traced.
                var ret = r.RunReplication(wr, cancellationToken, monitorCancellationToken, timeout,
                    (currentTime, endTime, isWU, numberOfEntitesInSystem) =>
                    {
                        // RunReplication below always passes true for the fourth-from-last
                        // argument, so the status it sends has IsInitializing set to false.
                        var statusPackage = new RunReplicationStatus()
                        {
                            RequestID = request.ID,
                            TimeNow = currentTime,
                            EndTime = endTime,
                            IsInitializing = !isWU,
                            NumberEntitiesInSystem = numberOfEntitesInSystem,
                        };

                        TraceInfo("Making callback...");

                        TryMakeCallback(() => client.ReplicationStatus(statusPackage));

                        TraceInfo("Made callback");
                    },
                    (t_time, m_stringTable_Message, m_stringTable_ModelElement, m_stringTable_Exception) =>
                    {
                        // Warnings raised by the running model are neither counted nor capped,
                        // unlike the failures sent by the ReplicationContext callback.
                        var failure = new WarningEventArgs(t_time, null, m_stringTable_Message, m_stringTable_ModelElement, m_stringTable_Exception);
                        var message = failure.ToXml();
                        if (!string.IsNullOrEmpty(message))
                        {
                            TraceInfo("Making callback for warnings...");
                            TraceInfo("warnings message" + message);
                            if (TryMakeCallback(() => client.ReplicationWarning(request.ID, message)))
                            {
                                TraceInfo( "Made callback for warnings.");
                            }
                            else
                            {
                                TraceInfo( "Callback for warnings NOT successful.");
                            }
                        }
                    },
                    (exportConnName) =>
                    {
                        TraceInfo("Making callback for export start of " + exportConnName + ".");
                        if (!TryMakeCallback(() => client.DataExportStarted(request.ID, exportConnName)))
                        {
                            TraceInfo("Making callback for export start of " + exportConnName + " not successful.");
                        }
                    },
                    (exportConnName, succeeded) =>
                    {
                        TraceInfo("Making callback for export completion of " + exportConnName + ".");
                        // Cancelled takes priority. Otherwise Complete maps to Succeeded, and
                        // anything else stays Failed.
                        OperationResult operationResult = OperationResult.Failed;
                        if (succeeded.Cancelled )
                        {
                            operationResult = OperationResult.Cancelled;
                        }
                        else
                        {
                            if (succeeded.Complete)
                            {
                                operationResult = OperationResult.Succeeded;
                            }
                        }

                        if (!TryMakeCallback(() => client.DataExportCompleted(request.ID, exportConnName, operationResult)))
                        {
                            TraceInfo("Making callback for export completion of " + exportConnName + " not successful.");
                        }
                    }
                    ,
                    (outputWindowMessage) =>
                    {
                        TraceInfo("Making callback for output window messages.");
                        if (!TryMakeCallback(() => client.OutputWindowExportMessage(request.ID, outputWindowMessage)))
                        {
                            TraceInfo("Making callback for output window messages not successful.");
                        }
                    });

                TraceInfo($"Sending return value for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                // Posts the run's row filter and results body through PostResults and builds the
                // ended notice from the IDs that come back. It returns false only when the
                // ReplicationEnded callback fails.
                bool PostAndParseResults(IStatisticsArchive repository)
                {
                    var txResult = PostResults(repository, ret.RowFilter, ret.ResultsBody);
                    RunReplicationResult res = new RunReplicationResult()
                    {
                        RequestID = request.ID,
                        Responses = ret.Responses.ToArray(),
                        InputParameters = ret.InputParameters.ToArray(),
                        EndSimulationTime = ret.EndSimulationTime,
                        StatisticsID = txResult.statisticsId,
                        PlanResultsID = txResult.planResultsId,
                        TableTargetResultsID = txResult.tableTargetResultsId,
                        StatisticsRepositoryAddress = txResult.statisticsRepositoryAddress,
                        WrittenFiles = ret.WrittenFiles?.ToArray(),
                        InputParameterSamplesIndex = ret.InputParameterSamplesIndex,
                    };

                    TraceInfo($"Replication ended for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                    if (!TryMakeCallback(() => client.ReplicationEnded(res)))
                        return false;

                    TraceInfo($"Sent 'ReplicationEnded' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                    return true;
                }

                // Completed posts results and sends ReplicationEnded. Cancelled sends nothing
                // here, since RunReplicationAsync reports it. Failed, and any other status, sends
                // ReplicationFailed with the outcome's message.
                switch (ret.Status)
                {
                    case ExperimentationStatus.Completed:
                        if (!PostAndParseResults(ret.StatisticsArchive))
                            return;
                        break;
                    case ExperimentationStatus.Cancelled:
                        break;
                    case ExperimentationStatus.Failed:
                    default:
                        TraceInfo($"Replication failed for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                        TraceInfo("Exception message: " + ret.Message);
                        if (!TryMakeCallback(() => client.ReplicationFailed(request.ID, ret.Message)))
                            return;

                        TraceInfo($"Sent 'ReplicationFailed' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                        break;
                }

                TraceInfo($"RunReplicationTask complete for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown here, such as those from the waits or from
                // PostResults. Load and import errors never reach this point, because Create
                // catches them and sets ErrorMessage.
                TraceInfo($"Exception during RunReplication for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                TraceInfo($"Exception information:\nMessage: {ex.Message}\nStack Trace:\n{ex.StackTrace}\n");
                var errorMessage = ex.Message;
                // A DorvetecRuntimeException carries a message meant for the user, so its stack trace
                // is left off; other exceptions get the trace appended.
                if (!(ex is DorvetecRuntimeException))
                    errorMessage = errorMessage + "\nStack trace:\n" + ex.StackTrace;
                TryMakeCallback(() => client.ReplicationFailed(request.ID, errorMessage));
            }
        }

        /// <summary>
        /// Called from inside ReplicationResult.Create while a model is first loaded. All data
        /// files are awaited at once, then imported one table at a time in request order. Any
        /// import error, or any validation error afterwards, is thrown back to Create.
        /// </summary>
        private async Task ImportDataAsync(AddInRegistry.ExperimentRunner runner, RunReplicationRequestTableData[] tableData, RunReplicationRequest request, IExternalReplicationRunnerNodeClient client)
        {
            TableDataInfo[] tables = await Task.WhenAll(tableData.Select(td => WaitForTableDataToBeAvailable(request, td, client)).ToArray());

            foreach (var tableInfo in tables)
            {
                Table2 table = runner.GetDefinition().GetTables().FindByName(tableInfo.tableData.TableName);

                // The derived class may return a blank file name for a table, and that table is
                // then skipped without an import.
                if (string.IsNullOrWhiteSpace(tableInfo.dataFileName))
                    continue;

                // Deferred so the stream is opened only when ImportFromStream asks for it. An
                // empty stream throws instead of importing zero records.
                Func<Stream> func = () =>
                {
                    string text = string.Empty;
                    Stream dataStream = GetTableDataStream(tableInfo.dataFileName, runner);

                    if (dataStream.Length == 0)
                    {
                        // The extra error text comes from the first entry of the request's table
                        // data, whichever table is being imported.
                        string str = request.TableData?.FirstOrDefault()?.AdditionalErrorInfo;
                        if (str != null && str != string.Empty)
                            text = str + " ";
                        text = text + "Table '" + table.Name + "' failed to import its custom data. No data available to import.";
                        TraceInfo(text);
                        throw new InvalidOperationException(text);
                    }

                    return dataStream;
                };

                Table2.ImportRecordsResult importResultInfo;
                try
                {
                    // The client is called directly rather than through TryMakeCallback, so an
                    // exception from DataImportStarted also lands in the catch and is reported as
                    // a failed import.
                    client.DataImportStarted(request.ID, table.Name);
                    importResultInfo = table.ImportFromStream(func);
                    client.DataImportCompleted(request.ID, table.Name, OperationResult.Succeeded);
                }
                catch ( Exception e1 )
                {
                    string str = "Table '" + table.Name + "' failed to import its custom data. Message " + e1.Message;
                    TraceInfo(str);
                    client.DataImportCompleted(request.ID, table.Name, OperationResult.Failed);
                    // Rethrowing stops the remaining tables from importing. Create turns the
                    // message into ErrorMessage.
                    throw new InvalidOperationException(str);
                }

                TraceInfo($"Imported into table '{table.Name}', {importResultInfo.Count} records. Message: '{importResultInfo.Key ?? string.Empty}'");
            }

            // Validation runs after every table has been imported. Up to 10 errors are listed one
            // per line as "Object.Property (value): text", under the validation-errors heading.
            if (runner.GetValidationErrors().Count > 0)
            {
                throw new DorvetecRuntimeException(ResourceStrings.ModelValidationErrors() + "\n" +
                    string.Join(Environment.NewLine, runner.GetValidationErrors().Take(MAX_ERRORS_TO_REPORT)
                        .Select(error => $"{error.ObjectName}.{error.PropertyName} ({error.PropertyValue}): {error.ErrorText}")));
            }
        }

        /// <summary>
        /// A null array gives "null". Otherwise each item's strings are joined without separators,
        /// with null parts written as "null", and the items are sorted before joining. For example,
        /// (T1, f1) and (T0, null) give "T0nullT1f1".
        /// </summary>
        private string RequestData<T>(T[] array, Func<T, string[]> getStrings) => array == null ? "null" : string.Join(string.Empty, array.Select(item => string.Join(string.Empty, getStrings(item).Select(s => s ?? "null"))).OrderBy(s => s));
        private string RequestData(RunReplicationRequestTableData[] tableData) => RequestData(tableData, td => new string[] { td.TableName, td.DataFileName });
        private string RequestData(RunReplicationActiveTableExportBinding[] tableData) => RequestData(tableData, td => new string[] { td.TableName, td.ExportBindingName });
        private string RequestData(RunReplicationActiveExportDataConnectorConfiguration[] dataConnectorConfigData) => RequestData(dataConnectorConfigData, dcc => new string[] { dcc.ExportDataConnectorName, dcc.ConfigurationName });

        /// <summary>
        /// Cancels a replication in progress.
        /// </summary>
        /// <param name="request">Run replication request.</param>
        public void CancelReplication( RunReplicationRequest request )
        {
            // find the source for this cancellation
            CancellationTokenSource source = null;
            // Only IDs currently registered by RunReplicationAsync are found, so an unknown or
            // already finished request is ignored.
            if (CancellationTokenSources.TryGetValue(request.ID, out source))
            {
                TraceInfo(string.Format("CancelReplication, request id = {0}", request.ID));
                // Cancelling the linked source reaches the running task's token.
                // RunReplicationAsync sends ReplicationCancelled once the task returns.
                source.Cancel();
            }
        }


        /// <summary>
        /// Gets the number of replications that can be run in parallel.
        /// </summary>
        /// <returns>Number of simultaneous replications allowed.</returns>
        /// <remarks>
        /// The value returned by this method is checked by an agent before calling <see cref="RunReplication"/>.
        /// If a replication runner is already running the capacity number of replications, the agent will find another
        /// available replication runner node.
        /// </remarks>
        public int NumberOfSimultaneousReplications()
        {
            // The -1 check reads NumberOfThreads only once; later calls return the stored value.
            if ( _numberOfSimultaneousReplications == -1 )
                _numberOfSimultaneousReplications = NumberOfThreads;

            TraceInfo( $"NumberOfSimultaneousReplications = {_numberOfSimultaneousReplications}" );

            return _numberOfSimultaneousReplications;
        }

        /// <summary>
        /// Determines if the replication runner node is still alive.
        /// </summary>
        /// <returns><c>True</c> if the replication runner node is available.</returns>
        public bool IsStillAlive()
        {
            // Always true: a node able to answer is treated as alive.
            return true;
        }

        /// <summary>
        /// Gets the version of the replication runner node.
        /// </summary>
        /// <returns>Version number.</returns>
        public ReplicationRunnerVersion GetVersion()
        {
            // Copies the four version parts into the transport type the agent reads.
            var version = RunnerVersion;
            return new ReplicationRunnerVersion
            {
                Major = version.Major,
                Minor = version.Minor,
                Build = version.Build,
                Revision = version.Revision,
            };
        }

        /// <summary>
        /// Called by <see cref="NotifyFinished"/> when a replication has finished.
        /// </summary>
        protected virtual void OnFinished()
        {
        }

        /// <summary>
        /// Notifies the node that a replication has finished.
        /// </summary>
        public void NotifyFinished()
        {
            // All the base class does here is call the virtual hook, so the behaviour depends on
            // the derived class.
            OnFinished();
        }

        /// <summary>
        /// This is called when the process is shutting down so that if needed you can perform
        /// cleanup of resources.
        /// </summary>
        public virtual void Dispose()
        {
            TraceInfo($"External replication runner disposed");
        }
        #endregion

        #region Abstract members

        /// <summary>
        /// Gets a value indicating the number of simultaneous replications this replication runner node is configured to run.
        /// </summary>
        /// <remarks>
        /// The value returned from this property will be cached by <see cref="NumberOfSimultaneousReplications"/>, so concrete implementations
        /// need not cache it.
        /// </remarks>
        protected abstract int NumberOfThreads { get; }
        protected abstract ModelContext ApplicationContext { get; }

        /// <summary>
        /// Supplies the client that RunReplicationAsync notifies for every step of a request.
        /// </summary>
        protected abstract IExternalReplicationRunnerNodeClient GetCallback();

        /// <summary>
        /// Gets a runner cache.
        /// </summary>
        protected abstract TaskCache<Task<ReplicationResult>> RunnerCache { get; }

        /// <summary>
        /// Gets the current cancellation token sources.
        /// </summary>
        protected abstract ConcurrentDictionary<string, CancellationTokenSource> CancellationTokenSources { get; }

        /// <summary>
        /// Returns false when the callback could not be delivered. Several steps in
        /// RunReplicationAsync and RunReplicationTask stop the request on false.
        /// </summary>
        protected abstract bool TryMakeCallback( Action callback );

        /// <summary>
        /// Returns the local model file name, or null, which makes RunReplicationTask end without
        /// running.
        /// </summary>
        protected abstract Task<string> WaitForModelToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client);

        protected abstract Task WaitForSupportFilesToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client);

        protected abstract Stream GetModelStream( string modelFileName );

        /// <summary>
        /// Resolves one requested table to the data file to import from. ImportDataAsync awaits
        /// these for all tables together.
        /// </summary>
        protected abstract Task<TableDataInfo> WaitForTableDataToBeAvailable(RunReplicationRequest request, RunReplicationRequestTableData table, IExternalReplicationRunnerNodeClient client);
         

        /// <summary>
        /// The stream ImportDataAsync imports from. A zero-length stream is treated as missing
        /// data.
        /// </summary>
        protected abstract Stream GetTableDataStream(string dataFileName, AddInRegistry.ExperimentRunner runner);
        
        /// <summary>
        /// Pairs a request's table entry with its resolved file name. A blank name makes
        /// ImportDataAsync skip that table.
        /// </summary>
        protected struct TableDataInfo
        {
            public RunReplicationRequestTableData tableData;
            public string dataFileName;
        }

        /// <summary>
        /// Passed into ReplicationResult.Create, which keeps it to create each run's statistics
        /// archive.
        /// </summary>
        protected abstract IArchiveFactory GetArchiveFactory();

        /// <summary>
        /// Posts a completed run's results and returns the IDs and repository address put into the
        /// ReplicationEnded notice.
        /// </summary>
        protected abstract ReplicationResultIds PostResults( IStatisticsArchive r, IRowFilter repositoryWriter, ResultsBody repositoryData );

        protected abstract void TraceInfo( string tracerString );

        protected abstract Version RunnerVersion { get; }

        #endregion

        /// <summary>
        /// The four values PostResults reports back; each one is copied into the
        /// RunReplicationResult sent to the client.
        /// </summary>
        protected struct ReplicationResultIds
        {
            public string statisticsRepositoryAddress, statisticsId, planResultsId, tableTargetResultsId;
        }
    }
}

namespace AddInRegistry
{
    internal partial class ReplicationResult
    {
        /// <summary>
        /// Non-null means the model could not be loaded, its data could not be imported or it
        /// failed validation. RunReplicationTask checks it before running.
        /// </summary>
        public string ErrorMessage;

        /// <summary>
        /// The loaded model's runner. Every replication run through this result uses it.
        /// </summary>
        public ExperimentRunner ResultTables;

        private IArchiveFactory archiveFactory;

        /// <summary>
        /// Never lets an error from loading or importing escape: a failed load sets ErrorMessage to
        /// the project's load message, or to the file name when there is none, and any exception
        /// sets it to the exception's message. The import action runs only after a successful load.
        /// </summary>
        public static async Task<ReplicationResult> Create(Func<Stream> getModelStream, string modelName, IArchiveFactory archiveFactory, string modelFileName,
            RunReplicationActiveTableExportBinding[] activeTableExportBindings, RunReplicationActiveExportDataConnectorConfiguration[] activeExportDataConnectorConfigurations,
            Action<string> traceInfo, Func<ExperimentRunner, Task> importDataAction, ModelContext applicationContext, DateTime startingTime, double endingTimeHours, double confidenceInterval)
        {
            var result = new ReplicationResult(null, null, 0) { archiveFactory = archiveFactory };
            try
            {
                var context = new LoadContext();
                // Both the stream and the package container are disposed once Load returns, before
                // FindModel and the import run, so the loaded project must no longer need them.
                using (var stream = getModelStream())
                using (context.Container = global::Packaging2.PackageFormatProvider.GetDefault().GetFactoryForFileName(modelFileName).OpenContainerForRead(stream))
                {
                    context.Project = new global::App.Drawing.FreeSpaceSteeringModel(applicationContext);
                    context.Project.FileName = modelFileName;
                    // A failed load returns at once, with ResultTables still null.
                    if (!context.Load().Succeeded())
                    {
                        result.ErrorMessage = context.Project.GetLoadMessage() ?? modelFileName;
                        return result;
                    }
                }
                // Selects the named model from the loaded project. The import action then fills
                // that model's tables.
                result.ResultTables = context.Project.FindModel(modelName);
                traceInfo($"Loaded model '{modelName}' from {modelFileName}");
                await importDataAction(result.ResultTables);
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Creates a new facility instance named after the scenario and sets each requested control
        /// as a culture-invariant string. Controls whose names match no property are skipped, and
        /// null controls leave every default in place.
        /// </summary>
        public global::App.Facility.AttachedObjectType GetControls(string scenarioName, RunReplicationRequestControl[] controls)
        {
            var instance = (global::App.Facility.AttachedObjectType)ResultTables.GetFacility().CreateInstance(scenarioName);
            foreach (var control in controls ?? new RunReplicationRequestControl[0])
                instance.Properties.GetProperty(control.Name)?.SetCultureInvariantStringValue(control.Value, null);
            // Its values are compiled once set, as the model's own instance's are (ExperimentRunner.InitializeModelInstance).
            instance.propertyGroup.Initialize();
            return instance;
        }

        public RunOutcome RunReplication(ReplicationContext wr, CancellationToken cancellationToken, CancellationToken monitorCancellationToken, TimeSpan timeout,
            Action<double, double, bool, int> statusCallback, Action<double, string, string, string> warningCallback, Action<string> exportStarted,
            Action<string, IDataExportResult> exportCompleted, Action<string> outputWindowMessage)
        {
            // Each call builds its own outcome, so results from different replications of the same
            // cached model are kept apart.
            var outcome = new RunOutcome { InputParameterSamplesIndex = wr.GetInputParameterSamplesIndex() };
            // Each replication is the loaded model's own run, so the replications of one model run
            // one at a time.
            lock (this)
            try
            {
                // The run's model instance is the scenario's, which holds its control values.
                if (wr.Source != null)
                    ResultTables.GetFacility().ParentElement = wr.Source;
                // A run that cannot start throws its halt reason, or a fixed message when there is
                // none. The catch below turns that into a Failed outcome.
                if (!ResultTables.ExecuteRun(wr.ReplicationNumber, wr.ReplicationsRequired, ExperimentRunner.RunMode.ExperimentMode))
                    throw new InvalidOperationException(ResultTables.HaltReason ?? "The replication could not be started.");
                ResultTables.ActiveModel.AddWarningHandler((run, args) => warningCallback(args.GetTime(), args.GetHeading(), args.GetContent(), args.Details));
                // A run still going when the timeout has passed is stopped and fails.
                DateTime started = DateTime.UtcNow;
                // Set only inside the RunSilent callback and read after the run, so a timeout can
                // be told apart from cancellation.
                bool timedOut = false;
                ResultTables.RunSilent(() =>
                {
                    // Each time RunSilent invokes this callback, it reports the current and end
                    // simulation time with the token count, then checks whether to stop.
                    var run = ResultTables.ActiveModel;
                    if (run != null)
                    {
                        endSimulationTime = run.GetRunClock().CurrentTime();
                        statusCallback(endSimulationTime, run.GetRunClock().EndTime(), true, run.GetTokenCount());
                    }
                    // Cancellation is checked before the timeout, so a cancelled run is never
                    // reported as timed out.
                    if (cancellationToken.IsCancellationRequested || monitorCancellationToken.IsCancellationRequested)
                        ResultTables.CancelRun();
                    else if (DateTime.UtcNow - started > timeout)
                    {
                        timedOut = true;
                        ResultTables.CancelRun();
                    }
                }, ExperimentRunner.RunMode.ExperimentMode);
                // A cancelled run returns before exports, responses and statistics, with the
                // defaults RunOutcome starts with.
                if (cancellationToken.IsCancellationRequested || monitorCancellationToken.IsCancellationRequested)
                {
                    outcome.Status = ExperimentationStatus.Cancelled;
                    return outcome;
                }
                // A timeout becomes a Failed outcome carrying this message, through the catch
                // below.
                if (timedOut)
                    throw new TimeoutException($"The replication did not end within {timeout}.");
                if (ResultTables.ActiveModel != null)
                    endSimulationTime = ResultTables.ActiveModel.GetRunClock().CurrentTime();
                outcome.Status = ExperimentationStatus.Completed;
                // This result is the model's, cached for every replication of it; each run's responses are its outcome's own.
                outcome.Responses = GetResponses(wr);
                ResultTables.GetFacility().ExportTables(GalteZa.Extensions.TableExportReason.ExperimentRun, null, null, null, wr.ReplicationNumber, wr.ScenarioName, wr.ExperimentName, wr,
                    exportStarted, (name, result) => exportCompleted(name, result), null, outputWindowMessage);
                outcome.InputParameters = GetInputParameterResults();
                outcome.EndSimulationTime = endSimulationTime;
                outcome.RowFilter = PlanResults;
                // The table target results the request asks for, evaluated at the run's end.
                TableTargetResults = wr.GetGenerateTableTargetData() ? new ResultsBody() : null;
                if (TableTargetResults != null)
                    foreach (Table2 table in ResultTables.GetFacility().GetTables())
                        TableTargetResults.Add(table, ResultTables.ActiveModel.GetRootRunSpace());
                outcome.ResultsBody = TableTargetResults;
                // The ended run's statistics, reported into an archive of the scenario's replication.
                outcome.StatisticsArchive = archiveFactory.CreateArchive(wr.ScenarioName, wr.ReplicationNumber);
                ResultTables.ActiveModel.GetRootRunSpace().GetReportedStatistics(outcome.StatisticsArchive);
                outcome.WrittenFiles = WrittenFiles;
            }
            catch (Exception ex)
            {
                // Any exception during the run, the exports or result gathering makes the whole
                // outcome Failed. Data gathered before the error stays in the outcome, but
                // RunReplicationTask only reads the message.
                outcome.Status = ExperimentationStatus.Failed;
                outcome.Message = ex.Message;
            }
            return outcome;
        }

        /// <summary>
        /// The value of each response the request asks for, its expression evaluated on the ended run's
        /// model; a response whose expression does not compile or evaluate carries the error instead.
        /// </summary>
        private System.Collections.Generic.List<RunReplicationResponseResult> GetResponses(ReplicationContext wr)
        {
            var responses = new System.Collections.Generic.List<RunReplicationResponseResult>();
            // A null response list yields no results.
            foreach (var response in wr.GetResponses() ?? new RunReplicationResponseRequest[0])
            {
                var result = new RunReplicationResponseResult { Name = response.Name, DisplayName = response.DisplayName };
                try
                {
                    // When compilation fails, the error text comes back through the out parameter
                    // and a null evaluator, and is stored instead of a value.
                    var evaluator = global::App.Memory.ExpressionCompiler.Compile(response.Expression, ResultTables.GetFacilityModel(), false, false, true, out string error);
                    if (evaluator == null)
                        result.Error = error;
                    else
                        result.Value = evaluator.GetExpressionValue(null, ResultTables.ActiveModel.GetRootRunSpace(), null, global::Dorvetec.DorvetecEnums.UnitType.Unspecified, 0, null, false, new global::AutoCompleteProviders.ThrowingErrorSink());
                }
                catch (Exception ex)
                {
                    // Evaluation errors are caught per response, so one bad expression does not
                    // stop the others from being evaluated.
                    result.Error = ex.Message;
                }
                responses.Add(result);
            }
            return responses;
        }

        /// <summary>
        /// Carries one run's status and results back to RunReplicationTask, which reads the result
        /// fields only when the status is Completed.
        /// </summary>
        internal class RunOutcome
        {
            public ExperimentationStatus Status;
            public string Message;
            /// <summary>
            /// Both lists start empty, so a cancelled or failed outcome still has non-null lists.
            /// </summary>
            public System.Collections.Generic.List<RunReplicationResponseResult> Responses = new System.Collections.Generic.List<RunReplicationResponseResult>();
            public System.Collections.Generic.List<RunReplicationInputParameterResult> InputParameters = new System.Collections.Generic.List<RunReplicationInputParameterResult>();
            public double EndSimulationTime;
            public IRowFilter RowFilter;
            public ResultsBody ResultsBody;
            public IStatisticsArchive StatisticsArchive;
            public RunReplicationWrittenFiles[] WrittenFiles;
            public int InputParameterSamplesIndex;
        }
    }
}
