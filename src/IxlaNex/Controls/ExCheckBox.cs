/*
 * A check box whose identity, customization, tool tip and settings storage are delegated to a
 * CustomizableControlWrapper, while it keeps the value conversion itself: pValue exposes Checked
 * as an object, and LoadSettings reads the stored value from the wrapper and turns it into
 * Checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A customizable check box whose state can be kept in the settings.
    /// </summary>
    public class ExCheckBox : CheckBox, ICustomizableControl, IExControl
    {
        private CustomizableControlWrapper Wrapper;

        /// <summary>
        /// The wrapper is built from this control before anything else, so the delegating members
        /// below work from construction on.
        /// </summary>
        public ExCheckBox()
        {
            this.Wrapper = new CustomizableControlWrapper(this);
        }

        /// <summary>
        /// Text and Enabled hide the base members with new and add a Refresh so the box redraws at
        /// once; a call through a Control reference reaches the base member and skips it.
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

        #region ICustomizableControl Members

        public string pClassName
        {
            get { return "Check Box"; }
        }

        public bool pCustomizable { get { return this.Wrapper.pCustomizable; } set { this.Wrapper.pCustomizable = value; } }

        public bool pEnableContextMenu
        {
            set { this.Wrapper.pEnableContextMenu = value; }
        }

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

        #endregion

        #region IExControl Members

        public object pValue
        {
            get { return this.Checked; }
            set
            {
                bool isChecked;
                // Only text that bool.TryParse reads as true or false is applied, e.g. "True" or
                // "false"; null or other text such as "1" leaves Checked as it was.
                if (value != null && bool.TryParse(value.ToString(), out isChecked))
                {
                    this.Checked = isChecked;
                }
            }
        }

        /// <summary>
        /// Designer metadata: the default value is edited as a string in the property grid, offered
        /// for data binding and not stored per language.
        /// </summary>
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
            try
            {
                object value = this.Wrapper.GetSettings();
                // Nothing stored: Checked keeps its current state.
                if (value == null)
                {
                    return;
                }

                // Convert.ToBoolean is looser than the pValue setter: a number counts as true when
                // nonzero, while text other than true or false throws FormatException, which the
                // catch logs and Checked stays unchanged.
                this.Checked = Convert.ToBoolean(value);
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("ab6dcfb7-0596-45d4-9ff0-5bf1205ef255", ex);
            }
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
    }
}
