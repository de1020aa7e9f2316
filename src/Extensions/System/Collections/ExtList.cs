/*
 * Sequence helpers built as iterators. Select, SelectMany, Where and Distinct yield lazily, so the
 * source is read only when the result is enumerated, and is read again on each enumeration.
 * FirstOrDefault, Union, ToList and ToArray run at once, and Union is the only one that changes
 * its input.
 */
using System;
using System.Collections.Generic;

namespace MusicManager.Extensions.System.Collections
{
    /// <summary>
    /// The sequence operations the code uses (written for .NET 2.0, before LINQ).
    /// </summary>
    internal static class ExtList
    {
        internal static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            foreach (TSource item in source)
                yield return selector(item);
        }

        internal static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
        {
            foreach (TSource item in source)
                foreach (TResult result in selector(item))
                    yield return result;
        }

        internal static IEnumerable<T> Where<T>(this IEnumerable<T> source, Predicate<T> match)
        {
            foreach (T item in source)
                if (match(item))
                    yield return item;
        }

        /// <summary>
        /// The items, leaving out those whose key was already seen.
        /// </summary>
        internal static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            // The dictionary holds each key met so far, so the first item with a given key wins
            // and later ones are skipped; a null key makes ContainsKey throw during enumeration.
            Dictionary<TKey, bool> seen = new Dictionary<TKey, bool>();
            foreach (T item in source)
            {
                TKey key = keySelector(item);
                if (!seen.ContainsKey(key))
                {
                    seen[key] = true;
                    yield return item;
                }
            }
        }

        internal static T FirstOrDefault<T>(this IEnumerable<T> source, Predicate<T> match)
        {
            foreach (T item in source)
                if (match(item))
                    return item;
            // When nothing matches, the result is default(T): null for references, 0 for numbers.
            return default(T);
        }

        /// <summary>
        /// Adds to the list the items of other that it does not hold yet; returns the list.
        /// </summary>
        internal static IList<T> Union<T>(this IList<T> list, IEnumerable<T> other)
        {
            // other is copied first, so passing the list itself works instead of failing as the
            // list grows while being enumerated; duplicates inside other are added once, e.g.
            // [1,2] with [2,3,3] gives [1,2,3].
            foreach (T item in new List<T>(other))
                if (!list.Contains(item))
                    list.Add(item);
            return list;
        }

        internal static List<T> ToList<T>(this IEnumerable<T> source)
        {
            return new List<T>(source);
        }

        internal static T[] ToArray<T>(this IEnumerable<T> source)
        {
            return new List<T>(source).ToArray();
        }
    }
}
