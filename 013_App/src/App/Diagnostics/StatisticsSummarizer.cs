using AddInContexts;
using AgentStatistics;
using App.Experimentation;
using App.Expressions3;
using App.Model;
using Csv;
using Parsing;
using Dorvetec.Containers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace App.Diagnostics
{
    /// <summary>
    /// Facilitates the summarization and persisting of experiment statistical results and their XML
    /// serialization and deserialization
    /// </summary>
    internal sealed class StatisticsSummarizer : IDisposable
    {
        /// <summary>
        /// This root element name for serialization and deserialization of an XML statistics document.
        /// </summary>
        internal const string RootElementName = "StatisticResults";
        private IUnitContext unitContext;
        private readonly ModelContext modelContext;
        /// <summary>
        /// Capacity is reserved up front for large replication runs, to avoid rehashing while the
        /// worker is adding summaries.
        /// </summary>
        private Dictionary<ResultKey, StatisticsReturnValueSummary> summaries = new Dictionary<ResultKey, StatisticsReturnValueSummary>(200000);
        private BackgroundWorker worker;
        private Stream resultsStream;
        private bool resultsStreamIsXml;
        private BatchQueue<WorkItem> queue = new BatchQueue<WorkItem>();
        private List<AutoResetEvent> signals = new List<AutoResetEvent>();
        private readonly TimeSpan cancelTimeout = TimeSpan.FromSeconds(5L);
        private ArchiveFactory2 archiveFactory = new ArchiveFactory2();
        //constants
        private const int DELAY_FOR_MODEL_DISPLAY = 2000;
        private const int REPS_PER_CYCLE = 10;
        private const int REPS_TO_DISPLAY_PER_CYCLE = 10;
        private const int MAX_REPLICATIONS = 200000;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unitContext">The unit context used for the summaries.</param>
        /// <param name="modelContext">The model context used when reading XML results.</param>
        public StatisticsSummarizer(IUnitContext unitContext, ModelContext modelContext)
        {
            this.unitContext = unitContext;
            this.modelContext = modelContext;
            this.worker = new BackgroundWorker();
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += new DoWorkEventHandler(this.OnDoWork);
            this.worker.ProgressChanged += new ProgressChangedEventHandler(this.OnProgressChanged);

        }

        /// <summary>
        /// Cleans up resources used by this object.
        /// </summary>
        public void Dispose()
        {
            // Handlers are detached before disposal so that a late DoWork or ProgressChanged does
            // not call into this object.
            if (this.worker != null)
            {
                worker.DoWork -= new DoWorkEventHandler(this.OnDoWork);
                worker.ProgressChanged -= new ProgressChangedEventHandler(this.OnProgressChanged);
                this.worker.Dispose();
                this.worker = null;
            }

            this.DisposeStream();
        }

        private void CancelSummarization()
        {
            this.worker.CancelAsync();
            // The null item wakes a worker blocked in queue.Get and ends its loop even if it never
            // sees CancellationPending.
            this.EnqueueArchive(null);
        }

        /// <summary>
        /// Results read from a project are kept as an unread stream until first needed. This reads
        /// them into summaries once, then drops the stream so later calls do nothing. Errors while
        /// reading XML are ignored, so bad data leaves whatever was already read.
        /// </summary>
        internal void LoadResults()
        {
            if (this.resultsStream != null)
            {
                if (this.resultsStreamIsXml)
                {
                    try
                    {
                        this.ReadXmlResults(this.resultsStream, this.modelContext);
                    }
                    catch
                    {
                        // no-op
                    }
                }
                else
                {
                    this.ReadBinaryResults(this.resultsStream);
                }
                this.DisposeStream();
                this.RaiseResultsChanged();
            }
        }

        private void DisposeStream()
        {
            if (this.resultsStream != null)
            {
                this.resultsStream.Dispose();
                this.resultsStream = null;
            }
        }

        private Action<List<StatisticsReturnValueSummary>> batchSummarized;
        /// <summary>
        /// Appends a handler called when data has summarized during a cycle of summarization.  The handler could be called with no data.
        /// </summary>
        public void AddBatchHandler(Action<List<StatisticsReturnValueSummary>> handler)
        {
            batchSummarized += handler;
        }

        /// <summary>
        /// Removes a handler appended with <see cref="AddBatchHandler" />.
        /// </summary>
        public void RemoveBatchHandler(Action<List<StatisticsReturnValueSummary>> handler)
        {
            batchSummarized -= handler;
        }

        private void RaiseBatchSummarized(List<StatisticsReturnValueSummary> data)
        {
            this.batchSummarized?.Invoke(data);
        }

        private EventHandler progress;
        /// <summary>
        /// Appends a handler called after each cycle of summarization.
        /// </summary>
        public void AddProgressHandler(EventHandler handler)
        {
            progress += handler;
        }

        /// <summary>
        /// Removes a handler appended with <see cref="AddProgressHandler" />.
        /// </summary>
        public void RemoveProgressHandler(EventHandler handler)
        {
            progress -= handler;
        }

        private void RaiseProgress()
        {
            this.progress?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Worker loop: each pass takes one batch from the queue and summarizes it under the
        /// summaries lock, so readers never see a half-applied batch. Null items end the loop.
        /// Signal items only mark the end of a cycle: they are set after the batch is summarized,
        /// so a waiter knows every item queued before its signal has been applied.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            List<WorkItem> arcStats;
            bool haveTerminators;

            // loop until a terminator shows up in the queue
            do
            {
                arcStats = this.queue.Get();
                haveTerminators = false;

                lock (this.summaries)
                {
                    List <StatisticsReturnValueSummary> sEms = null;
                    // summarize the current data
                    foreach (var arcStat in arcStats)
                    {
                        // terminators are null items or signal requests
                        if (arcStat == null || arcStat.GetSignal() != null)
                        {
                            haveTerminators = true;
                        }
                        else
                        {
                            if (arcStat.GetArchive() != null)
                            {
                                foreach (var rt in arcStat.GetArchive().GetResults())
                                {
                                    var rs = this.Summarize(rt);
                                    if (rs != null)
                                    {
                                        sEms ??= new List<StatisticsReturnValueSummary>();
                                        sEms.Add(rs);
                                    }
                                }
                            }
                        }
                    }

                    // Sorting gives listeners a stable order for the new interesting summaries.
                    sEms?.Sort();
                    // Handlers are called on every cycle, with null when nothing in the batch
                    // became interesting.
                    this.RaiseBatchSummarized(sEms);

                    if (this.worker != null)
                    {
                        // ReportProgress raises ProgressChanged through the BackgroundWorker's
                        // synchronization context, which leads to RaiseProgress.
                        this.worker.ReportProgress(0);
                    }
                }

                // The second pass runs outside the lock so that woken waiters do not block on
                // summaries. It recomputes the flag so that only null items end the loop. Signal
                // items alone keep the worker running.
                if (haveTerminators)
                {
                    haveTerminators = false;
                    foreach (var arcStat in arcStats)
                    {
                        if (arcStat == null)
                        {
                            haveTerminators = true;
                        }
                        else if (arcStat.GetSignal() != null)
                        {
                            // The event is only set here. The waiter returns it to the pool
                            // once it has been woken by it.
                            arcStat.GetSignal().Set();
                        }
                    }
                }

                // Cancellation is checked only after a whole batch, so a batch is never partly
                // summarized.
                if (this.worker == null || this.worker.CancellationPending || e.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            } while (!haveTerminators);
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.RaiseProgress();
        }

        /// <summary>
        /// Returns the summary only on the observation that first makes it interesting. It returns
        /// null while it stays uninteresting and once it has already been reported, so each summary
        /// reaches batch listeners at most once.
        /// </summary>
        private StatisticsReturnValueSummary Summarize(StatisticsReturnValue value)
        {
            StatisticsReturnValueSummary rEs = null;
            StatisticsReturnValueSummary statisticsDataSummary = null;

            if (!this.summaries.TryGetValue(value.Identifier, out statisticsDataSummary))
            {
                statisticsDataSummary = new StatisticsReturnValueSummary(value.Identifier, value.UnitType, this.unitContext, value.Scenario);
                this.summaries[value.Identifier] = statisticsDataSummary;
                statisticsDataSummary.AddObservation(new Observation(value.ReplicationNumber, value.Value, value.IsInteresting));

                if (statisticsDataSummary.IsInteresting)
                {
                    rEs = statisticsDataSummary;
                }
            }
            else
            {
                bool wasInteresting = statisticsDataSummary.IsInteresting;
                statisticsDataSummary.AddObservation(new Observation(value.ReplicationNumber, value.Value, value.IsInteresting));

                bool isInteresting = statisticsDataSummary.IsInteresting;
                if ((!wasInteresting) && isInteresting)
                {
                    rEs = statisticsDataSummary;
                }
            }

            return rEs;
        }

        /// <summary>
        /// Polls every 100 ms for up to cancelTimeout (5 s) while a cancelled worker is still busy.
        /// It only traces the outcome; it does not throw when the timeout is reached.
        /// </summary>
        private void WaitForCancellation(string action)
        {
            if ((this.worker.IsBusy) && this.worker.CancellationPending)
            {
                Trace.WriteLine("Waiting for experiment statisticalizer to cancel before " + action + "...");
                DateTime startDT = DateTime.UtcNow;

                while ((this.worker.IsBusy) && this.worker.CancellationPending && (DateTime.UtcNow-startDT < cancelTimeout))
                {
                    Thread.Sleep(100);
                }

                if (this.worker.IsBusy)
                {
                    Trace.WriteLine($"... worker did not cancel within {cancelTimeout}!");
                }
                else
                {
                    Trace.WriteLine($"... worker cancelled after {DateTime.UtcNow-startDT}");
                }
            }
        }

        /// <summary>
        /// Starts summarization.
        /// </summary>
        public void StartSummarization()
        {
            // RunWorkerAsync throws if the worker is still busy, so a pending cancellation is
            // allowed to finish first.
            this.WaitForCancellation("starting summarization");

            worker.RunWorkerAsync();
        }

        public void C() => StartSummarization();

        /// <summary>
        /// Stops summarization.
        /// </summary>
        public void EndSummarization()
        {
            this.CancelSummarization();
            this.WaitForCancellation("fully ending summarization");
        }

        public void c() => EndSummarization();

        /// <summary>
        /// Queues data from an experiment replication to be summarized.
        /// </summary>
        public void EnqueueArchive(IStatisticsArchive archive)
        {
            // An archive that is not an ArchiveBase becomes a null work item, which the worker
            // treats as a terminator.
            this.queue.Add(new WorkItem(archive as ArchiveBase));
        }

        private void EnqueueSignal(AutoResetEvent channel)
        {
            this.queue.Add(new WorkItem(channel));
        }

        /// <summary>
        /// Requests that a cycle of summarization take place, waits for
        /// that cycle, and returns an indication of whether
        /// a cycle happened in the timeout period.
        /// </summary>
        /// <param name="timeout">The timeout period to wait for completion of a summarization cycle.</param>
        /// <returns>If a cycle happened in the requested timeout period.</returns>
        public bool WaitForSignal(int timeout)
        {
            // If the wait times out, the event is still queued and the worker will set it later,
            // so it is not returned to the pool.
            AutoResetEvent onEventOccurred = this.TakeSignal();
            this.EnqueueSignal(onEventOccurred);
            bool occurred = onEventOccurred.WaitOne(timeout);
            if (occurred)
            {
                this.ReturnSignal(onEventOccurred);
            }

            return occurred;
        }

        public bool A(int timeout) => WaitForSignal(timeout);

        /// <summary>
        /// Pops the most recently returned event, or makes a new unsignalled one when the pool is
        /// empty.
        /// </summary>
        private AutoResetEvent TakeSignal()
        {
            AutoResetEvent channel = null;

            lock (this.signals)
            {
                int i = this.signals.Count - 1;
                if (i >= 0)
                {
                    channel = this.signals[i];
                    this.signals.RemoveAt(i);
                }
                else
                {
                    channel = new AutoResetEvent(false);
                }
            }

            return channel;
        }

        private void ReturnSignal(AutoResetEvent signal)
        {
            lock (this.signals)
            {
                // Duplicates are skipped.
                if (!this.signals.Contains(signal))
                {
                    this.signals.Add(signal);
                }
            }
        }

        internal void ForEachObservation(Action<StatisticsReturnValue> onEvent)
        {
            lock (this.summaries)
            {
                // Callers hold the summaries lock while the lazy load runs; Monitor locks are
                // reentrant, so the nested lock in ReadXmlResults does not deadlock.
                this.LoadResults();

                foreach (var kvp in this.summaries)
                {
                    var resultId = kvp.Key;
                    var resultSummary = kvp.Value;

                    resultSummary.ForEachObservation(obs => onEvent(StatisticsReturnValue.ObservationFrom(resultSummary, obs.Sequence, obs.Value)));
                }
            }
        }

        public void AddBatchHandler(Action<StatisticsReturnValue> onEvent) => ForEachObservation(onEvent);

        /// <summary>
        /// Runs the provided @callback for each result summary stored.
        /// </summary>
        public void ForEachResultSummary(Action<StatisticsReturnValueSummary> callback)
        {
            lock (this.summaries)
            {
                this.LoadResults();

                foreach (var kvp in this.summaries)
                {
                    var summary = kvp.Value;
                    callback(summary);
                }
            }
        }

        private Action<IEnumerable<ExperimentScenario>> resultSetsChanged;

        /// <summary>
        /// Appends a handler called after results of experiments have been removed.
        /// </summary>
        public void AddResultSetsChangedHandler(Action<IEnumerable<ExperimentScenario>> handler)
        {
            resultSetsChanged += handler;
        }

        /// <summary>
        /// Removes a handler appended with <see cref="AddResultSetsChangedHandler" />.
        /// </summary>
        public void RemoveResultSetsChangedHandler(Action<IEnumerable<ExperimentScenario>> handler)
        {
            resultSetsChanged -= handler;
        }

        private void RaiseResultSetsChanged(IEnumerable<ExperimentScenario> experiments)
        {
            if (this.resultSetsChanged != null)
            {
                this.resultSetsChanged(experiments);
            }
        }

        /// <summary>
        /// Removes the summary results of the given experiments, or all of them when none are given.
        /// </summary>
        public void RemoveExperiments(IEnumerable<ExperimentScenario> experiments)
        {
            // A null list means all results: the unread stream is dropped as well, so nothing
            // comes back from a later lazy load.
            if (experiments == null)
            {
                this.DisposeStream();
                try
                {
                    lock (this.summaries)
                    {
                        this.summaries.Clear();
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("Exception clearing summary results in statisticalizer. Message: " + e.Message + ". Stack trace: " + e.StackTrace);

                }
                this.RaiseResultSetsChanged(experiments);
            }
            else
            {
                // The load runs first so that results still in the unread stream are also removed.
                lock (this.summaries)
                {
                    this.LoadResults();
                }
                // Scenario names are matched against the key's DataSource without regard to case.
                var setNames = new HashSet<string>(experiments.Select(rs => rs.Name), StringComparer.InvariantCultureIgnoreCase);
                try
                {
                    lock (this.summaries)
                    {
                        foreach (var key in new List<ResultKey>(summaries.Keys.Where(rU => setNames.Contains(rU.DataSource))))
                        {
                            this.summaries.Remove(key);
                        }
                    }
                } catch (Exception e)
                {
                    Trace.TraceError("Exception removing summary results while . Message: " + e.Message + ". Stack trace: " + e.StackTrace);
                }
                this.RaiseResultSetsChanged(experiments);
            }
        }

        public void a(IEnumerable<ExperimentScenario> experiments) => RemoveExperiments(experiments);

        /// <summary>
        /// The factory that creates archives for replication results.
        /// </summary>
        public IArchiveFactory ArchiveFactory { get => this.archiveFactory; }

        private EventHandler resultsChanged;
        /// <summary>
        /// Appends a handler called when the results available to be shown have changed.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            resultsChanged += handler;
        }

        /// <summary>
        /// Removes a handler appended with <see cref="AddChangedHandler" />.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            resultsChanged -= handler;
        }

        private void RaiseResultsChanged()
        {
            this.resultsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the summary results of the given scenario into @results.
        /// </summary>
        public void TakeScenarioSummaries(List<StatisticsReturnValueSummary> results, ObjectInstance experiment)
        {
            lock (this.summaries)
            {
                this.LoadResults();
                List<ResultKey> matched = new List<ResultKey>();
                foreach (var resultSummary in this.summaries)
                {
                    // Scenarios are matched by reference, not by name.
                    if ((object)resultSummary.Value.Scenario == (object)experiment)
                    {
                        results.Add(resultSummary.Value);
                        matched.Add(resultSummary.Key);
                    }
                }

                // Keys are gathered first and removed afterwards because the dictionary cannot
                // change while it is being enumerated.
                matched.ForEach(this.RemoveSummary);
            }

            this.RaiseResultsChanged();
        }

        /// <summary>
        /// Puts the given summary results back into memory.
        /// </summary>
        public void RestoreSummaries(List<StatisticsReturnValueSummary> results)
        {
            lock (this.summaries)
            {
                this.LoadResults();
                results.ForEach(this.StoreSummary);
            }

            this.RaiseResultsChanged();
        }

        /// <summary>
        /// Writes the results into the archive and a reference to them into the XML stream.
        /// </summary>
        public void WriteResults(XmlWriter xmlWriter, XmlWriteContext checkpoint, Experiment2 experiment)
        {
            lock (this.summaries)
            {
                if (checkpoint.ShouldWriteExperimentResults())
                {
                    if (this.summaries.Count > 0 || this.resultsStream != null)
                    {
                        IArchiveEntry resultsArchive;
                        if (this.resultsStream != null && this.resultsStreamIsXml)
                        {
                            // an XML results file that was never read can be copied as it is
                            if (this.summaries.Count == 0)
                            {
                                xmlWriter.WriteStartElement("Results");

                                resultsArchive = checkpoint.GetArchive().CreateEntry(string.Format(@"Results\{0}\{1} Results.xml", experiment.ModelName, experiment.Name));
                                using (var resultArchiveStream = resultsArchive.OpenWriteStream())
                                {
                                    this.resultsStream.CopyTo(resultArchiveStream);
                                    this.resultsStream.Position = 0;
                                }

                                xmlWriter.WriteStartElement("FileRef");
                                XmlHelper.WriteAttribute(xmlWriter, "Name", resultsArchive.Name);
                                xmlWriter.WriteEndElement();

                                xmlWriter.WriteEndElement();
                                return;
                            }

                            // Once in-memory summaries exist, the XML file is loaded and merged,
                            // and everything is saved in the binary format.
                            this.LoadResults();
                        }

                        xmlWriter.WriteStartElement("BinaryResults");

                        XmlHelper.Write(xmlWriter, "ResultSetId", experiment.Id());
                        XmlHelper.WriteAttribute(xmlWriter, "ResultSetTimeStampUtc", experiment.CreatedAt());
                        resultsArchive = checkpoint.GetArchive().CreateEntry(string.Format(@"Results\{0}\{1} Results.stats", experiment.ModelName, experiment.Name));
                        using (var resultArchiveStream = resultsArchive.OpenWriteStream())
                        {
                            // two cases:
                            // 1) we're saving after running, and re-saving because we served an experimenter
                            // 2) we've set up a lazy summarization serving, but restarted dorvetec, and right away
                            //      saved without serving any data
                            if (this.resultsStream != null && this.summaries.Count == 0)
                            {
                                this.resultsStream.CopyTo(resultArchiveStream);
                                this.resultsStream.Position = 0;
                            }
                            else
                            {
                                this.LoadResults();
                                WriteBinaryResults(resultArchiveStream, experiment);
                            }
                        }

                        xmlWriter.WriteStartElement("FileRef");
                        XmlHelper.WriteAttribute(xmlWriter, "Name", resultsArchive.Name);
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the reference to previously written results from an XML stream; the results
        /// themselves are read lazily when first needed.
        /// </summary>
        public bool ReadResults(XmlReader xmlReader, LoadContext archiveFactory, Experiment2 experiment)
        {
            // Accepts either an XML Results reference or a BinaryResults reference with the set id
            // and timestamp. Only the stream is opened here. Returns false when neither element is
            // present.
            if (XmlHelper.Read(xmlReader, "Results", null, createdSummary => XmlHelper.Read(createdSummary, "FileRef", (fileRefReader) =>
            {
                string statsXmlName = fileRefReader.GetAttribute("Name");
                this.resultsStream = archiveFactory.GetArchive().OpenReadStream(statsXmlName);
                this.resultsStreamIsXml = true;
            }, null)))
            {
                return true;
            }

            if (XmlHelper.Read(xmlReader, "BinaryResults", (binaryResultsReader) =>
            {
                XmlHelper.ReadGuid(binaryResultsReader, "ResultSetId", resultId => experiment.SetId(resultId));
                XmlHelper.ReadAttribute(binaryResultsReader, "ResultSetTimeStampUtc", timeStampUtc => experiment.SetCreatedAt(timeStampUtc));
            }, (createdSummary => XmlHelper.Read(createdSummary, "FileRef", (arcRefReader) =>
            {
                string statsXmlName = arcRefReader.GetAttribute("Name");
                this.resultsStream = archiveFactory.GetArchive().OpenReadStream(statsXmlName);
                this.resultsStreamIsXml = false;
            }, null))))
            {
                return true;
            }

            return false;
        }

        public bool A(XmlReader xmlReader, LoadContext archiveFactory, Experiment2 experiment) => ReadResults(xmlReader, archiveFactory, experiment);

        #region Lazy Binary serialization

        private void ReadXmlResults(Stream source, ModelContext dravoTra)
        {
            using (StreamReader r = new StreamReader(source))
            using (var xmlReader = XmlReader.Create(r, XmlSettings.ReaderSettings))
            {
                xmlReader.MoveToContent();
                var archivistFindAndOpen = new LoadContext(dravoTra, LoadContext.ExperimentFormat.REPETITION_RESULTS);

                lock (this.summaries)
                {
                    XmlHelper.Read(xmlReader, RootElementName, null, this.ReadObservation);
                }

                this.RaiseResultsChanged();
            }
        }

        /// <summary>
        /// Null values get no index. A new string takes newIndex, in first-seen order. Repeated
        /// strings keep their first index.
        /// </summary>
        static private void AddString(string value, Dictionary<string, int> dict, ref int newIndex)
        {
            if (value != null)
            {
                if (!dict.TryGetValue(value, out int index))
                {
                    dict[value] = newIndex;
                    newIndex++;
                }
            }
        }

        /// <summary>
        /// Binary layout: version, string count, string table, result count, records. Records refer
        /// to strings by index. Indexes start at 1, so slot 0 stays null and is written as an empty
        /// string. For example, 3 distinct strings get indexes 1 to 3 and a table of length 4.
        /// </summary>
        private void WriteBinaryResults(Stream destination, Experiment2 experiment)
        {
            var lines = new Dictionary<string, int>();
            var lineNumber = 1;
            var resultsCount = 0;

            // The first pass builds the string table and counts results. The second pass writes
            // the records, so the count is known before the first record.
            ForEachObservation(result =>
            {
                AddString(result.DataItem, lines, ref lineNumber);
                AddString(result.DataSource, lines, ref lineNumber);
                AddString(result.ObjectName, lines, ref lineNumber);
                AddString(result.ObjectType, lines, ref lineNumber);
                AddString(result.ScenarioName, lines, ref lineNumber);
                AddString(result.StatisticCategory, lines, ref lineNumber);
                AddString(result.StatisticType, lines, ref lineNumber);
                AddString(result.TimePeriod, lines, ref lineNumber);
                AddString(ResultKey.SeriesDisplayString(result.StatisticType, result.TimePeriod, result.DisplayName), lines, ref lineNumber);
                resultsCount++;
            });

            var indexToLine = new string[1 + lines.Count];

            foreach (var kvp in lines)
            {
                indexToLine[kvp.Value] = kvp.Key;
            }

            var writer = new BinaryWriter(destination);
            writer.Write(BINARY_RESULTS_VER);
            writer.Write(indexToLine.Length);

            foreach (var str in indexToLine)
            {
                if (str == null)
                {
                    writer.Write(string.Empty);
                }
                else
                {
                    writer.Write(str);
                }
            }

            writer.Write(resultsCount);
            ForEachObservation(result =>
            {
                result.WriteToByteStream(writer, lines);
            });
        }

        const Int32 BINARY_RESULTS_VER = 0x101;

        private void ReadBinaryResults(Stream source)
        {
            try
            {
                var reader = new BinaryReader(source);
                // The version is read to move past it to the string table.
                var version = reader.ReadInt32();

                var linesCount = reader.ReadInt32();
                var indexToLine = new string[linesCount];
                var lineToIndex = new Dictionary<string, int>(linesCount);
                for (int i = 0; i < linesCount; i++)
                {
                    indexToLine[i] = reader.ReadString();
                    // Slot 0 holds an empty string. If a string appears twice, the later index
                    // wins in lineToIndex.
                    lineToIndex[indexToLine[i]] = i;
                }

                var resultSetsCount = reader.ReadInt32();
                for (int i = 0; i < resultSetsCount; i++)
                {
                    this.Summarize(StatisticsReturnValue.CreateFromByteStream(reader, indexToLine, lineToIndex, this.unitContext));
                }
            }
            catch
            {
                // Any read failure clears all summaries, including ones held before the read, so a
                // partly read file never mixes with them.
                this.summaries.Clear();
            }
        }

        #endregion Lazy Serialization Helpers

        private void RemoveSummary(ResultKey resultId)
        {
            this.summaries.Remove(resultId);
        }

        /// <summary>
        /// Overwrites any summary that already has the same identifier.
        /// </summary>
        private void StoreSummary(StatisticsReturnValueSummary addMe)
        {
            this.summaries[addMe.Identifier] = addMe;
        }

        /// <summary>
        /// Returning false tells the XML reader that the element was not an observation.
        /// </summary>
        private bool ReadObservation(XmlReader reader)
        {
            var value = StatisticsReturnValue.CreateFromXml(reader);
            if (value != null)
            {
                this.Summarize(value);
                return true;
            }

            return false;
        }

        private class WorkItem
        {
            private ArchiveBase archive;
            private AutoResetEvent signal;

            public WorkItem(ArchiveBase archive)
            {
                this.archive = archive;
            }

            internal ArchiveBase GetArchive()
            {
                return this.archive;
            }

            public WorkItem(AutoResetEvent signal)
            {
                this.signal = signal;
            }

            internal AutoResetEvent GetSignal()
            {
                return this.signal;
            }
        }

        /// <summary>
        /// Creates archives for replication results.
        /// </summary>
        public class ArchiveFactory2 : IArchiveFactory
        {
            public IStatisticsArchive CreateArchive(string name, int count)
            {
                return new Archive(this, name, count);
            }
        }

        private class Archive : ArchiveBase
        {
            private ArchiveFactory2 factory;

            public Archive(ArchiveFactory2 factory, string name, int count) : base(name, count)
            {
                this.factory = factory;
            }
        }
    }
}

namespace App.Expressions3
{
    /// <summary>
    /// The statistics one replication reports: each reported value is kept as a result keyed by its
    /// scenario, data item, statistic type, category, time period and data source, with the object
    /// named by the reporter's data source information.
    /// </summary>
    internal class ArchiveBase : IStatisticsArchive
    {
        private readonly string scenarioName;
        private readonly int replicationNumber;
        private readonly List<StatisticsReturnValue> results = new List<StatisticsReturnValue>();

        public ArchiveBase(string scenarioName, int replicationNumber)
        {
            this.scenarioName = scenarioName;
            this.replicationNumber = replicationNumber;
        }

        /// <summary>
        /// The reporters pass the data item, the statistic type and the category, then the source of
        /// the object's names, the value, the data source, whether the value is of interest and its
        /// unit.
        /// </summary>
        public void ReportStatistic(string dataItem, string statisticType, string category, IDataSourceInfoProvider infoProvider, double value, string dataSource, StatisticFlag flag, Dorvetec.DorvetecEnums.UnitType unitType)
        {
            ReportStatistic(dataItem, statisticType, category, null, infoProvider, value, dataSource, flag, unitType);
        }

        /// <summary>
        /// As the first overload, with the time period the value covers after the category.
        /// </summary>
        public void ReportStatistic(string dataItem, string statisticType, string category, string timePeriod, IDataSourceInfoProvider infoProvider, double value, string dataSource, StatisticFlag flag, Dorvetec.DorvetecEnums.UnitType unitType)
        {
            // The data source information gives the full data source (Title), the object's name
            // (Description), its type (Units) and the name shown for it (Group), as the state
            // statistics read it.
            DataSourceInfo info = infoProvider != null ? infoProvider.GetStatisticsDataSourceInfo(dataSource) : default;
            ResultKey key = new ResultKey(scenarioName, dataItem, statisticType, category, timePeriod, info.Title ?? dataSource, info.Description, info.Units, info.Group);
            results.Add(new StatisticsReturnValue(key, replicationNumber, value, unitType, null) { IsInteresting = flag == StatisticFlag.Member1 });
        }

        public void SetScenario(GalteZa.IScenario scenario)
        {
            foreach (StatisticsReturnValue result in results)
                result.Scenario = scenario;
        }

        /// <summary>The results reported so far, in the order they were reported.</summary>
        public IEnumerable<StatisticsReturnValue> GetResults()
        {
            return results;
        }

        public IEnumerable<StatisticsReturnValue> A() => GetResults();

        /// <summary>
        /// Reads the statistics a runner posted for this replication, in the binary form the
        /// statistics collections write (the name table, then each value with its key as indices
        /// into it); a cancelled token stops the reading and keeps the values read before.
        /// </summary>
        public void A(Stream stream, CancellationToken cancellationToken)
        {
            BinaryReader reader = new BinaryReader(stream);
            int nameCount = reader.ReadInt32();
            string[] names = new string[nameCount];
            Dictionary<string, int> indices = new Dictionary<string, int>(nameCount);
            for (int i = 0; i < nameCount; i++)
            {
                names[i] = reader.ReadString();
                indices[names[i]] = i;
            }

            int count = reader.ReadInt32();
            for (int j = 0; j < count && !cancellationToken.IsCancellationRequested; j++)
            {
                results.Add(StatisticsReturnValue.CreateFromByteStream(reader, names, indices, null));
            }
        }
    }
}
