/*
 * This is the result a collection tool returns for a point. It records whether the tool handled
 * the point, whether it completed with a created item, and which containers it produced. The From
 * and A factories, Create and CreateFinishWithItem all wrap containers as handled but not
 * completed. The three static values carry no containers.
 */
using Displays;

namespace App.Model2
{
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
        /// A single container is wrapped in a one-element array even when it is null, in which case
        /// Containers holds one null entry.
        /// </summary>
        private TargetSet(IDisplayContainer container)
        {
            containers = new IDisplayContainer[] { container };
            handled = true;
            completed = false;
        }

        /// <summary>
        /// The caller's array is kept, not copied, so later changes to it show here. A null array
        /// gives a handled value with null Containers.
        /// </summary>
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

        public IDisplayContainer[] A()
        {
            return Containers;
        }

        public bool a()
        {
            return Handled;
        }

        public bool B()
        {
            return Completed;
        }

        public static TargetSet From(IDisplayContainer container)
        {
            return new TargetSet(container);
        }

        public static TargetSet From(IDisplayContainer[] containers)
        {
            return new TargetSet(containers);
        }

        public static TargetSet A(IDisplayContainer container)
        {
            return From(container);
        }

        public static TargetSet A(IDisplayContainer[] containers)
        {
            return From(containers);
        }

        public static TargetSet Create(IDisplayContainer container)
        {
            return From(container);
        }

        /// <summary>
        /// Gives the same value as From: Handled is true and Completed is false.
        /// </summary>
        public static TargetSet CreateFinishWithItem(IDisplayContainer container)
        {
            return From(container);
        }

        /// <summary>
        /// Unhandled has Handled false. The other two are handled, and only HandledCompleted is
        /// completed.
        /// </summary>
        public static TargetSet Unhandled = new TargetSet(false);
        public static TargetSet HandledEmpty = new TargetSet(true);
        public static TargetSet HandledCompleted = new TargetSet(true, true);

        /// <summary>
        /// The same values under the names the tools return them by: a point taken while collection
        /// goes on is Unhandled; a click that ends collection with nothing made is HandledEmpty; one
        /// that ends it with an item the listeners created is HandledCompleted.
        /// </summary>
        public static TargetSet Cwi => Unhandled;
        public static TargetSet Continue => Unhandled;
        /// <summary>
        /// Empty is Unhandled, not HandledEmpty.
        /// </summary>
        public static TargetSet Empty => Unhandled;
        public static TargetSet CwJ => HandledEmpty;
        public static TargetSet FinishCollection => HandledEmpty;
        /// <summary>
        /// Cancel and FinishCollection give the same value, so a caller cannot tell them apart.
        /// </summary>
        public static TargetSet Cancel => HandledEmpty;
        public static TargetSet FinishCollectionWithCreatedItem => HandledCompleted;
    }
}
