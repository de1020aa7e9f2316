namespace IxlaNex.Controls.MiniPlayer
{
	partial class MiniPlayerCtrl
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlMain = new System.Windows.Forms.PictureBox();
			this.playerButtonsCtrl = new PlayerButtonsCtrl();
			this.playbackStatusCtrl = new PlaybackStatusCtrl();
			this.playbackProgressCtrl = new PlaybackProgressCtrl();
			this.volumeCtrl = new VolumeCtrl();
			this.pnlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.Controls.Add(this.playerButtonsCtrl);
			this.pnlMain.Controls.Add(this.playbackStatusCtrl);
			this.pnlMain.Controls.Add(this.playbackProgressCtrl);
			this.pnlMain.Controls.Add(this.volumeCtrl);
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.Location = new System.Drawing.Point(0, 0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(506, 50);
			this.pnlMain.TabIndex = 0;
			// 
			// playerButtonsCtrl
			// 
			this.playerButtonsCtrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.playerButtonsCtrl.Location = new System.Drawing.Point(3, 4);
			this.playerButtonsCtrl.Name = "playerButtonsCtrl";
			this.playerButtonsCtrl.pID = "78bacccc-4fd0-44d5-b54f-acde9a348945";
			this.playerButtonsCtrl.Size = new System.Drawing.Size(196, 30);
			this.playerButtonsCtrl.TabIndex = 0;
			// 
			// playbackStatusCtrl
			// 
			this.playbackStatusCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.playbackStatusCtrl.BackColor = System.Drawing.SystemColors.ControlLight;
			this.playbackStatusCtrl.Location = new System.Drawing.Point(205, 4);
			this.playbackStatusCtrl.Name = "playbackStatusCtrl";
			this.playbackStatusCtrl.pID = "531b5e65-de04-4b39-a326-f3958ea9c18b";
			this.playbackStatusCtrl.Size = new System.Drawing.Size(301, 30);
			this.playbackStatusCtrl.TabIndex = 1;
			this.playbackStatusCtrl.LocationChanged += new System.EventHandler(this.playbackStatusCtrl_LocationChanged);
			this.playbackStatusCtrl.SizeChanged += new System.EventHandler(this.playbackStatusCtrl_SizeChanged);
			// 
			// playbackProgressCtrl
			// 
			this.playbackProgressCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.playbackProgressCtrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.playbackProgressCtrl.Location = new System.Drawing.Point(205, 34);
			this.playbackProgressCtrl.Name = "playbackProgressCtrl";
			this.playbackProgressCtrl.pID = "1f46a0a6-d921-4ed8-8387-a41755573157";
			this.playbackProgressCtrl.Size = new System.Drawing.Size(301, 14);
			this.playbackProgressCtrl.TabIndex = 3;
			this.playbackProgressCtrl.PositionChanged += new PlaybackProgressCtrl.CurrentPositionChangedEventHandler(this.playbackProgressCtrl_PositionChanged);
			this.playbackProgressCtrl.PositionChanging += new PlaybackProgressCtrl.PositionChangingEventHandler(this.playbackProgressCtrl_PositionChanging);
			// 
			// volumeCtrl
			// 
			this.volumeCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.volumeCtrl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(241)))), ((int)(((byte)(245)))));
			this.volumeCtrl.Location = new System.Drawing.Point(0, 34);
			this.volumeCtrl.Name = "volumeCtrl";
			this.volumeCtrl.pID = "5f2be383-5bd7-47d2-8261-23863b7bc41b";
			this.volumeCtrl.pSaveSettings = false;	// the player's volume is kept as "Volume" (label 493); this bar's key is shared by every VolumeCtrl
			this.volumeCtrl.Size = new System.Drawing.Size(98, 14);
			this.volumeCtrl.TabIndex = 2;
			this.volumeCtrl.pVolume = 50;
			this.volumeCtrl.VolumeChanged += new VolumeCtrl.OnVolumeChangedHandler(this.volumeCtrl_VolumeChanged);
			// 
			// MiniPlayerCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlMain);
			this.Name = "MiniPlayerCtrl";
			this.Size = new System.Drawing.Size(506, 50);
			this.pnlMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.PictureBox pnlMain;
		private VolumeCtrl volumeCtrl;
		private PlaybackProgressCtrl playbackProgressCtrl;
		private PlaybackStatusCtrl playbackStatusCtrl;
		private PlayerButtonsCtrl playerButtonsCtrl;
	}
}
