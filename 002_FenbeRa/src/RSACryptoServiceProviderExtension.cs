/*
 * Loads RSA keys into an RSACryptoServiceProvider from PEM text or DER bytes using BouncyCastle.
 * PEM input is re-encoded to DER by GetDERFromPEM, then the DER methods decode it, convert it to
 * RSAParameters and import it. Keys of the wrong kind raise ArgumentException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

public static class RSACryptoServiceProviderExtension
{
    public static void LoadPublicKeyDER(this RSACryptoServiceProvider provider, byte[] DERData)
    {
        // The DER must hold a SubjectPublicKeyInfo; a non-RSA key fails the cast, gives null and
        // is rejected.
        var bRSAKey = PublicKeyFactory.CreateKey(DERData) as RsaKeyParameters;
        if (bRSAKey == null)
        {
            throw new ArgumentException("Key is not a RSA public key");
        }
        provider.ImportParameters(DotNetUtilities.ToRSAParameters(bRSAKey));
    }

    public static void LoadPrivateKeyDER(this RSACryptoServiceProvider provider, byte[] DERData)
    {
        // Only private keys carrying CRT components pass this cast.
        var bRSAKey = PrivateKeyFactory.CreateKey(DERData) as RsaPrivateCrtKeyParameters;
        if (bRSAKey == null)
            throw new ArgumentException("Key is not a RSA private key");
        provider.ImportParameters(DotNetUtilities.ToRSAParameters(bRSAKey));
    }

    public static void LoadPublicKeyPEM(this RSACryptoServiceProvider provider, string sPEM)
    {
        var bDER = GetDERFromPEM(sPEM);
        provider.LoadPublicKeyDER(bDER);
    }

    public static void LoadPrivateKeyPEM(this RSACryptoServiceProvider provider, string sPEM)
    {
        var bDER = GetDERFromPEM(sPEM);
        provider.LoadPrivateKeyDER(bDER);
    }

    public static byte[] GetDERFromPEM(string pemString)
    {
        using var reader = new StringReader(pemString);
        // When no PEM block is found, ReadObject yields null, which matches neither branch and
        // reaches the final throw.
        var pemObj = new PemReader(reader).ReadObject();

        // Convert public key to DER format
        if (pemObj is AsymmetricKeyParameter keyParameters)
        {
            return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyParameters).GetEncoded();
        }

        // Convert private key to DER format
        if (pemObj is AsymmetricCipherKeyPair keyPair)
        {
            // Only the private half is encoded, as the PrivateKeyInfo DER that LoadPrivateKeyDER
            // decodes.
            return PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private).GetEncoded();
        }

        throw new ArgumentException("Key in PEM was not recognised as public or private");
    }
}
