/*
 * Converts optional date states to and from numeric expression values. NaN stands for no date in
 * both directions. Other numbers go through the run space's time source. A date goes back as the
 * TimeSpanConverter.A value of its offset from the time source's f() date. Equality treats two
 * empty values as equal and an empty and a filled value as different.
 */
namespace App.Expressions3
{
    using System;
    using AddInContexts;
    using App.Facility;
    using App.Model;
    using App.ResourceLocations;
    using AutoCompleteProviders;
    using Engine;
    using TransformScopes;

    internal class NullableDateTimeHandler
        : IValueComparer<DateTime?>, System.Collections.Generic.IEqualityComparer<DateTime?>
    {
        public DateTime? FromExpressionResult(DateTime? current, ExpressionValue result, int index, StateRunSpace state)
        {
            double value = (double)result;
            if (global::System.Double.IsNaN(value))
            {
                return default(DateTime?);
            }
            // Infinity is reported but does not return early, so the conversion below is still
            // attempted and may report a second error.
            if (global::System.Double.IsInfinity(value))
            {
                // RuntimeErrorText for bounds err
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetTimeSource().d(), state.GetRunSpace(), state.GetRunSpace().Definition, null, 
                    string.Format(ResourceStrings.kk(), value, state.Name),
                    null
                    );
            }
            DateTime? converted = default(DateTime?);
            // Range, overflow and argument errors from the time source conversion are reported
            // through the runtime error handler instead of being thrown, and the result then stays
            // null.
            try
            {
                converted = new DateTime?(state.GetRunSpace().GetTimeSource().ToDateTime(value));                
            }
            catch(global::System.Exception ex) when
                (
                    ex is global::System.ArgumentOutOfRangeException
                    || ex is global::System.OverflowException
                    || ex is global::System.ArgumentException
                )
            {
                state.GetRunSpace().runtimeErrorHandler(state.GetRunSpace().GetTimeSource().d(), (IRunSpaceContext)state.GetRunSpace(), (ObjectInstance)state.GetRunSpace().Definition, null, 
                    string.Format(ResourceStrings.kL(), value, state.Name),
                    null
                    );
            }
            return converted;
        }

        public ExpressionValue ToExpressionResult(DateTime? value, int index, StateRunSpace state)
        {
            // No date becomes NaN, which FromExpressionResult turns back into null, so an empty
            // value survives a round trip.
            return (ExpressionValue)(((value.HasValue))
                ? TimeSpanConverter.A(value.Value - state.GetRunSpace().GetTimeSource().f())
                : global::System.Double.NaN
                );
        }

        public string FormattedValue(IUnitContext context, DateTime? value, int index, StateRunSpace state)
        {
            // A date is shown with DateTime.ToString in the current culture; the unit context is
            // not used.
            return (value.HasValue)
                ? value.Value.ToString()
                : (@"[None]")
                ;
        }

        public DateTime? GetInitialValue(StateRunSpace state, ObjectRunSpace runSpace)
        {
            return state.GetElementState().Element.GetInitialDateTime();
        }

        public bool Equals(DateTime? first, DateTime? second)
        {
            DateTime? left = first;
            DateTime? right = second;
            // One empty and one filled value differ and two empty values are equal; otherwise the
            // dates themselves are compared.
            if (left.HasValue != right.HasValue)
            {
                return false;
            }
            if (!left.HasValue)
            {
                return true;
            }
            return left.GetValueOrDefault() == right.GetValueOrDefault();
        }

        public int GetHashCode(DateTime? value)
        {
            return value.GetHashCode();
        }
    }
}
