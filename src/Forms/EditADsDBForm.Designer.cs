namespace MusicManager.Forms
{
    partial class EditADsDBForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditADsDBForm));
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.btnFind = new IxlaNex.Controls.ExButton();
            this.lblnfo = new IxlaNex.Controls.ExLabel();
            this.rdbTracks = new IxlaNex.Controls.ExRadioButton();
            this.rdbExcludedAds = new IxlaNex.Controls.ExRadioButton();
            this.rdbAds = new IxlaNex.Controls.ExRadioButton();
            this.lvADsDB = new IxlaNex.Controls.ExListView();
            this.btnClose = new IxlaNex.Controls.ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.btnFind);
            this.pnlMain.Controls.Add(this.lblnfo);
            this.pnlMain.Controls.Add(this.rdbTracks);
            this.pnlMain.Controls.Add(this.rdbExcludedAds);
            this.pnlMain.Controls.Add(this.rdbAds);
            this.pnlMain.Controls.Add(this.lvADsDB);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Padding = new System.Windows.Forms.Padding(3);
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.EditADsDBForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(523, 300);
            this.pnlMain.TabIndex = 0;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnFind.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnFind.Location = new System.Drawing.Point(325, 273);
            this.btnFind.Name = "btnFind";
            this.btnFind.pCustomizable = true;
            this.btnFind.pEnableContextMenu = true;
            this.btnFind.pID = "btnFind.pnlMain.EditADsDBForm..";
            this.btnFind.pTooltipID = null;
            this.btnFind.Size = new System.Drawing.Size(95, 23);
            this.btnFind.TabIndex = 4;
            this.btnFind.Text = "Find";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // lblnfo
            // 
            this.lblnfo.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblnfo.AutoSize = true;
            this.lblnfo.Location = new System.Drawing.Point(255, 278);
            this.lblnfo.Name = "lblnfo";
            this.lblnfo.pCustomizable = true;
            this.lblnfo.pID = "lblnfo.pnlMain.EditADsDBForm..";
            this.lblnfo.pTooltipID = null;
            this.lblnfo.Size = new System.Drawing.Size(40, 13);
            this.lblnfo.TabIndex = 4;
            this.lblnfo.Text = "0 items";
            this.lblnfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // rdbTracks
            // 
            this.rdbTracks.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.rdbTracks.AutoSize = true;
            this.rdbTracks.Location = new System.Drawing.Point(50, 276);
            this.rdbTracks.Name = "rdbTracks";
            this.rdbTracks.pCanResetSettings = false;
            this.rdbTracks.pCustomizable = true;
            this.rdbTracks.pDefaultValue = "";
            this.rdbTracks.pID = "rdbTracks.pnlMain.EditADsDBForm..";
            this.rdbTracks.pSaveSettings = false;
            this.rdbTracks.pTooltipID = null;
            this.rdbTracks.pValue = false;
            this.rdbTracks.Size = new System.Drawing.Size(76, 17);
            this.rdbTracks.TabIndex = 2;
            this.rdbTracks.Text = "Blacklisted";
            this.rdbTracks.UseVisualStyleBackColor = true;
            this.rdbTracks.CheckedChanged += new System.EventHandler(this.rdbTracks_CheckedChanged);
            // 
            // rdbExcludedAds
            // 
            this.rdbExcludedAds.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.rdbExcludedAds.AutoSize = true;
            this.rdbExcludedAds.Location = new System.Drawing.Point(130, 276);
            this.rdbExcludedAds.Name = "rdbExcludedAds";
            this.rdbExcludedAds.pCanResetSettings = false;
            this.rdbExcludedAds.pCustomizable = true;
            this.rdbExcludedAds.pDefaultValue = "";
            this.rdbExcludedAds.pID = "rdbExcludedAds.pnlMain.EditADsDBForm..";
            this.rdbExcludedAds.pSaveSettings = false;
            this.rdbExcludedAds.pTooltipID = null;
            this.rdbExcludedAds.pValue = false;
            this.rdbExcludedAds.Size = new System.Drawing.Size(118, 17);
            this.rdbExcludedAds.TabIndex = 3;
            this.rdbExcludedAds.Text = "Allowed to Play Ads";
            this.rdbExcludedAds.UseVisualStyleBackColor = true;
            this.rdbExcludedAds.CheckedChanged += new System.EventHandler(this.rdbExcludedAds_CheckedChanged);
            // 
            // rdbAds
            // 
            this.rdbAds.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.rdbAds.AutoSize = true;
            this.rdbAds.Checked = true;
            this.rdbAds.Location = new System.Drawing.Point(3, 276);
            this.rdbAds.Name = "rdbAds";
            this.rdbAds.pCanResetSettings = false;
            this.rdbAds.pCustomizable = true;
            this.rdbAds.pDefaultValue = "";
            this.rdbAds.pID = "rdbAds.pnlMain.EditADsDBForm..";
            this.rdbAds.pSaveSettings = false;
            this.rdbAds.pTooltipID = null;
            this.rdbAds.pValue = true;
            this.rdbAds.Size = new System.Drawing.Size(43, 17);
            this.rdbAds.TabIndex = 1;
            this.rdbAds.TabStop = true;
            this.rdbAds.Text = "Ads";
            this.rdbAds.UseVisualStyleBackColor = true;
            this.rdbAds.CheckedChanged += new System.EventHandler(this.rdbAds_CheckedChanged);
            // 
            // lvADsDB
            // 
            this.lvADsDB.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvADsDB.Editable = false;
            this.lvADsDB.FullRowSelect = true;
            this.lvADsDB.Location = new System.Drawing.Point(4, 4);
            this.lvADsDB.Name = "lvADsDB";
            this.lvADsDB.pCustomizable = true;
            this.lvADsDB.pID = "652c6a38-c4d5-4023-b1c5-eafa2c6293f5";
            this.lvADsDB.pTooltipID = null;
            this.lvADsDB.ShowItemToolTips = true;
            this.lvADsDB.Size = new System.Drawing.Size(516, 265);
            this.lvADsDB.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvADsDB.TabIndex = 0;
            this.lvADsDB.UseCompatibleStateImageBehavior = false;
            this.lvADsDB.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvADsDB_MouseClick);
            this.lvADsDB.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvADsDB_MouseDoubleClick);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(426, 273);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pEnableContextMenu = true;
            this.btnClose.pID = "btnClose.pnlMain.EditADsDBForm..";
            this.btnClose.pTooltipID = null;
            this.btnClose.Size = new System.Drawing.Size(95, 23);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // EditADsDBForm
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(523, 300);
            this.Controls.Add(this.pnlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(531, 334);
            this.Name = "EditADsDBForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filtered Content";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditADsDBForm_FormClosing);
            this.Load += new System.EventHandler(this.EditADsDBForm_Load);
            this.Shown += new System.EventHandler(this.EditADsDBForm_Shown);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        private IxlaNex.Controls.ExPanel pnlMain;
        private IxlaNex.Controls.ExButton btnClose;
        private IxlaNex.Controls.ExListView lvADsDB;
        private IxlaNex.Controls.ExRadioButton rdbTracks;
        private IxlaNex.Controls.ExRadioButton rdbExcludedAds;
        private IxlaNex.Controls.ExRadioButton rdbAds;
        private IxlaNex.Controls.ExLabel lblnfo;
        private IxlaNex.Controls.ExButton btnFind;
    }
}
