/*
 * Recycles TransferToken objects through a singly linked free list that is threaded through each
 * token's own next-in-pool link. Acquire pops the head, or allocates a new token when the list is
 * empty, and fills it through Setup. Release resets a token and pushes it back as the new head, so
 * the most recently released token is the next one handed out.
 */
using App.Containers;
using App.Tokens;
using App.Transporters;
using Targets;

namespace App.Definitions
{
    internal class TokenPool
    {
        private TransferToken freeTokens;
        public TransferToken Acquire (TransferToken.TransferState state, TokenRunSpace token, TransporterRunSpace transporter, TravelingEntity rider, TransferNode destination, double delay)
        {
            TransferToken transfer;
            if (this.freeTokens == null)
            {
                transfer = new TransferToken();
            }
            else
            {
                transfer = this.freeTokens;
                // Pops the head. Clearing the popped token's link keeps the token handed out from
                // still pointing into the free list.
                this.freeTokens = transfer.GetNextInPool();
                transfer.SetNextInPool(null);
            }
            transfer.Setup(state, token, transporter, rider, destination, delay);
            return transfer;
        }
        /// <summary>
        /// Forwards every argument unchanged to Acquire.
        /// </summary>
        public TransferToken A (TransferToken.TransferState state, TokenRunSpace token, TransporterRunSpace transporter, TravelingEntity rider, TransferNode destination, double delay) => Acquire(state, token, transporter, rider, destination, delay);
        // ----
        public void Release (TransferToken transfer)
        {
            transfer.Reset();
            transfer.SetNextInPool(this.freeTokens);
            this.freeTokens = transfer;
        }
    }
}
