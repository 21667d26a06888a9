/*
 * Plays one scene over DMX frame by frame. The constructor fixes the frame count from the scene
 * length, the live animation speed and the lines-per-interval value. Each TryStart call renders
 * the scene at the next frame's time, overlays live color and brightness when asked, converts the
 * LEDs to a DMX packet and sends it. Priority acts as the frame counter that is kept between
 * calls. OnStart starts the scene, and OnFinish stops it and queries the sender.
 */
global using BankRenderer = LightingPlayback;
using Avalonia.Collections;


/// <summary>
/// Plays one effect to the DMX controllers, rendering and sending one frame per TryStart call
/// until Duration frames have gone out.
/// </summary>
internal sealed class LightingPlayback : ExportJobBase
{
  public LdmFileWriter2 DmxSender;
  public SceneItem Effect;

  public LightingPlayback(LdmFileWriter2 aDmxSender, StripCollection aStrips, NetMapping aMapping, SceneItem aEffect, int aLinesPerInv, bool aApplyLiveSettings)
  {
    Context = new AnimationTimer();
    Surface = new FrameQueue();
    Timeline = ApplicationController.GetInstance().Context.LiveSettings;

    DmxSender = aDmxSender;
    Settings = aStrips;
    Mapper = aMapping;
    Effect = aEffect;
    Index = aLinesPerInv;
    IsActive = aApplyLiveSettings;

    Context.SetPlayPosition(aEffect.Duration);
    Context.SetReferenceTime(0);
    Context.SetScene(aEffect);

    Surface.GetAnimations().Add(Context);

    StartTicks = Timeline.AnimationSpeedPerc;
    EndTicks = aEffect.Duration;
    // The frame count is length × 100 × lines ÷ (1000 × speed percent). For example, a length of
    // 5000 with 40 lines at 100 % gives 5000·100·40 ÷ 100000 = 200 frames; a length that is not
    // positive gives one frame.
    Duration = EndTicks > 0 ? (EndTicks * 100 * aLinesPerInv) / (1000L * StartTicks) : 1;

    Priority = 0;

    State = new RgbwOutputBuilder();
  }

  public override void OnStart()
  {
    Effect.Play();
  }

  public override bool TryStart()
  {
    if (Duration <= Priority)
      return false;

    int lastUsedOutput = 0;

    AvaloniaList<EthernetOutput2> outputs = Mapper.Ethernet.Outputs;

    // Finds the highest index of an output that has strips, which stays 0 when none has any; the
    // frame then selects the output after it.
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

    // Maps the frame counter back to scene time. With the numbers above, frame 50 gives
    // 5000·100·50 ÷ (200·100) = 1250, which is a progress of 0.25.
    long newTime = Effect.Duration * 100 * Priority / (Duration * StartTicks);

    LedStripSet leds = new LedStripSet();
    _ = Mapper.OutputDevice;

    FrameState frame = new FrameState();
    frame.SetStrips(Settings.LEDStrips);
    frame.SetLedController(leds);
    frame.SetHasChanges(true);
    frame.SetSelectedIndex(lastUsedOutput + 1);

    RenderState2 state = new RenderState2();
    state.StartTime         = newTime;
    state.Time              = newTime;
    state.Progress          = (double)newTime / Effect.Duration;
    state.Brightness        = 255;
    state.Source            = Settings;
    state.Duration          = Effect.Duration;
    state.Mode              = RenderState2.PreviewQuality.Final;
    state.ColorSource       = new FrameTransform();
    state.ColorSource.ResetState(ApplicationController.GetInstance().Context);

    Surface.Render(ref leds, state);
    frame.SetLedController(leds);

    // The live settings apply only when the export asks for them (as in TimelineOutputJob).
    if (IsActive)
    {
      if (Timeline.RGB.R != 0 || Timeline.RGB.G != 0 || Timeline.RGB.B != 0 || Timeline.RGB.W != 0)
      {
        frame.GetLedController().SetColorAll(Timeline.RGB);
      }
      frame.GetLedController().SetBrightnessAll(Timeline.Brightness);
      frame.GetLedController().FlushAll();
    }

    State.BuildRgbwFrame(Mapper.Ethernet, frame, false);

    // Process this
    byte[] outputPak = Mapper.DMX.DMXFromCommandPak(leds, Settings.LEDStrips);

    // And send it
    DmxSender.SendPacket(outputPak);

    Priority++;

    // Reports whether frames remain, so the caller stops after the last frame is sent.
    return Priority < Duration;
  }

  public override void OnFinish()
  {
    Effect.Stop();
    bool val = DmxSender.SendingComplete();
  }
}
