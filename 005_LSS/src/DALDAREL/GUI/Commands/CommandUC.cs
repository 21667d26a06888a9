/*
 * Abstract base for command editor controls. It keeps the command and the ActionKind passed at
 * construction, which subclasses hand to ExecuteCommand. It resolves the window context and parent
 * window from the host's most recently opened window each time they are read.
 */
using Avalonia.ReactiveUI;
using CommunityToolkit.Mvvm.ComponentModel;
using DALDAREL.Commands.Controls;
using DALDAREL.GUI.Controls;

namespace DALDAREL.GUI.Commands
{
    public abstract class CommandUC : ReactiveUserControl<MainViewModel>
    {
        CommandBase2 command;
        ActionKind actionType = ActionKind.Edit;//default most actions are edit

        public CommandUC(
            CommandBase2 command,
            ActionKind actionType)
        {
            this.command = command;
            this.actionType = actionType;
        }

        public CommandBase2 Command
        {
            get => command;
        }

        public ActionKind ActionType
        {
            get => actionType;
        }

       

        /// <summary>
        /// Read fresh from ApplicationHost on every access, not cached, and null when no window has
        /// been opened.
        /// </summary>
        public WindowContext WindowContext
        {
            get
            {
                var ctxt = ApplicationHost.GetInstance().Context;

                var wnd = ctxt.LastOpenedWindow;

                if (wnd == null)
                    return null;

                return wnd.WindowContext;
            }

        }        

        public Avalonia.Controls.Window ParentWindow
        {
            get
            {
                var ctxt = ApplicationHost.GetInstance().Context;

                return ctxt.LastOpenedWindow;
            }
        }
    }
}
