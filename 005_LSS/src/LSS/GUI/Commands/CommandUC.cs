/*
 * Abstract base for command editor controls, holding the edited command and its action kind as
 * given at construction. It also exposes the application controller's last opened window and that
 * window's context.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using LSS.Commands.Controls;

namespace LSS.GUI.Commands
{
    public abstract class CommandUC : ReactiveUserControl<ActionContext>
	{

        IEditCommand command;

        ActionKind actionType = ActionKind.Edit;

        public CommandUC(
            IEditCommand command,
            ActionKind actionType)
        {
            this.command = command;
            this.actionType = actionType;
        }

        public IEditCommand Command => command;

        public ActionKind ActionType => actionType;

        public WindowContext WindowContext
        {
            get
            {
                var wm = ApplicationController.GetInstance().Context;

                var context = wm.LastOpenedWindow;

                // Yields null when the controller has no last opened window.
                if (context == null)
                    return null;

                return context.WindowContext;
            }

        }


        public Window ParentWindow
		{
			get
			{
                var wm = ApplicationController.GetInstance().Context;
                // Returns the controller's last opened window, which may be null.
                return wm.LastOpenedWindow;
            }
		}

		
    }
}
