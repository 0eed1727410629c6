/*
 * Declares per-property default values and a flag for showing non-defaulted values differently.
 */
namespace Configuration;
internal interface IDefaultValueProvider
{
    object GetDefaultValueFor(string propertyName);
    bool GetShowNonDefaultedValuesDifferently();
}
