using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using LSS.Data.Scenes.StripScene;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using SkiaSharp;

public sealed class ColorMapRenderer : RuleBase
{
	private IHasRect target;

	private LayerCollection layers;

	private ColorAdjustments adjustments;

	private I2DEffect effect;

	private DigitalAnim digitalAnim;

	private double sparkTime;

	private SKRect viewBox;

	private bool hMirror;

	private bool vMirror;

	private SKRect sourceViewBox;

	private float bitmapWidth;

	private float bitmapHeight;

	private byte effectAlpha = byte.MaxValue;

	public ColorMapRenderer(IHasRect bmapObj, LayerCollection vScene, ColorAdjustments stripObj, I2DEffect _2DFx, DigitalAnim _da, double _sparkTime, byte _fxAlpha, SKRect _vwBx, bool _hmirr, bool _vmirr, SKRect srcvwBx, float bw, float bh)
	{
		target = bmapObj;
		layers = vScene;
		adjustments = stripObj;
		effect = _2DFx;
		viewBox = _vwBx;
		hMirror = _hmirr;
		vMirror = _vmirr;
		digitalAnim = _da;
		sparkTime = _sparkTime;
		effectAlpha = _fxAlpha;
		sourceViewBox = srcvwBx;
		bitmapWidth = bw;
		bitmapHeight = bh;
	}

	public override void Process(ref RenderContext _container, ref List<ThumbnailPair> _dstLst)
	{
		CanvasState canvasState = new CanvasState();
		canvasState.SetZoomLevel(sparkTime);
		canvasState.SetSelection(layers);
		canvasState.SetBounds(viewBox);
		canvasState.SetIsDirty(hMirror);
		canvasState.SetIsLocked(vMirror);
		canvasState.SetPalette(adjustments);
		effect.nhj(canvasState, effectAlpha, digitalAnim);
		int[] array;
		ColorFrame[] array2;
		if (ApplicationHost.GetInstance().Context.UseParallel)
		{
			List<KeyValuePair<int, StripPath>> list = canvasState.GetSelection().lox().ToList();
			array = new int[list.Count];
			array2 = new ColorFrame[list.Count];
			Parallel.ForEach(ParallelHelper.hlc(list, ParallelHelper.hla), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, delegate((IList<KeyValuePair<int, StripPath>>, int) _tup)
			{
				IList<KeyValuePair<int, StripPath>> item = _tup.Item1;
				int item2 = _tup.Item2;
				for (int i = 0; i < item.Count; i++)
				{
					KeyValuePair<int, StripPath> keyValuePair = item[i];
					int key = keyValuePair.Key;
					StripPath value = keyValuePair.Value;
					ColorFrame obj = LedStrip.BuildFrame(value);
					if (obj != null)
					{
						adjustments.ApplyAdjustments(obj.GetStrips());
					}
					// Each chunk writes to its own offset range, so results stay in input order.
					// The container is then filled on this thread only.
					array[item2 + i] = key;
					array2[item2 + i] = obj;
				}
			});
			for (int j = 0; j < list.Count; j++)
			{
				int num = array[j];
				ColorFrame colorFrame = array2[j];
				// Null frames are skipped and not added to the container.
				if (colorFrame != null)
				{
					_container.hou(num, colorFrame);
				}
			}
		}
		else
		{
			foreach (KeyValuePair<int, StripPath> item3 in layers.lox())
			{
				int key2 = item3.Key;
				StripPath value2 = item3.Value;
				ColorFrame colorFrame2 = LedStrip.BuildFrame(value2);
				if (colorFrame2 != null)
				{
					adjustments.ApplyAdjustments(colorFrame2.GetStrips());
					_container.hou(key2, colorFrame2);
				}
			}
		}
		// Without a destination list only the strip frames are produced, and no thumbnail bitmap
		// is rendered.
		if (_dstLst == null)
		{
			return;
		}
		_srctDataToSrcBtmp(out var _w, out var _h, sourceViewBox, bitmapWidth, bitmapHeight);
		SKBitmap bitmap = effect.nhi(digitalAnim, sparkTime, _w, _h, hMirror, vMirror);
		_dstLst.Add(new ThumbnailPair(target, bitmap));
	}

	private void _srctDataToSrcBtmp(out int _w, out int _h, SKRect _srctData, float _btmpW, float _btmpH)
	{
		float num = _srctData.Left * _btmpW;
		float num2 = _srctData.Right * _btmpW;
		float num3 = _srctData.Top * _btmpH;
		float num4 = _srctData.Bottom * _btmpH;
		// The view box is given as fractions of the bitmap, and sizes are absolute differences, so
		// a reversed box still gives positive sizes. Left 0.25 and Right 0.75 on an 800-wide
		// bitmap give 400.
		_w = (int)((num < num2) ? (num2 - num) : (num - num2));
		_h = (int)((num3 < num4) ? (num4 - num3) : (num3 - num4));
	}
}
