/*
 * Declares three conversion modes, Standard, Extended and Compact, with values 0 to 2.
 */
namespace Conversion;
internal enum ConversionMode
{
    Standard,
    Extended,
    Compact,
}
