using System.Collections.Generic;
using FenbeRa.LEDNET3.LNTFiles.LN2;

/// <summary>
/// Represents a renderer to create an .ln2 file.
/// </summary>
internal sealed class ShowLn2Exporter : ExportJobBase
{
	private FileWriterLN2 _writer;
	private Show _show;

	/// <summary>
	/// Initializes a new instance of the <see cref="ShowLn2Exporter"/> class.
	/// </summary>
	/// <param name="savedFile">An .ln2 file writer.</param>
	/// <param name="strips">The strip collection.</param>
	/// <param name="mapping">The output mapping.</param>
	/// <param name="show">The show to export.</param>
	/// <param name="frameRate">The number of frames per second.</param>
	public ShowLn2Exporter(FileWriterLN2 savedFile, StripCollection strips, NetMapping mapping, Show show, int frameRate)
	{
	    Layout = new FrameQueue();
	    Canvas = ApplicationController.GetInstance().Context.LiveSettings;
		_writer = savedFile;
		Renderer = strips;
		Surface = mapping;
		_show = show;
		FrameIndex = frameRate;
		EndTicks = show.Duration;
		// Total frame count. A duration of 10000 at 25 frames per second gives 250, and integer
		// division drops any partial frame.
		LastTicks = (EndTicks * frameRate) / 1000;
		// Priority counts the frames already written, starting at 0.
		Priority = 0;
		Timeline = new RgbwOutputBuilder();
	}

	public override void Start()
	{
	}

	/// <summary>
	/// Executes a single rendering step.
	/// </summary>
	public override bool IsComplete()
	{
		// Once every frame is written, or when there are no frames at all, returns false without
		// rendering or writing anything.
		if (LastTicks <= Priority)
			return false;
		int a;
		EthernetOutput2 ef;
		int max = 0;
		var outputlist = Surface.Ethernet.Outputs;

		// Finds the highest index of an output that has strips. It stays 0 when none has any.
		for (a = 0; a < outputlist.Count; a++)
		{
			ef = outputlist[a];
			if (ef.Strips.Count != 0)
			    if (max < a)
					max = a;
		}

		List<ExtensionBase> infoList = new List<ExtensionBase>();
		// Maps the frame counter back onto show time. With duration 10000 and 250 frames, frame
		// 100 renders at 4000.
		long frameNr = (_show.Duration * Priority) / (int) LastTicks;
		LedStripSet data = new LedStripSet();

		FrameState frame = new FrameState();
		frame.SetStrips(Renderer.LEDStrips);
		frame.SetLedController(data);
		frame.SetHasChanges(true);
		frame.SetSelectedIndex(max + 1);

		RenderState2 state = new RenderState2();
		state.StartTime = frameNr;
		state.Time = frameNr;
		state.Times.Add(frameNr);
		state.Brightness = 255;
		state.Source = Renderer;
		state.Mode = RenderState2.PreviewQuality.Full;
		state.ColorSource = new FrameTransform();
		state.ColorSource.Accept(ApplicationController.GetInstance().Context);
		_show.Timeline.ApplyEffects(ref infoList, state);
		List<BlendSample> setInfo = null;
		foreach (ExtensionBase infor in infoList)
		{
			infor.ReadItems(ref data, ref setInfo);
		}

		frame.SetLedController(data);

		// An all-zero colour means the rendered colours are kept; any non-zero component paints
		// every LED with it.
		if (Canvas.RGB.R != 0 || Canvas.RGB.G != 0 || Canvas.RGB.B != 0 || Canvas.RGB.W != 0)
			frame.GetLedController().SetColorAll(Canvas.RGB);

		// Brightness is applied after the colour override, so it scales the override too.
		frame.GetLedController().SetBrightnessAll(Canvas.Brightness);
		frame.GetLedController().FlushAll();
		Timeline.BuildRgbwFrame(Surface.Ethernet, frame, false);
		_writer.SaveFrame(frame.GetFrame());
		Priority++;
		// Returns true while frames remain. The caller keeps stepping until this returns false.
		return Priority < LastTicks;
	}

	/// <summary>
	/// Closes the file writer.
	/// </summary>
	public override void Stop()
	{
		var goodExport = _writer.Close();
	}
}
