/*
 * Draws every LED strip's segments as Bézier paths on a black background, in a translucent blue,
 * or in an opaque highlight colour when the strip belongs to the bound selection group. Setting
 * the group through the Avalonia property takes the shared write lock, raises the change and
 * requests a repaint. OnRender holds the shared read lock for the whole pass. It reads the strips
 * from the application context and multiplies each point by the control's width and height, so
 * stored coordinates act as fractions of the bounds.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using LSS.GUI.StripScenes;
using LSS.GUI.Tools;
using ReactiveUI;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using SkiaSharp;

namespace LSS.GUI.StripScenes;

public class SelectionGroupPreview : LSSCanvas
{
    public SelectionGroupPreview()
    {
        
    }

    public static readonly DirectProperty<SelectionGroupPreview, SelectionGroup?> SelectionGroupProperty =
        AvaloniaProperty.RegisterDirect<SelectionGroupPreview, SelectionGroup?>(
            nameof(SelectionGroup),
            o => o.SelectionGroup,
            (o, v) =>
            {
                // The write lock keeps the group from changing while OnRender, which holds the
                // read lock, is partway through drawing.
                using var writeLock = LockManager.Instance.WriteLock();
                o.SelectionGroup = v;
            },
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
    
    private SelectionGroup? selectionGroup = null;
    
    public SelectionGroup? SelectionGroup
    {
        get
        {
            return selectionGroup;
        }

        set
        {
            // The same reference returns early, which skips both the change notification and a
            // redundant repaint.
            if (selectionGroup == value)
                return;
            
            SetAndRaise(SelectionGroupProperty, ref selectionGroup, value);
            InvalidateVisual();
        }
    }

    /// <summary>
    /// This colour is for strips outside the group; an alpha of 96 out of 255 makes it translucent.
    /// </summary>
    SKColor color = new SKColor(135, 206, 235, 96);
    /// <summary>
    /// With no alpha given, the selected colour is fully opaque.
    /// </summary>
    SKColor selColor = new SKColor(243, 87, 255);
    
    public override void OnRender(SKCanvas canvas, Rect bounds)
    {
        // The lock is held until rendering ends, so the strip list and the group stay fixed for
        // every segment drawn.
        using var readLock = LockManager.Instance.ReadLock();
        {
            // Without a group nothing is drawn at all, not even the black background.
            if (selectionGroup is null)
                return;

            var size = bounds;
            var width = (float)size.Width;
            var height = (float)size.Height;
            var w = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.Black
            };
            
            float strokeWidth = 1f;
            
            canvas.DrawRect(new SKRect(0, 0, (float)size.Width, (float)size.Height), w);

            var data = ApplicationController.GetInstance();
            var context = data.Context;
            var stripRoots = context.WEStrips;
            var strips = stripRoots.LEDStrips; 
            
            for (int stripNum = 0; stripNum < strips.Count; stripNum++)
            {
                var strip = strips[stripNum];
                
                // One stroke paint serves all segments of a strip; only its colour is set per
                // segment.
                using var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    StrokeWidth = strokeWidth,
                    FilterQuality = SKFilterQuality.High,
                    IsDither = true
                };
                for (int segmentNum = 0; segmentNum < strip.Segments.Count; segmentNum++)
                {                 
                    GridCell idx = new GridCell(stripNum, segmentNum);
                    
                    var segment = strip.Segments[segmentNum];
                    
                    // Empty segments are skipped because the path needs a first point for MoveTo.
                    if (segment.Points.Count == 0)
                        continue;

                    // Membership is tested by strip id, so all segments of a selected strip share
                    // the highlight.
                    bool isSelected = selectionGroup.StripIDs.Contains(strip.Id);
                    paint.Color = isSelected ? selColor : color;
                    
                    using var path = new SKPath();
                    BezierPt prev;
                    BezierPt firstPt = segment.Points[0];
                    prev = firstPt;

                    path.MoveTo(Scale(firstPt.MainSK, width, height));
                        
                    for (int ptNum = 1; ptNum < segment.Points.Count; ptNum++)
                    {
                        var pt = segment.Points[ptNum];
                        // After a Break point the next point is joined by a straight line.
                        // Otherwise a cubic curve uses the previous point's right handle and this
                        // point's left handle as control points.
                        if (prev.Type == BezierPt.SegmentType.Break)
                        {
                            path.LineTo(Scale(pt.MainSK, width, height));
                        }
                        else
                        {
                            path.CubicTo(Scale(prev.RightSK, width, height), 
                                Scale(pt.LeftSK, width, height), 
                                Scale(pt.MainSK, width, height));
                        }
                        prev = pt;
                    }
                    
                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
    
    /// <summary>
    /// Scale multiplies each coordinate, so (0.5, 0.25) in 200×100 bounds becomes (100, 25).
    /// </summary>
    private SKPoint Scale(SKPoint pt, float scaleX, float scaleY)
    {
        return new SKPoint(pt.X * scaleX, pt.Y * scaleY);
    }
}
