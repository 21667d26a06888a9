/*
 * A user control for editing a function defined by a list of integer points, with both coordinates
 * kept in 0..255. Changing the selected point's X or Y builds a modified clone and passes it to
 * Changed subscribers, leaving the current mapping as it is. Deleting a point instead removes it
 * from the current mapping in place and redraws the canvas. The nested reactive Context_ holds the
 * mapping, the selected and highlighted point indices, and the X bounds for the selected point.
 * Reads and writes of the mapping run under the LockManager write lock.
 */
using System;
using Avalonia;
using Avalonia.Interactivity;
using FenbeRa.Laser;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FenbeRa.Mathematics;
using ReactiveUI;

namespace LSS.GUI.Tools;

public partial class CBLinearFunctionEditorUC:ChildWidget
{
    public delegate void ChangedEventHandler(LinearFunction linearFunction);
    
    /// <summary>
    /// Backing delegate for Changed, invoked by both up-down handlers and by OnChanged.
    /// </summary>
    private ChangedEventHandler? changedDelegate;
    public event ChangedEventHandler? Changed
    {
        add => changedDelegate += value;
        remove => changedDelegate -= value;
    }


    /// <summary>
    /// The registered setter runs under the write lock, and the LinearFunction setter then takes
    /// the same lock again inside it.
    /// </summary>
    public static readonly DirectProperty<CBLinearFunctionEditorUC, LinearFunction> LinearFunctionProperty =
        AvaloniaProperty.RegisterDirect<CBLinearFunctionEditorUC, LinearFunction>("LinearFunction",
            o => o.LinearFunction,
            (o, v) => { 

                using (LockManager.Instance.WriteLock())
                {
                    o.LinearFunction = v;
                }

            }
        );

    /// <summary>
    /// Proxies Context.Mapping; the getter also takes the write lock rather than a read lock.
    /// </summary>
    public LinearFunction LinearFunction
    {
        get
        {
            LinearFunction currVal = null!;
            using (LockManager.Instance.WriteLock())
            {
                currVal = Context.Mapping;
            }

            return currVal;
        }
        set
        {
            using (LockManager.Instance.WriteLock())
            {
                Context.Mapping = value;
            }
        }
    }

    private readonly Context_ uc;
  
    public Context_ Context => uc;


    public CBLinearFunctionEditorUC()
    {
        // Assigned before InitializeComponent so Context is already set while the markup loads;
        // the canvas field exists only after that call, hence the ParentWidget assignment follows
        // it.
        uc = new Context_(this);
        this.InitializeComponent();

        cbLinearFunctionCanvas.ParentWidget = this;
    }

    public class Context_ : ReactiveObject
    {
        private readonly CBLinearFunctionEditorUC uc;
        
        public Context_(CBLinearFunctionEditorUC uc)
        {
            this.uc = uc;
            // Copies the editor's IsEnabled straight into the backing field, so this path raises
            // no change notification for Context.IsEnabled.
            this.uc.WhenAnyValue(x => x.IsEnabled).Subscribe(x => { this.isEnabled = uc.IsEnabled; });
        }
        
        private bool isEnabled = true;

        public bool IsEnabled
        {
            get => isEnabled;
            set => this.RaiseAndSetIfChanged(ref isEnabled, value);
        }

        /// <summary>
        /// -1 means no point is selected; every accessor below checks for this value.
        /// </summary>
        private int selPointIndex = -1;

        public int SelPointIndex
        {
            get => selPointIndex;
            set
            {
                if (selPointIndex == value)
                    return;

                selPointIndex = value;

                this.RaisePropertyChanged(nameof(SelPointIndex));
                // IsPointSelected is derived from the index, so it is notified together with it.
                this.RaisePropertyChanged(nameof(IsPointSelected));
            }
        }

        private int highlightedPointIndex = -1;

        public int HighlightedPointIndex
        {
            get => highlightedPointIndex;
            set
            {
                if (highlightedPointIndex == value)
                    return;

                highlightedPointIndex = value;

                this.RaisePropertyChanged(nameof(HighlightedPointIndex));
            }
        }

        /// <summary>
        /// True only when the editor is enabled and some point is selected.
        /// </summary>
        public bool IsPointSelected => Editor.IsEnabled && selPointIndex != -1;

        public int SelPointX
        {
            get
            {
                if (!Editor.IsEnabled || selPointIndex == -1)
                    return 0;

                return mapping.Points[selPointIndex].X;
            }
        }

        public int SelPointY
        {
            get
            {
                if (!Editor.IsEnabled || selPointIndex == -1)
                    return 0;

                return mapping.Points[selPointIndex].Y;
            }
        }
        
        /// <summary>
        /// Lower X bound is the previous point's X. With X values 10, 50, 90 and index 1 this gives
        /// 10; it gives 0 for index 0, for no selection or when disabled.
        /// </summary>
        public int MinPointX
        {
            get
            {
                if (!Editor.IsEnabled || 0 >= selPointIndex )
                    return 0;

                return mapping.Points[selPointIndex - 1].X;
            }
        }

        /// <summary>
        /// Upper X bound is the next point's X. With X values 10, 50, 90, index 1 gives 90, while
        /// index 2, no selection or a disabled editor gives 255.
        /// </summary>
        public int MaxPointX
        {
            get
            {
                if (!Editor.IsEnabled || selPointIndex == -1 || selPointIndex >= mapping.Points.Length-1)
                    return 255;

                return mapping.Points[selPointIndex + 1].X;
            }
        }

        private LinearFunction mapping = null!;

        public LinearFunction Mapping
        {
            get => mapping;

            set
            {
                mapping = value;

                if (ReferenceEquals(mapping, value))
                    return;

                mapping = value;

                this.RaisePropertyChanged(nameof(Mapping));
            }
        }

        public CBLinearFunctionEditorUC Editor => uc;
    }

    /// <summary>
    /// Clamps the new X to 0..255, keeps the point's Y, and passes a clone with that point replaced
    /// to Changed; Context.Mapping is left unchanged here.
    /// </summary>
    private void xNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (Context.SelPointIndex == -1)
            return;
        
        var p = Context.Mapping.Points[Context.SelPointIndex];

        int newX = (int)e.NewValue!;
        MathUtils.PutToRange(ref newX, 0, 255);

        var func = Context.Mapping.Clone();
        func.Points[Context.SelPointIndex] = new PixelPoint(newX, p.Y);

        changedDelegate?.Invoke(func);
    }

    /// <summary>
    /// Same as the X handler, but replaces Y and keeps X.
    /// </summary>
    private void yNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (Context.SelPointIndex == -1)
            return;

        var p = Context.Mapping.Points[Context.SelPointIndex];

        int newY = (int)e.NewValue!;
        MathUtils.PutToRange(ref newY, 0, 255);

        var func = Context.Mapping.Clone();
        func.Points[Context.SelPointIndex] = new PixelPoint(p.X, newY);
        changedDelegate?.Invoke(func);
    }

    private void deleteButton_Click(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            DeleteSelectedPoint();
        }
    }

    public void UpdateControls()
    {
        cbLinearFunctionCanvas.Redraw();
    }

    /// <summary>
    /// Raises Changed with a function supplied by the caller.
    /// </summary>
    public void OnChanged(LinearFunction linearFunction)
    {
        changedDelegate?.Invoke(linearFunction);
    }

    /// <summary>
    /// Does nothing without a selection or when only one point remains, so the mapping always keeps
    /// at least one point; otherwise it removes the point in place, clears the selection and
    /// redraws.
    /// </summary>
    private void DeleteSelectedPoint()
    {
        if (Context.SelPointIndex == -1)
            return;

        if (Context.Mapping.Points.Length <= 1)
            return;

        Context.Mapping.RemovePoint(Context.SelPointIndex);
        Context.SelPointIndex = -1;
        cbLinearFunctionCanvas.Redraw();
    }
}
