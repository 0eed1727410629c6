/*
 * Collects statistics for one AgentPool. It counts entries and exits and keeps the minimum,
 * maximum and time-weighted average of the agent count. It also keeps the time in system and the
 * cost of each exiting agent, plus time-weighted series over the pool's entered, exited and cost
 * totals. Each time-weighted series holds an integral, its last value and the time of its last
 * change. The open interval since that change is added only when an average is read. The pool must
 * call RecordEntry after adding an agent and RecordExit before removing one. TextValue is a small
 * string wrapper with implicit conversions.
 */
namespace Agents;

internal class PopulationStatistics
{
private AgentPool pool;
private double entryCount;
private double exitCount;
private double minimumCount;
private double maximumCount;
private double countIntegral;
private double lastCountChangeTime;
private double timedEntryCount;
private double minimumTime;
private double maximumTime;
private double totalTime;
private double costedCount;
private double minimumCost;
private double maximumCost;
private double totalCost;
private double minimumValue;
private double maximumValue;
private double valueIntegral;
private double lastValueChangeTime;
private double lastValue;
private double minimumFlow;
private double maximumFlow;
private double flowIntegral;
private double lastFlowChangeTime;
private double lastFlow;
private double flowBuildup;
private double minimumLevel;
private double maximumLevel;
private double levelIntegral;
private double lastLevelChangeTime;
private double lastLevel;
/// <summary>
/// NaN means collection has not started, or was reset by Clear; the first StartCollection after
/// that counts the pool's initial agents as entries.
/// </summary>
private double startTime = double.NaN;

public PopulationStatistics(AgentPool v)
{
this.pool = v;
}

public void StartCollection()
{
this.entryCount = (double.IsNaN(startTime) ? this.pool.GetInitialCount() : 0d);
this.exitCount = 0d;
// The count minimum and maximum start from the current count, not from zero.
this.minimumCount = this.pool.GetAgentCount();
this.maximumCount = this.pool.GetAgentCount();
this.countIntegral = 0d;
this.lastCountChangeTime = this.GetCurrentTime();
// NaN until the first timed exit, so that the first sample replaces them.
this.minimumTime = double.NaN;
this.maximumTime = double.NaN;
this.totalTime = 0d;
this.timedEntryCount = 0d;
this.minimumCost = double.NaN;
this.maximumCost = double.NaN;
this.totalCost = 0d;
this.costedCount = 0d;
this.minimumValue = this.pool.GetTotalEntered();
this.maximumValue = this.pool.GetTotalEntered();
this.valueIntegral = 0d;
this.lastValueChangeTime = this.GetCurrentTime();
this.lastValue = this.pool.GetTotalEntered();
this.minimumFlow = this.pool.GetTotalExited();
this.maximumFlow = this.pool.GetTotalExited();
this.flowIntegral = 0d;
this.flowBuildup = 0d;
this.lastFlowChangeTime = this.GetCurrentTime();
this.lastFlow = this.pool.GetTotalExited();
this.minimumLevel = this.pool.GetTotalCost();
this.maximumLevel = this.pool.GetTotalCost();
this.levelIntegral = 0d;
this.lastLevelChangeTime = this.GetCurrentTime();
this.lastLevel = this.pool.GetTotalCost();
this.startTime = this.GetCurrentTime();
}

public void RecordEntry(global::AgentModel.Agent2 v)
{
this.entryCount += 1d;
// Called after the add, so count minus one held since the last change. Example: two agents from
// t=0 to t=5 and a third added at t=5 adds 2 * 5 = 10.
this.countIntegral = this.countIntegral + (this.pool.GetAgentCount() - 1d) * (this.GetCurrentTime() - this.lastCountChangeTime);
if (this.maximumCount < this.pool.GetAgentCount())
{
this.maximumCount = this.pool.GetAgentCount();
}
this.lastCountChangeTime = this.GetCurrentTime();
}
public void RecordExit(global::AgentModel.Agent2 v, bool w)
{
this.exitCount += 1d;
// Called before the removal, so the current count is the one that held over the closing interval.
this.countIntegral = this.countIntegral + this.pool.GetAgentCount() * (this.GetCurrentTime() - this.lastCountChangeTime);
if (this.minimumCount > this.pool.GetAgentCount() - 1d)
{
this.minimumCount = this.pool.GetAgentCount() - 1d;
}
this.lastCountChangeTime = this.GetCurrentTime();
// When w is false, the exit counts toward the population but not toward time or cost.
if (w)
{
// Time in system: created at 3 and leaving at 10 gives 7.
double x = this.GetCurrentTime() - ((global::App.Facility.ObjectRunSpace)v).GetCreationTime();
if (double.IsNaN(this.minimumTime) || x < this.minimumTime)
{
this.minimumTime = x;
}
if (double.IsNaN(this.maximumTime) || x > this.maximumTime)
{
this.maximumTime = x;
}
this.totalTime = this.totalTime + x;
this.timedEntryCount += 1d;
double y = v.Cost.GetTotal();
if (double.IsNaN(this.minimumCost) || y < this.minimumCost)
{
this.minimumCost = y;
}
if (double.IsNaN(this.maximumCost) || y > this.maximumCost)
{
this.maximumCost = y;
}
this.totalCost = this.totalCost + y;
this.costedCount += 1d;
}
}

[System.Runtime.CompilerServices.SpecialName]
public double GetEntryCount()
{
return this.entryCount;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetExitCount()
{
return this.exitCount;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMinimumCount()
{
return this.minimumCount;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMaximumCount()
{
return this.maximumCount;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAverageCount()
{
// Avoids dividing by zero at the start instant. Before StartCollection, startTime is NaN, so the
// division below gives NaN.
if (this.GetCurrentTime() == this.startTime)
{
return this.pool.GetAgentCount();
}
// Example: integral 10 at t=5, three agents, now 8 and start 0 gives (10 + 3 * 3) / 8 = 2.375.
return (this.countIntegral + this.pool.GetAgentCount() * (this.GetCurrentTime() - this.lastCountChangeTime)) / (this.GetCurrentTime() - this.startTime);
}

[System.Runtime.CompilerServices.SpecialName]
public double GetTimedEntryCount()
{
return this.timedEntryCount;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMinimumTime()
{
return this.minimumTime;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMaximumTime()
{
return this.maximumTime;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAverageTime()
{
// NaN when no timed exit has been recorded.
if (this.timedEntryCount > 0d)
{
return this.totalTime / this.timedEntryCount;
}
return double.NaN;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetCostedCount()
{
return this.costedCount;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMinimumCost()
{
return this.minimumCost;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMaximumCost()
{
return this.maximumCost;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAverageCost()
{
if (this.costedCount > 0d)
{
return this.totalCost / this.costedCount;
}
return double.NaN;
}

/// <summary>
/// Restarts the minimum, maximum and last value at the current total without moving
/// lastValueChangeTime, so the next integration applies the new total back to the previous change
/// time.
/// </summary>
internal void ResetValueTracking()
{
this.minimumValue = this.pool.GetTotalEntered();
this.maximumValue = this.pool.GetTotalEntered();
this.lastValue = this.pool.GetTotalEntered();
}

public void TrackValue()
{
// Integrates first, so the old value covers the elapsed interval before it is replaced.
this.valueIntegral = this.ComputeValueIntegral();
if (this.pool.GetTotalEntered() > this.maximumValue)
{
this.maximumValue = this.pool.GetTotalEntered();
}
if (this.pool.GetTotalEntered() < this.minimumValue)
{
this.minimumValue = this.pool.GetTotalEntered();
}
this.lastValueChangeTime = this.GetCurrentTime();
this.lastValue = this.pool.GetTotalEntered();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMinimumValue()
{
return this.minimumValue;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMaximumValue()
{
return this.maximumValue;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAverageValue()
{
if (this.GetCurrentTime() == this.startTime)
{
return this.pool.GetTotalEntered();
}
return this.ComputeValueIntegral() / (this.GetCurrentTime() - this.startTime);
}

private double ComputeValueIntegral()
{
double v = this.GetCurrentTime() - this.lastValueChangeTime;
// Nothing is added when no time has passed, and an infinite integral stays infinite.
if (v <= 0d || double.IsInfinity(this.valueIntegral))
{
return this.valueIntegral;
}
if (double.IsInfinity(this.lastValue))
{
// Stores infinity in the field, so even a read through GetAverageValue can change the state.
return this.valueIntegral = double.PositiveInfinity;
}
return this.valueIntegral + this.lastValue * v;
}

public void TrackFlow()
{
this.flowIntegral = this.ComputeFlowIntegral();
if (this.pool.GetTotalExited() > this.maximumFlow)
{
this.maximumFlow = this.pool.GetTotalExited();
}
if (this.pool.GetTotalExited() < this.minimumFlow)
{
this.minimumFlow = this.pool.GetTotalExited();
}
// Only rises count: a last flow of 4 and a current total of 7 add 3, while a drop adds nothing.
double v = this.pool.GetTotalExited() - this.lastFlow;
if (v > 0d)
{
this.flowBuildup += v;
}
this.lastFlowChangeTime = this.GetCurrentTime();
this.lastFlow = this.pool.GetTotalExited();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMinimumFlow()
{
return this.minimumFlow;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMaximumFlow()
{
return this.maximumFlow;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAverageFlow()
{
if (this.GetCurrentTime() == this.startTime)
{
return this.pool.GetTotalExited();
}
return this.ComputeFlowIntegral() / (this.GetCurrentTime() - this.startTime);
}

private double ComputeFlowIntegral()
{
return this.flowIntegral + this.lastFlow * (this.GetCurrentTime() - this.lastFlowChangeTime);
}

[System.Runtime.CompilerServices.SpecialName]
public double GetFlowBuildup()
{
return this.flowBuildup;
}

public void TrackLevel()
{
this.levelIntegral = this.ComputeLevelIntegral();
if (this.pool.GetTotalCost() > this.maximumLevel)
{
this.maximumLevel = this.pool.GetTotalCost();
}
if (this.pool.GetTotalCost() < this.minimumLevel)
{
this.minimumLevel = this.pool.GetTotalCost();
}
this.lastLevelChangeTime = this.GetCurrentTime();
this.lastLevel = this.pool.GetTotalCost();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMinimumLevel()
{
return this.minimumLevel;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetMaximumLevel()
{
return this.maximumLevel;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAverageLevel()
{
if (this.GetCurrentTime() == this.startTime)
{
return this.pool.GetTotalCost();
}
return this.ComputeLevelIntegral() / (this.GetCurrentTime() - this.startTime);
}

private double ComputeLevelIntegral()
{
return this.levelIntegral + this.lastLevel * (this.GetCurrentTime() - this.lastLevelChangeTime);
}

[System.Runtime.CompilerServices.SpecialName]
public double GetUtilizationPercent()
{
// Example: an average level of 5 over an average value of 20 gives 25. A zero average value
// returns 0 instead of dividing.
double v = this.GetAverageValue();
if (v == 0d)
{
return 0d;
}
return 100d * (this.GetAverageLevel() / v);
}

[System.Runtime.CompilerServices.SpecialName]
private double GetCurrentTime()
{
// Time comes from the owner's simulation, which the pool returns through GetOwner.
return this.pool.GetOwner().GetSimulation().GetCurrentTime();
}

public void ResetStartTime()
{
this.startTime = double.NaN;
}
}

/// <summary>
/// A default instance holds null text. The double conversion uses double.ToString, which formats
/// with the current culture.
/// </summary>
public struct TextValue
{
private string text;

public TextValue(string v)
{
this.text = v;
}

public static implicit operator string(TextValue v)
{
return v.text;
}
public static implicit operator TextValue(string v)
{
return new TextValue(v);
}
public static implicit operator TextValue(double v)
{
return new TextValue(v.ToString());
}
}
