namespace Logs
{
    /// <summary>
    /// Event arguments for an event carrying a previous and a new quantity.
    /// </summary>
    internal sealed class QuantityChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Creates a new instance of QuantityChangedEventArgs.
        /// </summary>
        /// <param name="previousQuantity">The previous quantity value.</param>
        /// <param name="newQuantity">The new quantity value.</param>
        public QuantityChangedEventArgs(double previousQuantity, double newQuantity)
        {
            // Both values are fixed at construction, so a handler always sees the pair exactly as
            // it was raised.
            this.previousQuantity = previousQuantity;
            this.newQuantity = newQuantity;
        }

        /// <summary>
        /// The previous quantity value.
        /// </summary>
        public double PreviousQuantity()
        {
            return previousQuantity;
        }

        /// <summary>
        /// The new quantity value.
        /// </summary>
        public double NewQuantity()
        {
            return newQuantity;
        }

        /// <summary>
        /// The previous quantity value.
        /// </summary>
        private readonly double previousQuantity;

        /// <summary>
        /// The new quantity value.
        /// </summary>
        private readonly double newQuantity;
    }
}
