/*
 * Tests the quadrature table button. A closed L-shaped lot is split into triangles, with a table
 * and numbered labels. An open chain of lines brings up a window titled 求積表 and adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using かんたん地積測量図ver1_08;
using static SurveyMap.Tests.FormProbe;

namespace SurveyMap.Tests
{
    public class SanshaTableTests
    {
        [Fact]
        public void LShapedLotIsCutIntoTrianglesInsideIt()
        {
            using (var form = new MainForms())
            {
                var objects = Field<List<ILayerObject>>(form, "canvasObjects");
                // The L covers 200 by 100 plus 100 by 100, 30000 square pixels in all, which the
                // table must show as 75.00. Six corners give 6 - 2 = 4 triangles.
                double[][] corners = { new[] { 300.0, 100 }, new[] { 300.0, 200 }, new[] { 200.0, 200 }, new[] { 200.0, 300 }, new[] { 100.0, 300 }, new[] { 100.0, 100 } };
                for (int i = 0; i < 6; i++)
                    objects.Add(Line(corners[i][0], corners[i][1], corners[(i + 1) % 6][0], corners[(i + 1) % 6][1]));

                Call(form, "btnSansha_Click", null, EventArgs.Empty);

                var table = objects.OfType<SanshaTableObject>().Single();
                Assert.Equal("75.00", table.TotalAreaText);
                Assert.Equal(4, table.Rows.Count);
                // The expected height is 76 plus 24 per row, here 172.
                Assert.Equal(52 + 24 * 4 + 24, table.Height);
                var labels = objects.OfType<CustomText>().ToList();
                Assert.Equal(new[] { "1", "2", "3", "4" }, labels.Select(l => l.Text));
                // Every label must lie inside one of the two rectangles that make up the L, never
                // in the missing corner.
                Assert.All(labels, l => Assert.True(l.IsSanshaDimension
                    && ((l.Pos.X > 100 && l.Pos.X < 300 && l.Pos.Y > 100 && l.Pos.Y < 200)
                        || (l.Pos.X > 100 && l.Pos.X < 200 && l.Pos.Y > 100 && l.Pos.Y < 300))));
            }
        }

        [Fact]
        public void NoClosedParcelShowsTheMessageAndAddsNothing()
        {
            using (var form = new MainForms())
            using (var closer = new Timer { Interval = 200 })
            {
                var objects = Field<List<ILayerObject>>(form, "canvasObjects");
                objects.Add(Line(100, 100, 300, 100));
                objects.Add(Line(300, 100, 300, 300));
                var shown = new List<string>();
                // The modal window runs its own message loop, which still fires this timer. The
                // handler records and closes every other open form, so the button handler can
                // return.
                closer.Tick += (s, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        shown.Add(open.Text);
                        open.Close();
                    }
                };
                closer.Start();

                Call(form, "btnSansha_Click", null, EventArgs.Empty);

                Assert.Equal(new[] { "求積表" }, shown);
                Assert.Equal(2, objects.Count);
            }
        }
    }
}
