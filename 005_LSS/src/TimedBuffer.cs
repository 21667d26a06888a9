/*
 * Byte array slice described by offset and length, plus a timestamp.
 */
using System;

internal sealed class TimedBuffer
{
	public byte[] Data;

	public int Offset;

	public int Length;

	public DateTime Timestamp;
}
