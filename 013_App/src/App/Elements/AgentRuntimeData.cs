/*
 * Exposes an agent's movement values as element data. Each property reads live from the agent's
 * movement element or its desired-speed state on every access, and nothing is stored except the
 * agent reference.
 */
using AgentModel;
using GalteZa;
using ValueProviders;


namespace App.Elements
{
    internal class AgentRuntimeData : FacilityRuntimeData, IAgentRuntimeData, IIntelligentObjectRuntimeData, IElementData
    {
        private readonly Agent2 agent;

        public AgentRuntimeData(Agent2 agent) : base(agent)
        {
            this.agent = agent;
        }

        public double Velocity => agent.IsReportable().GetVelocity();

        public double Acceleration => agent.IsReportable().GetAcceleration();

        public FacilityDirection UnitDirection => (FacilityDirection)agent.IsReportable().GetUnitDirection();

        public double DesiredVelocity => agent.DesiredSpeed.GetValue();
    }
}
