using Avalonia.Collections;


/// <summary>
/// Plays one effect to the DMX controllers, rendering and sending one frame per RenderFrame call
/// until TotalFrames frames have gone out.
/// </summary>
internal sealed class LightingPlayback : ExportJobBase
{
  public LdmFileWriter2 DmxSender;
  public SceneItem Effect;

  public LightingPlayback(LdmFileWriter2 aDmxSender, StripCollection aStrips, NetMapping aMapping, SceneItem aEffect, int aLinesPerInv)
  {
    Anim = new AnimationTimer();
    RD = new FrameQueue();
    Settings = ApplicationController.GetInstance().Context.LiveSettings;

    DmxSender = aDmxSender;
    LSStrips = aStrips;
    Mapping = aMapping;
    Effect = aEffect;
    LinesPerInv = aLinesPerInv;

    Anim.SetDuration(aEffect.Duration);
    Anim.SetTime(0);
    Anim.SetSource(aEffect);

    RD.GetAnimations().Add(Anim);

    SpeedPerc = Settings.AnimationSpeedPerc;
    Duration = aEffect.Duration;
    // Frame count scales with lines per interval and shrinks as speed percentage rises; e.g. 2000
    // ms, 10 lines, 100 percent gives 2000*100*10/(1000*100) = 20 frames. A zero or negative
    // duration still yields one frame.
    TotalFrames = Duration > 0 ? (Duration * 100 * aLinesPerInv) / (1000L * SpeedPerc) : 1;

    Frameset = 0;

    Framer = new RgbwOutputBuilder();
  }

  public override void Start()
  {
    Effect.Play();
  }

  public override bool RenderFrame()
  {
    // Once every frame has been sent, further calls do nothing and report that playback is
    // finished.
    if (TotalFrames <= Frameset)
      return false;

    int lastUsedOutput = 0;

    AvaloniaList<EthernetOutput2> outputs = Mapping.Ethernet.Outputs;

    // Finds the highest output index that has strips attached, so the frame selects one past it.
    for (int outputIndex = 0; outputIndex < outputs.Count; outputIndex++)
    {
      EthernetOutput2 output = outputs[outputIndex];
      if (output.Strips.Count > 0)
      {
        if (lastUsedOutput < outputIndex)
        {
          lastUsedOutput = outputIndex;
        }
      }
    }

    // Maps the frame number back onto effect time; e.g. duration 2000, frame 5, 20 frames, 100
    // percent gives 2000*100*5/(20*100) = 500 ms.
    long newTime = Effect.Duration * 100 * Frameset / (TotalFrames * SpeedPerc);

    LedStripSet leds = new LedStripSet();
    _ = Mapping.OutputDevice;

    FrameState frame = new FrameState();
    frame.SetStrips(LSStrips.LEDStrips);
    frame.SetLedController(leds);
    frame.SetHasChanges(true);
    frame.SetSelectedIndex(lastUsedOutput + 1);

    RenderState2 state = new RenderState2();
    state.StartTime         = newTime;
    state.Time              = newTime;
    state.Progress          = (double)newTime / Effect.Duration;
    state.Brightness        = 255;
    state.Source            = LSStrips;
    state.Duration          = Effect.Duration;
    state.Mode              = RenderState2.PreviewQuality.Final;
    state.ColorSource       = new FrameTransform();
    state.ColorSource.ResetState(ApplicationController.GetInstance().Context);

    RD.Render(ref leds, state);
    frame.SetLedController(leds);

    // An all-zero colour means no override, so the rendered colours are kept.
    if (Settings.RGB.R != 0 || Settings.RGB.G != 0 || Settings.RGB.B != 0 || Settings.RGB.W != 0)
    {
      frame.GetLedController().SetColorAll(Settings.RGB);
    }
    frame.GetLedController().SetBrightnessAll(Settings.Brightness);
    frame.GetLedController().FlushAll();

    Framer.BuildRgbwFrame(Mapping.Ethernet, frame, false);

    // Process this
    byte[] outputPak = Mapping.DMX.DMXFromCommandPak(leds, LSStrips.LEDStrips);

    // And send it
    DmxSender.SendPacket(outputPak);

    Frameset++;

    // Returns false on the frame that completes the run, so callers can stop without one more
    // call.
    return Frameset < TotalFrames;
  }

  public override void Stop()
  {
    Effect.Stop();
    bool val = DmxSender.SendingComplete();
  }
}
