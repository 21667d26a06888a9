using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Utilities for marshalling operations
    /// </summary>
    public class MarshalUtils
    {
        /// <summary>
        /// Adds an offset to the address of a memory location
        /// </summary>
        /// <param name="src">Memory address</param>
        /// <param name="offset">Offset</param>
        /// <returns>New memory address</returns>
        public static unsafe IntPtr IntPtrOffset(IntPtr src, int offset)
        {
            // Pointer arithmetic is used without bounds checks; the caller must keep the offset
            // within the memory that was allocated.
            return new IntPtr((void*)((IntPtr)src + offset));
        }


        /// <summary>
        /// Converts a pointer to an array of structures in memory to an Arraylist of structures.
        /// </summary>
        /// <param name="pStructsArray">Array of structure</param>
        /// <param name="numOfStructs">Number of structures</param>
        /// <param name="destType">Structure type</param>
        /// <param name="finalStructs">Converted array</param>
        /// <returns>True</returns>
        public static bool ConvertArrayOfStructs(IntPtr pStructsArray, uint numOfStructs, Type destType, out ArrayList finalStructs)
        {
            finalStructs = new ArrayList();

            // Structures are assumed to be packed back to back at their marshalled size, so
            // element i starts at i times SizeOf(destType).
            int offset = 0;
            for (uint i = 0; i < numOfStructs; ++i)
            {
                IntPtr pc = IntPtrOffset(pStructsArray, offset);

                finalStructs.Add(Marshal.PtrToStructure(pc, destType));

                offset += Marshal.SizeOf(destType);
            }
            // The method always returns true; a bad pointer or count fails through an exception or
            // a memory fault instead.
            return true;
        }


        /// <summary>
        /// Converts a portion of a byte array to a structure
        /// </summary>
        /// <param name="array">Byte array</param>
        /// <param name="offset">Offsett</param>
        /// <param name="structType">Structure type</param>
        /// <returns>The converted structure</returns>
        public static object ConvertByteToStruct(byte[] array, int offset, Type structType)
        {
            // The type must have a parameterless constructor, because an instance is built only to
            // measure its marshalled size.
            var ret = Marshal.SizeOf(Activator.CreateInstance(structType));
            IntPtr arrayPtr = Marshal.AllocHGlobal(ret);
            // Marshal.Copy throws if offset plus the structure size runs past the end of the
            // array.
            Marshal.Copy(array, offset, arrayPtr, ret);

            object structObj = Marshal.PtrToStructure(arrayPtr, structType);
            // If PtrToStructure throws, the allocated memory is not freed.
            Marshal.FreeHGlobal(arrayPtr);

            return structObj;
        }

        /// <summary>
        /// Converts a structure to a byte array.
        /// </summary>
        /// <param name="structure">The structure</param>
        /// <returns>Byte array</returns>
        public static byte[] ConvertStructureToByte(object structure)
        {
            IntPtr allocIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(structure));
            // fDeleteOld is false because the buffer is freshly allocated and holds no earlier
            // structure to release.
            Marshal.StructureToPtr(structure, allocIntPtr, false);

            byte[] byteArray = new byte[Marshal.SizeOf(structure)];
            Marshal.Copy(allocIntPtr, byteArray, 0, Marshal.SizeOf(structure));

            Marshal.FreeHGlobal(allocIntPtr);

            return byteArray;
        }

        /// <summary>
        /// Converts a string to a byte array
        /// </summary>
        /// <param name="str">The string</param>
        /// <param name="array">The array</param>
        public static void ConvertStringToFixedByteArray(string str, byte[] array)
        {
            // Non-ASCII characters become '?'. The text is cut off at the array length, bytes past
            // the string are left as they were, and no terminating zero is added.
            var bytes = System.Text.Encoding.ASCII.GetBytes(str);
            for (int i = 0; i < array.Length && i < bytes.Length; ++i)
            {
                array[i] = bytes[i];
            }
        }

        /// <summary>
        /// Converts a string to a byte array
        /// </summary>
        /// <param name="str">The string</param>
        /// <param name="array">The array</param>
        /// <param name="length">Length of the array converted</param>
        public static unsafe void ConvertStringToFixedByteArray(string str, byte* array, int length)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes(str);
            // The caller must make sure that length does not exceed the real size of the buffer.
            for (int i = 0; i < length && i < bytes.Length; ++i)
            {
                array[i] = bytes[i];
            }
        }

        /// <summary>
        /// Converts a byte array to a string
        /// </summary>
        /// <param name="pStr">Byte array</param>
        /// <param name="maxLength">Maximum length of the string to return</param>
        /// <returns>The string</returns>
        public static unsafe string ConvertByteArrayToString(byte* pStr, int maxLength)
        {
            string str = string.Empty;
            // Reading stops at the first zero byte or after maxLength bytes, whichever comes
            // first. Each byte maps directly to the char with the same value.
            for (int i = 0; i < maxLength; ++i)
            {
                if (pStr[i] == 0)
                {
                    break;
                }
                str += ((char)pStr[i]).ToString();
            }
            return str;
        }
    }
}
