using System;
using Dorvetec.DorvetecEnums;

namespace App.Inventory;

/// <summary>
/// Dictionary key of a changeover row's rule group: rows with the same name, from and to value
/// types and ranges share one matrix. Ranges a row does not use are NaN and match each other.
/// </summary>
internal readonly struct ChangeoverKey : IEquatable<ChangeoverKey>
{
    public ChangeoverKey(string name, ChangeoverFromValueType fromType, double fromMinimum, double fromMaximum, ChangeoverToValueType toType, double toMinimum, double toMaximum)
    {
        _name = name;
        _fromType = fromType;
        _fromMinimum = fromMinimum;
        _fromMaximum = fromMaximum;
        _toType = toType;
        _toMinimum = toMinimum;
        _toMaximum = toMaximum;
    }

    public override bool Equals(object obj)
    {
        return obj is ChangeoverKey that && Equals(that);
    }

    public override int GetHashCode()
    {
        int hash = 17;
        hash = hash * 23 ^ (_name?.GetHashCode() ?? 0);
        hash = hash * 23 ^ _fromType.GetHashCode();
        hash = hash * 23 ^ _fromMinimum.GetHashCode();
        hash = hash * 23 ^ _fromMaximum.GetHashCode();
        hash = hash * 23 ^ _toType.GetHashCode();
        hash = hash * 23 ^ _toMinimum.GetHashCode();
        return hash * 23 ^ _toMaximum.GetHashCode();
    }

    public bool Equals(ChangeoverKey that)
    {
        // double.Equals counts NaN equal to NaN, so rows without ranges share a key.
        return _name == that._name && _fromType == that._fromType && _fromMinimum.Equals(that._fromMinimum) && _fromMaximum.Equals(that._fromMaximum)
            && _toType == that._toType && _toMinimum.Equals(that._toMinimum) && _toMaximum.Equals(that._toMaximum);
    }

    private readonly string _name;

    private readonly ChangeoverFromValueType _fromType;

    private readonly double _fromMinimum;

    private readonly double _fromMaximum;

    private readonly ChangeoverToValueType _toType;

    private readonly double _toMinimum;

    private readonly double _toMaximum;
}
