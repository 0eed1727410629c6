/*
 * Declares a check, by property name, of whether a property is multiline.
 */
namespace Configuration;
internal interface IMultilineRules
{
    bool IsAMultilineProperty(string propertyName);
}
