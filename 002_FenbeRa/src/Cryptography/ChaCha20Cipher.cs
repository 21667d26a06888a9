using System;

namespace FenbeRa.Cryptography
{
    /// <summary>
    /// ChaCha20 stream cipher as RFC 7539 gives it: a 32-byte key, a 12-byte nonce and a 32-bit
    /// block counter. Encrypting and decrypting are the same XOR with the key stream.
    /// </summary>
    public sealed class ChaCha20Cipher
    {
        private const int BlockSize = 64;

        private readonly uint[] state = new uint[16];

        public ChaCha20Cipher(byte[] key, byte[] nonce, uint counter)
        {
            if (key == null || key.Length != 32)
            {
                throw new ArgumentException("Key must be 32 bytes", nameof(key));
            }
            if (nonce == null || nonce.Length != 12)
            {
                throw new ArgumentException("Nonce must be 12 bytes", nameof(nonce));
            }
            // "expand 32-byte k"
            state[0] = 0x61707865;
            state[1] = 0x3320646e;
            state[2] = 0x79622d32;
            state[3] = 0x6b206574;
            for (int i = 0; i < 8; i++)
            {
                state[4 + i] = Util.U8To32Little(key, i * 4);
            }
            state[12] = counter;
            state[13] = Util.U8To32Little(nonce, 0);
            state[14] = Util.U8To32Little(nonce, 4);
            state[15] = Util.U8To32Little(nonce, 8);
        }

        /// <summary>
        /// XORs numBytes of input with the key stream into output; the counter goes on from call
        /// to call.
        /// </summary>
        public void EncryptBytes(byte[] output, byte[] input, int numBytes)
        {
            if (numBytes < 0 || numBytes > input.Length || numBytes > output.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(numBytes));
            }
            uint[] x = new uint[16];
            byte[] block = new byte[BlockSize];
            int offset = 0;
            while (numBytes > 0)
            {
                Block(x);
                for (int i = 0; i < 16; i++)
                {
                    Util.ToBytes(block, Util.Add(x[i], state[i]), i * 4);
                }
                state[12] = Util.AddOne(state[12]);
                int n = Math.Min(BlockSize, numBytes);
                for (int i = 0; i < n; i++)
                {
                    output[offset + i] = (byte)(input[offset + i] ^ block[i]);
                }
                offset += n;
                numBytes -= n;
            }
        }

        public void DecryptBytes(byte[] output, byte[] input, int numBytes)
        {
            EncryptBytes(output, input, numBytes);
        }

        private void Block(uint[] x)
        {
            Array.Copy(state, x, 16);
            for (int i = 0; i < 10; i++)
            {
                QuarterRound(x, 0, 4, 8, 12);
                QuarterRound(x, 1, 5, 9, 13);
                QuarterRound(x, 2, 6, 10, 14);
                QuarterRound(x, 3, 7, 11, 15);
                QuarterRound(x, 0, 5, 10, 15);
                QuarterRound(x, 1, 6, 11, 12);
                QuarterRound(x, 2, 7, 8, 13);
                QuarterRound(x, 3, 4, 9, 14);
            }
        }

        private static void QuarterRound(uint[] x, int a, int b, int c, int d)
        {
            x[a] = Util.Add(x[a], x[b]); x[d] = Util.Rotate(Util.XOr(x[d], x[a]), 16);
            x[c] = Util.Add(x[c], x[d]); x[b] = Util.Rotate(Util.XOr(x[b], x[c]), 12);
            x[a] = Util.Add(x[a], x[b]); x[d] = Util.Rotate(Util.XOr(x[d], x[a]), 8);
            x[c] = Util.Add(x[c], x[d]); x[b] = Util.Rotate(Util.XOr(x[b], x[c]), 7);
        }
    }
}
