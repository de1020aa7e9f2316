/*
 * A combo box that delegates identity, customization, tool tip and settings storage to a
 * CustomizableControlWrapper and uses the selected index as its value; LoadSettings reads the
 * stored value from the wrapper and applies it through pValue, so the same range check guards both
 * paths.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A customizable combo box whose selected index can be kept in the settings.
    /// </summary>
    public class ExComboBox : ComboBox, ICustomizableControl, IExControl
    {
        private CustomizableControlWrapper Wrapper;

        public ExComboBox()
        {
            this.Wrapper = new CustomizableControlWrapper(this);
        }

        /// <summary>
        /// Hides base Enabled with new to add an immediate Refresh; calls through a Control
        /// reference skip it.
        /// </summary>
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
            get { return "Combo Box"; }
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

        /// <summary>
        /// The selected index (set only when it is in the list).
        /// </summary>
        public virtual object pValue
        {
            // -1 when nothing is selected.
            get { return this.SelectedIndex; }
            set
            {
                int index;
                // The range check keeps the SelectedIndex setter from throwing
                // ArgumentOutOfRangeException: with three items, "2" selects the third, "-1"
                // clears the selection, and "3", "-2" or non-numeric text are ignored.
                if (value != null && int.TryParse(value.ToString(), out index) && index >= -1 && index < this.Items.Count)
                {
                    this.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Designer metadata: edited as a string in the property grid, offered for binding and not
        /// stored per language.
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
                // Nothing stored leaves the selection as it is.
                if (value == null)
                {
                    return;
                }

                // Items must be in the list before this runs: a stored index at or beyond
                // Items.Count, e.g. 2 while the list is still empty, fails the pValue check and is
                // dropped without being logged.
                this.pValue = value;
            }
            catch (Exception ex)
            {
                // Only exceptions reach this log, not rejected values; one example is an exception
                // from a SelectedIndexChanged handler run by setting the new index.
                MusicManager.Logger.LogException("d15edd33-b31c-4ad6-b0f7-db972a534a5d", ex);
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
