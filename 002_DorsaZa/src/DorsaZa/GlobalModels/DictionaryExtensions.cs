/*
 * AddRange writes each pair through the indexer, so a duplicate key overwrites the existing value
 * instead of throwing.
 */
using System.Collections.Generic;

namespace WelraTix.DorsaZa.GlobalModels
{
    public static class DictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> values)
        {
            foreach (var pair in values)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }
    }
}
