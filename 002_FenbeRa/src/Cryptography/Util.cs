/*
 * Static 32-bit word helpers: rotation, xor, wrapping addition, and conversion between four
 * little-endian bytes and a uint.
 */
using System;

namespace FenbeRa.Cryptography
{
    public class Util
    {
        /// <summary>
        /// Left rotate where bits shifted out of the top re-enter at the bottom, e.g.
        /// Rotate(0x80000001, 1) gives 0x00000003.
        /// </summary>
        public static uint Rotate(uint v, int c)
        {
            return (v << c) | (v >> (32 - c));
        }

        public static uint XOr(uint v, uint w)
        {
            return v ^ w;
        }

        public static uint Add(uint v, uint w)
        {
            return v + w;
        }

        public static uint AddOne(uint v)
        {
            return v + 1;
        }

        /// <summary>
        /// Reads four bytes least-significant first, so {0x01,0x02,0x03,0x04} yields 0x04030201;
        /// inputOffset+3 must lie within p.
        /// </summary>
        public static uint U8To32Little(byte[] p, int inputOffset)
        {
            return ((((uint)p[inputOffset]) | 
                ((uint)p[inputOffset + 1] << 8) |
                ((uint)p[inputOffset + 2] << 16) |
                ((uint)p[inputOffset + 3] << 24)));
        }

        public static void ToBytes(byte[] output, uint input, int outputOffset)
        {
            if (outputOffset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(outputOffset), "Value must be non-negative.");
            }

            // Inverse of U8To32Little: the low byte goes to the lowest index.
            output[outputOffset] = (byte)input;
            output[outputOffset + 1] = (byte)(input >> 8);
            output[outputOffset + 2] = (byte)(input >> 16);
            output[outputOffset + 3] = (byte)(input >> 24);

        }
    }
}
