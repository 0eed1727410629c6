/*
 * Keeps the live member list of an agent population, creates and destroys members, and feeds each
 * change into a StatisticsCollector that it owns. The constructor evaluates the definition's
 * properties to build the initial members and to read the maximum count and network settings.
 * CreateRunSpace and DestroyRunSpace then keep runSpaceList, each member's rank and the context's
 * agent count in step. Destroyed members go onto a pool chained through ParentAgent and are reused
 * by later creations. Three running totals are kept here and mirrored into the collector's level
 * statistics; most public getters forward to the collector, several under more than one name.
 */
using System.Collections.Generic;
using AddInContexts;
using AgentModel;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Tables;
using App.Tokens;
using Csv;
using Engine;
using Resources;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace AgentStatistics {
    internal class RunSpaceManager {
        private AgentInstance definition;
        private FacilityModel facility;
        private Agent2 owner;
        /// <summary>
        /// Built in the constructor by passing runSpaceList to ItemSetFactory.A; Members, Instances
        /// and Cjv return this same object.
        /// </summary>
        public readonly ReadOnlyList<Agent2> RunSpaces;
        public ReadOnlyList<Agent2> Members => RunSpaces;
        public ReadOnlyList<Agent2> Instances => RunSpaces;
        public ReadOnlyList<Agent2> Cjv => RunSpaces;
        /// <summary>
        /// Starting member count as evaluated in the constructor; ClearRunSpaces sets it to 0, so a
        /// later collector reset seeds no initial arrivals.
        /// </summary>
        private double initialCount;
        private double maximumCount;
        /// <summary>
        /// Set once the over-maximum warning has been raised, so the warning appears once per
        /// stretch above maximumCount.
        /// </summary>
        private bool maximumWarningIssued;
        private bool showsFacilityView;
        private bool networkEnabled;
        private bool regulatorElementSeen;
        /// <summary>
        /// Head of a stack of destroyed members chained through each member's ParentAgent; null
        /// when the pool is empty.
        /// </summary>
        private Agent2 pooledRunSpaces;
        /// <summary>
        /// Running totals changed by the Add methods below; each change is also pushed into the
        /// collector's level, secondary or tertiary statistics.
        /// </summary>
        private double accumulatedValue;
        private double secondaryTotal;
        private double tertiaryTotal;
        private StatisticsCollector collector;

        public RunSpaceManager(Agent2 agent) {
            // The list must exist before RunSpaces is built from it and before the loop below adds
            // the initial members.
            runSpaceList = new List<Agent2>(4);
            // Default turnaround, kept unless a volumetric definition supplies a non-default
            // method below.
            turnaroundMethod = NetworkTurnaroundMethod.SameNode;
            owner = agent;
            definition = owner.Definition as AgentInstance;
            facility = owner.ParentObjectRunSpace2.Definition.dVy as FacilityModel;
            collector = new StatisticsCollector(this);
            RunSpaces = ItemSetFactory.A<Agent2>(runSpaceList);
            // The proxy context exists only for the property evaluations in this block and is
            // disposed at its end.
            using (ElementRunSpaceProxy context = ((ElementRunSpace)agent).GetRunSpaceContext().GetRunSpacePool().A((ObjectRunSpace)agent, agent.ParentObjectRunSpace2, agent.ParentObjectRunSpace2, facility.GetTables().BuildRunSpaceWithModel(agent.Name, ((ElementRunSpace)agent).GetRunSpaceContext(), agent.ParentObjectRunSpace2))) {
                // The evaluated value sets how many members are built now; the loop runs while
                // index < initialCount, so 2.5 would give three members (0, 1, 2).
                initialCount = (double)definition.InitialCostProperty().A(context, context.ParentRunSpace, owner, null);
                for (int index = 0; index < initialCount; ++index) {
                    // Initial members bypass CreateRunSpace: they get no collector entry and no
                    // Initialize, location or on-created call, and the maximum is checked once
                    // after the loop.
                    Agent2 runSpace = definition.CreateDynamicRunSpace(owner.ParentObjectRunSpace2, ((ElementRunSpace)owner).GetRunSpaceContext(), this);
                    // The rank equals the list index the member is about to take.
                    runSpace.SetRank(runSpaceList.Count);
                    runSpaceList.Add(runSpace);
                    runSpace.NotifyCreated(ObjectCreationReason.RunInitialization, owner.ParentObjectRunSpace2, (RefSetCache)null);
                    if (((ElementRunSpace)owner).GetRunSpaceContext() != null) {
                        ((ElementRunSpace)owner).GetRunSpaceContext().IncrementAgentCount();
                    }
                }
                // Read after the loop, so CheckMaximumCount sees the whole initial population and
                // may warn at once.
                maximumCount = (double)definition.InitialCostRateProperty().A(context, context.ParentRunSpace, owner, null);
                CheckMaximumCount();
                showsFacilityView = definition.LimitProperty().A(context, context.ParentRunSpace) && !(definition.dVy as FacilityModel).SupportsFacilityView;
                if (definition is VolumetricEntityElement volumetric) {
                    networkEnabled = volumetric.GetAttributeRef().A(context, context.ParentRunSpace);
                    NetworkTurnaroundMethod method = (NetworkTurnaroundMethod)volumetric.InitialCostRateProperty().A(context, context.ParentRunSpace);
                    // A value equal to the enum's default leaves SameNode in place.
                    if (method != default(NetworkTurnaroundMethod)) {
                        turnaroundMethod = method;
                    }
                }
                owner.UpdateLogResourceUsage();
            }
        }

        /// <summary>
        /// Live members; CreateRunSpace and DestroyRunSpace keep each member's SetRank value equal
        /// to its index here.
        /// </summary>
        private readonly List<Agent2> runSpaceList;
        private NetworkTurnaroundMethod turnaroundMethod;

        public Agent2 GetOwner() {
            return owner;
        }

        /// <summary>
        /// With ResultKind.Member1 every member is destroyed and pooled; any other kind clears each
        /// member with that kind and then drops it from the list without pooling it. Either way the
        /// totals, initial count and warning flag return to zero and the collector's start time
        /// becomes NaN.
        /// </summary>
        public void ClearRunSpaces(ResultKind kind) {
            if (kind == ResultKind.Member1) {
                // Iterates a copy because DestroyRunSpace removes from runSpaceList while the loop
                // runs.
                SequenceHelper.SequenceWrapper<Agent2>.SequenceEnumerator enumerator = SequenceHelper.A<Agent2>(new List<Agent2>(runSpaceList)).A();
                try {
                    while (enumerator.MoveNext()) {
                        Agent2 runSpace = enumerator.Current;
                        // recordStatistics is true, so each cleared member's dwell time and cost
                        // are still sampled.
                        DestroyRunSpace(runSpace, null, true);
                    }
                }
                finally {
                    enumerator.Dispose();
                }
            }
            else {
                foreach (Agent2 runSpace in runSpaceList) {
                    runSpace.Clear(kind);
                }
            }
            initialCount = 0.0;
            runSpaceList.Clear();
            accumulatedValue = 0.0;
            secondaryTotal = 0.0;
            tertiaryTotal = 0.0;
            maximumWarningIssued = false;
            // A NaN start time makes the next ResetCollector behave as a first reset.
            collector.ResetStartTime();
        }

        public double GetRunSpaceCount() {
            return runSpaceList.Count;
        }

        /// <summary>
        /// True when the population has no members: the watch tree then shows the population
        /// parent's own values, and a seize refuses the population as a resource.
        /// </summary>
        public bool IsEmpty() {
            return runSpaceList.Count == 0;
        }

        public double GetInitialRunSpaceCount() {
            return initialCount;
        }

        /// <summary>
        /// Warns once when the count goes above maximumCount, and rearms only when a later check
        /// finds it at or under the limit; checks happen only in the constructor and
        /// CreateRunSpace. With a maximum of 10: the 11th member warns, the 12th is silent, after
        /// dropping to 9 the next creation (10) rearms, and the following one (11) warns again.
        /// </summary>
        private void CheckMaximumCount() {
            if (runSpaceList.Count > maximumCount) {
                if (!maximumWarningIssued) {
                    owner.runtimeWarningHandler(GetOwner(), new RuntimeWarning("Agent_MaximumNumberInSystemExceeded"), null, string.Format(ResourceStrings.aYK(), owner.HierarchicalName), string.Format(ResourceStrings.aYj(), maximumCount, owner.HierarchicalName), null);
                    maximumWarningIssued = true;
                }
            }
            else {
                maximumWarningIssued = false;
            }
        }

        /// <summary>
        /// Takes a pooled member or builds one, appends it, then notifies, records and places it.
        /// Members created for a RegulatorElement skip tracing and ExecuteOnCreated and only set
        /// regulatorElementSeen.
        /// </summary>
        public Agent2 CreateRunSpace(TokenRunSpace token, ObjectRunSpace location, Location2 position, RefSetCache cache, ObjectCreationReason reason) {
            Agent2 runSpace = AcquireRunSpace(this);
            runSpace.SetRank(runSpaceList.Count);
            // Added before CheckMaximumCount and RecordEntry, which both read the count including
            // the new member.
            runSpaceList.Add(runSpace);
            CheckMaximumCount();
            runSpace.NotifyCreated(reason, location, cache);
            collector.RecordEntry(runSpace);
            if (((ElementRunSpace)owner).GetRunSpaceContext() != null) {
                ((ElementRunSpace)owner).GetRunSpaceContext().IncrementAgentCount();
            }
            runSpace.Initialize(true, true);
            runSpace.SetNewLocation(location, EntityLocationType.FreeSpace, position);
            if (reason != ObjectCreationReason.RegulatorElement) {
                if (owner.TraceFlag) {
                    // A null token counts as tracing on; otherwise the token's own flag decides.
                    if (token != null ? token.TraceFlag : true) {
                        string message = string.Format(ResourceStrings.aQz(), runSpace.HierarchicalName);
                        owner.traceMethod(token, ExperimentPhase.Member0, message);
                    }
                }
                runSpace.ExecuteOnCreated();
            }
            else {
                regulatorElementSeen = true;
            }
            return runSpace;
        }

        /// <summary>
        /// Order matters here: RecordExit runs while the member is still in runSpaceList, because
        /// it weights the elapsed interval by the pre-removal count and takes count - 1 as the new
        /// candidate minimum.
        /// </summary>
        public void DestroyRunSpace(Agent2 runSpace, TokenRunSpace token, bool recordStatistics = true) {
            runSpace.NotifyDestroying(token);
            collector.RecordExit(runSpace, recordStatistics);
            runSpace.Destroy();
            if (owner.TraceFlag) {
                string message = string.Format(ResourceStrings.aqA(), runSpace.HierarchicalName);
                owner.traceMethod(null, ExperimentPhase.Member0, message);
            }
            // Swap-remove: the last member moves into the slot given by GetNameWithDisplay and
            // takes that rank, then the last slot is dropped. With members at 0 to 3 and index 1
            // destroyed, the former index 3 becomes index 1 and the list ends at index 2.
            if (runSpace.GetNameWithDisplay() < runSpaceList.Count - 1) {
                runSpaceList[runSpace.GetNameWithDisplay()] = runSpaceList[runSpaceList.Count - 1];
                runSpaceList[runSpace.GetNameWithDisplay()].SetRank(runSpace.GetNameWithDisplay());
            }
            if (runSpaceList.Count > 0) {
                runSpaceList.RemoveAt(runSpaceList.Count - 1);
            }
            // -1 marks the member as outside the list while it sits in the pool.
            runSpace.SetRank(-1);
            if (((ElementRunSpace)owner).GetRunSpaceContext() != null) {
                ((ElementRunSpace)owner).GetRunSpaceContext().DecrementAgentCount();
            }
            runSpace.GetHierarchicalNameWithDisplay();
            facility.OnModelChanged(runSpace);
            // Pushed onto the pool, so the next AcquireRunSpace hands this member out first.
            ReleaseToPool(runSpace);
        }

        /// <summary>
        /// CreateInstance, Destroy and the A overloads below are further names for CreateRunSpace,
        /// DestroyRunSpace and GetOwner.
        /// </summary>
        public Agent2 CreateInstance(TokenRunSpace token, ObjectRunSpace location, Location2 position, RefSetCache cache, ObjectCreationReason reason) {
            return CreateRunSpace(token, location, position, cache, reason);
        }

        public void Destroy(Agent2 runSpace, TokenRunSpace token, bool recordStatistics = true) {
            DestroyRunSpace(runSpace, token, recordStatistics);
        }

        public Agent2 A() {
            return GetOwner();
        }

        /// <summary>The agent the population belongs to (its static instance), as a member's population names its type.</summary>
        public Agent2 GetDefault() {
            return GetOwner();
        }

        public Agent2 A(TokenRunSpace token, ObjectRunSpace location, Location2 position, RefSetCache cache, ObjectCreationReason reason) {
            return CreateRunSpace(token, location, position, cache, reason);
        }

        public void A(Agent2 runSpace, TokenRunSpace token, bool recordStatistics) {
            DestroyRunSpace(runSpace, token, recordStatistics);
        }

        public bool GetShowsFacilityView() {
            return showsFacilityView;
        }

        public bool GetNetworkEnabled() {
            return networkEnabled;
        }

        public NetworkTurnaroundMethod GetTurnaroundMethod() {
            return turnaroundMethod;
        }

        public bool GetRegulatorElementSeen() {
            return regulatorElementSeen;
        }

        /// <summary>
        /// Pops the pool head when there is one: unlinks it from the chain, clears it with
        /// ResultKind.Member3 and gives it a rank from the context's token id sequence, which
        /// CreateRunSpace then overwrites with the list index. An empty pool makes the definition
        /// build a new member bound to manager.
        /// </summary>
        private Agent2 AcquireRunSpace(RunSpaceManager manager) {
            Agent2 runSpace;
            if (pooledRunSpaces == null) {
                runSpace = definition.CreateDynamicRunSpace(owner.ParentObjectRunSpace2, ((ElementRunSpace)owner).GetRunSpaceContext(), manager);
            }
            else {
                runSpace = pooledRunSpaces;
                pooledRunSpaces = runSpace.ParentAgent;
                runSpace.ParentAgent = null;
                runSpace.Clear(ResultKind.Member3);
                ((ObjectRunSpace)runSpace).SetRank(((ElementRunSpace)owner).GetRunSpaceContext().GetTokenIdSequence().Next());
            }
            return runSpace;
        }

        /// <summary>
        /// Pushes onto the pool by linking the member's ParentAgent to the old head.
        /// </summary>
        private void ReleaseToPool(Agent2 runSpace) {
            runSpace.ParentAgent = pooledRunSpaces;
            pooledRunSpaces = runSpace;
        }

        public double GetAccumulatedValue() {
            return accumulatedValue;
        }

        /// <summary>
        /// Accumulated value minus the secondary total; for example, 10 and 4 give 6.
        /// </summary>
        public double GetAccumulatedDifference() {
            return accumulatedValue - secondaryTotal;
        }

        public double GetSecondaryTotal() {
            return secondaryTotal;
        }

        public double GetTertiaryTotal() {
            return tertiaryTotal;
        }

        /// <summary>
        /// Raises the accumulated value and resets the collector's level minimum, maximum and
        /// current value to it without adding to the level integral.
        /// </summary>
        internal void AddAccumulatedValue(double amount) {
            accumulatedValue += amount;
            collector.ResetLevels();
        }

        /// <summary>
        /// Raises the accumulated value and records it as a level change, folding the elapsed time
        /// into the integral and updating minimum and maximum.
        /// </summary>
        internal void AddAccumulatedCount(double amount) {
            accumulatedValue += amount;
            collector.RecordLevel();
        }

        /// <summary>
        /// Each total update is followed by a collector sample, so the time-weighted figures use
        /// the new level from this moment on.
        /// </summary>
        internal void AddSecondaryTotal(double amount) {
            secondaryTotal += amount;
            collector.RecordSecondaryLevel();
        }

        internal void AddTertiaryTotal(double amount) {
            tertiaryTotal += amount;
            collector.RecordTertiaryLevel();
        }

        /// <summary>
        /// Restarts all collector statistics from the present counts and totals.
        /// </summary>
        public void ResetStatistics() {
            collector.ResetCollector();
        }

        /// <summary>
        /// The getters from here on read the collector; the level, secondary and tertiary groups
        /// follow the three totals above.
        /// </summary>
        public double GetEntryCount() {
            return collector.GetArrivalCount();
        }

        public double GetExitCount() {
            return collector.GetDepartureCount();
        }

        public double GetMinimumCount() {
            return collector.GetMinimumEntryCount();
        }

        public double GetMaximumCount() {
            return collector.GetMaximumEntryCount();
        }

        public double GetAverageCount() {
            return collector.GetAverageEntryCount();
        }

        public double GetTimedEntryCount() {
            return collector.GetTimedEntries();
        }

        public double GetMinimumTime() {
            return collector.GetMinimumDwellTime();
        }

        public double GetMaximumTime() {
            return collector.GetMaximumDwellTime();
        }

        public double GetAverageTime() {
            return collector.GetAverageDwellTime();
        }

        public double GetTimedExitCount() {
            return collector.GetTimedDepartures();
        }

        public double GetMinimumCost() {
            return collector.GetMinimumValueCost();
        }

        public double GetMaximumCost() {
            return collector.GetMaximumValueCost();
        }

        public double GetAverageCost() {
            return collector.GetAverageValueCost();
        }

        public double GetMinimumLevel() {
            return collector.GetMinimumLevelValue();
        }

        public double GetMaximumLevel() {
            return collector.GetMaximumLevelValue();
        }

        public double GetAverageLevel() {
            return collector.GetAverageLevelValue();
        }

        /// <summary>
        /// These three return the collector's minimum, maximum and average of the secondary total.
        /// </summary>
        public double GetTimeWeightedLevel() {
            return collector.GetMinimumSecondaryLevel();
        }

        public double GetSecondaryLevel() {
            return collector.GetMaximumSecondaryLevel();
        }

        public double GetUtilizationPercent() {
            return collector.GetAverageSecondaryLevel();
        }

        public double GetSecondaryDuration() {
            return collector.GetSecondaryDuration();
        }

        public double GetMinimumTertiaryLevel() {
            return collector.GetMinimumTertiaryLevel();
        }

        public double GetMaximumTertiaryLevel() {
            return collector.GetMaximumTertiaryLevel();
        }

        public double GetAverageTertiaryLevel() {
            return collector.GetAverageTertiaryLevel();
        }

        public double GetLevelUtilizationPercent() {
            return collector.GetUtilizationPercent();
        }
   
        /// <summary>
        /// The capacity names return the level statistics of the accumulated value;
        /// GetScheduledCapacity returns the tertiary-to-level percentage.
        /// </summary>
        public double GetAverageCapacity() {
            return GetAverageLevel();
        }

        public double GetMinimumCapacity() {
            return GetMinimumLevel();
        }

        public double GetMaximumCapacity() {
            return GetMaximumLevel();
        }

        public double GetScheduledCapacity() {
            return GetLevelUtilizationPercent();
        }

        /// <summary>
        /// Q, r, q, R and S forward to the secondary increase, the tertiary average, minimum and
        /// maximum, and the utilization percentage.
        /// </summary>
        public double Q() {
            return GetSecondaryDuration();
        }

        public double r() {
            return GetAverageTertiaryLevel();
        }

        public double q() {
            return GetMinimumTertiaryLevel();
        }

        public double R() {
            return GetMaximumTertiaryLevel();
        }

        public double S() {
            return GetLevelUtilizationPercent();
        }
    }
}
