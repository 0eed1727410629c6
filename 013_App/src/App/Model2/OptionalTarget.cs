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

        /// <summary>
        /// No target and not cancelled (as From(null)): the tool made no shape to hand back.
        /// </summary>
        public static OptionalTarget CwL = From(null);

        /// <summary>No target (<see cref="CwL"/>), under the names callers use.</summary>
        public static OptionalTarget None = CwL;

        public static OptionalTarget FinishCollectionReportingNoResult = CwL;

        public static OptionalTarget Finish = CwL;

        // Short names callers use: A(target) builds one, a is IsCancelled, A is HasTarget, B the target.
        public static OptionalTarget A(IDisplayContainer target) => From(target);

        public bool a() => IsCancelled;

        public bool A() => HasTarget;

        public IDisplayContainer B() => Target;
    }
}
