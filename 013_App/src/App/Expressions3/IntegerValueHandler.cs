/*
 * Converts integer states, held as StateTag, to and from numeric expression values.
 * FromExpressionResult maps an infinite result to StateTag.Flagged, and a flagged tag converts
 * back to positive infinity; otherwise the tag's Index is the number. Formatting goes through
 * ValueFormatter.A with the element's unit type, and equality and hashing defer to StateTag.
 */
namespace App.Expressions3
{
    using System;
    using AddInContexts;
    using App.Facility;
    using App.Model;
    using Engine;

    internal class IntegerValueHandler
        : IValueComparer<StateTag>, System.Collections.Generic.IEqualityComparer<StateTag>
    {
        public StateTag FromExpressionResult(StateTag current, ExpressionValue result, int index, StateRunSpace state)
        {
            double value = (double)result;
            int truncated = (int)value;
            // A value is accepted silently only when truncating it to int leaves it unchanged. For
            // example, 3.0 passes, while 3.7 is reported and then stored as 3.
            if ((double)truncated != value)
            {
                // Positive and negative infinity both return StateTag.Flagged with no error, and
                // ToExpressionResult turns either back into positive infinity.
                if (global::System.Double.IsInfinity(value))
                {
                    return StateTag.Flagged;
                }
                // RuntimeErrorText for bounds err
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetTimeSource().d(), state.GetRunSpace(), state.GetRunSpace().Definition, null, 
                    string.Format(ResourceStrings.LI(), (value).ToString("G17"), state.Name),
                    null
                    );
            }
            return new StateTag(truncated);
        }

        public ExpressionValue ToExpressionResult(StateTag tag, int index, StateRunSpace state)
        {
            return (ExpressionValue)((tag.IsFlagged)
                ? (double)(global::System.Double.PositiveInfinity)
                : (double)(tag.Index)
                );
        }

        public string FormattedValue(IUnitContext context, StateTag tag, int index, StateRunSpace state)
        {
            return ValueFormatter.A((tag.IsFlagged)
                ? (double)(global::System.Double.PositiveInfinity)
                : (double)(tag.Index)
                
                , context, state.GetElementState().GetUnitType()
                );
        }

        public StateTag GetInitialValue(StateRunSpace state, ObjectRunSpace runSpace)
        {
            // The initial expression result is truncated by the int cast with no error, so 2.9
            // starts as tag 2.
            return new StateTag((int)state.GetElementState().EvaluateFor(runSpace));
        }

        public bool Equals(StateTag first, StateTag second)
        {
            return first.Equals(second);
        }

        public int GetHashCode(StateTag tag)
        {
            return tag.GetHashCode();
        }
    }
}
