using App.Elements;
using App.Facility;
using App.FunctionBases;
using AutoCompleteProviders;

namespace AddInLoader
{
    /// <summary>
    /// One candidate handed to a selection rule: the execution context in which the rule reads the
    /// candidate object, together with the queue entry it stands for, so that the context the rule
    /// selects gives back the entry to serve.
    /// </summary>
    internal class RankedSelection<T> : ScopedExecutionContext where T : class
    {
        private readonly QueueItem<T> item;

        public RankedSelection(IRunSpaceContext context, ElementRunSpace element, ObjectRunSpace candidate, ObjectRunSpace ruleRunSpace, QueueItem<T> item)
            : base(context, element, candidate, ruleRunSpace)
        {
            this.item = item;
        }

        /// <summary>
        /// The queue entry this candidate stands for.
        /// </summary>
        public QueueItem<T> Item
        {
            get { return item; }
        }

        public QueueItem<T> SelectedItem
        {
            get { return item; }
        }

        public QueueItem<T> dcv
        {
            get { return item; }
        }
    }
}
