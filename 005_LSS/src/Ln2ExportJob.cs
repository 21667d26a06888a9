/*
 * Renders a scene frame by frame and writes each resulting RGBW frame to an LN2 file writer. The
 * constructor puts the scene into a playback state attached to a layer renderer, and it works out
 * how many frames the export needs from the scene duration, frame rate and speed percentage.
 * OnStart plays the scene. Each TryStart renders and saves one frame and advances the frame
 * counter held in Priority. OnFinish stops the scene and closes the writer.
 */
using System;
using System.Collections.Generic;
using Avalonia.Collections;
using FenbeRa.LEDNET3.LNTFiles.LN2;

internal sealed class Ln2ExportJob : RenderStateBase
{
    private FileWriterLN2 writer;
    private Scene scene;

    public Ln2ExportJob(FileWriterLN2 writer, LedStripCollection strips, NetworkDevice device, Scene scene, int frameRate, bool paused, bool active)
    {
        Context = new ScenePlaybackState();
        Surface = new LayerTransitionRenderer();
        Timeline = ApplicationHost.GetInstance().Context.LiveSettings;
        this.writer = writer;
        Settings = strips;
        Mapper = device;
        this.scene = scene;
        Index = frameRate;
        IsPaused = paused;
        IsActive = active;
        Context.SetPlayPosition(scene.Duration);
        Context.SetReferenceTime(0L);
        Context.SetScene(scene);
        ((List<ScenePlaybackState>)Surface.GetItemQueue()).Add(Context);
        StartTicks = active ? Timeline.AnimationSpeedPerc : 100;
        EndTicks = scene.Duration;
        // Frame count is the duration times the frame rate, scaled by 100 over the speed
        // percentage. For example, 2000 ticks at 25 fps and 100 % gives 2000*100*25/(1000*100) =
        // 50 frames, and 200 % gives 25. A zero duration still yields one frame, and Max keeps a
        // zero speed from dividing by zero.
        Duration = 0L < EndTicks ? EndTicks * 100L * frameRate / (1000L * Math.Max(StartTicks, 1L)) : 1L;
        Priority = 0;
        State = new RgbwOutputBuilder();
    }

    public override void OnStart()
    {
        scene.Play();
    }

    public override bool TryStart()
    {
        // Once all frames are written, no further frame is rendered.
        if (Duration <= Priority)
        {
            return false;
        }

        // Finds the highest index of an output that has strips attached. The frame covers outputs
        // 0 to that index, or only output 0 when no output has strips.
        int lastOutput = 0;
        AvaloniaList<LedOutput> outputs = Mapper.Ethernet.Outputs;
        for (int i = 0; i < outputs.Count; i++)
        {
            LedOutput output = outputs[i];
            if (output.Strips.Count != 0)
            {
                if (lastOutput < i)
                {
                    lastOutput = i;
                }
            }
        }

        // Spreads the frame counter evenly from 0 to the scene end. For example, with 2000 ticks,
        // 50 frames and 100 %, frame 49 maps to 2000*100*49/(49*100) = 2000.
        long position = 0L < EndTicks ? EndTicks * 100L * Priority / (Math.Max(Duration - 1L, 1L) * Math.Max(Timeline.AnimationSpeedPerc, 1)) : 0L;
        RenderContext frame = new RenderContext();

        LightState state = new LightState();
        state.SetChannels(Settings.LEDStrips);
        state.SetFrame(frame);
        state.SetIsEnabled(IsPaused);
        state.SetCount(lastOutput + 1);

        ClipState clip = new ClipState();
        clip.startTimeMs = position;
        clip.inPointMs = position;
        clip.fadeLevel = 0L < EndTicks ? (double)position / EndTicks : 0d;
        clip.layerOrder = 255;
        clip.mask = Settings;
        clip.loopEndMs = scene.Duration;
        clip.blendMode = ClipState.BlendMode.Normal;
        clip.sourceMedia = new SessionState();
        clip.sourceMedia.Handle(ApplicationHost.GetInstance().Context);
        // Render takes the frame by reference, so the state is given the frame again as it stands
        // after rendering.
        Surface.Render(ref frame, clip);
        state.SetFrame(frame);

        if (IsActive)
        {
            // The colour filter is skipped when all four channels are zero.
            if (Timeline.RGB.R != 0 || Timeline.RGB.G != 0 || Timeline.RGB.B != 0 || Timeline.RGB.W != 0)
            {
                state.GetFrame().ApplyColorFilter(Timeline.RGB);
            }
            state.GetFrame().ApplyBrightness(Timeline.Brightness);
            state.GetFrame().Normalize();
        }

        State.BuildRgbwFrame(Mapper.Ethernet, state, false);
        writer.SaveFrame(state.GetRgbwFrame());
        Priority++;
        // Returns true while frames remain and false after the last one is saved.
        return Priority < Duration;
    }

    public override void OnFinish()
    {
        scene.Stop();
        writer.Close();
    }
}
