/*
 * A button that hands its identity, customization and tool tip members to a
 * CustomizableControlWrapper built in its constructor, keeping only its text logic itself:
 * RestoreCustomText sets the text from the user's customization or from a fallback.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MusicManager;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A customizable button whose text may come from the user's customization.
    /// </summary>
    public class ExButton : Button, ICustomizableControl, IBaseControl
    {
        #region IBaseControl
        /// <summary>
        /// Hides Control.Enabled with new, so only calls made through an ExButton reference get the
        /// extra Refresh that redraws the button at once; calls through a Control or Button
        /// reference skip it.
        /// </summary>
        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                Refresh();
            }
        }
        public string pID
        {
            get { return Wrapper.pID; }
            set { Wrapper.pID = value; }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string pUniqueID
        {
            get { return Wrapper.pUniqueID; }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Form pParentForm
        {
            get { return Wrapper.pParentForm; }
        }
        public string pClassName
        {
            get { return "Button"; }
        }
        #endregion
        #region ICustomizableControl
        public bool pCustomizable
        {
            get { return Wrapper.pCustomizable; }
            set { Wrapper.pCustomizable = value; }
        }
        /// <summary>
        /// Set-only: the wrapper's value can be written but not read back through the button.
        /// </summary>
        public bool pEnableContextMenu
        {
            set { Wrapper.pEnableContextMenu = value; }
        }
        public string pTooltipID { get; set; }
        #endregion

        /// <summary>
        /// Assigned only in the constructor, so every property delegating to it is usable from
        /// construction on.
        /// </summary>
        private CustomizableControlWrapper Wrapper;

        public ExButton()
        {
            Wrapper = new CustomizableControlWrapper(this);
        }

        /// <summary>
        /// Puts back the text the user gave the button through customization, else defaultText.
        /// </summary>
        internal void RestoreCustomText(string defaultText)
        {
            try
            {
                string customText = MusicManager.MusicManager.CustHelper.GetCustomText(this);
                // An empty or null customization counts as none, and the exception path below also
                // falls back, so Text is set either way.
                Text = string.IsNullOrEmpty(customText) ? defaultText : customText;
            }
            catch (Exception ex)
            {
                Logger.LogException("573aee18-0f69-484c-94f0-1ae7b6edcbd7", ex);
                Text = defaultText;
            }
        }

        public void ApplyCustomization()
        {
            Wrapper.ApplyCustomization();
        }

        public void ResetCustomization()
        {
            Wrapper.ResetCustomization();
        }
        public void ShowCustomizationForm()
        {
            Wrapper.ShowCustomizationForm();
        }
        public void SetToolTip(string caption)
        {
            Wrapper.SetToolTip(caption);
        }
    }
}
