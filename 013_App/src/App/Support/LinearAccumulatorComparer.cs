/*
 * Adapts LinearAccumulator to the expression and state system. Index -1 addresses the level, and
 * index 0 addresses the rate. Reads and writes use the owning run space's current time, and
 * initial values come from the element's RateProperties.
 */
using System.Collections.Generic;
using App.Expressions3;
using App.Facility;
using App.Model;
using Engine;

namespace App.Support
{
    internal class LinearAccumulatorComparer : IValueComparer<LinearAccumulator>, IEqualityComparer<LinearAccumulator>
    {
        /// <summary>
        /// Because the accumulator is a struct passed by value, the changed copy is returned and
        /// the caller must store it. Indexes other than -1 and 0 leave the value unchanged.
        /// </summary>
        public LinearAccumulator FromExpressionResult(LinearAccumulator value, ExpressionValue result, int index, StateRunSpace stateRunSpace)
        {
            if (index == -1)
            {
                // Writing the level makes it jump to the result at the current time while the rate
                // is kept.
                value.ResetAt(result.GetNumber(), stateRunSpace.GetRunSpace().GetTimeSource().GetCurrentTime());
            }
            else if (index == 0)
            {
                // Writing the rate keeps the level continuous and bends the line at the current
                // time.
                value.ChangeRate(result.GetNumber(), stateRunSpace.GetRunSpace().GetTimeSource().GetCurrentTime());
            }
            return value;
        }

        public ExpressionValue ToExpressionResult(LinearAccumulator value, int index, StateRunSpace stateRunSpace)
        {
            if (index == -1)
            {
                // The level read is the value extrapolated to the current time, not the stored
                // level.
                return (ExpressionValue)value.LevelAt(stateRunSpace.GetRunSpace().GetTimeSource().GetCurrentTime());
            }
            if (index == 0)
            {
                return (ExpressionValue)value.GetRate();
            }
            // Indexes other than -1 and 0 give ExpressionValue.AnyValue.
            return ExpressionValue.AnyValue;
        }

        public string FormattedValue(IUnitContext units, LinearAccumulator value, int index, StateRunSpace stateRunSpace)
        {
            if (index == -1)
            {
                return ValueFormatter.Format(value.LevelAt(stateRunSpace.GetRunSpace().GetTimeSource().GetCurrentTime()), units, stateRunSpace.GetElementState().GetUnitType());
            }
            if (index == 0)
            {
                // The rate is formatted in the rate form of the state's unit type; unknown indexes
                // give null.
                return ValueFormatter.Format(value.GetRate(), units, ValueFormatter.GetRateUnitType(stateRunSpace.GetElementState().GetUnitType()));
            }
            return null;
        }

        public LinearAccumulator GetInitialValue(StateRunSpace stateRunSpace, ObjectRunSpace owner)
        {
            // The state's element must be a RateProperties, or the cast throws
            // InvalidCastException.
            RateProperties properties = (RateProperties)stateRunSpace.GetElementState().Element;
            double startTime = owner != null ? owner.GetTimeSource().GetCurrentTime() : 0d;
            // The level comes from evaluating the state for the owner, and the rate is the initial
            // rate, which is also stored as the previous rate. The start time is the owner's
            // current time, or 0 without an owner, and lastLevel starts at 0.
            return new LinearAccumulator(stateRunSpace.GetElementState().EvaluateFor(owner), properties.RateValue, startTime, 0d, properties.RateValue);
        }

        public bool Equals(LinearAccumulator x, LinearAccumulator y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(LinearAccumulator value)
        {
            return value.GetHashCode();
        }
    }
}
