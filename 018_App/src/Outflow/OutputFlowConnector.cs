/*
 * Links an agent member to a regulator as an output flow. At construction it registers with the
 * member and its disconnect callback, attaches itself to a TransferRequest, and registers that
 * request with the regulator. Constraint changes notify the member, and starvation changes tell
 * the regulator the flow ended. Rate updates set the member's rate and then notify the regulator.
 * Disconnect resets the constraints while the link is still in place, then unhooks both ends.
 */
using System;
using App.Processing;
using App.Utilities;
using Extensibility;
using Q;
using u;
using U;
using AgentMember = App.Containers.TravelingEntity;
using AgentPopulationObserver = AgentModel.Agent2;

namespace Outflow;

/// <summary>
/// Represents an output flow link between an agent member and a regulator.
/// </summary>
public class OutputFlowConnector : FlowConstraintBase
{
  /// <summary>
  /// Shared static callback; the member passes the connector back, which then disconnects and asks
  /// the regulator to ensure a request.
  /// </summary>
  private static readonly Action<object, AgentPopulationObserver> DisconnectCallback = new Action<object, AgentPopulationObserver>(HandleDisconnectRequest);

  Regulator regulator;
  AgentMember agentMember;

  public OutputFlowConnector(AgentMember v, Regulator w, TransferRequest x)
  {
    regulator = w;
    agentMember = v;
    agentMember.A(this);
    agentMember.A(this, DisconnectCallback);
    // The request refers to this connector before the regulator registers it.
    x.SetOutputConnector(this);
    regulator.RegisterFlow(x, this);
  }

  /// <summary>
  /// These hide base members: here SetVolumeLimitUnbounded returns the member and
  /// GetEffectiveVolumeFlow returns the regulator, the reverse of InputFlowConnector.
  /// </summary>
  internal new AgentMember SetVolumeLimitUnbounded()
  {
    return agentMember;
  }

  internal new Regulator GetEffectiveVolumeFlow()
  {
    return regulator;
  }

  /// <summary>
  /// Hides the base method; it sets no limit and reports the flow as ended only when the member's
  /// aV().j() is exactly 0.
  /// </summary>
  public new void SetWeightLimitUnbounded()
  {
    if (agentMember != null && agentMember.aV().j() == 0.0)
    {
      regulator.OnFlowEnded(this);
    }
  }

  protected override double EntityDensity => agentMember.br();

  protected override void OnConstrainingVolumeFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)GetEffectiveVolumeFlow())?.aS().TraceFlag ?? false)
    {
      // Message arguments are the member name, the member's run-space name, the regulator name,
      // the new value, and the old value or a resource string when none was set.
      string message = string.Format(StringResources.asi(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        ResolveTraceName(SetVolumeLimitUnbounded()),
        GetEffectiveVolumeFlow()?.HierarchicalName,
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)GetEffectiveVolumeFlow()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnConstrainingWeightFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)GetEffectiveVolumeFlow())?.aS().TraceFlag ?? false)
    {
      string message = string.Format(StringResources.asJ(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        ResolveTraceName(SetVolumeLimitUnbounded()),
        GetEffectiveVolumeFlow()?.HierarchicalName,
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)GetEffectiveVolumeFlow()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  /// <summary>
  /// Constraint changes go to the member and starvation changes go to the regulator, the reverse of
  /// InputFlowConnector.
  /// </summary>
  protected override void OnConstraintChanged()
  {
    agentMember?.B(this);
  }

  protected override void OnStarvingVolumeFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)GetEffectiveVolumeFlow())?.aS().TraceFlag ?? false)
    {
      string message = string.Format(StringResources.asj(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        ResolveTraceName(SetVolumeLimitUnbounded()),
        GetEffectiveVolumeFlow()?.HierarchicalName,
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)GetEffectiveVolumeFlow()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnStarvingWeightFlow(double? v, double w)
  {
    if (((ElementRunSpaceBase)GetEffectiveVolumeFlow())?.aS().TraceFlag ?? false)
    {
      string message = string.Format(StringResources.asK(),
        SetVolumeLimitUnbounded()?.HierarchicalName,
        ResolveTraceName(SetVolumeLimitUnbounded()),
        GetEffectiveVolumeFlow()?.HierarchicalName,
        w,
        v?.ToString() ?? StringResources.asI());
      ((ElementRunSpaceBase)GetEffectiveVolumeFlow()).aS().traceMethod((Token)null, ReportKind.Item0, message);
    }
  }

  protected override void OnStarvationChanged()
  {
    if (regulator != null)
    {
      regulator.OnFlowEnded(this);
    }
  }

  protected override void UpdateDonorAndReceiverRates()
  {
    // This class keeps the default DoUpdateCurrentRates, so this runs during Disconnect's reset
    // too. The member gets the volume-derived rate only when it differs from bX(), and the
    // regulator is notified either way.
    if (agentMember != null && !agentMember.IsAgentPopulationMemberOnFreeList && !agentMember.CC() && agentMember.bX() != GetCurrentWeightRate())
    {
      agentMember.G(GetCurrentWeightRate());
      agentMember?.a(this);
    }
    if (regulator != null)
    {
      regulator.OnFlowEnded(this);
    }
  }

  static void HandleDisconnectRequest(object v, AgentPopulationObserver w)
  {
    (v as OutputFlowConnector).Disconnect(true);
  }
  /// <summary>
  /// Detaches this link from the agent member and regulator that it was created for.
  /// </summary>
  public void Disconnect(bool v = true)
  {
    if (agentMember == null)
    {
      return;
    }
    // Resetting while still linked lets the zero rates reach the member and regulator before the
    // flow is unregistered.
    ResetConstraints();
    if (agentMember == null)
    {
      return;
    }
    ((AgentPopulationObserver)agentMember).A(this);
    agentMember.b(this);
    regulator?.UnregisterFlow(this);
    // Both HandleDisconnectRequest and the default argument pass true.
    if (v)
    {
      regulator?.EnsureRequest();
    }
    agentMember = null;
    regulator = null;
  }
}
