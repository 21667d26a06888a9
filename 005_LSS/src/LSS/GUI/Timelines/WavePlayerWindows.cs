/*
 * Plays a WAV file through NAudio's DirectSoundOut. Open creates the file reader and an output
 * device sized by latencyMs. Play and PlayFrom set the reader's position and start output, Stop
 * pauses, and Close stops and disposes the output device.
 */
using NAudio.Wave;
using System.IO;

namespace LSS.GUI.Timelines;
/// <summary>
/// WavePlayer class for Windows. This class uses NAudio to play audio and manage latency.
/// </summary>
public class WavePlayerWindows : IWavePlayer
{
	int latencyMs;
	string lastFilePath = "";

	/// <summary>
	/// latencyMs of 0 or less opens the output with its default latency.
	/// </summary>
	public WavePlayerWindows(int latencyMs)
	{
		this.latencyMs = latencyMs;
	}
	DirectSoundOut? waveOut;
	WaveStream? waveFileReader;

	public bool IsOpened => waveOut is not null;
	public bool IsPlaying
	{
		get
        {
			if (waveOut is null)
				return false;
			return waveOut.PlaybackState == PlaybackState.Playing;
		}
	}
	public int LatencyMs 
	{ 
		get => latencyMs; 
		// The latency is applied only when Open builds the output, so an opened player is closed
		// and reopened; Play then restarts from position 0.
		set
        {
			if (latencyMs == value)
				return;

			latencyMs = value;

			if (IsOpened)
			{
				if (lastFilePath != "")
				{
					bool isCurrentlyPlaying = IsPlaying;
					Stop();
					Close();
					this.Open(lastFilePath);
					if (isCurrentlyPlaying)
					{
						Play();
					}
				}
			}
		} 
	}
	public static int DefaultLatencyMs => 300;

    public void Dispose()
    {
		Stop();
	}
    public bool Open(string filePath)
	{
		if (!File.Exists(filePath))
		{
			return false;
		}

		lastFilePath = filePath;


		waveFileReader = new WaveFileReader(filePath);


		// And set up the output device with that latency.
		if (latencyMs <= 0)
		{
			waveOut = new DirectSoundOut();
		}
		else
		{
			waveOut = new DirectSoundOut(latencyMs);
		}
		waveOut.Init(new WaveChannel32(waveFileReader));

		return true;
	}

	public void Play()
	{
		waveFileReader!.Position = 0;

		if (waveOut!.PlaybackState != PlaybackState.Playing)
		{
			waveOut.Play();
		}
	}


    public void PlayFrom(long timeMS)
    {
		// Converts milliseconds to a byte offset: 1500 ms at 176400 bytes per second gives 264600.
		waveFileReader!.Position = timeMS * waveFileReader.WaveFormat.AverageBytesPerSecond / 1000;

		if (waveOut!.PlaybackState != PlaybackState.Playing)
		{
			waveOut!.Play();
		}
	}

	public void Stop()
	{
		if (waveOut is null)
			return;

		if (waveOut.PlaybackState == PlaybackState.Playing)
		{
			// Pausing keeps the output open, so a later Play or PlayFrom can start it again.
			waveOut.Pause();
		}
	}

	public void Close()
	{
		if (waveOut is null)
			return;

		if (waveOut.PlaybackState != PlaybackState.Stopped)
		{
			waveOut.Stop();
		}

		waveOut.Dispose();
		waveOut = null;
	}
}
