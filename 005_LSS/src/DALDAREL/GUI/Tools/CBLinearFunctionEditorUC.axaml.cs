/*
 * An Avalonia control for editing a function made of a list of points, meant for a parent that
 * applies the edits. The nested Context_ holds the function, the selected and highlighted point
 * indexes and an enabled flag. It also derives, for binding, the selected point's coordinates and
 * the X limits set by its neighbours. The X and Y number boxes copy the function, change one
 * coordinate of the selected point and pass the copy out through Changed. Delete instead removes
 * the point from the current function and redraws the canvas.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using FenbeRa.GUIUtils;
using FenbeRa.Laser;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Xml.Linq;

namespace DALDAREL.GUI.Tools;

public partial class CBLinearFunctionEditorUC : ChildWidget
{
    public event ChangedEventHandler? Changed;

    /// <summary>
    /// Reads and writes go through Context.Mapping, so the control keeps no second copy of the
    /// function.
    /// </summary>
    public static readonly DirectProperty<CBLinearFunctionEditorUC, LinearFunction?> LinearFunctionProperty =
        AvaloniaProperty.RegisterDirect<CBLinearFunctionEditorUC, LinearFunction?>(
            nameof(LinearFunction),
            o => o.LinearFunction,
            (o, v) =>
            {
                // The setter runs under LockManager's shared write lock.
                using var _ = LockManager.Instance.WriteLock();

                o.LinearFunction = v;
            },
            null,
            BindingMode.OneWay);

    public LinearFunction? LinearFunction
    {
        get
        {
            using var _ = LockManager.Instance.WriteLock();

            return Context.Mapping;
        }
        set
        {
            using var _ = LockManager.Instance.WriteLock();

            Context.Mapping = value;
        }
    }

    public Context_ Context => context;

    public class Context_ : ReactiveObject
    {
        private readonly CBLinearFunctionEditorUC editor;

        private bool isEnabled;
        private LinearFunction? mapping;
        /// <summary>
        /// A value of -1 means no point, and both indexes start at -1 in the constructor.
        /// </summary>
        private int selPointIndex;
        private int highlightedPointIndex;

        public bool IsEnabled { get => isEnabled; set => this.RaiseAndSetIfChanged(ref isEnabled, value); }

        public int SelPointIndex
        {
            get => selPointIndex;
            set
            {
                if (selPointIndex == value)
                    return;

                selPointIndex = value;

                this.RaisePropertyChanged(nameof(SelPointIndex));
                // IsPointSelected is computed from the index, so its change is announced here for
                // bindings to refresh.
                this.RaisePropertyChanged(nameof(IsPointSelected));
            }
        }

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

        public bool IsPointSelected => IsEnabled && selPointIndex != -1;

        public int SelPointX
        {
            get
            {
                if (!IsEnabled || selPointIndex == -1)
                    return 0;

                return mapping.Points[selPointIndex].X;
            }
        }

        public int SelPointY
        {
            get
            {
                if (!IsEnabled || selPointIndex == -1)
                    return 0;

                return mapping.Points[selPointIndex].Y;
            }
        }

        public int MinPointX
        {
            get
            {
                // A selected X may go no lower than the previous point's X. The test 0 >=
                // selPointIndex covers both index 0 and no selection (-1), giving 0. Example:
                // index 2 gives Points[1].X.
                if (!IsEnabled || 0 >= selPointIndex)
                    return 0;

                return mapping.Points[selPointIndex - 1].X;
            }
        }

        public int MaxPointX
        {
            get
            {
                // A selected X may go no higher than the next point's X. The limit is 255 with no
                // selection or with the last point selected. Example: with 4 points and index 3,
                // it gives 255.
                if (!IsEnabled || selPointIndex == -1 || selPointIndex >= mapping.Points.Length - 1)
                    return 255;

                return mapping.Points[selPointIndex + 1].X;
            }
        }

        public LinearFunction? Mapping
        {
            get => mapping;
            set
            {
                if (mapping == value)
                    return;

                mapping = value;
                this.RaisePropertyChanged(nameof(Mapping));
            }
        }

        public CBLinearFunctionEditorUC UC => editor;

        public Context_(CBLinearFunctionEditorUC uc)
        {
            isEnabled = true;
            selPointIndex = -1;
            highlightedPointIndex = -1;

            editor = uc;

            // Copies the control's IsEnabled into the field directly, so no PropertyChanged is
            // raised for IsEnabled or IsPointSelected.
            uc
                .WhenAnyValue(x => x.IsEnabled)
                .Subscribe(x =>
                {
                    isEnabled = uc.IsEnabled;
                });
        }
    }

    private readonly Context_ context;

    public CBLinearFunctionEditorUC()
    {
        // The context is built before InitializeComponent, so it already exists when the XAML
        // controls are set up.
        context = new Context_(this);

        InitializeComponent();

        cbLinearFunctionCanvas.ParentWidget = this;
    }

    private void xNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (Context.SelPointIndex == -1)
            return;

        // The old point supplies the unchanged Y. The current mapping is left as it is, and only
        // the edited clone is passed to Changed.
        var oldPt = Context.Mapping.Points[Context.SelPointIndex];
        var newX = (int)e.NewValue.Value;
        newX.PutToRange(0, 255);

        var func = Context.Mapping.Clone();

        func.Points[Context.SelPointIndex] = new(newX, oldPt.Y);

        Changed(func);
    }

    private void yNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        var oldPt = Context.Mapping.Points[Context.SelPointIndex];
        var newY = (int)e.NewValue.Value;
        newY.PutToRange(0, 255);

        var func = Context.Mapping.Clone();

        func.Points[Context.SelPointIndex] = new(oldPt.X, newY);
        Changed(func);
    }
    
    private void deleteButton_Click(object? sender, RoutedEventArgs e)
    {
        // Deletion changes the shared mapping in place, so it runs under the write lock.
        using var _ = LockManager.Instance.WriteLock();

        DeleteSelectedPoint();
    }

    public void UpdateControls()
    {
        cbLinearFunctionCanvas.Redraw();
    }

    /// <summary>
    /// Lets code outside this class raise Changed with a given function.
    /// </summary>
    public void OnChanged(LinearFunction linearFunction)
    {
        Changed(linearFunction);
    }

    private void DeleteSelectedPoint()
    {
        if (Context.SelPointIndex == -1)
            return;

        // The function is never reduced below one point, so with one point left the delete does
        // nothing.
        if (Context.Mapping.Points.Length <= 1)
            return;

        // The point is removed from the current mapping without raising Changed. The selection is
        // cleared because the old index no longer names the same point.
        Context.Mapping.RemovePoint(Context.SelPointIndex);
        Context.SelPointIndex = -1;
        cbLinearFunctionCanvas.Redraw();
    }

    public delegate void ChangedEventHandler(LinearFunction linearFunction);
}
