/*
 * Holds two pairs of flow limits for a link, constraining and starving, each set as a volume or a
 * weight, and turns them into two current rates. Every setter stores the new value, calls a
 * derived-class hook with the old and new values, recomputes the rates and then notifies the
 * derived class. Volume and weight limits convert into each other through the derived class's
 * EntityDensity, and the tighter limit wins. Starving changes can be held back while a starvation
 * lock is held. Once ResetConstraints has run, all setters are ignored.
 */
using System;
using Extensibility;
using Publishing;
using Q;
using u;
using AgentMember = App.Containers.TravelingEntity;

namespace App.Utilities;

/// <summary>
/// Represents the base class for flow links that hold constraining and starving flow limits.
/// </summary>
public abstract class FlowConstraintBase
{
  /// <summary>
  /// Set only by ResetConstraints and never cleared here, so once true every setter returns at once
  /// and no limit can be applied again on this instance.
  /// </summary>
  bool isReset;
  /// <summary>
  /// Null means no limit has been set, which differs from unbounded (positive infinity); when both
  /// limits in a pair are null, the effective-flow getters return 0.
  /// </summary>
  double? constrainingVolumeFlow;
  double? constrainingWeightFlow;
  /// <summary>
  /// Created on first use by GetStarvationGate, so a link that never locks starvation never
  /// allocates a gate.
  /// </summary>
  CallbackGate starvationGate;
  double? starvingVolumeFlow;
  double? starvingWeightFlow;
  /// <summary>
  /// The smaller of the effective starving and constraining weight flows, returned by
  /// GetCurrentVolumeRate.
  /// </summary>
  double donorRate;
  /// <summary>
  /// The smaller of the effective starving and constraining volume flows, returned by
  /// GetCurrentWeightRate.
  /// </summary>
  double receiverRate;

  /// <summary>
  /// Gets the entity density associated with the fluid entity inside of the implementing class.
  /// </summary>
  protected abstract double EntityDensity { get; }
  /// <summary>
  /// Informs the derived class to recalculate the current donor and receiver rates that are to be used in the simulation.
  /// </summary>
  protected abstract void UpdateDonorAndReceiverRates();

  protected abstract void OnConstraintChanged();

  protected abstract void OnStarvationChanged();

  /// <summary>
  /// Receives the previous value, null if none was set, and the new value; it runs before the rates
  /// are recomputed.
  /// </summary>
  protected abstract void OnConstrainingVolumeFlow(double? previousFlow, double newFlow);

  protected abstract void OnConstrainingWeightFlow(double? previousFlow, double newFlow);

  protected abstract void OnStarvingVolumeFlow(double? previousFlow, double newFlow);

  protected abstract void OnStarvingWeightFlow(double? previousFlow, double newFlow);
  /// <summary>
  /// Gets the name of the run space that holds an agent member, for use in trace output.
  /// </summary>
  protected static string ResolveTraceName(AgentMember v)
  {
    // Tries three run spaces in turn and keeps the first that is not null; a null member skips all
    // three and falls back to a resource string.
    ElementRunSpaceBase runSpace = v?.bj();
    if (runSpace == null)
    {
      runSpace = v?.bl();
      if (runSpace == null)
      {
        runSpace = v?.bg();
      }
    }
    return runSpace?.HierarchicalName ?? StringResources.ash();
  }
  /// <summary>
  /// Sets the constraining value on the volumetric flow for the donor or receiver.
  /// </summary>
  public void SetVolumeLimit(double v)
  {
    if (isReset)
    {
      return;
    }
    // A null current value always differs from v, so the first call always applies; the order is
    // hook with the old value, rate recompute, then OnConstraintChanged.
    if (constrainingVolumeFlow != v)
    {
      double? z = constrainingVolumeFlow;
      constrainingVolumeFlow = v;
      OnConstrainingVolumeFlow(z, v);
      UpdateCurrentRates();
      OnConstraintChanged();
    }
  }

  public void SetVolumeLimitUnbounded()
  {
    if (isReset)
    {
      return;
    }
    double? x = constrainingVolumeFlow;
    // Any infinity counts as already unbounded, so negative infinity is left as it is; a null or
    // finite value is replaced with positive infinity.
    if (!x.HasValue || !double.IsInfinity(x.Value))
    {
      double? z = constrainingVolumeFlow;
      constrainingVolumeFlow = double.PositiveInfinity;
      OnConstrainingVolumeFlow(z, double.PositiveInfinity);
      UpdateCurrentRates();
      OnConstraintChanged();
    }
  }

  public double GetEffectiveVolumeFlow()
  {
    if (constrainingVolumeFlow.HasValue && constrainingWeightFlow.HasValue)
    {
      // Converts the weight limit to volume by dividing by density and keeps the tighter limit:
      // volume 10, weight 30 and density 2 give min(10, 15) = 10. An unbounded limit stays
      // infinite through the division.
      return Math.Min(constrainingVolumeFlow.Value, constrainingWeightFlow.Value / EntityDensity);
    }
    if (constrainingVolumeFlow.HasValue)
    {
      return constrainingVolumeFlow.Value;
    }
    if (constrainingWeightFlow.HasValue)
    {
      return constrainingWeightFlow.Value / EntityDensity;
    }
    // With no limit set the result is 0, not infinity, so UpdateCurrentRates then produces a zero
    // rate.
    return 0.0;
  }
  /// <summary>
  /// Sets the constraining value on the weight flow for the donor or receiver.
  /// </summary>
  public void SetWeightLimit(double v)
  {
    if (isReset)
    {
      return;
    }
    if (constrainingWeightFlow != v)
    {
      double? z = constrainingWeightFlow;
      constrainingWeightFlow = v;
      OnConstrainingWeightFlow(z, v);
      UpdateCurrentRates();
      OnConstraintChanged();
    }
  }

  public void SetWeightLimitUnbounded()
  {
    if (isReset)
    {
      return;
    }
    double? x = constrainingWeightFlow;
    if (!x.HasValue || !double.IsInfinity(x.Value))
    {
      double? z = constrainingWeightFlow;
      constrainingWeightFlow = double.PositiveInfinity;
      OnConstrainingWeightFlow(z, double.PositiveInfinity);
      UpdateCurrentRates();
      OnConstraintChanged();
    }
  }

  public double GetEffectiveWeightFlow()
  {
    if (constrainingWeightFlow.HasValue && constrainingVolumeFlow.HasValue)
    {
      // Mirrors GetEffectiveVolumeFlow but multiplies by density: weight 30, volume 10 and density
      // 2 give min(30, 20) = 20.
      return Math.Min(constrainingWeightFlow.Value, constrainingVolumeFlow.Value * EntityDensity);
    }
    if (constrainingWeightFlow.HasValue)
    {
      return constrainingWeightFlow.Value;
    }
    if (constrainingVolumeFlow.HasValue)
    {
      return constrainingVolumeFlow.Value * EntityDensity;
    }
    return 0.0;
  }

  public bool HasConstraint()
  {
    if (!constrainingVolumeFlow.HasValue)
    {
      return constrainingWeightFlow.HasValue;
    }
    return true;
  }

  private CallbackGate GetStarvationGate()
  {
    if (starvationGate == null)
    {
      starvationGate = new CallbackGate(new Action(OnStarvationGateReleased));
    }
    return starvationGate;
  }
  /// <summary>
  /// Disables the normal handling of starving events until the returned object is disposed.
  /// </summary>
  public IDisposable AcquireStarvationLock()
  {
    return (IDisposable)GetStarvationGate().b();
  }

  private void NotifyStarvationChanged()
  {
    // While the gate's A() is true, the recompute is skipped here; the gate was built with
    // OnStarvationGateReleased, which runs the same ApplyStarvationChange.
    if (starvationGate != null && starvationGate.A())
    {
      return;
    }
    ApplyStarvationChange();
  }

  private void ApplyStarvationChange()
  {
    UpdateCurrentRates();
    OnStarvationChanged();
  }
  /// <summary>
  /// Sets the constraining value on the volumetric flow for fluid that requested starving.
  /// </summary>
  public void SetStarvingVolumeLimit(double v)
  {
    if (isReset)
    {
      return;
    }
    // Starving setters follow the same steps as the constraining ones but go through
    // NotifyStarvationChanged, so a held starvation lock can defer the recompute.
    if (starvingVolumeFlow != v)
    {
      double? y = starvingVolumeFlow;
      starvingVolumeFlow = v;
      OnStarvingVolumeFlow(y, v);
      NotifyStarvationChanged();
    }
  }

  public void SetStarvingVolumeUnbounded()
  {
    if (isReset)
    {
      return;
    }
    double? x = starvingVolumeFlow;
    if (!x.HasValue || !double.IsInfinity(x.Value))
    {
      double? num = starvingVolumeFlow;
      starvingVolumeFlow = double.PositiveInfinity;
      OnStarvingVolumeFlow(num, double.PositiveInfinity);
      NotifyStarvationChanged();
    }
  }

  public double GetEffectiveStarvingVolumeFlow()
  {
    if (starvingVolumeFlow.HasValue && starvingWeightFlow.HasValue)
    {
      return Math.Min(starvingVolumeFlow.Value, starvingWeightFlow.Value / EntityDensity);
    }
    if (starvingVolumeFlow.HasValue)
    {
      return starvingVolumeFlow.Value;
    }
    if (starvingWeightFlow.HasValue)
    {
      return starvingWeightFlow.Value / EntityDensity;
    }
    return 0.0;
  }
  /// <summary>
  /// Sets the constraining value on the weight flow for fluid that requested starving.
  /// </summary>
  public void SetStarvingWeightLimit(double v)
  {
    if (isReset)
    {
      return;
    }
    if (starvingWeightFlow != v)
    {
      double? y = starvingWeightFlow;
      starvingWeightFlow = v;
      OnStarvingWeightFlow(y, v);
      NotifyStarvationChanged();
    }
  }

  public void SetStarvingWeightUnbounded()
  {
    if (isReset)
    {
      return;
    }
    double? x = starvingWeightFlow;
    if (!x.HasValue || !double.IsInfinity(x.Value))
    {
      double? num = starvingWeightFlow;
      starvingWeightFlow = double.PositiveInfinity;
      OnStarvingWeightFlow(num, double.PositiveInfinity);
      NotifyStarvationChanged();
    }
  }

  public double GetEffectiveStarvingWeightFlow()
  {
    if (starvingWeightFlow.HasValue && starvingVolumeFlow.HasValue)
    {
      return Math.Min(starvingWeightFlow.Value, starvingVolumeFlow.Value * EntityDensity);
    }
    if (starvingWeightFlow.HasValue)
    {
      return starvingWeightFlow.Value;
    }
    if (starvingVolumeFlow.HasValue)
    {
      return starvingVolumeFlow.Value * EntityDensity;
    }
    return 0.0;
  }

  protected bool HasStarvingConstraint()
  {
    if (!starvingVolumeFlow.HasValue)
    {
      return starvingWeightFlow.HasValue;
    }
    return true;
  }

  /// <summary>
  /// With all four limits cleared, every effective flow is 0 and both rates become 0; the derived
  /// classes call this while still linked, so those zero rates are still reported.
  /// </summary>
  protected void ResetConstraints()
  {
    isReset = true;
    constrainingWeightFlow = null;
    constrainingVolumeFlow = null;
    starvingWeightFlow = null;
    starvingVolumeFlow = null;
    UpdateCurrentRates();
  }

  public double GetCurrentVolumeRate()
  {
    return donorRate;
  }

  public double GetCurrentWeightRate()
  {
    return receiverRate;
  }

  /// <summary>
  /// A derived class returns false to skip recomputing, which leaves both rates at their last
  /// values.
  /// </summary>
  protected virtual bool DoUpdateCurrentRates => true;

  private void UpdateCurrentRates()
  {
    if (!DoUpdateCurrentRates)
    {
      return;
    }
    bool dirty = false;
    // Starving and constraining limits combine by minimum: an unbounded starving weight and a
    // constraining weight of 20 give 20, while a starving limit that was never set counts as 0 and
    // forces the rate to 0.
    double rawDonorMovementRate = Math.Min(GetEffectiveStarvingWeightFlow(), GetEffectiveWeightFlow());
    if (donorRate != rawDonorMovementRate)
    {
      donorRate = rawDonorMovementRate;
      dirty = true;
    }
    double receiveRate = Math.Min(GetEffectiveStarvingVolumeFlow(), GetEffectiveVolumeFlow());
    if (receiverRate != receiveRate)
    {
      receiverRate = receiveRate;
      dirty = true;
    }
    // The derived class is told only when at least one of the two rates actually changed.
    if (dirty)
    {
      UpdateDonorAndReceiverRates();
    }
  }

  protected FlowConstraintBase()
  {
  }

  /// <summary>
  /// Runs when the starvation gate invokes the callback it was built with, and applies the change
  /// that NotifyStarvationChanged did not apply.
  /// </summary>
  private void OnStarvationGateReleased()
  {
    ApplyStarvationChange();
  }
}
