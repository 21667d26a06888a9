using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A basic asn.1 decoder that consumes a buffer from the front. Operations like checking the tags
/// report problems through exceptions.
/// </summary>
internal sealed class BerReader
{
    /// <summary>
    /// The data we are decoding
    /// </summary>
    private List<byte> _source;

    /// <summary>
    /// Store where we started so we can see how far along we are
    /// </summary>
    private int _start;

    /// <summary>
    /// Create a decoder on a buffer
    /// </summary>
    /// <param name="source">The data to decode</param>
    internal BerReader(byte[] source)
    {
        // The input is copied into a list so reads can remove bytes from the front; the caller's
        // array is never changed.
        _source = new List<byte>(source.Length);
        _source.AddRange(source);
        // _start keeps the original size, so position is the number of bytes consumed so far.
        _start = _source.Count;
    }

    /// <summary>
    /// Returns how far we have moved through the data
    /// </summary>
    /// <returns>How far we have moved</returns>
    internal int GetPosition()
    {
        // Example: a 10-byte buffer with 3 bytes left gives position 7.
        return _start - _source.Count;
    }

    /// <summary>
    /// How many bytes are there left to decode
    /// </summary>
    /// <returns>The number of bytes remaining</returns>
    internal int GetRemaining()
    {
        return _source.Count;
    }

    /// <summary>
    /// Parse incoming tokens for their length
    /// </summary>
    /// <returns>The length of the tokens to come</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Thrown if the length of the tokens was unable to be determined from the stream</exception>
    private int TokenLength()
    {
        int result = 0;
        int start = GetPosition();
        try
        {
            // Short form: a first byte below 0x80 is the length itself, so 0x05 gives 5.
            byte headerByte = ReadByte();
            if (0 == (headerByte & 0x80))
            {
                return headerByte;
            }
            // Long form: the low seven bits count the big-endian length bytes that follow.
            // Example: 0x82 0x01 0x00 gives a count of 2 and a length of 256.
            int count = (headerByte & 0x7F);
            // More than four length bytes cannot fit an int, so they are rejected with the
            // position of the length header.
            if (count > 4)
            {
                StringBuilder sb = new StringBuilder("Invalid ASN.1 length, too many bytes: ");
                sb.AppendFormat("{0}", count.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(),  start);
            }
            // A first byte of 0x80 gives a count of zero, so the loop does not run and the length
            // is 0.
            while(count-- != 0)
            {
                result <<= 8;
                result |= ReadByte();
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
        
        return result;
    }

    /// <summary>
    /// Skips the tag and reads the contents that follow it
    /// </summary>
    /// <returns>The contents of the tag</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Something went wrong with the parsing</exception>
    internal byte[] ReadOctetString()
    {
        // Every error reports the position of the tag byte, so the message points at the start of
        // the failing element.
        int start = GetPosition();
        int length;
        byte[] result;
        try
        {
            // The tag byte is consumed without being checked, so any tag is accepted here.
            ReadByte();
            length = TokenLength();                
            // The length is checked here so the error carries this element's start position rather
            // than the later one ReadBytes would report.
            if (length > GetRemaining())
            {
                StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
                sb.AppendFormat("{0} but only got {1}", length.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }              
            result = ReadBytes(length);                   
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
        return result;
    }

    /// <summary>
    /// Read the next byte in the stream
    /// </summary>
    /// <returns>The next byte</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Thrown if no more data is available</exception>
    internal byte ReadByte()
    {
        int start = GetPosition();
        // Errors here report the position where the missing byte was expected.
        if(GetRemaining() == 0)
        {
            StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
            sb.AppendFormat("{0} but only got {1}", 1.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
            throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
        }
        return ReadBytes(1)[0];
    }

    /// <summary>
    /// Reads a byte array from the data with available length etc checking
    /// </summary>
    /// <param name="length">How many bytes to read</param>
    /// <returns>The requested bytes</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">When anything goes wrong</exception>
    internal byte[] ReadBytes(int length)
    {
        int start = GetPosition();
        // A length of zero passes this check and returns an empty array.
        if(length > GetRemaining())
        {
            StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
            sb.AppendFormat("{0} but only got {1}", length.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
            throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
        }
        byte[] result = new byte[length];
        try
        {
            _source.CopyTo(0, result, 0, length);
            // RemoveRange shifts the remaining bytes down, so each read costs time in proportion
            // to what is left.
            _source.RemoveRange(0, length);
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
        return result;
    }

    //Now the actual object recognition/parsing functions
    #region Object interrogation functions

    /// <summary>
    /// Detects if the next tokens are a null
    /// </summary>
    /// <returns>True if the next object is a null</returns>
    internal bool IsNullTag()
    {
        // Peeks without consuming. On an empty buffer the list indexer throws
        // ArgumentOutOfRangeException, not BerDecodeException, so callers need GetRemaining()
        // above zero first.
        return 0x05 == _source[0];
    }

    /// <summary>
    /// Reads a null from the current input stream
    /// </summary>
    /// <returns>Always zero</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">The data could not be decoded as a null</exception>
    internal int ReadNull()
    {
        int start = GetPosition();
        try
        {
            byte tag = ReadByte();
            if (0x05 != tag)
            {
                StringBuilder sb = new StringBuilder("ASN.1: wanted tag ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            // A null must have a zero length byte, so 05 00 is the only accepted encoding.
            tag = ReadByte();
            if (tag != 0)
            {
                StringBuilder sb = new StringBuilder("Invalid bool encoding length: ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            return 0;
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }                
    }

    /// <summary>
    /// Detects the start of an ASN.1 chain in the stream
    /// </summary>
    /// <returns>True if the chain is detected</returns>
    internal bool IsSequenceTag()
    {
        // Same peek rule as IsNullTag: the tag stays in the buffer and an empty buffer throws.
        return 0x30 == _source[0];
    }

    /// <summary>
    /// Reads the header of a chain of bytes from the stream without decoding those bytes
    /// </summary>
    /// <returns>The length of the chain</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Something went wrong with the decoding</exception>
    internal int ReadSequenceLength()
    {
        int start = GetPosition();
        int length;
        byte tag;
        try
        {
            tag = ReadByte();
            if (0x30 != tag)
            {
                StringBuilder sb = new StringBuilder("ASN.1: wanted tag ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            // Only the tag and length are consumed. The contents stay in the buffer. Example: 30
            // 03 02 01 05 returns 3 and leaves 02 01 05.
            length = TokenLength();
            if (length > GetRemaining())
            {
                StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
                sb.AppendFormat("{0} but only got {1}", length.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
        return length;
    }

    /// <summary>
    /// Detects an octet string in the stream
    /// </summary>
    /// <returns>True if there is an octet string</returns>
    internal bool IsOctetStringTag()
    {
        // Same peek rule as IsNullTag.
        return 0x04 == _source[0];
    }

    /// <summary>
    /// Reads the header of an octet string from the stream without reading its contents
    /// </summary>
    /// <returns>The length of the octet string</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Something went wrong with the parsing</exception>
    internal int ReadOctetStringLength()
    {
        int start = GetPosition();
        int length;
        byte tag;
        try
        {
            tag = ReadByte();
            if (0x04 != tag)
            {
                StringBuilder sb = new StringBuilder("ASN.1: wanted tag ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            // The contents stay in the buffer, so the next read starts at the first content byte.
            length = TokenLength();
            if (length > GetRemaining())
            {
                StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
                sb.AppendFormat("{0} but only got {1}", length.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
        return length;
    }

    /// <summary>
    /// Detects the start of a bit string in the stream
    /// </summary>
    /// <returns>True if there is a bit string</returns>
    internal bool IsBitStringTag()
    {
        // Same peek rule as IsNullTag.
        return 0x03 == _source[0];
    }

    /// <summary>
    /// Reads the header of a bit string from the stream assuming there are 0 unused bits
    /// </summary>
    /// <returns>The length of the bit string without the zero filler</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Something went wrong with the parsing</exception>
    internal int ReadBitString()
    {
        int start = GetPosition();
        try
        {
            byte tag = ReadByte();
            if (0x03 != tag)
            {
                StringBuilder sb = new StringBuilder("ASN.1: wanted tag ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            int length = TokenLength();
            // The first content byte counts the unused bits in the last byte. It is removed before
            // the check and must be zero. An empty buffer here throws ArgumentOutOfRangeException,
            // which the catch turns into BerDecodeException.
            tag = _source[0];
            _source.RemoveAt(0);
            // The returned length excludes that byte. Example: 03 05 00 AA BB CC DD returns 4 and
            // leaves AA BB CC DD.
            int bitLength = length - 1;
            if (tag != 0)
            {
                throw new CSInteropKeys.BerDecodeException("Unsupported ASN.1 bit string with unused bits", start);
            }
            return bitLength;
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
    }

    /// <summary>
    /// Detects if the next tokens are an Asn.1 integer block
    /// </summary>
    /// <returns>True if they look like we have an integer</returns>
    internal bool IsIntegerTag()
    {
        // Same peek rule as IsNullTag.
        return 0x02 == _source[0];
    }

    /// <summary>
    /// Reads an Asn1 Integer from the current stream
    /// </summary>
    /// <returns>The bytes of the integer</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">When something went wrong with the decoding</exception>
    internal byte[] ReadInteger()
    {
        int start = GetPosition();
        int length;
        byte tag;
        byte[] result;
        try
        {
            tag = ReadByte();
            if (0x02 != tag)
            {
                StringBuilder sb = new StringBuilder("ASN.1: wanted tag ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }

            length = TokenLength();
            if (length > GetRemaining())
            {
                StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
                sb.AppendFormat("{0} but only got {1}", length.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }

            // The content bytes come back as encoded, including any leading 00 sign byte. Example:
            // 02 02 00 80 returns 00 80.
            result = ReadBytes(length);
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);
        }
        return result;
    }

    /// <summary>
    /// Reads an OID without decoding it
    /// </summary>
    /// <returns>The OID as bytes</returns>
    /// <exception cref="CSInteropKeys.BerDecodeException">Something went wrong with the parsing</exception>
    internal byte[] ReadObjectIdentifier()
    {
        int start = GetPosition();
        int i;
        byte[] bytes;
        byte tag;
        try
        {
            tag = ReadByte();
            if (0x06 != tag)
            {
                StringBuilder sb = new StringBuilder("ASN.1: wanted tag ");
                sb.AppendFormat("{0}", tag.ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            int length = TokenLength();
            if (length > GetRemaining())
            {
                StringBuilder sb = new StringBuilder("ASN.1 specifies a longer range than is available: ");
                sb.AppendFormat("{0} but only got {1}", length.ToString(CultureInfo.InvariantCulture), GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new CSInteropKeys.BerDecodeException(sb.ToString(), start);
            }
            // The OID content is copied raw, one byte at a time, with no decoding of arcs. A
            // length of zero yields an empty array.
            bytes = new byte[length];
            for (i = 0; i < length; i++)
            {
                bytes[i] = _source[0];
                _source.RemoveAt(0);
            }
        }
        catch (ArgumentOutOfRangeException e)
        {
            throw new CSInteropKeys.BerDecodeException("Unexpected end of ASN.1 data", start, e);               
        }
        return bytes;
    }
    #endregion
}
