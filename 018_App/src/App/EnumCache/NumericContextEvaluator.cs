/*
 * Delegates returning a double from element and token run contexts, or from an instance context
 * alone.
 */
namespace App.EnumCache
{
    internal delegate double NumericContextEvaluator(global::App.Elements.ElementRunSpace element, ReplicationResolution.IObjectRunContext tokenRunspace);

    internal delegate double NumericObjectEvaluator(global::App.Model.StateRunSpace instanceContext);
}
