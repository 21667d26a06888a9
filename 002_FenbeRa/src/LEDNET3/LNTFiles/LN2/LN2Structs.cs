/*
 * Defines the packed binary records of the LN2 format and its section identifiers, which
 * MarshalFileUtils copies byte for byte between these structs and a stream. A file starts with an
 * LN2Header. Each section after it begins with an LN2Section naming its type and payload size, and
 * the PREV and FROF payloads open with their own header struct. Each Init sets the fields and
 * zeroes the reserved bytes.
 */
using System;
using System.Runtime.InteropServices;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.LNTFiles.LN2
{
    /// <summary>
    /// Holds only constants and nested structs, with no instance state.
    /// </summary>
    public class LN2Structs
    {
        //Identifiers of the LN2 sections
        public const UInt32 VIRESectionHeader = 0x45524956;
        public const UInt32 FROFSectionHeader = 0x464F5246;
        public const UInt32 FRAMESectionHeader = 0x4D52464C;
        public const UInt32 PREVSectionHeader = 0x56455250;

        /// <summary>
        /// The section identifiers as an enum, for LN2Section.Init.
        /// </summary>
        public enum LN2SectionTypes : uint
        {
            /// <summary>
            /// Mirrors the identifier constants value for value, one member per section type.
            /// </summary>
            VIRE = VIRESectionHeader,
            FROF = FROFSectionHeader,
            LFRM = FRAMESectionHeader,
            PREV = PREVSectionHeader
        }

        /// <summary>
        /// Size = 32 Bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct FROFHeader
        {
            /// <summary>
            /// Pads the struct to 4 + 4 + 24 = 32 bytes.
            /// </summary>
            public const int ReservedDataSize = 24;
            
            /// <summary>
            /// FileReaderLN2 uses only this field, skipping that many four-byte entries after the
            /// header.
            /// </summary>
            public UInt32 numOfOffsets;
            public UInt32 everyNthFrame;
            public fixed Byte headerData[ReservedDataSize];

            public unsafe void Init(uint numOfOffsets, uint everyNthFrame)
            {
                this.numOfOffsets = numOfOffsets;
                this.everyNthFrame = everyNthFrame;

                fixed (byte* ptr = headerData)
                {
                    for (int i = 0; i < ReservedDataSize; i++)
                        ptr[i] = 0x0;    
                }
            }
        }
        
        /// <summary>
        /// 32 Byte Header
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LN2Header
        {
            public const UInt32 LN2HeaderIdentifier = 0x32544E4C;
            public const Int32 ReservedSize = 16;
            /// <summary>
            /// Highest version IsHeaderAndVersionOk accepts, and the version Init writes.
            /// </summary>
            public const ushort Version = 0x100;

            public UInt32 header;

            /// <summary>
            /// With Pack = 1 the fields sit without padding: 4 + 2 + 4 + 2 + 4 + 16 = 32 bytes, the
            /// size the reader adds to offsetToLFRM.
            /// </summary>
            public UInt16 version;
            public UInt32 numOfFrames;
            public UInt16 fps;
            /// <summary>
            /// Counted from the end of this header, not from the start of the file.
            /// </summary>
            public UInt32 offsetToLFRM;
            public fixed Byte reserved[ReservedSize];

            public unsafe void Init(uint numOfFrames, ushort fps, uint offsetToLFRM)
            {
                header = LN2HeaderIdentifier;
                version = Version;
                this.numOfFrames = numOfFrames;
                this.fps = fps;
                this.offsetToLFRM = offsetToLFRM;

                // Zeroing here keeps a reused struct value from carrying old bytes into the file.
                fixed (byte* ptr = reserved)
                {
                    for (int i = 0; i < ReservedSize; i++)
                        ptr[i] = 0x0;    
                }
            }

            public bool IsHeaderAndVersionOk()
            {
                if (header != LN2HeaderIdentifier)
                    return false;

                // Older versions pass; only a larger version or a different identifier fails.
                if (version > Version)
                    return false;

                return true;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LN2Section
        {
            public const Int32 HeaderDataSize = 24;

            /// <summary>
            /// Identifier of the section
            /// </summary>
            public UInt32 header;
            /// <summary>
            /// Payload length after this 32-byte struct (4 + 4 + 24); the reader skips exactly this
            /// many bytes for sections it doesn't handle.
            /// </summary>
            public UInt32 size;
            public fixed Byte headerData[HeaderDataSize];

            public unsafe void Init(uint header, uint size)
            {
                this.header = header;
                this.size = size;
                
                fixed (byte* ptr = headerData)
                {
                    for (int i = 0; i < HeaderDataSize; i++)
                        ptr[i] = 0x0;    
                }
            }
        }
        
        /// <summary>
        /// Section = PREV, Size = 16Bytes
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct PREVHeader
        {
            /// <summary>
            /// The reader never checks the type; Bitmap decodes the image bytes by their content.
            /// </summary>
            public const UInt32 ImageTypePng = 0x474E50;
            public const UInt32 ImageTypeJpg = 0x47504A;
            
            public const Int32 ReservedDataSize = 8;
            
            /// <summary>
            /// ImageTypePng/ImageTypeJpg
            /// </summary>
            public UInt32 imageFormatType;
            /// <summary>
            /// Image byte count after this 16-byte header (4 + 4 + 8); the reader rejects values
            /// larger than what remains in the stream.
            /// </summary>
            public UInt32 imageDataSize;
            public fixed Byte headerData[ReservedDataSize];

            public unsafe void Init(uint imageFormatType, uint imageDataSize)
            {
                this.imageFormatType = imageFormatType;
                this.imageDataSize = imageDataSize;

                fixed (byte* ptr = headerData)
                {
                    for (int i = 0; i < ReservedDataSize; i++)
                        ptr[i] = 0x0;    
                }
            }
        }
    }
}
