// Stand-in for NP.Utilities' StrUtils, ObjUtils and CollectionUtils, written from the program's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NP.Utilities
{
    public static class StrUtils
    {
        /// <summary>The items' texts joined by the separator.</summary>
        public static string CollectionToStr(this IEnumerable collection, string separator = ", ") =>
            collection == null ? string.Empty : string.Join(separator, collection.Cast<object>().Select(o => o.ToStr()));
    }

    public static class ObjUtils
    {
        /// <summary>The object's text; empty for null.</summary>
        public static string ToStr(this object obj) => obj?.ToString() ?? string.Empty;
    }

    public static class CollectionUtils
    {
        /// <summary>Calls the action on every item; nothing for a null collection.</summary>
        public static void DoForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            if (collection == null)
                return;
            foreach (var item in collection)
                action(item);
        }
    }
}
