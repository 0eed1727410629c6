/*
 * Forwards trace setup to TraceConfiguration.Register as one entry point.
 */
namespace App.Caching
{
    internal class TraceSetup
    {
        internal static void Register()
        {
            TraceConfiguration.Register();
        }
    }
}
