/*
 * Checks what the canvas paints: the grid and frame follow their check boxes, and a closed
 * triangle is filled from its one filled line. It also checks that BuildAllPolygons keeps only
 * loops and that GetCornerPoint turns clockwise on screen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using かんたん地積測量図ver1_08;
using static SurveyMap.Tests.FormProbe;

namespace SurveyMap.Tests
{
    public class SheetTests
    {
        private static bool ColumnHasInk(Bitmap bmp, int x)
        {
            // Any non-white pixel in rows 40 to 79 of the column counts as ink.
            for (int y = 40; y < 80; y++)
                if (bmp.GetPixel(x, y).ToArgb() != Color.White.ToArgb()) return true;
            return false;
        }

        [Fact]
        public void GridAndFrameFollowTheirCheckBoxes()
        {
            using (var form = new MainForms())
            {
                using (var bmp = Snapshot(form))
                {
                    Assert.False(ColumnHasInk(bmp, 100));
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(30, 200).ToArgb());
                }
                Field<CheckBox>(form, "chkShowGrid").Checked = true;
                Field<CheckBox>(form, "chkShowFrame").Checked = false;
                using (var bmp = Snapshot(form))
                {
                    // The grid draws a one-pixel line at column 100 but leaves column 101 blank.
                    Assert.True(ColumnHasInk(bmp, 100));
                    Assert.False(ColumnHasInk(bmp, 101));
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(30, 210).ToArgb());
                }
            }
        }

        [Fact]
        public void ClosedTriangleIsFilledFromItsFillLine()
        {
            using (var form = new MainForms())
            {
                var objects = Field<List<ILayerObject>>(form, "canvasObjects");
                objects.Add(Line(100, 100, 300, 100));
                objects.Add(Line(300, 100, 200, 300));
                // Only this third side carries a fill, yet the whole triangle (100, 100), (300,
                // 100), (200, 300) must be painted.
                var filled = Line(100, 100, 200, 300);
                filled.FillPattern = FillPattern.Solid;
                filled.FillColor = Color.Red;
                objects.Add(filled);
                using (var bmp = Snapshot(form))
                {
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(200, 160).ToArgb());
                    // The left side crosses y = 250 at x = 175, so (120, 250) lies outside the
                    // triangle.
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(120, 250).ToArgb());
                }
            }
        }

        [Fact]
        public void BuildAllPolygonsClosesOnlyLoops()
        {
            using (var form = new MainForms())
            {
                var filled = Line(100, 100, 200, 300);
                filled.FillPattern = FillPattern.Hatch;
                // The third side ends 2 to 3 pixels off the other two, so nearby endpoints must
                // still join into a triangle. The last two lines form an open chain and must give
                // no polygon.
                var square = new List<CustomLine>
                {
                    Line(100, 100, 300, 100),
                    filled,
                    Line(203, 298, 300, 102),
                    Line(500, 500, 600, 500),
                    Line(600, 500, 600, 600),
                };
                var polys = (List<PolyInfo>)Call(form, "BuildAllPolygons", square);
                var poly = Assert.Single(polys);
                Assert.Equal(3, poly.Points.Length);
                // The line with a fill pattern, not the loop's first line, becomes FillLine.
                Assert.Same(filled, poly.FillLine);
            }
        }

        [Fact]
        public void CornerPointTurnsClockwiseOnScreen()
        {
            var ellipse = new CustomEllipse { Pos = new PointD(100, 100), Width = 40, Height = 20, Angle = 90 };
            // At Angle 90 the corner (20, -10) lands at (110, 120). Up-right in the ellipse's own
            // axes becomes down-right on screen, a clockwise turn since Y grows downward.
            PointD corner = ellipse.GetCornerPoint(20, -10);
            Assert.Equal(110, corner.X, 6);
            Assert.Equal(120, corner.Y, 6);
        }
    }
}
