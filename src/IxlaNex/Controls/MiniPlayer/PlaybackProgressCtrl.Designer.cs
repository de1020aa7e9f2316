namespace IxlaNex.Controls.MiniPlayer
{
    partial class PlaybackProgressCtrl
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
            this.tbSeek = new IxlaNex.Controls.MACTrackBar();
            this.lblTimeLeft = new IxlaNex.Controls.ExLabel();
            this.lblTimePlayed = new IxlaNex.Controls.ExLabel();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.tbSeek);
            this.pnlMain.Controls.Add(this.lblTimeLeft);
            this.pnlMain.Controls.Add(this.lblTimePlayed);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(500, 14);
            this.pnlMain.TabIndex = 0;
            // 
            // tbSeek
            // 
            this.tbSeek.BackColor = System.Drawing.Color.Transparent;
            this.tbSeek.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.tbSeek.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tbSeek.Dock = System.Windows.Forms.DockStyle.Top;
            this.tbSeek.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbSeek.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(123)))), ((int)(((byte)(125)))), ((int)(((byte)(123)))));
            this.tbSeek.IndentHeight = 3;
            this.tbSeek.IndentWidth = 3;
            this.tbSeek.LargeChange = 3;
            this.tbSeek.Location = new System.Drawing.Point(28, 0);
            this.tbSeek.Maximum = 100;
            this.tbSeek.Minimum = 0;
            this.tbSeek.Name = "tbSeek";
            this.tbSeek.pCanResetSettings = false;
            this.tbSeek.pDefaultValue = "";
            this.tbSeek.pID = "e576fe6c-7df5-4c9f-991d-c522cb5fc055";
            this.tbSeek.pSaveSettings = false;
            this.tbSeek.pTooltipID = null;
            this.tbSeek.pValue = ((object)(0));
            this.tbSeek.Size = new System.Drawing.Size(444, 14);
            this.tbSeek.TabIndex = 1;
            this.tbSeek.TextTickStyle = System.Windows.Forms.TickStyle.None;
            this.tbSeek.TickColor = System.Drawing.Color.FromArgb(((int)(((byte)(148)))), ((int)(((byte)(146)))), ((int)(((byte)(148)))));
            this.tbSeek.TickHeight = 4;
            this.tbSeek.TickStyle = System.Windows.Forms.TickStyle.None;
            this.tbSeek.TrackerColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(49)))), ((int)(((byte)(174)))));
            this.tbSeek.TrackerSize = new System.Drawing.Size(20, 8);
            this.tbSeek.TrackLineAfterHeight = 3;
            this.tbSeek.TrackLineAfterTrackerColor = System.Drawing.Color.Black;
            this.tbSeek.TrackLineBeforeTrackerColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(49)))), ((int)(((byte)(174)))));
            this.tbSeek.TrackLineBeforeTrackerHeight = 3;
            this.tbSeek.Value = 0;
            this.tbSeek.ValueChanged += new IxlaNex.Controls.ValueChangedHandler(this.tbSeek_ValueChanged);
            this.tbSeek.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tbSeek_MouseDown);
            this.tbSeek.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tbSeek_MouseUp);
            // 
            // lblTimeLeft
            // 
            this.lblTimeLeft.AutoSize = true;
            this.lblTimeLeft.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblTimeLeft.Location = new System.Drawing.Point(472, 0);
            this.lblTimeLeft.Name = "lblTimeLeft";
            this.lblTimeLeft.pCustomizable = true;
            this.lblTimeLeft.pID = "9b4cc78e-27b6-4e48-9907-277b4c67110a";
            this.lblTimeLeft.pTooltipID = null;
            this.lblTimeLeft.Size = new System.Drawing.Size(28, 13);
            this.lblTimeLeft.TabIndex = 2;
            this.lblTimeLeft.Text = "0:00";
            this.lblTimeLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblTimePlayed
            // 
            this.lblTimePlayed.AutoSize = true;
            this.lblTimePlayed.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblTimePlayed.Location = new System.Drawing.Point(0, 0);
            this.lblTimePlayed.Name = "lblTimePlayed";
            this.lblTimePlayed.pCustomizable = true;
            this.lblTimePlayed.pID = "9b4cc78e-27b6-4e48-9907-277b4c67110a";
            this.lblTimePlayed.pTooltipID = null;
            this.lblTimePlayed.Size = new System.Drawing.Size(28, 13);
            this.lblTimePlayed.TabIndex = 0;
            this.lblTimePlayed.Text = "0:00";
            this.lblTimePlayed.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PlaybackProgressCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "PlaybackProgressCtrl";
            this.Size = new System.Drawing.Size(500, 14);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.PictureBox pnlMain;
        private ExLabel lblTimePlayed;
        private ExLabel lblTimeLeft;
        private MACTrackBar tbSeek;

    }
}
