/*
 * Holds, for one control, the data IBaseControl asks for: a designer id, a unique id that falls
 * back to the control's name, the form the control sits on, and a tooltip. When the control's
 * handle is created, its tooltip id is looked up in the ToolTips resources, and any caption found
 * is set on a ToolTip shared by all wrappers. Clone copies the wrapped control's look, layout and
 * ids onto another control.
 */
using System;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Classes
{
    /// <summary>
    /// Carries what IBaseControl asks of a control: its designer id, the unique id that keys
    /// its settings and customization, the form it sits on and its tooltip.
    /// </summary>
    internal class BaseControlWrapper
    {
        #region Fields

        /// <summary>
        /// Static and created on the first SetToolTip, so every wrapped control uses the same
        /// ToolTip component.
        /// </summary>
        private static ToolTip SharedToolTip;

        private string ID = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// A null ctrl does not throw here: Ctrl is set to null, the failing event subscription is
        /// logged, and the constructor returns.
        /// </summary>
        internal BaseControlWrapper(Control ctrl)
        {
            try
            {
                Ctrl = ctrl;
                Ctrl.HandleCreated += new EventHandler(Ctrl_HandleCreated);
            }
            catch (Exception Ex)
            {
                Logger.LogException("79590a54-23b2-42a7-b938-cd406e5a8f2f", Ex);
            }
        }

        #endregion

        #region Properties

        protected Control Ctrl { get; private set; }

        internal string pID
        {
            get { return ID; }
            // Null becomes empty, so pUniqueID then falls back to the control's name.
            set { ID = value ?? string.Empty; }
        }

        /// <summary>
        /// The designer id when there is one, else the control's name (dynamic controls get unique names).
        /// </summary>
        internal string pUniqueID
        {
            get { return string.IsNullOrEmpty(ID) ? Ctrl.Name : ID; }
        }

        internal Form pParentForm
        {
            get { return Ctrl.FindForm(); }
        }

        #endregion

        #region Methods

        internal void SetToolTip(string caption)
        {
            try
            {
                if (SharedToolTip == null)
                {
                    SharedToolTip = new ToolTip();
                    // A tip stays up 30 s, appears after 500 ms, and reappears after 100 ms when
                    // moving between controls; ShowAlways shows it even when the form is not
                    // active.
                    SharedToolTip.AutoPopDelay = 30000;
                    SharedToolTip.InitialDelay = 500;
                    SharedToolTip.ReshowDelay = 100;
                    SharedToolTip.ShowAlways = true;
                }

                SharedToolTip.SetToolTip(Ctrl, caption);
            }
            catch (Exception Ex)
            {
                Logger.LogException("9257a5a0-ca66-499a-bd44-ff34df904f6e", Ex);
            }
        }

        /// <summary>
        /// Copies the look, place and ids of the wrapped control to ctrlTo.
        /// </summary>
        internal virtual Control Clone(Control ctrlTo)
        {
            try
            {
                ctrlTo.Name = Ctrl.Name;
                ctrlTo.Text = Ctrl.Text;
                ctrlTo.Font = Ctrl.Font;
                ctrlTo.ForeColor = Ctrl.ForeColor;
                ctrlTo.BackColor = Ctrl.BackColor;
                ctrlTo.BackgroundImage = Ctrl.BackgroundImage;
                ctrlTo.BackgroundImageLayout = Ctrl.BackgroundImageLayout;
                ctrlTo.Bounds = Ctrl.Bounds;
                ctrlTo.Anchor = Ctrl.Anchor;
                ctrlTo.Dock = Ctrl.Dock;
                ctrlTo.Margin = Ctrl.Margin;
                ctrlTo.Padding = Ctrl.Padding;
                ctrlTo.TabIndex = Ctrl.TabIndex;
                ctrlTo.Cursor = Ctrl.Cursor;
                ctrlTo.Enabled = Ctrl.Enabled;
                ctrlTo.Visible = Ctrl.Visible;

                // Ids are copied only between two IBaseControl. Because Name is copied too, the
                // clone gets the same pUniqueID as the source, and so the same settings key.
                if (ctrlTo is IBaseControl && Ctrl is IBaseControl)
                {
                    ((IBaseControl)ctrlTo).pID = pID;
                    ((IBaseControl)ctrlTo).pTooltipID = ((IBaseControl)Ctrl).pTooltipID;
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("b3d0321b-f24d-41c9-a4f7-2f84348d387f", Ex);
            }

            return ctrlTo;
        }

        /// <summary>
        /// Runs on every handle creation, so a recreated handle sets the same tooltip again.
        /// </summary>
        private void Ctrl_HandleCreated(object sender, EventArgs e)
        {
            try
            {
                IBaseControl baseControl = Ctrl as IBaseControl;
                if (baseControl == null || string.IsNullOrEmpty(baseControl.pTooltipID))
                {
                    return;
                }

                // An id with no resource entry gives no caption, so no tooltip is set. A missing
                // resource file is ignored below without logging.
                string caption = Properties.ToolTips.ResourceManager.GetString(baseControl.pTooltipID);
                if (!string.IsNullOrEmpty(caption))
                {
                    SetToolTip(caption);
                }
            }
            catch (System.Resources.MissingManifestResourceException)
            {
            }
            catch (Exception Ex)
            {
                Logger.LogException("54699de3-ec67-41d4-8d38-93f420b36693", Ex);
            }
        }

        #endregion
    }
}
