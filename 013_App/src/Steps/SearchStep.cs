/*
 * Defines the Search step type and its exits: the base call adds a Found exit and the existing
 * exit point is renamed Original. The constructor then builds every property definition the step
 * exposes and adds them all in one fixed order. Many properties are linked through SwitchProperty
 * to a controlling enum and also get a pick-window group number or a RuleWindowTokenList.
 * CollectionType controls most of them, while OwnerType, ResourceType and SearchType each control
 * their own dependents. CreateInstance builds SearchObjectsStep objects, so the runtime logic
 * lives in that type and not here.
 */
using AddInContexts;
using AgentStatistics;
using App.Elements;
using App.Facility;
using ListProperty = App.Facility.ListProperty;
using App.Inventory;
using App.Model;
using App.Storage;
using App.Tables;
using App.Tokens;
using ProcessSteps;
using Dorvetec.DorvetecEnums;
using App.Definitions;

namespace Steps
{
    [Dorvetec.Containers.StepCategory("Common Steps", typeof(FindStep))]
    internal class SearchStep : TypedStep<SearchStep>
    {
        /// <summary>
        /// The extra Found exit is passed to the base constructor as a tuple of name, display text
        /// and tooltip.
        /// </summary>
        public SearchStep(ModelContext kernel) : base("Search", kernel, ("Found", ResourceStrings.Exits_Found(), ResourceStrings.ExitsToolTip_Found()))
        {
            SetDescription(ResourceStrings.PropCombinedDesc_Search());

            // The exit object from GetExitPoint gets its own display text and tooltip, and its
            // name becomes Original.
            var originalProp = GetExitPoint();
            originalProp.DisplayName = ResourceStrings.Parameters_Original_();
            originalProp.Description = ResourceStrings.ParametersToolTip_Original_();
            originalProp.Name = "Original";
            // This is the main switch and defaults to EntityPopulation. Thirteen of the other
            // definitions below use it as their SwitchProperty.
            var collectionTypeProp = new EnumPropertyDefinition("CollectionType", typeof(SearchCollectionType))
            {
                DisplayName = ResourceStrings.Collections_Collection_Type(), Description = ResourceStrings.ParametersToolTip_Collections_Collection_Type(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = SearchCollectionType.EntityPopulation.ToString(),
            };
            // Unlike the sibling reference properties, this one sets UseDefaultEntity and gives no
            // DefaultString.
            var entityTypeProp = new ObjectInstanceReferenceProperty("EntityType") {
                DisplayName = ResourceStrings.ParametersToolTip_Entity_Type(), Description = ResourceStrings.CombinedPropDesc_Entity_Type(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), UseDefaultEntity = true, RequiredValue = false,
            };
            entityTypeProp.SwitchProperty = collectionTypeProp;
            // Group numbers are not unique: 2 is also used for the table, related-rows, owner
            // object, resource object and row conflict properties. NodeName and ResourceType get a
            // token list instead of a group.
            entityTypeProp.SetPickWindowGroupList(0);
            var objInstanceNameProp = new App.Properties.ObjectReferenceProperty("ObjectInstanceName") {
                DisplayName = ResourceStrings.Collections_Object_Instance_Name(), Description = ResourceStrings.ParametersToolTip_Collections_Object_Instance_Name(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
            };
            objInstanceNameProp.SwitchProperty = collectionTypeProp;
            objInstanceNameProp.SetPickWindowGroupList(12);
            // ListProperty here resolves to App.Facility.ListProperty through the using alias, and
            // is created for object lists.
            var objectListNameProp = new ListProperty("ObjectListName", Dorvetec.ListType.Object) {
                DisplayName = ResourceStrings.Collections_Object_List_Name(), Description = ResourceStrings.ParametersToolTip_Collections_Object_List_Name(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
            };
            objectListNameProp.SwitchProperty = collectionTypeProp;
            objectListNameProp.SetPickWindowGroupList(3);
            // Restricted to queue states by SetReferenceType, with an empty default. Its remaining
            // settings are assigned after the initializer rather than inside it.
            var queueStateNameProp = new StateReferenceProperty("QueueStateName")
            {
                DisplayName = ResourceStrings.ElementObjUI_Queue_State_Name(), Description = ResourceStrings.ParametersToolTip_ElementObjUI_Queue_State_Name(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(),
            };
            queueStateNameProp.SetReferenceType(StateReferenceType.QueueState);
            queueStateNameProp.DefaultString = string.Empty;
            queueStateNameProp.RequiredValue = false;
            queueStateNameProp.SwitchProperty = collectionTypeProp;
            queueStateNameProp.SetPickWindowGroupList(1);
            // SwitchProperty is set inside the object initializer here. That is the same property
            // assignment as the separate statements used for the other definitions.
            var tableNameProp = new TableProperty("TableName")
            {
                DisplayName = ResourceStrings.Tables_Table_Name(), Description = ResourceStrings.ParametersToolTip_Tables_Table_Name(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
                SwitchProperty = collectionTypeProp,
            };
            tableNameProp.SetPickWindowGroupList(2);
            // The True default is text on an enum over BooleanType. CopyOverTableRowReferences
            // uses a BooleanPropertyDefinition instead.
            var searchRelatedRowsOnlyProp = new EnumPropertyDefinition("SearchRelatedRowsOnly", typeof(BooleanType))
            {
                DisplayName = ResourceStrings.Objects_Search_Related_Rows_Only(), Description = ResourceStrings.ParametersToolTip_Objects_Search_Related_Rows_Only(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = "True",
            };
            searchRelatedRowsOnlyProp.SwitchProperty = collectionTypeProp;
            searchRelatedRowsOnlyProp.SetPickWindowGroupList(2);
            // OwnerType is itself switched by CollectionType and defaults to AssociatedObject. It
            // then controls OwnerObject, which makes a two-level chain.
            var ownerTypeProp = new EnumPropertyDefinition("OwnerType", typeof(OwnerType))
            {
                DisplayName = ResourceStrings.ElementObjUI_Owner_Type(), Description = ResourceStrings.ParametersToolTip_ElementObjUI_Owner_Type(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = OwnerType.AssociatedObject.ToString(),
            };
            ownerTypeProp.SwitchProperty = collectionTypeProp;
            ownerTypeProp.SetPickWindowGroupList(6);
            var ownerObjectProp = new ElementReferenceProperty("OwnerObject")
            {
                DisplayName = ResourceStrings.ElementObjUI_Owner_Object(), Description = ResourceStrings.ParametersToolTip_ElementObjUI_Owner_Object(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
            };
            // This property switches on OwnerType, not CollectionType, so it depends on the owner
            // choice made under the collection choice.
            ownerObjectProp.SwitchProperty = ownerTypeProp;
            ownerObjectProp.SetPickWindowGroupList(2);
            // NodeListName is built as a DocumentModel but carries the same display, category,
            // default and switch settings as the other list properties.
            var nodeListNameProp = new DocumentModel("NodeListName")
            {
                DisplayName = ResourceStrings.Nodes_Node_List_Name(), Description = ResourceStrings.ParametersToolTip_Nodes_Node_List_Name(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
                SwitchProperty = collectionTypeProp,
            };
            nodeListNameProp.SetPickWindowGroupList(4);
            var transporterListNameProp = new TransporterListPropertyDefinition("TransporterListName")
            {
                DisplayName = ResourceStrings.TransportersUsed_Transporter_List_Name(),
                Description = ResourceStrings.ParametersToolTip_TransportersUsed_Transporter_List_Name(),
                CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
                SwitchProperty = collectionTypeProp,
            };
            transporterListNameProp.SetPickWindowGroupList(5);
            // NodeName has no pick-window group. Its token list is the comma-joined
            // "NodeInboundLinks,NodeOutboundLinks", and it is made optional after the initializer.
            var nodeNameProp = new ContainerElement("NodeName")
            {
                DisplayName = ResourceStrings.Nodes_Node_Name_(), Description = ResourceStrings.ParametersToolTip_Nodes_Node_Name_(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty,
            };
            nodeNameProp.SwitchProperty = collectionTypeProp;
            nodeNameProp.RuleWindowTokenList = SearchCollectionType.NodeInboundLinks.ToString() + "," + SearchCollectionType.NodeOutboundLinks.ToString();
            nodeNameProp.RequiredValue = false;
            // Constructed with typeof(NetworkElementInstance), unlike the other element
            // references. It defaults to NetworkElementDefinition.GlobalScopeName instead of an
            // empty string.
            var networkNameProp = new ElementReferenceProperty("NetworkName", typeof(NetworkElementInstance))
            {
                DisplayName = ResourceStrings.Networks_Network_Name(), Description = ResourceStrings.ParametersToolTip_Networks_Network_Name(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = NetworkElementDefinition.GlobalScopeName, RequiredValue = false,
            };
            networkNameProp.SwitchProperty = collectionTypeProp;
            networkNameProp.SetPickWindowGroupList(9);
            // ResourceType follows the same token-list pattern as NodeName, giving
            // "ResourceOwners,ResourceAllocationQueue", and defaults to AssociatedObject.
            // ResourceObject in turn switches on it.
            var resourceTypeProp = new EnumPropertyDefinition("ResourceType", typeof(ResourceType))
            {
                DisplayName = ResourceStrings.Resources_Resource_Type(), Description = ResourceStrings.ParametersToolTip_Resources_Resource_Type(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = ResourceType.AssociatedObject.ToString(),
            };
            resourceTypeProp.SwitchProperty = collectionTypeProp;
            resourceTypeProp.RuleWindowTokenList = SearchCollectionType.ResourceOwners.ToString() + "," + SearchCollectionType.ResourceAllocationQueue.ToString();
            var resourceObjProp = new ElementReferenceProperty("ResourceObject")
            {
                DisplayName = ResourceStrings.Resources_Resource_Object(), Description = ResourceStrings.ParametersToolTip_Resources_Resource_Object(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false,
            };
            // This is the second nested chain, matching OwnerType and OwnerObject.
            resourceObjProp.SwitchProperty = resourceTypeProp;
            resourceObjProp.SetPickWindowGroupList(2);
            // SearchType has no switch of its own and defaults to Forward. It controls
            // SearchExpression and SaveSearchExpressionSum.
            var searchTypeProp = new EnumPropertyDefinition("SearchType", typeof(SearchType))
            {
                DisplayName = ResourceStrings.Search_Search_Method(), Description = ResourceStrings.ParametersToolTip_Search_Search_Method(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = SearchType.Forward.ToString(),
            };
            // MatchCondition is not switched and is empty by default. Like SearchExpression, it
            // allows foreign states.
            var matchCondProp = new ExpressionPropertyDefinition("MatchCondition")
            {
                DisplayName = ResourceStrings.Search_Match_Condition(), Description = ResourceStrings.ParametersToolTip_Search_Match_Condition(),
                CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = string.Empty, RequiredValue = false, SupportForeignStates = true,
            };
            var searchExprProp = new ExpressionPropertyDefinition("SearchExpression") {
                DisplayName = ResourceStrings.Objects_Search_Expression(), Description = ResourceStrings.ParametersToolTip_Objects_Search_Expression(),
                CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = "0.0", RequiredValue = false,
                SupportForeignStates = true,
            };
            searchExprProp.SwitchProperty = searchTypeProp;
            // The token list joins enum names with commas, giving
            // "MaximizeExpression,MinimizeExpression,ForwardSumExpression,BackwardSumExpression".
            searchExprProp.RuleWindowTokenList = string.Concat(new[]
            {
                SearchType.MaximizeExpression.ToString(),
                ",",
                SearchType.MinimizeExpression.ToString(),
                ",",
                SearchType.ForwardSumExpression.ToString(),
                ",",
                SearchType.BackwardSumExpression.ToString(),
            });
            // Defaults to Token.ReturnValue. It must be an assignable discrete state.
            var saveSearchExpressionSumProp = new StateReferenceProperty("SaveSearchExpressionSum")
            {
                DisplayName = ResourceStrings.Variables_Save_Search_Expression_(), Description = ResourceStrings.ParametersToolTip_Variables_Save_Search_Expression_(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(),
                DefaultString = "Token.ReturnValue",
            };
            saveSearchExpressionSumProp.SetReferenceType(StateReferenceType.DiscreteState);
            saveSearchExpressionSumProp.RequiredValue = false;
            saveSearchExpressionSumProp.SetIsAssignable(true);
            saveSearchExpressionSumProp.SwitchProperty = searchTypeProp;
            // This repeats the token list built for SearchExpression. If one list is edited
            // without the other, the two SearchType-switched properties will no longer follow the
            // same search types.
            saveSearchExpressionSumProp.RuleWindowTokenList = string.Concat(new[]
            {
                SearchType.MaximizeExpression.ToString(),
                ",",
                SearchType.MinimizeExpression.ToString(),
                ",",
                SearchType.ForwardSumExpression.ToString(),
                ",",
                SearchType.BackwardSumExpression.ToString(),
            });
            // Limit defaults to "1" and is not switched. The index expressions below default to
            // empty strings.
            var limitProp = new ExpressionPropertyDefinition("Limit")
            {
                DisplayName = ResourceStrings.Search_Limit(), Description = ResourceStrings.ParametersToolTip_Search_Limit(), CategoryName = ResourceStrings.ObjUsed_Objects_Used(), DefaultString = "1", RequiredValue = false,
            };
            // This definition and every later one are filed under GroupName_Table_Name rather than
            // the Objects Used category.
            var startingIndexProp = new ExpressionPropertyDefinition("StartingIndex")
            {
                DisplayName = ResourceStrings.Collections_Starting_Index(), Description = ResourceStrings.ParametersToolTip_Collections_Starting_Index(), CategoryName = ResourceStrings.GroupName_Table_Name(), DefaultString = string.Empty, RequiredValue = false,
            };
            var endingIndexProp = new ExpressionPropertyDefinition("EndingIndex")
            {
                DisplayName = ResourceStrings.Tables_Ending_Index(), Description = ResourceStrings.ParametersToolTip_Tables_Ending_Index(), CategoryName = ResourceStrings.GroupName_Table_Name(), DefaultString = string.Empty, RequiredValue = false,
            };
            // SaveIndexFound and SaveNumberFound are both assignable discrete state references
            // with empty defaults, and neither is switched.
            var saveIndexFoundProp = new StateReferenceProperty("SaveIndexFound")
            {
                DisplayName = ResourceStrings.Collections_Save_Index_As(), Description = ResourceStrings.ParametersToolTip_Collections_Save_Index_As(), CategoryName = ResourceStrings.GroupName_Table_Name(), DefaultString = string.Empty,
            };
            saveIndexFoundProp.SetReferenceType(StateReferenceType.DiscreteState);
            saveIndexFoundProp.RequiredValue = false;
            saveIndexFoundProp.SetIsAssignable(true);
            var saveNumberFoundProp = new StateReferenceProperty("SaveNumberFound")
            {
                DisplayName = ResourceStrings.Objects_Save_Number_Found_In_(), Description = ResourceStrings.ParametersToolTip_Objects_Save_Number_Found_In_(), CategoryName = ResourceStrings.GroupName_Table_Name(), DefaultString = string.Empty,
            };
            saveNumberFoundProp.SetReferenceType(StateReferenceType.DiscreteState);
            saveNumberFoundProp.RequiredValue = false;
            saveNumberFoundProp.SetIsAssignable(true);
            // A BooleanPropertyDefinition with a True default that is not switched.
            var copyRowRefProp = new BooleanPropertyDefinition("CopyOverTableRowReferences")
            {
                DisplayName = ResourceStrings.TableRows_Copy_Over_Table_Row_References_To_Token(), Description = ResourceStrings.ParametersToolTip_TableRows_Copy_Over_Table_Row_References_To_Token(), CategoryName = ResourceStrings.GroupName_Table_Name(), DefaultString = "True",
            };
            // Defaults to Abort. It is the only table-category property switched by
            // CollectionType, using group 2.
            var setRowResolutionProp = new EnumPropertyDefinition("SetTableRowConflictResolution", typeof(SetTableRowConflictResolution))
            {
                DisplayName = ResourceStrings.Tables_Set_Table_Row_Conflict_Resolution(), Description = ResourceStrings.ParametersToolTip_Tables_Set_Table_Row_Conflict_Resolution(), CategoryName = ResourceStrings.GroupName_Table_Name(),
                DefaultString = SetTableRowConflictResolution.Abort.ToString(),
            };
            setRowResolutionProp.SwitchProperty = collectionTypeProp;
            setRowResolutionProp.SetPickWindowGroupList(2);
            // Defaults to NoWait and is not switched.
            var tokenWaitActionProp = new EnumPropertyDefinition("TokenWaitAction", typeof(SearchTokenWaitAction))
            {
                DisplayName = ResourceStrings.Search_Token_Wait_Action(), Description = ResourceStrings.ParametersToolTip_Search_Token_Wait_Action(), CategoryName = ResourceStrings.GroupName_Table_Name(), DefaultString = SearchTokenWaitAction.NoWait.ToString(),
            };

            // All 27 definitions are added in the order they were built, so each controlling enum
            // comes before the properties that switch on it.
            PropertyDefinitions.Add(collectionTypeProp);
            PropertyDefinitions.Add(entityTypeProp);
            PropertyDefinitions.Add(objInstanceNameProp);
            PropertyDefinitions.Add(objectListNameProp);
            PropertyDefinitions.Add(queueStateNameProp);
            PropertyDefinitions.Add(tableNameProp);
            PropertyDefinitions.Add(searchRelatedRowsOnlyProp);
            PropertyDefinitions.Add(ownerTypeProp);
            PropertyDefinitions.Add(ownerObjectProp);
            PropertyDefinitions.Add(nodeListNameProp);
            PropertyDefinitions.Add(transporterListNameProp);
            PropertyDefinitions.Add(nodeNameProp);
            PropertyDefinitions.Add(networkNameProp);
            PropertyDefinitions.Add(resourceTypeProp);
            PropertyDefinitions.Add(resourceObjProp);
            PropertyDefinitions.Add(searchTypeProp);
            PropertyDefinitions.Add(matchCondProp);
            PropertyDefinitions.Add(searchExprProp);
            PropertyDefinitions.Add(saveSearchExpressionSumProp);
            PropertyDefinitions.Add(limitProp);
            PropertyDefinitions.Add(startingIndexProp);
            PropertyDefinitions.Add(endingIndexProp);
            PropertyDefinitions.Add(saveIndexFoundProp);
            PropertyDefinitions.Add(saveNumberFoundProp);
            PropertyDefinitions.Add(copyRowRefProp);
            PropertyDefinitions.Add(setRowResolutionProp);
            PropertyDefinitions.Add(tokenWaitActionProp);
        }

        public override ObjectInstance CreateInstance(string name) => new SearchObjectsStep(name, Context);
    }
}
