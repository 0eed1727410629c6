/*
 * Exposes a continuous simulation state as a model value: StateRunSpaceHost creates one
 * ContinuousState per evaluation context, and that object forwards almost every read and write to
 * its ContinuousStateStore. Time-dependent queries and updates pass the current clock time from
 * ClockAccess.Current(). Most setters then raise a Value change notification so listeners see the
 * new amounts. The solver-facing overrides use the private StateIndex numbering to choose which
 * stored quantity answers a crossing, rate, parameter or snapshot request.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using EvaluationResult = App.Elements.ElementRunSpace;
using ModelValue = App.Model.StateRunSpace;

namespace Runtime.States
{
    class StateRunSpaceHost : Curves.StateRunSpaceProvider
    {
        public StateRunSpaceHost(StateDefinitionSource definition, Numeric.HostOptions options) : base(definition, options)
        {

        }

        /// <summary>
        /// Each call builds a separate ContinuousState bound to the given context, with this host
        /// passed as its definition.
        /// </summary>
        public override global::App.Model.StateRunSpace CreateStateRunSpace(global::App.Elements.ElementRunSpace context)
        {
            return new CollectionWrappers.ContinuousState(this, context);
        }

    }    
}

namespace CollectionWrappers
{
    using Licensing;
    using ProcessSteps;
    using Factories;
    using Numeric;
    using Statistics;
    using App.Modeling;
    using Harvesting;
    using AldaLix;

    /// <summary>
    /// Wraps ContinuousStateStore; values are read and written at the current clock time.
    /// </summary>
    public class ContinuousState : ValueElement<StateOwner, StateData>
    {        
        internal ContinuousState(ModelItem stateDefinition, EvaluationResult context) : base(stateDefinition, context)
        {
           
        }

        /// <summary>
        /// The store is reset after the base copy, so a copied state starts with a fresh store
        /// rather than carrying over its run-time amounts.
        /// </summary>
        protected override void CopyFromCore(ModelValue templateRunSpace)
        {
            base.CopyFromCore(templateRunSpace);
            ContinuousStateStore.Reset();
        }

        public void SetAmount(AgVector amount)
        {
            SetAmountChecked(amount, true);
        }

        /// <summary>
        /// The check flag goes straight to the store; SetAmount always passes true.
        /// </summary>
        public void SetAmountChecked(AgVector amount, bool check)
        {
            ContinuousStateStore.SetAmount(amount, check, ClockAccess.Current().GetTime());
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        public void SetAmountFromSource(BaVector source)
        {
            ContinuousStateStore.SetAmountFromSource(source, ClockAccess.Current().GetTime());
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        /// <summary>
        /// Orders two states by inflow first and uses reserve only to break an exact tie. Although
        /// named opVel, the first value is this instance's own inflow. Example: inflows 3 and 2
        /// give true whatever the reserves; inflows 3 and 3 with reserves 5 and 2 also give true.
        /// </summary>
        public bool IsAheadOf(ContinuousState other)
        {
            double opVel = Inflow();
            double myVel = other.Inflow();

            if (opVel != myVel)
            {
                return opVel > myVel;
            }

            return Reserve() > other.Reserve();
        }

        /// <summary>
        /// Uses exact double equality on both inflow and reserve, so values that differ only by
        /// rounding count as different.
        /// </summary>
        public bool IsEquivalentTo(ContinuousState other)
        {
            if (Inflow() != other.Inflow())
            {
                return false;
            }

            return Reserve() == other.Reserve();
        }

        public double CurrentLevel()
        {
            return ContinuousStateStore.GetCurrentLevel(ClockAccess.Current().GetTime());
        }

        public void SetCurrentLevel(double value)
        {
            ContinuousStateStore.SetCurrentLevel(value, ClockAccess.Current().GetTime());
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        public double CurrentRate()
        {
            return ContinuousStateStore.GetCurrentRate(ClockAccess.Current().GetTime());
        }

        public double Inflow()
        {
            return ContinuousStateStore.GetInflow(ClockAccess.Current().GetTime());
        }

        public void SetInflow(double value)
        {
            ApplyInflow(value);
        }

        /// <summary>
        /// The store is written, and a change raised, only when the inflow actually differs from
        /// the value at the current time, so setting the same value again triggers no notification.
        /// </summary>
        internal void ApplyInflow(double value)
        {
            double simTime = ClockAccess.Current().GetTime();
            if (ContinuousStateStore.GetInflow(simTime) != value)
            {
                ContinuousStateStore.SetInflow(value, simTime);
                base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
            }
        }

        public double Capacity()
        {
            return ContinuousStateStore.GetCapacity();
        }

        public double Outflow()
        {
            return ContinuousStateStore.GetOutflow(ClockAccess.Current().GetTime());
        }

        public double Volume()
        {
            return ContinuousStateStore.GetVolume(ClockAccess.Current().GetTime());
        }

        public double Ceiling()
        {
            return ContinuousStateStore.GetCeiling();
        }

        public void SetVolume(double value)
        {
            ContinuousStateStore.SetVolume(value, ClockAccess.Current().GetTime());
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        /// <summary>
        /// Protected so that IsAheadOf and IsEquivalentTo can read it on another instance without
        /// making it public.
        /// </summary>
        protected double Reserve()
        {
            return ContinuousStateStore.GetReserve();
        }

        public AgVector Profile()
        {
            return ContinuousStateStore.GetProfile();
        }

        public AgVector CurrentProfile()
        {
            return ContinuousStateStore.GetProfileAt(ClockAccess.Current().GetTime());
        }

        public Quaternion Orientation()
        {
            return ContinuousStateStore.GetOrientation();
        }

        public Quaternion OrientationAt(double time)
        {
            return ContinuousStateStore.GetOrientationAt(time);
        }

        public double Available()
        {
            return ContinuousStateStore.GetAvailable();
        }

        public double Demand()
        {
            return ContinuousStateStore.GetDemand();
        }

        /// <summary>
        /// The store's base profile is turned into an AgVector with AgVector.From before it is
        /// returned.
        /// </summary>
        public AgVector BaseProfile()
        {
            return AgVector.From(ContinuousStateStore.GetBaseProfile());
        }

        /// <summary>
        /// Unlike the amount and level setters, neither profile setter raises a change
        /// notification.
        /// </summary>
        public void SetProfile(AgVector profile)
        {
            ContinuousStateStore.SetProfile(profile);
        }

        public void SetProfileFromSource(BaVector source)
        {
            ContinuousStateStore.SetProfileFromSource(source, ClockAccess.Current().GetTime());
        }

        /// <summary>
        /// Inflow, outflow and volume are written in that order, then a single change is raised for
        /// all three.
        /// </summary>
        public void SetAllLevels(double inflow, double outflow, double volume)
        {
            ContinuousStateStore.SetInflow(inflow, ClockAccess.Current().GetTime());
            ContinuousStateStore.SetOutflow(outflow, ClockAccess.Current().GetTime());
            ContinuousStateStore.SetVolume(volume, ClockAccess.Current().GetTime());
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        /// <summary>
        /// The amount is normalized first; the length returned through the out parameter is
        /// discarded. When the normalized X is NaN the stored amount is left as it was, but inflow,
        /// outflow, volume and profile are still written. The profile is applied with the inverse
        /// of check.
        /// </summary>
        public void ApplyProfileState(AgVector amount, bool check, double inflow, double outflow, double volume, AgVector profile)
        {
            double dummy = 0.0;
            AgVector rspeed = amount.Normalized(out dummy);

            if (!Double.IsNaN(rspeed.X))
            {
                ContinuousStateStore.SetAmount(rspeed, check, ClockAccess.Current().GetTime());
            }
            ContinuousStateStore.SetInflow(inflow, ClockAccess.Current().GetTime());
            ContinuousStateStore.SetOutflow(outflow, ClockAccess.Current().GetTime());
            ContinuousStateStore.SetVolume(volume, ClockAccess.Current().GetTime());
            ContinuousStateStore.ApplyProfile(profile, ClockAccess.Current().GetTime(), !check);
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        /// <summary>
        /// Writes the current level without raising a change notification, unlike SetCurrentLevel.
        /// </summary>
        public void ApplyStart(double value)
        {
            ContinuousStateStore.SetCurrentLevel(value, ClockAccess.Current().GetTime());
        }

        /// <summary>
        /// The value goes to the store through SetInflow, and no change notification is raised.
        /// </summary>
        public void SetReserve(double value)
        {
            ContinuousStateStore.SetInflow(value, ClockAccess.Current().GetTime());
        }

        public void SetRates(double first, double second)
        {
            ContinuousStateStore.SetRates(first, second, ClockAccess.Current().GetTime());
        }

        /// <summary>
        /// Raises the same Value change the setters raise, for use after writes that raise none of
        /// their own.
        /// </summary>
        public void NotifyChanged()
        {
            base.RaiseChanged(ModelValue.ChangeKind.Value, -1);
        }

        /// <summary>
        /// Sets the level and then reports the difference from the previous level to the store.
        /// Example: level 4 and value 10 set the level to 10 and pass 6 to ApplyLevelChange.
        /// </summary>
        public void AdjustVolume(double value)
        {
            double current = ContinuousStateStore.GetCurrentLevel(ClockAccess.Current().GetTime());
            ContinuousStateStore.SetCurrentLevel(value, ClockAccess.Current().GetTime());
            ContinuousStateStore.ApplyLevelChange(value - current);
        }

        /// <summary>
        /// Indices used by the solver-facing overrides below. Level is -1, and the remaining
        /// entries run from 0 to 8.
        /// </summary>
        private enum StateIndex
        {
            Level = -1,
            Inflow = 0,
            Reserve = 1,
            Ceiling = 2,
            Available = 3,
            BaseRate = 4,
            Demand = 5,
            ProfileX = 6,
            ProfileY = 7,
            ProfileZ = 8
        }

        /// <summary>
        /// Only Level and Inflow have crossing times; any other index returns -1.
        /// </summary>
        public override double GetTimeUntilCross(int index, double priorValue, CrossDirection direction)
        {
            if (index == (int)StateIndex.Level)
            {
                 return ContinuousStateStore.GetTimeUntilLevelCross(priorValue, direction, ClockAccess.Current().GetTime());
            }
            if (index == (int)StateIndex.Inflow)
            {
                return ContinuousStateStore.GetTimeUntilInflowCross(priorValue, direction, ClockAccess.Current().GetTime());
            }
            return -1;
        }

        public double ComputeShare(ContinuousState other, double value)
        {
            return ContinuousStateStore.ComputeShare(other.ContinuousStateStore, value, ClockAccess.Current().GetTime());
        }

        public BaVector Source()
        {
            return ContinuousStateStore.GetSource(ClockAccess.Current().GetTime());
        }

        /// <summary>
        /// Always returns the current level, whatever column is asked for.
        /// </summary>
        public override object TableValue(IStatisticsSettings columnKey)
        {
            return ContinuousStateStore.GetCurrentLevel(ClockAccess.Current().GetTime());
        }

        /// <summary>
        /// The value must be a boxed double; unboxing any other type, such as a boxed int, throws
        /// InvalidCastException.
        /// </summary>
        public override void SetTableValue(object value, IStatisticsSettings columnKey)
        {
            ContinuousStateStore.SetCurrentLevel((double)value, ClockAccess.Current().GetTime());
        }

        /// <summary>
        /// Level, Inflow and the three profile axes count as continuous; Reserve, Ceiling,
        /// Available, BaseRate, Demand and unknown indices do not.
        /// </summary>
        public override bool IsContinuous(int state)
        {
            switch ((StateIndex)state)
            {
                case StateIndex.Level:
                case StateIndex.Inflow:
                case StateIndex.ProfileX:
                case StateIndex.ProfileY:
                case StateIndex.ProfileZ:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Names which parameter of each continuous state is its rate: parameter 0 for Level and
        /// the profile axes, parameter 1 for Inflow. Every other state gives false.
        /// </summary>
        public override bool IsRateParameter(int state, int parameter)
        {
            switch ((StateIndex)state)
            {
                case StateIndex.Level:
                    return parameter == 0;

                case StateIndex.Inflow:
                    return (parameter == 1);

                case StateIndex.ProfileX:
                case StateIndex.ProfileY:
                case StateIndex.ProfileZ:
                    if (parameter == 0)
                    {
                        return true;
                    }
                    return false;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Level changes at the inflow rate and Inflow at the outflow rate. Each profile axis
        /// changes at inflow times that axis of the profile; for example, inflow 2 with profile X
        /// of 0.5 gives 1.0 for ProfileX.
        /// </summary>
        public override double GetRateValue(int state)
        {
            switch ((StateIndex)state)
            {
                case StateIndex.Level:
                    return Inflow();

                case StateIndex.Inflow:
                    return Outflow();

                case StateIndex.ProfileX:
                    return Inflow() * Profile().X;

                case StateIndex.ProfileY:
                    return Inflow() * Profile().Y;

                case StateIndex.ProfileZ:
                    return Inflow() * Profile().Z;

                default:
                    return base.GetRateValue(state);
            }
        }

        /// <summary>
        /// Inflow and Ceiling assignments are handled here and return false; the Ceiling index is
        /// routed to SetVolume. All other indices are passed to the base class.
        /// </summary>
        protected override bool AssignParameterCore(int state, double value)
        {
            switch ((StateIndex)state)
            {
                case StateIndex.Inflow:
                    SetInflow(value);
                    return false;

                case StateIndex.Ceiling:
                    SetVolume(value);
                    return false;

                default:
                    return base.AssignParameterCore(state, value);
            }
        }

        /// <summary>
        /// Brings the store up to the current clock time.
        /// </summary>
        internal void RefreshState()
        {
            ContinuousStateStore.Refresh(ClockAccess.Current().GetTime());
        }

        internal void ResetState()
        {
            ContinuousStateStore.Reset();
        }

        /// <summary>
        /// Comes straight from the store; GetStateSnapshot compares it with the current time to set
        /// updatesSelf.
        /// </summary>
        public override double TimeOfNextImplicitStateChange
        {
            get
            {
                return ContinuousStateStore.GetNextChangeTime();
            }
        }

        /// <summary>
        /// The time is read once, so every value in a snapshot refers to the same instant.
        /// </summary>
        internal override UndefinedDimensions GetStateSnapshot(int index)
        {
            var simTime = ClockAccess.Current().GetTime();
            switch ((StateIndex)index)
            {
                case StateIndex.Level:
                    // Arguments are the time, current level, final level, inflow and reserve;
                    // updatesSelf holds only while the next change time is still ahead.
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetCurrentLevel(simTime), ContinuousStateStore.GetFinalLevel(), ContinuousStateStore.GetInflow(simTime), ContinuousStateStore.GetReserve(), updatesSelf: simTime < ContinuousStateStore.GetNextChangeTime());
                case StateIndex.Inflow:
                    // The reserve goes into the fourth argument only before the next change time;
                    // from that time on it is 0.
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetInflow(simTime), ContinuousStateStore.GetCapacity(), simTime < ContinuousStateStore.GetNextChangeTime() ? ContinuousStateStore.GetReserve() : 0, 0, updatesSelf: false);
                case StateIndex.Reserve:
                    // Reserve and the following stored quantities pass the same value twice, with
                    // zero for both later arguments and updatesSelf false.
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetReserve(), ContinuousStateStore.GetReserve(), 0, 0, updatesSelf: false);
                case StateIndex.Ceiling:
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetCeiling(), ContinuousStateStore.GetCeiling(), 0, 0, updatesSelf: false);
                case StateIndex.Available:
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetAvailable(), ContinuousStateStore.GetAvailable(), 0, 0, updatesSelf: false);
                case StateIndex.BaseRate:
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetBaseRate(), ContinuousStateStore.GetBaseRate(), 0, 0, updatesSelf: false);
                case StateIndex.Demand:
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetDemand(), ContinuousStateStore.GetDemand(), 0, 0, updatesSelf: false);
                case StateIndex.ProfileX:
                    // Each profile axis maps the level into space as origin plus profile component
                    // times level, and scales inflow and reserve by the same component. Example:
                    // origin X 1, profile X 0.5 and level 4 give 3 for the first value. The Y and
                    // Z cases below repeat this pattern on their own axis.
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetOrigin().X + (ContinuousStateStore.GetProfile().X * ContinuousStateStore.GetCurrentLevel(simTime)), ContinuousStateStore.GetOrigin().X + (ContinuousStateStore.GetProfile().X * ContinuousStateStore.GetFinalLevel()), ContinuousStateStore.GetProfile().X * ContinuousStateStore.GetInflow(simTime), ContinuousStateStore.GetProfile().X * ContinuousStateStore.GetReserve(), updatesSelf: simTime < ContinuousStateStore.GetNextChangeTime());
                case StateIndex.ProfileY:
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetOrigin().Y + (ContinuousStateStore.GetProfile().Y * ContinuousStateStore.GetCurrentLevel(simTime)), ContinuousStateStore.GetOrigin().Y + (ContinuousStateStore.GetProfile().Y * ContinuousStateStore.GetFinalLevel()), ContinuousStateStore.GetProfile().Y * ContinuousStateStore.GetInflow(simTime), ContinuousStateStore.GetProfile().Y * ContinuousStateStore.GetReserve(), updatesSelf: simTime < ContinuousStateStore.GetNextChangeTime());
                case StateIndex.ProfileZ:
                    return new UndefinedDimensions(simTime, ContinuousStateStore.GetOrigin().Z + (ContinuousStateStore.GetProfile().Z * ContinuousStateStore.GetCurrentLevel(simTime)), ContinuousStateStore.GetOrigin().Z + (ContinuousStateStore.GetProfile().Z * ContinuousStateStore.GetFinalLevel()), ContinuousStateStore.GetProfile().Z * ContinuousStateStore.GetInflow(simTime), ContinuousStateStore.GetProfile().Z * ContinuousStateStore.GetReserve(), updatesSelf: simTime < ContinuousStateStore.GetNextChangeTime());
                default:
                    return base.GetStateSnapshot(index);
            }
        }
    }
}
