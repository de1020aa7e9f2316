/*
 * Extends the WinForms text box with the settings and tooltip support shared by the program's
 * controls. Ids, defaults and persistence are delegated to an ExControlWrapper built for this box.
 * It can strip characters that are illegal in file names as the user types, lets Ctrl+A select
 * all, and lets a subscriber to TabKeyPressed take over the Tab key.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Exception = System.Exception;
using MusicManager.Classes;
using MusicManager.Extensions.System;

namespace IxlaNex.Controls
{
    public class ExTextBox : TextBox, IExControl
    {
        public delegate void OnTabKeyPressedEventHandler(object sender, TabKeyPressedArgs args);
        public event OnTabKeyPressedEventHandler TabKeyPressed;
        private readonly ExControlWrapper Wrapper;
        /// <summary>
        /// When true, every text change removes characters not allowed in file system names.
        /// </summary>
        private bool RemoveInvalidPathCharacters = false;

        internal bool pRemoveInvalidPathCharacters
        {
            get => this.RemoveInvalidPathCharacters;
            set => this.RemoveInvalidPathCharacters = value;
        }

        /// <summary>
        /// Hides rather than overrides Enabled, so the repaint runs only when the property is set
        /// through an ExTextBox reference.
        /// </summary>
        public new bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                this.Refresh();
            }
        }

        public override string Text
        {
            get => base.Text;
            set
            {
                // Repaints immediately after text is set from code.
                base.Text = value;
                this.Refresh();
            }
        }

        public string pID { get => this.Wrapper.pID; set => this.Wrapper.pID = value; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string pUniqueID => this.Wrapper.pUniqueID;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Form pParentForm => this.Wrapper.pParentForm;


        /// <summary>
        /// Values that are not strings are ignored, so setting a number leaves the text unchanged.
        /// </summary>
        public object pValue
        {
            get => this.Text;
            set
            {
                if (value is string)
                    this.Text = value.ToString();
            }
        }

        [Localizable(false)]
        [TypeConverter(typeof(StringConverter))]
        [Bindable(true)]
        public object pDefaultValue { get => this.Wrapper.pDefaultValue; set => this.Wrapper.pDefaultValue = value; }

        public bool pSaveSettings { get => this.Wrapper.pSaveSettings; set => this.Wrapper.pSaveSettings = value; }

        public bool pCanResetSettings { get => this.Wrapper.pCanResetSettings; set => this.Wrapper.pCanResetSettings = value; }

        public string pTooltipID { get; set; }

        public ExTextBox()
        {
            this.Wrapper = new ExControlWrapper(this);
            this.MouseDoubleClick += ExTextBox_MouseDoubleClick;
            this.TextChanged += ExTextBox_TextChanged;
        }

        public void LoadSettings()
        {
            try
            {
                object settings = this.Wrapper.GetSettings();
                // With no stored settings, the current text is left as it is.
                if (settings == null)
                    return;
                this.Text = settings.ToString();
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("058b599c-c129-413e-bf32-2627a3b8a331", ex);
            }
        }

        public void SaveSettings() => this.Wrapper.SaveSettings();

        public void ResetSettings() => this.Wrapper.ResetSettings();

        public object GetSettings(object defaultValue) => this.Wrapper.GetSettings(defaultValue);

        public void SaveSettings(object value) => this.Wrapper.SaveSettings(value);

        public void SetToolTip(string caption) => this.Wrapper.SetToolTip(caption);

        internal void MoveCaretToTheEnd() => this.Select(this.Text.Length, 0);

        private void ExTextBox_MouseDoubleClick(object sender, MouseEventArgs e) => this.SelectAll();

        private void ExTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (!this.RemoveInvalidPathCharacters)
                    return;

                string text = this.Text.RemoveIllegalFileSystemCharacters();
                if (this.Text.Trim() == text)    // spaces at the ends stay while the name is typed
                    return;
                // Setting Text raises TextChanged again, so this handler runs once more on the
                // cleaned text. The caret is moved to the end because replacing the text would
                // otherwise leave it at the start.
                this.Text = text;
                this.MoveCaretToTheEnd();
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("292c2117-4dd1-4ee2-89b2-22097898a833", ex);
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                // Ctrl+A selects all, then still falls through to the base handling.
                case Keys.A | Keys.Control:
                    this.SelectAll();
                    break;
                case Keys.Tab:
                    // A subscriber sets pProcessed to keep the key; returning true stops the base
                    // class from moving focus to the next control. Without a subscriber, or when
                    // pProcessed stays false, Tab is handled as usual.
                    if (this.TabKeyPressed != null)
                    {
                        TabKeyPressedArgs args = new TabKeyPressedArgs();
                        this.TabKeyPressed(this, args);
                        if (args.pProcessed)
                            return true;
                        break;
                    }
                    break;
            }
            return base.ProcessDialogKey(keyData);
        }
    }
}
