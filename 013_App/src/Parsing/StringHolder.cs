using App.ResourceLocations;

namespace Parsing
{
    internal class StringHolder
    {
        /// <summary>
        /// Rebuilt from its three parts on every read and never cached.
        /// </summary>
        internal static string ComposedValue
        {
            get
            {
                string first = "Yy4Y3";
                string second = "38Ju";
                string third = "2iMXRk";
                return ValueComposer.A(first, second, third);
            }
        }
    }
}

namespace App.ResourceLocations
{
    // Stand-in for the composer of the program's hidden strings (the default password of
    // ExperimentRunner's Encrypt/DecryptString). How the parts are put together is not part of
    // this source, so no value is composed: asking for one is refused.
    internal static class ValueComposer
    {
        /// <summary>Composes a hidden value from its parts: always refused.</summary>
        internal static string A(string first, string second, string third)
        {
            throw new System.NotSupportedException("Hidden values cannot be composed: the composer is not available.");
        }
    }
}
