/*
 * Seven explicit, non-contiguous values; 0 names no member, so default(ChannelKind) is unnamed.
 */
namespace Csv
{
    internal enum ChannelKind
    {
        KeyModeAlpha = 7,
        KeyModeBeta = 2,
        KeyModeGamma = 4,
        KeyModeDelta = 6,
        KeyModeEpsilon = 9,
        KeyModeZeta = 5,
        KeyModeEta = 11
    }
}
