/*
 * Declares the Move step, lets a token ask resources held by an owner object to move, and
 * continues the token only when there is nothing to move. MoveStep builds the property schema: an
 * owner type and owner object, plus a repeat group of move requests whose column order fixes the
 * slot indexes used later. MoveStepInstance binds those properties by name. On Execute it resolves
 * the owner and queues one request per row into a SeizeRequest. RequestMoves then hands the held
 * resources to a pooled RequestBatch. Loading maps older property names onto the current ones,
 * including single row columns.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Inventory;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using Containers;
using Csv;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using AutoCompleteProviders;

namespace ProcessSteps
{
    /// <summary>
    /// Step to move a resource.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Common Steps", typeof(ReleaseStep))]
    internal class MoveStep
        : TypedStep<MoveStep>
    {
        public MoveStep(
                ModelContext context)
                : base("Move", context, null)
        {
            this.n(ResourceStrings.aLv());

            // OwnerType takes the OwnerType enum and starts at member 1.
            EnumPropertyDefinition ownerType = new EnumPropertyDefinition("OwnerType", typeof(OwnerType)) { DisplayName = ResourceStrings.Wh(), Description = ResourceStrings.WH(), CategoryName = ResourceStrings.cP(), DefaultString = ((OwnerType)1).ToString() };

            // OwnerObject is linked through HXa to ownerType and given the value 2 with d. It is
            // not required, so it may stay empty.
            ElementReferenceProperty ownerObject = new ElementReferenceProperty("OwnerObject") { DisplayName = ResourceStrings.Wg(), Description = ResourceStrings.WG(), CategoryName = ResourceStrings.cP(), DefaultString = string.Empty, RequiredValue = false };
            ((PropertyDefinition)ownerObject).HXa = (NumericPropertyDefinition)ownerType;
            ownerObject.d(2d);

            // ResourceMoveRequests is a repeating group owned by this step. Each row of it becomes
            // one move request at run time.
            RepeatingPropertyDefinition resourceMoveRequests = new RepeatingPropertyDefinition("ResourceMoveRequests", this) { DisplayName = ResourceStrings.Wj(), Description = ResourceStrings.WJ(), CategoryName = ResourceStrings.cs(), RequiredValue = false };

            // Create static and dynamic category
            PropertyGroup staticCategory = new PropertyGroup();
            // Both categories use the same resource string for name and description. The static
            // one starts expanded and the dynamic one starts collapsed; each child definition
            // below names the category it belongs to.
            staticCategory.Name = ResourceStrings.Dr(); staticCategory.Description = ResourceStrings.Dr(); staticCategory.InitiallyExpanded = true;
            PropertyGroup dynamicCategory = new PropertyGroup();
            dynamicCategory.Name = ResourceStrings.cP(); dynamicCategory.Description = ResourceStrings.cP(); dynamicCategory.InitiallyExpanded = false;

            // The two categories are added with A, while the nine row properties below are added
            // with Add. Execute reads slot 0 as the resource type, so slot indexes follow the Add
            // calls only.
            resourceMoveRequests.ChildDefinitions.A(staticCategory);
            resourceMoveRequests.ChildDefinitions.A(dynamicCategory);

            // ResourceType drives the row's other properties: resourceName is tied to it with
            // value 0 and resourceListName with value 1. numberOfResources, moveRequestOrder and
            // selectionCondition are tied to it with value 2 and SwitchNumericCondition 1.
            EnumPropertyDefinition resourceType = new EnumPropertyDefinition("ResourceType", typeof(ObjectSeizeType)) { DisplayName = ResourceStrings.Wl(), Description = ResourceStrings.WL(), CategoryName = staticCategory.Name, DefaultString = ((ObjectSeizeType)0).ToString() };

            // FilterToResources is set on the name reference, and RequiredValue is false, so a row
            // can leave it empty.
            App.Properties.ObjectReferenceProperty resourceName = new App.Properties.ObjectReferenceProperty("ResourceName") { DisplayName = ResourceStrings.Wk(), Description = ResourceStrings.WK(), CategoryName = staticCategory.Name, DefaultString = string.Empty };
            ((PropertyDefinition)resourceName).HXa = (NumericPropertyDefinition)resourceType;
            resourceName.d(0d);
            resourceName.RequiredValue = false;
            resourceName.FilterToResources = true;

            ListProperty resourceListName = new ListProperty("ResourceListName", Dorvetec.ListType.Object) { DisplayName = ResourceStrings.Wi(), Description = ResourceStrings.WI(), CategoryName = staticCategory.Name, DefaultString = string.Empty };
            ((PropertyDefinition)resourceListName).HXa = (NumericPropertyDefinition)resourceType;
            resourceListName.d(1d);
            resourceListName.RequiredValue = false;

            ContainerElement destinationNode = new ContainerElement("DestinationNode") { DisplayName = ResourceStrings.Wc(), Description = ResourceStrings.WC(), CategoryName = staticCategory.Name, DefaultString = string.Empty, RequiredValue = false };

            // The count defaults to the expression "1", so a new row asks for one resource unless
            // the user changes it.
            ExpressionPropertyDefinition numberOfResources = new ExpressionPropertyDefinition("NumberOfResources") { DisplayName = ResourceStrings.Wf(), Description = ResourceStrings.WF(), CategoryName = dynamicCategory.Name, DefaultString = "1" };
            ((PropertyDefinition)numberOfResources).HXa = (NumericPropertyDefinition)resourceType;
            ((PropertyDefinition)numberOfResources).d(2d);
            numberOfResources.SwitchNumericCondition = (SwitchNumericConditions)1;

            ExpressionPropertyDefinition movePriority = new ExpressionPropertyDefinition("MovePriority") { DisplayName = ResourceStrings.Wd(), Description = ResourceStrings.WD(), CategoryName = dynamicCategory.Name, DefaultString = string.Empty, RequiredValue = false };

            // The release order starts at ObjectReleaseOrder member 1. RequestMoves reads this
            // value to decide which end of the held-object list is taken first.
            EnumPropertyDefinition moveRequestOrder = new EnumPropertyDefinition("MoveRequestOrder", typeof(ObjectReleaseOrder)) { DisplayName = ResourceStrings.We(), Description = ResourceStrings.WE(), CategoryName = dynamicCategory.Name, DefaultString = ((ObjectReleaseOrder)1).ToString() };
            ((PropertyDefinition)moveRequestOrder).HXa = (NumericPropertyDefinition)resourceType;
            ((PropertyDefinition)moveRequestOrder).d(2d);
            moveRequestOrder.SwitchNumericCondition = (SwitchNumericConditions)1;

            ExpressionPropertyDefinition selectionCondition = new ExpressionPropertyDefinition("SelectionCondition") { DisplayName = ResourceStrings.Wm(), Description = ResourceStrings.WM(), CategoryName = dynamicCategory.Name, DefaultString = string.Empty, SupportForeignStates = true, RequiredValue = false };
            selectionCondition.e(false);
            ((PropertyDefinition)selectionCondition).HXa = (NumericPropertyDefinition)resourceType;
            ((PropertyDefinition)selectionCondition).d(2d);
            selectionCondition.SwitchNumericCondition = (SwitchNumericConditions)1;

            // Unlike the three dynamic properties above, the skip condition is not tied to
            // ResourceType.
            ExpressionPropertyDefinition skipMoveCondition = new ExpressionPropertyDefinition("SkipMoveCondition") { DisplayName = ResourceStrings.Wn(), Description = ResourceStrings.WN(), CategoryName = dynamicCategory.Name, DefaultString = string.Empty, RequiredValue = false };

            // The order of these nine calls fixes the column index of each property: resourceType
            // 0, resourceName 1, resourceListName 2, destinationNode 3, numberOfResources 4,
            // movePriority 5, moveRequestOrder 6, selectionCondition 7 and skipMoveCondition 8.
            // Execute and GetPropertyForLoad use these numbers directly, so any reordering here
            // must be matched in both.
            resourceMoveRequests.ChildDefinitions.Add(resourceType);
            resourceMoveRequests.ChildDefinitions.Add(resourceName);
            resourceMoveRequests.ChildDefinitions.Add(resourceListName);
            resourceMoveRequests.ChildDefinitions.Add(destinationNode);
            resourceMoveRequests.ChildDefinitions.Add(numberOfResources);
            resourceMoveRequests.ChildDefinitions.Add(movePriority);
            resourceMoveRequests.ChildDefinitions.Add(moveRequestOrder);
            resourceMoveRequests.ChildDefinitions.Add(selectionCondition);
            resourceMoveRequests.ChildDefinitions.Add(skipMoveCondition);

            // Top-level order: owner type, owner object, then the repeat group.
            Bw().Add(ownerType);
            Bw().Add(ownerObject);
            Bw().Add(resourceMoveRequests);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Every instance shares the model context HXo of this definition.
            return new MoveStepInstance(name, HXo);
        }
    }

    /// <summary>
    /// Active data instance of class MoveStep
    /// </summary>
    internal class MoveStepInstance
        : DefinitionBase<MoveStep>
    {
        /// <summary>
        /// Filled by BindToPropertyInstances through the private setters; a name that is not found,
        /// or a wrong type, leaves the field null.
        /// </summary>
        private EnumPropertyItem ownerType;

        private App.Elements.ObjectReferenceProperty ownerObject;

        private RepeatGroup resourceMoveRequests;

        /// <summary>
        /// Parameterized constructor for class MoveStepInstance
        /// </summary>
        public MoveStepInstance(
                    string name,
                    ModelContext context)
                    : base(name, context)
        {
        }

        protected override void BindToPropertyInstances()
        {
            OwnerTypeProperty = propertyGroup.A(property => property.Name == "OwnerType", RuleOrigin.Cod) as EnumPropertyItem;
            OwnerObjectProperty = propertyGroup.A(property => property.Name == "OwnerObject", RuleOrigin.Cod) as App.Elements.ObjectReferenceProperty;
            ResourceMoveRequestsProperty = propertyGroup.A(property => property.Name == "ResourceMoveRequests", RuleOrigin.Cod) as RepeatGroup;
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Property for OwnerType
        /// </summary>
        public EnumPropertyItem OwnerTypeProperty
        {
            get
            {
                return ownerType;
            }
            private set
            {
                ownerType = value;
            }
        }

        /// <summary>
        /// Element property for OwnerObject
        /// </summary>
        public App.Elements.ObjectReferenceProperty OwnerObjectProperty
        {
            get
            {
                return ownerObject;
            }
            private set
            {
                ownerObject = value;
            }
        }

        /// <summary>
        /// Repeat group property for ResourceMoveRequests
        /// </summary>
        public RepeatGroup ResourceMoveRequestsProperty
        {
            get
            {
                return resourceMoveRequests;
            }
            private set
            {
                resourceMoveRequests = value;
            }
        }

        /// <summary>
        /// Implementation of Execute.  This method is called when the simulator executes this step for an object
        /// </summary>
        public override void Execute(TokenRunSpace context)
        {
            // If no owner object can be resolved, there is nothing to move, so the token leaves at
            // once by the primary exit and no request is built.
            ObjectRunSpace owner = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(context, OwnerTypeProperty, OwnerObjectProperty, false, false);
            if (owner == null)
            {
                PrimaryExit.A(context, false);
                return;
            }
            // The request comes from the release handler with no order, quantity or condition of
            // its own; those are supplied per row below.
            SeizeRequest moveRequest = ((ElementRunSpace)context).GetRunSpaceContext().GetReleaseHandler().A(context, owner, (EnumPropertyItem)null, (ExpressionProperty)null, (ExpressionProperty)null, false);

            // The row count is read once. Each row cursor is disposed before the next row is
            // opened.
            for (int rowCount = ResourceMoveRequestsProperty.A(context, context.ParentObjectRunSpace2, (ElementRunSpace)null), i = 0; i < rowCount; i++)
            {
                using (TableCellCursor row = ResourceMoveRequestsProperty.A(i, context, context.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
                {
                    ResolvedSlot<EnumPropertyItem> resourceType = row.GetSlot<EnumPropertyItem>(0);
                    ResolvedSlot<ObjectNameProperty> resourceName = row.GetSlot<ObjectNameProperty>(1);
                    ResolvedSlot<ViewBinding> resourceListName = row.GetSlot<ViewBinding>(2);
                    ResolvedSlot<NodeNameProperty> destinationNode = row.GetSlot<NodeNameProperty>(3);
                    ResolvedSlot<ExpressionProperty> numberOfResources = row.GetSlot<ExpressionProperty>(4);
                    ResolvedSlot<ExpressionProperty> movePriority = row.GetSlot<ExpressionProperty>(5);
                    ResolvedSlot<EnumPropertyItem> moveRequestOrder = row.GetSlot<EnumPropertyItem>(6);
                    ResolvedSlot<ExpressionProperty> selectionCondition = row.GetSlot<ExpressionProperty>(7);
                    ResolvedSlot<ExpressionProperty> skipMoveCondition = row.GetSlot<ExpressionProperty>(8);
                    // Each row's slots go into their fixed positions of TryEnqueueFromProperties,
                    // and every position this step does not use gets the matching Empty slot. The
                    // row index i goes last, so the queued requirement can be traced back to its
                    // row.
                    moveRequest.TryEnqueueFromProperties((ConstraintLogicRunSpace2)null, resourceType, resourceName, resourceListName, ResolvedSlot<EnumPropertyItem>.Empty, numberOfResources,
                        ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ExpressionProperty>.Empty, selectionCondition, ResolvedSlot<ExpressionProperty>.Empty, moveRequestOrder,
                        ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<App.Elements.ObjectReferenceProperty>.Empty, ResolvedSlot<App.Elements.ObjectReferenceProperty>.Empty,
                        ResolvedSlot<EnumPropertyItem>.Empty, destinationNode, movePriority, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ExpressionProperty>.Empty,
                        ResolvedSlot<App.Elements.ObjectReferenceProperty>.Empty, skipMoveCondition, i, true);
                }
            }

            // The token continues here only if nothing was queued. Once moves are handed to
            // resources, the primary exit is not fired in this call.
            if (RequestMoves(context, owner, moveRequest))
            {
                PrimaryExit.A(context, false);
            }
        }

        /// <summary>
        /// Utility method to hand the queued move requests to the resources, returns true if there was nothing to move, else false.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="owner"></param>
        /// <param name="moveRequest"></param>
        /// <returns></returns>
        private bool RequestMoves(TokenRunSpace context, ObjectRunSpace owner, SeizeRequest moveRequest)
        {
            // A null request counts as nothing to move, so the caller fires the primary exit.
            if (moveRequest == null)
            {
                return true;
            }

            // PoolIndex is the number of queued requirements. With none, the request is disposed
            // and true sends the token onward.
            if (moveRequest.PoolIndex == 0)
            {
                moveRequest.Dispose();
                return true;
            }

            // One batch collects every visitor for all requirements of this request. It is taken
            // from the pool of the owner's run space context.
            RequestBatch requestBatch = ((ElementRunSpace)owner).GetRunSpaceContext().GetRequestBatchPool().A(moveRequest);

            for (int i = 0; i < moveRequest.PoolIndex; i++)
            {
                SeizeResourceRequirement moveAction = moveRequest.Requests[i];
                // The flag passed to GetHeldObjects is false only when the requirement's seize
                // type is member 2.
                List<ObjectRunSpace> objs = moveAction.GetHeldObjects(!(moveAction.SeizeType() == (ObjectSeizeType)2));
                // When Quantity is 0 and the owner holds fewer objects than the resource count, an
                // error is reported with the owner, the seize type, the label, the wanted count
                // and the held count. Processing still goes on, so the objects that are held are
                // still moved.
                if ((int)moveAction.Quantity() == 0
                    && objs.Count < moveAction.GetResourceCount())
                {
                    ErrorReporter.Report(context, string.Format(ResourceStrings.lL(), owner.HierarchicalName, moveAction.SeizeType().ToString(), moveAction.ResourceLabel(), moveAction.GetResourceCount().ToString(), objs.Count.ToString()));
                }

                // The traced count is the number actually moved, the smaller of the held count and
                // the wanted count.
                if (context.TraceFlag)
                {
                    string traceMessage = string.Format(ResourceStrings.aSC(), owner.HierarchicalName, Math.Min(objs.Count, moveAction.GetResourceCount()).ToString(), moveAction.SeizeType().ToString(), moveAction.ResourceLabel());
                    context.traceMethod(context, ExperimentPhase.Member0, traceMessage);
                }

                // At most the wanted count is taken, and never more than is held. For example,
                // with 5 held and a count of 2, two resources are added.
                for (int i2 = 0; i2 < objs.Count && i2 < moveAction.GetResourceCount(); i2++)
                {
                    // With ReleaseOrder member 0 the list is read from the front, so indexes 0
                    // then 1 are taken. With any other order it is read from the back, so with 5
                    // held objects indexes 4 then 3 are taken.
                    ObjectRunSpace resource = objs[moveAction.ReleaseOrder() == (ObjectReleaseOrder)0 ? i2 : objs.Count - 1 - i2];
                    ConstraintFilter resourceItem;
                    // The result of TryGetResourceItem is not checked; whatever resourceItem comes
                    // back is passed to the batch.
                    moveAction.TryGetResourceItem(resource, out resourceItem);
                    requestBatch.AddVisitor(resource, resourceItem, moveAction);
                }
            }

            // The batch is closed only after every requirement has added its visitors. false tells
            // Execute not to fire the primary exit.
            requestBatch.Close();
            return false;
        }

        /// <summary>
        /// Implements the static logic for determining which output link to fire.
        /// Without move requests the main exit is used.
        /// </summary>
        protected internal override StepBase.ExitRouting GetStaticExitRoutingFor(ObjectRunSpace owner)
        {
            try
            {
                // Routing is decided without a running token: if the group has no rows, the main
                // exit is always the one used.
                if (ResourceMoveRequestsProperty.A((IRunSpaceContext)null, owner, (ElementRunSpace)null) == 0)
                {
                    return StepBase.ExitRouting.MainExit;
                }
            }
            catch (GalteZa.DorvetecRuntimeException) { }
            // Any other row count, or a DorvetecRuntimeException while counting, leaves the
            // decision to the base class.
            return base.GetStaticExitRoutingFor(owner);
        }

        /// <summary>
        /// Override GetPropertyForLoad to handle property name changes.
        /// </summary>
        /// <param name="propertyName">The name of the property to be loaded</param>
        /// <param name="reader">FileDeserializer to get any version information</param>
        /// <returns></returns>
        public override PropertyInstance GetPropertyForLoad(string propertyName, LoadContext reader)
        {
            // Before version 42 the owner type was stored as Owner. Before version 46 the repeat
            // group was stored as MoveRequests.
            if (reader.L() < 42 && NameComparer.a(propertyName, "Owner"))
            {
                return OwnerTypeProperty;
            }
            if (reader.L() < 46 && NameComparer.a(propertyName, "MoveRequests"))
            {
                return ResourceMoveRequestsProperty;
            }
            // Before version 163, MoveRequestCondition held each row's condition. It is loaded
            // into column 7 (selectionCondition) of the group's last entry, the row most recently
            // added during loading.
            if (reader.L() < 163 && NameComparer.a(propertyName, "MoveRequestCondition"))
            {
                int index = ResourceMoveRequestsProperty.fdk.Count - 1;
                return ResourceMoveRequestsProperty.fdk[index][7];
            }
            // Before version 215 the row columns used Object names: ObjectType maps to column 0,
            // ObjectName to 1, ObjectListName to 2 and NumberOfObjects to 4, each in the last
            // entry.
            if (reader.L() < 215)
            {
                if (NameComparer.a(propertyName, "ObjectType"))
                {
                    int index = ResourceMoveRequestsProperty.fdk.Count - 1;
                    return ResourceMoveRequestsProperty.fdk[index][0];
                }
                if (NameComparer.a(propertyName, "ObjectName"))
                {
                    int index = ResourceMoveRequestsProperty.fdk.Count - 1;
                    return ResourceMoveRequestsProperty.fdk[index][1];
                }
                if (NameComparer.a(propertyName, "ObjectListName"))
                {
                    int index = ResourceMoveRequestsProperty.fdk.Count - 1;
                    return ResourceMoveRequestsProperty.fdk[index][2];
                }
                if (NameComparer.a(propertyName, "NumberOfObjects"))
                {
                    int index = ResourceMoveRequestsProperty.fdk.Count - 1;
                    return ResourceMoveRequestsProperty.fdk[index][4];
                }
            }
            return base.GetPropertyForLoad(propertyName, reader);
        }
    }
}
