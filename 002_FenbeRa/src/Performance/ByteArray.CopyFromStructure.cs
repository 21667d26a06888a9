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
            Clear();
            Append(MarshalUtils.ConvertStructureToByte(structure));
        }
    }
}
