using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Stops and restarts the painting of a control while it is filled (WM_SETREDRAW). Where user32
    /// has no SendMessage (Mono), the layout is suspended instead.
    /// </summary>
    public static class DrawingControl
    {
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

        private const int WM_SETREDRAW = 0x000B;

        public static void SuspendDrawing(Control parent)
        {
            try { SendMessage(parent.Handle, WM_SETREDRAW, false, 0); }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { parent.SuspendLayout(); }
        }

        public static void ResumeDrawing(Control parent)
        {
            try { SendMessage(parent.Handle, WM_SETREDRAW, true, 0); }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { parent.ResumeLayout(); }
            parent.Refresh();
        }
    }
}
