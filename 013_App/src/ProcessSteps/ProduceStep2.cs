/*
 * Runs a token step that produces inventory on behalf of a resolved owner object, then sends the
 * token out through the primary exit. Execute first makes a production pass from the step's own
 * properties, then one pass per Materials row, and then, for OperationSpecified or a positive
 * ProduceOperationMaterials, a pass built from the owner's current activity. Each pass in
 * ExecuteProduction evaluates production type, material, BOM or BOM group, site, quantity, lot,
 * delay and on-produced process for the given row index. Every non-positive quantity is dropped in
 * ProduceQuantity, and every remaining one is handed to a StockBuffer for scheduling. Execute
 * depends on the property fields that BindToPropertyInstances fills, and one shared hash set
 * removes duplicate BOM components within each pass.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tokens;
using Csv;
using Logs;
using Resources;
using Dorvetec.DorvetecEnums;

namespace ProcessSteps
{
    /// <summary>
    /// Token Execution Step for ProduceMaterial.
    /// </summary>
    internal class ProduceStep2 : DefinitionBase<ProduceStep>
    {
        /// <summary>
        /// Each field holds the property instance that BindToPropertyInstances finds by name; until
        /// that runs, the field and its getter return null.
        /// </summary>
        private EnumPropertyItem m_ownerTypePropertyInstance;
        private ObjectReferenceProperty m_ownerObjectPropertyInstance;
        private EnumPropertyItem m_productionTypePropertyInstance;
        private ObjectReferenceProperty m_materialNamePropertyInstance;
        private EnumPropertyItem m_inventorySiteTypePropertyInstance;
        private ObjectNameProperty m_siteObjectNamePropertyInstance;
        private ObjectReferenceProperty m_bomNamePropertyInstance;
        private ObjectReferenceProperty m_bomGroupNamePropertyInstance;
        /// <summary>
        /// Quantity is an expression; ExecuteProduction treats a missing value as 0, and
        /// ProduceQuantity drops any quantity of 0 or less, so Material production needs it set.
        /// </summary>
        private ExpressionProperty m_quantityPropertyInstance;
        private ExpressionProperty m_lotIDPropertyInstance;
        private ExpressionProperty m_productionDelayTimePropertyInstance;
        /// <summary>
        /// Evaluated as a number in ExecuteProduction; only a result above zero turns on
        /// record-as-order-received for what is produced.
        /// </summary>
        private ExpressionProperty m_recordAsOrderReceivedConditionPropertyInstance;
        private ObjectReferenceProperty m_onProducedProcessPropertyInstance;
        /// <summary>
        /// Each row supplies twelve columns, read by position 0 to 11 in the same order as the
        /// single-valued fields from ProductionType to OnProducedProcess, with column 11 as the
        /// row's skip condition.
        /// </summary>
        private RepeatGroup m_materialsPropertyInstance;
        private BooleanProperty m_immediatelyTryAllocatePropertyInstance;
        /// <summary>
        /// Read through F as a number in Execute; a value above zero adds a production pass for the
        /// owner's current activity.
        /// </summary>
        private EnumPropertyItem m_produceOperationMaterialsPropertyInstance;
        /// <summary>
        /// Shared by every ExecuteProduction call from this instance; each BOM pass clears it first
        /// and then records each named component after producing it, so a name repeated within one
        /// BOM is produced once.
        /// </summary>
        private readonly HashSet<string> m_HashSetActingActivitiesForOnMatch = new HashSet<string>();

        /// <summary>
        /// Passes name and model to the base unchanged; the property fields stay null until
        /// BindToPropertyInstances runs.
        /// </summary>
        public ProduceStep2(string name, ModelContext model) : base(name, model)
        {
        }

        /// <summary>
        /// Looks up each property in propertyGroup by its exact name and stores it through the
        /// matching private setter; each explicit cast throws if the property found under that name
        /// has another type. The base binding runs only after all of these are stored.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            SetOwnerType((EnumPropertyItem) propertyGroup.A(property => property.Name == "OwnerType", RuleOrigin.Cod));
            SetOwnerObject((ObjectReferenceProperty) propertyGroup.A(property => property.Name == "OwnerObject", RuleOrigin.Cod));
            SetProductionType((EnumPropertyItem) propertyGroup.A(property => property.Name == "ProductionType", RuleOrigin.Cod));
            SetMaterialName((ObjectReferenceProperty) propertyGroup.A(property => property.Name == "MaterialName", RuleOrigin.Cod));
            SetInventorySiteType((EnumPropertyItem) propertyGroup.A(property => property.Name == "InventorySiteType", RuleOrigin.Cod));
            SetSiteObjectName((ObjectNameProperty) propertyGroup.A(property => property.Name == "SiteObjectName", RuleOrigin.Cod));
            SetBomName((ObjectReferenceProperty) propertyGroup.A(property => property.Name == "BOMName", RuleOrigin.Cod));
            SetBomGroupName((ObjectReferenceProperty) propertyGroup.A(property => property.Name == "BOMGroupName", RuleOrigin.Cod));
            SetQuantity((ExpressionProperty) propertyGroup.A(property => property.Name == "Quantity", RuleOrigin.Cod));
            SetLotId((ExpressionProperty) propertyGroup.A(property => property.Name == "LotID", RuleOrigin.Cod));
            SetProductionDelayTime((ExpressionProperty) propertyGroup.A(property => property.Name == "ProductionDelayTime", RuleOrigin.Cod));
            SetRecordAsOrderReceivedCondition((ExpressionProperty) propertyGroup.A(property => property.Name == "RecordAsOrderReceivedCondition", RuleOrigin.Cod));
            SetOnProducedProcess((ObjectReferenceProperty) propertyGroup.A(property => property.Name == "OnProducedProcess", RuleOrigin.Cod));
            SetMaterials((RepeatGroup) propertyGroup.A(property => property.Name == "Materials", RuleOrigin.Cod));
            SetProduceOperationMaterials((EnumPropertyItem) propertyGroup.A(property => property.Name == "ProduceOperationMaterials", RuleOrigin.Cod));
            SetImmediatelyTryAllocate((BooleanProperty) propertyGroup.A(property => property.Name == "ImmediatelyTryAllocate", RuleOrigin.Cod));
            base.BindToPropertyInstances();
        }

        /// <summary>
        ///     Property accessor for "OwnerType" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem GetOwnerType()
        {
            // Execute passes this, together with GetOwnerObject, to ElementResolver to find the
            // owner; GetPropertyForLoad also returns it for the older "Owner" name.
            return m_ownerTypePropertyInstance;
        }

        /// <summary>
        /// The private setters are called only from BindToPropertyInstances, so the bindings cannot
        /// be replaced from outside the class.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetOwnerType(EnumPropertyItem value)
        {
            m_ownerTypePropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "OwnerObject" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectReferenceProperty GetOwnerObject()
        {
            return m_ownerObjectPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetOwnerObject(ObjectReferenceProperty value)
        {
            m_ownerObjectPropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "ProductionType" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem GetProductionType()
        {
            // Execute reads this twice: wrapped as a slot for the step's own pass, and as a
            // BOMActionRules value to decide whether the owner's activity also produces.
            return m_productionTypePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetProductionType(EnumPropertyItem value)
        {
            m_productionTypePropertyInstance = value;
        }

        /// <summary>
        ///    Property accessor for "MaterialName" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectReferenceProperty GetMaterialName()
        {
            // GetSummary shows this property's HXJ text; under BillOfMaterials the material is
            // only resolved when the BOM group or BOM condition allows it.
            return m_materialNamePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetMaterialName(ObjectReferenceProperty value)
        {
            m_materialNamePropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "InventorySiteType" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem GetInventorySiteType()
        {
            // Together with the site object name, this selects how ExecuteProduction resolves the
            // top-level inventory location.
            return m_inventorySiteTypePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetInventorySiteType(EnumPropertyItem value)
        {
            m_inventorySiteTypePropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "SiteObjectName" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectNameProperty GetSiteObjectName()
        {
            return m_siteObjectNamePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSiteObjectName(ObjectNameProperty value)
        {
            m_siteObjectNamePropertyInstance = value;
        }

        /// <summary>
        ///    Property accessor for "BOMName" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectReferenceProperty GetBomName()
        {
            // Read only under BillOfMaterials; its TestCondition result also decides whether the
            // material itself is resolved in that mode.
            return m_bomNamePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetBomName(ObjectReferenceProperty value)
        {
            m_bomNamePropertyInstance = value;
        }

        /// <summary>
        ///    Property accessor for "BOMGroupName" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectReferenceProperty GetBomGroupName()
        {
            // Besides naming the group under BillOfMaterialsGroup, whether this has a value
            // changes material resolution under BillOfMaterials.
            return m_bomGroupNamePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetBomGroupName(ObjectReferenceProperty value)
        {
            m_bomGroupNamePropertyInstance = value;
        }

        /// <summary>
        ///    Property accessor for "Quantity" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty GetQuantity()
        {
            return m_quantityPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetQuantity(ExpressionProperty value)
        {
            m_quantityPropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "LotID" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty GetLotId()
        {
            return m_lotIDPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetLotId(ExpressionProperty value)
        {
            m_lotIDPropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "ProductionDelayTime" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty GetProductionDelayTime()
        {
            // Evaluated for the step's own pass and reused for the owner-activity pass, which
            // supplies no delay of its own.
            return m_productionDelayTimePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetProductionDelayTime(ExpressionProperty value)
        {
            m_productionDelayTimePropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "RecordAsOrderReceivedCondition" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ExpressionProperty GetRecordAsOrderReceivedCondition()
        {
            return m_recordAsOrderReceivedConditionPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetRecordAsOrderReceivedCondition(ExpressionProperty value)
        {
            m_recordAsOrderReceivedConditionPropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "OnProducedProcess" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ObjectReferenceProperty GetOnProducedProcess()
        {
            // One slot is read both as a raw property, for its state assignments, and as a
            // resolved ProcessFlow for scheduling.
            return m_onProducedProcessPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetOnProducedProcess(ObjectReferenceProperty value)
        {
            m_onProducedProcessPropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "Materials" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public RepeatGroup GetMaterials()
        {
            return m_materialsPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetMaterials(RepeatGroup value)
        {
            m_materialsPropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "ImmediatelyTryAllocate" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public BooleanProperty GetImmediatelyTryAllocate()
        {
            // Evaluated as a boolean per token in Execute and combined by OR with the run-space
            // context's immediate-allocate flag.
            return m_immediatelyTryAllocatePropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetImmediatelyTryAllocate(BooleanProperty value)
        {
            m_immediatelyTryAllocatePropertyInstance = value;
        }

        /// <summary>
        ///     Property accessor for "ProduceOperationMaterials" in the Step.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public EnumPropertyItem GetProduceOperationMaterials()
        {
            // Also the element that Execute reports against when the owner has no usable activity
            // list.
            return m_produceOperationMaterialsPropertyInstance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetProduceOperationMaterials(EnumPropertyItem value)
        {
            m_produceOperationMaterialsPropertyInstance = value;
        }

        /// <summary>
        /// Summarizes the step by the MaterialName property's HXJ text, even when the production
        /// type uses a BOM or BOM group.
        /// </summary>
        public override string GetSummary()
        {
            return GetMaterialName().HXJ;
        }

        /// <summary>
        ///    Standard method called for a token that executes this step.
        /// </summary>
        /// <param name="currentToken">
        ///    The current token for the Extended Step.
        /// </param>
        public override void Execute(TokenRunSpace currentToken)
        {
            // Owner resolution uses OwnerType and OwnerObject; with no owner, nothing is produced,
            // not even Materials rows, and the token leaves through the primary exit at once.
            ObjectRunSpace ownerObjectRunSpace = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(currentToken, GetOwnerType(), GetOwnerObject(), false, false);
            if (ownerObjectRunSpace == null)
            {
                PrimaryExit.A(currentToken, false);
                return;
            }

            // True when ImmediatelyTryAllocate evaluates true for this token or the run-space
            // context already reports an immediate-allocate attempt; the same value goes to every
            // pass below and on to ScheduleProduction.
            bool executeInProducedProcessChild = GetImmediatelyTryAllocate().A(currentToken, currentToken.ParentObjectRunSpace2) || ((ElementRunSpace)currentToken).GetRunSpaceContext().IsImmediateAllocateTried();

            // The step's own properties are wrapped as slots; the skip condition is empty, so this
            // pass cannot be skipped by condition, and index -1 marks it as not coming from a
            // Materials row.
            ExecuteProduction(currentToken, ownerObjectRunSpace, new ResolvedSlot<EnumPropertyItem>(GetProductionType()), new ResolvedSlot<ObjectReferenceProperty>(GetMaterialName()), new ResolvedSlot<EnumPropertyItem>(GetInventorySiteType()), new ResolvedSlot<ObjectNameProperty>(GetSiteObjectName()), new ResolvedSlot<ObjectReferenceProperty>(GetBomName()), new ResolvedSlot<ObjectReferenceProperty>(GetBomGroupName()), new ResolvedSlot<ExpressionProperty>(GetQuantity()), new ResolvedSlot<ExpressionProperty>(GetLotId()), new ResolvedSlot<ExpressionProperty>(GetProductionDelayTime()), new ResolvedSlot<ExpressionProperty>(GetRecordAsOrderReceivedCondition()), new ResolvedSlot<ObjectReferenceProperty>(GetOnProducedProcess()), ResolvedSlot<ExpressionProperty>.Empty, -1, executeInProducedProcessChild, m_HashSetActingActivitiesForOnMatch);

            // Row count of the Materials repeat group for this token; with zero rows the loop
            // below does nothing.
            int numberOfAssociatedTokens = GetMaterials().A(currentToken, currentToken.ParentObjectRunSpace2, (ElementRunSpace)null);
            for (int i = 0; i < numberOfAssociatedTokens; ++i)
            {
                using TableCellCursor lAssociatedObjectCollectorPropertyInstanceData = GetMaterials().A(i, currentToken, currentToken.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg);
                // Columns are passed by position in the order ExecuteProduction expects, with
                // column 11 as the skip condition and i as the index so each expression evaluates
                // against this row; the using declaration disposes the cursor at the end of each
                // iteration.
                ExecuteProduction(currentToken, ownerObjectRunSpace, lAssociatedObjectCollectorPropertyInstanceData.GetSlot<EnumPropertyItem>(0), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ObjectReferenceProperty>(1), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<EnumPropertyItem>(2), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ObjectNameProperty>(3), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ObjectReferenceProperty>(4), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ObjectReferenceProperty>(5), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ExpressionProperty>(6), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ExpressionProperty>(7), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ExpressionProperty>(8), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ExpressionProperty>(9), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ObjectReferenceProperty>(10), lAssociatedObjectCollectorPropertyInstanceData.GetSlot<ExpressionProperty>(11), i, executeInProducedProcessChild, m_HashSetActingActivitiesForOnMatch);
            }

            // The owner's current activity also produces when the step's production type is
            // OperationSpecified or ProduceOperationMaterials evaluates above zero. This runs after the
            // step's own and repeated productions.
            if ((BOMActionRules)GetProductionType().GetEnumValue(currentToken, currentToken.ParentObjectRunSpace2) == BOMActionRules.OperationSpecified
                || (double)GetProduceOperationMaterials().F(currentToken, currentToken.ParentObjectRunSpace2) > 0.0)
            {
                // Only a TravelingEntity carries the list read below; any other owner, a null
                // list, or an e() of zero or less is reported as an error against
                // ProduceOperationMaterials, and no activity pass runs.
                TravelingEntity lLocationObjectRunSpace = ownerObjectRunSpace as TravelingEntity;
                if (lLocationObjectRunSpace == null || lLocationObjectRunSpace.NeedsDefaultCostCenter() == null || lLocationObjectRunSpace.NeedsDefaultCostCenter().e() <= 0)
                {
                    ErrorReporter.Report(currentToken, GetProduceOperationMaterials(), string.Format(ResourceStrings.kr(), ownerObjectRunSpace.HierarchicalName));
                }
                else
                {
                    // Takes the entry that A returns for the position e() and casts its
                    // B().Definition to ActivityElement; the explicit cast throws if that
                    // definition has another type.
                    ActivityElement xLocationProductionControlObjectRunSpace = (ActivityElement) lLocationObjectRunSpace.NeedsDefaultCostCenter().A(lLocationObjectRunSpace.NeedsDefaultCostCenter().e()).B().Definition;

                    // The activity supplies the production type, material and quantity; site, BOM,
                    // BOM group, lot, record condition and on-produced process are empty, so the
                    // location passed on is null, and the step's own delay is used.
                    ExecuteProduction(currentToken, ownerObjectRunSpace, new ResolvedSlot<EnumPropertyItem>(xLocationProductionControlObjectRunSpace.GetMaterialProductionType()), new ResolvedSlot<ObjectReferenceProperty>(xLocationProductionControlObjectRunSpace.GetProducedMaterialName()), ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ObjectNameProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, new ResolvedSlot<ExpressionProperty>(xLocationProductionControlObjectRunSpace.GetProducedMaterialQuantity()), ResolvedSlot<ExpressionProperty>.Empty, new ResolvedSlot<ExpressionProperty>(GetProductionDelayTime()), ResolvedSlot<ExpressionProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty, -1, executeInProducedProcessChild, m_HashSetActingActivitiesForOnMatch);
                }
            }
            // Reached after all production passes, whether or not any of them produced anything.
            PrimaryExit.A(currentToken, false);
        }

        /// <summary>
        /// For saved data whose L() is below 42, a property that NameComparer.a matches to "Owner"
        /// loads into OwnerType; other names and newer data use the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string xPropertyName, LoadContext lStream)
        {
            if (lStream.L() < 42)
            {
                if (NameComparer.a(xPropertyName, "Owner"))
                {
                    return GetOwnerType();
                }
            }

            return base.GetPropertyForLoad(xPropertyName, lStream);
        }

        /// <summary>
        /// Gives older data the defaults of properties that did not exist yet: below 93,
        /// ProductionType becomes BillOfMaterials; below 235, ImmediatelyTryAllocate becomes False.
        /// Data below 93 gets both, and data at 235 or above gets neither.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(LoadContext lStream)
        {
            if (lStream.L() < 93)
            {
                GetProductionType().HXJ = BOMActionRules.BillOfMaterials.ToString();
            }

            if (lStream.L() < 235)
            {
                GetImmediatelyTryAllocate().HXJ = "False";
            }

            base.LoadOldDefaultValuesForLoadFrom(lStream);
        }

        /// <summary>
        /// Runs one production pass from a set of slots, whether they come from the step's
        /// properties, a Materials row or the owner's activity, with empty slots falling back to
        /// defaults. Every expression is evaluated with associatedTokenIndex so row values come
        /// from the right row. The method is static, so its only state is the hash set passed in.
        /// It returns early on a positive skip condition, on a None production type, or after the
        /// first satisfied BOM group association.
        /// </summary>
        private static void ExecuteProduction
            (TokenRunSpace tokenRunSpace,
             ObjectRunSpace ownerObjectRunSpace,
             ResolvedSlot<EnumPropertyItem> productionTypePropertyInstance,
             ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance,
             ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance,
             ResolvedSlot<ObjectNameProperty> siteObjectNamePropertyInstance,
             ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance,
             ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance,
             ResolvedSlot<ExpressionProperty> quantityPropertyInstance,
             ResolvedSlot<ExpressionProperty> lotIDPropertyInstance,
             ResolvedSlot<ExpressionProperty> productionDelayTimePropertyInstance,
             ResolvedSlot<ExpressionProperty> recordAsOrderReceivedConditionPropertyInstance,
             ResolvedSlot<ObjectReferenceProperty> onProducedProcessPropertyInstance,
             ResolvedSlot<ExpressionProperty> skipProductionConditionPropertyInstance,
             int associatedTokenIndex,
             bool executeInProducedProcessChild,
             HashSet<string> hashSetBOMComponentAdded)
        {
            // see if this object in an association configuration should NOT be executed for a token
            if (skipProductionConditionPropertyInstance.HasValue() && (double)skipProductionConditionPropertyInstance.Evaluate(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex) > 0.0)
            {
                // A skip condition above zero ends the pass before anything else is evaluated;
                // only Materials rows supply one.
                return;
            }

            MaterialOptions lProductionTypeActionRule;
            Enum lProductionType = productionTypePropertyInstance.EvaluateEnum(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex);
            // The type may arrive as BOMActionRules from the step or as another enum from a row or
            // activity; BOMActionRules values are translated, and any other enum is cast straight
            // to MaterialOptions, keeping its numeric value.
            if (lProductionType.GetType() == typeof(BOMActionRules))
            {
                switch ((BOMActionRules) lProductionType)
                {
                    case BOMActionRules.Material:
                        lProductionTypeActionRule = MaterialOptions.Material;
                        break;
                    case BOMActionRules.BillOfMaterials:
                        lProductionTypeActionRule = MaterialOptions.BillOfMaterials;
                        break;
                    case BOMActionRules.BillOfMaterialsGroup:
                        lProductionTypeActionRule = MaterialOptions.BillOfMaterialsGroup;
                        break;
                    default:
                        // OperationSpecified also lands here, so the step's own pass produces
                        // nothing for it; Execute covers that case with the owner-activity pass.
                        lProductionTypeActionRule = MaterialOptions.None;
                        break;
                }
            }
            else
            {
                lProductionTypeActionRule = (MaterialOptions) lProductionType;
            }

            // None, including any unmapped BOMActionRules value, produces nothing.
            if (lProductionTypeActionRule == MaterialOptions.None)
            {
                return;
            }

            // get the material, BOMs, and Inventory
            InventoryElementRunSpace lMaterialRunSpace = ((lProductionTypeActionRule == MaterialOptions.Material || (lProductionTypeActionRule == MaterialOptions.BillOfMaterials && (!bomGroupNamePropertyInstance.HasValue() || !bomNamePropertyInstance.TestCondition(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex)))) && materialNamePropertyInstance.HasValue())
                ? ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(tokenRunSpace, materialNamePropertyInstance, associatedTokenIndex, false, false) : null;

            // The material above is resolved for Material, or for BillOfMaterials when no BOM
            // group name is set or the BOM name's TestCondition is false, and only when a material
            // name exists. The BOM needs BillOfMaterials and a BOM name, and otherwise stays null.
            BillOfMaterialsRunSpace lBomRunSpace = (lProductionTypeActionRule == MaterialOptions.BillOfMaterials && bomNamePropertyInstance.HasValue())
                ? ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsRunSpace, ObjectReferenceProperty>(tokenRunSpace, bomNamePropertyInstance, associatedTokenIndex, false, false) : null;

            // A group is resolved only for BillOfMaterialsGroup with a group name, so in any pass
            // at most one of the BOM and the group is non-null.
            BillOfMaterialsGroupRunSpace lBomGroupRunSpace = (lProductionTypeActionRule == MaterialOptions.BillOfMaterialsGroup && bomGroupNamePropertyInstance.HasValue())
                ? ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsGroupRunSpace, ObjectReferenceProperty>(tokenRunSpace, bomGroupNamePropertyInstance, associatedTokenIndex, false, false) : null;

            // With no site type slot the type is None, which the switch below turns into a null
            // location.
            InventorySiteType lInventorySiteType
                = (inventorySiteTypePropertyInstance.HasValue())
                    ? (InventorySiteType)inventorySiteTypePropertyInstance.EvaluateEnum(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex)
                    : InventorySiteType.None;

            // The three site kinds differ only in the ObjectType passed to the resolver, which
            // receives the site type and site object name slots for the chosen kind.
            BreakpointRunSpace topLevelLocation = lInventorySiteType switch
            {
                InventorySiteType.AssociatedObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(tokenRunSpace, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, associatedTokenIndex, false, false),
                InventorySiteType.ParentObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(tokenRunSpace, ElementResolver.ObjectType.ParentObject,      inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, associatedTokenIndex, false, false),
                InventorySiteType.SpecificObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(tokenRunSpace, ElementResolver.ObjectType.SpecificObject,  inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, associatedTokenIndex, false, false),
                _ => null,
            };

            // get the quantity
            double quantity = quantityPropertyInstance.HasValue()
                ? (double)quantityPropertyInstance.Evaluate(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex)
                : 0.0;

            // An absent lot gives an empty string, which is passed to CanAllocate and scheduling
            // and traced as unspecified.
            string lotID = lotIDPropertyInstance.HasValue()
                ? lotIDPropertyInstance.Evaluate(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex).ToString()
                : string.Empty;

            // validate the production delay time
            double productionDelayTime = (double)productionDelayTimePropertyInstance.Evaluate(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex);
            // A negative delay is reported with its value converted to display time units and its
            // unit label, and the pass then continues with that delay.
            if (productionDelayTime < 0.0)
            {
                double convertedDelayTime = ((ElementRunSpace)tokenRunSpace).GetRunSpaceContext().ConvertUnits(productionDelayTime, UnitType.Time);
                ErrorReporter.Report(tokenRunSpace, productionDelayTimePropertyInstance.GetValue(), string.Format(ResourceStrings.ln(), convertedDelayTime.ToString(), ((ElementRunSpace)tokenRunSpace).GetRunSpaceContext().GetUnitLabel(UnitType.Time) + " ", productionDelayTimePropertyInstance.GetValue().bD()));
            }

            // get all the conditional values in case they're needed by the implementation
            bool lPerformRecordAsOrderReceivedOnProducedToken
                = recordAsOrderReceivedConditionPropertyInstance.HasValue() && (double)recordAsOrderReceivedConditionPropertyInstance.Evaluate(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex) > 0.0;

            // A raw property element is taken for its state assignments below, while the resolved
            // ProcessFlow is passed on to scheduling.
            ObjectReferenceProperty lOnProducedProcessPropertyInstance
                = (onProducedProcessPropertyInstance.HasValue()) ? (ObjectReferenceProperty)onProducedProcessPropertyInstance.GetElementAt(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2, associatedTokenIndex) : null;

            ProcessFlow lOnProducedProcessRunSpace
                = (onProducedProcessPropertyInstance.HasValue()) ? ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>(tokenRunSpace, onProducedProcessPropertyInstance, associatedTokenIndex, false, false) : null;

            // The null-conditional call leaves this null when no on-produced process is set.
            LabelAndKind[] lPropertyTemporaryContextCollection
                = lOnProducedProcessPropertyInstance?.GetStateAssignments(tokenRunSpace, tokenRunSpace.ParentObjectRunSpace2);

            // Only Material, BillOfMaterials and BillOfMaterialsGroup reach here, and each
            // produces through ProduceQuantity, which drops non-positive quantities and unresolved
            // materials.
            switch (lProductionTypeActionRule)
            {
                case MaterialOptions.Material:
                    // Material production passes no BOM, group or component id; a null material or
                    // location is left to ProduceQuantity and ResolveRunLogic.
                    ProduceQuantity(tokenRunSpace, ownerObjectRunSpace, lMaterialRunSpace, topLevelLocation, null, null, string.Empty, lotID, quantity, productionDelayTime, lPerformRecordAsOrderReceivedOnProducedToken, lOnProducedProcessRunSpace, lPropertyTemporaryContextCollection, executeInProducedProcessChild);
                    break;

                case MaterialOptions.BillOfMaterials:
                    if (lBomRunSpace != null)
                    {
                        // Clearing first limits duplicate detection to the records of this one
                        // BOM.
                        hashSetBOMComponentAdded.Clear();
                        using (ReadOnlyList<ComponentRequirement>.ItemEnumerator lBomRecords = lBomRunSpace.Boms.A())
                        {
                            while (lBomRecords.MoveNext())
                            {
                                ComponentRequirement lBomRecord = lBomRecords.Hyi;
                                bool lAdd;
                                // Components without a name are always produced; a named one is
                                // produced only the first time it passes CanAllocate in this BOM,
                                // since the name is recorded only after production, so a later
                                // record with the same name is still tried after an earlier one
                                // failed CanAllocate.
                                if (String.IsNullOrEmpty(lBomRecord.GetComponentName()))
                                {
                                    lAdd = true;
                                }
                                else
                                {
                                    lAdd = !hashSetBOMComponentAdded.Contains(lBomRecord.GetComponentName());
                                }

                                if (lAdd && lBomRecord.CanAllocate(tokenRunSpace, ownerObjectRunSpace, lotID, null))
                                {
                                    // A Proportional record scales by the pass quantity: record
                                    // quantity 2 with quantity 5 gives 10. Any other quantity type
                                    // uses the record's 2 as is, even when the pass quantity is 0.
                                    ProduceQuantity(tokenRunSpace, ownerObjectRunSpace, lBomRecord.GetSourceRunSpace(), lBomRecord.SiteRunSpace, null, lBomRunSpace, lBomRecord.GetComponentName(), lotID, lBomRecord.GetQuantityType() == ComponentQuantityType.Proportional ? lBomRecord.GetQuantity() * quantity : lBomRecord.GetQuantity(), productionDelayTime, lPerformRecordAsOrderReceivedOnProducedToken, lOnProducedProcessRunSpace, lPropertyTemporaryContextCollection, executeInProducedProcessChild);
                                    hashSetBOMComponentAdded.Add(lBomRecord.GetComponentName());
                                }
                            }
                        }
                    }

                    // Under BillOfMaterials, the material's supplier links are also produced, each scaled
                    // by quantity. For example, a link factor of 3 with quantity 4 gives 12 at the
                    // resolved site.
                    if (lMaterialRunSpace != null)
                    {
                        for (int i = 0; i < lMaterialRunSpace.SupplierLinks.Count; i++)
                        {
                            ProduceQuantity(tokenRunSpace, ownerObjectRunSpace, lMaterialRunSpace.SupplierLinks[i].Item1, topLevelLocation, null, null, string.Empty, lotID, lMaterialRunSpace.SupplierLinks[i].Item2 * quantity, productionDelayTime, lPerformRecordAsOrderReceivedOnProducedToken, lOnProducedProcessRunSpace, lPropertyTemporaryContextCollection, executeInProducedProcessChild);
                        }
                    }
                    break;

                case MaterialOptions.BillOfMaterialsGroup:
                    if (lBomGroupRunSpace != null)
                    {
                        // Associations are checked in order, and only the first one whose
                        // IsSatisfied holds is produced.
                        using (ReadOnlyList<QuantityRangeRequirement>.ItemEnumerator lBomAssociations = lBomGroupRunSpace.Groups.A())
                        {
                            while (lBomAssociations.MoveNext())
                            {
                                QuantityRangeRequirement lBomAssociationRunSpace = lBomAssociations.Hyi;
                                // test whether to process this BOM and associated material
                                if (lBomAssociationRunSpace.IsSatisfied(tokenRunSpace, ownerObjectRunSpace))
                                {
                                    // The set is cleared for the satisfied association's BOM, the
                                    // same as in the BillOfMaterials case.
                                    hashSetBOMComponentAdded.Clear();
                                    using (ReadOnlyList<ComponentRequirement>.ItemEnumerator lBomRecords = lBomAssociationRunSpace.Component.Boms.A())
                                    {
                                        while (lBomRecords.MoveNext())
                                        {
                                            ComponentRequirement lBomRecord = lBomRecords.Hyi;
                                            bool lAdd;
                                            if (String.IsNullOrEmpty(lBomRecord.GetComponentName()))
                                            {
                                                lAdd = true;
                                            }
                                            else
                                            {
                                                lAdd = !hashSetBOMComponentAdded.Contains(lBomRecord.GetComponentName());
                                            }

                                            // Here the group is passed both to CanAllocate and to
                                            // ProduceQuantity, with the association's Component
                                            // taking the place of the BOM.
                                            if (lAdd && lBomRecord.CanAllocate(tokenRunSpace, ownerObjectRunSpace, lotID, lBomGroupRunSpace))
                                            {
                                                ProduceQuantity(tokenRunSpace, ownerObjectRunSpace, lBomRecord.GetSourceRunSpace(), lBomRecord.SiteRunSpace, lBomGroupRunSpace, lBomAssociationRunSpace.Component, lBomRecord.GetComponentName(), lotID, lBomRecord.GetQuantityType() == ComponentQuantityType.Proportional ? lBomRecord.GetQuantity() * quantity : lBomRecord.GetQuantity(), productionDelayTime, lPerformRecordAsOrderReceivedOnProducedToken, lOnProducedProcessRunSpace, lPropertyTemporaryContextCollection, executeInProducedProcessChild);
                                                hashSetBOMComponentAdded.Add(lBomRecord.GetComponentName());
                                            }
                                        }
                                    }
                                    // Returning here, instead of continuing the loop, ends the
                                    // pass after the first satisfied association, so later
                                    // associations are never evaluated.
                                    return;
                                }
                            }
                        }
                    }
                    // Reached when no group was resolved or no association was satisfied; nothing
                    // is produced then.
                    break;
            }
        }

        /// <summary>
        /// Every production goes through here: non-positive quantities are traced and dropped, a
        /// null material or a null StockBuffer drops the production without a trace, and any other
        /// case is handed to the buffer's ScheduleProduction with all values unchanged.
        /// </summary>
        private static void ProduceQuantity(TokenRunSpace tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, InventoryElementRunSpace material, BreakpointRunSpace inventoryLocationRunSpace, BillOfMaterialsGroupRunSpace bomGroupRunSpace, BillOfMaterialsRunSpace bomRunSpace, string componentID, string lotID, double quantity, double productionDelayTime, bool performRecordAsOrderReceivedOnProducedToken, ProcessFlow lOnProducedProcess, LabelAndKind[] lPropertyTemporaryContextCollection, bool executeInProducedProcessChild)
        {
            if (quantity <= 0.0)
            {
                if (tokenRunSpace.TraceFlag)
                {
                    tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, string.Format(ResourceStrings.asa(), ownerObjectRunSpace.HierarchicalName, quantity, material?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(lotID) ? "<unspecified>" : lotID, inventoryLocationRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(componentID) ? "<unspecified>" : componentID, bomRunSpace?.HierarchicalName ?? "<none>", bomGroupRunSpace?.HierarchicalName ?? "<none>"));
                }

                return;
            }

            // The material resolves its stock buffer for the given location, which can be null
            // when no site was set.
            StockBuffer lBomComponent = material?.ResolveRunLogic(tokenRunSpace, inventoryLocationRunSpace);
            if (lBomComponent == null)
            {
                return;
            }

            lBomComponent.ScheduleProduction(tokenRunSpace, ownerObjectRunSpace, bomGroupRunSpace, bomRunSpace, componentID, lotID, quantity, productionDelayTime, performRecordAsOrderReceivedOnProducedToken, lOnProducedProcess, lPropertyTemporaryContextCollection, executeInProducedProcessChild);
        }
    }
}
