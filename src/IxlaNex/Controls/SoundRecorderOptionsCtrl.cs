/*
 * Provides a one-row recorder options strip with a target folder combo, an open-folder button, a
 * base track name box and a volume meter that is visible only while recording. RecordingStarted
 * and RecordingStopped flip RecordingInProgress, start or stop the meter and call
 * RepositionControls, which also runs on every resize. RepositionControls lays out the row left to
 * right and splits the leftover width evenly between the combo and the text box.
 * UserSelectionChanged is raised on every combo index change, and on leaving the combo or text box
 * when its text differs from the snapshot taken on entering it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using MusicManager;
using MusicManager.Extensions.System;

namespace IxlaNex.Controls
{
    public class SoundRecorderOptionsCtrl : ExUserControl
    {
        /// <summary>
        /// Gap in pixels between neighbouring controls in the row.
        /// </summary>
        private const int HorizontalSpacing = 3;

        public event EventHandler UserSelectionChanged;

        /// <summary>
        /// Snapshots taken in the Enter handlers and compared in the Leave handlers to decide
        /// whether to raise UserSelectionChanged.
        /// </summary>
        private string OriginalTrackName = string.Empty;
        private string OriginalSourceName = string.Empty;
        private bool RecordingInProgress;

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExFolderBoundComboBox cmbSource;
        private VolumeMeterCtrl volumeMeterCtr;
        private ExLabel lblSource;
        private ExTextBox txtTrackName;
        private ExLabel lblTrackName;
        private ImageButton btnOpenFolder;

        public SoundRecorderOptionsCtrl()
        {
            InitializeComponent();
            // Replaces the designer colours once InitializeComponent has built the controls.
            this.BackColor = MusicManager.Classes.ComplexConstants.DefaultBackColor;
            this.pnlMain.BackColor = MusicManager.Classes.ComplexConstants.DefaultBackColor;

            this.btnOpenFolder.ForeColor = MusicManager.Classes.ComplexConstants.DefaultBackColor;
        }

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
            this.pnlMain = new ExPanel();
            this.btnOpenFolder = new ImageButton();
            this.cmbSource = new ExFolderBoundComboBox();
            this.volumeMeterCtr = new VolumeMeterCtrl();
            this.lblSource = new ExLabel();
            this.txtTrackName = new ExTextBox();
            this.lblTrackName = new ExLabel();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.btnOpenFolder);
            this.pnlMain.Controls.Add(this.cmbSource);
            this.pnlMain.Controls.Add(this.volumeMeterCtr);
            this.pnlMain.Controls.Add(this.lblSource);
            this.pnlMain.Controls.Add(this.txtTrackName);
            this.pnlMain.Controls.Add(this.lblTrackName);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "2e24c745-9d72-4523-a752-08549dd12712";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(500, 23);
            this.pnlMain.TabIndex = 0;
            // 
            // btnOpenFolder
            // 
            this.btnOpenFolder.BackColor = SystemColors.ControlLight;
            this.btnOpenFolder.Cursor = Cursors.Hand;
            this.btnOpenFolder.DisabledImage = MusicManager.Properties.Resources.OpenFolderDisabled;
            this.btnOpenFolder.HoverImage = MusicManager.Properties.Resources.OpenFolderHover;
            this.btnOpenFolder.Location = new Point(167, 1);
            this.btnOpenFolder.Name = "btnOpenFolder";
            this.btnOpenFolder.NormalImage = MusicManager.Properties.Resources.OpenFolderNormal;
            this.btnOpenFolder.pID = "7f11890d-1fdb-478c-a96e-a08f54b7ac0a";
            this.btnOpenFolder.pTooltipID = "OucggkKMmkphdsssrwEyw";
            this.btnOpenFolder.PushedImage = MusicManager.Properties.Resources.OpenFolderPressed;
            this.btnOpenFolder.Size = new Size(20, 20);
            this.btnOpenFolder.TabIndex = 6;
            this.btnOpenFolder.Click += new EventHandler(this.btnOpenFolder_Click);
            // 
            // cmbSource
            // 
            this.cmbSource.FormattingEnabled = true;
            this.cmbSource.Location = new Point(90, 1);
            this.cmbSource.Name = "cmbSource";
            this.cmbSource.pBaseFolder = "";
            this.cmbSource.pCanResetSettings = true;
            this.cmbSource.pCustomizable = true;
            this.cmbSource.pDefaultValue = "Internet Radio";
            this.cmbSource.pID = "9114a88e-a1f4-49e6-98ad-3b4a42e6f606";
            this.cmbSource.pSaveSettings = true;
            this.cmbSource.pTooltipID = "xmfhHvzpRUGgLgsGtnxbXg";
            this.cmbSource.pValue = "Internet Radio";
            this.cmbSource.Size = new Size(75, 21);
            this.cmbSource.TabIndex = 1;
            this.cmbSource.Text = "Internet Radio";
            this.cmbSource.SelectedIndexChanged += new EventHandler(this.cmbSource_SelectedIndexChanged);
            this.cmbSource.Enter += new EventHandler(this.cmbSource_Enter);
            this.cmbSource.Leave += new EventHandler(this.cmbSource_Leave);
            // 
            // volumeMeterCtr
            // 
            this.volumeMeterCtr.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.volumeMeterCtr.Location = new Point(419, 4);
            this.volumeMeterCtr.Name = "volumeMeterCtr";
            this.volumeMeterCtr.pBackColor = SystemColors.Control;
            this.volumeMeterCtr.pBorderStyle = BorderStyle.Fixed3D;
            this.volumeMeterCtr.pMaximumValue = 100;
            this.volumeMeterCtr.pOrientation = Orientation.Horizontal;
            this.volumeMeterCtr.Size = new Size(80, 14);
            this.volumeMeterCtr.TabIndex = 5;
            // 
            // lblSource
            // 
            this.lblSource.AutoSize = true;
            this.lblSource.Location = new Point(1, 4);
            this.lblSource.Name = "lblSource";
            this.lblSource.pCustomizable = true;
            this.lblSource.pID = "6f514184-bfbe-4bf8-b445-f5a318930449";
            this.lblSource.pTooltipID = "xmfhHvzpRUGgLgsGtnxbXg";
            this.lblSource.Size = new Size(89, 13);
            this.lblSource.TabIndex = 0;
            this.lblSource.Text = "Record to Folder:";
            this.lblSource.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // txtTrackName
            // 
            this.txtTrackName.Location = new Point(302, 1);
            this.txtTrackName.Name = "txtTrackName";
            this.txtTrackName.pCanResetSettings = true;
            this.txtTrackName.pDefaultValue = "Track";
            this.txtTrackName.pID = "cdb454ea-c2d4-4ac4-a15f-d78f0d0090fd";
            this.txtTrackName.pSaveSettings = true;
            this.txtTrackName.pTooltipID = "oKXnhMNRQEyHOxJsKNeQg";
            this.txtTrackName.pValue = "Track";
            this.txtTrackName.Size = new Size(89, 20);
            this.txtTrackName.TabIndex = 3;
            this.txtTrackName.Text = "Track";
            this.txtTrackName.Enter += new EventHandler(this.txtTrackName_Enter);
            this.txtTrackName.Leave += new EventHandler(this.txtTrackName_Leave);
            // 
            // lblTrackName
            // 
            this.lblTrackName.AutoSize = true;
            this.lblTrackName.Location = new Point(202, 4);
            this.lblTrackName.Name = "lblTrackName";
            this.lblTrackName.pCustomizable = true;
            this.lblTrackName.pID = "7614458d-d6e3-45a6-a782-30e29253ce6f";
            this.lblTrackName.pTooltipID = "oKXnhMNRQEyHOxJsKNeQg";
            this.lblTrackName.Size = new Size(96, 13);
            this.lblTrackName.TabIndex = 2;
            this.lblTrackName.Text = "Base Track Name:";
            this.lblTrackName.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // SoundRecorderOptionsCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "SoundRecorderOptionsCtrl";
            this.Size = new Size(500, 23);
            this.SizeChanged += new EventHandler(this.SoundRecorderOptionsCtrl_SizeChanged);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Base folder handed to the combo; btnOpenFolder_Click joins it with the combo's text.
        /// </summary>
        internal string pBaseFolder
        {
            set
            {
                this.cmbSource.pBaseFolder = value;
            }
            get
            {
                return this.cmbSource.pBaseFolder;
            }
        }

        internal string pTrackName
        {
            set
            {
                this.txtTrackName.Text = value;
            }
            get
            {
                return this.txtTrackName.Text;
            }
        }

        internal string pSourceName
        {
            get
            {
                return this.cmbSource.Text;
            }
        }

        internal VolumeMeterCtrl pVolumeMeterCtrl
        {
            get
            {
                return this.volumeMeterCtr;
            }
        }

        internal void RecordingStarted()
        {
            try
            {
                this.RecordingInProgress = true;
                this.RepositionControls();
                this.volumeMeterCtr.Start();
                this.Refresh();
            }
            catch (Exception Ex)
            {
                MusicManager.Logger.LogException("d6d23764-efad-44a1-bf62-aec6f72a4411", Ex);
            }
        }

        internal void RecordingStopped()
        {
            try
            {
                this.RecordingInProgress = false;
                this.RepositionControls();
                this.volumeMeterCtr.Stop();
                this.Refresh();
            }
            catch (Exception Ex)
            {
                MusicManager.Logger.LogException("a3af4aa9-f739-44e8-b1df-c047d16007f6", Ex);
            }
        }

        private void RepositionControls()
        {
            try
            {
                int TotalWidth = 0;

                if (this.RecordingInProgress == true)
                {
                    // Six gaps are subtracted when the meter is shown and four otherwise. Example
                    // not recording: Width 500, labels 89 and 96, button 20 gives 500-89-20-96-12
                    // = 283; recording with an 80-pixel meter gives 283-80-6 = 197.
                    TotalWidth = this.Width - this.lblSource.Width - this.btnOpenFolder.Width - this.lblTrackName.Width - this.volumeMeterCtr.Width - (SoundRecorderOptionsCtrl.HorizontalSpacing * 6);
                }
                else
                {
                    TotalWidth = this.Width - this.lblSource.Width - this.btnOpenFolder.Width - this.lblTrackName.Width - (SoundRecorderOptionsCtrl.HorizontalSpacing * 4);
                }

                this.volumeMeterCtr.Visible = this.RecordingInProgress;
                this.volumeMeterCtr.Location = new Point(this.Width - this.volumeMeterCtr.Width - SoundRecorderOptionsCtrl.HorizontalSpacing, this.volumeMeterCtr.Location.Y);    // Mono doesn't anchor a hidden control

                // Integer division drops any odd pixel: 283 gives 141 each, 197 gives 98.
                int NewWidth = TotalWidth / 2;

                this.cmbSource.Width = NewWidth;
                this.txtTrackName.Width = NewWidth;

                int x_Coordinate = 0;

                // Each control's x is the previous control's x plus its width plus one gap; only
                // the y positions from the designer are kept.
                x_Coordinate = this.lblSource.Width + SoundRecorderOptionsCtrl.HorizontalSpacing;
                this.cmbSource.Location = new Point(x_Coordinate, this.cmbSource.Location.Y);

                x_Coordinate += (this.cmbSource.Width + SoundRecorderOptionsCtrl.HorizontalSpacing);
                this.btnOpenFolder.Location = new Point(x_Coordinate, this.btnOpenFolder.Location.Y);

                x_Coordinate += (this.btnOpenFolder.Width + SoundRecorderOptionsCtrl.HorizontalSpacing);
                this.lblTrackName.Location = new Point(x_Coordinate, this.lblTrackName.Location.Y);

                x_Coordinate += (this.lblTrackName.Width + SoundRecorderOptionsCtrl.HorizontalSpacing);
                this.txtTrackName.Location = new Point(x_Coordinate, this.txtTrackName.Location.Y);

                // Collapses the combo's text selection to its start after the resize.
                this.cmbSource.Select(0, 0);
            }
            catch (Exception Ex)
            {
                MusicManager.Logger.LogException("efa1a1e4-8fac-4317-8a52-7f2599057205", Ex);
            }
        }

        private void SoundRecorderOptionsCtrl_SizeChanged(object sender, EventArgs e)
        {
            this.RepositionControls();
        }

        private void txtTrackName_Leave(object sender, EventArgs e)
        {
            try
            {
                // The name is cleaned before the comparison below, so the event reflects the final
                // text; "Song.mp3" becomes "Song".
                this.txtTrackName.Text = this.txtTrackName.Text.RemoveIllegalFileCharacters();
                
                if (this.txtTrackName.Text.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    this.txtTrackName.Text = this.txtTrackName.Text.Remove(".mp3", false);
                }

                // Raised only when a handler is attached and the cleaned text differs from the
                // value captured on Enter.
                if (this.UserSelectionChanged != null && this.OriginalTrackName != this.txtTrackName.Text)
                {
                    this.UserSelectionChanged(this, new EventArgs());
                }
            }
            catch (Exception Ex)
            {
                MusicManager.Logger.LogException("b5aeb538-35b9-4602-a51d-1fded349a6a0", Ex);
            }
        }

        private void cmbSource_Leave(object sender, EventArgs e)
        {
            try
            {
                if (this.UserSelectionChanged != null && this.OriginalSourceName != this.cmbSource.Text)
                {
                    this.UserSelectionChanged(this, new EventArgs());
                }
            }
            catch (Exception Ex)
            {
                MusicManager.Logger.LogException("586d4a1f-a3e8-49b8-8c60-419435a8e75e", Ex);
            }
        }

        private void txtTrackName_Enter(object sender, EventArgs e)
        {
            this.OriginalTrackName = this.txtTrackName.Text;
        }

        private void cmbSource_Enter(object sender, EventArgs e)
        {
            this.OriginalSourceName = this.cmbSource.Text;
        }

        private void cmbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Raised without any comparison, so a pick from the list signals immediately, and
            // Leave may signal again if the text differs from the Enter snapshot.
            if (this.UserSelectionChanged != null)
            {
                this.UserSelectionChanged(this, new EventArgs());
            }
        }

        private void btnOpenFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the base folder joined with the combo's text; any exception from building
                // the path or opening the folder is logged.
                MusicManager.Classes.Helper.OpenFolder(Path.Combine(this.pBaseFolder, this.cmbSource.Text));
            }
            catch (Exception Ex)
            {
                MusicManager.Logger.LogException("085bc480-36c2-4d4c-87c2-722f6580035c", Ex);
            }
        }
    }
}
