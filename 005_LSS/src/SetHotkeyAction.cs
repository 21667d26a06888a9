/*
 * Records assigning a hotkey to one animation entry of the library as an edit command. The stored
 * cell locates the entry: its row selects the effect group and its column selects the animation
 * within that group. Execute gives the entry its own clone of the hotkey, or null to clear it, and
 * then refreshes whichever window is open.
 */
using FenbeRa.SystemUtils;

public sealed class SetHotkeyAction : CommandBase2
{
    private KeyboardUtils.Hotkey m_hotkey;
    private GridCell2 m_cell = new GridCell2();

    public SetHotkeyAction()
    { }
    public SetHotkeyAction(GridCell2 p_cell, KeyboardUtils.Hotkey p_hotkey)
    {
        this.m_cell = p_cell;
        // Cloning here and again in Execute keeps the stored hotkey separate from both the
        // caller's instance and the entry's instance.
        this.m_hotkey = p_hotkey != null ? p_hotkey.Clone() : null;
    }

    public override string TypeName { get { return "SetHotkey"; } }
    public override ActionKind ActionType { get { return ActionKind.EditLibrary; } }

    public override void Clear()
    {
        this.m_cell.Reset();
    }

    public override void Copy(CommandBase2 p_command)
    {
        this.Clear();
        SetHotkeyAction command = (SetHotkeyAction)p_command;
        this.m_cell = command.m_cell;
        this.m_hotkey = command.m_hotkey != null ? command.m_hotkey.Clone() : null;
    }
    public override CommandBase2 Clone()
    {
        SetHotkeyAction command = new SetHotkeyAction();
        command.Copy(this);
        return command;
    }

    public override void Execute(MainViewModel p_param)
    {
        AnimationLibrary2 library = p_param.Library;
        EffectGroup group = library.Groups[this.m_cell.row];
        StripSceneEntry entry = group.Animations[this.m_cell.column];
        entry.Key = this.m_hotkey != null ? this.m_hotkey.Clone() : null;

        var shellWindow = p_param.NewShellWindow;
        // The new shell takes precedence and returns early; the legacy window is redrawn only when
        // no shell exists.
        if (shellWindow != null)
        {
            shellWindow.ActiveView?.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lSSWindow = p_param.LastOpenedWindow;
        lSSWindow?.Redraw();
    }
}
