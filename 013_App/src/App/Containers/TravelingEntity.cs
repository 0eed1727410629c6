namespace App.Containers
{
    using System;
    using AddInRegistry;
    using AgentModel;
    using AgentStatistics;
    using App.Facility;

    /// <summary>
    /// The run-time state of an object that travels through the network (an entity, a worker, a
    /// transporter): an agent, tied to the manager that keeps the run spaces of its kind. A traveler
    /// that carries others (a transporter) hears when riders enter and leave stations.
    /// </summary>
    internal class TravelingEntity : Agent2
    {
        public TravelingEntity(ObjectRunSpace parentObject, SimulationRun run, AttachedObjectType instance, RunSpaceManager manager)
            : base(parentObject, run, instance, manager)
        {
        }

        /// <summary>Tells which link a traveler entered or left.</summary>
        public sealed class LinkEventArgs : EventArgs
        {
            public LinkEventArgs(TravelingEntity entity, NetworkLink link)
            {
                Entity = entity;
                Link = link;
            }

            public TravelingEntity Entity { get; }

            public NetworkLink Link { get; }
        }

        /// <summary>A rider of this traveler entered a station; a plain traveler carries no riders and does nothing.</summary>
        internal virtual void NotifyEntityEnteredStation(TravelingEntity entity, Station2 station)
        {
        }

        internal virtual void NotifyEntityExitedStation(TravelingEntity entity, Station2 station)
        {
        }

        internal virtual void NotifyEntityTransferredBackIntoCurrentStation(TravelingEntity entity, Station2 station)
        {
        }
    }
}
