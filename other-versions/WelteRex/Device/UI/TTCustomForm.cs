using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelteRex.Device.UI
{
    /// <summary>
    /// Base settings form for drivers; the public fields are set by the host before showing it, and
    /// subclasses override the SetFormParam methods as needed.
    /// </summary>
    public class TTCustomForm : Form
    {
        public string CommSettings;
        public string BasePath;
        public string HelpFile;
        public string DeviceClass;
        public string WorkingDir;
        /// <summary> Medium of the device - serial port, tcp/ip, etc. </summary>
        public string Media;
        public string ProjectKey;
        /// <summary> ID of the device - RoboTEServer/TestTool parameter </summary>
        public string DeviceID;
        /// <summary> Display name of the driver </summary>
        public string DeviceName;

        public event EventHandler CustomInit;
        public event EventHandler CustomOk;
        public event EventHandler CustomDone;

        /// <summary>
        /// Both parameter hooks do nothing unless overridden.
        /// </summary>
        public virtual void SetFormParam(List<string> param)
        {
        }

        public virtual void SetFormParams(Dictionary<string, string> param)
        {
        }
    }
}
