/*
 * Collects wrapped payloads into a batch and hands them to an IPixelChecker, writing a table of
 * running offsets into the first queued packet before each send. Begin creates the queue, so
 * Enqueue must follow a successful Begin. Finish sends whatever is left, calls Flush and drops the
 * queue, so the next batch needs another Begin.
 */
global using FrameSender = PacketBatcher;
using System;
using System.Collections.Generic;

internal sealed class PacketBatcher
{
	private List<byte[]> pendingPackets;

	private IPixelChecker client;

	private int itemCount;

	public PacketBatcher(IPixelChecker riClient)
	{
		client = riClient;
	}

	public bool Begin(byte argType, byte argVersion, byte argItemCount)
	{
		if (!client.MatchesColor(argType, argVersion, argItemCount))
		{
			return false;
		}
		itemCount = argItemCount;
		pendingPackets = new List<byte[]>();
		return true;
	}

	public bool Enqueue(byte[] argPayload)
	{
		argPayload = WrapPayload(argPayload);
		// At most itemCount packets are held. Once the queue is full, the oldest packet is sent
		// before the new one is added, so the queue size stays at itemCount.
		if (pendingPackets.Count < itemCount)
		{
			pendingPackets.Add(argPayload);
			return true;
		}
		WriteOffsets();
		byte[] packet = pendingPackets[0];
		pendingPackets.RemoveAt(0);
		if (!client.MatchesBuffer(packet))
		{
			return false;
		}
		pendingPackets.Add(argPayload);
		return true;
	}

	public bool Finish()
	{
		if (pendingPackets == null)
		{
			return false;
		}
		while (pendingPackets.Count > 0)
		{
			WriteOffsets();
			byte[] packet = pendingPackets[0];
			pendingPackets.RemoveAt(0);
			if (!client.MatchesBuffer(packet))
			{
				return false;
			}
		}
		client.Flush();
		if (pendingPackets != null)
		{
			pendingPackets.Clear();
		}
		pendingPackets = null;
		return true;
	}

	private byte[] WrapPayload(byte[] byArray)
	{
		// Example: a 13-byte payload has remainder 5 and is padded to 16 bytes. With the 32-byte
		// header (4 + 16 + 2 + 10), the packet is 48 bytes.
		int remainder = byArray.Length % 8;
		if (remainder != 0)
		{
			byte[] padded = new byte[byArray.Length + 8 - remainder];
			byArray.CopyTo(padded, 0);
			byArray = padded;
		}
		List<byte> list = new List<byte>();
		list.Add(76);
		list.Add(70);
		list.Add(82);
		list.Add(77);
		for (int i = 0; i < 16; i++)
		{
			list.Add(0);
		}
		// The padded length is stored as two bytes, low byte first.
		list.Add((byte)byArray.Length);
		list.Add((byte)((byArray.Length & 0xFF00) >> 8));
		for (int j = 0; j < 10; j++)
		{
			list.Add(0);
		}
		list.AddRange(byArray);
		return list.ToArray();
	}

	private void WriteOffsets()
	{
		// Slot i sits 2 bytes per slot from byte 4 of the first packet. It holds the combined
		// length of pending packets 0 to i divided by 8, in BitConverter's machine byte order.
		// Example: pending packets of 48 and 40 bytes give slots 6 and 11.
		int totalLength = 0;
		byte[] firstPacket = pendingPackets[0];
		for (int i = 0; i < pendingPackets.Count; i++)
		{
			totalLength += pendingPackets[i].Length;
			uint value = (uint)totalLength / 8u;
			byte[] bytes = BitConverter.GetBytes(value);
			firstPacket[4 + 2 * i] = bytes[0];
			firstPacket[4 + 2 * i + 1] = bytes[1];
		}
	}

    // Names the FrameSender callers use (joined from src/FrameSender.cs).
    public bool Start(byte width, byte height, byte endFrameInd) => Begin(width, height, endFrameInd);
}
