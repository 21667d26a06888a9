using System;
using System.Drawing;
using System.Xml;
using Avalonia.Collections;
using Avalonia.Platform;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

/// <summary>
/// В этом классе хранятся общие свойства для кривых, фигур и пр.
/// </summary>
public abstract class PlotElement : ReactiveObject, IPlugin, IXmlPersistable
{
    #region Attributes

    // анимировать ли кривую
    protected bool Active = false;

    // открепить
    private bool fixedSize = true;

    // режим отображения - линии или точки
    protected GridViewMode Style = GridViewMode.Dots;

    // левый нижний угол в логических координатах
    protected PointF StartLocation = new PointF(0, 0);

    // правый верхний угол в логических координатах
    protected PointF EndLocation = new PointF(1, 1);

    // массив точек, отображаемых на сетке
    protected PointF[] GridPoints = new PointF[0];

    #endregion

    public abstract string TypeName { get; }

    // сравнение кривых между собой
    public static bool operator ==(PlotElement? a, PlotElement? b)
    {
        // Two nulls are equal and one null is not, so IsEqual is only ever reached with two
        // non-null elements.
        if (a is null && b is null) return true;
        if (a is null || b is null) return false;

        // Elements of different concrete types never compare equal, so IsEqual can assume that b
        // has the same type as this.
        if (a.GetType() != b.GetType()) return false;

        return a.IsEqual(b);
    }

    public static bool operator !=(PlotElement? a, PlotElement? b)
    {
        return !(a == b);
    }

    public abstract bool IsEqual(PlotElement b);

    // название кривой для отображения в редакторе
    public abstract string Title { get; }

    // путь к иконке кривой
    public abstract string IconPath { get; }

    public abstract PlotElement Clone();

    public abstract void Refresh();

    public abstract SKPoint[] GetPoints(IViewportProjector projector);

    public abstract SKPoint[] GetEndHandles(IViewportProjector projector);

    /// <summary>
    /// Fixed scale between logical units and pixels. For example, a logical X of 0.5 becomes 50
    /// pixels.
    /// </summary>
    public static float PixelsPerUnit()
    {
        return 100f;
    }

    // "графическая" иконка кривой
    public Avalonia.Media.Imaging.Bitmap Icon
    {
        // Each read opens the asset again and builds a new Bitmap, so callers should not read this
        // property in a tight loop.
        get
        {
            // загружаем путь
            var stream = AssetLoader.Open(new Uri($"avares://LSS4/{IconPath}"));

            // создаём иконку
            var bitmap = new Avalonia.Media.Imaging.Bitmap(stream);

            return bitmap;
        }
    }

    // булевый псевдоним
    public bool IsActive
    {
        get { return Active; }
        // Bindings on the derived labels and on Title refresh only because they are raised here by
        // hand.
        set
        {
            this.RaiseAndSetIfChanged(ref Active, value);

            this.RaisePropertyChanged("IsActiveReadonly");
            this.RaisePropertyChanged("IsActiveLabel");
            this.RaisePropertyChanged("Title");
        }
    }

    // булевый псевдоним
    public bool IsActiveReadonly
    {
        get { return IsActive; }
    }

    // псевдоним активности (для CheckBox на GUI)
    public string IsActiveLabel
    {
        get
        {
            if (Active)
                return "Is On";
            else
                return "Is Off";
        }
    }

    // возможность удалить
    public virtual bool CanRemove => true;

    // облочена ли связь ширины/высоты?
    public virtual bool LockScaling
    {
        get { return fixedSize; }
        set { fixedSize = value; }
    }

    // режим отображения кривой
    public GridViewMode ViewMode
    {
        get { return Style; }
        set
        {
            this.RaiseAndSetIfChanged(ref Style, value);

            this.RaisePropertyChanged("ViewModeIsLine");
        }
    }

    // булевый псевдоним, типа derived property
    public bool ViewModeIsLine
    {
        get { return Style == GridViewMode.Lines; }
    }

    // псевдоним для списка
    public AvaloniaList<string> ViewModeTitles
    {
        get
        {
            return new AvaloniaList<string>()
            {
                "Lines",
                "Dots"
            };
        }
    }

    // псевдоним для списка для GUI
    public string ViewModeStr => ViewModeTitles[(int)Style];

    // в логических координатах
    public virtual PointF StartPt
    {
        get { return StartLocation; }
        set
        {
            this.RaiseAndSetIfChanged(ref StartLocation, value);

            this.RaisePropertyChanged("GuiPosX");
            this.RaisePropertyChanged("GuiPosY");
            this.RaisePropertyChanged("GuiSizeX");
            this.RaisePropertyChanged("GuiSizeY");
            this.RaisePropertyChanged("Title");

            // Refresh runs after the notifications, so it sees the new start point.
            Refresh();
        }
    }

    // в логических координатах
    public virtual PointF EndPt
    {
        get { return EndLocation; }
        set
        {
            this.RaiseAndSetIfChanged(ref EndLocation, value);

            this.RaisePropertyChanged("Title");
            this.RaisePropertyChanged("GuiSizeX");
            this.RaisePropertyChanged("GuiSizeY");

            Refresh();
        }
    }

    // в пиксельных координатах - x
    public float GuiPosX
    {
        // For example, a StartLocation of (0.25, 1) gives GuiPosX = 25.
        get { return StartLocation.X * PixelsPerUnit(); }
    }
    // в пиксельных координатах - y
    public float GuiPosY
    {
        get { return StartLocation.Y * PixelsPerUnit(); }
    }

    // в пиксельных координатах - width
    public float GuiSizeX => (EndLocation.X - StartLocation.X) * PixelsPerUnit();

    // в пиксельных координатах - height
    public float GuiSizeY => (EndLocation.Y - StartLocation.Y) * PixelsPerUnit();

    // возвращает набор точек GridNodes
    public PointF[] GridNodes => GridPoints;

    public virtual bool IsCartesian => false;

    public virtual bool IsPolar => false;

    // скопировать себя
    public virtual void CopyFrom(PlotElement c)
    {
        // обновляем главные свойства
        IsActive = c.IsActive;
        ViewMode = c.ViewMode;

        // Each setter triggers Refresh, so copying runs it twice. Between the two calls the new
        // start is paired with the old end.
        StartPt = c.StartPt;
        EndPt = c.EndPt;
    }

    // определяет, попадает ли точка в радиус узлов GridPoints, в случае успеха, меняет состояние ссылки на узел
    public virtual bool TrySnapToGrid(ref float ptx, ref float pty, float radius)
    {
        // With no grid points the value stays at MaxValue, the test below fails, and the point is
        // left unchanged.
        float minDistPow2 = float.MaxValue;

        float bestX = 0;
        float bestY = 0;

        foreach (var node in GridPoints)
        {
            float distPow2 = MathUtils.DistPow2(node.X, node.Y, ptx, pty);

            // The strict comparison keeps the first of several equally close nodes.
            if (distPow2 < minDistPow2)
            {
                bestX = node.X;
                bestY = node.Y;
                minDistPow2 = distPow2;
            }
        }

        // Comparing squared distances avoids a square root. A radius of 0 never snaps.
        if (minDistPow2 < radius * radius)
        {
            ptx = bestX;
            pty = bestY;
            return true;
        }

        return false;
    }

    public virtual void Save(XmlSaveFile f, XmlElement BaseCodeEls)
    {
        // сохраняем состояние активности
        XmlUtils.AppendElement(f.XmlDoc, BaseCodeEls, "IsActive", Active.ToString());

        // сохраняем режим кривой (просмотра и значений)
        XmlUtils.AppendElement(f.XmlDoc, BaseCodeEls, "ViewMode", ((int)ViewMode).ToString());

        // сохраняем позиции
        XmlUtils.SavePointF(f.XmlDoc, BaseCodeEls, "StartPt", StartLocation);
        XmlUtils.SavePointF(f.XmlDoc, BaseCodeEls, "EndPt", EndLocation);
    }

    // загрузка основных свойств для всех фигур
    public virtual bool Load(XmlLoadFile f, XmlNode BaseCode)
    {
        // Unknown tags are skipped, and a missing tag keeps the current value. Fields are written
        // directly, so no property-change events fire and Refresh is not called. The method always
        // returns true.
        XmlNode child = null;

        // проходим по полученным xml-тегам
        foreach (XmlNode n in BaseCode.ChildNodes)
        {
            child = n;

            // активно?
            if (child.Name == "IsActive")
            {
                XmlUtils.TryToLoadBool(child, "IsActive", ref Active);
                continue;
            }

            // режим показа
            if (child.Name == "ViewMode")
            {
                // Style changes only when the stored value parses as a GridViewMode.
                if (XmlUtils.TryToLoadEnumAsInt(child, "ViewMode", typeof(GridViewMode), out var val))
                    Style = (GridViewMode)val;
                continue;
            }

            // лев. верх
            if (child.Name == "StartPt")
            {
                XmlUtils.TryToLoadPointF(child, "StartPt", ref StartLocation);
                continue;
            }

            // прав. низ
            if (child.Name == "EndPt")
            {
                XmlUtils.TryToLoadPointF(child, "EndPt", ref EndLocation);
                continue;
            }
        }

        return true;
    }
    
}
