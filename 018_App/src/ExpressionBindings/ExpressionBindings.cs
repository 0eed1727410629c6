/*
 * Declares the contracts that connect typed values to expression evaluation. An adapter converts a
 * value of type T to and from an Engine.ExpressionValue at a given index within a StateRunSpace,
 * and formats it for display. Errors are reported together with the run context, object and
 * element where they happened.
 */
namespace ExpressionBindings {
    internal interface IRulePropertyDefaults {
        global::App.Model.ObjectInstance InnerRulePropertyBag { get; }
        string GetDefaultValueOverrideForRuleProperty(global::App.Model.PropertyInstance ruleProperty);
    }
    internal interface IExpressionErrorReporter {
        void ReportError(string message, ReplicationResolution.IObjectRunContext context, global::App.Facility.ObjectRunSpace associatedObject, global::App.Elements.ElementRunSpace elementRunSpace);
        PooledBuffers.IExpressionNode ExpressionEvaluator { get; }
    }
    public delegate void ValueCallback(global::App.Model.StateRunSpace context);
    /// <summary>
    /// Because this extends IEqualityComparer&lt;T&gt;, each adapter also decides when two values
    /// of T count as equal, as well as how they convert.
    /// </summary>
    internal interface IExpressionValueAdapter<T> : System.Collections.Generic.IEqualityComparer<T> {
        /// <summary>
        /// Receives the current value along with the expression result, so an implementation can
        /// build the new value from the old one instead of only from the result.
        /// </summary>
        T FromExpressionResult(T currentValue, global::Engine.ExpressionValue result, int index, global::App.Model.StateRunSpace context);
        global::Engine.ExpressionValue ToExpressionResult(T value, int index, global::App.Model.StateRunSpace context);
        string FormattedValue(Statistics.IUnitStatisticsSource units, T value, int index, global::App.Model.StateRunSpace context);
        T GetInitialValue(global::App.Model.StateRunSpace context, global::App.Facility.ObjectRunSpace associatedObject);
    }
}
