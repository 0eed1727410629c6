using System;
using System.Collections.Generic;
using System.Linq;

namespace AddInLoader;

/// <summary>
/// The steering a Travel step names "Direct To Destination" (TravelSteeringType adds it beside the
/// fixed speed one): the traveler moves straight to the object its DestinationObject names, at its
/// DesiredSpeed, as TrapezoidalSteering plans the movement (no acceleration limits). Its
/// properties are those the project's default entity sets on its DirectToDestination step. The
/// properties are read in the travel's execution context with no candidate (WithCandidate), the
/// kind of context the program's property readers read in.
/// </summary>
internal class DirectToDestinationSteeringDefinition : GalteZa.Extensions.ITravelSteeringBehaviorDefinition
{
    /// <summary>The definition's fixed id (a new GUID: the product's own value is not in the source).</summary>
    public static readonly Guid TypeId = new Guid("5C1E3A52-7B0D-4C8B-9E61-2F4D8A0B7C13");

    public string Name => "Direct To Destination";

    public Guid UniqueID => TypeId;

    public void DefineSchema(GalteZa.IPropertyDefinitions schema)
    {
        schema.AddEnumProperty("DestinationType", typeof(Dorvetec.DorvetecEnums.TravelDestinationType));
        schema.AddObjectInstanceReferenceProperty("DestinationObject");
        schema.AddExpressionProperty("DesiredSpeed", "DesiredSpeed");
    }

    public GalteZa.Extensions.ITravelSteeringBehavior CreateTravelSteeringBehavior(GalteZa.IPropertyReaders properties, GalteZa.Extensions.ITravelSteeringBehaviorCreationContext context)
    {
        return new NetworkTravelSteering(
            travel => new[] { ((GalteZa.IIntelligentObjectReferencePropertyReader)properties.GetProperty("DestinationObject")).GetIntelligentObjectReference(travel.WithCandidate(null)).Location },
            travel => properties.GetProperty("DesiredSpeed").GetDoubleValue(travel.WithCandidate(null)));
    }
}

/// <summary>
/// The steering a Travel step names "Follow Network Path": the traveler moves in free space from
/// node to node along the shortest path of the traveler's current network (the NetworkName the
/// project's default entity gives its FollowNetworkPath step) from StartingNode to EndingNode,
/// straight between the nodes at its desired speed. The path is planned when the travel starts.
/// </summary>
internal class FollowNetworkPathSteeringDefinition : GalteZa.Extensions.ITravelSteeringBehaviorDefinition
{
    /// <summary>The definition's fixed id (a new GUID: the product's own value is not in the source).</summary>
    public static readonly Guid TypeId = new Guid("9A4F6D21-3E8C-4B57-A0D2-6C1B5E7F9038");

    public string Name => "Follow Network Path";

    public Guid UniqueID => TypeId;

    public void DefineSchema(GalteZa.IPropertyDefinitions schema)
    {
        schema.AddNetworkReferenceProperty("NetworkName");
        schema.AddNodeInstanceReferenceProperty("StartingNode");
        schema.AddNodeInstanceReferenceProperty("EndingNode");
        schema.AddExpressionProperty("UpdateTimeInterval", "0.1");
        schema.AddBooleanProperty("AvoidCollisions");
    }

    public GalteZa.Extensions.ITravelSteeringBehavior CreateTravelSteeringBehavior(GalteZa.IPropertyReaders properties, GalteZa.Extensions.ITravelSteeringBehaviorCreationContext context)
    {
        return new NetworkTravelSteering(travel =>
        {
            GalteZa.INodeRuntimeData Node(string name) => ((GalteZa.IIntelligentObjectReferencePropertyReader)properties.GetProperty(name)).GetIntelligentObjectReference(travel.WithCandidate(null)) as GalteZa.INodeRuntimeData;
            return Node("StartingNode").GetShortestPathTo(Node("EndingNode"), travel.EntityData.CurrentNetwork).Select(step => step.EndingNode.Location).ToArray();
        }, travel => travel.EntityData.DesiredVelocity);
    }
}

/// <summary>
/// Takes a traveler through the locations its definition gives when the travel starts, one after
/// the other at the speed it gives, each as TrapezoidalSteering moves it; the travel is finished
/// at the last.
/// </summary>
internal class NetworkTravelSteering : GalteZa.Extensions.ITravelSteeringBehavior, GalteZa.Extensions.ITravelSteeringBehaviorContext
{
    private readonly Func<GalteZa.Extensions.ITravelSteeringBehaviorContext, GalteZa.FacilityLocation[]> plan;
    private readonly Func<GalteZa.Extensions.ITravelSteeringBehaviorContext, double> desiredSpeed;
    private GalteZa.Extensions.ITravelSteeringBehaviorContext travel;
    private Queue<GalteZa.FacilityLocation> targets;
    private double speed;
    private TrapezoidalSteering leg;

    public NetworkTravelSteering(Func<GalteZa.Extensions.ITravelSteeringBehaviorContext, GalteZa.FacilityLocation[]> plan, Func<GalteZa.Extensions.ITravelSteeringBehaviorContext, double> desiredSpeed)
    {
        this.plan = plan;
        this.desiredSpeed = desiredSpeed;
    }

    public void Steer(GalteZa.Extensions.ITravelSteeringBehaviorContext context)
    {
        travel = context;
        targets = new Queue<GalteZa.FacilityLocation>(plan(context));
        speed = desiredSpeed(context);
        MovementFinished();
    }

    /// <summary>A leg is over: the next one starts, or the travel is finished after the last.</summary>
    public void MovementFinished()
    {
        if (targets.Count == 0)
        {
            leg = null;
            travel.MovementFinished();
            return;
        }
        leg = new TrapezoidalSteering((Engine.Location2)targets.Dequeue(), speed, targets.Count > 0 ? speed : 0.0, 0.0, 0.0, travel.EntityData.Velocity, true);
        leg.Steer(this);
    }

    public void OnTravelCancelling(GalteZa.IExecutionContext context) => leg?.OnTravelCancelling(context);

    public void OnTravelSuspended() => leg?.OnTravelSuspended();

    public void OnTravelResumed() => leg?.OnTravelResumed();

    public GalteZa.IEntityRuntimeData EntityData => travel.EntityData;

    public void SetPreferredMovement(GalteZa.Extensions.TravelSteeringMovement movement) => travel.SetPreferredMovement(movement);

    public GalteZa.IExecutionInformation ExecutionInformation => travel.ExecutionInformation;

    public GalteZa.ICalendar Calendar => travel.Calendar;

    public GalteZa.IRandom Random => travel.Random;

    public GalteZa.IExecutionGlobalData ModelGlobalData => travel.ModelGlobalData;

    public GalteZa.IExecutionContext WithCandidate(GalteZa.IIntelligentObjectRuntimeData objectRuntimeData) => travel.WithCandidate(objectRuntimeData);
}
