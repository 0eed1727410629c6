/*
 * Collects and manages experiment results: per-scenario response statistics, input-parameter
 * observations and bootstrap sample entries. It also flags responses whose scenario is worse than
 * another by more than a pairwise confidence half-width. Results are gathered in three shared
 * lists: ResponseStatistics, Constraints and ExperimentInputList. The GetOrAdd methods fill these
 * lists on first lookup, inserting each new item at the position SequenceHelper.A returns for the
 * filter's predicate, or appending it when that is -1. StartRun suspends list-change events on two
 * of the lists while replications add observations. FinishRun turns them back on and resets the
 * bindings. The Clear paths remove results for chosen scenarios or for all scenarios, then give
 * the result set a new identity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AddInContexts;
using AddInLoader;
using AddInRegistry;
using App.Diagnostics;
using App.Expressions3;
using App.Model;
using App.ResourceLocations;
using App.Support2;
using Csv;
using Resources;
using Dorvetec;
using Dorvetec.Experimentation;
using Dorvetec.DorvetecEnums;
using GalteZa;
using FenleVio;

namespace App.Experimentation
{
    internal sealed partial class Experiment2 : PropertyGridContext, IBindingList, ICollection, IEnumerable, IList, ITypedList, ICancelAddNew, IItemDescriptor, INotifyPropertyChanged, IValueProvider2, IExperiment, IRunSetup,
        IExperimentControls, INamedDorvetecCollection<IExperimentControl>, IDorvetecCollection<IExperimentControl>, IEnumerable<IExperimentControl>,
        IExperimentResponses, INamedDorvetecCollection<IExperimentResponse>, IDorvetecCollection<IExperimentResponse>, IEnumerable<IExperimentResponse>, INamedMutableDorvetecCollection<IExperimentResponse>, IMutableDorvetecCollection<IExperimentResponse>,
        IExperimentConstraints, INamedDorvetecCollection<IExperimentConstraint>, IDorvetecCollection<IExperimentConstraint>, IEnumerable<IExperimentConstraint>,
        IScenarios, INamedDorvetecCollection<IScenario>, IDorvetecCollection<IScenario>, IEnumerable<IScenario>, INamedMutableDorvetecCollection<IScenario>, IMutableDorvetecCollection<IScenario>,
        IExperimentParameters, INamedDorvetecCollection<IExperimentParameter>, IDorvetecCollection<IExperimentParameter>, IEnumerable<IExperimentParameter>,
        IUnitContext, IDisposable, ICollectionProvider, IEditableObject
    {
        #region Methods

        /// <summary>
        /// Only Maximize and Minimize responses are checked. For each one, it gathers the statistic
        /// of every scenario whose average is not NaN and passes them to FlagBadResponses. This
        /// happens only when at least two scenarios qualify and each has at least two observations.
        /// Otherwise the response's flags are left as they are.
        /// </summary>
        public void UpdateBadResponses()
        {
            foreach (ExperimentResponse response in Responses())
            {
                if (response.Objective == ResponseObjective.Maximize ||
                    response.Objective == ResponseObjective.Minimize)
                {
                    // The capacity is the scenario count, but scenarios with a NaN average are
                    // skipped, so the list can end up shorter.
                    List<StatisticCollector> list = new List<StatisticCollector>(BX().Count);
                    foreach (ExperimentScenario scenario in BX())
                    {
                        // This lookup also creates and inserts a collector for any
                        // scenario/response pair that does not have one yet.
                        StatisticCollector statistic = this.GetOrAddStatistic(
                            scenario,
                            response.Name);
                        if (!double.IsNaN(statistic.Average))
                        {
                            list.Add(statistic);
                        }
                    }
                    if (list.Count > 1)
                    {
                        bool enoughObservations = true;
                        foreach (StatisticCollector item in list)
                        {
                            // The critical value in FlagBadResponses uses Count - 1 degrees of
                            // freedom, so a single observation would give zero. One such statistic
                            // blocks flagging for the whole response.
                            if (item.DoubleObservations.Count < 2)
                            {
                                enoughObservations = false;
                            }
                        }
                        if (enoughObservations)
                        {
                            this.FlagBadResponses(
                                response,
                                list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The method builds a matrix of half-widths for every ordered pair of statistics. A
        /// statistic is marked bad when at least one other statistic beats it by more than their
        /// half-width. The diagonal of the matrix stays 0 and is never read.
        /// </summary>
        private void FlagBadResponses(ExperimentResponse response, List<StatisticCollector> statistics)
        {
            int count = statistics.Count;
            double p;
            // Any confidence level not listed here falls back to 0.95.
            switch (ConfidenceLevel)
            {
                case StatisticConfidenceIntervalType.Point90:
                    p = 0.90;
                    break;
                case StatisticConfidenceIntervalType.Point98:
                    p = 0.98;
                    break;
                case StatisticConfidenceIntervalType.Point99:
                    p = 0.99;
                    break;
                default:
                    p = 0.95;
                    break;
            }
            double[,] halfWidths = new double[count, count];
            for (int index1 = 0; index1 < count; ++index1)
            {
                for (int index2 = 0; index2 < count; ++index2)
                {
                    if (index1 != index2)
                    {
                        StatisticCollector first = statistics[index1];
                        StatisticCollector second = statistics[index2];
                        // The confidence level is split across the k - 1 comparisons. For p = 0.95
                        // and k = 3, 0.95^(1/2) ≈ 0.97468, so alpha ≈ 0.02532. With k = 2, alpha
                        // is simply 0.05. The value depends only on p and the count, so it is the
                        // same for every pair.
                        double alpha = 1.0 - Math.Pow(p
                                                   , 1.0
                                                   / (double)(statistics.Count
                                                            - 1.0));
                        // The degrees of freedom are the first statistic's observation count minus
                        // one. UpdateBadResponses guarantees this is at least 1.
                        double firstCritical =
                            ConfidenceCalculator.GetStudentTCriticalValue(
                                alpha,
                                first.DoubleObservations.Count
                              - 1);
                        // This term is t² · s² / n for the first statistic, which is its squared
                        // critical value times its variance over its sample size.
                        double firstTerm = firstCritical * firstCritical * first.Variance
                                    / (double)first.DoubleObservations.Count;
                        double secondCritical =
                            ConfidenceCalculator.GetStudentTCriticalValue(
                                alpha,
                                second.DoubleObservations.Count
                              - 1);
                        double secondTerm = secondCritical * secondCritical * second.Variance
                                    / (double)second.DoubleObservations.Count;

                        // The two terms are summed under the root, so swapping the pair gives the
                        // same value and the matrix is symmetric. For example, terms 1.5 and 2.5
                        // give a half-width of 2.
                        halfWidths[index1, index2] = Math.Sqrt(firstTerm + secondTerm);
                    }
                }
            }
            for (int index = 0; index < count; ++index)
            {
                StatisticCollector current = statistics[index];
                // Each statistic starts as good, and any single losing comparison turns it bad.
                // Later comparisons never turn it back to good.
                bool isGood = true;
                for (int index3 = 0; index3 < count; ++index3)
                {
                    if (index != index3)
                    {
                        StatisticCollector other = statistics[index3];
                        if (response.Objective == ResponseObjective.Minimize)
                        {
                            // For Minimize, a lower average is better. With current 10, other 7
                            // and half-width 2: -10 + 7 + 2 = -1 < 0, so the current scenario is
                            // beaten and marked bad.
                            if (-current.Average + other.Average
                                + halfWidths[index, index3] < 0.0)
                            {
                                isGood = false;
                            }
                        }
                        else if (response.Objective == ResponseObjective.Maximize
                              && current.Average - other.Average
                               + halfWidths[index, index3] < 0.0)
                        {
                            isGood = false;
                        }
                    }
                }
                // The flag is written on every statistic passed in, so old flags are overwritten.
                // Statistics left out by UpdateBadResponses, such as those with a NaN average, are
                // not touched.
                statistics[index].IsBadResponse = !isGood;
            }
        }

        private void HandleRunStarted(object sender, RunStartedEventArgs e)
        {
            StartRun();
        }

        /// <summary>
        /// Handles the end of a run by waiting for statistics on an async run, marking unfinished
        /// scenarios when the run was cancelled, and then finishing the run with the resulting
        /// error.
        /// </summary>
        private void HandleRunCompleted(object sender, RunCompletedEventArgs e)
        {
            Exception ex = e.Error;
            if (IsAsyncRunning())
            {
                // A false result from Statistics().A(10000) is treated as the statistics not
                // having arrived in time.
                bool received = Statistics().A(10000);
                FinishRun();
                // The time-out error is created only when the run did not already report an error,
                // so the run's own error is kept.
                if (!received && ex == null)
                {
                    ex = new InvalidOperationException(
                        "Time expired waiting for statistics to be returned from background thread.");
                }
            }
            // On cancellation, scenarios that did not complete are marked Canceled, and completed
            // ones keep their status.
            if (e.Cancelled)
            {
                foreach (ExperimentScenario scenario in BX())
                {
                    if (scenario.RunStatus != 
                        ExperimentationStatus.Completed)
                        scenario.RunStatus = 
                            ExperimentationStatus.Canceled;
                }
            }
            // This call runs on every path. It re-enables list events, resets bindings and raises
            // RunCompleted with the possibly replaced error.
            FinishRun(
                ex,
                e.Cancelled,
                e.Message);
        }

        /// <summary>
        /// Unlike HandleRunCompleted, this handler neither waits for statistics nor raises
        /// RunCompleted. It only closes an async run and raises Finished.
        /// </summary>
        private void HandleRunCompletedSignal(object sender, RunCompletedEventArgs e)
        {
            if (IsAsyncRunning()) FinishRun();
            RaiseFinished();
        }

        /// <summary>
        /// Subscribes to Finished, which HandleRunCompletedSignal raises. The overload taking
        /// ProgressStatus subscribes to StatusChanged instead.
        /// </summary>
        public void AddStateHandler(EventHandler<EventArgs> handler)
        {
            Finished += handler;
        }

        public void RemoveStateHandler(EventHandler<EventArgs> handler)
        {
            Finished -= handler;
        }

        private void RaiseFinished()
        {
            if (this.Finished != null)
            {
                this.Finished(
                    this,
                    EventArgs.Empty);
            }
        }

        /// <summary>
        /// Delegates to the scenario's analysis when a response name is given. A null name yields a
        /// NaN result carrying a message built from the scenario's InstanceName. The lookup creates
        /// the scenario's analysis if it does not exist yet.
        /// </summary>
        public InputUncertaintyResult GetResponseResult(ExperimentScenario scenario, string responseName)
        {
            string message = null;
            InputUncertaintyAnalysis analysis = GetOrAddExperimentInput(scenario);
            if (analysis != null
             && responseName != null)
            {
                return analysis.Analyze(responseName);
            }
            message = string.Format(ResourceStrings.LF(), scenario.InstanceName);
            return new InputUncertaintyResult(double.NaN, null, message, null);
        }

        /// <summary>
        /// Each bootstrap entry is expanded into its parameter samples and the results are
        /// flattened into one sequence. The sequence is lazy, so it reflects the entries as they
        /// are when it is enumerated.
        /// </summary>
        public IEnumerable<ExperimentInputUncertaintyInputParameterSample> GetInputSamples(
            ExperimentScenario scenario)
        {
            InputUncertaintyAnalysis analysis = this.GetOrAddExperimentInput(scenario);
            if (analysis != null)
            {
                return analysis.GetEntries().SelectMany<BootstrapEntry,
                    ExperimentInputUncertaintyInputParameterSample>(DelegateCache.Instance.ExpandUncertaintySamples);
            }
            return null;
        }

        public IEnumerable<ExperimentInputUncertaintyResponseValue> GetResponseValues(ExperimentScenario scenario
                                                                    , string
                                                                          responseName)
        {
            // The response name is kept on a context object because the SelectMany selector
            // receives only the entry. The context's SelectResponseValues method reads the name
            // from there.
            ResponseSampleContext context = new ResponseSampleContext();
            context.ResponseName = responseName;
            InputUncertaintyAnalysis analysis = this.GetOrAddExperimentInput(scenario);
            if (analysis != null)
            {
                return analysis.GetEntries().SelectMany<BootstrapEntry,
                    ExperimentInputUncertaintyResponseValue>(context.SelectResponseValues);
            }
            return null;
        }

        /// <summary>
        /// Adds one observation per reported response, tagged with the replication number, to the
        /// matching scenario/response collector. This is done under ResultsLock because
        /// GetOrAddStatistic may insert into ResponseStatistics. QueueRefresh runs after the lock
        /// is released.
        /// </summary>
        private void ApplyReplicationResponses(ReplicationResult result, ExperimentScenario scenario)
        {
            lock (ResultsLock)
            {
                foreach (RunReplicationResponseResult replicationResponseResult in
                         result.I())
                {
                    this.GetOrAddStatistic(
                            scenario,
                            replicationResponseResult.Name)
                        .AddObservation(
                            replicationResponseResult.Value,
                            result.GetReplicationNumber());
                }
            }
            QueueRefresh(scenario);
        }

        /// <summary>
        /// The same pattern as for responses, but input-parameter values go into the Constraints
        /// list under InputParameterLock.
        /// </summary>
        private void ApplyInputParameterResults(ReplicationResult result, ExperimentScenario scenario)
        {
            lock (InputParameterLock)
            {
                foreach (RunReplicationInputParameterResult
                         replicationInputParameterResult in result.i())
                {
                    this.GetOrAddUncertainty(
                            scenario,
                            replicationInputParameterResult.Name)
                        .AddObservation(
                            replicationInputParameterResult.Value,
                            result.GetReplicationNumber());
                }
            }
        }

        private void ApplySampleResponses(ReplicationResult result, ExperimentScenario scenario)
        {
            lock (SampleLock)
            {
                InputUncertaintyAnalysis analysis = GetOrAddExperimentInput(scenario);
                // The samples index is 1-based, and 0 means the replication is not a bootstrap
                // sample. For example, index 3 writes into entries[2]. An index larger than the
                // entry count is ignored.
                if (result.GetInputParameterSamplesIndex() > 0
                 && result.GetInputParameterSamplesIndex() <= analysis.GetEntries().Count)
                {
                    BootstrapEntry entry = analysis.GetEntries()[result.GetInputParameterSamplesIndex()
                                         - 1];
                    foreach (RunReplicationResponseResult
                             replicationResponseResult in result.I())
                    {
                        entry.AddValue(
                            replicationResponseResult.Name,
                            replicationResponseResult.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the collector by scenario reference and by a name match through NameComparer.a. If
        /// none matches, it creates and inserts a new one. A null response name never matches, so
        /// each such call adds another collector.
        /// </summary>
        public StatisticCollector GetOrAddStatistic(ExperimentScenario scenario, string responseName)
        {
            MinimumOrderFilter filter = new MinimumOrderFilter();
            foreach (StatisticCollector statistic in ResponseStatistics)
            {
                if (scenario == statistic.Scenario
                 && responseName != null
                 && statistic.ResponseDefinition != null
                 && NameComparer.a(
                        responseName,
                        statistic.ResponseDefinition.Name))
                {
                    return statistic;
                }
            }
            // If no defined response has this name, match stays null and the new collector is
            // created without a response definition.
            ExperimentResponse match = null;
            foreach (ExperimentResponse response in responses)
            {
                if (responseName != null
                 && NameComparer.a(
                        response.Name,
                        responseName))
                {
                    match = response;
                    break;
                }
            }
            // The scenario's index in BX() is passed to the new collector alongside the scenario
            // and the response.
            filter.Reference = new StatisticCollector(
                scenario,
                match,
                BX().IndexOf(scenario));
            int position = SequenceHelper.A(
                ResponseStatistics,
                filter.IsAtLeastReference);
            // A result of -1 from SequenceHelper.A means no position was found, so the new item
            // goes at the end.
            if (position != -1)
            {
                ResponseStatistics.Insert(
                    position,
                    filter.Reference);
            }
            else
            {
                ResponseStatistics.Add(filter.Reference);
            }
            return filter.Reference;
        }

        /// <summary>
        /// Works like GetOrAddStatistic over the Constraints list, matching on scenario reference
        /// and input-parameter name. A null name never matches, so a new entry is always added in
        /// that case.
        /// </summary>
        internal ScenarioObservations GetOrAddUncertainty(ExperimentScenario scenario, string parameterName)
        {
            MinimumSummaryFilter filter = new MinimumSummaryFilter();
            foreach (ScenarioObservations item in Constraints)
            {
                if (scenario == item.Scenario
                 && parameterName != null
                 && item.GetInputParameter() != null
                 && NameComparer.a(
                        parameterName,
                        item.GetInputParameter()))
                {
                    return item;
                }
            }
            filter.Reference = new ScenarioObservations(
                scenario,
                parameterName,
                BX().IndexOf(scenario));
            int position = SequenceHelper.A(
                Constraints,
                filter.IsAtLeastReference);
            if (position != -1)
            {
                Constraints.Insert(
                    position,
                    filter.Reference);
            }
            else
            {
                Constraints.Add(filter.Reference);
            }
            return filter.Reference;
        }

        /// <summary>
        /// Keeps at most one analysis per scenario reference and creates it on first request. The
        /// code shown never returns null.
        /// </summary>
        internal InputUncertaintyAnalysis GetOrAddExperimentInput(ExperimentScenario scenario)
        {
            ExperimentInputFilter filter = new ExperimentInputFilter();
            foreach (InputUncertaintyAnalysis item in ExperimentInputList)
            {
                if (scenario == item.Scenario)
                {
                    return item;
                }
            }

            filter.Reference = new InputUncertaintyAnalysis(
                scenario,
                BX().IndexOf(scenario));
            int position = SequenceHelper.A(
                ExperimentInputList,
                filter.IsAtLeastReference);
            if (position != -1)
            {
                ExperimentInputList.Insert(
                    position,
                    filter.Reference);
            }
            else
            {
                ExperimentInputList.Add(filter.Reference);
            }
            return filter.Reference;
        }

        /// <summary>
        /// Returns the live list, so callers see later inserts and removals.
        /// </summary>
        public BindingList<StatisticCollector> GetResponseStatistics()
        {
            return ResponseStatistics;
        }

        /// <summary>
        /// The details list is built once, on first request. The ListChanged subscription is added
        /// after the first rebuild, so that initial fill does not trigger the handler.
        /// </summary>
        public BindingList<ExperimentResponseResultDetail> GetResponseResultDetails()
        {
            if (ResponseResultDetails == null)
            {
                ResponseResultDetails = new BindingList<ExperimentResponseResultDetail>();
                RebuildResultDetails();
                ResponseStatistics.ListChanged +=
                    this.OnItemsChanged;
            }
            return ResponseResultDetails;
        }

        /// <summary>
        /// Change events are switched off during Clear and Add so bound views get one ResetBindings
        /// instead of one notification per row. Each observation record of each statistic becomes
        /// one detail row.
        /// </summary>
        private void RebuildResultDetails()
        {
            ResponseResultDetails.RaiseListChangedEvents = false;
            ResponseResultDetails.Clear();
            foreach (StatisticCollector statistic in ResponseStatistics)
            {
                foreach (ObservationRecord record in statistic.ObservationRecords)
                {
                    ResponseResultDetails.Add(new ExperimentResponseResultDetail(
                                statistic.Scenario,
                                record.GetReplication(),
                                statistic.ResponseDefinition,
                                record.GetValue()));
                }
            }
            ResponseResultDetails.RaiseListChangedEvents = true;
            ResponseResultDetails.ResetBindings();
        }

        public BindingList<ScenarioObservations> GetUncertainties()
        {
            return Constraints;
        }

        public string GetCurrentScenarioIssue()
        {
            // An issue string is returned only when a current scenario index is set (not -1) and
            // it differs from the value GetPendingCountB returns. Null means there is no issue.
            if (CurrentScenarioIndex != -1
             && CurrentScenarioIndex != ModelDocument().GetFacilityModel().GetPendingCountB())
            {
                return ResourceStrings.ov();
            }
            return null;
        }

        /// <summary>
        /// Works like GetCurrentScenarioIssue but compares the scenario's selected bootstrap. It
        /// also creates the scenario's analysis if it is missing.
        /// </summary>
        public string GetScenarioIssue(ExperimentScenario scenario)
        {
            InputUncertaintyAnalysis analysis = this.GetOrAddExperimentInput(scenario);
            if (analysis != null
             && analysis.GetSelectedBootstrap() != -1
             && analysis.GetSelectedBootstrap() != ModelDocument().GetFacilityModel().GetPendingCountB())
            {
                return ResourceStrings.of();
            }
            return null;
        }

        /// <summary>
        /// A null argument means all scenarios. Any async run is cancelled first so no results
        /// arrive while clearing. Scenario state, statistics and samples are then cleared in that
        /// order, before DataChanged is raised.
        /// </summary>
        public void ClearExperiments(IEnumerable<ExperimentScenario> scenarios)
        {
            RunAsyncCancel();
            if (scenarios == null)
            {
                // Resets every scenario through the cached delegate, the same way the loop below
                // resets only the chosen ones.
                BX().ForEach(DelegateCache.Instance.ResetInstance);
            }
            else
            {
                foreach (ExperimentScenario scenario in scenarios)
                {
                    scenario.ResetResults();
                }
            }
            RemoveExperiments(scenarios);
            RemoveSamples(scenarios);
            RaiseDataChanged();
        }

        public void
        Reset()
        {
            ClearExperiments(default(IEnumerable<ExperimentScenario>));
        }

        /// <summary>
        /// A null argument disposes all statistics and clears all three lists. Otherwise only items
        /// whose scenario is in the given set are removed. Either way the result set gets a new
        /// identity at the end.
        /// </summary>
        private void RemoveExperiments(IEnumerable<ExperimentScenario> scenarios)
        {
            Statistics().a(scenarios);
            if (scenarios == null)
            {
                foreach (StatisticCollector statistic in ResponseStatistics)
                {
                    statistic.Dispose();
                }
                ResponseStatistics.Clear();
                Constraints.Clear();
                ExperimentInputList.Clear();
            }
            else
            {
                HashSet<ExperimentScenario> hashSet = new HashSet<ExperimentScenario>(scenarios);
                try
                {
                    GetResponseStatistics().RaiseListChangedEvents = false;
                    // The loop runs backwards so RemoveAt does not shift items that have not been
                    // visited yet.
                    for (int i = GetResponseStatistics().Count - 1; i >= 0; i--)
                    {
                        StatisticCollector statistic = GetResponseStatistics()[i];
                        if (hashSet.Contains(statistic.Scenario))
                        {
                            GetResponseStatistics().RemoveAt(i);
                            statistic.Dispose();
                        }
                    }
                }
                finally
                {
                    GetResponseStatistics().RaiseListChangedEvents = true;
                    GetResponseStatistics().ResetBindings();
                }
                try
                {
                    Constraints.RaiseListChangedEvents = false;
                    for (int j = Constraints.Count - 1; j >= 0; j--)
                    {
                        ScenarioObservations observations = Constraints[j];
                        if (hashSet.Contains(observations.Scenario))
                        {
                            Constraints.RemoveAt(j);
                        }
                    }
                }
                finally
                {
                    Constraints.RaiseListChangedEvents = true;
                    Constraints.ResetBindings();
                }
                // ExperimentInputList is pruned without suppressing events, unlike the two binding
                // lists above.
                for (int k = ExperimentInputList.Count - 1; k >= 0; k--)
                {
                    InputUncertaintyAnalysis analysis = ExperimentInputList[k];
                    if (hashSet.Contains(analysis.Scenario))
                    {
                        ExperimentInputList.RemoveAt(k);
                    }
                }
            }
            ResetRunIdentity();
        }

        /// <summary>
        /// A null argument clears the whole sample cache and disposes every per-response statistic
        /// before returning. Otherwise only the given scenarios' cache entries and statistics are
        /// removed.
        /// </summary>
        private void RemoveSamples(IEnumerable<ExperimentScenario> series)
        {
            if (series == null)
            {
                SampleCache.Clear();
                foreach (KeyValuePair<ExperimentResponse, List<StatisticCollector>> keyValuePair in StatisticsByResponse)
                {
                    foreach (StatisticCollector statistic in keyValuePair.Value)
                    {
                        statistic.Dispose();
                    }
                }
                StatisticsByResponse.Clear();
                return;
            }
            foreach (var scenario in series)
            {
                if (SampleCache.ContainsKey(scenario))
                    SampleCache.Remove(scenario);
            }
            HashSet<ExperimentScenario> hashSet = new HashSet<ExperimentScenario>(series);
            // Only the statistic lists are changed, not the dictionary itself, so changing them
            // while enumerating the dictionary is allowed.
            foreach (KeyValuePair<ExperimentResponse, List<StatisticCollector>> keyValuePair2 in StatisticsByResponse)
            {
                for (int i = keyValuePair2.Value.Count - 1; i >= 0; i--)
                {
                    StatisticCollector statistic = keyValuePair2.Value[i];
                    if (hashSet.Contains(statistic.Scenario))
                    {
                        keyValuePair2.Value.RemoveAt(i);
                        statistic.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the cleared results a new id and a UTC creation time, so they count as a new
        /// result set.
        /// </summary>
        private void ResetRunIdentity()
        {
            SetId(Guid.NewGuid());
            SetCreatedAt(DateTime.UtcNow);
        }

        #endregion

        #region IExperiment Members

        public bool IsBusy => IsRunning();

        /// <summary>
        /// Sends a reset notification and then mutes change events on ResponseStatistics and
        /// Constraints. Replications can then add observations without per-item notifications until
        /// FinishRun turns them back on.
        /// </summary>
        internal void StartRun()
        {
            this.A(
                new ListChangedEventArgs(
                    ListChangedType.Reset,
                    -1));
            ResponseStatistics.RaiseListChangedEvents = false;
            Constraints.RaiseListChangedEvents = false;
            // The start time is local time, and FinishRun subtracts it from DateTime.Now to get
            // the run duration.
            RunStartTime = DateTime.Now;
            // The start message is posted only when at least one table passes IsReadyToRun.
            if (Model2.GetFacilityModel().GetTables().Where<global::App.Tables.Table2>(DelegateCache.Instance.IsReadyToRun).Any())
                OnRunUpdate(
                    this,
                    new StatusMessageEventArgs(
                        string.Format(ResourceStrings.zO(),Name)
                    ,   ScriptLanguage.Default
                    )
                );
            if (this.RunStarted != null)
            {
                this.RunStarted(
                    this,
                    new RunStartedEventArgs());
            }
        }

        /// <summary>
        /// Must follow StartRun. It restores list events and resets bindings, reports the elapsed
        /// time through RunCompleted, and posts a message if any table is complete. Last, it sends
        /// a final reset notification.
        /// </summary>
        internal void FinishRun(Exception exception, bool wasCancelled, string message)
        {
            ResponseStatistics.RaiseListChangedEvents = true;
            ResponseStatistics.ResetBindings();
            Constraints.RaiseListChangedEvents = true;
            Constraints.ResetBindings();
            // Example: a run started at 10:00:00 and finished at 10:02:30 reports a duration of 2
            // minutes 30 seconds.
            TimeSpan timeSpan =
                DateTime.Now - RunStartTime;
            this.RunCompleted?.Invoke(
                    this,
                    new RunCompletedEventArgs(
                        exception
                    ,   wasCancelled
                    ,   timeSpan
                    ,   message
                    )
                );
            if (Model2.GetFacilityModel().GetTables().Where<global::App.Tables.Table2>(DelegateCache.Instance.IsComplete).Any())
                MessagePosted?.Invoke(
                    this,
                    new StatusMessageEventArgs(
                        ResourceStrings.zQ(),
                        ScriptLanguage.CSharp));
            A(
                new ListChangedEventArgs(
                    ListChangedType.Reset,
                    -1));
        }

        /// <summary>
        /// Raises RunProgressChanged with the given value when there are subscribers, and does
        /// nothing otherwise.
        /// </summary>
        internal void ReportProgress(int progress)
        {
            if (this.RunProgressChanged != null)
            {
                this.RunProgressChanged(
                    this,
                    new RunProgressChangedEventArgs(progress));
            }
        }

        /// <summary>
        /// Notifies subscribers that a scenario has begun, carrying that scenario.
        /// </summary>
        internal void RaiseScenarioStarted(ExperimentScenario scenario)
        {
            if (this.ScenarioStarted != null)
            {
                this.ScenarioStarted(
                    this,
                    new ScenarioStartedEventArgs(scenario));
            }
        }

        internal void RaiseReplicationStarted(
            ExperimentScenario scenario
        ,   int replication)
        {
            if (this.ReplicationStarted != null)
            {
                this.ReplicationStarted(
                    this,
                    new ReplicationStartedEventArgs(scenario, replication));
            }
        }

        /// <summary>
        /// Forwards the replication's start and end times, status and message unchanged to
        /// ReplicationEnded subscribers.
        /// </summary>
        internal void RaiseReplicationEnded(
            ExperimentScenario scenario
        ,   int replication
        ,   double startTime
        ,   double endTime
        ,   ExperimentationStatus status
        ,   string message)
        {
            if (this.ReplicationEnded != null)
            {
                this.ReplicationEnded(
                    this,
                    new ReplicationEndedEventArgs(
                        scenario
                    ,   replication
                    ,   startTime
                    ,   endTime
                    ,   status
                    ,   message));
            }
        }

        /// <summary>
        /// Takes a different handler type than the overload above, so both can share the name. This
        /// one subscribes to StatusChanged rather than Finished.
        /// </summary>
        public void AddStateHandler(EventHandler<ProgressStatus> handler)
        {
            StatusChanged += handler;
        }
        #endregion
    }
}
