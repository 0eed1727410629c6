using System;
using System.Collections.Generic;
using System.Linq;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using AddInContexts;
using AddInLoader;
using AgentModel;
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
    [global::Dorvetec.Containers.StepCategory("Regular")]
    internal class UnBatchStep : global::App.Facility.TypedStep<UnBatchStep>
    {
        #region Constructors

        /// <summary>
        /// The third base argument describes the member category with its resource name and
        /// description, in addition to the step's own name.
        /// </summary>
        public UnBatchStep( ModelContext context ) : base( "UnBatch", context, ("Member", ResourceStrings.BatchMemberCategory(), ResourceStrings.BatchMemberCategoryDescription()) )
        {
            SetDescription( ResourceStrings.UnBatchStepDescription() );
            // The step's exit point is renamed to Parent, so the parent leaves by it.
            ExitPointItem().Name = "Parent";
            ExitPointItem().DisplayName = ResourceStrings.ParentName();
            ExitPointItem().Description = ResourceStrings.ParentDescription();
            EnumPropertyDefinition parentEntityType = new( "ParentEntityType", typeof( BatchEntityType ) );
            parentEntityType.DisplayName = ResourceStrings.ParentEntityTypeName();
            parentEntityType.Description = ResourceStrings.ParentEntityTypeDescription();
            parentEntityType.CategoryName = ResourceStrings.StandardPropertyCategory();
            parentEntityType.DefaultString = BatchEntityType.Object.ToString();
            ElementReferenceProperty parentEntityObject = new( "ParentEntityObject" );
            parentEntityObject.DisplayName = ResourceStrings.ParentEntityName();
            parentEntityObject.Description = ResourceStrings.ParentEntityDescription();
            parentEntityObject.CategoryName = ResourceStrings.StandardPropertyCategory();
            parentEntityObject.DefaultString = string.Empty;
            parentEntityObject.RequiredValue = false;
            parentEntityObject.ControllingProperty = parentEntityType;
            // The parent entity reference is only shown when the parent entity type property has
            // the value 2.0.
            parentEntityObject.SetControllingValue( 2.0 );
            ExpressionPropertyDefinition desiredQuantity = new( "DesiredQuantity" );
            desiredQuantity.DisplayName = ResourceStrings.DesiredMemberCountName();
            desiredQuantity.Description = ResourceStrings.DesiredMemberCountDescription();
            desiredQuantity.CategoryName = ResourceStrings.ControlsCategory();
            // By default every batch member is removed, since the desired quantity evaluates to
            // the entity's batch member count.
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
            // The match condition is allowed to refer to states of other objects as well as the
            // member being tested.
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
            // The default is taken from the Block member of SearchTokenWaitAction while the
            // property itself is typed UnBatchTokenWaitAction, so the two enums must keep a
            // matching Block name.
            tokenWaitAction.DefaultString = SearchTokenWaitAction.Block.ToString();
            // Properties are added in this order, which fixes the order they are listed in.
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

    [global::Dorvetec.Containers.StepCategory("Regular")]
    internal class TravelStep : global::App.Facility.TypedStep<TravelStep>
    {
        #region Constructors

        /// <summary>
        /// Unlike UnBatch, no member category is passed to the base here.
        /// </summary>
        public TravelStep( ModelContext context ) : base( "Travel", context, null )
        {
            SetDescription( ResourceStrings.TravelStepDescription() );
            EnumPropertyDefinition entityType = new( "EntityType", typeof( TravelObjectType ) );
            entityType.DisplayName = ResourceStrings.ObjectTypeName();
            entityType.Description = ResourceStrings.ObjectTypeDescription();
            entityType.CategoryName = ResourceStrings.StandardPropertyCategory();
            entityType.DefaultString = TravelObjectType.ThisEntity.ToString();
            ElementReferenceProperty entityObject = new( "EntityObject" );
            entityObject.DisplayName = ResourceStrings.EntityName();
            entityObject.Description = ResourceStrings.EntityDescription();
            entityObject.CategoryName = ResourceStrings.StandardPropertyCategory();
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            entityObject.ControllingProperty = entityType;
            // The entity reference is only shown when the entity type property has the value 2.0.
            entityObject.SetControllingValue( 2.0 );
            TravelSteeringBehaviorPropertyDefinition steeringBehavior = new( "SteeringBehavior" );
            steeringBehavior.DisplayName = ResourceStrings.SteeringBehaviorName();
            steeringBehavior.Description = ResourceStrings.SteeringBehaviorDescription();
            steeringBehavior.CategoryName = ResourceStrings.ControlsCategory();
            // This default is a plain display string, not an enum name, and must match a name the
            // steering behaviour property accepts.
            steeringBehavior.DefaultString = "Direct To Destination";
            steeringBehavior.RequiredValue = false;
            EnumPropertyDefinition tokenWaitAction = new( "TokenWaitAction", typeof( TravelTokenWaitAction ) );
            tokenWaitAction.DisplayName = ResourceStrings.TravelTokenWaitActionName();
            tokenWaitAction.Description = ResourceStrings.TravelTokenWaitActionDescription();
            tokenWaitAction.CategoryName = ResourceStrings.StandardPropertyCategory();
            tokenWaitAction.DefaultString = TravelTokenWaitAction.Block.ToString();
            PropertyDefinitions.Add( entityType );
            PropertyDefinitions.Add( entityObject );
            PropertyDefinitions.Add( steeringBehavior );
            PropertyDefinitions.Add( tokenWaitAction );
        }

        #endregion

        #region Public Methods

        public override ObjectInstance CreateInstance( string name )
        {
            return new TravelInstance( name, ModelContext );
        }

        #endregion
    }

    /// <summary>
    /// Pool of reusable travel wait states kept as a singly linked free list threaded through each
    /// state's next link, so renting and returning never allocate once the list holds entries.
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
                // Reuse the head of the free list; the next link is cleared before handing it out
                // so a rented state never points back into the free list.
                state = freeList;
                freeList = state.GetNext();
                state.SetNext( null );
            }

            // Every rented state is initialized here, whether new or reused, so callers never see
            // fields left over from an earlier wait.
            state.Initialize( token, waitAction, agent, steering );
            return state;
        }

        /// <summary>
        /// The state is cleared before it is linked in, so a pooled state holds no token, agent or
        /// steering reference while idle. Returning the same state twice would link it to itself
        /// and corrupt the list.
        /// </summary>
        public void Return( TravelWaitState state )
        {
            state.Clear();
            state.SetNext( freeList );
            freeList = state;
        }

        #endregion
    }

    /// <summary>
    /// Per-instance data keyed by the step instance. A lookup for an instance that was never stored
    /// returns null rather than throwing.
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
            // Indexer assignment replaces any existing value for the instance instead of failing
            // on a duplicate key.
            data[ (StepBase)instance ] = value;
        }
    }
}
