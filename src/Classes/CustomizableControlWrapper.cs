/*
 * Adds a right-click "Customize" menu and stored customization to a wrapped WinForms control. The
 * constructor hooks MouseDown and VisibleChanged on Ctrl. A right click builds a one-item context
 * menu whose item opens a modal CustomizeForm for the control, its selected tab or its hosting
 * form. Each time the control becomes visible, it is reset if a reset-all in
 * MusicManager.CustHelper is newer than this wrapper's LastResetTime; otherwise the stored
 * customization keyed by pUniqueID is applied. Turning pCustomizable off also turns it off on
 * descendant controls that implement ICustomizableControl, and handler errors are logged rather
 * than rethrown.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using IxlaNex.Controls;

namespace MusicManager.Classes
{
    internal class CustomizableControlWrapper : ExControlWrapper
    {
        /// <summary>
        /// Gates both the context menu and the apply or reset done when the control becomes
        /// visible.
        /// </summary>
        private bool Customizable = true;
        private bool EnableContextMenu = true;
        /// <summary>
        /// Set after a successful apply or reset, so later VisibleChanged events skip re-applying,
        /// except for an ExListView.
        /// </summary>
        private bool CustomizationApplied = false;
        /// <summary>
        /// Compared with the helper's pLastResetAllTime, so a reset-all newer than this stamp is
        /// carried out once, on the next show, after which the stamp moves forward.
        /// </summary>
        private DateTime LastResetTime = DateTime.Now;

        internal CustomizableControlWrapper(Control ctrl)
            : base(ctrl)
        {
            // If hooking fails, the exception is logged and the wrapper is still constructed, just
            // without these handlers.
            try
            {
                Ctrl.MouseDown += new MouseEventHandler(Ctrl_MouseDown);
                Ctrl.VisibleChanged += new EventHandler(Ctrl_VisibleChanged);
            }
            catch (Exception Ex)
            {
                Logger.LogException("0318e303-c468-480a-811d-eb2aca9449e2", Ex);
            }
        }

        internal bool pCustomizable
        {
            get
            {
                return Customizable;
            }
            set
            {
                // Disabling cascades down the control tree before the flag is stored; setting it
                // back to true does not re-enable the children.
                if (value == false)
                {
                    ExcludeChildControls();
                }

                Customizable = value;
            }
        }

        internal bool pEnableContextMenu
        {
            get
            {
                return EnableContextMenu;
            }
            set
            {
                EnableContextMenu = value;
            }
        }

        private void Ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // All four must hold: menu enabled, control customizable, hosted in a Form, and
                // the right button pressed.
                if (EnableContextMenu == true &&
                    Customizable == true &&
                    Ctrl.TopLevelControl is Form &&
                    e.Button == MouseButtons.Right)
                {
                    // Under the custom skin, an ExPanel that is not fill-docked directly in an
                    // ExForm gets no menu.
                    if (MusicManager.SType == MusicManager.SkinType.Custom && Ctrl is ExPanel && PanelDockedInAForm(Ctrl) == false)
                    {
                        return;
                    }

                    // A fresh menu is built for every right click.
                    ContextMenu ctxMenu = CreateContextMenu();
                    ctxMenu.Show(Ctrl, e.Location);
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("369a249b-af40-4b50-9d0d-398ed0e53a92", Ex);
            }
        }

        private void Ctrl_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // Only the change to visible matters; hiding the control does nothing here.
                if (Customizable == true && Ctrl.Visible)
                {
                    // Example: a reset-all at 10:05 against a wrapper stamp of 10:00 resets the
                    // control and restamps it to now, so the next show takes the else branch.
                    if (MusicManager.CustHelper.pLastResetAllTime > LastResetTime)
                    {
                        ResetCustomization();
                    }
                    else if (CustomizationApplied == false || Ctrl is ExListView)
                    {
                        ApplyCustomization();
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("28775c3e-e1a0-440b-a3c0-8f92912de403", Ex);
            }
        }

        private void ContextMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Repaints the control before the modal dialog takes over the message loop.
                Ctrl.Refresh();
                ShowCustomizationForm();
            }
            catch (Exception Ex)
            {
                Logger.LogException("909f5219-1836-4e66-8825-b7bbf3abdfde", Ex);
            }
        }

        internal void ApplyCustomization()
        {
            try
            {
                // With no stored entry there is nothing to apply; CustomizationApplied stays
                // false, so the next show tries again.
                if (MusicManager.CustHelper.pCustomizationDB.ContainsKey(pUniqueID) == false)
                {
                    return;
                }

                MusicManager.CustHelper.ApplyCustomizationToControl(Ctrl, MusicManager.CustHelper.pCustomizationDB[pUniqueID].CustData, true);
                CustomizationApplied = true;
            }
            catch (Exception Ex)
            {
                Logger.LogException("f2750f78-5214-4beb-adea-8702f9a5c37e", Ex);
            }
        }

        internal void ResetCustomization()
        {
            try
            {
                // Stamped before the lookup, so a control with no stored entry still counts as
                // reset and the same reset-all is not repeated on later shows.
                LastResetTime = DateTime.Now;

                if (MusicManager.CustHelper.pCustomizationDB.ContainsKey(pUniqueID) == false)
                {
                    return;
                }

                MusicManager.CustHelper.ResetCustomization(Ctrl);
                CustomizationApplied = true;
            }
            catch (Exception Ex)
            {
                Logger.LogException("146f1a5f-920b-4327-a2ea-8cf355903cb3", Ex);
            }
        }

        internal void ShowCustomizationForm()
        {
            try
            {
                // The target is the selected tab page of a tab control, the parent form of a
                // fill-docked panel, or else the control itself.
                if (Ctrl is ExTabControl && ((ExTabControl)Ctrl).SelectedTab != null)
                {
                    ShowCustomizationForm(((ExTabControl)Ctrl).SelectedTab);
                }
                else if (PanelDockedInAForm(Ctrl) == true)
                {
                    ShowCustomizationForm(Ctrl.Parent);
                }
                else
                {
                    ShowCustomizationForm(Ctrl);
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("570e7568-71e2-459a-a698-66852311e6b4", Ex);
            }
        }

        /// <summary>
        /// Copies the base state, then both flags when the target implements ICustomizableControl;
        /// other targets get only the base clone.
        /// </summary>
        internal override Control Clone(Control ctrlTo)
        {
            ctrlTo = base.Clone(ctrlTo);

            if (ctrlTo is ICustomizableControl == false)
            {
                return ctrlTo;
            }

            ((ICustomizableControl)ctrlTo).pCustomizable = pCustomizable;
            ((ICustomizableControl)ctrlTo).pEnableContextMenu = pEnableContextMenu;

            return ctrlTo;
        }

        /// <summary>
        /// Builds one Customize item with a 32x32 icon; menu colours come from the Calibrator only
        /// once its part 2 calibration has been performed, else MenuExtender keeps its own.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu ctxMenu = new ContextMenu();
            ImageList imgCustomize = new ImageList();
            MenuExtender MenuEx = new MenuExtender();

            if (MusicManager.Calibrator.pPart2CalibrationPerformed == true)
            {
                MenuEx.BackColor = MusicManager.Calibrator.pListViewColor;
                MenuEx.HighlightBackColor = MusicManager.Calibrator.pHighlightBackColor;
            }

            imgCustomize.ColorDepth = ColorDepth.Depth32Bit;
            imgCustomize.ImageSize = new Size(32, 32);
            imgCustomize.Images.Add(global::MusicManager.Properties.Resources.Customize);
            MenuEx.ImageList = imgCustomize;

            MenuItem ctxMenuItemCustomize = new MenuItem();
            ctxMenuItemCustomize.Click += new EventHandler(ContextMenuItem_Click);
            ctxMenuItemCustomize.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(155);  //Customize
            MenuEx.SetExtEnable(ctxMenuItemCustomize, true);
            MenuEx.SetImageIndex(ctxMenuItemCustomize, 0);

            ctxMenu.MenuItems.Add(ctxMenuItemCustomize);

            return ctxMenu;
        }

        /// <summary>
        /// Gathers every ICustomizableControl that Helper.GetControls returns for Ctrl, then turns
        /// pCustomizable off on each in a second loop.
        /// </summary>
        private void ExcludeChildControls()
        {
            try
            {
                List<ICustomizableControl> lstChildControls = new List<ICustomizableControl>();

                if (this is ICustomizableControl)
                {
                    ((ICustomizableControl)Ctrl).pCustomizable = false;
                }

                foreach (Control child in Helper.GetControls(Ctrl))
                {
                    if (child is ICustomizableControl)
                    {
                        lstChildControls.Add((ICustomizableControl)child);
                    }
                }

                for (int ctr = 0; ctr < lstChildControls.Count; ctr++)
                {
                    lstChildControls[ctr].pCustomizable = false;
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException("d8106d62-f765-49b8-a81e-d94211a595df", Ex);
            }
        }

        private void ShowCustomizationForm(Control ctrl)
        {
            try
            {
                // Only controls on an ExForm can be customized; any other target returns silently.
                if (ctrl.TopLevelControl is Forms.ExForm == false)
                {
                    return;
                }

                // Under the custom skin an OK message box with labels 329 and 330 is shown first;
                // the customize dialog still opens afterwards.
                if (MusicManager.SType == MusicManager.SkinType.Custom)
                {
                    Forms.MessageBoxForm frmParent = new Forms.MessageBoxForm((Form)ctrl.TopLevelControl);
                    frmParent.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(329), BackgroundWorkers.AuthorizationHelper.GetLabel(330), MessageBoxButtons.OK, Properties.Resources.CustomizeImage);
                }

                // The owner is the top-level form, and ShowDialog blocks until the user closes the
                // dialog.
                global::MusicManager.Forms.CustomizeForm frmCustomize = new global::MusicManager.Forms.CustomizeForm((Form)ctrl.TopLevelControl, ctrl);
                frmCustomize.ShowDialog();
            }
            catch (Exception Ex)
            {
                Logger.LogException("74461322-9dd5-4dc9-aeb3-806d3173cfdb", Ex);
            }
        }

        /// <summary>
        /// True only for an ExPanel whose direct parent is an ExForm and whose Dock is Fill.
        /// </summary>
        private bool PanelDockedInAForm(Control ctrl)
        {
            if (ctrl is ExPanel && ctrl.Parent is Forms.ExForm && ctrl.Dock == DockStyle.Fill)
            {
                return true;
            }

            return false;
        }
    }
}
