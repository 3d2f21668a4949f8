/*
 * Holds the data model of the drawing canvas: a point type in canvas pixels, the line, ellipse,
 * image, slope symbol, boundary mark, text and quadrature table objects, and the enums for line
 * style, fill and edit mode. Each of the seven canvas object classes implements ILayerObject, so
 * one list can hold them all with a shared group id and visibility flag. Ellipse, image and text
 * positions go through one helper, RotateAbout. It turns a point given in the object's own axes by
 * Angle degrees and moves it to Pos, and their handle and corner methods are thin wrappers over
 * it. PolyInfo pairs a closed polygon's points with the line whose fill settings paint it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace かんたん地積測量図ver1_08
{
    /// <summary>
    /// キャンバス座標（ピクセル）の点
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class PointD
    {
        public double X { get; set; }
        public double Y { get; set; }

        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString() => X + ", " + Y;
    }

    /// <summary>
    /// キャンバス上のオブジェクト共通のインターフェース（GroupId -1 はグループなし）
    /// </summary>
    public interface ILayerObject
    {
        int GroupId { get; set; }
        bool IsVisible { get; set; }
    }

    /// <summary>
    /// 線の種類
    /// </summary>
    public enum LineType { Solid, Dash, FineDash, Arrow, Dimension }

    /// <summary>
    /// 塗りつぶしの種類（Hatch は斜線、Cross は格子）
    /// </summary>
    public enum FillPattern { None, Solid, Hatch, Cross }

    /// <summary>
    /// キャンバスの操作モード
    /// </summary>
    public enum EditMode { SelectEdit, DrawLine, DrawEllipse, DrawSlope, PlaceBoundaryMark, PlaceText, PlaceImage }

    /// <summary>
    /// 線（境界線・寸法線など）。閉じた線の組は FillPattern などで塗りつぶされる
    /// </summary>
    public class CustomLine : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Each instance gets its own PointD objects here, so changing X or Y through one line's
        /// Start never moves another line's point.
        /// </summary>
        public PointD Start { get; set; } = new PointD(0, 0);
        public PointD End { get; set; } = new PointD(0, 0);
        public Color LineColor { get; set; } = Color.Black;
        public float Thickness { get; set; } = 1f;
        public LineType Style { get; set; } = LineType.Solid;
        public FillPattern FillPattern { get; set; } = FillPattern.None;
        public Color FillColor { get; set; } = Color.LightGray;
        public double FillOpacity { get; set; } = 1.0;
    }

    /// <summary>
    /// 楕円（Pos が中心、Angle は度）
    /// </summary>
    public class CustomEllipse : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public PointD Pos { get; set; } = new PointD(0, 0);
        /// <summary>
        /// Width and Height default to 0, so an ellipse built without them has no extent, and its
        /// rotate handle then sits 30 pixels above Pos.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public double Angle { get; set; }
        public Color LineColor { get; set; } = Color.Black;
        public float Thickness { get; set; } = 1f;
        public LineType Style { get; set; } = LineType.Solid;
        public FillPattern FillPattern { get; set; } = FillPattern.None;
        public Color FillColor { get; set; } = Color.LightGray;
        public double FillOpacity { get; set; } = 1.0;

        /// <summary>
        /// 回転ハンドルの位置（上辺から30の軸の先）をキャンバス座標で返す
        /// </summary>
        public PointD GetRotateHandlePoint() => GetCornerPoint(0, -Height / 2 - 30);

        /// <summary>
        /// オブジェクト自身の座標系の点 (x, y) を Angle だけ回転し Pos へ移したキャンバス座標を返す
        /// </summary>
        public PointD GetCornerPoint(double x, double y) => RotateAbout(Pos, Angle, x, y);

        /// <summary>
        /// GDI+ の RotateTransform と同じ向き（Y 軸下向き）で (x, y) を回し、origin へ移す
        /// </summary>
        internal static PointD RotateAbout(PointD origin, double angle, double x, double y)
        {
            // Angle is stored in degrees, but Math.Sin and Math.Cos take radians.
            double rad = angle * Math.PI / 180.0;
            // This is the standard rotation matrix; with Y pointing down, a positive angle turns
            // clockwise on screen. Example: origin (100, 100), angle 90 and point (20, -10) give X
            // = 100 + 0 + 10 = 110 and Y = 100 + 20 + 0 = 120. Math.Cos of 90 degrees is not
            // exactly zero, so results carry tiny rounding errors.
            return new PointD(origin.X + x * Math.Cos(rad) - y * Math.Sin(rad),
                              origin.Y + x * Math.Sin(rad) + y * Math.Cos(rad));
        }
    }

    /// <summary>
    /// 画像（Pos が中心、Angle は度）
    /// </summary>
    public class CustomImage : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public PointD Pos { get; set; } = new PointD(0, 0);
        public double Width { get; set; }
        public double Height { get; set; }
        public double Angle { get; set; }
        public double Opacity { get; set; } = 1.0;
        public Image Img { get; set; }

        /// <summary>
        /// 回転ハンドルの位置（上辺から30の軸の先）をキャンバス座標で返す
        /// </summary>
        public PointD GetRotateHandlePoint() => GetCornerPoint(0, -Height / 2 - 30);

        /// <summary>
        /// オブジェクト自身の座標系の点 (x, y) のキャンバス座標を返す
        /// </summary>
        public PointD GetCornerPoint(double x, double y) => CustomEllipse.RotateAbout(Pos, Angle, x, y);
    }

    /// <summary>
    /// 法面記号（Start に3本の横線、End まで尾の線）
    /// </summary>
    public class CustomSlope : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public PointD Start { get; set; } = new PointD(0, 0);
        public PointD End { get; set; } = new PointD(0, 0);
        public Color LineColor { get; set; } = Color.Black;
        public float Thickness { get; set; } = 1f;
        public double SymbolScale { get; set; } = 1.0;
    }

    /// <summary>
    /// 境界標（Size は半径）
    /// </summary>
    public class CustomBoundaryMark : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public PointD Pos { get; set; } = new PointD(0, 0);
        public double Size { get; set; }
        public Color Color { get; set; } = Color.Black;
    }

    /// <summary>
    /// 文字（Pos が中心、LocalFontSize 0 は共通の文字サイズ）
    /// </summary>
    public class CustomText : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public PointD Pos { get; set; } = new PointD(0, 0);
        public double Angle { get; set; }
        public string Text { get; set; } = "";
        public Color TextColor { get; set; } = Color.Black;
        public float LocalFontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsSanshaDimension { get; set; }
        /// <summary>
        /// Both default to 0; until they are set, GetHandlePoint puts the handle 20 pixels above
        /// Pos along the text's turned vertical axis.
        /// </summary>
        public double HitWidth { get; set; }
        public double HitHeight { get; set; }

        /// <summary>
        /// 文字の上にある回転ハンドルの位置をキャンバス座標で返す
        /// </summary>
        public PointD GetHandlePoint() => CustomEllipse.RotateAbout(Pos, Angle, 0, -HitHeight / 2 - 20);
    }

    /// <summary>
    /// 求積表（Pos が左上、Rows は 番号・底辺・高さ・面積 の4列）
    /// </summary>
    public class SanshaTableObject : ILayerObject
    {
        public int GroupId { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public PointD Pos { get; set; } = new PointD(0, 0);
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so rows can be added straight away.
        /// </summary>
        public List<string[]> Rows { get; set; } = new List<string[]>();
        public string TotalAreaText { get; set; } = "";
    }

    /// <summary>
    /// 閉じた線の組から作った多角形と、その塗りつぶし設定を持つ線
    /// </summary>
    public class PolyInfo
    {
        /// <summary>
        /// Both properties are null until assigned; no constructor fills them.
        /// </summary>
        public PointF[] Points { get; set; }
        public CustomLine FillLine { get; set; }
    }
}
