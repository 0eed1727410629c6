/*
 * Groups nine integer constants on a struct that has no instance fields.
 */
namespace Configuration;
internal struct DefaultOptions
{
    /// <summary>
    /// Each name matches its value, from OptionZero = 0 to OptionEight = 8.
    /// </summary>
    public const int OptionZero = 0;
    public const int OptionOne = 1;
    public const int OptionTwo = 2;
    public const int OptionThree = 3;
    public const int OptionFour = 4;
    public const int OptionFive = 5;
    public const int OptionSix = 6;
    public const int OptionSeven = 7;
    public const int OptionEight = 8;
}
