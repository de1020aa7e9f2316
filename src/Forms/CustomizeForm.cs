/*
 * Edits the look of one control in a modal dialog. The constructor fills the layout combo with
 * every ImageLayout value and enables the text box only for control kinds that have their own
 * text. LoadCustomData then takes the stored customization from MusicManager.CustHelper's DB when
 * the control's unique id is there, or else reads the control's current text, colours, font and
 * layout. Each Change, Browse and Remove handler reads pCustomData into a local, changes it,
 * assigns it back and calls ShowCustomData to refresh the fields; a browsed image is only
 * remembered in pChosenImagePath. Within this form, only OK copies that image into the custom
 * images folder, loads it and passes the result, with pImageChanged, to ApplyCustomization.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using MusicManager.Classes;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Lets the user change the text, colours, font and background image of a customizable control.
    /// The choice is kept in the customization DB (MusicManager.CustHelper) under the control's unique id;
    /// Reset brings back the control's original look.
    /// </summary>
    internal class CustomizeForm : ExForm
    {
        #region Constants

        /// <summary>
        /// The first entry limits the open dialog to the listed image extensions; the second lets
        /// any file be picked, which is why btnBrowseImage_Click test-loads the choice before
        /// keeping it.
        /// </summary>
        private const string ImageFilter = "Images (*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.ico)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.ico|All files (*.*)|*.*";

        #endregion

        #region Members

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblText;
        private ExTextBox txtText;
        private ExLabel lblForeColor;
        /// <summary>
        /// Plain panels whose BackColor shows the colour being edited; ChangeColor reads them as
        /// the colour dialog's starting value.
        /// </summary>
        private Panel pnlForeColor;
        private ExButton btnForeColor;
        private ExLabel lblBackColor;
        private Panel pnlBackColor;
        private ExButton btnBackColor;
        private ExLabel lblFont;
        private ExTextBox txtFont;
        private ExButton btnFont;
        private ExLabel lblImage;
        private ExTextBox txtImage;
        private ExButton btnBrowseImage;
        private ExButton btnRemoveImage;
        private ExLabel lblImageLayout;
        private ExComboBox cmbImageLayout;
        private ExButton btnReset;
        private ExButton btnOK;
        private ExButton btnCancel;

        #endregion

        #region Properties

        /// <summary>The control being customized.</summary>
        internal Control pControl { get; private set; }

        /// <summary>The look being edited (applied on OK).</summary>
        internal CustomizationHelper.CustomData pCustomData { get; private set; }

        /// <summary>Whether the user chose another background image (or removed it).</summary>
        internal bool pImageChanged { get; private set; }

        /// <summary>The image file the user chose (copied among the custom images on OK).</summary>
        private string pChosenImagePath { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the form for a control.
        /// </summary>
        /// <param name="parentForm">The form of the control.</param>
        /// <param name="ctrl">The customizable control.</param>
        internal CustomizeForm(Form parentForm, Control ctrl)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                pControl = ctrl;
                // The enum values themselves, not their names, are added, so SelectedItem can be
                // assigned and cast back to ImageLayout in ShowCustomData, btnRemoveImage_Click
                // and btnOK_Click.
                foreach (ImageLayout layout in Enum.GetValues(typeof(ImageLayout)))
                {
                    cmbImageLayout.Items.Add(layout);
                }

                // Only a control implementing ICustomizableControl gets its class name in the
                // title; any other control keeps the plain "Customize" title.
                if (ctrl is ICustomizableControl)
                {
                    this.Text = "Customize " + ((ICustomizableControl)ctrl).pClassName;
                }
                // Both the label and the text box are disabled for other control kinds, and
                // btnOK_Click checks txtText.Enabled, so the edited text is written only for
                // controls that show one.
                txtText.Enabled = lblText.Enabled = HasOwnText(ctrl);

                // Must run after pControl is set and the combo is filled, since it reads the
                // control and selects an item of the combo.
                LoadCustomData();
            }
            catch (Exception ex)
            {
                Logger.LogException("d4e49852-cd63-4475-ae20-5486ee4214ab", ex);
            }
        }

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout of the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.lblText = new ExLabel();
            this.txtText = new ExTextBox();
            this.lblForeColor = new ExLabel();
            this.pnlForeColor = new Panel();
            this.btnForeColor = new ExButton();
            this.lblBackColor = new ExLabel();
            this.pnlBackColor = new Panel();
            this.btnBackColor = new ExButton();
            this.lblFont = new ExLabel();
            this.txtFont = new ExTextBox();
            this.btnFont = new ExButton();
            this.lblImage = new ExLabel();
            this.txtImage = new ExTextBox();
            this.btnBrowseImage = new ExButton();
            this.btnRemoveImage = new ExButton();
            this.lblImageLayout = new ExLabel();
            this.cmbImageLayout = new ExComboBox();
            this.btnReset = new ExButton();
            this.btnOK = new ExButton();
            this.btnCancel = new ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();

            // pnlMain
            this.pnlMain.Controls.AddRange(new Control[] {
                this.lblText, this.txtText,
                this.lblForeColor, this.pnlForeColor, this.btnForeColor,
                this.lblBackColor, this.pnlBackColor, this.btnBackColor,
                this.lblFont, this.txtFont, this.btnFont,
                this.lblImage, this.txtImage, this.btnBrowseImage, this.btnRemoveImage,
                this.lblImageLayout, this.cmbImageLayout,
                this.btnReset, this.btnOK, this.btnCancel });
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = false;
            this.pnlMain.pID = "pnlMain.CustomizeForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(394, 211);
            this.pnlMain.TabIndex = 0;

            // Text
            InitializeLabel(this.lblText, "lblText", "Text:", 12);
            this.txtText.Location = new Point(90, 9);
            this.txtText.Name = "txtText";
            this.txtText.pID = "txtText.pnlMain.CustomizeForm..";
            this.txtText.Size = new Size(292, 20);
            this.txtText.TabIndex = 0;

            // Fore color
            InitializeLabel(this.lblForeColor, "lblForeColor", "Text color:", 40);
            this.pnlForeColor.BorderStyle = BorderStyle.FixedSingle;
            this.pnlForeColor.Location = new Point(90, 37);
            this.pnlForeColor.Name = "pnlForeColor";
            this.pnlForeColor.Size = new Size(60, 20);
            InitializeButton(this.btnForeColor, "btnForeColor", "Change...", new Point(156, 35), 1);
            this.btnForeColor.Click += new EventHandler(this.btnForeColor_Click);

            // Back color
            InitializeLabel(this.lblBackColor, "lblBackColor", "Back color:", 68);
            this.pnlBackColor.BorderStyle = BorderStyle.FixedSingle;
            this.pnlBackColor.Location = new Point(90, 65);
            this.pnlBackColor.Name = "pnlBackColor";
            this.pnlBackColor.Size = new Size(60, 20);
            InitializeButton(this.btnBackColor, "btnBackColor", "Change...", new Point(156, 63), 2);
            this.btnBackColor.Click += new EventHandler(this.btnBackColor_Click);

            // Font
            InitializeLabel(this.lblFont, "lblFont", "Font:", 96);
            this.txtFont.Location = new Point(90, 93);
            this.txtFont.Name = "txtFont";
            this.txtFont.pID = "txtFont.pnlMain.CustomizeForm..";
            this.txtFont.ReadOnly = true;
            this.txtFont.Size = new Size(196, 20);
            this.txtFont.TabStop = false;
            InitializeButton(this.btnFont, "btnFont", "Change...", new Point(292, 91), 3);
            this.btnFont.Click += new EventHandler(this.btnFont_Click);

            // Image
            InitializeLabel(this.lblImage, "lblImage", "Image:", 124);
            this.txtImage.Location = new Point(90, 121);
            this.txtImage.Name = "txtImage";
            this.txtImage.pID = "txtImage.pnlMain.CustomizeForm..";
            this.txtImage.ReadOnly = true;
            this.txtImage.Size = new Size(132, 20);
            this.txtImage.TabStop = false;
            InitializeButton(this.btnBrowseImage, "btnBrowseImage", "Browse...", new Point(228, 119), 4);
            this.btnBrowseImage.Size = new Size(75, 23);
            this.btnBrowseImage.Click += new EventHandler(this.btnBrowseImage_Click);
            InitializeButton(this.btnRemoveImage, "btnRemoveImage", "Remove", new Point(307, 119), 5);
            this.btnRemoveImage.Size = new Size(75, 23);
            this.btnRemoveImage.Click += new EventHandler(this.btnRemoveImage_Click);

            // Image layout
            InitializeLabel(this.lblImageLayout, "lblImageLayout", "Image layout:", 152);
            this.cmbImageLayout.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbImageLayout.Location = new Point(90, 149);
            this.cmbImageLayout.Name = "cmbImageLayout";
            this.cmbImageLayout.pID = "cmbImageLayout.pnlMain.CustomizeForm..";
            this.cmbImageLayout.pSaveSettings = false;
            this.cmbImageLayout.Size = new Size(132, 21);
            this.cmbImageLayout.TabIndex = 6;

            // Buttons
            InitializeButton(this.btnReset, "btnReset", "Reset", new Point(9, 180), 7);
            this.btnReset.Click += new EventHandler(this.btnReset_Click);
            InitializeButton(this.btnOK, "btnOK", "OK", new Point(206, 180), 8);
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            InitializeButton(this.btnCancel, "btnCancel", "Cancel", new Point(292, 180), 9);
            this.btnCancel.DialogResult = DialogResult.Cancel;

            // CustomizeForm
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(394, 211);
            this.Controls.Add(this.pnlMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomizeForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Customize";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Places a label in the left column at the given y and builds its pID from its name in the
        /// same pattern as the other controls; these labels are not customizable themselves.
        /// </summary>
        private void InitializeLabel(ExLabel label, string name, string text, int y)
        {
            label.AutoSize = true;
            label.Location = new Point(9, y);
            label.Name = name;
            label.pCustomizable = false;
            label.pID = name + ".pnlMain.CustomizeForm..";
            label.Text = text;
        }

        /// <summary>
        /// Every button gets the 90x23 size here; the caller resizes Browse and Remove to 75 wide
        /// afterwards.
        /// </summary>
        private void InitializeButton(ExButton button, string name, string text, Point location, int tabIndex)
        {
            button.Location = location;
            button.Name = name;
            button.pCustomizable = false;
            button.pID = name + ".pnlMain.CustomizeForm..";
            button.Size = new Size(90, 23);
            button.TabIndex = tabIndex;
            button.Text = text;
            button.UseVisualStyleBackColor = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Whether the control shows a text of its own (a list or a panel has none to customize).
        /// </summary>
        internal static bool HasOwnText(Control ctrl)
        {
            // Only these kinds count; a TextBox, for example, matches none of them and returns
            // false, so its contents are not offered as editable text.
            return ctrl is ButtonBase || ctrl is Label || ctrl is Form || ctrl is TabPage || ctrl is GroupBox;
        }

        /// <summary>
        /// Reads the control's look: its customization if it has one, else what it shows now.
        /// </summary>
        private void LoadCustomData()
        {
            try
            {
                CustomizationHelper helper = MusicManager.CustHelper;
                CustomizationHelper.CustomData data = new CustomizationHelper.CustomData();

                // A control without ICustomizableControl has no id, so it always takes the branch
                // that reads its current look.
                string uniqueID = (pControl is ICustomizableControl) ? ((ICustomizableControl)pControl).pUniqueID : null;
                if (uniqueID != null && helper.pCustomizationDB.ContainsKey(uniqueID))
                {
                    // A stored customization takes precedence over whatever the control shows now.
                    data = helper.pCustomizationDB[uniqueID].CustData;
                }
                else
                {
                    data.Text = pControl.Text;
                    helper.SetColor(ref data.ForeColor, pControl.ForeColor);
                    helper.SetColor(ref data.BackColor, pControl.BackColor);
                    helper.SetFont(ref data, pControl.Font);
                    // An uncustomized control starts with no custom image, whatever background
                    // image it may show; only its layout is carried over.
                    data.ImageImp.Path = String.Empty;
                    data.ImageImp.Layout = pControl.BackgroundImageLayout;
                }

                pCustomData = data;
                // Reloading discards any image browsed or removed earlier in this dialog, which is
                // how Reset also drops a pending choice.
                pImageChanged = false;
                pChosenImagePath = null;
                ShowCustomData();
            }
            catch (Exception ex)
            {
                Logger.LogException("57b1ba96-b389-4274-98dd-8460181864a9", ex);
            }
        }

        /// <summary>
        /// Shows the look being edited.
        /// </summary>
        private void ShowCustomData()
        {
            try
            {
                CustomizationHelper helper = MusicManager.CustHelper;
                CustomizationHelper.CustomData data = pCustomData;

                txtText.Text = data.Text ?? String.Empty;
                pnlForeColor.BackColor = helper.GetColor(data.ForeColor);
                pnlBackColor.BackColor = helper.GetColor(data.BackColor);

                Font font = helper.GetFont(data);
                // For example, Arial at 9.75 pt bold shows as "Arial, 9.75 pt Bold"; no font
                // leaves the field empty.
                txtFont.Text = (font == null) ? String.Empty : String.Format("{0}, {1} pt {2}", font.Name, font.SizeInPoints, font.Style);

                // A browsed image that is not yet applied takes precedence over the stored one, so
                // the field shows the pending choice before OK.
                string imagePath = pChosenImagePath ?? data.ImageImp.Path;
                txtImage.Text = String.IsNullOrEmpty(imagePath) ? String.Empty : Path.GetFileName(imagePath);
                // Remove is enabled only when there is an image path, pending or stored.
                btnRemoveImage.Enabled = !String.IsNullOrEmpty(imagePath);
                cmbImageLayout.SelectedItem = data.ImageImp.Layout;
            }
            catch (Exception ex)
            {
                Logger.LogException("b97ff6c8-9037-425f-af5d-3616fbdf3e37", ex);
            }
        }

        /// <summary>
        /// Asks for the text colour or the back colour, starting from the one being edited.
        /// </summary>
        /// <param name="foreColor">The text colour (else the back colour).</param>
        private void ChangeColor(bool foreColor)
        {
            try
            {
                using (ColorDialog dlg = new ColorDialog())
                {
                    // The dialog starts from the swatch, which ShowCustomData keeps in step with
                    // pCustomData.
                    dlg.Color = foreColor ? pnlForeColor.BackColor : pnlBackColor.BackColor;
                    dlg.FullOpen = true;
                    // Cancelling leaves pCustomData untouched.
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    CustomizationHelper.CustomData data = pCustomData;
                    if (foreColor)
                    {
                        MusicManager.CustHelper.SetColor(ref data.ForeColor, dlg.Color);
                    }
                    else
                    {
                        MusicManager.CustHelper.SetColor(ref data.BackColor, dlg.Color);
                    }
                    // The change only reaches pCustomData and the swatches here; the control
                    // itself changes only on OK.
                    pCustomData = data;
                    ShowCustomData();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("03f540a9-214b-468e-96b8-f552d87889f1", ex);
            }
        }

        /// <summary>
        /// Copies a chosen image among the custom images (under a new name, so that several controls
        /// can use images of the same name) and returns its path there.
        /// </summary>
        /// <param name="sourcePath">The image the user chose.</param>
        internal static string CopyToCustomImages(string sourcePath)
        {
            try
            {
                // A missing source gives an empty path, the same value a failed copy returns.
                if (String.IsNullOrEmpty(sourcePath))
                {
                    return String.Empty;
                }

                string folder = Paths.AppDataCustomImages;
                // A file that already sits directly in the custom images folder is used where it
                // is, so picking it again makes no second copy; full paths are compared without a
                // trailing separator and ignoring case.
                if (String.Equals(Path.GetDirectoryName(Path.GetFullPath(sourcePath)).TrimEnd(Path.DirectorySeparatorChar),
                                  Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.CurrentCultureIgnoreCase))
                {
                    return sourcePath;
                }

                Helper.EnsureDirectoryExists(folder);
                // A new GUID name with the lower-cased extension means two files both called
                // logo.PNG end up as distinct <guid>.png files; overwrite is false, so an existing
                // file would make the copy throw instead of being replaced.
                string destination = Path.Combine(folder, Guid.NewGuid().ToString() + Path.GetExtension(sourcePath).ToLower());
                File.Copy(sourcePath, destination, false);
                return destination;
            }
            catch (Exception ex)
            {
                Logger.LogException("43a1f7f7-9785-44d6-8cf1-a291c715b61c", ex);
            }
            // After a logged error this empty path reaches btnOK_Click, whose LoadImage call then
            // fails on it and gives null, so an empty size is stored.
            return String.Empty;
        }

        /// <summary>
        /// Loads an image file (an icon as a bitmap), without keeping the file locked.
        /// </summary>
        internal static Image LoadImage(string path)
        {
            try
            {
                // An extension containing "ico", such as ".ico", is read as an icon and turned
                // into a bitmap.
                if (Path.GetExtension(path).ToLower().Contains("ico"))
                {
                    using (Icon icon = new Icon(path))
                    {
                        return icon.ToBitmap();
                    }
                }
                // The pixels are copied into a new Bitmap and the FromFile image is disposed,
                // since FromFile keeps the file locked for as long as its image lives.
                using (Image image = Image.FromFile(path))
                {
                    return new Bitmap(image);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e9ca2405-5549-4278-b57f-e980e12c10ac", ex);
            }
            // Any failure gives null, which btnBrowseImage_Click uses to refuse a file that cannot
            // be shown.
            return null;
        }

        #endregion

        #region Event Handlers

        private void btnForeColor_Click(object sender, EventArgs e)
        {
            ChangeColor(true);
        }

        private void btnBackColor_Click(object sender, EventArgs e)
        {
            ChangeColor(false);
        }

        private void btnFont_Click(object sender, EventArgs e)
        {
            try
            {
                using (FontDialog dlg = new FontDialog())
                {
                    // The dialog starts at the edited font when there is one, otherwise at
                    // FontDialog's default.
                    Font current = MusicManager.CustHelper.GetFont(pCustomData);
                    if (current != null)
                    {
                        dlg.Font = current;
                    }
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    CustomizationHelper.CustomData data = pCustomData;
                    MusicManager.CustHelper.SetFont(ref data, dlg.Font);
                    pCustomData = data;
                    ShowCustomData();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("22f2ad18-65f4-40a7-bf57-bfac5f07b947", ex);
            }
        }

        private void btnBrowseImage_Click(object sender, EventArgs e)
        {
            try
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = ImageFilter;
                    dlg.CheckFileExists = true;
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    // The file is test-loaded here so that a non-image is refused now rather than
                    // on OK.
                    if (LoadImage(dlg.FileName) == null)
                    {
                        CustomMessageBox.Show("The file is not an image that Music Manager can show.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Only the path is remembered; copying waits for OK, so Cancel leaves nothing
                    // in the custom images folder.
                    pChosenImagePath = dlg.FileName;
                    pImageChanged = true;
                    ShowCustomData();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c1a747a7-81a8-4dee-9472-60bcaf1b441a", ex);
            }
        }

        private void btnRemoveImage_Click(object sender, EventArgs e)
        {
            try
            {
                CustomizationHelper.CustomData data = pCustomData;
                // A fresh ImageImpl drops the stored image along with any loaded or resized
                // images, while the selected layout is kept, or Tile if nothing is selected.
                data.ImageImp = new CustomizationHelper.ImageImpl();
                data.ImageImp.Path = String.Empty;
                data.ImageImp.Layout = (cmbImageLayout.SelectedItem is ImageLayout) ? (ImageLayout)cmbImageLayout.SelectedItem : ImageLayout.Tile;
                pCustomData = data;
                // Clearing the pending choice too means Browse followed by Remove ends with no
                // image.
                pChosenImagePath = null;
                pImageChanged = true;
                ShowCustomData();
            }
            catch (Exception ex)
            {
                Logger.LogException("8541cbf8-b370-4e75-a506-bdb6977087df", ex);
            }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            try
            {
                // ResetCustomization runs at once rather than on OK, and the dialog then reloads
                // from the DB or the control to show the result; Cancel does not undo it.
                MusicManager.CustHelper.ResetCustomization(pControl);
                LoadCustomData();
            }
            catch (Exception ex)
            {
                Logger.LogException("33b907de-641e-427f-83ee-e7640823a83c", ex);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                CustomizationHelper.CustomData data = pCustomData;
                // Text is taken only for controls that have one, so for other kinds the loaded
                // Text passes through unchanged.
                if (txtText.Enabled)
                {
                    data.Text = txtText.Text;
                }
                // The combo is read only here, so changing the layout alone is enough to apply it.
                if (cmbImageLayout.SelectedItem is ImageLayout)
                {
                    data.ImageImp.Layout = (ImageLayout)cmbImageLayout.SelectedItem;
                }
                // A pending image is copied, loaded and its size recorded, and both resized images
                // are cleared so nothing sized from the old image remains.
                if (pChosenImagePath != null)
                {
                    data.ImageImp.Path = CopyToCustomImages(pChosenImagePath);
                    data.ImageImp.OriginalImage = LoadImage(data.ImageImp.Path);
                    data.ImageImp.Size = (data.ImageImp.OriginalImage == null) ? Size.Empty : data.ImageImp.OriginalImage.Size;
                    data.ImageImp.ResizedImageWithScrollBar = null;
                    data.ImageImp.ResizedImageWithoutScrollBar = null;
                }
                pCustomData = data;

                // pImageChanged tells ApplyCustomization whether the image was browsed or removed
                // in this dialog.
                MusicManager.CustHelper.ApplyCustomization(pControl, data, pImageChanged);
                pControl.Refresh();

                // btnOK has no DialogResult of its own, so the result is set and the form closed
                // here; an exception before this point leaves the dialog open.
                this.DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("fac97670-2f2e-4334-98ad-e00c7e936ba2", ex);
            }
        }

        #endregion
    }
}
