/*
 * Maintains, during a run, a per-key total for items currently waiting in a queue state or blocked
 * at a transfer node, along with time-weighted average, minimum and maximum statistics. Initialize
 * resolves the counter type and subscribes to the matching events through TrackedQueue or
 * TrackedNodes. Arrivals evaluate the key and value expressions once and record the pair under the
 * station or entity. Departures subtract that recorded pair, so the total stays consistent even if
 * the expressions would now give a different result. Per-key figures live in parallel lists
 * indexed through keyIndices.
 */
using System;
using System.Collections.Generic;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using App.Support2;
using App.Tables;
using AutoCompleteProviders;
using Engine;
using Parsing;
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
  internal class CounterRunSpace : ElementRunSpace
  {
    private UnitType unitType;
    private CounterType counterType;
    private readonly CounterInstance counter;
    /// <summary>
    /// Maps each tracked station or entity to the (key, value) captured at arrival. Removal uses
    /// this stored pair rather than re-evaluating the expressions.
    /// </summary>
    private readonly Dictionary<object, KeyValuePair<ExpressionValue, double>> entries;
    /// <summary>
    /// Maps each key to its position in the five parallel lists. Indices are assigned sequentially
    /// and are dropped only when Initialize resets state.
    /// </summary>
    private readonly Dictionary<ExpressionValue, int> keyIndices;
    private readonly List<double> currentCounts;
    private readonly List<double> lastChangeTimes;
    /// <summary>
    /// Holds, per key, the time-weighted average from statisticsStartTime up to that key's last
    /// change.
    /// </summary>
    private readonly List<double> averageCounts;
    private readonly List<double> minimumCounts;
    private readonly List<double> maximumCounts;
    private Entity2 trackedQueue;
    private TransferNode trackedNodes;
    private double statisticsStartTime;

    public CounterRunSpace(ObjectRunSpace parent, SimulationRun run, Element element) : base(parent, run, element)
    {
      this.counter = (CounterInstance) element;
      this.entries = new Dictionary<object, KeyValuePair<ExpressionValue, double>>();
      this.keyIndices = new Dictionary<ExpressionValue, int>();
      this.currentCounts = new List<double>();
      this.lastChangeTimes = new List<double>();
      this.averageCounts = new List<double>();
      this.minimumCounts = new List<double>();
      this.maximumCounts = new List<double>();
    }

    public UnitType UnitType() => this.unitType;

    private void SetUnitType(UnitType value) => this.unitType = value;

    public CounterType CounterType() => this.counterType;

    private void SetCounterType(CounterType value) => this.counterType = value;

    /// <summary>
    /// The setter detaches the insert and remove handlers from the old queue before attaching them
    /// to the new one. The equality check keeps handlers from being attached twice when the same
    /// queue is set again.
    /// </summary>
    public Entity2 TrackedQueue
    {
      get => this.trackedQueue;
      private set
      {
        if (value == this.trackedQueue)
          return;
        if (this.trackedQueue != null)
        {
          this.trackedQueue.QueueItemInserted -= new EventHandler<ArrivalEventArgs>(this.OnQueueItemInserted);
          this.trackedQueue.QueueItemRemoved -= new EventHandler<DepartureEventArgs>(this.OnQueueItemRemoved);
        }
        this.trackedQueue = value;
        if (this.trackedQueue == null)
          return;
        this.trackedQueue.QueueItemInserted += new EventHandler<ArrivalEventArgs>(this.OnQueueItemInserted);
        this.trackedQueue.QueueItemRemoved += new EventHandler<DepartureEventArgs>(this.OnQueueItemRemoved);
      }
    }

    /// <summary>
    /// Same swap as TrackedQueue, but registers a single seized handler on the transfer node.
    /// </summary>
    public TransferNode TrackedNodes
    {
      get => this.trackedNodes;
      private set
      {
        if (value == this.trackedNodes)
          return;
        if (this.trackedNodes != null)
          this.trackedNodes.RemoveSeizedHandler(new EventHandler<NodeTransitEventArgs>(this.OnNodeTransit));
        this.trackedNodes = value;
        if (this.trackedNodes == null)
          return;
        this.trackedNodes.AddSeizedHandler(new EventHandler<NodeTransitEventArgs>(this.OnNodeTransit));
      }
    }

    /// <summary>
    /// Unknown keys read as 0 instead of throwing.
    /// </summary>
    public double CountForToken(ExpressionValue key)
    {
      int index;
      return !this.keyIndices.TryGetValue(key, out index) ? 0.0 : this.currentCounts[index];
    }

    public double AverageForToken(ExpressionValue key)
    {
      int index;
      if (!this.keyIndices.TryGetValue(key, out index))
        return 0.0;
      // The stored average covers the span from start to lastChange. The current count has held
      // since lastChange. For example, with start 0, lastChange 4, stored average 2, count 5 and
      // now 10, the result is (2·4 + 5·6) / 10 = 3.8.
      double startTime = this.statisticsStartTime;
      double lastChange = this.lastChangeTimes[index];
      double now = this.GetTimeSource().d();
      double totalSpan = Math.Max(now - startTime, 0.0);
      // The clamps handle a lastChange earlier than the statistics start, as happens after a
      // statistics reset. priorSpan becomes 0 and currentSpan is capped at totalSpan, so only the
      // current count is weighted.
      double priorSpan = Math.Max(lastChange - startTime, 0.0);
      double currentSpan = Math.Min(Math.Max(now - lastChange, 0.0), totalSpan);
      // With no elapsed time, the only meaningful value is the current count, and this branch also
      // avoids dividing by zero.
      return totalSpan == 0.0 ? this.currentCounts[index] : (this.averageCounts[index] * priorSpan + this.currentCounts[index] * currentSpan) / totalSpan;
    }

    public double MinimumForToken(ExpressionValue key)
    {
      int index;
      return !this.keyIndices.TryGetValue(key, out index) ? 0.0 : this.minimumCounts[index];
    }

    public double MaximumForToken(ExpressionValue key)
    {
      int index;
      return !this.keyIndices.TryGetValue(key, out index) ? 0.0 : this.maximumCounts[index];
    }

    public override void Initialize(bool resetState, bool resetStatistics)
    {
      base.Initialize(resetState, resetStatistics);
      if (resetState)
      {
        this.SetUnitType((UnitType) this.counter.UnitTypeExpression().GetEnumValue((IRunSpaceContext) this, this.ParentObjectRunSpace2));
        this.SetCounterType((CounterType) this.counter.CounterTypeExpression().GetEnumValue((IRunSpaceContext) this, this.ParentObjectRunSpace2));
        // Counter types other than these two leave both tracked properties unchanged.
        switch (this.CounterType())
        {
          case Dorvetec.DorvetecEnums.CounterType.NumberWaiting:
            this.TrackedQueue = ElementResolver.ResolveStateReference((IRunSpaceContext) this, this.counter.QueueStateName());
            break;
          case Dorvetec.DorvetecEnums.CounterType.NumberEnroute:
            this.TrackedNodes = ElementResolver.ResolveSpecificElement<TransferNode>((IRunSpaceContext) this, (PropertyInstance) this.counter.NodeName(), false, false);
            break;
        }
        // All per-key state is dropped, so keys and indices restart from scratch.
        this.entries.Clear();
        this.keyIndices.Clear();
        this.currentCounts.Clear();
        this.lastChangeTimes.Clear();
        this.averageCounts.Clear();
        this.minimumCounts.Clear();
        this.maximumCounts.Clear();
      }
      if (!resetStatistics)
        return;
      // Statistics restart from each key's present count. After a state reset the lists are empty
      // and this loop does nothing.
      for (int i = 0; i < this.currentCounts.Count; ++i)
      {
        this.averageCounts[i] = this.currentCounts[i];
        this.minimumCounts[i] = this.currentCounts[i];
        this.maximumCounts[i] = this.currentCounts[i];
      }
      this.statisticsStartTime = this.GetTimeSource().d();
    }

    public override UnitType DynamicUnits => this.UnitType();

    public override void GetReportedStatistics(IStatisticsArchive archive)
    {
      if (!this.IsReportable())
        return;
      // Each key produces three statistics (average, minimum, maximum), named by the key's string
      // form and reported in the resolved unit type.
      foreach (ExpressionValue key in this.keyIndices.Keys)
      {
        archive.ReportStatistic(QueueStatisticNames.bJi, StatisticGroup.bjH, key.ToString(), (IDataSourceInfoProvider) this, this.AverageForToken(key), (string) null, StatisticFlag.Member1, this.UnitType());
        archive.ReportStatistic(QueueStatisticNames.bJi, StatisticGroup.bjI, key.ToString(), (IDataSourceInfoProvider) this, this.MinimumForToken(key), (string) null, StatisticFlag.Member1, this.UnitType());
        archive.ReportStatistic(QueueStatisticNames.bJi, StatisticGroup.bjh, key.ToString(), (IDataSourceInfoProvider) this, this.MaximumForToken(key), (string) null, StatisticFlag.Member1, this.UnitType());
      }
    }

    public override void Clear(ResultKind kind)
    {
      // Setting both to null runs the setters, which detach the event handlers before the base
      // class clears.
      this.TrackedQueue = (Entity2) null;
      this.TrackedNodes = (TransferNode) null;
      base.Clear(kind);
    }

    private void OnQueueItemInserted(object sender, ArrivalEventArgs e)
    {
      // Uses the entity's ParentLink when present, otherwise its Parent. The station's table rows
      // are passed only when it has a token run space.
      KeyValuePair<ExpressionValue, double> entry = this.EvaluateEntry(e.Station().AssociatedObjectRunSpace, (e.Entity().GetRunSpace().ParentLink ?? e.Entity().GetRunSpace().Parent), e.Station().TokenRunSpace?.TableRows);
      this.AddEntry(entry);
      // Dictionary.Add throws if this station is already recorded, so each station must be removed
      // before it can be inserted again.
      this.entries.Add((object) e.Station(), entry);
    }

    private void OnQueueItemRemoved(object sender, DepartureEventArgs e)
    {
      // The station must have been recorded by OnQueueItemInserted, or the indexer throws.
      KeyValuePair<ExpressionValue, double> entry = this.entries[(object) e.Station()];
      this.RemoveEntry(entry);
      this.entries.Remove((object) e.Station());
    }

    private void OnNodeTransit(object sender, NodeTransitEventArgs e)
    {
      // A blocked transit adds the entity's entry. Any other transit removes the entry recorded
      // earlier for that entity.
      if (e.IsBlocked)
      {
        KeyValuePair<ExpressionValue, double> entry = this.EvaluateEntry((ObjectRunSpace) e.Entity, (ObjectRunSpace) e.Node);
        this.AddEntry(entry);
        this.entries.Add((object) e.Entity, entry);
      }
      else
      {
        KeyValuePair<ExpressionValue, double> existing = this.entries[(object) e.Entity];
        this.RemoveEntry(existing);
        this.entries.Remove((object) e.Entity);
      }
    }

    private KeyValuePair<ExpressionValue, double> EvaluateEntry(ObjectRunSpace associatedObjectRunSpace, ObjectRunSpace objectRunSpace, RefSetCache tableRows = null)
    {
      // Both expressions are evaluated against the same proxy context, which the using block
      // disposes afterwards. The key is kept as an ExpressionValue, and the value is converted
      // with GetNumber.
      using (ElementRunSpaceProxy proxy = this.GetRunSpaceContext().GetRunSpacePool().A(associatedObjectRunSpace, (ElementRunSpace) objectRunSpace, this.ParentObjectRunSpace2, tableRows))
        return new KeyValuePair<ExpressionValue, double>(this.counter.KeyExpression().A((IRunSpaceContext) proxy, this.ParentObjectRunSpace2, (ElementRunSpace) this, (ElementRunSpace) null), this.counter.ValueExpression().A((IRunSpaceContext) proxy, this.ParentObjectRunSpace2, (ElementRunSpace) this, (ElementRunSpace) null).GetNumber());
    }

    private void AddEntry(KeyValuePair<ExpressionValue, double> entry)
    {
      int index;
      if (this.keyIndices.TryGetValue(entry.Key, out index))
      {
        // The average must be brought up to date before the count and lastChange change. Otherwise
        // the new count would be credited for the whole elapsed span.
        this.averageCounts[index] = this.AverageForToken(entry.Key);
        this.currentCounts[index] += entry.Value;
        this.lastChangeTimes[index] = this.GetTimeSource().d();
        this.minimumCounts[index] = Math.Min(this.minimumCounts[index], this.currentCounts[index]);
        this.maximumCounts[index] = Math.Max(this.maximumCounts[index], this.currentCounts[index]);
      }
      else
      {
        // The new key's index equals keyIndices.Count before the Add, which matches its position
        // in every list. An average of 0 with lastChange set now makes the time before the key's
        // first appearance count as zero.
        this.averageCounts.Add(0.0);
        this.keyIndices.Add(entry.Key, this.keyIndices.Count);
        this.currentCounts.Add(entry.Value);
        this.lastChangeTimes.Add(this.GetTimeSource().d());
        // Minimum and maximum include 0 because the key had no items before. For example, a first
        // value of 3 gives minimum 0 and maximum 3.
        this.minimumCounts.Add(Math.Min(entry.Value, 0.0));
        this.maximumCounts.Add(Math.Max(entry.Value, 0.0));
      }
    }

    private void RemoveEntry(KeyValuePair<ExpressionValue, double> entry)
    {
      // The key always exists here, because only entries that passed through AddEntry are stored
      // in entries.
      int index = this.keyIndices[entry.Key];
      // Follows the same update order as AddEntry: the average is settled first, then the count,
      // the time and the extremes change.
      this.averageCounts[index] = this.AverageForToken(entry.Key);
      this.currentCounts[index] = FloatComparer.A(this.currentCounts[index] - entry.Value, 1E-08);
      this.lastChangeTimes[index] = this.GetTimeSource().d();
      this.minimumCounts[index] = Math.Min(this.minimumCounts[index], this.currentCounts[index]);
      this.maximumCounts[index] = Math.Max(this.maximumCounts[index], this.currentCounts[index]);
    }
  }
}
