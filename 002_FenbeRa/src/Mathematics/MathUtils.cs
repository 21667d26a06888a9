/*
 * Provides stateless static helpers for numbers and 2D geometry: clamping and range tests, integer
 * and floating modulo, interpolation, editing decimal digits of an int, vector lengths and
 * normalization, distances from points to lines, segments and cubic Bezier curves, angles, and
 * rotations. The overloads cover System.Drawing.PointF, Avalonia Point/Vector/Rect, SkiaSharp
 * SKPoint and raw coordinates, and most struct overloads unpack their arguments and forward to a
 * scalar version. Higher-level routines build on lower ones: segment and Bezier distance use
 * IsLeft and DistPow2, the signed angle uses GetAngle plus IsLeft, and the digit helpers use
 * GetDigit and DigitsCount. Methods taking ref parameters change the caller's variable in place,
 * while the others return new values.
 */
using Avalonia;
using Avalonia.Media.TextFormatting;
using System;
using System.Linq;

namespace FenbeRa.Mathematics
{
    /// <summary>
    /// Holds only static members and constants, and the constructor is empty, so an instance
    /// carries no state.
    /// </summary>
    public class MathUtils
    {
        public const float Epsilon = 0.0001f;
        public const int Million = 1000000;

        public MathUtils()
        {

        }

        /// <summary>引数で与えたdouble型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref double what, double low, double high)
        {
            // The lower bound is applied before the upper bound, so when low exceeds high the
            // result is high: what 7, low 10, high 5 first becomes 10 and then 5.
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }
        /// <summary>引数で与えたfloat型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref float what, float low, float high)
        {
            // Same check order as the double overload, so high wins when the bounds are reversed.
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }
        /// <summary>引数で与えたint型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref int what, int low, int high)
        {
            // Integer form of the same clamp; for example what -3, low 0, high 9 becomes 0, and 12
            // becomes 9.
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }

        /// <summary>引数で与えたushort型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref ushort what, ushort low, ushort high)
        {
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }
        /// <summary>引数で与えたuint型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref uint what, uint low, uint high)
        {
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }
        /// <summary>引数で与えたlong型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref long what, long low, long high)
        {
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }
        /// <summary>引数で与えたulong型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref ulong what, ulong low, ulong high)
        {
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }

        /// <summary>引数で与えたbyte型のwhatを最大値及び最小値でまとめる</summary>
        public static void PutToRange(ref byte what, byte low, byte high)
        {
            if (what < low)
            {
                what = low;
            }

            if (high < what)
            {
                what = high;
            }
        }

        /// <summary>最小値と最大値(共に含む)の範囲が入ってるか（int型）を返します</summary>
        public static bool IsInRange(int what, int min, int max)
        {
            // Both bounds are inclusive, so IsInRange(5, 5, 10) and IsInRange(10, 5, 10) are both
            // true; when min is greater than max, no value passes.
            return min <= what &&
                   what <= max;
        }

        /// <summary>最小値と最大値[以上]の範囲が入ってるか（float型）を返します</summary>
        public static bool IsInRange(float what, float min, float max)
        {
            return min <= what &
                   what <= max;
        }

        /// <summary>最小値と最大値[以上]の範囲が入ってるか（double型）を返します</summary>
        public static bool IsInRange(double what, double min, double max)
        {
            return min <= what &&
                   what <= max;
        }

        /// <summary>valがcompareより大きい場合のみcompareをセット</summary>
        public static void SetToMin(ref double val, double compare)
        {
            // Lowers val to compare only when val is larger, so compare acts as an upper cap: val
            // 8 with compare 5 becomes 5, while val 3 is left unchanged.
            if (val > compare)
            {
                val = compare;
            }
        }
        /// <summary>valがcompareより小さい場合のみcompareをセット</summary>
        public static void SetToMax(ref double val, double compare)
        {
            // Raises val to compare only when val is smaller, so compare acts as a floor: val 3
            // with compare 5 becomes 5.
            if (val < compare)
            {

                val = compare;
            }
        }

        /// <summary>最大公約数を計算</summary>
        public static int GreatestCommonFactor(int a, int b)
        {
            // Euclid's algorithm, where each pass replaces (a, b) with (b, a % b) until b is 0.
            // Tracing 12 and 18 gives (18, 12), then (12, 6), then (6, 0), which returns 6. If a
            // is smaller than b, the first pass only swaps them, and a b of 0 returns a unchanged.
            while (b != 0)
            {
                int t = b;
                b = a % b;
                a = t;
            }

            return a;
        }

        //最小公倍数を計算
        public static int LeastCommonMultiple(int a, int b)
        {
            // Dividing a by the common factor before multiplying by b keeps the intermediate value
            // small: for 4 and 6 the factor is 2, so the result is 4 / 2 * 6 = 12.
            return (a / GreatestCommonFactor(a, b)) * b;
        }

        /// <summary>与えた2つの変数を交換</summary>
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            // The value is held in tmp before lhs is overwritten; the method works for any T
            // because both arguments are passed by reference.
            T tmp = lhs;
            lhs = rhs;
            rhs = tmp;
        }

        /// <summary>負の値でも常に0以上の値を返す剰余</summary>
        public static int SafeModulo(int whatToModulo, int modulo)
        {
            // Positive inputs use %, and zero or negative inputs count back from modulo. With
            // modulo 3: 7 gives 1; -7 gives (3 - 1) % 3 = 2; -6 gives (3 - 0) % 3 = 0; and 0 takes
            // the second branch and yields 3 % 3 = 0. This assumes a positive modulo.
            return (whatToModulo > 0) 
                ? whatToModulo % modulo
                : ((modulo - Math.Abs(whatToModulo) % modulo) % modulo);
        }

        /// <summary>小数点数のmod数、whatをmodで与えられた値で余りを取る</summary>
        public static float FloatModulo(float whatToModulo, float modulo)
        {
            int quotient = 0;
            if (0 <= whatToModulo)
            {
                // For non-negative input, the int cast truncates the quotient, which equals the
                // floor here: 7.5 mod 2 gives quotient 3 and remainder 7.5 - 6 = 1.5.
                quotient = (int)(whatToModulo / modulo);
                return whatToModulo - (quotient * modulo);
            }
            // Negative input is reduced by its magnitude, and the remainder is then subtracted
            // from modulo: -7.5 mod 2 uses 7.5, giving quotient 3, remainder 1.5, and a result of
            // 2 - 1.5 = 0.5.
            whatToModulo = Math.Abs(whatToModulo);
            quotient = (int)(whatToModulo / modulo);
            return modulo - (whatToModulo - (quotient * modulo));
        }

        /// <summary>小数点数のmod数、whatをmodで与えられた値で余りを取る（より正確？）</summary>
        public static float FloatModulo2(float whatToModulo, float modulo)
        {
            if (0f <= whatToModulo)
            {
                // The non-negative case matches FloatModulo: the quotient is truncated to an int
                // and its multiple is subtracted.
                return whatToModulo - ((int)(whatToModulo / modulo) * modulo);
            }
            // For negative input, the int cast truncates toward zero, so quotient times modulo is
            // at or above whatToModulo. For -7.5 mod 2, (int)(-3.75) is -3, and 2 - (-6 + 7.5) =
            // 0.5. For -1 mod 3, the quotient is 0, and the result is 3 - 1 = 2.
            return modulo - (((int)(whatToModulo / modulo) * modulo) - whatToModulo);
        }

        /// <summary>小数点部分のmod数、0.0f以上1.0f未満の値を返す</summary>
        public static float FloatModulo(float f)
        {
            int floored;
            // The cast truncates toward zero, so a negative f has floored one step above its
            // floor. That is why the negative branch adds one more than -floored: -1.25 gives
            // floored -1 and f becomes -1.25 + 2 = 0.75, while 2.75 gives 2.75 - 2 = 0.75.
            floored = (int)f;
            if (f < 0f)
                f += -floored + 1;
            else
                f -= floored;
            return f;
        }

        /// <summary>小数点数のmod数、whatをmodで与えられた値で余りを取る</summary>
        public static double DoubleModulo(double whatToModulo, double modulo)
        {
            int quotient = 0;
            if (0 <= whatToModulo)
            {
                // Double counterpart of FloatModulo with the same two branches; the quotient is
                // held in an int, as in the float version.
                quotient = (int)(whatToModulo / modulo);
                return whatToModulo - (quotient * modulo);
            }

            whatToModulo = Math.Abs(whatToModulo);
            quotient = (int)(whatToModulo / modulo);
            // Negative input is handled by magnitude: -7.5 mod 2 gives 2 - 1.5 = 0.5.
            return modulo - (whatToModulo - (quotient * modulo));
        }

        /// <summary>線形補間を行う</summary>
        public static float LinearInterpolation(float p1, float p2, float t)
        {
            // t 0 returns p1 and t 1 returns p2, while values outside 0..1 extrapolate: p1 10, p2
            // 20, t 0.25 gives 12.5, and t 1.5 gives 25.
            return p1 + (t * (p2 - p1));
        }

        /// <summary>線形補間を行う</summary>
        public static double LinearInterpolation(double p1, double p2, double t)
        {
            // Double form; the same formula as the float overload.
            return p1 + (t * (p2 - p1));
        }

        /// <summary>線形補間を行う</summary>
        public static System.Drawing.PointF LinearInterpolation(System.Drawing.PointF p1, System.Drawing.PointF p2, float t)
        {
            // Interpolates each axis independently, so t 0.5 between (0,0) and (4,2) gives (2,1).
            return new System.Drawing.PointF(
                p1.X + t * (p2.X - p1.X),
                p1.Y + t * (p2.Y - p1.Y));
        }

        /// <summary>逆線形補間を行う</summary>
        public static double InvLinearInterpolation(double p1, double p2, double t)
        {
            // A zero-width span returns 0 rather than dividing by zero. Otherwise the result is
            // the fraction of the way t lies from p1 to p2: p1 10, p2 20, t 15 gives 0.5, and t 25
            // gives 1.5.
            if (p2 - p1 == 0)
            {
                return 0d;
            }
            return (t - p1) / (p2 - p1);
        }

        /// <summary>線形補間を行う</summary>
        public static int LinearInterpolation(int p1, int p2, int t, int whole)
        {
            // Multiplying by t before dividing by whole keeps the precision until the final
            // integer division, which truncates: p1 10, p2 20, t 1, whole 3 gives 10 + 10 / 3 =
            // 13. whole must not be zero.
            return p1 + (t * (p2 - p1) / whole);
        }

        ///<summary>長方形を補間する</summary>
        public static Point LinearInterpolation(Rect rect, Point point)
        {
            // Maps a point in normalized 0..1 coordinates onto the rectangle. A rect at (10,20) of
            // size 100x50 with point (0.5, 0.2) gives (60, 30).
            return new Point(
                LinearInterpolation(rect.Left, rect.Right, point.X),
                LinearInterpolation(rect.Top, rect.Bottom, point.Y));
        }

        /// <summary>逆線形補間する</summary>
        public static Point InvLinearInterpolation(Rect rect, Point point)
        {
            // Inverse of the rectangle mapping, so (60, 30) in that same rect gives back (0.5,
            // 0.2). An axis of zero width or height yields 0 for that coordinate.
            return new Point(
                InvLinearInterpolation(rect.Left, rect.Right, point.X),
                InvLinearInterpolation(rect.Top, rect.Bottom, point.Y));
        }

        //-------------------------------------------------------------------

        /// <summary>指定した座標を、指定した角度[Rad]だけ回転させた座標を返す</summary>
        public static SkiaSharp.SKPoint RotatePointCW(double angleInRad, SkiaSharp.SKPoint p)
        {
            // This matrix is Rotate's with the angle negated, so it turns points the opposite way
            // to Rotate for the same angle: π/2 takes (1,0) to about (0,-1).
            float c = (float)Math.Cos(angleInRad);
            float s = (float)Math.Sin(angleInRad);

            return new SkiaSharp.SKPoint(
                + p.X * c + p.Y * s,
                - p.X * s + p.Y * c);
        }

        /// <summary>指定した座標を、指定した角度[Rad]だけ回転させた座標を返す</summary>
        public static SkiaSharp.SKPoint RotatePointCWAroundPt(double angleInRad, SkiaSharp.SKPoint p, SkiaSharp.SKPoint rotCenter)
        {
            float c = (float)Math.Cos(angleInRad);
            float s = (float)Math.Sin(angleInRad);

            // p is a by-value parameter, so shifting it relative to rotCenter changes only the
            // local copy before the same rotation is applied and rotCenter is added back.
            p.X -= rotCenter.X;
            p.Y -= rotCenter.Y;

            return new SkiaSharp.SKPoint(
                rotCenter.X + p.X * c + p.Y * s,
                rotCenter.Y - p.X * s + p.Y * c);
        }

        /// <summary>角度[Deg]をラジアンの正式な角度に変換する</summary>
        public static double DegToRad(double angleInDeg)
        {
            // 180 degrees gives π and 90 gives π/2.
            return angleInDeg / 180d * Math.PI;
        }

        /// <summary>ラジアンの正式な角度を角度[Deg]に変換する</summary>
        public static double RadToDeg(double angleInRad)
        {
            // π gives 180 and π/2 gives 90.
            return angleInRad / Math.PI * 180d;
        }

        //-------------------------------------------------------------------

        /// <summary>数値を文字列にした場合,桁数を弾き出す</summary>
        public static int DigitsCount(int num)
        {
            // Negative numbers are counted by their magnitude, so -345 has 3 digits.
            if (num < 0)
            {
                num *= -1;
            }

            // test moves through 10, 100, 1000 until it exceeds num. So 999 returns 3 and 1000
            // returns 4, and 0 returns 1 because the loop never runs.
            int currentDigit = 1;
            int test = 10;
            while (test <= num)
            {
                test *= 10;
                currentDigit++;
            }

            return currentDigit;
        }

        /// <summary>指定の桁数が何かを弾きだす</summary>
        public static int GetDigit(int num, int digitIndex)
        {
            // digitIndex 0 is the ones place, so radixPx becomes 10 raised to digitIndex.
            int radixPx = 1;
            for (int i = 0; i < digitIndex; i++)
            {
                radixPx *= 10;
            }

            // Tracing 4729 at index 2: 4729 / 100 = 47, removing the tens leaves 7, and the scale
            // up and back down returns 7. A negative num yields a negative digit because C#
            // division truncates toward zero.
            int tmp = num;
            tmp /= radixPx;
            tmp -= (tmp / 10 * 10);
            tmp *= radixPx;

            for (int i = 0; i < digitIndex; i++)
            {
                tmp /= 10;
            }

            return tmp;
        }

        /// <summary>対象の桁にセットする: SetTo..(ref What...)</summary>
        public static void SetDigit(ref int num, int digit, int digitIndex)
        {
            // Swaps one digit by subtracting the old digit's place value and adding the new one:
            // num 4729, digit 5, index 2 removes 700 and adds 500, giving 4529.
            int currentDigit = GetDigit(num, digitIndex);

            // Both the new and old digits are scaled to the place value of digitIndex before the
            // subtraction.
            for (int i = 0; i < digitIndex; i++)
            {
                digit *= 10;
                currentDigit *= 10;
            }

            num = num - currentDigit + digit;
        }

        /// <summary>引数digitIndex未満の桁は残し, 引数digitIndex以上の桁をまとめてdigitIndex桁目にする(要は引数の桁は消す)</summary>
        public static void RemDigit(ref int num, int digitIndex)
        {
            //引数桁未満
            int digitsAlowDigitIndex = 0;
            // GetDigit returns the digit's own value from 0 to 9, not its place value, so this
            // sums the digit values below digitIndex.
            for (int i = 0; i < digitIndex; i++)
            {
                digitsAlowDigitIndex += GetDigit(num, i);
            }

            //引数桁以上
            int digit01 = 0;
            // The digit count bounds the loop that sums the digit values above digitIndex; the
            // digit at digitIndex itself is skipped.
            int digitCount = DigitsCount(num);

            for (int i = digitIndex + 1; i < digitCount; i++)
            {
                digit01 += GetDigit(num, i);
            }

            // The sum of the higher digits is divided by ten with integer division before being
            // added to the lower sum.
            num = digitsAlowDigitIndex + (digit01 / 10);
        }

        /// <summary>num値がmin値以上かつmax値以下になるように桁単位で整える</summary>
        public static void PutToDigitRange(ref int num, int min, int max)
        {
            // Adjusts num digit by digit instead of clamping it: first it matches the digit count
            // of min or max, and then it raises or lowers individual digits from the most
            // significant one down.
            int currentDigitsCount = DigitsCount(num);
            int i, j, tableNum, maxDigitsCount, minDigitCount;
            int num0, min0, num1, max1;

            minDigitCount = DigitsCount(min);
            maxDigitsCount = DigitsCount(max);

            //桁数不足してるとき, minの桁と同じにする
            if (num < min)
            {
                // Appends zeros until num has as many digits as min: num 1 with min 120 becomes
                // 100.
                for (; currentDigitsCount < minDigitCount; currentDigitsCount++)
                {
                    num *= 10;
                }

                //引数の桁から0桁まで
                i = currentDigitsCount - 1;
                // Walks from the top digit down, and stops as soon as num reaches min or the
                // digits run out.
                while ((num < min) && (0 <= i))
                {
                    num0 = GetDigit(num, i);
                    min0 = GetDigit(min, i);

                    tableNum = i;
                    // Scales both digits to the place value of position i so they can be swapped
                    // directly within num.
                    for (j = 0; j < tableNum; j++)
                    {
                        num0 *= 10;
                        min0 *= 10;
                    }

                    // Only digits below min's are raised: in 100 against 120, the hundreds digits
                    // match and the tens digit 0 is raised to 2, giving 120, which ends the loop.
                    if (num0 < min0)
                    {
                        num = num - num0 + min0;
                    }

                    i--;
                }
            }

            //桁数オーバーしてるとき, maxの桁と同じにする
            if ((num < max) == false)
            {
                // This branch runs when num is at or above max, including num equal to max, which
                // it leaves unchanged. currentDigitsCount may already have been increased by the
                // min branch. Trailing digits are dropped until the counts match: num 3000 with
                // max 250 becomes 300.
                for (; maxDigitsCount < currentDigitsCount; currentDigitsCount--)
                {
                    num /= 10;
                }

                //引数の桁から0桁まで
                i = currentDigitsCount - 1;
                // Lowers each digit that exceeds max's in the same position, working from the top:
                // 300 against 250 drops the hundreds digit to 2, giving 200, and the loop stops
                // once num is no longer above max.
                while ((max < num) && (0 <= i))
                {
                    num1 = GetDigit(num, i);
                    max1 = GetDigit(max, i);

                    tableNum = i;
                    for (j = 0; j < tableNum; j++)
                    {
                        num1 *= 10;
                        max1 *= 10;
                    }

                    if (max1 < num1)
                    {
                        num = num - num1 + max1;
                    }

                    i--;
                }
            }
        }

        //-------------------------------------------------------------------

        /// <summary>与えた値の中で最も大きい値を返す</summary>
        public static float Max(params float[] values)
        {
            // Enumerable.Max throws InvalidOperationException when no values are passed.
            return values.Max();
        }

        /// <summary>与えた値の中で最も小さい値を返す</summary>
        public static float Min(params float[] values)
        {
            // Enumerable.Min also throws InvalidOperationException when no values are passed.
            return values.Min();
        }

        /// <summary>ベクトルの長さを返す</summary>
        public static float GetLength(System.Drawing.PointF v)
            => MathF.Sqrt((v.X * v.X) + (v.Y * v.Y));
        /// <summary>ベクトルの長さを返す</summary>
        public static double GetLength(Avalonia.Vector v)
            => Math.Sqrt((v.X * v.X) + (v.Y * v.Y));
        /// <summary>ベクトルの長さを返す</summary>
        public static float GetLength(float vx, float vy)
            => MathF.Sqrt((vx * vx) + (vy * vy));

        /// <summary>ベクトルの長さを返す</summary>
        public static double GetLength(double vx, double vy)
            => Math.Sqrt((vx * vx) + (vy * vy));

        /// <summary>2点間の距離を返す</summary>
        public static float GetLength(float x1, float y1, float x2, float y2)
            => MathF.Sqrt(DistPow2(x1, y1, x2, y2));

        /// <summary>2点間の距離を返す</summary>
        public static float GetLength(Avalonia.Point pt1, Avalonia.Point pt2)
            => MathF.Sqrt((float)DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y));

        /// <summary>2点間のベクトルを返す</summary>
        public static System.Drawing.PointF GetVector(System.Drawing.PointF pt1, System.Drawing.PointF pt2)
            => new (pt2.X - pt1.X, pt2.Y - pt1.Y);

        /// <summary>2点間のベクトルを返す</summary>
        public static Avalonia.Point GetVector(Avalonia.Point pt1, Avalonia.Point pt2)
            => new(pt2.X - pt1.X, pt2.Y - pt1.Y);

        /// <summary>ベクトルの正規化を行う</summary>
        public static System.Drawing.PointF GetNormalizedVector(float vecX, float vecY)
            => GetNormalizedVector(new System.Drawing.PointF(vecX, vecY));
        /// <summary>ベクトルの正規化を行う</summary>
        public static System.Drawing.PointF GetNormalizedVector(System.Drawing.PointF vec)
        {
            // A zero-length vector returns (0,0) instead of dividing by zero. Otherwise each
            // component is divided by the length: (3,4) has length 5 and becomes (0.6, 0.8).
            float length = GetLength(vec.X, vec.Y);
            if (length == 0f) return new System.Drawing.PointF(0f, 0f);
            return new System.Drawing.PointF(vec.X / length, vec.Y / length);
        }

        /// <summary>Vecの長さが与えたLengthと同じになるように拡大する</summary>
        public static Avalonia.Point GetVectorWithLength(Avalonia.Point vec, double length)
        {
            // Scales by length / justLength: (3,4) with length 10 becomes (6,8). A zero vector
            // returns (0,0), and a negative length reverses the direction.
            double justLength = GetLength(vec.X, vec.Y);
            if (justLength == 0) return new Avalonia.Point(0d, 0d);
            return new Avalonia.Point(vec.X * length / justLength, vec.Y * length / justLength);
        }

        /// <summary>ベクトルの正規化を行う</summary>
        public static Avalonia.Point GetNormalizedVector(Avalonia.Point vec)
        {
            // Avalonia form of normalization with the same zero-length rule.
            double length = GetLength(vec.X, vec.Y);
            if (length == 0) return new Avalonia.Point(0d, 0d);
            return new Avalonia.Point(vec.X / length, vec.Y / length);
        }

        /// <summary>ベクトルの垂直ベクトルを返す</summary>
        public static System.Drawing.PointF GetPerpendicular(System.Drawing.PointF vec)
            => new System.Drawing.PointF(-vec.Y, vec.X);

        /// <summary>2点間の距離を返す</summary>
        public static float Dist(System.Drawing.PointF pt1, System.Drawing.PointF pt2)
            => MathF.Sqrt(DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y));
        /// <summary>2点間の距離を返す</summary>
        public static float Dist(float x1, float y1, float x2, float y2)
            => MathF.Sqrt(DistPow2(x1, y1, x2, y2));
        /// <summary>2点間の距離(2乗)を返す</summary>
        public static float DistPow2(System.Drawing.PointF pt1, System.Drawing.PointF pt2)
            => DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y);
        /// <summary>2点間の距離(2乗)を返す</summary>
        public static double DistPow2(Avalonia.Point pt1, Avalonia.Point pt2)
            => DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y);

        /// <summary>2点間の距離(2乗)を返す</summary>
        public static float DistPow2(float x1, float y1, float x2, float y2)
            => ((x2 - x1) * (x2 - x1)) + ((y2 - y1) * (y2 - y1));
        /// <summary>2点間の距離(2乗)を返す</summary>
        public static double DistPow2(double x1, double y1, double x2, double y2)
            => ((x2 - x1) * (x2 - x1)) + ((y2 - y1) * (y2 - y1));

        /// <summary>点0と直線(p1, p2)の距離(2乗)を返す</summary>
        public static float DistPow2(System.Drawing.PointF pt1, System.Drawing.PointF pt2, System.Drawing.PointF pt0)
            => DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y, pt0.X, pt0.Y);
        /// <summary>点0と直線(p1, p2)の距離(2乗)を返す</summary>
        public static double DistPow2(Avalonia.Point pt1, Avalonia.Point pt2, Avalonia.Point pt0)
            => DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y, pt0.X, pt0.Y);

        /// <summary>点pt0と、2点(pt1, pt2)を通る直線との距離を返す。
        /// pt1とpt2が同じ座標の場合は0を返す</summary>
        public static double Dist(Avalonia.Point pt1, Avalonia.Point pt2, Avalonia.Point pt0)
            => Math.Sqrt(DistPow2(pt1.X, pt1.Y, pt2.X, pt2.Y, pt0.X, pt0.Y));

        /// <summary>点(x0, y0)と直線(x1, y1, x2, y2)の距離(2乗)を返す</summary>
        public static float DistPow2(float x1, float y1, float x2, float y2, float x0, float y0)
        {
            // v is the cross product of the line direction with the offset from pt0 to pt1, so v
            // squared divided by the squared direction length is the squared perpendicular
            // distance to the infinite line. For the line (0,0)-(2,0) and point (1,3), x is 2, v
            // is -6, and length is 4, so 36 / 4 = 9, which is a distance of 3.
            float x = x2 - x1;
            float y = y2 - y1;
            float v = (x * (y1 - y0)) - (y * (x1 - x0));
            float length = (x * x) + (y * y);
            // When both line points coincide, the result is 0 wherever pt0 lies.
            if (length == 0) return 0f;
            return (v * v) / length;
        }
        /// <summary>点(x0, y0)と直線(x1, y1, x2, y2)の距離(2乗)を返す</summary>
        public static double DistPow2(double x1, double y1, double x2, double y2, double x0, double y0)
        {
            // Double version of the same cross-product formula, with the same zero-length rule.
            double x = x2 - x1;
            double y = y2 - y1;
            double v = (x * (y1 - y0)) - (y * (x1 - x0));
            double length = (x * x) + (y * y);
            if (length == 0) return 0;
            return (v * v) / length;
        }

        /// <summary>線分lp1-lp2と点lp1から見た点pによる外積が正か(点pが左側にあるか)を返す</summary>
        public static bool IsLeft(System.Drawing.PointF lp1, System.Drawing.PointF lp2, System.Drawing.PointF p)
            => IsLeft(lp1.X, lp1.Y, lp2.X, lp2.Y, p.X, p.Y);

        /// <summary>線分lp1-lp2と点lp1から見た点p = (px, py)による外積が正か(点pが左側にあるか)を返す</summary>
        public static bool IsLeft(float lp1x, float lp1y, float lp2x, float lp2y, float px, float py)
            => 0f < ((lp2x - lp1x) * (py - lp1y)) - ((lp2y - lp1y) * (px - lp1x));

        /// <summary>線分lp1-lp2と点lp1から見た点p = (px, py)による外積が正か(点pが左側にあるか)を返す</summary>
        public static bool IsLeft(double lp1x, double lp1y, double lp2x, double lp2y, double px, double py)
            => 0d < ((lp2x - lp1x) * (py - lp1y)) - ((lp2y - lp1y) * (px - lp1x));

        /// <summary>rect内にpointが含まれるかを返す</summary>
        public static bool Contains(Avalonia.Rect rect, System.Drawing.PointF point)
            => rect.Left <= point.X & point.X <= rect.Right
            && rect.Top <= point.Y && point.Y <= rect.Bottom;

        /// <summary>rect内に点(ptX, ptY)が含まれるかを返す</summary>
        public static bool Contains(Avalonia.Rect rect, float ptX, float ptY)
            => rect.Left <= ptX && ptX <= rect.Right
            && rect.Top <= ptY && ptY <= rect.Bottom;

        /// <summary>線分lp1-lp2と点pの距離(2乗)を返す</summary>
        public static float DistFromLinePow2(float lp1x, float lp1y, float lp2x, float lp2y, float px, float py)
        {
            // Each lineplus90 point is its endpoint shifted by (dy, -dx), which is perpendicular
            // to the segment. IsLeft against that perpendicular reduces to the dot product of the
            // segment direction with p minus the endpoint being positive, which means p lies past
            // that endpoint toward lp2.
            var lp1plus90X = lp1x + lp2y - lp1y;
            var lp1plus90Y = lp1y - lp2x + lp1x;
            var lp2plus90X = lp2x + lp2y - lp1y;
            var lp2plus90Y = lp2y - lp2x + lp1x;

            // If p lies past lp1 toward lp2, it is then checked against lp2. Otherwise p lies
            // before lp1, and the nearest point is lp1 itself.
            if (IsLeft(lp1x, lp1y, lp1plus90X, lp1plus90Y, px, py))
            {
                // Past lp2 as well means the nearest point is lp2; between the two perpendiculars,
                // the perpendicular distance applies. For lp1 (0,0), lp2 (2,0), p (3,1), p is past
                // both, so the result is the squared distance to lp2, which is 2.
                if (IsLeft(lp2x, lp2y, lp2plus90X, lp2plus90Y, px, py))
                    return DistPow2(lp2x, lp2y, px, py);
                else
                    return DistPow2(lp1x, lp1y, lp2x, lp2y, px, py);
            }

            // This is also reached when lp1 and lp2 coincide, because the perpendicular test then
            // gives 0 and fails.
            return DistPow2(lp1x, lp1y, px, py);
        }

        /// <summary>線分lp1-lp2と点pの距離(2乗)を返す</summary>
        public static float DistFromLinePow2(System.Drawing.PointF lp1, System.Drawing.PointF lp2, System.Drawing.PointF p)
            => DistFromLinePow2(lp1.X, lp1.Y, lp2.X, lp2.Y, p.X, p.Y);

        /// <summary>ベジエ曲線と点(x, y)の距離(2乗)を返す</summary>
        public static float DistFromLinePow2(float p1x, float p1y, float p2x, float p2y, float p3x, float p3y, float p4x, float p4y, float x, float y, int density)
            => BezierDistPow2(p1x, p1y, p2x, p2y, p3x, p3y, p4x, p4y, x, y, density);

        /// <summary>ベジエ曲線上の点pへの距離(2乗)を返す</summary>
        public static float BezierDistPow2(float p1x, float p1y, float p2x, float p2y, float p3x, float p3y, float p4x, float p4y, float x, float y, int density)
        {
            // The large starting value is returned unchanged when density is zero or negative,
            // because the loop then never runs.
            const float INFINITY = 1.0E+09F;
            float min = INFINITY;
            for (int t = 1; t <= density; t++)
            {
                // The curve is split into density chords. Its weights put p1 at t 1 and p4 at t 0,
                // which is the reverse of GetPointOnBezierCurve's f, but the sampled points lie on
                // the same curve.
                float t0 = (float)(t - 1) / (float)density;
                float t1 = (float)(t - 0) / (float)density;
                float cx0 = (t0 * t0 * t0 * p1x) + (t0 * t0 * (1 - t0) * p2x * 3) + (t0 * (1 - t0) * (1 - t0) * p3x * 3) + ((1 - t0) * (1 - t0) * (1 - t0) * p4x);
                float cy0 = (t0 * t0 * t0 * p1y) + (t0 * t0 * (1 - t0) * p2y * 3) + (t0 * (1 - t0) * (1 - t0) * p3y * 3) + ((1 - t0) * (1 - t0) * (1 - t0) * p4y);
                float cx1 = (t1 * t1 * t1 * p1x) + (t1 * t1 * (1 - t1) * p2x * 3) + (t1 * (1 - t1) * (1 - t1) * p3x * 3) + ((1 - t1) * (1 - t1) * (1 - t1) * p4x);
                float cy1 = (t1 * t1 * t1 * p1y) + (t1 * t1 * (1 - t1) * p2y * 3) + (t1 * (1 - t1) * (1 - t1) * p3y * 3) + ((1 - t1) * (1 - t1) * (1 - t1) * p4y);

                float dist;

                // The second point is cx0 shifted by (-dy, dx), which is perpendicular to the
                // chord but turned the opposite way from DistFromLinePow2. So true here means p
                // lies before cx0, and the distance to cx0 is used.
                if (IsLeft(cx0, cy0, cx0 + cy0 - cy1, cy0 + cx1 - cx0, x, y))
                {
                    dist = DistPow2(cx0, cy0, x, y);
                }
                else
                {
                    // Not before cx1 means p lies at or past the chord's end, so the distance to
                    // cx1 is used; otherwise the perpendicular distance to the chord applies.
                    if (!IsLeft(cx1, cy1, cx1 + cy0 - cy1, cy1 + cx1 - cx0, x, y))
                    {
                        dist = DistPow2(cx1, cy1, x, y);
                    }
                    else
                    {
                        dist = DistPow2(cx0, cy0, cx1, cy1, x, y);
                    }
                }

                // The smallest squared chord distance is kept, so accuracy depends on density:
                // more chords follow the curve more closely.
                if (dist < min)
                {
                    min = dist;
                }
            }

            return min;
        }

        /// <summary>2つのベクトル(p1, p2)の角度を返す</summary>
        public static float GetAngle(float p1x, float p1y, float p2x, float p2y)
        {
            // A zero-length vector has no direction, so the angle is reported as 0.
            if (((p1x * p1x) + (p1y * p1y)) == 0f || ((p2x * p2x) + (p2y * p2y)) == 0f)
            {
                return 0f;
            }

            float v0 = (p1x * p2x) + (p1y * p2y);
            float v1 = MathF.Sqrt((p1x * p1x) + (p1y * p1y)) * MathF.Sqrt((p2x * p2x) + (p2y * p2y));
            // Clamping the dot product to the product of the lengths, and the ratio to -1..1,
            // keeps rounding from pushing Acos outside its domain. The result lies between 0 and
            // π: (1,0) with (0,1) gives π/2, and (1,0) with (-1,0) gives π.
            if (v1 < v0)
            {
                v0 = v1;
            }

            float val = v0 / v1;
            if (val < -1f)
            {
                val = -1f;
            }

            if (1f < val)
            {
                val = 1f;
            }

            return MathF.Acos(val);
        }

        /// <summary>2つの方向ベクトルの角度を返す</summary>
        public static double GetAngle(double p1x, double p1y, double p2x, double p2y)
        {
            // Double version with the same zero-vector rule and clamping.
            if (((p1x * p1x) + (p1y * p1y)) == 0 || ((p2x * p2x) + (p2y * p2y)) == 0)
            {
                return 0;
            }

            double v0 = (p1x * p2x) + (p1y * p2y);
            double v1 = Math.Sqrt((p1x * p1x) + (p1y * p1y)) * Math.Sqrt((p2x * p2x) + (p2y * p2y));
            if (v1 < v0)
            {
                v0 = v1;
            }

            double val = v0 / v1;
            if (val < -1)
            {
                val = -1;
            }

            if (1 < val)
            {
                val = 1;
            }

            return Math.Acos(val);
        }

        /// <summary>2つのベクトル(p1, p2)の、反時計回り方向を正の値、時計回り方向を負の値とした、-PI～PIの値をもつ角度を返す</summary>
        public static float GetAngleAbsolute(float p1x, float p1y, float p2x, float p2y)
        {
            // A zero vector returns 0 before the unsigned angle is computed.
            if ((p1x == 0f && p1y == 0f) || (p2x == 0f && p2y == 0f))
            {
                return 0f;
            }

            float angle = GetAngle(p1x, p1y, p2x, p2y);
            // IsLeft from the origin along p2 tests whether the cross product p2 × p1 is positive,
            // and a non-positive cross product makes the angle negative. p1 (0,1) with p2 (1,0)
            // gives +π/2. Opposite vectors have a cross product of 0, so (-1,0) against (1,0)
            // gives -π.
            if (!IsLeft(0f, 0f, p2x, p2y, p1x, p1y))
            {
                angle *= -1f;
            }

            return angle;
        }

        /// <summary>2つのベクトル(p1(vx, vy), p2)の、反時計回り方向を正の値、時計回り方向を負の値とした、-PI～PIの値をもつ角度を返す</summary>
        public static double GetAngleAbsolute(double p1x, double p1y, double p2x, double p2y)
        {
            // Double version of the signed angle with the same sign rule.
            if ((p1x == 0 && p1y == 0) || (p2x == 0 && p2y == 0))
            {
                return 0;
            }

            double angle = GetAngle(p1x, p1y, p2x, p2y);
            if (!IsLeft(0, 0, p2x, p2y, p1x, p1y))
            {
                angle *= -1;
            }

            return angle;
        }

        /// <summary>2つのベクトル(p1, p2)の、反時計回り方向を正の値、時計回り方向を負の値とした、-PI～PIの値をもつ角度を返す</summary>
        public static double GetAngleAbsolute(Avalonia.Vector v1, Avalonia.Vector v2)
        {
            // The Vector overload only unpacks components and forwards them to the double version.
            double p2x = v2.X;
            double p2y = v2.Y;

            double p1x = v1.X;
            double p1y = v1.Y;

            return MathUtils.GetAngleAbsolute(p1x, p1y, p2x, p2y);
        }

        /// <summary>2つのベクトル(p1 - p2, p3 - p2)の、反時計回り方向を正の値、時計回り方向を負の値とした、-PI～PIの値をもつ角度を返す</summary>
        public static double GetAngleAbsolute(Avalonia.Point p1, Avalonia.Point p2, Avalonia.Point p3)
        {
            // p2 is the vertex, and both vectors start there: p1 - p2 is the first vector and p3 -
            // p2 is the second.
            double p2x = p3.X - p2.X;
            double p2y = p3.Y - p2.Y;

            double p1x = p1.X - p2.X;
            double p1y = p1.Y - p2.Y;

            return MathUtils.GetAngleAbsolute(p1x, p1y, p2x, p2y);
        }

        /// <summary>線分上の指定座標(p1, p2, fから求める)の座標を返す</summary>
        public static void GetPointOnLine(out float outPtX, out float outPtY, float p1x, float p1y, float p2x, float p2y, float f)
        {
            // Same formula as LinearInterpolation applied per axis; f 0.5 gives the midpoint, and
            // values outside 0..1 extend the line.
            outPtX = p1x + (f * (p2x - p1x));
            outPtY = p1y + (f * (p2y - p1y));
        }

        /// <summary>ベジエ曲線上の指定座標を返す</summary>
        public static void GetPointOnBezierCurve(out float outPtX, out float outPtY, float p1x, float p1y, float p2x, float p2y, float p3x, float p3y, float p4x, float p4y, float f)
        {
            float h = 1f - f;
            // Cubic Bernstein weights with h = 1 - f: f 0 gives p1 and f 1 gives p4. At f 0.5 the
            // weights are 1/8, 3/8, 3/8 and 1/8.
            outPtX = (h * h * h * p1x) + (h * h * f * p2x * 3f) + (h * f * f * p3x * 3f) + (f * f * f * p4x);
            outPtY = (h * h * h * p1y) + (h * h * f * p2y * 3f) + (h * f * f * p3y * 3f) + (f * f * f * p4y);
        }

        /// <summary>ベクトル(vx, vy)を回転する</summary>
        public static void Rotate(ref float refVecX, ref float refVecY, float angle)
        {
            float sin = MathF.Sin(angle);
            float cos = MathF.Cos(angle);
            // The inputs are copied first because refVecX is overwritten before refVecY is
            // computed from the old x.
            float tx = refVecX;
            float ty = refVecY;
            // Standard rotation matrix: angle π/2 takes (1,0) to about (0,1).
            refVecX = (tx * cos) - (ty * sin);
            refVecY = (tx * sin) + (ty * cos);
        }

        /// <summary>座標(x, y)を回転する</summary>
        public static void Rotate(ref float refVecX, ref float refVecY, float centerX, float centerY, float angle)
        {
            float sin = MathF.Sin(angle);
            float cos = MathF.Cos(angle);
            float tx = refVecX;
            float ty = refVecY;
            // Translates to the center, rotates, and translates back: center (1,1), point (2,1)
            // and angle π/2 give about (1,2).
            refVecX = centerX + ((tx - centerX) * cos) - ((ty - centerY) * sin);
            refVecY = centerY + ((tx - centerX) * sin) + ((ty - centerY) * cos);
        }

        /// <summary>ベクトル(vx, vy)を回転する</summary>
        public static void Rotate(ref double refVecX, ref double refVecY, double angle)
        {
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            // Double form; the copies again keep the old x available for the y formula.
            double tx = refVecX;
            double ty = refVecY;
            refVecX = (tx * cos) - (ty * sin);
            refVecY = (tx * sin) + (ty * cos);
        }

        /// <summary>座標を回転する</summary>
        public static void Rotate(ref double refVecX, ref double refVecY, double centerX, double centerY, double angle)
        {
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            // Double form of rotation about a center, with the same translate, rotate and
            // translate-back steps.
            double tx = refVecX;
            double ty = refVecY;
            refVecX = centerX + ((tx - centerX) * cos) - ((ty - centerY) * sin);
            refVecY = centerY + ((tx - centerX) * sin) + ((ty - centerY) * cos);

        }

        /// <summary>座標を回転する</summary>
        public static Avalonia.Point Rotate(Avalonia.Point point, Avalonia.Point center, double angle)
        {
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            double tx = point.X;
            double ty = point.Y;
            // Returns a new point rather than changing the argument; the formula matches the
            // centered ref overloads.
            return new Avalonia.Point(center.X + ((tx - center.X) * cos) - ((ty - center.Y) * sin), center.Y + ((tx - center.X) * sin) + ((ty - center.Y) * cos));

        }

        /// <summary>ベクトルの垂直ベクトルを返す</summary>
        public static Avalonia.Point Perpendicual(Avalonia.Point point)
            => new Avalonia.Point(-point.Y, point.X);

    }
}
