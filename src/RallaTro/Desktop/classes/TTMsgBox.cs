/*
 * Shows a modal, auto-sized dialog with the message, an OK button and a Help button that hands the
 * topic, help file and base path to TTObjectFactory.ShowHelp.
 */
using System.Drawing;
using System.Windows.Forms;
using WelteRex.Language;

namespace RallaTro.Desktop.classes
{
    /// <summary>
    /// A message box with a Help button that opens the help file at the given topic.
    /// </summary>
    public static class TTMsgBox
    {
        public static void Show(string caption, string text, string helpFile, string helpTopic, string basePath)
        {
            using (Form f = new Form())
            {
                f.Text = caption;
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.StartPosition = FormStartPosition.CenterParent;
                // The chained assignment sets all three to false.
                f.MinimizeBox = f.MaximizeBox = f.ShowInTaskbar = false;
                f.AutoSize = true;
                f.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                // A maximum height of 0 leaves the height free, so long text wraps at 500 pixels
                // and grows downward; UseMnemonic off shows an ampersand as itself.
                panel.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(500, 0), UseMnemonic = false });
                FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button help = new Button { Text = Translations.Translate("HELP") };
                // The Help button has no DialogResult, so clicking it opens help and leaves the
                // dialog open.
                help.Click += (s, e) => TTObjectFactory.ShowHelp(helpTopic, helpFile, basePath);
                buttons.Controls.Add(ok);
                buttons.Controls.Add(help);
                panel.Controls.Add(buttons);
                f.Controls.Add(panel);
                f.AcceptButton = ok;
                // The using block disposes the form once the modal loop returns.
                f.ShowDialog();
            }
        }
    }
}
