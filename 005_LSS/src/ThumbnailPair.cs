/*
 * Mutable value pairing an item that has a rectangle with a SkiaSharp bitmap.
 */
using SkiaSharp;

public struct ThumbnailPair
{
    public IHasRect Item;
    public SKBitmap Bitmap;

    public ThumbnailPair(IHasRect item, SKBitmap bitmap)
    {
        Item = item;
        Bitmap = bitmap;
    }
}
