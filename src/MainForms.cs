/*
 * A drawing editor in which mouse actions on a paper-sized canvas create, select and hit-test
 * layered objects held in canvasObjects, whose list order sets both drawing order and click
 * priority. On-screen painting and PNG export both go through DrawAllCanvasObjects, which draws
 * the paper, grid and frame, builds polygon fills from lines that join end to end, and hands each
 * visible object to RenderObject. The area-table button chains lines into closed loops with
 * BuildAllPolygons and FindClosedLoop, cuts each loop into triangles by ear clipping, and adds
 * numbered labels plus a table giving base, height and area in metres. The scale field (pixels per
 * metre) converts canvas pixels into those metre figures, and selectedObject drives the property
 * grid, the blue highlight and the group filter used by the table and by export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Windows.Forms.VisualStyles;

namespace かんたん地積測量図ver1_08
{
    public partial class MainForms : Form
    {
        #region フィールドと初期化

        /// <summary>縮尺（1メートルあたりのピクセル数）</summary>
        private double scale = 20;
        /// <summary>共通の文字サイズ</summary>
        private float fontSize = 9f;
        /// <summary>用紙サイズ（A4横、96dpi）</summary>
        private Size paperSizePixels = new Size(1123, 794);
        /// <summary>図面枠を表示するか</summary>
        private bool showLayoutFrame = true;
        /// <summary>キャンバス上の全オブジェクト（後ろほど手前）</summary>
        private List<ILayerObject> canvasObjects = new List<ILayerObject>();
        /// <summary>現在の操作モード</summary>
        private EditMode currentMode = EditMode.SelectEdit;
        /// <summary>選択中のオブジェクト</summary>
        private ILayerObject selectedObject;

        /// <summary>
        /// The combo box index is cast straight to EditMode in cmbMode_SelectedIndexChanged, so the
        /// order of its items must match the enum values, with index 0 as the starting mode.
        /// </summary>
        public MainForms()
        {
            InitializeComponent();
            // Sizing the canvas to the paper makes canvas coordinates and paper coordinates the
            // same, so export can draw the objects into a bitmap of the paper size without any
            // offset.
            canvas.Size = paperSizePixels;
            cmbMode.SelectedIndex = 0;
        }

        /// <summary>
        /// Passing false selects screen mode, which adds the paper background, the grid and the
        /// selection highlights that export leaves out.
        /// </summary>
        private void canvas_Paint(object sender, PaintEventArgs e)
        {
            DrawAllCanvasObjects(e.Graphics, false);
        }

        /// <summary>
        /// The grid check box is read during painting, so only a repaint is needed here.
        /// </summary>
        private void chkShowGrid_CheckedChanged(object sender, EventArgs e)
        {
            canvas.Invalidate();
        }

        private void chkShowFrame_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is copied into a field because DrawAllCanvasObjects reads the field and not
            // the check box.
            showLayoutFrame = chkShowFrame.Checked;
            canvas.Invalidate();
        }

        #endregion

        #region キャンバスのマウス操作

        /// <summary>マウスボタンを押した点（キャンバス座標）</summary>
        private PointD dragStart;

        private void cmbMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index is used directly as the enum value, with no range check.
            currentMode = (EditMode)cmbMode.SelectedIndex;
            canvas.Invalidate();
        }

        private void canvas_MouseDown(object sender, MouseEventArgs e)
        {
            // Every press is recorded so that MouseUp can use it as the drag start in the drawing
            // modes.
            dragStart = new PointD(e.X, e.Y);
            // In select mode the topmost visible object under the cursor is selected, and a click
            // on empty paper passes null, which clears the selection and the property grid.
            if (currentMode == EditMode.SelectEdit) SelectObject(HitTestObject(dragStart));
        }

        /// <summary>
        /// ドラッグの終点またはクリックした点に、現在のモードのオブジェクトを作る
        /// </summary>
        private void canvas_MouseUp(object sender, MouseEventArgs e)
        {
            // Without a recorded press there is nothing to build.
            if (dragStart == null) return;
            PointD start = dragStart;
            PointD end = new PointD(e.X, e.Y);
            // The start point is cleared before any object is created, so one press produces at
            // most one object.
            dragStart = null;
            // No case matches SelectEdit, so releasing the button in that mode creates nothing.
            switch (currentMode)
            {
                case EditMode.DrawLine:
                    AddCanvasObject(new CustomLine { Start = start, End = end });
                    break;
                case EditMode.DrawSlope:
                    AddCanvasObject(new CustomSlope { Start = start, End = end });
                    break;
                case EditMode.DrawEllipse:
                    // The drag rectangle becomes the bounding box. For example, dragging from
                    // (10,20) to (50,0) gives Pos (30,10), Width 40 and Height 20, and a click
                    // without movement gives a zero-sized ellipse.
                    AddCanvasObject(new CustomEllipse
                    {
                        Pos = new PointD((start.X + end.X) / 2, (start.Y + end.Y) / 2),
                        Width = Math.Abs(end.X - start.X),
                        Height = Math.Abs(end.Y - start.Y)
                    });
                    break;
                case EditMode.PlaceBoundaryMark:
                    // Marks, text and images are placed at the release point, and the start point
                    // is ignored.
                    AddCanvasObject(new CustomBoundaryMark { Pos = end, Size = 6 });
                    break;
                case EditMode.PlaceText:
                    AddCanvasObject(new CustomText { Pos = end, Text = "テキスト" });
                    break;
                case EditMode.PlaceImage:
                    using (OpenFileDialog dlg = new OpenFileDialog { Filter = "画像ファイル|*.png;*.jpg;*.jpeg;*.bmp;*.gif" })
                    {
                        // Cancelling the dialog adds nothing.
                        if (dlg.ShowDialog(this) == DialogResult.OK) PlaceImage(dlg.FileName, end);
                    }
                    break;
            }
        }

        /// <summary>
        /// 画像ファイルを元の画素数の大きさで、center を中心に置く
        /// </summary>
        private void PlaceImage(string fileName, PointD center)
        {
            // The loaded Image is kept by the object and drawn from it on every paint, and an
            // unreadable file makes Image.FromFile throw out of this method.
            Image image = Image.FromFile(fileName);
            // Width and Height start at the image's pixel size, so it first appears one image
            // pixel per canvas pixel, while drawing and hit testing later follow these properties
            // and not the bitmap's size.
            AddCanvasObject(new CustomImage { Pos = center, Width = image.Width, Height = image.Height, Img = image });
        }

        /// <summary>
        /// オブジェクトを最前面に追加して選択する
        /// </summary>
        private void AddCanvasObject(ILayerObject obj)
        {
            // Appending puts the object last in the list, so it is drawn on top of everything else
            // and HitTestObject finds it first.
            canvasObjects.Add(obj);
            SelectObject(obj);
        }

        /// <summary>
        /// オブジェクトを選択してプロパティグリッドに表示し、再描画する
        /// </summary>
        private void SelectObject(ILayerObject obj)
        {
            selectedObject = obj;
            // The property grid edits the object in place, and propertyGrid_PropertyValueChanged
            // repaints so the change shows.
            propertyGrid.SelectedObject = obj;
            canvas.Invalidate();
        }

        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            canvas.Invalidate();
        }

        /// <summary>
        /// 点の下にある表示中のオブジェクトのうち最前面のもの（なければ null）を返す
        /// </summary>
        private ILayerObject HitTestObject(PointD p)
        {
            // The loop walks backwards because later objects are drawn on top, so the visually
            // topmost object wins a click.
            for (int i = canvasObjects.Count - 1; i >= 0; i--)
            {
                ILayerObject obj = canvasObjects[i];
                if (IsObjectVisible(obj) && IsHit(obj, p)) return obj;
            }
            return null;
        }

        private bool IsHit(ILayerObject obj, PointD p)
        {
            // Each type has its own hit shape: segments use a 5-pixel band, rotated shapes use
            // their turned box, marks use a circle of radius Size, and the table uses an unrotated
            // box. Any other type cannot be clicked.
            switch (obj)
            {
                case CustomLine line: return DistanceToSegment(p, line.Start, line.End) <= 5;
                case CustomSlope slope: return DistanceToSegment(p, slope.Start, slope.End) <= 5;
                case CustomEllipse ellipse: return IsInTurnedBox(p, ellipse.Pos, ellipse.Angle, ellipse.Width, ellipse.Height);
                case CustomImage img: return IsInTurnedBox(p, img.Pos, img.Angle, img.Width, img.Height);
                // HitWidth and HitHeight are written by RenderObject each time the text is
                // painted, so a text is hit-tested with the size it had at its last paint.
                case CustomText text: return IsInTurnedBox(p, text.Pos, text.Angle, text.HitWidth, text.HitHeight);
                // Passing the same point as both ends makes DistanceToSegment return the plain
                // distance to the centre, so this is a circle test.
                case CustomBoundaryMark mark: return DistanceToSegment(p, mark.Pos, mark.Pos) <= mark.Size;
                case SanshaTableObject table:
                    // The table's Pos is its top-left corner, unlike the centred shapes, and its
                    // rotation is not considered.
                    return p.X >= table.Pos.X && p.X <= table.Pos.X + table.Width && p.Y >= table.Pos.Y && p.Y <= table.Pos.Y + table.Height;
            }
            return false;
        }

        /// <summary>
        /// pos を中心に angle 度回した width x height の箱の中に点があるか
        /// </summary>
        private static bool IsInTurnedBox(PointD p, PointD pos, double angle, double width, double height)
        {
            // The click offset from the centre is turned back by the shape's angle so the box
            // becomes axis-aligned; then a half-size check decides. For example, with angle 0, a
            // 40 x 20 box at (100,100) contains (115,105), since 15 <= 20 and 5 <= 10.
            PointD local = CustomEllipse.RotateAbout(new PointD(0, 0), -angle, p.X - pos.X, p.Y - pos.Y);
            return Math.Abs(local.X) <= width / 2 && Math.Abs(local.Y) <= height / 2;
        }

        private static double DistanceToSegment(PointD p, PointD a, PointD b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double lenSq = dx * dx + dy * dy;
            // t is the projection of p onto a→b as a fraction of the segment, clamped to 0..1 so
            // the nearest point stays on the segment. A zero-length segment uses t = 0.
            double t = lenSq > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lenSq)) : 0;
            // Example: a (0,0), b (10,0), p (15,3) gives t = 150/100 = 1.5, clamped to 1, so the
            // distance is √(25+9) ≈ 5.83.
            return Math.Sqrt(Math.Pow(p.X - a.X - t * dx, 2) + Math.Pow(p.Y - a.Y - t * dy, 2));
        }

        #endregion

        #region 求積表

        /// <summary>
        /// 選択中のオブジェクトのグループ（なければグループなしの線）の閉じた区画を三角形に分け、
        /// 三角形ごとの番号ラベルと求積表を追加する
        /// </summary>
        private void btnSansha_Click(object sender, EventArgs e)
        {
            // With nothing selected, or with an ungrouped object selected, the id is -1, which
            // picks the ungrouped lines.
            int groupId = GetGroupIdOfObject(selectedObject);
            // Only CustomLine objects form parcels, so slopes, ellipses and marks never become
            // part of a loop.
            List<PolyInfo> polys = BuildAllPolygons(canvasObjects.OfType<CustomLine>().Where(l => l.GroupId == groupId).ToList());
            if (polys.Count == 0)
            {
                MessageBox.Show(this, "閉じた区画がありません", "求積表");
                return;
            }

            // The width of 300 matches the column offsets (10 to 215) that RenderObject uses for
            // the table text.
            var table = new SanshaTableObject { GroupId = groupId, Width = 300 };
            double totalArea = 0;
            foreach (PolyInfo poly in polys)
            {
                // Each triangle becomes one table row and one numbered label, with rows numbered
                // across all loops in turn.
                foreach (PointF[] tri in SplitIntoTriangles(poly.Points))
                {
                    // 底辺は最も長い辺、高さは 2 x 面積 / 底辺（メートル、平方メートル）
                    double baseLength = Math.Max(Distance(tri[0], tri[1]), Math.Max(Distance(tri[1], tri[2]), Distance(tri[2], tri[0]))) / scale;
                    // Cross gives twice the area in square pixels, and dividing by scale² gives
                    // square metres. The same triangle gives 4000 / 2 / 400 = 5.00 m², and its
                    // height is 2 × 5 / 5.385 ≈ 1.86 m.
                    double area = Math.Abs(Cross(tri[0], tri[1], tri[2])) / 2 / (scale * scale);
                    totalArea += area;
                    // The number comes from the row count, so labels and rows stay numbered 1, 2,
                    // 3 in step across every loop.
                    string number = (table.Rows.Count + 1).ToString();
                    // Ear clipping emits only triangles with a nonzero cross product, so
                    // baseLength is never zero here. The four strings are in the column order that
                    // RenderObject prints.
                    table.Rows.Add(new[] { number, baseLength.ToString("F2"), (2 * area / baseLength).ToString("F2"), area.ToString("F2") });
                    // The label sits at the centroid (the mean of the three corners). It is added
                    // directly and not through AddCanvasObject, so the current selection does not
                    // change.
                    canvasObjects.Add(new CustomText
                    {
                        Pos = new PointD((tri[0].X + tri[1].X + tri[2].X) / 3.0, (tri[0].Y + tri[1].Y + tri[2].Y) / 3.0),
                        Text = number,
                        IsSanshaDimension = true,
                        GroupId = groupId
                    });
                }
            }
            // The total is the sum of the unrounded areas, so it can differ in the last digit from
            // the sum of the printed rows.
            table.TotalAreaText = totalArea.ToString("F2");
            // The height is a 52-pixel header, 24 pixels per row and 24 for the total line,
            // matching the row start and row step used when the table is drawn.
            table.Height = 52 + 24 * table.Rows.Count + 24;
            // 図面枠（余白30）の内側の右上に置く
            table.Pos = new PointD(paperSizePixels.Width - 40 - table.Width, 40);
            // Each click appends a new table and a new set of labels, and earlier ones stay on the
            // canvas.
            canvasObjects.Add(table);
            canvas.Invalidate();
        }

        /// <summary>
        /// 多角形を内側に収まる三角形に分ける（耳刈り取り法）
        /// </summary>
        private static List<PointF[]> SplitIntoTriangles(PointF[] polygon)
        {
            var triangles = new List<PointF[]>();
            // The copy is shrunk one vertex at a time, leaving the caller's array untouched.
            var rest = new List<PointF>(polygon);
            double orientation = 0;
            // Summing cross products from the origin gives twice the signed area (shoelace
            // formula), and its sign tells the winding that each ear must share. A zero-area
            // polygon has orientation 0, so no ear passes the test and the result is empty.
            for (int i = 0; i < rest.Count; i++)
                orientation += Cross(PointF.Empty, rest[i], rest[(i + 1) % rest.Count]);

            // Each pass removes one vertex, so an n-sided polygon yields n − 2 triangles when an
            // ear is found every time.
            while (rest.Count >= 3)
            {
                int ear = -1;
                for (int i = 0; i < rest.Count && ear < 0; i++)
                {
                    // a, b and c are the previous, current and next vertices, with the indices
                    // wrapping around the ends of the list.
                    PointF a = rest[(i + rest.Count - 1) % rest.Count], b = rest[i], c = rest[(i + 1) % rest.Count];
                    // A corner is an ear when it turns the same way as the whole polygon and no
                    // other remaining vertex lies inside or on its triangle. PointF compares by
                    // value, so vertices at the same coordinates as a corner are skipped in that
                    // check.
                    if (Cross(a, b, c) * orientation > 0 && !rest.Any(p => p != a && p != b && p != c && IsInTriangle(p, a, b, c)))
                        ear = i;
                }
                // 一直線に並んだ頂点だけが残ったときは終わる
                if (ear < 0) break;
                // The ear triangle is stored in polygon order, then its tip is removed so the
                // neighbours become adjacent.
                triangles.Add(new[] { rest[(ear + rest.Count - 1) % rest.Count], rest[ear], rest[(ear + 1) % rest.Count] });
                rest.RemoveAt(ear);
            }
            return triangles;
        }

        private static double Cross(PointF a, PointF b, PointF c)
        {
            // This is the z of (b − a) × (c − a): its sign shows which side of a→b point c lies
            // on, and its size is twice the triangle's area. The operands are widened to double
            // before multiplying.
            return (double)(b.X - a.X) * (c.Y - a.Y) - (double)(b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary>
        /// 点が三角形の内側または辺の上にあるか
        /// </summary>
        private static bool IsInTriangle(PointF p, PointF a, PointF b, PointF c)
        {
            double d1 = Cross(a, b, p), d2 = Cross(b, c, p), d3 = Cross(c, a, p);
            // The point is outside only when the three signs contain both a negative and a
            // positive value, so the test works for either winding, and a zero on an edge counts
            // as inside.
            return !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
        }

        private static double Distance(PointF a, PointF b)
        {
            // Straight-line distance in canvas pixels.
            return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
        }

        #endregion

        #region 画像出力

        private void btnExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "PNG画像|*.png", DefaultExt = "png" })
            {
                // Cancelling the dialog writes nothing.
                if (dlg.ShowDialog(this) == DialogResult.OK) ExportImage(dlg.FileName);
            }
        }

        /// <summary>
        /// 用紙を出力モードで描画してPNGで保存する（グループのオブジェクトを選択中ならそのグループだけ）
        /// </summary>
        private void ExportImage(string fileName)
        {
            // The bitmap is the paper size, so canvas coordinates map one to one onto its pixels.
            using (Bitmap bmp = new Bitmap(paperSizePixels.Width, paperSizePixels.Height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Output mode skips the paper fill, and a new Bitmap starts transparent, so the
                // white background has to be laid down here.
                g.Clear(Color.White);
                // When the selected object belongs to a group, only that group is exported, and
                // DrawAllCanvasObjects leaves the frame out in that case.
                DrawAllCanvasObjects(g, true, GetGroupIdOfObject(selectedObject));
                bmp.Save(fileName, ImageFormat.Png);
            }
        }

        #endregion

        #region 各オブジェクトの描画内部コード

        /// <summary>
        /// キャンバス上のオブジェクト1件をGDI+で描画する内部メソッド
        /// </summary>
        private void RenderObject(Graphics g, ILayerObject obj, bool isSelected)
        {
            // Each type branch returns at its end, so an object is drawn by exactly one branch,
            // and any type without a branch draws nothing.
            if (obj is CustomImage img)
            {
                GraphicsState oldState = g.Save();
                // The transform moves the origin to the image centre and rotates about it, so the
                // image is drawn as a rectangle centred on (0,0).
                g.TranslateTransform((float)img.Pos.X, (float)img.Pos.Y);
                g.RotateTransform((float)img.Angle);

                using (ImageAttributes attr = new ImageAttributes())
                {
                    // The default ColorMatrix is the identity, so setting Matrix33 only scales
                    // alpha. For example, an Opacity of 0.5 draws the image half transparent.
                    ColorMatrix colorMatrix = new ColorMatrix { Matrix33 = (float)img.Opacity };
                    attr.SetColorMatrix(colorMatrix);
                    // The whole source bitmap is stretched into Width × Height, so editing those
                    // properties resizes the picture.
                    g.DrawImage(img.Img,
                        new Rectangle((int)(-img.Width / 2), (int)(-img.Height / 2), (int)img.Width, (int)img.Height),
                        0, 0, img.Img.Width, img.Img.Height, GraphicsUnit.Pixel, attr);
                }
                // The transform is restored before the next drawing so that it does not carry over
                // to later objects.
                g.Restore(oldState);

                if (isSelected)
                {
                    GraphicsState selState = g.Save();
                    g.TranslateTransform((float)img.Pos.X, (float)img.Pos.Y);
                    g.RotateTransform((float)img.Angle);
                    using (Pen dashPen = new Pen(Color.Blue, 1.2f) { DashStyle = DashStyle.Dash })
                    {
                        g.DrawRectangle(dashPen, (float)(-img.Width / 2), (float)(-img.Height / 2), (float)img.Width, (float)img.Height);
                    }
                    // A 30-pixel stick rises from the middle of the top edge in the rotated frame
                    // and leads to the rotate handle.
                    g.DrawLine(Pens.Blue, 0, (float)(-img.Height / 2), 0, (float)(-img.Height / 2 - 30));
                    g.Restore(selState);

                    // The handle and corner positions come from the object in canvas coordinates
                    // and are drawn after the restore, so the 12-pixel markers stay upright
                    // whatever the angle.
                    PointD rotHandle = img.GetRotateHandlePoint();
                    g.FillEllipse(Brushes.Blue, (float)rotHandle.X - 6, (float)rotHandle.Y - 6, 12, 12);
                    g.DrawEllipse(Pens.White, (float)rotHandle.X - 6, (float)rotHandle.Y - 6, 12, 12);

                    var corners = new PointD[]
                    {
                        img.GetCornerPoint(-img.Width / 2, -img.Height / 2),
                        img.GetCornerPoint(+img.Width / 2, -img.Height / 2),
                        img.GetCornerPoint(+img.Width / 2, +img.Height / 2),
                        img.GetCornerPoint(-img.Width / 2, +img.Height / 2)
                    };
                    foreach (var c in corners)
                    {
                        g.FillRectangle(Brushes.DeepSkyBlue, (float)c.X - 6, (float)c.Y - 6, 12, 12);
                        g.DrawRectangle(Pens.White, (float)c.X - 6, (float)c.Y - 6, 12, 12);
                    }
                }
                return;
            }

            if (obj is CustomEllipse ellipse)
            {
                // The outline is drawn in the rotated frame around the centre, and the fill is
                // painted earlier by DrawAllCanvasObjects, so the outline lies on top of it.
                GraphicsState oldState = g.Save();
                g.TranslateTransform((float)ellipse.Pos.X, (float)ellipse.Pos.Y);
                g.RotateTransform((float)ellipse.Angle);

                using (Pen pen = new Pen(isSelected ? Color.Blue : ellipse.LineColor, ellipse.Thickness))
                {
                    // A custom DashPattern is measured in pen widths, so { 1, 1 } gives dots and
                    // gaps one pen width long.
                    if (ellipse.Style == LineType.Dash) pen.DashStyle = DashStyle.Dash;
                    else if (ellipse.Style == LineType.FineDash) pen.DashPattern = new float[] { 1, 1 };

                    g.DrawEllipse(pen,
                        (float)(-ellipse.Width / 2), (float)(-ellipse.Height / 2),
                        (float)ellipse.Width, (float)ellipse.Height);
                }
                g.Restore(oldState);

                if (isSelected)
                {
                    GraphicsState selState = g.Save();
                    g.TranslateTransform((float)ellipse.Pos.X, (float)ellipse.Pos.Y);
                    g.RotateTransform((float)ellipse.Angle);
                    using (Pen dashPen = new Pen(Color.Blue, 1.2f) { DashStyle = DashStyle.Dash })
                    {
                        g.DrawRectangle(dashPen, (float)(-ellipse.Width / 2), (float)(-ellipse.Height / 2), (float)ellipse.Width, (float)ellipse.Height);
                    }
                    g.DrawLine(Pens.Blue, 0, (float)(-ellipse.Height / 2), 0, (float)(-ellipse.Height / 2 - 30));
                    g.Restore(selState);

                    PointD rotHandle = ellipse.GetRotateHandlePoint();
                    g.FillEllipse(Brushes.Blue, (float)rotHandle.X - 6, (float)rotHandle.Y - 6, 12, 12);
                    g.DrawEllipse(Pens.White, (float)rotHandle.X - 6, (float)rotHandle.Y - 6, 12, 12);

                    var corners = new PointD[]
                    {
                        ellipse.GetCornerPoint(-ellipse.Width / 2, -ellipse.Height / 2),
                        ellipse.GetCornerPoint(+ellipse.Width / 2, -ellipse.Height / 2),
                        ellipse.GetCornerPoint(+ellipse.Width / 2, +ellipse.Height / 2),
                        ellipse.GetCornerPoint(-ellipse.Width / 2, +ellipse.Height / 2)
                    };
                    foreach (var c in corners)
                    {
                        g.FillRectangle(Brushes.DeepSkyBlue, (float)c.X - 6, (float)c.Y - 6, 12, 12);
                        g.DrawRectangle(Pens.White, (float)c.X - 6, (float)c.Y - 6, 12, 12);
                    }
                }
                return;
            }

            if (obj is CustomLine line)
            {
                using (Pen linePen = new Pen(isSelected ? Color.Blue : line.LineColor, line.Thickness))
                {
                    if (line.Style == LineType.Dash) linePen.DashStyle = DashStyle.Dash;
                    else if (line.Style == LineType.FineDash) linePen.DashPattern = new float[] { 1, 1 };

                    if (line.Style == LineType.Arrow)
                    {
                        // The arrow head is two points 10 pixels back from End at ±30° from the
                        // line's direction. For a line pointing right that ends at (100,0), they
                        // fall at about (91.34, 5) and (91.34, −5).
                        g.DrawLine(linePen, (float)line.Start.X, (float)line.Start.Y, (float)line.End.X, (float)line.End.Y);
                        double dx = line.End.X - line.Start.X;
                        double dy = line.End.Y - line.Start.Y;
                        double angle = Math.Atan2(dy, dx);
                        int arrowSize = 10;
                        PointF arrow1 = new PointF(
                            (float)(line.End.X - arrowSize * Math.Cos(angle - Math.PI / 6)),
                            (float)(line.End.Y - arrowSize * Math.Sin(angle - Math.PI / 6)));
                        PointF arrow2 = new PointF(
                            (float)(line.End.X - arrowSize * Math.Cos(angle + Math.PI / 6)),
                            (float)(line.End.Y - arrowSize * Math.Sin(angle + Math.PI / 6)));

                        using (Brush arrowBrush = new SolidBrush(isSelected ? Color.Blue : line.LineColor))
                        {
                            g.FillPolygon(arrowBrush, new PointF[]
                            {
                                new PointF((float)line.End.X, (float)line.End.Y),
                                arrow1,
                                arrow2
                            });
                        }
                    }
                    else if (line.Style == LineType.Dimension)
                    {
                        g.DrawLine(linePen, (float)line.Start.X, (float)line.Start.Y, (float)line.End.X, (float)line.End.Y);

                        double dx = line.End.X - line.Start.X;
                        double dy = line.End.Y - line.Start.Y;
                        double dist = Math.Sqrt(dx * dx + dy * dy);

                        // A zero-length dimension line has no direction, so only the line itself
                        // is drawn, with no caps and no label.
                        if (dist > 0)
                        {
                            // 両端を垂直に横切る短い縦線（終端キャップ）を描画
                            double nx = -dy / dist;
                            // (nx, ny) is the unit normal, so each end cap reaches 6 pixels to
                            // either side of the endpoint.
                            double ny = dx / dist;
                            float halfCapLen = 6f;

                            g.DrawLine(linePen,
                                (float)(line.Start.X - nx * halfCapLen), (float)(line.Start.Y - ny * halfCapLen),
                                (float)(line.Start.X + nx * halfCapLen), (float)(line.Start.Y + ny * halfCapLen));

                            g.DrawLine(linePen,
                                (float)(line.End.X - nx * halfCapLen), (float)(line.End.Y - ny * halfCapLen),
                                (float)(line.End.X + nx * halfCapLen), (float)(line.End.Y + ny * halfCapLen));

                            // 距離テキスト描画
                            double midX = (line.Start.X + line.End.X) / 2.0;
                            double midY = (line.Start.Y + line.End.Y) / 2.0;
                            // Pixels are divided by scale to give metres; for example, 100 px at
                            // scale 20 shows "5.00m".
                            string distText = (dist / scale).ToString("F2") + "m";

                            // The angle is folded into the range −90..90 so the text never reads
                            // upside down; a line drawn leftwards at 180° gets 0.
                            float textAngle = (float)(Math.Atan2(dy, dx) * 180.0 / Math.PI);
                            if (textAngle > 90f) textAngle -= 180f;
                            if (textAngle < -90f) textAngle += 180f;

                            // The label is pushed 10 pixels along the normal, and the normal is
                            // flipped whenever it points down the screen, so for non-vertical
                            // lines the text sits on the upper side.
                            double offsetX = nx * 10.0;
                            double offsetY = ny * 10.0;
                            if (offsetY > 0) { offsetX = -offsetX; offsetY = -offsetY; }

                            GraphicsState oldState = g.Save();
                            g.TranslateTransform((float)(midX + offsetX), (float)(midY + offsetY));
                            g.RotateTransform(textAngle);
                            using (Font f = new Font("MS UI Gothic", fontSize))
                            using (StringFormat sf = new StringFormat())
                            {
                                sf.Alignment = StringAlignment.Center;
                                sf.LineAlignment = StringAlignment.Center;
                                using (Brush distBrush = new SolidBrush(isSelected ? Color.Blue : line.LineColor))
                                {
                                    // With centred alignment, drawing at the translated origin
                                    // centres the text on the offset midpoint.
                                    g.DrawString(distText, f, distBrush, 0, 0, sf);
                                }
                            }
                            g.Restore(oldState);
                        }
                    }
                    else
                    {
                        // All other styles draw a straight segment with the dash setting chosen
                        // above.
                        g.DrawLine(linePen, (float)line.Start.X, (float)line.Start.Y, (float)line.End.X, (float)line.End.Y);
                    }
                }
                return;
            }

            if (obj is CustomSlope slope)
            {
                // Like the other objects, a selected slope is drawn in blue.
                using (Pen pen = new Pen(isSelected ? Color.Blue : slope.LineColor, slope.Thickness))
                {
                    double dx = slope.End.X - slope.Start.X;
                    double dy = slope.End.Y - slope.Start.Y;
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    // A zero-length slope draws nothing.
                    if (len > 0)
                    {
                        double nx = dx / len;
                        double ny = dy / len;
                        // (pnx, pny) is the direction perpendicular to the slope, along which the
                        // three cross strokes are drawn.
                        double pnx = -ny;
                        double pny = nx;
                        // A SymbolScale of zero or less falls back to 1. It scales the stroke
                        // lengths but not their spacing.
                        double baseScale = slope.SymbolScale > 0.0 ? slope.SymbolScale : 1.0;
                        // For len 100 at scale 1, the strokes are 120, 80 and 40 pixels long,
                        // placed at 0, 15 and 30 pixels along the line, and the tail then runs
                        // from the third stroke to End.
                        double firstLength = len * 1.2 * baseScale;
                        double secondLength = len * 0.8 * baseScale;
                        double thirdLength = len * 0.4 * baseScale;
                        double secondOffset = len * 0.15;
                        double thirdOffset = len * 0.3;
                        g.DrawLine(pen,
                            (float)(slope.Start.X - pnx * firstLength / 2),
                            (float)(slope.Start.Y - pny * firstLength / 2),
                            (float)(slope.Start.X + pnx * firstLength / 2),
                            (float)(slope.Start.Y + pny * firstLength / 2));
                        double baseX1 = slope.Start.X + nx * secondOffset;
                        double baseY1 = slope.Start.Y + ny * secondOffset;
                        g.DrawLine(pen,
                            (float)(baseX1 - pnx * secondLength / 2),
                            (float)(baseY1 - pny * secondLength / 2),
                            (float)(baseX1 + pnx * secondLength / 2),
                            (float)(baseY1 + pny * secondLength / 2));
                        double baseX2 = slope.Start.X + nx * thirdOffset;
                        double baseY2 = slope.Start.Y + ny * thirdOffset;
                        g.DrawLine(pen,
                            (float)(baseX2 - pnx * thirdLength / 2),
                            (float)(baseY2 - pny * thirdLength / 2),
                            (float)(baseX2 + pnx * thirdLength / 2),
                            (float)(baseY2 + pny * thirdLength / 2));
                        g.DrawLine(pen,
                            (float)baseX2,
                            (float)baseY2,
                            (float)slope.End.X,
                            (float)slope.End.Y);
                    }
                }
                return;
            }

            if (obj is CustomBoundaryMark bMark)
            {
                // The mark is a circle of radius Size with a cross through its centre, and the
                // same radius is used by IsHit.
                float s = (float)bMark.Size;
                using (Pen boundaryPen = new Pen(isSelected ? Color.Blue : bMark.Color, 1.5f))
                {
                    g.DrawEllipse(boundaryPen, (float)bMark.Pos.X - s, (float)bMark.Pos.Y - s, s * 2, s * 2);
                    g.DrawLine(boundaryPen, (float)bMark.Pos.X - s, (float)bMark.Pos.Y, (float)bMark.Pos.X + s, (float)bMark.Pos.Y);
                    g.DrawLine(boundaryPen, (float)bMark.Pos.X, (float)bMark.Pos.Y - s, (float)bMark.Pos.X, (float)bMark.Pos.Y + s);
                }
                // The selection square lies 2 pixels outside the circle.
                if (isSelected) g.DrawRectangle(Pens.Blue, (float)bMark.Pos.X - s - 2, (float)bMark.Pos.Y - s - 2, s * 2 + 4, s * 2 + 4);
                return;
            }

            if (obj is CustomText cText)
            {
                GraphicsState oldState = g.Save();
                g.TranslateTransform((float)cText.Pos.X, (float)cText.Pos.Y);
                // Text rotates about Pos, which is also the centre of its hit box.
                g.RotateTransform((float)cText.Angle);

                // A LocalFontSize of zero or less falls back to the shared fontSize.
                float actualFontSize = cText.LocalFontSize > 0 ? cText.LocalFontSize : fontSize;
                FontStyle style = cText.IsBold ? FontStyle.Bold : FontStyle.Regular;
                using (Font f = new Font("MS UI Gothic", actualFontSize, style))
                using (StringFormat sf = new StringFormat()
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                })
                using (Brush textBrush = new SolidBrush(cText.TextColor))
                {
                    g.DrawString(cText.Text, f, textBrush, 0, 0, sf);

                    // The size is measured after drawing with the current font, and it is stored
                    // for IsHit and the outlines; export painting updates it as well.
                    SizeF textSize = g.MeasureString(cText.Text, f);
                    cText.HitWidth = textSize.Width;
                    cText.HitHeight = textSize.Height;
                }
                g.Restore(oldState);

                if (isSelected)
                {
                    // Area-table labels get a plain orange box padded by 2 pixels and no handle,
                    // while other texts get a handle line and a blue box.
                    if (cText.IsSanshaDimension)
                    {
                        GraphicsState selState = g.Save();
                        g.TranslateTransform((float)cText.Pos.X, (float)cText.Pos.Y);
                        g.RotateTransform((float)cText.Angle);
                        // The outline comes from the stored HitWidth and HitHeight.
                        using (Pen dashPen = new Pen(Color.Orange, 1.2f) { DashStyle = DashStyle.Dash })
                        {
                            g.DrawRectangle(dashPen,
                                (float)(-cText.HitWidth / 2 - 2), (float)(-cText.HitHeight / 2 - 2),
                                (float)cText.HitWidth + 4, (float)cText.HitHeight + 4);
                        }
                        g.Restore(selState);
                    }
                    else
                    {
                        // The handle point comes from the object in canvas coordinates, so it is
                        // drawn outside the rotated frame.
                        PointD handlePoint = cText.GetHandlePoint();
                        g.DrawLine(Pens.Blue, (float)cText.Pos.X, (float)cText.Pos.Y, (float)handlePoint.X, (float)handlePoint.Y);
                        g.FillEllipse(Brushes.Blue, (float)handlePoint.X - 4, (float)handlePoint.Y - 4, 8, 8);

                        GraphicsState selState = g.Save();
                        g.TranslateTransform((float)cText.Pos.X, (float)cText.Pos.Y);
                        g.RotateTransform((float)cText.Angle);
                        using (Pen dashPen = new Pen(Color.Blue, 1.0f) { DashStyle = DashStyle.Dash })
                        {
                            g.DrawRectangle(dashPen,
                                (float)(-cText.HitWidth / 2), (float)(-cText.HitHeight / 2),
                                (float)cText.HitWidth, (float)cText.HitHeight);
                        }
                        g.Restore(selState);
                    }
                }
                return;
            }

            if (obj is SanshaTableObject table)
            {
                float drawX = (float)table.Pos.X;
                float drawY = (float)table.Pos.Y;
                float tableW = (float)table.Width;

                // The table is unrotated with Pos at its top-left, and its white fill covers
                // anything drawn beneath it.
                g.FillRectangle(Brushes.White, drawX, drawY, tableW, (float)table.Height);
                g.DrawRectangle(Pens.Black, drawX, drawY, tableW, (float)table.Height);

                using (Font titleFont = new Font("MS UI Gothic", fontSize + 1, FontStyle.Bold))
                using (Font font = new Font("MS UI Gothic", fontSize))
                using (Font boldFont = new Font("MS UI Gothic", fontSize, FontStyle.Bold))
                {
                    g.DrawString("求積表", titleFont, Brushes.Black, drawX + 10, drawY + 6);

                    // The rules at y + 24 and y + 46 frame the header row, and the rows begin at y
                    // + 52, the same figure that btnSansha uses for the height.
                    g.DrawLine(Pens.Black, drawX, drawY + 24, drawX + tableW, drawY + 24);
                    g.DrawString("地番 / 番号", font, Brushes.Black, drawX + 10, drawY + 30);
                    g.DrawString("底辺(m)", font, Brushes.Black, drawX + 95, drawY + 30);
                    g.DrawString("高さ(m)", font, Brushes.Black, drawX + 155, drawY + 30);
                    g.DrawString("面積(㎡)", font, Brushes.Black, drawX + 215, drawY + 30);

                    g.DrawLine(Pens.Black, drawX, drawY + 46, drawX + tableW, drawY + 46);

                    float rowY = drawY + 52;
                    // Each row must hold four strings, printed at x offsets 15, 95, 155 and 215.
                    foreach (var r in table.Rows)
                    {
                        g.DrawString(r[0], font, Brushes.Black, drawX + 15, rowY);
                        g.DrawString(r[1], font, Brushes.Black, drawX + 95, rowY);
                        g.DrawString(r[2], font, Brushes.Black, drawX + 155, rowY);
                        g.DrawString(r[3], font, Brushes.Black, drawX + 215, rowY);
                        rowY += 24f;
                    }

                    // The closing rule sits 4 pixels above the total line, after the last row has
                    // advanced rowY.
                    g.DrawLine(Pens.Black, drawX, rowY - 4, drawX + tableW, rowY - 4);
                    g.DrawString("合計地積", boldFont, Brushes.Black, drawX + 15, rowY);
                    // The total, in red, is the unrounded sum formatted once by btnSansha.
                    g.DrawString(table.TotalAreaText + " ㎡", boldFont, Brushes.Red, drawX + 205, rowY);
                }
                return;
            }
        }

        #endregion

        #region 描画管理関連の内部関数

        /// <summary>
        /// 用紙・グリッド・図面枠と、キャンバス上の全オブジェクト（塗りつぶしを含む）を描画するメソッド。
        /// </summary>
        private void DrawAllCanvasObjects(Graphics g, bool isOutputMode, int specificGroupId = -1)
        {
            // The paper, border and grid appear only on screen; the export bitmap is cleared to
            // white by its caller.
            if (!isOutputMode)
            {
                Rectangle paperRect = new Rectangle(0, 0, paperSizePixels.Width, paperSizePixels.Height);
                g.FillRectangle(Brushes.White, paperRect);
                g.DrawRectangle(Pens.DimGray, paperRect);

                if (chkShowGrid.Checked)
                {
                    using (Pen gridPen = new Pen(Color.FromArgb(100, Color.LightGray), 1f) { DashStyle = DashStyle.Dot })
                    {
                        // One grid step equals scale, so the lines are one metre apart; at scale
                        // 20 that is every 20 pixels.
                        double gridStep = scale;
                        for (double x = 0; x < paperSizePixels.Width; x += gridStep)
                            g.DrawLine(gridPen, (float)x, 0, (float)x, paperSizePixels.Height);
                        for (double y = 0; y < paperSizePixels.Height; y += gridStep)
                            g.DrawLine(gridPen, 0, (float)y, paperSizePixels.Width, (float)y);
                    }
                }
            }

            // The frame is left out whenever a group filter is active. With a margin of 30, it is
            // the rectangle (30, 30, 1063, 734) on 1123 × 794 paper.
            if (showLayoutFrame && specificGroupId == -1)
            {
                double frameMargin = 30;
                double frameInnerWidth = paperSizePixels.Width - (frameMargin * 2);
                double frameInnerHeight = paperSizePixels.Height - (frameMargin * 2);
                using (Pen framePen = new Pen(Color.Black, 2f))
                {
                    g.DrawRectangle(framePen, (float)frameMargin, (float)frameMargin, (float)frameInnerWidth, (float)frameInnerHeight);
                }
            }

            // drawnGroupIds makes each group's fills be built once, when the loop reaches that
            // group's first line. standaloneLines collects every ungrouped line in advance so
            // their loops can be found together.
            var drawnGroupIds = new HashSet<int>();
            var standaloneLines = new List<CustomLine>();
            foreach (var obj in canvasObjects)
            {
                if (obj is CustomLine line && line.GroupId == -1)
                    standaloneLines.Add(line);
            }

            bool standaloneFillDone = false;

            // Each object's fill is drawn just before the object itself, so later objects cover
            // earlier fills and outlines.
            foreach (var obj in canvasObjects)
            {
                if (!IsObjectVisible(obj))
                    continue;

                // Under a group filter, ungrouped objects (id −1) and other groups are skipped.
                if (specificGroupId != -1 && obj.GroupId != specificGroupId)
                    continue;

                // An ellipse is filled only when it has a pattern and a colour that is not
                // Transparent, in the same rotated frame as its outline.
                if (obj is CustomEllipse ellipse && ellipse.FillPattern != FillPattern.None && ellipse.FillColor != Color.Transparent)
                {
                    GraphicsState oldState = g.Save();
                    g.TranslateTransform((float)ellipse.Pos.X, (float)ellipse.Pos.Y);
                    g.RotateTransform((float)ellipse.Angle);
                    using (Brush fillBrush = CreateBrush(ellipse.FillPattern, ellipse.FillColor, ellipse.FillOpacity))
                    {
                        g.FillEllipse(fillBrush,
                            (float)(-ellipse.Width / 2), (float)(-ellipse.Height / 2),
                            (float)ellipse.Width, (float)ellipse.Height);
                    }
                    g.Restore(oldState);
                }
                else if (obj is CustomLine line)
                {
                    // The group's lines are gathered from the whole list, so its fills appear at
                    // the position of the first group line that is drawn, behind the later lines
                    // of the group.
                    if (line.GroupId != -1 && !drawnGroupIds.Contains(line.GroupId))
                    {
                        drawnGroupIds.Add(line.GroupId);
                        var groupLinesForFill = new List<CustomLine>();
                        foreach (var o in canvasObjects)
                        {
                            if (o.GroupId == line.GroupId && o is CustomLine cl)
                                groupLinesForFill.Add(cl);
                        }
                        // At least three lines are needed to close a loop.
                        if (groupLinesForFill.Count >= 3)
                        {
                            List<PolyInfo> polys = BuildAllPolygons(groupLinesForFill);
                            foreach (PolyInfo poly in polys)
                            {
                                // The fill style comes from the loop's FillLine chosen in
                                // BuildAllPolygons.
                                if (poly.FillLine.FillPattern != FillPattern.None && poly.FillLine.FillColor != Color.Transparent)
                                {
                                    using (Brush fillBrush = CreateBrush(poly.FillLine.FillPattern, poly.FillLine.FillColor, poly.FillLine.FillOpacity))
                                    {
                                        g.FillPolygon(fillBrush, poly.Points);
                                    }
                                }
                            }
                        }
                    }
                    else if (line.GroupId == -1 && !standaloneFillDone && standaloneLines.Count >= 3)
                    {
                        // The flag makes the ungrouped fills be drawn once, at the first ungrouped
                        // line that passes the filters.
                        standaloneFillDone = true;
                        var closedPolys = BuildAllPolygons(standaloneLines);
                        foreach (PolyInfo poly in closedPolys)
                        {
                            if (poly.FillLine.FillPattern != FillPattern.None && poly.FillLine.FillColor != Color.Transparent)
                            {
                                using (Brush fillBrush = CreateBrush(poly.FillLine.FillPattern, poly.FillLine.FillColor, poly.FillLine.FillOpacity))
                                {
                                    g.FillPolygon(fillBrush, poly.Points);
                                }
                            }
                        }
                    }
                }

                // Highlights appear only on screen and only in select mode.
                bool selected = (!isOutputMode && currentMode == EditMode.SelectEdit && selectedObject == obj);

                // When the selection belongs to a group, every member of that group is drawn as
                // selected.
                if (!isOutputMode && currentMode == EditMode.SelectEdit && obj.GroupId != -1)
                {
                    if (selectedObject != null && GetGroupIdOfObject(selectedObject) == obj.GroupId)
                        selected = true;
                }

                RenderObject(g, obj, selected);
            }
        }
        #endregion

        #region 塗りつぶし・多角形関連の内部関数

        /// <summary>
        /// オブジェクトが表示対象かどうかを返す
        /// </summary>
        private bool IsObjectVisible(ILayerObject obj)
        {
            // Hit testing and drawing both use this single visibility rule.
            return obj.IsVisible;
        }

        /// <summary>
        /// オブジェクトのグループID（未選択やグループなしは -1）を返す
        /// </summary>
        private int GetGroupIdOfObject(ILayerObject obj)
        {
            // A null selection maps to −1, the same value as ungrouped, so callers treat "nothing
            // selected" as "ungrouped".
            return obj == null ? -1 : obj.GroupId;
        }

        /// <summary>
        /// 塗りつぶしの種類・色・不透明度からブラシを作る
        /// </summary>
        private Brush CreateBrush(FillPattern pattern, Color color, double opacity)
        {
            // Opacity is clamped to 0..1 and multiplied into the colour's own alpha; for example,
            // A = 255 with opacity 0.4 gives 102. Callers dispose the returned brush.
            Color c = Color.FromArgb((int)(color.A * Math.Max(0.0, Math.Min(1.0, opacity))), color);
            // The hatch brushes have a transparent background, so only the hatch lines cover what
            // lies beneath.
            if (pattern == FillPattern.Hatch) return new HatchBrush(HatchStyle.ForwardDiagonal, c, Color.Transparent);
            if (pattern == FillPattern.Cross) return new HatchBrush(HatchStyle.Cross, c, Color.Transparent);
            return new SolidBrush(c);
        }

        /// <summary>
        /// 線を端点でつないでできる閉じた多角形をすべて返す（各線は1つの多角形にだけ使う）
        /// </summary>
        private List<PolyInfo> BuildAllPolygons(List<CustomLine> lines)
        {
            var polys = new List<PolyInfo>();
            var used = new bool[lines.Count];
            // Each unused line in turn is tried as the start of a loop, and lines in a found loop
            // stay marked so no line joins two polygons.
            for (int i = 0; i < lines.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var loop = new List<int> { i };
                // The path starts as the first line's two ends and is closed when its last point
                // comes back near the first.
                var points = new List<PointD> { lines[i].Start, lines[i].End };
                if (!FindClosedLoop(lines, used, loop, points))
                {
                    // A start line with no loop is released so that a later search can still use
                    // it.
                    used[i] = false;
                    continue;
                }
                // Sorting makes the fill line the first filled line in list order, not in travel
                // order, and if none is filled the loop's lowest-indexed line is used.
                loop.Sort();
                CustomLine fillLine = loop.Select(k => lines[k]).FirstOrDefault(l => l.FillPattern != FillPattern.None) ?? lines[loop[0]];
                polys.Add(new PolyInfo
                {
                    Points = points.Take(points.Count - 1).Select(p => new PointF((float)p.X, (float)p.Y)).ToArray(),
                    FillLine = fillLine
                });
            }
            return polys;
        }

        /// <summary>
        /// 未使用の線をたどって points の最初の点へ戻る道を深さ優先で探す
        /// </summary>
        private bool FindClosedLoop(List<CustomLine> lines, bool[] used, List<int> loop, List<PointD> points)
        {
            PointD current = points[points.Count - 1];
            // Requiring three lines stops two lines with the same ends, or a single line whose
            // ends touch, from counting as a loop.
            if (loop.Count >= 3 && IsSameVertex(current, points[0])) return true;
            for (int j = 0; j < lines.Count; j++)
            {
                if (used[j]) continue;
                // A line may be walked in either direction, with a Start match checked first.
                PointD next = IsSameVertex(lines[j].Start, current) ? lines[j].End
                    : IsSameVertex(lines[j].End, current) ? lines[j].Start : null;
                if (next == null) continue;
                used[j] = true;
                loop.Add(j);
                points.Add(next);
                // The search is depth-first and accepts the first loop it finds.
                if (FindClosedLoop(lines, used, loop, points)) return true;
                // On a dead end the line is released and the path is shortened again, so the
                // caller's lists are back to their earlier state.
                used[j] = false;
                loop.RemoveAt(loop.Count - 1);
                points.RemoveAt(points.Count - 1);
            }
            return false;
        }

        /// <summary>
        /// 5ピクセル未満の端点を同じ頂点とみなす
        /// </summary>
        private static bool IsSameVertex(PointD a, PointD b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            // Squared distance is compared with 25, so ends closer than 5 pixels join. An offset
            // of (3, 4) gives exactly 25 and does not count as the same vertex.
            return dx * dx + dy * dy < 25.0;
        }

        #endregion
    }
}
