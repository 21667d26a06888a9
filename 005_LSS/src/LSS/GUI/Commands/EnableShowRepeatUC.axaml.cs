using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LSS;
using FenbeRa.SystemUtils;
using UserControl = Avalonia.Controls.UserControl;

namespace LSS.GUI.Commands
{
    public partial class EnableShowRepeatUC : CommandUC
    {
        public EnableShowRepeatUC(RepeatModeAction command, ActionKind cmdActionType)
            : base(command, cmdActionType)
        {
            this.InitializeComponent();
        }

        private void repeatModeCombobox_SelectionChanged(
          object sender,
          SelectionChangedEventArgs e)
        {
            if (this.repeatModeCombobox == null)
                return;
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;
                ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(ApplicationController.GetInstance().Context.GetOSClientCommandFromCommand(this.Command), 1, this.repeatModeCombobox.SelectedIndex), this.ActionType, true, false);
            }
        }

        private RepeatModeAction EnableShowRepeatCmd => this.Command as RepeatModeAction;
    }
}
