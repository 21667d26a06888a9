using System;
using System.Runtime.InteropServices;

/// <summary>
/// The discovery message UdpLedController answers device searches with. The code names no field of
/// it, so it carries none: its bytes are what its layout gives.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct DetectMessage
{
}

/// <summary>The discovery answer's size: the bytes of a DetectMessage.</summary>
internal static class DetectResponse
{
    public static readonly int Length = Marshal.SizeOf<DetectMessage>();
}

internal static class BinaryDataHelper
{
    /// <summary>
    /// Writes a struct's fields into target in their layout order, each multi-byte field in network
    /// (big-endian) order.
    /// </summary>
    public static void ConvertStructToByteArrayBigEndian<T>(T value, byte[] target) where T : struct
    {
        byte[] bytes = FenbeRa.SystemUtils.MarshalUtils.ConvertStructureToByte(value);
        Array.Copy(bytes, target, Math.Min(bytes.Length, target.Length));
        if (BitConverter.IsLittleEndian)
        {
            foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                int offset = (int)Marshal.OffsetOf<T>(field.Name);
                int length = field.FieldType.IsEnum ? Marshal.SizeOf(Enum.GetUnderlyingType(field.FieldType)) : field.FieldType.IsPrimitive ? Marshal.SizeOf(field.FieldType) : 1;
                if (length > 1 && offset + length <= target.Length)
                    Array.Reverse(target, offset, length);
            }
        }
    }
}
