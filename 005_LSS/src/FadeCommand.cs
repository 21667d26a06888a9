/*
 * Sets the fade duration as an edit command: the stored integer is written into the live settings
 * on execute, and the previews are then redrawn. The value arrives through the constructor or
 * through option code 0 of TestOption. Clear, Copy and Clone keep that one field in step between
 * command instances.
 */
using System;
using System.Xml;
using LSS;
using LSS.GUI.NewDesign.MainWindow;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// Set Fade Duration
/// </summary>
public sealed partial class FadeCommand : IEditCommand {
    private int fadeDurationInt100;

    public FadeCommand(int durationInt100) {
        fadeDurationInt100 = durationInt100;
    }

    public override string TypeName {
        get { return "SetFadeDuration"; }
    }

    public override string DisplayName {
        get { return "Fade Duration"; }
    }

    public override ActionKind ActionType {
        get {
            return ActionKind.Control;
        }
    }

    /// <summary>
    /// Only property code 0 is accepted; the fractional value is scaled by 10000 and rounded, so
    /// 0.25 becomes 2500 and 0.00004 rounds to 0. Any other code leaves the field unchanged and
    /// returns false.
    /// </summary>
    public override bool TestOption(int propertyCode, double value) {
        if (propertyCode == 0) {
            fadeDurationInt100 = (int)Math.Round(value * 10000);
            return true;
        }

        return false;
    }


    public override string GenerateDescription(ActionContext state) {
        return "FadeDuration";
    }

    public override void Clear() {
        fadeDurationInt100 = 0;
    }

    public override void Copy(IEditCommand source) {
        Clear();

        // The cast throws if the source is a different command type, so Copy must be given a
        // FadeCommand.
        FadeCommand mySource = (FadeCommand)source;
        fadeDurationInt100 = mySource.fadeDurationInt100;
    }

    public override IEditCommand Clone() {
        FadeCommand clone = new FadeCommand();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(ActionContext state) {
        state.LiveSettings.FadeDurationInt = fadeDurationInt100;
    }

    public override void InvExecute(ActionContext state) {

    }

    /// <summary>
    /// Both windows are checked on their own, so when both exist each redraws unless it is already
    /// redrawing on a regular cycle.
    /// </summary>
    public override void ExecuteCore(ActionContext state) {
        // Old design
        if (state.MainWindow != null) {
            if (!state.MainWindow.IsRegularRedrawing) {
                state.MainWindow.RedrawPreviews();
            }
        }

        // New design
        if (state.NewMainWindow != null && !state.NewMainWindow.IsRegularRedrawing) {
            state.NewMainWindow.RedrawPreviews();
        }
    }

    public override bool Load(FenbeRa.Xml.XmlLoadFile loadFile, XmlNode parentNode) {
        // Already loaded in constructor

        return true;
    }

}
