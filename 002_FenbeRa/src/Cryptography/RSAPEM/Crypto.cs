using System.Security.Cryptography;

namespace FenbeRa.Cryptography.RSAPEM
{
    /// <summary>
    /// PEM text of an RSA key in the forms RSACryptoServiceProviderExtension.GetDERFromPEM reads:
    /// "RSA PRIVATE KEY" (PKCS#1) for the private key, "PUBLIC KEY" (X.509) for the public one.
    /// </summary>
    public static class Crypto
    {
        public static string ExportPrivateKeyToRSAPEM(RSACryptoServiceProvider rsa)
        {
            return rsa.ExportRSAPrivateKeyPem();
        }

        public static string ExportPublicKeyToX509PEM(RSACryptoServiceProvider rsa)
        {
            return rsa.ExportSubjectPublicKeyInfoPem();
        }
    }
}
