namespace RallaTro.Desktop
{
    partial class fMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fMain));
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.bNew = new System.Windows.Forms.ToolStripButton();
            this.bLoad = new System.Windows.Forms.ToolStripButton();
            this.bSave = new System.Windows.Forms.ToolStripButton();
            this.bSaveAs = new System.Windows.Forms.ToolStripButton();
            this.bExport = new System.Windows.Forms.ToolStripButton();
            this.bAdd = new System.Windows.Forms.ToolStripDropDownButton();
            this.bDelete = new System.Windows.Forms.ToolStripButton();
            this.bSwap = new System.Windows.Forms.ToolStripDropDownButton();
            this.bLog = new System.Windows.Forms.ToolStripButton();
            this.bClock = new System.Windows.Forms.ToolStripButton();
            this.bUpload = new System.Windows.Forms.ToolStripButton();
            this.bDownLoad = new System.Windows.Forms.ToolStripButton();
            this.bVerify = new System.Windows.Forms.ToolStripButton();
            this.bSearch = new System.Windows.Forms.ToolStripButton();
            this.bHelp = new System.Windows.Forms.ToolStripButton();
            this.bSettings = new System.Windows.Forms.ToolStripButton();
            this.bUpdate = new System.Windows.Forms.ToolStripButton();
            this.bLanguages = new System.Windows.Forms.ToolStripButton();
            this.bExit = new System.Windows.Forms.ToolStripButton();
            this.scMain = new System.Windows.Forms.SplitContainer();
            this.tvNetwork = new System.Windows.Forms.TreeView();
            this.ilElements = new System.Windows.Forms.ImageList(this.components);
            this.pTable = new System.Windows.Forms.Panel();
            this.tcProperties = new System.Windows.Forms.TabControl();
            this.pButtons = new System.Windows.Forms.Panel();
            this.bSelect = new System.Windows.Forms.Button();
            this.bPropCancel = new System.Windows.Forms.Button();
            this.bPropSave = new System.Windows.Forms.Button();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.dustReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.natronReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sdMain = new System.Windows.Forms.SaveFileDialog();
            this.odMain = new System.Windows.Forms.OpenFileDialog();
            this.tsMain.SuspendLayout();
            this.scMain.Panel1.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            this.pTable.SuspendLayout();
            this.pButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsMain
            // 
            this.tsMain.BackColor = System.Drawing.Color.White;
            this.tsMain.Font = new System.Drawing.Font("Tahoma", 10F);
            this.tsMain.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bNew,
            this.bLoad,
            this.bSave,
            this.bSaveAs,
            this.bExport,
            this.bAdd,
            this.bDelete,
            this.bSwap,
            this.bLog,
            this.bClock,
            this.bUpload,
            this.bDownLoad,
            this.bVerify,
            this.bSearch,
            this.bHelp,
            this.bSettings,
            this.bUpdate,
            this.bLanguages,
            this.bExit});
            this.tsMain.Location = new System.Drawing.Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.tsMain.Size = new System.Drawing.Size(1280, 31);
            this.tsMain.TabIndex = 0;
            this.tsMain.Text = "toolStrip1";
            // 
            // bNew
            // 
            this.bNew.Image = ((System.Drawing.Image)(resources.GetObject("bNew.Image")));
            this.bNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bNew.Name = "bNew";
            this.bNew.Size = new System.Drawing.Size(62, 28);
            this.bNew.Text = "New";
            this.bNew.Click += new System.EventHandler(this.bNew_Click);
            // 
            // bLoad
            // 
            this.bLoad.Image = ((System.Drawing.Image)(resources.GetObject("bLoad.Image")));
            this.bLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bLoad.Name = "bLoad";
            this.bLoad.Size = new System.Drawing.Size(66, 28);
            this.bLoad.Text = "Load";
            this.bLoad.Click += new System.EventHandler(this.bLoad_Click);
            // 
            // bSave
            // 
            this.bSave.Image = ((System.Drawing.Image)(resources.GetObject("bSave.Image")));
            this.bSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(66, 28);
            this.bSave.Text = "Save";
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // bSaveAs
            // 
            this.bSaveAs.Image = ((System.Drawing.Image)(resources.GetObject("bSaveAs.Image")));
            this.bSaveAs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSaveAs.Name = "bSaveAs";
            this.bSaveAs.Size = new System.Drawing.Size(83, 28);
            this.bSaveAs.Text = "Save as";
            this.bSaveAs.Click += new System.EventHandler(this.bSaveAs_Click);
            // 
            // bExport
            // 
            this.bExport.Image = ((System.Drawing.Image)(resources.GetObject("bExport.Image")));
            this.bExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bExport.Name = "bExport";
            this.bExport.Size = new System.Drawing.Size(78, 28);
            this.bExport.Text = "Export";
            this.bExport.Click += new System.EventHandler(this.bExport_Click);
            // 
            // bAdd
            // 
            this.bAdd.Image = ((System.Drawing.Image)(resources.GetObject("bAdd.Image")));
            this.bAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bAdd.Name = "bAdd";
            this.bAdd.Size = new System.Drawing.Size(69, 28);
            this.bAdd.Text = "Add";
            // 
            // bDelete
            // 
            this.bDelete.Image = ((System.Drawing.Image)(resources.GetObject("bDelete.Image")));
            this.bDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bDelete.Name = "bDelete";
            this.bDelete.Size = new System.Drawing.Size(74, 28);
            this.bDelete.Text = "Delete";
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // bSwap
            // 
            this.bSwap.Image = ((System.Drawing.Image)(resources.GetObject("bSwap.Image")));
            this.bSwap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSwap.Name = "bSwap";
            this.bSwap.Size = new System.Drawing.Size(109, 28);
            this.bSwap.Text = "Change to";
            // 
            // bLog
            // 
            this.bLog.Image = ((System.Drawing.Image)(resources.GetObject("bLog.Image")));
            this.bLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bLog.Name = "bLog";
            this.bLog.Size = new System.Drawing.Size(59, 28);
            this.bLog.Text = "Log";
            this.bLog.Click += new System.EventHandler(this.bLog_Click);
            // 
            // bClock
            // 
            this.bClock.Image = ((System.Drawing.Image)(resources.GetObject("bClock.Image")));
            this.bClock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bClock.Name = "bClock";
            this.bClock.Size = new System.Drawing.Size(69, 28);
            this.bClock.Text = "Clock";
            this.bClock.Click += new System.EventHandler(this.bClock_Click);
            // 
            // bUpload
            // 
            this.bUpload.Image = ((System.Drawing.Image)(resources.GetObject("bUpload.Image")));
            this.bUpload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bUpload.Name = "bUpload";
            this.bUpload.Size = new System.Drawing.Size(78, 28);
            this.bUpload.Text = "Upload";
            this.bUpload.Click += new System.EventHandler(this.bUpload_Click);
            // 
            // bDownLoad
            // 
            this.bDownLoad.Image = ((System.Drawing.Image)(resources.GetObject("bDownLoad.Image")));
            this.bDownLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bDownLoad.Name = "bDownLoad";
            this.bDownLoad.Size = new System.Drawing.Size(97, 28);
            this.bDownLoad.Text = "Download";
            this.bDownLoad.Click += new System.EventHandler(this.bDownload_Click);
            // 
            // bVerify
            // 
            this.bVerify.Image = ((System.Drawing.Image)(resources.GetObject("bVerify.Image")));
            this.bVerify.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bVerify.Name = "bVerify";
            this.bVerify.Size = new System.Drawing.Size(70, 28);
            this.bVerify.Text = "Verify";
            this.bVerify.Click += new System.EventHandler(this.bVerify_Click);
            // 
            // bSearch
            // 
            this.bSearch.Image = global::RallaTro.Desktop.Properties.Resources.Search;
            this.bSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSearch.Name = "bSearch";
            this.bSearch.Size = new System.Drawing.Size(78, 28);
            this.bSearch.Text = "Search";
            this.bSearch.Click += new System.EventHandler(this.bSearch_Click);
            this.bSearch.Visible = false;
            // 
            // bHelp
            // 
            this.bHelp.Image = ((System.Drawing.Image)(resources.GetObject("bHelp.Image")));
            this.bHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bHelp.Name = "bHelp";
            this.bHelp.Size = new System.Drawing.Size(62, 28);
            this.bHelp.Text = "Help";
            this.bHelp.Click += new System.EventHandler(this.bHelp_Click);
            // 
            // bSettings
            // 
            this.bSettings.Image = ((System.Drawing.Image)(resources.GetObject("bSettings.Image")));
            this.bSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bSettings.Name = "bSettings";
            this.bSettings.Size = new System.Drawing.Size(85, 28);
            this.bSettings.Text = "Settings";
            this.bSettings.Click += new System.EventHandler(this.bSettings_Click);
            // 
            // bUpdate
            // 
            this.bUpdate.Image = ((System.Drawing.Image)(resources.GetObject("bUpdate.Image")));
            this.bUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bUpdate.Name = "bUpdate";
            this.bUpdate.Size = new System.Drawing.Size(80, 28);
            this.bUpdate.Text = "Update";
            this.bUpdate.Click += new System.EventHandler(this.bUpdate_Click);
            // 
            // bLanguages
            // 
            this.bLanguages.Image = ((System.Drawing.Image)(resources.GetObject("bLanguages.Image")));
            this.bLanguages.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bLanguages.Name = "bLanguages";
            this.bLanguages.Size = new System.Drawing.Size(102, 28);
            this.bLanguages.Text = "Languages";
            this.bLanguages.Click += new System.EventHandler(this.bLanguages_Click);
            // 
            // bExit
            // 
            this.bExit.Image = ((System.Drawing.Image)(resources.GetObject("bExit.Image")));
            this.bExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bExit.Name = "bExit";
            this.bExit.Size = new System.Drawing.Size(59, 28);
            this.bExit.Text = "Exit";
            this.bExit.Click += new System.EventHandler(this.bExit_Click);
            // 
            // scMain
            // 
            this.scMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scMain.Location = new System.Drawing.Point(0, 31);
            this.scMain.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.scMain.Name = "scMain";
            // 
            // scMain.Panel1
            // 
            this.scMain.Panel1.BackColor = System.Drawing.Color.White;
            this.scMain.Panel1.Controls.Add(this.tvNetwork);
            // 
            // scMain.Panel2
            // 
            this.scMain.Panel2.BackColor = System.Drawing.Color.White;
            this.scMain.Panel2.Controls.Add(this.pTable);
            this.scMain.Panel2.Controls.Add(this.pButtons);
            this.scMain.Size = new System.Drawing.Size(1280, 914);
            this.scMain.SplitterDistance = 425;
            this.scMain.SplitterWidth = 6;
            this.scMain.TabIndex = 1;
            // 
            // tvNetwork
            // 
            this.tvNetwork.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvNetwork.HideSelection = false;
            this.tvNetwork.ImageIndex = 0;
            this.tvNetwork.ImageList = this.ilElements;
            this.tvNetwork.Location = new System.Drawing.Point(0, 0);
            this.tvNetwork.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tvNetwork.Name = "tvNetwork";
            this.tvNetwork.PathSeparator = "->";
            this.tvNetwork.SelectedImageIndex = 0;
            this.tvNetwork.Size = new System.Drawing.Size(425, 914);
            this.tvNetwork.TabIndex = 0;
            this.tvNetwork.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvNetwork_AfterSelect);
            this.tvNetwork.ContextMenuStrip = this.contextMenuStrip1;
            this.tvNetwork.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvNetwork_BeforeSelect);
            // 
            // ilElements
            // 
            this.ilElements.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilElements.ImageStream")));
            this.ilElements.TransparentColor = System.Drawing.Color.Transparent;
            this.ilElements.Images.SetKeyName(0, "00. System.ico");
            this.ilElements.Images.SetKeyName(1, "01. Panel.ico");
            this.ilElements.Images.SetKeyName(2, "02. access codes.ico");
            this.ilElements.Images.SetKeyName(3, "03. Panels In Network.ico");
            this.ilElements.Images.SetKeyName(4, "04. network.ico");
            this.ilElements.Images.SetKeyName(5, "05. peripherial.ico");
            this.ilElements.Images.SetKeyName(6, "06. Loop.ico");
            this.ilElements.Images.SetKeyName(7, "07. Module.ico");
            this.ilElements.Images.SetKeyName(8, "08. Sensor.ico");
            this.ilElements.Images.SetKeyName(9, "09. IO.ico");
            this.ilElements.Images.SetKeyName(10, "10. PSU.ico");
            this.ilElements.Images.SetKeyName(11, "11. Input.ico");
            this.ilElements.Images.SetKeyName(12, "12. OutPut.ico");
            this.ilElements.Images.SetKeyName(13, "13. zones.ico");
            // 
            // pTable
            // 
            this.pTable.Controls.Add(this.tcProperties);
            this.pTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pTable.Location = new System.Drawing.Point(0, 0);
            this.pTable.Name = "pTable";
            this.pTable.Size = new System.Drawing.Size(849, 878);
            this.pTable.TabIndex = 2;
            // 
            // tcProperties
            // 
            this.tcProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcProperties.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tcProperties.Location = new System.Drawing.Point(0, 0);
            this.tcProperties.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tcProperties.Name = "tcProperties";
            this.tcProperties.SelectedIndex = 0;
            this.tcProperties.Size = new System.Drawing.Size(849, 878);
            this.tcProperties.TabIndex = 1;
            // 
            // pButtons
            // 
            this.pButtons.Controls.Add(this.bSelect);
            this.pButtons.Controls.Add(this.bPropCancel);
            this.pButtons.Controls.Add(this.bPropSave);
            this.pButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pButtons.Location = new System.Drawing.Point(0, 878);
            this.pButtons.Name = "pButtons";
            this.pButtons.Size = new System.Drawing.Size(849, 36);
            this.pButtons.TabIndex = 1;
            // 
            // bSelect
            // 
            this.bSelect.Image = ((System.Drawing.Image)(resources.GetObject("bSelect.Image")));
            this.bSelect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bSelect.Location = new System.Drawing.Point(269, 3);
            this.bSelect.Name = "bSelect";
            this.bSelect.Size = new System.Drawing.Size(184, 28);
            this.bSelect.TabIndex = 2;
            this.bSelect.Text = "Save";
            this.bSelect.UseVisualStyleBackColor = true;
            this.bSelect.Click += new System.EventHandler(this.bSelect_Click);
            // 
            // bPropCancel
            // 
            this.bPropCancel.Image = ((System.Drawing.Image)(resources.GetObject("bPropCancel.Image")));
            this.bPropCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bPropCancel.Location = new System.Drawing.Point(145, 3);
            this.bPropCancel.Name = "bPropCancel";
            this.bPropCancel.Size = new System.Drawing.Size(118, 28);
            this.bPropCancel.TabIndex = 1;
            this.bPropCancel.Text = "Cancel";
            this.bPropCancel.UseVisualStyleBackColor = true;
            this.bPropCancel.Click += new System.EventHandler(this.bPropCancel_Click);
            // 
            // bPropSave
            // 
            this.bPropSave.Image = ((System.Drawing.Image)(resources.GetObject("bPropSave.Image")));
            this.bPropSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bPropSave.Location = new System.Drawing.Point(22, 3);
            this.bPropSave.Name = "bPropSave";
            this.bPropSave.Size = new System.Drawing.Size(117, 28);
            this.bPropSave.TabIndex = 0;
            this.bPropSave.Text = "Save";
            this.bPropSave.UseVisualStyleBackColor = true;
            this.bPropSave.Click += new System.EventHandler(this.bPropSave_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // dustReportToolStripMenuItem
            // 
            this.dustReportToolStripMenuItem.Name = "dustReportToolStripMenuItem";
            this.dustReportToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            this.dustReportToolStripMenuItem.Click += new System.EventHandler(this.DUSTClick);
            // 
            // natronReportToolStripMenuItem
            // 
            this.natronReportToolStripMenuItem.Name = "natronReportToolStripMenuItem";
            this.natronReportToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            this.natronReportToolStripMenuItem.Click += new System.EventHandler(this.NatronRepClick);
            // 
            // sdMain
            // 
            this.sdMain.Filter = "Tortabex data file|*.TDF";
            this.sdMain.Title = "Tortabex data file";
            // 
            // odMain
            // 
            this.odMain.DefaultExt = "TDF";
            this.odMain.Filter = "Tortabex data file|*.TDF";
            this.odMain.Title = "Tortabex data file";
            // 
            // fMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.ClientSize = new System.Drawing.Size(1280, 945);
            this.Controls.Add(this.scMain);
            this.Controls.Add(this.tsMain);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "fMain";
            this.Text = "Programming Software Tortabex Electronics";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.fMain_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.fMain_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fMain_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fMain_KeyDown);
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.scMain.Panel1.ResumeLayout(false);
            this.scMain.Panel2.ResumeLayout(false);
            this.scMain.ResumeLayout(false);
            this.pTable.ResumeLayout(false);
            this.pButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip tsMain;
        private System.Windows.Forms.SplitContainer scMain;
        private System.Windows.Forms.TreeView tvNetwork;
        private System.Windows.Forms.ImageList ilElements;
        private System.Windows.Forms.ToolStripButton bLoad;
        private System.Windows.Forms.ToolStripButton bSave;
        private System.Windows.Forms.ToolStripButton bUpload;
        private System.Windows.Forms.ToolStripButton bHelp;
        private System.Windows.Forms.ToolStripButton bVerify;
        private System.Windows.Forms.ToolStripButton bExit;
        private System.Windows.Forms.SaveFileDialog sdMain;
        private System.Windows.Forms.OpenFileDialog odMain;
        private System.Windows.Forms.ToolStripDropDownButton bAdd;
        private System.Windows.Forms.ToolStripButton bDelete;
        private System.Windows.Forms.ToolStripDropDownButton bSwap;
        private System.Windows.Forms.Panel pButtons;
        private System.Windows.Forms.Button bPropCancel;
        private System.Windows.Forms.Button bPropSave;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem dustReportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem natronReportToolStripMenuItem;
        private System.Windows.Forms.Panel pTable;
        private System.Windows.Forms.TabControl tcProperties;
        private System.Windows.Forms.ToolStripButton bSaveAs;
        private System.Windows.Forms.ToolStripButton bClock;
        private System.Windows.Forms.ToolStripButton bLog;
        private System.Windows.Forms.ToolStripButton bNew;
        private System.Windows.Forms.Button bSelect;
        private System.Windows.Forms.ToolStripButton bDownLoad;
        private System.Windows.Forms.ToolStripButton bLanguages;
        private System.Windows.Forms.ToolStripButton bUpdate;
        private System.Windows.Forms.ToolStripButton bSettings;
        private System.Windows.Forms.ToolStripButton bExport;
        private System.Windows.Forms.ToolStripButton bSearch;
    }
}
