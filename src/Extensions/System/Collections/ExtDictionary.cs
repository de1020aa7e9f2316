/*
 * Extension helpers for Dictionary that read with a default, run an action over the keys or
 * values, and remove entries whose values match, logging exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;

namespace MusicManager.Extensions.System.Collections
{
    internal static class ExtDictionary
    {
        /// <summary>
        /// Returns the value if found; default value of value type if not.
        /// </summary>
        internal static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            // Takes two lookups, ContainsKey and then the indexer. A missing key gives
            // default(TValue), for example 0 for int or null for a reference type, which looks the
            // same as a stored default.
            return dictionary.ContainsKey(key) ? dictionary[key] : default(TValue);
        }

        /// <summary>
        /// Performs the action on each key within the dictionary.
        /// </summary>
        internal static void ForEachKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TKey> action)
        {
            // An exception from the action is logged and ends the loop, so later keys are skipped;
            // changing the dictionary inside the action makes the enumeration throw and end in the
            // same way.
            try
            {
                foreach (TKey key in dictionary.Keys)
                {
                    action(key);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("38dc2e38-5772-4d63-9774-ab757012bcec", ex);
            }
        }

        /// <summary>
        /// Performs the action on each value within the dictionary.
        /// </summary>
        internal static void ForEachValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<TValue> action)
        {
            try
            {
                foreach (TKey key in dictionary.Keys)
                {
                    action(dictionary[key]);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7c5af01d-f258-42c5-b6a4-a3d53854edd4", ex);
            }
        }

        internal static int RemoveAll<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Predicate<TValue> match)
        {
            try
            {
                List<TKey> keysToRemove = new List<TKey>();

                // Matches are gathered first and removed in a second pass, because removing while
                // enumerating Keys throws. Returns how many were removed; if match throws, nothing
                // has been removed yet and 0 is returned.
                foreach (TKey key in dictionary.Keys)
                {
                    if (match(dictionary[key]))
                        keysToRemove.Add(key);
                }

                foreach (TKey key in keysToRemove)
                {
                    dictionary.Remove(key);
                }

                return keysToRemove.Count;
            }
            catch (Exception ex)
            {
                Logger.LogException("ef3f83de-7593-4640-94a6-c8020fde390a", ex);
            }

            return 0;
        }
    }
}
