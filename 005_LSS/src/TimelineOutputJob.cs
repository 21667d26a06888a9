/*
 * A render job that produces a clip's output step by step. The constructor sets Duration to the
 * clip's duration times index divided by 1000, and starts Priority at 0 to serve as TryStart's
 * step counter. Each TryStart call finds the highest output that has strips and samples the clip
 * at a position proportional to Priority/Duration. It runs the timeline's rules into a new frame,
 * applies the live colour and brightness when active, builds the RGBW frame and a DMX packet,
 * passes the packet to the output, and advances the counter. OnFinish flushes the output.
 */
using System;
using System.Collections.Generic;
using Avalonia.Collections;

internal sealed class TimelineOutputJob : RenderStateBase
{
    public FrameTransport Output;
    public ScenePreview Clip;

    public TimelineOutputJob(FrameTransport output, LedStripCollection settings, NetworkDevice mapper, ScenePreview clip, int index, bool isActive)
    {
        Surface = new LayerTransitionRenderer();
        Timeline = ApplicationHost.GetInstance().Context.LiveSettings;
        Output = output;
        Settings = settings;
        Mapper = mapper;
        Clip = clip;
        Index = index;
        IsActive = isActive;
        EndTicks = clip.Duration;
        // For example, a clip duration of 5000 with index 30 gives 150 steps; a result of 0 makes
        // TryStart return false on its first call.
        Duration = EndTicks * index / 1000L;
        Priority = 0;
        State = new RgbwOutputBuilder();
    }

    public override void OnStart()
    {
    }

    public override bool TryStart()
    {
        // Priority counts completed steps, so no frame is produced once it reaches Duration.
        if (Duration <= Priority) return false;

        AvaloniaList<LedOutput> outputs = Mapper.Ethernet.Outputs;
        int highestOutput = 0;
        for (int i = 0; i < outputs.Count; i++)
        {
            LedOutput output = outputs[i];
            // Only outputs with at least one strip count. When none have strips, highestOutput
            // stays 0 and the count set below is 1.
            if (output.Strips.Count != 0 && highestOutput < i)
            {
                highestOutput = i;
            }
        }

        List<RuleBase> rules = new List<RuleBase>();
        // Step k samples the clip at Clip.Duration * k / Duration. For example, step 75 of 150
        // over a duration of 5000 lands at 2500.
        long position = Clip.Duration * Priority / (int)Duration;
        RenderContext frame = new RenderContext();

        LightState lightState = new LightState();
        lightState.SetChannels(Settings.LEDStrips);
        lightState.SetFrame(frame);
        lightState.SetIsEnabled(true);
        lightState.SetCount(highestOutput + 1);

        ClipState clipState = new ClipState();
        clipState.startTimeMs = position;
        clipState.inPointMs = position;
        clipState.keyframeTimes.Add(position);
        clipState.layerOrder = 255;
        clipState.mask = Settings;
        clipState.blendMode = ClipState.BlendMode.Normal;
        clipState.sourceMedia = new SessionState();
        clipState.sourceMedia.Handle(ApplicationHost.GetInstance().Context);
        // CollectRules fills the list for this clip state, and each rule then processes the same
        // frame in list order.
        Clip.Timeline.CollectRules(ref rules, clipState);

        List<ThumbnailPair> thumbnails = null;
        foreach (RuleBase rule in rules)
        {
            rule.Process(ref frame, ref thumbnails);
        }
        // The frame is set again here because it is passed by ref, so a rule may have replaced it
        // with another object.
        lightState.SetFrame(frame);

        if (IsActive)
        {
            // An all-zero live colour skips ApplyColor, while brightness is applied on every
            // active step.
            if (Timeline.RGB.R != 0 || Timeline.RGB.G != 0 || Timeline.RGB.B != 0 || Timeline.RGB.W != 0)
            {
                lightState.GetFrame().ApplyColor(Timeline.RGB);
            }
            lightState.GetFrame().ApplyBrightness(Timeline.Brightness);
            lightState.GetFrame().Commit();
        }

        State.BuildRgbwFrame(Mapper.Ethernet, lightState, false);
        byte[] payload = Mapper.DmxSection.BuildPacket(frame, Settings.LEDStrips);
        Output.IsValidPayload(payload);
        Priority++;
        // Returns true while steps remain. With Duration 150, the call that completes step 149
        // sets Priority to 150 and returns false.
        return Priority < Duration;
    }

    public override void OnFinish()
    {
        Output.Flush();
    }
}
