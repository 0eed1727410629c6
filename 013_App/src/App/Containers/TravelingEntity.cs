namespace App.Containers
{
    using System;
    using System.Collections.Generic;
    using AddInRegistry;
    using AgentModel;
    using AgentStatistics;
    using App.Collections;
    using App.Facility;
    using Dorvetec;
    using Engine;

    /// <summary>
    /// The run-time state of an object that travels through the network (an entity, a worker, a
    /// transporter): an agent, tied to the manager that keeps the run spaces of its kind. A traveler
    /// that carries others (a transporter) hears when riders enter and leave stations.
    /// </summary>
    internal class TravelingEntity : Agent2
    {
        /// <summary>The links this traveler lies on.</summary>
        internal readonly List<LinkRuntime> linkList = new List<LinkRuntime>();

        /// <summary>The segment of its link the traveler has reached.</summary>
        internal int linkIndex;

        private Station2 currentStation;
        private bool reneging;
        private bool regulatorOutput;
        private EntityLocationTransitionState locationState;
        private EntityLocationType currentLocationType = EntityLocationType.FreeSpace;

        public TravelingEntity(ObjectRunSpace parentObject, SimulationRun run, AttachedObjectType instance, RunSpaceManager manager)
            : base(parentObject, run, instance, manager)
        {
        }

        /// <summary>
        /// Where the traveler is: unlike a plain agent, always in free space, a traveler is at a node,
        /// in a station, on a link or in a batch's members queue, as its last new location said.
        /// </summary>
        public override EntityLocationType CurrentLocationType => currentLocationType;

        public override void SetNewLocation(ObjectRunSpace parent, EntityLocationType newLocationType, Location2 location)
        {
            currentLocationType = newLocationType;
            base.SetNewLocation(parent, newLocationType, location);
        }

        /// <summary>The node the traveler is headed for; null when it has none.</summary>
        public TransferNode DestinationNode { get; set; }

        /// <summary>The node the traveler is leaving by.</summary>
        public TransferNode OutgoingNode { get; set; }

        /// <summary>The tracer that follows this traveler along its planned path.</summary>
        public LinkDirectionTracer TraversalHandler { get; set; }

        /// <summary>The station the traveler is in; null when it is in none.</summary>
        public Station2 CurrentStation()
        {
            return currentStation;
        }

        public void SetCurrentStation(Station2 station)
        {
            currentStation = station;
        }

        /// <summary>True while the traveler is leaving a station's queue before its turn.</summary>
        public bool IsReneging()
        {
            return reneging;
        }

        public void SetReneging(bool value)
        {
            reneging = value;
        }

        /// <summary>True when the traveler is the output a flow regulator made.</summary>
        public bool IsRegulatorOutput()
        {
            return regulatorOutput;
        }

        public void SetRegulatorOutput(bool value)
        {
            regulatorOutput = value;
        }

        /// <summary>The transfer the traveler is in or waits for between locations.</summary>
        public EntityLocationTransitionState LocationState()
        {
            return locationState;
        }

        public void SetLocationState(EntityLocationTransitionState state)
        {
            locationState = state;
        }

        public void SetTransitionState(EntityLocationTransitionState state) => SetLocationState(state);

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
