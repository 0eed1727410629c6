/*
 * Holds a single double state in Value. SetValue writes it and notifies subscribers, while
 * SetInitialValue and the core setter used by table imports write it silently. Every alias getter
 * and setter routes through GetValue or SetValue.
 */
using App.Elements;
using App.Model;

namespace App.Expressions3;

internal class DoubleState : ValueStateBase<double, DoubleStateHandler>
{
    public DoubleState(StateValueProperty property, ElementRunSpace runSpace)
        : base(property, runSpace)
    {
    }

    public double GetValue()
    {
        return Value;
    }

    public void SetValue(double value)
    {
        Value = value;
        NotifySubscribers();
    }

    public double ToDouble() => GetValue();

    public double GetNumericValue() => GetValue();

    public double GetReturnValue() => GetValue();

    public void SetReturnValue(double value) => SetValue(value);

    /// <summary>
    /// Sets the starting value silently, as initialization does.
    /// </summary>
    public void SetInitialValue(double value) => SetCoreDoubleValue(value);

    /// <summary>
    /// ValueStateBase reads this for table exports and snapshots, so both report the raw stored
    /// double.
    /// </summary>
    protected override double CoreDoubleValue => Value;

    protected override void SetCoreDoubleValue(double value)
    {
        Value = value;
    }
}
