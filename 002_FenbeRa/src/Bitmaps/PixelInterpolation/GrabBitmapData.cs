/*
 * Carries a native pixel pointer together with width, height and stride as plain settable values;
 * nothing here allocates, frees or checks them.
 */
namespace FenbeRa.Bitmaps.PixelInterpolation;

public class GrabBitmapData
{
    /// <summary>
    /// The class never reads or frees the memory at this address.
    /// </summary>
    private nint _data;

    private int _width;
    
    private int _height;
    
    private int _stride;

    public nint Data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
        }
    }
    
    public int Width
    {
        get
        {
            return _width;
        }
        set
        {
            _width = value;
        }
    }
    
    public int Height
    {
        get
        {
            return _height;
        }
        set
        {
            _height = value;
        }
    }
    
    public int Stride
    {
        get
        {
            return _stride;
        }
        set
        {
            _stride = value;
        }
    }
}
