/*
 * A modal dialog that collects a favorite station's name, star rating, tags and optional
 * per-station ripper settings, and returns them as a FavoriteRadioStation. Callers load values
 * through pFRS or the single properties before showing it. The Load handler copies the backing
 * fields into the controls, and btnOK_Click copies the controls back, so pFRS reflects the edits
 * only after OK. SwitchToEditMode, called before showing, trims the dialog to a read-only name
 * plus ripper settings. Tags are created lazily from the current year and the genre given through
 * pGenre.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using MusicManager.Extensions.System;
using MusicManager.Extensions.System.Windows.Forms;
using MusicManager.Objects;
using MusicManager.Classes;
using MusicManager.BackgroundWorkers;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// The constructor casts the parent form to MusicManager, so the parent must be that type.
    /// </summary>
    internal class AddToFavoriteForm : ExForm
    {
        private System.ComponentModel.IContainer components;
        private ExPanel pnlMain;
        private ExLabel lblName;
        private ExTextBox txtName;
        private ExLabel lblMinTrackSize;
        private ExComboBox cmbMinTrackSize;
        private ExCheckBox chbSmartReplace;
        private ExButton btnCancel;
        private ExButton btnOK;
        private ExGroupBox grpStreamRipperSettings;
        private ExComboBox cmbRate;
        private ExLabel lblRate;
        private ToolTip toolTip;
        private ExCheckBox chbOverrideDefaultRipperSettings;
        /// <summary>
        /// A 10 ms timer that the mouse wheel starts and a mouse move over pnlMain stops; each tick
        /// repaints the ripper group box.
        /// </summary>
        private Timer timerSkincrafterBug;
        private ExButton btnTags;

        MusicManager MM;
        /// <summary>
        /// Read only by CreateDefaultTags, so it matters only if it is set before tags first exist.
        /// </summary>
        string Genre = string.Empty;
        /// <summary>
        /// Null until a caller supplies tags or CreateDefaultTags builds them.
        /// </summary>
        private ID3Base.ID3Tags? Tags = null;
        /// <summary>
        /// Zero-based index into cmbRate, so the default 2 selects "3 Stars".
        /// </summary>
        int Rate = 2;
        string FavoriteName = string.Empty;
        /// <summary>
        /// An index into cmbMinTrackSize's items, not a size in bytes; the default 0 selects the
        /// first entry of StringConstants.MinTrackSizes.
        /// </summary>
        int MinTrackSize;
        bool SmartReplace;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// grpStreamRipperSettings starts disabled and is enabled only by the override checkbox or
        /// by edit mode. The size items added here are replaced in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddToFavoriteForm));
            this.pnlMain = new ExPanel();
            this.btnTags = new ExButton();
            this.chbOverrideDefaultRipperSettings = new ExCheckBox();
            this.lblRate = new ExLabel();
            this.cmbRate = new ExComboBox();
            this.grpStreamRipperSettings = new ExGroupBox();
            this.cmbMinTrackSize = new ExComboBox();
            this.lblMinTrackSize = new ExLabel();
            this.chbSmartReplace = new ExCheckBox();
            this.btnCancel = new ExButton();
            this.btnOK = new ExButton();
            this.lblName = new ExLabel();
            this.txtName = new ExTextBox();
            this.toolTip = new ToolTip(this.components);
            this.timerSkincrafterBug = new Timer(this.components);
            this.pnlMain.SuspendLayout();
            this.grpStreamRipperSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.btnTags);
            this.pnlMain.Controls.Add(this.chbOverrideDefaultRipperSettings);
            this.pnlMain.Controls.Add(this.lblRate);
            this.pnlMain.Controls.Add(this.cmbRate);
            this.pnlMain.Controls.Add(this.grpStreamRipperSettings);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Controls.Add(this.lblName);
            this.pnlMain.Controls.Add(this.txtName);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.AddToFavoriteForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(254, 201);
            this.pnlMain.TabIndex = 0;
            this.pnlMain.MouseMove += new MouseEventHandler(this.pnlMain_MouseMove);
            // 
            // btnTags
            // 
            this.btnTags.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnTags.Location = new Point(7, 43);
            this.btnTags.Name = "btnTags";
            this.btnTags.pCustomizable = true;
            this.btnTags.pEnableContextMenu = true;
            this.btnTags.pID = "btnTags.pnlMain.AddToFavoriteForm..";
            this.btnTags.pTooltipID = null;
            this.btnTags.Size = new Size(106, 23);
            this.btnTags.TabIndex = 3;
            this.btnTags.Text = "Edit Tags...";
            this.btnTags.UseVisualStyleBackColor = true;
            this.btnTags.Click += new EventHandler(this.btnTags_Click);
            // 
            // chbOverrideDefaultRipperSettings
            // 
            this.chbOverrideDefaultRipperSettings.AutoSize = true;
            this.chbOverrideDefaultRipperSettings.Location = new Point(6, 71);
            this.chbOverrideDefaultRipperSettings.Name = "chbOverrideDefaultRipperSettings";
            this.chbOverrideDefaultRipperSettings.pCanResetSettings = false;
            this.chbOverrideDefaultRipperSettings.pCustomizable = true;
            this.chbOverrideDefaultRipperSettings.pDefaultValue = "";
            this.chbOverrideDefaultRipperSettings.pID = "chbOverrideDefaultRipperSettings.pnlMain.AddToFavoriteForm..";
            this.chbOverrideDefaultRipperSettings.pSaveSettings = false;
            this.chbOverrideDefaultRipperSettings.pTooltipID = null;
            this.chbOverrideDefaultRipperSettings.pValue = false;
            this.chbOverrideDefaultRipperSettings.Size = new Size(138, 17);
            this.chbOverrideDefaultRipperSettings.TabIndex = 2;
            this.chbOverrideDefaultRipperSettings.Text = "Change Ripper Settings";
            this.chbOverrideDefaultRipperSettings.UseVisualStyleBackColor = true;
            this.chbOverrideDefaultRipperSettings.CheckedChanged += new EventHandler(this.chbOverrideDefaultRipperSettings_CheckedChanged);
            // 
            // lblRate
            // 
            this.lblRate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblRate.AutoSize = true;
            this.lblRate.Location = new Point(123, 49);
            this.lblRate.Name = "lblRate";
            this.lblRate.pCustomizable = true;
            this.lblRate.pID = "lblRate.pnlMain.AddToFavoriteForm..";
            this.lblRate.pTooltipID = null;
            this.lblRate.Size = new Size(41, 13);
            this.lblRate.TabIndex = 39;
            this.lblRate.Text = "Rating:";
            this.lblRate.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // cmbRate
            // 
            this.cmbRate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmbRate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbRate.FormattingEnabled = true;
            this.cmbRate.Items.AddRange(new object[] { "1 Star", "2 Stars", "3 Stars", "4 Stars", "5 Stars" });
            this.cmbRate.Location = new Point(165, 46);
            this.cmbRate.Name = "cmbRate";
            this.cmbRate.pCanResetSettings = false;
            this.cmbRate.pCustomizable = true;
            this.cmbRate.pDefaultValue = "";
            this.cmbRate.pID = "cmbRate.pnlMain.AddToFavoriteForm..";
            this.cmbRate.pSaveSettings = false;
            this.cmbRate.pTooltipID = null;
            this.cmbRate.pValue = -1;
            this.cmbRate.Size = new Size(80, 21);
            this.cmbRate.TabIndex = 1;
            // 
            // grpStreamRipperSettings
            // 
            this.grpStreamRipperSettings.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpStreamRipperSettings.Controls.Add(this.cmbMinTrackSize);
            this.grpStreamRipperSettings.Controls.Add(this.lblMinTrackSize);
            this.grpStreamRipperSettings.Controls.Add(this.chbSmartReplace);
            this.grpStreamRipperSettings.Enabled = false;
            this.grpStreamRipperSettings.Location = new Point(7, 92);
            this.grpStreamRipperSettings.Name = "grpStreamRipperSettings";
            this.grpStreamRipperSettings.pCustomizable = true;
            this.grpStreamRipperSettings.pID = "grpStreamRipperSettings.pnlMain.AddToFavoriteForm..";
            this.grpStreamRipperSettings.pTooltipID = null;
            this.grpStreamRipperSettings.Size = new Size(240, 76);
            this.grpStreamRipperSettings.TabIndex = 4;
            this.grpStreamRipperSettings.TabStop = false;
            this.grpStreamRipperSettings.Text = "Stream Ripper Settings";
            // 
            // cmbMinTrackSize
            // 
            this.cmbMinTrackSize.DropDownHeight = 55;
            this.cmbMinTrackSize.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbMinTrackSize.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmbMinTrackSize.FormattingEnabled = true;
            this.cmbMinTrackSize.IntegralHeight = false;
            this.cmbMinTrackSize.Items.AddRange(new object[] { "0.5 MB", "0.6 MB", "0.7 MB", "0.8 MB", "0.9 MB", "1.0 MB", "1.5 MB", "2.0 MB", "2.5 MB", "3.0 MB" });
            this.cmbMinTrackSize.Location = new Point(8, 32);
            this.cmbMinTrackSize.MaxDropDownItems = 4;
            this.cmbMinTrackSize.Name = "cmbMinTrackSize";
            this.cmbMinTrackSize.pCanResetSettings = false;
            this.cmbMinTrackSize.pCustomizable = true;
            this.cmbMinTrackSize.pDefaultValue = "";
            this.cmbMinTrackSize.pID = "cmbMinTrackSize.grpStreamRipperSettings.pnlMain.AddToFavoriteForm..";
            this.cmbMinTrackSize.pSaveSettings = false;
            this.cmbMinTrackSize.pTooltipID = null;
            this.cmbMinTrackSize.pValue = -1;
            this.cmbMinTrackSize.Size = new Size(134, 21);
            this.cmbMinTrackSize.TabIndex = 0;
            // 
            // lblMinTrackSize
            // 
            this.lblMinTrackSize.AutoSize = true;
            this.lblMinTrackSize.Location = new Point(6, 16);
            this.lblMinTrackSize.Name = "lblMinTrackSize";
            this.lblMinTrackSize.pCustomizable = true;
            this.lblMinTrackSize.pID = "lblMinTrackSize.grpStreamRipperSettings.pnlMain.AddToFavoriteForm..";
            this.lblMinTrackSize.pTooltipID = null;
            this.lblMinTrackSize.Size = new Size(142, 13);
            this.lblMinTrackSize.TabIndex = 26;
            this.lblMinTrackSize.Text = "Do not save tracks less than";
            this.lblMinTrackSize.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // chbSmartReplace
            // 
            this.chbSmartReplace.AutoSize = true;
            this.chbSmartReplace.Checked = true;
            this.chbSmartReplace.CheckState = CheckState.Checked;
            this.chbSmartReplace.Location = new Point(8, 57);
            this.chbSmartReplace.Name = "chbSmartReplace";
            this.chbSmartReplace.pCanResetSettings = false;
            this.chbSmartReplace.pCustomizable = true;
            this.chbSmartReplace.pDefaultValue = "";
            this.chbSmartReplace.pID = "chbSmartReplace.grpStreamRipperSettings.pnlMain.AddToFavoriteForm..";
            this.chbSmartReplace.pSaveSettings = false;
            this.chbSmartReplace.pTooltipID = null;
            this.chbSmartReplace.pValue = true;
            this.chbSmartReplace.Size = new Size(134, 17);
            this.chbSmartReplace.TabIndex = 4;
            this.chbSmartReplace.Text = "Replace Partial Tracks";
            this.chbSmartReplace.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(141, 174);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.AddToFavoriteForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new Size(95, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOK.Location = new Point(18, 174);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.AddToFavoriteForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new Size(95, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new Point(3, 3);
            this.lblName.Name = "lblName";
            this.lblName.pCustomizable = true;
            this.lblName.pID = "lblName.pnlMain.AddToFavoriteForm..";
            this.lblName.pTooltipID = null;
            this.lblName.Size = new Size(35, 13);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "Name";
            this.lblName.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // txtName
            // 
            this.txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtName.Location = new Point(6, 19);
            this.txtName.MaxLength = 35;
            this.txtName.Name = "txtName";
            this.txtName.pCanResetSettings = false;
            this.txtName.pDefaultValue = "";
            this.txtName.pID = "78597891-65b1-4133-97c2-4fde288b79b9";
            this.txtName.pSaveSettings = false;
            this.txtName.pTooltipID = null;
            this.txtName.pValue = "";
            this.txtName.Size = new Size(241, 20);
            this.txtName.TabIndex = 0;
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 30000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;
            this.toolTip.ShowAlways = true;
            // 
            // timerSkincrafterBug
            // 
            this.timerSkincrafterBug.Interval = 10;
            this.timerSkincrafterBug.Tick += new EventHandler(this.timerSkincrafterBug_Tick);
            // 
            // AddToFavoriteForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(254, 201);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddToFavoriteForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add to Favorites";
            this.Load += new EventHandler(this.AddToFavoriteForm_Load);
            this.Shown += new EventHandler(this.AddToFavoriteForm_Shown);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.grpStreamRipperSettings.ResumeLayout(false);
            this.grpStreamRipperSettings.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Has no effect once Tags is non-null, because CreateDefaultTags returns early when tags
        /// already exist.
        /// </summary>
        internal string pGenre { set { this.Genre = value; } }

        /// <summary>
        /// Each get builds a new object from the backing fields. Those fields change only in
        /// btnOK_Click, so after Cancel it returns the values the caller set. Tags can still be
        /// null if OK was never pressed.
        /// </summary>
        internal FavoriteRadioStation pFRS
        {
            get
            {
                return new FavoriteRadioStation
                {
                    OverrideDefaultRipperSettings = this.pOverrideDefaultRipperSettings,
                    Rating = this.pRate,
                    StationName = this.pFavoriteName,
                    MinTrackSize = this.pMinTrackSize,
                    SmartReplace = this.pSmartReplace,
                    Tags = Tags
                };
            }

            // Must run before Load, which copies these fields into the controls. Setting the
            // override flag ticks the checkbox, and its CheckedChanged handler enables the group
            // box.
            set
            {
                this.Tags = value.Tags;
                this.pRate = value.Rating;
                this.pFavoriteName = value.StationName;
                this.pOverrideDefaultRipperSettings = value.OverrideDefaultRipperSettings;
                this.pMinTrackSize = value.MinTrackSize;
                this.pSmartReplace = value.SmartReplace;
            }
        }

        /// <summary>
        /// Reading this creates the default tags if none exist yet.
        /// </summary>
        internal ID3Base.ID3Tags? pTags { get { CreateDefaultTags(); return this.Tags; } set { this.Tags = value; } }
        internal int pRate { get { return this.Rate; } set { this.Rate = value; } }
        internal int pMinTrackSize { get { return this.MinTrackSize; } set { this.MinTrackSize = value; } }
        internal bool pSmartReplace { get { return this.SmartReplace; } set { this.SmartReplace = value; } }
        /// <summary>
        /// Truncation matches txtName.MaxLength: a 40-character name keeps its first 35 characters.
        /// </summary>
        internal string pFavoriteName { get { return this.FavoriteName; } set { if (value.Length > 35) { value = value.Substring(0, 35); } this.FavoriteName = value; } }
        /// <summary>
        /// Has no backing field and reads the checkbox live, so the value survives a Cancel.
        /// </summary>
        internal bool pOverrideDefaultRipperSettings { get { return this.chbOverrideDefaultRipperSettings.Checked; } set { this.chbOverrideDefaultRipperSettings.Checked = value; } }
        internal AddToFavoriteForm(System.Drawing.Icon icon, Form parentForm): base(parentForm)
        {
            try
            {
                // If the parent cast below fails, the exception is logged and the icon, tooltips
                // and size list are not set.
                this.InitializeComponent();
                this.MM = (MusicManager)parentForm;
                this.txtName.MaxLength = 35;
                this.MouseWheel += new MouseEventHandler(this.AddToFavoriteForm_MouseWheel);
                this.Icon = icon;

                this.SetTooltips();

                // After this, MinTrackSize indexes StringConstants.MinTrackSizes rather than the
                // designer list.
                this.cmbMinTrackSize.Items.Clear();

                foreach (string curr_string in StringConstants.MinTrackSizes)
                {
                    this.cmbMinTrackSize.Items.Add(curr_string);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("15956879-6b8c-43ab-95ee-cf33f23c8ea1", ex);
            }
        }

        private void SetTooltips()
        {
            try
            {
                // The group box and its checkbox share one tooltip text, as do the size combo and
                // its label.
                this.toolTip.SetToolTip(this.grpStreamRipperSettings, AuthorizationHelper.GetLabel((int)ID.Stream_Ripper_Settings));
                this.toolTip.SetToolTip(this.chbOverrideDefaultRipperSettings, AuthorizationHelper.GetLabel((int)ID.Stream_Ripper_Settings));

                this.toolTip.SetToolTip(this.cmbMinTrackSize, AuthorizationHelper.GetLabel((int)ID.Min_track_size_TB));
                this.toolTip.SetToolTip(this.lblMinTrackSize, AuthorizationHelper.GetLabel((int)ID.Min_track_size_TB));

                this.toolTip.SetToolTip(this.chbSmartReplace, AuthorizationHelper.GetLabel((int)ID.Just_replace_the_previously_saved_partial_tracks_from_history));

                this.toolTip.SetToolTip(this.btnTags, AuthorizationHelper.GetLabel((int)ID.Click_to_edit_the_station_tags));
                this.toolTip.SetToolTip(this.cmbRate, AuthorizationHelper.GetLabel((int)ID.Rating));
            }
            catch (Exception ex)
            {
                Logger.LogException("24aa8385-23d0-4bfa-b14d-990d1e81d616", ex);
            }
        }

        /// <summary>
        /// Must be called before the form loads, because Load and Shown treat a disabled txtName as
        /// edit mode.
        /// </summary>
        internal void SwitchToEditMode()
        {
            try
            {
                this.Text = "Edit Ripper";
                this.txtName.Enabled = false;
                // Unchecking fires CheckedChanged, which disables the group box, so it is
                // re-enabled further down after this step.
                this.chbOverrideDefaultRipperSettings.Checked = false;
                this.chbOverrideDefaultRipperSettings.Enabled = false;
                this.btnTags.Enabled = false;
                // Widens the name box to the right edge of the removed rating combo: 165 + 80 - 5
                // = 240.
                this.txtName.Size = new Size(this.cmbRate.Location.X + this.cmbRate.Width - 5, this.txtName.Height);
                this.pnlMain.Controls.Remove(this.cmbRate);
                this.pnlMain.Controls.Remove(this.lblRate);
                this.pnlMain.Controls.Remove(this.chbOverrideDefaultRipperSettings);
                this.pnlMain.Controls.Remove(this.btnTags);
                this.lblName.Text = "Station Name";
                this.grpStreamRipperSettings.Enabled = true;
                // The removed checkbox keeps its Location, so the gap is 92 - 71 = 21. The group
                // moves up to y 71 and the form shrinks by 21 pixels.
                int height = this.grpStreamRipperSettings.Location.Y - this.chbOverrideDefaultRipperSettings.Location.Y;
                this.grpStreamRipperSettings.Location = this.chbOverrideDefaultRipperSettings.Location;
                this.Height -= height;
            }
            catch (Exception ex)
            {
                Logger.LogException("05306b74-3166-4dd3-be35-872914341356", ex);
            }
        }

        /// <summary>
        /// Does nothing when tags exist, so caller-supplied or edited tags are never overwritten.
        /// </summary>
        private void CreateDefaultTags()
        {
            if (this.Tags != null) { return; }

            ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
            // Only the year and genre are filled in; the other tag fields keep their defaults.
            tags.Year = (short)DateTime.Now.Year;

            if (!string.IsNullOrEmpty(this.Genre))
            {
                tags.Genre = Helper.FormatGenre(this.Genre);
            }

            this.Tags = tags;
        }

        private void AddToFavoriteForm_Load(object sender, EventArgs e)
        {
            try
            {
                this.InitRateCMB(Rate + 1);
                this.chbSmartReplace.Checked = this.SmartReplace;
                this.txtName.Text = this.FavoriteName;
                // An index outside the item list throws here; the exception is caught and logged,
                // and the selection is left unchanged.
                this.cmbMinTrackSize.SelectedIndex = this.MinTrackSize;
            }
            catch (Exception ex)
            {
                Logger.LogException("76d87e44-cdab-4a5f-aa05-5a857c018657", ex);
            }
        }

        /// <summary>
        /// The argument is not read, and both branches select this.Rate. A disabled name box marks
        /// edit mode, where the rating is shown but locked.
        /// </summary>
        private void InitRateCMB(int rate)
        {
            try
            {
                this.cmbRate.DropDownStyle = ComboBoxStyle.DropDownList;

                if (!this.txtName.Enabled)
                {
                    this.lblRate.Enabled = this.cmbRate.Enabled = false;
                    this.cmbRate.SelectedIndex = this.Rate;
                }
                else
                {
                    this.cmbRate.SelectedIndex = this.Rate;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c1f998a9-5162-468d-aa1c-3ad8da8591eb", ex);
            }
        }

        private void AddToFavoriteForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // In edit mode the name cannot change, so focus goes to Cancel and the text is
                // left unselected. Otherwise the whole name is selected so typing replaces it.
                if (!this.txtName.Enabled)
                {
                    this.txtName.SelectionStart = 0;
                    this.txtName.SelectionLength = 0;
                    this.btnCancel.Focus();
                }
                else
                {
                    this.txtName.Focus();
                    this.txtName.SelectAll();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("355f4c4f-e41c-4aac-a8be-e6d0efbd70c0", ex);
            }
        }

        /// <summary>
        /// The backing fields are left untouched, so pFRS keeps the values the caller set.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Opacity = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // A name that is empty after RemoveIllegalFileSystemCharacters is rejected. The
                // stored FavoriteName is the raw text, not the cleaned one.
                if (string.IsNullOrEmpty(this.txtName.Text.RemoveIllegalFileSystemCharacters()))
                {
                    CustomMessageBox.Show(
                        AuthorizationHelper.GetLabel((int)ID.No_Name_Provided), AuthorizationHelper.GetLabel((int)ID.Error),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.txtName.Focus();
                    return;
                }

                // Ensures pFRS returns non-null Tags after OK.
                this.CreateDefaultTags();
                // Becomes -1 if nothing is selected.
                this.Rate = this.cmbRate.SelectedIndex;
                this.FavoriteName = this.txtName.Text;
                this.SmartReplace = this.chbSmartReplace.Checked;
                this.MinTrackSize = this.cmbMinTrackSize.SelectedIndex;
                this.DialogResult = DialogResult.OK;
                this.Opacity = 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("70f63e7f-8ea1-4e7f-ae4f-1ac1a11c99bb", ex);
            }
        }

#region Stream Ripper Settings
        /// <summary>
        /// The ripper settings are editable only while the override box is ticked.
        /// </summary>
        private void chbOverrideDefaultRipperSettings_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                this.grpStreamRipperSettings.Enabled = this.chbOverrideDefaultRipperSettings.Checked;
            }
            catch (Exception ex)
            {
                Logger.LogException("77a8d101-8c5b-4ab5-822e-644c312c3640", ex);
            }
        }
#endregion

#region Tags
        private void btnTags_Click(object sender, EventArgs e)
        {
            try
            {
                // Default tags are built first so the editor never receives null.
                this.CreateDefaultTags();
                EditFavoriteStationTagsForm Edit_Tags_Form = new EditFavoriteStationTagsForm(this, this.Tags);
                if (Edit_Tags_Form.ShowDialog() != DialogResult.OK) { return; }
                // The edited tags replace the current ones only when the editor returns OK.
                this.Tags = Edit_Tags_Form.pTags;
            }
            catch (Exception ex)
            {
                Logger.LogException("c9668685-8722-4833-9386-b12d11c6fb64", ex);
            }
        }
#endregion

        private void AddToFavoriteForm_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                // Moving focus to cmbRate lets that combo take the wheel input. The group box is
                // repainted now and on every timer tick after this.
                this.cmbRate.Focus();
                this.grpStreamRipperSettings.Refresh();
                this.timerSkincrafterBug.StartSafe();
            }
            catch (Exception ex)
            {
                Logger.LogException("8d47bd1f-ad25-4938-bce5-d018387fd9a9", ex);
            }
        }

        private void timerSkincrafterBug_Tick(object sender, EventArgs e)
        {
            try
            {
                this.grpStreamRipperSettings.Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("69244596-c637-469e-9d07-1b1a55b207b5", ex);
            }
        }

        private void pnlMain_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Stopping the timer here ends the repeated repaints that the mouse wheel started.
                this.timerSkincrafterBug.StopSafe();
                this.grpStreamRipperSettings.Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("54733a86-96ea-42db-8ac6-ac86e0fe1622", ex);
            }
        }

    }
}
