/*
 * Windows Forms base form carrying device settings in public string fields; the class itself only
 * declares them.
 */
using System.Windows.Forms;
namespace WelteRex.Device.UI
{
    public class TTCustomForm : Form
    {
        public string CommSettings;
        public string BasePath;
        public string HelpFile;
        public string DeviceClass;
        public string WorkingDir;
        public string Media;
        public string ProjectKey;
        public string DeviceID;
        public string DeviceName;

    }
}
