/*
 * A Windows Forms window streams text arriving on a serial port into a read-only log box, or just
 * shows a log passed in by the caller. On load, unless in display-only mode, it runs the
 * communication dialog and connects a device object. It sends one byte, takes the device's RS232
 * media, disconnects the device and reopens the port at 250000 baud. A background thread reads
 * buffered port text into a shared string, waits up to two seconds, then marshals to the UI thread
 * to append and clear it. Closing sets the shared error flag, signals the loop to stop, writes a
 * reset string to the port and disconnects.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using WelteRex.Media;
using WelteRex.Device;
using WelteRex.Device.EclipseEntities;
using WelteRex.Language;

using log4net;
using System.IO;

namespace WelteRex.Device.UI
{
    public class fTTEGprs : TTCustomForm
    {
        /// <summary>
        /// Serializes device commands in SendCommand with the RSTS button's port write, so the two
        /// never interleave on the link.
        /// </summary>
        private object lockCommand = new object();

        private EclipseCore device;
        private RS232 _media;

        /// <summary>
        /// Set on closing so the refresh loop wakes from its two-second wait at once and leaves
        /// without touching the form.
        /// </summary>
        private AutoResetEvent _RefreshExitARE = new AutoResetEvent(false);
        /// <summary>
        /// When true, Load returns before connecting, so no port is opened and no refresh thread
        /// starts; showLog sets it.
        /// </summary>
        public bool onlyDisplay = false;
        /// <summary>
        /// Filled by the refresh thread and emptied on the UI thread by _UpdateInterfaceLog.
        /// </summary>
        private String message="";

        /// <summary>
        /// Once true, _RefreshAll, SendCommand and _UpdateInterfaceAll return early; a failed
        /// command or closing the form sets it.
        /// </summary>
        private bool error = false;
        private ErrorTypes errorType;
        private bool _RefreshThreadRunning;
        private Thread _RefreshLoopThread;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.Button RstsBtn;
        private System.Windows.Forms.SaveFileDialog sfd;
        private System.Windows.Forms.Button SaveBtn;

        public fTTEGprs()
        {
            InitializeComponent();
        }

        private void fTTEGprs_Load(object sender, EventArgs e)
        {
            this.Text = Translations.Translate("LOG_TITLE_TEXT");
            if (onlyDisplay)
                return;
            if (!ConnectToPanel())
                return;
            _RefreshThreadRunning = true;
            // Cleared here because the probe command in ConnectToPanel may have set it.
            error = false;
            _RunWaitOp(delegate() { _RefreshAll(); });
            _RunRefreshLoop();
        }

        /// <summary>
        /// Runs the action on its own thread while the form is disabled, pumping window messages
        /// every 1 ms until the thread ends so the window keeps repainting.
        /// </summary>
        private void _RunWaitOp(Action a)
        {
            this.Enabled = false;
            var t = new Thread(new ThreadStart(a));
            t.Start();
            while (!t.Join(1))
                Application.DoEvents();
            this.Enabled = true;
        }

        private void _RefreshAll()
        {
            if (error)
                return;
            // ReadExisting returns only what is already buffered and does not block; an empty read
            // leaves the buffer as it was.
            String s = _media.Port.ReadExisting();
            if (!String.IsNullOrEmpty(s))
                message += s;
        }

        private void _RefreshLoop()
        {
            try
            {
                while (_RefreshThreadRunning && !error)
                {
                    _RefreshAll();
                    // WaitOne returns true only when the event is set on closing, so the loop ends
                    // before invoking onto a form that is going away.
                    if (_RefreshExitARE.WaitOne(new TimeSpan(0, 0, 2)))
                        break;
                    // Invoke blocks this thread until the UI thread has appended and cleared the
                    // buffer.
                    this.Invoke((Action)_UpdateInterfaceAll);
                }
            }
            catch { }
            // Cleared however the loop ends, including after an exception that the empty catch
            // swallowed.
            _RefreshThreadRunning = false;
        }

        private void _UpdateInterfaceAll()
        {
            // An invoke can still arrive while the form is being torn down.
            if (this.Disposing || this.IsDisposed) return;

            if (error)
                return;
            _UpdateInterfaceLog();
        }

        private void _UpdateInterfaceLog()
        {
            textBoxLog.AppendText(this.message);
            message = "";
        }

        private void _RunRefreshLoop()
        {
            _RefreshThreadRunning = true;
            _RefreshLoopThread = new Thread(new ThreadStart(_RefreshLoop));
            _RefreshLoopThread.Start();
        }

        /// <summary>
        /// Returns false, after closing the form, when the dialog is cancelled, Connect throws or
        /// the device reports it is not connected; true means _media's port is open at 250000 baud.
        /// </summary>
        private bool ConnectToPanel()
        {
            WelteRex.Communication.fCommunicate fComm = new WelteRex.Communication.fCommunicate();

            fComm.Media = this.Media;

            if (CommSettings != null)
                fComm.SetConnectionProperties(CommSettings);
            fComm.InterfaceOnly = true;
            fComm.DeviceName = DeviceName;

            if (fComm.ShowDialog() != DialogResult.OK)
            {
                this.Close();
                return false;
            }

            WelteRex.Device.DynamicLoaderBits loader = new DynamicLoaderBits(DeviceClass);
            System.Reflection.Assembly a = System.Reflection.Assembly.Load(loader.ClassName);
            // Loads the assembly named by the loader's class name and builds that type with
            // BasePath as its only constructor argument.
            this.device = (EclipseCore)Activator.CreateInstance(a.GetType(loader.ClassName), new Object[] { BasePath });
            this.device.Timeout = 500;
            System.Xml.XmlDocument commsettings = fComm.GetConnectionProperties();
            // Both branches choose RS232. A missing MEDIACONFIGURATION node or TYPE attribute
            // throws here, outside the try below.
            if (commsettings.SelectSingleNode("MEDIACONFIGURATION").Attributes["TYPE"].Value == "RS232")
            {
                this.device.CommunicationType = TTCommunicationType.RS232;
            }
            else
            {
                this.device.CommunicationType = TTCommunicationType.RS232;
            }

            try
            {
                this.device.Connect(commsettings);
            }
            catch (Exception ex)
            {
                string s = Translations.Translate("COMM_ERROR_OCCURRED_WHILE_COMMUNICATING_WITH_DEVICE");
                s = s + "\r\n" + Translations.Translate("COMM_STAGE") + ": " + Translations.Translate("COMM_CONNECT");
                if (ex != null)
                {
                    // The outer message is left out when it only repeats the inner one, so the
                    // text does not show it twice.
                    if (ex.InnerException == null || ex.InnerException.Message != ex.Message)
                        s = s + "\r\n" + Translations.Translate("COMM_MESSAGE") + ": " + Translations.Translate(ex.Message);
                }
                if (ex.InnerException != null)
                    s = s + "\r\n" + Translations.Translate("COMM_ADDITIONAL_INFORMATION") + ": " + Translations.Translate(ex.InnerException.Message);
                MessageBox.Show(s, Translations.Translate("COMM_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Hide();
                this.Close();
                return false;
            }

            this.device.RetryCount = 3;
            
            if (!this.device.IsConnected)
            {
                MessageBox.Show(Translations.Translate("EADC_CONNERROR"));
                this.Close();
                return false;
            }
            this.device.AdditionalValues = fComm.AdditionalParamsValues;
            try
            {
                // One attempt with failures ignored; its error state is reset later in Load.
                this.SendCommand(new Byte[] { 0x7E }, 1);
            }
            catch (Exception)
            {

            }

            // The media object outlives the device's Disconnect and is reopened directly. If it is
            // not an RS232, _media is null and the next line throws.
            _media = this.device.Media as RS232;
            this.device.Disconnect();

            // This baud rate doubles as the marker for streaming mode that closing and the buttons
            // test before writing.
            _media.Port.BaudRate = 250000;
            _media.Port.Open();
            
            return true;
        }
       
        private void Error(ErrorTypes et)
        {
            error = true;
            errorType = et;
        }


        /// <summary>
        /// Retries only on TimeoutException; any other exception sets the Connect error at once.
        /// With retry 1 and a timeout, i reaches 1 and NoResponse is set. The reply's second byte
        /// must be zero or NoRights is set.
        /// </summary>
        private byte[] SendCommand(byte[] cmd, int retry)
        {
            Byte[] res = null;
            if (error)
                return null;
            int i;
            for (i = 0; i < retry; i++)
            {
                try
                {
                    lock (lockCommand)
                    {
                        res = this.device.SendCommand(cmd);
                    }
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch
                {
                    this.Error(ErrorTypes.Connect);
                    return null;
                }
                break;
            }
            if (i == retry)
            {
                this.Error(ErrorTypes.NoResponse);
                return null;
            }
            if (res == null)
            {
                this.Error(ErrorTypes.NoResponse);
                return null;
            }
            if (res[1] != 0)
            {
                this.Error(ErrorTypes.NoRights);
                return null;
            }
            return res;
        }

        private void _StopRefreshLoopThread()
        {
            // Join waits at most 500 ms, so the thread may still be running when closing goes on.
            _RefreshExitARE.Set();
            if (_RefreshLoopThread != null)
                _RefreshLoopThread.Join(500);
        }

        private void fTTEGprs_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Set before stopping the loop so the loop and any pending UI update bail out
                // first.
                error = true;
                System.Threading.Thread.Sleep(50);
                _StopRefreshLoopThread();
                _RefreshThreadRunning = false;
                System.Threading.Thread.Sleep(50);

                // The reset string goes out only while the port is still in streaming mode.
                // Exceptions from here or from Disconnect are swallowed so the form can always
                // close.
                if (device != null && this.device.IsConnected && _media.Port.BaudRate == 250000)
                {
                    _media.Port.Write("[RST]");
                    System.Threading.Thread.Sleep(50);
                }
                this.device.Disconnect();
            }
            catch
            {
            }
            e.Cancel = false;
        }

        private void SaveBtn_Click(object sender, EventArgs e)
        {
            sfd.Filter = "Text files|*.txt";
            sfd.RestoreDirectory = true;
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // WriteAllText replaces any existing file with the whole log, using its default
                // UTF-8 encoding.
                System.IO.File.WriteAllText(sfd.FileName,textBoxLog.Text);
            }
        }

        private void RstsBtn_Click(object sender, EventArgs e)
        {
            // Same streaming-mode guard as closing; any write failure is ignored.
            if (device != null && this.device.IsConnected && _media.Port.BaudRate == 250000)
            {
                try
                {
                    lock (lockCommand)
                    {
                        _media.Port.Write("[RSTS]");
                    }
                }
                catch (Exception)
                {

                }
            }
        }


        private void button2_Click(object sender, EventArgs e)
        {
            // Drains the buffered text into the log at once instead of waiting for the refresh
            // loop.
            if (device != null && this.device.IsConnected && _media.Port.BaudRate == 250000)
            {
                _UpdateInterfaceLog();
            }
        }


        public void showLog(StringBuilder sb)
        {
            // Set before ShowDialog so the Load handler skips connecting and only the given text
            // is shown.
            this.onlyDisplay = true;
            textBoxLog.Text = sb.ToString();
            RstsBtn.Visible = false;
            SaveBtn.Visible = false;
            this.ShowDialog();


        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a log box anchored on all sides and two bottom buttons, and hooks Load and
        /// FormClosing to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.RstsBtn = new System.Windows.Forms.Button();
            this.sfd = new System.Windows.Forms.SaveFileDialog();
            this.SaveBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxLog
            // 
            this.textBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLog.Location = new System.Drawing.Point(12, 12);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(857, 378);
            this.textBoxLog.TabIndex = 0;
            // 
            // RstsBtn
            // 
            this.RstsBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.RstsBtn.Location = new System.Drawing.Point(12, 408);
            this.RstsBtn.Name = "RstsBtn";
            this.RstsBtn.Size = new System.Drawing.Size(75, 23);
            this.RstsBtn.TabIndex = 1;
            this.RstsBtn.Text = "RSTS";
            this.RstsBtn.UseVisualStyleBackColor = true;
            this.RstsBtn.Click += new System.EventHandler(this.RstsBtn_Click);
            // 
            // SaveBtn
            // 
            this.SaveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.SaveBtn.Location = new System.Drawing.Point(785, 408);
            this.SaveBtn.Name = "SaveBtn";
            this.SaveBtn.Size = new System.Drawing.Size(75, 23);
            this.SaveBtn.TabIndex = 3;
            this.SaveBtn.Text = "Save";
            this.SaveBtn.UseVisualStyleBackColor = true;
            this.SaveBtn.Click += new System.EventHandler(this.SaveBtn_Click);
            // 
            // fTTEGprs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(881, 455);
            this.Controls.Add(this.SaveBtn);
            this.Controls.Add(this.RstsBtn);
            this.Controls.Add(this.textBoxLog);
            this.MinimumSize = new System.Drawing.Size(340, 400);
            this.Name = "fTTEGprs";
            this.Text = "fTTEGprs";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fTTEGprs_FormClosing);
            this.Load += new System.EventHandler(this.fTTEGprs_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
