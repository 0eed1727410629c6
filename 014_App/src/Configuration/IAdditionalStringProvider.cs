/*
 * Declares a lookup of extra strings for a named property, given an untyped context object.
 */
namespace Resources;
internal interface IAdditionalStringProvider
{
    string[] GetAdditionalStringOf(string propertyName, object context);
}
