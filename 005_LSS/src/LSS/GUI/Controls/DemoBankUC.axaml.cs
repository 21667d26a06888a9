/*
 * Shows one demo bank and turns its selection checkbox into commands. The item arrives through the
 * one-way DemoBank direct property, whose setter runs under the shared write lock. Checking the
 * box sends a UseDemoBank command that selects the bank, and unchecking sends one that deselects
 * it, both under the same lock.
 */
using Avalonia;
using Avalonia.Data;
using Avalonia.Interactivity;

using LSS;
using LSS.Commands.Controls.Demos;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls;

public partial class DemoBankUC : ChildWidget
{
    public DemoBankUC()
    {
        InitializeComponent();
    }

    DemoBankItem? demoBank;

    /// <summary>
    /// The null argument sets no unset value, and the default binding mode is one-way.
    /// </summary>
    public static readonly DirectProperty<DemoBankUC, DemoBankItem?> DemoBankProperty =
    AvaloniaProperty.RegisterDirect<DemoBankUC, DemoBankItem?>
        (nameof(DemoBank),
         (o) => o.DemoBank,
         (o, v) =>
         {
             using (LockManager.Instance.WriteLock())
             {
                 o.DemoBank = v;
             }
         },
         null,
         BindingMode.OneWay);

    public DemoBankItem? DemoBank
    {
        get => demoBank;
        set
        {
            // Assigning the same item again returns early, so no change notification is raised.
            if (demoBank == value)
                return;

            SetAndRaise(
                DemoBankProperty,
                ref demoBank,
                value);
        }
    }

    private void selectionCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
           // Each guard returns without sending a command: no bank is bound, another command is
           // still processing, or the bank is already selected.
           if (this.demoBank == null)
                return;

           if ( ApplicationController.GetInstance().CommandIsProcessing )
                return;

           if (this.demoBank.Banks.IsBankSelected(demoBank.BankIndex))
                return;

            // The command identifies the demo by its position in the demo list plus the bank
            // index, and true requests selection.
            var idx = AppContext.WEControls.DemoControl.Demos.IndexOf(demoBank.Banks.Demo);

            ApplicationController.GetInstance().ExecuteCommand
            (
                new UseDemoBank
                (
                    idx,
                    demoBank.BankIndex,
                    true
                ),
                ActionKind.None,
                true,
                false
            );
        }
    }

    private void selectionCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (this.demoBank == null)
                return;

            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            // This handler mirrors the checked one: only a bank that is currently selected gets a
            // UseDemoBank command, with false.
            if (!this.demoBank.Banks.IsBankSelected(demoBank.BankIndex))
                return;

            var idx = AppContext.WEControls.DemoControl.Demos.IndexOf(demoBank.Banks.Demo);

            ApplicationController.GetInstance().ExecuteCommand
            (
                new UseDemoBank
                (
                    idx,
                    demoBank.BankIndex,
                    false
                ),
                ActionKind.None,
                true,
                false
            );
        }
    }
}
