namespace GalteZa
{
    /// <summary>
    /// Exit behaviour choices; the values follow declaration order.
    /// </summary>
    public enum ExitType
    {
        Wait,
        FirstExit,
        AlternateExit
    }
}
