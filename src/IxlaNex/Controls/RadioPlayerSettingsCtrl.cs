/*
 * Builds a fixed panel of radio player settings controls and exposes each through an internal
 * read-only property, so the owner reads and sets their values directly. UpdateUI keeps dependent
 * controls in step: the save-filtered box follows the ads filter box, and the after-skip label and
 * radio buttons follow the thumbs down box. It runs once after the layout is built and again from
 * each of the two CheckedChanged handlers. Tool tips are set only when SetToolTips is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace IxlaNex.Controls
{
    /// <summary>
    /// The radio player settings: the favorite played on start, shuffling the favorites,
    /// the ads filter and the thumbs down. The main window loads, saves and acts on them
    /// (their names are the keys of the settings DB).
    /// </summary>
    internal class RadioPlayerSettingsCtrl : ExUserControl
    {
        #region Members

        private IContainer components = null;
        private ExPanel pnlRadioPlayerSettings;
        private ExCheckBox chbPlayFavoriteRadioOnStart;
        /// <summary>
        /// The favorite combo box starts disabled, and nothing in this class enables it.
        /// </summary>
        private ExComboBox cmbPlayFavOnStart;
        private ExCheckBox chbEnableShuffleRadio;
        private ExCheckBox chbEnableAdFree;
        private ExCheckBox chbSaveFilteredFiles;
        private ExButton btnViewAdList;
        private ExCheckBox chbEnableThumbDown;
        private ExLabel lblAfterThumbDown;
        /// <summary>
        /// rdbStay and rdbReturn share one panel, so WinForms keeps only one checked; rdbReturn
        /// starts checked.
        /// </summary>
        private ExRadioButton rdbStay;
        private ExRadioButton rdbReturn;

        #endregion

        #region Properties

        /// <summary>Gets the "play a favorite radio station on start" check box.</summary>
        internal CheckBox pChbPlayFavoriteRadioOnStart { get { return chbPlayFavoriteRadioOnStart; } }

        /// <summary>Gets the favorite radio station played on start.</summary>
        internal ComboBox pCmbPlayFavOnStart { get { return cmbPlayFavOnStart; } }

        /// <summary>Gets the "shuffle the favorite radio stations" check box.</summary>
        internal CheckBox pChbEnableShuffleRadio { get { return chbEnableShuffleRadio; } }

        /// <summary>Gets the ads filter check box.</summary>
        internal CheckBox pChbEnableAdFree { get { return chbEnableAdFree; } }

        /// <summary>Gets the "save the filtered content" check box.</summary>
        internal CheckBox pChbSaveFilteredFiles { get { return chbSaveFilteredFiles; } }

        /// <summary>Gets the button that opens the ads list.</summary>
        internal Button pBtnViewAdList { get { return btnViewAdList; } }

        /// <summary>Gets the thumbs down check box.</summary>
        internal CheckBox pChbEnableThumbDown { get { return chbEnableThumbDown; } }

        /// <summary>Gets the "stay on the next station after a thumbs down" radio button.</summary>
        internal RadioButton pRdbStay { get { return rdbStay; } }

        /// <summary>Gets the "return to the station after a thumbs down" radio button.</summary>
        internal RadioButton pRdbReturn { get { return rdbReturn; } }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the control.
        /// </summary>
        public RadioPlayerSettingsCtrl()
        {
            try
            {
                // UpdateUI must run after the controls exist; as every check box starts unchecked,
                // the save-filtered box and the after-skip group start disabled. An exception here
                // is logged and leaves the control partly built.
                InitializeComponent();
                UpdateUI();
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("266fd905-43e6-46dc-bf2c-df28e08cf149", ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when set; child controls are disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlRadioPlayerSettings = new ExPanel();
            this.chbPlayFavoriteRadioOnStart = new ExCheckBox();
            this.cmbPlayFavOnStart = new ExComboBox();
            this.chbEnableShuffleRadio = new ExCheckBox();
            this.chbEnableAdFree = new ExCheckBox();
            this.chbSaveFilteredFiles = new ExCheckBox();
            this.btnViewAdList = new ExButton();
            this.chbEnableThumbDown = new ExCheckBox();
            this.lblAfterThumbDown = new ExLabel();
            this.rdbStay = new ExRadioButton();
            this.rdbReturn = new ExRadioButton();
            this.pnlRadioPlayerSettings.SuspendLayout();
            this.SuspendLayout();

            // pnlRadioPlayerSettings
            this.pnlRadioPlayerSettings.Controls.Add(this.chbPlayFavoriteRadioOnStart);
            this.pnlRadioPlayerSettings.Controls.Add(this.cmbPlayFavOnStart);
            this.pnlRadioPlayerSettings.Controls.Add(this.chbEnableShuffleRadio);
            this.pnlRadioPlayerSettings.Controls.Add(this.chbEnableAdFree);
            this.pnlRadioPlayerSettings.Controls.Add(this.chbSaveFilteredFiles);
            this.pnlRadioPlayerSettings.Controls.Add(this.btnViewAdList);
            this.pnlRadioPlayerSettings.Controls.Add(this.chbEnableThumbDown);
            this.pnlRadioPlayerSettings.Controls.Add(this.lblAfterThumbDown);
            this.pnlRadioPlayerSettings.Controls.Add(this.rdbStay);
            this.pnlRadioPlayerSettings.Controls.Add(this.rdbReturn);
            this.pnlRadioPlayerSettings.Dock = DockStyle.Fill;
            this.pnlRadioPlayerSettings.Location = new Point(0, 0);
            this.pnlRadioPlayerSettings.Name = "pnlRadioPlayerSettings";
            this.pnlRadioPlayerSettings.pCustomizable = true;
            this.pnlRadioPlayerSettings.pID = "pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.pnlRadioPlayerSettings.pTooltipID = null;
            this.pnlRadioPlayerSettings.Size = new Size(458, 146);
            this.pnlRadioPlayerSettings.TabIndex = 0;

            // chbPlayFavoriteRadioOnStart
            this.chbPlayFavoriteRadioOnStart.AutoSize = true;
            this.chbPlayFavoriteRadioOnStart.Location = new Point(6, 7);
            this.chbPlayFavoriteRadioOnStart.Name = "chbPlayFavoriteRadioOnStart";
            this.chbPlayFavoriteRadioOnStart.pCustomizable = true;
            this.chbPlayFavoriteRadioOnStart.pID = "chbPlayFavoriteRadioOnStart.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.chbPlayFavoriteRadioOnStart.pSaveSettings = false;
            this.chbPlayFavoriteRadioOnStart.pTooltipID = null;
            this.chbPlayFavoriteRadioOnStart.TabIndex = 0;
            this.chbPlayFavoriteRadioOnStart.Text = "Play favorite radio station on start:";
            this.chbPlayFavoriteRadioOnStart.UseVisualStyleBackColor = true;

            // cmbPlayFavOnStart
            this.cmbPlayFavOnStart.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbPlayFavOnStart.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbPlayFavOnStart.Enabled = false;
            this.cmbPlayFavOnStart.FormattingEnabled = true;
            this.cmbPlayFavOnStart.Location = new Point(210, 5);
            this.cmbPlayFavOnStart.Name = "cmbPlayFavOnStart";
            this.cmbPlayFavOnStart.pCustomizable = true;
            this.cmbPlayFavOnStart.pID = "cmbPlayFavOnStart.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.cmbPlayFavOnStart.pSaveSettings = false;
            this.cmbPlayFavOnStart.pTooltipID = null;
            this.cmbPlayFavOnStart.Size = new Size(242, 21);
            this.cmbPlayFavOnStart.TabIndex = 1;

            // chbEnableShuffleRadio
            this.chbEnableShuffleRadio.AutoSize = true;
            this.chbEnableShuffleRadio.Location = new Point(6, 32);
            this.chbEnableShuffleRadio.Name = "chbEnableShuffleRadio";
            this.chbEnableShuffleRadio.pCustomizable = true;
            this.chbEnableShuffleRadio.pID = "chbEnableShuffleRadio.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.chbEnableShuffleRadio.pSaveSettings = false;
            this.chbEnableShuffleRadio.pTooltipID = null;
            this.chbEnableShuffleRadio.TabIndex = 2;
            this.chbEnableShuffleRadio.Text = "Shuffle favorite radio stations";
            this.chbEnableShuffleRadio.UseVisualStyleBackColor = true;

            // chbEnableAdFree
            this.chbEnableAdFree.AutoSize = true;
            this.chbEnableAdFree.Location = new Point(6, 55);
            this.chbEnableAdFree.Name = "chbEnableAdFree";
            this.chbEnableAdFree.pCustomizable = true;
            this.chbEnableAdFree.pID = "chbEnableAdFree.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.chbEnableAdFree.pSaveSettings = false;
            this.chbEnableAdFree.pTooltipID = null;
            this.chbEnableAdFree.TabIndex = 3;
            this.chbEnableAdFree.Text = "Filter out ads";
            this.chbEnableAdFree.UseVisualStyleBackColor = true;
            this.chbEnableAdFree.CheckedChanged += new EventHandler(this.chbEnableAdFree_CheckedChanged);

            // chbSaveFilteredFiles
            this.chbSaveFilteredFiles.AutoSize = true;
            this.chbSaveFilteredFiles.Location = new Point(150, 55);
            this.chbSaveFilteredFiles.Name = "chbSaveFilteredFiles";
            this.chbSaveFilteredFiles.pCustomizable = true;
            this.chbSaveFilteredFiles.pID = "chbSaveFilteredFiles.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.chbSaveFilteredFiles.pSaveSettings = false;
            this.chbSaveFilteredFiles.pTooltipID = null;
            this.chbSaveFilteredFiles.TabIndex = 4;
            this.chbSaveFilteredFiles.Text = "Save filtered content";
            this.chbSaveFilteredFiles.UseVisualStyleBackColor = true;

            // btnViewAdList
            this.btnViewAdList.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnViewAdList.Location = new Point(357, 51);
            this.btnViewAdList.Name = "btnViewAdList";
            this.btnViewAdList.pCustomizable = true;
            this.btnViewAdList.pEnableContextMenu = true;
            this.btnViewAdList.pID = "btnViewAdList.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.btnViewAdList.pTooltipID = null;
            this.btnViewAdList.Size = new Size(95, 23);
            this.btnViewAdList.TabIndex = 5;
            this.btnViewAdList.Text = "Ads List...";
            this.btnViewAdList.UseVisualStyleBackColor = true;

            // chbEnableThumbDown
            this.chbEnableThumbDown.AutoSize = true;
            this.chbEnableThumbDown.Location = new Point(6, 80);
            this.chbEnableThumbDown.Name = "chbEnableThumbDown";
            this.chbEnableThumbDown.pCustomizable = true;
            this.chbEnableThumbDown.pID = "chbEnableThumbDown.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.chbEnableThumbDown.pSaveSettings = false;
            this.chbEnableThumbDown.pTooltipID = null;
            this.chbEnableThumbDown.TabIndex = 6;
            this.chbEnableThumbDown.Text = "Enable Thumbs Down (skip a track you don't like)";
            this.chbEnableThumbDown.UseVisualStyleBackColor = true;
            this.chbEnableThumbDown.CheckedChanged += new EventHandler(this.chbEnableThumbDown_CheckedChanged);

            // lblAfterThumbDown
            this.lblAfterThumbDown.AutoSize = true;
            this.lblAfterThumbDown.Location = new Point(22, 105);
            this.lblAfterThumbDown.Name = "lblAfterThumbDown";
            this.lblAfterThumbDown.pCustomizable = true;
            this.lblAfterThumbDown.pID = "lblAfterThumbDown.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.lblAfterThumbDown.pTooltipID = null;
            this.lblAfterThumbDown.TabIndex = 7;
            this.lblAfterThumbDown.Text = "After a skipped track:";

            // rdbStay
            this.rdbStay.AutoSize = true;
            this.rdbStay.Location = new Point(150, 103);
            this.rdbStay.Name = "rdbStay";
            this.rdbStay.pCustomizable = true;
            this.rdbStay.pID = "rdbStay.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.rdbStay.pSaveSettings = false;
            this.rdbStay.pTooltipID = null;
            this.rdbStay.TabIndex = 8;
            this.rdbStay.Text = "Stay on the next station";
            this.rdbStay.UseVisualStyleBackColor = true;

            // rdbReturn
            this.rdbReturn.AutoSize = true;
            this.rdbReturn.Checked = true;
            this.rdbReturn.Location = new Point(150, 123);
            this.rdbReturn.Name = "rdbReturn";
            this.rdbReturn.pCustomizable = true;
            this.rdbReturn.pID = "rdbReturn.pnlRadioPlayerSettings.RadioPlayerSettingsCtrl...";
            this.rdbReturn.pSaveSettings = false;
            this.rdbReturn.pTooltipID = null;
            this.rdbReturn.TabIndex = 9;
            this.rdbReturn.TabStop = true;
            this.rdbReturn.Text = "Return to the station";
            this.rdbReturn.UseVisualStyleBackColor = true;

            // RadioPlayerSettingsCtrl
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlRadioPlayerSettings);
            this.Name = "RadioPlayerSettingsCtrl";
            this.Size = new Size(458, 146);
            this.pnlRadioPlayerSettings.ResumeLayout(false);
            this.pnlRadioPlayerSettings.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads labels and sets the tool tips of all the controls.
        /// </summary>
        internal void SetToolTips()
        {
            try
            {
                // Nothing in this class calls SetToolTips, so the tool tips stay unset until other
                // code does.
                chbPlayFavoriteRadioOnStart.SetToolTip("Plays the chosen favorite radio station when Music Manager starts.");
                cmbPlayFavOnStart.SetToolTip("The favorite radio station played when Music Manager starts.");
                chbEnableShuffleRadio.SetToolTip("Plays your favorite radio stations in random order.");
                chbEnableAdFree.SetToolTip("Skips the ads listed in the ads list while playing radio.");
                chbSaveFilteredFiles.SetToolTip("Keeps the filtered ads in the filtered content folder.");
                btnViewAdList.SetToolTip("Shows and edits the ads list.");
                chbEnableThumbDown.SetToolTip("Lets you skip a track you don't like by switching to the next favorite station.");
                rdbStay.SetToolTip("After a skipped track, keep playing the next station.");
                rdbReturn.SetToolTip("After a skipped track, return to the station you were listening to.");
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("2d5b86a5-6854-41e1-8a7d-3332064d9b55", ex);
            }
        }

        /// <summary>
        /// Enables the settings that depend on another one.
        /// </summary>
        private void UpdateUI()
        {
            try
            {
                chbSaveFilteredFiles.Enabled = chbEnableAdFree.Checked;
                // Chained assignment: the label and both radio buttons all take
                // chbEnableThumbDown.Checked, so the whole after-skip group is enabled or disabled
                // at once.
                lblAfterThumbDown.Enabled = rdbStay.Enabled = rdbReturn.Enabled = chbEnableThumbDown.Checked;
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("c2d8480f-603d-4481-98b6-58c1ca6f1f73", ex);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Wired in InitializeComponent; it also fires when code sets Checked to a new value, so
        /// loaded settings update the enabled states too.
        /// </summary>
        private void chbEnableAdFree_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Same as the ads filter handler, for the thumbs down group.
        /// </summary>
        private void chbEnableThumbDown_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        #endregion
    }
}
