/*
 * A LinkLabel whose ids, parent form, customization and tooltip are handled by a
 * CustomizableControlWrapper. The wrapper is built in the constructor around this control. The
 * class also replaces the base LinkClicked event with one that carries only the sender.
 * OnLinkClicked raises the base event first and then the new one, so code holding the control as a
 * plain LinkLabel still gets the base event.
 */
using System.ComponentModel;
using System.Windows.Forms;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    /// <summary>
    /// A customizable link label.
    /// </summary>
    public class ExLinkLabel : LinkLabel, ICustomizableControl, IBaseControl
    {
        #region IBaseControl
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
        /// <summary>
        /// A fixed name for this kind of control, returned without going through the wrapper.
        /// </summary>
        public string pClassName
        {
            get { return "Link Label"; }
        }
        #endregion
        #region ICustomizableControl
        public bool pCustomizable
        {
            get { return Wrapper.pCustomizable; }
            set { Wrapper.pCustomizable = value; }
        }
        /// <summary>
        /// Write-only: the value goes straight to the wrapper and is not kept here.
        /// </summary>
        public bool pEnableContextMenu
        {
            set { Wrapper.pEnableContextMenu = value; }
        }
        /// <summary>
        /// Kept on the control itself, not in the wrapper.
        /// </summary>
        public string pTooltipID { get; set; }
        #endregion

        #region Events
        public delegate void LinkClikedEventHandler(object sender);

        /// <summary>
        /// A link of the label was clicked.
        /// </summary>
        public new event LinkClikedEventHandler LinkClicked;
        #endregion

        /// <summary>
        /// Set once in the constructor, so every member below can use it without a null check.
        /// </summary>
        private CustomizableControlWrapper Wrapper;

        public ExLinkLabel()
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

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            // Handlers of the base LinkLabel event run before handlers of the new event.
            base.OnLinkClicked(e);

            // With no subscriber the new event is simply not raised.
            if (LinkClicked != null)
            {
                LinkClicked(this);
            }
        }
    }
}
