using System.Collections.Generic;

namespace NORSANEX.Manifests.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value under key, or null when the key is absent.
        /// </summary>
        public static object Get(this Dictionary<string, object> dictionary, string key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Stores value under key; a null value leaves no entry, so absent and null read back
        /// the same.
        /// </summary>
        public static void Set(this Dictionary<string, object> dictionary, string key, object value)
        {
            if (value == null)
            {
                dictionary.Remove(key);
            }
            else
            {
                dictionary[key] = value;
            }
        }
    }
}
