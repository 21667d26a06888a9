using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// A Command to indicate to enable show repeat or switch between clocks.
/// </summary>
public sealed partial class RepeatShowAction : CommandBase2
{
    /// <summary>
    /// The repeat mode to set when this anchor crosses.
    /// </summary>
    SetShowRepeatAction.RepeatSetting ClockMode;
    /// <summary>
    /// The compound command built on first use
    /// </summary>
    MultiCommand2? ThisClockRepeatRampEffect;

    /// <summary>
    /// Constructor to set the enable mode for this anchor.
    /// </summary>
    /// <param name="mode">The enable mode to set.</param>
    public RepeatShowAction(SetShowRepeatAction.RepeatSetting mode)
    {
        ClockMode = mode;
    }

    /// <summary>
    /// Gets the display type name.
    /// </summary>
    public override string TypeName { get { return "EnableShowRepeat"; } }
    /// <summary>
    /// Gets the display name.
    /// </summary>
    public override string DisplayName { get { return "Repeat"; } }
    /// <summary>
    /// Gets the action type.
    /// </summary>
    public override ActionKind ActionType { get { return ActionKind.Control; } }

    /// <summary>
    /// Gets and sets the repeat mode.
    /// </summary>
    public SetShowRepeatAction.RepeatSetting RepeatMode
    {
        get { return ClockMode; }
        set
        {
            if (ClockMode == value)
                return;

            ClockMode = value;
            this.RaisePropertyChanged("RepeatMode");
            this.RaisePropertyChanged("RepeatModeReadonly");
            // The cached compound command depends on ClockMode, so it is dropped here and rebuilt
            // on next use. Setting the value it already has keeps the cache.
            ThisClockRepeatRampEffect = null;
        }
    }

    /// <summary>
    /// Gets the repeat mode.
    /// </summary>
    public SetShowRepeatAction.RepeatSetting RepeatModeReadonly
    {
        get { return ClockMode; }
    }

    /// <summary>
    /// Gets an int value for a parameter.
    /// </summary>
    /// <param name="mode">The parameter to get.</param>
    /// <returns>The int representation of the repeat mode for parameter 1, otherwise -1.</returns>
    public override int GetParameterIndex(int mode)
    {
        // Only parameter 1 exists. Every other index returns -1.
        switch (mode)
        {
            case 1:
                return (int)ClockMode;                

            default:
                return -1;
        }

    }

    /// <summary>
    /// Sets an int value for a parameter.
    /// </summary>
    /// <param name="mode">The parameter to set.</param>
    /// <param name="val">The value to set it to.</param>
    /// <returns>True if the parameter is the repeat mode.</returns>
    public override bool MatchesParameter(int mode, int val)
    {
        if (mode == 1)
        {

            // Any int is accepted without a range check. A value outside the known settings makes
            // GenerateDescription return an empty string.
            RepeatMode = (SetShowRepeatAction.RepeatSetting)val;
            // Setting RepeatMode clears the cache only when the value changes. This line clears it
            // even when the value is unchanged.
            ThisClockRepeatRampEffect = null;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Generates a description of this anchor.
    /// </summary>
    /// <param name="c">The current engine context.</param>
    /// <returns>The string description.</returns>
    public override string GenerateDescription(MainViewModel c)
    {
        if (ClockMode == 0)
            return "Repeat Off";
        else if (ClockMode == SetShowRepeatAction.RepeatSetting.RepeatOn)
            return "Repeat On";
        else if (ClockMode == SetShowRepeatAction.RepeatSetting.ClockSwitch)
            return "Repeat Switch";

        return "";
    }

    /// <summary>
    /// Clears the internal state of the anchor.
    /// </summary>
    public override void Clear()
    {
        ClockMode = 0;
    }

    /// <summary>
    /// Copies the passed in anchor onto this one.
    /// </summary>
    /// <param name="act">The anchor to copy.</param>
    public override void Copy(CommandBase2 act)
    {
        Clear();

        RepeatShowAction ca = (RepeatShowAction)act;

        // The cached compound command is not copied, so a clone builds its own on first use.
        ClockMode = ca.ClockMode;
    }

    /// <summary>
    /// Clones this anchor.
    /// </summary>
    /// <returns>The cloned anchor.</returns>
    public override CommandBase2 Clone()
    {
        RepeatShowAction ca = new RepeatShowAction();

        ca.Copy(this);

        return ca;
    }

    /// <summary>
    /// Executes the event.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void Execute(MainViewModel context)
    {
        // The command is built on the first call to any of these four methods and then reused. If
        // the player was playing at that moment, every later Execute restarts from the same
        // captured time until the cache is cleared.
        if (ThisClockRepeatRampEffect == null) MakeReadOnlyRampEffect(context);

        ThisClockRepeatRampEffect.Execute(context);
    }

    /// <summary>
    /// Executes the inverse of the effect.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void InvExecute(MainViewModel context)
    {
        if (ThisClockRepeatRampEffect == null) MakeReadOnlyRampEffect(context);

        ThisClockRepeatRampEffect.InvExecute(context);
    }

    /// <summary>
    /// Remembers the original value before execution.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void RememberOrigValue(MainViewModel context)
    {
        if (ThisClockRepeatRampEffect == null) MakeReadOnlyRampEffect(context);

        ThisClockRepeatRampEffect.RememberOrigValue(context);

    }

    /// <summary>
    /// Callback for when the manager has a redraw pending.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    public override void ExecuteCore(MainViewModel context)
    {
        if (ThisClockRepeatRampEffect == null) MakeReadOnlyRampEffect(context);

        ThisClockRepeatRampEffect.ExecuteCore(context);
    }

    /// <summary>
    /// Builds the underlying compound command for the anchor event.
    /// </summary>
    /// <param name="context">The current engine context.</param>
    void MakeReadOnlyRampEffect(MainViewModel context)
    {
        // With no player, or a player that is stopped, only the repeat setting is applied.
        LSS.GUI.Timelines.TimelinePlayer player = context.Player;

        if (player == null)
        {
            ThisClockRepeatRampEffect =
                new MultiCommand2(new SetShowRepeatAction(ClockMode), true, "");
        }
        else if (player.IsPlaying)
        {
            long currentPlayerTime = 0;

            // These checks compare exact types, so a subclass of these players matches none of
            // them and restarts at time 0.
            if (player.GetType() == typeof(LSS.GUI.Timelines.ClockPlayer))
            {
                // A negative seek position is clamped to 0 before being used as the restart time.
                currentPlayerTime = context.RenderingContext.guv().GetSeekPosition();
                if (currentPlayerTime < 0)
                    currentPlayerTime = 0;
            }
            else if (player.GetType() == typeof(LSS.GUI.Timelines.MusicPlayer))
            {
                currentPlayerTime = context.RenderingContext.guv().GetSeekPosition();
                if (currentPlayerTime < 0)
                    currentPlayerTime = 0;
            }
            else if (player.GetType() == typeof(LSS.GUI.Timelines.MTCPlayer))
            {
                LSS.GUI.Timelines.MTCPlayer myPlayer =
                    (LSS.GUI.Timelines.MTCPlayer)player;

                LayerTransitionRenderer crEngine = context.RenderingContext.guv();

                // An MTC player that is not allowed to play restarts at 0 rather than at the seek
                // position.
                currentPlayerTime = myPlayer.IsAllowedPlaying ? crEngine.GetSeekPosition() : 0;
            }

            // While playing, the repeat change is applied as stop, set repeat, then play from the
            // captured time, so playback continues under the new mode.
            ThisClockRepeatRampEffect =
                new MultiCommand2(new StopShowAction(0, true),
                    new SetShowRepeatAction(ClockMode),
                    new PlayShowAction(currentPlayerTime, false, PlayShowAction.ShowRepeatMode.ExtendedPropertyRange),
                    true, "") ; 
        }
        else
        {
            ThisClockRepeatRampEffect =
                new MultiCommand2(new SetShowRepeatAction(ClockMode), true, "");
        }
    }

    /// <summary>
    /// Write override
    /// </summary>
    /// <param name="saveToFile"></param>
    /// <param name="parent"></param>
    public override void Save(XmlSaveFile saveToFile, XmlElement parent)
    {
        int valRepeatMode = (int)ClockMode;
        // The numeric value of the enum is saved, so reordering RepeatSetting would change the
        // meaning of saved files.
        XmlUtils.AppendElement(saveToFile.XmlDoc, parent, "RepeatMode", valRepeatMode.ToString());
    }

    /// <summary>
    /// Read in override
    /// </summary>
    /// <param name="file"></param>
    /// <param name="from"></param>
    /// <returns></returns>
    public override bool Load(XmlLoadFile file, XmlNode from)
    {
        int loadCount = 0;

        foreach (XmlNode child in from.ChildNodes)
        {

            int valRepeatMode = 0;
            // Negative values are rejected and their elements are skipped. When several RepeatMode
            // elements are present, the last valid one wins.
            if (!XmlUtils.TryToLoadInt(child, "RepeatMode", 0, Int32.MaxValue, ref valRepeatMode))
                continue;

            ClockMode = (SetShowRepeatAction.RepeatSetting)valRepeatMode;
            loadCount++;
        }

        // Returns false when no valid RepeatMode element was found. ClockMode then keeps its
        // previous value.
        return loadCount >= 1;
    }

}
