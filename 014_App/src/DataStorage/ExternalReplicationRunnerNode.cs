/*
 * Runs one simulation replication per request on a compute node and reports its progress back to a
 * controller through an IExternalReplicationRunnerNodeClient. RunReplicationAsync announces
 * receipt, registers a linked cancellation source under the request ID so CancelReplication can
 * reach it, and awaits RunReplicationTask. RunReplicationTask waits for the model and support
 * files, gets a LoadedModel from RunnerCache under a key built from the model and its import and
 * export settings, runs it, and sends warnings, status, export events and a final ended or failed
 * notice. Custom table data comes in through ImportTableData, which is handed to the loader as a
 * delegate. Derived classes supply the transport and storage side: the callback client, file waits
 * and streams, result posting, tracing, and the cache and token dictionary shared by concurrent
 * requests.
 */
using App.Batching;
using Configuration;
using Conversion;
using EntityBehaviors;
using ModelDefinitions;
using Numeric;
using ObjectRuntime;
using Packaging2;
using SequenceProperties;
using GalteZa;
using GalteZa.Extensions;
using FenleVio;
using Statistics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CacheStore = AgentStatistics.ModelContext;

namespace DataStorage
{
    /// <summary>
    /// Base class for a replication runner node; derived classes implement the abstract members to
    /// bind it to a particular transport, file store and results store.
    /// </summary>
    abstract class ExternalReplicationRunnerNode : IExternalReplicationRunnerNode, IDisposable
    {
        /// <summary>
        /// Holds Task&lt;LoadedModel&gt; values. RunReplicationTask looks entries up by the
        /// available model name followed by the table import, export binding and connector
        /// configuration keys, so requests with the same model and the same settings resolve to the
        /// same key.
        /// </summary>
        protected abstract TimedCache<Task<LoadedModel>> RunnerCache { get; }

        /// <summary>
        /// -1 marks "not computed yet"; NumberOfSimultaneousReplications fills it from
        /// NumberOfThreads on first use and returns the stored value afterwards.
        /// </summary>
        private int numberOfSimultaneousReplications = -1;

        /// <summary>
        /// Caps both the number of replication warnings forwarded to the client and the number of
        /// archive errors listed in the import failure message.
        /// </summary>
        const int MaximumReportedWarnings = 10;

        /// <summary>
        /// Maps request IDs to the linked token source of a running replication.
        /// RunReplicationAsync adds the entry before the run and removes it afterwards, so
        /// CancelReplication only finds replications that are currently in flight.
        /// </summary>
        protected abstract ConcurrentDictionary<string, CancellationTokenSource> CancellationTokenSources { get; }

        protected ExternalReplicationRunnerNode() { }

        /// <summary>
        /// Helper for derived classes, for example to size NumberOfThreads from the machine's
        /// logical processor count.
        /// </summary>
        protected int ProcessorCount()
        {
            return Environment.ProcessorCount;
        }

        /// <summary>
        /// Starts the asynchronous run with no cancellation and no compute time limit, and returns
        /// without waiting for it to finish; the returned task is not kept.
        /// </summary>
        public void RunReplication(RunReplicationRequest setup)
        {
            RunReplicationAsync(setup, CancellationToken.None, CancellationToken.None);
        }

        /// <summary>
        /// Returns true after sending ReplicationFailed when the compute time budget has run out.
        /// Callers return right after a true result, so a run that is out of time gets exactly one
        /// failure notice at that check and no further callbacks.
        /// </summary>
        bool ReportIfOutOfTime(CancellationToken computeTimeToken, IExternalReplicationRunnerNodeClient client, RunReplicationRequest request)
        {
            // This token is never linked into the replication's own source, so running out of
            // compute time is reported as a failure rather than as a cancellation.
            if (computeTimeToken.IsCancellationRequested)
            {
                TraceInfo("Sending replication failed because of out of compute time.");
                TryMakeCallback(delegate { client.ReplicationFailed(request.ID, ErrorMessages.ls()); });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lifecycle wrapper around RunReplicationTask. It sends ReplicationReceived first; if that
        /// callback fails, the request is dropped at once with nothing else sent. It then checks
        /// the time and cancellation tokens, registers the token source, runs the task, and reports
        /// a cancellation that happened during the run.
        /// </summary>
        public async Task RunReplicationAsync(RunReplicationRequest request, CancellationToken cancellationToken, CancellationToken computeTimeToken)
        {

            TraceInfo($"RunReplication BEGIN (id: {request.ID}) with:\r\n" +
                  $"\tfileName = {request.FileName}\r\n" +
                  $"\texperiment = {request.ExperimentName}, scenario = {request.ScenarioName}, replication = {request.ReplicationNumber}, startingtime = {request.StartingTime}, endinghours = {request.EndingTimeHours}, ConfidenceLevel = {request.ConfidenceInterval}");
            
            // One client instance is fetched per request and captured by every later callback,
            // including those raised from inside the simulation.
            IExternalReplicationRunnerNodeClient callback = GetCallback();
            if (!TryMakeCallback(delegate { callback.ReplicationReceived(request.ID); }))
                return;

            TraceInfo($"Sent 'ReplicationReceived' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

            // Both checks here come before any token source is registered, so a request stopped at
            // this point leaves nothing behind in CancellationTokenSources.
            if (ReportIfOutOfTime(computeTimeToken, callback, request)) return;

            if (cancellationToken.IsCancellationRequested)
            {
                TraceInfo($"Sending replication canceled because cancellation token in RunReplicationAsync for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}.");
                if (!TryMakeCallback(delegate { callback.ReplicationCancelled(request.ID); }))
                {
                    TraceInfo($"Failed to report replication canceled of request {request.ID}");
                }
                return;
            }

            // Linking lets either the caller's token or CancelReplication, through this source,
            // stop the run. RunReplicationTask observes only this source's token, not the caller's
            // token directly.
            CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // TryAdd returns false if the ID is already present. In that case the existing entry
            // stays, and CancelReplication and the removal below act on that earlier source.
            CancellationTokenSources.TryAdd(request.ID, cancellationTokenSource);

            try
            {
                // The TaskCanceledException catch swallows cancellation raised through the awaited
                // task, so the removal and cancelled notice below still run.
                await TaskRunner.A(() => RunReplicationTask(request, callback, cancellationTokenSource.Token, computeTimeToken), cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
            }

            CancellationTokenSource removedTokenSource = null;
            // The cancelled notice is sent only if the source was cancelled. RunReplicationTask
            // returns silently on cancellation and on an Interrupted outcome, so this is the
            // single place where a cancelled run reports ReplicationCancelled.
            if (CancellationTokenSources.TryRemove(request.ID, out removedTokenSource))
            {
                if (removedTokenSource.IsCancellationRequested)
                {
                    TraceInfo($"Sending replication canceled because cancellation token in RunReplicationAsync after RunReplicationTask.");
                    if (!TryMakeCallback(delegate { callback.ReplicationCancelled(request.ID); }))
                    {
                        TraceInfo($"Failed to report replication canceled of request {request.ID}");
                    }
                }
            }
            TraceInfo($"RunReplication END (id: {request.ID})");
        }

        /// <summary>
        /// Builds an order-independent string from an array of records. Each record's strings are
        /// concatenated with nulls written as "null", the per-record strings are sorted, and the
        /// results are joined with no separator. Example: {("B","b.csv"), ("A",null)} gives "Anull"
        /// and "Bb.csv", sorted and joined to "AnullBb.csv". A null array gives "null", and an
        /// empty array gives an empty string.
        /// </summary>
        string JoinKeys<T>(T[] items, Func<T, string[]> getStrings)
        {
            if (items == null) return "null";

            IEnumerable<string> keys = items
                .Select(item => string.Join(string.Empty, getStrings(item).Select(s => s ?? "null")))
                .OrderBy(key => key);
            return string.Join(string.Empty, keys);
        }

        /// <summary>
        /// Does the actual work for one request. Every path that returns early without a callback
        /// relies on RunReplicationAsync or a derived class to report, and any exception escaping
        /// the steps is turned into a single ReplicationFailed by the catch at the end.
        /// </summary>
        async Task RunReplicationTask(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client, CancellationToken replicationToken, CancellationToken computeTimeToken)
        {

            TraceInfo($"RunReplicationTask called with:\r\n" +
                    $"\tfileName = {request.FileName}\r\n" +
                    $"\texperiment = {request.ExperimentName}, scenario = {request.ScenarioName}, replication = {request.ReplicationNumber}, startingtime = {request.StartingTime}, endinghours = {request.EndingTimeHours}, confidenceLevel = {request.ConfidenceInterval}");

            try
            {
                // Cancellation here returns without a notice; RunReplicationAsync sends
                // ReplicationCancelled when it sees the cancelled source.
                if (replicationToken.IsCancellationRequested)
                {
                    return;
                }
                // A null result ends the run with no callback from this class, so any failure
                // report for an unavailable model must come from the derived
                // WaitForModelToBeAvailable.
                string available = await WaitForModelToBeAvailable(request, client);
                if (available == null)
                {
                    return;
                }

                await WaitForSupportFilesToBeAvailable(request, client);

                DateTime loadStart = DateTime.UtcNow;
                TraceInfo($"Getting/loading model for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                if (ReportIfOutOfTime(computeTimeToken, client, request)) return;

                // Only entries with a non-blank DataFileName take part in both the import and the
                // cache key. A null TableData becomes an empty array, which JoinKeys turns into an
                // empty string rather than "null".
                RunReplicationRequestTableData[] tableData = request.TableData?.Where((RunReplicationRequestTableData x) => !string.IsNullOrWhiteSpace(x.DataFileName)).ToArray() ?? new RunReplicationRequestTableData[0];
                var cacheKey = JoinKeys(tableData, (RunReplicationRequestTableData obj) => new[] { obj.TableName, obj.DataFileName });
                // The two null checks skip the append entirely, so a missing list adds nothing to
                // the key instead of the word "null" that JoinKeys would return.
                if (request.ActiveTableExportBindings != null)
                {
                    cacheKey += JoinKeys(request.ActiveTableExportBindings, (RunReplicationActiveTableExportBinding obj) => new[] { obj.TableName, obj.ExportBindingName });
                }

                if (request.ActiveExportDataConnectorConfigurations != null)
                {
                    cacheKey += JoinKeys(request.ActiveExportDataConnectorConfigurations, (RunReplicationActiveExportDataConnectorConfiguration obj) => new[] { obj.ExportDataConnectorName, obj.ConfigurationName });
                }

                // The key is the model name returned by the availability wait followed by the
                // joined import and export keys, and it is passed along with a two-hour span. The
                // factory captures this request's table data, client and times, so these values
                // come from whichever request first builds the entry for a given key.
                var model = await RunnerCache.A(available + cacheKey, () => LoadedModel.A(
                        // Function to get model stream.
                        () => GetModelStream(available),
                        // Model file name.
                        request.ModelName,
                        // Archive factory.
                        GetArchiveFactory(),
                        available,
                        // Active table export bindings.
                        request.ActiveTableExportBindings,
                        // Active export data connector configurations.
                        request.ActiveExportDataConnectorConfigurations,
                        // Function to report trace message.
                        delegate (string message)
                        {
                            // Lets the loader write its progress into this node's trace output.
                            TraceInfo(message);
                        },
                        // Function to import custom table data into the loaded archive.
                        delegate (ArchiveContext archive)
                        {
                            // Imports are done on the loaded archive through ImportTableData; an
                            // exception it throws ends the import with the messages built there.
                            return ImportTableData(request, client, tableData, archive);
                        },
                        ApplicationContext,
                        request.StartingTime,
                        request.EndingTimeHours,
                        request.ConfidenceInterval), TimeSpan.FromHours(2.0));

                DateTime utcNow = DateTime.UtcNow;
                this.TraceInfo($"Got/loaded model, load time: {(utcNow - loadStart).TotalSeconds} seconds for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                // A non-null value from model.B() is formatted into the failure message and ends
                // the run before any work item is built.
                if (model.B() != null)
                {
                    string text = string.Format(ErrorMessages.Mn(), model.B());
                    TraceInfo(text);
                    TryMakeCallback(delegate { client.ReplicationFailed(request.ID, text); });
                    return;
                }

                // Cancellation and the time budget are checked again after loading, which may take
                // long; the same pair is checked once more after ReplicationRunning is sent.
                if (replicationToken.IsCancellationRequested)
                {
                    return;
                }

                if (ReportIfOutOfTime(computeTimeToken, client, request)) return;

                // Counts every warning raised through this work item, including those that are no
                // longer forwarded.
                int warningCount = 0;
                ReplicationWorkItem workItem = new ReplicationWorkItem(request, model.b(), model.A(request.ScenarioName, request.Controls), null, null, delegate (ElementOwner owner, ReplicationWarning warning)
                {
                    int num = warningCount + 1;
                    warningCount = num;
                    // Only warnings 1 through 9 are forwarded. The ninth is rebuilt with the same
                    // fields plus a note that reporting stops, and the tenth and later are only
                    // counted. For example, with 12 warnings the client receives 9 messages, the
                    // last of which carries the stop note.
                    if (warningCount < MaximumReportedWarnings)
                    {
                        if (warningCount == 9)
                        {
                            warning = new ReplicationWarning(warning.A(), null, warning.B(), $"{warning.b()}\nStopping reporting at {MaximumReportedWarnings} warnings", warning.eCd);
                        }

                        string message = warning.d();
                        TryMakeCallback(delegate
                        {
                            client.ReplicationWarning(request.ID, message);
                        });
                    }
                });

                TraceInfo($"request Starting Date {request.StartingTime} EndingHours {request.EndingTimeHours}");
                TraceInfo($"Replication running for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                // If ReplicationRunning cannot be delivered, the whole run is skipped and the
                // method ends with no result, failure or cancelled notice from this class.
                if (TryMakeCallback(delegate { client.ReplicationRunning(request.ID); }))
                {
                    TraceInfo($"Sent 'ReplicationRunning' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                    // Passed to the model run along with both tokens; it is the longest interval
                    // the run is given between messages.
                    TimeSpan maximumTimeBetweenMessages = TimeSpan.FromMinutes(5);

                    if (replicationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (ReportIfOutOfTime(computeTimeToken, client, request)) return;

                    // run replication
                    TraceInfo($"Running one replication for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                    TraceInfo($"workitem startingtime {workItem.StartingTime} hours {workItem.EndingTimeHours} , s {((workItem == null) ? default(DateTime) : workItem.bZI.aT().StartingTime)}, e {((workItem == null) ? default(DateTime) : workItem.bZI.aT().EndingTime)}");
                    var outcome = model.A(workItem, replicationToken, computeTimeToken, maximumTimeBetweenMessages, 

                        delegate (double timeNow, double endTime, bool isRunning, int entitiesInSystem)
                        {
                            // Progress reports go to the client as RunReplicationStatus objects;
                            // the run is marked as initializing while isRunning is false.
                            var status = new RunReplicationStatus()
                            {
                                RequestID = request.ID,
                                TimeNow = timeNow,
                                EndTime = endTime,
                                IsInitializing = !isRunning,
                                NumberEntitiesInSystem = entitiesInSystem
                            };

                            TraceInfo($"Making callback...");
                            TryMakeCallback(delegate { client.ReplicationStatus(status); });
                            TraceInfo($"Made callback");
                        },
                        delegate (double time, string source, string text, string details)
                        {
                            var warning = new ReplicationWarning(time, null, source, text, details);
                            string obj = warning.d();
                            // A warning that formats to an empty string is dropped rather than
                            // sent. Unlike warnings from the work item, these warnings are not
                            // counted or capped.
                            if (!string.IsNullOrEmpty(obj))
                            {
                                TraceInfo($"Making callback for warnings...");
                                TraceInfo($"warnings message" + obj);
                                if (TryMakeCallback(delegate { client.ReplicationWarning(request.ID, obj); }))
                                {
                                    TraceInfo($"Made callback for warnings.");
                                }
                                else
                                {
                                    TraceInfo($"Callback for warnings NOT successful.");
                                }
                            }
                        },
                        delegate (string exportName)
                        {
                            TraceInfo("Making callback for export start of " + exportName + ".");
                            bool success = TryMakeCallback(delegate { client.DataExportStarted(request.ID, exportName); });
                            if (!success)
                            {
                                TraceInfo($"Making callback for export start of " + exportName + " not successful.");
                            }
                        },
                        delegate (string exportName, RunCompletion runResult)
                        {
                            TraceInfo("Making callback for export completion of " + exportName + ".");
                            // Cancelled takes precedence over Complete; a run that is neither is
                            // reported as Faulted.
                            OperationResult result = runResult.Cancelled ? OperationResult.Cancelled : runResult.Complete ? OperationResult.Completed : OperationResult.Faulted;
                            bool success = TryMakeCallback(delegate { client.DataExportCompleted(request.ID, exportName, result); });
                            if (!success)
                            {
                                TraceInfo($"Making callback for export completion of " + exportName + " not successful.");
                            }
                        },

                        delegate (string outputWindowMessage)
                        {
                            TraceInfo("Making callback for output window messages.");
                            bool success = TryMakeCallback(delegate { client.OutputWindowExportMessage(request.ID, outputWindowMessage); });
                            if (!success)
                            {
                                TraceInfo($"Making callback for output window messages not successful.");
                            }
                        }
                    );

                    TraceInfo($"Sending return value for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");

                    // Normal posts the results and sends ReplicationEnded. Interrupted sends
                    // nothing here, leaving any cancelled notice to RunReplicationAsync.
                    // FatalError and any other status send ReplicationFailed with outcome.edU as
                    // the message.
                    switch (outcome.C())
                    {
                        case ExperimentationStatus.Normal:
                            // Results are posted before the client is told the run ended, so the
                            // IDs in the result already refer to stored data.
                            ReplicationResultIds ids = PostResults(outcome.A(), outcome.edT, outcome.edt);
                            RunReplicationResult result = new RunReplicationResult
                            {
                                RequestID = request.ID,
                                Responses = outcome.I().ToArray(),
                                InputParameters = outcome.i().ToArray(),
                                EndSimulationTime = outcome.e(),
                                StatisticsID = ids.StatisticsId,
                                PlanResultsID = ids.PlanResultsId,
                                TableTargetResultsID = ids.TableTargetResultsId,
                                StatisticsRepositoryAddress = ids.StatisticsRepositoryAddress,
                                InputParameterSamplesIndex = outcome.h(),

                                WrittenFiles = outcome.bYz?.ToArray()
                            };
                            TraceInfo($"Replication ended for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            if (TryMakeCallback(delegate { client.ReplicationEnded(result); }))
                            {
                                TraceInfo($"Sent 'ReplicationEnded' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            }
                            else
                            {
                                // Returning early only skips the completion trace; either way the
                                // method ends.
                                return;
                            }
                            break;
                        case ExperimentationStatus.Interrupted:
                            break;
                        case ExperimentationStatus.FatalError:
                        default:
                            TraceInfo($"Replication failed for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            TraceInfo("Exception message: " + outcome.edU);
                            if (TryMakeCallback(delegate { client.ReplicationFailed(request.ID, outcome.edU); }))
                            {
                                TraceInfo($"Sent 'ReplicationFailed' notification for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                            }
                            else
                            {
                                return;
                            }
                            break;
                    }

                    TraceInfo($"RunReplicationTask complete for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                }
            }
            catch (Exception ex)
            {
                TraceInfo($"Exception during RunReplication for scenario '{request.ScenarioName}' replication {request.ReplicationNumber}");
                TraceInfo(string.Format("Exception information:\nMessage: {0}\nStack Trace:\n{1}\n", ex.Message, ex.StackTrace));
                // The message alone is what the client sees for model errors; the full trace above
                // keeps the stack for the node log.
                string info = ex.Message;
                // DorvetecRuntimeException messages are sent without a stack trace, so model errors
                // reach the controller as plain text. Other exceptions include the stack trace.
                if (!(ex is DorvetecRuntimeException))
                {
                    info += "\nStack trace:\n" + ex.StackTrace;
                }

                // A failed callback here ends the method the same way as a successful one; the
                // return only makes that explicit.
                if (!TryMakeCallback(delegate { client.ReplicationFailed(request.ID, info); }))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Waits for all table files at once, then imports them one by one in the order of the
        /// original array. Each import is bracketed by DataImportStarted and DataImportCompleted.
        /// These client calls are made directly, not through TryMakeCallback, so an exception from
        /// DataImportStarted lands in the catch and is reported as a faulted import.
        /// </summary>
        async Task ImportTableData(RunReplicationRequest request, IExternalReplicationRunnerNodeClient client, RunReplicationRequestTableData[] tableData, ArchiveContext archive)
        {
            // Task.WhenAll returns the results in the same order as tableData, whatever order they
            // finish in.
            TableImportItem[] items = await Task.WhenAll(tableData.Select(data => WaitForTableDataToBeAvailable(request, data, client)).ToArray());
            foreach (TableImportItem item in items)
            {
                DataTable table = archive.aT().CX().A(item.TableData.TableName);
                // The item's own DataFileName decides whether to import, so a wait that returns a
                // blank name skips that table without error.
                if (!string.IsNullOrWhiteSpace(item.DataFileName))
                {
                    DataTable.ImportResult importResult;
                    try
                    {
                        client.DataImportStarted(request.ID, table.Name);
                        // The stream is opened through a delegate, so an empty file or a missing
                        // stream is raised inside the try and reported as a faulted import.
                        importResult = table.A(() => OpenTableDataStream(request, item, table, archive));
                        client.DataImportCompleted(request.ID, table.Name, OperationResult.Completed);
                    }
                    catch (Exception ex)
                    {
                        string message = "Table '" + table.Name + "' failed to import its custom data. Message " + ex.Message;
                        TraceInfo(message);
                        client.DataImportCompleted(request.ID, table.Name, OperationResult.Faulted);
                        // The import error is rethrown with the table name prefixed, which stops
                        // the remaining tables from being imported.
                        throw new InvalidOperationException(message);
                    }
                    TraceInfo($"Imported into table '{table.Name}', {importResult.a()} records. Message: '{importResult.A() ?? string.Empty}'");
                }
            }

            // Errors collected on the archive fail the load after every table has been imported.
            // Only the first 10 are listed, one per line, as Object.Property (Value): Error.
            // Because this is a DorvetecRuntimeException, it is reported without a stack trace if
            // it reaches the catch in RunReplicationTask.
            if (archive.CE().Count > 0)
            {
                throw new DorvetecRuntimeException(ErrorMessages.MN() + "\n" + string.Join(Environment.NewLine, archive.CE().Take(MaximumReportedWarnings).Select(error => $"{error.ObjectName}.{error.PropertyName} ({error.PropertyValue}): {error.ErrorText}")));
            }
        }

        /// <summary>
        /// Returns the derived class's stream for the item's file, or throws when it has zero
        /// length.
        /// </summary>
        Stream OpenTableDataStream(RunReplicationRequest request, TableImportItem item, DataTable table, ArchiveContext archive)
        {
            string message = string.Empty;
            Stream stream = GetTableDataStream(item.DataFileName, archive);
            if (stream.Length == 0L)
            {
                // The extra text is taken from the request's first table entry, whichever table
                // failed. For example, with "Check upload." the message becomes "Check upload.
                // Table 'Orders' failed to import its custom data. No data available to import."
                string additionalErrorInfo = request.TableData?.FirstOrDefault()?.AdditionalErrorInfo;
                if (!string.IsNullOrEmpty(additionalErrorInfo))
                {
                    message = additionalErrorInfo + " ";
                }
                message += "Table '" + table.Name + "' failed to import its custom data. No data available to import.";
                TraceInfo(message);
                throw new InvalidOperationException(message);
            }
            return stream;
        }

        /// <summary>
        /// Cancels a Replication.
        /// </summary>
        /// <param name="setup">The RunReplicationRequest.</param>
        public void CancelReplication(RunReplicationRequest setup)
        {
            CancellationTokenSource tokenSource = null;
            // An unknown or already finished request ID does nothing. Cancelling the source stops
            // the task through the linked token, and RunReplicationAsync then sends
            // ReplicationCancelled once the task returns.
            if (CancellationTokenSources.TryGetValue(setup.ID, out tokenSource))
            {
                TraceInfo($"CancelReplication, request id = {setup.ID}");
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Returns the number of replication requests that this compute node can run simultaneously.
        /// </summary>
        /// <returns>The number of replications this server can run simultaneously.</returns>
        public int NumberOfSimultaneousReplications()
        {
            // NumberOfThreads is read only once, unless it itself returns -1, in which case it is
            // read again on the next call.
            if (numberOfSimultaneousReplications == -1) // if not calculated yet, calculate it
            {
                numberOfSimultaneousReplications = NumberOfThreads;

            }
            TraceInfo($"NumberOfSimultaneousReplications = {numberOfSimultaneousReplications}");
            return numberOfSimultaneousReplications;
        }

        /// <summary>
        /// Gets whether the connection to this External Runner Node is still alive
        /// </summary>
        /// <returns>Returns true</returns>
        public bool IsStillAlive() { return true; }

        public ReplicationRunnerVersion GetVersion()
        {
            // The four parts are copied as stored; Build and Revision are -1 when the Version was
            // created without them.
            Version version = RunnerVersion;
            return new ReplicationRunnerVersion
            {
                Major = version.Major,
                Minor = version.Minor,
                Build = version.Build,
                Revision = version.Revision
            };
        }

        /// <summary>
        /// Gets the object that will be called to provide status updates and 
        /// to let the system know we are done.
        /// </summary>
        protected abstract IExternalReplicationRunnerNodeClient GetCallback();
        /// <summary>
        /// Tries to make a call to a runner node callback.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <returns>Returns true if the action was successfully performed.</returns>
        protected abstract bool TryMakeCallback(Action action);

        /// <summary>
        /// A null result means the model is not available, and RunReplicationTask then ends
        /// silently.
        /// </summary>
        protected abstract Task<string> WaitForModelToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient callback);
        protected abstract Task WaitForSupportFilesToBeAvailable(RunReplicationRequest request, IExternalReplicationRunnerNodeClient callback);
        /// <summary>
        /// Called lazily by the loader, with the name returned from WaitForModelToBeAvailable
        /// rather than the request's file name.
        /// </summary>
        protected abstract Stream GetModelStream(string modelFileName);
        /// <summary>
        /// The returned item's DataFileName, not the request entry's, is the one ImportTableData
        /// imports.
        /// </summary>
        protected abstract Task<TableImportItem> WaitForTableDataToBeAvailable(RunReplicationRequest request, RunReplicationRequestTableData tableData, IExternalReplicationRunnerNodeClient callback);
        protected abstract Stream GetTableDataStream(string modelFileName, ArchiveContext tableData);
        protected abstract IArchiveFactory GetArchiveFactory();
        /// <summary>
        /// Receives outcome.A(), outcome.edT and outcome.edt for a Normal outcome; the returned IDs
        /// are copied into the RunReplicationResult.
        /// </summary>
        protected abstract ReplicationResultIds PostResults(IStatisticsReporter results, StatisticsWriter runResponse, ReplicationPlanWriter runResults);
        protected abstract void TraceInfo(string message);
        protected abstract Version RunnerVersion { get; }
        /// <summary>
        /// Read only by NumberOfSimultaneousReplications; a value of -1 keeps it from being cached.
        /// </summary>
        protected abstract int NumberOfThreads { get; }

        /// <summary>
        /// Passed unchanged to the loader for every model load.
        /// </summary>
        protected abstract CacheStore ApplicationContext { get; }

        /// <summary>
        /// Tell the external replication node that this node has completed all seeded replications.
        /// </summary>
        public void NotifyFinished()
        {
            OnFinished();
        }

        /// <summary>
        /// Runs synchronously inside NotifyFinished; the base version does nothing.
        /// </summary>
        protected virtual void OnFinished()
        {
            // Do nothing, hook for derived class.
        }

        /// <summary>
        /// Synchronously releases all resources used by this instance.
        /// </summary>
        public virtual void Dispose()
        {
            TraceInfo($"External replication runner disposed");
        }

        /// <summary>
        /// Locations of posted results; each field is copied into the RunReplicationResult of the
        /// same name.
        /// </summary>
        protected struct ReplicationResultIds
        {
            public string StatisticsRepositoryAddress;
            public string StatisticsId;
            public string PlanResultsId;
            public string TableTargetResultsId;
        }

        /// <summary>
        /// Pairs a requested table with the file name that the derived class resolved for it.
        /// </summary>
        protected struct TableImportItem
        {
            public RunReplicationRequestTableData TableData;
            public string DataFileName;
        }

        /// <summary>
        /// Decorator that forwards every client call unchanged. It also runs an optional completion
        /// action on each of the three terminal notices: failed, cancelled and ended.
        /// </summary>
        private class CompletionNotifyingClient : IExternalReplicationRunnerNodeClient
        {
            readonly IExternalReplicationRunnerNodeClient innerClient;
            readonly Action completionCallback;

            public CompletionNotifyingClient(IExternalReplicationRunnerNodeClient callback, Action wrappedCompletionCallback)
            {
                innerClient = callback;
                completionCallback = wrappedCompletionCallback;
            }

            void NotifyCompleted()
            {
                // A null action is allowed and simply skipped.
                if (completionCallback != null) completionCallback();
            }

            /// <summary>
            /// Notifies the server that the Replication_Request has been received.
            /// </summary>
            /// <param name="requestID">The controller's identification for the replication request.</param>
            public void ReplicationReceived(string requestID)
            {
                innerClient.ReplicationReceived(requestID);
            }

            /// <summary>
            /// Notifies the server that the Replication_Request is being run.
            /// </summary>
            /// <param name="requestID">The controller's identification for the replication request.</param>
            public void ReplicationRunning(string requestID)
            {
                innerClient.ReplicationRunning(requestID);
            }

            /// <summary>
            /// Pass back the status of the replication to the server.
            /// <see cref="RunReplicationStatus"/>
            /// </summary>
            /// <param name="status">The replication status.</param>
            public void ReplicationStatus(RunReplicationStatus status)
            {
                innerClient.ReplicationStatus(status);
            }

            /// <summary>
            /// Notifies the server that the Replication_Request generated a warning.
            /// </summary>
            /// <param name="requestID">The controller's identification for the replication request.</param>
            /// <param name="message">The warning message.</param>
            public void ReplicationWarning(string requestID, string message)
            {
                innerClient.ReplicationWarning(requestID, message);
            }

            /// <summary>
            /// Notifies the server that the Replication_Request could not be completed.
            /// </summary>
            /// <param name="requestID">The controller's identification for the replication request.</param>
            /// <param name="message">A message explaining why the replication failed.</param>
            public void ReplicationFailed(string requestID, string message)
            {
                // The completion action runs before the notice is forwarded, so if it throws, the
                // inner client is never told; the same order holds for cancelled and ended.
                NotifyCompleted();
                innerClient.ReplicationFailed(requestID, message);
            }

            /// <summary>
            /// Notifies the server that the Replication_Request was cancelled.
            /// </summary>
            /// <param name="requestID">The controller's identification for the replication request.</param>
            public void ReplicationCancelled(string requestID)
            {
                NotifyCompleted();
                innerClient.ReplicationCancelled(requestID);
            }

            /// <summary>
            /// Notifies the server that the Replication_Request has completed successfully.
            /// </summary>
            /// <param name="result">The result of the replication request.</param>
            public void ReplicationEnded(RunReplicationResult result)
            {
                NotifyCompleted();
                innerClient.ReplicationEnded(result);
            }

            /// <summary>
            /// Non-terminal calls such as this one pass straight through without touching the
            /// completion action.
            /// </summary>
            public void InitiateModelRequest(string replicationRequestId, string modelFileName, string modelHash, string customCodePackageFileName, string customCodePackageHash)
            {
                innerClient.InitiateModelRequest(replicationRequestId, modelFileName, modelHash, customCodePackageFileName, customCodePackageHash);
            }

            public void InitiateFileRequest( string replicationRequestId, string modelFileName, string filePath, string fileName, string hash)
            {
                innerClient.InitiateFileRequest(replicationRequestId, modelFileName, filePath, fileName, hash);
            }

            public void DataImportStarted(string replicationRequestId, string tableName)
            {
                innerClient.DataImportStarted(replicationRequestId, tableName);
            }

            public void DataImportCompleted(string replicationRequestId, string tableName, OperationResult result)
            {
                innerClient.DataImportCompleted(replicationRequestId, tableName, result);
            }

            public void DataExportStarted(string replicationRequestId, string exportName)
            {
                innerClient.DataExportStarted(replicationRequestId, exportName);
            }

            public void DataExportCompleted(string replicationRequestId, string exportName, OperationResult result)
            {
                innerClient.DataExportCompleted(replicationRequestId, exportName, result);
            }

            public void OutputWindowExportMessage(string replicationRequestId, string outputWindowMessage)
            {
                innerClient.OutputWindowExportMessage(replicationRequestId, outputWindowMessage);
            }
        }
    }
}
