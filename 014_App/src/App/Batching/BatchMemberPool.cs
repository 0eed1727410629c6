/*
 * Recycles MemberEntity objects through a free chain threaded by each object's NextPooled field.
 * Rent takes the head of the chain, or constructs a new object when the chain is empty, and then
 * calls EnterBatch on it. Return calls Reset and pushes the object back as the new head. An object
 * returned twice while still on the chain would link to itself.
 */
using ValueProviders;
using ElementOwner = AddInRegistry.SimulationRun;
using ReplenishmentPolicies;
using Dorvetec;
using TokenRunSpace = App.Tokens.TokenRunSpace;
using BatchLogicRunSpace = App.Inventory.BatchLogicRunSpace;
using App.Containers;

namespace App.Batching
{
    /// <summary>
    /// Free list of reusable MemberEntity records, linked through NextPooled in last-in, first-out
    /// order.
    /// </summary>
    public class BatchMemberPool
    {
        private readonly ElementOwner owner;

        /// <summary>
        /// Head of the free chain; null when every object built so far is rented out.
        /// </summary>
        private MemberEntity firstFree = null;

        internal BatchMemberPool(ElementOwner model)
        {
            owner = model;
        }

        internal MemberEntity Rent(TokenRunSpace documentInterface, TravelingEntity entity, BatchLogicRunSpace queue)
        {
            MemberEntity queuedObject;
            if (firstFree == null)
            {
                queuedObject = new MemberEntity(owner);
            }
            else
            {
                queuedObject = firstFree;
                firstFree = queuedObject.NextPooled;
                // Unlinking stops a rented object from still pointing into the free chain.
                queuedObject.NextPooled = null;
            }

            queuedObject.EnterBatch(documentInterface, entity, queue);
            return queuedObject;
        }

        public void Return(MemberEntity queuedObject)
        {
            // Reset runs before linking, so an object on the chain holds no token, entity, queue
            // or list node.
            queuedObject.Reset();

            queuedObject.NextPooled = firstFree;
            firstFree = queuedObject;
        }

    }
}
