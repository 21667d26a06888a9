/*
 * Holds one reusable byte buffer together with its used length, an in-use flag and the time it was
 * last freed, for a pool handler to hand out and reclaim. Memory_IsUsed/Memory_SetIsUsed and
 * Locked read and write the same flag, and TimeLastUnlocked reads the freeing time.
 */
using FenbeRa.SystemUtils;

namespace FenbeRa.Performance.Memory
{
    internal sealed class MemoryPool : IMemoryPool
    {
        private bool m_isUsed;
        private long m_freeingTime;
        private int m_usedLength;
        private byte[] m_buffer = new byte[1];

        public MemoryPool(int bytes)
        {
            EZLogger.Info("Creating memory buffer: " + bytes.ToString());
            // UsedLength stays 0 until the caller sets it.
            m_buffer = new byte[bytes];
        }

        public byte[] Buffer { get => m_buffer; set => m_buffer = value; }

        public int Length => m_buffer.Length;

        public bool Memory_IsUsed()
        {
            return m_isUsed;
        }

        /// <summary>
        /// Unlike the Locked setter, this leaves the freeing time unchanged.
        /// </summary>
        public void Memory_SetIsUsed(bool isUsed)
        {
            m_isUsed = isUsed;
        }

        public int UsedLength { get => m_usedLength; set => m_usedLength = value; }

        public long Memory_FreeingTime()
        {
            return m_freeingTime;
        }

        public void Memory_SetFreeingTime(long time)
        {
            m_freeingTime = time;
        }

        /// <summary>
        /// The handler's name for the used flag; unlocking stamps the freeing time that the
        /// handler's expiry reads as TimeLastUnlocked.
        /// </summary>
        public bool Locked
        {
            get => m_isUsed;
            set
            {
                m_isUsed = value;
                if (!value)
                    m_freeingTime = MiscSystemUtils.CurrentTimeMs;
            }
        }

        /// <summary>
        /// Only stored here; nothing in this class writes it.
        /// </summary>
        public long TimeLocked { get; set; }

        public long TimeLastUnlocked => m_freeingTime;

        public void Resize(int bytes)
        {
            // Allocates a new array without copying the old contents, and UsedLength is left
            // unchanged.
            m_buffer = new byte[bytes];
        }

        public override string ToString()
        {
            // Formats as used/capacity, for example 300/1024.
            return m_usedLength.ToString() + "/" + m_buffer.Length.ToString();
        }
    }
}
