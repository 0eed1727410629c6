namespace Logs
{
    /// <summary>
    /// Event arguments for an event carrying a previous and a new level.
    /// </summary>
    internal sealed class LevelChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Creates a new instance of LevelChangedEventArgs.
        /// </summary>
        /// <param name="previousLevel">The previous level value.</param>
        /// <param name="newLevel">The new level value.</param>
        public LevelChangedEventArgs(double previousLevel, double newLevel)
        {
            // Both levels are fixed at construction, so a handler always sees the pair exactly as
            // it was raised and cannot change it.
            this.previousLevel = previousLevel;
            this.newLevel = newLevel;
        }

        /// <summary>
        /// The previous level value.
        /// </summary>
        public double PreviousLevel()
        {
            return previousLevel;
        }

        /// <summary>
        /// The new level value.
        /// </summary>
        public double NewLevel()
        {
            return newLevel;
        }

        /// <summary>
        /// The previous level value.
        /// </summary>
        private readonly double previousLevel;

        /// <summary>
        /// The new level value.
        /// </summary>
        private readonly double newLevel;
    }
}
