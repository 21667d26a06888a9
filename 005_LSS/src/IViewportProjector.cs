/*
 * Maps points between two coordinate spaces; PlotContext aliases this interface.
 */
global using PlotContext = IViewportProjector;
public interface IViewportProjector
{
	SkiaSharp.SKRect WindowBounds { get; }

	SkiaSharp.SKPoint Proj(SkiaSharp.SKPoint p);

	SkiaSharp.SKPoint InvProj(SkiaSharp.SKPoint p);
}
