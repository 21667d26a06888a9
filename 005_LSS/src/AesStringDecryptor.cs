/*
 * Decrypts Base64 text that was encrypted with Rijndael using a 256-bit block, in CBC mode with
 * PKCS7 padding, through BouncyCastle. Decrypt decodes the Base64 and hands the instance's key and
 * IV text to DecryptAes. DecryptAes turns both into UTF-8 bytes, checks their lengths, decrypts,
 * and returns only the first line of the plaintext.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

internal sealed class AesStringDecryptor
{
    private string ivText;
    private string keyText;

    public string Decrypt(string encryptedText)
    {
        // An empty plaintext makes ReadLine return null, and that null is turned into "" here.
        string result = DecryptAes(FromBase64(encryptedText), keyText, ivText);
        if (result != null)
        {
            return result;
        }
        return "";
    }

    private static byte[] FromBase64(string text)
    {
        return Convert.FromBase64String(text);
    }

    public static string DecryptAes(byte[] cipherBytes, string key, string iv)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        // Lengths are counted in UTF-8 bytes, so 16 ASCII characters give a 128-bit key, but a
        // non-ASCII character adds more than one byte.
        byte[] keyBytes = encoding.GetBytes(key);
        byte[] ivBytes = encoding.GetBytes(iv);

        // A 256-bit Rijndael block needs a 32-byte IV, twice the 16 bytes that standard AES uses.
        if (ivBytes.Length != 32)
        {
            throw new ArgumentException("IV must be 32 bytes for 256-bit block size.");
        }
        if (keyBytes.Length != 16 && keyBytes.Length != 24 && keyBytes.Length != 32)
        {
            throw new ArgumentException("Key must be 16, 24, or 32 bytes.");
        }

        RijndaelEngine engine = new RijndaelEngine(256);
        CbcBlockCipher blockCipher = new CbcBlockCipher(engine);
        PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(blockCipher, new Pkcs7Padding());
        cipher.Init(false, new ParametersWithIV(new KeyParameter(keyBytes), ivBytes));

        byte[] output = new byte[cipher.GetOutputSize(cipherBytes.Length)];
        int length = cipher.ProcessBytes(cipherBytes, 0, cipherBytes.Length, output, 0);
        // DoFinal strips the PKCS7 padding, so length is at most the GetOutputSize buffer and only
        // that prefix is decoded.
        length += cipher.DoFinal(output, length);

        string text = encoding.GetString(output, 0, length);
        using (StringReader reader = new StringReader(text))
        {
            return reader.ReadLine();
        }
    }
}
