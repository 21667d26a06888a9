/*
 * Exports a scene to a frame file by stepping one animation timer through the scene's duration and
 * writing one RGBW frame per step. The constructor works out how many frames to write from fps and
 * the live animation speed. Start plays the scene, the caller repeats RenderNextFrame until it
 * returns false, and Stop stops the scene and closes the writer. Each frame is rendered through
 * the frame queue, adjusted by the live color and brightness, mapped onto the Ethernet outputs and
 * saved.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using FenbeRa.LEDNET3.LNTFiles.LN2;

internal sealed class LedNetFrameExportJob : ExportJobBase
{
    FileWriterLN2 frameWriter;
    SceneItem scene;

    public LedNetFrameExportJob(FileWriterLN2 frameWriter, StripCollection strips, NetMapping mapping, SceneItem scene, int fps)
    {
        timer = new AnimationTimer();
        frameQueue = new FrameQueue();
        liveSettings = ApplicationController.GetInstance().Context.LiveSettings;
        this.frameWriter = frameWriter;
        this.strips = strips;
        this.mapping = mapping;
        this.scene = scene;
        this.fps = fps;

        timer.SetDuration(scene.Duration);
        timer.SetStartTime(0L);
        timer.SetScene(scene);
        ((List<AnimationTimer>)frameQueue.GetTimers()).Add(timer);

        speed = liveSettings.AnimationSpeedPerc;
        totalFrames = scene.Duration;
        // The frame count grows with fps and shrinks as speed rises: duration 10000, fps 25 and
        // speed 100 give 10000*100*25/(1000*100) = 250, while a zero duration still gives one
        // frame.
        totalCount = (0 < totalFrames) ? totalFrames * 100L * fps / (1000L * speed) : 1L;
        currCount = 0;

        outputBuilder = new RgbwOutputBuilder();
    }

    override public void Start()
    {
        scene.Play();
    }

    // return false to stop the loop
    override public bool RenderNextFrame()
    {
        if (totalCount <= currCount)
            return false;

        int lastOutput = 0;
        AvaloniaList<EthernetOutput2> ethOutputs = mapping.Ethernet.Outputs;
        // Finds the highest output index that has strips assigned, or 0 when no output has any.
        for (int i = 0; i < ethOutputs.Count; i++)
        {
            EthernetOutput2 ethOutput = ethOutputs[i];
            if (ethOutput.Strips.Count != 0 && lastOutput < i)
                lastOutput = i;
        }

        // Maps the frame counter back to scene time. With the numbers above, each step advances
        // 10000*100/(250*100) = 40, so frame 3 renders at 120.
        long currPos = (0 < totalFrames) ? totalFrames * 100L * currCount / (totalCount * speed) : 0L;

        LedStripSet leds = new LedStripSet();

        FrameState frame = new FrameState();
        frame.SetStrips(strips.LEDStrips);
        frame.SetLedController(leds);
        frame.SetHasChanges(true);
        frame.SetSelectedIndex(lastOutput + 1);

        RenderState2 state = new RenderState2();
        state.StartTime = currPos;
        state.Time = currPos;
        state.Progress = (0 < totalFrames) ? (double)currPos / (double)totalFrames : 0d;
        state.Brightness = 255;
        state.Source = strips;
        state.Duration = scene.Duration;
        state.Mode = RenderState2.PreviewQuality.High;
        state.ColorSource = new FrameTransform();
        state.ColorSource.Initialize(ApplicationController.GetInstance().Context);

        frameQueue.Render(ref leds, state);
        // Set again because Render takes the set by ref and may hand back a different instance.
        frame.SetLedController(leds);

        // The live color overrides the rendered colors only when some channel is nonzero, while
        // the live brightness is applied to every frame.
        if (liveSettings.RGB.R != 0 || liveSettings.RGB.G != 0 || liveSettings.RGB.B != 0 || liveSettings.RGB.W != 0)
            frame.GetLedController().SetColorAll(liveSettings.RGB);
        frame.GetLedController().SetBrightnessAll(liveSettings.Brightness);
        frame.GetLedController().FlushAll();

        outputBuilder.BuildRgbwFrame(mapping.Ethernet, frame, false);
        frameWriter.SaveFrame(frame.GetFrame());

        currCount++;
        // Returns false on the last frame only after that frame has been saved, so the final frame
        // is still written.
        return currCount < totalCount;
    }

    override public void Stop()
    {
        scene.Stop();
        frameWriter.Close();
    }
}
