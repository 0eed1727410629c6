/*
 * Twenty-one int-backed levels; Level0 is explicitly -1, so Level1 is 0 and Level20 is 19.
 */
namespace Licensing
{
    public enum OptionCode : int
    {
        Level0 = -1,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
        Level8,
        Level9,
        Level10,
        Level11,
        Level12,
        Level13,
        Level14,
        Level15,
        Level16,
        Level17,
        Level18,
        Level19,
        Level20
    }
}
