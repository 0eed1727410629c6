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
