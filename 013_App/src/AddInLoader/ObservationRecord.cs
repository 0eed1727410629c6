namespace AddInLoader;

/// <summary>
/// We store all individual observation measurements so that out WPF implementation can edit them.
/// For each observation, we also store the replication number from which it came.
/// </summary>
internal struct ObservationRecord
{
    private readonly double _value;
    private readonly int _replication;

    public ObservationRecord(double value, int replication)
    {
        _value = value;
        _replication = replication;
    }

    public readonly double GetValue() => _value;

    public readonly int GetReplication() => _replication;
}
