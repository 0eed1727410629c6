/*
 * Runs one inventory element during a simulation by wrapping a StockBuffer built over three state
 * run spaces. Initialize configures that buffer from the InventoryElement3 definition, receives
 * the starting stock, validates the three stock levels, takes the status color and collects
 * supplier links; its start flag only resets the buffer's statistics. Other run spaces register
 * connections keyed by the StockRunSpace of their stock logic, and ResolveRunLogic looks them up
 * by breakpoint. Activation and level values are evaluated lazily into nullable caches, which
 * Clear empties together with the buffer, connections and supplier links.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using System.Drawing;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using ObjectReferenceProperty = App.Elements.ObjectReferenceProperty;
using App.Storage;
using App.Tokens;
using AutoCompleteProviders;
using Logs;
using Parsing;
using Resources;
namespace App.Inventory
{
	internal class InventoryElementRunSpace : ElementRunSpace
	{
		/// <summary>
		/// Created once in the constructor; Clear resets this same buffer rather than replacing it.
		/// </summary>
		private StockBuffer runLogic;
		/// <summary>
		/// Exposed through SupplierLinks and built from supplierLinkList by ItemSetFactory.A in the
		/// constructor. Entries are added to the list only in Initialize and removed only in Clear.
		/// </summary>
		private readonly ReadOnlyList<(InventoryElementRunSpace Supplier, System.Double Quantity)> supplierLinks;
		private System.Drawing.Color statusColor;
		private readonly InventoryElement3 inventoryElement;
		/// <summary>
		/// A null value in these four caches means the rule or level has not been evaluated since
		/// construction or the last Clear.
		/// </summary>
		private System.Nullable<System.Boolean> isActive;
		private System.Nullable<System.Double> reorderLevel;
		private System.Nullable<System.Double> safetyStockLevel;
		private System.Nullable<System.Double> maximumStockLevel;
		private readonly List<(InventoryElementRunSpace Supplier, System.Double Quantity)> supplierLinkList = new List<(InventoryElementRunSpace Supplier, System.Double Quantity)>();
		/// <summary>
		/// Holds at most one connection per StockRunSpace. RegisterConnection reports a second one
		/// for the same key and keeps the first.
		/// </summary>
		private readonly Dictionary<BreakpointRunSpace, InventoryElementRunSpace2> connections = new Dictionary<BreakpointRunSpace, InventoryElementRunSpace2>();
		#region __Properties__
		/// <summary>
		/// The three ports are read by position from StateRunSpaces: input at 0, output at 1, the
		/// requirement queue at 2. A different order breaks these casts.
		/// </summary>
		public DoubleState GetInputPort()
		{
			return (DoubleState)StateRunSpaces[0];
		}
		public DoubleState GetOutputPort()
		{
			return (DoubleState)StateRunSpaces[1];
		}
		public QueueState<StockRequirement> GetResourceBinding()
		{
			return (QueueState<StockRequirement>)StateRunSpaces[2];
		}
		/// <summary>
		/// The activation rule is evaluated once, for this run space and its parent object. Later
		/// calls return the cached result until Clear sets it back to null.
		/// </summary>
		public System.Boolean IsActive()
		{
			if (!isActive.HasValue)
			{
				isActive = ((InventoryElement3)Definition).GetActivationRule().A(this, ParentObjectRunSpace2);
			}
			return isActive.Value;
		}
		public StockBuffer GetRunLogic()
		{
			return runLogic;
		}
		private void SetRunLogic(StockBuffer value)
		{
			runLogic = value;
		}
		/// <summary>
		/// When IsActive is false, the run space's own buffer is returned. Otherwise the buffer of
		/// the connection registered for the breakpoint is returned. If none is found, including
		/// when breakpoint is null, an error naming this element and the breakpoint is reported and
		/// null is returned, so callers must handle null.
		/// </summary>
		public StockBuffer ResolveRunLogic(IRunSpaceContext runSpaceContext, BreakpointRunSpace breakpoint)
		{
			if (!IsActive())
			{
				return GetRunLogic();
			}
			InventoryElementRunSpace2 connection = this.FindConnection(breakpoint);
			if (connection == null)
			{
				IRunSpaceContext context = runSpaceContext;
				System.String format = ResourceStrings.lJ();
				System.String name = HierarchicalName;
				System.String breakpointName = breakpoint != null ? breakpoint.HierarchicalName : null;
				if (breakpointName == null)
				{
					breakpointName = "<none>";
				}
				ErrorReporter.Report(context, System.String.Format(format, name, breakpointName));
			}
			else
			{
				return connection.InventoryLogic();
			}
			return null;
		}
		/// <summary>
		/// The null check is needed because Dictionary.TryGetValue throws ArgumentNullException for
		/// a null key. A missing key also yields null.
		/// </summary>
		internal InventoryElementRunSpace2 FindConnection(BreakpointRunSpace breakpoint)
		{
			if (breakpoint == null)
			{
				return null;
			}
			InventoryElementRunSpace2 connection;
			if (connections.TryGetValue(breakpoint, out connection))
			{
				return connection;
			}
			return null;
		}
		/// <summary>
		/// A connection whose stock logic has no StockRunSpace is ignored. Otherwise it is reported
		/// when IsActive is false and stored when it is true. A duplicate key is reported with both
		/// connection names, and the entry already stored is kept.
		/// </summary>
		internal void RegisterConnection(InventoryElementRunSpace2 connection)
		{
			if (connection.InventoryLogic().StockRunSpace != null)
			{
				if (!IsActive())
				{
					ErrorReporter.Report(connection, System.String.Format(ResourceStrings.li(), HierarchicalName, connection.InventoryLogic().StockRunSpace.HierarchicalName));
				}
				else
				{
					InventoryElementRunSpace2 existing;
					if (connections.TryGetValue(connection.InventoryLogic().StockRunSpace, out existing))
					{
						ErrorReporter.Report(connection, System.String.Format(ResourceStrings.lI(), HierarchicalName, connection.InventoryLogic().StockRunSpace.HierarchicalName, connection.HierarchicalName, existing.HierarchicalName));
					}
					else
					{
						connections.Add(connection.InventoryLogic().StockRunSpace, connection);
					}
				}
			}
		}
		public ReadOnlyList<(InventoryElementRunSpace Supplier, System.Double Quantity)> SupplierLinks
		{
			get
			{
				return supplierLinks;
			}
		}
		/// <summary>
		/// The value is cached before it is checked. A NaN or negative result, such as -2, is
		/// reported with the property's bD() text but stays cached and is returned as -2 if
		/// reporting returns.
		/// </summary>
		public System.Double GetReorderLevel()
		{
			if (!reorderLevel.HasValue)
			{
				reorderLevel = (System.Double)inventoryElement.GetReorderLevel().F(this, ParentObjectRunSpace2);
				if ((System.Double.IsNaN(reorderLevel.Value)) || (reorderLevel.Value < 0.0))
				{
					ErrorReporter.Report(this, System.String.Format(ResourceStrings.Mc(), reorderLevel.Value, inventoryElement.GetReorderLevel().bD()));
				}
			}
			return reorderLevel.Value;
		}
		/// <summary>
		/// Same lazy evaluate, cache and validate pattern as GetReorderLevel, applied to the safety
		/// stock property.
		/// </summary>
		public System.Double GetSafetyStockLevel()
		{
			if (!safetyStockLevel.HasValue)
			{
				safetyStockLevel = (System.Double)inventoryElement.GetSafetyStock().F(this, ParentObjectRunSpace2);
				if ((System.Double.IsNaN(safetyStockLevel.Value)) || (safetyStockLevel.Value < 0.0))
				{
					ErrorReporter.Report(this, System.String.Format(ResourceStrings.Mc(), safetyStockLevel.Value, inventoryElement.GetSafetyStock().bD()));
				}
			}
			return safetyStockLevel.Value;
		}
		/// <summary>
		/// Same pattern again for the maximum level. None of the three getters compares one level
		/// against another.
		/// </summary>
		public System.Double GetMaximumStockLevel()
		{
			if (!maximumStockLevel.HasValue)
			{
				maximumStockLevel = (System.Double)inventoryElement.GetMaximumLevel().F(this, ParentObjectRunSpace2);
				if ((System.Double.IsNaN(maximumStockLevel.Value)) || (maximumStockLevel.Value < 0.0))
				{
					ErrorReporter.Report(this, System.String.Format(ResourceStrings.Mc(), maximumStockLevel.Value, inventoryElement.GetMaximumLevel().bD()));
				}
			}
			return maximumStockLevel.Value;
		}
		public System.Drawing.Color GetStatusColor()
		{
			return statusColor;
		}
		private void SetStatusColor(System.Drawing.Color value)
		{
			statusColor = value;
		}
		#endregion
		/// <summary>
		/// The base constructor runs before this body, so StateRunSpaces must already hold the
		/// three port states when the StockBuffer is built here.
		/// </summary>
		public InventoryElementRunSpace(ObjectRunSpace parent, SimulationRun run, Element element) : base(parent, run, element)
		{
			inventoryElement = (InventoryElement3)element;
			this.SetRunLogic(new StockBuffer(this, GetInputPort(), GetOutputPort(), GetResourceBinding()));
			supplierLinks = ItemSetFactory.A(supplierLinkList);
		}
		/// <summary>
		/// Both flags can be true in one call. The initialize part rebuilds configuration and
		/// supplier links; the start part only resets the buffer's statistics.
		/// </summary>
		public override void Initialize(System.Boolean initialize, System.Boolean start)
		{
			base.Initialize(initialize, start);
			if (initialize)
			{
				System.Int32 count;
				if (!IsActive())
				{
					InventoryReviewPeriod reviewPeriod = (InventoryReviewPeriod)inventoryElement.GetReviewPeriod().GetEnumValue(this, ParentObjectRunSpace2);
					// A timer is resolved only for the Timer review period. Continuous review also
					// skips the order policy and uses PolicyBinding.Empty.
					TimerTask reviewTimer = reviewPeriod == InventoryReviewPeriod.Timer ? ElementResolver.ResolveSpecificElement<TimerTask>(this, inventoryElement.GetReviewSchedule(), false, false) : null;
					PolicyBinding policy = reviewPeriod != InventoryReviewPeriod.Continuous ? PolicyBinding.Create(this, inventoryElement.GetOrderPolicy()) : PolicyBinding.Empty;
					AllowBackorderPolicy backorderPolicy = (AllowBackorderPolicy)inventoryElement.GetBackorderPolicy().GetEnumValue(this, ParentObjectRunSpace2);
					GetRunLogic().Initialize(this, (BreakpointRunSpace)null, reviewPeriod, reviewTimer, policy, inventoryElement.GetInitialLevel().A(this, ParentObjectRunSpace2), inventoryElement.GetReplenishmentSource(), (QueueRanking)inventoryElement.GetQueueRanking().GetEnumValue(this, ParentObjectRunSpace2), inventoryElement.GetBackorderLimit(), inventoryElement.GetShortageCost(), inventoryElement.GetHoldingCost(), inventoryElement.GetReorderQuantity(), backorderPolicy, inventoryElement.GetLeadTime(), inventoryElement.GetReplenishmentTarget(), inventoryElement.GetIssueCost(), inventoryElement.GetReturnSource(), inventoryElement.GetInitialBacklog().A(this, ParentObjectRunSpace2));
					// The initial stock is received as one unlabeled receipt, then one receipt per
					// line item row. For example, an initial stock of 10 and rows of 5 and 3 give
					// three ReceiveStock calls, with 10, 5 and 3.
					GetRunLogic().ReceiveStock((TokenRunSpace)null, ParentObjectRunSpace2, (System.Double)inventoryElement.GetInitialStock().F(this, ParentObjectRunSpace2), System.String.Empty, System.String.Empty, System.String.Empty, 0, System.String.Empty, System.String.Empty, System.String.Empty, false, true);
					count = inventoryElement.GetLineItems().A(this, ParentObjectRunSpace2, this);
					for (System.Int32 row = 0; row < count; row++)
					{
						// using var disposes each row cursor at the end of its loop iteration.
						// Slot 0 of the row supplies the quantity and slot 1 the label.
						using var cursor = inventoryElement.GetLineItems().A(row, this, ParentObjectRunSpace2, this, DefinitionKind.CRg);
						System.Double quantity = (System.Double)cursor.GetSlot<ExpressionProperty>(0).Evaluate(this, ParentObjectRunSpace2, row);
						System.String label = (System.String)cursor.GetSlot<ExpressionProperty>(1).Evaluate(this, ParentObjectRunSpace2, row);
						GetRunLogic().ReceiveStock((TokenRunSpace)null, ParentObjectRunSpace2, quantity, label, System.String.Empty, System.String.Empty, 0, System.String.Empty, System.String.Empty, System.String.Empty, false, true);
					}
				}
				else
				{
					// In this branch the buffer is set to continuous review with no timer, policy,
					// sources or backorder settings. Only shortage cost, holding cost and reorder
					// quantity are passed, and no stock is received.
					GetRunLogic().Initialize(this, (BreakpointRunSpace)null, InventoryReviewPeriod.Continuous, (TimerTask)null, PolicyBinding.Empty, false, (ObjectReferenceProperty)null, default(QueueRanking), (ExpressionProperty)null, inventoryElement.GetShortageCost(), inventoryElement.GetHoldingCost(), inventoryElement.GetReorderQuantity(), default(AllowBackorderPolicy), (ExpressionProperty)null, (ObjectReferenceProperty)null, (ExpressionProperty)null, (ObjectReferenceProperty)null, false);
				}
				// Calling the getters here evaluates and validates the three levels during
				// initialize, so invalid values are reported before the run rather than at first
				// use.
				reorderLevel = GetReorderLevel();
				safetyStockLevel = GetSafetyStockLevel();
				maximumStockLevel = GetMaximumStockLevel();
				// The status color is taken once per initialize; it is not re-evaluated while the
				// run goes on.
				SetStatusColor(inventoryElement.GetReportingRules().A(this, ParentObjectRunSpace2));
				// Each item record row names another inventory run space in slot 0 and a quantity
				// in slot 1. Rows whose reference does not resolve are skipped. The list is
				// emptied only by Clear, so each initialize appends to whatever is already there.
				count = inventoryElement.GetItemRecords().A(this, ParentObjectRunSpace2, this);
				for (System.Int32 row = 0; row < count; row++)
				{
					using var cursor = inventoryElement.GetItemRecords().A(row, this, ParentObjectRunSpace2, this, DefinitionKind.CRg);
					InventoryElementRunSpace supplier = ElementResolver.ResolveSpecificElementProperty<InventoryElementRunSpace, ObjectReferenceProperty>(this, cursor.GetSlot<ObjectReferenceProperty>(0), row, false, false);
					if (supplier != null)
					{
						System.Double quantity = (System.Double)cursor.GetSlot<NumericProperty>(1).Evaluate(this, ParentObjectRunSpace2, row);
						supplierLinkList.Add((Supplier: supplier, Quantity: quantity));
					}
				}
			}
			if (start)
			{
				// Statistics are reset on start whether or not the initialize part ran in the same
				// call.
				GetRunLogic().ResetStatistics();
			}
		}
		/// <summary>
		/// Nothing is reported unless IsReportable is true. Every value comes from the buffer, with
		/// counts cast to double, and the base class adds its own statistics last.
		/// </summary>
		public override void GetReportedStatistics(IStatisticsArchive archive)
		{
			if (IsReportable())
			{
				archive.ReportStatistic(QueueStatisticNames.bjA, StatisticGroup.bjH, StatisticSubject.bJF, this, GetRunLogic().AverageOnHand, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjA, StatisticGroup.bjI, StatisticSubject.bJF, this, GetRunLogic().PeakLevel, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjA, StatisticGroup.bjh, StatisticSubject.bJF, this, GetRunLogic().TroughLevel, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjB, StatisticGroup.bjj, StatisticSubject.bJF, this, GetRunLogic().TotalReceived, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bja, StatisticGroup.bjj, StatisticSubject.bJF, this, GetRunLogic().TotalWithdrawn, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjd, StatisticGroup.bjL, StatisticSubject.bJF, this, (System.Double)GetRunLogic().FillCycleCount, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjd, StatisticGroup.bjj, StatisticSubject.bJF, this, GetRunLogic().FillCycleExposure, null, StatisticFlag.Member1, UnitType.Time);
				archive.ReportStatistic(QueueStatisticNames.bjd, StatisticGroup.bjk, StatisticSubject.bJF, this, GetRunLogic().FillCycleRate, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjd, StatisticGroup.bjH, StatisticSubject.bJF, this, GetRunLogic().AverageFillCycleTime, null, StatisticFlag.Member1, UnitType.Time);
				archive.ReportStatistic(QueueStatisticNames.bjb, StatisticGroup.bjH, StatisticSubject.bJI, this, GetRunLogic().TimeAverageDemand, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjb, StatisticGroup.bjI, StatisticSubject.bJI, this, GetRunLogic().FulfilledDemand, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjb, StatisticGroup.bjh, StatisticSubject.bJI, this, GetRunLogic().FulfillmentFloor, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjE, StatisticGroup.bjj, StatisticSubject.bJI, this, (System.Double)GetRunLogic().ReceivedOrderCount, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bje, StatisticGroup.bjj, StatisticSubject.bJI, this, GetRunLogic().ReceivedQuantity, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjG, StatisticGroup.bjk, StatisticSubject.bJI, this, GetRunLogic().ImmediateFillPercent, null, StatisticFlag.Member1, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjg, StatisticGroup.bjk, StatisticSubject.bJI, this, GetRunLogic().BackorderFillPercent, null, StatisticFlag.Member1, UnitType.Unspecified);
				// The flag is 1 only when the count or cost is positive. For example, zero
				// backordered orders give flag 0 for both the backorder count and the backorder
				// quantity.
				StatisticFlag flag = GetRunLogic().BackorderedOrderCount > 0 ? (StatisticFlag)1 : (StatisticFlag)0;
				archive.ReportStatistic(QueueStatisticNames.bJR, StatisticGroup.bjj, StatisticSubject.bJI, this, (System.Double)GetRunLogic().BackorderedOrderCount, null, flag, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjF, StatisticGroup.bjj, StatisticSubject.bJI, this, GetRunLogic().BackorderedQuantity, null, flag, UnitType.Unspecified);
				flag = GetRunLogic().AllocatedOrderCount > 0 ? (StatisticFlag)1 : (StatisticFlag)0;
				archive.ReportStatistic(QueueStatisticNames.bJr, StatisticGroup.bjj, StatisticSubject.bJI, this, (System.Double)GetRunLogic().AllocatedOrderCount, null, flag, UnitType.Unspecified);
				archive.ReportStatistic(QueueStatisticNames.bjf, StatisticGroup.bjj, StatisticSubject.bJI, this, GetRunLogic().AllocatedQuantity, null, flag, UnitType.Unspecified);
				flag = GetRunLogic().AccruedCost > 0.0 ? (StatisticFlag)1 : (StatisticFlag)0;
				// The statistic name depends on IsMaterialCostReported; when it is false, the
				// literal "MaterialCostCharged" is used.
				archive.ReportStatistic(GetRunSpaceContext().IsMaterialCostReported() ? QueueStatisticNames.bJx : "MaterialCostCharged", StatisticGroup.bjj, StatisticSubject.bJf, this, GetRunLogic().AccruedCost, null, flag, UnitType.Currency);
				base.GetReportedStatistics(archive);
			}
		}
		/// <summary>
		/// Resets the cached activation rule, stock logic, connections and supplier links so the
		/// next initialize rebuilds them. The cached level values are also reset, so initialize
		/// re-reads and validates them.
		/// </summary>
		public override void Clear(ResultKind kind)
		{
			isActive = default(System.Nullable<System.Boolean>);
			reorderLevel = default(System.Nullable<System.Double>);
			safetyStockLevel = default(System.Nullable<System.Double>);
			maximumStockLevel = default(System.Nullable<System.Double>);
			// The buffer is reset in place, so it keeps the three ports it was given in the
			// constructor.
			GetRunLogic().Reset();
			connections.Clear();
			supplierLinkList.Clear();
			// The base class is cleared after this run space's own state.
			base.Clear(kind);
		}
	}

}
