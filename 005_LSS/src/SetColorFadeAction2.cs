/*
 * An undoable edit that replaces one fade function (red, green, blue or white) of a colour-balance
 * preset found by its ID. RememberOrigValue must capture a clone of the current function before
 * undo is possible, because InvExecute copies _origValue back. Execute and InvExecute write into
 * the preset's existing fade objects with Copy. They then refresh the mapping view when the shell
 * shows it, or otherwise update the last opened window. CompareProperty and CopyOrigValue let this
 * action take over the original value of another action on the same preset and channel.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Laser;
using ColorChannel = ColorBalancePreset.ColorChannel;

public sealed class SetColorFadeAction2 : CommandBase2
{
    /// <summary>
    /// Held by reference from the constructor; Execute copies its contents into the preset, so
    /// later changes to the passed object reach the next Execute.
    /// </summary>
    private LinearFunction _newValue;
    private LinearFunction _origValue;


    private TypedIndex _stopID = TypedIndex.Empty;
    /// <summary>
    /// Selects the fade to change; None or any other channel value makes Execute, InvExecute and
    /// RememberOrigValue change nothing.
    /// </summary>
    private ColorChannel _channelID = ColorChannel.None;

    public SetColorFadeAction2()
    {
    }

    public SetColorFadeAction2(TypedIndex numberID, ColorChannel channelID, LinearFunction fade)
    {
        this._stopID = numberID;
        this._channelID = channelID;
        this._newValue = fade;
    }


    public override string TypeName { get => "SetCBFade"; }

    public override ActionKind ActionType { get => ActionKind.Edit; }

    public override string GenerateDescription(MainViewModel timeline)
    {
        return "Set color fade";
    }

    public override void Clear()
    {
        _stopID = TypedIndex.Empty;
        _channelID = ColorChannel.None;
        _newValue = null;
        _origValue = null;
    }
    /// <summary>
    /// Both functions are deep-cloned, so item must be a SetColorFadeAction2 whose new and original
    /// values are both set.
    /// </summary>
    public override void Copy(CommandBase2 item)
    {
        Clear();

        var i = item as SetColorFadeAction2;

        _stopID = i._stopID;
        _channelID = i._channelID;
        _newValue = i._newValue.Clone();
        _origValue = i._origValue.Clone();
    }
    public override CommandBase2 Clone()
    {
        var i = new SetColorFadeAction2();
        i.Copy(this);
        return i;
    }

    public override void Execute(MainViewModel timeline)
    {
        ColorBalancePreset c;

        // The mapping view path refreshes that view and returns early, skipping UpdateControls on
        // the last opened window.
        if (timeline.NewShellWindow is ShellWindow window)
        {
            if (window.ActiveView is MappingView mappingView)
            {
                c = timeline.Workspace.GetChannelByID(_stopID);

                if (_channelID == ColorChannel.RedFade)
                {
                    // Copying into the existing object keeps every holder of the preset's FadeR
                    // reference in step with the new values.
                    c.FadeR.Copy(_newValue);
                }
                else if (_channelID == ColorChannel.GreenFade)
                {
                    c.FadeG.Copy(_newValue);
                }
                else if (_channelID == ColorChannel.BlueFade)
                {
                    c.FadeB.Copy(_newValue);
                }
                else if (_channelID == ColorChannel.WhiteFade)
                {
                    c.FadeW.Copy(_newValue);
                }
                mappingView.Refresh();
                return;
            }
        }


        // Fallback when no mapping view is active; the same channel dispatch is followed by a
        // controls update.
        c = timeline.Workspace.GetChannelByID(_stopID);

        if (_channelID == ColorChannel.RedFade)
        {
            c.FadeR.Copy(_newValue);
        } else if (_channelID == ColorChannel.GreenFade)
        {
            c.FadeG.Copy(_newValue);
        } else if (_channelID == ColorChannel.BlueFade)
        {
            c.FadeB.Copy(_newValue); 
        } else if (_channelID == ColorChannel.WhiteFade)
        {
            c.FadeW.Copy(_newValue); 
        }

        timeline.LastOpenedWindow.UpdateControls();
          
    }

    public override void InvExecute(MainViewModel timeline)
    {
        ColorBalancePreset c;

        // Same view choice as Execute, so undo refreshes whichever view Execute would have
        // refreshed.
        if (timeline.NewShellWindow is ShellWindow window)
        {
            if (window.ActiveView is MappingView mappingView)
            {
                c = timeline.Workspace.GetChannelByID(_stopID);

                if (_channelID == ColorChannel.RedFade)
                {
                    c.FadeR.Copy(_origValue);
                }
                else if (_channelID == ColorChannel.GreenFade)
                {
                    c.FadeG.Copy(_origValue);
                }
                else if (_channelID == ColorChannel.BlueFade)
                {
                    c.FadeB.Copy(_origValue);
                }
                else if (_channelID == ColorChannel.WhiteFade)
                {
                    c.FadeW.Copy(_origValue);
                }
                mappingView.Refresh();
                return;
            }
        }

        c = timeline.Workspace.GetChannelByID(_stopID);

        if (_channelID == ColorChannel.RedFade)
        {
            c.FadeR.Copy(_origValue);
        } else if (_channelID == ColorChannel.GreenFade)
        {
            c.FadeG.Copy(_origValue); 
        } else if (_channelID == ColorChannel.BlueFade)
        {
            c.FadeB.Copy(_origValue);
        } else if (_channelID == ColorChannel.WhiteFade)
        {
            c.FadeW.Copy(_origValue);
        }

        timeline.LastOpenedWindow.UpdateControls();
           
    }


    /// <summary>
    /// Clones the current fade so later edits of the preset cannot change the remembered value.
    /// </summary>
    public override void RememberOrigValue(MainViewModel timeline)
    {
        ColorBalancePreset c = timeline.Workspace.GetChannelByID(_stopID);
        
        if (_channelID == ColorChannel.RedFade)
        {
            _origValue = c.FadeR.Clone();
        } else if (_channelID == ColorChannel.GreenFade)
        {
            _origValue = c.FadeG.Clone();
        } else if (_channelID == ColorChannel.BlueFade)
        {
            _origValue = c.FadeB.Clone();
        } else if (_channelID == ColorChannel.WhiteFade)
        {
            _origValue = c.FadeW.Clone();
        }
           
    }

    public override bool CopyOrigValue(CommandBase2 item)
    {
        // Refuses items that do not target the same preset and channel, leaving _origValue
        // untouched and returning false.
        if (!CompareProperty(item))
            return false;

        var i = item as SetColorFadeAction2;

        // Takes the other action's original value, so undoing restores the state from before that
        // earlier action.
        _origValue = i._origValue.Clone();

        return true;
    }

    public override bool CompareProperty(CommandBase2 item)
    {
        // Type names are compared first, so the cast below only meets items reporting "SetCBFade".
        if (item.TypeName != TypeName)
            return false;

        var i = item as SetColorFadeAction2;

        // Two actions match only when both the preset ID and the fade channel are equal.
        if (i._stopID == _stopID)
        {
            return i._channelID == _channelID; 
        }
        return false;
    }


}
