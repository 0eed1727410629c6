/*
 * Returns one shared instance for each distinct string value passed in, so equal strings read from
 * a stream reference a single object; null passes through.
 */
using System.Collections.Generic;

namespace EltaLin.FileRecords
{
    public class CollectibleStringCache
    {
        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        public string Get(string str)
        {
            if (str == null) return null;

            if (!_cache.TryGetValue(str, out var ret))
            {
                _cache.Add(str, str);
                ret = str;
            }

            return ret;
        }
    }
}
