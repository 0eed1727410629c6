namespace App.EnumCache
{
    /// <summary>
    /// Delegate used to evaluate a model function that uses run-time information in order to
    /// return an appropriate value.
    /// </summary>
    /// <param name="tokenRunspace">Run-time context that should be used to evaluate the function's value</param>
    /// <param name="arguments">Values of the arguments that were passed to the function</param>
    /// <returns>Value for the function</returns>
    internal delegate global::Engine.ExpressionValue ExpressionEvaluator(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext tokenRunspace, global::Engine.ExpressionValue[] arguments);

    /// <summary>
    /// Form that takes an evaluation context instead of an element and token.
    /// </summary>
    public delegate global::Engine.ExpressionValue ExpressionFunction(global::App.Model.StateRunSpace instanceContext, global::Engine.ExpressionValue[] arguments);
}
