/*
 * Exposes one continuous, rate-driven state value to the simulation. It keeps the value in the
 * inherited ContinuousStateStore and reads ClockAccess.Current() for every time-dependent read or
 * write. Index -1 addresses the value itself and index 0 its rate. The snapshot, crossing-time,
 * continuity and rate-parameter overrides branch on that index and either hand other indices to
 * the base class or return fixed answers. The public setters notify cross listeners after writing;
 * the Apply methods write without notifying; the segment methods replace the whole store with a
 * new RateState built at the current time.
 */
using System;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace CollectionWrappers
{
    public class RateRunSpace : Factories.ValueElement<RateState, RateStateDefinition>
    {
        /// <summary>
        /// Initializes a new instance of the RateRunSpace class
        /// </summary>
        /// <param name="container">Container that contains this RunSpace</param>
        /// <param name="flowContext">Indicates which part of the flow that this RunSpace represents</param>
        internal RateRunSpace(Harvesting.ModelItem container, global::App.Elements.ElementRunSpace flowContext) 
            : base(container, flowContext)
        {
        }

        protected override bool InitializeParameters
        {
            get {return false; }
        }

        public double GetRate()
        {
            // The value is evaluated at the current clock time rather than read as a fixed stored
            // number.
            return ContinuousStateStore.GetValue(ClockAccess.Current().GetTime());
        }

        public void SetRate(double value)
        {
            ContinuousStateStore.SetValue(value, ClockAccess.Current().GetTime());
            // Index -1 is the same value channel that GetTimeUntilCross and GetStateSnapshot use.
            UpdateCrossListening(global::App.Model.StateRunSpace.ChangeKind.ValueChanged, -1);
        }

        public double GetInitialRate()
        {
            return ContinuousStateStore.GetRate();
        }

        public void SetInitialRate(double value)
        {
            // An equal value causes neither a store write nor a notification; the notification
            // below uses index 0, the rate channel.
            if (value != ContinuousStateStore.GetRate())
            {
                ContinuousStateStore.SetRate(value, ClockAccess.Current().GetTime());
                UpdateCrossListening(global::App.Model.StateRunSpace.ChangeKind.ValueChanged, 0);
            }
        }

        public double GetElapsed()
        {
            return ContinuousStateStore.GetElapsed();
        }

        public double GetAmount()
        {
            return ContinuousStateStore.GetAmount();
        }

        public double GetTarget()
        {
            return ContinuousStateStore.GetTarget();
        }

        public double GetLevel()
        {
            return ContinuousStateStore.GetLevel();
        }

        public double GetCumulative()
        {
            return ContinuousStateStore.GetCumulative(ClockAccess.Current().GetTime());
        }

        public override double GetTimeUntilCross(int rcp, double crossValue, CrossDirection crossDirection)
        {
            // Only the value channel has a crossing time; any other index returns -1.
            if (rcp == -1)
                return ContinuousStateStore.GetTimeUntilCross(crossValue, crossDirection, ClockAccess.Current().GetTime());
            else
                return -1;
        }

        public void SetSegment(double value, double rate)
        {
            // The old store is asked for its value and rate at the current time before it is
            // replaced, and these become the last two arguments. With value 5, rate 2, an old
            // value of 3 and an old rate of 1, the new store is built as (5, 2, now, 3, 1).
            ContinuousStateStore = new RateState(value, rate, ClockAccess.Current().GetTime(), ContinuousStateStore.GetValue(ClockAccess.Current().GetTime()), ContinuousStateStore.GetRate());
            UpdateCrossListening(global::App.Model.StateRunSpace.ChangeKind.ValueChanged, -1);
        }
        /// <summary>
        /// Makes the same change as SetInitialRate but does not notify cross listeners.
        /// </summary>
        public void ApplyInitialRate(double value)
        {
            if (value != ContinuousStateStore.GetRate())
                ContinuousStateStore.SetRate(value, ClockAccess.Current().GetTime());
        }
        /// <summary>
        /// Like SetRate, but it skips the write when the current value already equals the argument,
        /// and it sends no notification.
        /// </summary>
        public void ApplyRate(double value)
        {
            double time = ClockAccess.Current().GetTime();

            if (value != ContinuousStateStore.GetValue(time))
                ContinuousStateStore.SetValue(value, time);
        }

        public void SetState(double level, double rate)
        {
            // Level and rate are passed twice, so nothing is carried over from the old store,
            // unlike SetSegment; no listener is notified.
            ContinuousStateStore = new RateState(level, rate, ClockAccess.Current().GetTime(), level, rate);
        }

        public void RecalculateState()
        {
            // Rebuilds the store from its own level and rate at the current time and carries over
            // the value it reports now.
            ContinuousStateStore = new RateState(ContinuousStateStore.GetLevel(), ContinuousStateStore.GetRate(), ClockAccess.Current().GetTime(), ContinuousStateStore.GetValue(ClockAccess.Current().GetTime()), ContinuousStateStore.GetRate()); 
        }

        public void ReplaceSegment(double level, double rate)
        {
            // Builds the store the same way as SetSegment but without the cross-listening
            // notification.
            ContinuousStateStore = new RateState(level, rate, ClockAccess.Current().GetTime(), ContinuousStateStore.GetValue(ClockAccess.Current().GetTime()), ContinuousStateStore.GetRate());
        }

        internal override Numeric.UndefinedDimensions GetStateSnapshot(int rcp)
        {
            // Index -1 captures time, value, elapsed and rate. Index 0 places the rate in both the
            // second and third slots. Other indices go to the base class.
            if (rcp == -1)
                return new Numeric.UndefinedDimensions(ClockAccess.Current().GetTime(), ContinuousStateStore.GetValue(ClockAccess.Current().GetTime()), ContinuousStateStore.GetElapsed(), ContinuousStateStore.GetRate(), (double)0, false);
            else if (rcp == 0)
                return new Numeric.UndefinedDimensions(ClockAccess.Current().GetTime(), ContinuousStateStore.GetRate(), ContinuousStateStore.GetRate(), (double)0, (double)0, false);

            return base.GetStateSnapshot(rcp);
        }

		public override Object TableValue(Statistics.IStatisticsSettings column)
		{
            return ContinuousStateStore.GetValue(ClockAccess.Current().GetTime());
		}

        public override void SetTableValue(Object val, Statistics.IStatisticsSettings column)
        {
            // The cast unboxes val, so val must hold a boxed double; a boxed int or a null throws.
            ContinuousStateStore.SetValue((double)val, ClockAccess.Current().GetTime());
        }


    #region Simulation State Methods
        
        public override bool IsContinuous(int rcp)
        {
            if (rcp == -1)
                return true;

            return false;
        }

        public override bool IsRateParameter(int rcp, int parameterIndex)
        {
            // Only parameter 0 of the value channel counts as a rate.
            if (rcp == -1 && parameterIndex == 0)
                return true;
            return false;
        }

        public override double GetRateValue(int rcp)
        {
            if (rcp == -1)
                return GetInitialRate();
            else
                return base.GetRateValue(rcp);
        }

        internal override void ResetState()
        {
            // The initial value is taken in ClockAccess.DefaultContext, not the current clock
            // context used elsewhere.
            this.SetStateValue(this.StateVariableDefinition.GetInitialValue(ClockAccess.DefaultContext));
        }

        #endregion


    }
}
