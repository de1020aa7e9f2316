/*
 * Lets the user edit the name, the four tags (artist, album, genre, year) and the artwork for one
 * or several iPod tracks or for a playlist, and hands the result back to the caller. The caller
 * builds the form with the track count, label and playlist flag, then sets pTags and pArtworkImage
 * before showing it, because the pTags setter records the tags that edits are later compared with.
 * On OK, btnOK_Click checks the name, asks ReadTags for the changed tags and closes. The caller
 * then reads pTags, pArtworkImage, pArtworkImageChanged, pItemNameChanged and pNewItemName.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using IxlaNex.Controls;
using MusicManager.Classes;
using MusicManager.BackgroundWorkers;

namespace MusicManager.Forms
{
    /// <summary>
    /// Properties of iPod tracks or of an iPod playlist: the name (of one track, or of the playlist),
    /// the tags (artist, album, genre, year) and the artwork given to the tracks.
    /// </summary>
    internal class IPodTrackPropertiesForm : ExForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblInfo;
        private ExLabel lblName;
        private ExTextBox txtName;
        private ExGroupBox grpTags;
        private ExLabel lblArtist;
        private ExTextBox txtArtist;
        private ExLabel lblAlbum;
        private ExTextBox txtAlbum;
        private ExLabel lblGenre;
        private ExTextBox txtGenre;
        private ExLabel lblYear;
        private ExTextBox txtYear;
        private ExGroupBox grpArtwork;
        private PictureBox picArtwork;
        private ExButton btnChangeArtwork;
        private ExButton btnRemoveArtwork;
        private ExButton btnOK;
        private ExButton btnCancel;
        private OpenFileDialog openFileDialog;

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
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.lblInfo = new IxlaNex.Controls.ExLabel();
            this.lblName = new IxlaNex.Controls.ExLabel();
            this.txtName = new IxlaNex.Controls.ExTextBox();
            this.grpTags = new IxlaNex.Controls.ExGroupBox();
            this.lblArtist = new IxlaNex.Controls.ExLabel();
            this.txtArtist = new IxlaNex.Controls.ExTextBox();
            this.lblAlbum = new IxlaNex.Controls.ExLabel();
            this.txtAlbum = new IxlaNex.Controls.ExTextBox();
            this.lblGenre = new IxlaNex.Controls.ExLabel();
            this.txtGenre = new IxlaNex.Controls.ExTextBox();
            this.lblYear = new IxlaNex.Controls.ExLabel();
            this.txtYear = new IxlaNex.Controls.ExTextBox();
            this.grpArtwork = new IxlaNex.Controls.ExGroupBox();
            this.picArtwork = new System.Windows.Forms.PictureBox();
            this.btnChangeArtwork = new IxlaNex.Controls.ExButton();
            this.btnRemoveArtwork = new IxlaNex.Controls.ExButton();
            this.btnOK = new IxlaNex.Controls.ExButton();
            this.btnCancel = new IxlaNex.Controls.ExButton();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.pnlMain.SuspendLayout();
            this.grpTags.SuspendLayout();
            this.grpArtwork.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picArtwork)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblInfo);
            this.pnlMain.Controls.Add(this.lblName);
            this.pnlMain.Controls.Add(this.txtName);
            this.pnlMain.Controls.Add(this.grpTags);
            this.pnlMain.Controls.Add(this.grpArtwork);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.IPodTrackPropertiesForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(424, 251);
            this.pnlMain.TabIndex = 0;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(8, 8);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.pCustomizable = true;
            this.lblInfo.pID = "lblInfo.pnlMain.IPodTrackPropertiesForm..";
            this.lblInfo.pTooltipID = null;
            this.lblInfo.Size = new System.Drawing.Size(0, 13);
            this.lblInfo.TabIndex = 0;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(8, 34);
            this.lblName.Name = "lblName";
            this.lblName.pCustomizable = true;
            this.lblName.pID = "lblName.pnlMain.IPodTrackPropertiesForm..";
            this.lblName.pTooltipID = null;
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtName.Location = new System.Drawing.Point(64, 31);
            this.txtName.Name = "txtName";
            this.txtName.pCanResetSettings = false;
            this.txtName.pDefaultValue = "";
            this.txtName.pID = "txtName.pnlMain.IPodTrackPropertiesForm..";
            this.txtName.pSaveSettings = false;
            this.txtName.pTooltipID = null;
            this.txtName.pValue = "";
            this.txtName.Size = new System.Drawing.Size(352, 20);
            this.txtName.TabIndex = 2;
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // grpTags
            // 
            this.grpTags.Controls.Add(this.lblArtist);
            this.grpTags.Controls.Add(this.txtArtist);
            this.grpTags.Controls.Add(this.lblAlbum);
            this.grpTags.Controls.Add(this.txtAlbum);
            this.grpTags.Controls.Add(this.lblGenre);
            this.grpTags.Controls.Add(this.txtGenre);
            this.grpTags.Controls.Add(this.lblYear);
            this.grpTags.Controls.Add(this.txtYear);
            this.grpTags.Location = new System.Drawing.Point(8, 60);
            this.grpTags.Name = "grpTags";
            this.grpTags.pCustomizable = true;
            this.grpTags.pID = "grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.grpTags.pTooltipID = null;
            this.grpTags.Size = new System.Drawing.Size(260, 150);
            this.grpTags.TabIndex = 3;
            this.grpTags.TabStop = false;
            this.grpTags.Text = "Tags";
            // 
            // lblArtist
            // 
            this.lblArtist.AutoSize = true;
            this.lblArtist.Location = new System.Drawing.Point(8, 26);
            this.lblArtist.Name = "lblArtist";
            this.lblArtist.pCustomizable = true;
            this.lblArtist.pID = "lblArtist.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.lblArtist.pTooltipID = null;
            this.lblArtist.Size = new System.Drawing.Size(33, 13);
            this.lblArtist.TabIndex = 0;
            this.lblArtist.Text = "Artist:";
            // 
            // txtArtist
            // 
            this.txtArtist.Location = new System.Drawing.Point(60, 23);
            this.txtArtist.Name = "txtArtist";
            this.txtArtist.pCanResetSettings = false;
            this.txtArtist.pDefaultValue = "";
            this.txtArtist.pID = "txtArtist.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.txtArtist.pSaveSettings = false;
            this.txtArtist.pTooltipID = null;
            this.txtArtist.pValue = "";
            this.txtArtist.Size = new System.Drawing.Size(190, 20);
            this.txtArtist.TabIndex = 1;
            // 
            // lblAlbum
            // 
            this.lblAlbum.AutoSize = true;
            this.lblAlbum.Location = new System.Drawing.Point(8, 56);
            this.lblAlbum.Name = "lblAlbum";
            this.lblAlbum.pCustomizable = true;
            this.lblAlbum.pID = "lblAlbum.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.lblAlbum.pTooltipID = null;
            this.lblAlbum.Size = new System.Drawing.Size(39, 13);
            this.lblAlbum.TabIndex = 2;
            this.lblAlbum.Text = "Album:";
            // 
            // txtAlbum
            // 
            this.txtAlbum.Location = new System.Drawing.Point(60, 53);
            this.txtAlbum.Name = "txtAlbum";
            this.txtAlbum.pCanResetSettings = false;
            this.txtAlbum.pDefaultValue = "";
            this.txtAlbum.pID = "txtAlbum.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.txtAlbum.pSaveSettings = false;
            this.txtAlbum.pTooltipID = null;
            this.txtAlbum.pValue = "";
            this.txtAlbum.Size = new System.Drawing.Size(190, 20);
            this.txtAlbum.TabIndex = 3;
            // 
            // lblGenre
            // 
            this.lblGenre.AutoSize = true;
            this.lblGenre.Location = new System.Drawing.Point(8, 86);
            this.lblGenre.Name = "lblGenre";
            this.lblGenre.pCustomizable = true;
            this.lblGenre.pID = "lblGenre.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.lblGenre.pTooltipID = null;
            this.lblGenre.Size = new System.Drawing.Size(39, 13);
            this.lblGenre.TabIndex = 4;
            this.lblGenre.Text = "Genre:";
            // 
            // txtGenre
            // 
            this.txtGenre.Location = new System.Drawing.Point(60, 83);
            this.txtGenre.Name = "txtGenre";
            this.txtGenre.pCanResetSettings = false;
            this.txtGenre.pDefaultValue = "";
            this.txtGenre.pID = "txtGenre.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.txtGenre.pSaveSettings = false;
            this.txtGenre.pTooltipID = null;
            this.txtGenre.pValue = "";
            this.txtGenre.Size = new System.Drawing.Size(190, 20);
            this.txtGenre.TabIndex = 5;
            // 
            // lblYear
            // 
            this.lblYear.AutoSize = true;
            this.lblYear.Location = new System.Drawing.Point(8, 116);
            this.lblYear.Name = "lblYear";
            this.lblYear.pCustomizable = true;
            this.lblYear.pID = "lblYear.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.lblYear.pTooltipID = null;
            this.lblYear.Size = new System.Drawing.Size(32, 13);
            this.lblYear.TabIndex = 6;
            this.lblYear.Text = "Year:";
            // 
            // txtYear
            // 
            this.txtYear.Location = new System.Drawing.Point(60, 113);
            this.txtYear.MaxLength = 4;
            this.txtYear.Name = "txtYear";
            this.txtYear.pCanResetSettings = false;
            this.txtYear.pDefaultValue = "";
            this.txtYear.pID = "txtYear.grpTags.pnlMain.IPodTrackPropertiesForm..";
            this.txtYear.pSaveSettings = false;
            this.txtYear.pTooltipID = null;
            this.txtYear.pValue = "";
            this.txtYear.Size = new System.Drawing.Size(60, 20);
            this.txtYear.TabIndex = 7;
            this.txtYear.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtYear_KeyPress);
            // 
            // grpArtwork
            // 
            this.grpArtwork.Controls.Add(this.picArtwork);
            this.grpArtwork.Controls.Add(this.btnChangeArtwork);
            this.grpArtwork.Controls.Add(this.btnRemoveArtwork);
            this.grpArtwork.Location = new System.Drawing.Point(276, 60);
            this.grpArtwork.Name = "grpArtwork";
            this.grpArtwork.pCustomizable = true;
            this.grpArtwork.pID = "grpArtwork.pnlMain.IPodTrackPropertiesForm..";
            this.grpArtwork.pTooltipID = null;
            this.grpArtwork.Size = new System.Drawing.Size(140, 150);
            this.grpArtwork.TabIndex = 4;
            this.grpArtwork.TabStop = false;
            this.grpArtwork.Text = "Artwork";
            // 
            // picArtwork
            // 
            this.picArtwork.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picArtwork.Location = new System.Drawing.Point(30, 18);
            this.picArtwork.Name = "picArtwork";
            this.picArtwork.Size = new System.Drawing.Size(80, 80);
            this.picArtwork.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picArtwork.TabIndex = 0;
            this.picArtwork.TabStop = false;
            // 
            // btnChangeArtwork
            // 
            this.btnChangeArtwork.Location = new System.Drawing.Point(6, 112);
            this.btnChangeArtwork.Name = "btnChangeArtwork";
            this.btnChangeArtwork.pCustomizable = true;
            this.btnChangeArtwork.pEnableContextMenu = true;
            this.btnChangeArtwork.pID = "btnChangeArtwork.grpArtwork.pnlMain.IPodTrackPropertiesForm..";
            this.btnChangeArtwork.pTooltipID = null;
            this.btnChangeArtwork.Size = new System.Drawing.Size(62, 23);
            this.btnChangeArtwork.TabIndex = 1;
            this.btnChangeArtwork.Text = "Change...";
            this.btnChangeArtwork.UseVisualStyleBackColor = true;
            this.btnChangeArtwork.Click += new System.EventHandler(this.btnChangeArtwork_Click);
            // 
            // btnRemoveArtwork
            // 
            this.btnRemoveArtwork.Location = new System.Drawing.Point(72, 112);
            this.btnRemoveArtwork.Name = "btnRemoveArtwork";
            this.btnRemoveArtwork.pCustomizable = true;
            this.btnRemoveArtwork.pEnableContextMenu = true;
            this.btnRemoveArtwork.pID = "btnRemoveArtwork.grpArtwork.pnlMain.IPodTrackPropertiesForm..";
            this.btnRemoveArtwork.pTooltipID = null;
            this.btnRemoveArtwork.Size = new System.Drawing.Size(62, 23);
            this.btnRemoveArtwork.TabIndex = 2;
            this.btnRemoveArtwork.Text = "Remove";
            this.btnRemoveArtwork.UseVisualStyleBackColor = true;
            this.btnRemoveArtwork.Click += new System.EventHandler(this.btnRemoveArtwork_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(222, 220);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.IPodTrackPropertiesForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new System.Drawing.Size(95, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(321, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.IPodTrackPropertiesForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new System.Drawing.Size(95, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Images (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
            this.openFileDialog.RestoreDirectory = true;
            // 
            // IPodTrackPropertiesForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(424, 251);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPodTrackPropertiesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Properties";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.grpTags.ResumeLayout(false);
            this.grpTags.PerformLayout();
            this.grpArtwork.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picArtwork)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Variables

        /// <summary>
        /// The label as passed, with null turned into empty; btnOK_Click compares the edited name
        /// with it to detect a rename.
        /// </summary>
        private string ItemLabel = string.Empty;
        private bool IsPlaylist;
        /// <summary>
        /// True for a playlist, or for exactly one track with a non-empty label; with 3 tracks and
        /// an empty label it is false and the name box stays disabled.
        /// </summary>
        private bool NameEditable;

        /// <summary>
        /// The tags as given through pTags; null puts ReadTags in several-tracks mode, where only
        /// filled-in fields count.
        /// </summary>
        private ID3Base.ID3Tags? OriginalTags = null;
        /// <summary>
        /// Holds the input tags until OK, then the result of ReadTags, which may be null.
        /// </summary>
        private ID3Base.ID3Tags? Tags = null;

        private Image ArtworkImage = null;
        /// <summary>
        /// Set by the Change and Remove buttons, so the caller can tell "remove artwork" (null
        /// image, true) from "leave as is" (false).
        /// </summary>
        private bool ArtworkImageChanged = false;

        /// <summary>
        /// Reset at the start of every OK click, so a click that was refused leaves no stale rename
        /// behind.
        /// </summary>
        private bool ItemNameChanged = false;
        private string NewItemName = string.Empty;

        #endregion

        #region Constructor

        /// <param name="parentForm">The main window.</param>
        /// <param name="itemsCount">How many tracks the changes apply to.</param>
        /// <param name="itemLabel">The name of the track (one track) or of the playlist; empty for several tracks.</param>
        /// <param name="isPlaylist">True for the properties of a playlist (its name and all its tracks).</param>
        internal IPodTrackPropertiesForm(Form parentForm, int itemsCount, string itemLabel, bool isPlaylist)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                // Setting txtName.Text below raises txtName_TextChanged when the text differs from
                // the empty designer value, which sets btnOK.Enabled to match.
                ItemLabel = itemLabel ?? string.Empty;
                IsPlaylist = isPlaylist;
                NameEditable = isPlaylist || (itemsCount == 1 && ItemLabel.Length > 0);

                this.lblArtist.Text = AuthorizationHelper.GetLabel(388) + ":";
                this.lblAlbum.Text = AuthorizationHelper.GetLabel(387) + ":";
                this.lblGenre.Text = AuthorizationHelper.GetLabel(389) + ":";
                this.lblYear.Text = AuthorizationHelper.GetLabel(390) + ":";

                this.txtName.Text = NameEditable ? ItemLabel : string.Empty;
                this.txtName.Enabled = NameEditable;
                this.lblName.Enabled = NameEditable;

                // A playlist or a single track gets its label as the window title; several tracks
                // keep the designer title.
                if (isPlaylist)
                {
                    this.Text = ItemLabel;
                }
                else if (itemsCount == 1)
                {
                    this.Text = ItemLabel;
                }
                // The count is appended to the label text, so 3 tracks gives text ending in "3".
                this.lblInfo.Text = AuthorizationHelper.GetLabel(371) + itemsCount;
            }
            catch (Exception ex)
            {
                Logger.LogException("e194f028-18bf-4451-b96c-f9f84dafa739", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// In: the tags of the track, shown to be edited (null for several tracks: nothing shown).
        /// Out: the tags to give to the tracks, null if none was changed.
        /// </summary>
        internal ID3Base.ID3Tags? pTags
        {
            get { return Tags; }
            set
            {
                // Both copies are set so that ReadTags can compare the edited text with what was
                // shown.
                Tags = value;
                OriginalTags = value;
                ShowTags(value);
            }
        }

        /// <summary>
        /// In: the artwork shown. Out: the artwork to give to the tracks (null: remove it) when pArtworkImageChanged.
        /// </summary>
        internal Image pArtworkImage
        {
            get { return ArtworkImage; }
            set
            {
                // The same Image object is stored and displayed; it is not copied or disposed
                // here.
                ArtworkImage = value;
                picArtwork.Image = value;
            }
        }

        /// <summary>
        /// Stays false if the file dialog is cancelled or the image file fails to load, because the
        /// flag is only set after a successful load.
        /// </summary>
        internal bool pArtworkImageChanged
        {
            get { return ArtworkImageChanged; }
        }

        internal bool pItemNameChanged
        {
            get { return ItemNameChanged; }
        }

        /// <summary>
        /// The trimmed new name; empty unless pItemNameChanged is true.
        /// </summary>
        internal string pNewItemName
        {
            get { return NewItemName; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null clears all four boxes, which is how several tracks start out with nothing shown;
        /// null string tags are shown as empty.
        /// </summary>
        private void ShowTags(ID3Base.ID3Tags? tags)
        {
            try
            {
                if (tags == null)
                {
                    txtArtist.Text = txtAlbum.Text = txtGenre.Text = txtYear.Text = string.Empty;
                    return;
                }

                txtArtist.Text = tags.Value.Artist ?? string.Empty;
                txtAlbum.Text = tags.Value.Album ?? string.Empty;
                txtGenre.Text = tags.Value.Genre ?? string.Empty;
                txtYear.Text = tags.Value.Year != null ? tags.Value.Year.Value.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogException("2345f564-6925-4b38-8995-1a379b0ff82b", ex);
            }
        }

        /// <summary>
        /// The tags as edited: for one track all of them, once one differs from the track's;
        /// for several tracks those filled in. Null when there's nothing to change.
        /// </summary>
        private ID3Base.ID3Tags? ReadTags()
        {
            try
            {
                // The year is null when the box is empty, not a number, or 0. "2024" gives 2024,
                // and the four-digit, digits-only box keeps values within short.
                short? year = null;
                short parsedYear;
                if (short.TryParse(txtYear.Text.Trim(), out parsedYear) && parsedYear > 0)
                {
                    year = parsedYear;
                }

                string artist = txtArtist.Text.Trim();
                string album = txtAlbum.Text.Trim();
                string genre = txtGenre.Text.Trim();

                ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
                // One-track mode compares trimmed text with the original, treating null as empty.
                // If anything differs, all four fields are returned, so unchanged ones are written
                // back with their old values.
                if (OriginalTags != null)
                {
                    ID3Base.ID3Tags original = OriginalTags.Value;
                    if (artist == (original.Artist ?? string.Empty) &&
                        album == (original.Album ?? string.Empty) &&
                        genre == (original.Genre ?? string.Empty) &&
                        year == original.Year)
                    {
                        return null;
                    }

                    tags.Artist = artist;
                    tags.Album = album;
                    tags.Genre = genre;
                    tags.Year = year;
                    return tags;
                }

                // Several-tracks mode sets only the non-empty strings and leaves the others at
                // their default. Year is copied even when null.
                if (artist.Length == 0 && album.Length == 0 && genre.Length == 0 && year == null)
                {
                    return null;
                }

                if (artist.Length > 0) tags.Artist = artist;
                if (album.Length > 0) tags.Album = album;
                if (genre.Length > 0) tags.Genre = genre;
                tags.Year = year;
                return tags;
            }
            catch (Exception ex)
            {
                Logger.LogException("a2eb4b2d-849d-437e-add8-8140ae9ed7df", ex);
            }
            // Reached only after a logged exception, which leaves the tags reported as unchanged.
            return null;
        }

        #endregion

        #region Event Handlers

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // When the name can't be edited, OK is always enabled. Otherwise it needs text
                // that isn't blank, so a blank name can't be confirmed.
                btnOK.Enabled = !NameEditable || txtName.Text.Trim().Length > 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("763c9e08-d0df-47a6-bddf-e475ce06bd7f", ex);
            }
        }

        private void txtYear_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass through. Any other non-digit is swallowed,
            // so typing "2a0" gives "20".
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void btnChangeArtwork_Click(object sender, EventArgs e)
        {
            try
            {
                // On cancel, both the artwork and the changed flag are left as they were.
                if (openFileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // a copy, so that the file isn't kept open
                using (Image image = Image.FromFile(openFileDialog.FileName))
                {
                    pArtworkImage = new Bitmap(image);
                }
                ArtworkImageChanged = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("0e294f09-27ac-48e4-a39a-07548696eec1", ex);
            }
        }

        private void btnRemoveArtwork_Click(object sender, EventArgs e)
        {
            try
            {
                // The picture box goes blank, and the caller sees a null image with the changed
                // flag set.
                pArtworkImage = null;
                ArtworkImageChanged = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("f1b43cae-8a87-4d6e-bf17-cf2ca4b4a49e", ex);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                ItemNameChanged = false;
                NewItemName = string.Empty;

                if (NameEditable)
                {
                    string newName = txtName.Text.Trim();
                    // A blank name keeps the dialog open without changing anything.
                    if (newName.Length == 0)
                    {
                        return;
                    }

                    // The comparison is exact and case-sensitive, so OK with the label untouched
                    // is not a rename.
                    if (newName != ItemLabel)
                    {
                        // Only playlist names are checked, against the keys of
                        // IPodHelper.Playlists. A clash shows a message and keeps the dialog open,
                        // with no rename and no tags read.
                        if (IsPlaylist && IPodHelper.Playlists.ContainsKey(newName))
                        {
                            CustomMessageBox.Show(AuthorizationHelper.GetLabel(AuthorizationHelper.MusicManagerPlaylistAlreadyExistsText), AuthorizationHelper.GetLabel(69), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        ItemNameChanged = true;
                        NewItemName = newName;
                    }
                }

                // Tags are read only after the name has passed, so a refused click leaves pTags
                // holding its input value.
                Tags = ReadTags();

                // Setting DialogResult on a modal dialog already closes it; Close is called as
                // well.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("900a95a7-242d-4169-953d-e9b00f2f23f6", ex);
            }
        }

        #endregion
    }
}
