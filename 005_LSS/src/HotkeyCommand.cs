/*
 * Edit command that sets the hotkey of one library animation to a stored value. The target is the
 * group found by the Universe of an AddressKind and the animation found by its Channel. The stored
 * hotkey is passed through Clone when it is taken in by the constructor or Copy, and again when
 * Execute applies it. After the change the UI is refreshed through whichever window kind is open.
 */
global using SetHotkeyAction = HotkeyCommand;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using KeyboardUtils = FenbeRa.SystemUtils.KeyboardUtils;

public sealed class HotkeyCommand : IEditCommand
{
    private KeyboardUtils.Hotkey _origVal;
    private AddressKind _place = new AddressKind();

    public HotkeyCommand()
    {
    }

    public HotkeyCommand(AddressKind place, KeyboardUtils.Hotkey origVal)
    {
        _place = place;
        _origVal = origVal?.Clone();
    }

    #region IEditCommand Members

    public override string TypeName => "SetHotkey";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    #endregion

    #region IEditCommand Actions

    public override void Clear()
    {
        _place.Reset();
    }

    /// <summary>
    /// Copies from an action to this action.
    /// </summary>
    /// <param name="origValue">The action to be copied.</param>
    public override void Copy(IEditCommand origValue)
    {
        Clear();
        // The cast throws InvalidCastException when origValue is another command type.
        HotkeyCommand act = (HotkeyCommand) origValue;
        this._place = act._place;
        this._origVal = act._origVal?.Clone();
    }

    /// <summary>
    /// Clones this.
    /// </summary>
    public override IEditCommand Clone()
    {
        HotkeyCommand rv = new HotkeyCommand();
        rv.Copy(this);
        return rv;
    }

    /// <summary>
    /// Executes the specified action.
    /// </summary>
    public override void Execute(ActionContext allPropties)
    {
        AnimationLibrary2 li = allPropties.Library;
        AnimationGroup gr = li.Groups[this._place.Universe];
        LibraryAnimation aa = gr.Animations[this._place.Channel];
        // A null stored hotkey stays null through ?. and clears the animation's key.
        aa.Key = _origVal?.Clone();
        ShellWindow mvv = allPropties.NewShellWindow;
        // The new shell window takes precedence; the legacy window is redrawn only when no shell
        // window exists, and nothing is redrawn when neither exists.
        if (mvv != null)
        {
            mvv.ActiveView?.Refresh();
        }
        else
        {
            LSSWindow mw = allPropties.LastOpenedWindow;
            mw?.Redraw();
        }
    }

    #endregion
}
