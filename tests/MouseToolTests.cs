/*
 * Exercises the mouse tools through FormProbe's simulated press and release. Each test then checks
 * the object list, the selection, the property grid or ink in a snapshot of the canvas. It covers
 * one gesture per drawing tool, placing an image file at a point, and click selection with
 * stacking, hiding, rotation and groups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using かんたん地積測量図ver1_08;
using static SurveyMap.Tests.FormProbe;

namespace SurveyMap.Tests
{
    public class MouseToolTests
    {
        /// <summary>
        /// Each ink point lies on its shape: the ellipse dragged over 100..300 by 100..200 has its
        /// bottom edge at (200, 200), the slope's tail passes (200, 280), and the boundary mark
        /// must reach 6 pixels right of its centre.
        /// </summary>
        [Theory]
        [InlineData(EditMode.DrawLine, 100, 100, 300, 100, 200, 100, typeof(CustomLine))]
        [InlineData(EditMode.DrawEllipse, 100, 100, 300, 200, 200, 200, typeof(CustomEllipse))]
        [InlineData(EditMode.DrawSlope, 200, 200, 200, 300, 200, 280, typeof(CustomSlope))]
        [InlineData(EditMode.PlaceBoundaryMark, 400, 400, 400, 400, 406, 400, typeof(CustomBoundaryMark))]
        [InlineData(EditMode.PlaceText, 500, 500, 500, 500, 500, 500, typeof(CustomText))]
        public void ToolMakesItsObjectAndDrawsIt(EditMode mode, int x1, int y1, int x2, int y2, int inkX, int inkY, Type type)
        {
            using (var form = new MainForms())
            {
                Drag(form, mode, x1, y1, x2, y2);
                // One gesture must add exactly one object to the empty list.
                var made = Assert.Single(Field<List<ILayerObject>>(form, "canvasObjects"));
                Assert.IsType(type, made);
                Assert.Same(made, Field<ILayerObject>(form, "selectedObject"));
                using (var bmp = Snapshot(form))
                    Assert.True(HasInkNear(bmp, inkX, inkY));
            }
        }

        [Fact]
        public void ImageIsPlacedCentredAtItsPixelSize()
        {
            string file = Path.GetTempFileName();
            using (var source = new Bitmap(40, 20))
            {
                using (var g = Graphics.FromImage(source)) g.Clear(Color.Red);
                source.Save(file, ImageFormat.Png);
            }
            using (var form = new MainForms())
            {
                Call(form, "PlaceImage", file, new PointD(600, 400));
                var image = (CustomImage)Field<List<ILayerObject>>(form, "canvasObjects").Single();
                Assert.Equal(40, image.Width);
                using (var bmp = Snapshot(form))
                {
                    // Centred at (600, 400), the 40 by 20 image spans x 580..620 and y 390..410,
                    // so (610, 403) is red and (570, 400) is white.
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(610, 403).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(570, 400).ToArgb());
                }
            }
        }

        [Fact]
        public void ClickSelectsTopmostVisibleObjectAndHighlightsItsGroup()
        {
            using (var form = new MainForms())
            {
                var objects = Field<List<ILayerObject>>(form, "canvasObjects");
                var lower = new CustomBoundaryMark { Pos = new PointD(100, 100), Size = 10 };
                var upper = new CustomBoundaryMark { Pos = new PointD(105, 100), Size = 10 };
                var turned = new CustomEllipse { Pos = new PointD(300, 300), Width = 200, Height = 20, Angle = 90 };
                var grouped = Line(500, 100, 700, 100);
                var partner = Line(500, 300, 700, 300);
                grouped.GroupId = partner.GroupId = 1;
                objects.AddRange(new ILayerObject[] { lower, upper, turned, grouped, partner });

                // The click at (102, 100) falls within both marks of radius 10. The later one in
                // the list, upper, wins; once it is hidden, the lower one is picked.
                Drag(form, EditMode.SelectEdit, 102, 100, 102, 100);
                Assert.Same(upper, Field<ILayerObject>(form, "selectedObject"));
                upper.IsVisible = false;
                Drag(form, EditMode.SelectEdit, 102, 100, 102, 100);
                Assert.Same(lower, Field<ILayerObject>(form, "selectedObject"));

                // Turned 90 degrees, the 200 by 20 ellipse stands upright over y 200..400. So
                // (300, 380) hits it, while (380, 300), which lies inside the unturned shape, hits
                // nothing.
                Drag(form, EditMode.SelectEdit, 300, 380, 300, 380);
                Assert.Same(turned, Field<ILayerObject>(form, "selectedObject"));
                Drag(form, EditMode.SelectEdit, 380, 300, 380, 300);
                Assert.Null(Field<ILayerObject>(form, "selectedObject"));

                // A click 3 pixels off the grouped line selects it, and its partner at y = 300 is
                // then drawn blue.
                Drag(form, EditMode.SelectEdit, 600, 103, 600, 103);
                Assert.Same(grouped, Field<PropertyGrid>(form, "propertyGrid").SelectedObject);
                using (var bmp = Snapshot(form))
                    Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(600, 300).ToArgb());
            }
        }
    }
}
