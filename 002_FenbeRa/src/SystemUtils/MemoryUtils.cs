using System;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Utilities to manipulate memory
    /// </summary>
    public class MemoryUtils
    {
        /// <summary>
        /// Zeroise an array 
        /// </summary>
        /// <typeparam name="T">Type of the array</typeparam>
        /// <param name="o">The array</param>
        /// <param name="length">The maximum length to zeroise</param>
        public static void ZeroMemory<T>(T[] o, int length)
        {
            for (int i = 0; i < length; ++i)
            {
                // Indexes past o.Length throw, so length must not exceed the size of the array.
                o[i] = default(T);
            }
        }
    }
}
