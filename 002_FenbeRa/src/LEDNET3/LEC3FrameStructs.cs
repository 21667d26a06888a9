/*
 * Serializes LED frame data into flat byte layouts. LSS_FRAME, DistributorFrame and StripFrame
 * nest as frame → distributors → strips, and each pairs GetSize, which sums its header and its
 * children, with GetByteArray, which allocates that size and writes its header fields with
 * BitConverter in machine byte order before appending each child's bytes. Two wrapper classes put
 * a 12-byte header of checksum, compressed size and raw size before a payload, either into a
 * reusable ByteArray or into a new array.
 */
using System;
using FenbeRa.Performance;

namespace FenbeRa.LEDNET3
{
	public class LEC3FrameStructs
	{
		/// <summary>
		/// The same ByteArray instance is refilled by every SetFrameData call, so a reference taken
		/// from CompleteFrame sees later overwrites.
		/// </summary>
		public class LSSCompleteFrame
		{
			ByteArray completeFrame = new ByteArray();

			public ByteArray CompleteFrame => completeFrame;

			/// <summary>
			/// Layout is checksum at bytes 0-3, compressedSize at 4-7, rawSize at 8-11, then the
			/// payload; a 100-byte payload gives UsedLength 112, and the buffer grows only when
			/// MaxLength is below that.
			/// </summary>
			public void SetFrameData(uint checksum, uint compressedSize, uint rawSize, ByteArray frameData)
			{
				completeFrame.Clear();
				if (completeFrame.MaxLength < 12 + frameData.UsedLength)
				{
					completeFrame.IncreaseMaxSize(12 + frameData.UsedLength);
				}
				byte[] bytes = BitConverter.GetBytes(checksum);
				int num = 0;
				bytes.CopyTo(completeFrame.Array, num);
				num += bytes.Length;
				byte[] bytes2 = BitConverter.GetBytes(compressedSize);
				bytes2.CopyTo(completeFrame.Array, num);
				num += bytes2.Length;
				byte[] bytes3 = BitConverter.GetBytes(rawSize);
				bytes3.CopyTo(completeFrame.Array, num);
				num += bytes3.Length;
				// Copies just frameData's UsedLength bytes, not its whole backing array.
				Buffer.BlockCopy(frameData.Array, 0, completeFrame.Array, 12, frameData.UsedLength);
				completeFrame.UsedLength = 12 + frameData.UsedLength;
			}
		}

		public class LSS_CRYPTED_FRAME
		{
			public uint checksum;

			public uint compressedSize;

			public uint rawSize;

			public byte[] data;

			public ByteArray completeFrame = new ByteArray();

			/// <summary>
			/// Assumes data is non-null; a 50-byte data array gives 62.
			/// </summary>
			public uint GetSize()
			{
				return (uint)(data.Length + 12);
			}

			public byte[] GetByteArray()
			{
				byte[] array = new byte[GetSize()];
				byte[] bytes = BitConverter.GetBytes(checksum);
				int num = 0;
				bytes.CopyTo(array, num);
				num += bytes.Length;
				byte[] bytes2 = BitConverter.GetBytes(compressedSize);
				bytes2.CopyTo(array, num);
				num += bytes2.Length;
				byte[] bytes3 = BitConverter.GetBytes(rawSize);
				bytes3.CopyTo(array, num);
				num += bytes3.Length;
				data.CopyTo(array, num);
				return array;
			}

			/// <summary>
			/// Fills only completeFrame and leaves the checksum, size and data fields untouched, so
			/// GetByteArray still reflects those fields.
			/// </summary>
			public void SetFrameData(uint checksum, uint compressedSize, uint rawSize, ByteArray frameData)
			{
				completeFrame.Clear();
				if (completeFrame.MaxLength < 12 + frameData.UsedLength)
				{
					completeFrame.IncreaseMaxSize(12 + frameData.UsedLength);
				}
				byte[] bytes = BitConverter.GetBytes(checksum);
				int num = 0;
				bytes.CopyTo(completeFrame.Array, num);
				num += bytes.Length;
				byte[] bytes2 = BitConverter.GetBytes(compressedSize);
				bytes2.CopyTo(completeFrame.Array, num);
				num += bytes2.Length;
				byte[] bytes3 = BitConverter.GetBytes(rawSize);
				bytes3.CopyTo(completeFrame.Array, num);
				num += bytes3.Length;
				Buffer.BlockCopy(frameData.Array, 0, completeFrame.Array, 12, frameData.UsedLength);
				completeFrame.UsedLength = 12 + frameData.UsedLength;
			}
		}

		/// <summary>
		/// Serialized as a 2-byte distributor count followed by each distributor's bytes.
		/// </summary>
		public struct LSS_FRAME
		{
			public ushort numberOfDistributors;

			public DistributorFrame[] frame;

			/// <summary>
			/// Iterates numberOfDistributors rather than frame.Length, so the count must not exceed
			/// the array length; a null array gives just 2.
			/// </summary>
			public uint GetSize()
			{
				uint num = 2u;
				if (frame != null)
				{
					for (int i = 0; i < numberOfDistributors; i++)
					{
						num += frame[i].GetSize();
					}
				}
				return num;
			}

			public byte[] GetByteArray()
			{
				byte[] array = new byte[GetSize()];
				byte[] bytes = BitConverter.GetBytes(numberOfDistributors);
				int num = 0;
				bytes.CopyTo(array, num);
				num += bytes.Length;
				for (int i = 0; i < numberOfDistributors; i++)
				{
					byte[] byteArray = frame[i].GetByteArray();
					byteArray.CopyTo(array, num);
					num += byteArray.Length;
				}
				return array;
			}
		}

		/// <summary>
		/// Six-byte header of index, dataSize and numOfStrips; dataSize is written as set, not
		/// derived from the strips.
		/// </summary>
		public struct DistributorFrame
		{
			public ushort distributorIndex;

			public ushort dataSize;

			public ushort numOfStrips;

			public StripFrame[] strip;

			/// <summary>
			/// As in LSS_FRAME, numOfStrips drives the loop and a null strip array counts only the
			/// header.
			/// </summary>
			public uint GetSize()
			{
				uint num = 6u;
				if (strip != null)
				{
					for (int i = 0; i < numOfStrips; i++)
					{
						num += strip[i].GetSize();
					}
				}
				return num;
			}

			public byte[] GetByteArray()
			{
				byte[] array = new byte[GetSize()];
				byte[] bytes = BitConverter.GetBytes(distributorIndex);
				int num = 0;
				bytes.CopyTo(array, num);
				num += bytes.Length;
				byte[] bytes2 = BitConverter.GetBytes(dataSize);
				bytes2.CopyTo(array, num);
				num += bytes2.Length;
				byte[] bytes3 = BitConverter.GetBytes(numOfStrips);
				bytes3.CopyTo(array, num);
				num += bytes3.Length;
				for (int i = 0; i < numOfStrips; i++)
				{
					byte[] byteArray = strip[i].GetByteArray();
					byteArray.CopyTo(array, num);
					num += byteArray.Length;
				}
				return array;
			}
		}

		/// <summary>
		/// Each strip takes a 6-byte header plus 3 bytes per LED: 10 LEDs give 6 + 30 = 36 bytes.
		/// </summary>
		public struct StripFrame
		{
			public ushort stripType;

			public ushort stripIndex;

			public ushort numberOfLEDs;

			public byte[] data;

			public uint GetSize()
			{
				uint num = 6u;
				if (data != null)
				{
					// The ushort LED count widens to uint, so even 65535 LEDs (196605 bytes)
					// cannot overflow.
					num += 3u * numberOfLEDs;
				}
				return num;
			}

			public byte[] GetByteArray()
			{
				byte[] array = new byte[GetSize()];
				byte[] bytes = BitConverter.GetBytes(stripType);
				int num = 0;
				bytes.CopyTo(array, num);
				num += bytes.Length;
				byte[] bytes2 = BitConverter.GetBytes(stripIndex);
				bytes2.CopyTo(array, num);
				num += bytes2.Length;
				byte[] bytes3 = BitConverter.GetBytes(numberOfLEDs);
				bytes3.CopyTo(array, num);
				num += bytes3.Length;
				// The whole data array is copied, so its length must not exceed 3 × numberOfLEDs
				// or it will not fit the allocated array.
				if (numberOfLEDs > 0)
				{
					data.CopyTo(array, num);
				}
				return array;
			}
		}
	}
}
