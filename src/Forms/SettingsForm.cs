/*
 * Hosts a supplied settings control inside a fixed-size dialog that has a single Close button. The
 * constructor builds the layout first, then docks the given control to fill the top panel. After
 * the form is shown, the hosted control is asked to set its tooltips. Exceptions during
 * construction are logged rather than propagated to the caller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using IxlaNex.Controls;
using IxlaNex.Logging;

using MusicManager.Classes;

namespace MusicManager.Forms
{
    /// <summary>
    /// The Settings form.
    /// </summary>
    internal class SettingsForm : ExForm
    {
        private SettingsCtrl SettingsCtr;

        private IContainer components;
        private ExPanel pnlTop;
        private ExPanel pnlBottom;
        private ExButton btnClose;
        
        /// <summary>
        /// Creates a new SettingsForm.
        /// </summary>
        /// <param name="parentForm"></param>
        /// <param name="settingsCtrl"></param>
        internal SettingsForm(Form parentForm, SettingsCtrl settingsCtrl)
            : base(parentForm)
        {
            try
            {
                // This must run first because it creates pnlTop, which the next lines add the
                // control to.
                InitializeComponent();

                SettingsCtr = settingsCtrl;
                // Fill docking makes the hosted control follow pnlTop, which is anchored on all
                // four sides and so resizes with the form.
                SettingsCtr.Dock = DockStyle.Fill;
                pnlTop.Controls.Add(SettingsCtr);
            }
            catch (Exception ex) { Logger.LogException("b847c826-c2ec-45e7-80bd-ed8484fd12f6", ex); }
        }

         #region Events

        /// <summary>
        /// Handles Closing of the form.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Performs actions after the form has been shown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsForm_Shown(object sender, EventArgs e)
        {
            // This relies on the constructor having already assigned SettingsCtr.
            SettingsCtr.SetToolTips();
        }
        #endregion

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout of the form.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SettingsForm));
            this.pnlTop = new ExPanel();
            this.pnlBottom = new ExPanel();
            this.btnClose = new ExButton();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();

            // pnlTop
            this.pnlTop.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlTop.Location = new Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.pCustomizable = true;
            this.pnlTop.pID = "70dc38e2-29eb-4b1a-946b-9a175c80b7cb";
            this.pnlTop.pTooltipID = null;
            this.pnlTop.Size = new Size(494, 205);
            this.pnlTop.TabIndex = 0;

            // pnlBottom
            this.pnlBottom.Controls.Add(this.btnClose);
            this.pnlBottom.Dock = DockStyle.Bottom;
            this.pnlBottom.Location = new Point(0, 208);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.pCustomizable = true;
            this.pnlBottom.pID = "a2e141da-6c02-4e93-acb1-1826b24aede2";
            this.pnlBottom.pTooltipID = null;
            this.pnlBottom.Size = new Size(494, 29);
            this.pnlBottom.TabIndex = 1;

            // btnClose
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Location = new Point(394, 2);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pEnableContextMenu = true;
            this.btnClose.pID = "f680e43e-7172-4022-b108-362a53aa5c98";
            this.btnClose.pTooltipID = null;
            this.btnClose.Size = new Size(95, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);

            // SettingsForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(494, 237);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlTop);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Music Manager Settings";
            this.Shown += new EventHandler(this.SettingsForm_Shown);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
