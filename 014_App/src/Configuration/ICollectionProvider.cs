/*
 * Declares a lookup that returns an untyped collection for a named property in a given context.
 */
namespace Resources;
internal interface ICollectionProvider
{
    object GetCollectionOf(string propertyName, object context);
}
