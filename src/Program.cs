/*
 * Entry point: turns on visual styles and GDI text rendering for controls, which must happen
 * before any window exists, then runs the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace かんたん地積測量図ver1_08
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイント
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForms());
        }
    }
}
