/*
 * Renders a preview of an RGBW LED frame at the size of a bitmap that SetBitmap replaces and
 * GetBitmap returns. Simulate clears a canvas built to that size and returns if there is no frame.
 * When no VREthernet layout is given, it draws a table: one block per distributor, one row per
 * strip, with pixel colours and run lengths. Otherwise each pixel is written as a small dot into
 * m_bitmap through BitmapPointParser, at its layout point scaled into a centred square, and a
 * translucent rectangle is then drawn over that square.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SkiaSharp;
using FenbeRa.GUIUtils;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.LEDNET3.VisualRepresentation;

namespace FenbeRa.ImageProcessing
{
    internal sealed class LedNetSimulator
    {
        public LedNetSimulator()
        {
        }

		/// <summary>
		/// Size 20 is used for the distributor headings and the strip labels.
		/// </summary>
		private SKFont m_fntText = new SKFont(SKTypeface.FromFamilyName(StringName.Get(-1032103319)), 20);

		private SKFont m_fntTextSmall = new SKFont(SKTypeface.FromFamilyName(StringName.Get(-1032103319)), 10);
		

		private SKColor m_penBlack = SKColors.Black;

		private SKColor m_penRed = SKColors.Green;
				

		private SKColor m_brushDarkBlue = SKColors.DarkGray;

		/// <summary>
		/// Gray at alpha 128, drawn over the square region after the dots are written.
		/// </summary>
		private SKColor m_brushTranparent = new SKColor(128, 128, 128, 128);

		/// <summary>
		/// Starts at 20x20 until SetBitmap replaces it; its size bounds the canvas and the drawing
		/// loops.
		/// </summary>
		private SKBitmap m_bitmap = new SKBitmap(20, 20, false);
				

		public SKBitmap GetBitmap()
		{
			return m_bitmap;
		}


		/// <summary>
		/// Each dimension is raised to at least 20, so (5, 300) gives a 20x300 bitmap. A new bitmap
		/// is created, so any reference from an earlier GetBitmap call still points to the old one.
		/// </summary>
		public void SetBitmap(int width, int height)
		{
			if (width < 20)
			{
				width = 20;
			}
			
			if (height < 20)
			{
				height = 20;
			}
			
			m_bitmap = new SKBitmap(width, height, false);
		}


		/// <summary>
		/// The surface is sized to the current bitmap. A null frame leaves only the black clear,
		/// and a null vrLines selects the table layout.
		/// </summary>
		public void Simulate(RGBWFrame frame, VREthernet vrLines)
		{
			using var surface = SKSurface.Create(new SKImageInfo(m_bitmap.Width, m_bitmap.Height));
			var canvas = surface.Canvas;
			
			canvas.Clear(SKColors.Black);

			if (frame == null)
			{
				return;
			}
			
			if (vrLines == null)
			{
				SimulateLine1(canvas, m_bitmap.Width, frame);
				return;
			}
			
			DrawColoredPoints(canvas, frame, vrLines);
		}


		/// <summary>
		/// Each strip gets a 30-pixel row: its label sits in x 6–100 and its pixel colours start at
		/// x = 105.
		/// </summary>
		private void SimulateLine1(SKCanvas g, int w, RGBWFrame frame)
		{
			int x, y, i;
			RGBWDistributor dist;

			int iY = 1 ,iTextY;
			
			for (int iD = 0;iD < frame.Distributors.Count;iD++)
			{
				iTextY = iY + 5;

				dist = frame.Distributors[iD];
				
				// The longest strip in the distributor sets the block width, 110 + pxCount.
				int pxCount = 0;
				for (y = 0;y < dist.Strips.Count;y++)
				{
					if (pxCount < dist.Strips[y].Pixels.Length)
					{
						pxCount = dist.Strips[y].Pixels.Length;
					}
				}
				
				using SKPaint m_rectPaint = new SKPaint
				{

					Style = SKPaintStyle.Fill, Color = m_penBlack, TextSize = m_fntText.Size, Typeface = m_fntText.Typeface
				};
				g.DrawRect(new SKRect(1, iY, 110 + pxCount, (dist.Strips.Count + 1) * 30 + 10), m_rectPaint);
				g.DrawText(StringName.Get(-1032103353) + iD.ToString() + StringName.Get(-1032114232), new SKPoint(5, iTextY), m_rectPaint);

				iTextY += 30;
				
				SKRect paintToRect = new SKRect(6, 0, 100, 30);
				SKRect sizeRect = new SKRect(0, 0, m_bitmap.Width, m_bitmap.Height);
				
				for (int iS = 0; iS < dist.Strips.Count; iS++)
				{
					var strip = dist.Strips[iS].Pixels;

					// Moves the label rectangle down to the current row and keeps its 94x30 size.
					paintToRect = SKRect.Create(paintToRect.Left, iTextY, paintToRect.Width, paintToRect.Height);
					using SKPaint m_smallTextPaint = new SKPaint
					{

						Style = SKPaintStyle.Fill, Color = m_penBlack, TextSize = m_fntText.Size, Typeface = m_fntText.Typeface
					};
					g.DrawText(dist.Strips[iS].StripIndex.ToString() + StringName.Get(-1032103333) + strip.Length.ToString(), paintToRect.Left, paintToRect.Top, m_smallTextPaint);

					// Pixel x is drawn at column x + 105, and the loop stops at the bitmap's right
					// edge.
					for (x = 0; x < strip.Length; x++)
					{
						var px = x + 105;
						if (px >= m_bitmap.Width)
						{
							break;
						}

						// 29 rows leave a one-pixel gap before the next 30-pixel row.
						for (i = 0; i < 29; i++)
						{
							var py = iTextY + i;
							if (py >= m_bitmap.Height)
							{
								break;
							}

							var color = strip[x].ToSKColor();

							g.DrawPoint(new SKPoint(px, py), color);
						}
					}

					// Text display
					using SKPaint myFnt = new SKPaint()
					{
						Style = SKPaintStyle.Fill, Color = m_penRed, TextSize = m_fntTextSmall.Size, Typeface = m_fntTextSmall.Typeface
					};
					int d = 0;
					List<int> lsx = new List<int>();
					List<int> lsc = new List<int>();
					// Run-length pass: y moves forward while colours equal strip[x], count = y -
					// x, and x is set to y - 1 so the loop's increment lands on the next colour.
					// For colours A, A, B the counts are 2 at x=0 and 1 at x=2.
					for (x = 0; x < strip.Length; x++)
					{
						var col1 = strip[x];
						for (y = x + 1; y < strip.Length; y++)
						{
							if (strip[y] != col1)
							{
								break;
							}
						}

						int count = y - x;

						var tmp = paintToRect;
						tmp.Left = 105 + x;
						// d % 3 staggers the labels across three thirds of the row (offsets 0, 10
						// and 20 for height 30), so neighbouring counts don't overlap.
						tmp.Top += d % 3 * tmp.Height / 3f;
						g.DrawText(count.ToString(), tmp.Left, tmp.Top, myFnt);
						d++;
						lsx.Add(x);
						lsc.Add(count);
						x = y - 1;
					}
					iTextY += 30;
				}
				// The next distributor block starts below this one, with a one-pixel gap.
				iY += (dist.Strips.Count + 1) * 30 + 10 + 1;
			}
		}


		/// <summary>
		/// Distributors are matched by OutputIndex to DistrIndex, and strips by StripIndex.
		/// Unmatched ones are skipped. Normalized points are scaled into the square: X = 0.5 in a
		/// 180-wide square at left 60 gives x = 150.
		/// </summary>
		private void DrawColoredPoints(SKCanvas g, RGBWFrame frame, VREthernet erthernet)
		{
			var rectSizeAuto = GetAutoSuzeRect();
			var bitmapPointParser = new BitmapPointParser();
			bitmapPointParser.Init(m_bitmap, true);

			frame.Distributors.ForEach(
				(distributor) =>
				{
					var vrDistr = erthernet.Distributors.FirstOrDefault((t) => t.DistrIndex == distributor.OutputIndex);
					if (vrDistr == null)
					{
						return;
					}

					distributor.Strips.ForEach(
						(strip) =>
						{
							var vrStrip = vrDistr.Strips.FirstOrDefault((t) => t.StripIndex == strip.StripIndex);
							if (vrStrip == null)
							{
								return;
							}

							var pixels = strip.Pixels;
							
							// Stops at whichever is shorter, the point list or the pixel array.
							for (var i = 0; i < vrStrip.Points.Count; i++)
							{
								// Some times the the pixels and vr points counts are not equal
								if (i >= pixels.Length)
								{
									break;
								}

								int x = (int) rectSizeAuto.Left + (int) (vrStrip.Points[i].X * rectSizeAuto.Width);
								int y = (int) rectSizeAuto.Top + (int) (vrStrip.Points[i].Y * rectSizeAuto.Height);
								var color = pixels[i].ToSKColor();
								// The centre and its four neighbours get the full colour, and the
								// diagonals get half brightness: (200,100,50) becomes (100,50,25),
								// which makes a 3x3 dot.
								bitmapPointParser.SetColor(x, y, color);
								bitmapPointParser.SetColor(x + 1, y, color);
								bitmapPointParser.SetColor(x - 1, y, color);
								bitmapPointParser.SetColor(x, y + 1, color);
								bitmapPointParser.SetColor(x, y - 1, color);

								color = new SKColor((byte) (color.Red / 2), (byte) (color.Green / 2),
									(byte) (color.Blue / 2), 255);
								bitmapPointParser.SetColor(x + 1, y + 1, color);
								bitmapPointParser.SetColor(x - 1, y + 1, color);
								bitmapPointParser.SetColor(x - 1, y - 1, color);
								bitmapPointParser.SetColor(x + 1, y - 1, color);
							}
						});
				});

			bitmapPointParser.Close();

			using var myBrush = new SKPaint
			{
				Style = SKPaintStyle.Fill, Color = m_brushTranparent
			};
			g.DrawRect(rectSizeAuto, myBrush);
		}

		/// <summary>
		/// Picks the largest centred square and insets it by 10 on each side. For 300x200, size is
		/// 100, giving (50,0,250,200) and then (60,10,240,190).
		/// </summary>
		private SKRect GetAutoSuzeRect()
		{
			var result = new SKRect();

			int size;

			if (m_bitmap.Width < m_bitmap.Height)
			{
				size = m_bitmap.Height - m_bitmap.Width;
				result = new SKRect(0, size / 2, m_bitmap.Width, size / 2 + m_bitmap.Width);
			}
			else
			{
				size = m_bitmap.Width - m_bitmap.Height;
				result = new SKRect(size / 2, 0, size / 2 + m_bitmap.Height, m_bitmap.Height);
			}

			int diap = 10;
			result = new SKRect(result.Left + diap, result.Top + diap, result.Right - diap, result.Bottom - diap);

			return result;
		}
	}
}
