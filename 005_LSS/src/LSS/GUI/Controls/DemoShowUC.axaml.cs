/*
 * A user control that holds one demo show in a one-way bindable direct property and turns
 * selection checkbox changes into UseDemoShow commands run by the application host. The property
 * setter and both handlers work under the shared LockManager write lock. Each handler returns
 * early when no show is set, when a command is already processing, or when the selection already
 * matches the new check state, so a command is issued only for a real change.
 */
using Avalonia;
using Avalonia.Data;
using Avalonia.Interactivity;
using LSS.Commands.Controls.Demos;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls;

public partial class DemoShowUC : ChildWidget
{
    private DemoShow demoShow;

    /// <summary>
    /// Demo Show to display.
    /// </summary>
    public static readonly DirectProperty<DemoShowUC, DemoShow> DemoShowProperty =
        AvaloniaProperty.RegisterDirect<DemoShowUC, DemoShow>
        (
            nameof(DemoShow),
            o => o.DemoShow,
            (o, v) =>
            {
                // The registered setter assigns under the same write lock the checkbox handlers
                // take.
                using (LockManager.Instance.WriteLock())
                {
                    o.DemoShow = v;
                }
            },
            defaultBindingMode: BindingMode.OneWay
        );

    /// <summary>
    /// Demo Show to display.
    /// </summary>
    public DemoShow DemoShow
    {
        get => demoShow;
        set => SetAndRaise(DemoShowProperty, ref demoShow, value);
    }

    public DemoShowUC()
    {
        InitializeComponent();
    }

    private void selectionCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (demoShow == null)
            {
                return;
            }

            var ac = ApplicationHost.GetInstance();
            if (ac.CommandIsProcessing)
            {
                return;
            }

            // An already selected show needs no command, because the check only mirrors the
            // existing state.
            if (demoShow.Shows.IsSelected(demoShow.ShowIndex))
            {
                return;
            }

            var demoIndex = AppContext.WEControls.DemoControl.Demos.IndexOf(demoShow.Shows.Demo);
            // Passing true selects the show at ShowIndex for the demo at demoIndex; the unchecked
            // handler passes false.
            ac.ExecuteCommand(new UseDemoShow(demoIndex, demoShow.ShowIndex, true), ActionKind.None, true, false);
        }
    }

    private void selectionCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (demoShow == null)
            {
                return;
            }

            var ac = ApplicationHost.GetInstance();
            if (ac.CommandIsProcessing)
            {
                return;
            }

            // Mirrors the checked handler: an already unselected show needs no command.
            if (!demoShow.Shows.IsSelected(demoShow.ShowIndex))
            {
                return;
            }

            var demoIndex = AppContext.WEControls.DemoControl.Demos.IndexOf(demoShow.Shows.Demo);
            ac.ExecuteCommand(new UseDemoShow(demoIndex, demoShow.ShowIndex, false), ActionKind.None, true, false);
        }
    }
}
