using System;

namespace ModelDefinitions;

/// <summary>
/// Immutable event payload pairing a session key with an item count.
/// </summary>
public class DataEventArgs : EventArgs
{
    private SessionKey key;

    private int count;

    /// <summary>
    /// Internal constructor: only code in this assembly can raise these events; count is stored
    /// unchecked.
    /// </summary>
    internal DataEventArgs(SessionKey key, int count)
    {
        this.key = key;
        this.count = count;
    }

    public SessionKey GetKey()
    {
        return key;
    }

    public int GetCount()
    {
        return count;
    }
}

/// <summary>
/// Identifies one session; two keys are the same session only when they are the same instance.
/// </summary>
public sealed class SessionKey
{
}
