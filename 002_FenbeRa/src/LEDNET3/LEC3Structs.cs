/*
 * Pack = 1 sequential structs give the byte layouts of the records exchanged with the LEC3
 * controller over LEDNET3: bootloader configuration, command headers, broadcast replies, frame,
 * distributor and strip headers, upload descriptors and the header for compressed or encrypted
 * data. The `Init` and `Fill` methods give array fields their sizes and zero the reserved bytes,
 * so they have to run before a struct is marshalled or serialized. `BLConfig3` and `BLConfigFull`
 * turn themselves into byte arrays, and `LEC3Cmd.CreateCommand` builds a command packet straight
 * from bytes. The ToString overrides and properties decode the packed fields into readable text or
 * values.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using FenbeRa;

namespace FenbeRa.LEDNET3
{
    public partial class LEC3Structs
    {
        /// <summary>
        /// Bootloader configuration record, whose marshalled layout is set by the field order and
        /// the ByValArray sizes below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLConfig3
        {
            /// <summary>
            /// Written into `version` by both `Init` and `Fill`.
            /// </summary>
            public const ushort CurrentVersion = 0x100;

            public ushort version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] mac;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] serial;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] hwVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] date;
            public ushort productType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] reserved;

            /// <summary>
            /// Fills in fixed default values, so the struct can be marshalled without first being
            /// read from a device.
            /// </summary>
            public void Init(ProductType productType)
            {
                version = CurrentVersion;
                this.productType = (ushort)productType;
                mac = new byte[6];
                // Gives the MAC 00:11:22:33:44:55, since each byte is its index times 17.
                for (byte i = 0; i < 6; ++i)
                {
                    mac[i] = (byte)(i * 17);
                }
                serial = new byte[6];
                serial[0] = 0;
                serial[1] = 0;
                serial[2] = 0;
                serial[3] = 0;
                serial[4] = 0;
                serial[5] = 0;
                hwVersion = new byte[2];
                hwVersion[0] = 0;
                hwVersion[1] = 1;
                date = new byte[4];
                date[0] = 1;
                date[1] = 2;
                date[2] = 3;
                date[3] = 4;
                reserved = new byte[14];
                for (byte i = 0; i < 14; ++i)
                {
                    reserved[i] = 0;
                }
            }

            /// <summary>
            /// Builds three lines of text: the MAC as colon-separated lowercase hex, the serial as
            /// a decimal number, and the hardware version and production date.
            /// </summary>
            public override string ToString()
            {
                string macStr = string.Empty;
                int i = 0;
                for (i = 0; i < 6; ++i)
                {
                    macStr += mac[i].ToString("x2");
                    if (i < 5)
                    {
                        macStr += ":";
                    }
                }
                string serialStr = string.Empty;
                uint serialInt = 0;
                for(i =0; i < 6; ++i)
                {
                    // Serial bytes are read little-endian, so {0x39,0x30,0,0,0,0} gives 0x3039,
                    // which prints as "12345".
                    serialInt |= (uint)serial[i] << (8 * i);
                }
                serialStr = serialInt.ToString();
                // Day and month come first, then a little-endian year from the last two bytes:
                // {15,6,0xE3,0x07} gives "15.6.2019". The defaults from `Init` print as
                // "1.2.1027".
                string dateStr = date[0].ToString() + "." + date[1].ToString() + "." + ((ushort)(date[2] | date[3] << 8)).ToString();
                // The hardware version prints as high byte, dot, then the low byte padded to two
                // digits, so {0,1} gives "1.00".
                return string.Format("Product ID: {0}\nDevice S/N: {1}\nHardware version: {2}.{3:D2}\nProduction date: {4}", 
                    macStr, serialStr, hwVersion[1], hwVersion[0], dateStr);
            }

            /// <summary>
            /// Copies each array into a new buffer of the field's size. A shorter source leaves
            /// zeros at the end, and a longer one makes `CopyTo` throw `ArgumentException`.
            /// </summary>
            public void Fill(ProductType productType, byte[] mac, byte[] serial, byte[] hwVers, byte[] date)
            {
                version = CurrentVersion;
                this.productType = (ushort)productType;
                this.mac = new byte[6];
                mac.CopyTo(this.mac, 0);
                this.serial = new byte[6];
                serial.CopyTo(this.serial, 0);
                hwVersion = new byte[2];
                hwVers.CopyTo(hwVersion, 0);
                this.date = new byte[4];
                date.CopyTo(this.date, 0);
                reserved = new byte[14];
                Array.Clear(reserved, 0, reserved.Length);
            }

            /// <summary>
            /// Puts the serial bytes together little-endian, as `ToString` does:
            /// {0x39,0x30,0,0,0,0} gives 12345. The result is -1 only when every serial byte is
            /// 0xFF.
            /// </summary>
            public int SerialNumber
            {
                get
                {
                    bool empty = false;
                    var result = 0;
                    for (int i = 0; i < serial.Length; ++i)
                    {
                        result += serial[i] << (8 * i);
                        // `empty` is set as soon as any byte differs from 0xFF, and that selects
                        // the assembled value instead of -1.
                        if (serial[i] != 0xFF)
                        {
                            empty = true;
                        }
                    }
                    if (empty)
                    {
                        return result;
                    }
                    return -1;
                }
            }

            public uint GetSize()
            {
                return (uint)(mac.Length + serial.Length + hwVersion.Length + date.Length + reserved.Length);
            }

            /// <summary>
            /// Marshals the struct into unmanaged memory and copies its first `GetSize()` bytes out
            /// to a managed array. The array fields must already be set by `Init` or `Fill`.
            /// </summary>
            public byte[] GetByteArray()
            {
                var totalSize = (int)GetSize();
                byte[] result = new byte[totalSize];
                IntPtr onMemoryData = Marshal.AllocHGlobal(totalSize);
                Marshal.StructureToPtr(this, onMemoryData, true);
                Marshal.Copy(onMemoryData, result, 0, totalSize);
                Marshal.FreeHGlobal(onMemoryData);
                return result;
            }

            public enum ProductType
            {
                None = 0,
                LEC3,
                SPIMatrix,
                Reactivo,
                SPILED2,
                // The device connection's names for the same products.
                ReactivoRGB = Reactivo,
                SPIMATRIX = SPIMatrix
            }
        }

        /// <summary>
        /// Adds a private key buffer and a master activation key to `BLConfig3`. The fields are
        /// private, so `Init` or `Fill` must run before `GetSize` or `GetByteArray`, which
        /// dereference the arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLConfigFull
        {
            public const uint KeyLength = 2048;
            public const uint MasterActivationLength = 256;

            BLConfig3 blConfig;
            public ushort derSize;
            /// <summary>
            /// Always `KeyLength` bytes after `Init` or `Fill`. `derSize` says how many of them
            /// hold key data.
            /// </summary>
            byte[] derPrivate;
            byte[] masterActivationKey;

            /// <summary>
            /// Leaves `derSize` at 0 and both key buffers zeroed at their full lengths of 2048 and
            /// 256 bytes.
            /// </summary>
            public void Init(BLConfig3.ProductType productType)
            {
                blConfig.Init(productType);
                derSize = 0;
                derPrivate = new byte[KeyLength];
                for (int i = 0; i < KeyLength; ++i)
                {
                    derPrivate[i] = 0;
                }
                masterActivationKey = new byte[MasterActivationLength];
            }

            /// <summary>
            /// The private key is copied into a zeroed 2048-byte buffer, and a key longer than that
            /// makes `CopyTo` throw.
            /// </summary>
            public void Fill(BLConfig3.ProductType productType, byte[] mac, byte[] serial, byte[] hwVers, byte[] date, byte[] derPrivate, byte[] masterActivationKey)
            {
                blConfig.Fill(productType, mac, serial, hwVers, date);
                this.derPrivate = new byte[KeyLength];
                for (int i = 0; i < KeyLength; ++i)
                {
                    this.derPrivate[i] = 0;
                }
                // Records the real key length, for example 1190 for an 1190-byte key, while the
                // rest of the 2048 bytes stay zero.
                derSize = (ushort)derPrivate.Length;
                derPrivate.CopyTo(this.derPrivate, 0);
                // The caller's array is stored as is, without a copy and without checking its
                // length, so later changes to it show up in the serialized output.
                this.masterActivationKey = masterActivationKey;
            }

            /// <summary>
            /// The 2 is the width of `derSize`.
            /// </summary>
            public uint GetSize()
            {
                return blConfig.GetSize() + 2 + (uint)derPrivate.Length + (uint)masterActivationKey.Length;
            }

            /// <summary>
            /// Output layout: the `BLConfig3` bytes, then `derSize` in host byte order, then the
            /// full private key buffer, then the master activation key. `offset` moves forward past
            /// each part.
            /// </summary>
            public byte[] GetByteArray()
            {
                byte[] results = new byte[GetSize()];
                uint offset = 0;
                var tmp = blConfig.GetByteArray();
                tmp.CopyTo(results, offset);
                offset += (uint)tmp.Length;
                BitConverter.GetBytes(derSize).CopyTo(results, offset);
                offset += (uint)2;
                derPrivate.CopyTo(results, offset);
                offset += (uint)derPrivate.Length;
                masterActivationKey.CopyTo(results, offset);
                offset += (uint)masterActivationKey.Length;
                return results;
            }
        }

        /// <summary>
        /// Header in front of a data block that may be compressed, encrypted or both. It keeps the
        /// checksum and the size at each stage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CryptedDataHeader
        {
            public const uint CRPTHeaderIdentifier = 0x54505243;
            public uint header;
            public uint dataChecksum;
            public uint cryptedSize;
            public uint compressedSize;
            public uint rawSize;
            public ushort settings;
            public const int ReservedSize = 10;
            /// <summary>
            /// Fixed buffer, so the header is a blittable struct with no array reference. It has to
            /// be zeroed through a pointer in `Init`.
            /// </summary>
            public unsafe fixed byte reserved[ReservedSize];

            /// <summary>
            /// Reads the raw `settings` word as flags, which the `IsCompressed` and `IsCrypted`
            /// tests use.
            /// </summary>
            public DataProperties Settings => (DataProperties)settings;
            public bool IsHeaderOk => (header == CRPTHeaderIdentifier);
            public bool IsCompressed => (Settings & DataProperties.Compressed) != 0;
            public bool IsCrypted => (Settings & DataProperties.Crypted) != 0;

            /// <summary>
            /// `decompressedSize` is stored in `rawSize`.
            /// </summary>
            public unsafe void Init(uint dataChecksum, uint cryptedSize, uint compressedSize, uint decompressedSize, DataProperties properties)
            {
                header = CRPTHeaderIdentifier;
                this.dataChecksum = dataChecksum;
                this.cryptedSize = cryptedSize;
                this.compressedSize = compressedSize;
                rawSize = decompressedSize;
                settings = (ushort)properties;
                // `fixed` pins the buffer so the zeroing loop can write through a byte pointer.
                fixed(byte* buf = reserved)
                {
                    for (int i = 0; i < ReservedSize; ++i)
                    {
                        buf[i] = 0;
                    }
                }
            }

            /// <summary>
            /// Bit flags: 3 means compressed and encrypted.
            /// </summary>
            [Flags]
            public enum DataProperties
            {
                None = 0,
                Compressed = 1,
                Crypted = 2
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DataReadyToCrypt
        {
            public uint checksum;
            public uint comressedSize;
            public uint rawSize;
        }

        /// <summary>
        /// Six-byte header made of three ushorts. Its RGBW counterpart below widens `dataSize` to a
        /// uint and adds a tag and reserved space.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DistributorHeader
        {
            public ushort distrIndex;
            public ushort dataSize;
            public ushort stripCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DistributorRGBWHeader
        {
            public const uint DistrHeader = 0x5349444C;
            public uint header;
            public ushort distrIndex;
            public uint dataSize;
            public ushort stripCount;
            public const int ReservedSize = 20;
            public unsafe fixed byte reserved[ReservedSize];

            /// <summary>
            /// Sets the `DistrHeader` tag and zeroes the 20 reserved bytes through a pinned
            /// pointer.
            /// </summary>
            public unsafe void Init(ushort distrIndex, uint dataSize, ushort stripCount)
            {
                header = DistrHeader;
                this.distrIndex = distrIndex;
                this.dataSize = dataSize;
                this.stripCount = stripCount;
                fixed (byte* buf = reserved)
                {
                    for (int i = 0; i < ReservedSize; ++i)
                    {
                        buf[i] = 0;
                    }
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FrameHeader
        {
            public ushort numOfDistributors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FrameRGBWHeader
        {
            public ushort numOfDistributors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GetFileInfo
        {
            public uint fileSize;
        }

        /// <summary>
        /// Reply a controller sends to a broadcast query, with addresses and version numbers in
        /// packed form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3BroadcastReply
        {
            /// <summary>
            /// The first octet is in the lowest byte, as `ToString` reads it.
            /// </summary>
            public uint ipv4;
            public uint ipv4Mask;
            public uint deviceSerial;
            public ushort masterSlave;
            public ushort hardwareVersion;
            public ushort firmwareVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] mac;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] reserved;

            /// <summary>
            /// Lowercase hex bytes joined by dots, so no separator follows the last one: for
            /// example "00.11.22.33.44.55".
            /// </summary>
            public string MAC
            {
                get
                {
                    StringBuilder buf = new StringBuilder();
                    for (int i = 0; i < mac.Length; ++i)
                    {
                        buf.Append(mac[i].ToString("x2"));
                        if (i == mac.Length - 1)
                        {
                            break;
                        }
                        buf.Append('.');
                    }
                    return buf.ToString();
                }
            }

            public DateTime ProductionDate
            {
                get
                {
                    // The year is 2000 plus a little-endian ushort, followed by month and day
                    // bytes: {19,0,6,15} gives 15 June 2019. A month or day out of range makes the
                    // `DateTime` constructor throw.
                    return new DateTime(2000 + (date[0] | date[1] << 8), date[2], date[3]);
                }
            }

            /// <summary>
            /// Prints the IP from the low byte up, so 0x0101A8C0 shows as 192.168.1.1. Versions
            /// print as high byte, dot, low byte, so 0x0203 shows as 2.3. The MAC and date are left
            /// out.
            /// </summary>
            public override string ToString()
            {
                return "IP: " + (ipv4 & 0xFF).ToString() + "."
                    + ((ipv4  >> 8) & 0xFF).ToString() + "." 
                    + ((ipv4 >> 16) & 0xFF).ToString() + "."
                    + ((ipv4 >> 24) & 0xFF).ToString() + "\n"
                    + "Device serial number: " + deviceSerial.ToString() + "\n"
                    + "Master/Slave ID: " + masterSlave.ToString() + "\n"
                    + "Hardware version: " + (hardwareVersion >> 8).ToString() + "." +(hardwareVersion & 0xFF).ToString() + "\n"
                    + "Firmware version: " + (firmwareVersion >> 8).ToString() + "."  + (firmwareVersion & 0xFF).ToString() + "\n";
            }
        }

        /// <summary>
        /// Twelve-byte command header made of three uints. `Marshal.SizeOf` of it decides where the
        /// payload starts in `CreateCommand`.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3Cmd
        {
            public const uint LEDNETHeader = 0x4E44454C;

            public uint header;
            public uint cmd;
            public uint dataSize;

            /// <summary>
            /// `header` defaults to `LEDNETHeader`, which `HeaderIsCorrect` checks for.
            /// </summary>
            public void Init(uint cmd, uint dataSize, uint header = LEDNETHeader)
            {
                this.header = header;
                this.cmd = cmd;
                this.dataSize = dataSize;
            }

            public bool HeaderIsCorrect
            {
                get
                {
                    return (header == LEDNETHeader);
                }
            }

            /// <summary>
            /// The bytes sent for one command: "LEDN", the command and the data size as
            /// little-endian uints, then the data itself (none when data is null).
            /// </summary>
            public static byte[] CreateCommand(uint cmd, byte[] data = null)
            {
                int dataSize = data == null ? 0 : data.Length;
                // The header is 12 bytes, so a 5-byte payload gives a 17-byte array. Null data
                // gives only the 12-byte header.
                byte[] result = new byte[Marshal.SizeOf(typeof(LEC3Cmd)) + dataSize];
                BitConverter.GetBytes(LEDNETHeader).CopyTo(result, 0);
                BitConverter.GetBytes(cmd).CopyTo(result, 4);
                BitConverter.GetBytes((uint)dataSize).CopyTo(result, 8);
                data?.CopyTo(result, 12);
                return result;
            }
        }

        /// <summary>
        /// Device configuration reply: firmware version, buffer limit and the embedded `BLConfig3`.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack =1)]
        public struct LEC3Config
        {
            public byte firmwareVersionHigh;
            public byte firmwareVersionLow;
            public ushort maxBufferSize;
            public BLConfig3 blConfig;

            public override string ToString()
            {
                // The firmware minor number is padded to two digits, so 1 and 5 print as "1.05".
                // The `BLConfig3` text is added after the first lines.
                return string.Format("Firmware version: {0}.{1:D2}\nMax buffer size: {2}\n" + blConfig.ToString(), firmwareVersionHigh, firmwareVersionLow, maxBufferSize);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3UDPConfig
        {
            public ushort version;
            public ushort udpPort;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketUpload2025
        {
            public ushort version;
            public unsafe fixed byte fileName[12];
            public uint checksum;
            public ulong fileSize;
            public ushort dataSize;
            public uint packetIndex;
        }

        /// <summary>
        /// The ByValArray sizes make this 2 + 256 + 2 + 62 = 322 bytes when marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SpecialSettings
        {
            public ushort version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] masterData;
            public ushort ledCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64 - 2)]
            public byte[] reserved;

            /// <summary>
            /// Sets `version` to 0x100. `masterData` is copied into a 256-byte buffer, so a longer
            /// source makes `CopyTo` throw.
            /// </summary>
            public void Init(ushort ledCount, byte[] masterData)
            {
                version = 0x100;
                this.ledCount = ledCount;
                this.masterData = new byte[256];
                masterData.CopyTo(this.masterData, 0);
                reserved = new byte[62];
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StripHeader
        {
            public ushort stripType;
            public ushort stripIndex;
            public ushort numOfLEDs;
        }

        /// <summary>
        /// Per-strip header holding a tag, sizes, LED count and hardware brightness. The reserved
        /// bytes are zeroed in `Init` through a pinned pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StripRGBWHeader
        {
            public const uint StripHeader = 0x5254534C;
            public const int ReservedSize = 16;
            public uint header;
            public ushort stripIndex;
            public uint dataSize;
            public ushort stripType;
            public ushort ledCount;
            public ushort hwBrightness;
            public unsafe fixed byte reserved[ReservedSize];

            public unsafe void Init(ushort stripIndex, uint dataSize, ushort stripType, ushort ledCount, ushort hwBrightness)
            {
                header = StripHeader;
                this.stripIndex = stripIndex;
                this.dataSize = dataSize;
                this.stripType = stripType;
                this.ledCount = ledCount;
                this.hwBrightness = hwBrightness;
                fixed (byte* buf = reserved)
                {
                    for (int i = 0; i < ReservedSize; ++i)
                    {
                        buf[i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Upload descriptor whose 12-char name is filled by `LEC3Utils.PackFilename`.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UploadAnyFile
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] filename;
            public uint fileSize;
        }

        /// <summary>
        /// Upload status codes. `Description` gives the text to show for each error, and `Ok` has
        /// none.
        /// </summary>
        public enum UploadError
        {
            Ok = 0,
            [Description("Error")]
            Err,
            [Description("File is too large")]
            FileTooLarge,
            [Description("SD card is not inserted")]
            CardNotInserted,
            [Description ("Can't read SD card file system")]
            CantReadFS,
            [Description("Can't open file on SD card")]
            CantOpenFile,
            [Description("Can't read Ethernet data")]
            CantReadEthernetData,
            [Description("Can't write to file")]
            CantWriteToFile,
            [Description("Lost packet")]
            LostPacket,
            [Description("Wrong file packet")]
            WrongFilePacket,
            [Description("Wrong checksum")]
            WrongCheckum,
            /// <summary>
            /// Set apart at 0xFFFF from the error codes, which run from 1 to 10.
            /// </summary>
            [Description("Need new packet")]
            NeedNewPacket = 0xFFFF
        }
    }
}
