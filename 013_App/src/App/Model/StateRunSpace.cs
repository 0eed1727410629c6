/*
 * Serves as the base for one state variable's live value inside an element run space. It keeps its
 * index into the owning definition's States list, an array of change subscriptions, and a changed
 * flag. Subclasses supply storage, initialization, copying and the expression value, and call the
 * notify methods after writes. Each notify sets the flag and invokes the matching subscriptions.
 * Trace, warning and error calls are forwarded to the owning run space, stamped with its current
 * time when the caller gives none.
 */
using System;
using App.Bindings;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace App.Model;
internal abstract class StateRunSpace : ITraceSink
{
    /// <summary>
    /// ParameterValueChange has the same value as None, so a receiver cannot tell the two apart by
    /// kind alone.
    /// </summary>
    protected enum ChangeKind
    {
        None,
        Changed,
        // A parameter assignment is sent as None with the parameter's index (ParameterElementBase.AssignParameter).
        ParameterValueChange = None
    }

    /// <summary>
    /// Initial is used when StateValueProperty creates a state; Reset is used by Reinitialize and
    /// ClearState.
    /// </summary>
    internal enum InitializationKind
    {
        Initial,
        Reset,
        /// <summary>An initialization that keeps the values a state already holds.</summary>
        None
    }

    /// <summary>
    /// Holds either a ContextAction or a ValueSlot callback, never both, because each constructor
    /// nulls the other, plus the array index it listens to. A value with both delegates null is a
    /// free slot.
    /// </summary>
    private readonly struct StateNotification : IEquatable<StateNotification>
    {
        public static readonly StateNotification Empty = default(StateNotification);

        private readonly ContextAction handler;

        private readonly Action<ValueSlot> callback;

        private readonly ArrayIndex arrayIndex;

        public StateNotification(ContextAction handler, ArrayIndex arrayIndex)
        {
            this.handler = handler;
            callback = null;
            this.arrayIndex = arrayIndex;
        }

        public StateNotification(Action<ValueSlot> callback, ArrayIndex arrayIndex)
        {
            handler = null;
            this.callback = callback;
            this.arrayIndex = arrayIndex;
        }

        public ContextAction GetHandler()
        {
            return handler;
        }

        public Action<ValueSlot> GetCallback()
        {
            return callback;
        }

        public ArrayIndex GetArrayIndex()
        {
            return arrayIndex;
        }

        /// <summary>
        /// True only when both delegates are null, which is what Empty and a removed subscription
        /// look like.
        /// </summary>
        public bool IsEmpty()
        {
            if (GetHandler() == null)
            {
                return GetCallback() == null;
            }
            return false;
        }

        /// <summary>
        /// Only the delegate that is set runs. A handler receives the state; a callback receives a
        /// ValueSlot built from the state and index.
        /// </summary>
        public void Invoke2(StateRunSpace state, Int32 index)
        {
            GetHandler()?.Invoke(state);
            GetCallback()?.Invoke(new ValueSlot(state, index));
        }

        /// <summary>
        /// Both delegates are compared with == before the array index, so Empty equals any other
        /// slot whose delegates are both null and whose index is 0.
        /// </summary>
        public bool Equals(StateNotification other)
        {
            if (GetHandler() == other.GetHandler() && GetCallback() == other.GetCallback())
            {
                return GetArrayIndex().Equals(other.GetArrayIndex());
            }
            return false;
        }
    }

    /// <summary>
    /// NoIndex (-1) marks a notification or subscription that targets no single array position.
    /// </summary>
    public struct ArrayIndex : IEquatable<ArrayIndex>
    {
        public readonly Int32 Index;

        public static readonly ArrayIndex NoIndex = new ArrayIndex(-1);

        public ArrayIndex(Int32 index)
        {
            Index = index;
        }

        public bool Equals(ArrayIndex other)
        {
            return Index == other.Index;
        }
    }

    /// <summary>
    /// Set from property.Element.IntegerValue. GetElementState resolves it against
    /// RunSpace.Definition.States on every call.
    /// </summary>
    private readonly Int32 stateIndex;

    protected readonly ElementRunSpace RunSpace;

    /// <summary>
    /// Stays null until the first subscription. Removal empties a slot instead of shrinking the
    /// array.
    /// </summary>
    private StateNotification[] notifications;

    /// <summary>
    /// Set by every notification, even with no subscribers, and cleared only by ClearState.
    /// </summary>
    private Boolean changed = false;

    public StateValueProperty GetElementState()
    {
        return RunSpace.Definition.States[stateIndex];
    }

    public ElementRunSpace GetRunSpace()
    {
        return RunSpace;
    }

    /// <summary>The run space owning this state (as <see cref="GetRunSpace"/>), under the names callers use.</summary>
    public ElementRunSpace GetParent() => GetRunSpace();

    /// <summary>
    /// Returns the same run space as GetRunSpace.
    /// </summary>
    public ElementRunSpace Q() => GetRunSpace();

    /// <summary>
    /// The property itself is not kept, only its element's index.
    /// StateValueProperty.GetStateRunSpace uses the same index to find this object in
    /// StateRunSpaces.
    /// </summary>
    public StateRunSpace(StateValueProperty property, ElementRunSpace runSpace)
    {
        stateIndex = property.Element.IntegerValue;
        RunSpace = runSpace;
    }

    public void Reinitialize()
    {
        InitializeStateImpl(InitializationKind.Reset);
    }

    /// <summary>
    /// The kind argument is not used. The flag is cleared after the reset, so any notification the
    /// reset raises does not leave the state marked changed.
    /// </summary>
    public virtual void ClearState(ResultKind kind)
    {
        InitializeStateImpl(InitializationKind.Reset);
        changed = false;
    }

    public virtual void InitializeStatistics()
    {
    }

    public virtual void GetReportedStatistics(IStatisticsArchive archive)
    {
    }

    internal abstract void InitializeStateImpl(InitializationKind kind);

    internal abstract void ResetState();

    /// <summary>
    /// Notifies after the copy with Changed, index -1 and no array index, so every subscriber sees
    /// the copied value.
    /// </summary>
    public void CopyFrom(StateRunSpace other)
    {
        CopyFromCore(other);
        NotifySubscribers(ChangeKind.Changed);
    }

    protected abstract void CopyFromCore(StateRunSpace other);

    public abstract ExpressionValue ExpressionValue { get; set; }

    public abstract void SetExpressionValueWithoutRunSpaceNotifications(ExpressionValue expressionValue);

    /// <summary>
    /// A null arrayIndex subscribes with NoIndex. Such a subscription fires for whole-state
    /// notifications but not for keyed ones, whose key must equal the subscribed index.
    /// </summary>
    public void SubscribeStateChange(ContextAction handler, ArrayIndex? arrayIndex = null)
    {
        StateNotification notification = new StateNotification(handler, arrayIndex ?? ArrayIndex.NoIndex);
        AddNotification(in notification);
    }

    public void SubscribeStateChange(Action<ValueSlot> callback, ArrayIndex? arrayIndex = null)
    {
        StateNotification notification = new StateNotification(callback, arrayIndex ?? ArrayIndex.NoIndex);
        AddNotification(in notification);
    }

    /// <summary>Subscribes (as <see cref="SubscribeStateChange(ContextAction, ArrayIndex?)"/>), under the names callers use.</summary>
    public void A(ContextAction handler, ArrayIndex? arrayIndex = null) => SubscribeStateChange(handler, arrayIndex);

    /// <summary>
    /// Forwards to the callback overload of SubscribeStateChange.
    /// </summary>
    public void A(Action<ValueSlot> callback, ArrayIndex? arrayIndex = null) => SubscribeStateChange(callback, arrayIndex);

    /// <summary>
    /// Forwards to the callback overload of SubscribeStateChange.
    /// </summary>
    public void AddValueChangedHandler(Action<ValueSlot> callback, ArrayIndex? arrayIndex = null) => SubscribeStateChange(callback, arrayIndex);

    protected virtual void OnNotificationRemoved()
    {
    }

    /// <summary>
    /// Reuses the first empty slot before growing. For example, [h1, Empty, h3] becomes [h1, new,
    /// h3], while a full array of three is copied into a new array of four. Duplicates are not
    /// checked, so subscribing twice makes the handler run twice.
    /// </summary>
    private void AddNotification(in StateNotification notification)
    {
        if (notifications == null)
        {
            notifications = new StateNotification[1] { notification };
            return;
        }
        for (int i = 0; i < notifications.Length; i++)
        {
            if (notifications[i].IsEmpty())
            {
                notifications[i] = notification;
                return;
            }
        }
        StateNotification[] array = new StateNotification[notifications.Length + 1];
        Array.Copy(notifications, array, notifications.Length);
        array[array.Length - 1] = notification;
        notifications = array;
    }

    /// <summary>
    /// The array index must match the one given at subscription, since removal compares it as well
    /// as the handler.
    /// </summary>
    public void UnsubscribeStateChange(ContextAction handler, ArrayIndex? arrayIndex = null)
    {
        StateNotification notification = new StateNotification(handler, arrayIndex ?? ArrayIndex.NoIndex);
        RemoveNotification(in notification);
    }

    /// <summary>
    /// Only the first match is emptied, and OnNotificationRemoved runs only when a match is found.
    /// The array keeps its length so indices of the other slots stay stable.
    /// </summary>
    private void RemoveNotification(in StateNotification notification)
    {
        if (notifications != null)
        {
            for (int i = 0; i < notifications.Length; i++)
            {
                if (notifications[i].Equals(notification))
                {
                    notifications[i] = StateNotification.Empty;
                    OnNotificationRemoved();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Passes NoIndex, which makes the filter below let every subscription through.
    /// </summary>
    protected void NotifySubscribers(ChangeKind kind = ChangeKind.None, Int32 index = -1)
    {
        NotifyRunSpaceSubscribersOfChangeCore(kind, index, ArrayIndex.NoIndex);
    }

    /// <summary>
    /// Only subscriptions whose array index equals arrayIndex fire.
    /// </summary>
    protected void NotifySubscribersWithKey(ArrayIndex arrayIndex, ChangeKind kind = ChangeKind.None, Int32 index = -1)
    {
        NotifyRunSpaceSubscribersOfChangeCore(kind, index, arrayIndex);
    }

    /// <summary>
    /// The loop walks a local reference to the array. A subscription added during a callback that
    /// has to grow the array replaces the field and is not seen by this loop, while a removal
    /// writes Empty into the same array and that slot then invokes nothing.
    /// </summary>
    protected virtual void NotifyRunSpaceSubscribersOfChangeCore(ChangeKind kind, Int32 index, ArrayIndex arrayIndex)
    {
        changed = true;
        if (notifications != null)
        {
            StateNotification[] array = notifications;
            foreach (StateNotification notification in array)
            {
                // For example, a notification keyed ArrayIndex(3) reaches subscriptions keyed 3
                // only, while one keyed NoIndex reaches all of them.
                if (arrayIndex.Equals(ArrayIndex.NoIndex) || arrayIndex.Equals(notification.GetArrayIndex()))
                {
                    notification.Invoke2(this, index);
                }
            }
        }
    }

    public Boolean IsChanged()
    {
        return changed;
    }

    public virtual ExpressionResultType ExpressionType => ExpressionResultType.Number;

    /// <summary>
    /// A null parameter list counts as zero parameters.
    /// </summary>
    public Int32 GetParameterCount()
    {
        TextPair[] array = GetElementState().Element.Parameters;
        if (array == null)
        {
            return 0;
        }
        return array.Length;
    }

    /// <summary>
    /// The base reports AnyValue; subclasses with parameters override this.
    /// </summary>
    public virtual ExpressionValue GetParameter(Int32 index)
    {
        return ExpressionValue.AnyValue;
    }

    public virtual void SetParameter(Int32 index, ExpressionValue value)
    {
    }

    public virtual void SetParameterWithoutRunSpaceNotifications(Int32 index, ExpressionValue value)
    {
    }

    public virtual Int32 Rows => 0;

    public virtual Int32 Columns => 0;

    /// <summary>
    /// The base resolves any indices to NoIndex, which makes a keyed notification reach every
    /// subscription.
    /// </summary>
    public virtual ArrayIndex ComputeNormalizedArrayIndex(IndexExpression[] indices, IRunSpaceContext context, ObjectRunSpace runSpace, StateRunSpace state, IRuleReporter reporter)
    {
        return ArrayIndex.NoIndex;
    }

    public virtual ExpressionValue GetValueAt(ArrayIndex arrayIndex, Int32 index)
    {
        return ExpressionValue.AnyValue;
    }

    public virtual void SetValueAt(ArrayIndex arrayIndex, Int32 index, ExpressionValue value)
    {
    }

    public virtual void SetValueWithoutRunSpaceNotificationsAt(ArrayIndex arrayIndex, Int32 index, ExpressionValue value)
    {
    }

    /// <summary>
    /// The base returns -1.0.
    /// </summary>
    public virtual Double GetTimeUntilCross(Int32 index, Double threshold, CrossDirection direction)
    {
        return -1.0;
    }

    /// <summary>
    /// The index is ignored here. The box uses the run space's current time, the snapshot value for
    /// both of its value arguments, and 0.0 for the last two.
    /// </summary>
    internal virtual BoxSpec GetStateSnapshot(Int32 index)
    {
        Double stateSnapshotValue = GetStateSnapshotValue();
        return new BoxSpec(RunSpace.GetTimeSource().GetTime(), stateSnapshotValue, stateSnapshotValue, 0.0, 0.0);
    }

    /// <summary>
    /// Reads the number from ExpressionValue; ValueStateBase overrides this with its stored double.
    /// </summary>
    protected virtual Double GetStateSnapshotValue()
    {
        return ExpressionValue.GetNumber();
    }

    public virtual String FormattedParameterValue(IUnitContext unitContext, Int32 index)
    {
        return null;
    }

    public virtual String FormattedValueAt(IUnitContext unitContext, UInt32[] indices, Int32 index)
    {
        return null;
    }

    /// <summary>
    /// Passes a null unit context to TableValue.
    /// </summary>
    public virtual Object ExportTableValue()
    {
        return TableValue(null);
    }

    public virtual Boolean IsContinuous(Int32 index)
    {
        return false;
    }

    public virtual Boolean IsRateParameter(Int32 index, Int32 parameterIndex)
    {
        return false;
    }

    public virtual Double GetRateValue(Int32 index)
    {
        return 0.0;
    }

    public String Name => GetElementState().Element.Name;

    /// <summary>
    /// The state's current value as a trace shows it: a referenced element's hierarchical name
    /// (Nothing when none), a number or a text, as the value itself reads.
    /// </summary>
    public String GetDisplayName() => ExpressionValue.ToString();

    /// <summary>
    /// For example, a state named Count in a non-root run space named Line1 gives Line1.Count,
    /// while a root or null run space gives Count.
    /// </summary>
    public String GetHierarchicalName()
    {
        if (RunSpace != null && !RunSpace.IsRoot())
        {
            return RunSpace.HierarchicalName + "." + Name;
        }
        return Name;
    }

    /// <summary>
    /// Unlike GetHierarchicalName, this needs RunSpace to be non-null.
    /// </summary>
    public Boolean TraceFlag => RunSpace.TraceFlag;

    public abstract String FormattedValue(IUnitContext unitContext);

    public abstract Object TableValue(IUnitContext unitContext);

    public abstract void SetTableValue(Object value, IUnitContext unitContext);

    public abstract ExpressionValue InitialValue { get; }

    /// <summary>
    /// Stamps the message with the run space's current time, then forwards it.
    /// </summary>
    public void traceMethod(TokenRunSpace token, ExperimentPhase phase, String message)
    {
        traceMethod(RunSpace.GetTimeSource().GetTime(), token, phase, message);
    }

    public void traceMethod(Double time, TokenRunSpace token, ExperimentPhase phase, String message)
    {
        RunSpace.traceMethod(time, token, phase, message);
    }

    /// <summary>
    /// Stamps the warning with the run space's current time, then forwards it.
    /// </summary>
    public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, TokenRunSpace token, String message, String details, String context)
    {
        runtimeWarningHandler(objectRunSpace, warning, RunSpace.GetTimeSource().GetTime(), token, message, details, context);
    }

    public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, Double time, TokenRunSpace token, String message, String details, String context)
    {
        RunSpace.runtimeWarningHandler(objectRunSpace, warning, time, token, message, details, context);
    }

    /// <summary>
    /// Stamps the error with the run space's current time, then forwards it.
    /// </summary>
    public void runtimeErrorHandler(IRunSpaceContext runSpaceContext, ObjectInstance instance, PropertyInstance property, String message, ElementRunSpace foreignElementRunSpace)
    {
        runtimeErrorHandler(RunSpace.GetTimeSource().GetTime(), runSpaceContext, instance, property, message, foreignElementRunSpace);
    }

    public void runtimeErrorHandler(Double time, IRunSpaceContext runSpaceContext, ObjectInstance instance, PropertyInstance property, String message, ElementRunSpace foreignElementRunSpace)
    {
        RunSpace.runtimeErrorHandler(time, runSpaceContext, instance, property, message, foreignElementRunSpace);
    }

    /// <summary>
    /// The base returns NaN.
    /// </summary>
    public virtual double TimeOfNextImplicitStateChange => double.NaN;
}
