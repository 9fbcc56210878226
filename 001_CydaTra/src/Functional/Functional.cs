/*
 * Eager list helpers. Each method walks the source once, in order, and returns a new List rather
 * than a lazy sequence, so transforms and predicates run right away and once per element.
 * ToList<T> picks elements of one type out of a non-generic collection. CaseInsensitiveContains is
 * a substring test under the current culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Functional
{
    /// <summary>
    /// List operations written as Map / CompactMap / Filter / Reduce.
    /// </summary>
    public static class FunctionalExtensions
    {
        public static List<U> Map<T, U>(this IEnumerable<T> source, Func<T, U> transform)
        {
            var result = new List<U>();
            foreach (var item in source)
            {
                result.Add(transform(item));
            }
            return result;
        }

        /// <summary>
        /// Like Map, but the null results are left out.
        /// </summary>
        public static List<U> CompactMap<T, U>(this IEnumerable<T> source, Func<T, U> transform) where U : class
        {
            var result = new List<U>();
            foreach (var item in source)
            {
                var value = transform(item);
                // Only null results are dropped; U is a reference type, so there is no default
                // value that could be confused with a real one.
                if (value != null)
                {
                    result.Add(value);
                }
            }
            return result;
        }

        public static List<T> Filter<T>(this IEnumerable<T> source, Func<T, bool> isIncluded)
        {
            var result = new List<T>();
            foreach (var item in source)
            {
                if (isIncluded(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// A left fold. For example, source {1, 2, 3}, initial 0 and (r, x) =&gt; r + x give 0+1=1,
        /// then 1+2=3, then 3+3=6. An empty source returns initialResult unchanged.
        /// </summary>
        public static R Reduce<T, R>(this IEnumerable<T> source, R initialResult, Func<R, T, R> nextPartialResult)
        {
            var result = initialResult;
            foreach (var item in source)
            {
                result = nextPartialResult(result, item);
            }
            return result;
        }

        /// <summary>
        /// The elements of a non-generic collection (such as an ItemCollection) that are of type T.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable source)
        {
            var result = new List<T>();
            foreach (var item in source)
            {
                // The type test fails for null items and for items of other types, so both are
                // skipped.
                if (item is T value)
                {
                    result.Add(value);
                }
            }
            return result;
        }

        public static bool CaseInsensitiveContains(this string text, string value)
        {
            // An empty value yields true, because IndexOf finds it at 0. A null text throws, since
            // IndexOf is called on it.
            return text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
