/*
 * Selects chosen start or stop command bindings of one scene in the active window's selection
 * context, either replacing the current selection or adding to it. The scene key, the list kind,
 * the replace flag and the list of positions are stored at construction; Copy and Clone copy the
 * position list entry by entry. After selecting, Execute refreshes both the last opened window and
 * the new shell's active view.
 */
global using SelectSceneCommand = SelectSceneAction;
using System.Collections.Generic;
using System.Linq;

using LSS.GUI;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.MainWindow;

public sealed class SelectSceneAction : CommandBase2
{
    /// <summary>
    /// Which scene, which of its two lists, whether to replace the selection, and the positions in
    /// that list.
    /// </summary>
    SceneKey bank_ = SceneKey.Unset;
    CommandListKind mode_;
    bool clear_selection_;
    List<int> command_indexes_ = new List<int>();

    public SelectSceneAction()
    {

    }

    public SelectSceneAction(SceneKey b, CommandListKind m, int cidx, bool clr_sel = true)
    {
        bank_ = b;
        mode_ = m;
        clear_selection_ = clr_sel;
        command_indexes_.Add(cidx);
    }

    public SelectSceneAction(SceneKey b, CommandListKind m, List<int> cidxs, bool clr_sel = true)
    {
        bank_ = b;
        mode_ = m;
        clear_selection_ = clr_sel;
        
        // Copied entry by entry, so later changes to the caller's list do not reach this command.
        foreach (var a in cidxs)
            command_indexes_.Add(a);
    }


    public override string TypeName
    {
        get => "SelectSceneCommand";
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    // Clear
    public override void Clear()
    {
        // mode_ is left unchanged; Copy overwrites it afterwards anyway.
        bank_ = SceneKey.Unset;
        clear_selection_ = false;
        command_indexes_.Clear();
    }

    // Copy
    public override void Copy(CommandBase2 a)
    {
        Clear();

        SelectSceneAction command = (SelectSceneAction)a;

        bank_ = command.bank_;
        mode_ = command.mode_;
        clear_selection_ = command.clear_selection_;

        foreach (int i in command.command_indexes_)
        {
            command_indexes_.Add(i);
        }
    }

    // Clone
    public override CommandBase2 Clone()
    {
        SelectSceneAction p = new SelectSceneAction();
        p.Copy(this);

        return p;
    }


    // Execute
    public override void Execute(MainViewModel context)
    {
        object? windowContext = null;
        // The new main window's context wins; the last opened window is used only when there is
        // none.
        if (context.NewMainWindow is not null)
        {
            windowContext = context.NewMainWindow.WindowContext;
        }
        else
        if (context.LastOpenedWindow is not null)
        {
            windowContext = context.LastOpenedWindow.WindowContext;
        }

        List<CommandBinding> SelectedCommands;

        Scene bankConfig = context.WEBanks.GetBankConfig(bank_);

        SelectedCommands = new List<CommandBinding>();

        // Positions index the chosen list directly; e.g. Start with [0, 2] selects
        // StartCommands[0] and StartCommands[2]. Any other mode leaves the selection list empty.
        if (mode_ == CommandListKind.Start)
        {
            foreach (int cmd in command_indexes_)
            {
                SelectedCommands.Add(bankConfig.StartCommands[cmd]);
            }
        }
        else if (mode_ == CommandListKind.Stop)
        {
            foreach (int cmd in command_indexes_)
            {
                SelectedCommands.Add(bankConfig.StopCommands[cmd]);
            }
        }

        // WindowContext2 is tested first; a null or other context type skips selection, but the
        // refreshes below still run.
        if (windowContext is WindowContext2 wc2)
        {
            if (clear_selection_ == true)
                wc2.SelectOnly(SelectedCommands);
            else
                wc2.Select(SelectedCommands);
        }
        else 
        if (windowContext is WindowContext wc)
        {
            if (clear_selection_ == true)
                wc.SelectOnly(SelectedCommands);
            else
                wc.Select(SelectedCommands);
        }

        // Both the old window and the new shell are refreshed, since either may show the scene's
        // commands.
        LSSWindow? window = context.LastOpenedWindow;
        window?.UpdateControls();

        MainView? mainView = context.NewMainWindow;
        if (mainView is not null)
            (mainView.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
    }
}
