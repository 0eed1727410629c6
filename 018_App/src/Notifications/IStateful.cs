namespace Notifications
{
    /// <summary>
    /// With no previous state, the previous value is zero and the previous name is null.
    /// </summary>
    public interface IStateful
    {
        /// <summary>
        /// Returns the value of the previous state, if there is a previous state.  If there is not previous
        /// state, returns zero.
        /// </summary>
        int GetPreviousStateValue();

        /// <summary>
        /// Returns the value of the current state.
        /// </summary>
        int GetCurrentStateValue();

        /// <summary>
        /// Returns the name of the previous state, if there is a previous state.  If there is not previous
        /// state, returns null.
        /// </summary>
        string GetPreviousStateName();

        /// <summary>
        /// Returns the name of the current state.
        /// </summary>
        string GetCurrentStateName();

        /// <summary>
        /// Raised when the state changes.
        /// </summary>
        event System.EventHandler StateChanged;
    }
}
