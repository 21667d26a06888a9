/*
 * A user control exposes a ProgressBar instance as a direct Avalonia property that binds two-way
 * by default, and binding writes go through the CLR setter under a shared write lock.
 */
using Avalonia;
using Avalonia.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Tools;

public partial class ProgressBarUC : UserControl
{
    ProgressBar? progressBar;

    /// <summary>
    /// The getter and setter lambdas both route through the ProgressBar CLR property.
    /// </summary>
    public static readonly DirectProperty<ProgressBarUC, ProgressBar?> ProgressBarProperty =
        AvaloniaProperty.RegisterDirect<ProgressBarUC, ProgressBar?>(
            nameof(ProgressBar),
            o => o.ProgressBar,
            (o, v) =>
            {
                // The write lock is held only for the assignment and is released when the using
                // block ends.
                using (LockManager.Instance.WriteLock())
                {
                    o.ProgressBar = v;
                }
            },
            defaultBindingMode: Avalonia.Data.BindingMode.TwoWay
            );

    public ProgressBar? ProgressBar
    {
        get => progressBar;
        set
        {
            // An unchanged reference returns early, so no change is raised.
            if (progressBar == value)
            {
                return;
            }

            SetAndRaise(ProgressBarProperty, ref progressBar, value);
        }
    }

    public ProgressBarUC()
    {
        InitializeComponent();
    }
}
