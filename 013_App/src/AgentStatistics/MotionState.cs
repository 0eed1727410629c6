/*
 * Keeps one agent's movement as a value type made of a base location, a direction, two copies of a
 * kinematic state, orientation angles and an optional curve. The profile copy answers the scalar
 * queries. The motion copy scales the direction to give the offset that PositionAt adds to the
 * base location. Several setters first fold the location reached at the given time into position
 * and zero the motion copy, so later queries measure from that new base. Most setters also end the
 * curve, while SetCurve switches position, velocity and orientation queries to a
 * constant-acceleration model.
 */
using System;
using System.Runtime.CompilerServices;
using App.Bindings;
using App.Memory;
using Engine;

namespace AgentStatistics
{
	internal struct MotionState : IEquatable<MotionState>
	{
		/// <summary>
		/// Scalar kinematic state read by the value queries; time-based setters move it together
		/// with motion.
		/// </summary>
		private KinematicState profile;
		/// <summary>
		/// Second copy that drives spatial travel: in straight mode its position value scales
		/// direction, and SetCurve takes its acceleration and phase end time as the curve
		/// parameters.
		/// </summary>
		private KinematicState motion;
		/// <summary>
		/// Base location that PositionAt offsets from; it is rebased to the current location before
		/// heading, pitch, curve or single-coordinate changes.
		/// </summary>
		private Location2 position;
		/// <summary>
		/// Travel direction; straight mode multiplies it as stored, while curve math and VelocityAt
		/// use its normalized form.
		/// </summary>
		private DoubleVector3 direction;
		/// <summary>
		/// The heading, pitch and roll setters rebuild this; SetVelocityVector, and SetVelocity
		/// without updateOrientation, leave it as it was.
		/// </summary>
		private AldaLix.Quaternion orientation;
		private double heading;
		private double pitch;
		private double roll;
		/// <summary>
		/// Magnitude of the acceleration along curveDirection, copied by SetCurve from motion
		/// before motion's own acceleration is zeroed.
		/// </summary>
		private double curveAcceleration;
		/// <summary>
		/// Time after which the curve stops accelerating and travel goes on at the velocity
		/// reached.
		/// </summary>
		private double curveEndTime;
		private DoubleVector3 curveDirection;
		/// <summary>
		/// True only while curveDirection is nonzero; the other curve fields are read only while
		/// this is set.
		/// </summary>
		private bool isCurving;
		/// <summary>
		/// When true, OrientationAt keeps the stored orientation during a curve instead of
		/// following the velocity.
		/// </summary>
		private bool keepOrientation;

		/// <summary>
		/// Both kinematic copies start from the same state, and direction and orientation come from
		/// the given angles, so all of them agree until a setter changes one.
		/// </summary>
		public MotionState(KinematicState state, Location2 location, double headingAngle, double pitchAngle, double rollAngle)
		{
			profile = state;
			motion = state;
			position = location;
			heading = headingAngle;
			pitch = pitchAngle;
			roll = rollAngle;
			direction = DoubleVector3.FromAngles(heading, pitch);
			curveDirection = DoubleVector3.Zero;
			isCurving = false;
			curveAcceleration = 0.0;
			curveEndTime = 0.0;
			orientation = AldaLix.Quaternion.FromAngles(heading, pitch, roll);
			keepOrientation = false;
		}

		#region Properties
		[SpecialName]
		public Location2 Position()
		{
			return position;
		}

		[SpecialName]
		public DoubleVector3 Velocity()
		{
			return direction;
		}

		/// <summary>
		/// During a curve, the velocity is the straight speed along the unit direction plus curve
		/// acceleration times the time spent curving, capped at curveEndTime. With start time 0,
		/// speed 2, acceleration 1 and end time 4, time 6 gives 2 along direction plus 4 along
		/// curveDirection. It returns zero when not curving, so callers check isCurving first.
		/// </summary>
		private DoubleVector3 GetVelocityVector(double time)
		{
			if (isCurving == true)
			{
				double elapsed = time - motion.GetStartTime();
				double curveTime = 0;
				if (time < curveEndTime)
					curveTime = elapsed;
				else
					curveTime = curveEndTime - motion.GetStartTime();
				DoubleVector3 straightVelocity = direction.Normalize() * motion.GetSpeed();
				if (curveTime > 0) return straightVelocity + (curveDirection.Normalize()) * curveAcceleration * curveTime;
				return straightVelocity;
			}
			return DoubleVector3.Zero;
		}

		/// <summary>
		/// Unit direction of travel; during a curve it turns toward curveDirection over time, and
		/// otherwise it is the normalized stored direction.
		/// </summary>
		public DoubleVector3 VelocityAt(double time)
		{
			if (isCurving == true) return this.GetVelocityVector(time).Normalize();
			return direction.Normalize();
		}

		[SpecialName]
		public AldaLix.Quaternion Orientation()
		{
			return orientation;
		}

		/// <summary>
		/// Rebuilt from the current angles on each call, so it can differ from Orientation after
		/// SetVelocityVector.
		/// </summary>
		[SpecialName]
		public AldaLix.Quaternion ComputedOrientation()
		{
			return AldaLix.Quaternion.FromAngles(heading, pitch, roll);
		}

		/// <summary>
		/// During a curve without keepOrientation, heading and pitch come from the unit velocity at
		/// that time and roll is 0.
		/// </summary>
		public AldaLix.Quaternion OrientationAt(double time)
		{
			if (isCurving == true && keepOrientation == false)
			{
				DoubleVector3 vector = this.VelocityAt(time);
				AldaLix.Vector3 TempVector3 = new AldaLix.Vector3(vector.X, vector.Y, vector.Z);
				double headingAngle = TempVector3.ComputeHeading();
				double pitchAngle = TempVector3.ComputePitch();
				return AldaLix.Quaternion.FromAngles(headingAngle, pitchAngle, 0);
			}
			return orientation;
		}

		[SpecialName]
		public double Heading()
		{
			return heading;
		}

		[SpecialName]
		public double Pitch()
		{
			return pitch;
		}

		[SpecialName]
		public double Roll()
		{
			return roll;
		}

		[SpecialName]
		public DoubleVector3 TurnRate()
		{
			return curveDirection;
		}

		#endregion

		#region private operations
		/// <summary>
		/// Leaves curveAcceleration, curveEndTime and keepOrientation in place; SetCurve sets them
		/// again before isCurving can become true.
		/// </summary>
		private void ClearCurve()
		{
			curveDirection = DoubleVector3.Zero;
			isCurving = false;
		}
		#endregion

		/// <summary>
		/// A curve adds straight travel plus half the curve acceleration times curve time squared,
		/// then goes on at the velocity reached. With start time 0, speed 2 along x, curve along y,
		/// acceleration 1, end time 4 and time 6, the straight part to the end gives (8,0,0). The
		/// reached velocity (2,4,0) for 2 seconds adds (4,8,0), and the curve term adds 8 along y,
		/// for (12,16,0). Times at or before the start return position.
		/// </summary>
		public Location2 PositionAt(double time)
		{
			if (isCurving == true)
			{
				double elapsed = time - motion.GetStartTime();
				DoubleVector3 straightVelocity = (direction.Normalize()) * motion.GetSpeed();
				DoubleVector3 offset = DoubleVector3.Zero;
				if (elapsed > 0)
				{
					offset = straightVelocity * elapsed;
					double curveTime = 0;
					double afterCurveTime = 0;
					if (time < curveEndTime)
						curveTime = elapsed;
					else
					{
						curveTime = curveEndTime - motion.GetStartTime();
						// If the curve ended before the start, the straight offset over the full
						// elapsed time is kept.
						if (curveTime > 0)
						{
							afterCurveTime = time - curveEndTime;
							DoubleVector3 finalVelocity = curveDirection.Normalize() * curveAcceleration * curveTime + straightVelocity;
							offset = straightVelocity * curveTime + finalVelocity * afterCurveTime;
						}
					}
					if (curveTime > 0) offset += curveDirection.Normalize() * curveAcceleration * curveTime * curveTime * 0.5;
				}
				return position + offset;
			}
			// Straight mode scales direction as stored, not normalized, by motion's position
			// value.
			return position + direction * (motion.GetPositionAt(time));
		}

		public double GetProfileValue(double time)
		{
			return profile.GetPositionAt(time);
		}

		/// <summary>
		/// Takes the absolute value of profile.GetDistanceAt, so a negative distance still adds to
		/// the sum.
		/// </summary>
		public double GetProfileExtent(double time)
		{
			return profile.GetDistanceTraveled() + Math.Abs(profile.GetDistanceAt(time));
		}      

		/// <summary>
		/// Touches only profile; motion and the curve are left as they are.
		/// </summary>
		public void SetProfileStart(double value)
		{
			profile.AddDistance(value);
		}      

		[SpecialName]
		public double ProfileDuration()
		{
			return profile.GetPreviousPosition();
		}

		/// <summary>
		/// During a curve this is the length of the velocity vector, the speed along the curved
		/// path; otherwise profile.GetSpeedAt supplies it.
		/// </summary>
		public double GetOrientationRateAt(double time)
		{
			if (isCurving == true) return this.GetVelocityVector(time).Length();
			return profile.GetSpeedAt(time);
		}      

		[SpecialName]
		public double ProfileRate()
		{
			return profile.GetPreviousSpeed();
		}

		public double GetProfileAccelerationAt(double time)
		{
			return profile.GetAccelerationAt(time);
		}

		public double GetProfileSpeedAt(double time)
		{
			return profile.GetRemainingDuration(time);
		}

		[SpecialName]
		public double ProfileAcceleration()
		{
			return profile.GetAcceleration();
		}

		[SpecialName]
		public double ProfileStart()
		{
			return profile.GetDuration();
		}

		[SpecialName]
		public double ProfileFinish()
		{
			return profile.GetPhaseEndTime();
		}

		/// <summary>
		/// Moves profile to value and shifts motion by the same amount, keeping spatial travel in
		/// step. With profile at 7 and motion at 3, value 10 gives offset 3, so motion becomes 6. A
		/// value of 0 sets both copies to 0 instead.
		/// </summary>
		public void SetPositionAt(double value, double time)
		{
			double offset = 0;
			if (value != 0)
				offset = value - profile.GetPositionAt(time);
			profile.SetPositionAtTime(value, time);
			if (value == 0)
				motion.SetPositionAtTime(0, time);
			else
			{
				double current = motion.GetPositionAt(time);
				motion.SetPositionAtTime(current + offset, time);
			}
			ClearCurve();
		}
		/// <summary>
		/// The speed, acceleration and duration setters apply the same value to profile and motion
		/// and end any curve.
		/// </summary>
		public void SetVelocityAt(double value, double time)
		{
			profile.SetSpeedAtTime(value, time);
			motion.SetSpeedAtTime(value, time);
			ClearCurve();
		}

		/// <summary>
		/// Uses the same shift rule as SetPositionAt and also sets the rate on both copies.
		/// </summary>
		public void SetPositionWithRate(double value, double rate, double time)
		{
			double offset = 0;
			if (value != 0)
				offset = value - profile.GetPositionAt(time);
			profile.SetPositionSpeedAndTime(value, rate, time);
			if (value == 0)
				motion.SetPositionSpeedAndTime(0, rate, time);
			else
			{
				double current = motion.GetPositionAt(time);
				motion.SetPositionSpeedAndTime(current + offset, rate, time);
			}
			ClearCurve();
		}
		public void SetAccelerationAt(double value, double time)
		{
			profile.SetAccelerationAtTime(value, time);
			motion.SetAccelerationAtTime(value, time);
			ClearCurve();
		}
		public void SetDecelerationAt(double value, double time)
		{
			profile.SetDurationAtTime(value, time);
			motion.SetDurationAtTime(value, time);
			ClearCurve();
		}       		

		/// <summary>
		/// PositionAt must run first, while the old curve still applies, to fix the location
		/// reached. For a nonzero curve, motion's acceleration and phase end time become the curve
		/// parameters before both are zeroed in motion, so motion keeps only its speed along
		/// direction. A zero vector ends the curve but still rebases position.
		/// </summary>
		public void SetCurve(DoubleVector3 curve, double time, bool keep)
		{
			position = this.PositionAt(time);
			motion.SetPositionAtTime(0, time);
			if (curve != DoubleVector3.Zero)
			{
				curveAcceleration = motion.GetAcceleration();
				curveEndTime = motion.GetPhaseEndTime();
				motion.SetAccelerationAtTime(0, time);
				motion.SetDurationAtTime(0, time);
			}
			curveDirection = curve;
			isCurving = (curveDirection != DoubleVector3.Zero);
			keepOrientation = keep;
		}

		/// <summary>The direction the object curves towards from now (SetCurve, as a trajectory sets it).</summary>
		public void SetDirection(DoubleVector3 direction, double time, bool keep) => SetCurve(direction, time, keep);

		/// <summary>
		/// Places the agent at location and zeroes motion; profile, direction and orientation keep
		/// their values.
		/// </summary>
		public void SetPositionFixed(Location2 location, double time)
		{
			motion.SetPositionAtTime(0, time);
			position = location;
			ClearCurve();
		}

		/// <summary>
		/// Rebases to the current location and zeroes both copies before overriding the coordinate,
		/// so the profile value reads 0 afterwards.
		/// </summary>
		public void SetPositionX(double value, double time)
		{
			position = this.PositionAt(time);
			profile.SetPositionAtTime(0, time);
			motion.SetPositionAtTime(0, time);
			position.X = value;
			ClearCurve();
		}
		/// <summary>
		/// Works as SetPositionX does, for the Y coordinate.
		/// </summary>
		public void SetPositionY(double value, double time)
		{
			position = this.PositionAt(time);
			profile.SetPositionAtTime(0, time);
			motion.SetPositionAtTime(0, time);
			position.Y = value;
			ClearCurve();
		}

		public void SetPositionZ(double value, double time)
		{
			position = this.PositionAt(time);
			profile.SetPositionAtTime(0, time);
			motion.SetPositionAtTime(0, time);
			position.Z = value;
			ClearCurve();
		}

		/// <summary>
		/// SetPositionAt with the current profile value leaves profile unchanged (offset 0), except
		/// that a value of 0 zeroes both copies. Motion is then zeroed, so travel restarts from the
		/// new base along vector.
		/// </summary>
		public void SetVelocity(DoubleVector3 vector, bool updateOrientation, double time)
		{
			position = this.PositionAt(time);
			SetPositionAt(this.GetProfileValue(time), time);
			motion.SetPositionAtTime(0, time);
			direction = vector;
			heading = direction.GetHeading();
			pitch = direction.GetPitch();
			if (updateOrientation) orientation = AldaLix.Quaternion.FromAngles(heading, pitch, roll);

			ClearCurve();
		}

		/// <summary>
		/// Both copies are zeroed after the location is captured; direction and orientation are
		/// then rebuilt from the new heading and the current pitch and roll.
		/// </summary>
		public void SetHeadingAngle(double angle, double time)
		{
			position = this.PositionAt(time);
			SetPositionAt(0, time);
			heading = angle;
			direction = DoubleVector3.FromAngles(heading, pitch);
			orientation = AldaLix.Quaternion.FromAngles(heading, pitch, roll);
			ClearCurve();

		}

		public void SetPitchAngle(double angle, double time)
		{
			position = this.PositionAt(time);
			SetPositionAt(0, time);
			pitch = angle;
			direction = DoubleVector3.FromAngles(heading, pitch);
			orientation = AldaLix.Quaternion.FromAngles(heading, pitch, roll);
			ClearCurve();
		}

		/// <summary>
		/// Takes no time and does not rebase position; only orientation follows the new roll, and
		/// direction is unchanged.
		/// </summary>
		public void SetRollAngle(double angle)
		{
			roll = angle;
			orientation = AldaLix.Quaternion.FromAngles(heading, pitch, roll);
			ClearCurve();
		}

		/// <summary>
		/// Changes direction and the derived angles without rebasing position or rebuilding
		/// orientation.
		/// </summary>
		public void SetVelocityVector(DoubleVector3 vector)
		{
			direction = vector;
			heading = direction.GetHeading();
			pitch = direction.GetPitch();
			ClearCurve();
		}

		/// <summary>
		/// Has the same effect as SetPositionFixed, with the steps in another order.
		/// </summary>
		public void SetPositionHold(Location2 location, double time)
		{
			position = location;
			motion.SetPositionAtTime(0, time);
			ClearCurve();
		}

		/// <summary>
		/// Curve fields and flags take no part in the comparison.
		/// </summary>
		public bool Equals(MotionState other)
		{
			return
				profile.Equals(other.profile)
				&& motion.Equals(other.motion)
				&& position == other.position
				&& direction.Equals(other.direction)
				&& orientation == other.orientation
				&& heading == other.heading
				&& pitch == other.pitch
				&& roll == other.roll;
		}

		/// <summary>
		/// XOR of the fields, including curve direction, end time and acceleration.
		/// </summary>
		public override int GetHashCode()
		{
			return
				profile.GetHashCode() ^
				motion.GetHashCode() ^
				position.GetHashCode() ^
				direction.GetHashCode() ^
				curveDirection.GetHashCode() ^
				curveEndTime.GetHashCode() ^
				curveAcceleration.GetHashCode() ^
				orientation.GetHashCode() ^
				heading.GetHashCode() ^
				pitch.GetHashCode() ^
				roll.GetHashCode();
		}

		/// <summary>
		/// These queries use only profile; motion and the curve have no effect on them.
		/// </summary>
		internal double GetSeparation(MotionState value, double startTime, double endTime)
		{
			return profile.GetDistanceToCatchUp(value.profile, startTime, endTime);
		}

		internal double GetCrossingTime(double destinationValue, Dorvetec.DorvetecEnums.CrossDirection crossDirection, double endTime)
		{
			return profile.GetTimeToCross(destinationValue, crossDirection, endTime);
		}

		internal double GetCrossingDistance(double destinationValue, Dorvetec.DorvetecEnums.CrossDirection crossDirection, double endTime)
		{
			return profile.GetTimeToCrossInPhase(destinationValue, crossDirection, endTime);
		}

		/// <summary>
		/// Calls Capture with the same value on both copies, then ends the curve.
		/// </summary>
		internal void RescaleProfile(double value)
		{
			profile.Capture(value);
			motion.Capture(value);
			ClearCurve();
		}

		internal void CompleteProfile()
		{
			profile.Release();
			motion.Release();
			ClearCurve();
		}
	}
}
