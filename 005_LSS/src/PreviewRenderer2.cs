/*
 * Draws a preview of LED strips onto a SkiaSharp canvas as one textured square per point.
 * Per-strip settings live in a preview config, which Invalidate and all of its aliases rebuild
 * from the workspace strips. Both render paths read the config's Reps at the start of each call.
 * Each render makes two passes over every strip's runs: an optional pass of black dots, then
 * colored glows drawn above them, and both passes draw only strips the render context resolves.
 * Points are placed either as fractions of the given bounds or through a widget's projection
 * functions, and sampled colors are remapped through HSV so that brightness becomes alpha.
 */
using System;
using System.Linq;
using Avalonia;
using LSS.GUI;
using FenbeRa.Performance;
using SkiaSharp;


public sealed class PreviewRenderer2
{
    /// <summary>
    /// Per-strip preview settings, read as Reps by both render paths. Each entry's key is passed to
    /// the context as the strip id, and its value supplies the runs of points (Representation) and
    /// a GlowSize.
    /// </summary>
    LSS.GUI.MainWindow.Preview.Config.WorkspacePreviewConfig _previewConfig = new();

    public PreviewRenderer2() { }

    /// <summary>
    /// After the workspace's strips change (points, LED counts, glow, a loaded workspace), the
    /// per-strip preview settings are taken again from them.
    /// </summary>
    public void Invalidate() => _previewConfig.UpdateConfig(ApplicationHost.GetInstance().Context.WEStrips);

    // The names the strip and mapping commands call it by.
    public void Reset() => Invalidate();
    public void Refresh() => Invalidate();
    public void Redraw() => Invalidate();
    public void ForceCalculate() => Invalidate();
    public void UpdateCursors() => Invalidate();
    public void ToWorkspace() => Invalidate();
    public void UpdatePreviewPoints() => Invalidate();
    public void UpdateBufferAsync() => Invalidate();
    public void RenderPreviewForCurrentSizeSettings() => Invalidate();
    public void InvalidateMapping() => Invalidate();
    public void InvalidateCachedMesh() => Invalidate();
    public void InvalidateAllStrips() => Invalidate();
    public void MarkMappingsAsDirty() => Invalidate();
    public void SetStripsCageEditorChanged() => Invalidate();
    public void jld() => Invalidate();
    public void gof() => Invalidate();
    /// <summary>
    /// Each of these aliases does the same full rebuild and none of them draws, including this
    /// argument-free Render. The Render overloads further down, which take a canvas, are the ones
    /// that draw.
    /// </summary>
    public void Render() => Invalidate();

    /// <summary>
    /// Bounds-based drawing. A positive size is used directly as the glow size; a size of zero or
    /// less derives the dot and glow sizes from the bounds width. Dots and glows are drawn in
    /// separate loops over all strips, so every dot lies beneath every glow, not only beneath its
    /// own strip's glow.
    /// </summary>
    public void RenderStrips(RenderContext context, SKCanvas canvas, Rect bounds, float size)
    {
        // Read once per call, so the same set of strips feeds both passes of this frame.
        var reps = _previewConfig.Reps;
        IncreasingArray<ColorRGBW> csArr = new();

        // Base size for the derived cases. A negative size gives Width/350; zero or a positive
        // size gives size/3; the result is never below 0.25. Example: width 700 and size -1 give
        // 2, while size 0 gives 0, which is raised to 0.25.
        float defSize =  Math.Max(0.25f, size < 0 ? (float)bounds.Width / 350 : size / 3);

        // Black circles are also drawn, but only when no explicit size is given
        if (ApplicationHost.GetInstance().Context.WESettings.DisplayBlackDots && size <= 0)
        {
            // First, we display the black circles

            SKColor transparentBlack = new SKColor(0, 0, 0, 0);
            // With the stops in pos, the circle is solid black out to 20% of the radius and then
            // fades to transparent at the rim. Decal tiling leaves everything outside the circle
            // empty, so each square quad shows a round dot.
            var colors = new[]
            {
                SKColors.Black,
                SKColors.Black,
                transparentBlack,
            };

            var pos = new[] { 0f, 0.2f, 1f, };
            // Inside this block size is always <= 0, so cirSz always equals defSize.
            float cirSz = size <= 0 ? defSize : size;

            foreach (var rep in reps)
            {
                var ssId = rep.Key;

                var pack = rep.Value;

                // If the context is null, or returns null for this id, none of this strip's runs
                // get dots.
                var fromLSS = context?.GetSSFromLSandSSID(ssId);

                var blackSsr = pack.Representation;

                for (int ssrIx = 0; ssrIx < blackSsr.GetRuns().Count; ssrIx++)
                {
                    var ss = blackSsr.GetRuns()[ssrIx];

                    if (fromLSS != null)
                    {
                        // Builds six vertices per point. The tex coords span 0 to cirSz, so the
                        // gradient centered at cirSz/2 with radius cirSz/2 fills each square
                        // exactly.
                        GetVertexInfo(out var vertices, out var texCoords, ss, csArr, bounds, cirSz);
                        {
                            var center = new SKPoint(cirSz * 0.5f, cirSz * 0.5f);
                            var radius = cirSz * 0.5f;
                            using var texPaint = new SKPaint
                            {
                                IsAntialias = false,
                                Style = SKPaintStyle.Fill,
                                FilterQuality = SKFilterQuality.None,
                                Color = SKColors.White,
                                BlendMode = SKBlendMode.SrcOver,
                                Shader = SKShader.CreateRadialGradient(center, radius, colors, pos, SKShaderTileMode.Decal)
                            };

                            // No vertex colors are passed, so the dot's color comes from the
                            // gradient shader alone.
                            canvas.DrawVertices(SKVertexMode.Triangles, vertices, texCoords, null, texPaint);
                        }
                    }
                }
            }
        }

        // Now we draw the "colored glow". This goes above the black circles.

        foreach (var rep in reps) {
            var ssId = rep.Key;

            var pack = rep.Value;

            var fromLSS = context?.GetSSFromLSandSSID(ssId);

            var runs = pack.Representation;

            for (int ssrIx = 0; ssrIx < runs.GetRuns().Count; ssrIx++)
            {
                var ssr = runs.GetRuns()[ssrIx];

                // One buffer serves every run. Clearing it before sampling keeps colors from the
                // previous run out of this one.
                csArr.Clear();

                // We start by getting an array of color packed and center positions from the live system.
                // If no values are available in the live system, no colors are rendered.

                if (fromLSS != null)
                {
                    // Asks the resolved strip for colors for run index ssrIx, passing the run's
                    // point count as the amount wanted.
                    fromLSS.SampleStripInto(ssrIx, ssr.GetPointCount(), csArr);

                    // If no colors are retrieved from the live system, nothing should be drawn.

                    if (csArr.Count != 0)
                    {
                        // Each point index is folded into the sampled range with a modulo.
                        // Example: 3 sampled colors and 5 points visit indices 0, 1, 2, 0, 1.
                        for (int i = 0; i < ssr.GetPointCount(); ++i) {
                            var csArrIx = i % csArr.Count;

                            csArr.Items[csArrIx].ConvertToRGBPreview();
                        }

                        // A positive size is used as is; otherwise the glow scales with the
                        // strip's GlowSize. Example: GlowSize 7 with defSize 2 gives 7*2/3.5 = 4.
                        float size2 = (size <= 0 ? (pack.GlowSize * defSize) / 3.5f : size);

                        // This overload also returns per-vertex colors. Points past the sampled
                        // colors get black, which the HSV mapping turns into alpha 0.
                        GetVertexInfo(out var vertices, out var texCoords, out var colors, ssr, csArr, bounds, size2);
                        {
                            // The white gradient gives the glow its shape, and the vertex colors
                            // are combined with it for the tint. With no positions given, the
                            // three stops are spread evenly, so the glow is solid to half the
                            // radius and then fades to the edge.
                            using var texPaint = new SKPaint
                            {
                                Style = SKPaintStyle.Fill,
                                BlendMode = SKBlendMode.SrcOver,
                                Color = SKColors.White,
                                Shader = SKShader.CreateRadialGradient(new SKPoint(size2 / 2, size2 / 2), size2 / 2,
                                    new[] { SKColors.White, SKColors.White, SKColors.Transparent},
                                    SKShaderTileMode.Clamp)
                            };

                            canvas.DrawVertices(SKVertexMode.Triangles, vertices, texCoords, colors, texPaint);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds two triangles (six vertices) per point, placed as fractions of bounds, and repeats
    /// one color on all six vertices. Example: bounds left 10, width 200 and X 0.5 give a center x
    /// of 110; with size 4 the square spans 108 to 112.
    /// </summary>
    void GetVertexInfo(out SKPoint[] points, out SKPoint[] texCoords, out SKColor[] colors, PointSeries ssr, IncreasingArray<ColorRGBW> csArr, Rect bounds, float size)
    {
        points = null;
        texCoords = null;
        colors = null;

        float x = (float)bounds.Left;
        float y = (float)bounds.Top;

        float width = (float)bounds.Width;
        float height = (float)bounds.Height;

        var numberOfSELs = ssr.GetPointCount();
        points = new SKPoint[numberOfSELs * 6];
        texCoords = new SKPoint[numberOfSELs * 6];
        colors = new SKColor[numberOfSELs * 6];

        var cntr = 0;
        float halfSize = size * 0.5f;

        for (var lsIx = 0; lsIx < ssr.GetPointCount(); lsIx++)
        {
            var singlePos = ssr.GetPoints()[lsIx];
            // A point past the sampled colors falls back to black. Black has V = 0, so its alpha
            // below becomes 0 and its square is not visible.
            var singleCs = lsIx < csArr.Count ? csArr.Items[lsIx] : ColorRGBWs.Black;

            var posXa = (float)x + singlePos.X * width;
            var posYa = (float)y + singlePos.Y * height;

            var posXa1 = posXa - halfSize;
            var posYa1 = posYa - halfSize;

            var posXa2 = posXa + halfSize;
            var posYa2 = posYa + halfSize;

            var r = singleCs.R;
            var g = singleCs.G;
            var b = singleCs.B;
            var a = singleCs.A;

            float r1 = r / 255f;
            float g1 = g / 255f;
            float b1 = b / 255f;

            // HSV conversion: V = max(r,g,b), S = (V - min(r,g,b)) / V. The color is then shown at full
            // brightness, and V scales the alpha instead.
            float maxC = MathF.Max(r1, MathF.Max(g1, b1));
            float minC = MathF.Min(r1, MathF.Min(g1, b1));
            float V = maxC;
            float Delta = maxC - minC;
            float S = maxC <= 0f ? 0f : Delta / maxC;

            float H;
            // When Delta is 0 the color is a grey. S is then 0 as well, so HsvToRgb returns white
            // and only the alpha shows the brightness. Example: (100,100,100,255) becomes white at
            // alpha 100.
            if (Delta == 0f) {
                H = 0f;
            } else if (maxC == r1) {
                H = (g1 - b1) / Delta;
                if (H < 0f) { H += 6f; }
                H *= 60f;
            } else if (maxC == g1) {
                H = ((b1 - r1) / Delta + 2f) * 60f;
            } else {
                H = ((r1 - g1) / Delta + 4f) * 60f;
            }

            // Only hue and saturation carry over, because value is forced to 1. Example:
            // (128,64,0) has H 30 and S 1, so it becomes about (255,128,0).
            var rgbNew = HsvToRgb(H, S, 1f);
            byte rOut = rgbNew.R;
            byte gOut = rgbNew.G;
            byte bOut = rgbNew.B;

            // The brightness that was dropped moves into alpha: V times the source alpha, rounded
            // and clamped to a byte. For (128,64,0,255), V is about 0.502, which gives alpha 128.
            float aLin = MathF.Round(V * a);
            byte aOut = (byte)Math.Clamp((int)aLin, 0, 255);
            r = rOut; g = gOut; b = bOut; a = aOut;
            // Vertex order is top-left, top-right, bottom-left, then top-right, bottom-right,
            // bottom-left. These two triangles together cover the square, and the tex coords
            // mirror the same corners from 0 to size.
            points[cntr    ] = new SKPoint(posXa1,  posYa1);    texCoords[cntr    ] = new SKPoint(     0,    0); colors[cntr    ] = new SKColor(r, g, b, a);
            points[cntr + 1] = new SKPoint(posXa2,  posYa1);    texCoords[cntr + 1] = new SKPoint(  size,    0); colors[cntr + 1] = new SKColor(r, g, b, a);
            points[cntr + 2] = new SKPoint(posXa1,  posYa2);    texCoords[cntr + 2] = new SKPoint(     0, size); colors[cntr + 2] = new SKColor(r, g, b, a);

            points[cntr + 3] = new SKPoint(posXa2,  posYa1);    texCoords[cntr + 3] = new SKPoint(  size,    0); colors[cntr + 3] = new SKColor(r, g, b, a);
            points[cntr + 4] = new SKPoint(posXa2,  posYa2);    texCoords[cntr + 4] = new SKPoint(  size, size); colors[cntr + 4] = new SKColor(r, g, b, a);
            points[cntr + 5] = new SKPoint(posXa1,  posYa2);    texCoords[cntr + 5] = new SKPoint(     0, size); colors[cntr + 5] = new SKColor(r, g, b, a);

            cntr += 6;
        }
    }

    /// <summary>
    /// Texture-only variant inside the given bounds, used for the black-dot circles.
    /// </summary>
    void GetVertexInfo(out SKPoint[] points, out SKPoint[] texCoords, PointSeries ssr, IncreasingArray<ColorRGBW> csArr, Rect bounds, float size)
    {
        // Same square layout as the colored bounds variant, but without colors. Centers are left +
        // X*width and top + Y*height, and each square extends size/2 on every side of its center.
        float left = (float)bounds.Left;
        float top = (float)bounds.Top;
        float width = (float)bounds.Width;
        float height = (float)bounds.Height;

        var numberOfSELs = ssr.GetPointCount();
        points = new SKPoint[numberOfSELs * 6];
        texCoords = new SKPoint[numberOfSELs * 6];

        int cntr = 0;
        float halfSize = size * 0.5f;

        for (var lsIx = 0; lsIx < ssr.GetPointCount(); lsIx++)
        {
            var singlePos = ssr.GetPoints()[lsIx];

            float centerX = left + singlePos.X * width;
            float centerY = top + singlePos.Y * height;

            float x = centerX - halfSize;
            float y = centerY - halfSize;
            float x1 = centerX + halfSize;
            float y1 = centerY + halfSize;

            // The winding matches the colored variants, so dot and glow squares for one point line
            // up around the same center.
            points[cntr    ] = new SKPoint( x,  y);
            points[cntr + 1] = new SKPoint(x1,  y);
            points[cntr + 2] = new SKPoint( x, y1);

            points[cntr + 3] = new SKPoint(x1,  y);
            points[cntr + 4] = new SKPoint(x1, y1);
            points[cntr + 5] = new SKPoint( x, y1);

            // Tex coords run in shader space from 0 to size, matching the gradient the caller
            // centers at size/2 with radius size/2.
            texCoords[cntr    ] = new SKPoint(   0,    0);
            texCoords[cntr + 1] = new SKPoint(size,    0);
            texCoords[cntr + 2] = new SKPoint(   0, size);

            texCoords[cntr + 3] = new SKPoint(size,    0);
            texCoords[cntr + 4] = new SKPoint(size, size);
            texCoords[cntr + 5] = new SKPoint(   0, size);

            cntr += 6;
        }
    }

    /// <summary>
    /// Widget overload. It takes the scale and the projection functions from the widget and draws
    /// through the projected path, so ProjX and ProjY, not bounds, decide where points land.
    /// </summary>
    public void RenderStrips(RenderContext context, SKCanvas canvas, Rect bounds, ScrollingChildSkiaWidget widget)
    {
        RenderProjectedStrips(context, canvas, bounds, (float)widget.GetScaleXY(), widget.ProjX, widget.ProjY);
    }

    // The names the callers draw a frame's strips by (both name sets call RenderStrips so: MultiScene,
    // VideoScene, Show and their other copies), issue 6.
    public void Render(RenderContext context, SKCanvas canvas, Rect bounds, float size) => RenderStrips(context, canvas, bounds, size);
    public void Render(RenderContext context, SKCanvas canvas, Rect bounds, ScrollingChildSkiaWidget widget) => RenderStrips(context, canvas, bounds, widget);
    public void Render2D(RenderContext context, SKCanvas canvas, Rect bounds, float size) => RenderStrips(context, canvas, bounds, size);
    public void Draw(RenderContext context, SKCanvas canvas, Rect bounds, float size) => RenderStrips(context, canvas, bounds, size);
    public void RenderToPreview(RenderContext context, SKCanvas canvas, Rect bounds, float size) => RenderStrips(context, canvas, bounds, size);
    public void RenderCommonPreparedRenderElementsListGroup(RenderContext context, SKCanvas canvas, Rect bounds, float size) => RenderStrips(context, canvas, bounds, size);

    /// <summary>
    /// Projected path. It makes the same two passes as the bounds-based RenderStrips, but sizes
    /// come from scale and positions from projX and projY. Here the dots depend only on
    /// DisplayBlackDots and have no size condition.
    /// </summary>
    internal void RenderProjectedStrips(RenderContext context, SKCanvas canvas, Rect bounds, float scale, Func<double, double> projX, Func<double, double> projY)
    {
        var reps = _previewConfig.Reps;

        if (ApplicationHost.GetInstance().Context.WESettings.DisplayBlackDots)
        {
            SKColor transparentBlack = new SKColor(0, 0, 0, 0);
            var colors = new[]
            {
                SKColors.Black,
                SKColors.Black,
                transparentBlack,
            };

            var pos = new[] { 0f, 0.2f, 1f, };

            // Cap for the dot size: scale, but at least 1. The dot drawn is the smaller of this
            // cap and the glow size. Example: scale 2 with GlowSize 12 gives a glow of 6 and a dot
            // of 2; scale 0.5 with GlowSize 4 gives a glow of 0.5 and a dot of 0.5.
            float maxDotSize = scale;
            if (maxDotSize < 1f) {
                maxDotSize = 1f;
            }

            foreach (var rep in reps)
            {
                var ssId = rep.Key;

                var pack = rep.Value;

                // Computed the same way as the glow pass's size, so the cap is compared with the
                // glow size that is actually drawn.
                float glowSize = pack.GlowSize * scale / 4f;

                var fromLSS = context?.GetSSFromLSandSSID(ssId);

                var blackSsr = pack.Representation;

                for (int ssrIx = 0; ssrIx < blackSsr.GetRuns().Count; ssrIx++)
                {
                    var ss = blackSsr.GetRuns()[ssrIx];

                    if (fromLSS != null)
                    {
                        // The dot never grows larger than the glow drawn on top of it
                        float cirSz = glowSize < maxDotSize ? glowSize : maxDotSize;

                        GetVertexInfo(out var vertices, out var texCoords, ss, projX, projY, cirSz);
                        {
                            var center = new SKPoint(cirSz * 0.5f, cirSz * 0.5f);
                            var radius = cirSz * 0.5f;
                            using var texPaint = new SKPaint
                            {
                                IsAntialias = false,
                                Style = SKPaintStyle.Fill,
                                FilterQuality = SKFilterQuality.None,
                                Color = SKColors.White,
                                BlendMode = SKBlendMode.SrcOver,
                                Shader = SKShader.CreateRadialGradient(center, radius, colors, pos, SKShaderTileMode.Decal)
                            };

                            canvas.DrawVertices(SKVertexMode.Triangles, vertices, texCoords, null, texPaint);
                        }
                    }
                }
            }
        }

        // Only the glow pass samples colors, so the buffer is created here. It is cleared before
        // each run.
        IncreasingArray<ColorRGBW> csArr = new();

        foreach (var rep in reps)
        {
            var ssId = rep.Key;

            var pack = rep.Value;

            var fromLSS = context?.GetSSFromLSandSSID(ssId);

            var runs = pack.Representation;

            for (int ssrIx = 0; ssrIx < runs.GetRuns().Count; ssrIx++)
            {
                var ssr = runs.GetRuns()[ssrIx];

                csArr.Clear();

                if (fromLSS != null)
                {
                    fromLSS.SampleStripInto(ssrIx, ssr.GetPointCount(), csArr);

                    if (csArr.Count != 0)
                    {
                        for (int i = 0; i < ssr.GetPointCount(); ++i) {
                            var csArrIx = i % csArr.Count;

                            csArr.Items[csArrIx].ConvertToRGBPreview();
                        }

                        // Glow width is GlowSize*scale/4. Example: GlowSize 8 at scale 1.5 gives
                        // 3.
                        float size2 = pack.GlowSize * scale / 4f;

                        GetVertexInfo(out var vertices, out var texCoords, out var glowColors, ssr, csArr, projX, projY, size2);
                        {
                            using var texPaint = new SKPaint
                            {
                                Style = SKPaintStyle.Fill,
                                BlendMode = SKBlendMode.SrcOver,
                                Color = SKColors.White,
                                Shader = SKShader.CreateRadialGradient(new SKPoint(size2 / 2, size2 / 2), size2 / 2,
                                    new[] { SKColors.White, SKColors.White, SKColors.Transparent},
                                    SKShaderTileMode.Clamp)
                            };

                            canvas.DrawVertices(SKVertexMode.Triangles, vertices, texCoords, glowColors, texPaint);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Colored variant that places each point through the given projection functions.
    /// </summary>
    void GetVertexInfo(out SKPoint[] points, out SKPoint[] texCoords, out SKColor[] colors, PointSeries ssr, IncreasingArray<ColorRGBW> csArr, Func<double, double> projX, Func<double, double> projY, float size)
    {
        // Each point's center is projX(X), projY(Y), and its square is size wide and tall. Colors
        // go through the same HSV remap as in the bounds variant.
        points = null;
        texCoords = null;
        colors = null;

        points = new SKPoint[ssr.GetPointCount() * 6];
        texCoords = new SKPoint[ssr.GetPointCount() * 6];
        colors = new SKColor[ssr.GetPointCount() * 6];

        float halfSize = size / 2f;
        int cntr = 0;

        for (var lsIx = 0; lsIx < ssr.GetPointCount(); lsIx++)
        {
            var singlePos = ssr.GetPoints()[lsIx];
            var singleCs = csArr.Items[lsIx];

            // x and y are the top-left corner relative to the projected center. x1 and y1 add the
            // full size, so the square is centered on the projection.
            float x = (float)projX(singlePos.X) - halfSize;
            float y = (float)projY(singlePos.Y) - halfSize;
            float x1 = x + halfSize * 2f;
            float y1 = y + halfSize * 2f;

            float r1 = singleCs.R / 255f;
            float g1 = singleCs.G / 255f;
            float b1 = singleCs.B / 255f;

            // Same HSV mapping as the bounds-based variant: full-brightness hue, V scales the alpha.
            float maxC = MathF.Max(r1, MathF.Max(g1, b1));
            float minC = MathF.Min(r1, MathF.Min(g1, b1));
            float Delta = maxC - minC;
            float S = maxC <= 0f ? 0f : Delta / maxC;

            float H;
            if (Delta == 0f) {
                H = 0f;
            } else if (maxC == r1) {
                H = (g1 - b1) / Delta;
                if (H < 0f) { H += 6f; }
                H *= 60f;
            } else if (maxC == g1) {
                H = ((b1 - r1) / Delta + 2f) * 60f;
            } else {
                H = ((r1 - g1) / Delta + 4f) * 60f;
            }

            var rgb = HsvToRgb(H, S, 1f);
            // Alpha is maxC, the HSV value, times the source alpha. Example: maxC 0.5 with alpha
            // 200 gives 100.
            byte alpha = (byte)Math.Clamp((int)MathF.Round(maxC * singleCs.A), 0, 255);
            var color = new SKColor(rgb.R, rgb.G, rgb.B, alpha);

            points[cntr    ] = new SKPoint( x,  y);
            points[cntr + 1] = new SKPoint(x1,  y);
            points[cntr + 2] = new SKPoint( x, y1);

            points[cntr + 3] = new SKPoint(x1,  y);
            points[cntr + 4] = new SKPoint(x1, y1);
            points[cntr + 5] = new SKPoint( x, y1);

            texCoords[cntr    ] = new SKPoint(   0,    0);
            texCoords[cntr + 1] = new SKPoint(size,    0);
            texCoords[cntr + 2] = new SKPoint(   0, size);

            texCoords[cntr + 3] = new SKPoint(size,    0);
            texCoords[cntr + 4] = new SKPoint(size, size);
            texCoords[cntr + 5] = new SKPoint(   0, size);

            // All six vertices get one color, so the tint is flat across the square and only the
            // gradient's alpha varies.
            for (int v = 0; v < 6; v++) {
                colors[cntr + v] = color;
            }

            cntr += 6;
        }
    }

    /// <summary>
    /// HSV → RGB conversion process. <paramref name="hue"/> is hue in degrees, <paramref name="saturation"/> is
    /// saturation in [0, 1], <paramref name="value"/> is value in [0, 1]. Returns RGB components in 0..255.
    /// </summary>
    static (byte R, byte G, byte B) HsvToRgb(float hue, float saturation, float value) {
        // Zero saturation means there is no hue, so the result is a grey of the given value. Both
        // callers pass value 1, which yields white.
        if (saturation <= 0f) {
            var grey = (byte)Math.Clamp((int)MathF.Round(value * 255f), 0, 255);
            return (grey, grey, grey);
        }
        // Wraps any hue into [0, 360), including negative hues. Example: -30 becomes 330, and 390
        // becomes 30.
        hue = ((hue % 360f) + 360f) % 360f;
        float chroma = value * saturation;
        // x is the middle component: chroma scaled by how far the hue sits from the sector's edge.
        // At hue 30, (30/60) % 2 = 0.5, so x = chroma * 0.5.
        float x = chroma * (1f - MathF.Abs(((hue / 60f) % 2f) - 1f));
        float m = value - chroma;

        float r1, g1, b1;
        // Each 60-degree sector fixes which channel gets chroma, which gets x and which gets 0.
        // Example: hue 30 with saturation 1 and value 1 gives (1, 0.5, 0).
        if (hue < 60f) { r1 = chroma; g1 = x; b1 = 0f; }
        else if (hue < 120f) { r1 = x; g1 = chroma; b1 = 0f; }
        else if (hue < 180f) { r1 = 0f; g1 = chroma; b1 = x; }
        else if (hue < 240f) { r1 = 0f; g1 = x; b1 = chroma; }
        else if (hue < 300f) { r1 = x; g1 = 0f; b1 = chroma; }
        else { r1 = chroma; g1 = 0f; b1 = x; }

        // Adding m lifts every channel up to the value's floor before scaling to 0..255. Rounding
        // and then clamping keeps each result within a byte.
        var R = (byte)Math.Clamp((int)MathF.Round((r1 + m) * 255f), 0, 255);
        var G = (byte)Math.Clamp((int)MathF.Round((g1 + m) * 255f), 0, 255);
        var B = (byte)Math.Clamp((int)MathF.Round((b1 + m) * 255f), 0, 255);
        return (R, G, B);
    }

    /// <summary>
    /// Texture-only variant (no colors array) — used for black-dot circles, where only positions and
    /// tex coords are needed.
    /// </summary>
    void GetVertexInfo(out SKPoint[] points, out SKPoint[] texCoords, PointSeries ssr, Func<double, double> projX, Func<double, double> projY, float size) {
        // Projected dot variant. It uses the same square and tex-coord layout as the colored
        // projected variant but builds no colors.
        points = new SKPoint[ssr.GetPointCount() * 6];
        texCoords = new SKPoint[ssr.GetPointCount() * 6];

        float halfSize = size * 0.5f;
        int cntr = 0;
        float texSize = size;

        for (var lsIx = 0; lsIx < ssr.GetPointCount(); lsIx++) {
            var singlePos = ssr.GetPoints()[lsIx];

            float position_x = (float)projX(singlePos.X);
            float position_y = (float)projY(singlePos.Y);

            float x = position_x - halfSize;
            float y = position_y - halfSize;

            float x1 = position_x + halfSize;
            float y1 = position_y + halfSize;

            points[cntr    ] = new SKPoint(            x,             y);
            points[cntr + 1] = new SKPoint(           x1,             y);
            points[cntr + 2] = new SKPoint(            x,            y1);

            points[cntr + 3] = new SKPoint(           x1,             y);
            points[cntr + 4] = new SKPoint(           x1,            y1);
            points[cntr + 5] = new SKPoint(            x,            y1);

            // Tex coords span 0 to texSize, the same size the caller's dot gradient is centered
            // on, so each circle fills its square exactly.
            float texX  = 0                     , texY  = 0;
            float texX1 = texSize, texY1 = texSize;

            texCoords[cntr    ] = new SKPoint(texX,   texY);
            texCoords[cntr + 1] = new SKPoint(texX1,  texY);
            texCoords[cntr + 2] = new SKPoint(texX,  texY1);

            texCoords[cntr + 3] = new SKPoint(texX1,  texY);
            texCoords[cntr + 4] = new SKPoint(texX1, texY1);
            texCoords[cntr + 5] = new SKPoint(texX,  texY1);

            // Advances six vertices per point: two triangles of three.
            cntr += 3 * 2;
        }
    }
}
