using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Targets
{
    /// <summary>
    /// The saved text of an add-in's name-value collection setting: the pairs in order, written as
    /// name=value joined by '&amp;', each side URL-encoded so names and values may hold any
    /// character.
    /// </summary>
    internal static class AddInPropertyValueHelper
    {
        public static IEnumerable<KeyValuePair<string, string>> NameValuePairsFromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                yield break;
            }
            NameValueCollection pairs = HttpUtility.ParseQueryString(text);
            foreach (string name in pairs.AllKeys.Where(key => key != null))
            {
                yield return new KeyValuePair<string, string>(name, pairs[name]);
            }
        }

        public static string NameValuePairsToString(IDictionary<string, string> pairs)
        {
            return string.Join("&", pairs.Select(pair => HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(pair.Value ?? string.Empty)));
        }
    }
}
