/*
 * Bridges table import, table export and snapshots to a double that the subclass stores through
 * CoreDoubleValue and SetCoreDoubleValue.
 */
using App.Elements;
using App.Model;

namespace App.Expressions3;

internal abstract class ValueStateBase<TValue, TComparer> : App.Tables.ExpressionResultConverter<TValue, TComparer> where TComparer : IValueComparer<TValue>, new()
{
    public ValueStateBase(StateValueProperty property, ElementRunSpace runSpace)
        : base(property, runSpace)
    {
    }

    public override object TableValue(IUnitContext unitContext)
    {
        return CoreDoubleValue;
    }

    public override void SetTableValue(object value, IUnitContext unitContext)
    {
        if (value != null)
        {
            double d = System.Convert.ToDouble(value);
            SetCoreDoubleValue(d);
        }
    }

    /// <summary>
    /// Replaces the base snapshot source, which reads ExpressionValue, with the stored double.
    /// </summary>
    protected override double GetStateSnapshotValue()
    {
        return CoreDoubleValue;
    }

    protected abstract double CoreDoubleValue { get; }

    protected abstract void SetCoreDoubleValue(double doubleValue);
}
