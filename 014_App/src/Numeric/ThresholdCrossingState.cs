/*
 * Exposes a time-varying number held in DOB, always reading and writing it at the clock time
 * ClockAccess.r().d(). The public setters change DOB and then call A with ChangeKind.DnX and -1,
 * while SetStateSilently and the IfChanged methods skip that call. Case index -1 and 0 select two
 * separate DOB calculations in GetTimeUntilCross and IsRateParameter.
 */
using System;
using Dorvetec.DorvetecEnums;

namespace Numeric;

public class ThresholdCrossingState : Factories.ValueElement<JF, Jf>
{ 
    internal ThresholdCrossingState(Harvesting.ModelItem _project, global::App.Elements.ElementRunSpace _processTrigger)
        : base(_project, _processTrigger) {}

    /// <summary>
    /// Reads the DOB of the _this argument rather than this instance, evaluated at time t against
    /// the current clock time.
    /// </summary>
    public double ProjectedValueFor(ThresholdCrossingState _this, double t) => DOB.A(_this.DOB, t, ClockAccess.r().d());

    public override double GetTimeUntilCross(int caseIndex, double v, CrossDirection dir)
    {
        // Index -1 and 0 each pick a different DOB calculation for the crossing time; any other
        // index returns -1.
        if (caseIndex == -1)
        {
            return DOB.A(v, dir , ClockAccess.r().d());
        }
        else if (caseIndex == 0)
        {
            return DOB.a(v, dir , ClockAccess.r().d());
        }
        
        return -1;
    }

    public void Configure(double minVal, double maxVal, double rate, double acceleration)
    {
        // Negative values are clamped to zero. The new JF keeps the current value and rate, and
        // its end time is now plus acceleration when positive, else -1: at time 10 an acceleration
        // of 3 gives 13, while -2 becomes 0 and gives -1.
        acceleration = Math.Max(0, acceleration);
        this.DOB = new JF(minVal, maxVal, ClockAccess.r().d(), rate, acceleration,
            acceleration > 0 ? ClockAccess.r().d() + acceleration : -1, this.DOB.A(ClockAccess.r().d()), this.DOB.b(ClockAccess.r().d()));

        this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
    }

    public double CurrentValue
    {
        get => DOB.A(ClockAccess.r().d());
        set
        {
            DOB.A(value, ClockAccess.r().d());

            this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
        }
    }

    public double CurrentRate
    {
        get => DOB.b(ClockAccess.r().d());
        set
        {
            double time = ClockAccess.r().d();
            double rate = DOB.b(time);
            // Exact comparison, so writing the same rate neither changes DOB nor calls A.
            if (rate != value)
            {
                DOB.a(value, time);

                this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
            }
        }
    }

    public double Velocity
    {
        get => DOB.b();
        set
        {
            DOB.B(value, ClockAccess.r().d());

            this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
        }
    }

    public double TimeOffset
    {
        get => DOB.C();
        set
        {
            DOB.b(value, ClockAccess.r().d());

            this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
        }
    }

    public double Acceleration => DOB.c(ClockAccess.r().d());

    public void UpdateState(double targetValue, double driftRate)
    {
        DOB.A(targetValue , driftRate , ClockAccess.r().d());
        this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
    }

    public void SetStateSilently(double targetValue, double driftRate)
    {
        DOB.A(targetValue , driftRate, ClockAccess.r().d());
    }

    public void UpdateWithRate(double rate, double driftRate, double targetValue)
    {
        // A zero drift rate changes only the rate; otherwise rate, velocity and time offset are
        // written together.
        if (driftRate == 0)
        {
            CurrentRate = rate;
        }
        else
        {
            SetRateWithDrift(rate, driftRate, targetValue);
        }
    }

    private void SetRateWithDrift(double rate, double driftRate, double targetValue)
    {
        double time = ClockAccess.r().d();
        // A is called once, and only when at least one of the three differs; targetValue goes
        // through the same DOB call the TimeOffset setter uses.
        if (this.DOB.b(time) != rate || this.DOB.b() != driftRate || this.DOB.C() != targetValue)
        {
            DOB.a(rate, time);
            DOB.B(driftRate, time);
            DOB.b(targetValue, time);
            this.A(global::App.Model.StateRunSpace.ChangeKind.DnX, -1);
        }
    }

    /// <summary>
    /// Unlike the CurrentRate setter, this and the other IfChanged methods write DOB without
    /// calling A.
    /// </summary>
    public void SetRateIfChanged(double rate)
    {
        double time = ClockAccess.r().d();
        if (rate != DOB.b(time))
        {
            DOB.a(rate, time);
        }
    }

    public void SetValueIfChanged(double targetValue)
    {
        double time = ClockAccess.r().d();
        if (targetValue != DOB.A(time))
        {
            DOB.A(targetValue, time);
        }
    }

    public void SetVelocityIfChanged(double driftRate)
    {
        double time = ClockAccess.r().d();
        if (driftRate != DOB.b())
        {
            DOB.B(driftRate, time);
        }
    }

    internal override UndefinedDimensions GetStateSnapshot(int tableValueType)
    {
        double time = ClockAccess.r().d();
        // tableValueType is not read; the last flag is true while the clock is before DOB.c(), the
        // time TimeOfNextImplicitStateChange reports, so time 10 against 13 gives true.
        return new UndefinedDimensions(time, DOB.A(time), DOB.D(), DOB.b(time), this.Velocity, time < DOB.c());
    }

    public override object TableValue(Statistics.IStatisticsSettings element) => CurrentValue;

    /// <summary>
    /// Unboxing needs a boxed double; any other type throws InvalidCastException.
    /// </summary>
    public override void SetTableValue(object value, Statistics.IStatisticsSettings element) => CurrentValue = (double)value;

    public override bool IsContinuous(int caseIndex)
    {
        if (caseIndex == -1 || caseIndex == 0)
        {
            return true;
        }

        return false;
    }

    public override bool IsRateParameter(int caseIndex, int parameterType)
    {
        if (caseIndex == -1) return parameterType == 0;

        else if (caseIndex == 0) return parameterType == 1;

        return false;
    }

    protected override bool AssignParameterCore(int parameterType, double parameterValue)
    {
        // Type 2 sets TimeOffset, which calls A, and returns false without reaching the base
        // handler.
        if (parameterType == 2)
        {
            TimeOffset = parameterValue;

            return false;
        }
        return base.AssignParameterCore(parameterType, parameterValue);
    }

    internal override void ResetState()
    {
        // Goes through the CurrentValue setter, so a reset also calls A.
        CurrentValue = this.p().a(ClockAccess.efD);
    }

    public override double TimeOfNextImplicitStateChange => DOB.c();
}
