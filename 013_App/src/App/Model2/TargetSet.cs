using Displays;

namespace App.Model2
{
    /// <summary>
    /// Result of collecting a point: whether the tool handled it, whether collection completed, and
    /// any containers created. Unhandled means the tool did not take the point.
    /// </summary>
    internal struct TargetSet
    {
        private readonly IDisplayContainer[] containers;
        private readonly bool handled;
        private readonly bool completed;

        private TargetSet(bool handled)
        {
            this.handled = handled;
            containers = null;
            completed = false;
        }

        private TargetSet(bool handled, bool completed)
        {
            this.handled = handled;
            containers = null;
            this.completed = completed;
        }

        /// <summary>
        /// A single container is wrapped in a one-element array, so Containers is an array whenever
        /// a container was produced.
        /// </summary>
        private TargetSet(IDisplayContainer container)
        {
            containers = new IDisplayContainer[] { container };
            handled = true;
            completed = false;
        }

        private TargetSet(IDisplayContainer[] containers)
        {
            this.containers = containers;
            handled = true;
            completed = false;
        }

        public IDisplayContainer[] Containers
        {
            get
            {
                return containers;
            }
        }

        public bool Handled
        {
            get
            {
                return handled;
            }
        }

        public bool Completed
        {
            get
            {
                return completed;
            }
        }

        public static TargetSet From(IDisplayContainer container)
        {
            return new TargetSet(container);
        }

        public static TargetSet From(IDisplayContainer[] containers)
        {
            return new TargetSet(containers);
        }

        /// <summary>
        /// Unhandled: nothing done. HandledEmpty: handled, with null containers. HandledCompleted:
        /// handled, and collection is finished.
        /// </summary>
        public static TargetSet Unhandled = new TargetSet(false);
        public static TargetSet HandledEmpty = new TargetSet(true);
        public static TargetSet HandledCompleted = new TargetSet(true, true);
    }
}
