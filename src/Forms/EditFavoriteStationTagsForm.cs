/*
 * Dialog that loads a set of ID3 tags into three text boxes and a year spinner, then writes the
 * trimmed entries back on OK and closes with DialogResult.OK. The constructor fills the controls
 * from the tags it is given, or from an empty set when it is given none. The caller reads the
 * outcome through pTags after ShowDialog returns. Cancel and Escape close the dialog through the
 * designer-set DialogResult and leave the stored tags untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.BackgroundWorkers;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Edits the tags (artist, album, genre, year) that the tracks ripped from a favorite station are given.
    /// </summary>
    internal class EditFavoriteStationTagsForm : ExForm
    {
        #region Designer

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblArtist;
        private ExTextBox txtArtist;
        private ExLabel lblAlbum;
        private ExTextBox txtAlbum;
        private ExLabel lblGenre;
        private ExTextBox txtGenre;
        private ExLabel lblYear;
        /// <summary>
        /// The year spinner only accepts 0 to 9999, and 0 means no year in both the constructor and
        /// btnOK_Click.
        /// </summary>
        private ExNumericUpDown nudYear;
        private ExButton btnOK;
        private ExButton btnCancel;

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
            this.lblArtist = new ExLabel();
            this.txtArtist = new ExTextBox();
            this.lblAlbum = new ExLabel();
            this.txtAlbum = new ExTextBox();
            this.lblGenre = new ExLabel();
            this.txtGenre = new ExTextBox();
            this.lblYear = new ExLabel();
            this.nudYear = new ExNumericUpDown();
            this.btnOK = new ExButton();
            this.btnCancel = new ExButton();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudYear)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.BackColor = Color.FromArgb(240, 241, 245);
            this.pnlMain.Controls.Add(this.lblArtist);
            this.pnlMain.Controls.Add(this.txtArtist);
            this.pnlMain.Controls.Add(this.lblAlbum);
            this.pnlMain.Controls.Add(this.txtAlbum);
            this.pnlMain.Controls.Add(this.lblGenre);
            this.pnlMain.Controls.Add(this.txtGenre);
            this.pnlMain.Controls.Add(this.lblYear);
            this.pnlMain.Controls.Add(this.nudYear);
            this.pnlMain.Controls.Add(this.btnOK);
            this.pnlMain.Controls.Add(this.btnCancel);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.EditFavoriteStationTagsForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(254, 201);
            this.pnlMain.TabIndex = 0;
            // 
            // lblArtist
            // 
            this.lblArtist.AutoSize = true;
            this.lblArtist.Location = new Point(3, 3);
            this.lblArtist.Name = "lblArtist";
            this.lblArtist.pCustomizable = true;
            this.lblArtist.pID = "lblArtist.pnlMain.EditFavoriteStationTagsForm..";
            this.lblArtist.pTooltipID = null;
            this.lblArtist.Size = new Size(30, 13);
            this.lblArtist.TabIndex = 10;
            this.lblArtist.Text = "Artist";
            // 
            // txtArtist
            // 
            this.txtArtist.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtArtist.Location = new Point(6, 19);
            this.txtArtist.Name = "txtArtist";
            this.txtArtist.pCanResetSettings = false;
            this.txtArtist.pDefaultValue = "";
            this.txtArtist.pID = "txtArtist.pnlMain.EditFavoriteStationTagsForm..";
            this.txtArtist.pSaveSettings = false;
            this.txtArtist.pTooltipID = null;
            this.txtArtist.pValue = "";
            this.txtArtist.Size = new Size(241, 20);
            this.txtArtist.TabIndex = 0;
            // 
            // lblAlbum
            // 
            this.lblAlbum.AutoSize = true;
            this.lblAlbum.Location = new Point(3, 45);
            this.lblAlbum.Name = "lblAlbum";
            this.lblAlbum.pCustomizable = true;
            this.lblAlbum.pID = "lblAlbum.pnlMain.EditFavoriteStationTagsForm..";
            this.lblAlbum.pTooltipID = null;
            this.lblAlbum.Size = new Size(36, 13);
            this.lblAlbum.TabIndex = 11;
            this.lblAlbum.Text = "Album";
            // 
            // txtAlbum
            // 
            this.txtAlbum.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtAlbum.Location = new Point(6, 61);
            this.txtAlbum.Name = "txtAlbum";
            this.txtAlbum.pCanResetSettings = false;
            this.txtAlbum.pDefaultValue = "";
            this.txtAlbum.pID = "txtAlbum.pnlMain.EditFavoriteStationTagsForm..";
            this.txtAlbum.pSaveSettings = false;
            this.txtAlbum.pTooltipID = null;
            this.txtAlbum.pValue = "";
            this.txtAlbum.Size = new Size(241, 20);
            this.txtAlbum.TabIndex = 1;
            // 
            // lblGenre
            // 
            this.lblGenre.AutoSize = true;
            this.lblGenre.Location = new Point(3, 87);
            this.lblGenre.Name = "lblGenre";
            this.lblGenre.pCustomizable = true;
            this.lblGenre.pID = "lblGenre.pnlMain.EditFavoriteStationTagsForm..";
            this.lblGenre.pTooltipID = null;
            this.lblGenre.Size = new Size(36, 13);
            this.lblGenre.TabIndex = 12;
            this.lblGenre.Text = "Genre";
            // 
            // txtGenre
            // 
            this.txtGenre.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtGenre.Location = new Point(6, 103);
            this.txtGenre.Name = "txtGenre";
            this.txtGenre.pCanResetSettings = false;
            this.txtGenre.pDefaultValue = "";
            this.txtGenre.pID = "txtGenre.pnlMain.EditFavoriteStationTagsForm..";
            this.txtGenre.pSaveSettings = false;
            this.txtGenre.pTooltipID = null;
            this.txtGenre.pValue = "";
            this.txtGenre.Size = new Size(241, 20);
            this.txtGenre.TabIndex = 2;
            // 
            // lblYear
            // 
            this.lblYear.AutoSize = true;
            this.lblYear.Location = new Point(3, 129);
            this.lblYear.Name = "lblYear";
            this.lblYear.pCustomizable = true;
            this.lblYear.pID = "lblYear.pnlMain.EditFavoriteStationTagsForm..";
            this.lblYear.pTooltipID = null;
            this.lblYear.Size = new Size(29, 13);
            this.lblYear.TabIndex = 13;
            this.lblYear.Text = "Year";
            // 
            // nudYear
            // 
            this.nudYear.Location = new Point(6, 145);
            this.nudYear.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.nudYear.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
            this.nudYear.Name = "nudYear";
            this.nudYear.pCanResetSettings = false;
            this.nudYear.pID = "nudYear.pnlMain.EditFavoriteStationTagsForm..";
            this.nudYear.pSaveSettings = false;
            this.nudYear.pTooltipID = null;
            this.nudYear.Size = new Size(80, 20);
            this.nudYear.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnOK.Location = new Point(18, 174);
            this.btnOK.Name = "btnOK";
            this.btnOK.pCustomizable = true;
            this.btnOK.pEnableContextMenu = true;
            this.btnOK.pID = "btnOK.pnlMain.EditFavoriteStationTagsForm..";
            this.btnOK.pTooltipID = null;
            this.btnOK.Size = new Size(95, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(141, 174);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pEnableContextMenu = true;
            this.btnCancel.pID = "btnCancel.pnlMain.EditFavoriteStationTagsForm..";
            this.btnCancel.pTooltipID = null;
            this.btnCancel.Size = new Size(95, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // EditFavoriteStationTagsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(254, 201);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditFavoriteStationTagsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Station Tags";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudYear)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The constructor sets this and btnOK_Click replaces it. pTags returns it whether or not
        /// OK was pressed, so after Cancel it still holds the tags that were passed in, or the new
        /// empty set.
        /// </summary>
        private ID3Base.ID3Tags Tags;

        #endregion

        #region Properties

        /// <summary>
        /// The tags as the user left them (after OK)
        /// </summary>
        internal ID3Base.ID3Tags? pTags { get { return this.Tags; } }

        #endregion

        #region Constructors

        /// <summary>
        /// parentForm may be null. In that case the icon is left as it is and ExForm shows the
        /// dialog without an owner.
        /// </summary>
        internal EditFavoriteStationTagsForm(Form parentForm, ID3Base.ID3Tags? tags)
            : base(parentForm)
        {
            try
            {
                this.InitializeComponent();

                if (parentForm != null)
                    this.Icon = parentForm.Icon;

                this.Tags = tags ?? new ID3Base.ID3Tags();

                this.txtArtist.Text = this.Tags.Artist ?? string.Empty;
                this.txtAlbum.Text = this.Tags.Album ?? string.Empty;
                this.txtGenre.Text = this.Tags.Genre ?? string.Empty;
                // A missing or negative year shows as 0. For example, a year of -5 becomes 0 here,
                // and pressing OK then stores null.
                this.nudYear.Value = this.Tags.Year.HasValue ? Math.Max(this.Tags.Year.Value, (short)0) : 0;
            }
            catch (Exception ex)
            {
                Logger.LogException("42fed271-f8a1-4ac6-8c3b-371ad0906478", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                ID3Base.ID3Tags tags = this.Tags;
                // Trim turns an entry made only of spaces into an empty string, not null.
                tags.Artist = this.txtArtist.Text.Trim();
                tags.Album = this.txtAlbum.Text.Trim();
                tags.Genre = this.txtGenre.Text.Trim();
                tags.Year = this.nudYear.Value > 0 ? (short?)this.nudYear.Value : null;
                this.Tags = tags;

                // The OK button has no DialogResult from the designer, so this line is what closes
                // the dialog. If an earlier line throws, the exception is logged and the dialog
                // stays open.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Logger.LogException("cfd49af2-cc8a-4e30-bb3b-a01f754b6864", ex);
            }
        }

        #endregion
    }
}
