/*
 * Shows a dialog where the user picks a transport (RS232, modem, USB or TCP) and edits its
 * settings, then either returns them to the caller or runs a device operation on a background
 * thread. The constructor fills the port lists, defaults, translations and TCP settings from disk.
 * On Load the form removes the tabs that Media does not list, fills the USB list from HIDManager
 * filtered by USBDEVICES, and restores the settings saved under DeviceName in
 * InterfaceData.Instances. The Start button validates the selected medium, saves the settings,
 * asks for additional parameters, raises CustomOk and then either closes with OK or calls
 * Communicate. Communicate hands a CommunicationData to a worker thread and polls it until the
 * worker ends. Each tab's Tag holds the media code that links the page to the XML TYPE, CommType
 * and the saved state.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;

using log4net;

using WelteRex.Device;
using WelteRex.Interface;
using WelteRex.Language;
using WelteRex.USB;
using WelteRex.Media;

namespace WelteRex.Communication
{
    /// <summary>
    /// Provides UI and functionality for communicating with a given <see cref="Device"/>
    /// </summary>
    public partial class fCommunicate : System.Windows.Forms.Form
    {
        /// <summary>
        /// Worker for the current run, created anew by each Communicate call; bClose_Click uses it
        /// to disconnect a run that has started.
        /// </summary>
        private Communication commWorker;
        /// <summary>
        /// A reference to concrete device memory operator instance.
        /// </summary>
        public IMemoryOperations memOp;

        /// <summary>
        /// A <see cref="Device"/> configuration xml file.
        /// </summary>
        public String xml;
        /// <summary>
        /// The full path to the folder where the communication should save read/write log files.
        /// </summary>
        public string BasePath;
        /// <summary>
        /// Path to the device configuration file.
        /// </summary>
        public string ReadXml;
        /// <summary>
        /// <see cref="Device"/> properties.
        /// </summary>
        public string WriteXml, LogXml, TimeXml;
        /// <summary>
        /// Custom command as passed from the main UI for execution on the <see cref="Device"/> 
        /// by the communication.
        /// </summary>
        public CustomCommandProperties CustomCommandProperties;
        /// <summary>
        /// Describes type that should derive <see cref="Device"/> and be used for communicating 
        /// with the relevant <see cref="Device"/>.
        /// </summary>
        public string DeviceClass;
        /// <summary>
        /// Passed parameters to be displayed before communication.
        /// </summary>
        public string AdditionalParams,
        /// <summary>
        /// All supported media by the communication
        /// </summary> 
            Media,
            DeviceName;
        /// <summary>
        /// Passed to the communication the reference to the excluded from serialisation properties.
        /// </summary>
        public string[] ExcludedFromSaving;
        /// <summary>
        /// Passed to the communication the reference to all available hid devices.
        /// </summary>
        public List<String> USBDEVICES;
        /// <summary>
        /// Passed to the communication the current user parameters.
        /// </summary>
        public XmlDocument AdditionalParamsValues;
        /// <summary>
        /// Result from the communication.
        /// </summary>
        /// <value>Possible values from <see cref="WelteRex.Interface.Operation"/> enum.</value>
        /// <remarks>Retreived reference to xml to be saved and used later. Also raised event 
        /// depending on the operation.</remarks>
        public int result;
        /// <summary>
        /// Operation to be executed by the communication obtained from <see cref="WelteRex.Interface.Operation"/> enumeration.
        /// </summary>
        public Operation Operation;

        /// <summary>
        /// Passed to the communication the list of <see cref="WelteRex.Interface.ChangeDic"/> as programmed by the user.
        /// </summary>
        public List<ChangeDic> swapDics;
       /// <summary>
       /// Determines if only communication interface (<see cref="fCommunicate"/> form) should be loaded or 
       /// the <see cref="Device"/> to be communicated with.
       /// </summary>
        public bool InterfaceOnly;

        /// <summary>
        /// Thread that runs commWorker.Communicate with the CommunicationData for a run; it is
        /// assigned in Communicate.
        /// </summary>
        private Thread workerThread;

        /// <summary>
        /// Event is raised after the communication form is loaded and before any communication operation. 
        /// Attached to <see cref="Device.Init"/> with eventhandling.
        /// </summary>
        public event EventHandler CustomInit;
        /// <summary>
        /// Event is raised when 'OK' button is clicked. Attached to <see cref="Device.Ok"/> with eventhandling.
        /// </summary>
        public event EventHandler CustomOk;
        /// <summary>
        /// Event is raised at the end of a communication operation. Attached to <see cref="Device.Finaliser"/>
        /// with eventhandling.
        /// </summary>
        public event EventHandler CustomFinaliser; 

        /// <summary>
        /// When false, _SaveInterfaceData and _RestoreInterfaceData return at once, so
        /// InterfaceData.Instances is neither read nor written by this form.
        /// </summary>
        bool _DoSaveRestoreInterfaceData = true;

        ILog _logger;

        /// <summary>
        /// The steps run in order: controls are created, tab tags are set, port lists are filled,
        /// translations replace the designer texts, and default values are loaded. Settings applied
        /// later by SetConnectionProperties or by the restore in Load override these defaults.
        /// </summary>
        public fCommunicate()
        {
            InitializeComponent();
            Images.SetProperIcon(this);

            // Tags must exist before any code unboxes SelectedTab.Tag, which happens in
            // GetConnectionProperties, Communicate and the save and restore of interface data.
            _InitTabTags();
            this.AddCommPorts();
            // Download is only the default; callers assign Operation before pressing Start
            // matters.
            Operation = Operation.Download;
            this.Translate();
            // Runs after AddCommPorts, so these defaults do not depend on whether any serial port
            // exists.
            this.InitValues();
            // By default Start runs the communication instead of only returning the chosen
            // settings.
            InterfaceOnly = false;
            
        }

        /// <summary>
        /// Runs the full parameterless constructor first, then sets whether per-device settings are
        /// saved and restored.
        /// </summary>
        public fCommunicate(bool doSaveRestoreInterfaceData)
            : this()
        {
            _DoSaveRestoreInterfaceData = doSaveRestoreInterfaceData;
        }

        /// <summary>
        /// Removes the saved settings for one device name, so the next form for that device starts
        /// from defaults, config files and Media.
        /// </summary>
        public static void InvalidateInterfaceData(string key)
        {
            InterfaceData.Instances.Remove(key);
        }

        /// <summary>
        /// Drops the saved settings of every device.
        /// </summary>
        public static void InvalidateInterfaceData()
        {
            InterfaceData.Instances.Clear();
        }

        /// <summary>
        /// These Tag values are the media codes (TTCommunicationType) used by GetConnectionProperties,
        /// CommunicationData.CommType and the saved interface data. They must stay stable even when
        /// tabs are removed.
        /// </summary>
        private void _InitTabTags()
        {
            // Each value is stored as a boxed int, which is what the (int) and (Int32) unboxing
            // casts elsewhere expect.
            tpRS232.Tag = (int)TTCommunicationType.RS232;
            tpModem.Tag = (int)TTCommunicationType.MODEM;
            tpUSB.Tag = (int)TTCommunicationType.USB;
            tpTcp.Tag = (int)TTCommunicationType.TCP;
        }

        /// <summary>
        /// Lists serial ports by number only, without the COM prefix. Keys are sorted as strings
        /// and duplicates are skipped, so COM3, COM10 and COM1 give the items "1", "10", "3".
        /// </summary>
        private void AddCommPorts()
        {
            SortedList<string, string> _sortedList = new SortedList<string, string>();

            foreach (string portName in System.IO.Ports.SerialPort.GetPortNames())
            {
                if (!_sortedList.ContainsKey(portName.Replace("COM", "")))
                {
                    _sortedList.Add(portName.Replace("COM", ""), "");
                }
            }

            // The same numbers are added to the RS232 and modem lists, so both lists hold the same
            // items at the same indexes.
            for (int i = 0; i < _sortedList.Keys.Count; i++)
            {
                ddlRSComPort.Items.Add(_sortedList.Keys[i]);
                ddlMComPort.Items.Add(_sortedList.Keys[i]);
            }

            // With no ports both lists stay empty with no selection, and PossibleComm then rejects
            // the RS232 and modem tabs.
            if (ddlRSComPort.Items.Count > 0)
            {
                ddlRSComPort.SelectedItem = ddlRSComPort.Items[0];
                ddlMComPort.SelectedItem = ddlMComPort.Items[0];
            }

        }

        /// <summary>
        /// Replaces the designer texts with translations looked up by key; for example, the Start
        /// button gets the text for "OK".
        /// </summary>
        private void Translate()
        {
            tpModem.Text = Translations.Translate("MODEM");
            tpRS232.Text = Translations.Translate("RS232");
            tpUSB.Text = Translations.Translate("USB");
            tpTcp.Text = Translations.Translate("TP_TCP");
            lRSBaudRate.Text = Translations.Translate("BAUDRATE");
            lMBaudRate.Text = Translations.Translate("BAUDRATE");
            lRSComPort.Text = Translations.Translate("COMPORT");
            lMComPort.Text = Translations.Translate("COMPORT");
            lRSDataBits.Text = Translations.Translate("DATABITS");
            lMDataBits.Text = Translations.Translate("DATABITS");
            lRSParity.Text = Translations.Translate("PARITY");
            lMParity.Text = Translations.Translate("PARITY");
            lRSStopBits.Text = Translations.Translate("STOPBITS");
            lMStopBits.Text = Translations.Translate("STOPBITS");
            lMNumber.Text = Translations.Translate("TELNUMBER");
            lMRetry.Text = Translations.Translate("RETRYCOUNT");
            lTHost.Text = Translations.Translate("HOST");
            lTPort.Text = Translations.Translate("PORT");
            bDownload.Text = Translations.Translate("OK");
            bClose.Text = Translations.Translate("CANCEL");
            lInitString.Text = Translations.Translate("INITSTRING");
            bHelp.Text = Translations.Translate("HELP");
            lAvailableUSBDevs.Text = Translations.Translate("COMM_AVAILABLE_USB_DEVS");
            Text = Translations.Translate("COMMUNICATION");
        }

        /// <summary>
        /// Sets the defaults: parity at index 0 ("None"), 9600 baud, 1 stop bit, 8 data bits and 3
        /// modem retries. On these drop-down lists, setting Text selects the matching item.
        /// </summary>
        private void InitValues()
        {
            ddlRSParity.SelectedIndex = 0;
            ddlRSBaudRate.Text = "9600";
            ddlRSStopBits.Text = "1";
            nuRSDatabits.Value = 8;
            ddlMParity.SelectedIndex = 0;
            ddlMBaudRate.Text = "9600";
            ddlMStopBits.Text = "1";
            nuMDataBits.Value = 8;
            nuMRetry.Value = 3;

            // GetFromModemXML returns an empty string on any failure, so a missing modem config
            // leaves the field blank.
            tbInitString.Text = GetFromModemXML();

            // Load tcp_config.xml if exists
            try
            {
                // Any error while reading the TCP config is swallowed. Values applied before the
                // error stay set: for example, a valid HOST remains in place when PORT is not
                // numeric.
                this._LoadTCPSettings();
            }
            catch (Exception)
            {
                
            }

        }

        /// <summary>
        /// Reads HOST and PORT from config\tcp_config.xml next to the executable. A missing file,
        /// element or VALUE attribute leaves that control unchanged.
        /// </summary>
        private void _LoadTCPSettings()
        {
            // Path is built from the executable folder, not the current directory.
            string path = Path.GetDirectoryName(Application.ExecutablePath) + "\\config\\tcp_config.xml";

            // Load tcp_config.xml if exists
            if (File.Exists(path))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(File.ReadAllText(path));

                // Get HOST value
                XmlNode node = doc.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='HOST']");
                if (node != null)
                {
                    XmlAttribute hostValue = node.Attributes["VALUE"];
                    if (hostValue != null)
                    {
                        this.ipTHost.Text = hostValue.Value;
                    }
                }

                // Get PORT value
                node = doc.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='PORT']");
                if (node != null)
                {
                    XmlAttribute portValue = node.Attributes["VALUE"];
                    if (portValue != null)
                    {
                        // Convert.ToInt32 throws on non-numeric text, and the NumericUpDown throws
                        // for values outside 0..65535; either exception goes up to InitValues.
                        this.nuTPort.Value = Convert.ToInt32(portValue.Value);
                    }
                }
            }
        }

        /// <summary>
        /// bClose has DialogResult Cancel, so the form's DialogResult is already Cancel when this
        /// runs, which replaces any Retry left by failed validation.
        /// </summary>
        private void bClose_Click(object sender, EventArgs e)
        {
            // workerThread is assigned when the first run starts and is not cleared afterwards.
            // Any close after a run therefore disconnects and aborts the worker thread.
            if (workerThread != null)
            {
                // The worker's connection is closed before the thread is aborted.
                commWorker.Disconnect();
                workerThread.Abort();
            }
            // With DialogResult set to Cancel, fCommunicate_FormClosing does not block this close.
            this.Close();
        }

        /// <summary>
        /// Apply communication settings to the interface.
        /// </summary>
        /// <param name="props">Communication configuration setting in XML.</param>
        public void SetConnectionProperties(String props)
        {
            // Reads the MEDIACONFIGURATION XML written by GetConnectionProperties and fills the
            // controls of the medium named by TYPE.
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, external DTDs and entities in the loaded text are not fetched.
            xdoc.XmlResolver = null;
            // Malformed XML throws here, before any control changes, and the exception goes to the
            // caller.
            xdoc.LoadXml(props);

            // The root element is taken as the document's last child, so a declaration before it
            // is skipped. A TYPE matching no case leaves the form unchanged. A missing TYPE
            // attribute throws. The medium's tab is selected by page, as the Media description may
            // have removed tabs before it; a medium whose tab was removed keeps the current one.
            XmlNode node = xdoc.LastChild;
            switch (node.Attributes["TYPE"].Value)
            {
                case "RS232":
                    {
                        if (this.tcComm.TabPages.Contains(tpRS232)) this.tcComm.SelectedTab = tpRS232;
                        try
                        {
                            // A stored value such as "COM5" becomes "5" to match the list items. A
                            // value shorter than three characters throws, and that error is
                            // ignored so the other fields still load.
                            ddlRSComPort.Text = node.Attributes["COM"].Value.Remove(0, 3);
                        }
                        catch { }
                        // A missing PARITY, BAUDRATE, STOPBITS or DATABITS attribute throws a
                        // NullReferenceException, and fields applied before it stay changed.
                        ddlRSParity.Text = node.Attributes["PARITY"].Value;
                        ddlRSBaudRate.Text = node.Attributes["BAUDRATE"].Value;
                        ddlRSStopBits.Text = node.Attributes["STOPBITS"].Value;
                        // DATABITS must be an integer inside the NumericUpDown's range, otherwise
                        // this line throws.
                        nuRSDatabits.Value = Convert.ToInt32(node.Attributes["DATABITS"].Value);
                        break;
                    }
                case "MODEM":
                    {
                        if (this.tcComm.TabPages.Contains(tpModem)) this.tcComm.SelectedTab = tpModem;
                        try
                        {
                            ddlMComPort.Text = node.Attributes["COM"].Value.Remove(0, 3);
                        }
                        catch { }
                        ddlMParity.Text = node.Attributes["PARITY"].Value;
                        ddlMBaudRate.Text = node.Attributes["BAUDRATE"].Value;
                        ddlMStopBits.Text = node.Attributes["STOPBITS"].Value;
                        nuMDataBits.Value = Convert.ToInt32(node.Attributes["DATABITS"].Value);
                        // MYNUMBER and INITSTRING are required for MODEM. RETRYCOUNT is not read
                        // here, so nuMRetry keeps its current value.
                        tbMNumber.Text = node.Attributes["MYNUMBER"].Value;
                        tbInitString.Text = node.Attributes["INITSTRING"].Value;
                        break;
                    }
                case "USB":
                    {
                        // For USB only the tab is selected; the device attributes in the XML do
                        // not change the list selection.
                        if (this.tcComm.TabPages.Contains(tpUSB)) this.tcComm.SelectedTab = tpUSB;
                        break;
                    }
                case "TCP":
                    {
                        if (this.tcComm.TabPages.Contains(tpTcp)) this.tcComm.SelectedTab = tpTcp;
                        // HOST text goes straight into the IP control, and PORT must be an integer
                        // in 0..65535.
                        this.ipTHost.Text = node.Attributes["HOST"].Value;
                        this.nuTPort.Value = Convert.ToInt32(node.Attributes["PORT"].Value);
                        break;
                    }
            }
        }

        /// <summary>
        /// Gets modem init string from config/modem_config.xml.
        /// </summary>
        /// <returns>Modem string</returns>
        private String GetFromModemXML()
        {
            // Any failure returns an empty string, including a missing file, a missing INIT_STRING
            // element or a missing VALUE attribute.
            try
            {
                XmlDocument doc = new XmlDocument();
                string path = Path.GetDirectoryName(Application.ExecutablePath) + "\\config\\modem_config.xml";
                doc.LoadXml(File.ReadAllText(path));
                return doc.SelectSingleNode("/ELEMENTS/ELEMENT[@ID='INIT_STRING']").Attributes["VALUE"].Value;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Gets <see cref="Device"/> communication configuration.
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetConnectionProperties()
        {
            // Builds a document whose single MEDIACONFIGURATION element has a TYPE and the
            // attributes of the selected tab. Save writes this document, and Communicate passes it
            // as ConnectionProperties.
            XmlDocument xdoc = new XmlDocument();

            XmlNode newNode = xdoc.CreateNode(XmlNodeType.Element, "MEDIACONFIGURATION", null);
            xdoc.AppendChild(newNode);
            XmlAttribute type = xdoc.CreateAttribute("TYPE");
            newNode.Attributes.Append(type);

            XmlAttribute com=null, parity=null, baudrate=null, stopbits=null, databits=null, number=null, retries=null, host=null,
                        port=null, init=null, devicePath=null, vid=null, pid=null, productString = null;
            // The switch works on the tab's media code, not on its position, so removed tabs do
            // not change which case runs.
            switch ((Int32)tcComm.SelectedTab.Tag)
            {
                case (int)TTCommunicationType.RS232:
                    { 
                        type.Value = "RS232";  
                        com = xdoc.CreateAttribute("COM");
                        // The COM prefix removed by AddCommPorts is added back, so item "5" gives
                        // "COM5"; with no selection the value is just "COM".
                        com.Value = "COM" + ddlRSComPort.SelectedItem;
                        parity = xdoc.CreateAttribute("PARITY");
                        parity.Value = ddlRSParity.Text;
                        baudrate = xdoc.CreateAttribute("BAUDRATE");
                        baudrate.Value = ddlRSBaudRate.Text;
                        stopbits = xdoc.CreateAttribute("STOPBITS");
                        stopbits.Value = ddlRSStopBits.Text;
                        databits = xdoc.CreateAttribute("DATABITS");
                        // Data bits are written from the control's Text, while retries and the TCP
                        // port use Value.ToString().
                        databits.Value = nuRSDatabits.Text;

                        break;
                    }
                case (int)TTCommunicationType.MODEM:
                    { 
                        type.Value = "MODEM";
                        com = xdoc.CreateAttribute("COM");
                        com.Value = "COM" + ddlMComPort.SelectedItem;
                        parity = xdoc.CreateAttribute("PARITY");
                        parity.Value = ddlMParity.Text;
                        baudrate = xdoc.CreateAttribute("BAUDRATE");
                        baudrate.Value = ddlMBaudRate.Text;
                        stopbits = xdoc.CreateAttribute("STOPBITS");
                        stopbits.Value = ddlMStopBits.Text;
                        databits = xdoc.CreateAttribute("DATABITS");
                        databits.Value = nuMDataBits.Text;
                        number = xdoc.CreateAttribute("MYNUMBER");
                        number.Value = tbMNumber.Text; 
                        init = xdoc.CreateAttribute("INITSTRING");
                        init.Value = tbInitString.Text;
                        retries = xdoc.CreateAttribute("RETRYCOUNT");
                        retries.Value = nuMRetry.Value.ToString();

                        break;
                    }
                case (int)TTCommunicationType.USB:
                    { 
                        type.Value = "USB";
                        
                        // With no device selected, the USB element carries only TYPE.
                        HIDInfoSet item = listBoxUSBDevices.SelectedItem as HIDInfoSet;

                        if (item != null)
                        {
                            devicePath = xdoc.CreateAttribute("DEVICE_PATH");
                            devicePath.Value = item.DevicePath;

                            vid = xdoc.CreateAttribute("VID");
                            vid.Value = item.Vid.ToString();

                            pid = xdoc.CreateAttribute("PID");
                            pid.Value = item.Pid.ToString();

                            productString = xdoc.CreateAttribute("PRODUCT_STRING");
                            productString.Value = item.ProductString;
                        }
                        break;
                    }
                case (int)TTCommunicationType.TCP:
                    { 
                        type.Value = "TCP";
                        host = xdoc.CreateAttribute("HOST");
                        host.Value = ipTHost.Text;
                        port = xdoc.CreateAttribute("PORT");
                        port.Value = nuTPort.Value.ToString();

                        break;
                    }
            }

            // Attributes are appended in a fixed order after the switch. Null ones are skipped, so
            // each TYPE carries only its own attributes: RS232 gives TYPE, COM, PARITY, BAUDRATE,
            // STOPBITS and DATABITS.
            if (com != null)
                newNode.Attributes.Append(com);

            if (parity != null)
                newNode.Attributes.Append(parity);

            if (baudrate != null)
                newNode.Attributes.Append(baudrate);

            if (stopbits != null)
                newNode.Attributes.Append(stopbits);

            if (databits != null)
                newNode.Attributes.Append(databits);

            if (number != null)
                newNode.Attributes.Append(number);

            if (retries != null)
                newNode.Attributes.Append(retries);

            if (host != null)
                newNode.Attributes.Append(host);

            if (port != null)
                newNode.Attributes.Append(port);

            if (init != null)
                newNode.Attributes.Append(init);

            if (devicePath != null)
                newNode.Attributes.Append(devicePath);

            if (vid != null)
                newNode.Attributes.Append(vid);

            if (pid != null)
                newNode.Attributes.Append(pid);

            if (productString != null)
                newNode.Attributes.Append(productString);

            return xdoc;
        }

        /// <summary>
        /// Runs the selected Operation on a worker thread and blocks this handler until the worker
        /// sets a nonzero data.result. Value 2 means failure; any other nonzero value is treated as
        /// success.
        /// </summary>
        private void Communicate()
        {
            // Start stays disabled and the busy image stays visible until failure re-enables them;
            // on success the form closes.
            bDownload.Enabled = false;
            pbProcess.Visible = true;
            CommunicationData data = new CommunicationData();
            commWorker = new Communication();
            commWorker.memOp = this.memOp;

            data.DeviceClass = DeviceClass;
            data.LogXml = LogXml;
            data.Operation = this.Operation;
            data.ReadXml = ReadXml;
            // Zero marks the run as in progress; the wait loop below ends only when the worker
            // changes it.
            data.result = 0;
            data.exception = null;
            data.TimeXml = TimeXml;
            data.CustomCommandProperties = CustomCommandProperties;
            data.WriteXml = WriteXml;
            data.xml = xml;
            data.BasePath = this.BasePath;
            // Settings come from the tab selected now, and CommType on the next line uses the same
            // tab's code.
            data.ConnectionProperties = GetConnectionProperties();
            data.CommType = (int)tcComm.SelectedTab.Tag;
            // The worker gets the values returned by the additional parameters dialog, not the
            // AdditionalParams description.
            data.AdditionalParams = this.AdditionalParamsValues;
            data.swapDics = swapDics;

            // Pumps pending messages so the disabled button and busy image are painted before the
            // worker starts.
            Application.DoEvents();

            this.result = 0;
            this.workerThread = new Thread(new ParameterizedThreadStart(commWorker.Communicate));
            workerThread.Start(data);
            // Polls every 10 ms and pumps messages meanwhile, so the form keeps painting and
            // bClose can still be clicked during the run.
            while (data.result == 0)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            if (data.result == 2)
            {
                // Exception types not matched below are reported as a connection-stage failure.
                String err = Translations.Translate("COMM_CONNECT");

                if (data.exception is ConnectException)
                    err = Translations.Translate("COMM_CONNECT");
                else if (data.exception is ReadException)
                    err = Translations.Translate("COMM_READ");
                else if (data.exception is WriteException || 
                    data.exception is PanelIsInLocalSessionException ||
                    data.exception is DisarmFirstException)
                    err = Translations.Translate("COMM_WRITE");

                // When the inner exception is a VersionMissmatchException no error box is shown,
                // but the controls are still reset below.
                if ((data.exception.InnerException == null) || !(data.exception.InnerException is WelteRex.Interface.VersionMissmatchException))
                {
                    String errstr = Translations.Translate("COMM_ERROR_OCCURRED_WHILE_COMMUNICATING_WITH_DEVICE");
                    // The operation name forms the translation key: Operation.Download looks up
                    // "COMM_DOWNLOAD".
                    errstr += "\r\n" + Translations.Translate("COMM_OPERATION") + ": " + Translations.Translate("COMM_" + data.Operation.ToString().ToUpper());
                    errstr += "\r\n" + Translations.Translate("COMM_STAGE") + ": " + err;
                    if (data.exception != null)
                    {
                        // The outer message is shown only when it differs from the inner one, so
                        // the same text is not printed twice.
                        if (data.exception.InnerException == null || (data.exception.InnerException.Message != data.exception.Message))
                        {
                            // Exception messages are passed through Translate, so a message can
                            // itself be a translation key.
                            errstr += "\r\n" + Translations.Translate("COMM_MESSAGE") + ": " + Translations.Translate(data.exception.Message);
                        }
                    }
                    if(data.exception.InnerException != null)
                        errstr += "\r\n" + Translations.Translate("COMM_ADDITIONAL_INFORMATION") + ": " + Translations.Translate(data.exception.InnerException.Message);

                    MessageBox.Show(errstr, Translations.Translate("COMM_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                bDownload.Enabled = true;
                pbProcess.Visible = false;
                // bDownload's DialogResult OK had already set the form to close; None keeps it
                // open for another try.
                DialogResult = DialogResult.None;
            }
            // The worker's xml is copied back after every run, whatever the result.
            xml = data.xml;
            if (data.result != 2)
            {
                // On success CustomFinaliser runs before the completion message; operations
                // without a case below show no message.
                if (CustomFinaliser != null)
                    CustomFinaliser.Invoke(this, null);
                switch (this.Operation)
                {
                    case Operation.Download:
                        {
                            MessageBox.Show(Translations.Translate("DOWNLLOADDONE"));
                            break;
                        }
                    case Operation.Upload:
                        {
                            MessageBox.Show(Translations.Translate("UPLOADDONE"));
                            break;
                        }
                    case Operation.Clock:
                        {
                            MessageBox.Show(Translations.Translate("CLOCKDONE"));
                            break;
                        }
                    case Operation.CustomCommand:
                        {
                            // Custom commands report success using the text of their own
                            // properties.
                            MessageBox.Show(data.CustomCommandProperties.Text + ": OK");
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Checks only the selected tab. Serial tabs need at least one port. TCP needs a host with
        /// no empty octet and a nonzero port. USB needs at least one listed device, whether or not
        /// one is selected.
        /// </summary>
        private PossibleCommResult PossibleComm()
        {
            if (this.tcComm.SelectedTab == tpRS232 && ddlRSComPort.Items.Count == 0)
            {
                return PossibleCommResult.InvalidComPort;
            }

            if (this.tcComm.SelectedTab == tpModem && ddlMComPort.Items.Count == 0)
            {
                return PossibleCommResult.InvalidComPort;
            }

            if (this.tcComm.SelectedTab == tpTcp)
            {
                // The IP control shows dots between empty octets. The empty control "..." starts
                // with ".", "10.0.0." ends with ".", and "10..0.1" contains "..", so all three are
                // rejected.
                if (this.ipTHost.Text == string.Empty
                    || this.ipTHost.Text.StartsWith(".")
                    || this.ipTHost.Text.Contains("..")
                    || this.ipTHost.Text.EndsWith("."))
                {
                    return PossibleCommResult.InvalidTcpHost;
                }

                if (this.nuTPort.Value == 0)
                {
                    return PossibleCommResult.InvalidTcpPort;
                }
            }
            else if (this.tcComm.SelectedTab == tpUSB && listBoxUSBDevices.Items.Count == 0)
            {
                return PossibleCommResult.InvalidUSBPort;
            }

            return PossibleCommResult.OK;
        }

        /// <summary>
        /// Counts the PARAM children of the root element. For Download, params whose SHOWONREAD is
        /// "0" or "false" in any case are skipped; other operations count every PARAM. With two
        /// PARAMs, one having SHOWONREAD="False", Download counts 1 and returns true.
        /// </summary>
        bool checkParams(Operation op, String prms)
        {
            Int32 itemsToOperator = 0;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(prms);
            foreach (XmlNode _node in doc.LastChild.SelectNodes("PARAM"))
            {
                if ((op == Operation.Download) && (_node.Attributes["SHOWONREAD"] != null))
                {
                    String _shownOnRead = _node.Attributes["SHOWONREAD"].Value.ToUpper();
                    if ((_shownOnRead == "0") || (_shownOnRead == "FALSE"))
                    {
                        continue;
                    }
                }
                itemsToOperator++;
            }
            return itemsToOperator > 0 ? true : false;
        }

        /// <summary>
        /// Returns whether the run may go on. There is no dialog when AdditionalParams is null or
        /// when checkParams finds nothing to show; in that case AdditionalParamsValues keeps its
        /// earlier value.
        /// </summary>
        private Boolean SetAdditionalParams()
        {
            if (AdditionalParams != null)
            {
                using fAdditionalParams frm = new fAdditionalParams();
                frm.DisplayParams(Operation, AdditionalParams);

                if (!checkParams(Operation, AdditionalParams))
                {
                    return true;
                }

                // GetParams is read whatever the dialog result, but only OK lets the run continue.
                bool result = frm.ShowDialog() == DialogResult.OK;
                AdditionalParamsValues = frm.GetParams();
                return result;
            }
            return true;
        }

        /// <summary>
        /// The order matters: validate, save settings, get additional parameters, raise CustomOk,
        /// then communicate or return the settings.
        /// </summary>
        private void bDownload_Click(object sender, EventArgs e)
        {
            PossibleCommResult result;
            if ((result = PossibleComm()) != PossibleCommResult.OK)
            {
                string message = Translations.Translate("COMM_INVALID_MEDIA_SETTINGS");
                switch(result)
                {
                    case PossibleCommResult.InvalidComPort:
                        message = Translations.Translate("COMM_INVALID_MEDIA_SETTINGS_COM_PORT");
                        break;
                    case PossibleCommResult.InvalidUSBPort:
                        message = Translations.Translate("COMM_INVALID_MEDIA_SETTINGS_USB_PORT");
                        break;
                    case PossibleCommResult.InvalidTcpHost:
                        message = Translations.Translate("COMM_INVALID_MEDIA_SETTINGS_HOST");
                        break;
                    case PossibleCommResult.InvalidTcpPort:
                        message = Translations.Translate("COMM_INVALID_MEDIA_SETTINGS_TCP_PORT");
                        break;
                }
                MessageBox.Show(message, Translations.Translate("COMM_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                
                // Retry makes fCommunicate_FormClosing cancel the close that bDownload's OK result
                // would start, so the user can correct the settings.
                DialogResult = DialogResult.Retry;
                return;
            }
            
            // Settings are saved before the parameters dialog, so they are kept even if the user
            // cancels that dialog.
            _SaveInterfaceData();

            if (!SetAdditionalParams())
            {
                // None keeps the form open after the parameters dialog is cancelled.
                DialogResult = DialogResult.None;
                return;
            }

            if (CustomOk != null)
                CustomOk.Invoke(this, e);

            if (!InterfaceOnly)
            {
                // Communicate returns only after the worker ends. On success the button's OK
                // result then closes the form, and on failure Communicate has set None.
                Communicate();
            }
            else
            {
                // In interface-only mode the caller reads the settings, through
                // GetConnectionProperties, after the dialog closes with OK.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Applies the snapshot saved under DeviceName over the values set by the constructor and
        /// by ShowAppropriateMediaTabs.
        /// </summary>
        private void _RestoreInterfaceData()
        {
            if (!_DoSaveRestoreInterfaceData)
            {
                return;
            }

            try
            {
                // Without DeviceName or a saved snapshot, the current values stay.
                if (DeviceName == null) return;
                if (!InterfaceData.Instances.ContainsKey(DeviceName)) return;

                // When ExcludedFromSaving lists "BAUDRATE", baud indexes are not restored, so the
                // rate from Media or the 9600 default stays.
                var doSaveRestoreBaudrate = ExcludedFromSaving == null
                    || !ExcludedFromSaving.Where(x => x == "BAUDRATE").Contains("BAUDRATE");

                InterfaceData instance = InterfaceData.Instances[DeviceName];

                // The saved tab is found by media code. If that tab was removed, the current
                // selection stays.
                foreach (TabPage page in tcComm.TabPages)
                {
                    if ((int)page.Tag == instance.SelectedTabIndex)
                    {
                        tcComm.SelectedTab = page;
                        break;
                    }
                }

                try { ddlRSComPort.Text = instance.ddlRSComPort_Text; }
                catch { }
                // An index that is out of range throws into the outer catch, which stops the
                // restore and leaves the later fields as they were.
                ddlRSParity.SelectedIndex = instance.ddlRSParity_SelectedIndex;
                if (doSaveRestoreBaudrate)
                    ddlRSBaudRate.SelectedIndex = instance.ddlRSBaudRate_SelectedIndex;
                ddlRSStopBits.SelectedIndex = instance.ddlRSStopBits_SelectedIndex;
                nuRSDatabits.Value = instance.nuRSDatabits_Value;

                try { ddlMComPort.Text = instance.ddlMComPort_Text; }
                catch { }
                ddlMParity.SelectedIndex = instance.ddlMParity_SelectedIndex;
                if (doSaveRestoreBaudrate)
                    ddlMBaudRate.SelectedIndex = instance.ddlMBaudRate_SelectedIndex;
                ddlMStopBits.SelectedIndex = instance.ddlMStopBits_SelectedIndex;
                nuMDataBits.Value = instance.nuMDatabits_Value;
                tbMNumber.Text = instance.tbMNumber_Text;
                nuMRetry.Value = instance.nuMRetry_Value;
                tbInitString.Text = instance.tbInitString_Text;

                ipTHost.Text = instance.ipTHost_Text;
                nuTPort.Value = instance.nuTPort_Value;
            }
            catch
            { }
        }

        /// <summary>
        /// Snapshots all fields of every tab, not only the selected one, under DeviceName.
        /// Drop-down lists are stored by index, while COM ports are stored as text because the port
        /// list is built from the ports present at each start.
        /// </summary>
        private void _SaveInterfaceData()
        {
            if (!_DoSaveRestoreInterfaceData)
            {
                return;
            }

            try
            {
                if (DeviceName == null) return;

                InterfaceData instance = new InterfaceData();

                // Stores the media code of the tab, not its index, so a snapshot still matches
                // when Media removes a different set of tabs.
                instance.SelectedTabIndex = (int)tcComm.SelectedTab.Tag;

                instance.ddlRSComPort_Text = ddlRSComPort.Text;
                instance.ddlRSParity_SelectedIndex = ddlRSParity.SelectedIndex;
                instance.ddlRSBaudRate_SelectedIndex = ddlRSBaudRate.SelectedIndex;
                instance.ddlRSStopBits_SelectedIndex = ddlRSStopBits.SelectedIndex;
                instance.nuRSDatabits_Value = nuRSDatabits.Value;

                instance.ddlMComPort_Text = ddlMComPort.Text;
                instance.ddlMParity_SelectedIndex = ddlMParity.SelectedIndex;
                instance.ddlMBaudRate_SelectedIndex = ddlMBaudRate.SelectedIndex;
                instance.ddlMStopBits_SelectedIndex = ddlMStopBits.SelectedIndex;
                instance.nuMDatabits_Value = nuMDataBits.Value;
                instance.tbMNumber_Text = tbMNumber.Text;
                instance.nuMRetry_Value = nuMRetry.Value;
                instance.tbInitString_Text = tbInitString.Text;

                instance.ipTHost_Text = ipTHost.Text;
                instance.nuTPort_Value = nuTPort.Value;

                // saving instance!
                InterfaceData.Instances[DeviceName] = instance;
            }
            catch { }
        }

        /// <summary>
        /// Read and parse errors are not caught here and go to the button handler.
        /// </summary>
        private void LoadConfiguration()
        {
            if (odConfiguration.ShowDialog() == DialogResult.OK)
            {
                string config = File.ReadAllText(odConfiguration.FileName);
                this.SetConnectionProperties(config);
            }
        }

        /// <summary>
        /// Writes the same XML that GetConnectionProperties builds, so LoadConfiguration can read
        /// the file back.
        /// </summary>
        private void Save()
        {
            if (sdConfiguration.ShowDialog() == DialogResult.OK)
            {
                this.GetConnectionProperties().Save(sdConfiguration.FileName);
            }
        }

        private void bLoad_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Opens the comm.html topic of help\help.chm next to the executable, after the path is
        /// passed through TTLanguages.LangFile.
        /// </summary>
        private void bHelp_Click(object sender, EventArgs e)
        {
            String helpPath = Path.GetDirectoryName(Application.ExecutablePath) + @"\help\help.chm";
            helpPath = TTLanguages.LangFile(helpPath);
            Help.ShowHelp(null, helpPath, HelpNavigator.Topic, "comm.html");
        }
        
        /// <summary>
        /// Lists only HID devices whose VID:PID appears in USBDEVICES; with USBDEVICES null the
        /// list stays empty and PossibleComm rejects the USB tab.
        /// </summary>
        private void CreateHIDInfoSetBindingSource()
        {
            hIDInfoSetBindingSource.Clear();
            if (USBDEVICES != null)
            {
                IEnumerable<HIDInfoSet> infoSets = HIDManager.GetInfoSets();

                foreach (HIDInfoSet infoSetItem in new List<HIDInfoSet>(infoSets))
                {
                    // Formats the IDs as four-digit uppercase hex, so Vid 0x04D8 and Pid 0x003F
                    // give "04D8:003F". USBDEVICES entries must match this text exactly, including
                    // case.
                    string iSetValue = string.Format("{0:X4}:{1:X4}", infoSetItem.Vid, infoSetItem.Pid);
                    if (USBDEVICES.Contains(iSetValue))
                    {
                        hIDInfoSetBindingSource.Add(infoSetItem);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Tabs are removed first, so the Media baud rate is set before the restore and the restore
        /// chooses among the remaining tabs. The USB list is filled before the restore.
        /// </summary>
        private void fCommunicate_Load(object sender, EventArgs e)
        {
            ShowAppropriateMediaTabs();
            CreateHIDInfoSetBindingSource();
            _RestoreInterfaceData();
        }

        /// <summary>
        /// When Media is null all four tabs stay. Otherwise the NAME of each ITEM element anywhere
        /// in the document marks a medium as allowed, and the first ITEM with a given name wins.
        /// </summary>
        private void ShowAppropriateMediaTabs()
        {
            if (this.Media != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(this.Media);
                XmlNodeList nodeList = doc.SelectNodes("//ITEM");

                Dictionary<string, XmlNode> possibleMedia = new Dictionary<string,XmlNode>();
                string baud = "";
                foreach(XmlNode node in nodeList)
                {
                    if(node.Attributes["NAME"] != null && !possibleMedia.ContainsKey(node.Attributes["NAME"].Value))
                    {
                        possibleMedia.Add(node.Attributes["NAME"].Value, node);
                    }
                }

                if(!possibleMedia.ContainsKey("USB"))
                {
                    tcComm.TabPages.Remove(tpUSB);
                }
                if(!possibleMedia.ContainsKey("TCP"))
                {
                    tcComm.TabPages.Remove(tpTcp);
                }
                if(!possibleMedia.ContainsKey("MODEM"))
                {
                    tcComm.TabPages.Remove(tpModem);
                }
                if (!possibleMedia.ContainsKey("RS232"))
                {
                    tcComm.TabPages.Remove(tpRS232);
                }
                else
                {
                    XmlNode node = possibleMedia["RS232"];
                    if (node.Attributes["BAUDRATE"] != null)
                    {
                        baud = node.Attributes["BAUDRATE"].Value;
                    }
                    // The Media baud rate is selected only when it exactly matches a list entry;
                    // for example, "19200" selects index 3.
                    if (!string.IsNullOrEmpty(baud) && ddlRSBaudRate.Items.Contains(baud))
                    {
                        ddlRSBaudRate.SelectedIndex = ddlRSBaudRate.Items.IndexOf(baud);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the form open only while DialogResult is Retry, which bDownload_Click sets after
        /// failed validation.
        /// </summary>
        private void fCommunicate_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == System.Windows.Forms.DialogResult.Retry)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Results of PossibleComm; bDownload_Click maps each failure to its own error message.
        /// </summary>
        private enum PossibleCommResult
        {
            OK,
            InvalidComPort,
            InvalidUSBPort,
            InvalidTcpHost,
            InvalidTcpPort
        }
    }
}
