/*
 * Pages through a list of tips in a dialog. The constructor stores the tips and shows the first
 * one. Every way of moving, whether the Previous and Next buttons or the Left/Right and
 * PageUp/PageDown keys, calls ShowTip with the current index plus or minus one. ShowTip clamps
 * that index, refreshes the header, body and position labels, enables only the buttons that lead
 * to another tip, and moves Enter from Next to Close on the last tip. The tip list and pTipIndex
 * are the only state the handlers share.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.Classes;

using IxlaNex.Controls;

namespace MusicManager.Forms
{
    /// <summary>
    /// Shows the tips of a tab one at a time, with Previous/Next to page through them.
    /// </summary>
    internal class TipsForm : ExForm
    {
        #region Members

        private System.ComponentModel.IContainer components = null;
        private ExPanel pnlMain;
        private ExLabel lblHeader;
        private ExLabel lblBody;
        private ExLabel lblPosition;
        private ExButton btnPrevious;
        private ExButton btnNext;
        private ExButton btnClose;

        #endregion

        #region Properties

        /// <summary>The tips shown.</summary>
        internal List<Tip> pTips { get; private set; }

        /// <summary>The index of the tip shown.</summary>
        internal int pTipIndex { get; private set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the form with the tips of a tab, showing the first one.
        /// </summary>
        /// <param name="parentForm">The form the tips were asked from.</param>
        /// <param name="tips">The tips of the tab.</param>
        internal TipsForm(Form parentForm, List<Tip> tips)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();
                // A null list becomes an empty one, so ShowTip and the handlers can read
                // pTips.Count without a null check; the list passed in is stored as is.
                pTips = tips ?? new List<Tip>();
                // Index 0 shows the first tip, or the empty state when there are no tips.
                ShowTip(0);
            }
            catch (Exception ex)
            {
                // A failure while building is logged rather than thrown, so the caller still
                // receives the form.
                Logger.LogException("9618b5b5-d103-49d2-958a-eb864f629b12", ex);
            }
        }

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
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
            this.pnlMain = new ExPanel();
            this.lblHeader = new ExLabel();
            this.lblBody = new ExLabel();
            this.lblPosition = new ExLabel();
            this.btnPrevious = new ExButton();
            this.btnNext = new ExButton();
            this.btnClose = new ExButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();

            // pnlMain
            this.pnlMain.Controls.Add(this.lblHeader);
            this.pnlMain.Controls.Add(this.lblBody);
            this.pnlMain.Controls.Add(this.lblPosition);
            this.pnlMain.Controls.Add(this.btnPrevious);
            this.pnlMain.Controls.Add(this.btnNext);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.TipsForm..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(404, 201);
            this.pnlMain.TabIndex = 0;

            // lblHeader
            this.lblHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblHeader.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold);
            this.lblHeader.Location = new Point(9, 9);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.pCustomizable = true;
            this.lblHeader.pID = "lblHeader.pnlMain.TipsForm..";
            this.lblHeader.pTooltipID = null;
            this.lblHeader.Size = new Size(386, 20);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.TextAlign = ContentAlignment.TopLeft;

            // lblBody
            this.lblBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblBody.Location = new Point(9, 34);
            this.lblBody.Name = "lblBody";
            this.lblBody.pCustomizable = true;
            this.lblBody.pID = "lblBody.pnlMain.TipsForm..";
            this.lblBody.pTooltipID = null;
            this.lblBody.Size = new Size(386, 128);
            this.lblBody.TabIndex = 1;
            this.lblBody.TextAlign = ContentAlignment.TopLeft;

            // lblPosition
            this.lblPosition.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblPosition.AutoSize = true;
            this.lblPosition.Location = new Point(9, 175);
            this.lblPosition.Name = "lblPosition";
            this.lblPosition.pCustomizable = true;
            this.lblPosition.pID = "lblPosition.pnlMain.TipsForm..";
            this.lblPosition.pTooltipID = null;
            this.lblPosition.TabIndex = 2;

            // btnPrevious
            this.btnPrevious.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnPrevious.Location = new Point(140, 170);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.pCustomizable = true;
            this.btnPrevious.pEnableContextMenu = true;
            this.btnPrevious.pID = "btnPrevious.pnlMain.TipsForm..";
            this.btnPrevious.pTooltipID = null;
            this.btnPrevious.Size = new Size(80, 23);
            this.btnPrevious.TabIndex = 3;
            this.btnPrevious.Text = "< Previous";
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new EventHandler(this.btnPrevious_Click);

            // btnNext
            this.btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnNext.Location = new Point(225, 170);
            this.btnNext.Name = "btnNext";
            this.btnNext.pCustomizable = true;
            this.btnNext.pEnableContextMenu = true;
            this.btnNext.pID = "btnNext.pnlMain.TipsForm..";
            this.btnNext.pTooltipID = null;
            this.btnNext.Size = new Size(80, 23);
            this.btnNext.TabIndex = 4;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.btnNext_Click);

            // btnClose
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(315, 170);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pEnableContextMenu = true;
            this.btnClose.pID = "btnClose.pnlMain.TipsForm..";
            this.btnClose.pTooltipID = null;
            this.btnClose.Size = new Size(80, 23);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;

            // TipsForm
            this.AcceptButton = this.btnNext;
            this.CancelButton = this.btnClose;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(404, 201);
            this.Controls.Add(this.pnlMain);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(320, 200);
            this.Name = "TipsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Tips";
            this.KeyDown += new KeyEventHandler(this.TipsForm_KeyDown);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the tip of the given index (kept within the tips) and enables the buttons that lead somewhere.
        /// </summary>
        /// <param name="index">The index of the tip.</param>
        internal void ShowTip(int index)
        {
            try
            {
                // With no tips the labels are blanked and both navigation buttons disabled;
                // pTipIndex stays 0, so the handlers' plus or minus one steps just come back here.
                if (pTips.Count == 0)
                {
                    pTipIndex = 0;
                    lblHeader.Text = lblBody.Text = lblPosition.Text = String.Empty;
                    btnPrevious.Enabled = btnNext.Enabled = false;
                    return;
                }

                // Clamps into 0..Count-1: with 3 tips, index -1 becomes 0 and index 3 becomes 2,
                // so Previous on the first tip or Next on the last one simply shows the same tip
                // again.
                pTipIndex = Math.Max(0, Math.Min(index, pTips.Count - 1));
                Tip tip = pTips[pTipIndex];

                lblHeader.Text = tip.pHeader;
                lblBody.Text = tip.pBody;
                // The position is one-based: index 2 of 3 tips reads "Tip 3 of 3".
                lblPosition.Text = String.Format("Tip {0} of {1}", pTipIndex + 1, pTips.Count);

                btnPrevious.Enabled = pTipIndex > 0;
                btnNext.Enabled = pTipIndex < pTips.Count - 1;
                // On the last tip Next is disabled, so Enter goes to Close instead; Close carries
                // DialogResult.Cancel, so Enter then ends the dialog.
                this.AcceptButton = btnNext.Enabled ? (IButtonControl)btnNext : btnClose;
            }
            catch (Exception ex)
            {
                Logger.LogException("e9ccb498-1ce9-40ba-9d18-c410eb663987", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            ShowTip(pTipIndex - 1);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            ShowTip(pTipIndex + 1);
        }

        private void TipsForm_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Left/PageUp and Right/PageDown mirror the buttons and go through the same
                // clamping; Handled stops the key from being processed further.
                if (e.KeyCode == Keys.Left || e.KeyCode == Keys.PageUp)
                {
                    ShowTip(pTipIndex - 1);
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.PageDown)
                {
                    ShowTip(pTipIndex + 1);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("9d2507f6-e0ce-4de5-9884-9986f8bdc523", ex);
            }
        }

        #endregion
    }
}
