/*
 * Builds a per-millisecond peak envelope for both channels of a 16-bit stereo WAV file and draws
 * it into a SkiaSharp bitmap. Initialize loads the file through WaveReader and caches one-second
 * sample blocks in static dictionaries shared by all instances. It then reduces each block to peak
 * levels. DrawWave needs a prior successful Initialize and maps a time window onto the bitmap
 * width. Close drops only the level arrays and leaves the static caches intact.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using static FenbeRa.Mathematics.MathUtils;

namespace FenbeRa.Audio
{
	public class WaveDisplay
	{
		/// <summary>
		/// Peak absolute sample value, 0..32767, for each 1/updatesPerSecond of a second; null
		/// until Initialize succeeds.
		/// </summary>
		ushort[] levelLeft = null;
		ushort[] levelRight = null;
		
		SKColor foreColor = new SKColor(0,92,160);
		/// <summary>
		/// Level entries per second of audio; 1000 makes each entry cover one millisecond.
		/// </summary>
		uint updatesPerSecond = 1000;

		public WaveDisplay()
		{

		}

		public SKColor ForegroundColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}


		/// <summary>
		/// Static caches keyed by file name: the reader and, for each second index, that second's
		/// interleaved L/R samples. No method here removes entries.
		/// </summary>
		private static Dictionary<string, WaveReader> readers = new Dictionary<string, WaveReader>();
		private static Dictionary<string, Dictionary<uint, short[]>> dataPerFile = new Dictionary<string, Dictionary<uint, short[]>>();



		public static bool IsOpenedWavFile(string file)
		{
			return readers.ContainsKey(file);
		}

		public bool Initialize(string fileName)
		{

			Close();

			WaveReader reader;
			Dictionary<uint, short[]> fileData;

			if (readers.ContainsKey(fileName))
			{

				reader = readers[fileName];
				fileData = dataPerFile[fileName];
			}
			else
			{
				reader = new WaveReader();
				if (!reader.Open(fileName))
					return false;
				readers.Add(fileName, reader);

				fileData = new Dictionary<uint, short[]>();
				dataPerFile.Add(fileName, fileData);
			}

			uint i;
			int j;

			// Duration in seconds is bytes / (bytes per frame * frames per second): 10,584,000 /
			// (4 * 44100) = 60 s, which gives 60,000 level entries.
			float secLen = (float)reader.DataSize / (float)(reader.Format.blockAlign * reader.Format.sampleRate);
			levelLeft = new ushort[(int)((float)updatesPerSecond * secLen)];
			levelRight = new ushort[(int)((float)updatesPerSecond * secLen)];

			int n = 0;
			// Iterates whole seconds; a fractional tail such as 60.5 s still gets a 61st pass,
			// using the shorter block that ReadSamples returns.
			for (i = 0; i < (float)secLen; i++)
			{
				short[] samples;
				// Cached blocks are reused, so after one complete pass every second is cached and
				// re-initializing the same file does not read from the closed reader.
				if (fileData.ContainsKey(i))
				{
					samples = fileData[i];
				}
				else
				{
					if (!reader.ReadSamples((int)(i * reader.Format.sampleRate), (int)reader.Format.sampleRate, out samples))
					{
						return false;
					}
					fileData.Add(i, samples);
				}


				// Frames per level entry: 44100 / 1000 = 44.1. Entry m starts at frame (int)(m *
				// 44.1) and scans (int)44.1 = 44 frames, keeping each channel's peak.
				float k = (float)reader.Format.sampleRate / (float)updatesPerSecond;
				for (int m = 0; m < updatesPerSecond; m++)
				{
					ushort maxL = 0;
					ushort maxR = 0;
					int ind = (int)((float)m * k);
					for (j = 0; j < (int)k; j++)
					{
						if (reader.Format.sampleRate <= ind + j)
							break;
						// Samples are interleaved, with left at even and right at odd indices. The
						// clamp turns Math.Abs(-32768) = 32768 into 32767 so it fits a ushort
						// level.
						int tmpInt = samples[2 * (ind + j)];
						tmpInt = Math.Abs(tmpInt);
						PutToRange(ref tmpInt, 0, 32767);
						ushort v = (ushort)tmpInt;
						if (maxL < v)
						{
							maxL = v;
						}

						int tmpInt1 = samples[2 * (ind + j) + 1];
						tmpInt1 = Math.Abs(tmpInt1);
						PutToRange(ref tmpInt1, 0, 32767);
						ushort v1 = (ushort)tmpInt1;
						if (maxR < v1)
						{
							maxR = v1;
						}
					}
					levelLeft[n] = maxL;
					levelRight[n] = maxR;
					n++;

					// Stops once the arrays are full, which can happen inside the last, partial
					// second.
					if (levelLeft.Length <= n)
						break;
				}

			}


			// The reader is closed but stays in the cache; later passes use the cached sample
			// blocks.
			reader.Close();

			return true;
		}

		public bool IsInitialized
		{
			get
			{
				return levelLeft != null && levelRight != null;
			}
		}

		public void Close()
		{
			levelLeft = null;
			levelRight = null;
		}


		/// <summary>
		/// Draws over the bitmap's existing pixels without clearing them.
		/// </summary>
		public bool DrawWave(SKBitmap bitmap, uint drawFromMs, uint drawLengthMs) 
		{
			// Проверяем, была ли объявлена инициализация
			if (!IsInitialized)
				// то выходим
				return false;

			// k is level entries per pixel column: 5000 ms at 1000 entries/s across 500 px gives
			// 10.
			int i, ind;
			// Определяем размер одной единицы измерения по ширине. Методика определения - деление длины
			// на длину закрашиваемой картинки
			float k = (float)drawLengthMs * (float)updatesPerSecond /1000f/ (float)bitmap.Width;
			using (SKCanvas canvas = new SKCanvas(bitmap))
			using (SKPaint paint = new SKPaint
			{
				Color = foreColor,
				Style = SKPaintStyle.Stroke
			})
			{
				for (i = 0; i < bitmap.Width; i++)   // Цикл выводит waveform в существующем положении
				{
					ushort numL = 0;
					ushort numR = 0;
					// A column's first entry is the window start in entries plus i * k; with
					// drawFromMs 2000 and k 10, column 3 starts at entry 2030.
					ind = (int)((float)((ulong)drawFromMs * updatesPerSecond / 1000) + (float)i * k);
					int j;
					// j runs up to k inclusive, so each column scans (int)k + 1 entries and
					// neighbouring columns share one. Entries past the array end are ignored and
					// draw as silence.
					for (j = 0; j <= (int)k; j++)
					{
						if (ind < levelLeft.Length)
						{
							if (levelLeft[ind] > numL)
							{
								numL = levelLeft[ind];
							}
						}
						if (ind < levelRight.Length)
						{
							if (levelRight[ind] > numR)
							{
								numR = levelRight[ind];
							}
						}
						ind++;
					}
					// Full scale 32768 maps to half the height. Left peaks go up from the centre
					// line and right peaks go down, with one extra pixel so the right side always
					// shows at least a 1-pixel tick.
					int t1 = ((bitmap.Height / 2) * numL) / 32768;
					canvas.DrawLine(i, bitmap.Height / 2, i, bitmap.Height / 2 - t1, paint);
					int t2 = ((bitmap.Height / 2) * numR) / 32768;
					canvas.DrawLine(i, (bitmap.Height / 2), i, (bitmap.Height / 2) + t2 + 1, paint);
				}

			}

			

			return true;
		}
	}
}
