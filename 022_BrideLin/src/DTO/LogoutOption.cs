namespace BrideLin.DTO
{
    public enum LogoutOption
    {
        /// <summary>
        /// Phase 0 sessions run until explicitly logged out
        /// </summary>
        Never = 1,
        /// <summary>
        /// Phase 1 sessions logout after a specified time relative to login
        /// </summary>
        OneTimeSpecificTime,

        /// <summary>
        /// Phase 2 sessions logout at a specified time everyday
        /// </summary>
        DailyLogoutTime,

        /// <summary>
        /// Default option, user should never value this, because users should explicitly choose
        /// the value
        /// </summary>
        Default
    }
}
