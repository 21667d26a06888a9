/*
 * Copies a rectangle of the screen into a Skia bitmap through GDI. Initialize takes the screen
 * device context, creates a memory DC and a 32-bit top-down DIB section, and selects the DIB into
 * that DC. Capture blits the screen region into the DIB and installs the DIB's pixel memory into
 * the SKBitmap rather than copying it. Release restores the memory DC and deletes the DIB and DC.
 * Whether bitmap is null tells which state the object is in, so calls must run Initialize, then
 * Capture any number of times, then Release.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;
using SkiaSharp;

public sealed class ScreenCapture2 : CaptureSession
{
	/// <summary>
	/// Laid out field for field like the Win32 BITMAPINFOHEADER passed to CreateDIBSection.
	/// </summary>
	private struct BitmapInfoHeader
	{
		public uint Size;

		public int Width;

		public int Height;

		public ushort Planes;

		public ushort BitCount;

		public uint Compression;

		public uint SizeImage;

		public int XPelsPerMeter;

		public int YPelsPerMeter;

		public uint ClrUsed;

		public uint ClrImportant;
	}

	private struct BitmapInfo
	{
		public BitmapInfoHeader Header;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
		public int[] Colors;
	}

	/// <summary>
	/// Start of the DIB pixel memory, set by CreateDIBSection and handed to Skia in Capture.
	/// </summary>
	private nint bitsPointer = IntPtr.Zero;

	private nint screenDC = IntPtr.Zero;

	private nint memoryDC = IntPtr.Zero;

	private nint dibSection = IntPtr.Zero;

	/// <summary>
	/// Object that was selected in memoryDC before the DIB; Release puts it back.
	/// </summary>
	private nint previousObject = IntPtr.Zero;

	private SkiaSharp.SKBitmap bitmap;

	private Rectangle area;

	public SkiaSharp.SKBitmap Bitmap => bitmap;

	[DllImport("user32.dll", EntryPoint = "GetDC")]
	private static extern nint GetDC(nint hWnd);

	[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
	private static extern int ReleaseDC(nint hWnd, nint hDC);

	[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
	private static extern nint CreateCompatibleDC(nint hDC);

	[DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
	private static extern nint CreateCompatibleBitmap(nint hDC, int width, int height);

	[DllImport("gdi32.dll", EntryPoint = "SelectObject")]
	private static extern nint SelectObject(nint hDC, nint hObject);

	[DllImport("gdi32.dll", EntryPoint = "BitBlt")]
	private static extern bool BitBlt(nint hdcDest, int xDest, int yDest, int width, int height, nint hdcSource, int xSource, int ySource, int rasterOperation);

	[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
	private static extern bool DeleteObject(nint hObject);

	[DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
	private static extern bool DeleteDC(nint hDC);

	[DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")]
	private static extern nint CreateDIBSection(nint hDC, ref BitmapInfo bitmapInfo, uint usage, out nint bits, nint section, uint offset);

	[DllImport("user32.dll", EntryPoint = "GetClientRect")]
	private static extern bool GetClientRect(nint hWnd, ref Rectangle rect);

	// CaptureSession's names of Bitmap, CaptureArea, Initialize, Release and Capture.
	public SkiaSharp.SKBitmap GetBitmap() => Bitmap;

	public Rectangle GetCaptureArea() => CaptureArea();

	public bool StartCapture(Rectangle captureArea) => Initialize(captureArea);

	public bool ReleaseBitmap() => Release();

	public bool CaptureScreen() => Capture();

	public Rectangle CaptureArea()
	{
		return area;
	}

	public bool Initialize(Rectangle captureArea)
	{
		// Already initialized; Release must run before a new area can be set.
		if (bitmap != null)
		{
			return false;
		}
		area = captureArea;
		bitmap = new SkiaSharp.SKBitmap(captureArea.Width, captureArea.Height, isOpaque: false);
		BitmapInfo info = default(BitmapInfo);
		info.Header.Size = (uint)Marshal.SizeOf(typeof(BitmapInfoHeader));
		info.Header.Width = captureArea.Width;
		// A negative height makes the DIB top-down, so row 0 is the top row, as Skia expects.
		info.Header.Height = -captureArea.Height;
		info.Header.Planes = 1;
		info.Header.BitCount = 32;
		info.Header.Compression = 0u;
		screenDC = GetDC(IntPtr.Zero);
		memoryDC = CreateCompatibleDC(screenDC);
		// Usage 0 is DIB_RGB_COLORS; the call writes the pixel address into bitsPointer.
		dibSection = CreateDIBSection(memoryDC, ref info, 0u, out bitsPointer, IntPtr.Zero, 0u);
		if (dibSection == IntPtr.Zero)
		{
			EZLogger.Error("ScreenCapture: Failed to create DIB section.");
			return false;
		}
		// With the DIB selected, BitBlt into memoryDC writes straight into bitsPointer's memory.
		previousObject = SelectObject(memoryDC, dibSection);
		return true;
	}

	public bool Release()
	{
		if (bitmap == null)
		{
			return false;
		}
		ReleaseDC(IntPtr.Zero, screenDC);
		// GDI will not delete a bitmap that is still selected into a DC, so the old object is
		// restored first.
		SelectObject(memoryDC, previousObject);
		DeleteObject(dibSection);
		DeleteDC(memoryDC);
		bitmap = null;
		return true;
	}

	public bool Capture()
	{
		if (bitmap == null)
		{
			return false;
		}
		// 13369376 is SRCCOPY (0xCC0020); the source offset area.X, area.Y lands at the DIB
		// origin.
		if (!BitBlt(memoryDC, 0, 0, area.Width, area.Height, screenDC, area.X, area.Y, 13369376))
		{
			Console.WriteLine("BitBlt failed.");
			return false;
		}
		// Bgra8888 matches the 32-bit DIB's blue-green-red-alpha byte order.
		SKImageInfo imageInfo = new SKImageInfo(area.Width, area.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
		// The bitmap now points at DIB memory, so its pixels are valid only until Release deletes
		// the DIB.
		bitmap.InstallPixels(imageInfo, bitsPointer);
		return true;
	}
}
