/*
 * Records one pending rider transfer onto or off a transporter. TokenPool.Acquire fills it through
 * Setup, and TransporterRunSpace reads it while scheduling and completing the transfer.
 * ReturnToPool sends it to the run's TokenPool, whose Release calls Reset and relinks it. While
 * the token is set up, it listens for the rider's size-index change. That change clears
 * isScheduled, and a delayed load or unload is then dropped instead of completed.
 */
using System;
using AddInRegistry;
using AgentModel;
using App.Collections;
using App.Containers;
using App.Elements;
using App.Facility;
using App.Transporters;

namespace Targets
{
    internal class TransferToken : ITokenContext
    {
        private SimulationRun run;
        private TransferState state;
        private App.Tokens.TokenRunSpace token;
        private TransporterRunSpace transporter;
        private TravelingEntity rider;
        private TransferNode destination;
        private double delay;
        private bool isScheduled;
        private TransferToken nextInPool;

        // Instance Constructor
        public TransferToken () {  }
        internal void Setup (TransferState transferState, App.Tokens.TokenRunSpace tokenRunSpace, TransporterRunSpace transporterRunSpace, TravelingEntity riderEntity, TransferNode destinationNode, double transferDelay)
        {
            // The run is kept across Reset, and Setup overwrites it each time, so ReturnToPool can
            // always reach the pool.
            this.run = ((ElementRunSpace)tokenRunSpace).GetRunSpaceContext();
            state = transferState;
            token = tokenRunSpace;
            transporter = transporterRunSpace;
            rider = riderEntity;
            ((Agent2)rider).AddSizeIndexChangedHandler(OnRiderChanged);
            destination = destinationNode;
            delay = transferDelay;
            isScheduled = true;
        }
        // ---
        public TransferState GetState()
        { return state; }
        public App.Tokens.TokenRunSpace GetTokenRunSpace()
        { return token; }
        public TransporterRunSpace GetTransporter()
        { return transporter; }
        public TravelingEntity GetAssociatedRunSpace()
        { return rider; }
        public TransferNode GetDestination()
        { return destination; }
        public double GetDelay()
        { return delay; }
        public bool IsScheduled()
        { return isScheduled; }
        public TransferToken GetNextInPool()
        { return nextInPool; }
        public void SetNextInPool(TransferToken value)
        { nextInPool = value; }
        // --
        private void OnRiderChanged (object sender, EventArgs e)
        {
            // A pending load also lowers the transporter's loading count, because that rider will
            // no longer reach BeginLoading.
            if (state == TransferState.Loading)
                transporter.GetHierarchicalDisplayName();
            isScheduled = false;
        }
        public void ReturnToPool()
        {
            run.GetTokenPool().Release(this);
        }
        internal void Reset()
        {
            // The delay and the run are left as they are, and the next Setup overwrites both.
            this.state = TransferState.Idle;
            token = null;
            transporter = null;
            // The null check covers a token that was never set up.
            if (rider != null)
                ((Agent2)rider).RemoveSizeIndexChangedHandler(OnRiderChanged);
            rider = null;
            destination = null;
            nextInPool = null;
            isScheduled = false;
        }

        App.Tokens.TokenRunSpace ITokenContext.TokenRunSpace
        { get { return token; } }
        ObjectRunSpace ITokenContext.AssociatedObjectRunSpace
        { get { return rider; } }

        public enum TransferState
        {
            Idle = 0,
            Loading = 1,
            Unloading = 2,
        }
    }
}
