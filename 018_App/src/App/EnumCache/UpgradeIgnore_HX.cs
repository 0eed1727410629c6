namespace App.EnumCache
{
    /// <summary>
    /// Numeric counterpart of ExpressionEvaluator; it returns a double.
    /// </summary>
    internal delegate double NumericEvaluator(Q.ElementRunSpaceBase element, ReplicationResolution.IObjectRunContext tokenRunspace, PooledBuffers.ExpressionResult[] arguments);

    /// <summary>
    /// Numeric counterpart of ExpressionFunction.
    /// </summary>
    internal delegate double NumericFunction(o.EvaluationContext instanceContext, PooledBuffers.ExpressionResult[] arguments);
}
