/*
 * Renders a show one frame at a time and writes each frame's DMX bytes to an LDM file writer. The
 * constructor sets the frame count in LastTicks, and Priority serves as the counter of the next
 * frame. Each IsComplete call renders exactly one frame. It collects timeline elements at the
 * frame's time, fills an LED strip set and applies the live color and brightness. It then builds
 * the RGBW output and writes the DMX frame. It returns true while frames remain, and Stop closes
 * the writer.
 */
using System.Collections.Generic;

sealed class ShowLdmExporter : ExportJobBase
{
    public LdmFileWriter2 FrameSink;
    public Show Clip;

    public ShowLdmExporter(LdmFileWriter2 frameSink, StripCollection strips, NetMapping mapping, Show show, int snippet)
    {
        this.Layout = new FrameQueue();
        this.Canvas = ApplicationController.GetInstance().Context.LiveSettings;

        this.FrameSink = frameSink;
        this.Renderer = strips;
        this.Surface = mapping;
        this.Clip = show;
        this.FrameIndex = snippet;

        this.EndTicks = show.Duration;
        // Frame count example: a duration of 60000 with snippet 25 gives 60000 * 25 / 1000 = 1500
        // frames.
        this.LastTicks = EndTicks * snippet / 1000L;
        this.Priority = 0;

        this.Timeline = new RgbwOutputBuilder();
    }
    public override void Start()
    {
    }
    public override bool IsComplete()
    {
        // Once every frame has been written, the call returns false without rendering or writing
        // anything.
        if (this.LastTicks <= this.Priority)
            return false;

        var cfg = this.Surface.Ethernet.Outputs;

        // maxIndex ends as the highest index of an Ethernet output that has strips, or 0 if none
        // do; the frame state is then given maxIndex + 1.
        int maxIndex = 0;
        int i = 0;
        for (i = 0; i < cfg.Count; i++)
        {
            var output = cfg[i];

            if (((IReadOnlyCollection<OutputStrip>)output.Strips).Count != 0)
            {
                if (maxIndex < i)
                    maxIndex = i;
            }
        }

        List<ExtensionBase> items = new List<ExtensionBase>();
        // Maps the frame number onto show time; for example, with duration 60000, 1500 frames and
        // frame 750, this gives 60000 * 750 / 1500 = 30000.
        var timePos = this.Clip.Duration * this.Priority / (int)this.LastTicks;

        LedStripSet ledStrips = new LedStripSet();

        var frameState = new FrameState();
        frameState.SetStrips(this.Renderer.LEDStrips);
        frameState.SetLedController(ledStrips);
        frameState.SetHasChanges(true);
        frameState.SetSelectedIndex(maxIndex + 1);

        var renderState = new RenderState2();
        renderState.StartTime = timePos;
        renderState.Time = timePos;
        renderState.Times.Add(timePos);
        renderState.Brightness = 255;
        renderState.Source = this.Renderer;
        renderState.Mode = RenderState2.PreviewQuality.Full;
        renderState.ColorSource = new FrameTransform();
        renderState.ColorSource.Accept(ApplicationController.GetInstance().Context);

        this.Clip.Timeline.CollectElements(ref items, renderState);

        // samples starts as null and is passed by ref, so each item's ReadItems may assign or
        // extend it.
        List<BlendSample> samples = null;
        foreach (var item in items)
        {
            item.ReadItems(ref ledStrips, ref samples);
        }

        // Set again after ReadItems, because ledStrips is passed by ref and may have been
        // replaced.
        frameState.SetLedController(ledStrips);

        var liveSettings = this.Canvas;
        // The live color overrides every LED only if one or more of R, G, B or W is nonzero, while
        // the brightness below is applied on every frame.
        if (liveSettings.RGB.R != 0 || liveSettings.RGB.G != 0 || liveSettings.RGB.B != 0 || liveSettings.RGB.W != 0)
        {
            frameState.GetLedController().SetColorAll(liveSettings.RGB);
        }
        frameState.GetLedController().SetBrightnessAll(liveSettings.Brightness);
        frameState.GetLedController().FlushAll();

        this.Timeline.BuildRgbwFrame(this.Surface.Ethernet, frameState, false);

        // The DMX bytes come from the same ledStrips that were filled and adjusted above.
        byte[] data = this.Surface.DMX.BuildFrame(ledStrips, this.Renderer.LEDStrips);

        FrameSink.WriteFrame(data);

        // The counter advances only after the frame is written, so the return value tells whether
        // another frame is still due.
        this.Priority++;
        return this.Priority < this.LastTicks;
    }
    public override void Stop()
    {
        FrameSink.Close();
    }
}
