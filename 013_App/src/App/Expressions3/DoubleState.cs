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

    /// <summary>
    /// Notifies without a change kind, unlike CopyFrom which passes Changed.
    /// </summary>
    public void SetValue(double value)
    {
        Value = value;
        NotifySubscribers();
    }

    public double ToDouble() => GetValue();

    public double GetNumericValue() => GetValue();

    public double N() => GetValue();

    public double GetReturnValue() => GetValue();

    public void A(double value) => SetValue(value);

    public void a(double value) => SetValue(value);

    public void SetReturnValue(double value) => SetValue(value);

    /// <summary>
    /// Sets the starting value silently, as initialization does.
    /// </summary>
    public void SetInitialValue(double value) => SetCoreDoubleValue(value);

    public void A(ContextAction handler, ArrayIndex? arrayIndex) => SubscribeStateChange(handler, arrayIndex);

    protected override double CoreDoubleValue => Value;

    /// <summary>
    /// Writes silently, no subscribers are told.
    /// </summary>
    protected override void SetCoreDoubleValue(double value)
    {
        Value = value;
    }
}
