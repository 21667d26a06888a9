/*
 * Renders a Scene or a ScenePreview frame by frame at a fixed frame rate and writes the frames
 * either as a numbered PNG sequence or, for an .mp4 path, through a BitmapToVideoEncoder that also
 * gets the show's audio file. OnStarted resets the frame counter and disables commands,
 * CanStartCore drives Render, and OnFinished or OnConcluded close the encoder and re-enable
 * commands. Fields shared with the UI thread are read and written under LockManager locks, and
 * progress is posted to the UI dispatcher after each frame.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using LSS.Data;
using FenbeRa;
using FenbeRa.SystemUtils;
using FenbeRa.Video.FFMpeg;
using ReactiveUI;
using SkiaSharp;

public sealed class VideoRecorder : TaskStateBase
{
	private SKBitmap bitmap;
	
	private BitmapToVideoEncoder encoder;
	private Scene aexFile;
	private ScenePreview show;
	private string videoPath;
	
	private int width, height;
	private long timeMs, frameRate;
	private int playedImages, frameCount;
	private int repeat;
	
	public string VideoPath { get => videoPath; set => this.RaiseAndSetIfChanged(ref videoPath, value); }
	public int Width { get => width; set => this.RaiseAndSetIfChanged(ref width, value); }
	public int Height { get => height; set => this.RaiseAndSetIfChanged(ref height, value); }
	public int Repeat { get => repeat; set => this.RaiseAndSetIfChanged(ref repeat, value); }
	
	/// <summary>
	/// Percent of all frames written across every repeat. For example, 150 frames played of 100
	/// frames × 3 repeats gives 15000 / 300 = 50. It is 0 while frameCount is not positive.
	/// </summary>
	public int ProgressGoal {
		get {
			if(frameCount <= 0) return 0;
			return (playedImages*100) / (frameCount * repeat);
		}
	}

	protected override void OnStarted(MainViewModel viewModel)
	{
		using (LockManager.Instance.ReadLock())
		{
			playedImages = 0;
			encoder = null;
			viewModel.MainWindow.WindowContext.DisableCommands();
		}
	}
	
	protected override bool CanStartCore(MainViewModel viewModel)
	{
		// Each call renders frames until about 250 ms have elapsed and then returns true. It
		// returns false as soon as Render reports the last frame or a failure.
		const long maxMillisToSpendForRendering = 250L;
		
		Stopwatch sw = Stopwatch.StartNew();
		
		while(sw.ElapsedMilliseconds <= maxMillisToSpendForRendering)
		{
			bool rendering = Render(viewModel);
			if(!rendering) return false;
		}
		
		return true;
	}

	private bool Render(MainViewModel viewModel)
	{
		string ext = "";
		string dir = "";
		string file = "";
		long videoTime = 0;
		SKBitmap playBitmap = null;
		
		using (LockManager.Instance.WriteLock())
		{
			dir = Path.GetDirectoryName(videoPath);
			file = Path.GetFileNameWithoutExtension(videoPath);
			ext = Path.GetExtension(videoPath).ToLower();

			// Playback time wraps every frameCount frames, so each repeat starts again at 0. For
			// example, frame 260 of a 250-frame loop at 25 fps gives 10 * 1000 / 25 = 400 ms.
			long loopTime = (frameCount <= 0) ? 0 : ((playedImages % frameCount) * 1000L) / frameRate;
			videoTime = loopTime;
			
			// A Scene takes precedence over the show; with neither set, playBitmap stays null.
			if (aexFile != null)
				playBitmap = aexFile.GeneratePreview(
					videoTime,
					width,
					height,
					-1,
					ClipState.BlendMode.MaintainAndFill,
					bitmap);
			else
				if (show != null)
					playBitmap = show.RenderFrame(
						videoTime,
						width,
						height,
						-1,
						ClipState.BlendMode.MaintainAndFill,
						bitmap);

			// The encoder opens once, on the first .mp4 frame. The audio path comes only from an
			// AudioSynchronizer selected in the show and is passed along with the repeat count.
			if (ext == ".mp4" && encoder == null)
			{
				string audioPath = "";
				
				if (show != null)
				{
					var musicSynchronizer = show.Synchronization.SelectedSynchronizer;
					if (musicSynchronizer != null && musicSynchronizer is AudioSynchronizer audioSynchronizer)
					{
						audioPath = audioSynchronizer.GetFullAudioPath();
					}
				}
				
				encoder = new BitmapToVideoEncoder();

				if (!encoder.TryToOpenVideoFile(
					                      this.videoPath,
					                      width,
					                      height,
					                      audioPath,
					                      audioRepeat: repeat))
				{
					errorText = "Could not open " + this.videoPath;
					return false;
				}
			}
		}


		if (ext == ".png")
		{
			StringBuilder fileName = new();

			fileName.Append(dir);
			fileName.Append(FenbeRa.FileUtils.FilePaths.Fix("\\"));

			fileName.Append(FillNumber(playedImages + 1, 3, file));
			fileName.Append(".png");

			bool encoded = false;
			
			using (SKPixmap pm = playBitmap?.PeekPixels())
			{
				if (pm != null)
				{
					using (SKFileWStream stream = new(fileName.ToString()))
					{
						// The PNG options type is looked up by name so that the file is written
						// with no filters and zlib level 1 when the loaded SkiaSharp has that
						// overload; otherwise the plain Encode at quality 100 below is used.
						Type optsType = Type.GetType("SkiaSharp.SKPngEncoderOptions, SkiaSharp");
						Type flagsType = Type.GetType("SkiaSharp.SKPngEncoderFilterFlags, SkiaSharp");

						if (optsType != null && flagsType != null)
						{
							object noneFlag = Enum.Parse(flagsType, "None");
							var ctor = optsType.GetConstructor(new[] { flagsType, typeof(int) });
							object opts = ctor?.Invoke(new object[] { noneFlag, 1 }); // filters=None, zLibLevel=1

							var encodeMi = typeof(SKPixmap).GetMethod("Encode", new[] { typeof(SKWStream), optsType });
							if (encodeMi != null && opts != null)
							{
								encoded = (bool)encodeMi.Invoke(pm, new object[] { stream, opts });
								stream.Flush();
							}
						}

						// fallback keeps compiling on builds without the options overload
						if (!encoded)
						{
							encoded = pm.Encode(stream, SKEncodedImageFormat.Png, 100);
							stream.Flush();
						}
					}
				}
			}

			if (!encoded) // fallback path if Peek/Encode not available
			{
				using (SKImage image = SKImage.FromBitmap(playBitmap))
				using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
				using (FileStream stream = new(videoPath, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, FileOptions.SequentialScan))
				{
					data.SaveTo(stream);
					stream.Flush();
				}
			}
		} 
		else
		{
			encoder.AddImage(playBitmap);
		}

		UiDispatcher.PostWithWriteLock(WriteProgress, null);

		playedImages++;
		// True while frames remain, that is, until frameCount × repeat frames have been written.
		return playedImages < (frameCount * repeat);
	}

	protected override void OnFinished(MainViewModel viewModel)
	{
		using (LockManager.Instance.WriteLock())
		{
			if (encoder != null)
			{
				encoder.Close();
				encoder = null;
			}
		}

		UiDispatcher.PostWithWriteLock(_ =>
		{
			viewModel.MainWindow.UpdateControls();
			viewModel.MainWindow.WindowContext.EnableCommands();
		}, null);
	}

	protected override void OnConcluded(MainViewModel viewModel)
	{
		using (LockManager.Instance.WriteLock())
		{
			if (encoder != null)
			{
				encoder.Close();
				encoder = null;
			}
		}

		UiDispatcher.PostWithWriteLock(_ =>
		{
			// Unlike OnFinished, this resets the counter so the progress returns to 0.
			playedImages = 0;
			this.RaisePropertyChanged(nameof(ProgressGoal));
			viewModel.MainWindow.UpdateControls();
			viewModel.MainWindow.WindowContext.EnableCommands();
		}, null);
	}

	
	/// <summary>
	/// Create a string filling up the given number, f.E. number = 1, filledLength = 3, result = "001"
	/// </summary>
	private static string FillNumber(int number, int filledLength, string baseString)
	{
		// Builds a format such as {0:000}, so FillNumber(12, 3, "clip") returns clip012; longer
		// numbers are not cut.
		string numberformat = "{0:";
		
		for(int i = 0 ; i < filledLength ; i++)
			numberformat += "0";

		numberformat += "}";
		
		return baseString + string.Format(numberformat, number);
	}

	private void WriteProgress(object state)
	{
		this.RaisePropertyChanged(nameof(ProgressGoal));
	}
}
