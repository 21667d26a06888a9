/*
 * Base Avalonia window for dialogs, hidden from the taskbar, with an overridable command.
 */
namespace DALDAREL.GUI
{
    public class DALDARELDialogWindow : Avalonia.Controls.Window
    {
        public DALDARELDialogWindow() 
        {
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Returns null unless a derived window overrides it.
        /// </summary>
        public virtual CommandBase2? Command
        {
            get => null;
        }
    }
}
