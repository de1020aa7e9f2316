/*
 * Settings panel for stream ripping, with a read-only rip-to folder box and browse button, a
 * "replace partial tracks" check box, and a minimum track size list. Each edit is written straight
 * into RipperConfiguration.Instance by event handlers, which Initialize attaches only after
 * InitializeComponent has set the initial values. The size list is filled from
 * StringConstants.MinTrackSizes, and MapMinTrackSize and GetMinTrackSize turn an entry such as
 * "1.5 MB" into megabytes or bytes. They marshal onto the UI thread with Invoke when called from
 * another thread, and failures are logged and replaced by fixed defaults.
 */
namespace IxlaNex.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using MusicManager;
    using MusicManager.BackgroundWorkers;
    using MusicManager.Classes;
    using MusicManager.Objects;

    /// <summary>
    /// Ripper settings user control
    /// </summary>
    internal class StreamRipperSettingsCtrl : ExUserControl
    {
        /// <summary>
        /// Holds delegate for GetMinTrackSize method
        /// </summary>
        private delegate double GetMinTrackSizeHandler(bool bytes);

        /// <summary>
        /// Holds delegate for MapMinTrackSize method taking a FavoriteRadioStation
        /// </summary>
        private delegate double MapMinTrackSizeHandler(FavoriteRadioStation frs, bool sync);

        /// <summary>
        /// Holds delegate for MapMinTrackSize method taking an index
        /// </summary>
        private delegate double MapMinTrackSizeIndHandler(int index, bool sync);

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Panel holding ripper settings
        /// </summary>
        private ExPanel pnlRipperSettings;

        /// <summary>
        /// Min track size combo box
        /// </summary>
        private ExComboBox cmbMinTrackSize;

        /// <summary>
        /// Smart replace check box
        /// </summary>
        private ExCheckBox chbSmartReplace;

        /// <summary>
        /// Library path browse button
        /// </summary>
        private ExButton btnLibPath;

        /// <summary>
        /// Music folder path label
        /// </summary>
        private ExLabel lblMusicFolderPath;

        /// <summary>
        /// Min track size label
        /// </summary>
        private ExLabel lblMinTrackSize;

        /// <summary>
        /// Library path text box
        /// </summary>
        private ExTextBox txtLibPath;

        #region Properties
        /// <summary>
        /// Gets lblMinTrackSize
        /// </summary>
        internal Label pLblMinTrackSize
        {
            // These getters expose the child controls so an owning form can read or change them
            // directly.
            get
            {
                return lblMinTrackSize;
            }
        }

        /// <summary>
        /// Gets cmbMinTrackSize
        /// </summary>
        internal ComboBox pCmbMinTrackSize
        {
            get
            {
                return cmbMinTrackSize;
            }
        }

        /// <summary>
        /// Gets chbSmartReplace
        /// </summary>
        internal CheckBox pChbSmartReplace
        {
            get
            {
                return chbSmartReplace;
            }
        }

        /// <summary>
        /// Gets lblMusicFolderPath
        /// </summary>
        internal Label pLblMusicFolderPath
        {
            get
            {
                return lblMusicFolderPath;
            }
        }

        /// <summary>
        /// Gets txtLibPath
        /// </summary>
        internal ExTextBox pTxtLibPath
        {
            get
            {
                return txtLibPath;
            }
        }

        /// <summary>
        /// Gets btnLibPath
        /// </summary>
        internal Button pBtnLibPath
        {
            get
            {
                return btnLibPath;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Creates a new instance of StreamRipperSettingsCtrl class.
        /// </summary>
        public StreamRipperSettingsCtrl()
        {
            // InitializeComponent must run first, since Initialize refills the size list and
            // attaches handlers to the controls it creates.
            InitializeComponent();
            Initialize();
        }
        #endregion
        #region Public Methods.

        /// <summary>
        /// Maps the min track size setting of a station to its size in bytes
        /// </summary>
        /// <param name="frs">FavoriteRadioStation Object</param>
        /// <param name="sync">Sync provider with ui</param>
        /// <returns>Returns min track size</returns>
        internal double MapMinTrackSize(FavoriteRadioStation frs, bool sync)
        {
            try
            {
                // When called from a worker thread, the call is re-run on the UI thread and its
                // boxed double result is unboxed.
                if (this.InvokeRequired)
                {
                    return (double)(this.Invoke(new MapMinTrackSizeHandler(MapMinTrackSize), new object[] { frs, sync }));
                }
                else
                {
                    // A station that overrides the defaults supplies its own index into
                    // MinTrackSizes; otherwise the index currently chosen in the list is used.
                    if (frs.OverrideDefaultRipperSettings == true)
                    {
                        return MapMinTrackSize(frs.MinTrackSize, sync);
                    }
                    else
                    {
                        return MapMinTrackSize(cmbMinTrackSize.SelectedIndex, sync);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cae5dd80-bb63-4004-bc32-a18dd7f24f7c", ex);
            }

            // Fallback of 1 MB (1,048,576 bytes) on any exception, for example a null station or
            // an index outside MinTrackSizes.
            return (1 * 1024 * 1024);
        }

        /// <summary>
        /// Maps a min track size index to its size in bytes
        /// </summary>
        /// <param name="index">Selected track size index</param>
        /// <param name="sync">Sync provider with ui</param>
        /// <returns>Returns min track size</returns>
        internal double MapMinTrackSize(int index, bool sync)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    return (double)(this.Invoke(new MapMinTrackSizeIndHandler(MapMinTrackSize), new object[] { index, sync }));
                }
                else
                {
                    // With sync set and nothing chosen, the list is set to index 5 and a message
                    // is logged; the returned size still comes from the index argument, not from
                    // the list.
                    if (sync && cmbMinTrackSize.SelectedIndex < 0)
                    {
                        Helper.SetSelectedIndex(cmbMinTrackSize, 5, 5);
                        Logger.LogMessage(string.Empty, "7baa775b-0c65-42a8-a3c6-951af041bb9b");
                    }

                    // For an entry "1.5 MB", GetBytes yields 1.5 × 1024 × 1024 = 1,572,864.
                    return GetBytes(StringConstants.MinTrackSizes[index].ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("06892b18-8f77-4ed8-9547-76354db0828c", ex);
            }

            return (1 * 1024 * 1024);
        }

        /// <summary>
        /// Return min size selected by user.
        /// </summary>
        /// <param name="bytes">Returns value in bytes if true.</param>
        /// <returns>Returns min track size selected by user.</returns>
        internal double GetMinTrackSize(bool bytes)
        {
            if (this.InvokeRequired)
            {
                return (double)(this.Invoke(new GetMinTrackSizeHandler(GetMinTrackSize), new object[] { bytes }));
            }
            else
            {
                // Index 5 serves both as the selection when nothing is chosen and as the key for
                // the 1 MB default in GetTrackSize.
                return GetTrackSize(cmbMinTrackSize, bytes, 5);
            }
        }

        /// <summary>
        /// Sets tool tips after resource bundle has been loaeded
        /// </summary>
        internal void SetToolTips()
        {
            try
            {
                // The size list and its caption share label 524, while the folder box, its caption
                // and the browse button share label 528.
                this.cmbMinTrackSize.SetToolTip(AuthorizationHelper.GetLabel(524));
                this.lblMinTrackSize.SetToolTip(AuthorizationHelper.GetLabel(524));
                this.chbSmartReplace.SetToolTip(AuthorizationHelper.GetLabel(527));
                this.txtLibPath.SetToolTip(AuthorizationHelper.GetLabel(528));
                this.lblMusicFolderPath.SetToolTip(AuthorizationHelper.GetLabel(528));
                this.btnLibPath.SetToolTip(AuthorizationHelper.GetLabel(528));
            }
            catch (Exception ex)
            {
                Logger.LogException("62f59b87-d681-4206-837e-b170f0cc6023", ex);
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Initialize controls both visual and invisible.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // The items placed by InitializeComponent are cleared and replaced by
                // StringConstants.MinTrackSizes, so that array, not the designer list, defines
                // what each index means.
                this.cmbMinTrackSize.Items.Clear();
                foreach (string minTrackSize in StringConstants.MinTrackSizes)
                {
                    this.cmbMinTrackSize.Items.Add(minTrackSize);
                }

                // Handlers are attached after the designer has set the initial check state, so
                // those starting values are not written into RipperConfiguration.
                this.txtLibPath.TextChanged += new EventHandler(this.txtLibPath_TextChanged);
                this.chbSmartReplace.CheckedChanged += new EventHandler(this.chbSmartReplace_CheckedChanged);
                this.cmbMinTrackSize.SelectedIndexChanged += new EventHandler(this.cmbMinTrackSize_SelectedIndexChanged);
            }
            catch (Exception ex)
            {
                Logger.LogException("fff9af99-f29e-4e7b-a5f7-16c64520cc15", ex);
            }
        }

        /// <summary>
        /// Returns value in mgs or bytes
        /// </summary>
        /// <param name="cmb">ComboBox with track sizes</param>
        /// <param name="bytes">Return in Bytes</param>
        /// <param name="defaultIndex">Default index to stop</param>
        /// <returns>Returns track size in bytes</returns>
        private double GetTrackSize(ComboBox cmb, bool bytes, int defaultIndex)
        {
            try
            {
                // With nothing chosen, defaultIndex is selected first and the event is logged, so
                // the read below has an item to parse.
                if (cmb.SelectedIndex < 0)
                {
                    Helper.SetSelectedIndex(cmb, defaultIndex, defaultIndex);
                    Logger.LogMessage(string.Empty, "a148966d-8e5f-4518-8852-60e4ac824be3");
                }

                if (bytes)
                {
                    return GetBytes(cmb.SelectedItem.ToString());
                }
                else
                {
                    // Megabytes are parsed by deleting "mb" after lower-casing, in invariant
                    // culture: "0.5 MB" gives 0.5.
                    return Convert.ToDouble(cmb.SelectedItem.ToString().ToLower().Replace("mb", string.Empty), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("0a5470e1-d09e-4126-a612-cfb8e92a1b8b", ex);
            }

            // Fallbacks after an exception: defaultIndex 5 gives 1 MB (1,048,576 bytes), and any
            // other index gives 200 MB (209,715,200 bytes).
            if (bytes)
            {
                if (defaultIndex == 5)
                {
                    return (1 * 1024 * 1024);
                }

                return (200 * 1024 * 1024);
            }
            else
            {
                if (defaultIndex == 5)
                {
                    return 1;
                }

                return 200;
            }
        }

        /// <summary>
        /// Method to convert megabytes to bytes
        /// </summary>
        /// <param name="input">Mg size</param>
        /// <returns>Returns number of bytes</returns>
        private double GetBytes(string input)
        {
            // The invariant culture fixes the decimal point regardless of system locale; a string
            // without a number throws to the caller, which logs it and uses its fallback.
            return Convert.ToDouble(input.ToLower().Replace("mb", string.Empty), CultureInfo.InvariantCulture) * 1024 * 1024;
        }
        #endregion
        #region Event Handler

        /// <summary>
        /// Handles SelectedIndexChanged event of cmbMinTrackSize control.
        /// </summary>
        /// <param name="sender">Reference to the object raisng the event.</param>
        /// <param name="e">EventArgs object that contains information about the event.</param>
        private void cmbMinTrackSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A negative index means nothing is chosen and is ignored, so the stored size is
                // not overwritten.
                if (this.cmbMinTrackSize.SelectedIndex < 0)
                {
                    return;
                }

                // sync is true, but the index here is non-negative, so the method only converts
                // the entry to bytes.
                RipperConfiguration.Instance.MinTrackSize = MapMinTrackSize(this.cmbMinTrackSize.SelectedIndex, true);
            }
            catch (Exception ex)
            {
                Logger.LogException("bc6ff369-81c0-467d-bb6f-6aaccb3180f8", ex);
            }
        }

        /// <summary>
        /// Handles CheckedChanged event of chbSmartReplace control.
        /// </summary>
        /// <param name="sender">Reference to the object raising the event.</param>
        /// <param name="e">EventArgs object that contains information about the event.</param>
        private void chbSmartReplace_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Writes on every toggle, including changes made in code after Initialize.
                RipperConfiguration.Instance.SmartReplace = this.chbSmartReplace.Checked;
            }
            catch (Exception ex)
            {
                Logger.LogException("b51bbefe-564a-4215-9fba-89c47369d575", ex);
            }
        }

        /// <summary>
        /// Handles TextChanged event of txtLibPath control.
        /// </summary>
        /// <param name="sender">Reference to the object raising the event.</param>
        /// <param name="e">EventArgs object that contains information about the event.</param>
        private void txtLibPath_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // An empty path is ignored, so clearing the box keeps the last stored LibPath.
                if (!string.IsNullOrEmpty(this.txtLibPath.Text))
                {
                    RipperConfiguration.Instance.LibPath = this.txtLibPath.Text;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7319714b-dae8-42b3-ae37-32ab0d7b21a4", ex);
            }
        }
        #endregion
        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when it exists and disposal is explicit; child controls
            // are disposed by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlRipperSettings = new ExPanel();
            this.chbSmartReplace = new ExCheckBox();
            this.btnLibPath = new ExButton();
            this.lblMusicFolderPath = new ExLabel();
            this.lblMinTrackSize = new ExLabel();
            this.txtLibPath = new ExTextBox();
            this.cmbMinTrackSize = new ExComboBox();
            this.pnlRipperSettings.SuspendLayout();
            this.SuspendLayout();

            //
            // pnlRipperSettings
            //
            this.pnlRipperSettings.AutoScroll = true;
            this.pnlRipperSettings.BackColor = Color.FromArgb(240, 241, 245);
            this.pnlRipperSettings.Controls.Add(this.chbSmartReplace);
            this.pnlRipperSettings.Controls.Add(this.btnLibPath);
            this.pnlRipperSettings.Controls.Add(this.lblMusicFolderPath);
            this.pnlRipperSettings.Controls.Add(this.lblMinTrackSize);
            this.pnlRipperSettings.Controls.Add(this.txtLibPath);
            this.pnlRipperSettings.Controls.Add(this.cmbMinTrackSize);
            this.pnlRipperSettings.Dock = DockStyle.Fill;
            this.pnlRipperSettings.Location = new Point(0, 0);
            this.pnlRipperSettings.Name = "pnlRipperSettings";
            this.pnlRipperSettings.pCustomizable = true;
            this.pnlRipperSettings.pID = "pnlRipperSettings.StreamRipperSettingsCtrl...";
            this.pnlRipperSettings.pTooltipID = null;
            this.pnlRipperSettings.Size = new Size(366, 111);
            this.pnlRipperSettings.TabIndex = 41;

            //
            // chbSmartReplace
            //
            this.chbSmartReplace.AutoSize = true;
            this.chbSmartReplace.Checked = true;
            this.chbSmartReplace.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbSmartReplace.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.chbSmartReplace.Location = new Point(155, 62);
            this.chbSmartReplace.Name = "chbSmartReplace";
            this.chbSmartReplace.pCanResetSettings = false;
            this.chbSmartReplace.pCustomizable = true;
            this.chbSmartReplace.pDefaultValue = "";
            this.chbSmartReplace.pID = "chbSmartReplace.pnlRipperSettings.StreamRipperSettingsCtrl...";
            this.chbSmartReplace.pSaveSettings = false;
            this.chbSmartReplace.pTooltipID = null;
            this.chbSmartReplace.pValue = true;
            this.chbSmartReplace.Size = new Size(134, 17);
            this.chbSmartReplace.TabIndex = 7;
            this.chbSmartReplace.Text = "Replace Partial Tracks";
            this.chbSmartReplace.UseVisualStyleBackColor = true;

            //
            // btnLibPath
            //
            this.btnLibPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnLibPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.btnLibPath.Location = new Point(268, 16);
            this.btnLibPath.Name = "btnLibPath";
            this.btnLibPath.pCustomizable = true;
            this.btnLibPath.pEnableContextMenu = true;
            this.btnLibPath.pID = "btnLibPath.pnlRipperSettings.StreamRipperSettingsCtrl...";
            this.btnLibPath.pTooltipID = null;
            this.btnLibPath.Size = new Size(95, 23);
            this.btnLibPath.TabIndex = 2;
            this.btnLibPath.Text = "Browse...";
            this.btnLibPath.UseVisualStyleBackColor = true;

            //
            // lblMusicFolderPath
            //
            this.lblMusicFolderPath.AutoSize = true;
            this.lblMusicFolderPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblMusicFolderPath.Location = new Point(2, 2);
            this.lblMusicFolderPath.Name = "lblMusicFolderPath";
            this.lblMusicFolderPath.pCustomizable = true;
            this.lblMusicFolderPath.pID = "lblMusicFolderPath.pnlRipperSettings.StreamRipperSettingsCtrl...";
            this.lblMusicFolderPath.pTooltipID = null;
            this.lblMusicFolderPath.Size = new Size(67, 13);
            this.lblMusicFolderPath.TabIndex = 0;
            this.lblMusicFolderPath.Text = "Rip to Folder";
            this.lblMusicFolderPath.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            //
            // lblMinTrackSize
            //
            this.lblMinTrackSize.AutoSize = true;
            this.lblMinTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblMinTrackSize.Location = new Point(2, 44);
            this.lblMinTrackSize.Name = "lblMinTrackSize";
            this.lblMinTrackSize.pCustomizable = true;
            this.lblMinTrackSize.pID = "lblMinTrackSize.pnlRipperSettings.StreamRipperSettingsCtrl...";
            this.lblMinTrackSize.pTooltipID = null;
            this.lblMinTrackSize.Size = new Size(142, 13);
            this.lblMinTrackSize.TabIndex = 3;
            this.lblMinTrackSize.Text = "Do not save tracks less than";
            this.lblMinTrackSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            //
            // txtLibPath
            //
            this.txtLibPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLibPath.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.txtLibPath.Location = new Point(5, 18);
            this.txtLibPath.Name = "txtLibPath";
            this.txtLibPath.pCanResetSettings = false;
            this.txtLibPath.pDefaultValue = "";
            this.txtLibPath.pID = "27909299-3006-4b1e-8c8a-c87f1ad95661";
            this.txtLibPath.pSaveSettings = false;
            this.txtLibPath.pTooltipID = null;
            this.txtLibPath.pValue = "";
            this.txtLibPath.ReadOnly = true;
            this.txtLibPath.Size = new Size(257, 20);
            this.txtLibPath.TabIndex = 1;

            //
            // cmbMinTrackSize
            //
            this.cmbMinTrackSize.DropDownHeight = 55;
            this.cmbMinTrackSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMinTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbMinTrackSize.FormattingEnabled = true;
            this.cmbMinTrackSize.IntegralHeight = false;
            this.cmbMinTrackSize.Items.AddRange(new object[] {
            "0.5 MB",
            "0.6 MB",
            "0.7 MB",
            "0.8 MB",
            "0.9 MB",
            "1.0 MB",
            "1.5 MB",
            "2.0 MB",
            "2.5 MB",
            "3.0 MB"});
            this.cmbMinTrackSize.Location = new Point(4, 60);
            this.cmbMinTrackSize.MaxDropDownItems = 4;
            this.cmbMinTrackSize.Name = "cmbMinTrackSize";
            this.cmbMinTrackSize.pCanResetSettings = false;
            this.cmbMinTrackSize.pCustomizable = true;
            this.cmbMinTrackSize.pDefaultValue = "";
            this.cmbMinTrackSize.pID = "cmbMinTrackSize.pnlRipperSettings.StreamRipperSettingsCtrl...";
            this.cmbMinTrackSize.pSaveSettings = false;
            this.cmbMinTrackSize.pTooltipID = null;
            this.cmbMinTrackSize.pValue = -1;
            this.cmbMinTrackSize.Size = new Size(140, 21);
            this.cmbMinTrackSize.TabIndex = 4;

            //
            // StreamRipperSettingsCtrl
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.Controls.Add(this.pnlRipperSettings);
            this.Name = "StreamRipperSettingsCtrl";
            this.Size = new Size(366, 111);
            this.pnlRipperSettings.ResumeLayout(false);
            this.pnlRipperSettings.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
