using System.Drawing;
using System.Windows.Forms;
using WelteRex.Language;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// The keypad's "please wait" window, shown while a panel command runs.
    /// </summary>
    public class fEclipseWait : Form
    {
        public fEclipseWait()
        {
            Label l = new Label();
            l.Dock = DockStyle.Fill;
            l.TextAlign = ContentAlignment.MiddleCenter;
            l.Text = Translations.Translate("EADC_WAIT");
            Controls.Add(l);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(220, 60);
        }
    }
}
