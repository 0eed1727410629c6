/*
 * Provides an equatable key that pairs an integer index with a flag.
 */
namespace App.Expressions3;

internal struct StateTag : System.IEquatable<StateTag>
{
    /// <summary>
    /// Flagged has Index 0 with the flag set, so it never equals new StateTag(0) or a default
    /// StateTag, whose flag stays false.
    /// </summary>
    public static readonly StateTag Flagged = new StateTag(equalityTimesDirty: true);

    public readonly int Index;

    public readonly bool IsFlagged = false;

    public StateTag(int rootIndex)
    {
        Index = rootIndex;
    }

    private StateTag(bool equalityTimesDirty)
    {
        Index = 0;
        IsFlagged = equalityTimesDirty;
    }

    public bool Equals(StateTag other)
    {
        if (Index == other.Index)
        {
            return IsFlagged == other.IsFlagged;
        }

        return false;
    }

    /// <summary>
    /// XOR of both parts, matching Equals, which compares both.
    /// </summary>
    public override int GetHashCode()
    {
        return Index.GetHashCode() ^ IsFlagged.GetHashCode();
    }
}
