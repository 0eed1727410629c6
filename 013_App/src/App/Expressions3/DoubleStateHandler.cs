/*
 * Converts, formats, initializes and compares double state values for the generic state classes.
 * The conversions ignore the current value, the index and the state. Initial values come from the
 * state's property definition evaluated in the given run space, and formatting uses that
 * property's unit type.
 */
namespace App.Expressions3;

internal class DoubleStateHandler : IValueComparer<double>, System.Collections.Generic.IEqualityComparer<double>
{
    public double FromExpressionResult(double current, Engine.ExpressionValue value, int index, App.Model.StateRunSpace state)
    {
        return (double)value;
    }

    public Engine.ExpressionValue ToExpressionResult(double value, int index, App.Model.StateRunSpace state)
    {
        return (Engine.ExpressionValue)value;
    }

    public string FormattedValue(IUnitContext unitContext, double value, int index, App.Model.StateRunSpace state)
    {
        return ValueFormatter.Format(value, unitContext, state.GetElementState().GetUnitType());
    }

    public double GetInitialValue(App.Model.StateRunSpace state, App.Facility.ObjectRunSpace runSpace)
    {
        return state.GetElementState().EvaluateFor(runSpace);
    }

    /// <summary>
    /// Uses ==, so a NaN is never equal to any value, itself included.
    /// </summary>
    public bool Equals(double x, double y)
    {
        return x == y;
    }

    public int GetHashCode(double value)
    {
        return value.GetHashCode();
    }
}
