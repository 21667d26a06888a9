/*
 * Delivers an encrypted master activation key to an LEC3 device, either straight over its command
 * channel or through an activation file that is written now and sent later. The direct path and
 * file generation build the same payload: a marshalled DataReadyToCrypt record (raw length,
 * checksum of the raw key, compressed length), then the compressed key, all encrypted with the
 * key's CryptOverRSA. The file puts a 16-byte packed header in front of that payload.
 * ReadMasterActivationFile checks and strips the header, and ActivateLEC3FromFileData sends the
 * remaining bytes unchanged. Device calls poll for a Master reply whose first byte is 0.
 */
#define TRACE


using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using static FenbeRa.LEDNET3.LEC3Structs;

namespace FenbeRa.LEDNET3
{
    public static class LEC3MasterActivator
    {
        /// <summary>
        /// Pack = 1 with four UInt32 fields gives a 16-byte layout with no padding. That is why
        /// Marshal.SizeOf in the reader matches the bytes GenerateMasterActivationFile writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3ActivationFileHeader
        {
            /// <summary>
            /// Init writes this marker and IsValid checks only this field; the reader checks
            /// serial-independent size and checksum separately.
            /// </summary>
            public const uint ActFileHeader = 0x5443414C;       // LACT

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
        /// Waits up to 5000 ms for the connection, looks the key up by the serial parameter and
        /// hands over to the private overload. The logged serial comes from the device's own
        /// configuration, not from that parameter.
        /// </summary>
        public static bool ActivateLEC3(LEC3Device ld, UInt32 serial, LEC3KeyDatabase db)
        {
            if (!ld.WaitForConnection(5000))
            {
                EZLogger.Error("Could not connect to device : " + ld.IP.ToString());
                return false;
            }

            EZLogger.Info("Activating device with serial = " + ld.Config.Value.blConfig.SerialNumber.ToString());

            LEC3Key key = db.GetKeyForSerial(serial);

            return ActivateLEC3(ld, key);
        }

        private static bool ActivateLEC3(LEC3Device ld, LEC3Key key)
        {
            DataReadyToCrypt dataToCrypt = new DataReadyToCrypt()
            {
                rawSize = (uint)key.MasterActivationKey.Length,
                checksum = LEC3Utils.CountChecksum(key.MasterActivationKey)
            };

            byte[] compressedMaster = LEC3Utils.CompressFrame(key.MasterActivationKey);

            dataToCrypt.comressedSize = (uint)compressedMaster.Length;   // If data was not compressed, this will be equal to rawSize

            Byte[] dataToCryptBin = MarshalUtils.ConvertStructureToByte(dataToCrypt);

            // The record goes first and the compressed key follows it directly, so the receiver
            // can read the sizes before the data; the whole buffer is encrypted as one block.
            Byte[] content = new byte[dataToCryptBin.Length + compressedMaster.Length];
            dataToCryptBin.CopyTo(content, 0);
            compressedMaster.CopyTo(content, dataToCryptBin.Length);

            Byte[] encrypted = key.CryptOverRSA(content);

            ld.SendCommand(LEC3Command.Commands.Master, encrypted, false);

            EZLogger.Info("Sent command to device : " + ld.TcpSocket.ConnectedIPAddress.ToString() + ". Will wait for response...");


            long t0, t1;
            t0 = t1 = MiscSystemUtils.CurrentTimeMs;

            // The deadline starts 10 s after sending, and each Master reply pushes it 2000 ms
            // further. For example, a reply at 3 s with a non-zero first byte moves the limit from
            // 10 s to 12 s, and polling goes on every 10 ms.
            long tout = t1 + 10000;
            Boolean ok = false;
            while (!ok)
            {
                if (MiscSystemUtils.CurrentTimeMs > tout)
                {
                    EZLogger.Info("Did not receive response in time " + (MiscSystemUtils.CurrentTimeMs - t0).ToString());
                    break;
                }
                LEC3Command cmd = ld.GetReceivedCommand(LEC3Command.Commands.Master);
                if (cmd != null)
                {
                    EZLogger.Info("Received cmd from device : " + ld.TcpSocket.ConnectedIPAddress.ToString());
                    tout = tout + 2000;
                    // Only a non-empty reply whose first byte is 0 counts as success. Empty or
                    // other replies are taken off the queue and the loop keeps waiting.
                    if ((cmd.CmdData.Length > 0) && cmd.CmdData[0] == 0)
                    {
                        EZLogger.Info("OK")  ;
                        ok = true;
                        break;
                    }
                }
                Thread.Sleep(10);
            }

            EZLogger.Info("End Wait : " + ok.ToString());

            return ok;
        }


        /// <summary>
        /// Sends fileData as it is, expecting the still-encrypted payload returned by
        /// ReadMasterActivationFile. Waits 5000 ms for the connection and 5000 ms for the first
        /// reply.
        /// </summary>
        public static bool ActivateLEC3FromFileData(LEC3Device ld, byte[] fileData)
        {
            if (!ld.WaitForConnection(5000))
            {
                EZLogger.Error("Could not connect to device : " + ld.IP.ToString());
                return false;
            }

            ld.SendCommand(LEC3Command.Commands.Master, fileData, false);

            EZLogger.Info("Sent command to device : " + ld.TcpSocket.ConnectedIPAddress.ToString() + ". Will wait for response...");

            long tout = MiscSystemUtils.CurrentTimeMs + 5000;
            Boolean ok = false;
            while (!ok)
            {
                if (MiscSystemUtils.CurrentTimeMs >= tout)
                    break;

                LEC3Command cmd = ld.GetReceivedCommand(LEC3Command.Commands.Master);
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

            // Close and Init run after both success and timeout. The direct ActivateLEC3 path
            // leaves the connection as it is.
            ld.Close();
            ld.Init();

            return ok;
        }




        /// <summary>
        /// Returns false without touching the file when the key or its master data is null;
        /// otherwise File.Create creates or overwrites the target.
        /// </summary>
        public static bool GenerateMasterActivationFile(string filename, LEC3Key key)
        {
            if (key == null)
            {
                EZLogger.Error("No key!");
                return false;
            }

            Byte[] dataToSend;  // Encrypted data to send to device

            DataReadyToCrypt dataToCrypt = new DataReadyToCrypt();

            Byte[] masterRawData = key.MasterActivationKey ;
            if (masterRawData == null)
            {
                EZLogger.Error("No master data in key!");
                return false;
            }

            dataToCrypt.rawSize = (uint)masterRawData.Length;
            dataToCrypt.checksum = LEC3Utils.CountChecksum(masterRawData);

            Byte[] compressedMaster = LEC3Utils.CompressFrame(masterRawData);

            dataToCrypt.comressedSize = (uint)compressedMaster.Length;   // If data was not compressed, this will be equal to rawSize

            Byte[] dataToCryptBin = MarshalUtils.ConvertStructureToByte(dataToCrypt);

            Byte[] content = new byte[dataToCryptBin.Length + compressedMaster.Length];
            dataToCryptBin.CopyTo(content, 0);
            compressedMaster.CopyTo(content, dataToCryptBin.Length);

            dataToSend = key.CryptOverRSA(content);

            // Compiled in because TRACE is defined at the top of the file; dumps the encrypted
            // bytes as hex.
            Trace.WriteLine(ByteArray.ByteArrayToHEXString(dataToSend, ' ', 0, 0, 0));

            using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
            {
                LEC3ActivationFileHeader header = new LEC3ActivationFileHeader();
                // Checksum and size cover the encrypted bytes only, not the header, matching what
                // ReadMasterActivationFile recomputes.
                header.Init(key.SerialNumberUInt32, LEC3Utils.CountChecksum(dataToSend, (uint)dataToSend.Length), (uint)dataToSend.Length);

                writer.Write(MarshalUtils.ConvertStructureToByte(header));
                writer.Write(dataToSend);
            }

            return true;
        }

        /// <summary>
        /// Throws on a wrong marker, a size that does not fit the file length, or a checksum
        /// mismatch. The out values are preset so they are assigned even when it throws.
        /// </summary>
        public static void ReadMasterActivationFile(string filename, out uint serial, out byte[] masterData)
        {
            serial = 0;
            masterData = null;

            using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
            {
                int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(LEC3ActivationFileHeader));
                LEC3ActivationFileHeader header = (LEC3ActivationFileHeader)MarshalUtils.ConvertByteToStruct(reader.ReadBytes(headerSize), 0, typeof(LEC3ActivationFileHeader));
                if (!header.IsValid())
                    throw new Exception("Invalid header");

                // Example: a 16-byte header followed by 256 bytes needs dataSize 256 and a
                // 272-byte file. Extra or missing bytes are rejected before the payload is read.
                if ( header.dataSize != (reader.BaseStream.Length - headerSize))
                    throw new Exception("Invalid dataSize");

                // The bytes stay encrypted; this is the payload ActivateLEC3FromFileData sends.
                masterData = reader.ReadBytes((int)header.dataSize);

                if (header.checksum != LEC3Utils.CountChecksum(masterData, (uint)masterData.Length))
                    throw new Exception("Invalid checksum");

                serial = header.serial;
            }
        }
    }
}
