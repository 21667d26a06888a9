/*
 * Reads one data block from a stream and keeps numbered light groups in a registry. A block is a
 * header followed by either compressed or uncompressed bytes. ReadFrom must run before Decompress:
 * it checks the header, rejects encrypted blocks and stores the bytes in one of two buffers.
 * Decompress then expands the compressed buffer with MiniLZO into an array sized from the header.
 * The registry hands out ids, looks groups up, and clears groups as they are removed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

internal sealed class CryptedData
{
    private FenbeRa.LEDNET3.LEC3Structs.CryptedDataHeader? header;
    private byte[] compressedData;
    private byte[] rawData;

    public CryptedData()
    {
    }

    /// <summary>
    /// Read a data chunk from file and fill the Data structure
    /// </summary>
    /// <param name="stream">Compressed or decompressed data as <see cref="Stream"/></param>
    public void ReadFrom(Stream stream)
    {
        Clear();

        header = (FenbeRa.LEDNET3.LEC3Structs.CryptedDataHeader
            )FenbeRa.SystemUtils.MarshalFileUtils.ReadStructFromStream(stream, typeof(FenbeRa.LEDNET3.LEC3Structs.CryptedDataHeader));
        // A null header or one that fails its own check stops the read, and the message ends with
        // the stream position at that point.
        if (header == null || !header.Value.IsHeaderOk)
        {
            throw new System.Exception(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032107763) + stream.Position.ToString());
        }

        if (header.Value.IsCrypted)
        {
            throw new System.Exception(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032107665));
        }

        if (header.Value.IsCompressed)
        {
            // The size check runs before the array is allocated, so a header that claims more
            // bytes than remain fails here.
            if (!FitsInStream(stream, (long)header.Value.compressedSize))
            {
                throw new System.Exception(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032107705));
            }
            compressedData = new byte[header.Value.compressedSize];
            // A single Read that returns fewer bytes than requested is treated as a truncated
            // block.
            if (stream.Read(compressedData, 0, compressedData.Length) != compressedData.Length)
            {
                throw new System.Exception(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032107705));
            }
        }
        else
        {
            if (!FitsInStream(stream, (long)header.Value.rawSize))
            {
                throw new System.Exception(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032107705));
            }
            rawData = new byte[header.Value.rawSize];
            if (stream.Read(rawData, 0, rawData.Length) != rawData.Length)
            {
                throw new System.Exception(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032107705));
            }
        }
    }

    /// <summary>
    /// The data of a block stored without compression, as ReadFrom read it (Decompress gives
    /// null for such a block).
    /// </summary>
    public byte[] RawData => rawData;

    /// <summary>
    /// With Length 100 and Position 40, a size of 60 fits but 61 does not. Negative sizes always
    /// fail, and non-seekable streams pass and rely on the later Read count.
    /// </summary>
    private static bool FitsInStream(Stream stream, long size)
    {
        return size >= 0 && (!stream.CanSeek || size <= stream.Length - stream.Position);
    }

    public byte[] Decompress()
    {
        // Uncompressed blocks give null, and so does any call after a successful Decompress,
        // because rawData is already set by then.
        if (rawData != null)
        {
            return null;
        }

        if (compressedData == null)
        {
            return null;
        }

        // The output length comes from the header's rawSize.
        rawData = new byte[header.Value.rawSize];
        FenbeRa.Cryptography.MiniLZO.Decompress(compressedData, rawData);

        return rawData;
    }

    public void Clear()
    {
        // Only the header is reset, and both byte buffers keep their earlier contents.
        header = null;
    }
}

internal sealed class LightGroupManager
{
    private Dictionary<uint, LightGroup> groups = new Dictionary<uint, LightGroup>();

    public LightGroupManager()
    {
    }

    public uint Add(LightGroup group)
    {
        // Ids start at 1 and take the lowest free value, so ids freed by Remove are reused. With
        // 1, 2 and 4 taken, the new group gets 3, and 0 is never given out.
        uint id = 1;

        // Find first available id
        while (groups.Keys.Contains(id))
        {
            id++;
        }
        groups.Add(id, group);

        return id;
    }

    public bool TryGet(uint id, out LightGroup group)
    {
        // A missing id is logged as an error and reported as false with group set to null.
        try
        {
            group = groups[id];
        }
        catch (KeyNotFoundException ex)
        {
            FenbeRa.SystemUtils.EZLogger.Error(ex.ToString());
            group = null;
            return false;
        }

        return true;
    }

    public void Remove(uint id)
    {
        // Removing an unknown id does nothing beyond the log entry that TryGet writes.
        if (!TryGet(id, out var group))
        {
            return;
        }

        group.Clear();
        groups.Remove(id);
    }

    public void RemoveAll()
    {
        foreach (var entry in groups)
        {
            // Each group is cleared before the dictionary is emptied, as Remove does for a single
            // id.
            entry.Value.Clear();
        }
        groups.Clear();
    }

    /// <summary>
    /// Check if a LightGroup and all its dependents exists
    /// </summary>
    internal void CheckGroups()
    {
        foreach (var entry in groups)
        {
            entry.Value.CheckDependencies();
        }
    }
}
