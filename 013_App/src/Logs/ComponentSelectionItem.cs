/*
 * Holds the time window and validity condition attached to a bill-of-materials item or component,
 * and decides whether it may be used for an entity at the current simulation time. Both classes
 * schedule calendar callbacks at their finite future minimum and maximum times. These callbacks
 * raise private MinimumChanged and MaximumChanged events, reachable only through the Add and
 * Remove methods. QuantityRangeRequirement.IsSatisfied and ComponentRequirement.CanAllocate run
 * the same two checks in order: the time range, inclusive within a tolerance, then the validity
 * expression. Each writes a trace line at every step when the token traces.
 */
using System;
using AddInContexts;
using AgentModel;
using AgentStatistics;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Inventory;
using App.Storage;
using App.Support2;
using App.Tables;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace Logs;

/// <summary>
/// Time window and optional validity condition for a bill-of-materials group item; every field is
/// fixed at construction.
/// </summary>
internal sealed class QuantityRangeRequirement
{
    private readonly BillOfMaterialsGroupRunSpace _billOfMaterialsGroupRunSpace;
    private readonly BillOfMaterialsRunSpace _component;
    private readonly double _minimum;
    private readonly double _maximum;

    private readonly bool _checkIsWithinRange;
    private readonly bool _checkCondition;
    private readonly ResolvedSlot<ExpressionProperty> _validityConditionPropertyInstance;
    private readonly int _validityExpressionIndex;

    /// <summary>
    /// Raised by the scheduled callbacks; the events are private, so subscribers attach through
    /// AddMinimumChanged and AddMaximumChanged.
    /// </summary>
    private event EventHandler MinimumChanged;
    private event EventHandler MaximumChanged;

    public QuantityRangeRequirement(BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace component, double minimum, double maximum, bool checkCondition, ResolvedSlot<ExpressionProperty> validityConditionPropertyInstance, int validityExpressionIndex)
    {
        _billOfMaterialsGroupRunSpace = billOfMaterialsGroupRunSpace;
        _component = component;
        _minimum = minimum;
        _maximum = maximum;

        // Bounds that have already passed, or that are positive infinity, get no callback; e.g. at
        // time 5 with minimum 8 and maximum positive infinity, only one item is scheduled, due at
        // 8.
        CalendarCore calendar = component.GetTimeSource();
        double currentTime = calendar.GetCurrentTime();
        if (minimum > currentTime && !double.IsPositiveInfinity(minimum))
        {
            // Each item comes from the calendar's pool, and its handler only raises the matching
            // event.
            ScheduledItem item = calendar.GetItemPool().Acquire();
            item.DueTime(minimum);
            item.Handler(new BreakpointHandler(OnMinimumReached));
            calendar.Schedule(item);
        }
        if (maximum > currentTime && !double.IsPositiveInfinity(maximum))
        {
            ScheduledItem item = calendar.GetItemPool().Acquire();
            item.DueTime(maximum);
            item.Handler(new BreakpointHandler(OnMaximumReached));
            calendar.Schedule(item);
        }

        // The range check is skipped only when the window is fully open, with minimum at negative
        // infinity and maximum at positive infinity.
        _checkIsWithinRange = !double.IsNegativeInfinity(GetMinimum()) || !double.IsPositiveInfinity(GetMaximum());
        // The condition and its expression index are only read when checkCondition is true.
        _checkCondition = checkCondition;
        _validityConditionPropertyInstance = validityConditionPropertyInstance;
        _validityExpressionIndex = validityExpressionIndex;
    }

    public BillOfMaterialsGroupRunSpace GetBomGroupRunSpace()
    {
        return _billOfMaterialsGroupRunSpace;
    }

    public BillOfMaterialsRunSpace Component
    {
        get { return _component; }
    }

    public double GetMinimum()
    {
        return _minimum;
    }

    public void AddMinimumChanged(EventHandler handler)
    {
        MinimumChanged += handler;
    }

    public void RemoveMinimumChanged(EventHandler handler)
    {
        MinimumChanged -= handler;
    }

    public double GetMaximum()
    {
        return _maximum;
    }

    public void AddMaximumChanged(EventHandler handler)
    {
        MaximumChanged += handler;
    }

    public void RemoveMaximumChanged(EventHandler handler)
    {
        MaximumChanged -= handler;
    }

    /// <summary>
    /// Returns false at the first failing check, and true when both checks pass or are turned off;
    /// trace messages are built only when token.TraceFlag is set.
    /// </summary>
    internal bool IsSatisfied(TokenRunSpace token, ObjectRunSpace entity)
    {
        if (_checkIsWithinRange)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(
                    ResourceStrings.GetCheckingBomItemRangeTrace(),
                    entity.HierarchicalName,
                    Component.HierarchicalName,
                    GetBomGroupRunSpace()?.HierarchicalName ?? "<none>");
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // The time is read from the token's time source, not from the component calendar used
            // in the constructor.
            double currentTime = token.GetTimeSource().GetCurrentTime();
            if (!IsWithinRange(currentTime))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(
                        ResourceStrings.GetBomItemOutsideRangeTrace(),
                        entity.HierarchicalName,
                        Component.HierarchicalName,
                        GetBomGroupRunSpace()?.HierarchicalName ?? "<none>");
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                return false;
            }
        }

        if (_checkCondition)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(
                        ResourceStrings.GetCheckingBomItemValidityTrace(),
                        entity.HierarchicalName,
                        Component.HierarchicalName,
                        GetBomGroupRunSpace()?.HierarchicalName ?? "<none>");
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // The condition is evaluated against a pooled proxy. It is built from the entity, its
            // current location parent, the parent object of the group (or of the component when
            // there is no group) and the token's table row references.
            ElementRunSpaceProxy proxy = ((ElementRunSpace)token).GetRunSpaceContext().GetProxyPool().Acquire(
                entity,
                (ElementRunSpace)entity.CurrentLocationParent,
                GetBomGroupRunSpace()?.ParentObjectRunSpace2 ?? Component.ParentObjectRunSpace2,
                token.GetTableRowReferences());
            // A result of zero or less counts as false.
            if (_validityConditionPropertyInstance.Evaluate(proxy, proxy.ParentRunSpace, _validityExpressionIndex) <= 0)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(
                        ResourceStrings.GetBomItemValidityFalseTrace(),
                        entity.HierarchicalName,
                        Component.HierarchicalName,
                        GetBomGroupRunSpace()?.HierarchicalName ?? "<none>");
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Both bounds are inclusive, and a time that FloatComparer.AreEqual treats as equal to a bound
    /// also passes; e.g. with window [10, 20], times 10 and 20 pass while 20.5 fails.
    /// </summary>
    private bool IsWithinRange(double value)
    {
        return (value > GetMinimum() || FloatComparer.AreEqual(value, GetMinimum(), 1e-09, 1e-12)) &&
               (value < GetMaximum() || FloatComparer.AreEqual(value, GetMaximum(), 1e-09, 1e-12));
    }

    /// <summary>
    /// The item argument is not used; the event only signals that the minimum time has arrived.
    /// </summary>
    private void OnMinimumReached(ScheduledItem item)
    {
        MinimumChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The item argument is not used; the event only signals that the maximum time has arrived.
    /// </summary>
    private void OnMaximumReached(ScheduledItem item)
    {
        MaximumChanged?.Invoke(this, EventArgs.Empty);
    }
}


/// <summary>
/// Runs the same time window and validity checks as QuantityRangeRequirement, and also carries the
/// component's quantity, quantity type, partial flag, name, and source and site run spaces. All
/// values are fixed at construction.
/// </summary>
internal sealed class ComponentRequirement
{
    private readonly BillOfMaterialsRunSpace _component;
    private readonly string _componentName;
    private readonly InventoryElementRunSpace _sourceRunSpace;
    private readonly BreakpointRunSpace _siteObjectRunSpace;
    /// <summary>
    /// Quantity and quantity type are only stored and returned by this class.
    /// </summary>
    private readonly double _quantity;
    private readonly ComponentQuantityType _quantityType;
    private readonly bool _allowsPartial;
    private readonly double _minimum;
    private readonly double _maximum;

    private readonly bool _checkIsWithinRange;
    private readonly bool _checkCondition;
    private readonly ResolvedSlot<ExpressionProperty> _validityConditionPropertyInstance;
    private readonly int _validityExpressionIndex;

    private event EventHandler MinimumChanged;
    private event EventHandler MaximumChanged;

    public ComponentRequirement(BillOfMaterialsRunSpace component, string componentName, InventoryElementRunSpace sourceRunSpace, BreakpointRunSpace siteObjectRunSpace, double quantity, ComponentQuantityType quantityType, bool allowsPartial, double minimum, double maximum, bool checkCondition, ResolvedSlot<ExpressionProperty> validityConditionPropertyInstance, int validityExpressionIndex)
    {
        _component = component;
        _componentName = componentName;
        _sourceRunSpace = sourceRunSpace;
        _siteObjectRunSpace = siteObjectRunSpace;
        _quantity = quantity;
        _quantityType = quantityType;
        _allowsPartial = allowsPartial;
        _minimum = minimum;
        _maximum = maximum;

        // The calendar comes from the component run space; bounds are scheduled by the same rule
        // as in QuantityRangeRequirement.
        CalendarCore calendar = GetComponent().GetTimeSource();
        double currentTime = calendar.GetCurrentTime();
        if (minimum > currentTime && !double.IsPositiveInfinity(minimum))
        {
            ScheduledItem item = calendar.GetItemPool().Acquire();
            item.DueTime(minimum);
            item.Handler(new BreakpointHandler(OnMinimumReached));
            calendar.Schedule(item);
        }
        if (maximum > currentTime && !double.IsPositiveInfinity(maximum))
        {
            ScheduledItem item = calendar.GetItemPool().Acquire();
            item.DueTime(maximum);
            item.Handler(new BreakpointHandler(OnMaximumReached));
            calendar.Schedule(item);
        }

        // Skipped only for a fully open window, from negative to positive infinity.
        _checkIsWithinRange = !double.IsNegativeInfinity(GetMinimum()) || !double.IsPositiveInfinity(GetMaximum());
        _checkCondition = checkCondition;
        _validityConditionPropertyInstance = validityConditionPropertyInstance;
        _validityExpressionIndex = validityExpressionIndex;
    }

    public BillOfMaterialsRunSpace GetComponent()
    {
        return _component;
    }

    public string GetComponentName()
    {
        return _componentName;
    }

    public InventoryElementRunSpace GetSourceRunSpace()
    {
        return _sourceRunSpace;
    }

    public BreakpointRunSpace SiteRunSpace
    {
        get { return _siteObjectRunSpace; }
    }

    public double GetQuantity()
    {
        return _quantity;
    }

    public ComponentQuantityType GetQuantityType()
    {
        return _quantityType;
    }

    public bool AllowsPartial()
    {
        return _allowsPartial;
    }

    public double GetMinimum()
    {
        return _minimum;
    }

    public void AddMinimumChanged(EventHandler handler)
    {
        MinimumChanged += handler;
    }

    public void RemoveMinimumChanged(EventHandler handler)
    {
        MinimumChanged -= handler;
    }

    public double GetMaximum()
    {
        return _maximum;
    }

    public void AddMaximumChanged(EventHandler handler)
    {
        MaximumChanged += handler;
    }

    public void RemoveMaximumChanged(EventHandler handler)
    {
        MaximumChanged -= handler;
    }

    /// <summary>
    /// billOfMaterialsGroupName and the optional group run space appear only in trace messages and
    /// do not affect the result.
    /// </summary>
    internal bool CanAllocate(
        TokenRunSpace token, ObjectRunSpace entity, string billOfMaterialsGroupName, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = null)
    {
        if (_checkIsWithinRange)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(
                    ResourceStrings.GetCheckingComponentRangeTrace(),
                    entity.HierarchicalName,
                    GetSourceRunSpace()?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(billOfMaterialsGroupName) ? billOfMaterialsGroupName : "<unspecified>",
                    SiteRunSpace?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(GetComponentName()) ? GetComponentName() : "<unspecified>",
                    GetComponent().HierarchicalName,
                    billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // Tests the current time of the token's time source against the window.
            double currentTime = token.GetTimeSource().GetCurrentTime();
            if (!IsWithinRange(currentTime))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(
                        ResourceStrings.GetComponentOutsideRangeTrace(),
                        entity.HierarchicalName,
                        GetSourceRunSpace()?.HierarchicalName ?? "<none>",
                        !string.IsNullOrEmpty(billOfMaterialsGroupName) ? billOfMaterialsGroupName : "<unspecified>",
                        SiteRunSpace?.HierarchicalName ?? "<none>",
                        !string.IsNullOrEmpty(GetComponentName()) ? GetComponentName() : "<unspecified>",
                        GetComponent().HierarchicalName,
                        billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                return false;
            }
        }

        if (_checkCondition)
        {
            if (token.TraceFlag)
            {
                string message = string.Format(
                    ResourceStrings.GetCheckingComponentValidityTrace(),
                    entity.HierarchicalName,
                    GetSourceRunSpace()?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(billOfMaterialsGroupName) ? billOfMaterialsGroupName : "<unspecified>",
                    SiteRunSpace?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(GetComponentName()) ? GetComponentName() : "<unspecified>",
                    GetComponent().HierarchicalName,
                    billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
                token.traceMethod(token, ExperimentPhase.Member0, message);
            }

            // Unlike QuantityRangeRequirement, the proxy's parent object is always the
            // component's, whatever group is passed.
            ElementRunSpaceProxy proxy = ((ElementRunSpace)token).GetRunSpaceContext().GetProxyPool().Acquire(
                entity,
                (ElementRunSpace)entity.CurrentLocationParent,
                GetComponent().ParentObjectRunSpace2,
                token.GetTableRowReferences());
            // A result of zero or less means the condition failed.
            if (_validityConditionPropertyInstance.Evaluate(proxy, proxy.ParentRunSpace, _validityExpressionIndex) <= 0)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(
                        ResourceStrings.GetComponentValidityFalseTrace(),
                        entity.HierarchicalName,
                        GetSourceRunSpace()?.HierarchicalName ?? "<none>",
                        !string.IsNullOrEmpty(billOfMaterialsGroupName) ? billOfMaterialsGroupName : "<unspecified>",
                        SiteRunSpace?.HierarchicalName ?? "<none>",
                        !string.IsNullOrEmpty(GetComponentName()) ? GetComponentName() : "<unspecified>",
                        GetComponent().HierarchicalName,
                        billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
                    token.traceMethod(token, ExperimentPhase.Member0, message);
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Inclusive on both ends within the FloatComparer tolerance, so a time equal to the minimum or
    /// the maximum is still in range.
    /// </summary>
    private bool IsWithinRange(double value)
    {
        return (value > GetMinimum() || FloatComparer.AreEqual(value, GetMinimum(), 1e-09, 1e-12)) &&
                (value < GetMaximum() || FloatComparer.AreEqual(value, GetMaximum(), 1e-09, 1e-12));
    }

    /// <summary>
    /// Raised when the calendar reaches the minimum time; with no subscribers, nothing happens.
    /// </summary>
    private void OnMinimumReached(ScheduledItem item)
    {
        MinimumChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Raised when the calendar reaches the maximum time; with no subscribers, nothing happens.
    /// </summary>
    private void OnMaximumReached(ScheduledItem item)
    {
        MaximumChanged?.Invoke(this, EventArgs.Empty);
    }
}
