/*
 * StateElement keeps one KinematicState segment, held by reference in the base class, and reads or
 * edits it at the run space's current time. Getters report position, speed, acceleration, duration
 * or the acceleration now. Notifying setters report changes to subscribers with ChangeKind.None
 * and index -1. The Silently setters, and ApplyLevelAtTime, change the segment without notifying
 * anyone. The index constants link parameters to the segment: -1 is the value, 0 the rate, 1 the
 * curvature and 2 the target time. Crossing queries, continuity, rate links and parameter
 * assignment use these indexes.
 */
using System;

namespace App.Bindings
{
    class StateElement : App.Expressions2.ParameterElementBase<KinematicState, MotionStateComparer>
    {
        /// <summary>
        /// The -1 index stands for the value itself, and numbered parameters begin at 0.
        /// </summary>
        private const int ValueIndex = -1;
        private const int RateIndex = 0;
        private const int CurvatureIndex = 1;
        private const int TargetTimeIndex = 2;

        public StateElement(App.Model.StateValueProperty owner, App.Elements.ElementRunSpace stateSimulationContext)
            : base(owner, stateSimulationContext)
        {
        }

        /// <summary>
        /// The kinematic segment this state holds.
        /// </summary>
        private ref KinematicState segment => ref Value;

        /// <summary>
        /// Each access asks the time source again, so several methods copy it into a local to use
        /// one instant for all their segment calls.
        /// </summary>
        private double CurrentTime
        {
            get { return RunSpace.GetTimeSource().GetCurrentTime(); }
        }

        public double ValueAt(StateElement other, double value)
        {
            // Passes the other element's segment and the given value to the segment's catch-up
            // calculation, evaluated at the current time.
            return segment.GetDistanceToCatchUp(other.segment, value, CurrentTime);
        }

        public override double GetTimeUntilCross(int thresholdIndex, double thresholdValue, Dorvetec.DorvetecEnums.CrossDirection crossDirection)
        {
            // Only the value and rate indexes can be crossed; curvature, target time and any other
            // index give -1 in place of a time.
            if (thresholdIndex == ValueIndex)
                return segment.GetTimeToCross(thresholdValue, crossDirection, CurrentTime);
            else if (thresholdIndex == RateIndex)
                return segment.GetTimeToCrossInPhase(thresholdValue, crossDirection, CurrentTime);
            else
                return -1;
        }

        public void SetSegment(double initialPosition, double initialSpeed, double rateOfChange, double timeSpan)
        {
            // Negative spans become zero, and a zero span sets the end time to -1; for example -3
            // becomes 0 with an end of -1, while 5 at time 10 gives an end of 15.
            timeSpan = Math.Max(0, timeSpan);
            // The constructor arguments are evaluated before the assignment, so the old segment's
            // position and speed at this instant are carried into the new segment.
            segment = new KinematicState(
                initialPosition,
                initialSpeed,
                CurrentTime,
                rateOfChange,
                timeSpan,
                (timeSpan > 0) ? CurrentTime + timeSpan : -1,
                segment.GetPositionAt(CurrentTime),
                segment.GetSpeedAt(CurrentTime)
                );

            // Subscribers are told only after the segment is replaced, so they read the new state.
            NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }

        public double GetValue()
        {
            return segment.GetPositionAt(CurrentTime);
        }

        public void SetValue(double value)
        {
            // Unlike SetRate, this notifies even when the position is unchanged.
            segment.SetPositionAtTime(value, CurrentTime);
            NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }

        public double GetRate()
        {
            return segment.GetSpeedAt(CurrentTime);
        }

        public void SetRate(double value)
        {
            double now = CurrentTime;
            // An exact comparison skips both the write and the notification when the speed already
            // matches.
            if (segment.GetSpeedAt(now) != value)
            {
                segment.SetSpeedAtTime(value, now);
                NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
            }
        }

        public double GetTargetLevel()
        {
            // The target level is the segment's acceleration setting, while GetCurvature reads the
            // acceleration at the current time.
            return segment.GetAcceleration();
        }

        public void SetTargetLevel(double value)
        {
            segment.SetAccelerationAtTime(value, CurrentTime);
            NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }

        public double GetTargetTime()
        {
            return segment.GetDuration();
        }

        public void SetTargetTime(double value)
        {
            segment.SetDurationAtTime(value, CurrentTime);
            NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }

        public double GetCurvature()
        {
            return segment.GetAccelerationAt(CurrentTime);
        }

        public void SetLevelAtTime(double value, double timeOfChange)
        {
            // Passes the second argument as a time of change, along with the current time;
            // ApplyLevelAtTime makes the same call without notifying.
            segment.SetPositionSpeedAndTime(value, timeOfChange, CurrentTime);
            NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
        }

        // A link's movement state takes its value and rate now under these names (the link runtime
        // schedules movement with B, the network link places a traveller with a).
        public void B(double value, double rate) => SetLevelAtTime(value, rate);

        public void a(double value, double rate) => SetLevelAtTime(value, rate);

        public void ApplyLevelAtTime(double changeRate, double timeOfChange)
        {
            segment.SetPositionSpeedAndTime(changeRate, timeOfChange, CurrentTime);
        }

        public void SetLevelWithSlope(double initialPosition, double initialSpeed, double accel)
        {
            // A zero second argument only sets the speed to the first argument through SetRate,
            // which ignores the third argument and notifies only on a change.
            if (initialSpeed == 0)
            {
                SetRate(initialPosition);
                return;
            }

            SetLevelRateAndCurvature(initialPosition, initialSpeed, accel);
        }

        private void SetLevelRateAndCurvature(double initialPosition, double initialSpeed, double accel)
        {
            double timeOfChange = CurrentTime;
            // All three writes and one notification happen if any of speed, acceleration or
            // duration differs from the first, second or third argument. They are written in that
            // order at one captured instant.
            if (segment.GetSpeedAt(timeOfChange) != initialPosition
                || segment.GetAcceleration() != initialSpeed
                || segment.GetDuration() != accel)
            {
                segment.SetSpeedAtTime(initialPosition, timeOfChange);
                segment.SetAccelerationAtTime(initialSpeed, timeOfChange);
                segment.SetDurationAtTime(accel, timeOfChange);
                NotifySubscribers(App.Model.StateRunSpace.ChangeKind.None, -1);
            }
        }

        public void SetRateSilently(double value)
        {
            double timeOfChange = CurrentTime;
            // The silent setters write only on a difference and never notify, so observers do not
            // react to these changes.
            if (value != segment.GetSpeedAt(timeOfChange))
            {
                segment.SetSpeedAtTime(value, timeOfChange);
            }
        }

        public void SetValueSilently(double value)
        {
            double timeOfChange = CurrentTime;
            if (value != segment.GetPositionAt(timeOfChange))
            {
                segment.SetPositionAtTime(value, timeOfChange);
            }
        }

        public void SetTargetLevelSilently(double value)
        {
            if (value != segment.GetAcceleration())
            {
                segment.SetAccelerationAtTime(value, CurrentTime);
            }
        }

        /// <summary>
        /// This method returns a snapshot of the state information.
        /// </summary>
        internal override App.Expressions3.BoxSpec GetStateSnapshot(int index)
        {
            // The flag is true while the current time is before the segment's phase end.
            return new App.Expressions3.BoxSpec(
                    CurrentTime,
                    segment.GetPositionAt(CurrentTime),
                    segment.GetPreviousPosition(),
                    segment.GetSpeedAt(CurrentTime),
                    GetTargetLevel(),
                    (CurrentTime < segment.GetPhaseEndTime()));
        }

        public override object TableValue(App.Expressions3.IUnitContext column)
        {
            // The column is ignored, and the table reads and writes the position.
            return GetValue();
        }

        /// <summary>
        /// Set the assigned variable being tracked by this class.
        /// </summary>
        public override void SetTableValue(object value, App.Expressions3.IUnitContext column)
        {
            // The unboxing cast needs a boxed double; any other boxed type, such as an int, throws
            // InvalidCastException.
            SetValue((double)value);
        }

        public override bool IsContinuous(int index)
        {
            // Only the value and the rate are treated as continuous; curvature, target time and
            // other indexes are not.
            if ((index == ValueIndex)
                || (index == RateIndex))
            {
                return true;
            }
            return false;
        }

        public override bool IsRateParameter(int parameterIndex, int stateValueIndex)
        {
            // This gives a chain: the rate is the value's rate, and the curvature is the rate's
            // rate; every other pairing is false.
            if (parameterIndex == ValueIndex)
                return stateValueIndex == RateIndex;
            else if (parameterIndex == RateIndex)
                return stateValueIndex == CurvatureIndex;
            else
                return false;
        }

        protected override bool AssignParameterCore(int parameterIndex, double parameterValue)
        {
            // Target time is set through the segment's duration and returns false instead of the
            // base result; other indexes go to the base class.
            if (parameterIndex == TargetTimeIndex)
            {
                SetTargetTime(parameterValue);
                return false;
            }
            return base.AssignParameterCore(parameterIndex, parameterValue);
        }

        internal override void ResetState()
        {
            // Evaluates the element's state expression against the parent run space and writes it
            // as the position, which notifies subscribers.
            SetValue(GetElementState().EvaluateFor(RunSpace.Parent));
        }

        /// <summary>
        /// The next change the segment makes on its own is at the end of its current phase.
        /// </summary>
        public override double TimeOfNextImplicitStateChange { get { return segment.GetPhaseEndTime(); } }
    }
}
