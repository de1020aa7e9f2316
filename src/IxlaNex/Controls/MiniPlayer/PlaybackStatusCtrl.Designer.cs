using System.Windows.Forms;

using MusicManager;
using MusicManager.Controls;

namespace IxlaNex.Controls.MiniPlayer
{
    partial class PlaybackStatusCtrl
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
            this.btnSwitchToRegularPlayer = new ImageButton();
            this.btnFullScreen = new ImageButton();
            this.pnlStatus = new System.Windows.Forms.PictureBox();
            this.rotatorBottom = new TextRotator();
            this.rotatorTop = new TextRotator();
            this.btnFindNowPlaying = new ImageButton();
            ((System.ComponentModel.ISupportInitialize)(this.pnlStatus)).BeginInit();
            this.pnlStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSwitchToRegularPlayer
            // 
            this.btnSwitchToRegularPlayer.BackColor = System.Drawing.SystemColors.ControlLight;
            this.btnSwitchToRegularPlayer.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSwitchToRegularPlayer.DisabledImage = global::MusicManager.Properties.Resources.MiniPlayerOffDisabled;
            this.btnSwitchToRegularPlayer.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnSwitchToRegularPlayer.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnSwitchToRegularPlayer.HoverImage = global::MusicManager.Properties.Resources.MiniPlayerOffHover;
            this.btnSwitchToRegularPlayer.Location = new System.Drawing.Point(230, 0);
            this.btnSwitchToRegularPlayer.Name = "btnSwitchToRegularPlayer";
            this.btnSwitchToRegularPlayer.NormalImage = global::MusicManager.Properties.Resources.MiniPlayerOffNormal;
            this.btnSwitchToRegularPlayer.pID = "8e5630d5-3b94-483b-9be4-f7b408847e8c";
            this.btnSwitchToRegularPlayer.pTooltipID = null;
            this.btnSwitchToRegularPlayer.PushedImage = global::MusicManager.Properties.Resources.MiniPlayerOffPressed;
            this.btnSwitchToRegularPlayer.Size = new System.Drawing.Size(16, 30);
            this.btnSwitchToRegularPlayer.TabIndex = 1;
            this.btnSwitchToRegularPlayer.Text = "btnPlay";
            this.btnSwitchToRegularPlayer.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnSwitchToRegularPlayer_MouseClick);
            // 
            // btnFullScreen
            // 
            this.btnFullScreen.BackColor = System.Drawing.SystemColors.ControlLight;
            this.btnFullScreen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnFullScreen.DisabledImage = global::MusicManager.Properties.Resources.MiniPlayerFullScreenDisabled;
            this.btnFullScreen.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnFullScreen.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnFullScreen.HoverImage = global::MusicManager.Properties.Resources.MiniPlayerFullScreenHover;
            this.btnFullScreen.Location = new System.Drawing.Point(200, 0);
            this.btnFullScreen.Name = "btnFullScreen";
            this.btnFullScreen.NormalImage = global::MusicManager.Properties.Resources.MiniPlayerFullScreenNormal;
            this.btnFullScreen.pID = "ee21b721-aa07-42bd-bc62-138d424ce6d7";
            this.btnFullScreen.pTooltipID = null;
            this.btnFullScreen.PushedImage = global::MusicManager.Properties.Resources.MiniPlayerFullScreenPressed;
            this.btnFullScreen.Size = new System.Drawing.Size(30, 30);
            this.btnFullScreen.TabIndex = 0;
            this.btnFullScreen.Text = "btnPlay";
            this.btnFullScreen.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnFullScreen_MouseClick);
            // 
            // pnlStatus
            // 
            this.pnlStatus.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlStatus.Controls.Add(this.rotatorBottom);
            this.pnlStatus.Controls.Add(this.rotatorTop);
            this.pnlStatus.Controls.Add(this.btnFindNowPlaying);
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlStatus.Location = new System.Drawing.Point(0, 0);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(200, 30);
            this.pnlStatus.TabIndex = 0;
            this.pnlStatus.TabStop = false;
            // 
            // rotatorBottom
            // 
            this.rotatorBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rotatorBottom.Location = new System.Drawing.Point(27, 13);
            this.rotatorBottom.Name = "rotatorBottom";
            this.rotatorBottom.PauseScrollAfterTextChangeInMilliseconds = 3000;
            this.rotatorBottom.pCustomizable = true;
            this.rotatorBottom.pID = "1dd04d02-b7db-4131-867c-c34ebf863bd4";
            this.rotatorBottom.pTooltipID = null;
            this.rotatorBottom.RotatingText = "Tiesto state of trance my supa track name";
            this.rotatorBottom.RotatingTextFont = new System.Drawing.Font("Georgia", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rotatorBottom.ScrollSpeed = 40;
            this.rotatorBottom.ScrollStepInPixels = 1;
            this.rotatorBottom.Size = new System.Drawing.Size(167, 14);
            this.rotatorBottom.StartLocation = new System.Drawing.Point(0, 0);
            this.rotatorBottom.TabIndex = 2;
            this.rotatorBottom.TextDistance = 20;
            // 
            // rotatorTop
            // 
            this.rotatorTop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rotatorTop.Location = new System.Drawing.Point(27, -1);
            this.rotatorTop.Name = "rotatorTop";
            this.rotatorTop.PauseScrollAfterTextChangeInMilliseconds = 3000;
            this.rotatorTop.pCustomizable = true;
            this.rotatorTop.pID = "630a1a52-c13b-44f7-b877-4e984d3277b4";
            this.rotatorTop.pTooltipID = null;
            this.rotatorTop.RotatingText = "MY SUper radio Digitally Imported Super TRANCE RADIO";
            this.rotatorTop.RotatingTextFont = new System.Drawing.Font("Georgia", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rotatorTop.ScrollSpeed = 40;
            this.rotatorTop.ScrollStepInPixels = 1;
            this.rotatorTop.Size = new System.Drawing.Size(167, 14);
            this.rotatorTop.StartLocation = new System.Drawing.Point(0, 0);
            this.rotatorTop.TabIndex = 1;
            this.rotatorTop.TextDistance = 20;
            // 
            // btnFindNowPlaying
            // 
            this.btnFindNowPlaying.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFindNowPlaying.BackColor = System.Drawing.SystemColors.ControlLight;
            this.btnFindNowPlaying.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnFindNowPlaying.DisabledImage = global::MusicManager.Properties.Resources.MiniPlayerPlayIPodDisabled;
            this.btnFindNowPlaying.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnFindNowPlaying.HoverImage = global::MusicManager.Properties.Resources.MiniPlayerPlayIPodHover;
            this.btnFindNowPlaying.Location = new System.Drawing.Point(1, 1);
            this.btnFindNowPlaying.Name = "btnFindNowPlaying";
            this.btnFindNowPlaying.NormalImage = global::MusicManager.Properties.Resources.MiniPlayerPlayIPodNormal;
            this.btnFindNowPlaying.pID = "e076a301-1d02-4b30-a9a3-565a94339404";
            this.btnFindNowPlaying.pTooltipID = null;
            this.btnFindNowPlaying.PushedImage = global::MusicManager.Properties.Resources.MiniPlayerPlayIPodPressed;
            this.btnFindNowPlaying.Size = new System.Drawing.Size(24, 24);
            this.btnFindNowPlaying.TabIndex = 0;
            this.btnFindNowPlaying.Text = "btnPlay";
            this.btnFindNowPlaying.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnFindNowPlaying_MouseClick);
            // 
            // PlaybackStatusCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this.btnFullScreen);
            this.Controls.Add(this.btnSwitchToRegularPlayer);
            this.Name = "PlaybackStatusCtrl";
            this.Size = new System.Drawing.Size(246, 30);
            ((System.ComponentModel.ISupportInitialize)(this.pnlStatus)).EndInit();
            this.pnlStatus.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pnlStatus;
        private ImageButton btnFindNowPlaying;
        private ImageButton btnFullScreen;
        private TextRotator rotatorTop;
        private TextRotator rotatorBottom;
        private ImageButton btnSwitchToRegularPlayer;
    }
}
