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
        return currentValue;
    }

    /// <summary>
    /// Notifies without a change kind, unlike CopyFrom which passes Changed.
    /// </summary>
    public void SetValue(double value)
    {
        currentValue = value;
        NotifySubscribers();
    }

    protected override double CoreDoubleValue => currentValue;

    /// <summary>
    /// Writes silently, no subscribers are told.
    /// </summary>
    protected override void SetCoreDoubleValue(double value)
    {
        currentValue = value;
    }
}
