/*
 * Reads a RIFF/WAVE file lazily. Open parses the header and chunk list to find the format and the
 * sample data, and ReadSamples later seeks into the data chunk to fetch frames on demand. Only PCM
 * 16-bit stereo with 4-byte frames is accepted, at any sample rate. The BinaryReader stays open
 * between calls until Close.
 */
using ReactiveUI;
using System;
using System.IO;
using FenbeRa.SystemUtils;

namespace FenbeRa.Audio
{
	public class WaveReader
	{
		/// <summary>
		/// Holds the fmt chunk fields in file order; extraBytes stays null unless the chunk is
		/// longer than 16 bytes.
		/// </summary>
		public struct WaveFormat
		{
			public UInt16 compressionCode;
			public UInt16 numberOfChannels;
			public UInt32 sampleRate;
			public UInt32 averageBytesPerSec;
			public UInt16 blockAlign;
			public UInt16 significantBitsPerSample;
			public byte[] extraBytes;

			/// <summary>
			/// Reads the 16 standard bytes. When the declared size exceeds 16, a 2-byte extra-size
			/// field follows, then that many bytes.
			/// </summary>
			public static WaveFormat Read(BinaryReader br, uint size)
			{
				WaveFormat waveFormat = default(WaveFormat);
				waveFormat.compressionCode = (UInt16)br.ReadUInt16();
				waveFormat.numberOfChannels = (UInt16)br.ReadUInt16();
				waveFormat.sampleRate = br.ReadUInt32();
				waveFormat.averageBytesPerSec = br.ReadUInt32();
				waveFormat.blockAlign = (UInt16)br.ReadUInt16();
				waveFormat.significantBitsPerSample = (UInt16)br.ReadUInt16();
				if (size <= 16)
					return waveFormat;
				UInt16 extraSize = (UInt16)br.ReadUInt16();
				waveFormat.extraBytes = new byte[extraSize];
				br.Read(waveFormat.extraBytes, 0, extraSize);
				return waveFormat;
			}
		}

		BinaryReader br;
		uint chunkSize;
		WaveFormat waveFormat;
		/// <summary>
		/// dataStart is the stream offset of the first sample byte and dataSize the data chunk's
		/// length in bytes, both set by ProcessSubChunks.
		/// </summary>
		long dataStart;
		uint dataSize;
		bool isOpened;

		public WaveReader()
		{
		}

		/// <summary>
		/// Compares each byte with the char code at the same position; used for the ASCII chunk
		/// ids.
		/// </summary>
		static bool ByteArrayCompare(byte[] arrayA, string arrayB)
		{
			if (arrayA.Length != arrayB.Length)
				return false;

			for (int i = 0; i < arrayA.Length; i++)
			{
				if (arrayA[i] !=arrayB[i])
					return false;
			}

			return true;
		}

		public WaveFormat Format
		{
			get { return waveFormat; }
		}

		public uint DataSize
		{
			get { return dataSize; }
		}

		/// <summary>
		/// Returns true only when the header, both required chunks and the PCM 16-bit stereo check
		/// all pass. The exceptions thrown here only send those failures to the catch, which closes
		/// the stream.
		/// </summary>
		public bool Open(string fileName)
		{
			Close();
			if (string.IsNullOrEmpty(fileName))
				return false;
			FileStream fs;
			try
			{
				// File.Open with only a mode opens for read/write with no sharing, so a read-only
				// or already-open file fails here.
				fs = System.IO.File.Open(fileName, System.IO.FileMode.Open);
			}
			catch (System.Exception ex)
			{
				ex.ToString();
				return false;
			}

			try
			{
				br = new BinaryReader(fs);

				byte[] tmp = new byte[4];

				br.Read(tmp, 0, 4);
				if (!ByteArrayCompare(tmp, "RIFF"))
					throw new System.NullReferenceException();

				chunkSize = (UInt32)br.ReadUInt32();

				br.Read(tmp, 0, 4);
				if (!ByteArrayCompare(tmp, "WAVE"))
					throw new System.NullReferenceException();

				if (!ProcessSubChunks())
					throw new System.NullReferenceException();

				if (waveFormat.compressionCode != 1 ||
					waveFormat.numberOfChannels != 2 ||
					waveFormat.blockAlign != 4 ||
					waveFormat.significantBitsPerSample != 16)
					throw new System.NullReferenceException();

				isOpened = true;
			}
			catch (System.Exception ex)
			{
				ex.ToString();
				br.Close();
				chunkSize = 0;
			}

			return isOpened;

		}

		public void Close()
		{
			if (br != null)
			{
				br.Close();
				br = null;
			}
			isOpened = false;
		}

		/// <summary>
		/// fromSample and numberOfSamples count 4-byte frames of two 16-bit channels. A request
		/// that runs past the end is shortened: dataSize 400, from 90, count 20 gives (400 - 360) /
		/// 4 = 10 frames. The result is interleaved left/right and twice the frame count long; a
		/// start past the data returns false with an empty array.
		/// </summary>
		public bool ReadSamples(int fromSample, int numberOfSamples, out short[] samples)
		{
			samples = new short[0];
			if (!isOpened)
				return false;

			if ((fromSample) * 4 > dataSize)
				return false;

			int realNumOfSamples = numberOfSamples;
			if ((fromSample + numberOfSamples) * 4 > dataSize)
			{
				realNumOfSamples = (int)(((long)dataSize - 4 * fromSample) / 4);
			}

			samples = new short[realNumOfSamples * 2];
			br.BaseStream.Position = dataStart + fromSample * 4;
			for (int k = 0; k < realNumOfSamples; k++)
			{
				samples[2 * k] = br.ReadInt16();
				samples[2 * k + 1] = br.ReadInt16();
			}

			return true;

		}


		/// <summary>
		/// Walks chunk headers (4-byte id, 4-byte size) until both fmt and data have been seen, and
		/// returns true only if both were found. Fails if the fmt parse read past the chunk's
		/// declared end, or if the data chunk claims more bytes than the file holds.
		/// </summary>
		private bool ProcessSubChunks()
		{
			bool fmtValid = false;
			bool dataValid = false;


			while (br.BaseStream.Position < br.BaseStream.Length)
			{
				if (fmtValid && dataValid)
					break;

				byte[] tmp = new byte[4];
				br.Read(tmp, 0, 4);
				uint sizeSubChunk = br.ReadUInt32();
				// Position right after the size field, where the chunk body starts; used to
				// compute where the body ends.
				long endSubChunk = br.BaseStream.Position;
				if (ByteArrayCompare(tmp, "fmt "))
				{
					EZLogger.Info("This subchunk contains the size of sound in WAV-file");
					waveFormat = WaveFormat.Read(br, sizeSubChunk);
					// Если размер данных нечетный, то следующий байт будет равен нулю - чтобы получился четный.
					if ((sizeSubChunk & 1) != 0)
					{
						br.ReadByte();
					}
					fmtValid = true;
				}

				if (ByteArrayCompare(tmp, "data"))
				{
					dataStart = br.BaseStream.Position;
					dataSize = sizeSubChunk;

					// Нет смысла сейчас читать данные - читаем при запросе
					if (br.BaseStream.Length < br.BaseStream.Position + (long)sizeSubChunk)
						return false;

					dataValid = true;
				}

				if (br.BaseStream.Position > endSubChunk + sizeSubChunk)
					return false;

				// Relative seek by the bytes left in the body, so unread parts and unknown chunks
				// are skipped. For data it skips the whole sample body, which is read later by
				// ReadSamples.
				br.BaseStream.Seek(endSubChunk + sizeSubChunk - br.BaseStream.Position, System.IO.SeekOrigin.Current);

			}

			if (dataValid & fmtValid)
			{
				return true;
			}

			return false;
		}


	}
}
