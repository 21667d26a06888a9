/*
 * Exports a scene preview frame by frame to an LN2 file. Each TryStart call renders the frame at
 * the current position, builds the device's RGBW output from it and writes it, until all frames
 * are written; OnFinish then closes the writer. Inherited fields hold this job's values: Priority
 * is the next frame number and Duration is the total frame count.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using FenbeRa.LEDNET3.LNTFiles.LN2;

[ByteMarker(1)]
[ByteTag(0)]
internal sealed class LedFrameExportJob : RenderStateBase
{
    private FileWriterLN2 mWriter;
    private ScenePreview mPreview;

    public LedFrameExportJob(FileWriterLN2 a_Writer,
        LedStripCollection strips,
        NetworkDevice device,
        ScenePreview preview,
        int framesPerSecond, bool renderMapping,
        bool renderRGBColor)
    {
        Surface = new LayerTransitionRenderer();
        Timeline = ApplicationHost.GetInstance().Context.LiveSettings;
        mWriter = a_Writer;
        Settings = strips;
        Mapper = device;
        mPreview = preview;
        Index = framesPerSecond;
        IsPaused = renderMapping;
        IsActive = renderRGBColor;
        EndTicks = preview.Duration;
        // Frame count from the preview duration in milliseconds, e.g. 10000 ms at 25 frames per
        // second gives 250 frames.
        Duration = EndTicks * framesPerSecond / 1000L;
        Priority = 0;
        State = new RgbwOutputBuilder();
    }

    public override void OnStart()
    {
    }

    public override bool TryStart()
    {
        // Also guards the division below, since past this check Duration is at least 1. A
        // zero-frame export writes nothing.
        if (Duration <= Priority)
            return false;

        int maxOutputIndex = 0;
        int oi;

        AvaloniaList<LedOutput> outs = Mapper.Ethernet.Outputs;

        LedOutput outp;

        // Finds the highest output index that has strips, so the state covers outputs 0 to that
        // index. When no output has strips, a count of 1 is used.
        for (oi = 0; oi < outs.Count; oi++)
        {
            outp = outs[oi];
            if (outp.Strips.Count != 0)
            {
                if (maxOutputIndex < oi)
                    maxOutputIndex = oi;
            }
        }

        List<RuleBase> temp = new List<RuleBase>();
        // Maps the frame number to preview time, e.g. frame 100 of 250 in a 10000 ms preview
        // starts at 4000 ms.
        long currProg = mPreview.Duration * Priority / Duration;

        RenderContext currFrame = new RenderContext();

        LightState state = new LightState();
        state.SetChannels(Settings.LEDStrips);
        state.SetFrame(currFrame);
        state.SetIsEnabled(IsPaused);
        state.SetCount(maxOutputIndex + 1);

        ClipState clip = new ClipState();
        clip.startTimeMs = currProg;
        clip.inPointMs = currProg;
        clip.keyframeTimes.Add(currProg);
        clip.layerOrder = 255;
        clip.mask = Settings;
        clip.blendMode = ClipState.BlendMode.Normal;
        clip.sourceMedia = new SessionState();
        clip.sourceMedia.Initialize(ApplicationHost.GetInstance().Context);

        mPreview.Timeline.UpdateAnimation(ref temp, clip);

        List<ThumbnailPair> renderElements = null;

        foreach (RuleBase na in temp)
        {
            na.Process(ref currFrame, ref renderElements);
        }

        state.SetFrame(currFrame);

        if (IsActive)
        {
            // The tint is applied only when some channel is non-zero; brightness and normalization
            // apply whenever RGB rendering is on.
            if (Timeline.RGB.R != 0 || Timeline.RGB.G != 0 || Timeline.RGB.B != 0 || Timeline.RGB.W != 0)
                state.GetFrame().ApplyColor(Timeline.RGB);
            state.GetFrame().ApplyBrightness(Timeline.Brightness);
            state.GetFrame().Normalize();
        }

        State.BuildRgbwFrame(Mapper.Ethernet, state, false);

        mWriter.SaveFrame(state.GetRgbwFrame());

        Priority++;

        return Priority < Duration;
    }

    public override void OnFinish()
    {
        mWriter.Close();
    }
}
