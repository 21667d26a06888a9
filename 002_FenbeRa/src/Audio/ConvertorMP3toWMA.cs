/*
 * Turns an input audio path into a WAV file next to it, and checks whether a WAV file has a 16- or
 * 24-bit stereo PCM layout. Convert picks a route by the last three characters of the path: MP3
 * goes through NAudio on Windows or an ffmpeg process on macOS, and a "wma"-suffixed file is read
 * as WAV and resampled, with a Media Foundation retry at 48 kHz. Each route writes to a name from
 * GetUniqueFileName, so an existing file of that name is not reused. The result comes back through
 * the ref path and the error text. Is44WavFormat and IsValidWavFormat inspect headers without
 * decoding audio: the first reads fixed offsets and the second walks the chunk list.
 */
using FenbeRa.SystemUtils;
using NAudio.Wave;
using System;
using System.IO;
using static FenbeRa.Mathematics.MathUtils;
using AvaFiles = Avalonia.Platform.Storage.IStorageFile;
using System.Runtime.InteropServices;

namespace FenbeRa.Audio
{
	public class ConvertorMP3toWMA
	{

		public ConvertorMP3toWMA()
		{

		}

		/// <summary>
		/// On success the ref argument becomes the path of the new WAV file and true is returned.
		/// On failure it becomes an empty string, error holds a user message and false is returned.
		/// The extension test is case-sensitive, so "song.MP3" goes to the unsupported branch.
		/// </summary>
		public bool Convert(ref string file, out string error)
		{

			error = string.Empty;
			// The substrings below drop the last four characters, so paths too short to hold a
			// name, a dot and a three-letter extension are refused first.
			if (file.Length <= 5)
			{
				error = "Invalid file format";
				return false;
			}
			if (file.Substring(file.Length - 3, 3) == "mp3")
			{
				try
				{
					// The last four characters, taken to be the dot and extension, are replaced:
					// "C:\a\song.mp3" becomes "C:\a\song.wav", or "song1.wav" if that name already
					// exists.
					string fileWav = GetUniqueFileName(file.Substring(0, file.Length - 4) + ".wav");
					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						// CreatePcmStream decodes the MP3 frames to PCM, and that stream is
						// written out as a WAV file.
						using (var myMp3Reader = new Mp3FileReader(file))
						using (var resampler = WaveFormatConversionStream.CreatePcmStream(myMp3Reader))
						{
							WaveFileWriter.CreateWaveFile(fileWav, resampler);
						}
					}
					else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
					{
						// On macOS the decode goes through the external ffmpeg executable instead
						// of NAudio.
						ConvertMp3ToWavMacOs(file, fileWav);
					}
					file = fileWav;
				}
				catch (Exception e)
				{
					error = "Not supported MP3 format. It is better to use Handbrake to convert it to Waw, MP3 or AAC";
					// file still holds the input path here, because it is reassigned only after a
					// successful write.
					EZLogger.Warning("Can not convert file: " + file +"\n" +e.ToString());
					file = string.Empty;
					return false;
				}
			}
			else if (file.Substring(file.Length - 3, 3) == "wma")
			{
				try
				{
					string fileWav = GetUniqueFileName(file.Substring(0, file.Length - 4) + ".wav");
					// WaveFileReader parses RIFF/WAVE data, so this first attempt succeeds only
					// when the file really is a WAV container. The ACM conversion then targets
					// 44.1 kHz, 16-bit stereo.
					using (var reader = new NAudio.Wave.WaveFileReader(file))
					using (var resampler = new NAudio.Wave.WaveFormatConversionStream(new NAudio.Wave.WaveFormat(44100, 16, 2), reader))
					{
						WaveFileWriter.CreateWaveFile(fileWav, resampler);
					}
					file = fileWav;
				}
				catch (Exception)
				{

					// Fallback when the ACM conversion throws: Media Foundation resamples to 48
					// kHz, 16-bit stereo, which IsValidWavFormat also accepts.
					try
					{
						// If the first attempt left a file behind, this call picks a numbered name
						// such as "song1.wav".
						string fileTmp = GetUniqueFileName(file.Substring(0, file.Length - 4) + ".wav");

						using (var reader = new NAudio.Wave.WaveFileReader(file))
						{

							var targetFormat = new NAudio.Wave.WaveFormat(48000, 16, 2);
							using (var resampler = new MediaFoundationResampler(reader, targetFormat))
							{
								resampler.ResamplerQuality = 60; // опционально, качество
								WaveFileWriter.CreateWaveFile(fileTmp, resampler);
							}
						}


						file = fileTmp;
					}
					catch (Exception ex2)
					{
						error = "Not supported audio file format: " + file + ". It is better to use Handbrake to convert it to Waw, MP3 or AAC";
						EZLogger.Warning("Can not convert file: " + file + "\n" + ex2.ToString());
						file = string.Empty;
						return false;
					}
				}
			}
			else
			{
				// Any other extension, including upper-case ones, is refused without touching the
				// file system.
				error = "Not supported audio file format: " + file + ". The file will not be converted";
				file = string.Empty;
				return false;
			}
			return true;
		}




		/// <summary>
		/// Only the second dot-separated piece of the file name is compared, so "song.mp3" gives
		/// true while "my.song.mp3" gives false.
		/// </summary>
		public bool IsMp3(string file)
		{
			var extension = Path.GetFileName(file).Split('.');
			return extension[1] == "mp3";
		}

		/// <summary>
		/// Reads the fmt fields at fixed offset 20, which holds only when the 12-byte RIFF header
		/// is followed directly by the "fmt " chunk header. Returns true only for PCM, 2 channels,
		/// 44100 Hz, block align 4 and 16 bits.
		/// </summary>
		public bool Is44WavFormat(string file)
		{

			FileStream fs = null;
			try
			{
				// File.Open with only a mode opens for read/write with no sharing, so a read-only
				// file or one open elsewhere yields false.
				fs = System.IO.File.Open(file, System.IO.FileMode.Open);
			}
			catch (System.Exception ex)
			{
				ex.ToString();
				return false;
			}
			if (fs == null)
			{
				return false;
			}

			WaveReader.WaveFormat format = new WaveReader.WaveFormat();

			// Disposing the BinaryReader also closes fs.
			using (BinaryReader br = new BinaryReader(fs))
			{
				byte[] tmp = new byte[20];
				br.Read(tmp, 0, 20);

				format.compressionCode = (UInt16)br.ReadUInt16();
				format.numberOfChannels = (UInt16)br.ReadUInt16();
				format.sampleRate = br.ReadUInt32();
				format.averageBytesPerSec = br.ReadUInt32();
				format.blockAlign = (UInt16)br.ReadUInt16();
				format.significantBitsPerSample = (UInt16)br.ReadUInt16();
			}

			if (format.compressionCode != 1)
				return false;
			if (format.numberOfChannels != 2)
				return false;
			if (format.sampleRate != 44100)
				return false;
			if (format.blockAlign != 4)
				return false;
			if (format.significantBitsPerSample != 16)
				return false;
			return true;
		}



		/// <summary>
		/// Walks the chunks after the RIFF/WAVE header until it finds "fmt ". It then accepts PCM
		/// stereo at 44100 or 48000 Hz with 16 or 24 bits, whose block align equals bytes per
		/// sample times channels. If no fmt chunk is found, the tag stays 0 and the result is
		/// false.
		/// </summary>
		public bool IsValidWavFormat(string file)
		{

			FileStream fileStream = null;
			try
			{
				// Read access with FileShare.Read lets the check open a file that other readers
				// also have open.
				fileStream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			}
			catch (System.Exception)
			{
				return false;
			}
			
			if (fileStream == null)
			{
				return false;
			}
			ushort num;
			ushort wFormatTag;
			uint dwSamplesPerSec;
			using (fileStream)
			using (BinaryReader binaryReader = new BinaryReader(fileStream))
			{

				// Проверяем RIFF
				if (new string(binaryReader.ReadChars(4)) != "RIFF")
				{
					return false;
				}
				binaryReader.ReadUInt32(); // chunkSize
				if (new string(binaryReader.ReadChars(4)) != "WAVE")
				{
					return false;
				}

				// Ищем fmt подраздел
				ushort wChannels = 0;
				wFormatTag = 0;
				dwSamplesPerSec = 0;
				ushort nBlockAlign = 0;
				num = 0;

				// The loop continues only while a full 8-byte chunk header fits before the end of
				// the stream.
				while (binaryReader.BaseStream.Position <= binaryReader.BaseStream.Length - 8)
				{
					string subchunk2Id = new string(binaryReader.ReadChars(4));
					uint subchunk2Size = binaryReader.ReadUInt32();

					if (subchunk2Id == "fmt ")
					{
						wFormatTag = (UInt16)binaryReader.ReadUInt16();
						wChannels = (UInt16)binaryReader.ReadUInt16();
						dwSamplesPerSec = (UInt32)binaryReader.ReadUInt32();
						UInt32 dwAvgBytesPerSec = binaryReader.ReadUInt32(); // Avg bytes per second
						nBlockAlign = (UInt16)binaryReader.ReadUInt16();
						num = (UInt16)binaryReader.ReadUInt16();

						// An extended fmt chunk, larger than 16 bytes, has trailing bytes; they
						// are skipped so the stream lands on the next chunk.
						long skip = subchunk2Size - 16;
						if (skip > 0)
						{
							binaryReader.BaseStream.Seek(skip, SeekOrigin.Current);
						}
						break;
					}
					else
					{
						// Any other chunk is skipped by its declared size.
						long skipOthers = subchunk2Size;
						binaryReader.BaseStream.Seek(skipOthers, SeekOrigin.Current);
					}
				}

				if (wFormatTag != 1)
				{
					return false;
				}
				if (wChannels != 2)
				{
					return false;
				}
				if (dwSamplesPerSec != 44100 && dwSamplesPerSec != 48000)
				{
					return false;
				}
				if (num != 24 && num != 16)
				{
					return false;
				}

				// For example, 24-bit stereo needs 24 / 8 * 2 = 6, and 16-bit stereo needs 4.
				ushort expectedBlockAlign = (ushort)(num / 8 * wChannels);
				if (nBlockAlign != expectedBlockAlign)
				{
					return false;
				}

				return true;
			}
		}



		/// <summary>
		/// Returns the path unchanged when no file has that name. Otherwise a counter goes before
		/// the extension, "a.wav" → "a1.wav" → "a2.wav", until a free name is found. Nothing is
		/// created, so the name is free only at the moment of the check.
		/// </summary>
		private string GetUniqueFileName(string fullPath)
		{
			if (!File.Exists(fullPath))
				return fullPath;

			string extension = Path.GetExtension(fullPath);
			string nameWithoutExt = fullPath.Substring(0, fullPath.Length - extension.Length);
			int counter = 1;

			while (true)
			{
				string newName = nameWithoutExt + counter.ToString() + extension;
				if (!File.Exists(newName))
					return newName;
				counter++;
			}
		}

		private void ConvertMp3ToWavMacOs(string inputMp3, string outputWav)
		{
			{

				string ffmpegPath = FenbeRa.Video.FFMpeg.FFMpegSettings.FFMPEGExe;

				var startInfo = new System.Diagnostics.ProcessStartInfo
				{
					FileName = ffmpegPath,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true,
				};
				// -y lets ffmpeg overwrite the output, and ffmpeg takes the WAV encoding from the
				// output extension. ArgumentList passes each path as one argument, so spaces need
				// no quoting.
				startInfo.ArgumentList.Add("-y");
				startInfo.ArgumentList.Add("-i");
				startInfo.ArgumentList.Add(inputMp3);
				startInfo.ArgumentList.Add(outputWav);

				using (var process = new System.Diagnostics.Process())
				{
					process.StartInfo = startInfo;
					process.Start();

					process.WaitForExit();

					// The captured output of both streams is written to the console.
					string stdOut = process.StandardOutput.ReadToEnd();
					string stdErr = process.StandardError.ReadToEnd();

					Console.WriteLine("STDOUT: " + stdOut);
					Console.WriteLine("STDERR: " + stdErr);
				}
			}
		}

	}
}
