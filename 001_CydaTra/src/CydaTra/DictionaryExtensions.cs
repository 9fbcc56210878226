using System.Collections.Generic;

namespace CydaTra
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value stored under the key, or null when there is none.
        /// </summary>
        public static TValue ValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : class
            => dictionary != null && dictionary.TryGetValue(key, out var value) ? value : null;
    }
}
