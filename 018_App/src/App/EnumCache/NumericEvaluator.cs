/*
 * Delegates computing a double from run-time context plus the argument values passed in; one form
 * takes element and token contexts, the other an instance context.
 */
namespace App.EnumCache
{
    internal delegate double NumericEvaluator(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext tokenRunspace, global::Engine.ExpressionValue[] arguments);

    internal delegate double NumericFunction(global::App.Model.StateRunSpace instanceContext, global::Engine.ExpressionValue[] arguments);
}
