/*
 * Checks the exported image by calling the form's private ExportImage into a temp file and reading
 * the pixels back. With an ungrouped line selected, the export must show the full sheet without
 * the grid or a selection colour. With a grouped line selected, only that group is drawn.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using かんたん地積測量図ver1_08;
using static SurveyMap.Tests.FormProbe;

namespace SurveyMap.Tests
{
    public class ExportTests
    {
        private static Bitmap Export(MainForms form)
        {
            string file = Path.GetTempFileName();
            Call(form, "ExportImage", file);
            // Copying into a new Bitmap lets the file-backed one be disposed, which releases its
            // lock on the file.
            using (var saved = new Bitmap(file)) return new Bitmap(saved);
        }

        [Fact]
        public void PngHoldsTheSheetWithoutGridOrMarksOrOnlyTheSelectedGroup()
        {
            using (var form = new MainForms())
            {
                var objects = Field<List<ILayerObject>>(form, "canvasObjects");
                var red = Line(100, 100, 300, 100);
                red.LineColor = Color.Red;
                var grouped = Line(100, 200, 300, 200);
                var partner = Line(100, 300, 300, 300);
                grouped.GroupId = partner.GroupId = 2;
                objects.AddRange(new[] { red, grouped, partner });
                Field<CheckBox>(form, "chkShowGrid").Checked = true;
                // Pressing and releasing at the same point acts as a click; here it selects the
                // red line.
                Drag(form, EditMode.SelectEdit, 200, 100, 200, 100);

                using (var bmp = Export(form))
                {
                    Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(200, 100).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(200, 300).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(30, 400).ToArgb());
                    // The grid check box is on, yet the grid column at x = 100 stays white in the
                    // export.
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(100, 60).ToArgb());
                }

                Drag(form, EditMode.SelectEdit, 200, 200, 200, 200);
                using (var bmp = Export(form))
                {
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(200, 300).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(200, 100).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(30, 400).ToArgb());
                }
            }
        }
    }
}
