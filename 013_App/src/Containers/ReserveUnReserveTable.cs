/*
 * Runs a step that requests reservations for an owner object against resource capacity or material
 * stock: first from the step's own properties, then once for each row of its Reservations repeat
 * group. Execute resolves the owner and passes each set of values to HandleReservation, wrapped as
 * ResolvedSlot objects, with row -1 for the step-level set. HandleReservation branches to a
 * resource path or a material path by the evaluated reservation type. The material path works out
 * which material, bill of materials, group and site apply, and sends every amount to
 * ReservationAction. ReservationAction drops non-positive amounts and passes the rest as a
 * ReservationRequest to the material's stock buffer.
 */
using System;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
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
using Steps;

namespace Containers
{
	/// <summary>
	/// Reserve step instance: reserves resource capacity or materials for an owner object.
	/// </summary>
	internal class ReserveUnReserveTable : DefinitionBase<UnReserveStep>
	{
		/// <summary>
		/// Each of these properties is assigned once, in BindToPropertyInstances, and has no other
		/// setter.
		/// </summary>
		public EnumPropertyItem OwnerTypeInstance { get; private set; }

		public ObjectReferenceProperty OwnerObjectInstance { get; private set; }

		public EnumPropertyItem ReservationTypeInstance { get; private set; }

		public ObjectNameProperty ResourceNameInstance { get; private set; }

		public ExpressionProperty NumberCapacityUnitsInstance { get; private set; }

		public EnumPropertyItem MaterialConsumptionTypeInstance { get; private set; }

		public ObjectReferenceProperty MaterialNameInstance { get; private set; }

		public EnumPropertyItem InventorySiteTypeInstance { get; private set; }

		public ObjectNameProperty InventorySiteObjectNameInstance { get; private set; }

		public ObjectReferenceProperty BomNameInstance { get; private set; }

		public ObjectReferenceProperty BomGroupNameInstance { get; private set; }

		public ExpressionProperty MaterialQuantityInstance { get; private set; }

		public ExpressionProperty MaterialLotIdInstance { get; private set; }

		/// <summary>
		/// The column positions of this repeat group match the slot indexes read in Execute, 0 to
		/// 10, in the same order as the single-valued properties above.
		/// </summary>
		public RepeatGroup ReservationsInstance { get; private set; }

		/// <summary>
		/// Instantiates the reserve step.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="model"></param>
		public ReserveUnReserveTable(string name, ModelContext model) : base(name, model)
		{
		}

		/// <summary>
		/// Looks up each property in propertyGroup by a predicate on its name and casts the result.
		/// A direct cast throws if the matched property is of another type, so each name must keep
		/// the type its field expects.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			OwnerTypeInstance = (EnumPropertyItem)propertyGroup.A(property => property.Name == "OwnerType", RuleOrigin.Cod);
			OwnerObjectInstance = (ObjectReferenceProperty)propertyGroup.A(property => property.Name == "OwnerObject", RuleOrigin.Cod);
			ReservationTypeInstance = (EnumPropertyItem)propertyGroup.A(property => property.Name == "ReservationType", RuleOrigin.Cod);
			ResourceNameInstance = (ObjectNameProperty)propertyGroup.A(property => property.Name == "ResourceName", RuleOrigin.Cod);
			NumberCapacityUnitsInstance = (ExpressionProperty)propertyGroup.A(property => property.Name == "NumberCapacityUnits", RuleOrigin.Cod);
			MaterialConsumptionTypeInstance = (EnumPropertyItem)propertyGroup.A(property => property.Name == "MaterialConsumptionType", RuleOrigin.Cod);
			MaterialNameInstance = (ObjectReferenceProperty)propertyGroup.A(property => property.Name == "MaterialName", RuleOrigin.Cod);
			InventorySiteTypeInstance = (EnumPropertyItem)propertyGroup.A(property => property.Name == "InventorySiteType", RuleOrigin.Cod);
			InventorySiteObjectNameInstance = (ObjectNameProperty)propertyGroup.A(property => property.Name == "InventorySiteObjectName", RuleOrigin.Cod);
			BomNameInstance = (ObjectReferenceProperty)propertyGroup.A(property => property.Name == "BOMName", RuleOrigin.Cod);
			BomGroupNameInstance = (ObjectReferenceProperty)propertyGroup.A(property => property.Name == "BOMGroupName", RuleOrigin.Cod);
			MaterialQuantityInstance = (ExpressionProperty)propertyGroup.A(property => property.Name == "MaterialQuantity", RuleOrigin.Cod);
			MaterialLotIdInstance = (ExpressionProperty)propertyGroup.A(property => property.Name == "MaterialLotID", RuleOrigin.Cod);
			ReservationsInstance = (RepeatGroup)propertyGroup.A(property => property.Name == "Reservations", RuleOrigin.Cod);
			// The base binding runs only after every field of this class has been set.
			base.BindToPropertyInstances();
		}

		public override void Execute(TokenRunSpace token)
		{
			// With no owner resolved, the step skips every reservation, including all table rows,
			// and takes the same exit call that ends a normal run.
			ObjectRunSpace owner = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(token, OwnerTypeInstance, OwnerObjectInstance, false, false);
			if (owner == null)
			{
				PrimaryExit.A(token, false);
				return;
			}

			// The step-level values are wrapped in ResolvedSlot so that they share
			// HandleReservation with the table rows. The row argument -1 marks them as not
			// belonging to any table row.
			HandleReservation(token, owner,
				new ResolvedSlot<EnumPropertyItem>(ReservationTypeInstance),
				new ResolvedSlot<ObjectNameProperty>(ResourceNameInstance),
				new ResolvedSlot<ExpressionProperty>(NumberCapacityUnitsInstance),
				new ResolvedSlot<EnumPropertyItem>(MaterialConsumptionTypeInstance),
				new ResolvedSlot<ObjectReferenceProperty>(MaterialNameInstance),
				new ResolvedSlot<EnumPropertyItem>(InventorySiteTypeInstance),
				new ResolvedSlot<ObjectNameProperty>(InventorySiteObjectNameInstance),
				new ResolvedSlot<ObjectReferenceProperty>(BomNameInstance),
				new ResolvedSlot<ObjectReferenceProperty>(BomGroupNameInstance),
				new ResolvedSlot<ExpressionProperty>(MaterialQuantityInstance),
				new ResolvedSlot<ExpressionProperty>(MaterialLotIdInstance),
				-1);

			// The result bounds the row loop below. With zero rows, only the step-level
			// reservation above is handled.
			int rowCount = ReservationsInstance.A(token, token.ParentObjectRunSpace2, (ElementRunSpace)null);
			for (int row = 0; row < rowCount; row++)
			{
				// A fresh cursor is opened for each row and disposed by the using block before the
				// next row is read.
				using (TableCellCursor cursor = ReservationsInstance.A(row, token, token.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
				{
					// The slot indexes follow the parameter order of HandleReservation, so a
					// change to the column order of Reservations must be matched here.
					HandleReservation(token, owner,
						cursor.GetSlot<EnumPropertyItem>(0),
						cursor.GetSlot<ObjectNameProperty>(1),
						cursor.GetSlot<ExpressionProperty>(2),
						cursor.GetSlot<EnumPropertyItem>(3),
						cursor.GetSlot<ObjectReferenceProperty>(4),
						cursor.GetSlot<EnumPropertyItem>(5),
						cursor.GetSlot<ObjectNameProperty>(6),
						cursor.GetSlot<ObjectReferenceProperty>(7),
						cursor.GetSlot<ObjectReferenceProperty>(8),
						cursor.GetSlot<ExpressionProperty>(9),
						cursor.GetSlot<ExpressionProperty>(10),
						row);
				}
			}

			// Reached after the step-level set and every row have been handled, whether or not any
			// of them actually reserved something.
			PrimaryExit.A(token, false);
		}

		/// <summary>
		/// Used while loading to map property names that no longer match a current property onto
		/// the properties that now hold those values.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(string name, LoadContext context)
		{
			// The remapping applies only when context.L() returns less than 209. Otherwise the
			// name goes straight to the base lookup.
			if (context.L() < 209)
			{
				if (NameComparer.a(name, "SiteObjectName"))
					return InventorySiteObjectNameInstance;
				if (NameComparer.a(name, "Quantity"))
					return MaterialQuantityInstance;
				if (NameComparer.a(name, "LotID"))
					return MaterialLotIdInstance;
				// Indexes 6, 9 and 10 are the site object name, quantity and lot ID columns of the
				// last entry in fdk, the same positions used as cursor slots in Execute.
				if (NameComparer.a(name, "ReservationsSiteObjectName"))
					return ReservationsInstance.fdk[ReservationsInstance.fdk.Count - 1][6];
				if (NameComparer.a(name, "ReservationsQuantity"))
					return ReservationsInstance.fdk[ReservationsInstance.fdk.Count - 1][9];
				if (NameComparer.a(name, "ReservationsLotID"))
					return ReservationsInstance.fdk[ReservationsInstance.fdk.Count - 1][10];
			}
			// Names not matched above, and all names when the check fails, fall through to the
			// base implementation.
			return base.GetPropertyForLoad(name, context);
		}

		/// <summary>
		/// Dispatches on the reservation type. Material and BillOfMaterials share the material
		/// path, and any other value does nothing.
		/// </summary>
		static void HandleReservation(TokenRunSpace token, ObjectRunSpace owner, ResolvedSlot<EnumPropertyItem> reservationTypePropertyInstance, ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance, ResolvedSlot<ExpressionProperty> numberCapacityUnitsPropertyInstance, ResolvedSlot<EnumPropertyItem> materialConsumptionTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance, ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance, ResolvedSlot<ObjectNameProperty> inventorySiteObjectNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance, ResolvedSlot<ExpressionProperty> materialQuantityPropertyInstance, ResolvedSlot<ExpressionProperty> materialLotIDPropertyInstance, int row)
		{
			// Evaluated with the row argument, so table rows can each pick their own reservation
			// type.
			ReserveUnReserveReservationType reservationType = (ReserveUnReserveReservationType)reservationTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, row);
			switch (reservationType)
			{
				case ReserveUnReserveReservationType.Resource:
					HandleResourceReservation(token, owner, resourceNamePropertyInstance, numberCapacityUnitsPropertyInstance, row);
					break;
				case ReserveUnReserveReservationType.Material:
				case ReserveUnReserveReservationType.BillOfMaterials:
					HandleMaterialReservations(token, owner, reservationType, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, row);
					break;
			}
		}

		/// <summary>
		/// The parameter named model is the step's owner passed in from Execute. The local owner is
		/// the resource resolved from resourceNamePropertyInstance.
		/// </summary>
		static void HandleResourceReservation(TokenRunSpace token, ObjectRunSpace model, ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance, ResolvedSlot<ExpressionProperty> numberCapacityUnitsPropertyInstance, int row)
		{
			// The row argument lets each table row name a different resource. If none resolves,
			// nothing is reserved and no warning is written.
			ObjectRunSpace owner = ElementResolver.ResolveObjectByProperty<ObjectRunSpace, ObjectNameProperty>(token, resourceNamePropertyInstance, row, true);
			if (owner == null)
				return;

			// For a static population parent, the search below swaps in the first child whose
			// resource state already reports a reserved amount above zero for model.
			if (owner.IsAgentPopulationStaticParent)
			{
				using (ReadOnlyList<Agent2>.ItemEnumerator ownerChildren = ((Agent2)owner).GetHierarchicalDisplayName().Cjv.A())
				{
					while (ownerChildren.MoveNext())
					{
						Agent2 ownerChild = ownerChildren.Hyi;
						if (ownerChild.GetResourceState().GetReservedAmount(model) > 0d)
						{
							owner = ownerChild;
							break;
						}
					}
				}
				// Still true only if no child matched. This warning is written whatever the value
				// of token.TraceFlag, unlike the capacity warning further down.
				if (owner.IsAgentPopulationStaticParent)
				{
					// A dynamic owner was not located because there are no entities from model in the runspace owner info for any of
					// the children of the static runspace owner. Issue a warning message and return the method, there is nothing to do
					// because there is no current or historical reservations by specified model for any active entity.
					string warningMessage = string.Format(ResourceStrings.avX(), model.HierarchicalName, owner.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, warningMessage);
					return;
				}
			}

			// Forcing Math.Floor for int capacity if they entered a decimal.
			double roundedCapacityUnits = Math.Floor((double)numberCapacityUnitsPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, row));

			// Flooring happens before this check, so an entry of 0.9 becomes 0 and is rejected
			// here, while 2.7 becomes 2 and goes ahead. A negative entry such as -1.5 floors to -2
			// and is also rejected.
			if (roundedCapacityUnits <= 0d)
			{
				// Invalid entry detected warning message.
				if (token.TraceFlag)
				{
					string warningMessage = string.Format(ResourceStrings.avW(), model.HierarchicalName, roundedCapacityUnits, owner.HierarchicalName);
					token.traceMethod(token, ExperimentPhase.Member0, warningMessage);
				}
				return;
			}

			// Passes model and the floored units to the resource state of owner, which by now may
			// be a child found above.
			owner.GetResourceState().A(model, roundedCapacityUnits, token, true, true, false);
		}

		static void HandleMaterialReservations(TokenRunSpace token, ObjectRunSpace entityInstance, ReserveUnReserveReservationType reservationType, ResolvedSlot<EnumPropertyItem> consumptionTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance, ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance, ResolvedSlot<ObjectNameProperty> siteObjectNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance, ResolvedSlot<ExpressionProperty> quantityPropertyInstance, ResolvedSlot<ExpressionProperty> lotIDPropertyInstance, int row)
		{
			// Need to forgo checking the consumption rule if ReservationType is BillOfMaterials.
			BOMActionRules consumptionType = (reservationType == ReserveUnReserveReservationType.BillOfMaterials) ? BOMActionRules.BillOfMaterials : (BOMActionRules)consumptionTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, row);

			if (consumptionType == BOMActionRules.NA)
				return;

			// Operator precedence groups this as (Material, or BillOfMaterials where the group
			// name has no value or the BOM name condition is false) and a material name with a
			// value. Otherwise the material stays null.
			InventoryElementRunSpace materialOriginatingRunSpace = (consumptionType == BOMActionRules.Material ||
				consumptionType == BOMActionRules.BillOfMaterials &&
				(!bomGroupNamePropertyInstance.HasValue() || !bomNamePropertyInstance.TestCondition(token, token.ParentObjectRunSpace2, row))) &&
				materialNamePropertyInstance.HasValue() ? ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(token,
					materialNamePropertyInstance, row, false, false) : null;
			// Resolved only for BillOfMaterials with a BOM name given. Material and group rules
			// leave it null.
			BillOfMaterialsRunSpace bomOriginatingRunSpace = (consumptionType == BOMActionRules.BillOfMaterials && bomNamePropertyInstance.HasValue()) ?
				ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsRunSpace, ObjectReferenceProperty>(token,
					bomNamePropertyInstance, row, false, false) : null;
			// Resolved only for the BillOfMaterialsGroup rule with a group name given.
			BillOfMaterialsGroupRunSpace bomGroupOriginatingRunSpace = (consumptionType == BOMActionRules.BillOfMaterialsGroup && bomGroupNamePropertyInstance.HasValue()) ?
				ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsGroupRunSpace, ObjectReferenceProperty>(token,
					bomGroupNamePropertyInstance, row, false, false) : null;

			// A site type without a value falls back to None, which leaves the site
			// null.
			InventorySiteType inventorySiteType = inventorySiteTypePropertyInstance.HasValue() ? (InventorySiteType)inventorySiteTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, row) : InventorySiteType.None;
			BreakpointRunSpace siteObjectRunSpace;
			switch (inventorySiteType)
			{
				case InventorySiteType.AssociatedObject:
					// Each of the three site kinds resolves with the same arguments and differs
					// only in the ElementResolver.ObjectType passed.
					siteObjectRunSpace = ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(token, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false);
					break;
				case InventorySiteType.ParentObject:
					siteObjectRunSpace = ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(token, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false);
					break;
				case InventorySiteType.SpecificObject:
					siteObjectRunSpace = ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(token, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false);
					break;
				default:
					siteObjectRunSpace = null;
					break;
			}

			// Quantity and lot ID are evaluated once and shared by every reservation this call
			// makes, including each BOM component and supplier link.
			double quantity = (double)quantityPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, row);
			PropertyInstance.PropertyValue lotID = lotIDPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, row);
			string lotIDString = lotID.ToString();

			switch (consumptionType)
			{
				case BOMActionRules.Material:
				{
					// A plain material reservation has no BOM or group, and an empty component
					// name that the warning text shows as unspecified.
					ReservationAction(token, entityInstance, materialOriginatingRunSpace, siteObjectRunSpace, null, null, string.Empty, lotIDString, quantity);
					break;
				}
				case BOMActionRules.BillOfMaterials:
				{
					if (bomOriginatingRunSpace != null)
					{
						using (ReadOnlyList<ComponentRequirement>.ItemEnumerator bomComponents = bomOriginatingRunSpace.Boms.A())
						{
							while (bomComponents.MoveNext())
							{
								ComponentRequirement matRunSpaceBomComponent = bomComponents.Hyi;
								// Each component uses its own source and site, not the step's
								// site. A proportional component with quantity 3 under a step
								// quantity of 4 reserves 12; any other quantity type reserves 3,
								// ignoring the step quantity.
								ReservationAction(token, entityInstance, matRunSpaceBomComponent.GetSourceRunSpace(), matRunSpaceBomComponent.SiteRunSpace, null, bomOriginatingRunSpace, matRunSpaceBomComponent.GetComponentName(), lotIDString, matRunSpaceBomComponent.GetQuantityType() == ComponentQuantityType.Proportional ? (matRunSpaceBomComponent.GetQuantity() * quantity) : matRunSpaceBomComponent.GetQuantity());
							}
						}
					}
					// This can run as well as the BOM loop above in the same call, when both the
					// BOM and the material were resolved.
					if (materialOriginatingRunSpace != null)
					{
						for (int i = 0; i < materialOriginatingRunSpace.SupplierLinks.Count; i++)
							ReservationAction(token, entityInstance, materialOriginatingRunSpace.SupplierLinks[i].Item1, siteObjectRunSpace, null, null, string.Empty, lotIDString, materialOriginatingRunSpace.SupplierLinks[i].Item2 * quantity);
					}
					break;
				}
				case BOMActionRules.BillOfMaterialsGroup:
				{
					if (bomGroupOriginatingRunSpace != null)
					{
						using (ReadOnlyList<QuantityRangeRequirement>.ItemEnumerator bomGroups = bomGroupOriginatingRunSpace.Groups.A())
						{
							while (bomGroups.MoveNext())
							{
								QuantityRangeRequirement bomGroup = bomGroups.Hyi;
								using (ReadOnlyList<ComponentRequirement>.ItemEnumerator bomComponents = bomGroup.Component.Boms.A())
								{
									while (bomComponents.MoveNext())
									{
										ComponentRequirement matRunSpaceBomComponent = bomComponents.Hyi;
										// Passes both the group and the component's BOM
										// (bomGroup.Component), so each request carries its group
										// context. Quantities follow the same proportional rule as
										// the BillOfMaterials case.
										ReservationAction(token, entityInstance, matRunSpaceBomComponent.GetSourceRunSpace(), matRunSpaceBomComponent.SiteRunSpace, bomGroupOriginatingRunSpace, bomGroup.Component, matRunSpaceBomComponent.GetComponentName(), lotIDString, matRunSpaceBomComponent.GetQuantityType() == ComponentQuantityType.Proportional ? (matRunSpaceBomComponent.GetQuantity() * quantity) : matRunSpaceBomComponent.GetQuantity());
									}
								}
							}
						}
					}
					break;
				}
				case BOMActionRules.NA:
				default:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Every reservation path in this class ends here. A null material leaves stockBuffer null,
		/// and the call then returns without doing anything or writing a warning.
		/// </summary>
		static void ReservationAction(TokenRunSpace token, ObjectRunSpace entityInstance, InventoryElementRunSpace materialRunSpace, BreakpointRunSpace siteObjectRunSpace, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string bomName, string lotIDString, double quantity)
		{
			// Zero and negative amounts, including scaled results such as a factor of 0 times any
			// quantity, are rejected before any stock buffer is looked up.
			if (quantity <= 0d)
			{
				// Invalid entry detected warning message.
				if (token.TraceFlag)
				{
					string warningMessage = string.Format(ResourceStrings.avw(), entityInstance.HierarchicalName, quantity,
						materialRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(lotIDString) ? "<unspecified>" : lotIDString,
						siteObjectRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(bomName) ? "<unspecified>" : bomName,
						billOfMaterialsRunSpace?.HierarchicalName ?? "<none>",
						billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
					token.traceMethod(token, ExperimentPhase.Member0, warningMessage);
				}
				return;
			}

			// The buffer is looked up from the material and site together, so the same material at
			// a different site can give a different buffer.
			StockBuffer stockBuffer = materialRunSpace?.ResolveRunLogic(token, siteObjectRunSpace);
			// The request records the owner, the buffer, the BOM, the group, the component name
			// and the lot ID.
			stockBuffer?.ConsumeFromRecords(token, new ReservationRequest(entityInstance, stockBuffer, billOfMaterialsGroupRunSpace,
				billOfMaterialsRunSpace, bomName, lotIDString), quantity);
		}
	}
}
