/*
 * Collects a short free-text message from the user, tags it with one of three feedback types and
 * sends it to a web service. The radio buttons write the chosen type into FeedbackType from their
 * Tag. Text edits are filtered, capped at MaxLength, counted on a label, and enable or disable
 * Submit. On submit, the handler strips the account name after its separator, sets an encrypted
 * header on the shared Service instance through SetHeader, and then makes the call. On success it
 * records the activity, shows a message for that type and closes the form.
 */
using IxlaNex.Controls;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace MusicManager.Forms
{
    internal class FeedbackForm : ExForm
    {
        private System.ComponentModel.IContainer components;
        private ExRadioButton rdbFeedback;
        private ExRadioButton rdbEnhancementRequest;
        private ExRadioButton rdbBugReport;
        private ExTextBox txtFeedback;
        private ExLabel lblFeeback;
        private ExButton btnSubmit;
        private ExButton btnCancel;
        private ExLabel lblInfo1;
        private ExGroupBox grpFeedbackType;
        private ExLabel lblInfo2;
        private ExLinkLabel linklForum;

        /// <summary>
        /// Shared by SetHeader and btnSubmit_Click, so the header SetHeader places on it is the one
        /// sent with the next service call.
        /// </summary>
        private global::MusicManager.MMService.MMService Service = new global::MusicManager.MMService.MMService();
        private MusicManager MM;
        /// <summary>
        /// This single limit drives the counter label, the truncation in txtFeedback_TextChanged
        /// and the final truncation on submit.
        /// </summary>
        private int MaxLength = 400;
        /// <summary>
        /// The default 1 matches rdbFeedback's Tag "1" and its designer Checked state, so the type
        /// is correct even if no CheckedChanged handler ever runs.
        /// </summary>
        private Int16 FeedbackType = 1;

        internal FeedbackForm(Form parentForm)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                // MM is later used on submit for the server time and, for defect reports, to start
                // the log upload.
                MM = (MusicManager)parentForm;

                //400 Characters left:
                lblFeeback.Text = BackgroundWorkers.AuthorizationHelper.GetMessage(299, MaxLength.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogException("cb8a74d5-961b-42f3-9a8c-a0ade766e11d", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // Designer-created components are released first, then the base form disposes itself
            // and its controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Submit starts disabled and is enabled only by txtFeedback_TextChanged. AcceptButton and
        /// CancelButton map Enter and Escape to Submit and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedbackForm));
            this.rdbFeedback = new ExRadioButton();
            this.rdbEnhancementRequest = new ExRadioButton();
            this.rdbBugReport = new ExRadioButton();
            this.txtFeedback = new ExTextBox();
            this.lblFeeback = new ExLabel();
            this.btnSubmit = new ExButton();
            this.btnCancel = new ExButton();
            this.lblInfo1 = new ExLabel();
            this.grpFeedbackType = new ExGroupBox();
            this.lblInfo2 = new ExLabel();
            this.linklForum = new ExLinkLabel();
            this.grpFeedbackType.SuspendLayout();
            this.SuspendLayout();
            // 
            // rdbFeedback
            // 
            this.rdbFeedback.AutoSize = true;
            this.rdbFeedback.Checked = true;
            this.rdbFeedback.Location = new System.Drawing.Point(6, 17);
            this.rdbFeedback.Name = "rdbFeedback";
            this.rdbFeedback.pCustomizable = true;
            this.rdbFeedback.pID = "rdbFeedback.grpFeedbackType.FeedbackForm..";
            this.rdbFeedback.Size = new System.Drawing.Size(73, 17);
            this.rdbFeedback.TabIndex = 0;
            this.rdbFeedback.TabStop = true;
            this.rdbFeedback.Tag = "1";
            this.rdbFeedback.Text = "Feedback";
            this.rdbFeedback.UseVisualStyleBackColor = true;
            this.rdbFeedback.CheckedChanged += new EventHandler(this.rdbFeedback_CheckedChanged);
            // 
            // rdbEnhancementRequest
            // 
            this.rdbEnhancementRequest.AutoSize = true;
            this.rdbEnhancementRequest.Location = new System.Drawing.Point(85, 17);
            this.rdbEnhancementRequest.Name = "rdbEnhancementRequest";
            this.rdbEnhancementRequest.pCustomizable = true;
            this.rdbEnhancementRequest.pID = "rdbEnhancementRequest.grpFeedbackType.FeedbackForm..";
            this.rdbEnhancementRequest.Size = new System.Drawing.Size(91, 17);
            this.rdbEnhancementRequest.TabIndex = 1;
            this.rdbEnhancementRequest.Tag = "2";
            this.rdbEnhancementRequest.Text = "Enhancement";
            this.rdbEnhancementRequest.UseVisualStyleBackColor = true;
            this.rdbEnhancementRequest.CheckedChanged += new EventHandler(this.rdbEnhancementRequest_CheckedChanged);
            // 
            // rdbBugReport
            // 
            this.rdbBugReport.AutoSize = true;
            this.rdbBugReport.Location = new System.Drawing.Point(183, 17);
            this.rdbBugReport.Name = "rdbBugReport";
            this.rdbBugReport.pCustomizable = true;
            this.rdbBugReport.pID = "rdbBugReport.grpFeedbackType.FeedbackForm..";
            this.rdbBugReport.Size = new System.Drawing.Size(57, 17);
            this.rdbBugReport.TabIndex = 2;
            this.rdbBugReport.Tag = "3";
            this.rdbBugReport.Text = "Defect";
            this.rdbBugReport.UseVisualStyleBackColor = true;
            this.rdbBugReport.CheckedChanged += new EventHandler(this.rdbBugReport_CheckedChanged);
            // 
            // txtFeedback
            // 
            this.txtFeedback.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtFeedback.Location = new System.Drawing.Point(8, 107);
            this.txtFeedback.MaximumSize = new System.Drawing.Size(314, 71);
            this.txtFeedback.Multiline = true;
            this.txtFeedback.Name = "txtFeedback";
            this.txtFeedback.Size = new System.Drawing.Size(314, 71);
            this.txtFeedback.TabIndex = 2;
            this.txtFeedback.TextChanged += new EventHandler(this.txtFeedback_TextChanged);
            // 
            // lblFeeback
            // 
            this.lblFeeback.AutoSize = true;
            this.lblFeeback.Location = new System.Drawing.Point(6, 91);
            this.lblFeeback.Name = "lblFeeback";
            this.lblFeeback.pCustomizable = true;
            this.lblFeeback.pID = "lblFeeback.FeedbackForm..";
            this.lblFeeback.Size = new System.Drawing.Size(103, 13);
            this.lblFeeback.TabIndex = 4;
            this.lblFeeback.Text = "400 Characters Left:";
            // 
            // btnSubmit
            // 
            this.btnSubmit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnSubmit.Enabled = false;
            this.btnSubmit.Location = new System.Drawing.Point(55, 184);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.pCustomizable = true;
            this.btnSubmit.pID = "btnSubmit.FeedbackForm..";
            this.btnSubmit.Size = new System.Drawing.Size(95, 23);
            this.btnSubmit.TabIndex = 3;
            this.btnSubmit.Text = "Submit";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new EventHandler(this.btnSubmit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(182, 184);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pID = "btnCancel.FeedbackForm..";
            this.btnCancel.Size = new System.Drawing.Size(95, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // lblInfo1
            // 
            this.lblInfo1.AutoSize = true;
            this.lblInfo1.Location = new System.Drawing.Point(6, 6);
            this.lblInfo1.Name = "lblInfo1";
            this.lblInfo1.pCustomizable = true;
            this.lblInfo1.pID = "lblInfo1.FeedbackForm..";
            this.lblInfo1.Size = new System.Drawing.Size(291, 13);
            this.lblInfo1.TabIndex = 10;
            this.lblInfo1.Text = "Let other people know what you think about MusicManager!";
            // 
            // grpFeedbackType
            // 
            this.grpFeedbackType.Controls.Add(this.rdbFeedback);
            this.grpFeedbackType.Controls.Add(this.rdbEnhancementRequest);
            this.grpFeedbackType.Controls.Add(this.rdbBugReport);
            this.grpFeedbackType.Location = new System.Drawing.Point(8, 22);
            this.grpFeedbackType.Name = "grpFeedbackType";
            this.grpFeedbackType.pCustomizable = true;
            this.grpFeedbackType.pID = "grpFeedbackType.FeedbackForm..";
            this.grpFeedbackType.Size = new System.Drawing.Size(314, 45);
            this.grpFeedbackType.TabIndex = 0;
            this.grpFeedbackType.TabStop = false;
            this.grpFeedbackType.Text = "Select Feedback Type";
            // 
            // lblInfo2
            // 
            this.lblInfo2.AutoSize = true;
            this.lblInfo2.Location = new System.Drawing.Point(5, 72);
            this.lblInfo2.Name = "lblInfo2";
            this.lblInfo2.pCustomizable = true;
            this.lblInfo2.pID = "lblInfo2.FeedbackForm..";
            this.lblInfo2.Size = new System.Drawing.Size(145, 13);
            this.lblInfo2.TabIndex = 13;
            this.lblInfo2.Text = "Your feedback will appear at ";
            // 
            // linklForum
            // 
            this.linklForum.AutoSize = true;
            this.linklForum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
            this.linklForum.Location = new System.Drawing.Point(145, 72);
            this.linklForum.Name = "linklForum";
            this.linklForum.pCustomizable = true;
            this.linklForum.pID = "linklForum.FeedbackForm..";
            this.linklForum.Size = new System.Drawing.Size(148, 13);
            this.linklForum.TabIndex = 1;
            this.linklForum.TabStop = true;
            this.linklForum.Text = "www.ixlanex.example/feedback";
            this.linklForum.LinkClicked += new ExLinkLabel.LinkClikedEventHandler(this.linklForum_LinkClicked);
            // 
            // FeedbackForm
            // 
            this.AcceptButton = this.btnSubmit;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(330, 211);
            this.Controls.Add(this.linklForum);
            this.Controls.Add(this.lblInfo2);
            this.Controls.Add(this.grpFeedbackType);
            this.Controls.Add(this.lblInfo1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.lblFeeback);
            this.Controls.Add(this.txtFeedback);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FeedbackForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Submit Feedback";
            this.Shown += new EventHandler(this.FeedbackForm_Shown);
            this.grpFeedbackType.ResumeLayout(false);
            this.grpFeedbackType.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs the service call synchronously on the UI thread, so the form is disabled and
        /// relabelled for its whole duration.
        /// </summary>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Saved so the finally block can restore the caption on success, failure and exception
            // alike.
            string oldName = btnSubmit.Text;
            try
            {
                // Disabling the whole form blocks repeat clicks and text edits while the call is
                // in progress.
                this.Enabled = false;

                //Submitting...
                btnSubmit.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(297);

                //Trim the string
                if (this.txtFeedback.Text.Length > MaxLength)
                    this.txtFeedback.Text = this.txtFeedback.Text.Substring(0, MaxLength);

                // If the name contains label 298, only the part before its first occurrence is
                // kept. For example, with the separator "@", "user1@host" becomes "user1".
                string strConsumerName = MusicManager.Settings.pDB.Username;

                //Remove the mail domain in the end
                if (strConsumerName.Contains(BackgroundWorkers.AuthorizationHelper.GetLabel(298))) //@
                    strConsumerName = strConsumerName.Substring(0,
                        strConsumerName.IndexOf(BackgroundWorkers.AuthorizationHelper.GetLabel(298)));

                //Add CustomerId To the Header
                SetHeader(MusicManager.Settings.pDB.CustomerId.ToString() + strConsumerName + FeedbackType.ToString());

                // The preceding SetHeader key concatenates the customer id, the shortened name and
                // the type, so 42, "user1" and 3 give "42user13". The text is trimmed of outer
                // spaces before sending.
                string strResult = Service.SF(MusicManager.Settings.pDB.CustomerId,
                                                strConsumerName,
                                                FeedbackType,
                                                this.txtFeedback.Text.Trim()
                        );

                // A null or empty result counts as success. Any other string is treated as an
                // error description.
                if (string.IsNullOrEmpty(strResult))
                {
                    //Update the last feedback rec'd
                    MusicManager.Settings.UpdateSubmitFeedbackActivity(MM.pAuthorizationHelper.pServerTime);
                    //Display all good

                    if (rdbFeedback.Checked)
                    {
                        //Thanks! Your Feedback is posted
                        Classes.CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(300),
                               //Feedback(Posted!)
                               BackgroundWorkers.AuthorizationHelper.GetLabel(301),
                               MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else if (rdbEnhancementRequest.Checked)
                    {
                        //Thanks! Your Request for Enhancement is posted
                        Classes.CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(305),
                               //Feedback(Request for Enhancement Posted!)
                               BackgroundWorkers.AuthorizationHelper.GetLabel(306),
                               MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        //Start the uploading of log files in a thread
                        MM.pAuthorizationHelper.LaunchUploadLogsThread();

                        //Thanks! Your Report on Defect is posted
                        //We will respond back in our Forums
                        Classes.CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(307),
                               //Feedback(Report on Defect Posted!)
                               BackgroundWorkers.AuthorizationHelper.GetLabel(308),
                               MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    // Closes only on success. On failure the form stays open with the text intact,
                    // so the user can retry.
                    this.Close();
                }
                else
                {
                    //Fail
                    Logger.LogMessage(strResult, "64101c04-7ca2-424c-9b51-788371dd4012");
                    // The returned error string is logged rather than shown. The user sees only
                    // the generic labels.
                    Classes.CustomMessageBox.Show(BackgroundWorkers.AuthorizationHelper.GetLabel(302),
                           //Feedback Submit Failed - Form
                           BackgroundWorkers.AuthorizationHelper.GetLabel(12),
                           MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged without a message box. The finally block still re-enables
                // the form.
                Logger.LogException("61bf3b7c-0b77-4af5-9104-3fad37f9e521", ex);
            }
            finally
            {
                this.Enabled = true;
                btnSubmit.Text = oldName;
            }
        }

        /// <summary>
        /// Escape and btnCancel's Cancel DialogResult also close the form, so this handler is not
        /// the only way out.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("9d3e066f-58d4-4cb4-be70-ca3862fef2fa", ex);
            }
        }

        private void FeedbackForm_Shown(object sender, EventArgs e)
        {
            // Runs on Shown, not in the constructor, because focus can only be set once the form
            // is visible.
            this.txtFeedback.Focus();
        }

        /// <summary>
        /// Assigning Text here raises TextChanged again. The second pass finds nothing to remove or
        /// truncate, so it only refreshes the label and buttons, and the recursion stops.
        /// </summary>
        private void txtFeedback_TextChanged(object sender, EventArgs e)
        {
            try
            {
                //Replace all non -  Alpha Numeric
                string strNew = System.Text.RegularExpressions.Regex.Replace(this.txtFeedback.Text,
                                                                        BackgroundWorkers.AuthorizationHelper.GetLabel(303), //@"[^a-zA-Z0-9 ]"
                                                                        string.Empty);
                // This comparison stops the handler from reassigning Text on every keystroke,
                // which would otherwise re-enter it without end.
                if (this.txtFeedback.Text != strNew)
                {
                    this.txtFeedback.Text = strNew;
                    // Setting Text resets the caret, so it is moved back to the end to let typing
                    // continue.
                    this.txtFeedback.SelectionStart = this.txtFeedback.Text.Length;
                }

                // Filtering runs first, so the cap applies to the cleaned text. A pasted
                // 410-character string is cut to 400 and the label then shows 0.
                if (this.txtFeedback.Text.Length > MaxLength)
                {
                    this.txtFeedback.Text = this.txtFeedback.Text.Substring(0, MaxLength);
                    this.txtFeedback.SelectionStart = MaxLength;
                }

                this.lblFeeback.Text = BackgroundWorkers.AuthorizationHelper.GetMessage(299,
                    //400 Characters left:
                    Convert.ToString(MaxLength - this.txtFeedback.Text.Length));

                // Submit is enabled only when at least one allowed character remains.
                this.btnSubmit.Enabled = this.txtFeedback.Text.Length > 0;

                // Scrollbars appear only past 250 characters, well under the 400 limit.
                if (this.txtFeedback.TextLength > 250)
                    this.txtFeedback.ScrollBars = ScrollBars.Vertical;
                else
                    this.txtFeedback.ScrollBars = ScrollBars.None;
            }
            catch (Exception ex)
            {
                Logger.LogException("ae7ab4e9-ee7c-47bf-b3c6-87995a869105", ex);
            }
        }

        /// <summary>
        /// CheckedChanged fires both on the button losing its check and on the one gaining it. The
        /// guard lets only the newly checked button write FeedbackType and the info text.
        /// </summary>
        private void rdbFeedback_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!rdbFeedback.Checked)
                    return;

                // Converts the Tag string "1" to the short 1 sent to the service.
                FeedbackType = Convert.ToInt16(rdbFeedback.Tag);
                lblInfo1.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(546);
            }
            catch (Exception ex)
            {
                Logger.LogException("3ae44b4f-f454-4bb8-9a08-4bbaecb184e3", ex);
            }
        }

        private void rdbEnhancementRequest_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!rdbEnhancementRequest.Checked)
                    return;

                // Converts the Tag "2" to the short 2.
                FeedbackType = Convert.ToInt16(rdbEnhancementRequest.Tag);
                lblInfo1.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(547);
            }
            catch (Exception ex)
            {
                Logger.LogException("958c49c7-1085-4e48-b12a-b4120d35c445", ex);
            }
        }

        private void rdbBugReport_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!rdbBugReport.Checked)
                    return;

                // Converts the Tag "3" to the short 3. The submit handler's else branch also
                // relies on this button being checked.
                FeedbackType = Convert.ToInt16(rdbBugReport.Tag);
                lblInfo1.Text = BackgroundWorkers.AuthorizationHelper.GetLabel(548);
            }
            catch (Exception ex)
            {
                Logger.LogException("8d3de06e-9049-4197-a438-f30c61b1b008", ex);
            }
        }

        /// <summary>
        /// Starts the program named by label 144 with label 417 as its argument. A failure to
        /// start, such as a missing executable, is only logged.
        /// </summary>
        private void linklForum_LinkClicked(object sender)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = BackgroundWorkers.AuthorizationHelper.GetLabel(144); //iexplore
                process.StartInfo.Arguments = BackgroundWorkers.AuthorizationHelper.GetLabel(417);
                process.Start();
            }
            catch (Exception ex)
            {
                Logger.LogException("494e85ac-dd0a-4949-b28b-46f7220ea224", ex);
            }
        }

        /// <summary>
        /// Encrypts the key with a value that Helper.Get128Bytes derives from the same key, and
        /// attaches the result to Service. If this throws, the error is logged, Service keeps
        /// whatever header it had, and the submit still goes ahead.
        /// </summary>
        private void SetHeader(string key)
        {
            try
            {
                MMService.HelpHeader header = new MMService.HelpHeader();
                string encrypted = Cryptography.Cryption.Encrypt(key, Classes.Helper.Get128Bytes(key));
                header.HelpValue = encrypted;
                Service.HelpHeaderValue = header;
            }
            catch (Exception exc)
            {
                Logger.LogException("02ac25b2-10ee-43e1-80a4-ae2aa5d6bcae", exc);
            }
        }
    }
}
