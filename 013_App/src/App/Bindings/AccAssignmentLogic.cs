using System;
using System.Collections.Generic;
using Engine;
using App.Model;
using App.Facility;
using App.Expressions3;
using App.Support;
using AgentModel;
using Dorvetec.DorvetecEnums;

namespace App.Bindings
{
	/// <summary>
	/// Piecewise motion state: from AssignTime it moves at AssignRate plus AssignAcceleration until
	/// AssignAccelEndTime, and at a constant rate after that. An end time of -1 means there is no
	/// acceleration phase.
	/// </summary>
	struct KinematicState : IEquatable<KinematicState>
	{
		private double AssignValue;
		private double AssignRate;
		private double AssignTime;
		private double AssignAcceleration;
		private double AssignDuration;
		private double AssignAccelEndTime;
		private double AccelCurveStartValue;
		private double AccelCurveStartRate;
		/// <summary>
		/// While this is true, GetPositionAt returns the stored position without adding travel, so
		/// the position does not advance.
		/// </summary>
		private bool AssignIsTemporary; //position is frozen while captured
		private double RunningDistance; //running total of the distance covered

		public double GetPosition() { return AssignValue; }
		public double GetSpeed() { return AssignRate; }
		public double GetStartTime() { return AssignTime; }
		public double GetAcceleration() { return AssignAcceleration; }
		public double GetDuration() { return AssignDuration; }
		public double GetPhaseEndTime() { return AssignAccelEndTime; }
		public double GetPreviousPosition() { return AccelCurveStartValue; }
		public double GetPreviousSpeed() { return AccelCurveStartRate; }

		public KinematicState(double assignValue,
					double assignRate,
					double assignTime,
					double assignAcceleration,
					double assignDuration,
					double assignAccelEndTime,
					double accelCurveStartValue,
					double accelCurveStartRate)
		{
			AssignValue = assignValue;
			AssignRate = assignRate;
			AssignTime = assignTime;
			AssignAcceleration = assignAcceleration;
			AssignDuration = assignDuration;
			AssignAccelEndTime = assignAccelEndTime;
			AccelCurveStartValue = accelCurveStartValue;
			AccelCurveStartRate = accelCurveStartRate;
			AssignIsTemporary = false;
			// The running distance starts from zero.
			RunningDistance = 0;
		}

		/// <summary>
		/// Records an assignment of the position at timeVal, keeping the current speed
		/// </summary>
		public void SetPositionAtTime(double newValue, double timeVal)
		{
			// Position and speed are sampled under the old assignment before any field is
			// overwritten. Changing this order would mix the old and new curves.
			double prevValue = GetPositionAt(timeVal);
			double prevRate = GetSpeedAt(timeVal);

			AccelCurveStartValue = prevValue;
			AccelCurveStartRate = prevRate;
			// Adds the absolute change between the stored position and the evaluated one. For
			// example, stored 10 and evaluated 4 adds 6.
			RunningDistance += Math.Abs(AssignValue - prevValue);

			AssignValue = newValue;
			AssignRate = prevRate;
			AssignTime = timeVal;
		}

		/// <summary>
		/// Records an assignment of the speed at timeVal, keeping the current position
		/// </summary>
		public void SetSpeedAtTime(double tempValue, double timeVal)
		{
			double prevValue = GetPositionAt(timeVal);
			double prevRate = GetSpeedAt(timeVal);

			AccelCurveStartValue = prevValue;
			AccelCurveStartRate = prevRate;
			RunningDistance += Math.Abs(AssignValue - prevValue);

			AssignValue = prevValue;
			AssignRate = tempValue;
			AssignTime = timeVal;
		}

		/// <summary>
		/// Records a new assignment of position and speed at timeVal
		/// </summary>
		public void SetPositionSpeedAndTime(double newValue, double newRate, double timeVal)
		{
			double prevValue = GetPositionAt(timeVal);
			double prevRate = GetSpeedAt(timeVal);

			AccelCurveStartValue = prevValue;
			AccelCurveStartRate = prevRate;
			RunningDistance += Math.Abs(AssignValue - prevValue);

			AssignValue = newValue;
			AssignRate = newRate;
			AssignTime = timeVal;
		}

		/// <summary>
		/// At timeVal, the acceleration immediately changes to assignAcceleration. A zero acceleration ends the acceleration phase;
		/// otherwise a new phase of the current duration starts, unless a phase is still running.
		/// </summary>
		public void SetAccelerationAtTime(double assignAcceleration, double timeVal)
		{
			// Has to be read before AssignTime changes. A phase that is still running keeps its
			// end time, so a new acceleration only shortens or continues the remaining window.
			bool isIncreasingToTempRate = timeVal < GetPhaseEndTime();

			double prevValue = GetPositionAt(timeVal);
			double prevRate = GetSpeedAt(timeVal);
			AccelCurveStartValue = prevValue;
			AccelCurveStartRate = prevRate;
			RunningDistance += Math.Abs(AssignValue - prevValue);

			AssignValue = prevValue;
			AssignRate = prevRate;
			AssignTime = timeVal;
			AssignAcceleration = assignAcceleration;

			if (assignAcceleration == 0)
			{
				// -1 is below any non-negative time, so every time < PhaseEndTime test fails and
				// the motion becomes linear.
				AssignAccelEndTime = -1; //don't use accel end time
				return;
			}

			// When no phase is running and the duration is zero, the end time is left as it is.
			// The new acceleration then has no effect until a duration is set.
			if (!isIncreasingToTempRate && AssignDuration > 0)
            AssignAccelEndTime = timeVal + AssignDuration;
		}

		/// <summary>
		/// Sets the duration of the acceleration phase starting at timeVal. A zero or negative duration ends the
		/// acceleration phase immediately.
		/// </summary>
		public void SetDurationAtTime(double accelDuration, double timeVal)
		{
			// Negative durations are clamped to 0 and take the stop branch below.
			double assignedDuration = Math.Max(0, accelDuration);

			if (assignedDuration > 0)
			{
				// Only rebases when no phase is running. During a running phase the start stays
				// where it is, and only the end time moves to timeVal + duration.
				if (timeVal >= GetPhaseEndTime())
				{
					double newRateStart = GetSpeedAt(timeVal);
					double newValueStart = GetPositionAt(timeVal);
					AssignRate = newRateStart;
					RunningDistance += Math.Abs(AssignValue - newValueStart);

					AssignValue = newValueStart;
					AssignTime = timeVal;
				}
				AssignDuration = assignedDuration;
				AssignAccelEndTime = timeVal + AssignDuration;
			}
			else //stop accelerating immediately
			{
				double newRate = GetSpeedAt(timeVal);
				double newValue = GetPositionAt(timeVal);
				AssignDuration = assignedDuration;
				AssignAccelEndTime = -1;
				AssignRate = newRate;
				RunningDistance += Math.Abs(AssignValue - newValue);

				AssignValue = newValue;
				AssignTime = timeVal;
			}
		}

		/// <summary>
		/// Returns the position at timeVal from the most recent assignment
		/// </summary>
		public double GetPositionAt(double timeVal)
		{
			if (AssignIsTemporary)
				return GetPosition();

			return GetPosition() + GetDistanceAt(timeVal);
		}

		/// <summary>
		/// Returns the distance traveled since the assignment time. If the input is not after the assigned time, zero will be returned.
		/// </summary>
		public double GetDistanceAt(double timeVal)
		{
			double tmDiff = timeVal - GetStartTime();
			double displacement = 0;

			if (tmDiff > 0)
			{
				// Example: start speed 2, acceleration 1, phase 3, evaluated at t=5. The result is
				// 3*2 + 2*(1*3 + 2) + 0.5*9*1 = 6 + 10 + 4.5 = 20.5.
				displacement = tmDiff * GetSpeed();
				double accelTime = 0;

				if (timeVal < GetPhaseEndTime()) //still in the acceleration part of the curve
				{
					accelTime = tmDiff;
				}
				else //acceleration part of the curve is over
				{
					// When the end time is -1 or earlier than the start, this is zero or negative
					// and the motion is treated as purely linear.
					accelTime = GetPhaseEndTime() - GetStartTime();
					if (accelTime > 0)
					{
						double linearTime = timeVal - GetPhaseEndTime();
						double linearRate = GetAcceleration() * accelTime + GetSpeed();
						displacement = accelTime * GetSpeed() + linearTime * linearRate;
					}
				}

				if (accelTime > 0)
					displacement += 0.5 * accelTime * accelTime * GetAcceleration();
			}

			return displacement;
		}

		/// <summary>
		/// Returns the complete distance traveled since this state was created.
		/// </summary>
		public double GetDistanceTraveled() { return RunningDistance; }

		/// <summary>
		/// Logs a quantity of distance traveled that is not covered by the current assignment.
		/// </summary>
		public void AddDistance(double trackedDistance)
		{
			RunningDistance += trackedDistance;
		}

		/// <summary>
		/// Returns the speed at timeVal
		/// </summary>
		public double GetSpeedAt(double timeVal)
		{
			double tmDiff = timeVal - GetStartTime();
			double accelTime = 0;

			if (timeVal < GetPhaseEndTime())
				accelTime = tmDiff;
			else
				accelTime = GetPhaseEndTime() - GetStartTime();

			if (accelTime > 0)
				return GetSpeed() + GetAcceleration() * accelTime;

			return GetSpeed();
		}

		/// <summary>
		/// Returns the acceleration at timeVal
		/// </summary>
		public double GetAccelerationAt(double timeVal)
		{
			if (timeVal < GetPhaseEndTime())
				return GetAcceleration();

			return 0;
		}

		/// <summary>
		/// Returns the time left in the acceleration phase at timeVal, or NaN if the phase is over
		/// </summary>
		public double GetRemainingDuration(double timeVal)
		{
			// An end time of -1 gives a negative result and therefore NaN, so callers must test
			// against the end time before using this value.
			double remaining = AssignAccelEndTime - timeVal;
			if (remaining >= 0)
				return remaining;

			return double.NaN;
		}

		/// <summary>
		/// Returns the earliest non-negative time at which 0.5 * accel * t^2 + rate * t reaches distance. Returns null if both
		/// solutions are negative, and positive infinity if there is no solution.
		/// </summary>
		private double? SolveTimeToReach(double accel, double distance, double rate, out double x1, out double x2)
		{
			x1 = 0.0;
			x2 = 0;
			double time = 0;

			// Discriminant of 0.5*a*t^2 + v*t = d. A negative value means the distance is never
			// reached, and the method returns positive infinity.
			double?   catchupTime = rate * rate + 2 * accel * distance;
			if (catchupTime < 0)
				catchupTime = null;

			if (catchupTime.HasValue)
			{
				double sqrt = Math.Sqrt((double)catchupTime);
				// Divides by accel, so callers have to pass a non-zero acceleration.
				x1 = (-rate + sqrt) / accel;
				x2 = (-rate - sqrt) / accel;
				time = -1;

				if (x1 >= 0)
					time = x1;

				// Chooses the smallest non-negative root.
				if (x2 >= 0)
					if (x1 < 0 || x2 < x1)
						time = x2;

				if (time < 0)
					return null;
			}
			else
			{
				time = double.PositiveInfinity;
			}

			return time;
		}

		/// <summary>
		/// Given the second state, calculates the distance this state travels until it catches up with the second state. If
		/// it never does, -1 is returned.
		/// </summary>
		public double GetDistanceToCatchUp(KinematicState assign2, double valueDif, double time)
		{
			double val1 = assign2.GetPositionAt(time);
			double newVal = GetPositionAt(time);
			double val2 = assign2.GetSpeedAt(time);
			double newRate = GetSpeedAt(time);

			// Gap to close, in this state's terms: the other position minus this position, plus
			// the extra offset valueDif.
			double newValDif = val1 - newVal + valueDif;
			double rateDif = newRate - val2;

			if (double.IsInfinity(rateDif))
				return newValDif;

			// Each state counts as accelerating only while time is before its own phase end time.
			bool assign1CrossesZeroRate = (time < AssignAccelEndTime);
			bool assign2CrossesZeroRate = time < assign2.AssignAccelEndTime;

			double assign1CrossTime = GetRemainingDuration(time);
			double assign2CrossTime = assign2.GetRemainingDuration(time);

			if (assign1CrossesZeroRate || assign2CrossesZeroRate)
			{
				double secondAccelerationStartTime = Double.PositiveInfinity;
				double newAccel = 0;
				//track the first assignment
				if (assign1CrossesZeroRate)
				{
					newAccel = GetAcceleration();
					// The relative acceleration and the first breakpoint are taken from whichever
					// phases are active. The breakpoint is the earlier of the two remaining
					// durations.
					secondAccelerationStartTime = assign1CrossTime;
				}

				//track the second assignment
				if (assign2CrossesZeroRate)
				{
					newAccel -= assign2.GetAcceleration();
					secondAccelerationStartTime = Math.Min(secondAccelerationStartTime, assign2CrossTime);
				}

				double?  firstSolutionTime = 0;
				double x1;
				double x2;

				//first calculate the time to catch up with no change in acceleration behavior
				if (newAccel == 0)
				{
					// With equal accelerations the relative motion is linear, so gap divided by
					// rate difference gives the catch-up time.
					firstSolutionTime = newValDif / rateDif;
					if (firstSolutionTime < 0)
						firstSolutionTime = double.PositiveInfinity;
				}
				else
				{
					firstSolutionTime = SolveTimeToReach(newAccel, newValDif, rateDif, out x1, out x2);

					if (firstSolutionTime == null)
						return -1;
				}

				//if the states catch up before the first acceleration phase ends, we can return
				double ftime = secondAccelerationStartTime;
				// A catch-up before the first breakpoint returns this state's own travel over that
				// time.
				if (firstSolutionTime <= ftime)
				{
					return 0.5 * (assign1CrossesZeroRate ? GetAcceleration() : 0) * (double)firstSolutionTime * (double)firstSolutionTime + newRate * (double)firstSolutionTime;
				}

				double secondSolutionTime = 0;
				double finalRate = newRate;

				//compute the distance covered up to the end of the first acceleration phase
				if (assign1CrossesZeroRate)
				{
					// Moves both the distance and this state's speed forward to the breakpoint
					// before solving the next segment.
					secondSolutionTime += 0.5 * GetAcceleration() * secondAccelerationStartTime * secondAccelerationStartTime + newRate * secondAccelerationStartTime;
					finalRate += GetAcceleration() * secondAccelerationStartTime;
				}
				else
				{
					secondSolutionTime += newRate * secondAccelerationStartTime;
				}

				//and compute the remainder's displacement 
				newValDif += -(rateDif * secondAccelerationStartTime + 0.5 * newAccel * secondAccelerationStartTime * secondAccelerationStartTime);
				rateDif += secondAccelerationStartTime * newAccel;

				//if no acceleration phase remains, the rest is at constant rates
				if ((assign1CrossTime == assign2CrossTime) || !assign1CrossesZeroRate || !assign2CrossesZeroRate)
				{
					if (finalRate <= 0)
						return -1;

					if (newValDif >= 0)
					{
						if (rateDif > 0)
							return secondSolutionTime + newValDif / rateDif * finalRate;
						else
							return -1;
					}
					else
					{
						if (rateDif < 0)
							return secondSolutionTime + newValDif / rateDif * finalRate;
						else
							return -1;
					}
				}

				bool firstAssignmentCrossesSecond = false;
				// Both phases were active and ended at different times. The state with the later
				// end keeps accelerating for the difference between the end times.
				if (assign1CrossesZeroRate && assign1CrossTime > secondAccelerationStartTime)
				{
					firstAssignmentCrossesSecond = true;
					newAccel = GetAcceleration();
					secondAccelerationStartTime = assign1CrossTime - secondAccelerationStartTime;
				}
				else
				{
               newAccel = -assign2.GetAcceleration();
					secondAccelerationStartTime = assign2CrossTime - secondAccelerationStartTime;
				}

				firstSolutionTime = SolveTimeToReach(newAccel, newValDif, rateDif, out x1, out x2);

				if (firstSolutionTime == null) //never meeting, return -1
				{
					return -1;
				}

				//if the states catch up within the second acceleration portion, we can return
				ftime = secondAccelerationStartTime;
				if (firstSolutionTime <= ftime)
				{
					secondSolutionTime += finalRate * (double)firstSolutionTime;

					if (firstAssignmentCrossesSecond)
					{
						secondSolutionTime += 0.5 * GetAcceleration() * (double)firstSolutionTime * (double)firstSolutionTime;
					}
					return secondSolutionTime;
				}
				else //otherwise, alter the values and keep searching
				{
					secondSolutionTime += finalRate * secondAccelerationStartTime;

					if (firstAssignmentCrossesSecond)
					{
						secondSolutionTime += 0.5 * GetAcceleration() * secondAccelerationStartTime * secondAccelerationStartTime;
						finalRate += secondAccelerationStartTime * GetAcceleration();
					}

					// Moves the gap and the rate difference to the end of the second phase, after
					// which everything is linear.
					newValDif = newValDif - rateDif * secondAccelerationStartTime - 0.5 * newAccel * secondAccelerationStartTime * secondAccelerationStartTime;
					rateDif += secondAccelerationStartTime * newAccel;

					if (finalRate <= 0)
						return -1;

					if (newValDif >= 0)
					{
						if (rateDif > 0)
							return secondSolutionTime + newValDif / rateDif * finalRate;
						else
							return -1;
					}
					else
					{
						if (rateDif < 0)
							return secondSolutionTime + newValDif / rateDif * finalRate;
						else
							return -1;
					}
				}
			}
			else //neither assignment changes rate
			{
				if (newRate <= 0)
					return -1;

				if (newValDif >= 0)
				{
					if (rateDif > 0)
						return newValDif / rateDif * newRate;
					else
						return -1;
				}
				else
				{
					if (rateDif < 0)
						return newValDif / rateDif * newRate;
					else
						return -1;
				}
			}
		}

		/// <summary>
		/// Calculates the time from time until the position crosses value in the given direction, or -1 if it never does.
		/// </summary>
		public double GetTimeToCross(double value, CrossDirection direction, double time)
		{
			double currentVal = GetPositionAt(time);
			double currentRate = GetSpeedAt(time);

			if (double.IsNaN(value))
				return -1;

			// Signed distance from the position at time to the target value.
			double delta = value - currentVal;

			if (time < AssignAccelEndTime) //still accelerating
			{
				double acceleration = GetAcceleration();

				if (currentRate == 0 && acceleration == 0)
					return -1;

				double endTimeSeconds = GetRemainingDuration(time);

				double x1;
				double x2;

				if (acceleration == 0)
					return LinearAccumulator.ComputeTimeToCross(value, direction, currentVal, currentRate);

				// calculate time to hit value with acceleration
				var nullableZeroVal = SolveTimeToReach(acceleration, delta, currentRate, out x1, out x2);

				if (nullableZeroVal == null)
					return -1;

				// check to see if the value occurs during the acceleration period, if so return it.
				if (nullableZeroVal >= 0 && nullableZeroVal <= endTimeSeconds)
				{
					// The sign of the speed at the root shows the direction of the crossing. The
					// earlier root can be in the wrong direction, so the later root is then tried.
					double ratetest = currentRate + acceleration * (double)nullableZeroVal;

					// direction testing
					if (direction == CrossDirection.Positive && ratetest >= 0 ||
						direction == CrossDirection.Negative && ratetest <= 0)
					{
						return (double)nullableZeroVal;
					}

					// try the later of the two solutions
					if (x1 >= 0 && x2 >= 0)
					{
						nullableZeroVal = Math.Max(x1, x2);

						if (nullableZeroVal >= 0 && nullableZeroVal <= endTimeSeconds)
						{
							ratetest = currentRate + acceleration * (double)nullableZeroVal;

							// direction testing
							if (direction == CrossDirection.Positive && ratetest >= 0 ||
								direction == CrossDirection.Negative && ratetest <= 0)
							{
								return (double)nullableZeroVal;
							}
						}
					}
				}

				// compute a crossing after the acceleration period at the final rate
				double rateAtEnd = currentRate + acceleration*endTimeSeconds;

				if (rateAtEnd == 0)
					return -1;

				double endtimeVal = delta - (currentRate*endTimeSeconds + (acceleration*endTimeSeconds*endTimeSeconds)/2.0);

				if (direction == CrossDirection.Positive)
				{
					if (rateAtEnd > 0)
					{
						return endTimeSeconds + (endtimeVal/rateAtEnd);
					}

					return -1;
				}

				if (rateAtEnd < 0)
				{
					return endTimeSeconds + (endtimeVal/rateAtEnd);
				}

				return -1;
			}

			// constant rate
			return LinearAccumulator.ComputeTimeToCross(value, direction, currentVal, currentRate);
		}

		/// <summary>
		/// Calculates the time to reach a certain value within the acceleration phase. Returns -1 if it is not reached
		/// before the phase ends.
		/// </summary>
		public double GetTimeToCrossInPhase(double value, CrossDirection direction, double timeVal)
		{
			double acceleration = 0;
			if (timeVal < GetPhaseEndTime())
				acceleration = GetAcceleration();

			// This passes the speed as the value and the acceleration as the rate, so it solves
			// the time for the speed to cross value.
			double tempTime = LinearAccumulator.ComputeTimeToCross(value, direction, GetSpeedAt(timeVal), acceleration);

			if (tempTime != -1 && timeVal + tempTime <= GetPhaseEndTime())
				return tempTime;

			return -1; //-1 indicates that it could not reach in the opportunity window
		}

	   internal void Capture(double time)
	   {
		   // Repeated captures do nothing, so the first capture time stays as the frozen point.
		   if (AssignIsTemporary) return;

         // Rebases to the current position and speed before freezing, so the frozen position is
         // correct and the distance total is updated.
         SetPositionSpeedAndTime(GetPositionAt(time), GetSpeedAt(time), time);
		   AssignIsTemporary = true;
	   }

	   internal void Release()
	   {
		   AssignIsTemporary = false;
	   }

		public bool Equals(KinematicState other)
		{
			// AssignDuration and RunningDistance are not compared, so states that differ only in
			// those count as equal.
			return (GetPosition() == other.GetPosition() &&
					  GetSpeed() == other.GetSpeed() &&
					  GetStartTime() == other.GetStartTime() &&
					  GetAcceleration() == other.GetAcceleration() &&
					  GetPhaseEndTime() == other.GetPhaseEndTime() &&
					  GetPreviousPosition() == other.GetPreviousPosition() &&
					  GetPreviousSpeed() == other.GetPreviousSpeed() &&
					  AssignIsTemporary == other.AssignIsTemporary);
		}

		public override int GetHashCode()
		{
			return GetPosition().GetHashCode() ^
					 GetSpeed().GetHashCode() ^
                GetPreviousSpeed().GetHashCode() ^
					 GetAcceleration().GetHashCode() ^
					 GetPhaseEndTime().GetHashCode() ^
					 GetPreviousPosition().GetHashCode() ^
					 GetPreviousSpeed().GetHashCode() ^
					 AssignIsTemporary.GetHashCode();
		}
	}

	class MotionStateComparer : IValueComparer<KinematicState>, IEqualityComparer<KinematicState>
	{
	   public KinematicState FromExpressionResult(KinematicState currentValue, ExpressionValue result, int childindex, StateRunSpace context)
	   {
		   // Child index -1 is the main value (position), 0 is speed, 1 is acceleration and 2 is
		   // duration. Any other index leaves the state unchanged.
		   switch (childindex)
	      {
		      case -1:
					currentValue.SetPositionAtTime(result.GetNumber(), context.GetRunSpace().GetTimeSource().d());
					break;
            case 0:
					currentValue.SetSpeedAtTime(result.GetNumber(), context.GetRunSpace().GetTimeSource().d());
		         break;
	         case 1:
					currentValue.SetAccelerationAtTime(result.GetNumber(), context.GetRunSpace().GetTimeSource().d());
		         break;
	         case 2:
					currentValue.SetDurationAtTime(result.GetNumber(), context.GetRunSpace().GetTimeSource().d());
		         break;
	      }

		   // KinematicState is a struct, so the modified copy has to be returned for the change to
		   // take effect.
		   return currentValue;
	   }

	   public ExpressionValue ToExpressionResult(KinematicState currentValue, int childIndex, StateRunSpace context)
	   {
	      switch (childIndex)
	      {
		      case -1:
					return (ExpressionValue)currentValue.GetPositionAt(context.GetRunSpace().GetTimeSource().d());
		      case 0:
					return (ExpressionValue)currentValue.GetSpeedAt(context.GetRunSpace().GetTimeSource().d());
	         case 1:
					// Acceleration and duration are the stored settings and do not depend on time,
					// unlike position and speed.
					return (ExpressionValue)currentValue.GetAcceleration();
	         case 2:
					return (ExpressionValue)currentValue.GetDuration();
	      }

	      return ExpressionValue.AnyValue;
	   }

	   public string FormattedValue(IUnitContext format, KinematicState currentValue, int childIndex, StateRunSpace context)
	   {
	      switch (childIndex)
	      {
		      case -1:
					return ValueFormatter.A(currentValue.GetPositionAt(context.GetRunSpace().GetTimeSource().d()), format, context.GetElementState().GetUnitType());
		      case 0:
					return ValueFormatter.A(currentValue.GetSpeedAt(context.GetRunSpace().GetTimeSource().d()), format, ValueFormatter.A(context.GetElementState().GetUnitType()));
	         case 1:
					return ValueFormatter.A(currentValue.GetAcceleration(), format, ValueFormatter.a(context.GetElementState().GetUnitType()));
	         case 2:
					return ValueFormatter.A(currentValue.GetDuration(), format, UnitType.Time);
	      }

	      return null;
	   }

	   public KinematicState GetInitialValue(StateRunSpace context, ObjectRunSpace itemFromList)
	   {
			AccelerationGridObject property = (AccelerationGridObject)context.GetElementState().Element;
			double time = itemFromList != null ? itemFromList.GetTimeSource().d() : 0;
			// The phase end is start + duration. With a duration of 0 the end equals the start, so
			// no acceleration is applied.
			return new KinematicState(property.Value, property.RateValue, time, property.AccelerationValue, property.DurationValue, time + property.DurationValue, property.Value, property.RateValue);
	   }

	   public bool Equals(KinematicState x, KinematicState y)
	   {
		   return x.Equals(y);
	   }

	   public int GetHashCode(KinematicState obj)
	   {
		   return obj.GetHashCode();
	   }
	}
}
