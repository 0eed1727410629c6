namespace DalroBex;

/// <summary>
/// Values both sides of a connection must agree on.
/// </summary>
public static class Protocol
{
    /// <summary>
    /// Domain id of a handle that carries an out-of-band message rather than naming an object;
    /// no real domain takes it.
    /// </summary>
    public const int OOBMessageDomainId = -1;
}
