using System.Collections.Generic;

namespace AddInContexts
{
    /// <summary>
    /// Compares the parameter values of import scripts by value: two lists are equal when they
    /// hold as many dictionaries and each pair of dictionaries, in order, holds the same names with
    /// the same values.
    /// </summary>
    internal sealed class ParameterValuesComparer : IEqualityComparer<List<Dictionary<string, string>>>
    {
        public bool Equals(List<Dictionary<string, string>> x, List<Dictionary<string, string>> y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Count != y.Count)
                return false;
            for (int i = 0; i < x.Count; i++)
            {
                if (!AreEqual(x[i], y[i]))
                    return false;
            }
            return true;
        }

        public int GetHashCode(List<Dictionary<string, string>> obj)
        {
            if (obj == null)
                return 0;
            int hash = obj.Count;
            foreach (Dictionary<string, string> values in obj)
            {
                // The entries of one dictionary are combined without regard to their order.
                int valuesHash = 0;
                if (values != null)
                {
                    foreach (KeyValuePair<string, string> entry in values)
                        valuesHash ^= (entry.Key?.GetHashCode() ?? 0) * 31 + (entry.Value?.GetHashCode() ?? 0);
                }
                hash = unchecked(hash * 397 + valuesHash);
            }
            return hash;
        }

        private static bool AreEqual(Dictionary<string, string> x, Dictionary<string, string> y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.Count != y.Count)
                return false;
            foreach (KeyValuePair<string, string> entry in x)
            {
                if (!y.TryGetValue(entry.Key, out string value) || value != entry.Value)
                    return false;
            }
            return true;
        }
    }
}
