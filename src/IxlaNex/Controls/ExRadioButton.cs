/*
 * A radio button that joins the customization and settings scheme by handing most
 * ICustomizableControl members to a CustomizableControlWrapper built around it in the constructor.
 * Its own logic maps stored values onto Checked: pValue parses the value's string form as a
 * boolean, and LoadSettings converts the saved object with Convert.ToBoolean. Text and Enabled are
 * hidden by versions that refresh the control after each set.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    public class ExRadioButton : RadioButton, ICustomizableControl
    {
        public ExRadioButton()
        {
            this.Wrapper = new CustomizableControlWrapper(this);
        }

        private CustomizableControlWrapper Wrapper;

        /// <summary>
        /// Declared with new rather than override, so the refresh only happens when the property is
        /// set through an ExRadioButton reference, not through a RadioButton or Control reference.
        /// </summary>
        public new string Text
        {
            get { return base.Text; }
            set { base.Text = value; this.Refresh(); }
        }

        public new bool Enabled
        {
            get { return base.Enabled; }
            set { base.Enabled = value; this.Refresh(); }
        }

        #region ICustomizableControl Members

        public string pClassName
        {
            get { return "Radio Button"; }
        }

        public bool pCustomizable { get { return this.Wrapper.pCustomizable; } set { this.Wrapper.pCustomizable = value; } }

        /// <summary>
        /// Write-only; the wrapper keeps the state.
        /// </summary>
        public bool pEnableContextMenu
        {
            set { this.Wrapper.pEnableContextMenu = value; }
        }

        public string pID { get { return this.Wrapper.pID; } set { this.Wrapper.pID = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string pUniqueID { get { return this.Wrapper.pUniqueID; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Form pParentForm { get { return this.Wrapper.pParentForm; } }

        public object pValue
        {
            get { return this.Checked; }
            set
            {
                if (value == null)
                    return;
                bool tempB;
                // Strings such as "True" or "false" parse; values like "1" or "yes" fail and leave
                // Checked unchanged.
                if (Boolean.TryParse(value.ToString(), out tempB))
                    this.Checked = tempB;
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

        /// <summary>
        /// Kept on this control only, not passed to the wrapper.
        /// </summary>
        public string pTooltipID { get; set; }

        public void ApplyCustomization()
        {
            this.Wrapper.ApplyCustomization();
        }

        public void ResetCustomization()
        {
            this.Wrapper.ResetCustomization();
        }

        public void ShowCustomizationForm()
        {
            this.Wrapper.ShowCustomizationForm();
        }

        public void LoadSettings()
        {
            try
            {
                object valueObj = this.Wrapper.GetSettings();
                //if value is 'null' for some reason the rest of 
                //settings in the control that's before this 
                //control in the list may not 
                //load which will ultimately result in a fatal error
                //and may even sABOTAGE the whole application process
                if (valueObj == null)
                    return;
                // A numeric value becomes true when nonzero; a string other than "True" or "False"
                // throws, is logged below, and leaves Checked unchanged.
                this.Checked = (System.Convert.ToBoolean(valueObj));
            }
            catch (Exception exc)
            {
                MusicManager.Logger.LogException("66b4264f-c41a-4b47-a956-619c7f582608",
                    exc);
            }
        }

        public void SaveSettings()
        {
            this.Wrapper.SaveSettings();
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

        #region ICustomizableControl Members


        public void SaveSettings(object value)
        {
            this.Wrapper.SaveSettings(value);
        }

        #endregion

        #region ICustomizableControl Members

        public void SetToolTip(string caption)
        {
            this.Wrapper.SetToolTip(caption);
        }

        #endregion
    }

}
