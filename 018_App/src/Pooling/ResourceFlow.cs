/*
 * Immutable value that pairs a source and a target ObjectRunSpace with a double amount. The
 * constructor sets all three fields once, and the readonly getters only return them, so a flow
 * cannot be changed after it is built.
 */
namespace Pooling;

internal struct ResourceFlow
{
    private readonly global::App.Facility.ObjectRunSpace _source;

    private readonly global::App.Facility.ObjectRunSpace _target;

    private readonly double _amount;

    public readonly global::App.Facility.ObjectRunSpace GetSource()
    {
        return _source;
    }

    public readonly global::App.Facility.ObjectRunSpace GetTarget()
    {
        return _target;
    }

    public readonly double GetAmount()
    {
        return _amount;
    }

    public ResourceFlow(global::App.Facility.ObjectRunSpace source, global::App.Facility.ObjectRunSpace target, double amount)
    {
        _source = source;
        _target = target;
        _amount = amount;
    }
}
