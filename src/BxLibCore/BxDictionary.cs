/*
 * Adds no members to Dictionary, so lookups use the default key comparer.
 */
using System.Collections.Generic;

namespace BxLibCore
{
    public class BxDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
