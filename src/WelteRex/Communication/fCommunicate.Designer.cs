 namespace WelteRex.Communication
{
    partial class fCommunicate
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fCommunicate));
			this.bDownload = new System.Windows.Forms.Button();
			this.bClose = new System.Windows.Forms.Button();
			this.pbProcess = new System.Windows.Forms.PictureBox();
			this.tcComm = new System.Windows.Forms.TabControl();
			this.tpRS232 = new System.Windows.Forms.TabPage();
			this.ddlRSComPort = new System.Windows.Forms.ComboBox();
			this.ddlRSStopBits = new System.Windows.Forms.ComboBox();
			this.nuRSDatabits = new System.Windows.Forms.NumericUpDown();
			this.ddlRSBaudRate = new System.Windows.Forms.ComboBox();
			this.ddlRSParity = new System.Windows.Forms.ComboBox();
			this.lRSDataBits = new System.Windows.Forms.Label();
			this.lRSStopBits = new System.Windows.Forms.Label();
			this.lRSBaudRate = new System.Windows.Forms.Label();
			this.lRSParity = new System.Windows.Forms.Label();
			this.lRSComPort = new System.Windows.Forms.Label();
			this.tpModem = new System.Windows.Forms.TabPage();
			this.ddlMComPort = new System.Windows.Forms.ComboBox();
			this.tbInitString = new System.Windows.Forms.TextBox();
			this.lInitString = new System.Windows.Forms.Label();
			this.nuMRetry = new System.Windows.Forms.NumericUpDown();
			this.lMRetry = new System.Windows.Forms.Label();
			this.tbMNumber = new System.Windows.Forms.TextBox();
			this.lMNumber = new System.Windows.Forms.Label();
			this.ddlMStopBits = new System.Windows.Forms.ComboBox();
			this.nuMDataBits = new System.Windows.Forms.NumericUpDown();
			this.ddlMBaudRate = new System.Windows.Forms.ComboBox();
			this.ddlMParity = new System.Windows.Forms.ComboBox();
			this.lMDataBits = new System.Windows.Forms.Label();
			this.lMStopBits = new System.Windows.Forms.Label();
			this.lMBaudRate = new System.Windows.Forms.Label();
			this.lMParity = new System.Windows.Forms.Label();
			this.lMComPort = new System.Windows.Forms.Label();
			this.tpUSB = new System.Windows.Forms.TabPage();
			this.lAvailableUSBDevs = new System.Windows.Forms.Label();
			this.listBoxUSBDevices = new System.Windows.Forms.ListBox();
			this.hIDInfoSetBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.tpTcp = new System.Windows.Forms.TabPage();
			this.lTPort = new System.Windows.Forms.Label();
			this.nuTPort = new System.Windows.Forms.NumericUpDown();
			this.ipTHost = new IPAddressControlLib.IPAddressControl();
			this.lTHost = new System.Windows.Forms.Label();
			this.bLoad = new System.Windows.Forms.Button();
			this.bSave = new System.Windows.Forms.Button();
			this.odConfiguration = new System.Windows.Forms.OpenFileDialog();
			this.sdConfiguration = new System.Windows.Forms.SaveFileDialog();
			this.bHelp = new System.Windows.Forms.Button();
			this.lPort = new System.Windows.Forms.Label();
			this.tbPort = new System.Windows.Forms.NumericUpDown();
			this.tbHost = new IPAddressControlLib.IPAddressControl();
			this.lHost = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.AttensionLb = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pbProcess)).BeginInit();
			this.tcComm.SuspendLayout();
			this.tpRS232.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nuRSDatabits)).BeginInit();
			this.tpModem.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nuMRetry)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nuMDataBits)).BeginInit();
			this.tpUSB.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hIDInfoSetBindingSource)).BeginInit();
			this.tpTcp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nuTPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// bDownload
			// 
			this.bDownload.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bDownload.Image = ((System.Drawing.Image)(resources.GetObject("bDownload.Image")));
			this.bDownload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.bDownload.Location = new System.Drawing.Point(15, 232);
			this.bDownload.Margin = new System.Windows.Forms.Padding(4);
			this.bDownload.Name = "bDownload";
			this.bDownload.Size = new System.Drawing.Size(88, 26);
			this.bDownload.TabIndex = 5;
			this.bDownload.Text = "Start";
			this.bDownload.UseVisualStyleBackColor = true;
			this.bDownload.Click += new System.EventHandler(this.bDownload_Click);
			// 
			// bClose
			// 
			this.bClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bClose.Image = ((System.Drawing.Image)(resources.GetObject("bClose.Image")));
			this.bClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.bClose.Location = new System.Drawing.Point(111, 232);
			this.bClose.Margin = new System.Windows.Forms.Padding(4);
			this.bClose.Name = "bClose";
			this.bClose.Size = new System.Drawing.Size(114, 26);
			this.bClose.TabIndex = 6;
			this.bClose.Text = "Close";
			this.bClose.UseVisualStyleBackColor = true;
			this.bClose.Click += new System.EventHandler(this.bClose_Click);
			// 
			// pbProcess
			// 
			this.pbProcess.Image = ((System.Drawing.Image)(resources.GetObject("pbProcess.Image")));
			this.pbProcess.Location = new System.Drawing.Point(131, 163);
			this.pbProcess.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.pbProcess.Name = "pbProcess";
			this.pbProcess.Size = new System.Drawing.Size(73, 63);
			this.pbProcess.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbProcess.TabIndex = 11;
			this.pbProcess.TabStop = false;
			this.pbProcess.Visible = false;
			// 
			// tcComm
			// 
			this.tcComm.Controls.Add(this.tpRS232);
			this.tcComm.Controls.Add(this.tpModem);
			this.tcComm.Controls.Add(this.tpUSB);
			this.tcComm.Controls.Add(this.tpTcp);
			this.tcComm.Location = new System.Drawing.Point(4, 1);
			this.tcComm.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tcComm.Name = "tcComm";
			this.tcComm.SelectedIndex = 0;
			this.tcComm.Size = new System.Drawing.Size(332, 158);
			this.tcComm.TabIndex = 12;
			// 
			// tpRS232
			// 
			this.tpRS232.BackColor = System.Drawing.Color.White;
			this.tpRS232.Controls.Add(this.ddlRSComPort);
			this.tpRS232.Controls.Add(this.ddlRSStopBits);
			this.tpRS232.Controls.Add(this.nuRSDatabits);
			this.tpRS232.Controls.Add(this.ddlRSBaudRate);
			this.tpRS232.Controls.Add(this.ddlRSParity);
			this.tpRS232.Controls.Add(this.lRSDataBits);
			this.tpRS232.Controls.Add(this.lRSStopBits);
			this.tpRS232.Controls.Add(this.lRSBaudRate);
			this.tpRS232.Controls.Add(this.lRSParity);
			this.tpRS232.Controls.Add(this.lRSComPort);
			this.tpRS232.Location = new System.Drawing.Point(4, 24);
			this.tpRS232.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tpRS232.Name = "tpRS232";
			this.tpRS232.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tpRS232.Size = new System.Drawing.Size(324, 130);
			this.tpRS232.TabIndex = 0;
			this.tpRS232.Text = "RS232";
			// 
			// ddlRSComPort
			// 
			this.ddlRSComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlRSComPort.FormattingEnabled = true;
			this.ddlRSComPort.Location = new System.Drawing.Point(71, 4);
			this.ddlRSComPort.Name = "ddlRSComPort";
			this.ddlRSComPort.Size = new System.Drawing.Size(95, 23);
			this.ddlRSComPort.TabIndex = 11;
			// 
			// ddlRSStopBits
			// 
			this.ddlRSStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlRSStopBits.FormattingEnabled = true;
			this.ddlRSStopBits.Items.AddRange(new object[] {
            "0",
            "1",
            "1.5",
            "2"});
			this.ddlRSStopBits.Location = new System.Drawing.Point(71, 83);
			this.ddlRSStopBits.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ddlRSStopBits.Name = "ddlRSStopBits";
			this.ddlRSStopBits.Size = new System.Drawing.Size(95, 23);
			this.ddlRSStopBits.TabIndex = 10;
			// 
			// nuRSDatabits
			// 
			this.nuRSDatabits.Location = new System.Drawing.Point(235, 6);
			this.nuRSDatabits.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.nuRSDatabits.Name = "nuRSDatabits";
			this.nuRSDatabits.Size = new System.Drawing.Size(77, 21);
			this.nuRSDatabits.TabIndex = 9;
			// 
			// ddlRSBaudRate
			// 
			this.ddlRSBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlRSBaudRate.FormattingEnabled = true;
			this.ddlRSBaudRate.Items.AddRange(new object[] {
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "96000",
            "115200"});
			this.ddlRSBaudRate.Location = new System.Drawing.Point(71, 56);
			this.ddlRSBaudRate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ddlRSBaudRate.Name = "ddlRSBaudRate";
			this.ddlRSBaudRate.Size = new System.Drawing.Size(95, 23);
			this.ddlRSBaudRate.TabIndex = 7;
			// 
			// ddlRSParity
			// 
			this.ddlRSParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlRSParity.FormattingEnabled = true;
			this.ddlRSParity.Items.AddRange(new object[] {
            "None",
            "Even",
            "Mark",
            "Odd",
            "Space"});
			this.ddlRSParity.Location = new System.Drawing.Point(71, 30);
			this.ddlRSParity.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ddlRSParity.Name = "ddlRSParity";
			this.ddlRSParity.Size = new System.Drawing.Size(95, 23);
			this.ddlRSParity.TabIndex = 6;
			// 
			// lRSDataBits
			// 
			this.lRSDataBits.AutoSize = true;
			this.lRSDataBits.Location = new System.Drawing.Point(170, 7);
			this.lRSDataBits.Name = "lRSDataBits";
			this.lRSDataBits.Size = new System.Drawing.Size(53, 15);
			this.lRSDataBits.TabIndex = 4;
			this.lRSDataBits.Text = "DataBits";
			// 
			// lRSStopBits
			// 
			this.lRSStopBits.AutoSize = true;
			this.lRSStopBits.Location = new System.Drawing.Point(4, 83);
			this.lRSStopBits.Name = "lRSStopBits";
			this.lRSStopBits.Size = new System.Drawing.Size(52, 15);
			this.lRSStopBits.TabIndex = 3;
			this.lRSStopBits.Text = "StopBIts";
			// 
			// lRSBaudRate
			// 
			this.lRSBaudRate.AutoSize = true;
			this.lRSBaudRate.Location = new System.Drawing.Point(3, 56);
			this.lRSBaudRate.Name = "lRSBaudRate";
			this.lRSBaudRate.Size = new System.Drawing.Size(56, 15);
			this.lRSBaudRate.TabIndex = 2;
			this.lRSBaudRate.Text = "baudrate";
			// 
			// lRSParity
			// 
			this.lRSParity.AutoSize = true;
			this.lRSParity.Location = new System.Drawing.Point(3, 31);
			this.lRSParity.Name = "lRSParity";
			this.lRSParity.Size = new System.Drawing.Size(36, 15);
			this.lRSParity.TabIndex = 1;
			this.lRSParity.Text = "parity";
			// 
			// lRSComPort
			// 
			this.lRSComPort.AutoSize = true;
			this.lRSComPort.Location = new System.Drawing.Point(3, 7);
			this.lRSComPort.Name = "lRSComPort";
			this.lRSComPort.Size = new System.Drawing.Size(55, 15);
			this.lRSComPort.TabIndex = 0;
			this.lRSComPort.Text = "ComPort";
			// 
			// tpModem
			// 
			this.tpModem.BackColor = System.Drawing.Color.White;
			this.tpModem.Controls.Add(this.ddlMComPort);
			this.tpModem.Controls.Add(this.tbInitString);
			this.tpModem.Controls.Add(this.lInitString);
			this.tpModem.Controls.Add(this.nuMRetry);
			this.tpModem.Controls.Add(this.lMRetry);
			this.tpModem.Controls.Add(this.tbMNumber);
			this.tpModem.Controls.Add(this.lMNumber);
			this.tpModem.Controls.Add(this.ddlMStopBits);
			this.tpModem.Controls.Add(this.nuMDataBits);
			this.tpModem.Controls.Add(this.ddlMBaudRate);
			this.tpModem.Controls.Add(this.ddlMParity);
			this.tpModem.Controls.Add(this.lMDataBits);
			this.tpModem.Controls.Add(this.lMStopBits);
			this.tpModem.Controls.Add(this.lMBaudRate);
			this.tpModem.Controls.Add(this.lMParity);
			this.tpModem.Controls.Add(this.lMComPort);
			this.tpModem.Location = new System.Drawing.Point(4, 24);
			this.tpModem.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tpModem.Name = "tpModem";
			this.tpModem.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tpModem.Size = new System.Drawing.Size(324, 130);
			this.tpModem.TabIndex = 1;
			this.tpModem.Text = "Modem";
			// 
			// ddlMComPort
			// 
			this.ddlMComPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlMComPort.FormattingEnabled = true;
			this.ddlMComPort.Location = new System.Drawing.Point(71, 3);
			this.ddlMComPort.Name = "ddlMComPort";
			this.ddlMComPort.Size = new System.Drawing.Size(95, 23);
			this.ddlMComPort.TabIndex = 27;
			// 
			// tbInitString
			// 
			this.tbInitString.Location = new System.Drawing.Point(235, 81);
			this.tbInitString.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tbInitString.Name = "tbInitString";
			this.tbInitString.Size = new System.Drawing.Size(78, 21);
			this.tbInitString.TabIndex = 26;
			// 
			// lInitString
			// 
			this.lInitString.AutoSize = true;
			this.lInitString.Location = new System.Drawing.Point(170, 82);
			this.lInitString.Name = "lInitString";
			this.lInitString.Size = new System.Drawing.Size(61, 15);
			this.lInitString.TabIndex = 25;
			this.lInitString.Text = "Init. String";
			// 
			// nuMRetry
			// 
			this.nuMRetry.Location = new System.Drawing.Point(236, 55);
			this.nuMRetry.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.nuMRetry.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nuMRetry.Name = "nuMRetry";
			this.nuMRetry.Size = new System.Drawing.Size(77, 21);
			this.nuMRetry.TabIndex = 24;
			this.nuMRetry.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// lMRetry
			// 
			this.lMRetry.AutoSize = true;
			this.lMRetry.Location = new System.Drawing.Point(171, 56);
			this.lMRetry.Name = "lMRetry";
			this.lMRetry.Size = new System.Drawing.Size(53, 15);
			this.lMRetry.TabIndex = 23;
			this.lMRetry.Text = "DataBits";
			// 
			// tbMNumber
			// 
			this.tbMNumber.Location = new System.Drawing.Point(235, 30);
			this.tbMNumber.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.tbMNumber.Name = "tbMNumber";
			this.tbMNumber.Size = new System.Drawing.Size(78, 21);
			this.tbMNumber.TabIndex = 22;
			// 
			// lMNumber
			// 
			this.lMNumber.AutoSize = true;
			this.lMNumber.Location = new System.Drawing.Point(170, 31);
			this.lMNumber.Name = "lMNumber";
			this.lMNumber.Size = new System.Drawing.Size(52, 15);
			this.lMNumber.TabIndex = 21;
			this.lMNumber.Text = "Number";
			// 
			// ddlMStopBits
			// 
			this.ddlMStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlMStopBits.FormattingEnabled = true;
			this.ddlMStopBits.Items.AddRange(new object[] {
            "0",
            "1",
            "1.5",
            "2"});
			this.ddlMStopBits.Location = new System.Drawing.Point(71, 81);
			this.ddlMStopBits.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ddlMStopBits.Name = "ddlMStopBits";
			this.ddlMStopBits.Size = new System.Drawing.Size(95, 23);
			this.ddlMStopBits.TabIndex = 20;
			// 
			// nuMDataBits
			// 
			this.nuMDataBits.Location = new System.Drawing.Point(235, 6);
			this.nuMDataBits.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.nuMDataBits.Name = "nuMDataBits";
			this.nuMDataBits.Size = new System.Drawing.Size(77, 21);
			this.nuMDataBits.TabIndex = 19;
			// 
			// ddlMBaudRate
			// 
			this.ddlMBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlMBaudRate.FormattingEnabled = true;
			this.ddlMBaudRate.Items.AddRange(new object[] {
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
			this.ddlMBaudRate.Location = new System.Drawing.Point(71, 54);
			this.ddlMBaudRate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ddlMBaudRate.Name = "ddlMBaudRate";
			this.ddlMBaudRate.Size = new System.Drawing.Size(95, 23);
			this.ddlMBaudRate.TabIndex = 18;
			// 
			// ddlMParity
			// 
			this.ddlMParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ddlMParity.FormattingEnabled = true;
			this.ddlMParity.Items.AddRange(new object[] {
            "None",
            "Even",
            "Mark",
            "Odd",
            "Space"});
			this.ddlMParity.Location = new System.Drawing.Point(71, 28);
			this.ddlMParity.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.ddlMParity.Name = "ddlMParity";
			this.ddlMParity.Size = new System.Drawing.Size(95, 23);
			this.ddlMParity.TabIndex = 17;
			// 
			// lMDataBits
			// 
			this.lMDataBits.AutoSize = true;
			this.lMDataBits.Location = new System.Drawing.Point(170, 7);
			this.lMDataBits.Name = "lMDataBits";
			this.lMDataBits.Size = new System.Drawing.Size(53, 15);
			this.lMDataBits.TabIndex = 15;
			this.lMDataBits.Text = "DataBits";
			// 
			// lMStopBits
			// 
			this.lMStopBits.AutoSize = true;
			this.lMStopBits.Location = new System.Drawing.Point(4, 83);
			this.lMStopBits.Name = "lMStopBits";
			this.lMStopBits.Size = new System.Drawing.Size(52, 15);
			this.lMStopBits.TabIndex = 14;
			this.lMStopBits.Text = "StopBIts";
			// 
			// lMBaudRate
			// 
			this.lMBaudRate.AutoSize = true;
			this.lMBaudRate.Location = new System.Drawing.Point(3, 56);
			this.lMBaudRate.Name = "lMBaudRate";
			this.lMBaudRate.Size = new System.Drawing.Size(56, 15);
			this.lMBaudRate.TabIndex = 13;
			this.lMBaudRate.Text = "baudrate";
			// 
			// lMParity
			// 
			this.lMParity.AutoSize = true;
			this.lMParity.Location = new System.Drawing.Point(3, 31);
			this.lMParity.Name = "lMParity";
			this.lMParity.Size = new System.Drawing.Size(36, 15);
			this.lMParity.TabIndex = 12;
			this.lMParity.Text = "parity";
			// 
			// lMComPort
			// 
			this.lMComPort.AutoSize = true;
			this.lMComPort.Location = new System.Drawing.Point(3, 7);
			this.lMComPort.Name = "lMComPort";
			this.lMComPort.Size = new System.Drawing.Size(55, 15);
			this.lMComPort.TabIndex = 11;
			this.lMComPort.Text = "ComPort";
			// 
			// tpUSB
			// 
			this.tpUSB.BackColor = System.Drawing.Color.White;
			this.tpUSB.Controls.Add(this.lAvailableUSBDevs);
			this.tpUSB.Controls.Add(this.listBoxUSBDevices);
			this.tpUSB.Location = new System.Drawing.Point(4, 24);
			this.tpUSB.Name = "tpUSB";
			this.tpUSB.Padding = new System.Windows.Forms.Padding(3);
			this.tpUSB.Size = new System.Drawing.Size(324, 130);
			this.tpUSB.TabIndex = 2;
			this.tpUSB.Text = "USB";
			// 
			// lAvailableUSBDevs
			// 
			this.lAvailableUSBDevs.AutoSize = true;
			this.lAvailableUSBDevs.Location = new System.Drawing.Point(6, 3);
			this.lAvailableUSBDevs.Name = "lAvailableUSBDevs";
			this.lAvailableUSBDevs.Size = new System.Drawing.Size(126, 15);
			this.lAvailableUSBDevs.TabIndex = 1;
			this.lAvailableUSBDevs.Text = "Available usb devices:";
			// 
			// listBoxUSBDevices
			// 
			this.listBoxUSBDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listBoxUSBDevices.DataSource = this.hIDInfoSetBindingSource;
			this.listBoxUSBDevices.DisplayMember = "ProductString";
			this.listBoxUSBDevices.FormattingEnabled = true;
			this.listBoxUSBDevices.ItemHeight = 15;
			this.listBoxUSBDevices.Location = new System.Drawing.Point(0, 21);
			this.listBoxUSBDevices.Name = "listBoxUSBDevices";
			this.listBoxUSBDevices.Size = new System.Drawing.Size(324, 109);
			this.listBoxUSBDevices.TabIndex = 0;
			this.listBoxUSBDevices.ValueMember = "ProductString";
			// 
			// hIDInfoSetBindingSource
			// 
			this.hIDInfoSetBindingSource.DataSource = typeof(WelteRex.USB.HIDInfoSet);
			// 
			// tpTcp
			// 
			this.tpTcp.BackColor = System.Drawing.Color.White;
			this.tpTcp.Controls.Add(this.lTPort);
			this.tpTcp.Controls.Add(this.nuTPort);
			this.tpTcp.Controls.Add(this.ipTHost);
			this.tpTcp.Controls.Add(this.lTHost);
			this.tpTcp.Location = new System.Drawing.Point(4, 24);
			this.tpTcp.Name = "tpTcp";
			this.tpTcp.Padding = new System.Windows.Forms.Padding(3);
			this.tpTcp.Size = new System.Drawing.Size(324, 130);
			this.tpTcp.TabIndex = 3;
			this.tpTcp.Text = "TCP";
			// 
			// lTPort
			// 
			this.lTPort.AutoSize = true;
			this.lTPort.Location = new System.Drawing.Point(192, 28);
			this.lTPort.Name = "lTPort";
			this.lTPort.Size = new System.Drawing.Size(29, 15);
			this.lTPort.TabIndex = 17;
			this.lTPort.Text = "Port";
			// 
			// nuTPort
			// 
			this.nuTPort.Location = new System.Drawing.Point(234, 26);
			this.nuTPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.nuTPort.Name = "nuTPort";
			this.nuTPort.Size = new System.Drawing.Size(83, 21);
			this.nuTPort.TabIndex = 16;
			// 
			// ipTHost
			// 
			this.ipTHost.AllowInternalTab = false;
			this.ipTHost.AutoHeight = true;
			this.ipTHost.BackColor = System.Drawing.SystemColors.Window;
			this.ipTHost.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ipTHost.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.ipTHost.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.ipTHost.Location = new System.Drawing.Point(61, 26);
			this.ipTHost.MinimumSize = new System.Drawing.Size(114, 24);
			this.ipTHost.Name = "ipTHost";
			this.ipTHost.ReadOnly = false;
			this.ipTHost.Size = new System.Drawing.Size(126, 24);
			this.ipTHost.TabIndex = 15;
			this.ipTHost.Text = "...";
			// 
			// lTHost
			// 
			this.lTHost.AutoSize = true;
			this.lTHost.Location = new System.Drawing.Point(12, 28);
			this.lTHost.Name = "lTHost";
			this.lTHost.Size = new System.Drawing.Size(32, 15);
			this.lTHost.TabIndex = 14;
			this.lTHost.Text = "Host";
			// 
			// bLoad
			// 
			this.bLoad.Image = ((System.Drawing.Image)(resources.GetObject("bLoad.Image")));
			this.bLoad.Location = new System.Drawing.Point(4, 164);
			this.bLoad.Name = "bLoad";
			this.bLoad.Size = new System.Drawing.Size(43, 39);
			this.bLoad.TabIndex = 13;
			this.bLoad.UseVisualStyleBackColor = true;
			this.bLoad.Click += new System.EventHandler(this.bLoad_Click);
			// 
			// bSave
			// 
			this.bSave.Image = ((System.Drawing.Image)(resources.GetObject("bSave.Image")));
			this.bSave.Location = new System.Drawing.Point(53, 165);
			this.bSave.Name = "bSave";
			this.bSave.Size = new System.Drawing.Size(43, 38);
			this.bSave.TabIndex = 14;
			this.bSave.UseVisualStyleBackColor = true;
			this.bSave.Click += new System.EventHandler(this.bSave_Click);
			// 
			// odConfiguration
			// 
			this.odConfiguration.DefaultExt = "XML";
			this.odConfiguration.Filter = "*.XML|*.XML";
			// 
			// sdConfiguration
			// 
			this.sdConfiguration.DefaultExt = "XML";
			this.sdConfiguration.Filter = "*.XML|*.XML";
			// 
			// bHelp
			// 
			this.bHelp.Image = ((System.Drawing.Image)(resources.GetObject("bHelp.Image")));
			this.bHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.bHelp.Location = new System.Drawing.Point(232, 232);
			this.bHelp.Name = "bHelp";
			this.bHelp.Size = new System.Drawing.Size(88, 26);
			this.bHelp.TabIndex = 15;
			this.bHelp.Text = "Help";
			this.bHelp.UseVisualStyleBackColor = true;
			this.bHelp.Click += new System.EventHandler(this.bHelp_Click);
			// 
			// lPort
			// 
			this.lPort.AutoSize = true;
			this.lPort.Location = new System.Drawing.Point(237, 22);
			this.lPort.Name = "lPort";
			this.lPort.Size = new System.Drawing.Size(26, 13);
			this.lPort.TabIndex = 17;
			this.lPort.Text = "Port";
			// 
			// tbPort
			// 
			this.tbPort.Location = new System.Drawing.Point(279, 20);
			this.tbPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
			this.tbPort.Name = "tbPort";
			this.tbPort.Size = new System.Drawing.Size(83, 20);
			this.tbPort.TabIndex = 16;
			// 
			// tbHost
			// 
			this.tbHost.AllowInternalTab = false;
			this.tbHost.AutoHeight = true;
			this.tbHost.BackColor = System.Drawing.SystemColors.Window;
			this.tbHost.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.tbHost.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.tbHost.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.tbHost.Location = new System.Drawing.Point(106, 20);
			this.tbHost.MinimumSize = new System.Drawing.Size(114, 24);
			this.tbHost.Name = "tbHost";
			this.tbHost.ReadOnly = false;
			this.tbHost.Size = new System.Drawing.Size(126, 24);
			this.tbHost.TabIndex = 15;
			this.tbHost.Text = "...";
			// 
			// lHost
			// 
			this.lHost.AutoSize = true;
			this.lHost.Location = new System.Drawing.Point(57, 22);
			this.lHost.Name = "lHost";
			this.lHost.Size = new System.Drawing.Size(29, 13);
			this.lHost.TabIndex = 14;
			this.lHost.Text = "Host";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(71, 4);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(95, 21);
			this.comboBox1.TabIndex = 11;
			// 
			// comboBox2
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.FormattingEnabled = true;
			this.comboBox2.Items.AddRange(new object[] {
            "0",
            "1",
            "1.5",
            "2"});
			this.comboBox2.Location = new System.Drawing.Point(71, 83);
			this.comboBox2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(95, 21);
			this.comboBox2.TabIndex = 10;
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Location = new System.Drawing.Point(235, 6);
			this.numericUpDown1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(77, 20);
			this.numericUpDown1.TabIndex = 9;
			// 
			// comboBox3
			// 
			this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox3.FormattingEnabled = true;
			this.comboBox3.Items.AddRange(new object[] {
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
			this.comboBox3.Location = new System.Drawing.Point(71, 56);
			this.comboBox3.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(95, 21);
			this.comboBox3.TabIndex = 7;
			// 
			// comboBox4
			// 
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.FormattingEnabled = true;
			this.comboBox4.Items.AddRange(new object[] {
            "None",
            "Even",
            "Mark",
            "Odd",
            "Space"});
			this.comboBox4.Location = new System.Drawing.Point(71, 30);
			this.comboBox4.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.comboBox4.Name = "comboBox4";
			this.comboBox4.Size = new System.Drawing.Size(95, 21);
			this.comboBox4.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(170, 7);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(47, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "DataBits";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 83);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(47, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "StopBIts";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(49, 13);
			this.label3.TabIndex = 2;
			this.label3.Text = "baudrate";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 31);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(32, 13);
			this.label4.TabIndex = 1;
			this.label4.Text = "parity";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(3, 7);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(47, 13);
			this.label5.TabIndex = 0;
			this.label5.Text = "ComPort";
			// 
			// AttensionLb
			// 
			this.AttensionLb.ForeColor = System.Drawing.Color.Red;
			this.AttensionLb.Location = new System.Drawing.Point(4, 266);
			this.AttensionLb.Name = "AttensionLb";
			this.AttensionLb.Size = new System.Drawing.Size(328, 32);
			this.AttensionLb.TabIndex = 16;
			this.AttensionLb.Text = "Attention! Read the device first before applying the new settings!";
			this.AttensionLb.Visible = false;
			// 
			// fCommunicate
			// 
			this.AcceptButton = this.bDownload;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.CancelButton = this.bClose;
			this.ClientSize = new System.Drawing.Size(337, 304);
			this.Controls.Add(this.AttensionLb);
			this.Controls.Add(this.bHelp);
			this.Controls.Add(this.bSave);
			this.Controls.Add(this.bLoad);
			this.Controls.Add(this.tcComm);
			this.Controls.Add(this.pbProcess);
			this.Controls.Add(this.bClose);
			this.Controls.Add(this.bDownload);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "fCommunicate";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Network";
			this.Load += new System.EventHandler(this.fCommunicate_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fCommunicate_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.pbProcess)).EndInit();
			this.tcComm.ResumeLayout(false);
			this.tpRS232.ResumeLayout(false);
			this.tpRS232.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nuRSDatabits)).EndInit();
			this.tpModem.ResumeLayout(false);
			this.tpModem.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nuMRetry)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nuMDataBits)).EndInit();
			this.tpUSB.ResumeLayout(false);
			this.tpUSB.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.hIDInfoSetBindingSource)).EndInit();
			this.tpTcp.ResumeLayout(false);
			this.tpTcp.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nuTPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Button bDownload;
		private System.Windows.Forms.Button bClose;
		private System.Windows.Forms.PictureBox pbProcess;
		private System.Windows.Forms.TabControl tcComm;
		private System.Windows.Forms.TabPage tpRS232;
		private System.Windows.Forms.Label lRSComPort;
		private System.Windows.Forms.TabPage tpModem;
		private System.Windows.Forms.Label lRSDataBits;
		private System.Windows.Forms.Label lRSStopBits;
		private System.Windows.Forms.Label lRSBaudRate;
		private System.Windows.Forms.Label lRSParity;
		private System.Windows.Forms.NumericUpDown nuRSDatabits;
		private System.Windows.Forms.ComboBox ddlRSBaudRate;
		private System.Windows.Forms.ComboBox ddlRSParity;
		private System.Windows.Forms.ComboBox ddlRSStopBits;
		private System.Windows.Forms.ComboBox ddlMStopBits;
		private System.Windows.Forms.NumericUpDown nuMDataBits;
		private System.Windows.Forms.ComboBox ddlMBaudRate;
		private System.Windows.Forms.ComboBox ddlMParity;
		private System.Windows.Forms.Label lMDataBits;
		private System.Windows.Forms.Label lMStopBits;
		private System.Windows.Forms.Label lMBaudRate;
		private System.Windows.Forms.Label lMParity;
		private System.Windows.Forms.Label lMComPort;
		private System.Windows.Forms.TextBox tbMNumber;
		private System.Windows.Forms.Label lMNumber;
		private System.Windows.Forms.Button bLoad;
		private System.Windows.Forms.Button bSave;
		private System.Windows.Forms.OpenFileDialog odConfiguration;
		private System.Windows.Forms.SaveFileDialog sdConfiguration;
		private System.Windows.Forms.NumericUpDown nuMRetry;
		private System.Windows.Forms.Label lMRetry;
		private System.Windows.Forms.Button bHelp;
		private System.Windows.Forms.TextBox tbInitString;
		private System.Windows.Forms.Label lInitString;
		private System.Windows.Forms.TabPage tpUSB;
		private System.Windows.Forms.TabPage tpTcp;
		private System.Windows.Forms.Label lTPort;
		private System.Windows.Forms.NumericUpDown nuTPort;
		private IPAddressControlLib.IPAddressControl ipTHost;
		private System.Windows.Forms.Label lTHost;
		private System.Windows.Forms.Label lPort;
		private System.Windows.Forms.NumericUpDown tbPort;
		private IPAddressControlLib.IPAddressControl tbHost;
		private System.Windows.Forms.Label lHost;
		private System.Windows.Forms.ComboBox ddlRSComPort;
		private System.Windows.Forms.ComboBox ddlMComPort;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ListBox listBoxUSBDevices;
		private System.Windows.Forms.Label lAvailableUSBDevs;
		private System.Windows.Forms.BindingSource hIDInfoSetBindingSource;
		public System.Windows.Forms.Label AttensionLb;
    }
}
