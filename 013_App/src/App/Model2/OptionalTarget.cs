using Displays;

namespace App.Model2
{
    /// <summary>
    /// Outcome of finishing a collection: a target, no target, or cancelled.
    /// </summary>
    internal struct OptionalTarget
    {
        private readonly bool cancelled;
        private readonly IDisplayContainer target;

        private OptionalTarget(bool cancelled)
        {
            this.cancelled = cancelled;
            target = null;
        }

        private OptionalTarget(IDisplayContainer target)
        {
            this.target = target;
            cancelled = false;
        }

        /// <summary>
        /// False when cancelled or when the target is null. From(null) therefore gives no target
        /// without being cancelled.
        /// </summary>
        public bool HasTarget
        {
            get
            {
                return !cancelled && target != null;
            }
        }

        public bool IsCancelled
        {
            get
            {
                return cancelled;
            }
        }

        public IDisplayContainer Target
        {
            get
            {
                return target;
            }
        }

        public static OptionalTarget From(IDisplayContainer target)
        {
            return new OptionalTarget(target);
        }

        /// <summary>
        /// Cancelled carries a null target.
        /// </summary>
        public static OptionalTarget Cancelled = new OptionalTarget(true);
    }
}
