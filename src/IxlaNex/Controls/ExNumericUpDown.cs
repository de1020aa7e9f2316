/*
 * A NumericUpDown of the IExControl family. Its ids, tooltip, default value and settings storage
 * go to an ExControlWrapper created in the constructor, while the value itself is read and written
 * through pValue. LoadSettings feeds whatever the wrapper returns into pValue, so a stored value
 * that is not a number is ignored and one out of range is clamped. ProcessDialogKey offers Tab to
 * TabKeyPressed subscribers before the normal focus move, so an in-place editor can take the key.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A numeric up-down of the control family; like ExTextBox it reports Tab (for in-place editing).
    /// </summary>
    public class ExNumericUpDown : NumericUpDown, IExControl
    {
        /// <summary>
        /// Subscribers get a fresh TabKeyPressedArgs for each Tab and set pProcessed to keep the
        /// key.
        /// </summary>
        public delegate void OnTabKeyPressedEventHandler(object sender, TabKeyPressedArgs args);
        public event OnTabKeyPressedEventHandler TabKeyPressed;

        private ExControlWrapper Wrapper;

        public ExNumericUpDown()
        {
            this.Wrapper = new ExControlWrapper(this);
        }

        #region IBaseControl Members

        public string pID { get { return this.Wrapper.pID; } set { this.Wrapper.pID = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string pUniqueID { get { return this.Wrapper.pUniqueID; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Form pParentForm { get { return this.Wrapper.pParentForm; } }

        public string pTooltipID { get; set; }

        public void SetToolTip(string caption)
        {
            this.Wrapper.SetToolTip(caption);
        }

        #endregion

        #region IExControl Members

        /// <summary>
        /// The value, kept between Minimum and Maximum.
        /// </summary>
        public object pValue
        {
            // Returns the decimal Value boxed as an object.
            get { return this.Value; }
            set
            {
                decimal number;
                // Any object whose ToString parses as a decimal in the current culture is
                // accepted; null or unparsable input leaves Value unchanged.
                if (value != null && decimal.TryParse(value.ToString(), out number))
                {
                    // Clamping avoids the exception NumericUpDown.Value throws outside
                    // Minimum..Maximum: with Minimum 0 and Maximum 100, "250" sets 100 and "-5"
                    // sets 0.
                    this.Value = Math.Max(this.Minimum, Math.Min(this.Maximum, number));
                }
            }
        }

        [Bindable(true)]
        [Localizable(false)]
        [TypeConverter(typeof(StringConverter))]
        public object pDefaultValue
        {
            get { return this.Wrapper.pDefaultValue; }
            set { this.Wrapper.pDefaultValue = value; }
        }

        public bool pSaveSettings { get { return this.Wrapper.pSaveSettings; } set { this.Wrapper.pSaveSettings = value; } }

        public bool pCanResetSettings { get { return this.Wrapper.pCanResetSettings; } set { this.Wrapper.pCanResetSettings = value; } }

        public void LoadSettings()
        {
            // Going through pValue rather than Value applies the same parse and clamp rules to
            // stored values.
            this.pValue = this.Wrapper.GetSettings();
        }

        public void SaveSettings()
        {
            this.Wrapper.SaveSettings();
        }

        public void SaveSettings(object value)
        {
            this.Wrapper.SaveSettings(value);
        }

        public void ResetSettings()
        {
            this.Wrapper.ResetSettings();
        }

        public object GetSettings(object defaultValue)
        {
            return this.Wrapper.GetSettings(defaultValue);
        }

        #endregion

        protected override bool ProcessDialogKey(Keys keyData)
        {
            try
            {
                // keyData must equal Keys.Tab exactly, so Shift+Tab and other keys go straight to
                // the base; a Tab with no subscriber does too.
                if (keyData == Keys.Tab && this.TabKeyPressed != null)
                {
                    TabKeyPressedArgs args = new TabKeyPressedArgs();
                    this.TabKeyPressed(this, args);
                    // Returning true marks the key as handled, so the base never moves the focus.
                    if (args.pProcessed)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from a handler is logged, and the key then falls through to the
                // normal handling.
                MusicManager.Logger.LogException("d7e3f727-67ee-4d81-a80f-28f923f7687f", ex);
            }

            return base.ProcessDialogKey(keyData);
        }
    }
}
