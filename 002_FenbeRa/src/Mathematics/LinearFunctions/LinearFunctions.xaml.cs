using System;
using System.Drawing;
using SkiaSharp;

namespace FenbeRa.Mathematics.LinearFunctions
{
    /// <summary>
    /// Links one LinearFloatFunction to a display rectangle: SetArea supplies that rectangle, Pick
    /// chooses a key point by index, and Drag, the X and Y properties and DeletePoint then act on
    /// that chosen index until the next Pick or delete.
    /// </summary>
    internal sealed class LinearFloatFunctionKeyPointControler
    {
        /// <summary>
        /// 制御する関数
        /// </summary>
        LinearFloatFunction Model;
        /// <summary>
        /// 描画範囲
        /// </summary>
        RectangleF AreaRect;
        /// <summary>
        /// トラッキング中
        /// </summary>
        bool IsMoving = false;
        /// <summary>
        /// トラッキング中キーポイント
        /// </summary>
        int KeyPoint = -1;
        /// <summary>
        /// The display rectangle stays empty until SetArea is called, and every conversion between
        /// model and display coordinates scales by its width and height.
        /// </summary>
        public LinearFloatFunctionKeyPointControler(LinearFloatFunction model)
        {
            this.Model = model;
        }

        public static SKColor AreaColor = new SKColor(255, 180, 120, 0);
        public static SKColor ActiveColor = SKColors.Red;

        public float X
        {
            get
            {
                // With no point selected, the getter falls back to the model area's left edge
                // rather than failing.
                return (0 <= KeyPoint && KeyPoint < Model.KeyPoints.Length) ? Model.KeyPoints[KeyPoint].X : Model.AreaRect.Left;
            }
            set
            {
                if (0 <= KeyPoint && KeyPoint < Model.KeyPoints.Length)
                {
                    float min = Model.AreaRect.Left;
                    float max = Model.AreaRect.Right;
                    // The bounds are the neighbouring key points' X values, or the model area's
                    // edges at either end, so a moved point should not pass its neighbours in X.
                    if (KeyPoint > 0)
                    {
                        min = Model.KeyPoints[KeyPoint - 1].X;
                    }

                    if (KeyPoint < Model.KeyPoints.Length - 1)
                    {
                        max = Model.KeyPoints[KeyPoint + 1].X;
                    }

                    Mathematics.MathUtils.PutToRange(ref value, min, max);
                    Model.KeyPoints[KeyPoint].X = value;
                }
            }
        }

        public float Y
        {
            get
            {
                // With no selection this returns the model area's Bottom, which ToDisplayPoint
                // maps to the top of the display because Y is flipped.
                return (0 <= KeyPoint && KeyPoint < Model.KeyPoints.Length) ? Model.KeyPoints[KeyPoint].Y : Model.AreaRect.Bottom;
            }
            set
            {
                if (0 <= KeyPoint && KeyPoint < Model.KeyPoints.Length)
                {
                    Mathematics.MathUtils.PutToRange(ref value, Model.AreaRect.Top, Model.AreaRect.Bottom);
                    Model.KeyPoints[KeyPoint].Y = value;
                }
            }
        }

        #region 描画・操作

        public void SetArea(RectangleF AreaRect)
        {
            this.AreaRect = AreaRect;
        }
        public void Draw(SKCanvas g)
        {
            // With no key points, only the baseline along the display bottom is drawn.
            if (Model.KeyPoints.Length == 0)
            {
                // デフォルトライン
                using (var p = new SKPaint() { Style = SKPaintStyle.Stroke, Color = AreaColor, StrokeWidth = 2 })
                {
                    g.DrawLine(AreaRect.Left, AreaRect.Bottom, AreaRect.Right, AreaRect.Bottom, p);
                }
                return;
            }

            // The first key point's level is extended flat to the left edge and the last one's to
            // the right edge, so the curve spans the whole area.
            var cur = ToDisplayPoint(Model.KeyPoints[0]);
            using (var p = new SKPaint() { Style = SKPaintStyle.Stroke, Color = AreaColor, StrokeWidth = 2 })
            {
                // 始点
                g.DrawLine(AreaRect.Left, cur.Y, cur.X, cur.Y, p);

                // 折れ線
                for (int i = 1; i < Model.KeyPoints.Length; i++)
                {
                    var next = ToDisplayPoint(Model.KeyPoints[i]);
                    g.DrawLine(cur.X, cur.Y, next.X, next.Y, p);
                    cur = next;
                }

                // 終点
                g.DrawLine(cur.X, cur.Y, AreaRect.Right, cur.Y, p);

                // The baseline along the display bottom is drawn whether or not there are key
                // points.
                g.DrawLine(AreaRect.Left, AreaRect.Bottom, AreaRect.Right, AreaRect.Bottom, p);
            }

            // キーポイント矩形
            for (int i = 0; i < Model.KeyPoints.Length; i++)
            {
                // The point chosen by Pick is outlined in ActiveColor and the others in AreaColor.
                using (var p = new SKPaint() { Style = SKPaintStyle.Stroke, Color = i == KeyPoint ? ActiveColor : AreaColor, StrokeWidth = 2 })
                {
                    var point = ToDisplayPoint(Model.KeyPoints[i]);
                    // Draws a 4×4 square centred on the point.
                    g.DrawRect(point.X - 2, point.Y - 2, 4, 4, p);
                }
            }
        }

        /// <summary>
        /// 指定座標にキーポイント追加
        /// </summary>
        /// <param name="Point"></param>
        public void AddKeyPoint(SKPoint Point)
        {
            // The test is half-open, so a click exactly on the right or bottom edge is ignored.
            if (Point.X < AreaRect.Left || AreaRect.Right <= Point.X || Point.Y < AreaRect.Top || AreaRect.Bottom <= Point.Y)
            {
                // 指定範囲内にないのでスルー
                return;
            }

            PointF point = ToModelPoint(Point);
            Model.AddPoint(point);
        }

        /// <summary>
        /// 指定座標が操作対象キーポイントを指しているかを判定
        /// </summary>
        /// <param name="Point"></param>
        /// <param name="isPoint">キーポイントを指しているならtrue</param>
        public void Pick(Point Point, out bool isPoint)
        {
            // The selection is cleared first, so a click that hits nothing leaves no point
            // selected, and on overlap the lowest index wins.
            KeyPoint = -1;
            isPoint = false;
            for (int i = 0; i < Model.KeyPoints.Length; i++)
            {
                SKPoint chk = ToDisplayPoint(Model.KeyPoints[i]);

                // A hit is any point strictly within 10 pixels on both axes: for a point shown at
                // (100,50), a click at (109,41) hits and one at (110,50) misses.
                if (System.Math.Abs(Point.X - chk.X) < 10 && System.Math.Abs(Point.Y - chk.Y) < 10)
                {
                    KeyPoint = i;
                    // IsMoving is set only on a hit and cleared only by Up, and Drag needs it to
                    // be set.
                    IsMoving = isPoint = true;
                    return;
                }
            }
        }

        /// <summary>
        /// ドラッグ中。Pickしたキーポイントが移動する
        /// </summary>
        /// <param name="Point"></param>
        public void Drag(SKPoint Point)
        {
            if (!IsMoving || KeyPoint < 0 || KeyPoint >= Model.KeyPoints.Length)
            {
                return;
            }

            // The drag position is converted to model units, then limited as in the X and Y
            // setters: X between the neighbours, Y within the model area's Top to Bottom.
            var point = ToModelPoint(Point);
            float left = Model.AreaRect.Left;
            float right = Model.AreaRect.Right;
            if (KeyPoint > 0)
            {
                left = Model.KeyPoints[KeyPoint - 1].X;
            }

            if (KeyPoint < Model.KeyPoints.Length - 1)
            {
                right = Model.KeyPoints[KeyPoint + 1].X;
            }

            float x = point.X;
            float y = point.Y;

            Mathematics.MathUtils.PutToRange(ref x, left, right);
            Mathematics.MathUtils.PutToRange(ref y, Model.AreaRect.Top, Model.AreaRect.Bottom);

            Model.KeyPoints[KeyPoint].X = x;
            Model.KeyPoints[KeyPoint].Y = y;
        }

        /// <summary>
        /// Ends tracking but keeps KeyPoint, so X, Y and DeletePoint still act on the last picked
        /// point.
        /// </summary>
        public void Up(SKPoint Point)
        {
            IsMoving = false;
        }

        /// <summary>
        /// 選択中のキーポイント削除
        /// </summary>
        /// <param name="Point"></param>
        public void DeletePoint(PointF Point)
        {
            if (KeyPoint < 0 || KeyPoint >= Model.KeyPoints.Length)
            {
                return;
            }

            // Builds an array one shorter without the selected entry: with four points and
            // KeyPoint 1, entries 0, 2 and 3 land at 0, 1 and 2.
            PointF[] temp = new PointF[Model.KeyPoints.Length - 1];
            for (int i = 0; i < KeyPoint; i++)
            {
                temp[i] = Model.KeyPoints[i];
            }

            for (int i = KeyPoint + 1; i < Model.KeyPoints.Length; i++)
            {
                temp[i - 1] = Model.KeyPoints[i];
            }

            Model.ApplyKeyPoints(temp);
            // Clearing the index means a second delete needs another Pick.
            KeyPoint = -1;
        }

        private SKPoint ToDisplayPoint(PointF Point)
        {
            // Scales linearly: with the model's left edge at 0 and width 10, and the display's
            // left edge at 20 and width 200, X = 5 gives a ratio of 0.5 and a display x of 120.
            float xrap = (float)(Point.X - Model.AreaRect.Left) / Model.AreaRect.Width;
            float x = this.AreaRect.Left + (this.AreaRect.Width * xrap);

            // The Y ratio is inverted: with the model's Top at 0 and height 1, and the display's
            // Top at 10 and height 100, Y = 0.25 gives 0.75 and a display y of 85.
            xrap = 1 - (float)(Point.Y - Model.AreaRect.Top) / Model.AreaRect.Height;
            float y = this.AreaRect.Top + (this.AreaRect.Height * xrap);

            return new SKPoint(x, y);
        }

        /// <summary>
        /// 描画用の座標をモデルの座標値に変換
        /// </summary>
        /// <param name="Point"></param>
        /// <returns></returns>
        private PointF ToModelPoint(SKPoint Point)
        {
            // This is the exact inverse of ToDisplayPoint, so the display point (120, 85) maps
            // back to (5, 0.25) in the example above.
            float xrap = (Point.X - this.AreaRect.Left) / this.AreaRect.Width;
            float x = Model.AreaRect.Left + (Model.AreaRect.Width * xrap);

            xrap = 1 - (Point.Y - this.AreaRect.Top) / this.AreaRect.Height;
            float y = Model.AreaRect.Top + (Model.AreaRect.Height * xrap);
            return new PointF(x, y);
        }

        #endregion
    }
}
