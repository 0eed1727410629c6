/*
 * Holds the live agents of one owner agent in a list. It creates the initial number of agents at
 * construction and more through CreateAgent. Destroyed agents go onto a linked free list and are
 * reused instead of being rebuilt. Each agent stores its own slot number, so DestroyAgent can
 * remove it by moving the last agent into that slot. Creations and destructions made through
 * CreateAgent and DestroyAgent are reported to a PopulationStatistics instance, which reads this
 * pool's counts and totals back. The pool's updates therefore have to happen in the order that
 * class expects. The maximum count, facility view and turnaround settings are evaluated once, from
 * the definition's properties.
 */
namespace Agents;

internal class AgentPool
{
private u.AgentDefinition definition;
private App.Processing.FacilityModel facilityModel;
private global::AgentModel.Agent2 owner;
/// <summary>
/// Read-only wrapper over agentList, built in the constructor; the list itself is changed only
/// through this pool's methods.
/// </summary>
public readonly Publishing.ReadOnlyList<global::AgentModel.Agent2> Agents;
private double initialCount;
private double maximumCount;
/// <summary>
/// Keeps the maximum-exceeded warning from repeating while the count stays above maximumCount;
/// CheckMaximumExceeded clears it once a check finds the count back at or below the limit.
/// </summary>
private bool maximumWarningIssued;
private bool facilityViewEnabled;
private bool turnaround;
private bool regulatorCreated;
/// <summary>
/// Head of a singly linked stack of destroyed agents, chained through NextFree, so the agent
/// destroyed last is the first one AcquireAgent hands out again.
/// </summary>
private global::AgentModel.Agent2 freeList;
/// <summary>
/// These three totals change only through the Record methods below; the statistics follow them as
/// the value, flow and level series.
/// </summary>
private double totalEntered;
private double totalExited;
private double totalCost;
private PopulationStatistics statistics;

public AgentPool(global::AgentModel.Agent2 v)
{
this.agentList = new System.Collections.Generic.List<global::AgentModel.Agent2>(4);
this.turnaroundMethod = (Dorvetec.DorvetecEnums.NetworkTurnaroundMethod)1;
owner = v;
definition = owner.Definition as u.AgentDefinition;
facilityModel = owner.Parent.Definition.Model as App.Processing.FacilityModel;
this.statistics = new PopulationStatistics(this);
Agents = global::Publishing.ReadOnlyListFactory.Wrap<global::AgentModel.Agent2>(this.agentList);
// Every definition property is evaluated inside this one context, built for the owner and its
// parent and disposed when the block ends.
using (Rules.EvaluationContext w = ((global::App.Elements.ElementRunSpace)v).GetRun().GetContextFactory().CreateContext((global::App.Facility.ObjectRunSpace)v, (global::App.Elements.ElementRunSpace)v.Parent, v.Parent, facilityModel.GetNameScopes().Resolve(v.Name, ((global::App.Elements.ElementRunSpace)v).GetRun(), v.Parent))) {
initialCount = (double)definition.GetInitialNumberProperty().Evaluate((ReplicationResolution.IObjectRunContext)w, w.Row, (global::App.Elements.ElementRunSpace)owner, (global::App.Elements.ElementRunSpace)null);
// The count is a double, so a value of 2.5 creates three agents, because y = 0, 1 and 2 pass y <
// 2.5. These agents skip CreateAgent, so they are not recorded as statistics entries and are not
// activated here.
for (int y = 0; y < initialCount; y++) {
global::AgentModel.Agent2 z = definition.CreateDynamicRunSpace(owner.Parent, ((global::App.Elements.ElementRunSpace)owner).GetRun(), this);
// Setting the index before Add makes it equal to the slot the agent lands in.
z.SetPoolIndex(this.agentList.Count);
this.agentList.Add(z);
z.NotifyCreated(Dorvetec.ObjectCreationReason.RunInitialization, owner.Parent, null);
if (((global::App.Elements.ElementRunSpace)owner).GetRun() != null) {
((global::App.Elements.ElementRunSpace)owner).GetRun().IncrementObjectCount();
}
}
maximumCount = (double)definition.GetMaximumNumberProperty().Evaluate((ReplicationResolution.IObjectRunContext)w, w.Row, (global::App.Elements.ElementRunSpace)owner, (global::App.Elements.ElementRunSpace)null);
// Runs once, after every initial agent exists, so an initial count above the maximum warns at
// once.
this.CheckMaximumExceeded();
// True only when the property evaluates true and the model does not report SupportsFacilityView.
facilityViewEnabled = definition.GetFacilityViewProperty().Evaluate(w, w.Row) && !(definition.Model as App.Processing.FacilityModel).SupportsFacilityView;
u.TransporterDefinition x = definition as u.TransporterDefinition;
if (x != null)
{
turnaround = x.GetTurnaroundProperty().Evaluate(w, w.Row);
Dorvetec.DorvetecEnums.NetworkTurnaroundMethod aa = (Dorvetec.DorvetecEnums.NetworkTurnaroundMethod)(object)x.GetTurnaroundMethodProperty().Evaluate((ReplicationResolution.IObjectRunContext)w, w.Row);
// A zero result keeps the method assigned at the top of the constructor.
if (aa != (Dorvetec.DorvetecEnums.NetworkTurnaroundMethod)0)
{
this.turnaroundMethod = aa;
}
}
// Called last, once the initial agents and all settings are in place.
owner.FinishInitialization();
}
}
private readonly System.Collections.Generic.List<global::AgentModel.Agent2> agentList;
private Dorvetec.DorvetecEnums.NetworkTurnaroundMethod turnaroundMethod;

[System.Runtime.CompilerServices.SpecialName]
public global::AgentModel.Agent2 GetOwner()
{
return owner;
}

public void Clear(Extensibility.SeizeState v)
{
// Option1 destroys each agent, which records its exit and sends it to the free list. The loop
// walks a copy because DestroyAgent moves entries and shrinks agentList.
if (v == global::Extensibility.SeizeState.Option1)
{
var w = global::LibraryServices.SafeEnumerable.Create<global::AgentModel.Agent2>(new System.Collections.Generic.List<global::AgentModel.Agent2>(this.agentList)).GetEnumerator();
try
{
global::AgentModel.Agent2 y;
while (w.MoveNext())
{
y = w.Current;
this.DestroyAgent(y, null, true);
}
}
finally
{
w.Dispose();
}
}
else
{
// Other states only clear each agent in place; the list is then emptied without exit statistics or
// free-list recycling.
foreach (global::AgentModel.Agent2 y in agentList)
{
y.Clear(v);
}
}
// With initialCount at zero and the statistics start time back to NaN, the next StartCollection
// counts zero initial entries.
this.initialCount = 0d;
this.agentList.Clear();
this.totalEntered = 0d;
this.totalExited = 0d;
this.totalCost = 0d;
this.maximumWarningIssued = false;
this.statistics.ResetStartTime();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetAgentCount()
{
return this.agentList.Count;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetInitialCount()
{
return initialCount;
}

/// <summary>
/// Example with a maximum of 10: adding the 11th agent warns once, and the 12th does not. After
/// destroys bring the count down to 9, a creation that reaches 10 clears the flag, so the next one,
/// the 11th, warns again.
/// </summary>
private void CheckMaximumExceeded()
{
if (agentList.Count > maximumCount)
{
if (!maximumWarningIssued)
{
owner.runtimeWarningHandler(this.GetOwner(), new Extensibility.WarningKey("Agent_MaximumNumberInSystemExceeded"), null, string.Format(global::Extensibility.StringResources.MaximumAgentsExceededTitle(), owner.HierarchicalName), string.Format(global::Extensibility.StringResources.MaximumAgentsExceededMessage(), this.maximumCount, owner.HierarchicalName), (string)null);
maximumWarningIssued = true;
}
}
else
{
this.maximumWarningIssued = false;
}
}

/// <summary>
/// The agent is added to the list before RecordEntry, because the statistics take the new count
/// minus one as the count over the interval that just ended. Initialization comes before the agent
/// is placed in free space at the given point.
/// </summary>
public global::AgentModel.Agent2 CreateAgent(global::App.Tokens.TokenRunSpace v, global::App.Facility.ObjectRunSpace w, Licensing.Point3D x, Statistics.TableRowReferences y, Dorvetec.ObjectCreationReason z)
{
global::AgentModel.Agent2 aa = this.AcquireAgent(this);
aa.SetPoolIndex(this.agentList.Count);
this.agentList.Add(aa);
this.CheckMaximumExceeded();
aa.NotifyCreated(z, w, y);
this.statistics.RecordEntry(aa);
if (((global::App.Elements.ElementRunSpace)owner).GetRun() != null)
{
((global::App.Elements.ElementRunSpace)owner).GetRun().IncrementObjectCount();
}
aa.Initialize(true, true);
aa.SetNewLocation(w, Dorvetec.EntityLocationType.FreeSpace, x);
// A regulator agent is neither traced nor activated; it only sets regulatorCreated.
if (z != Dorvetec.ObjectCreationReason.RegulatorElement)
{
// Traces when the owner traces, and the token is either null or traces too.
if (this.owner.TraceFlag && (v != null ? v.TraceFlag : true))
{
this.owner.traceMethod(v, global::Extensibility.ReportKind.Item0, string.Format(global::Extensibility.StringResources.AgentCreatedTrace(), aa.HierarchicalName));
}
aa.Activate();
}
else
{
this.regulatorCreated = true;
}
return aa;
}
/// <summary>
/// The exit is recorded while the agent is still in the list. RecordExit uses the current count for
/// the closing interval and the count minus one as the new minimum.
/// </summary>
public void DestroyAgent(global::AgentModel.Agent2 v, global::App.Tokens.TokenRunSpace w, bool x = true)
{
v.NotifyDestroying(w);
this.statistics.RecordExit(v, x);
v.Destroy();
if (this.owner.TraceFlag)
{
this.owner.traceMethod((App.Tokens.TokenRunSpace)null, global::Extensibility.ReportKind.Item0, string.Format(global::Extensibility.StringResources.AgentDestroyedTrace(), v.HierarchicalName));
}
// Swap removal: in [A, B, C], destroying A copies C into slot 0 and sets its index to 0, and the
// last slot is then removed, leaving [C, B].
if (v.GetPoolIndex() < agentList.Count - 1)
{
this.agentList[v.GetPoolIndex()] = this.agentList[this.agentList.Count - 1];
this.agentList[v.GetPoolIndex()].SetPoolIndex(v.GetPoolIndex());
}
// Guards RemoveAt against an empty list.
if (this.agentList.Count > 0)
{
this.agentList.RemoveAt(this.agentList.Count - 1);
}
// An index of -1 marks an agent that is no longer in the list.
v.SetPoolIndex(-1);
if (((global::App.Elements.ElementRunSpace)owner).GetRun() != null)
{
((global::App.Elements.ElementRunSpace)owner).GetRun().DecrementObjectCount();
}
v.ReleaseResources();
this.facilityModel.NotifyRemoved(v);
// Pushed onto the free list only after every release step, so that AcquireAgent can hand it out
// again.
ReleaseToFreeList(v);
}

[System.Runtime.CompilerServices.SpecialName]
public bool GetFacilityViewEnabled()
{
return this.facilityViewEnabled;
}

[System.Runtime.CompilerServices.SpecialName]
public bool HasTurnaround()
{
return this.turnaround;
}

[System.Runtime.CompilerServices.SpecialName]
public Dorvetec.DorvetecEnums.NetworkTurnaroundMethod GetTurnaroundMethod()
{
return this.turnaroundMethod;
}

[System.Runtime.CompilerServices.SpecialName]
public bool GetRegulatorCreated()
{
return this.regulatorCreated;
}

/// <summary>
/// Builds a new agent when the free list is empty. Otherwise it pops the head, unlinks it, clears
/// it with Option3 and gives it a fresh id from the run's generator.
/// </summary>
private global::AgentModel.Agent2 AcquireAgent(AgentPool v)
{
global::AgentModel.Agent2 w;
if (this.freeList == null)
{
w = this.definition.CreateDynamicRunSpace(owner.Parent, ((global::App.Elements.ElementRunSpace)owner).GetRun(), v);
}
else
{
w = this.freeList;
this.freeList = w.NextFree;
w.NextFree = null;
w.Clear(global::Extensibility.SeizeState.Option3);
((global::App.Facility.ObjectRunSpace)w).SetId(((global::App.Elements.ElementRunSpace)owner).GetRun().GetIdGenerator().Next());
}
return w;
}
private void ReleaseToFreeList(global::AgentModel.Agent2 v)
{
v.NextFree = this.freeList;
this.freeList = v;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetTotalEntered()
{
return totalEntered;
}
[System.Runtime.CompilerServices.SpecialName]
public double GetInSystemCount()
{
// Example: 10 entered and 4 exited gives 6.
return totalEntered - this.totalExited;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetTotalExited()
{
return this.totalExited;
}

[System.Runtime.CompilerServices.SpecialName]
public double GetTotalCost()
{
return totalCost;
}

/// <summary>
/// Unlike RecordEnteredValue, this resets the value minimum, maximum and last value to the new
/// total without integrating the elapsed time.
/// </summary>
internal void RecordEntered(double v)
{
this.totalEntered = this.totalEntered + v;
this.statistics.ResetValueTracking();
}
/// <summary>
/// Integrates the elapsed interval at the old total before the new total becomes the last value.
/// </summary>
internal void RecordEnteredValue(double v)
{
this.totalEntered = this.totalEntered + v;
this.statistics.TrackValue();
}
/// <summary>
/// Feeds the flow series, which also adds any rise in the exited total to the flow buildup.
/// </summary>
internal void RecordExited(double v)
{
this.totalExited = this.totalExited + v;
this.statistics.TrackFlow();
}
/// <summary>
/// Adds to totalCost, which the statistics follow as the level series.
/// </summary>
internal void RecordExitedValue(double v)
{
this.totalCost = this.totalCost + v;
this.statistics.TrackLevel();
}

public void StartStatistics()
{
this.statistics.StartCollection();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatEntryCount()
{
return this.statistics.GetEntryCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatExitCount()
{
return this.statistics.GetExitCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMinCount()
{
return this.statistics.GetMinimumCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMaxCount()
{
return this.statistics.GetMaximumCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatAverageCount()
{
return this.statistics.GetAverageCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatTimedEntryCount()
{
return this.statistics.GetTimedEntryCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMinTime()
{
return this.statistics.GetMinimumTime();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMaxTime()
{
return this.statistics.GetMaximumTime();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatAverageTime()
{
return this.statistics.GetAverageTime();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatCostedCount()
{
return this.statistics.GetCostedCount();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMinCost()
{
return this.statistics.GetMinimumCost();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMaxCost()
{
return this.statistics.GetMaximumCost();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatAverageCost()
{
return this.statistics.GetAverageCost();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMinValue()
{
return this.statistics.GetMinimumValue();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMaxValue()
{
return this.statistics.GetMaximumValue();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatAverageValue()
{
return this.statistics.GetAverageValue();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMinFlow()
{
return this.statistics.GetMinimumFlow();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMaxFlow()
{
return this.statistics.GetMaximumFlow();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatAverageFlow()
{
return this.statistics.GetAverageFlow();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatFlowBuildup()
{
return this.statistics.GetFlowBuildup();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMinLevel()
{
return this.statistics.GetMinimumLevel();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatMaxLevel()
{
return this.statistics.GetMaximumLevel();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatAverageLevel()
{
return this.statistics.GetAverageLevel();
}

[System.Runtime.CompilerServices.SpecialName]
public double GetStatUtilization()
{
return this.statistics.GetUtilizationPercent();
}
}
