using FenbeRa.LEDNET3.FrameConstruct;
using System;
using System.Collections.Generic;

public struct LedPixel
{
    public FloatPoint Position;
    public FenbeRa.Performance.ColorRGBW Color;

    public LedPixel(FloatPoint point)
    {
        Position = point;
        Color = FenbeRa.Performance.ColorsRGBW.Transparent;
    }

    public LedPixel(FloatPoint point, FenbeRa.Performance.ColorRGBW color)
    {
        Position = point;
        Color = color;
    }

    public static implicit operator LedPixel(Vertex a)
    {
        var x = a.X;
        var y = a.Y;
        var point = new FloatPoint(x, y);
        LedPixel ret = new LedPixel(point,
            new FenbeRa.Performance.ColorRGBW(a.Red, a.Green, a.Blue, a.White, a.Brightness));
        return ret;
    }

    public LedPixel Duplicate()
    {
        var ag = this;
        LedPixel ret = new LedPixel(ag.Position, ag.Color);
        return ret;
    }
}
