/*
 * Connects MotionState values to expressions and display through an integer member number from -1
 * to 8. Each number maps to one MotionState setter for writes and one query for reads. The current
 * time comes from the run space for each time-based call. GetInitialValue builds the starting
 * state from a pose element's stored values, and equality and hashing defer to MotionState.
 */
using System.Collections.Generic;
using App.Bindings;
using App.Containers;
using App.Expressions3;
using App.Facility;
using App.Model;
using Engine;
using Dorvetec.DorvetecEnums;

namespace AgentStatistics
{
	internal class MotionStateHandler : IValueComparer<MotionState>, IEqualityComparer<MotionState>
	{
		/// <summary>
		/// MotionState is a struct, so the setters change this parameter's copy and the caller gets
		/// the change only through the returned value. Unknown member numbers return it unchanged,
		/// and roll (5) takes no time.
		/// </summary>
		public MotionState FromExpressionResult(MotionState fromExpressionResultValue, ExpressionValue value, int elementMember, StateRunSpace ExecutionContext)
		{
			switch (elementMember)
			{
				case -1: fromExpressionResultValue.SetPositionAt(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 0: fromExpressionResultValue.SetVelocityAt(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 1: fromExpressionResultValue.SetAccelerationAt(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 2: fromExpressionResultValue.SetDecelerationAt(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 3: fromExpressionResultValue.SetHeadingAngle(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 4: fromExpressionResultValue.SetPitchAngle(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 5: fromExpressionResultValue.SetRollAngle(value.GetNumber()); break;
				case 6: fromExpressionResultValue.SetPositionX(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 7: fromExpressionResultValue.SetPositionY(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
				case 8: fromExpressionResultValue.SetPositionZ(value.GetNumber(), ExecutionContext.GetRunSpace().GetTimeSource().GetTime()); break;
			}
			return fromExpressionResultValue;
		}

		/// <summary>
		/// Reads mirror writes only in part. Member 0 is written with SetVelocityAt but read
		/// through GetOrientationRateAt, a path speed during a curve. Member 2 reads ProfileStart,
		/// which returns profile.GetDuration. Unknown members give ExpressionValue.AnyValue.
		/// </summary>
		public ExpressionValue ToExpressionResult(MotionState initializeValue, int elementMember, StateRunSpace ExecutionContext)
		{
			switch (elementMember)
			{
				case -1: return initializeValue.GetProfileValue(ExecutionContext.GetRunSpace().GetTimeSource().GetTime());
				case 0: return initializeValue.GetOrientationRateAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime());
				case 1: return initializeValue.ProfileAcceleration();
				case 2: return initializeValue.ProfileStart();
				case 3: return initializeValue.Heading();
				case 4: return initializeValue.Pitch();
				case 5: return initializeValue.Roll();
				case 6: return initializeValue.PositionAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()).X;
				case 7: return initializeValue.PositionAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()).Y;
				case 8: return initializeValue.PositionAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()).Z;
			}
			return ExpressionValue.AnyValue;
		}

		/// <summary>
		/// The value and coordinates use the element's unit type, members 0 and 1 use the rate and
		/// acceleration units derived from it, and member 2 uses time. Angles are plain ToString
		/// text with no unit, and unknown members give null.
		/// </summary>
		public string FormattedValue(IUnitContext unitContext, MotionState initializeValue, int elementMember, StateRunSpace ExecutionContext)
		{
			switch (elementMember)
			{
				case -1: return ValueFormatter.Format(initializeValue.GetProfileValue(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()), unitContext, ExecutionContext.GetElementState().GetUnitType());
				case 0: return ValueFormatter.Format(initializeValue.GetOrientationRateAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()), unitContext, ValueFormatter.GetRateUnitType(ExecutionContext.GetElementState().GetUnitType()));
				case 1: return ValueFormatter.Format(initializeValue.ProfileAcceleration(), unitContext, ValueFormatter.GetAccelerationUnitType(ExecutionContext.GetElementState().GetUnitType()));
				case 2: return ValueFormatter.Format(initializeValue.ProfileStart(), unitContext, UnitType.Time);
				case 3: return initializeValue.Heading().ToString();
				case 4: return initializeValue.Pitch().ToString();
				case 5: return initializeValue.Roll().ToString();
				case 6: return ValueFormatter.Format(initializeValue.PositionAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()).X, unitContext, ExecutionContext.GetElementState().GetUnitType());
				case 7: return ValueFormatter.Format(initializeValue.PositionAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()).Y, unitContext, ExecutionContext.GetElementState().GetUnitType());
				case 8: return ValueFormatter.Format(initializeValue.PositionAt(ExecutionContext.GetRunSpace().GetTimeSource().GetTime()).Z, unitContext, ExecutionContext.GetElementState().GetUnitType());
			}
			return null;
		}

		/// <summary>
		/// The cast throws if the element is not a PoseElement. The start time is the source
		/// object's current time, or 0 when none is given, and the phase ends DurationValue later:
		/// time 10 with DurationValue 5 passes 10 and 15. Value and RateValue appear twice in the
		/// argument list.
		/// </summary>
		public MotionState GetInitialValue(StateRunSpace ExecutionContext, ObjectRunSpace fromObject)
		{
			PoseElement p = (PoseElement)ExecutionContext.GetElementState().Element;
			double t = fromObject != null ? fromObject.GetTimeSource().GetTime() : 0;
			return new MotionState(
				new KinematicState(p.Value, p.RateValue, t, p.AccelerationValue, p.DurationValue, t + p.DurationValue, p.Value, p.RateValue),
				p.GetPosition(),
				p.HeadingValue,
				p.PitchValue,
				p.RollValue
				);
		}

		/// <summary>
		/// Equality and hashing both defer to MotionState's own members.
		/// </summary>
		public bool Equals(MotionState x, MotionState y)
		{
			return x.Equals(y);
		}

		public int GetHashCode(MotionState obj)
		{
			return obj.GetHashCode();
		}
	}
}
