/*
 * Defines two state kinds for a traveling entity, one for volume and one for weight. Each creates
 * a run space that holds a level changing at a rate over simulation time. Both run spaces keep the
 * level from going below zero. Reads clamp it to 0, and a negative write is reported to the
 * run-space error handler. Level-crossing queries and rate changes restart a negative level from
 * 0. Parameter changes are forwarded to the run space, cast to TravelingEntity, through
 * FluidValueChanged or WeightValueChanged.
 */
using AgentStatistics;
using AddInContexts;
using App.Containers;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Support;
using Engine;
using Targets;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace AgentModel
{
    /// <summary>
    /// State item for volume; at run time it is represented by the VolumeStateRunSpace built in
    /// CreateStateRunSpace.
    /// </summary>
    internal class VolumeStatistic : ObjectItem
    {
        public VolumeStatistic(PrimaryUnitDefinition representation, StateValueList context)
            : base(representation, context)
        {
        }

        public override StateRunSpace CreateStateRunSpace(ElementRunSpace element)
        {
            return new VolumeStateRunSpace(this, element);
        }    
    }
}

namespace Targets
{
    class VolumeStateRunSpace : AccumulatedValue
    {
        public VolumeStateRunSpace(StateValueProperty runSpace, ElementRunSpace element)
            : base(runSpace, element)
        {
        }

        /// <summary>
        /// Reads the accumulated level at the current simulation time. A negative level such as
        /// -1.5 is returned as 0, so expressions never see a volume below zero.
        /// </summary>
        public override ExpressionValue ExpressionValue
        {
            get
            {
                double value = Value.LevelAt(GetRunSpace().GetTimeSource().GetCurrentTime());

                if (value < 0)
                    return 0;

                return value;
            }
            set
            {
                // A negative assignment is reported to the run space's runtime error handler, with
                // the value and this state's name, before the value is passed to the base setter.
                if (value < 0)
                    GetRunSpace().runtimeErrorHandler(GetRunSpace().GetTimeSource().GetCurrentTime(), null, GetRunSpace().Definition,
                        null, string.Format(ResourceStrings.AttemptedSetVolumeNegativeAmount(),
                            value, Name), null);

                base.ExpressionValue = value;
            }
        }
        
        public override double GetTimeUntilCross(int parameterIndex, double crossingValue, DorvetecEnums.CrossDirection crossDirection)
        {
            // Index -1 asks about the level itself rather than a parameter; only that case gets
            // the zero-floor handling below.
            if (parameterIndex == -1)
            {
                // negative levels are not allowed, so, they are all full (0) or empty (0)
                // as far as crossing values. 
                if (crossingValue < 0)
                    return -1;

                double curTime = GetRunSpace().GetTimeSource().GetCurrentTime();
                // When the level has drifted below zero, it is reset to 0 at the current time and
                // the same rate is reapplied, so the crossing time is measured from 0 rather than
                // from the negative value.
                if (Value.LevelAt(curTime) < 0)
                {
                    var state = Value;
                    state.ResetAt(0, curTime);
                    state.ChangeRate(Value.GetRate(), curTime);
                    return state.TimeToCross(crossingValue, crossDirection, RunSpace.GetTimeSource().GetCurrentTime());
                }
            }

            return base.GetTimeUntilCross(parameterIndex, crossingValue, crossDirection);
        }

        protected override bool AssignParameterCore(int parameterIndex, double parameterValue)
        {
            // Parameter 0 is compared with the current rate, so it is the rate. Assigning the rate
            // the level already has goes to the base class unchanged.
            if (parameterIndex == 0 && parameterValue != Value.GetRate())
            {
                // A rejected rate leaves both level and rate untouched and reports failure with
                // false.
                if (!GetRunSpace().ValidateVolumeRateChange(parameterValue))
                    return false;

                double curTime = GetRunSpace().GetTimeSource().GetCurrentTime();
                // The reset happens before the new rate takes effect. Example: with a level of -2
                // at time 10 and a new rate of 3, the level restarts from 0 at time 10 and reaches
                // 6 at time 12, instead of first making up the deficit of 2.
                if (Value.LevelAt(curTime) < 0)
                    Value.ResetAt(0, curTime);
                Value.ChangeRate(parameterValue, curTime);
                return true;
            }
            return base.AssignParameterCore(parameterIndex, parameterValue);
        }

        protected override void NotifyRunSpaceSubscribersOfChangeCore(StateRunSpace.ChangeKind changeType, int parameterIndex, StateRunSpace.ArrayIndex changeSource)
        {
            // Only parameter value changes are forwarded to the traveling entity; every change
            // kind still reaches the base notification afterwards.
            if (changeType == StateRunSpace.ChangeKind.ParameterValueChange)
                (GetRunSpace() as TravelingEntity).FluidValueChanged(this, parameterIndex);

            base.NotifyRunSpaceSubscribersOfChangeCore(changeType, parameterIndex, changeSource);
        }
    }
}

namespace AgentModel
{
    /// <summary>
    /// State item for weight; at run time it is represented by the WeightStateRunSpace built in
    /// CreateStateRunSpace.
    /// </summary>
    internal class DensityStatistic : ObjectItem
    {
        public DensityStatistic(SecondaryUnitDefinition representation, StateValueList context)
            : base(representation, context)
        {
        }

        public override StateRunSpace CreateStateRunSpace(ElementRunSpace element)
        {
            return new WeightStateRunSpace(this, element);
        }
    }
}

namespace Targets
{
    class WeightStateRunSpace : AccumulatedValue
    {
        public WeightStateRunSpace(StateValueProperty runSpace, ElementRunSpace element)
            : base(runSpace, element)
        {
        }

        /// <summary>
        /// Same zero floor as the volume run space: a negative accumulated weight reads as 0.
        /// </summary>
        public override ExpressionValue ExpressionValue
        {
            get
            {
                double value = Value.LevelAt(GetRunSpace().GetTimeSource().GetCurrentTime());

                if (value < 0)
                    return 0;

                return value;
            }
            set
            {
                // A negative weight is reported with the weight-specific message before reaching
                // the base setter.
                if (value < 0)
                    GetRunSpace().runtimeErrorHandler(GetRunSpace().GetTimeSource().GetCurrentTime(), null, GetRunSpace().Definition,
                        null, string.Format(ResourceStrings.AttemptedSetWeightNegativeAmount(),
                            value, Name), null);

                base.ExpressionValue = value;
            }
        }

        public override double GetTimeUntilCross(int parameterIndex, double crossingValue, DorvetecEnums.CrossDirection crossDirection)
        {
            // Same crossing handling as for volume: a negative target returns -1, and a negative
            // current level is measured from 0.
            if (parameterIndex == -1)
            {
                // negative levels are not allowed, so, they are all full (0) or empty (0)
                // as far as crossing values. 
                if (crossingValue < 0)
                    return -1;

                double curTime = GetRunSpace().GetTimeSource().GetCurrentTime();
                if (Value.LevelAt(curTime) < 0)
                {
                    var state = Value;
                    state.ResetAt(0, curTime);
                    state.ChangeRate(Value.GetRate(), curTime);
                    return state.TimeToCross(crossingValue, crossDirection, RunSpace.GetTimeSource().GetCurrentTime());
                }
            }

            return base.GetTimeUntilCross(parameterIndex, crossingValue, crossDirection);
        }

        protected override bool AssignParameterCore(int parameterIndex, double parameterValue)
        {
            // Rate changes are checked by ValidateWeightRateChange instead of the volume check;
            // otherwise the steps match the volume run space.
            if (parameterIndex == 0 && parameterValue != Value.GetRate())
            {
                if (!GetRunSpace().ValidateWeightRateChange(parameterValue))
                    return false;

                double curTime = GetRunSpace().GetTimeSource().GetCurrentTime();
                if (Value.LevelAt(curTime) < 0)
                    Value.ResetAt(0, curTime);
                Value.ChangeRate(parameterValue, curTime);
                return true;
            }
            return base.AssignParameterCore(parameterIndex, parameterValue);
        }

        protected override void NotifyRunSpaceSubscribersOfChangeCore(StateRunSpace.ChangeKind changeType, int parameterIndex, StateRunSpace.ArrayIndex changeSource)
        {
            // Weight parameter changes go to WeightValueChanged rather than FluidValueChanged.
            if (changeType == StateRunSpace.ChangeKind.ParameterValueChange)
                (GetRunSpace() as TravelingEntity).WeightValueChanged(this, parameterIndex);

            base.NotifyRunSpaceSubscribersOfChangeCore(changeType, parameterIndex, changeSource);
        }
    }
}
