using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LSS;
using FenbeRa.SystemUtils;
using UserControl = Avalonia.Controls.UserControl;

namespace LSS.GUI.Commands
{
    public class EnableShowRepeatUC : CommandUC
    {
        // Fields
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.6.0")]
        internal UserControl selfUC;

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.6.0")]
        internal ComboBox repeatModeCombobox;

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

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.6.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            INameScope nameScope = NameScopeExtensions.FindNameScope(this);
            this.selfUC = nameScope != null ? NameScopeExtensions.Find<UserControl>(nameScope, "selfUC") : null;
            this.repeatModeCombobox = nameScope != null ? NameScopeExtensions.Find<ComboBox>(nameScope, "repeatModeCombobox") : null;
        }
    }
}
