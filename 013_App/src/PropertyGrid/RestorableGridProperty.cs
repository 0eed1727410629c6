namespace PropertyGrid
{
    using System;
    using System.Drawing;
    using ValueProviders;

    /// <summary>
    /// A grid row built from delegates whose edits can be undone: a restorable set hands the value
    /// and the state the previous set returned to the restoring delegate, and returns the state it
    /// gives back (null when the row has no restoring delegate).
    /// </summary>
    internal class RestorableGridProperty<T> : GridPropertyBase<T>, IRestorableProperty
    {
        private readonly Func<object, object, object> restorableSetter;

        public RestorableGridProperty(Func<T> getter, Action<T> setter, PropertyValidator<T> validator, Func<string[]> displayedValuesNeeded, Func<string> errorTextSource, Func<bool> visibilityCondition, Func<bool> enabledCondition, Func<IObjectCollection> collFunc, Func<Color> colorSource, Func<object, object, object> restorableSetter)
            : base(getter, setter, validator, displayedValuesNeeded, errorTextSource, visibilityCondition, enabledCondition, collFunc, colorSource)
        {
            this.restorableSetter = restorableSetter;
        }

        public object SetRestorableProperty(object value, object state)
        {
            return restorableSetter?.Invoke(value, state);
        }
    }
}
