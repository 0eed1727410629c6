/*
 * Describes one inventory element in a model definition. It holds typed references to 24 entries
 * of the inherited propertyGroup and hands them to a run-time InventoryElementRunSpace.
 * BindPropertyInstanceReferences fills every field by position, starting after the base class has
 * taken its own slots. CreateElementRunSpace builds the run-time object, which reads these
 * references through the public getters during a run. LoadOldDefaultValuesForLoadFrom adjusts one
 * holding-cost default for older load contexts before the base load logic runs.
 */
using System;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.Properties;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
namespace App.Inventory
{
	/// <summary>
	/// Each field is set only through its private setter, called from
	/// BindPropertyInstanceReferences. Outside code can read the references but cannot replace
	/// them.
	/// </summary>
	internal class InventoryElement3 : Element
	{
		/// <summary>
		/// Several fields share a type: seven ExpressionProperty, four ObjectReferenceProperty, and
		/// three each of BooleanProperty, NumericProperty and EnumPropertyItem. Swapping two slots
		/// of the same type would pass the casts and silently bind the wrong property.
		/// </summary>
		private BooleanProperty activationRule;
		private ExpressionProperty initialStock;
		private RepeatGroup lineItems;
		private EnumPropertyItem reviewPeriod;
		private ObjectReferenceProperty reviewSchedule;
		private ReplenishmentPolicyInstance orderPolicy;
		private BooleanProperty initialLevel;
		private ObjectReferenceProperty replenishmentSource;
		private RepeatGroup itemRecords;
		private NumericProperty reorderLevel;
		private NumericProperty safetyStock;
		private NumericProperty maximumLevel;
		private ExpressionProperty reorderQuantity;
		private EnumPropertyItem queueRanking;
		private ExpressionProperty backorderLimit;
		private ExpressionProperty shortageCost;
		private ExpressionProperty holdingCost;
		private EnumPropertyItem backorderPolicy;
		private ExpressionProperty leadTime;
		private ObjectReferenceProperty replenishmentTarget;
		private ExpressionProperty issueCost;
		private ObjectReferenceProperty returnSource;
		private BooleanProperty initialBacklog;
		/// <summary>
		/// The run space calls A on this source during each initialize and stores the returned
		/// color as its status color.
		/// </summary>
		private IRideLogItemColorSource reportingRules;
		#region __Properties__
		/// <summary>
		/// These getters return whatever BindPropertyInstanceReferences stored. Before binding has
		/// run they return null, because the constructor sets none of the fields.
		/// </summary>
		public BooleanProperty GetActivationRule()
		{
			return activationRule;
		}
		private void SetActivationRule(BooleanProperty value)
		{
			activationRule = value;
		}
		public ExpressionProperty GetInitialStock()
		{
			return initialStock;
		}
		private void SetInitialStock(ExpressionProperty value)
		{
			initialStock = value;
		}
		public RepeatGroup GetLineItems()
		{
			return lineItems;
		}
		private void SetLineItems(RepeatGroup value)
		{
			lineItems = value;
		}
		public EnumPropertyItem GetReviewPeriod()
		{
			return reviewPeriod;
		}
		private void SetReviewPeriod(EnumPropertyItem value)
		{
			reviewPeriod = value;
		}
		public ObjectReferenceProperty GetReviewSchedule()
		{
			return reviewSchedule;
		}
		private void SetReviewSchedule(ObjectReferenceProperty value)
		{
			reviewSchedule = value;
		}
		public ReplenishmentPolicyInstance GetOrderPolicy()
		{
			return orderPolicy;
		}
		private void SetOrderPolicy(ReplenishmentPolicyInstance value)
		{
			orderPolicy = value;
		}
		public BooleanProperty GetInitialLevel()
		{
			return initialLevel;
		}
		private void SetInitialLevel(BooleanProperty value)
		{
			initialLevel = value;
		}
		public ObjectReferenceProperty GetReplenishmentSource()
		{
			return replenishmentSource;
		}
		private void SetReplenishmentSource(ObjectReferenceProperty value)
		{
			replenishmentSource = value;
		}
		public RepeatGroup GetItemRecords()
		{
			return itemRecords;
		}
		private void SetItemRecords(RepeatGroup value)
		{
			itemRecords = value;
		}
		public NumericProperty GetReorderLevel()
		{
			return reorderLevel;
		}
		private void SetReorderLevel(NumericProperty value)
		{
			reorderLevel = value;
		}
		public NumericProperty GetSafetyStock()
		{
			return safetyStock;
		}
		private void SetSafetyStock(NumericProperty value)
		{
			safetyStock = value;
		}
		public NumericProperty GetMaximumLevel()
		{
			return maximumLevel;
		}
		private void SetMaximumLevel(NumericProperty value)
		{
			maximumLevel = value;
		}
		public ExpressionProperty GetReorderQuantity()
		{
			return reorderQuantity;
		}
		private void SetReorderQuantity(ExpressionProperty value)
		{
			reorderQuantity = value;
		}
		public EnumPropertyItem GetQueueRanking()
		{
			return queueRanking;
		}
		private void SetQueueRanking(EnumPropertyItem value)
		{
			queueRanking = value;
		}
		public ExpressionProperty GetBackorderLimit()
		{
			return backorderLimit;
		}
		private void SetBackorderLimit(ExpressionProperty value)
		{
			backorderLimit = value;
		}
		public ExpressionProperty GetShortageCost()
		{
			return shortageCost;
		}
		private void SetShortageCost(ExpressionProperty value)
		{
			shortageCost = value;
		}
		public ExpressionProperty GetHoldingCost()
		{
			return holdingCost;
		}
		private void SetHoldingCost(ExpressionProperty value)
		{
			holdingCost = value;
		}
		public EnumPropertyItem GetBackorderPolicy()
		{
			return backorderPolicy;
		}
		private void SetBackorderPolicy(EnumPropertyItem value)
		{
			backorderPolicy = value;
		}
		public ExpressionProperty GetLeadTime()
		{
			return leadTime;
		}
		private void SetLeadTime(ExpressionProperty value)
		{
			leadTime = value;
		}
		public ObjectReferenceProperty GetReplenishmentTarget()
		{
			return replenishmentTarget;
		}
		private void SetReplenishmentTarget(ObjectReferenceProperty value)
		{
			replenishmentTarget = value;
		}
		public ExpressionProperty GetIssueCost()
		{
			return issueCost;
		}
		private void SetIssueCost(ExpressionProperty value)
		{
			issueCost = value;
		}
		public ObjectReferenceProperty GetReturnSource()
		{
			return returnSource;
		}
		private void SetReturnSource(ObjectReferenceProperty value)
		{
			returnSource = value;
		}
		public BooleanProperty GetInitialBacklog()
		{
			return initialBacklog;
		}
		private void SetInitialBacklog(BooleanProperty value)
		{
			initialBacklog = value;
		}
		public IRideLogItemColorSource GetReportingRules()
		{
			return reportingRules;
		}
		private void SetReportingRules(IRideLogItemColorSource value)
		{
			reportingRules = value;
		}
		#endregion
		/// <summary>
		/// The body is empty. The property references come later from
		/// BindPropertyInstanceReferences, not from the constructor.
		/// </summary>
		public InventoryElement3(MaterialElement definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) : base(definition, name, scope)
		{
		}
		/// <summary>
		/// Binding is positional. For example, if the base returns 5, activationRule reads slot 5,
		/// initialStock reads slot 6, and so on through reportingRules at slot 28, and 29 is
		/// returned.
		/// </summary>
		protected override System.Int32 BindPropertyInstanceReferences(System.Int32 index)
		{
			// The base call must come first: it consumes the inherited slots and returns the first
			// index that belongs to this class.
			index = base.BindPropertyInstanceReferences(index);
			// A slot whose object is not of the cast type raises InvalidCastException. The slot
			// order and the field types must therefore change together.
			this.SetActivationRule((BooleanProperty)propertyGroup[index++]);
			this.SetInitialStock((ExpressionProperty)propertyGroup[index++]);
			this.SetLineItems((RepeatGroup)propertyGroup[index++]);
			this.SetReviewPeriod((EnumPropertyItem)propertyGroup[index++]);
			this.SetReviewSchedule((ObjectReferenceProperty)propertyGroup[index++]);
			this.SetOrderPolicy((ReplenishmentPolicyInstance)propertyGroup[index++]);
			this.SetInitialLevel((BooleanProperty)propertyGroup[index++]);
			this.SetReplenishmentSource((ObjectReferenceProperty)propertyGroup[index++]);
			this.SetItemRecords((RepeatGroup)propertyGroup[index++]);
			this.SetReorderLevel((NumericProperty)propertyGroup[index++]);
			this.SetSafetyStock((NumericProperty)propertyGroup[index++]);
			this.SetMaximumLevel((NumericProperty)propertyGroup[index++]);
			this.SetReorderQuantity((ExpressionProperty)propertyGroup[index++]);
			this.SetQueueRanking((EnumPropertyItem)propertyGroup[index++]);
			this.SetBackorderLimit((ExpressionProperty)propertyGroup[index++]);
			this.SetShortageCost((ExpressionProperty)propertyGroup[index++]);
			this.SetHoldingCost((ExpressionProperty)propertyGroup[index++]);
			this.SetBackorderPolicy((EnumPropertyItem)propertyGroup[index++]);
			this.SetLeadTime((ExpressionProperty)propertyGroup[index++]);
			this.SetReplenishmentTarget((ObjectReferenceProperty)propertyGroup[index++]);
			this.SetIssueCost((ExpressionProperty)propertyGroup[index++]);
			this.SetReturnSource((ObjectReferenceProperty)propertyGroup[index++]);
			this.SetInitialBacklog((BooleanProperty)propertyGroup[index++]);
			this.SetReportingRules((IRideLogItemColorSource)propertyGroup[index++]);
			// Returning the advanced index lets a further subclass continue binding at the next
			// free slot.
			return index;
		}
		/// <summary>
		/// Each call builds a new run space for the given parent and run. That run space casts this
		/// element back to InventoryElement3 and reads its properties through the getters above.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, SimulationRun run)
		{
			return new InventoryElementRunSpace(parent, run, this);
		}
		/// <summary>
		/// Fixed icon slot for this element kind; it does not depend on any property value.
		/// </summary>
		public override System.Int32 IconIndex
		{
			get
			{
				return 3;
			}
		}
		/// <summary>
		/// When the load context's L() is below 184, HXJ of the holding cost property is set to the
		/// name of BooleanType.True, the string "True". The base class then loads its own old
		/// defaults. At 184 and above only the base call runs. The holding cost must already be
		/// bound here, or GetHoldingCost returns null and the assignment throws.
		/// </summary>
		public override void LoadOldDefaultValuesForLoadFrom(LoadContext context)
		{
			if (context.L() < 184)
			{
				GetHoldingCost().HXJ = Dorvetec.DorvetecEnums.BooleanType.True.ToString();
			}
			base.LoadOldDefaultValuesForLoadFrom(context);
		}
	}

}
