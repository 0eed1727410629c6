namespace App.Containers
{
    using Dorvetec;

    /// <summary>
    /// One edge of a traveler on a link (its leading or its trailing edge), as the link's movement
    /// queue holds it: the link moves, blocks and releases travelers edge by edge.
    /// </summary>
    internal class EdgeNode
    {
        private readonly TravelingEntity entity;
        private readonly TravelerEdgeType edgeType;

        public EdgeNode(TravelingEntity entity, TravelerEdgeType edgeType)
        {
            this.entity = entity;
            this.edgeType = edgeType;
        }

        /// <summary>The traveler this edge belongs to.</summary>
        public TravelingEntity GetEntity()
        {
            return entity;
        }

        /// <summary>Which edge of the traveler this is.</summary>
        public TravelerEdgeType GetEdgeType()
        {
            return edgeType;
        }
    }
}
