/*
 * Selects scene command slots of one bank in the open window. Execute gets the bank from the
 * stored address and, for each stored scene number, takes the matching start or stop command slot,
 * depending on the channel kind. It gives that list to the window context of the new main window,
 * or else of the last opened window. The list then either replaces the selection or is added to
 * it, and the window controls and dock widgets are refreshed.
 */
using System.Collections.Generic;
using LSS.GUI;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Shell;

public sealed class SelectSceneCommand : IEditCommand
{
    public override string TypeName => "SelectSceneCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    private SceneAddress _type = SceneAddress.Invalid;
    private ChannelKind _equipOperationMode;
    /// <summary>
    /// Scene numbers are indices into the bank's StartCommands or StopCommands. Copy adds the
    /// source's values into this list, so clones do not share it.
    /// </summary>
    private List<int> _scenes = new();
    private bool _clearSelectionFirst = true;

    public SelectSceneCommand()
    {
    }

    public SelectSceneCommand(SceneAddress type, ChannelKind operationMode, int sceneNum, bool clearSelectionFirst = true)
    {
        _type = type;
        _equipOperationMode = operationMode;
        _clearSelectionFirst = clearSelectionFirst;
        _scenes.Add(sceneNum);
    }

    public SelectSceneCommand(SceneAddress type, ChannelKind operationMode, List<int> sceneNums, bool clearSelectionFirst = true)
    {
        _type = type;
        _equipOperationMode = operationMode;
        _clearSelectionFirst = clearSelectionFirst;
        foreach (var n in sceneNums)
        {
            _scenes.Add(n);
        }
    }

    public override void Clear()
    {
        _type = SceneAddress.Invalid;
        _clearSelectionFirst = false;
        _scenes.Clear();
    }

    public override void Copy(IEditCommand baseSrc)
    {
        // Clear sets _clearSelectionFirst to false, but the next lines overwrite it with the
        // source's value.
        Clear();
        var src = (SelectSceneCommand)baseSrc;

        _type = src._type;
        _equipOperationMode = src._equipOperationMode;
        _clearSelectionFirst = src._clearSelectionFirst;
        foreach (var n in src._scenes)
        {
            _scenes.Add(n);
        }
    }

    public override IEditCommand Clone()
    {
        var result = new SelectSceneCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(ActionContext ctx)
    {
        List<CommandSlot> selList;

        // The new main window takes precedence. If neither window exists, context stays null and
        // no selection is made, though the refresh steps below still run.
        object? context = null;
        if (ctx.NewMainWindow != null)
        {
            context = ctx.NewMainWindow.WindowContext;
        }
        else if (ctx.LastOpenedWindow != null)
        {
            context = ctx.LastOpenedWindow.WindowContext;
        }

        var bankType = _type;
        var b = ctx.WEBanks.GetBank(bankType);

        selList = new();

        {
            // Single maps to StartCommands and Multi to StopCommands; e.g. _scenes {0, 3} in
            // Single mode selects StartCommands[0] and [3]. Any other kind leaves selList empty.
            if (_equipOperationMode == ChannelKind.Single)
            {
                foreach (var n in _scenes)
                {
                    selList.Add(b.StartCommands[n]);
                }
            }
            else if (_equipOperationMode == ChannelKind.Multi)
            {
                foreach (var n in _scenes)
                {
                    selList.Add(b.StopCommands[n]);
                }
            }
        }

        // WindowContext2 is tested first; a context that is neither type selects nothing.
        if (context is WindowContext2 wcNew)
        {
            if (_clearSelectionFirst)
                wcNew.SelectOnly(selList);
            else
                wcNew.Select(selList);
        }
        else if (context is WindowContext wcOld)
        {
            if (_clearSelectionFirst)
                wcOld.SelectOnly(selList);
            else
                wcOld.Select(selList);
        }

        // Both refreshes are null-guarded, so they are skipped silently when a window is absent.
        ctx.LastOpenedWindow?.UpdateControls();

        var tWin2 = ctx.NewMainWindow;
        if (tWin2 != null)
        {
            (tWin2.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }
}
