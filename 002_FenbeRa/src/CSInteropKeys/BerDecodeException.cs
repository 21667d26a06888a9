using System;

namespace CSInteropKeys
{
    /// <summary>
    /// Thrown by BerReader when ASN.1 data can't be decoded; Position is the offset of the element
    /// that failed.
    /// </summary>
    public sealed class BerDecodeException : Exception
    {
        public BerDecodeException(string message, int position)
            : base(message)
        {
            Position = position;
        }

        public BerDecodeException(string message, int position, Exception innerException)
            : base(message, innerException)
        {
            Position = position;
        }

        public int Position { get; }
    }
}
