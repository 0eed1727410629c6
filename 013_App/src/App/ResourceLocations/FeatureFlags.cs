/*
 * Holds a static read-only flag, which can be assigned only while the type is initialized.
 */
namespace App.ResourceLocations
{
    static class FeatureFlags
    {
        public static readonly bool DebugEnabled;
    }
}
