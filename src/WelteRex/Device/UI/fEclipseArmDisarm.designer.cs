using System;
using System.Windows.Forms;

namespace WelteRex.Device.UI
{
    partial class fEclipseArmDisarm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fEclipseArmDisarm));
            this.pButtons = new System.Windows.Forms.Panel();
            this.pClock = new System.Windows.Forms.Panel();
            this.pClockTitle = new System.Windows.Forms.Panel();
            this.lClockTitle = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.bSetClock = new System.Windows.Forms.Button();
            this.nudMinutes = new System.Windows.Forms.NumericUpDown();
            this.nudHour = new System.Windows.Forms.NumericUpDown();
            this.dtpDate = new System.Windows.Forms.DateTimePicker();
            this.pRightButtons = new System.Windows.Forms.Panel();
            this.bHelp = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            this.tcMain = new System.Windows.Forms.TabControl();
            this.tpTroubles = new System.Windows.Forms.TabPage();
            this.tlpAMain = new System.Windows.Forms.TableLayoutPanel();
            this.pTroubleTitle = new System.Windows.Forms.Panel();
            this.lTroubleTitle = new System.Windows.Forms.Label();
            this.tlpAreas = new System.Windows.Forms.TableLayoutPanel();
            this.pAreaTitle = new System.Windows.Forms.Panel();
            this.lAreasTitle = new System.Windows.Forms.Label();
            this.flpTroubles = new System.Windows.Forms.FlowLayoutPanel();
            this.tpZones = new System.Windows.Forms.TabPage();
            this.pZones = new System.Windows.Forms.Panel();
            this.tlpZones = new System.Windows.Forms.TableLayoutPanel();
            this.lMemoryTitle = new System.Windows.Forms.Label();
            this.lAlarmTitle = new System.Windows.Forms.Label();
            this.lTamperTitle = new System.Windows.Forms.Label();
            this.lMovementTitle = new System.Windows.Forms.Label();
            this.lZoneNameTitle = new System.Windows.Forms.Label();
            this.tpPGMS = new System.Windows.Forms.TabPage();
            this.pPgms = new System.Windows.Forms.Panel();
            this.tlpPGMS = new System.Windows.Forms.TableLayoutPanel();
            this.lPgmStateTitle = new System.Windows.Forms.Label();
            this.lPGMNameTitle = new System.Windows.Forms.Label();
            this.ilImages = new System.Windows.Forms.ImageList(this.components);
            this.tErrorCheck = new System.Windows.Forms.Timer(this.components);
            this.pButtons.SuspendLayout();
            this.pClock.SuspendLayout();
            this.pClockTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinutes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHour)).BeginInit();
            this.pRightButtons.SuspendLayout();
            this.tcMain.SuspendLayout();
            this.tpTroubles.SuspendLayout();
            this.tlpAMain.SuspendLayout();
            this.pTroubleTitle.SuspendLayout();
            this.pAreaTitle.SuspendLayout();
            this.tpZones.SuspendLayout();
            this.pZones.SuspendLayout();
            this.tlpZones.SuspendLayout();
            this.tpPGMS.SuspendLayout();
            this.pPgms.SuspendLayout();
            this.tlpPGMS.SuspendLayout();
            this.SuspendLayout();
            // 
            // pButtons
            // 
            this.pButtons.Controls.Add(this.pClock);
            this.pButtons.Controls.Add(this.pRightButtons);
            this.pButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pButtons.Location = new System.Drawing.Point(0, 591);
            this.pButtons.Name = "pButtons";
            this.pButtons.Size = new System.Drawing.Size(881, 63);
            this.pButtons.TabIndex = 0;
            // 
            // pClock
            // 
            this.pClock.BackColor = System.Drawing.Color.Transparent;
            this.pClock.Controls.Add(this.pClockTitle);
            this.pClock.Controls.Add(this.label2);
            this.pClock.Controls.Add(this.bSetClock);
            this.pClock.Controls.Add(this.nudMinutes);
            this.pClock.Controls.Add(this.nudHour);
            this.pClock.Controls.Add(this.dtpDate);
            this.pClock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pClock.Location = new System.Drawing.Point(0, 0);
            this.pClock.Name = "pClock";
            this.pClock.Size = new System.Drawing.Size(565, 63);
            this.pClock.TabIndex = 6;
            // 
            // pClockTitle
            // 
            this.pClockTitle.BackColor = System.Drawing.Color.White;
            this.pClockTitle.Controls.Add(this.lClockTitle);
            this.pClockTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.pClockTitle.Location = new System.Drawing.Point(0, 0);
            this.pClockTitle.Name = "pClockTitle";
            this.pClockTitle.Size = new System.Drawing.Size(565, 19);
            this.pClockTitle.TabIndex = 7;
            // 
            // lClockTitle
            // 
            this.lClockTitle.AutoSize = true;
            this.lClockTitle.Dock = System.Windows.Forms.DockStyle.Left;
            this.lClockTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lClockTitle.Location = new System.Drawing.Point(0, 0);
            this.lClockTitle.Name = "lClockTitle";
            this.lClockTitle.Size = new System.Drawing.Size(52, 17);
            this.lClockTitle.TabIndex = 1;
            this.lClockTitle.Text = "label1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(317, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(10, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = ":";
            // 
            // bSetClock
            // 
            this.bSetClock.AutoSize = true;
            this.bSetClock.BackColor = System.Drawing.Color.Blue;
            this.bSetClock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bSetClock.ForeColor = System.Drawing.Color.White;
            this.bSetClock.Location = new System.Drawing.Point(397, 30);
            this.bSetClock.Name = "bSetClock";
            this.bSetClock.Size = new System.Drawing.Size(75, 25);
            this.bSetClock.TabIndex = 4;
            this.bSetClock.Text = "button1";
            this.bSetClock.UseVisualStyleBackColor = false;
            this.bSetClock.Click += new System.EventHandler(this.bSetClock_Click);
            // 
            // nudMinutes
            // 
            this.nudMinutes.Location = new System.Drawing.Point(330, 32);
            this.nudMinutes.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.nudMinutes.Name = "nudMinutes";
            this.nudMinutes.Size = new System.Drawing.Size(42, 20);
            this.nudMinutes.TabIndex = 3;
            // 
            // nudHour
            // 
            this.nudHour.Location = new System.Drawing.Point(273, 32);
            this.nudHour.Maximum = new decimal(new int[] {
            23,
            0,
            0,
            0});
            this.nudHour.Name = "nudHour";
            this.nudHour.Size = new System.Drawing.Size(42, 20);
            this.nudHour.TabIndex = 2;
            // 
            // dtpDate
            // 
            this.dtpDate.Location = new System.Drawing.Point(40, 32);
            this.dtpDate.Name = "dtpDate";
            this.dtpDate.Size = new System.Drawing.Size(200, 20);
            this.dtpDate.TabIndex = 0;
            // 
            // pRightButtons
            // 
            this.pRightButtons.Controls.Add(this.bHelp);
            this.pRightButtons.Controls.Add(this.bClose);
            this.pRightButtons.Dock = System.Windows.Forms.DockStyle.Right;
            this.pRightButtons.Location = new System.Drawing.Point(565, 0);
            this.pRightButtons.Name = "pRightButtons";
            this.pRightButtons.Size = new System.Drawing.Size(316, 63);
            this.pRightButtons.TabIndex = 0;
            // 
            // bHelp
            // 
            this.bHelp.AutoSize = true;
            this.bHelp.Image = ((System.Drawing.Image)(resources.GetObject("bHelp.Image")));
            this.bHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bHelp.Location = new System.Drawing.Point(176, 17);
            this.bHelp.Name = "bHelp";
            this.bHelp.Size = new System.Drawing.Size(117, 32);
            this.bHelp.TabIndex = 22;
            this.bHelp.Text = "Help";
            this.bHelp.UseVisualStyleBackColor = true;
            this.bHelp.Click += new System.EventHandler(this.bHelp_Click);
            // 
            // bClose
            // 
            this.bClose.AutoSize = true;
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bClose.Image = ((System.Drawing.Image)(resources.GetObject("bClose.Image")));
            this.bClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bClose.Location = new System.Drawing.Point(57, 17);
            this.bClose.Margin = new System.Windows.Forms.Padding(5);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(102, 32);
            this.bClose.TabIndex = 21;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // tcMain
            // 
            this.tcMain.Controls.Add(this.tpTroubles);
            this.tcMain.Controls.Add(this.tpZones);
            this.tcMain.Controls.Add(this.tpPGMS);
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.Location = new System.Drawing.Point(0, 0);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedIndex = 0;
            this.tcMain.Size = new System.Drawing.Size(881, 591);
            this.tcMain.TabIndex = 1;
            // 
            // tpTroubles
            // 
            this.tpTroubles.Controls.Add(this.tlpAMain);
            this.tpTroubles.Location = new System.Drawing.Point(4, 22);
            this.tpTroubles.Name = "tpTroubles";
            this.tpTroubles.Padding = new System.Windows.Forms.Padding(3);
            this.tpTroubles.Size = new System.Drawing.Size(873, 565);
            this.tpTroubles.TabIndex = 0;
            this.tpTroubles.Text = "tabPage1";
            this.tpTroubles.UseVisualStyleBackColor = true;
            // 
            // tlpAMain
            // 
            this.tlpAMain.AutoScroll = true;
            this.tlpAMain.AutoSize = true;
            this.tlpAMain.BackColor = System.Drawing.Color.White;
            this.tlpAMain.ColumnCount = 1;
            this.tlpAMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpAMain.Controls.Add(this.pTroubleTitle, 0, 0);
            this.tlpAMain.Controls.Add(this.tlpAreas, 0, 3);
            this.tlpAMain.Controls.Add(this.pAreaTitle, 0, 2);
            this.tlpAMain.Controls.Add(this.flpTroubles, 0, 1);
            this.tlpAMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpAMain.Location = new System.Drawing.Point(3, 3);
            this.tlpAMain.Name = "tlpAMain";
            this.tlpAMain.RowCount = 5;
            this.tlpAMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tlpAMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpAMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tlpAMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpAMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.tlpAMain.Size = new System.Drawing.Size(867, 559);
            this.tlpAMain.TabIndex = 0;
            // 
            // pTroubleTitle
            // 
            this.pTroubleTitle.BackColor = System.Drawing.Color.White;
            this.pTroubleTitle.Controls.Add(this.lTroubleTitle);
            this.pTroubleTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pTroubleTitle.Location = new System.Drawing.Point(3, 3);
            this.pTroubleTitle.Name = "pTroubleTitle";
            this.pTroubleTitle.Size = new System.Drawing.Size(861, 19);
            this.pTroubleTitle.TabIndex = 4;
            // 
            // lTroubleTitle
            // 
            this.lTroubleTitle.AutoSize = true;
            this.lTroubleTitle.Dock = System.Windows.Forms.DockStyle.Left;
            this.lTroubleTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lTroubleTitle.Location = new System.Drawing.Point(0, 0);
            this.lTroubleTitle.Name = "lTroubleTitle";
            this.lTroubleTitle.Size = new System.Drawing.Size(52, 17);
            this.lTroubleTitle.TabIndex = 1;
            this.lTroubleTitle.Text = "label1";
            // 
            // tlpAreas
            // 
            this.tlpAreas.AutoSize = true;
            this.tlpAreas.ColumnCount = 11;
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAreas.Location = new System.Drawing.Point(3, 78);
            this.tlpAreas.Name = "tlpAreas";
            this.tlpAreas.RowCount = 2;
            this.tlpAreas.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpAreas.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpAreas.Size = new System.Drawing.Size(0, 0);
            this.tlpAreas.TabIndex = 1;
            // 
            // pAreaTitle
            // 
            this.pAreaTitle.BackColor = System.Drawing.Color.White;
            this.pAreaTitle.Controls.Add(this.lAreasTitle);
            this.pAreaTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pAreaTitle.Location = new System.Drawing.Point(3, 53);
            this.pAreaTitle.Name = "pAreaTitle";
            this.pAreaTitle.Size = new System.Drawing.Size(861, 19);
            this.pAreaTitle.TabIndex = 3;
            // 
            // lAreasTitle
            // 
            this.lAreasTitle.AutoSize = true;
            this.lAreasTitle.Dock = System.Windows.Forms.DockStyle.Left;
            this.lAreasTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lAreasTitle.Location = new System.Drawing.Point(0, 0);
            this.lAreasTitle.Name = "lAreasTitle";
            this.lAreasTitle.Size = new System.Drawing.Size(52, 17);
            this.lAreasTitle.TabIndex = 1;
            this.lAreasTitle.Text = "label1";
            // 
            // flpTroubles
            // 
            this.flpTroubles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpTroubles.Location = new System.Drawing.Point(3, 28);
            this.flpTroubles.Name = "flpTroubles";
            this.flpTroubles.Size = new System.Drawing.Size(861, 19);
            this.flpTroubles.TabIndex = 5;
            // 
            // tpZones
            // 
            this.tpZones.Controls.Add(this.pZones);
            this.tpZones.Location = new System.Drawing.Point(4, 22);
            this.tpZones.Name = "tpZones";
            this.tpZones.Padding = new System.Windows.Forms.Padding(3);
            this.tpZones.Size = new System.Drawing.Size(873, 565);
            this.tpZones.TabIndex = 1;
            this.tpZones.Text = "tabPage2";
            this.tpZones.UseVisualStyleBackColor = true;
            // 
            // pZones
            // 
            this.pZones.AutoScroll = true;
            this.pZones.BackColor = System.Drawing.Color.White;
            this.pZones.Controls.Add(this.tlpZones);
            this.pZones.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pZones.Location = new System.Drawing.Point(3, 3);
            this.pZones.Name = "pZones";
            this.pZones.Size = new System.Drawing.Size(867, 559);
            this.pZones.TabIndex = 1;
            // 
            // tlpZones
            // 
            this.tlpZones.AutoSize = true;
            this.tlpZones.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpZones.ColumnCount = 7;
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpZones.Controls.Add(this.lMemoryTitle, 4, 0);
            this.tlpZones.Controls.Add(this.lAlarmTitle, 3, 0);
            this.tlpZones.Controls.Add(this.lTamperTitle, 2, 0);
            this.tlpZones.Controls.Add(this.lMovementTitle, 1, 0);
            this.tlpZones.Controls.Add(this.lZoneNameTitle, 0, 0);
            this.tlpZones.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpZones.Location = new System.Drawing.Point(0, 0);
            this.tlpZones.Margin = new System.Windows.Forms.Padding(0);
            this.tlpZones.Name = "tlpZones";
            this.tlpZones.RowCount = 1;
            this.tlpZones.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpZones.Size = new System.Drawing.Size(867, 13);
            this.tlpZones.TabIndex = 1;
            // 
            // lMemoryTitle
            // 
            this.lMemoryTitle.AutoSize = true;
            this.lMemoryTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lMemoryTitle.Location = new System.Drawing.Point(191, 0);
            this.lMemoryTitle.Name = "lMemoryTitle";
            this.lMemoryTitle.Size = new System.Drawing.Size(41, 13);
            this.lMemoryTitle.TabIndex = 4;
            this.lMemoryTitle.Text = "label6";
            // 
            // lAlarmTitle
            // 
            this.lAlarmTitle.AutoSize = true;
            this.lAlarmTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lAlarmTitle.Location = new System.Drawing.Point(144, 0);
            this.lAlarmTitle.Name = "lAlarmTitle";
            this.lAlarmTitle.Size = new System.Drawing.Size(41, 13);
            this.lAlarmTitle.TabIndex = 3;
            this.lAlarmTitle.Text = "label5";
            // 
            // lTamperTitle
            // 
            this.lTamperTitle.AutoSize = true;
            this.lTamperTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lTamperTitle.Location = new System.Drawing.Point(97, 0);
            this.lTamperTitle.Name = "lTamperTitle";
            this.lTamperTitle.Size = new System.Drawing.Size(41, 13);
            this.lTamperTitle.TabIndex = 2;
            this.lTamperTitle.Text = "label4";
            // 
            // lMovementTitle
            // 
            this.lMovementTitle.AutoSize = true;
            this.lMovementTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lMovementTitle.Location = new System.Drawing.Point(50, 0);
            this.lMovementTitle.Name = "lMovementTitle";
            this.lMovementTitle.Size = new System.Drawing.Size(41, 13);
            this.lMovementTitle.TabIndex = 1;
            this.lMovementTitle.Text = "label3";
            // 
            // lZoneNameTitle
            // 
            this.lZoneNameTitle.AutoSize = true;
            this.lZoneNameTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lZoneNameTitle.Location = new System.Drawing.Point(3, 0);
            this.lZoneNameTitle.Name = "lZoneNameTitle";
            this.lZoneNameTitle.Size = new System.Drawing.Size(41, 13);
            this.lZoneNameTitle.TabIndex = 0;
            this.lZoneNameTitle.Text = "label1";
            // 
            // tpPGMS
            // 
            this.tpPGMS.Controls.Add(this.pPgms);
            this.tpPGMS.Location = new System.Drawing.Point(4, 22);
            this.tpPGMS.Name = "tpPGMS";
            this.tpPGMS.Padding = new System.Windows.Forms.Padding(3);
            this.tpPGMS.Size = new System.Drawing.Size(873, 565);
            this.tpPGMS.TabIndex = 2;
            this.tpPGMS.Text = "tabPage1";
            this.tpPGMS.UseVisualStyleBackColor = true;
            // 
            // pPgms
            // 
            this.pPgms.AutoScroll = true;
            this.pPgms.BackColor = System.Drawing.Color.White;
            this.pPgms.Controls.Add(this.tlpPGMS);
            this.pPgms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pPgms.Location = new System.Drawing.Point(3, 3);
            this.pPgms.Name = "pPgms";
            this.pPgms.Size = new System.Drawing.Size(867, 559);
            this.pPgms.TabIndex = 2;
            // 
            // tlpPGMS
            // 
            this.tlpPGMS.AutoSize = true;
            this.tlpPGMS.ColumnCount = 5;
            this.tlpPGMS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPGMS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPGMS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPGMS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPGMS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpPGMS.Controls.Add(this.lPgmStateTitle, 3, 0);
            this.tlpPGMS.Controls.Add(this.lPGMNameTitle, 0, 0);
            this.tlpPGMS.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpPGMS.Location = new System.Drawing.Point(0, 0);
            this.tlpPGMS.Name = "tlpPGMS";
            this.tlpPGMS.RowCount = 1;
            this.tlpPGMS.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpPGMS.Size = new System.Drawing.Size(867, 13);
            this.tlpPGMS.TabIndex = 1;
            // 
            // lPgmStateTitle
            // 
            this.lPgmStateTitle.AutoSize = true;
            this.lPgmStateTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lPgmStateTitle.Location = new System.Drawing.Point(50, 0);
            this.lPgmStateTitle.Name = "lPgmStateTitle";
            this.lPgmStateTitle.Size = new System.Drawing.Size(41, 13);
            this.lPgmStateTitle.TabIndex = 3;
            this.lPgmStateTitle.Text = "label5";
            // 
            // lPGMNameTitle
            // 
            this.lPGMNameTitle.AutoSize = true;
            this.lPGMNameTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lPGMNameTitle.Location = new System.Drawing.Point(3, 0);
            this.lPGMNameTitle.Name = "lPGMNameTitle";
            this.lPGMNameTitle.Size = new System.Drawing.Size(41, 13);
            this.lPGMNameTitle.TabIndex = 1;
            this.lPGMNameTitle.Text = "label3";
            // 
            // ilImages
            // 
            this.ilImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilImages.ImageStream")));
            this.ilImages.TransparentColor = System.Drawing.Color.Transparent;
            this.ilImages.Images.SetKeyName(0, "Alarm.gif");
            this.ilImages.Images.SetKeyName(1, "Area_not_used.gif");
            this.ilImages.Images.SetKeyName(2, "circle-gray.gif");
            this.ilImages.Images.SetKeyName(3, "circle-green.gif");
            this.ilImages.Images.SetKeyName(4, "cirlce-red.gif");
            this.ilImages.Images.SetKeyName(5, "Disarmed.gif");
            this.ilImages.Images.SetKeyName(6, "Entry_time.gif");
            this.ilImages.Images.SetKeyName(7, "Exit_time.gif");
            this.ilImages.Images.SetKeyName(8, "Full_armed.gif");
            this.ilImages.Images.SetKeyName(9, "lights-bypassed.gif");
            this.ilImages.Images.SetKeyName(10, "MEM_disabled.gif");
            this.ilImages.Images.SetKeyName(11, "MEM_enabled.gif");
            this.ilImages.Images.SetKeyName(12, "MEM_enabled_yellow.gif");
            this.ilImages.Images.SetKeyName(13, "No_Alarm.gif");
            this.ilImages.Images.SetKeyName(14, "No_Tamper.gif");
            this.ilImages.Images.SetKeyName(15, "Not_ready.gif");
            this.ilImages.Images.SetKeyName(16, "person-bypassed.gif");
            this.ilImages.Images.SetKeyName(17, "person-movement.gif");
            this.ilImages.Images.SetKeyName(18, "Ready.gif");
            this.ilImages.Images.SetKeyName(19, "Sleep_armed.gif");
            this.ilImages.Images.SetKeyName(20, "Stay_armed.gif");
            this.ilImages.Images.SetKeyName(21, "Tamper.gif");
            this.ilImages.Images.SetKeyName(22, "wheel-bypassed.gif");
            // 
            // tErrorCheck
            // 
            this.tErrorCheck.Enabled = true;
            this.tErrorCheck.Interval = 1000;
            this.tErrorCheck.Tick += new System.EventHandler(this.tErrorCheck_Tick);
            // 
            // fEclipseArmDisarm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(881, 654);
            this.Controls.Add(this.tcMain);
            this.Controls.Add(this.pButtons);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "fEclipseArmDisarm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "fEclipseArmDisarm";
            this.Load += new System.EventHandler(this.fEclipseArmDisarm_Load);
            this.Leave += new System.EventHandler(this.fEclipseArmDisarm_Leave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fEclipseArmDisarm_FormClosing);
            this.pButtons.ResumeLayout(false);
            this.pClock.ResumeLayout(false);
            this.pClock.PerformLayout();
            this.pClockTitle.ResumeLayout(false);
            this.pClockTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudMinutes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHour)).EndInit();
            this.pRightButtons.ResumeLayout(false);
            this.pRightButtons.PerformLayout();
            this.tcMain.ResumeLayout(false);
            this.tpTroubles.ResumeLayout(false);
            this.tpTroubles.PerformLayout();
            this.tlpAMain.ResumeLayout(false);
            this.tlpAMain.PerformLayout();
            this.pTroubleTitle.ResumeLayout(false);
            this.pTroubleTitle.PerformLayout();
            this.pAreaTitle.ResumeLayout(false);
            this.pAreaTitle.PerformLayout();
            this.tpZones.ResumeLayout(false);
            this.pZones.ResumeLayout(false);
            this.pZones.PerformLayout();
            this.tlpZones.ResumeLayout(false);
            this.tlpZones.PerformLayout();
            this.tpPGMS.ResumeLayout(false);
            this.pPgms.ResumeLayout(false);
            this.pPgms.PerformLayout();
            this.tlpPGMS.ResumeLayout(false);
            this.tlpPGMS.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Panel pButtons;
        private Panel pRightButtons;
        private TabControl tcMain;
        private TabPage tpPGMS;
        private Button bHelp;
        private Button bClose;
        private ImageList ilImages;
        private TabPage tpTroubles;
        private TabPage tpZones;
        private TableLayoutPanel tlpAMain;
        private TableLayoutPanel tlpAreas;
        private Panel pZones;
        private TableLayoutPanel tlpZones;
        private Label lMemoryTitle;
        private Label lAlarmTitle;
        private Label lTamperTitle;
        private Label lMovementTitle;
        private Label lZoneNameTitle;
        private Panel pPgms;
        private TableLayoutPanel tlpPGMS;
        private Label lPgmStateTitle;
        private Label lPGMNameTitle;
        private Panel pAreaTitle;
        private Label lAreasTitle;
        private Panel pClock;
        private Panel pClockTitle;
        private Label lClockTitle;
        private Label label2;
        private Button bSetClock;
        private NumericUpDown nudMinutes;
        private NumericUpDown nudHour;
        private DateTimePicker dtpDate;
        private Panel pTroubleTitle;
        private Label lTroubleTitle;
        private FlowLayoutPanel flpTroubles;
        private Timer tErrorCheck;



    }
}
