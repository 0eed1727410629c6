namespace App.EnumCache
{
    /// <summary>
    /// Numeric counterpart of ExpressionEvaluator; it returns a double.
    /// </summary>
    internal delegate double NumericEvaluator(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext tokenRunspace, PooledBuffers.ExpressionResult[] arguments);

    /// <summary>
    /// Numeric counterpart of ExpressionFunction.
    /// </summary>
    internal delegate double NumericFunction(o.EvaluationContext instanceContext, PooledBuffers.ExpressionResult[] arguments);
}
