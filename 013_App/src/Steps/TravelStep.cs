/*
 * Defines two simulation steps and the run-time machinery for one of them. UnBatchStep and
 * TravelStep build their editable property definitions and create their run-time instances. When a
 * token runs a Travel step, TravelInstance.Execute resolves the entity and its steering behaviour,
 * and cancels any travel that entity is already on. It then rents a TravelWaitState from the run's
 * TravelWaitPool, makes it the entity's observer and starts steering. That state is the context
 * the behaviour steers through; when the travel ends it releases the waiting token, if there is
 * one, and goes back to the pool. InstanceDataMap stores one object per step instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInLoader;
using AgentModel;
using AddInRegistry;
using App.Bindings;
using App.Memory;
using AgentStatistics;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Model;
using App.Storage;
using App.Tables;
using App.Tokens;

namespace Steps
{
    /// <summary>
    /// Design-time definition of the UnBatch step: it declares the step's exit and seven
    /// properties, and CreateInstance produces its run-time UnBatchInstance.
    /// </summary>
    [global::Dorvetec.Containers.StepCategory("Regular")]
    internal class UnBatchStep : global::App.Facility.TypedStep<UnBatchStep>
    {
        #region Constructors

        /// <summary>
        /// Unlike TravelStep, which passes null, this passes the base a tuple naming a "Member"
        /// item with its category name and description resources.
        /// </summary>
        public UnBatchStep( ModelContext context ) : base( "UnBatch", context, ("Member", ResourceStrings.BatchMemberCategory(), ResourceStrings.BatchMemberCategoryDescription()) )
        {
            SetDescription( ResourceStrings.UnBatchStepDescription() );
            // Each of these three calls to ExitPointItem() sets one field of the same exit point,
            // renaming it to "Parent" with matching display text.
            ExitPointItem().Name = "Parent";
            ExitPointItem().DisplayName = ResourceStrings.ParentName();
            ExitPointItem().Description = ResourceStrings.ParentDescription();
            EnumPropertyDefinition parentEntityType = new( "ParentEntityType", typeof( BatchEntityType ) );
            parentEntityType.DisplayName = ResourceStrings.ParentEntityTypeName();
            parentEntityType.Description = ResourceStrings.ParentEntityTypeDescription();
            parentEntityType.CategoryName = ResourceStrings.StandardPropertyCategory();
            parentEntityType.DefaultString = BatchEntityType.AssociatedObject.ToString();
            ElementReferenceProperty parentEntityObject = new( "ParentEntityObject" );
            parentEntityObject.DisplayName = ResourceStrings.ParentEntityName();
            parentEntityObject.Description = ResourceStrings.ParentEntityDescription();
            parentEntityObject.CategoryName = ResourceStrings.StandardPropertyCategory();
            parentEntityObject.DefaultString = string.Empty;
            parentEntityObject.RequiredValue = false;
            // ParentEntityObject is bound to ParentEntityType as its controlling property, with
            // 2.0 as the controlling value; TravelStep links EntityObject to EntityType in the
            // same way.
            parentEntityObject.ControllingProperty = parentEntityType;
            parentEntityObject.SetControllingValue( 2.0 );
            ExpressionPropertyDefinition desiredQuantity = new( "DesiredQuantity" );
            desiredQuantity.DisplayName = ResourceStrings.DesiredMemberCountName();
            desiredQuantity.Description = ResourceStrings.DesiredMemberCountDescription();
            desiredQuantity.CategoryName = ResourceStrings.ControlsCategory();
            // The default is expression text, "Entity.BatchMembers", kept as a string and
            // evaluated wherever the instance reads the property.
            desiredQuantity.DefaultString = "Entity.BatchMembers";
            desiredQuantity.RequiredValue = false;
            EnumPropertyDefinition removalOrder = new( "RemovalOrder", typeof( UnBatchRemovalOrder ) );
            removalOrder.DisplayName = ResourceStrings.RemovalOrderName();
            removalOrder.Description = ResourceStrings.RemovalOrderDescription();
            removalOrder.CategoryName = ResourceStrings.ControlsCategory();
            removalOrder.DefaultString = UnBatchRemovalOrder.FirstBatchedFirst.ToString();
            ExpressionPropertyDefinition matchCondition = new( "MatchCondition" );
            matchCondition.DisplayName = ResourceStrings.MatchConditionName();
            matchCondition.Description = ResourceStrings.MatchConditionDescription();
            matchCondition.CategoryName = ResourceStrings.ControlsCategory();
            matchCondition.DefaultString = string.Empty;
            matchCondition.RequiredValue = false;
            // The match condition is allowed to refer to foreign states, a setting none of the
            // other expression properties here turns on.
            matchCondition.SupportForeignStates = true;
            BooleanPropertyDefinition freeSpaceProcess = new( "OnEnteredFreeSpaceProcess" );
            freeSpaceProcess.DisplayName = ResourceStrings.FreeSpaceAvailableProcessName();
            freeSpaceProcess.Description = ResourceStrings.FreeSpaceAvailableProcessDescription();
            freeSpaceProcess.CategoryName = ResourceStrings.StandardPropertyCategory();
            freeSpaceProcess.DefaultString = "False";
            EnumPropertyDefinition tokenWaitAction = new( "TokenWaitAction", typeof( UnBatchTokenWaitAction ) );
            tokenWaitAction.DisplayName = ResourceStrings.UnBatchTokenWaitActionName();
            tokenWaitAction.Description = ResourceStrings.UnBatchTokenWaitActionDescription();
            tokenWaitAction.CategoryName = ResourceStrings.StandardPropertyCategory();
            tokenWaitAction.DefaultString = SearchTokenWaitAction.WaitUntilNewTokenProcessingCompleted.ToString();
            // Definitions are fully configured before they are added, and the instance looks them
            // up by these same names.
            PropertyDefinitions.Add( parentEntityType );
            PropertyDefinitions.Add( parentEntityObject );
            PropertyDefinitions.Add( desiredQuantity );
            PropertyDefinitions.Add( removalOrder );
            PropertyDefinitions.Add( matchCondition );
            PropertyDefinitions.Add( freeSpaceProcess );
            PropertyDefinitions.Add( tokenWaitAction );
        }

        #endregion

        #region Public Methods

        public override ObjectInstance CreateInstance( string name )
        {
            return new UnBatchInstance( name, ModelContext );
        }

        #endregion
    }

    /// <summary>
    /// Design-time definition of the Travel step, with four properties: the entity and how it is
    /// chosen, the steering behaviour, and the token wait action.
    /// </summary>
    [global::Dorvetec.Containers.StepCategory("Regular")]
    internal class TravelStep : global::App.Facility.TypedStep<TravelStep>
    {
        #region Constructors

        public TravelStep( ModelContext context ) : base( "Travel", context, null )
        {
            SetDescription( ResourceStrings.TravelStepDescription() );
            EnumPropertyDefinition entityType = new( "EntityType", typeof( TravelObjectType ) );
            entityType.DisplayName = ResourceStrings.ObjectTypeName();
            entityType.Description = ResourceStrings.ObjectTypeDescription();
            entityType.CategoryName = ResourceStrings.StandardPropertyCategory();
            entityType.DefaultString = TravelObjectType.AssociatedObject.ToString();
            ElementReferenceProperty entityObject = new( "EntityObject" );
            entityObject.DisplayName = ResourceStrings.EntityName();
            entityObject.Description = ResourceStrings.EntityDescription();
            entityObject.CategoryName = ResourceStrings.StandardPropertyCategory();
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            entityObject.ControllingProperty = entityType;
            entityObject.SetControllingValue( 2.0 );
            // Unlike the enum defaults, which use ToString(), the steering behaviour's default is
            // the plain text "Direct To Destination".
            TravelSteeringBehaviorPropertyDefinition steeringBehavior = new( "SteeringBehavior" );
            steeringBehavior.DisplayName = ResourceStrings.SteeringBehaviorName();
            steeringBehavior.Description = ResourceStrings.SteeringBehaviorDescription();
            steeringBehavior.CategoryName = ResourceStrings.ControlsCategory();
            steeringBehavior.DefaultString = "Direct To Destination";
            steeringBehavior.RequiredValue = false;
            EnumPropertyDefinition tokenWaitAction = new( "TokenWaitAction", typeof( TravelTokenWaitAction ) );
            tokenWaitAction.DisplayName = ResourceStrings.TravelTokenWaitActionName();
            tokenWaitAction.Description = ResourceStrings.TravelTokenWaitActionDescription();
            tokenWaitAction.CategoryName = ResourceStrings.StandardPropertyCategory();
            // With this default the token waits for the travel to finish; NoWait is the value that
            // lets Execute release it at once.
            tokenWaitAction.DefaultString = TravelTokenWaitAction.WaitUntilTravelCompleted.ToString();
            PropertyDefinitions.Add( entityType );
            PropertyDefinitions.Add( entityObject );
            PropertyDefinitions.Add( steeringBehavior );
            PropertyDefinitions.Add( tokenWaitAction );
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each call builds a new TravelInstance that shares this step's ModelContext.
        /// </summary>
        public override ObjectInstance CreateInstance( string name )
        {
            return new TravelInstance( name, ModelContext );
        }

        #endregion
    }

    /// <summary>
    /// Runtime instance of the Travel step: the entity travels in free space as the chosen steering
    /// behaviour steers it. The token waits until the behaviour reports the movement finished,
    /// unless the wait action is NoWait, when it goes on at once. With no entity or no behaviour
    /// the token goes on without travelling.
    /// </summary>
    internal class TravelInstance : DefinitionBase<TravelStep>
    {
        /// <summary>
        /// These four fields are null until BindToPropertyInstances runs, and any of them stays
        /// null if the item found is not of the expected type, because they are assigned with an
        /// `as` cast.
        /// </summary>
        private EnumPropertyItem entityType;
        private ObjectReferenceProperty entityObject;
        private global::App.Definitions.BehaviorRuleStore steeringBehavior;
        private EnumPropertyItem tokenWaitAction;

        public TravelInstance( string name, ModelContext context ) : base( name, context )
        {
        }

        /// <summary>
        /// The names in these lambdas must match the names given in TravelStep's constructor. The
        /// base implementation runs after the fields are assigned.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            entityType = propertyGroup.A( p => p.Name == "EntityType", RuleOrigin.Cod ) as EnumPropertyItem;
            entityObject = propertyGroup.A( p => p.Name == "EntityObject", RuleOrigin.Cod ) as ObjectReferenceProperty;
            steeringBehavior = propertyGroup.A( p => p.Name == "SteeringBehavior", RuleOrigin.Cod ) as global::App.Definitions.BehaviorRuleStore;
            tokenWaitAction = propertyGroup.A( p => p.Name == "TokenWaitAction", RuleOrigin.Cod ) as EnumPropertyItem;
            base.BindToPropertyInstances();
        }

        /// <summary>The steering behaviour: its name and the values of the behaviour's own properties.</summary>
        public global::App.Definitions.BehaviorRuleStore GetSteeringBehavior()
        {
            return steeringBehavior;
        }

        /// <summary>The chosen steering behaviour's destination type (its DestinationType property).</summary>
        public PropertyInstance GetDestinationType()
        {
            // This depends on BindToPropertyInstances having set steeringBehavior. The key must
            // match the property name the behaviour itself declares, as it must in the two getters
            // below.
            return steeringBehavior.c()["DestinationType"];
        }

        /// <summary>The chosen steering behaviour's destination object (its DestinationObject property).</summary>
        public PropertyInstance GetDestinationObject()
        {
            return steeringBehavior.c()["DestinationObject"];
        }

        /// <summary>The chosen steering behaviour's desired speed (its DesiredSpeed property).</summary>
        public PropertyInstance GetDesiredSpeed()
        {
            return steeringBehavior.c()["DesiredSpeed"];
        }

        public override void Execute( TokenRunSpace token )
        {
            // Resolves the entity that travels from the token, EntityType and EntityObject. This
            // can give null, and in that case no steering binding is created.
            Agent2 agent = ElementResolver.ResolveElementFromObject<Agent2>( (global::AutoCompleteProviders.IRunSpaceContext)token, entityType, (PropertyInstance)entityObject, false, false );
            SteeringBinding steering = agent == null ? SteeringBinding.Empty : SteeringBinding.Create( (global::AutoCompleteProviders.IRunSpaceContext)token, steeringBehavior, null );
            // Below, agent is used without a null check, so this test is the one guard for both a
            // missing entity (Empty binding) and a missing behaviour.
            if( steering.Behavior == null )
            {
                PrimaryExit.A( token, false );
                return;
            }

            // The wait action is read for the token's parent object before any state is rented, so
            // it can be passed into Initialize.
            TravelTokenWaitAction waitAction = (TravelTokenWaitAction)tokenWaitAction.GetEnumValue( (global::AutoCompleteProviders.IRunSpaceContext)token, token.ParentObjectRunSpace2 );
            // A travel the entity is still on is cancelled; the new behaviour steers from here.
            agent.Observer?.Supersede();
            // The pool is per run. Because its free list is last-in-first-out, Rent may hand back
            // the very state that Supersede just returned, which Clear has already emptied.
            TravelWaitState state = token.GetRunSpaceContext().GetTravelWaitPool().Rent( token, waitAction, agent, steering );
            // Observer is set before Steer, so that if the behaviour ends the travel during Steer,
            // End finds itself as observer and detaches.
            agent.Observer = state;
            state.Steer();
            // Under NoWait the token leaves after Steer returns, and MovementFinished later
            // releases nothing. Under the other actions the token leaves only through
            // MovementFinished, which may happen during Steer.
            if( waitAction == TravelTokenWaitAction.NoWait )
            {
                PrimaryExit.A( token, false );
            }
        }
    }

    /// <summary>
    /// One entity's travel under a steering behaviour, the context the behaviour steers through:
    /// it sets the movement the behaviour asks for on the entity, passes the entity's movement
    /// suspensions on to the behaviour, and when the behaviour reports the movement finished lets
    /// the waiting token go on and goes back to the run's pool. Pooled, so it is set up by
    /// Initialize and emptied by Clear.
    /// </summary>
    internal class TravelWaitState : GalteZa.Extensions.ITravelSteeringBehaviorContext
    {
        /// <summary>
        /// Every field here is set by Initialize. Clear resets all of them except waitAction and
        /// next.
        /// </summary>
        private TokenRunSpace token;
        private TravelTokenWaitAction waitAction;
        private Agent2 agent;
        private SteeringBinding steering;
        private GalteZa.IExecutionContext context;
        /// <summary>
        /// Link to the next free state in TravelWaitPool's free list; it is null while the state is
        /// rented.
        /// </summary>
        private TravelWaitState next;

        public TravelWaitState GetNext()
        {
            return next;
        }

        public void SetNext( TravelWaitState value )
        {
            next = value;
        }

        /// <summary>
        /// A new ElementExecutionContext is built on each rent, so a reused state never keeps the
        /// previous token's context.
        /// </summary>
        public void Initialize( TokenRunSpace token, TravelTokenWaitAction waitAction, Agent2 agent, SteeringBinding steering )
        {
            this.token = token;
            this.waitAction = waitAction;
            this.agent = agent;
            this.steering = steering;
            // The steering's properties are read as the step's own are, for the object of the
            // token's process (an entity's own process names its states: DestinationNode).
            context = new global::Targets.ElementExecutionContext( token );
        }

        /// <summary>
        /// After Clear, the delegating members further down would dereference a null context, so
        /// they are valid only between Initialize and Clear.
        /// </summary>
        public void Clear()
        {
            token = null;
            agent = null;
            steering = SteeringBinding.Empty;
            context = null;
        }

        /// <summary>
        /// Runs the bound behaviour with this state as its context. It relies on Execute having
        /// rejected a binding with no Behavior.
        /// </summary>
        public void Steer()
        {
            steering.Behavior.Steer( this );
        }

        /// <summary>The entity is destroyed: the behaviour is told the travel is cancelled.</summary>
        public void Cleanup()
        {
            // Unlike Supersede, this ends the travel without calling MovementFinished, so a
            // waiting token is not sent on from here.
            steering.Behavior.OnTravelCancelling( context );
            End();
        }

        /// <summary>The entity is sent on another travel: this one is cancelled and a token waiting for it goes on.</summary>
        public void Supersede()
        {
            steering.Behavior.OnTravelCancelling( context );
            // MovementFinished both releases any waiting token and runs End, which detaches this
            // state and returns it to the pool.
            MovementFinished();
        }

        public void OnSuspended()
        {
            steering.Behavior.OnTravelSuspended();
        }

        public void OnResumed()
        {
            steering.Behavior.OnTravelResumed();
        }

        /// <summary>
        /// The behaviour plans its movement phases itself (through the calendar), so a change of
        /// the entity's movement state asks nothing more of the travel.
        /// </summary>
        public void OnMovementChanged()
        {
        }

        /// <summary>
        /// The entity's element data is cast to IEntityRuntimeData with `as`, so this is null if
        /// the data is not of that type. The cast to ElementRunSpace, by contrast, throws if the
        /// agent is not one.
        /// </summary>
        public GalteZa.IEntityRuntimeData EntityData => ((ElementRunSpace)agent).GetElementData() as GalteZa.IEntityRuntimeData;

        /// <summary>
        /// The entity is first placed at the starting location when asked, then moves straight in
        /// the direction (the trajectory's first vector, the one its motion follows; no curve) at
        /// the velocity, accelerating for the duration.
        /// </summary>
        public void SetPreferredMovement( GalteZa.Extensions.TravelSteeringMovement movement )
        {
            if( movement.SetStartingLocation )
            {
                agent.IsReportable().SetVector( (Engine.Location2)movement.StartingLocation );
            }
            // The movement's direction components are copied into a DoubleVector3, the type
            // SetTrajectory takes.
            DoubleVector3 direction = new DoubleVector3( movement.Direction.dX, movement.Direction.dY, movement.Direction.dZ );
            // Every call replaces the trajectory: orientation, velocity, acceleration and its
            // duration all come from the movement, and the last argument is always
            // DoubleVector3.Zero.
            agent.IsReportable().SetTrajectory( direction, movement.OrientInTheSameDirection, movement.Velocity, movement.Acceleration, movement.AccelerationDuration, DoubleVector3.Zero );
        }

        /// <summary>The travel is over: a waiting token goes on through the step it waits in.</summary>
        public void MovementFinished()
        {
            // The token is captured before End, because End returns the state to the pool and
            // Clear sets the token field to null.
            TokenRunSpace waiting = waitAction == TravelTokenWaitAction.NoWait ? null : token;
            End();
            // Unlike Execute, which passes false, this passes true when releasing the token
            // through its step's PrimaryExit.
            waiting?.simulationHost.PrimaryExit.A( waiting, true );
        }

        private void End()
        {
            // The run is taken from the token before Return, since Clear discards the token.
            SimulationRun run = token.GetRunSpaceContext();
            // If a newer travel has already replaced this state as observer, it is left attached,
            // so an old state ending never cuts off the current travel.
            if( agent.Observer == this )
            {
                agent.Observer = null;
            }
            run.GetTravelWaitPool().Return( this );
        }

        /// <summary>
        /// These members and WithCandidate pass straight through to the context made in Initialize,
        /// which is what the behaviour sees as its execution context.
        /// </summary>
        public GalteZa.IExecutionInformation ExecutionInformation => context.ExecutionInformation;

        public GalteZa.ICalendar Calendar => context.Calendar;

        public GalteZa.IRandom Random => context.Random;

        public GalteZa.IExecutionGlobalData ModelGlobalData => context.ModelGlobalData;

        public GalteZa.IExecutionContext WithCandidate( GalteZa.IIntelligentObjectRuntimeData objectRuntimeData )
        {
            return context.WithCandidate( objectRuntimeData );
        }
    }

    /// <summary>
    /// Per-run pool of TravelWaitState objects, kept as a last-in-first-out singly linked free list
    /// through each state's next link. For example, after Return(a) and then Return(b), the first
    /// Rent gives b and the next gives a; once the list is empty, Rent allocates a new state.
    /// </summary>
    internal class TravelWaitPool
    {
        #region Private Fields

        private TravelWaitState freeList;

        #endregion

        #region Public Methods

        public TravelWaitState Rent( TokenRunSpace token, TravelTokenWaitAction waitAction, Agent2 agent, SteeringBinding steering )
        {
            TravelWaitState state;

            if( freeList == null )
            {
                state = new();
            }
            else
            {
                state = freeList;
                freeList = state.GetNext();
                // The popped state is unlinked, so a rented state never points into the free list.
                state.SetNext( null );
            }

            state.Initialize( token, waitAction, agent, steering );
            return state;
        }

        public void Return( TravelWaitState state )
        {
            // The state is emptied before it is pushed, so pooled states keep no token, agent or
            // context.
            state.Clear();
            state.SetNext( freeList );
            freeList = state;
        }

        #endregion
    }

    /// <summary>
    /// Maps step instances to an arbitrary object. Lookup returns null both when nothing is stored
    /// and when null was stored, so the two cases cannot be told apart.
    /// </summary>
    internal class InstanceDataMap
    {
        private readonly Dictionary<StepBase, object> data = new Dictionary<StepBase, object>();

        public object Lookup( TravelInstance instance )
        {
            object value;

            if( data.TryGetValue( (StepBase)instance, out value ) )
            {
                return value;
            }

            return null;
        }

        public void Store( TravelInstance instance, object value )
        {
            // The indexer overwrites, so storing twice for the same instance keeps only the last
            // value.
            data[ (StepBase)instance ] = value;
        }
    }
}
