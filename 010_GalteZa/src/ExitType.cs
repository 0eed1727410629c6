namespace GalteZa
{
    /// <summary>
    /// Exit behaviour choices; the values follow declaration order.
    /// FollowProcessFlow is another name of FirstExit.
    /// </summary>
    public enum ExitType
    {
        Wait,
        FirstExit,
        AlternateExit,
        FollowProcessFlow = FirstExit
    }
}
