using System;
using FenbeRa.SystemUtils;

namespace FenbeRa.Performance
{
    public partial class ByteArray
    {
        /// <summary>
        /// Replaces the contents with the structure's bytes as marshalled, reusing the buffer;
        /// UsedLength becomes the structure's size.
        /// </summary>
        public void CopyFromStructure(object structure)
        {
            byte[] bytes = MarshalUtils.ConvertStructureToByte(structure);
            if (MaxLength < bytes.Length)
            {
                IncreaseMaxSize(bytes.Length);
            }
            Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
            capacity = bytes.Length;
        }
    }
}
