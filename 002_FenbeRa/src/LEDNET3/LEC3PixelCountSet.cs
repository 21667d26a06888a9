/*
 * Sets the LED pixel count of an LEC3 device through the SpecialSettings command, either directly
 * or via a file written now and sent later. The count and the key's master activation data go into
 * a SpecialSettings struct. That struct is marshalled, checksummed, compressed, prefixed with a
 * DataReadyToCrypt record and encrypted with CryptOverRSA, the same way in the direct path and in
 * GenerateSetPixelFile. The file holds a 16-byte packed header with its own marker, followed by
 * the encrypted bytes. ReadSetPixelFile checks and strips the header, and
 * SetPixelCountFromFileData sends the result unchanged. Device calls poll for a SpecialSettings
 * reply whose first byte is 0.
 */
using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.SystemUtils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using static FenbeRa.LEDNET3.LEC3Structs;

namespace FenbeRa.LEDNET3
{
    public static class LEC3PixelCountSet
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3SpecialSettingsFileHeader
        {
            /// <summary>
            /// This marker differs from the activation file's, so an activation file fails IsValid
            /// in ReadSetPixelFile.
            /// </summary>
            public const uint ActFileHeader = 0x4358504C;       // LPXC

            public UInt32 header;
            public UInt32 serial;
            public UInt32 checksum;
            public UInt32 dataSize; // Size of the data following header (checksum only)

            public void Init(UInt32 serial, UInt32 checksum, UInt32 dataSize)
            {
                header = ActFileHeader;
                this.serial = serial;
                this.checksum = checksum;
                this.dataSize = dataSize;
            }
            public bool IsValid() { return header == ActFileHeader; }
        }

        /// <summary>
        /// Waits up to 10000 ms for the connection, then looks the key up by the serial parameter.
        /// The serial in the log line comes from the device configuration instead.
        /// </summary>
        public static bool SetLEC3PixelCount(LEC3Device ld, UInt32 serial, UInt16 ledCount, LEC3KeyDatabase db)
        {
            if (!ld.WaitForConnection(10000))
            {
                EZLogger.Error("Could not connect to device : " + ld.IP.ToString());
                return false;
            }

            EZLogger.Info("Reading PixelCount for device with serial = " + ld.Config.Value.blConfig.SerialNumber.ToString());

            LEC3Key key = db.GetKeyForSerial(serial);

            return SetLEC3PixelCount(ld, ledCount, key);
        }

        private static bool SetLEC3PixelCount(LEC3Device ld, UInt16 ledCount, LEC3Key key)
        {
            // Rejects both null and empty master data, since SpecialSettings.Init takes it as
            // input; GenerateSetPixelFile rejects only null.
            if (key.MasterActivationKey == null || key.MasterActivationKey.Length == 0)
            {
                EZLogger.Error("We cannot set spacial settings if we have no Master Key!");
                return false;
            }

            LEC3Structs.SpecialSettings special = new LEC3Structs.SpecialSettings();
            special.Init(ledCount, key.MasterActivationKey);

            DataReadyToCrypt dataToCrypt = new DataReadyToCrypt();

            Byte[] specialData = MarshalUtils.ConvertStructureToByte(special);

            // rawSize and checksum describe the uncompressed struct, and comressedSize gives the
            // number of bytes that follow the record in the encrypted buffer.
            dataToCrypt.rawSize = (uint)specialData.Length;
            dataToCrypt.checksum = LEC3Utils.CountChecksum(specialData);

            Byte[] compressedData = LEC3Utils.CompressFrame(specialData);
            dataToCrypt.comressedSize = (uint)compressedData.Length;   // If data was not compressed, this will be equal to rawSize

            Byte[] dataToCryptBin = MarshalUtils.ConvertStructureToByte(dataToCrypt);

            Byte[] content = new byte[dataToCryptBin.Length + compressedData.Length];
            dataToCryptBin.CopyTo(content, 0);
            compressedData.CopyTo(content, dataToCryptBin.Length);

            Byte[] encrypted = key.CryptOverRSA(content);
            // A null result from CryptOverRSA stops the call before anything is sent to the
            // device.
            if (encrypted == null)
            {
                EZLogger.Error("Crypt failed! This key is probably corrupt");
                return false;
            }

            EZLogger.Info("Sending Command for LED Count");

            ld.SendCommand(LEC3Command.Commands.SpecialSettings, encrypted, false);

            EZLogger.Info("Sent command to device : " + ld.TcpSocket.ConnectedIPAddress.ToString() + ". Will wait for response...");

            // The deadline is 10 s after sending, and each SpecialSettings reply adds only 1000
            // ms. For example, a reply at 4 s that is not a success moves the limit from 10 s to
            // 11 s.
            long tout = MiscSystemUtils.CurrentTimeMs + 10000;
            bool ok = false;
            while (!ok)
            {
                if (MiscSystemUtils.CurrentTimeMs >= tout)
                    break;

                LEC3Command cmd = ld.GetReceivedCommand(LEC3Command.Commands.SpecialSettings);
                if (cmd != null)
                {
                    EZLogger.Info("Received cmd from device : " + ld.TcpSocket.ConnectedIPAddress.ToString());
                    tout = tout + 1000;
                    // Success needs a non-empty reply with first byte 0. Other replies are dropped
                    // and polling continues every 10 ms.
                    if ((cmd.CmdData.Length > 0) && cmd.CmdData[0] == 0)
                    {
                        EZLogger.Info("OK");
                        ok = true;
                        break;
                    }
                }
                Thread.Sleep(10);
            }

            // The device is closed and re-initialised on success and on timeout alike, and only
            // then is the timeout logged.
            ld.Close();
            ld.Init();

            if (!ok)
            {
                EZLogger.Info("TimeOut");
            }

            return ok;
        }


        /// <summary>
        /// Returns false without creating the file when the key, its master data or the encryption
        /// result is null. An empty master key is not rejected here.
        /// </summary>
        public static bool GenerateSetPixelFile(string filename, ushort ledCount, LEC3Key key)
        {
            if (key == null)
            {
                EZLogger.Error("No key!");
                return false;
            }

            Byte[] dataToSend;  // Encrypted data to send to device

            DataReadyToCrypt dataToCrypt = new DataReadyToCrypt();

            if (key.MasterActivationKey == null)
            {
                EZLogger.Error("Master Activation Key is missing");
                return false;
            }

            LEC3Structs.SpecialSettings settings = new LEC3Structs.SpecialSettings();
            settings.Init(ledCount, key.MasterActivationKey);

            Byte[] specialRawData = MarshalUtils.ConvertStructureToByte(settings);

            dataToCrypt.rawSize = (uint)specialRawData.Length;
            dataToCrypt.checksum = LEC3Utils.CountChecksum(specialRawData);

            Byte[] settingsCompressed = LEC3Utils.CompressFrame(specialRawData);

            dataToCrypt.comressedSize = (uint)settingsCompressed.Length;   // If data was not compressed, this will be equal to rawSize

            Byte[] dataToCryptBin = MarshalUtils.ConvertStructureToByte(dataToCrypt);

            Byte[] content = new byte[dataToCryptBin.Length + settingsCompressed.Length];
            dataToCryptBin.CopyTo(content, 0);
            settingsCompressed.CopyTo(content, dataToCryptBin.Length);

            dataToSend = key.CryptOverRSA(content);
            if (dataToSend == null)
            {
                EZLogger.Error("Crypt failed! This key is probably corrupt");
                return false;
            }

            using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
            {
                LEC3SpecialSettingsFileHeader header = new LEC3SpecialSettingsFileHeader();
                // Checksum and size cover the encrypted bytes only; ReadSetPixelFile recomputes
                // both from what follows the header.
                header.Init(key.SerialNumberUInt32, LEC3Utils.CountChecksum(dataToSend, (uint)dataToSend.Length), (uint)dataToSend.Length);

                writer.Write(MarshalUtils.ConvertStructureToByte(header));
                writer.Write(dataToSend);
            }

            return true;
        }

        /// <summary>
        /// A bad marker or size mismatch throws, but a checksum mismatch is logged and returns
        /// false. In that case serial stays 0 while dataToSend still holds the bytes read.
        /// </summary>
        public static bool ReadSetPixelFile(string filename, out UInt32 serial, out byte[] dataToSend)
        {
            serial = 0;
            dataToSend = null;

            using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
            {
                int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(LEC3SpecialSettingsFileHeader));
                LEC3SpecialSettingsFileHeader header = (LEC3SpecialSettingsFileHeader)MarshalUtils.ConvertByteToStruct(reader.ReadBytes(headerSize), 0, typeof(LEC3SpecialSettingsFileHeader));
                if (!header.IsValid())
                    throw new Exception("Invalid header");

                // dataSize must equal the file length minus the 16-byte header, so truncated or
                // padded files are rejected before the payload is read.
                if (header.dataSize != (reader.BaseStream.Length - headerSize))
                    throw new Exception("Invalid dataSize");

                dataToSend = reader.ReadBytes((int)header.dataSize);

                if (header.checksum != LEC3Utils.CountChecksum(dataToSend, (uint)dataToSend.Length))
                {
                    EZLogger.Error("Checksum failure on LED Count File");
                    return false;
                }

                serial = header.serial;
            }
            return true;
        }

        /// <summary>
        /// Sends fileData unchanged, expecting the encrypted bytes from ReadSetPixelFile. The
        /// connection wait and the first reply wait are both 5000 ms, and each reply extends the
        /// reply deadline by 2000 ms.
        /// </summary>
        public static bool SetPixelCountFromFileData(LEC3Device ld, byte[] fileData)
        {
            if (!ld.WaitForConnection(5000))
            {
                EZLogger.Error("Could not connect to device : " + ld.IP.ToString());
                return false;
            }

            ld.SendCommand(LEC3Command.Commands.SpecialSettings, fileData, false);

            EZLogger.Info("Sent command to device : " + ld.TcpSocket.ConnectedIPAddress.ToString() + ". Will wait for response...");

            long tout = MiscSystemUtils.CurrentTimeMs + 5000;
            bool ok = false;
            while (!ok)
            {
                if (MiscSystemUtils.CurrentTimeMs >= tout)
                    break;

                LEC3Command cmd = ld.GetReceivedCommand(LEC3Command.Commands.SpecialSettings);
                if (cmd != null)
                {
                    EZLogger.Info("Received cmd from device : " + ld.TcpSocket.ConnectedIPAddress.ToString());
                    tout = tout + 2000;
                    if ((cmd.CmdData.Length > 0) && cmd.CmdData[0] == 0)
                    {
                        EZLogger.Info("OK");
                        ok = true;
                        break;
                    }
                }
                Thread.Sleep(10);
            }

            // Reached after success or timeout, but not after a failed connection, which returns
            // early without Close and Init.
            ld.Close();
            ld.Init();

            return ok;
        }

    }
}
