/*
 * Links a regulator to an agent member as an input flow, and pushes the rates computed by the base
 * class to both ends. At construction it hooks into the member's release callback, entity-left and
 * population-changed events, and registers with the regulator. Constraint changes notify the
 * regulator, and starvation changes notify the member. Release undoes all of this and is triggered
 * by the member's callback, by an entity leaving, or by the member moving to another population.
 * Several members hide base members of the same name with different return types.
 */
using System;
using App.Processing;
using App.Utilities;
using Extensibility;
using Libraries;
using Publishing;
using Q;
using u;
using U;
using AgentMember = App.Containers.TravelingEntity;
using AgentPopulationObserver = AgentModel.Agent2;

namespace Outflow;

/// <summary>
/// Represents an input flow link between a regulator and an agent member.
/// </summary>
public class InputFlowConnector : FlowConstraintBase
{
  /// <summary>
  /// One static delegate is shared by all instances; the member passes the connector back as the
  /// object argument.
  /// </summary>
  private static readonly Action<object, AgentPopulationObserver> ReleaseCallback = new Action<object, AgentPopulationObserver>(HandleReleaseRequest);

  Regulator regulator;
  AgentMember agentMember;
  AgentPopulation population;
  EventHandler<EntityLeftArgs> entityLeftHandler;
  EventHandler<AgentMember.PopulationChangedArgs> populationChangedHandler;
  bool isActive;
  /// <summary>
  /// Acquired only in ProcessPendingUpdate and read in OnEntityLeft.
  /// </summary>
  readonly CallbackGate updateGate = new CallbackGate(null);

  public InputFlowConnector(Regulator v, AgentMember w)
  {
    regulator = v;
    // Calls the instance ResolveTraceName declared below, which hides the base static one and
    // attaches the member; this happens before the regulator learns of the link.
    ResolveTraceName(w);
    regulator.AddOutboundItem(this);
  }

  /// <summary>
  /// Stores the member and, if it is not null, registers the release callback, the entity-left
  /// handler, the population-changed handler and this link, then caches the member's current
  /// population for OnPopulationChanged.
  /// </summary>
  internal new void ResolveTraceName(AgentMember v)
  {
    agentMember = v;
    if (agentMember != null)
    {
      agentMember.A(this, ReleaseCallback);
      agentMember.@as().A(GetEntityLeftHandler());
      agentMember.A(GetPopulationChangedHandler());
      agentMember.A(this);
      population = agentMember.bj();
    }
  }

  /// <summary>
  /// These new members hide base members of the same names: calls through a FlowConstraintBase
  /// reference still reach the base versions, while calls on this type return the regulator, the
  /// member, isActive and the regulator's sole unit.
  /// </summary>
  public new Regulator SetVolumeLimitUnbounded()
  {
    return regulator;
  }

  public new AgentMember GetEffectiveVolumeFlow()
  {
    return agentMember;
  }

  protected override double EntityDensity => agentMember.br();

  protected override void OnConstrainingVolumeFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)SetVolumeLimitUnbounded())?.aS().TraceFlag ?? false)
    {
      // The base static ResolveTraceName must be qualified because the instance method here hides
      // it; the old value prints as a resource string when none was set.
      string message = string.Format(StringResources.ask(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        GetEffectiveVolumeFlow()?.HierarchicalName,
        FlowConstraintBase.ResolveTraceName(GetEffectiveVolumeFlow()),
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)SetVolumeLimitUnbounded()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnConstrainingWeightFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)SetVolumeLimitUnbounded())?.aS().TraceFlag ?? false)
    {
      string message = string.Format(StringResources.asL(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        GetEffectiveVolumeFlow()?.HierarchicalName,
        FlowConstraintBase.ResolveTraceName(GetEffectiveVolumeFlow()),
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)SetVolumeLimitUnbounded()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnConstraintChanged()
  {
    if (regulator != null)
    {
      regulator.HandleOutboundStarted(this);
    }
  }

  protected override void OnStarvingVolumeFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)SetVolumeLimitUnbounded())?.aS().TraceFlag ?? false)
    {
      string message = string.Format(StringResources.asl(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        GetEffectiveVolumeFlow()?.HierarchicalName,
        FlowConstraintBase.ResolveTraceName(GetEffectiveVolumeFlow()),
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)SetVolumeLimitUnbounded()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnStarvingWeightFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)SetVolumeLimitUnbounded())?.aS().TraceFlag ?? false)
    {
      string message = string.Format(StringResources.asM(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        GetEffectiveVolumeFlow()?.HierarchicalName,
        FlowConstraintBase.ResolveTraceName(GetEffectiveVolumeFlow()),
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)SetVolumeLimitUnbounded()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnStarvationChanged()
  {
    if (agentMember != null)
    {
      agentMember.B(this);
    }
  }

  /// <summary>
  /// Once Release has cleared the member, rates are no longer recomputed, so
  /// UpdateDonorAndReceiverRates can use agentMember without a null check.
  /// </summary>
  protected override bool DoUpdateCurrentRates => agentMember != null;

  protected override void UpdateDonorAndReceiverRates()
  {
    regulator.HandleOutboundStarted(this);
    // GetCurrentWeightRate returns the base's receiverRate, derived from the volume limits; the
    // member's follow-up call happens only if the member is not on its free list and A accepts the
    // rate.
    if (!agentMember.IsAgentPopulationMemberOnFreeList && agentMember.A(this, GetCurrentWeightRate()))
    {
      agentMember?.a(this);
    }
  }

  /// <summary>
  /// Passes true, so the connector is left with isActive true after this release.
  /// </summary>
  static void HandleReleaseRequest(object v, AgentPopulationObserver w)
  {
    (v as InputFlowConnector).Release(true);
  }

  private EventHandler<EntityLeftArgs> GetEntityLeftHandler()
  {
    if (entityLeftHandler == null)
    {
      entityLeftHandler = OnEntityLeft;
    }
    return entityLeftHandler;
  }

  private EventHandler<AgentMember.PopulationChangedArgs> GetPopulationChangedHandler()
  {
    if (populationChangedHandler == null)
    {
      populationChangedHandler = OnPopulationChanged;
    }
    return populationChangedHandler;
  }

  public new bool HasConstraint()
  {
    return isActive;
  }

  public void SetActive(bool v)
  {
    isActive = v;
  }

  /// <summary>
  /// Returns at once if already detached. Constraints are reset while the member and regulator are
  /// still attached, so the resulting zero rates reach both. The handlers are then removed using
  /// the same cached delegates that ResolveTraceName added.
  /// </summary>
  internal void Release(bool v = false)
  {
    if (agentMember == null)
    {
      return;
    }
    ResetConstraints();
    if (agentMember != null)
    {
      ((AgentPopulationObserver)agentMember).A(this);
      agentMember.@as().a(GetEntityLeftHandler());
      agentMember.a(GetPopulationChangedHandler());
      agentMember.b(this);
    }
    SetActive(v);
    regulator?.RemoveOutboundItem(this);
    regulator = null;
    agentMember = null;
  }

  public void ProcessPendingUpdate()
  {
    if (agentMember != null)
    {
      using CallbackGate.guf _ = updateGate.b();
      AgentMember member = agentMember;
      member.bW();
      if (member.Cj())
      {
        member.@as().A((AssociatedObject)member);
      }
    }
  }

  public new AgentMember AcquireStarvationLock()
  {
    return regulator.SoleCurrentUnit();
  }

  public bool HasPositiveCapacity()
  {
    return regulator.ComputeInflowTotal() > 0.0;
  }

  void OnEntityLeft(object sender, EntityLeftArgs w)
  {
    // The link is kept only when all four conditions hold; with no member attached, Release
    // returns without effect.
    if (agentMember != null && agentMember.CI() && agentMember.aV().j() == 0.0 && !updateGate.A())
    {
      return;
    }
    Release(false);
  }

  void OnPopulationChanged(object sender, AgentMember.PopulationChangedArgs w)
  {
    // The first event, with no population cached, only records it; a later event naming a
    // different population releases the link with isActive false.
    if (population != null && population != w.A())
    {
      Release();
    }
    else
    {
      population = w.A();
    }
  }
}
