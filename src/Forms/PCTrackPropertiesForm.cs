/*
 * Edits the name and the album, artist, genre and year tags of one or more selected tracks, and
 * gives back only what the user changed. The caller sets pTags, and pOriginalFI for the file
 * details, before showing the form; the pTags setter keeps the shown tags as a baseline and fills
 * the boxes. On Apply, btnOK_Click checks the name and works out whether it changed. It then
 * replaces Tags with the result of GetChangedTags, which compares each box with that baseline.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;

namespace MusicManager.Forms
{
    /// <summary>
    /// The properties of the selected tracks of a music list: the name of the track (one track selected) and the
    /// tags album, artist, genre and year. Only what the user changed is given back: pTags holds the changed tags
    /// (the others left null; null altogether if none changed), pItemNameChanged / pNewItemName the new name.
    /// </summary>
    internal class PCTrackPropertiesForm : ExForm
    {
        #region Controls

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblName;
        private ExTextBox txtName;
        private ExLabel lblFile;
        private ExLabel lblAlbum;
        private ExTextBox txtAlbum;
        private ExLabel lblArtist;
        private ExTextBox txtArtist;
        private ExLabel lblGenre;
        private ExTextBox txtGenre;
        private ExLabel lblYear;
        private ExTextBox txtYear;
        private ExButton btnOK;
        private ExButton btnCancel;

        #endregion

        #region Members

        /// <summary>
        /// Only when this is 1 is the name editable, checked and given back.
        /// </summary>
        private readonly int SelectedTracksCount;
        private readonly string ItemName;
        private FileInfo OriginalFI;
        private ID3Base.ID3Tags? Tags;
        /// <summary>
        /// The baseline for GetChangedTags: a default ID3Tags when pTags was set to null or never
        /// set.
        /// </summary>
        private ID3Base.ID3Tags OriginalTags;
        private bool ItemNameChanged;
        private string NewItemName = string.Empty;

        #endregion

        #region Properties

        /// <summary>The file of the track (one track selected).</summary>
        internal FileInfo pOriginalFI
        {
            get { return this.OriginalFI; }
            set
            {
                this.OriginalFI = value;
                this.ShowFileInfo();
            }
        }

        /// <summary>In: the tags shown. Out (OK): the tags changed, the others null; null if none changed.</summary>
        internal ID3Base.ID3Tags? pTags
        {
            get { return this.Tags; }
            set
            {
                // Until Apply is pressed Tags keeps the value passed in, so after Cancel pTags
                // still returns the input; only a DialogResult of OK means it holds the changes.
                this.Tags = value;
                this.OriginalTags = value.HasValue ? value.Value : new ID3Base.ID3Tags();
                this.ShowTags();
            }
        }

        internal bool pItemNameChanged
        {
            get { return this.ItemNameChanged; }
        }

        /// <summary>The new name of the track, without its extension.</summary>
        internal string pNewItemName
        {
            get { return this.NewItemName; }
        }

        #endregion

        #region Constructor

        internal PCTrackPropertiesForm(MusicManager mm, int selectedTracksCount, string itemName)
            : base(mm)
        {
            try
            {
                this.SelectedTracksCount = selectedTracksCount;
                this.ItemName = itemName ?? string.Empty;
                InitializeComponent();
                this.SetLabels();
                this.txtName.Text = this.ItemName;
                // With several tracks, or none, the name box is disabled and btnOK_Click ignores
                // it.
                this.txtName.Enabled = this.SelectedTracksCount == 1;
            }
            catch (Exception ex)
            {
                Logger.LogException("97e42bb6-941d-4689-90b6-d17ae6d00975", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The year box settings after its SetUpField call override the anchor and width that call
        /// sets, so that order must stay. btnOK has no DialogResult, so Enter and a click both go
        /// through btnOK_Click and its name check.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.lblName = new ExLabel();
            this.txtName = new ExTextBox();
            this.lblFile = new ExLabel();
            this.lblAlbum = new ExLabel();
            this.txtAlbum = new ExTextBox();
            this.lblArtist = new ExLabel();
            this.txtArtist = new ExTextBox();
            this.lblGenre = new ExLabel();
            this.txtGenre = new ExTextBox();
            this.lblYear = new ExLabel();
            this.txtYear = new ExTextBox();
            this.btnOK = new ExButton();
            this.btnCancel = new ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblName);
            this.pnlMain.Controls.Add(this.txtName);
            this.pnlMain.Controls.Add(this.lblFile);
            this.pnlMain.Controls.Add(this.lblAlbum);
            this.pnlMain.Controls.Add(this.txtAlbum);
            this.pnlMain.Controls.Add(this.lblArtist);
            this.pnlMain.Controls.Add(this.txtArtist);
            this.pnlMain.Controls.Add(this.lblGenre);
            this.pnlMain.Controls.Add(this.txtGenre);
            this.pnlMain.Controls.Add(this.lblYear);
            this.pnlMain.Controls.Add(this.txtYear);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.PCTrackPropertiesForm..";
            this.pnlMain.Size = new Size(330, 232);
            this.pnlMain.TabIndex = 0;
            // 
            // fields
            // 
            this.SetUpField(this.lblName, this.txtName, "Name", 10, 0);
            this.lblFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblFile.AutoEllipsis = true;
            this.lblFile.Location = new Point(80, 34);
            this.lblFile.Name = "lblFile";
            this.lblFile.pCustomizable = true;
            this.lblFile.pID = "lblFile.pnlMain.PCTrackPropertiesForm..";
            this.lblFile.Size = new Size(240, 30);
            this.SetUpField(this.lblAlbum, this.txtAlbum, "Album", 70, 1);
            this.SetUpField(this.lblArtist, this.txtArtist, "Artist", 98, 2);
            this.SetUpField(this.lblGenre, this.txtGenre, "Genre", 126, 3);
            this.SetUpField(this.lblYear, this.txtYear, "Year", 154, 4);
            this.txtYear.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.txtYear.MaxLength = 4;
            this.txtYear.Size = new Size(60, 20);
            this.txtYear.KeyPress += new KeyPressEventHandler(this.txtYear_KeyPress);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Location = new Point(164, 196);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pID = "btnOK.pnlMain.PCTrackPropertiesForm..";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(245, 196);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pID = "btnCancel.pnlMain.PCTrackPropertiesForm..";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // PCTrackPropertiesForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(330, 232);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PCTrackPropertiesForm";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Puts the label at x 8 and its box at x 80 on row y; the box stretches with the form's
        /// width.
        /// </summary>
        private void SetUpField(ExLabel label, ExTextBox textBox, string name, int y, int tabIndex)
        {
            label.Location = new Point(8, y);
            label.Name = "lbl" + name;
            label.pCustomizable = true;
            label.pID = "lbl" + name + ".pnlMain.PCTrackPropertiesForm..";
            label.Size = new Size(70, 20);
            label.TextAlign = ContentAlignment.MiddleLeft;
            textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox.Location = new Point(80, y);
            textBox.Name = "txt" + name;
            textBox.pID = "txt" + name + ".pnlMain.PCTrackPropertiesForm..";
            textBox.pSaveSettings = false;
            textBox.pCanResetSettings = false;
            textBox.Size = new Size(240, 20);
            textBox.TabIndex = tabIndex;
        }

        #endregion

        #region Private methods

        private void SetLabels()
        {
            this.Text = AuthorizationHelper.GetLabel(172);    // properties
            if (this.SelectedTracksCount > 1)
            {
                // Three selected tracks add " (3)" to the title.
                this.Text += " (" + this.SelectedTracksCount.ToString() + ")";
            }

            this.lblName.Text = AuthorizationHelper.GetLabel(253);
            this.lblAlbum.Text = AuthorizationHelper.GetLabel(387);    // ID3Tag_Album
            this.lblArtist.Text = AuthorizationHelper.GetLabel(388);   // ID3Tag_Artist
            this.lblGenre.Text = AuthorizationHelper.GetLabel(389);    // ID3Tag_Genre
            this.lblYear.Text = AuthorizationHelper.GetLabel(390);     // ID3Tag_Year
            this.btnOK.Text = AuthorizationHelper.GetLabel(324);      // Apply
            this.btnCancel.Text = AuthorizationHelper.GetLabel(199);  // Cancel
        }

        private void ShowFileInfo()
        {
            // A missing or deleted file leaves the details empty.
            if (this.OriginalFI == null || !this.OriginalFI.Exists)
            {
                this.lblFile.Text = string.Empty;
                return;
            }

            this.lblFile.Text = this.OriginalFI.DirectoryName + Environment.NewLine + Helper.GetFileSizeString(this.OriginalFI.Length);
        }

        private void ShowTags()
        {
            this.txtAlbum.Text = this.OriginalTags.Album ?? string.Empty;
            this.txtArtist.Text = this.OriginalTags.Artist ?? string.Empty;
            this.txtGenre.Text = this.OriginalTags.Genre ?? string.Empty;
            // A missing or zero year shows as an empty box, which GetChangedTags reads back as 0,
            // so it does not count as a change.
            this.txtYear.Text = this.OriginalTags.Year.HasValue && this.OriginalTags.Year.Value > 0 ? this.OriginalTags.Year.Value.ToString() : string.Empty;
        }

        /// <summary>The tags that differ from the tags shown at first; null if none.</summary>
        private ID3Base.ID3Tags? GetChangedTags()
        {
            ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
            bool changed = false;

            // The untrimmed text is compared but the trimmed text is stored: "Rock " against
            // "Rock" counts as changed and gives back "Rock".
            if (this.txtAlbum.Text != (this.OriginalTags.Album ?? string.Empty))
            {
                tags.Album = this.txtAlbum.Text.Trim();
                changed = true;
            }

            if (this.txtArtist.Text != (this.OriginalTags.Artist ?? string.Empty))
            {
                tags.Artist = this.txtArtist.Text.Trim();
                changed = true;
            }

            if (this.txtGenre.Text != (this.OriginalTags.Genre ?? string.Empty))
            {
                tags.Genre = this.txtGenre.Text.Trim();
                changed = true;
            }

            // An empty box, or text that does not parse, leaves the year at 0. MaxLength 4 and the
            // key filter keep typed input at or below 9999, which fits a short.
            short year = 0;
            if (this.txtYear.Text.Trim().Length > 0)
            {
                short.TryParse(this.txtYear.Text.Trim(), out year);
            }

            short originalYear = this.OriginalTags.Year.HasValue ? this.OriginalTags.Year.Value : (short)0;
            // Clearing a year of 1999 gives tags.Year = 0 as the changed year.
            if (year != originalYear)
            {
                tags.Year = year;
                changed = true;
            }

            if (!changed)
            {
                return null;
            }

            return tags;
        }

        #endregion

        #region Event handlers

        private void txtYear_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and control keys such as Backspace get through.
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                string newName = this.txtName.Text.Trim();
                // With one track an empty name keeps the form open and puts the focus back on the
                // name.
                if (this.SelectedTracksCount == 1 && newName.Length == 0)
                {
                    this.txtName.Focus();
                    return;
                }

                // The name can count as changed only with one track; otherwise NewItemName stays
                // empty.
                this.ItemNameChanged = this.SelectedTracksCount == 1 && newName != this.ItemName;
                this.NewItemName = this.ItemNameChanged ? newName : string.Empty;
                this.Tags = this.GetChangedTags();

                // This ends ShowDialog with OK; an exception before this point leaves the form
                // open.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("42f156ef-cf1b-4e5b-ac0f-03ea871b89a7", ex);
            }
        }

        #endregion
    }
}
