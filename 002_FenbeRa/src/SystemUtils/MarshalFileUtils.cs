using System.IO;
using System.Runtime.InteropServices;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Utilities to marshal data structures as file streams
    /// </summary>
    public static partial class MarshalFileUtils
    {
        /// <summary>
        /// Writes a structure to a stream as a byte array
        /// </summary>
        /// <typeparam name="T">The type of the structure</typeparam>
        /// <param name="s">The stream to write to</param>
        /// <param name="structObject">The object to write</param>
        /// <returns>True if the structure was fully written</returns>
        /// <remarks>
        /// If the stream is a file, this will move the pointer by adding the size of the structure to the current pointer
        /// </remarks>
        public static bool WriteStructToStream<T>(Stream s, T structObject) where T : struct
        {
            // This size is not used; the write length comes from the converted array.
            int len = Marshal.SizeOf(typeof(T));
            byte[] structData = MarshalUtils.ConvertStructureToByte(structObject!);
            s.Write(structData, 0, structData.Length);
            // Stream.Write either writes the whole buffer or throws, so the return value is always
            // true.
            return true;
        }
    }
}
