namespace IxlaNex.Controls.MiniPlayer
{
    partial class VolumeCtrl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.btnMaxVolume = new ImageButton();
            this.btnMute = new ImageButton();
            this.tbVolume = new MACTrackBar();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.btnMaxVolume);
            this.pnlMain.Controls.Add(this.btnMute);
            this.pnlMain.Controls.Add(this.tbVolume);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "11d22a21-c2df-4494-9716-a3b7abd30c8a";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(98, 14);
            this.pnlMain.TabIndex = 0;
            // 
            // btnMaxVolume
            // 
            this.btnMaxVolume.BackColor = System.Drawing.SystemColors.Control;
            this.btnMaxVolume.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnMaxVolume.DisabledImage = MusicManager.Properties.Resources.MiniPlayerMaxVolumeDisabled;
            this.btnMaxVolume.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnMaxVolume.HoverImage = MusicManager.Properties.Resources.MiniPlayerMaxVolumeHover;
            this.btnMaxVolume.Location = new System.Drawing.Point(84, 0);
            this.btnMaxVolume.Name = "btnMaxVolume";
            this.btnMaxVolume.NormalImage = MusicManager.Properties.Resources.MiniPlayerMaxVolumeNormal;
            this.btnMaxVolume.pID = "60061bda-5a13-4391-a138-923ed2b9bd4d";
            this.btnMaxVolume.pTooltipID = "pzuBuwSvcUKHnqhwrfqKUw";
            this.btnMaxVolume.PushedImage = MusicManager.Properties.Resources.MiniPlayerMaxVolumeNormal;
            this.btnMaxVolume.Size = new System.Drawing.Size(14, 14);
            this.btnMaxVolume.TabIndex = 2;
            this.btnMaxVolume.Text = "btnMute";
            this.btnMaxVolume.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnMaxVolume_MouseClick);
            // 
            // btnMute
            // 
            this.btnMute.BackColor = System.Drawing.SystemColors.Control;
            this.btnMute.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnMute.DisabledImage = MusicManager.Properties.Resources.MiniPlayerMuteDisabled;
            this.btnMute.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnMute.HoverImage = MusicManager.Properties.Resources.MiniPlayerMuteHover;
            this.btnMute.Location = new System.Drawing.Point(0, 0);
            this.btnMute.Name = "btnMute";
            this.btnMute.NormalImage = MusicManager.Properties.Resources.MiniPlayerMuteNormal;
            this.btnMute.pID = "06ee7795-a349-4d94-8be3-9dd48a8666cf";
            this.btnMute.pTooltipID = "OxJUXkaaIUtfraVibiQkNg";
            this.btnMute.PushedImage = MusicManager.Properties.Resources.MiniPlayerMuteNormal;
            this.btnMute.Size = new System.Drawing.Size(14, 14);
            this.btnMute.TabIndex = 0;
            this.btnMute.Text = "btnMute";
            this.btnMute.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnMute_MouseClick);
            // 
            // tbVolume
            // 
            this.tbVolume.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbVolume.BackColor = System.Drawing.Color.Transparent;
            this.tbVolume.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.tbVolume.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tbVolume.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbVolume.ForeColor = System.Drawing.Color.FromArgb(123, 125, 123);
            this.tbVolume.IndentHeight = 1;
            this.tbVolume.IndentWidth = 1;
            this.tbVolume.Location = new System.Drawing.Point(14, 1);
            this.tbVolume.Maximum = 100;
            this.tbVolume.Minimum = 0;
            this.tbVolume.Name = "tbVolume";
            this.tbVolume.pAutoColorCalibrate = true;
            this.tbVolume.pCanResetSettings = true;
            this.tbVolume.pDefaultValue = "50";
            this.tbVolume.pID = "9f9eeafa-4f72-41e6-b5e0-0f8c824a120e";
            this.tbVolume.pSaveSettings = true;
            this.tbVolume.pTooltipID = "TNqNyIKaCkKkSDKEaqPyw";
            this.tbVolume.pValue = 50;
            this.tbVolume.Size = new System.Drawing.Size(67, 12);
            this.tbVolume.TabIndex = 1;
            this.tbVolume.TextTickStyle = System.Windows.Forms.TickStyle.None;
            this.tbVolume.TickColor = System.Drawing.Color.FromArgb(148, 146, 148);
            this.tbVolume.TickHeight = 4;
            this.tbVolume.TickStyle = System.Windows.Forms.TickStyle.None;
            this.tbVolume.TrackerColor = System.Drawing.Color.FromArgb(0, 49, 174);
            this.tbVolume.TrackerSize = new System.Drawing.Size(10, 10);
            this.tbVolume.TrackLineAfterHeight = 3;
            this.tbVolume.TrackLineAfterTrackerColor = System.Drawing.Color.Black;
            this.tbVolume.TrackLineBeforeTrackerColor = System.Drawing.Color.FromArgb(0, 49, 174);
            this.tbVolume.TrackLineBeforeTrackerHeight = 3;
            this.tbVolume.Value = 50;
            this.tbVolume.ValueChanged += new ValueChangedHandler(this.tbVolume_ValueChanged);
            // 
            // VolumeCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "VolumeCtrl";
            this.Size = new System.Drawing.Size(98, 14);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private ExPanel pnlMain;
        private ImageButton btnMaxVolume;
        private ImageButton btnMute;
        private MACTrackBar tbVolume;
    }
}
