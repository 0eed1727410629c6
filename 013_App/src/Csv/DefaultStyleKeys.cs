/*
 * Holds the default code G6 as a const, which is copied into the code that uses it.
 */
namespace Csv
{
    static class DefaultStyleKeys
    {
        public const string DefaultCode = "G6";
    }
}
