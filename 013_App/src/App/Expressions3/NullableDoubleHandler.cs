/*
 * Converts optional dates stored as plain numbers, the form NullableDoubleDateStateVariable keeps.
 * Unlike NullableDateTimeHandler, FromExpressionResult stores the number itself and calls the time
 * source's ToDateTime only to check it. The initial value and the formatted text convert between
 * that number and a date through the f() date and TimeSpanConverter.A.
 */
namespace App.Expressions3
{
    using System;
    using Nullable = System.Nullable<double>;
    using AddInContexts;
    using App.Facility;
    using App.Model;
    using App.ResourceLocations;
    using Engine;
    using TransformScopes;

    internal class NullableDoubleHandler
        : IValueComparer<Nullable>, System.Collections.Generic.IEqualityComparer<Nullable>
    {
        public Nullable FromExpressionResult(Nullable current, ExpressionValue result, int index, StateRunSpace state)
        {
            double value = (double)result;
            if (global::System.Double.IsNaN(value))
            {
                return default(Nullable);
            }
            // Infinity is reported but does not return early, so it also goes through the check
            // below.
            if (global::System.Double.IsInfinity(value))
            {
                // RuntimeErrorText for bounds err
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetTimeSource().d(), state.GetRunSpace(), state.GetRunSpace().Definition, null, 
                    string.Format(ResourceStrings.kk(), value, state.Name),
                    null
                    );
            }
            try
            {
                // The converted date is discarded; the call only reports numbers that the time
                // source cannot turn into a date.
                state.GetRunSpace().GetTimeSource().ToDateTime(value);
            }
            catch(global::System.Exception ex) when
                (
                    ex is global::System.ArgumentOutOfRangeException
                    || ex is global::System.OverflowException
                    || ex is global::System.ArgumentException
                )
            {
                // RuntimeErrorText for bounds err
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetTimeSource().d(), state.GetRunSpace(), state.GetRunSpace().Definition, null, 
                    string.Format(ResourceStrings.kL(), value, state.Name),
                    null
                    );
            }
            // The number is kept even after an error was reported, so an out-of-range value is
            // both reported and stored.
            return new Nullable(value);
        }

        public ExpressionValue ToExpressionResult(Nullable value, int index, StateRunSpace state)
        {
            return (ExpressionValue)((value.HasValue)
                ? value.Value
                : global::System.Double.NaN
                );
        }

        public string FormattedValue(IUnitContext context, Nullable value, int index, StateRunSpace state)
        {
            // The stored offset is added to the time source's f() date, so the text shows a date
            // and not the raw number.
            return (value.HasValue)
                ? (state.GetRunSpace().GetTimeSource().f() + TimeSpanConverter.A(value.Value)).ToString()
                : (@"[None]")
                ;
        }

        public Nullable GetInitialValue(StateRunSpace state, ObjectRunSpace runSpace)
        {
            DateTime? initial = state.GetElementState().Element.GetInitialDateTime();
            if (!initial.HasValue)
            {
                return default(Nullable);
            }
            // The initial date is stored as its offset from the run space's f() date, the inverse
            // of the formatting above.
            return new Nullable(TimeSpanConverter.A(initial.Value - runSpace.GetTimeSource().f()));
        }

        public bool Equals(Nullable first, Nullable second)
        {
            Nullable left = first;
            Nullable right = second;
            // Two values are equal when both are empty, or when both have values and those numbers
            // compare equal; one empty and one filled value are unequal.
            return !(!left.HasValue
                ? right.HasValue
                : left.GetValueOrDefault() != right.GetValueOrDefault()
                || !right.HasValue
                );
        }

        public int GetHashCode(Nullable value)
        {
            return value.GetHashCode();
        }
    }
}
