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

        public static CustomLine Line(double x1, double y1, double x2, double y2) =>
            new CustomLine { Start = new PointD(x1, y1), End = new PointD(x2, y2) };
    }
}
