/*
 * Returns a default value by name, and whether values that are not defaulted are shown
 * differently.
 */
namespace Csv
{
    internal interface IDefaultValueProvider
    {
        object GetDefaultValueFor(string name);
        bool GetShowNonDefaultedValuesDifferently();
    }
}
