/*
 * Converts boolean states to and from the engine's numeric expression values, with true as 1.0 and
 * false as 0.0. Formatting gives "True" or "False", and equality and hashing use plain bool
 * comparison.
 */
namespace App.Expressions3
{
    using AddInContexts;
    using App.Facility;
    using App.Model;
    using Engine;

    internal class BooleanValueHandler
        : IValueComparer<bool>, System.Collections.Generic.IEqualityComparer<bool>
    {
        public bool FromExpressionResult(bool current, ExpressionValue result, int index, StateRunSpace state)
        {
            double value = (double)result;
            // Any number other than 0.0 or 1.0 is reported through the run space's runtime error
            // handler, but the conversion still goes on.
            if (value != 0.0
                && value != 1.0)
            {
                // RuntimeErrorText for invalid number
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetTimeSource().d(), state.GetRunSpace(), state.GetRunSpace().Definition, null, 
                    string.Format(ResourceStrings.kB(), value, state.Name),
                    null
                    );
            }
            // Only exactly 1.0 gives true. For example, 2.0 or NaN is reported above and then
            // returns false.
            return value == 1.0;
        }

        public ExpressionValue ToExpressionResult(bool value, int index, StateRunSpace state)
        {
            return (ExpressionValue)((value) ? 1.0 : 0.0);
        }

        public string FormattedValue(IUnitContext context, bool value, int index, StateRunSpace state)
        {
            return (value) ? @"True" : @"False";
        }

        public bool GetInitialValue(StateRunSpace state, ObjectRunSpace runSpace)
        {
            // Unlike FromExpressionResult, this raises no error; any initial result other than
            // exactly 1.0 starts as false.
            return state.GetElementState().EvaluateFor(runSpace) == 1.0;
        }

        public bool Equals(bool first, bool second)
        {
            return first == second;
        }

        public int GetHashCode(bool value)
        {
            return value.GetHashCode();
        }
    }
}
