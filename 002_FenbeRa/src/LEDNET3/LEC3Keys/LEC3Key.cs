/*
 * Holds one device's RSA key pair as DER bytes, a serial number and a 256-byte random activation
 * key, and turns them into device commands and stored forms. Generate or a load method fills the
 * DerFile fields first. The key-sending methods then encrypt session key material with the public
 * key through CryptOverRSA and frame it behind a 12-byte header. The state round-trips through
 * XML, mostly as uppercase hex text, and through a binary form that carries only the serial and
 * the public key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FenbeRa.Cryptography.RSAPEM;
using FenbeRa.Ethernet;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using static FenbeRa.LEDNET3.LEC3Structs.BLConfig3;

namespace FenbeRa.LEDNET3.LEC3Keys
{
    public class LEC3Key
    {
        /// <summary>
        /// A mutable struct holding DER key bytes and a private/public flag; the owning class calls
        /// its fill methods on its fields directly, so the changes land in those fields.
        /// </summary>
        public struct DerFile
        {
            private byte[] dataCore;
            private bool bIsPrivate;
            /// <summary>
            /// The PEM text from Crypto is converted to DER and copied into a new array owned by
            /// dataCore.
            /// </summary>
            private void SetDataFromFile(string file)
            {
                byte[]? fileBytes = null;
                fileBytes = RSACryptoServiceProviderExtension.GetDERFromPEM(file);
                dataCore = new byte[fileBytes.Length];
                fileBytes.CopyTo(dataCore, 0);
            }
            public void FillPrivate(RSACryptoServiceProvider rsa)
            {
                SetDataFromFile(Crypto.ExportPrivateKeyToRSAPEM(rsa));
                bIsPrivate = true;
            }

            public void FillPublic(RSACryptoServiceProvider rsa)
            {
                SetDataFromFile(Crypto.ExportPublicKeyToX509PEM(rsa));
                bIsPrivate = false;
            }

            public bool IsPrivate()
            {
                return bIsPrivate;
            }
            /// <summary>
            /// Gives two uppercase hex digits per byte, e.g. bytes 0x0A 0xFF give "0AFF";
            /// FromString reverses this.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder(dataCore.Length * 2);
                foreach (byte b in dataCore)
                {
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();
            }
            /// <summary>
            /// Reads the text two characters at a time as a hex byte: "0AFF" gives {0x0A, 0xFF}, an
            /// empty string gives an empty array, and an odd length makes the final Substring
            /// throw.
            /// </summary>
            public void FromString(string s, bool isPrivate = false)
            {
                bIsPrivate = isPrivate;
                int NumberChars = s.Length;
                byte[] bytes = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
                }

                dataCore = bytes;

            }
            public byte[] GetKey()
            {
                return dataCore;
            }
            public void SetKey(byte[] newKey)
            {
                dataCore = newKey;
            }
        }

        #region key attributes
        private DerFile privateKey;
        public DerFile Private_key
        {
            get { return privateKey; }
            set { privateKey = value; }
        }

        private DerFile publicKey;
        public DerFile Public_key
        {
            get { return publicKey; }
            set { publicKey = value; }
        }

        private bool hasPrivate = false;

        /// <summary>
        /// Six bytes, but Generate, LoadPublicFromBinary and SerialNumberUInt32 touch only the
        /// first four.
        /// </summary>
        private byte[] serialNumber = { 0, 0, 0, 0, 0, 0 };
        public byte[] SerialNumber { get => serialNumber; set => serialNumber = value; }
        /// <summary>
        /// Reads the first four bytes in host byte order, matching what BitConverter.GetBytes
        /// writes in Generate.
        /// </summary>
        public UInt32 SerialNumberUInt32 { get => BitConverter.ToUInt32(serialNumber, 0); }

        private byte[] activationKey = new byte[256];
        public byte[] MasterActivationKey { get => activationKey; }

        public const UInt32 KeyHeader = 1497713479; //0x59454B47

        private string nameOfNode = string.Empty;


        /// <summary>
        /// Writes the serial into the first four bytes, creates a new RSA key of length bits,
        /// stores both halves as DER and fills the activation key with random bytes. Exceptions are
        /// only printed, so a failed call can leave the serial set without keys.
        /// </summary>
        public void Generate(UInt32 serialNumber, UInt32 length)
        {
            try
            {
                BitConverter.GetBytes(serialNumber).CopyTo(this.serialNumber, 0);

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider((int)length);

                privateKey.FillPrivate(rsa);
                hasPrivate = true;

                publicKey.FillPublic(rsa);

                RandomNumberGenerator.Fill(activationKey);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        public bool isPrivate()
        {
            return hasPrivate;
        }
        #endregion


        #region LEC3Commands

        /// <summary>
        /// Combines the caller's product type, MAC, hardware version and date with this key's
        /// serial, private key DER and activation key into a BLConfigFull, and returns its bytes.
        /// </summary>
        public byte[] GetBlConfigCommandData(ProductType productType, byte[] mac, byte[] hwVers, byte[] date)
        {
            LEC3Structs.BLConfigFull blConfigFull = new LEC3Structs.BLConfigFull();

            blConfigFull.Fill(productType, mac, serialNumber, hwVers, date, privateKey.GetKey(), activationKey);

            return blConfigFull.GetByteArray();
        }

        /// <summary>
        /// The plaintext is 32 bytes: a 16-byte key at offset 0 and a 16-byte IV at 16, so longer
        /// arrays make CopyTo throw. It is RSA-encrypted with the public key and sent as command 6.
        /// </summary>
        public void SendAESKey(SoltetixAsyncTCPSocket tcpSocket, byte[] key, byte[] iv)
        {
            byte[] dataToEncrypt = new byte[32];

            key.CopyTo(dataToEncrypt, 0);
            iv.CopyTo(dataToEncrypt, 16);

            byte[] encryptedData = CryptOverRSA(dataToEncrypt);

            SendLEC3Command2(tcpSocket, 6u, encryptedData);

        }

        /// <summary>
        /// The plaintext is 48 bytes: the 32-byte key at 0, a 12-byte nonce at 32 and the counter
        /// as 4 bytes at 44. It is RSA-encrypted and sent as command 7.
        /// </summary>
        public void SendChaChaKey(SoltetixAsyncTCPSocket tcpSocket, byte[] key, byte[] nonce, uint counter)
        {
            byte[] dataToEncrypt = new byte[48];

            key.CopyTo(dataToEncrypt, 0);

            nonce.CopyTo(dataToEncrypt, 32);

            BitConverter.GetBytes(counter).CopyTo(dataToEncrypt, 32+12);

            byte[] encryptedData = CryptOverRSA(dataToEncrypt);

            SendLEC3Command2(tcpSocket, 7u, encryptedData);
        }

        /// <summary>
        /// Uses the same 48-byte layout and command 7 as SendChaChaKey, but returns the framed
        /// packet instead of sending it.
        /// </summary>
        public byte[] GetChaChaKeyCmd(byte[] key, byte[] nonce, uint counter)
        {
            byte[] dataToEncrypt = new byte[48];

            key.CopyTo(dataToEncrypt, 0);

            nonce.CopyTo(dataToEncrypt, 32);

            BitConverter.GetBytes(counter).CopyTo(dataToEncrypt, 32 + 12);

            byte[] encryptedData = CryptOverRSA(dataToEncrypt);

            return PrepareLEC3Command(7u, encryptedData);
        }


        /// <summary>
        /// Encrypts with the stored public key using PKCS#1 v1.5 padding. The block limit equals
        /// the key size in bytes minus 11; for 2048 bits, (2048 - 384) / 8 + 37 = 245. Shorter
        /// input, such as the 32- and 48-byte key payloads, becomes one ciphertext of key-size
        /// length (256 bytes at 2048 bits).
        /// </summary>
        public byte[] CryptOverRSA(byte[] data)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.PersistKeyInCsp = false;

            rsa.LoadPublicKeyDER(publicKey.GetKey());



            int MAX_ENCRYPT_BLOCK = (rsa.KeySize - 384) / 8 + 37;
            if (data.Length < MAX_ENCRYPT_BLOCK)
            {
                return rsa.Encrypt(data, false);
            }
            // Longer data is cut into chunks of at most MAX_ENCRYPT_BLOCK bytes, each encrypted
            // separately; 500 bytes at 2048 bits give chunks of 245, 245 and 10.
            int offset = 0;


            ByteArray cache = new ByteArray();
            while (data.Length - offset > 0)
            {
                int j = data.Length - offset;
                if (j > MAX_ENCRYPT_BLOCK)
                {
                    j = MAX_ENCRYPT_BLOCK;
                }
                byte[] tempData = new byte[j];
                System.Array.Copy(data, offset, tempData, 0, j);

                byte[] x = rsa.Encrypt(tempData, false);
                cache.Append(x, 0, 0);

                offset += j;


            }

            return cache.ToArray();
        }

        /// <summary>
        /// Decrypts a single PKCS#1 v1.5 block with the stored private key without splitting the
        /// input, so data must be one key-size ciphertext.
        /// </summary>
        public byte[] DecryptOverRSA(byte[] data)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.PersistKeyInCsp = false;
            rsa.LoadPrivateKeyDER(privateKey.GetKey());

            return rsa.Decrypt(data, false);
        }

        /// <summary>
        /// Expects child nodes for the serial, public key and name, plus the private key and
        /// activation key when isPrivate is set. A missing node makes SelectSingleNode return null,
        /// and the InnerText access then throws.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlNode device, bool isPrivate = false)
        {
            System.Xml.XmlNode serialNumber = device.SelectSingleNode(FenbeRa.Constants.ClientSettings.SerialNo);
            this.serialNumber = convertSerial(serialNumber.InnerText);

            if (isPrivate)
            {
                System.Xml.XmlNode privateKey = device.SelectSingleNode(FenbeRa.Constants.ClientSettings.PrivateKey);
                this.privateKey.FromString(privateKey.InnerText, false);
                this.hasPrivate = true;

                byte[] tempActivationKey = convertSerial(device.SelectSingleNode(FenbeRa.Constants.ClientSettings.ActiviationKey).InnerText);
                // The activation key must decode to exactly 256 bytes (512 hex characters). The
                // private key has already been replaced when this throws.
                if (tempActivationKey.Length == activationKey.Length)
                {
                    activationKey = tempActivationKey;
                }
                else
                {
                    throw new Exception("Incorrect Activation Key Length!");
                }
            }

            System.Xml.XmlNode publicKey = device.SelectSingleNode(FenbeRa.Constants.ClientSettings.PublicKey);
            this.publicKey.FromString(publicKey.InnerText, false);

            System.Xml.XmlNode name = device.SelectSingleNode(FenbeRa.Constants.ClientSettings.Name);
            nameOfNode = name.InnerText;
        }

        /// <summary>
        /// Writes the serial, then the private key (only when isPrivate), the public key, the name
        /// and the activation key. Exceptions are printed and swallowed, so the writer can be left
        /// inside an unfinished element.
        /// </summary>
        public void SaveToXML(System.Xml.XmlWriter xmlWriter, bool isPrivate)
        {
            try
            {
                xmlWriter.WriteElementString(FenbeRa.Constants.ClientSettings.SerialNo, convertSerialToString(serialNumber));
                if (isPrivate)
                {
                    xmlWriter.WriteElementString(FenbeRa.Constants.ClientSettings.PrivateKey, privateKey.ToString());
                }
                xmlWriter.WriteElementString(FenbeRa.Constants.ClientSettings.PublicKey, publicKey.ToString());

                xmlWriter.WriteElementString(FenbeRa.Constants.ClientSettings.Name, nameOfNode);

                xmlWriter.WriteElementString(FenbeRa.Constants.ClientSettings.ActiviationKey, convertSerialToString(activationKey));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// The layout is KeyHeader, the serial as a UInt32, the DER length and then the DER bytes,
        /// each integer as 4 host-order bytes; a 294-byte key gives a 306-byte blob.
        /// </summary>
        public byte[] SavePublicToBinary()
        {
            MemoryStream ms = new MemoryStream();

            byte[] bytes = BitConverter.GetBytes(KeyHeader);
            ms.Write(bytes, 0, bytes.Length);

            bytes = BitConverter.GetBytes(SerialNumberUInt32);
            ms.Write(bytes, 0, bytes.Length);

            byte[] publicKey_der = publicKey.GetKey();
            bytes = BitConverter.GetBytes((UInt32)publicKey_der.Length);
            ms.Write(bytes, 0, bytes.Length);
            ms.Write(publicKey_der, 0, publicKey_der.Length);

            return ms.ToArray();
        }

        /// <summary>
        /// Reads the SavePublicToBinary layout back and changes only the first four serial bytes
        /// and the public key. A truncated blob yields fewer key bytes than keyLen, because
        /// ReadBytes stops at the end of the stream.
        /// </summary>
        public void LoadPublicFromBinary(byte[] data)
        {
            BinaryReader bs = new BinaryReader(new MemoryStream(data));
            if (bs.ReadUInt32() != KeyHeader)
            {
                throw new Exception("Incorrect Key Database!");
            }
            BitConverter.GetBytes(bs.ReadUInt32()).CopyTo(serialNumber, 0);
            UInt32 keyLen = bs.ReadUInt32();
            var rawKey = bs.ReadBytes((int)keyLen);

            publicKey.SetKey(rawKey);
        }

        private static string convertSerialToString(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        private static byte[] convertSerial(string s)
        {
            int NumberChars = s.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            }
            return bytes;
        }

        #endregion


        #region LEC3 Private methods

        /// <summary>
        /// The frame is "LMMC", the command number, the payload length and then the payload, a
        /// 12-byte header in all; a 256-byte RSA block gives a 268-byte packet. Send failures are
        /// only printed.
        /// </summary>
        private void SendLEC3Command2(SoltetixAsyncTCPSocket tcpSocket, UInt32 commandNum, byte[] commandData)
        {
            try
            {
                byte[] packet = new byte[12 + commandData.Length];

                Encoding.ASCII.GetBytes("LMMC").CopyTo(packet, 0);
                BitConverter.GetBytes(commandNum).CopyTo(packet, 4);
                BitConverter.GetBytes(commandData.Length).CopyTo(packet, 8);
                commandData.CopyTo(packet, 12);

                tcpSocket.Send(packet, 0);


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private byte[] PrepareLEC3Command(UInt32 commandNum, byte[] commandData)
        {
            byte[] packet = new byte[12 + commandData.Length];

            Encoding.ASCII.GetBytes("LMMC").CopyTo(packet, 0);
            BitConverter.GetBytes(commandNum).CopyTo(packet, 4);
            BitConverter.GetBytes(commandData.Length).CopyTo(packet, 8);
            commandData.CopyTo(packet, 12);

            return packet;
        }

        #endregion
    }
}
