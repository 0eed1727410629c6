/*
 * Run-time side of an inventory element, with most of the work delegated to a `StockBuffer` built
 * in the constructor. The buffer is built over three state run spaces taken by position from
 * `StateRunSpaces`. `Initialize` resolves the stock source and the replenishment source and
 * evaluates the enum and Boolean settings. It then configures the buffer, seeds it once with the
 * order size, and registers this run space with the stock source. A reset clears only the buffer's
 * statistics. Reporting reads the buffer's running totals into a statistics archive, and `Clear`
 * resets the buffer before the base class clears its own results.
 */
namespace App.Inventory;
using System.Runtime.CompilerServices;
using AddInContexts;
using AddInRegistry;
using AgentModel;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.FunctionBases;
using App.Storage;
using Logs;
using Parsing;
using Dorvetec.DorvetecEnums;
internal
    class InventoryElementRunSpace2 : ElementRunSpace
{
    private StockBuffer inventoryLogic;
    public InventoryElementRunSpace2(  ObjectRunSpace parent,  SimulationRun run,  Element definition) : base(parent, run, definition)
    {
        // The constructor reads `StateRunSpaces` slots 0 to 2 through the port getters. Those
        // slots must already be populated by the base constructor, or the casts in the getters
        // fail.
        this.SetInventoryLogic(new StockBuffer(this, this.InputPort(), this.OutputPort(), this.ChildElements()));
    }
    public override void Initialize(bool initialize, bool reset)
    {
        // The base class initializes first, so the base state is ready before the buffer is
        // configured.
        base.Initialize(initialize, reset);
        if (initialize)
        {
            InventoryElement element = ( InventoryElement)Definition;
            // Resolution here does not report a failure. When no stock source resolves, the method
            // returns without any error. The buffer is left unconfigured, no stock is received and
            // no connection is registered, although a reset in the same call is also skipped.
            InventoryElementRunSpace stockSource = ElementResolver.ResolveSpecificElement<InventoryElementRunSpace>(this,  element.StockSource(), false, false);
            if (stockSource == null)
            {
                return;
            }
            BreakpointRunSpace replenishmentSource = ElementResolver.ResolveSpecificElement<BreakpointRunSpace>(this,  element.ReplenishmentSource(), false, false);
            if (replenishmentSource == null)
            {
                ErrorReporter.Report(this, string.Format(ResourceStrings.la(), stockSource.HierarchicalName, "<none>"));
                return;
            }
            InventoryReviewPeriod reviewPeriod = ( InventoryReviewPeriod)element.ReviewPeriod().GetEnumValue(this, ParentObjectRunSpace2);
            // A timer is looked up only when the review period is Timer. For every other review
            // period the buffer receives a null timer.
            TimerTask timer = (reviewPeriod == InventoryReviewPeriod.Timer ? ElementResolver.ResolveSpecificElement<TimerTask>(this,  element.ReviewInterval(), false, false) : null);
            // With a review period of None the buffer gets `PolicyBinding.Empty`, and the
            // review-schedule property is never read.
            PolicyBinding policy = (reviewPeriod != InventoryReviewPeriod.None ? PolicyBinding.Create(this,  element.ReviewSchedule()) : PolicyBinding.Empty);
            AllowBackorderPolicy backorderPolicy = ( AllowBackorderPolicy)element.BackorderPolicy().GetEnumValue(this, ParentObjectRunSpace2);
            // The stock source's definition is cast to `InventoryElement3`. Its initial backlog is
            // evaluated in the stock source's own context below, not in this element's context.
            InventoryElement3 sourceDefinition = ( InventoryElement3)stockSource.Definition;
            // Enums and the reorder-point flag are evaluated once here. The reorder source,
            // minimum, maximum, unit cost, backorder and shipment properties are passed as
            // unevaluated property objects, so the buffer decides when to evaluate them.
            this.InventoryLogic().Initialize(stockSource, replenishmentSource, reviewPeriod, timer, policy,  element.ReorderPoint().A(this, ParentObjectRunSpace2),  element.ReorderSource(), ( QueueRanking)element.QueueRanking().GetEnumValue(this, ParentObjectRunSpace2),  element.MinimumOrder(),  element.MaximumOrder(),  element.UnitCost(), null, backorderPolicy,  element.BackorderQuantity(),  element.BackorderSource(),  element.ShipmentSize(),  element.ShipmentSource(),  sourceDefinition.GetInitialBacklog().A(stockSource, stockSource.ParentObjectRunSpace2));
            // The order size is evaluated once and received into the buffer right after the buffer
            // is configured. The buffer therefore already has its sources when this first stock
            // arrives.
            this.InventoryLogic().ReceiveStock(null, ParentObjectRunSpace2, ( double)element.OrderSize().F(this, ParentObjectRunSpace2), string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, false, true);
            // Registration comes last, so a stock source only learns of this run space when every
            // earlier step has succeeded.
            stockSource.RegisterConnection(this);
        }
        // A reset is handled independently of initialization. When both flags are true, the
        // statistics are cleared after the setup above.
        if (reset)
        {
            this.InventoryLogic().ResetStatistics();
        }
    }
    [SpecialName]
    public DoubleState InputPort()
    {
        // Slots 0 and 1 must hold `DoubleState` objects, and slot 2 a
        // `QueueState<StockRequirement>`. Each getter casts on every call and throws if the layout
        // differs.
        return ( DoubleState)this.StateRunSpaces[0];
    }
    [SpecialName]
    public DoubleState OutputPort()
    {
        return ( DoubleState)this.StateRunSpaces[1];
    }
    [SpecialName]
    public QueueState<StockRequirement> ChildElements()
    {
        return ( QueueState<StockRequirement>)this.StateRunSpaces[2];
    }
    [SpecialName]
    public StockBuffer InventoryLogic()
    {
        return this.inventoryLogic;
    }
    /// <summary>The inventory logic (InventoryLogic), as the lot allocations' site columns and functions read it.</summary>
    public StockBuffer aC() => InventoryLogic();
    [SpecialName]
    private void SetInventoryLogic( StockBuffer value)
    {
        this.inventoryLogic = value;
    }
    /// <summary>
    /// Nothing at all is reported when the element is not reportable.
    /// </summary>
    public override void GetReportedStatistics( IStatisticsArchive archive)
    {
        if (this.IsReportable())
        {
            // The buffer's figures are reported only when its `MaterialRunSpace` is set. The base
            // statistics are still reported when it is null.
            if (this.InventoryLogic().MaterialRunSpace != null)
            {
                archive.ReportStatistic( QueueStatisticNames.bjA,  StatisticGroup.bjH,  StatisticSubject.bJF,  this, this.InventoryLogic().AverageOnHand, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjA,  StatisticGroup.bjI,  StatisticSubject.bJF,  this, this.InventoryLogic().PeakLevel, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjA,  StatisticGroup.bjh,  StatisticSubject.bJF,  this, this.InventoryLogic().TroughLevel, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjB,  StatisticGroup.bjj,  StatisticSubject.bJF,  this, this.InventoryLogic().TotalReceived, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bja,  StatisticGroup.bjj,  StatisticSubject.bJF,  this, this.InventoryLogic().TotalWithdrawn, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjd,  StatisticGroup.bjL,  StatisticSubject.bJF,  this, ( double)this.InventoryLogic().FillCycleCount, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjd,  StatisticGroup.bjj,  StatisticSubject.bJF,  this, this.InventoryLogic().FillCycleExposure, null, StatisticFlag.Member1, UnitType.Time);
                archive.ReportStatistic( QueueStatisticNames.bjd,  StatisticGroup.bjk,  StatisticSubject.bJF,  this, this.InventoryLogic().FillCycleRate, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjd,  StatisticGroup.bjH,  StatisticSubject.bJF,  this, this.InventoryLogic().AverageFillCycleTime, null, StatisticFlag.Member1, UnitType.Time);
                archive.ReportStatistic( QueueStatisticNames.bjb,  StatisticGroup.bjH,  StatisticSubject.bJI,  this, this.InventoryLogic().TimeAverageDemand, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjb,  StatisticGroup.bjI,  StatisticSubject.bJI,  this, this.InventoryLogic().FulfilledDemand, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjb,  StatisticGroup.bjh,  StatisticSubject.bJI,  this, this.InventoryLogic().FulfillmentFloor, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjE,  StatisticGroup.bjj,  StatisticSubject.bJI,  this, ( double)this.InventoryLogic().ReceivedOrderCount, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bje,  StatisticGroup.bjj,  StatisticSubject.bJI,  this, this.InventoryLogic().ReceivedQuantity, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjG,  StatisticGroup.bjk,  StatisticSubject.bJI,  this, this.InventoryLogic().ImmediateFillPercent, null, StatisticFlag.Member1, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjg,  StatisticGroup.bjk,  StatisticSubject.bJI,  this, this.InventoryLogic().BackorderFillPercent, null, StatisticFlag.Member1, UnitType.Unspecified);
                // One flag covers both backorder statistics. It is 1 when at least one order was
                // backordered and 0 otherwise. For example, a count of 0 gives flag 0 for both the
                // order count and the quantity.
                StatisticFlag flag = ( StatisticFlag)(this.InventoryLogic().BackorderedOrderCount > 0 ? 1 : 0);
                archive.ReportStatistic( QueueStatisticNames.bJR,  StatisticGroup.bjj,  StatisticSubject.bJI,  this, ( double)this.InventoryLogic().BackorderedOrderCount, null, flag, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjF,  StatisticGroup.bjj,  StatisticSubject.bJI,  this, this.InventoryLogic().BackorderedQuantity, null, flag, UnitType.Unspecified);
                // The flag is recomputed in the same way from the allocated order count and shared
                // by the next two reports.
                flag = ( StatisticFlag)(this.InventoryLogic().AllocatedOrderCount > 0 ? 1 : 0);
                archive.ReportStatistic( QueueStatisticNames.bJr,  StatisticGroup.bjj,  StatisticSubject.bJI,  this, ( double)this.InventoryLogic().AllocatedOrderCount, null, flag, UnitType.Unspecified);
                archive.ReportStatistic( QueueStatisticNames.bjf,  StatisticGroup.bjj,  StatisticSubject.bJI,  this, this.InventoryLogic().AllocatedQuantity, null, flag, UnitType.Unspecified);
                // The cost flag is 1 only for a strictly positive accrued cost, so zero or
                // negative cost gives 0.
                flag = ( StatisticFlag)(this.InventoryLogic().AccruedCost > ( double)0 ? 1 : 0);
                // The statistic name depends on the run-space context. It is the named constant
                // when material cost is reported, and the literal "MaterialCostCharged" otherwise.
                archive.ReportStatistic( (this.GetRunSpaceContext().IsMaterialCostReported() ? QueueStatisticNames.bJx : "MaterialCostCharged"),  StatisticGroup.bjj,  StatisticSubject.bJf,  this, this.InventoryLogic().AccruedCost, null, flag, UnitType.Currency);
            }
            base.GetReportedStatistics(archive);
        }
    }
    /// <summary>
    /// The buffer is reset before the base class clears, so the buffer's own totals are cleared for
    /// every result kind.
    /// </summary>
    public override void Clear( ResultKind kind)
    {
        this.InventoryLogic().Reset();
        base.Clear(kind);
    }
    /// <summary>
    /// The associated object run space is whatever the buffer currently exposes as its stock run
    /// space. This run space does not store it separately.
    /// </summary>
    public override ObjectRunSpace AssociatedObjectRunSpace
    {
        get
        {
            return this.InventoryLogic().StockRunSpace;
        }
    }
}
