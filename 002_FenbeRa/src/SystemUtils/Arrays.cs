using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FenbeRa.SystemUtils
{
    public static class Arrays
    {
        /// <summary>
        /// Checks if specified index inside array range.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="count">Count.</param>
        public static bool IsInArrayRange(int index, int count)
        {
            return 0 <= index && index < count;
        }
       
        /// <summary>
        /// Checks if specified index inside collection range.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="collection">Collection.</param>
        public static bool IsInArrayRange(int index, ICollection collection)
        {
            return 0 <= index && index < collection.Count;
        }

        /// <summary>
        /// Checks if specified index inside collection range.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="collection">Collection.</param>
        public static bool IsInArrayRange(int? index, ICollection collection)
        {
            // A null index is never in range.
            return index.HasValue && 0 <= index.Value && index.Value < collection.Count;
        }
        
        /// <summary>
        /// Checks if generic list is null pointer or with zero items.
        /// </summary>
        /// <param name="list">Generic list.</param>
        /// <typeparam name="T">Generic list type.</typeparam>
        public static bool IsNullOrEmpty<T>(this List<T> list)
        {
            // Extension that works on a null receiver.
            return (list == null || list.Count == 0);
        }

        /// <summary>
        /// Computes hash code from collection items.
        /// </summary>
        public static int CalculateHash(ICollection collection)
        {
            // Order-dependent, and overflow wraps. For ints 1 and 2: 19*31+1=590, then
            // 590*31+2=18292. A null item throws NullReferenceException.
            unchecked
            {
                var hash = (int) 19;
                foreach (var item in collection)
                    hash = hash*31 + item.GetHashCode();
                
                return hash;
            }
        }

#region HelperFunction

        /// <summary>
        /// Compares two byte arrays.
        /// </summary>
        /// <returns><c>true</c>, if byte arrays was compared, <c>false</c> otherwise.</returns>
        /// <param name="b1">First byte array.</param>
        /// <param name="b2">Second byte array.</param>
        public static bool CompareByteArrays(byte[] b1, byte[] b2)
        {
            // Null arrays throw; two empty arrays are equal.
            if (b1.Length != b2.Length)
                return false;

            for (var i = 0; i < b1.Length; i++)
                if (b1[i] != b2[i])
                    return false;

            return true;
        }

        public static bool AreAllCollectionItemsEqual<T>(ICollection<T> collection)
            where T : IComparable
        {
            // An empty collection counts as not all equal; a single item is all equal.
            if (collection.Count == 0)
                return false;

            // Everything is compared against the first item, including the first item itself.
            var other = collection.First();

            foreach (var item in collection)
                if (other.CompareTo(item) != 0)
                    return false;

            return true;
        }
        
        /// <summary>
        /// Returns dictionary with <T,int count> items. Where greater key amount comes first. 
        /// </summary>
        /// <param name="collection"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Dictionary<T, int> GetItemRateDescending<T>(IEnumerable<T> collection)
            where T : IComparable<T>
        {

            // A null item throws ArgumentNullException from the dictionary.
            var itemRatio = new Dictionary<T, int>();

            foreach (var item in collection)
            {
                if (itemRatio.ContainsKey(item))
                {
                    itemRatio[item] = itemRatio[item] + 1;
                }
                else
                {
                    itemRatio.Add(item, 1);
                }
            }

            // OrderByDescending is stable, so ties keep first-seen order: [a,b,b] gives b:2, a:1.
            itemRatio = itemRatio
                .OrderByDescending(o => o.Value)
                .ToDictionary(o => o.Key, o => o.Value);

            return itemRatio;
            
            
        }
#endregion HelperFunction

    }
}
