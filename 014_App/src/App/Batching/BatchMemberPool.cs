using App.Entities;
using ObjectRuntime;
using ReplenishmentPolicies;
using Shapes;
using Origin = App.Tokens.TokenRunSpace;

namespace App.Batching
{
    /// <summary>
    /// Free list of reusable BatchMember records, linked through NextPooled in last-in, first-out
    /// order.
    /// </summary>
    public class BatchMemberPool
    {
        private readonly ElementOwner owner;

        private BatchMember firstFree = null;

        internal BatchMemberPool(ElementOwner model)
        {
            owner = model;
        }

        internal BatchMember Rent(Origin documentInterface, x.xF entity, Vt queue)
        {
            BatchMember queuedObject;
            // A new member is built only when the free list is empty.
            if (firstFree == null)
            {
                queuedObject = new BatchMember(owner);
            }
            else
            {
                queuedObject = firstFree;
                firstFree = queuedObject.NextPooled;
                // The link is cleared so a rented member does not point into the free list.
                queuedObject.NextPooled = null;
            }

            queuedObject.EnterBatch(documentInterface, entity, queue);
            return queuedObject;
        }

        public void Return(BatchMember queuedObject)
        {
            // The member is reset before it is linked back, so no entity, token or queue reference
            // survives in the pool.
            queuedObject.Reset();

            queuedObject.NextPooled = firstFree;
            firstFree = queuedObject;
        }
    }
}
