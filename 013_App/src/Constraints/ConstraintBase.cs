/*
 * Holds the lifecycle shared by constraints that a constraint manager runs. Initialize binds the
 * owner, builds an evaluation context and decides which logging expressions apply.
 * EvaluateConstraint asks the subclass's CheckConstraintCore for a result; a pass-to-fail change
 * opens a wait interval and a fail-to-pass change closes it. Reserve and Cancel end the constraint
 * through subclass hooks and raise Completed once, after which the constraint neither fails a
 * check nor blocks an item. Clear closes any interval still open, hands back the context and
 * empties the bound state so the instance can be initialized again.
 */
using System;
using App.Bindings;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.FunctionBases;
using App.Inventory;
using App.ResourceLocations;
using App.Storage;
using App.Tables;
using App.Tokens;
using AgentModel;
using Dorvetec.DorvetecEnums;

namespace Constraints
{
internal abstract class ConstraintBase
{
    private readonly ConstraintManager constraintManager;

    /// <summary>
    /// The owner-initialized handler is created once, so the same delegate instance can be removed
    /// from an old owner and added to a new one.
    /// </summary>
    public ConstraintBase(ConstraintManager TransferMechanismRunSpace, ConstraintType ConstraintTypeIn)
    {constraintManager = TransferMechanismRunSpace;constraintType = ConstraintTypeIn; ownerInitializedHandler = new EventHandler(this.OnOwnerInitialized);
    }public ConstraintManager ConstraintHost(){return constraintManager;}public ConstraintType GetConstraintType(){return constraintType;}
    /// <summary>
    /// Order matters. The owner and evaluation context are set before the scope and logging flags,
    /// which evaluate against EvaluationContext(). RepeatGroupRowIndex is stored before the flags
    /// read it. The scope uses the raw index argument because it is computed before that store.
    /// </summary>
    internal void Initialize(ConstraintLogicRunSpace2 constraintLogicRunSpace, ObjectRunSpace ownerObjectRunSpaceIn, ResolvedSlot<ExpressionProperty> loggingConstraintTypePropertyInstanceIn, ResolvedSlot<ExpressionProperty> loggingConstraintItemPropertyInstanceIn, ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionPropertyInstanceIn, ResolvedSlot<EnumPropertyItem> constraintScopePropertyInstanceIn, ResolvedSlot<ExpressionProperty> requestedItemConditionPropertyInstanceIn, int repeatGroupRowIndexIn)
    {
        LogicRunSpace = constraintLogicRunSpace;

        this.SetOwnerObjectRunSpace(ownerObjectRunSpaceIn);

        loggingConstraintTypeProperty = loggingConstraintTypePropertyInstanceIn;
        loggingConstraintItemProperty = loggingConstraintItemPropertyInstanceIn;
        loggingConstraintDescriptionProperty = loggingConstraintDescriptionPropertyInstanceIn;


    // With a logic run space, the context comes from the run-space pool's A called with the owner
    // object and its current location parent. Without one, the token run space's parent link and
    // parent are passed instead. Both calls pass the token run space's table rows.
    if (constraintLogicRunSpace!=null) this.SetEvaluationContext( ConstraintHost().Context.GetRunSpacePool().A(OwnerObjectRunSpace,(ElementRunSpace)OwnerObjectRunSpace.CurrentLocationParent, LogicRunSpace.ParentObjectRunSpace2, TokenRunSpace.TableRows));
    else this.SetEvaluationContext( ConstraintHost().Context.GetRunSpacePool().A(TokenRunSpace.ParentLink,(ElementRunSpace)TokenRunSpace.Parent, TokenRunSpace.ParentObjectRunSpace2, TokenRunSpace.TableRows));



        // When the scope property has no value, the scope falls back to Element.
        this.SetConstraintScope(constraintScopePropertyInstanceIn.HasValue() ? (ConstraintScope)constraintScopePropertyInstanceIn.EvaluateEnum(EvaluationContext(), EvaluationContext().ParentRunSpace, repeatGroupRowIndexIn) : ConstraintScope.Element);

        requestedItemConditionProperty = requestedItemConditionPropertyInstanceIn;


        this.SetRepeatGroupRowIndex(repeatGroupRowIndexIn);

        // Each logging flag is true only if its property has a value and its condition test
        // passes; otherwise the matching default text is logged.
        logConstraintType = loggingConstraintTypePropertyInstanceIn.HasValue() &&
                  loggingConstraintTypePropertyInstanceIn.TestCondition(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex);
        
        logConstraintItem = loggingConstraintItemPropertyInstanceIn.HasValue() &&
                  loggingConstraintItemPropertyInstanceIn.TestCondition(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex);
        
        logConstraintDescription = loggingConstraintDescriptionPropertyInstanceIn.HasValue() &&
                  loggingConstraintDescriptionPropertyInstanceIn.TestCondition(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex);



        // Resets completion left from a previous use; moving to false never raises Completed.
        this.SetCompleted(false);
    }

    private ConstraintLogicRunSpace2 logicRunSpace; public ConstraintLogicRunSpace2 LogicRunSpace
    {
        get { return logicRunSpace; }
        private set { logicRunSpace = value; }
    }

    /// <summary>
    /// Read through the manager on every access rather than stored on the constraint.
    /// </summary>
    public TokenRunSpace TokenRunSpace
    {
        get { return ConstraintHost().OwnerRunSpace; }
    }

    private ObjectRunSpace ownerObjectRunSpace;
    public ObjectRunSpace OwnerObjectRunSpace
    {
        get { return ownerObjectRunSpace; }
    }
    /// <summary>
    /// Moves the owner-initialized subscription from the old owner to the new one, but only for
    /// owners that are Agent2. Assigning the same reference does nothing, and passing null just
    /// detaches.
    /// </summary>
    private void SetOwnerObjectRunSpace(ObjectRunSpace value)
    {
        if (!ReferenceEquals(value, ownerObjectRunSpace))
        {
            Agent2 OldINotifyOwnerObjectChanged = ownerObjectRunSpace as Agent2;
            if (null != OldINotifyOwnerObjectChanged)
                OldINotifyOwnerObjectChanged.RemoveInitializedHandler(ownerInitializedHandler);

            ownerObjectRunSpace = value;

            Agent2 NewINotifyOwnerObjectChanged = ownerObjectRunSpace as Agent2;
            if (null != NewINotifyOwnerObjectChanged)
                NewINotifyOwnerObjectChanged.AddInitializedHandler(ownerInitializedHandler);
        }
    }

    private ConstraintScope constraintScope;
    public ConstraintScope ConstraintScope
    {
        get { return constraintScope; }
    }
    private void SetConstraintScope(ConstraintScope value)
    {
        constraintScope = value;
    }

    private int repeatGroupRowIndex;
    public int RepeatGroupRowIndex
    {
        get { return repeatGroupRowIndex; }
    }
    private void SetRepeatGroupRowIndex(int value)
    {
        repeatGroupRowIndex = value;
    }

    private bool isCompleted;


    public bool IsCompleted
    {
        get { return isCompleted; }
    }
    /// <summary>
    /// Completed fires only on the change from false to true, so a second Reserve or Cancel cannot
    /// raise it again.
    /// </summary>
    private void SetCompleted(bool value)
    {
        if (value != isCompleted)
        {
            isCompleted = value;

            if (isCompleted)
                completed?.Invoke(this, EventArgs.Empty);
        }
    }


    private EventHandler completed;
    public event EventHandler Completed
    {
        // Combines the new handler onto the current delegate and swaps it in with CompareExchange.
        // If another thread changed the field between the read and the swap, the loop retries.
        add
        {
            EventHandler originalHandler;
            EventHandler handler = completed;
            do
            {
                originalHandler = handler;
                EventHandler newHandler = (EventHandler)Delegate.Combine(originalHandler, value);
                handler = System.Threading.Interlocked.CompareExchange(ref completed, newHandler, originalHandler);
            } while (!ReferenceEquals(handler, originalHandler));
        }
        // Same retry loop as add, using Delegate.Remove.
        remove
        {
            EventHandler originalHandler;
            EventHandler handler = completed;
            do
            {
                originalHandler = handler;
                EventHandler newHandler = (EventHandler)Delegate.Remove(originalHandler, value);
                handler = System.Threading.Interlocked.CompareExchange(ref completed, newHandler, originalHandler);
            } while (!ReferenceEquals(handler, originalHandler));
        }
    }


    private ElementRunSpaceProxy evaluationContext; protected ElementRunSpaceProxy EvaluationContext()
    {
        return evaluationContext;
    }private void SetEvaluationContext(ElementRunSpaceProxy value) {evaluationContext = value;}

    /// <summary>
    /// A completed constraint reports true without calling CheckConstraintCore.
    /// </summary>
    internal bool EvaluateConstraint()
    {
        if (IsCompleted) return true;

        // The profile timer may be null; both using blocks then hold null and nothing is timed.
        using (var logicInstrumentation = ConstraintHost().Context.GetProfileTimer()?.a("Check Constraint Logic (" + LogicRunSpace?.HierarchicalName + ")", LogicRunSpace?.Definition))
        {
    using (var constraintInstrumentation = ConstraintHost().Context.GetProfileTimer()?.a("Check " + CsvEscaping.A(GetConstraintType().ToString()) + " Constraint", LogicRunSpace?.Definition))
    {
        bool wasMayProceed = GetCheckResult();
        SetCheckResult(CheckConstraintCore());

        // Only transitions act. A change from true to false begins the entity's constraint wait
        // and opens an interval record with the current log texts. A change from false to true
        // ends the wait and closes that record. An unchanged result, passing or failing, touches
        // neither.
        if (wasMayProceed && !GetCheckResult())
        {
            {TokenRunSpace.GetEntity()?.BeginConstraintWait();
            
            // The entity value falls back to 0 when the token run space has no entity.
            constraintRecord = ConstraintHost().Context.OpenInterval(OwnerObjectRunSpace,TokenRunSpace.GetEntity()?.C() ?? 0, GetTypeLogText(), GetScopeText(), GetItemLogText(), GetDescriptionLogText());
            }
        }
        else if(!wasMayProceed && GetCheckResult())
        {TokenRunSpace.GetEntity()?.EndConstraintWait();
            ConstraintHost().Context.CloseInterval(constraintRecord);

            constraintRecord = null;
        }

        return GetCheckResult();
            }
        }
    }
    /// <summary>
    /// Starts true, so the first failing check counts as a transition and opens an interval.
    /// </summary>
    private bool checkResult = true; protected bool GetCheckResult()
    {
        return checkResult;
    }protected void SetCheckResult(bool value) {checkResult = value;}
    /// <summary>
    /// Returns false once completed. Otherwise the item is rejected when the requested-item
    /// condition property has no value or its condition test fails. If neither applies, the
    /// destination-aware Evaluate decides, and a result above zero rejects.
    /// </summary>
    internal bool IsBlockedFor(ObjectRunSpace destinationOwnerObject, ConstraintFilter DestinationNodeIn)
    {
        if (IsCompleted) return false;


        
        
        bool ItemRejected = false;
        
        if (!requestedItemConditionProperty.HasValue() ||
            !requestedItemConditionProperty.TestCondition(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex))
        {
            ItemRejected = true;
        }

        if (!ItemRejected)
        {
        ItemRejected = requestedItemConditionProperty.Evaluate(EvaluationContext(), EvaluationContext().ParentRunSpace, destinationOwnerObject, DestinationNodeIn, RepeatGroupRowIndex) > 0;
        }

        // This last check applies only when the filter differs from ConstraintFilter.CNp. For
        // example, with the property present, its test passing, Evaluate giving 0, and
        // TestConditionWith failing for that filter, the method returns true.
        if (!ItemRejected &&
            !DestinationNodeIn.Equals(ConstraintFilter.CNp) &&
            !requestedItemConditionProperty.TestConditionWith(EvaluationContext(), EvaluationContext().ParentRunSpace, DestinationNodeIn, RepeatGroupRowIndex))
        {
            ItemRejected = true;
        }


        return ItemRejected;
    }

    /// <summary>
    /// Does nothing if already completed; otherwise runs the subclass hook, then marks completion,
    /// which raises Completed.
    /// </summary>
    internal void Reserve()
    {
        if (IsCompleted) return;

        ReserveConstraintCore();

        SetCompleted(true);
    }

    internal void Cancel()
    {
        if (IsCompleted) return;

        CancelConstraintCore();

        SetCompleted(true);
    }

    /// <summary>
    /// Unlike Reserve and Cancel, this leaves the constraint open.
    /// </summary>
    internal void NotifyWaiting()
    {
        if (IsCompleted) return;

        NotifyWaitingForConstraintCore();
    }

    protected  abstract bool CheckConstraintCore();
    protected  abstract void ReserveConstraintCore();
    protected  abstract void CancelConstraintCore();
    protected  abstract void NotifyWaitingForConstraintCore();

    private string scopeText = string.Empty; protected string GetScopeText()
    {
        return scopeText;
    }protected void SetScopeText(string value) {scopeText = value;}
    private string typeDefaultText = string.Empty; protected string GetTypeDefaultText()
    {
        return typeDefaultText;
    }protected void SetTypeDefaultText(string value) {typeDefaultText = value;}
    private string itemDefaultText = string.Empty; protected string GetItemDefaultText()
    {
        return itemDefaultText;
    }protected void SetItemDefaultText(string value) {itemDefaultText = value;}
    private string descriptionDefaultText = string.Empty; protected string GetDescriptionDefaultText()
    {
        return descriptionDefaultText;
    }protected void SetDescriptionDefaultText(string value) {descriptionDefaultText = value;}




    private readonly ConstraintType constraintType;
    private readonly bool alwaysIncludeLoggingConstraintItemDefault;

    /// <summary>
    /// When true, the evaluated item log text is followed by the default item text in parentheses:
    /// "Pallet" with default "Part" gives "Pallet (Part)".
    /// </summary>
    protected virtual bool AlwaysIncludeLoggingConstraintItemDefault
    {
        get { return alwaysIncludeLoggingConstraintItemDefault; }
    }

    private bool logConstraintType;

    private bool logConstraintItem;

    private bool logConstraintDescription;

    /// <summary>
    /// Holds the interval opened by a failing check and is nulled when that interval closes.
    /// </summary>
    private ConstraintRecord constraintRecord;
    /// <summary>
    /// A constraint that is still failing first ends its wait and closes its interval. checkResult
    /// is then reset to true, so the next use starts from a passing state. IsCompleted, the scope
    /// and the logging flags are left as they are; Initialize sets them again.
    /// </summary>
    internal virtual void Clear()
    {
        if (!GetCheckResult())
        {TokenRunSpace.GetEntity()?.EndConstraintWait();
            ConstraintHost().Context.CloseInterval(constraintRecord);

            constraintRecord = null;

            SetCheckResult(true);
        }

        LogicRunSpace = null;
        this.SetOwnerObjectRunSpace((ObjectRunSpace)null);
        // The evaluation context is passed to the run-space pool's A before the field is nulled.
        ConstraintHost().Context.GetRunSpacePool().A(EvaluationContext());
        
        this.SetEvaluationContext((ElementRunSpaceProxy)null);
        loggingConstraintTypeProperty = ResolvedSlot<ExpressionProperty>.Empty;
        loggingConstraintItemProperty = ResolvedSlot<ExpressionProperty>.Empty;
        loggingConstraintDescriptionProperty = ResolvedSlot<ExpressionProperty>.Empty;
        requestedItemConditionProperty = ResolvedSlot<ExpressionProperty>.Empty;

        this.SetScopeText(string.Empty);
        this.SetTypeDefaultText(string.Empty);
        this.SetItemDefaultText(string.Empty);
        this.SetDescriptionDefaultText(string.Empty);
    }



    /// <summary>
    /// Called only when an interval opens. With the flag set, the logging expression is evaluated
    /// at that moment and converted with ToString; otherwise the default text set by the subclass
    /// is used.
    /// </summary>
    private string GetTypeLogText()
    {
        return logConstraintType
            ? loggingConstraintTypeProperty.Evaluate(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex).ToString()
            : GetTypeDefaultText();
    }


    private string GetItemLogText()
    {
        return logConstraintItem
            ? string.Concat(
                      loggingConstraintItemProperty.Evaluate(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex).ToString(), 
                      AlwaysIncludeLoggingConstraintItemDefault ? " (" + GetItemDefaultText() + ")" : string.Empty)
            : GetItemDefaultText();
    }

    private string GetDescriptionLogText()
    {
        return logConstraintDescription
            ? loggingConstraintDescriptionProperty.Evaluate(EvaluationContext(), EvaluationContext().ParentRunSpace, RepeatGroupRowIndex).ToString()
            : GetDescriptionDefaultText();
    }

    private readonly EventHandler ownerInitializedHandler;
    /// <summary>
    /// When the owner raises its initialized event, the constraint is cancelled:
    /// CancelConstraintCore runs and the constraint completes, unless it already had.
    /// </summary>
    private void OnOwnerInitialized(object sender, EventArgs e)
    {
        Cancel();
    }

    private ResolvedSlot<ExpressionProperty> loggingConstraintTypeProperty;
    private ResolvedSlot<ExpressionProperty> loggingConstraintDescriptionProperty;
    private ResolvedSlot<ExpressionProperty> loggingConstraintItemProperty;
    private ResolvedSlot<ExpressionProperty> requestedItemConditionProperty;
}
}
