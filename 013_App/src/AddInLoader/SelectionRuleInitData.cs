/*
 * Holds the queue state passed at construction and returns it unchanged through Queue to a
 * selection rule being initialized.
 */
using GalteZa.Extensions;
using GalteZa;

namespace AddInLoader
{
    internal class SelectionRuleInitData : ISelectionRuleInitializationData
    {
        private readonly IQueueState queueState;

        public SelectionRuleInitData(IQueueState queue)
        {
            queueState = queue;
        }

        public IQueueState Queue
        {
            get { return queueState; }
        }

    }
}
