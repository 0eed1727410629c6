/*
 * Exposes a motion profile held as this element's value to the rest of the model through readers,
 * setters and parameter hooks. Readers sample the profile at the run space's current time. Most
 * setters write the profile at that time and then notify subscribers with ChangeKind.None and
 * index -1, but SetAnchor, SetVectorAt, SetRate, SetSpan, SetRange and Advance change the profile
 * silently. The overrides map parameter indices -1, 0 and 6 to 8, and snapshot indices -1 to 8,
 * onto profile quantities. The many one-line members at the end forward to these core methods
 * under other names.
 */
using App.Memory;
using AgentStatistics;
using Dorvetec.DorvetecEnums;
using AldaLix;
using App.Model;
using App.Elements;
using Engine;
using App.Expressions2;
using App.Expressions3;
using App.ModelHelper;

namespace AgentStatistics
{
	class ScalarElement : ParameterElementBase<MotionState, MotionStateHandler>
	{
		public ScalarElement(StateValueProperty property, ElementRunSpace owner) : base(property, owner)
		{
		}

		/// <summary>
		/// The motion profile this state holds.
		/// </summary>
		private ref MotionState State => ref Value;

		/// <summary>
		/// Completes the profile only after the base copy, so completion runs on the copied data
		/// rather than on the state it replaced.
		/// </summary>
		protected override void CopyFromCore(StateRunSpace other)
		{
			base.CopyFromCore(other);
			this.State.CompleteProfile();
		}

		public void SetPoint(DoubleVector3 value)
		{
			this.SetPointTracked(value, true);
		}

		/// <summary>
		/// removeTime is forwarded unchanged to SetVelocity together with the current time;
		/// SetPoint always passes true.
		/// </summary>
		public void SetPointTracked(DoubleVector3 value, bool removeTime)
		{
			this.State.SetVelocity(value, removeTime, RunSpace.GetTimeSource().GetCurrentTime());
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		public void SetVector(Location2 value)
		{
			this.State.SetPositionFixed(value, RunSpace.GetTimeSource().GetCurrentTime());
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		/// <summary>
		/// Orders by Amount first and uses Elapsed only on an exact tie, e.g. Amounts 3 and 3 with
		/// Elapsed 2 and 1 give true. A NaN Amount makes the first test unequal and the &gt; test
		/// false.
		/// </summary>
		public bool IsAfter(ScalarElement other)
		{
			double pos = this.Amount();
			double otherPos = other.Amount();
			if (pos != otherPos)
				return pos > otherPos;
			else
				return this.Elapsed() > other.Elapsed();
		}

		/// <summary>
		/// Equal only when both Amount and Elapsed match exactly; no tolerance is applied to either
		/// double.
		/// </summary>
		public bool IsSameAs(ScalarElement other)
		{
			if (this.Amount() != other.Amount())
				return false;
			return this.Elapsed() == other.Elapsed();
		}

		public double Level()
		{
			return this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public void SetLevel(double value)
		{
			this.State.SetPositionAt(value, RunSpace.GetTimeSource().GetCurrentTime());
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		public double Speed()
		{
			return this.State.GetProfileExtent(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public double Amount()
		{
			return this.State.GetOrientationRateAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public void SetAmount(double value)
		{
			this.ApplyAmount(value);
		}

		/// <summary>
		/// Reads the rate and writes it at the same sampled time, and skips both the write and the
		/// notification when the value is unchanged. A NaN value never compares equal, so it is
		/// always written.
		/// </summary>
		internal void ApplyAmount(double value)
		{
			double now = RunSpace.GetTimeSource().GetCurrentTime();
			if (this.State.GetOrientationRateAt(now) != value)
			{
				this.State.SetVelocityAt(value, now);
				base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
			}
		}

		public double Total()
		{
			return this.State.ProfileRate();
		}

		public double Offset()
		{
			return this.State.GetProfileAccelerationAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public double Duration()
		{
			return this.State.GetProfileSpeedAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public double Capacity()
		{
			return this.State.ProfileStart();
		}

		public void SetDuration(double value)
		{
			this.State.SetDecelerationAt(value, RunSpace.GetTimeSource().GetCurrentTime());
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		protected double Elapsed()
		{
			return this.State.ProfileAcceleration();
		}

		public DoubleVector3 Anchor()
		{
			return this.State.Velocity();
		}

		public DoubleVector3 CurrentAnchor()
		{
			return this.State.VelocityAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public Quaternion Orientation()
		{
			return this.State.Orientation();
		}

		public Quaternion OrientationAt(double when)
		{
			return this.State.OrientationAt(when);
		}

		public double Weight()
		{
			return this.State.Heading();
		}

		public double Inertia()
		{
			return this.State.Roll();
		}

		public DoubleVector3 Heading()
		{
			return DoubleVector3.From(this.State.ComputedOrientation());
		}

		public void SetAnchor(DoubleVector3 v)
		{
			this.State.SetVelocityVector(v);
		}

		public void SetVectorAt(Location2 v)
		{
			this.State.SetPositionHold(v, RunSpace.GetTimeSource().GetCurrentTime());
		}

		/// <summary>
		/// Writes three profile values at the current time and then sends a single notification
		/// after all of them.
		/// </summary>
		public void SetXyz(double p, double v, double acceleration)
		{
			this.State.SetVelocityAt(p, RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetAccelerationAt(v, RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetDecelerationAt(acceleration, RunSpace.GetTimeSource().GetCurrentTime());
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		/// <summary>
		/// A NaN X in p leaves the position vector untouched, so callers can update only the scalar
		/// terms. SetDirection receives the inverse of hasTime, whereas SetVelocity receives
		/// hasTime itself.
		/// </summary>
		public void SetTrajectory(DoubleVector3 p, bool hasTime, double v, double acceleration, double jerk, DoubleVector3 s)
		{
			double elapsedTime = 0;
			var physicalPosition = p;
			if (!double.IsNaN(physicalPosition.X))
			{
				this.State.SetVelocity(physicalPosition, hasTime, RunSpace.GetTimeSource().GetCurrentTime());
			}
			this.State.SetVelocityAt(v, RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetAccelerationAt(acceleration, RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetDecelerationAt(jerk, RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetDirection(s, RunSpace.GetTimeSource().GetCurrentTime(), !hasTime);
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		/// <summary>
		/// Unlike SetLevel, which makes the same profile call, this does not notify subscribers;
		/// SetSpan and SetRange are silent as well.
		/// </summary>
		public void SetRate(double newPosition)
		{
			this.State.SetPositionAt(newPosition, RunSpace.GetTimeSource().GetCurrentTime());
		}

		public void SetSpan(double newVelocity)
		{
			this.State.SetVelocityAt(newVelocity, RunSpace.GetTimeSource().GetCurrentTime());
		}

		public void SetRange(double newAcceleration, double newJerk)
		{
			this.State.SetPositionWithRate(newAcceleration, newJerk, RunSpace.GetTimeSource().GetCurrentTime());
		}

		public void Touch()
		{
			base.NotifySubscribers(StateRunSpace.ChangeKind.None, -1);
		}

		/// <summary>
		/// The old value is sampled before the write so the difference can be stored as the new
		/// profile start. For example, a value of 10 advanced with delta 4 stores a start of 4 − 10
		/// = −6.
		/// </summary>
		public void Advance(double delta)
		{
			double originalPosition = this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetPositionAt(delta, RunSpace.GetTimeSource().GetCurrentTime());
			this.State.SetProfileStart(delta - originalPosition);
		}

		public double ComputeDelta(ScalarElement other, double after)
		{
			return this.State.GetSeparation(other.State, after, RunSpace.GetTimeSource().GetCurrentTime());
		}

		/// <summary>
		/// Index -1 asks the profile for a crossing time and index 0 for a crossing distance. Any
		/// other index returns -1.
		/// </summary>
		public override double GetTimeUntilCross(int stateIndex, double value, CrossDirection direction)
		{
			switch (stateIndex)
			{
				case -1:
					return this.State.GetCrossingTime(value, direction, RunSpace.GetTimeSource().GetCurrentTime());
				case 0:
					return this.State.GetCrossingDistance(value, direction, RunSpace.GetTimeSource().GetCurrentTime());
				default:
					return -1;
			}
		}

		public Location2 Vector()
		{
			return this.State.PositionAt(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public override object TableValue(IUnitContext state)
		{
			return this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime());
		}

		public override void SetTableValue(object value, IUnitContext state)
		{
			this.State.SetPositionAt((double)value, RunSpace.GetTimeSource().GetCurrentTime());
		}

		/// <summary>
		/// Only indices -1, 0 and 6 to 8 are reported continuous, which are the same indices
		/// GetRateValue and IsRateParameter handle.
		/// </summary>
		public override bool IsContinuous(int index)
		{
			switch (index)
			{
				case -1:
				case 0:
				case 6:
				case 7:
				case 8:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Parameter 0 is the rate of state 1, while parameters -1, 6, 7 and 8 are rates of state
		/// 0. Every other pair is false.
		/// </summary>
		public override bool IsRateParameter(int parameterIndex, int stateIndex)
		{
			switch (parameterIndex)
			{
				case -1:
					return stateIndex == 0;
				case 0:
					return stateIndex == 1;
				case 6:
					return stateIndex == 0;
				case 7:
					return stateIndex == 0;
				case 8:
					return stateIndex == 0;
				default:
					return false;
			}
		}

		/// <summary>
		/// Indices 6 to 8 scale the scalar rate by one component of the velocity vector. For
		/// example, Amount 2 and Anchor (0.6, 0, 0.8) give 1.2 for index 6, 0 for index 7 and 1.6
		/// for index 8.
		/// </summary>
		public override double GetRateValue(int parameterIndex)
		{
			switch (parameterIndex)
			{
				case -1:
					return this.Amount();
				case 0:
					return this.Offset();
				case 6:
					return this.Amount()*this.Anchor().X;
				case 7:
					return this.Amount()*this.Anchor().Y;
				case 8:
					return this.Amount()*this.Anchor().Z;
			}

			return base.GetRateValue(parameterIndex);
		}

		/// <summary>
		/// Parameter 0 is routed through SetAmount, so it notifies only on change, and parameter 2
		/// through SetDuration. Both return false and bypass the base handling; any other index
		/// goes to the base.
		/// </summary>
		protected override bool AssignParameterCore(int parameterIndex, double newValue)
		{
			switch (parameterIndex)
			{
				case 0:
					this.SetAmount(newValue);
					return false;
				case 2:
					this.SetDuration(newValue);
					return false;
			}
			return base.AssignParameterCore(parameterIndex, newValue);
		}

		internal void Sync()
		{
			this.State.RescaleProfile(RunSpace.GetTimeSource().GetCurrentTime());
		}

		internal void Finish()
		{
			this.State.CompleteProfile();
		}

		/// <summary>
		/// Every snapshot starts with the current time. The trailing flag is true only while that
		/// time is before ProfileFinish, the same instant TimeOfNextImplicitStateChange reports.
		/// Indices 1 to 5 repeat one constant with zero third and fourth terms.
		/// </summary>
		internal override BoxSpec GetStateSnapshot(int index)
		{
			switch(index)
			{
				case -1:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime()), this.State.ProfileDuration(), this.State.GetOrientationRateAt(RunSpace.GetTimeSource().GetCurrentTime()),
						this.State.ProfileAcceleration(), RunSpace.GetTimeSource().GetCurrentTime() < this.State.ProfileFinish());
				case 0:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.GetOrientationRateAt(RunSpace.GetTimeSource().GetCurrentTime()), this.State.ProfileRate(),
						RunSpace.GetTimeSource().GetCurrentTime() < this.State.ProfileFinish() ? this.State.ProfileAcceleration() : 0, 0, false);
				case 1:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.ProfileAcceleration(), this.State.ProfileAcceleration(), 0, 0, false);
				case 2:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.ProfileStart(), this.State.ProfileStart(), 0, 0, false);
				case 3:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.Heading(), this.State.Heading(), 0, 0, false);
				case 4:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.Pitch(), this.State.Pitch(), 0, 0, false);
				case 5:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.Roll(), this.State.Roll(), 0, 0, false);
				// Each axis value is Position plus Velocity times the scalar profile value, e.g. X
				// 5, velocity X 0.5 and value 10 give 10. The end term uses ProfileDuration in
				// place of the value.
				case 6:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.Position().X + this.State.Velocity().X * this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime()), 
						this.State.Position().X + this.State.Velocity().X * this.State.ProfileDuration(),
						this.State.Velocity().X * this.State.GetOrientationRateAt(RunSpace.GetTimeSource().GetCurrentTime()),
						this.State.Velocity().X * this.State.ProfileAcceleration(), RunSpace.GetTimeSource().GetCurrentTime() < this.State.ProfileFinish());
				case 7:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.Position().Y + this.State.Velocity().Y * this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime()), 
						this.State.Position().Y + this.State.Velocity().Y * this.State.ProfileDuration(),
						this.State.Velocity().Y * this.State.GetOrientationRateAt(RunSpace.GetTimeSource().GetCurrentTime()),
						this.State.Velocity().Y * this.State.ProfileAcceleration(), RunSpace.GetTimeSource().GetCurrentTime() < this.State.ProfileFinish());
				case 8:
					return new BoxSpec(RunSpace.GetTimeSource().GetCurrentTime(), this.State.Position().Z + this.State.Velocity().Z * this.State.GetProfileValue(RunSpace.GetTimeSource().GetCurrentTime()),
						this.State.Position().Z + this.State.Velocity().Z * this.State.ProfileDuration(),
						this.State.Velocity().Z * this.State.GetOrientationRateAt(RunSpace.GetTimeSource().GetCurrentTime()),
						this.State.Velocity().Z * this.State.ProfileAcceleration(), RunSpace.GetTimeSource().GetCurrentTime() < this.State.ProfileFinish());
			}

			return base.GetStateSnapshot(index);
		}

		/// <summary>
		/// These three forward to SetVector, which uses the fixed-position write and notifies
		/// subscribers.
		/// </summary>
		public void SetLocation(Location2 value) => this.SetVector(value);

		public void PlaceAt(Location2 value) => this.SetVector(value);

		public void Clear(Location2 value) => this.SetVector(value);

		// The state's value, as its table value reads and sets it.
		public double GetValue() => this.Level();

		public void SetValue(double value) => this.SetLevel(value);

		/// <summary>
		/// The one-line members below are alternate names for the core readers and setters above,
		/// with no logic of their own.
		/// </summary>
		public double J() => this.Speed();

		public double GetDistanceTraveled() => this.Speed();

		public double j() => this.Amount();

		public double GetVelocity() => this.Amount();

		public void a(double value) => this.SetAmount(value);

		/// <summary>
		/// These setters go through SetAmount, so setting the current rate again sends no
		/// notification.
		/// </summary>
		public void SetVelocity(double value) => this.SetAmount(value);

		public void SetUnconstrainedVelocity(double value) => this.SetAmount(value);

		public void ChangeCurrentMovementDesiredSpeed(double value) => this.SetAmount(value);

		/// <summary>
		/// Places the traveler at a new position along its link while it stays where it is (a turn
		/// around measures its position from the other end), keeping its distance traveled: Advance.
		/// </summary>
		public void c(double position) => this.Advance(position);

		/// <summary>Sets the position along the link without telling subscribers (SetRate).</summary>
		public void d(double position) => this.SetRate(position);

		public double k() => this.Offset();

		public double GetAcceleration() => this.Offset();

		public DoubleVector3 m() => this.Anchor();

		/// <summary>The X and Z components of the velocity vector; an agent with either non-zero is moving.</summary>
		public double GetX() => this.Anchor().X;

		public double GetZ() => this.Anchor().Z;

		public Quaternion GetOrientation(double when) => this.OrientationAt(when);

		public double GetYaw() => this.Weight();

		public double GetRoll() => this.Inertia();

		public DoubleVector3 GetDirectionVector() => this.Heading();

		/// <summary>The unit direction of movement (m(), the direction a() sets from the link's segment), as the agent's run-time data gives it.</summary>
		public global::GalteZa.FacilityDirection GetUnitDirection()
		{
			DoubleVector3 direction = this.Anchor();
			return new global::GalteZa.FacilityDirection(direction.X, direction.Y, direction.Z);
		}

		/// <summary>
		/// Unlike SetPoint, this overload writes the vector without a time argument and without
		/// notifying subscribers.
		/// </summary>
		public void a(DoubleVector3 value) => this.SetAnchor(value);

		/// <summary>
		/// Uses the hold variant of the position write and sends no notification, unlike SetVector.
		/// </summary>
		public void a(Location2 value) => this.SetVectorAt(value);

		/// <summary>
		/// Keeps the three-value order of SetXyz: the first goes to SetVelocityAt, the second to
		/// SetAccelerationAt and the third to SetDecelerationAt.
		/// </summary>
		public void SetMovingState(double p, double v, double acceleration) => this.SetXyz(p, v, acceleration);

		public Location2 GetFrontEdgeLocation() => this.Vector();

		public Location2 GetVector() => this.Vector();

		/// <summary>
		/// The base is told the next self-driven change happens at the profile's finish time.
		/// </summary>
		public override double TimeOfNextImplicitStateChange => this.State.ProfileFinish();
	}
}
