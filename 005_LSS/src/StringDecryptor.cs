using System;
using System.IO;
using System.Text;

using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;

/// <summary>
/// Turns Base64 text into plain text using the stored key and IV.
/// </summary>
internal sealed class StringDecryptor
{
    string IV;
    string encKey;

    public string Decrypt(string cipherText)
    {
        // FromBase64String throws FormatException for input that is not valid Base64.
        var result = DecryptAes(getCipherBytes(cipherText), this.encKey, this.IV);
        if (result != null)
            return result;

        // DecryptAes returns null for an empty plaintext, and that becomes an empty string here.
        return "";
    }

    private static byte[] getCipherBytes(string cipherText)
    {
        var cipherTraits = System.Convert.FromBase64String(cipherText);
        return cipherTraits;
    }

    /// <summary>
    /// Decrypts the given bytes using the given key and IV.
    /// </summary>
    /// <param name="cipherBytes">The encrypted bytes.</param>
    /// <param name="Key">The decryption key.</param>
    /// <param name="IV">The initialization vector (must match the one used for encryption).</param>
    /// <returns>The first line of the decrypted string.</returns>
    [return: System.Diagnostics.CodeAnalysis.MaybeNull]
    public static string DecryptAes(byte[] cipherBytes, string Key, string IV)
    {
        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

        // Convert key and IV to bytes
        byte[] keyBytes = encoding.GetBytes(Key);
        // Sizes are UTF-8 byte counts, not character counts, and a non-ASCII character takes more
        // than one byte.
        byte[] ivBytes = encoding.GetBytes(IV);

        // Validate key and IV sizes
        if (ivBytes.Length != 32)
            throw new ArgumentException("IV must be 32 bytes for 256-bit block size.");
        if (keyBytes.Length != 16 && keyBytes.Length != 24 && keyBytes.Length != 32)
            throw new ArgumentException("Key must be 16, 24, or 32 bytes.");

        // Set up cipher
        var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new RijndaelEngine(256)), new Pkcs7Padding());
        cipher.Init(false, new ParametersWithIV(new KeyParameter(keyBytes), ivBytes));

        // Decrypt
        byte[] decrypted = new byte[cipher.GetOutputSize(cipherBytes.Length)];
        int len = cipher.ProcessBytes(cipherBytes, 0, cipherBytes.Length, decrypted, 0);
        // DoFinal strips the PKCS7 padding and throws InvalidCipherTextException when the padding
        // is malformed, for example with a wrong key.
        len += cipher.DoFinal(decrypted, len);

        // Convert to string
        string result = encoding.GetString(decrypted, 0, len);
        using (var reader = new StringReader(result))
        {
            // Only the text before the first line break is returned.
            return reader.ReadLine();
        }
    }

}
