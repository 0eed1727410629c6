/*
 * Declares conversion between integers and text in both directions.
 */
namespace Conversion;
internal interface IValueConverter
{
    int ToInteger(string text);
    string ToText(int value);
}
