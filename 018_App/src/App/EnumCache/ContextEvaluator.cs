namespace App.EnumCache
{
    /// <summary>
    /// Delegate used to evaluate a model function that uses run-time information in order to
    /// return an appropriate value.
    /// </summary>
    /// <param name="tokenRunspace">Run-time context that should be used to evaluate the function's value</param>
    /// <returns>Value for the function</returns>
    internal delegate global::Engine.ExpressionValue ContextEvaluator(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext tokenRunspace);

    /// <summary>
    /// Form that takes an evaluation context and no arguments.
    /// </summary>
    public delegate global::Engine.ExpressionValue ObjectEvaluator(global::App.Model.StateRunSpace instanceContext);
}
