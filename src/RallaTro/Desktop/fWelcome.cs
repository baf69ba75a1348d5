using System.Drawing;
using System.Windows.Forms;

namespace RallaTro.Desktop
{
    /// <summary>
    /// Splash shown while the program starts. It runs before the language files are checked, so it
    /// uses no Translations.
    /// </summary>
    public class fWelcome : Form
    {
        private Label lTitle;
        private ProgressBar pbProgress;

        public fWelcome()
        {
            InitializeComponent();
            WelteRex.Interface.Images.SetProperIcon(this);
        }

        /// <summary>
        /// Each call steps the bar by 20; after 100 it starts again at 20 (the start has two rounds).
        /// </summary>
        public void Progress()
        {
            pbProgress.Value = pbProgress.Value >= 100 ? 20 : pbProgress.Value + 20;
            Refresh();
        }

        private void InitializeComponent()
        {
            lTitle = new Label();
            pbProgress = new ProgressBar();
            this.SuspendLayout();
            // 
            // lTitle
            // 
            lTitle.Dock = DockStyle.Fill;
            lTitle.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold);
            lTitle.Name = "lTitle";
            lTitle.Text = "RallaTro";
            lTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pbProgress
            // 
            pbProgress.Dock = DockStyle.Bottom;
            pbProgress.Name = "pbProgress";
            pbProgress.Size = new Size(360, 20);
            // 
            // fWelcome
            // 
            this.BackColor = Color.White;
            ClientSize = new Size(360, 140);
            this.Controls.Add(lTitle);
            this.Controls.Add(pbProgress);
            FormBorderStyle = FormBorderStyle.None;
            this.Name = "fWelcome";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
