/*
 * Reserves resource capacity or material inventory for an owner object when a token runs this
 * process step. Execute first resolves the owner. It then processes the step's own top-level
 * property set, followed by each row of the Reservations repeat group. Every set goes through one
 * dispatcher that chooses between a resource reservation and a material or bill-of-materials
 * reservation. Material paths expand bills, bill groups and supplier links into individual
 * quantities, and each quantity ends in one method that rents a stock reservation. A HashSet owned
 * by the step is shared by all these calls to skip repeated component names within one bill.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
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
	/// Process step definition whose properties are bound by name and read through ResolvedSlot
	/// wrappers, so the top-level values and each repeat-group row can go through the same static
	/// Execute overloads.
	/// </summary>
	internal class ReserveReservation : DefinitionBase<ReserveStep>
	{
		/// <summary>
		/// Holds the component names already reserved within the bill currently being expanded. One
		/// instance is reused by every Execute call of this step, and the bill branches clear it
		/// before expanding each bill.
		/// </summary>
		private readonly HashSet<String> materialNames = new HashSet<String>();

		public ReserveReservation(String tag, ModelContext context) : base(tag, context)
		{
		}

		/// <summary>
		/// These step properties are set only in BindToPropertyInstances. They have private setters
		/// and stay null until binding has run.
		/// </summary>
		public EnumPropertyItem OwnerType { get; private set; }
		public ObjectReferenceProperty OwnerObject { get; private set; }
		public EnumPropertyItem ReservationType { get; private set; }
		public ObjectNameProperty ResourceName { get; private set; }
		public ExpressionProperty NumberCapacityUnits { get; private set; }
		public EnumPropertyItem MaterialConsumptionType { get; private set; }
		public ObjectReferenceProperty MaterialName { get; private set; }
		public EnumPropertyItem InventorySiteType { get; private set; }
		public ObjectNameProperty InventorySiteObjectName { get; private set; }
		public ObjectReferenceProperty BOMName { get; private set; }
		public ObjectReferenceProperty BOMGroupName { get; private set; }
		public ExpressionProperty MaterialQuantity { get; private set; }
		public ExpressionProperty MaterialLotID { get; private set; }
		public ExpressionProperty ReservationTimeout { get; private set; }
		public RepeatGroup Reservations { get; private set; }

		/// <summary>
		/// Looks up each property instance in propertyGroup by its exact name and casts it to the
		/// expected type. An instance of a different type makes the cast throw here, before any
		/// run. The base call runs after all the assignments.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			OwnerType = (EnumPropertyItem)propertyGroup.A(item => item.Name == "OwnerType", RuleOrigin.Cod);
			OwnerObject = (ObjectReferenceProperty)propertyGroup.A(item => item.Name == "OwnerObject", RuleOrigin.Cod);
			ReservationType = (EnumPropertyItem)propertyGroup.A(item => item.Name == "ReservationType", RuleOrigin.Cod);
			ResourceName = (ObjectNameProperty)propertyGroup.A(item => item.Name == "ResourceName", RuleOrigin.Cod);
			NumberCapacityUnits = (ExpressionProperty)propertyGroup.A(item => item.Name == "NumberCapacityUnits", RuleOrigin.Cod);
			MaterialConsumptionType = (EnumPropertyItem)propertyGroup.A(item => item.Name == "MaterialConsumptionType", RuleOrigin.Cod);
			MaterialName = (ObjectReferenceProperty)propertyGroup.A(item => item.Name == "MaterialName", RuleOrigin.Cod);
			InventorySiteType = (EnumPropertyItem)propertyGroup.A(item => item.Name == "InventorySiteType", RuleOrigin.Cod);
			InventorySiteObjectName = (ObjectNameProperty)propertyGroup.A(item => item.Name == "InventorySiteObjectName", RuleOrigin.Cod);
			BOMName = (ObjectReferenceProperty)propertyGroup.A(item => item.Name == "BOMName", RuleOrigin.Cod);
			BOMGroupName = (ObjectReferenceProperty)propertyGroup.A(item => item.Name == "BOMGroupName", RuleOrigin.Cod);
			MaterialQuantity = (ExpressionProperty)propertyGroup.A(item => item.Name == "MaterialQuantity", RuleOrigin.Cod);
			MaterialLotID = (ExpressionProperty)propertyGroup.A(item => item.Name == "MaterialLotID", RuleOrigin.Cod);
			ReservationTimeout = (ExpressionProperty)propertyGroup.A(item => item.Name == "ReservationTimeout", RuleOrigin.Cod);
			Reservations = (RepeatGroup)propertyGroup.A(item => item.Name == "Reservations", RuleOrigin.Cod);
			base.BindToPropertyInstances();
		}

		public override void Execute(TokenRunSpace context)
		{
			// The owner is resolved from OwnerType and OwnerObject. When no owner is found,
			// PrimaryExit is called and the method returns without reserving anything.
			ObjectRunSpace elementContaining = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(context, OwnerType, OwnerObject, false, false);
			if (elementContaining is null)
			{
				PrimaryExit.A(context, false);
				return;
			}
			// The top-level properties are wrapped in ResolvedSlot and passed with index -1, while
			// each row below passes its own index 0, 1, and so on. The shared materialNames set
			// goes along to both.
			Execute(context, elementContaining, new ResolvedSlot<EnumPropertyItem>(ReservationType), new ResolvedSlot<ObjectNameProperty>(ResourceName), new ResolvedSlot<ExpressionProperty>(NumberCapacityUnits), new ResolvedSlot<EnumPropertyItem>(MaterialConsumptionType), new ResolvedSlot<ObjectReferenceProperty>(MaterialName), new ResolvedSlot<EnumPropertyItem>(InventorySiteType), new ResolvedSlot<ObjectNameProperty>(InventorySiteObjectName), new ResolvedSlot<ObjectReferenceProperty>(BOMName), new ResolvedSlot<ObjectReferenceProperty>(BOMGroupName), new ResolvedSlot<ExpressionProperty>(MaterialQuantity), new ResolvedSlot<ExpressionProperty>(MaterialLotID), new ResolvedSlot<ExpressionProperty>(ReservationTimeout), -1, materialNames);
			// The row count of the Reservations repeat group is evaluated for this token. With
			// zero rows, only the top-level set is reserved.
			Int32 length = Reservations.A(context, context.ParentObjectRunSpace2, (ElementRunSpace)null);
			for (Int32 i = 0; i < length; i++)
			{
				// Each row cursor is disposed after its row is reserved. Slots 0 to 11 hold the
				// same twelve properties in the same order as the top-level call, e.g. slot 4 is
				// the material name and slot 11 the timeout.
				using (TableCellCursor reservation = Reservations.A(i, context, context.ParentObjectRunSpace2, (ElementRunSpace)null, DefinitionKind.CRg))
				{
					Execute(context, elementContaining, reservation.GetSlot<EnumPropertyItem>(0), reservation.GetSlot<ObjectNameProperty>(1), reservation.GetSlot<ExpressionProperty>(2), reservation.GetSlot<EnumPropertyItem>(3), reservation.GetSlot<ObjectReferenceProperty>(4), reservation.GetSlot<EnumPropertyItem>(5), reservation.GetSlot<ObjectNameProperty>(6), reservation.GetSlot<ObjectReferenceProperty>(7), reservation.GetSlot<ObjectReferenceProperty>(8), reservation.GetSlot<ExpressionProperty>(9), reservation.GetSlot<ExpressionProperty>(10), reservation.GetSlot<ExpressionProperty>(11), i, materialNames);
				}
			}
			// PrimaryExit is called once after the top-level set and all rows, just as on the
			// unresolved-owner path.
			PrimaryExit.A(context, false);
		}

		/// <summary>
		/// When the value from premises is below 209, the names SiteObjectName, Quantity and LotID
		/// map onto the top-level inventory properties. The three Reservations names map onto slots
		/// 6, 9 and 10 of a repeat-group row. Every other name, and any name at 209 or above, goes
		/// to the base lookup.
		/// </summary>
		public override PropertyInstance GetPropertyForLoad(String propertyName, LoadContext premises)
		{
			if (premises.L() < 209)
			{
				if (NameComparer.a(propertyName, "SiteObjectName"))
					return InventorySiteObjectName;
				if (NameComparer.a(propertyName, "Quantity"))
					return MaterialQuantity;
				if (NameComparer.a(propertyName, "LotID"))
					return MaterialLotID;
				if (NameComparer.a(propertyName, "ReservationsSiteObjectName"))
				{
					// Count - 1 selects the last entry of Reservations.fdk, so the loaded value
					// lands in the most recently added row; with three rows, for example, the
					// index is 2.
					Int32 index = Reservations.fdk.Count - 1;
					return Reservations.fdk[index][6];
				}
				if (NameComparer.a(propertyName, "ReservationsQuantity"))
				{
					Int32 index = Reservations.fdk.Count - 1;
					// For the quantity, the legacy entry maps to row slot 9, the same slot that
					// MaterialQuantity uses in Execute.
					return Reservations.fdk[index][9];
				}
				if (NameComparer.a(propertyName, "ReservationsLotID"))
				{
					Int32 index = Reservations.fdk.Count - 1;
					// Slot 10 is the same slot that MaterialLotID uses in Execute.
					return Reservations.fdk[index][10];
				}
			}
			return base.GetPropertyForLoad(propertyName, premises);
		}

		/// <summary>
		/// Dispatches one property set. It evaluates the reservation type with executeIndex, then
		/// routes Resource to the capacity overload and Material or BillOfMaterials to the material
		/// overload. Any other reservation type reserves nothing.
		/// </summary>
		private static void Execute(TokenRunSpace context, ObjectRunSpace ownerObjectRunSpace, ResolvedSlot<EnumPropertyItem> reservationTypePropertyInstance, ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance, ResolvedSlot<ExpressionProperty> numberCapacityUnitsPropertyInstance, ResolvedSlot<EnumPropertyItem> materialConsumptionTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance, ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance, ResolvedSlot<ObjectNameProperty> inventorySiteObjectNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance, ResolvedSlot<ExpressionProperty> materialQuantityPropertyInstance, ResolvedSlot<ExpressionProperty> materialLotIDPropertyInstance, ResolvedSlot<ExpressionProperty> reservationTimeoutPropertyInstance, Int32 executeIndex, HashSet<String> materialNames)
		{
			ReserveUnReserveReservationType reservationType = (ReserveUnReserveReservationType)reservationTypePropertyInstance.EvaluateEnum(context, context.ParentObjectRunSpace2, executeIndex);
			if (reservationType is ReserveUnReserveReservationType.Resource)
			{
				Execute(context, ownerObjectRunSpace, resourceNamePropertyInstance, numberCapacityUnitsPropertyInstance, reservationTimeoutPropertyInstance, executeIndex);
				return;
			}
			if (reservationType is ReserveUnReserveReservationType.Material || reservationType is ReserveUnReserveReservationType.BillOfMaterials)
				{
					Execute(context, ownerObjectRunSpace, reservationType, materialConsumptionTypePropertyInstance, 
						materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, reservationTimeoutPropertyInstance, executeIndex, materialNames);
				}
		}

		/// <summary>
		/// Reserves whole capacity units of one named resource for the owner, with an optional
		/// timeout.
		/// </summary>
		private static void Execute(TokenRunSpace context, ObjectRunSpace ownerObjectRunSpace, ResolvedSlot<ObjectNameProperty> resourceNamePropertyInstance, ResolvedSlot<ExpressionProperty> numberCapacityUnitsPropertyInstance, ResolvedSlot<ExpressionProperty> reservationTimeoutPropertyInstance, Int32 executeIndex)
		{
			// An unresolved resource name ends this set silently, with no trace and no error.
			ObjectRunSpace resourceRunSpace = ElementResolver.ResolveObjectByProperty<ObjectRunSpace, ObjectNameProperty>(context, resourceNamePropertyInstance, executeIndex, false);
			if (resourceRunSpace is null)
				return;
			// Capacity is floored to whole units, e.g. 2.7 becomes 2 and 0.4 becomes 0.
			Double numberCapacityUnits = Math.Floor((Double)numberCapacityUnitsPropertyInstance.Evaluate(context, context.ParentObjectRunSpace2, executeIndex));
			// Zero or negative units, including fractions below one after flooring, are skipped. A
			// trace message is written only when tracing is on.
			if (numberCapacityUnits <= 0.0)
			{
				if (context.TraceFlag)
				{
					String message = String.Format(ResourceStrings.asT(), ownerObjectRunSpace.HierarchicalName, numberCapacityUnits, resourceRunSpace.HierarchicalName);
					context.traceMethod(context, ExperimentPhase.Member0, message);
				}
				return;
			}
			// When the timeout condition is false the reservation never times out (positive
			// infinity). Otherwise the value derived from evaluating the timeout is used.
			Double reservationTimeout = reservationTimeoutPropertyInstance.TestCondition(context, context.ParentObjectRunSpace2, executeIndex) ? reservationTimeoutPropertyInstance.Evaluate(context, context.ParentObjectRunSpace2, executeIndex).A() : Double.PositiveInfinity;
			// A negative timeout is reported against the timeout property, shown in display time
			// units with its unit label, and no reservation is made.
			if (reservationTimeout < 0.0)
			{
				ErrorReporter.Report(context, reservationTimeoutPropertyInstance.GetValue(), String.Format(ResourceStrings.ln(), ((ElementRunSpace)context).GetRunSpaceContext().ConvertUnits(reservationTimeout, UnitType.Time), String.Concat(((ElementRunSpace)context).GetRunSpaceContext().GetUnitLabel(UnitType.Time), " "), reservationTimeoutPropertyInstance.GetValue().bD()));
				return;
			}
			// Passes the floored units, the timeout, the owner and an empty list reference to the
			// resource's state.
			resourceRunSpace.GetResourceState().A(numberCapacityUnits, reservationTimeout, ownerObjectRunSpace, context, ListReference2.Empty);
		}

		/// <summary>
		/// Turns one material property set into stock reservations. The consumption mode decides
		/// the sources: a single material, a bill's components plus the material's supplier links,
		/// or the components of the first satisfied group in a bill group.
		/// </summary>
		private static void Execute(TokenRunSpace context, ObjectRunSpace ownerObjectRunSpace, ReserveUnReserveReservationType reservationType, ResolvedSlot<EnumPropertyItem> consumptionTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance, ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance, ResolvedSlot<ObjectNameProperty> siteObjectNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance, ResolvedSlot<ExpressionProperty> quantityPropertyInstance, ResolvedSlot<ExpressionProperty> lotIDPropertyInstance, ResolvedSlot<ExpressionProperty> reservationTimeoutPropertyInstance, Int32 executeIndex, HashSet<String> materialNames)
		{
			// The BillOfMaterials reservation type forces BillOfMaterials mode and ignores
			// the configured consumption type.
			BOMActionRules consumptionType = reservationType is ReserveUnReserveReservationType.BillOfMaterials ? BOMActionRules.BillOfMaterials : (BOMActionRules)consumptionTypePropertyInstance.EvaluateEnum(context, context.ParentObjectRunSpace2, executeIndex);
			// Any consumption type outside these three reserves nothing.
			if (consumptionType is not (BOMActionRules.Material or BOMActionRules.BillOfMaterials or BOMActionRules.BillOfMaterialsGroup))
				return;

			// A single material is resolved only when the material name has a value and one of two
			// cases holds. Either the mode is Material, or the mode is BillOfMaterials and the BOM
			// group name is unset or the BOM name condition is false. In all other cases the
			// material stays null.
			InventoryElementRunSpace materialRunSpace = (consumptionType is BOMActionRules.Material || (consumptionType is BOMActionRules.BillOfMaterials && 
				(!bomGroupNamePropertyInstance.HasValue() || !bomNamePropertyInstance.TestCondition(context, context.ParentObjectRunSpace2, executeIndex)))) 
				&& materialNamePropertyInstance.HasValue() ? ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(context, materialNamePropertyInstance, executeIndex, false, false) : null;

			// A bill is resolved only in BillOfMaterials mode when its name has a value.
			BillOfMaterialsRunSpace billOfMaterialsRunSpace = (consumptionType is BOMActionRules.BillOfMaterials) && bomNamePropertyInstance.HasValue() ? 
				ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsRunSpace, ObjectReferenceProperty>(context, bomNamePropertyInstance, executeIndex, false, false) : null;

			// A bill group is resolved only in BillOfMaterialsGroup mode when its name has a
			// value.
			BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = (consumptionType is BOMActionRules.BillOfMaterialsGroup) && bomGroupNamePropertyInstance.HasValue() ? 
				ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsGroupRunSpace, ObjectReferenceProperty>(context, bomGroupNamePropertyInstance, executeIndex, false, false) : null;

			// If no site type is set, None is used, which maps to a null site object in the
			// switch below.
			Dorvetec.DorvetecEnums.InventorySiteType inventorySiteType = inventorySiteTypePropertyInstance.HasValue() ? (Dorvetec.DorvetecEnums.InventorySiteType)inventorySiteTypePropertyInstance.EvaluateEnum(context, context.ParentObjectRunSpace2, executeIndex) : Dorvetec.DorvetecEnums.InventorySiteType.None;
			// AssociatedObject, ParentObject and SpecificObject resolve the site through the
			// matching ObjectType. Any other site type gives a null site.
			BreakpointRunSpace siteObjectRunSpace = inventorySiteType switch
			{
				Dorvetec.DorvetecEnums.InventorySiteType.AssociatedObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(context, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, executeIndex, false, false),
				Dorvetec.DorvetecEnums.InventorySiteType.ParentObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(context, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, executeIndex, false, false),
				Dorvetec.DorvetecEnums.InventorySiteType.SpecificObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(context, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, executeIndex, false, false),
				_ => null
			};
			// Quantity and lot ID are evaluated once and shared by every reservation this set
			// produces.
			Double quantity = (Double)quantityPropertyInstance.Evaluate(context, context.ParentObjectRunSpace2, executeIndex);
			String lotID = lotIDPropertyInstance.Evaluate(context, context.ParentObjectRunSpace2, executeIndex).ToString();
			// This is the same timeout rule as for resources: a false condition gives positive
			// infinity.
			Double reservationTimeout = reservationTimeoutPropertyInstance.TestCondition(context, context.ParentObjectRunSpace2, executeIndex) ? reservationTimeoutPropertyInstance.Evaluate(context, context.ParentObjectRunSpace2, executeIndex).A() : Double.PositiveInfinity;
			if (reservationTimeout < 0.0)
			{
				ErrorReporter.Report(context, reservationTimeoutPropertyInstance.GetValue(), String.Format(ResourceStrings.ln(), ((ElementRunSpace)context).GetRunSpaceContext().ConvertUnits(reservationTimeout, UnitType.Time), String.Concat(((ElementRunSpace)context).GetRunSpaceContext().GetUnitLabel(UnitType.Time), " "), reservationTimeoutPropertyInstance.GetValue().bD()));
			}
			// Each branch passes its reservations to the final overload, which skips non-positive
			// quantities and missing stock buffers.
			switch (consumptionType)
			{
				case BOMActionRules.Material:
					// Material mode reserves the resolved material directly with an empty material
					// name. A null material leads to no reservation.
					Execute(context, ownerObjectRunSpace, materialRunSpace: materialRunSpace, siteObjectRunSpace: siteObjectRunSpace, billOfMaterialsGroupRunSpace: null, billOfMaterialsRunSpace: null, materialName: String.Empty, lotID: lotID, quantity: quantity, reservationTimeout: reservationTimeout);
					break;
				case BOMActionRules.BillOfMaterials:
					if (billOfMaterialsRunSpace is not null)
					{
						// The name set is cleared for this bill, so duplicates are detected only
						// among its own components.
						materialNames.Clear();
						ReadOnlyList<ComponentRequirement>.ItemEnumerator enumerator = billOfMaterialsRunSpace.Boms.A();
						try
						{
							while (enumerator.MoveNext())
							{
								ComponentRequirement componentRunSpace = enumerator.Hyi;
								// Components with an empty name are never deduplicated. A named
								// component already reserved in this bill is skipped.
								if (String.IsNullOrEmpty(componentRunSpace.GetComponentName()) || !materialNames.Contains(componentRunSpace.GetComponentName()))
								{
									if (componentRunSpace.CanAllocate(context, ownerObjectRunSpace, lotID, null))
									{
										// Fixed components scale with the step quantity, e.g. 3
										// per unit with quantity 4 gives 12. Other quantity types
										// reserve the component quantity unchanged, here 3. Each
										// component reserves from its own source and site.
										Execute(context, ownerObjectRunSpace, componentRunSpace.GetSourceRunSpace(), componentRunSpace.SiteRunSpace, null, billOfMaterialsRunSpace, componentRunSpace.GetComponentName(), lotID, ((componentRunSpace.GetQuantityType() == ComponentQuantityType.Fixed) ? (componentRunSpace.GetQuantity() * quantity) : componentRunSpace.GetQuantity()), reservationTimeout);
										// The name is recorded only after CanAllocate allowed the
										// component, so a refused component can still be reserved
										// by a later entry with the same name.
										materialNames.Add(componentRunSpace.GetComponentName());
									}
								}
							}
						}
						finally
						{
							enumerator.Dispose();
						}
					}
					// A resolved material also reserves from each supplier link, taking Item2
					// times the step quantity from Item1 at the step's site, e.g. 2 × 5 = 10. This
					// runs whether or not a bill was resolved.
					if (materialRunSpace is not null)
						for (Int32 j = 0; j < materialRunSpace.SupplierLinks.Count; j++)
							Execute(context, ownerObjectRunSpace, materialRunSpace.SupplierLinks[j].Item1, siteObjectRunSpace, null, null, String.Empty, lotID, materialRunSpace.SupplierLinks[j].Item2 * quantity, reservationTimeout);
					break;
				case BOMActionRules.BillOfMaterialsGroup:
					if (billOfMaterialsGroupRunSpace is not null)
					{
						using (ReadOnlyList<QuantityRangeRequirement>.ItemEnumerator enumerator2 = billOfMaterialsGroupRunSpace.Groups.A())
						{
							while (enumerator2.MoveNext())
							{
								QuantityRangeRequirement syncilinkRunSpace = enumerator2.Hyi;
								// Groups whose requirement is not satisfied for the owner are
								// skipped.
								if (!syncilinkRunSpace.IsSatisfied(context, ownerObjectRunSpace))
									continue;
								// The name set is cleared before expanding the component bill of
								// the satisfied group.
								materialNames.Clear();
								ReadOnlyList<ComponentRequirement>.ItemEnumerator enumerator = syncilinkRunSpace.Component.Boms.A();
								try
								{
									while (enumerator.MoveNext())
									{
										ComponentRequirement componentRunSpace = enumerator.Hyi;
										if (String.IsNullOrEmpty(componentRunSpace.GetComponentName()) || !materialNames.Contains(componentRunSpace.GetComponentName()))
										{
											// Unlike the plain bill branch, CanAllocate here
											// receives the group, and each reservation records
											// both the group and the component bill.
											if (componentRunSpace.CanAllocate(context, ownerObjectRunSpace, lotID, billOfMaterialsGroupRunSpace))
											{
												Execute(context, ownerObjectRunSpace, componentRunSpace.GetSourceRunSpace(), componentRunSpace.SiteRunSpace, billOfMaterialsGroupRunSpace, syncilinkRunSpace.Component, componentRunSpace.GetComponentName(), lotID, ((componentRunSpace.GetQuantityType() == ComponentQuantityType.Fixed) ? (componentRunSpace.GetQuantity() * quantity) : componentRunSpace.GetQuantity()), reservationTimeout);
												materialNames.Add(componentRunSpace.GetComponentName());
											}
										}
									}
									// The method returns after the first satisfied group's
									// components. The finally block and the using block still
									// dispose both enumerators, and later groups are not reserved.
									return;
								}
								finally
								{
									enumerator.Dispose();
								}
							}
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Performs one stock reservation. The bill, group and material name are carried on the
		/// reservation and appear in the trace message.
		/// </summary>
		private static void Execute(TokenRunSpace context, ObjectRunSpace ownerObjectRunSpace, InventoryElementRunSpace materialRunSpace, BreakpointRunSpace siteObjectRunSpace, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, String materialName, String lotID, Double quantity, Double reservationTimeout)
		{
			if (quantity <= 0.0)
			{
				if (context.TraceFlag)
				{
					String message = String.Format(ResourceStrings.ast(), ownerObjectRunSpace.HierarchicalName, quantity, materialRunSpace?.HierarchicalName ?? "<none>", String.IsNullOrEmpty(lotID) ? "<unspecified>" : lotID, siteObjectRunSpace?.HierarchicalName ?? "<none>", String.IsNullOrEmpty(materialName) ? "<unspecified>" : materialName, billOfMaterialsRunSpace?.HierarchicalName ?? "<none>", billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
					context.traceMethod(context, ExperimentPhase.Member0, message);
				}
				return;
			}
			// With no material, or no stock buffer for the material at the site, nothing is
			// reserved and nothing is reported.
			StockBuffer inventoryRunSpace = materialRunSpace?.ResolveRunLogic(context, siteObjectRunSpace);
			// Rents a reservation from the run space's stock reservation pool with the owner,
			// group, bill, material name, lot, quantity and timeout.
			if (inventoryRunSpace is not null)
			{
				((ElementRunSpace)context).GetRunSpaceContext().GetStockReservationPool().Rent(inventoryRunSpace, context, ownerObjectRunSpace, billOfMaterialsGroupRunSpace, billOfMaterialsRunSpace, materialName, lotID, quantity, reservationTimeout);
				// When the run space context reports stock constraint demand, the reserved
				// quantity is also tallied on the same buffer.
				if (((ElementRunSpace)context).GetRunSpaceContext().IsStockConstraintDemand())
				{
					inventoryRunSpace.TallyDirectFill(quantity);
				}
			}
		}
	}
}
