namespace GalteZa
{
    /// <summary>
    /// Runtime view of an agent, adding motion data to the object's runtime data.
    /// </summary>
    public interface IAgentRuntimeData : IIntelligentObjectRuntimeData, IElementData
    {
        /// <summary>
        /// The velocity of the agent.
        /// </summary>
        double Velocity { get; }

        /// <summary>
        /// The acceleration of the agent.
        /// </summary>
        double Acceleration { get; }

        /// <summary>
        /// The agent's unit direction.
        /// </summary>
        FacilityDirection UnitDirection { get; }

        /// <summary>
        /// The desired velocity of the agent.
        /// </summary>
        double DesiredVelocity { get; }
    }
}
