namespace Pooling;

/// <summary>
/// An immutable amount moving from a source object to a target object. The amount is stored as
/// given and is not checked.
/// </summary>
internal struct ResourceFlow
{
    private readonly App.Processing.AssociatedObject _source;

    private readonly App.Processing.AssociatedObject _target;

    private readonly double _amount;

    public readonly App.Processing.AssociatedObject GetSource()
    {
        return _source;
    }

    public readonly App.Processing.AssociatedObject GetTarget()
    {
        return _target;
    }

    public readonly double GetAmount()
    {
        return _amount;
    }

    public ResourceFlow(App.Processing.AssociatedObject source, App.Processing.AssociatedObject target, double amount)
    {
        _source = source;
        _target = target;
        _amount = amount;
    }
}
