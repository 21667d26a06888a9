/*
 * Wraps each raw frame in a fixed 32-byte header and writes the frames to the output through a
 * queue of up to endFrameInd frames. Before a frame leaves the queue, its header records the
 * cumulative size, in 8-byte units, of itself and each frame still queued behind it. Start must
 * come before Push. Finish flushes the queue and closes the output.
 */
using System;
using System.Collections.Generic;

internal sealed class FrameSender
{
	private List<byte[]> frames;

	private FileWriterBase output;

	private int bufferedCount;

	public FrameSender(FileWriterBase ndiOut)
	{
		output = ndiOut;
	}

	public bool Start(byte width, byte height, byte endFrameInd)
	{
		if (!output.TrySetPixel(width, height, endFrameInd))
		{
			return false;
		}
		bufferedCount = endFrameInd;
		frames = new List<byte[]>();
		return true;
	}

	/// <summary>
	/// While the queue is below its limit the frame is only stored; after that the oldest frame is
	/// written out for each new one.
	/// </summary>
	public bool Push(byte[] frame)
	{
		frame = WrapFrame(frame);
		if (frames.Count < bufferedCount)
		{
			frames.Add(frame);
			return true;
		}
		WriteOffsets();
		byte[] array = frames[0];
		frames.RemoveAt(0);
		if (!output.TryWriteBuffer(array))
		{
			return false;
		}
		frames.Add(frame);
		return true;
	}

	/// <summary>
	/// Returns false when Start was never called, or when a write fails.
	/// </summary>
	public bool Finish()
	{
		if (frames == null)
		{
			return false;
		}
		while (frames.Count > 0)
		{
			WriteOffsets();
			byte[] array = frames[0];
			frames.RemoveAt(0);
			if (!output.TryWriteBuffer(array))
			{
				return false;
			}
		}
		output.Close();
		frames?.Clear();
		frames = null;
		return true;
	}

	/// <summary>
	/// The header is four fixed bytes, 16 zero bytes that WriteOffsets fills, the low and high
	/// bytes of the padded payload length, and 10 zero bytes. A 13-byte payload is padded to 16, so
	/// the result is 48 bytes.
	/// </summary>
	private byte[] WrapFrame(byte[] frame)
	{
		int num = frame.Length % 8;
		if (num != 0)
		{
			byte[] array = new byte[frame.Length + 8 - num];
			frame.CopyTo(array, 0);
			frame = array;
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
		list.Add((byte)frame.Length);
		list.Add((byte)((frame.Length & 0xFF00u) >> 8));
		for (int j = 0; j < 10; j++)
		{
			list.Add(0);
		}
		list.AddRange(frame);
		return list.ToArray();
	}

	/// <summary>
	/// Slot i holds the running length of frames 0 to i divided by 8. For two queued frames of 48
	/// and 40 bytes, slot 0 gets 6 and slot 1 gets 11.
	/// </summary>
	private void WriteOffsets()
	{
		int num = 0;
		byte[] array = frames[0];
		for (int i = 0; i < frames.Count; i++)
		{
			num += frames[i].Length;
			uint value = (uint)num / 8u;
			byte[] bytes = BitConverter.GetBytes(value);
			array[4 + 2 * i] = bytes[0];
			array[4 + 2 * i + 1] = bytes[1];
		}
	}
}
