/*
 * Builds a step that gathers material consumption for an owner object into one allocation batch,
 * then either tries to complete that batch at once or releases its allocations. Execute resolves
 * the owner and acquires the batch from the process controller. It then feeds
 * AddConsumptionRequirements with the step's own settings, then with each row of the Materials
 * table, and optionally with the material settings of an activity taken from the owner entity.
 * AddConsumptionRequirements turns one set of settings into a material, bill of materials or bill
 * of materials group, and passes each quantity to AddStockRequirement, which adds to the batch
 * only when the quantity is positive and a stock buffer resolves. BindToPropertyInstances fills
 * the property fields and must run before Execute reads them, while GetPropertyForLoad and
 * LoadOldDefaultValuesForLoadFrom adapt settings read from older saved models.
 */
using System;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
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
using GalteZa;
using GalteZa.Extensions;
using BomGroupAllocation = Allocation.AllocationBatch;

namespace StepDefinitions
{
	internal class ConsumeMaterials : DefinitionBase<ConsumeStep>
	{
		/// <summary>
		/// Each field holds the property instance that BindToPropertyInstances finds by name, and
		/// is read through the accessor of the same name; all stay null until binding has run.
		/// </summary>
		private EnumPropertyItem ownerType;

		private ObjectReferenceProperty ownerObject;

		private EnumPropertyItem consumptionType;

		private ObjectReferenceProperty materialName;

		private EnumPropertyItem inventorySiteType;

		private ObjectNameProperty siteObjectName;

		private ObjectReferenceProperty bomName;

		private ObjectReferenceProperty bomGroupName;

		private ExpressionProperty quantity;

		private ExpressionProperty lotId;

		private EnumPropertyItem recordMaterialCost;

		private ObjectReferenceProperty onConsumedProcess;

		/// <summary>
		/// Table of extra consumption rows, whose columns 0 to 10 line up in order with the slot
		/// parameters of AddConsumptionRequirements, column 10 being the skip condition.
		/// </summary>
		private RepeatGroup materials;

		/// <summary>
		/// Evaluated once per run and passed to Acquire when the batch is created.
		/// </summary>
		private BooleanProperty mustSimultaneouslyConsume;

		/// <summary>
		/// When true, Execute tries to complete the batch during the same call instead of releasing
		/// its allocations.
		/// </summary>
		private BooleanProperty immediatelyTryConsume;

		/// <summary>
		/// A value above zero makes Execute also add the material settings of the owner entity's
		/// activity.
		/// </summary>
		private EnumPropertyItem consumeOperationMaterials;

		public ConsumeMaterials(string name, ModelContext context)
			: base(name, context)
		{
		}

		/// <summary>
		/// Looks up each property by exact name and casts it to the type its field expects, so a
		/// renamed or retyped property breaks binding here; all fields are set before the base
		/// binding runs.
		/// </summary>
		protected override void BindToPropertyInstances()
		{
			SetOwnerType((EnumPropertyItem)propertyGroup.A((PropertyInstance property) => property.Name == "OwnerType", RuleOrigin.Cod));
			SetOwnerObject((ObjectReferenceProperty)propertyGroup.A((PropertyInstance property) => property.Name == "OwnerObject", RuleOrigin.Cod));
			SetConsumptionType((EnumPropertyItem)propertyGroup.A((PropertyInstance property) => property.Name == "ConsumptionType", RuleOrigin.Cod));
			SetMaterialName((ObjectReferenceProperty)propertyGroup.A((PropertyInstance property) => property.Name == "MaterialName", RuleOrigin.Cod));
			SetInventorySiteType((EnumPropertyItem)propertyGroup.A((PropertyInstance property) => property.Name == "InventorySiteType", RuleOrigin.Cod));
			SetSiteObjectName((ObjectNameProperty)propertyGroup.A((PropertyInstance property) => property.Name == "SiteObjectName", RuleOrigin.Cod));
			SetBOMName((ObjectReferenceProperty)propertyGroup.A((PropertyInstance property) => property.Name == "BOMName", RuleOrigin.Cod));
			SetBOMGroupName((ObjectReferenceProperty)propertyGroup.A((PropertyInstance property) => property.Name == "BOMGroupName", RuleOrigin.Cod));
			SetQuantity((ExpressionProperty)propertyGroup.A((PropertyInstance property) => property.Name == "Quantity", RuleOrigin.Cod));
			SetLotId((ExpressionProperty)propertyGroup.A((PropertyInstance property) => property.Name == "LotID", RuleOrigin.Cod));
			SetRecordMaterialCost((EnumPropertyItem)propertyGroup.A((PropertyInstance property) => property.Name == "RecordMaterialCost", RuleOrigin.Cod));
			SetOnConsumedProcess((ObjectReferenceProperty)propertyGroup.A((PropertyInstance property) => property.Name == "OnConsumedProcess", RuleOrigin.Cod));
			SetMaterials((RepeatGroup)propertyGroup.A((PropertyInstance property) => property.Name == "Materials", RuleOrigin.Cod));
			SetMustSimultaneouslyConsume((BooleanProperty)propertyGroup.A((PropertyInstance property) => property.Name == "MustSimultaneouslyConsume", RuleOrigin.Cod));
			SetImmediatelyTryConsume((BooleanProperty)propertyGroup.A((PropertyInstance property) => property.Name == "ImmediatelyTryConsume", RuleOrigin.Cod));
			SetConsumeOperationMaterials((EnumPropertyItem)propertyGroup.A((PropertyInstance property) => property.Name == "ConsumeOperationMaterials", RuleOrigin.Cod));
			base.BindToPropertyInstances();
		}

		/// <summary>
		/// The public accessors below return the bound instances; the private setters are used only
		/// by BindToPropertyInstances.
		/// </summary>
		public EnumPropertyItem OwnerType()
		{
			return ownerType;
		}

		private void SetOwnerType(EnumPropertyItem value)
		{
			ownerType = value;
		}

		public ObjectReferenceProperty OwnerObject()
		{
			return ownerObject;
		}

		private void SetOwnerObject(ObjectReferenceProperty value)
		{
			ownerObject = value;
		}

		public EnumPropertyItem ConsumptionType()
		{
			return consumptionType;
		}

		private void SetConsumptionType(EnumPropertyItem value)
		{
			consumptionType = value;
		}

		public ObjectReferenceProperty MaterialName()
		{
			return materialName;
		}

		private void SetMaterialName(ObjectReferenceProperty value)
		{
			materialName = value;
		}

		public EnumPropertyItem InventorySiteType()
		{
			return inventorySiteType;
		}

		private void SetInventorySiteType(EnumPropertyItem value)
		{
			inventorySiteType = value;
		}

		public ObjectNameProperty SiteObjectName()
		{
			return siteObjectName;
		}

		private void SetSiteObjectName(ObjectNameProperty value)
		{
			siteObjectName = value;
		}

		public ObjectReferenceProperty BOMName()
		{
			return bomName;
		}

		private void SetBOMName(ObjectReferenceProperty value)
		{
			bomName = value;
		}

		public ObjectReferenceProperty BOMGroupName()
		{
			return bomGroupName;
		}

		private void SetBOMGroupName(ObjectReferenceProperty value)
		{
			bomGroupName = value;
		}

		public ExpressionProperty Quantity()
		{
			return quantity;
		}

		private void SetQuantity(ExpressionProperty value)
		{
			quantity = value;
		}

		public ExpressionProperty LotId()
		{
			return lotId;
		}

		private void SetLotId(ExpressionProperty value)
		{
			lotId = value;
		}

		public EnumPropertyItem RecordMaterialCost()
		{
			return recordMaterialCost;
		}

		private void SetRecordMaterialCost(EnumPropertyItem value)
		{
			recordMaterialCost = value;
		}

		public ObjectReferenceProperty OnConsumedProcess()
		{
			return onConsumedProcess;
		}

		private void SetOnConsumedProcess(ObjectReferenceProperty value)
		{
			onConsumedProcess = value;
		}

		public RepeatGroup Materials()
		{
			return materials;
		}

		private void SetMaterials(RepeatGroup value)
		{
			materials = value;
		}

		public BooleanProperty MustSimultaneouslyConsume()
		{
			return mustSimultaneouslyConsume;
		}

		private void SetMustSimultaneouslyConsume(BooleanProperty value)
		{
			mustSimultaneouslyConsume = value;
		}

		public BooleanProperty ImmediatelyTryConsume()
		{
			return immediatelyTryConsume;
		}

		private void SetImmediatelyTryConsume(BooleanProperty value)
		{
			immediatelyTryConsume = value;
		}

		public EnumPropertyItem ConsumeOperationMaterials()
		{
			return consumeOperationMaterials;
		}

		private void SetConsumeOperationMaterials(EnumPropertyItem value)
		{
			consumeOperationMaterials = value;
		}

		public override string GetSummary()
		{
			// Reports only the top-level material setting's HXJ value; rows in the Materials table
			// do not appear in the summary.
			return MaterialName().HXJ;
		}

		public override void Execute(TokenRunSpace token)
		{
			ObjectRunSpace ownerObjectRunSpace = ElementResolver.ResolveElementFromObject<ObjectRunSpace>(token, OwnerType(), OwnerObject(), false, false);
			// With no owner the token leaves through PrimaryExit.A with false before any batch is
			// acquired, so nothing needs releasing.
			if (ownerObjectRunSpace == null)
			{
				PrimaryExit.A(token, false);
				return;
			}
			// The batch is acquired first because every later requirement, from the step settings,
			// the table rows and the activity, is added to this same object.
			AllocationBatch request = token.GetRunSpaceContext().GetProcessController().Acquire(token, ownerObjectRunSpace, MustSimultaneouslyConsume().A(token, token.ParentObjectRunSpace2));
			// The step's own settings count as row -1 and have no skip condition, so they are
			// always evaluated.
			AddConsumptionRequirements(token, ownerObjectRunSpace, request, new ResolvedSlot<EnumPropertyItem>(ConsumptionType()), new ResolvedSlot<ObjectReferenceProperty>(MaterialName()), new ResolvedSlot<EnumPropertyItem>(InventorySiteType()), new ResolvedSlot<ObjectNameProperty>(SiteObjectName()), new ResolvedSlot<ObjectReferenceProperty>(BOMName()), new ResolvedSlot<ObjectReferenceProperty>(BOMGroupName()), new ResolvedSlot<ExpressionProperty>(Quantity()), new ResolvedSlot<ExpressionProperty>(LotId()), new ResolvedSlot<EnumPropertyItem>(RecordMaterialCost()), new ResolvedSlot<ObjectReferenceProperty>(OnConsumedProcess()), ResolvedSlot<ExpressionProperty>.Empty, -1);
			// Row count of the Materials table; each row is read through its own cursor, which the
			// using declaration disposes at the end of that iteration.
			int num = Materials().A(token, token.ParentObjectRunSpace2, null);
			for (int i = 0; i < num; i++)
			{
				using TableCellCursor cursor = Materials().A(i, token, token.ParentObjectRunSpace2, null, DefinitionKind.CRg);
				// Passes the row's columns by position together with the row index, so row
				// expressions are evaluated against that row and column 10 can skip it.
				AddConsumptionRequirements(token, ownerObjectRunSpace, request, cursor.GetSlot<EnumPropertyItem>(0), cursor.GetSlot<ObjectReferenceProperty>(1), cursor.GetSlot<EnumPropertyItem>(2), cursor.GetSlot<ObjectNameProperty>(3), cursor.GetSlot<ObjectReferenceProperty>(4), cursor.GetSlot<ObjectReferenceProperty>(5), cursor.GetSlot<ExpressionProperty>(6), cursor.GetSlot<ExpressionProperty>(7), cursor.GetSlot<EnumPropertyItem>(8), cursor.GetSlot<ObjectReferenceProperty>(9), cursor.GetSlot<ExpressionProperty>(10), i);
			}
			// Operation materials are added when the step's consumption type is OperationSpecified
			// or ConsumeOperationMaterials evaluates above zero; for OperationSpecified the first
			// call above added nothing, because that rule maps to None.
			if ((Dorvetec.DorvetecEnums.BOMActionRules)ConsumptionType().GetEnumValue(token, token.ParentObjectRunSpace2) == Dorvetec.DorvetecEnums.BOMActionRules.OperationSpecified || (double)ConsumeOperationMaterials().F(token, token.ParentObjectRunSpace2) > 0.0)
			{
				// Only a TravelingEntity whose NeedsDefaultCostCenter() is non-null with a
				// positive e() can supply an activity; any other owner produces an error report
				// naming the owner's hierarchical name.
				if (!(ownerObjectRunSpace is TravelingEntity entity) || entity.NeedsDefaultCostCenter() == null || entity.NeedsDefaultCostCenter().e() <= 0)
				{
					ErrorReporter.Report(token, ConsumeOperationMaterials(), string.Format(ResourceStrings.kr(), ownerObjectRunSpace.HierarchicalName));
				}
				else
				{
					// Takes the entry at position e() in NeedsDefaultCostCenter() and casts its
					// definition to ActivityElement, so that definition must be an activity.
					ActivityElement activity = (ActivityElement)entity.NeedsDefaultCostCenter().A(entity.NeedsDefaultCostCenter().e()).B().Definition;
					// Only the activity's consumption type, material name and quantity are used,
					// along with this step's RecordMaterialCost. The site slot is empty, so the
					// site stays null, and no row index is passed, so it defaults to -1.
					AddConsumptionRequirements(token, ownerObjectRunSpace, request, new ResolvedSlot<EnumPropertyItem>(activity.GetMaterialConsumptionType()), new ResolvedSlot<ObjectReferenceProperty>(activity.GetConsumedMaterialName()), ResolvedSlot<EnumPropertyItem>.Empty, ResolvedSlot<ObjectNameProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ObjectReferenceProperty>.Empty, new ResolvedSlot<ExpressionProperty>(activity.GetConsumedMaterialQuantity()), ResolvedSlot<ExpressionProperty>.Empty, new ResolvedSlot<EnumPropertyItem>(RecordMaterialCost()), ResolvedSlot<ObjectReferenceProperty>.Empty, ResolvedSlot<ExpressionProperty>.Empty);
				}
			}
			// An empty batch is handed back to the process controller and the token leaves through
			// PrimaryExit.A with false.
			if (request.ItemCount() == 0)
			{
				token.GetRunSpaceContext().GetProcessController().Release(request);
				PrimaryExit.A(token, false);
			}
			else if (ImmediatelyTryConsume().A(token, token.ParentObjectRunSpace2) || token.GetRunSpaceContext().IsImmediateConsumeTried())
			{
				// Reached when ImmediatelyTryConsume is true or the run context reports
				// IsImmediateConsumeTried. On success the scheduled event is cleared. On failure,
				// allocations are released only if the batch allows partial consumption; otherwise
				// the batch is left as it is.
				if (request.TryComplete(true))
				{
					request.ClearScheduledEvent();
				}
				else if (request.AllowPartial())
				{
					request.ReleaseAllocations();
				}
			}
			else
			{
				// Without an immediate attempt, the batch's allocations are released right away.
				request.ReleaseAllocations();
			}
		}

		public override PropertyInstance GetPropertyForLoad(string propertyName, LoadContext context)
		{
			// Files older than version 42 stored the owner type under the name Owner.
			if (context.L() < 42 && NameComparer.a(propertyName, "Owner"))
			{
				return OwnerType();
			}
			// Below version 137 the cost settings had other names. The per-row setting maps to
			// column 8 of the last row loaded so far.
			if (context.L() < 137)
			{
				if (NameComparer.a(propertyName, "AccrueMaterialCosts"))
				{
					return RecordMaterialCost();
				}
				if (NameComparer.a(propertyName, "MaterialsAccrueMaterialCosts"))
				{
					// Column 8 is the RecordMaterialCost column of a row, so at least one row must
					// already be loaded when this name is met.
					int lastIndex = Materials().fdk.Count - 1;
					return Materials().fdk[lastIndex][8];
				}
			}
			return base.GetPropertyForLoad(propertyName, context);
		}

		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			if (context.L() < 93)
			{
				// Files older than version 93 get BillOfMaterials as their consumption type before
				// the base class loads the rest.
				ConsumptionType().HXJ = Dorvetec.DorvetecEnums.BOMActionRules.BillOfMaterials.ToString();
			}
			if (context.L() < 235)
			{
				// Files older than version 235 default to not trying consumption immediately.
				ImmediatelyTryConsume().HXJ = "False";
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}

		private static void AddConsumptionRequirements(TokenRunSpace token, ObjectRunSpace ownerObject, AllocationBatch stockConsumptionRequest, ResolvedSlot<EnumPropertyItem> consumptionTypePropertyInstance, ResolvedSlot<ObjectReferenceProperty> materialNamePropertyInstance, ResolvedSlot<EnumPropertyItem> inventorySiteTypePropertyInstance, ResolvedSlot<ObjectNameProperty> siteObjectNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomNamePropertyInstance, ResolvedSlot<ObjectReferenceProperty> bomGroupNamePropertyInstance, ResolvedSlot<ExpressionProperty> quantityPropertyInstance, ResolvedSlot<ExpressionProperty> lotIDPropertyInstance, ResolvedSlot<EnumPropertyItem> recordMaterialCostPropertyInstance, ResolvedSlot<ObjectReferenceProperty> onConsumedProcessPropertyInstance, ResolvedSlot<ExpressionProperty> skipConsumptionConditionPropertyInstance, int rowIndex = -1)
		{
			// A skip condition above zero makes the row add nothing; only table rows carry this
			// condition, since the other callers pass an empty slot.
			if (skipConsumptionConditionPropertyInstance.HasValue() && (double)skipConsumptionConditionPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex) > 0.0)
			{
				return;
			}
			// The consumption setting may be either a BOMActionRules or a MaterialOptions value,
			// and both are reduced to MaterialOptions below.
			Enum consumptionValue = consumptionTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, rowIndex);
			Dorvetec.DorvetecEnums.MaterialOptions materialOptions;
			if (consumptionValue.GetType() == typeof(Dorvetec.DorvetecEnums.BOMActionRules))
			{
				Dorvetec.DorvetecEnums.BOMActionRules bomActionRule = (Dorvetec.DorvetecEnums.BOMActionRules)consumptionValue;
				// Maps the BOM action rule onto a material option. The rule whose value is zero
				// becomes Material, BillOfMaterials becomes BillOfMaterials and BillOfMaterialsGroup becomes
				// BillOfMaterialsGroup. Any other rule, OperationSpecified included, becomes None, so the row
				// adds nothing here. The specific-BOM case is handled separately in Execute,
				// through the activity's own material settings.
				materialOptions = ((bomActionRule != 0) ? ((bomActionRule == Dorvetec.DorvetecEnums.BOMActionRules.BillOfMaterials) ? Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterials : ((bomActionRule != Dorvetec.DorvetecEnums.BOMActionRules.BillOfMaterialsGroup) ? Dorvetec.DorvetecEnums.MaterialOptions.None : Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterialsGroup)) : Dorvetec.DorvetecEnums.MaterialOptions.Material);
			}
			else
			{
				materialOptions = (Dorvetec.DorvetecEnums.MaterialOptions)consumptionValue;
			}
			// None covers both an explicit None and BOM rules that have no mapping, so such
			// settings add no requirement.
			if (materialOptions == Dorvetec.DorvetecEnums.MaterialOptions.None)
			{
				return;
			}
			// The single material is resolved for Material, and for BillOfMaterials when the BOM
			// group slot is empty or the BOM name condition fails. In both cases the material name
			// must be set; otherwise material stays null.
			InventoryElementRunSpace material = ((materialOptions == Dorvetec.DorvetecEnums.MaterialOptions.Material || (materialOptions == Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterials && (!bomGroupNamePropertyInstance.HasValue() || !bomNamePropertyInstance.TestCondition(token, token.ParentObjectRunSpace2, rowIndex)))) && materialNamePropertyInstance.HasValue()) ? ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(token, materialNamePropertyInstance, rowIndex, false, false) : null;
			// The BOM and the BOM group are resolved only for their own option and only when their
			// name slot is set, so an empty name leaves them null and adds nothing below.
			BillOfMaterialsRunSpace billOfMaterials = (materialOptions == Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterials && bomNamePropertyInstance.HasValue()) ? ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsRunSpace, ObjectReferenceProperty>(token, bomNamePropertyInstance, rowIndex, false, false) : null;
			BillOfMaterialsGroupRunSpace billOfMaterialsGroup = (materialOptions == Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterialsGroup && bomGroupNamePropertyInstance.HasValue()) ? ElementResolver.ResolveSpecificElementProperty<BillOfMaterialsGroupRunSpace, ObjectReferenceProperty>(token, bomGroupNamePropertyInstance, rowIndex, false, false) : null;
			// An empty site-type slot means None, which makes the switch below yield a null site.
			Dorvetec.DorvetecEnums.InventorySiteType inventorySiteType = inventorySiteTypePropertyInstance.HasValue() ? ((Dorvetec.DorvetecEnums.InventorySiteType)inventorySiteTypePropertyInstance.EvaluateEnum(token, token.ParentObjectRunSpace2, rowIndex)) : Dorvetec.DorvetecEnums.InventorySiteType.None;
			BreakpointRunSpace site = inventorySiteType switch
			{
				Dorvetec.DorvetecEnums.InventorySiteType.AssociatedObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(token, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, rowIndex, false, false), 
				Dorvetec.DorvetecEnums.InventorySiteType.ParentObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(token, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, rowIndex, false, false), 
				Dorvetec.DorvetecEnums.InventorySiteType.SpecificObject => ElementResolver.ResolveElementOfType<BreakpointRunSpace, ObjectNameProperty>(token, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, rowIndex, false, false), 
				_ => null, 
			};
			// An empty quantity slot gives 0, and AddStockRequirement then rejects any requirement
			// that uses this value directly.
			double quantity = quantityPropertyInstance.HasValue() ? (double)quantityPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex) : 0.0;
			// An empty lot slot gives an empty string, which the trace shows as unspecified.
			string lotID = lotIDPropertyInstance.HasValue() ? lotIDPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex).ToString() : string.Empty;
			// Any value above zero turns cost recording on; for example 1 gives true and 0 gives
			// false.
			bool recordMaterialCost = (double)recordMaterialCostPropertyInstance.Evaluate(token, token.ParentObjectRunSpace2, rowIndex) > 0.0;
			// The process reference and its resolved ProcessFlow are both passed through, so each
			// requirement carries the setting as well as the instance.
			ObjectReferenceProperty onConsumedProcess = onConsumedProcessPropertyInstance.HasValue() ? ((ObjectReferenceProperty)onConsumedProcessPropertyInstance.GetElementAt(token, token.ParentObjectRunSpace2, rowIndex)) : null;
			ProcessFlow onConsumedProcessInstance = onConsumedProcessPropertyInstance.HasValue() ? ElementResolver.ResolveSpecificElementProperty<ProcessFlow, ObjectReferenceProperty>(token, onConsumedProcessPropertyInstance, rowIndex, false, false) : null;
			switch (materialOptions)
			{
			case Dorvetec.DorvetecEnums.MaterialOptions.Material:
				AddStockRequirement(token, ownerObject, stockConsumptionRequest, material, site, null, null, lotID, quantity, recordMaterialCost, onConsumedProcess, onConsumedProcessInstance, rowIndex);
				break;
			case Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterials:
			{
				if (billOfMaterials != null)
				{
					// The BOM is stored as a group allocation with no BOM group, with one line for
					// its default entry, and each accepted component becomes a piece of that line.
					Allocation.AllocationLine allocationRequest = stockConsumptionRequest.CreateGroupAllocation(rowIndex, token, ownerObject, null, lotID).AddLine(billOfMaterials.GetDefaultEntry());
					ReadOnlyList<ComponentRequirement>.ItemEnumerator components = billOfMaterials.Boms.A();
					try
					{
						while (components.MoveNext())
						{
							ComponentRequirement component = components.Hyi;
							// Proportional components scale with the row quantity, while others
							// use their own amount. For example, a proportional component of 2
							// with a quantity of 5 asks for 10, and a fixed component of 2 asks
							// for 2.
							if (AddStockRequirement(token, ownerObject, stockConsumptionRequest, component.GetSourceRunSpace(), component.SiteRunSpace, billOfMaterials.GetDefaultEntry(), component, lotID, (component.GetQuantityType() == Dorvetec.DorvetecEnums.ComponentQuantityType.Proportional) ? (component.GetQuantity() * quantity) : component.GetQuantity(), recordMaterialCost, onConsumedProcess, onConsumedProcessInstance, rowIndex) is StockRequirement requirement)
							{
								allocationRequest.AddPiece(requirement);
							}
						}
					}
					finally
					{
						// The enumerator is disposed even if adding a requirement throws.
						components.Dispose();
					}
				}
				// When the material was resolved for this option, each supplier link adds its
				// linked item at Item2 times the quantity; for example, a link of 2 with a
				// quantity of 3 asks for 6.
				if (material != null)
				{
					for (int i = 0; i < material.SupplierLinks.Count; i++)
					{
						AddStockRequirement(token, ownerObject, stockConsumptionRequest, material.SupplierLinks[i].Item1, site, null, null, lotID, material.SupplierLinks[i].Item2 * quantity, recordMaterialCost, onConsumedProcess, onConsumedProcessInstance, rowIndex);
					}
				}
				break;
			}
			case Dorvetec.DorvetecEnums.MaterialOptions.BillOfMaterialsGroup:
			{
				// A missing BOM group adds nothing for this row.
				if (billOfMaterialsGroup == null)
				{
					break;
				}
				// One group allocation per row holds one line per quantity-range group, and each
				// line collects the pieces for that group's components.
				BomGroupAllocation groupAllocation = stockConsumptionRequest.CreateGroupAllocation(rowIndex, token, ownerObject, billOfMaterialsGroup, lotID);
				using ReadOnlyList<QuantityRangeRequirement>.ItemEnumerator groups = billOfMaterialsGroup.Groups.A();
				while (groups.MoveNext())
				{
					QuantityRangeRequirement group = groups.Hyi;
					Allocation.AllocationLine groupRequest = groupAllocation.AddLine(group);
					ReadOnlyList<ComponentRequirement>.ItemEnumerator groupComponents = group.Component.Boms.A();
					try
					{
						while (groupComponents.MoveNext())
						{
							ComponentRequirement groupComponent = groupComponents.Hyi;
							// Quantities scale as in the BOM case, and the group is passed so that
							// the requirement and its trace can name it.
							if (AddStockRequirement(token, ownerObject, stockConsumptionRequest, groupComponent.GetSourceRunSpace(), groupComponent.SiteRunSpace, group, groupComponent, lotID, (groupComponent.GetQuantityType() == Dorvetec.DorvetecEnums.ComponentQuantityType.Proportional) ? (groupComponent.GetQuantity() * quantity) : groupComponent.GetQuantity(), recordMaterialCost, onConsumedProcess, onConsumedProcessInstance, rowIndex) is StockRequirement groupRequirement)
							{
								groupRequest.AddPiece(groupRequirement);
							}
						}
					}
					finally
					{
						groupComponents.Dispose();
					}
				}
				break;
			}
			}
		}

		private static StockRequirement AddStockRequirement(TokenRunSpace tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, AllocationBatch stockConsumptionRequest, InventoryElementRunSpace material, BreakpointRunSpace site, QuantityRangeRequirement bomGroup, ComponentRequirement component, string lotID, double quantity, bool recordMaterialCost, ObjectReferenceProperty onConsumedProcess, ProcessFlow onConsumedProcessInstance, int rowIndex)
		{
			// A zero or negative quantity adds nothing; when tracing is on, the call writes a
			// trace line describing the skipped request, with placeholders for any missing parts.
			if (quantity <= 0.0)
			{
				if (tokenRunSpace.TraceFlag)
				{
					tokenRunSpace.traceMethod(tokenRunSpace, ExperimentPhase.Member0, string.Format(ResourceStrings.aRe(), ownerObjectRunSpace.HierarchicalName, quantity, (material != null) ? material.HierarchicalName : "<none>", string.IsNullOrEmpty(lotID) ? "<unspecified>" : lotID, (site != null) ? site.HierarchicalName : "<none>", string.IsNullOrEmpty(component?.GetComponentName()) ? "<unspecified>" : component?.GetComponentName(), component?.GetComponent()?.HierarchicalName ?? "<none>", bomGroup?.GetBomGroupRunSpace()?.HierarchicalName ?? "<none>"));
				}
				return null;
			}
			// A null material, or a material that yields no stock buffer at this site, also adds
			// nothing and returns null.
			StockBuffer stockBuffer = material?.ResolveRunLogic(tokenRunSpace, site);
			if (stockBuffer != null)
			{
				// The requirement returned by the batch is passed back so that BOM callers can
				// attach it as a piece of their allocation line.
				return stockConsumptionRequest.AddAllocation(stockBuffer, bomGroup, component, lotID, quantity, recordMaterialCost, onConsumedProcess, onConsumedProcessInstance, rowIndex);
			}
			return null;
		}
	}
}
