using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using かんたん地積測量図ver1_08;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SurveyMap.Tests
{
    /// <summary>
    /// Reaches MainForms' private fields and handlers, and reads the canvas's pixels.
    /// </summary>
    internal static class FormProbe
    {
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Field<T>(MainForms form, string name) => (T)typeof(MainForms).GetField(name, Flags).GetValue(form);

        public static object Call(MainForms form, string name, params object[] args) => typeof(MainForms).GetMethod(name, Flags).Invoke(form, args);

        public static Bitmap Snapshot(MainForms form)
        {
            var canvas = Field<PictureBox>(form, "canvas");
            var bmp = new Bitmap(canvas.Width, canvas.Height);
            canvas.DrawToBitmap(bmp, new Rectangle(0, 0, canvas.Width, canvas.Height));
            return bmp;
        }

        /// <summary>
        /// Picks the mode in the mode box, then presses the mouse at (x1, y1) and lets go at (x2, y2).
        /// </summary>
        public static void Drag(MainForms form, EditMode mode, int x1, int y1, int x2, int y2)
        {
            Field<ComboBox>(form, "cmbMode").SelectedIndex = (int)mode;
            Call(form, "canvas_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
            Call(form, "canvas_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));
        }

        /// <summary>
        /// Whether a dark pixel lies within 3 pixels of (x, y).
        /// </summary>
        public static bool HasInkNear(Bitmap bmp, int x, int y)
        {
            for (int i = x - 3; i <= x + 3; i++)
                for (int j = y - 3; j <= y + 3; j++)
                {
                    Color c = bmp.GetPixel(i, j);
                    if (c.R + c.G + c.B < 300) return true;
                }
            return false;
        }

        public static CustomLine Line(double x1, double y1, double x2, double y2) =>
            new CustomLine { Start = new PointD(x1, y1), End = new PointD(x2, y2) };
    }
}
