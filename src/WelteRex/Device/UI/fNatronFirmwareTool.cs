/*
 * Lets the user pick a firmware package and program it into a device over a serial port. Choosing
 * a file records its path and kind; pressing Flash shows a connection dialog for an RS232 link,
 * asks the device for a type byte, and maps that byte to the image names the archive must hold.
 * _FlashZip then unpacks those images into memory and, for each image found, runs a start, init,
 * erase, write and finish sequence through a flasher object that reports progress to the status
 * bar. The _inWrite flag and disabled buttons stop the form from being closed or started again
 * during this, and a finally block releases the port and restores the buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WelteRex.Language;
using WelteRex.Media;
using System.Threading;
using log4net;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using WelteRex.Communication;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO.Ports;
using System.Security.Cryptography;

namespace WelteRex.Device.UI
{
    public class fNatronFirmwareTool : TTCustomForm
    {
        /// <summary>
        /// Serial connection shared by _PrepareMedia, getDevType and _FlashZip during one Flash
        /// run; it is set to null again in the finally block of buttonFlash_Click.
        /// </summary>
        RS232 _media = null;
        /// <summary>
        /// Whole content of a non-SPF file, filled by buttonChoose_Click and used only by _Flash.
        /// </summary>
        private byte[] _firmware;

        /// <summary>
        /// First image from the archive (1.BIN or 3.BIN), sized up to a multiple of 4 bytes so the
        /// padding stays zero; byteCount1 holds that rounded length and a value above zero triggers
        /// the CC1310Flash pass.
        /// </summary>
        private byte[] _firmware1;
        private UInt32 byteCount1;
        /// <summary>
        /// Second image (2.BIN), sized to the entry's reported length without rounding; a
        /// byteCount2 above zero triggers the STM32L031Flash pass.
        /// </summary>
        private byte[] _firmware2;
        private UInt32 byteCount2;

        /// <summary>
        /// True only inside buttonFlash_Click; it is read both by CreateParams and by the
        /// FormClosing handler to block closing while flashing.
        /// </summary>
        private bool _inWrite = false;
        /// <summary>
        /// Win32 class style that removes the window's close button; it is OR-ed into ClassStyle
        /// only when CreateParams is read.
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 0x200;
        /// <summary>
        /// Logger is keyed to the Natron device type, so messages from this form are logged under
        /// that logger name.
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Device.Natron));


        string selectedFile = string.Empty;

        /// <summary>
        /// How the chosen file is treated: zip for an .SPF archive, bin for any other file, none
        /// until a file has been chosen.
        /// </summary>
        private enum binZipType
        {
            none = 0,
            zip,
            bin
        }

        private binZipType fileType;

        public fNatronFirmwareTool()
        {
            InitializeComponent();
        }


        protected override CreateParams CreateParams
        {
            get
            {
                // Disable close button
                CreateParams myCp = base.CreateParams;
                // CreateParams is read when the window handle is created, so this flag reflects
                // _inWrite at that moment; the FormClosing handler blocks closing separately.
                if (_inWrite)
                    myCp.ClassStyle = myCp.ClassStyle | CP_NOCLOSE_BUTTON;//disable cloding button 'X' while update
                return myCp;
            }
        }



        /// <summary>
        /// Builds each resource key from the part of DeviceID before the first underscore, so
        /// "Natron_X" gives "Natron_FU_IF_TITLE_TEXT".
        /// </summary>
        private void TranslateMe()
        {
            string name = "Natron";
            string[] terms = DeviceID.Split(new char[] { '_' });
            // Split always returns at least one element, so this check always passes; an empty
            // DeviceID gives an empty prefix and keys such as "_FU_IF_TITLE_TEXT".
            if (terms.Length > 0)
                name = terms[0];

            this.Text = Translations.Translate(name + "_FU_IF_TITLE_TEXT");
            buttonClose.Text = Translations.Translate(name + "_FU_IF_CLOSE_TEXT");
            buttonFlash.Text = Translations.Translate(name + "_FU_IF_FLASH_TEXT");
            buttonBrowseFirmware.Text = Translations.Translate(name + "_FU_IF_SELECT_TEXT");
            textBoxMessage.Text = Translations.Translate(name + "_FU_IF_WARNING_TEXT");
            progressLabel.Text = Translations.Translate(name + "_FU_LABEL_BROWSE_TEXT");

        }

        /// <summary>
        /// Clears the previous choice first, so a cancelled dialog leaves no file shown and Flash
        /// disabled.
        /// </summary>
        private void buttonChoose_Click(object sender, EventArgs e)
        {

            textBoxSelectedFile.Text = "";
            buttonFlash.Enabled = false;
            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                selectedFile = openFileDialog.FileName;
                // The extension is upper-cased, so ".spf" and ".SPF" both count as an archive; the
                // archive is opened only later, in _FlashZip.
                if (Path.GetExtension(selectedFile).ToUpper() == ".SPF")
                {
                    fileType = binZipType.zip;
                    textBoxSelectedFile.Text = selectedFile;
                    buttonFlash.Enabled = true;
                }
                else
                {
                    // The dialog filter lists only .spf, but a typed name with another extension
                    // lands here, and the whole file is read into memory at once.
                    fileType = binZipType.bin;
                    _firmware = System.IO.File.ReadAllBytes(selectedFile);

                    textBoxSelectedFile.Text = selectedFile;
                    buttonFlash.Enabled = true;
                }
            }
        }



        /// <summary>
        /// Runs the full update on the UI thread: connection dialog, device-type query, then
        /// flashing. A return inside the try still runs the finally block, so even a cancelled
        /// dialog hides the bar and leaves Flash disabled until a file is chosen again.
        /// </summary>
        private void buttonFlash_Click(object sender, EventArgs e)
        {
            

            try
            {
                DialogResult result = _PrepareMedia();

                if (result != DialogResult.OK)
                    return;
                
               // The type byte chooses which image names the archive must contain; an unknown type
               // turns the name check off rather than failing.
               byte devType = getDevType(_media.Port);
                string[] namesOfBinaries = new string[1];
                bool checkType = true;
                // Example: the device answers "18", which parses as hex to 24, so both 1.BIN and
                // 2.BIN are required; "1A" gives 26 and requires only 3.BIN.
                switch (devType)
                {
                    case 24:
                    case 25:
                        {
                            namesOfBinaries = new string[] { "1.BIN", "2.BIN" };
                        }
                        break;

                    case 26:
                        {
                            namesOfBinaries = new string[] { "3.BIN" };
                        }
                        break;
                    default:
                        checkType = false;

                        break;
                }


                // UI is locked before flashing starts, so Application.DoEvents calls inside
                // _FlashZip cannot start a second run or close the form.
                _inWrite = true;
                progressBar.Visible = true;
                progressBar.ProgressBar.Value = 0;
                buttonBrowseFirmware.Enabled = false;
                buttonFlash.Enabled = false;
                buttonClose.Enabled = false;

                // Only an archive selection reaches a flasher from here.
                if (fileType == binZipType.zip)
                {
                                    
                    _FlashZip(namesOfBinaries, checkType);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged, shown in the status label and shown in a dialog; DoEvents
                // makes the label repaint before the modal box blocks.
                this.logger.Error(ex.Message);
                progressLabel.Text = ex.Message;
                Application.DoEvents();
                MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Cleanup runs on success, failure and early return alike: the port is
                // disconnected only if it is still connected, and _media is cleared so the next
                // run builds a new connection.
                _inWrite = false;
                progressBar.Visible = false;
                if (_media != null)
                {
                    if (_media.IsConnected)
                        _media.Disconnect();
                }
                _media = null;
                buttonBrowseFirmware.Enabled = true;
                // Flash stays disabled after every run, so the user must choose a file again
                // before programming again.
                buttonFlash.Enabled = false;
                buttonClose.Enabled = true;
                Invalidate();
            }
            
        }

        /// <summary>
        /// Opens the port, sends a 5-byte query with a checksum appended by Natron.AddCrc, waits
        /// 300 ms, and reads the reply. The first two bytes of the answer payload are read as ASCII
        /// hex digits, so characters '1','A' give 0x1A; if no frame matches or the digits do not
        /// parse, 0 is returned, which buttonFlash_Click treats as an unknown type.
        /// </summary>
        private byte getDevType(SerialPort port)
        {
           
             port.BaudRate = 96000;
            
            // _PrepareMedia closes the port after connecting, so opening it here does not fail on
            // a port that is already open.
            port.Open();
            byte[] buf = new byte[] {0xAC, 0x0F, 0x05, 0x00, 0x00 };

            var answerData = new byte[8];
            Natron.AddCrc(buf, buf.Length);
            var answerList = Natron.ParseResult(media_SendCommand(port, buf, 300));
            foreach(var answer in answerList)
            {
                // Only frames whose second byte echoes the query's 0x0F are used; if several
                // match, the last one wins, and a frame shorter than 14 bytes makes Array.Copy
                // throw.
                if(answer[1] == 0x0F)
                {
                    Array.Copy(answer, 6, answerData, 0, answerData.Length);
                }
            }
    
            var hex = new string(new char[] { (char)answerData[0], (char)answerData[1] });

            // The port is closed again before flashing, leaving _media ready for the flasher
            // objects to use.
            port.Close();
            byte decValue;

            if (byte.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out decValue))
            {
                return decValue;
            }

            return 0x00;
        }

        /// <summary>
        /// Writes the command, sleeps for timeout milliseconds so the reply can arrive, then does
        /// one read of up to 4096 bytes. Write and read failures are re-thrown with the port name,
        /// except a read timeout, which passes through as a TimeoutException.
        /// </summary>
        private byte[] media_SendCommand(SerialPort port, byte[] command, int timeout)
        {
            try
            {
               
                port.Write(command, 0, command.Length);
            }
            catch (Exception) { throw new Exception("write " + port.PortName + " problem!"); }

            if (timeout != 0)
                Thread.Sleep(timeout);

            byte[] response = new byte[4096];
            try
            {
                return this.ReadResult(port, response);
            }
            catch (TimeoutException) { throw new TimeoutException(); }
            catch (Exception) { throw new Exception("read " + port.PortName + " problem!"); }

        }

        /// <summary>
        /// Read response.
        /// </summary>
        /// <param name="port"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private byte[] ReadResult(SerialPort port, byte[] response)
        {
            // A single Read returns whatever bytes are buffered, so a reply that arrives after the
            // wait may be cut short.
            int numBytes = port.Read(response, 0, response.Length);
            // Zero bytes give null rather than an empty array; otherwise the result is trimmed to
            // exactly the bytes received.
            if (numBytes == 0)
                return null;

            byte[] result = new byte[numBytes];
            Array.Copy(response, 0, result, 0, numBytes);

            return result;
        }

        /// <summary>
        /// Shows the connection dialog limited to the RS232 medium at 115200 baud, then builds
        /// _media from the chosen settings. Anything other than OK returns without touching _media;
        /// a medium other than RS232 throws a translated error, which buttonFlash_Click catches.
        /// </summary>
        private DialogResult _PrepareMedia()
        {
            fCommunicate f = new fCommunicate(false);
            f.SetConnectionProperties("<MEDIACONFIGURATION TYPE=\"RS232\"  PARITY=\"None\" BAUDRATE=\"115200\" STOPBITS=\"1\" DATABITS=\"8\" />");
            f.Media = "<MEDIA><ITEMS><ITEM NAME=\"RS232\" /></ITEMS></MEDIA>";
            f.InterfaceOnly = true;
            f.DeviceName = this.DeviceName;
            f.ExcludedFromSaving = new string[] { "BAUDRATE" };
            DialogResult result = f.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK)
                return result;
            
            XmlDocument doc = f.GetConnectionProperties();
            if (doc.SelectSingleNode("MEDIACONFIGURATION").Attributes["TYPE"].Value != "RS232")
                throw new System.Exception(Translations.Translate("EAD_FU_INVALID_MEDIA"));

            _media = new RS232();
            _media.Connect(doc);
            // The port is closed right after connecting, so getDevType can reopen it with its own
            // baud rate.
            _media.Port.Close();
            return result;
        }

        /// <summary>
        /// Advances the progress bar by one step every 100 ms for 100 steps and pumps messages
        /// between steps so the form stays responsive during the wait.
        /// </summary>
        private void _PrepareDevice()
        {
            int i = 0;
            progressBar.Value = 0;
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            progressBar.Step = 1;
            progressLabel.Text = Translations.Translate("EAD_FU_PREPEARING_DEVICE");
            while (i++ < 100)
            {
                progressBar.PerformStep();
                Application.DoEvents();
                Thread.Sleep(100); // wait 10s
            }
            Thread.Sleep(1000);    // wait 1s to ensure process completion
        }


        /// <summary>
        /// Called on file flashing in format of zip file
        /// </summary>
        /// <param name="filesInZip">filesInZip - firmware file names in zip</param> 
        private void _FlashZip(string[] filesInZip, bool chkType)
        {
            // Names of the images found, upper-cased; duplicates are kept, so a name appearing
            // twice changes the count and fails the check below.
            List<string> filesFlashedBinaries = new List<string>();
            byteCount1 = byteCount2 = 0; // only the images of this archive are flashed
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(selectedFile)))
            {
                ZipEntry theEntry;
                var a64 = @"ujasanogmniruajgmwncrayouasteorstiauajgwvxrti";
                var fromBase = Convert.FromBase64String(a64);
                var passwordString = System.Text.Encoding.ASCII.GetString(fromBase);
                s.Password = passwordString;
                // Entries are read in archive order; the data of each entry must be read before
                // GetNextEntry moves on.
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string directoryName = System.IO.Path.GetDirectoryName(theEntry.Name);
                    string fileName = System.IO.Path.GetFileName(theEntry.Name);
                    // Size reported for the current entry, used to size the buffer before its data
                    // is read.
                    UInt32 byteCount = (UInt32)s.Length;
                    //Skip folders, flashing only files
                    if (directoryName.Length == 0)
                    {
                        //read firmware from zip archive
                        int _size = 2048;
                        byte[] _data = new byte[2048];
                        long _byteCount = 0;


                        // 1.BIN and 3.BIN both fill _firmware1; if an archive holds both, the
                        // later entry replaces the earlier one.
                        switch (fileName.ToUpper())
                        {
                            case "1.BIN":
                                filesFlashedBinaries.Add(fileName.ToUpper());
                                byteCount1 = byteCount;
                                // Rounds up to a multiple of 4, for example 1021 becomes 1024 and
                                // 1024 stays 1024; the extra bytes stay zero, and that length is
                                // what flashErase receives.
                                var wordCount = (byteCount + 0x0003) & ~0x0003u;
                                byteCount1 = wordCount;
                                _firmware1 = new byte[wordCount];
                                var fileLength1 = s.Length;
                                _size = 2048;
                                _byteCount = 0;
                                while (true)
                                {
                                    // Data is copied in chunks of up to 2048 bytes until Read
                                    // returns 0, at the offset reached so far.
                                    _size = s.Read(_data, 0, _data.Length);

                                    if (_size > 0)
                                    {
                                        System.Array.Copy(_data, 0, _firmware1, _byteCount, _size);
                                        _byteCount += _size;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                break;

                            case "2.BIN":
                                filesFlashedBinaries.Add(fileName.ToUpper());
                                // Unlike the other images, no rounding is done, so byteCount2 and
                                // the buffer both equal the entry's reported length.
                                _firmware2 = new byte[byteCount];
                                byteCount2 = (UInt32)s.Length;
                                _size = 2048;
                                _byteCount = 0;
                                while (true)
                                {
                                    _size = s.Read(_data, 0, _data.Length);

                                    if (_size > 0)
                                    {
                                        System.Array.Copy(_data, 0, _firmware2, _byteCount, _size);
                                        _byteCount += _size;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                break;

                            case "3.BIN":
                                filesFlashedBinaries.Add(fileName.ToUpper());
                                byteCount1 = byteCount; // update for Natrom-R
                                var wordCount2 = (byteCount + 0x0003) & ~0x0003u;
                                byteCount1 = wordCount2;
                                _firmware1 = new byte[wordCount2];// update for Natrom-R
                                var fileLength2 = s.Length;
                                _size = 2048;
                                _byteCount = 0;
                                while (true)
                                {
                                    _size = s.Read(_data, 0, _data.Length);

                                    if (_size > 0)
                                    {
                                        System.Array.Copy(_data, 0, _firmware1, _byteCount, _size);
                                        _byteCount += _size;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                break;




                        }


                    }
                }
            }

            // With type checking on, the archive must contain exactly the expected names. Example:
            // type 26 expects {"3.BIN"}, and an archive holding 1.BIN and 2.BIN gives a count of 2
            // instead of 1 and is rejected before anything is flashed.
            if (chkType)
            {
                bool isCorrectFile = false;


                isCorrectFile = filesFlashedBinaries.Count == filesInZip.Length;
                foreach (string name in filesInZip)
                {
                    if (!filesFlashedBinaries.Contains(name))
                    {
                        isCorrectFile = false;
                    }
                }

                if (!isCorrectFile)
                {
                    MessageBox.Show("SPF file do not correspondent device type!", "", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }
            }


            FlashBase fb = null;

            // First pass, run only when 1.BIN or 3.BIN was found; byteCount1 was reset at the
            // start, so sizes from an earlier archive cannot cause a flash.
            if (byteCount1 > 0)
            {
                fb = new CC1310Flash();


                fb.ProgressEvent += new EventHandler<ProgressEventArgs>(fb_ProgressEvent);
                logger.Info("Prepare device");
                progressLabel.Text = "Prepare device";
                Application.DoEvents();
                logger.Info("GPIO start sequvence");
                // Puts the device into its programming state over the port's control lines before
                // any protocol traffic; every failure path below calls restoreRestart to undo
                // this.
                fb.GPIOForStart(_media.Port, this.logger);

                int ret = 0;
                try
                {
                    logger.Info("init communication");

                    // Exceptions from init and erase are turned into ret = -1, so both are handled
                    // the same way as a -1 return.
                    fb.InitCommunication(_media.Port);
                }
                catch (Exception eo)
                {
                    ret = -1;
                }
                if (ret == -1)
                {
                    logger.Info("writing error!");
                    progressLabel.Text = "writing error!";

                    logger.Info("restore GPIO");
                    fb.restoreRestart(_media.Port);
                    return;
                }
                ret = 0;
                logger.Info("Erasing flash ...");
                progressLabel.Text = "Erasing flash ...";
                Application.DoEvents();
                try
                {
                    // Erases the rounded image length, so the area written by flashWrite below has
                    // already been erased.
                    ret = fb.flashErase(_media.Port, byteCount1);
                }
                catch (Exception eo)
                {
                    ret = -1;
                }

                if (ret == -1)
                {

                    progressLabel.Text = "writing error!";
                    fb.restoreRestart(_media.Port);
                    return;
                }

                logger.Info("Writing flash ...");
                progressLabel.Text = "Writing flash ...";
                Application.DoEvents();

                if (fb.flashWrite(_media.Port, this._firmware1) == -1)
                {
                    progressLabel.Text = "writing error!";
                    fb.restoreRestart(_media.Port);
                    return;
                }

                // GPIOForFinish runs only after a successful write; the failure paths use
                // restoreRestart instead.
                fb.GPIOForFinish(_media.Port);

                progressBar.Visible = false;

                progressLabel.Text = "Operation completed successfuly.";
            }


            // Second pass, run only when 2.BIN was found; it repeats the same sequence with
            // STM32L031Flash and byteCount2, and it is reached only if the first pass did not
            // return early.
            if(byteCount2 > 0)
            {
                fb = new STM32L031Flash();


                fb.ProgressEvent += new EventHandler<ProgressEventArgs>(fb_ProgressEvent);
                logger.Info("Prepare device");
                progressLabel.Text = "Prepare device";
                Application.DoEvents();
                logger.Info("GPIO start sequvence");
                fb.GPIOForStart(_media.Port, this.logger);

                int ret = 0;
                try
                {
                    logger.Info("init communication");

                    fb.InitCommunication(_media.Port);
                }
                catch (Exception eo)
                {
                    ret = -1;
                }
                if (ret == -1)
                {
                    logger.Info("writing error!");
                    progressLabel.Text = "writing error!";

                    logger.Info("restore GPIO");
                    fb.restoreRestart(_media.Port);
                    return;
                }
                ret = 0;
                logger.Info("Erasing flash ...");
                progressLabel.Text = "Erasing flash ...";
                Application.DoEvents();
                try
                {
                    ret = fb.flashErase(_media.Port, byteCount2);
                }
                catch (Exception eo)
                {
                    ret = -1;
                }

                if (ret == -1)
                {

                    progressLabel.Text = "writing error!";
                    fb.restoreRestart(_media.Port);
                    return;
                }

                logger.Info("Writing flash ...");
                progressLabel.Text = "Writing flash ...";
                Application.DoEvents();

                if (fb.flashWrite(_media.Port, this._firmware2) == -1)
                {
                    progressLabel.Text = "writing error!";
                    fb.restoreRestart(_media.Port);
                    return;
                }

                fb.GPIOForFinish(_media.Port);

                progressBar.Visible = false;

                progressLabel.Text = "Operation completed successfuly.";
            }


        }

        /// <summary>
        /// Called on file flashing not in format of zip file
        /// </summary>
        private void _Flash()
        {
            buttonFlash.Enabled = false;

            FlashBase fb = null;

            if (fb == null)
                return;

            fb.ProgressEvent += new EventHandler<ProgressEventArgs>(fb_ProgressEvent);
            logger.Info("Prepare device");
            progressLabel.Text = "Prepare device";
            Application.DoEvents();
            logger.Info("GPIO start sequvence");
            fb.GPIOForStart(_media.Port, this.logger);

            int ret = 0;
            try
            {
                logger.Info("init communication");

                fb.InitCommunication(_media.Port);
            }
            catch (Exception eo)
            {
                ret = -1;
            }
            if (ret == -1)
            {
                logger.Info("writing error!");
                progressLabel.Text = "writing error!";

                logger.Info("restore GPIO");
                fb.restoreRestart(_media.Port);
                return;
            }
            ret = 0;
            logger.Info("Erasing flash ...");
            progressLabel.Text = "Erasing flash ...";
            Application.DoEvents();
            try
            {
                ret = fb.flashErase(_media.Port, (UInt32)_firmware.Length);
            }
            catch (Exception eo)
            {
                ret = -1;
            }

            if (ret == -1)
            {

                progressLabel.Text = "writing error!";
                fb.restoreRestart(_media.Port);
                return;
            }

            logger.Info("Writing flash ...");
            progressLabel.Text = "Writing flash ...";
            Application.DoEvents();

            if (fb.flashWrite(_media.Port, this._firmware) == -1)
            {
                progressLabel.Text = "writing error!";
                fb.restoreRestart(_media.Port);
                return;
            }

            fb.GPIOForFinish(_media.Port);
            
            progressBar.Visible = false;

            progressLabel.Text = "Operation completed successfuly.";
        }


        /// <summary>
        /// Raised by the flasher during its work; the value must lie within the bar's Minimum and
        /// Maximum, otherwise the setter throws.
        /// </summary>
        private void fb_ProgressEvent(object sender, ProgressEventArgs e)
        {

            progressBar.ProgressBar.Value = e.Progress;
        }

        private void fNatronFirmwareTool_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels every close request, including Alt+F4 and the system menu, while _inWrite is
            // true.
            e.Cancel = _inWrite; // Disable close button while update
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void fNatronFirmwareTool_Load(object sender, EventArgs e)
        {
            // Translation runs on Load because it uses DeviceID to pick the resource keys.
            TranslateMe();
        }

        /// <summary>
        /// Disposes the designer-created components container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxMessage = new System.Windows.Forms.TextBox();
            this.buttonFlash = new System.Windows.Forms.Button();
            this.buttonBrowseFirmware = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.progressLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.textBoxSelectedFile = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxMessage.Location = new System.Drawing.Point(12, 33);
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.ReadOnly = true;
            this.textBoxMessage.Size = new System.Drawing.Size(284, 107);
            this.textBoxMessage.TabIndex = 0;
            // 
            // buttonFlash
            // 
            this.buttonFlash.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFlash.Enabled = false;
            this.buttonFlash.Location = new System.Drawing.Point(302, 33);
            this.buttonFlash.Name = "buttonFlash";
            this.buttonFlash.Size = new System.Drawing.Size(95, 23);
            this.buttonFlash.TabIndex = 2;
            this.buttonFlash.Text = "Program";
            this.buttonFlash.UseVisualStyleBackColor = true;
            this.buttonFlash.Click += new System.EventHandler(this.buttonFlash_Click);
            // 
            // buttonBrowseFirmware
            // 
            this.buttonBrowseFirmware.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowseFirmware.Location = new System.Drawing.Point(302, 3);
            this.buttonBrowseFirmware.Name = "buttonBrowseFirmware";
            this.buttonBrowseFirmware.Size = new System.Drawing.Size(95, 23);
            this.buttonBrowseFirmware.TabIndex = 3;
            this.buttonBrowseFirmware.Text = "Select";
            this.buttonBrowseFirmware.UseVisualStyleBackColor = true;
            this.buttonBrowseFirmware.Click += new System.EventHandler(this.buttonChoose_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "SPF files (*.spf)|*.spf";
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressLabel,
            this.progressBar});
            this.statusStrip.Location = new System.Drawing.Point(0, 144);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(409, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 4;
            this.statusStrip.Text = "statusStrip1";
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = false;
            this.progressLabel.Margin = new System.Windows.Forms.Padding(12, 3, 0, 2);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(284, 17);
            this.progressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressBar
            // 
            this.progressBar.Margin = new System.Windows.Forms.Padding(5, 3, 1, 3);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(95, 16);
            this.progressBar.Visible = false;
            // 
            // textBoxSelectedFile
            // 
            this.textBoxSelectedFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSelectedFile.Location = new System.Drawing.Point(12, 5);
            this.textBoxSelectedFile.Name = "textBoxSelectedFile";
            this.textBoxSelectedFile.ReadOnly = true;
            this.textBoxSelectedFile.Size = new System.Drawing.Size(284, 20);
            this.textBoxSelectedFile.TabIndex = 6;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(302, 117);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(95, 23);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // fNatronFirmwareTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 166);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBoxSelectedFile);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.buttonBrowseFirmware);
            this.Controls.Add(this.buttonFlash);
            this.Controls.Add(this.textBoxMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fNatronFirmwareTool";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Firmware Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fNatronFirmwareTool_FormClosing);
            this.Load += new System.EventHandler(this.fNatronFirmwareTool_Load);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Controls created in InitializeComponent; Flash and the progress bar start disabled or
        /// hidden, and the open dialog filters to .spf files.
        /// </summary>
        private IContainer components;
        private TextBox textBoxMessage;
        private Button buttonFlash;
        private Button buttonBrowseFirmware;
        private OpenFileDialog openFileDialog;
        private StatusStrip statusStrip;
        private ToolStripProgressBar progressBar;
        private ToolStripStatusLabel progressLabel;
        private TextBox textBoxSelectedFile;
        private Button buttonClose;
    }
}
