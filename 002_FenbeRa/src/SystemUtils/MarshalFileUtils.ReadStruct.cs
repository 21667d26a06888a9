using System.IO;
using System.Runtime.InteropServices;

namespace FenbeRa.SystemUtils
{
    public static partial class MarshalFileUtils
    {
        /// <summary>
        /// Reads a structure from a stream, the reverse of WriteStructToStream
        /// </summary>
        /// <typeparam name="T">The type of the structure</typeparam>
        /// <param name="s">The stream to read from</param>
        /// <param name="structObject">The structure read, or default when the stream ends too soon</param>
        /// <returns>True if the whole structure was read</returns>
        public static bool ReadStructFromStream<T>(Stream s, out T structObject) where T : struct
        {
            var obj = ReadStructFromStream(s, typeof(T));
            if (obj == null)
            {
                structObject = default;
                return false;
            }
            structObject = (T)obj;
            return true;
        }

        /// <summary>
        /// Reads a structure of the given type from a stream
        /// </summary>
        /// <returns>The boxed structure, or null when the stream ends before its size is read</returns>
        public static object ReadStructFromStream(Stream s, Type structType)
        {
            int len = Marshal.SizeOf(structType);
            byte[] structData = new byte[len];
            int read = 0;
            while (read < len)
            {
                int n = s.Read(structData, read, len - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return MarshalUtils.ConvertByteToStruct(structData, 0, structType);
        }
    }
}
