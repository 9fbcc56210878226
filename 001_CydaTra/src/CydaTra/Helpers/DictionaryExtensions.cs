using System.Collections.Generic;

namespace CydaTra.Helpers
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value under the key, or null when there is none.
        /// </summary>
        public static V ValueOrNull<K, V>(this IDictionary<K, V> dictionary, K key) where V : class =>
            dictionary.TryGetValue(key, out var value) ? value : null;
    }
}
