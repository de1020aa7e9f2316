/*
 * A WinForms group box that hands its id, customization, context-menu and tooltip members to a
 * CustomizableControlWrapper built in its constructor, and reports the fixed class name "Group
 * Box". Enabled is redeclared so that each change also repaints the control at once.
 */
using System.Windows.Forms;
using System.ComponentModel;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    public class ExGroupBox : GroupBox, ICustomizableControl, IBaseControl
    {
        #region IBaseControl
        /// <summary>
        /// Hides the base Enabled so that setting it through this type also calls Refresh; a set
        /// made through a GroupBox or Control reference skips the repaint.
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
        /// <summary>
        /// Read-only and taken from the wrapper, so it is hidden from the property grid and not
        /// written into designer code.
        /// </summary>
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
            get { return "Group Box"; }
        }
        #endregion
        #region ICustomizableControl
        public bool pCustomizable
        {
            get { return Wrapper.pCustomizable; }
            set { Wrapper.pCustomizable = value; }
        }
        /// <summary>
        /// Write-only; the value is passed straight to the wrapper.
        /// </summary>
        public bool pEnableContextMenu
        {
            set { Wrapper.pEnableContextMenu = value; }
        }
        /// <summary>
        /// Kept on the control itself, unlike the other members, which live in the wrapper.
        /// </summary>
        public string pTooltipID { get; set; }
        #endregion

        /// <summary>
        /// Built in the constructor; every wrapper-backed member and method depends on it.
        /// </summary>
        private CustomizableControlWrapper Wrapper;

        public ExGroupBox()
        {
            Wrapper = new CustomizableControlWrapper(this);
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
