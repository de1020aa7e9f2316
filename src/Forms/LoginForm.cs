/*
 * Each of the three server actions (log in, retrieve password, change password) follows the same
 * order in its click handler. It first checks the fields, then the Internet connection, then
 * requires the main window's AuthorizationHelper, and then asks the settings whether another
 * attempt is allowed. Only after that does it call a wrapper that records the attempt, disables
 * the form under a wait cursor and returns an error status instead of throwing. Each handler tests
 * pWebServiceActive before it reads the returned status. The constructor runs InitializeComponent,
 * SetLabels and ApplyMode in that order, and ApplyMode alone decides the title, the close button's
 * text and which controls show.
 */
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.MMService;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MusicManager.Forms
{
    /// <summary>
    /// The account form: logs in with a user name (e-mail) and password against the MMService (through the main
    /// window's AuthorizationHelper), retrieves a forgotten password and, once logged in, changes it.
    /// Mode.Login asks for the credentials; Mode.ViewCredentials shows the saved ones (menu Options - Credentials).
    /// Every call is limited as the settings DB counts them (CanReLogin, CanRetrievePassword, CanChangePassword).
    /// </summary>
    internal class LoginForm : ExForm
    {
        #region Enums

        internal enum Mode
        {
            Login,
            ViewCredentials
        }

        #endregion

        #region Label Ids

        /// <summary>
        /// Ids looked up through AuthorizationHelper.GetLabel and GetMessage. One id can serve
        /// several places: LoginLabel is the button text, the Login-mode title and the caption of
        /// several message boxes.
        /// </summary>
        private const int LoginLabel = 450;
        private const int CredentialsTitleLabel = 451;
        private const int UserNameLabel = 452;
        private const int PasswordLabel = 453;
        private const int ForgotPasswordLabel = 454;
        private const int ChangePasswordLabel = 455;
        private const int NewPasswordLabel = 456;
        private const int ConfirmPasswordLabel = 457;
        private const int CustomerIdMessage = 458;
        private const int EnterCredentialsMessage = 459;
        private const int LoginRefusedMessage = 460;
        private const int LoginRefusedTitle = 461;
        private const int LoggedInMessage = 462;
        private const int LoggedInTitle = 463;
        private const int TooManyLoginsMessage = 464;
        private const int EnterUserNameMessage = 465;
        private const int PasswordSentMessage = 7;
        private const int PasswordSentTitle = 8;
        private const int PasswordNotSentMessage = 9;
        private const int PasswordNotSentTitle = 10;
        private const int TooManyRetrievalsMessage = 16;
        private const int LogInFirstMessage = 17;
        private const int PasswordsDoNotMatchMessage = 19;
        private const int PasswordChangedMessage = 20;
        private const int PasswordChangedTitle = 21;
        private const int PasswordNotChangedMessage = 23;
        private const int PasswordNotChangedTitle = 24;
        private const int TooManyChangesMessage = 28;
        private const int ServerUnavailableMessage = 11;
        private const int ServerUnavailableTitle = 12;
        private const int CancelLabel = 199;
        private const int CloseLabel = 323;

        #endregion

        #region Designer Variables

        private System.ComponentModel.IContainer components = null;
        private ExLabel lblCustomerId;
        private ExLabel lblUserName;
        private ExTextBox txtUserName;
        private ExLabel lblPassword;
        private ExTextBox txtPassword;
        private ExLinkLabel linkRetrievePassword;
        private ExButton btnLogin;
        private ExGroupBox grpChangePassword;
        private ExLabel lblNewPassword;
        private ExTextBox txtNewPassword;
        private ExLabel lblConfirmPassword;
        private ExTextBox txtConfirmPassword;
        private ExButton btnChangePassword;
        private ExButton btnClose;

        #endregion

        #region Fields

        /// <summary>
        /// Null when the parent form is not the main window. That makes pAuthorizationHelper null,
        /// so every server action stops at ShowServerUnavailable.
        /// </summary>
        private MusicManager MM;
        private Mode CurrentMode = Mode.Login;

        #endregion

        #region Constructor

        internal LoginForm(Form parentForm, Mode mode)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                // The as cast gives null instead of throwing when the parent is another form.
                MM = parentForm as MusicManager;
                CurrentMode = mode;

                SetLabels();
                ApplyMode();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the form can still open with the designer's English
                // texts.
                Logger.LogException("00c8469c-a99b-4ed2-8f31-3c6d7092d70c", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The main window's authorization worker; null before the main window has initialized it.
        /// </summary>
        private AuthorizationHelper pAuthorizationHelper
        {
            get
            {
                return (MM == null) ? null : MM.pAuthorizationHelper;
            }
        }

        /// <summary>
        /// The server's time as last known (DateTime.MinValue when the service was not reached).
        /// </summary>
        private DateTime pServerTime
        {
            get
            {
                // With no helper, DateTime.MinValue is returned. Each handler returns before
                // passing it to the settings when the helper is null.
                return (pAuthorizationHelper == null) ? DateTime.MinValue : pAuthorizationHelper.pServerTime;
            }
        }

        #endregion

        #region Designer

        /// <summary>
        /// Lays the form out at its full height, with the change-password group visible; ApplyMode
        /// shrinks it for Login mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblCustomerId = new ExLabel();
            this.lblUserName = new ExLabel();
            this.txtUserName = new ExTextBox();
            this.lblPassword = new ExLabel();
            this.txtPassword = new ExTextBox();
            this.linkRetrievePassword = new ExLinkLabel();
            this.btnLogin = new ExButton();
            this.grpChangePassword = new ExGroupBox();
            this.lblNewPassword = new ExLabel();
            this.txtNewPassword = new ExTextBox();
            this.lblConfirmPassword = new ExLabel();
            this.txtConfirmPassword = new ExTextBox();
            this.btnChangePassword = new ExButton();
            this.btnClose = new ExButton();
            this.grpChangePassword.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCustomerId
            // 
            this.lblCustomerId.AutoSize = true;
            this.lblCustomerId.Location = new Point(8, 9);
            this.lblCustomerId.Name = "lblCustomerId";
            this.lblCustomerId.pCustomizable = true;
            this.lblCustomerId.pID = "lblCustomerId.LoginForm..";
            this.lblCustomerId.TabIndex = 0;
            this.lblCustomerId.Text = "Customer ID:";
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new Point(8, 35);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.pCustomizable = true;
            this.lblUserName.pID = "lblUserName.LoginForm..";
            this.lblUserName.TabIndex = 1;
            this.lblUserName.Text = "User name (e-mail):";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new Point(130, 32);
            this.txtUserName.MaxLength = 100;
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.pID = "txtUserName.LoginForm..";
            this.txtUserName.Size = new Size(200, 20);
            this.txtUserName.TabIndex = 2;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new Point(8, 61);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.pCustomizable = true;
            this.lblPassword.pID = "lblPassword.LoginForm..";
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(130, 58);
            this.txtPassword.MaxLength = 50;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.pID = "txtPassword.LoginForm..";
            this.txtPassword.Size = new Size(200, 20);
            this.txtPassword.TabIndex = 4;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // linkRetrievePassword
            // 
            this.linkRetrievePassword.AutoSize = true;
            this.linkRetrievePassword.Location = new Point(127, 86);
            this.linkRetrievePassword.Name = "linkRetrievePassword";
            this.linkRetrievePassword.pCustomizable = true;
            this.linkRetrievePassword.pID = "linkRetrievePassword.LoginForm..";
            this.linkRetrievePassword.TabIndex = 6;
            this.linkRetrievePassword.TabStop = true;
            this.linkRetrievePassword.Text = "Forgot your password?";
            this.linkRetrievePassword.LinkClicked += new ExLinkLabel.LinkClikedEventHandler(this.linkRetrievePassword_LinkClicked);
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new Point(235, 84);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.pCustomizable = true;
            this.btnLogin.pID = "btnLogin.LoginForm..";
            this.btnLogin.Size = new Size(95, 23);
            this.btnLogin.TabIndex = 5;
            this.btnLogin.Text = "Log In";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            // 
            // lblNewPassword
            // 
            this.lblNewPassword.AutoSize = true;
            this.lblNewPassword.Location = new Point(6, 22);
            this.lblNewPassword.Name = "lblNewPassword";
            this.lblNewPassword.pCustomizable = true;
            this.lblNewPassword.pID = "lblNewPassword.grpChangePassword.LoginForm..";
            this.lblNewPassword.TabIndex = 0;
            this.lblNewPassword.Text = "New password:";
            // 
            // txtNewPassword
            // 
            this.txtNewPassword.Location = new Point(122, 19);
            this.txtNewPassword.MaxLength = 50;
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.pID = "txtNewPassword.grpChangePassword.LoginForm..";
            this.txtNewPassword.Size = new Size(192, 20);
            this.txtNewPassword.TabIndex = 1;
            this.txtNewPassword.UseSystemPasswordChar = true;
            // 
            // lblConfirmPassword
            // 
            this.lblConfirmPassword.AutoSize = true;
            this.lblConfirmPassword.Location = new Point(6, 48);
            this.lblConfirmPassword.Name = "lblConfirmPassword";
            this.lblConfirmPassword.pCustomizable = true;
            this.lblConfirmPassword.pID = "lblConfirmPassword.grpChangePassword.LoginForm..";
            this.lblConfirmPassword.TabIndex = 2;
            this.lblConfirmPassword.Text = "Confirm password:";
            // 
            // txtConfirmPassword
            // 
            this.txtConfirmPassword.Location = new Point(122, 45);
            this.txtConfirmPassword.MaxLength = 50;
            this.txtConfirmPassword.Name = "txtConfirmPassword";
            this.txtConfirmPassword.pID = "txtConfirmPassword.grpChangePassword.LoginForm..";
            this.txtConfirmPassword.Size = new Size(192, 20);
            this.txtConfirmPassword.TabIndex = 3;
            this.txtConfirmPassword.UseSystemPasswordChar = true;
            // 
            // btnChangePassword
            // 
            this.btnChangePassword.Location = new Point(219, 71);
            this.btnChangePassword.Name = "btnChangePassword";
            this.btnChangePassword.pCustomizable = true;
            this.btnChangePassword.pID = "btnChangePassword.grpChangePassword.LoginForm..";
            this.btnChangePassword.Size = new Size(95, 23);
            this.btnChangePassword.TabIndex = 4;
            this.btnChangePassword.Text = "Change Password";
            this.btnChangePassword.UseVisualStyleBackColor = true;
            this.btnChangePassword.Click += new EventHandler(this.btnChangePassword_Click);
            // 
            // grpChangePassword
            // 
            this.grpChangePassword.Controls.Add(this.lblNewPassword);
            this.grpChangePassword.Controls.Add(this.txtNewPassword);
            this.grpChangePassword.Controls.Add(this.lblConfirmPassword);
            this.grpChangePassword.Controls.Add(this.txtConfirmPassword);
            this.grpChangePassword.Controls.Add(this.btnChangePassword);
            this.grpChangePassword.Location = new Point(8, 115);
            this.grpChangePassword.Name = "grpChangePassword";
            this.grpChangePassword.pCustomizable = true;
            this.grpChangePassword.pID = "grpChangePassword.LoginForm..";
            this.grpChangePassword.Size = new Size(322, 102);
            this.grpChangePassword.TabIndex = 7;
            this.grpChangePassword.TabStop = false;
            this.grpChangePassword.Text = "Change Password";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(235, 225);
            this.btnClose.Name = "btnClose";
            this.btnClose.pCustomizable = true;
            this.btnClose.pID = "btnClose.LoginForm..";
            this.btnClose.Size = new Size(95, 23);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(338, 256);
            this.Controls.Add(this.lblCustomerId);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.linkRetrievePassword);
            this.Controls.Add(this.grpChangePassword);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Log In";
            this.Shown += new EventHandler(this.LoginForm_Shown);
            this.grpChangePassword.ResumeLayout(false);
            this.grpChangePassword.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Replaces the designer's English texts with those from AuthorizationHelper. The title and
        /// the close button are left to ApplyMode because they depend on the mode.
        /// </summary>
        private void SetLabels()
        {
            try
            {
                lblUserName.Text = AuthorizationHelper.GetLabel(UserNameLabel);
                lblPassword.Text = AuthorizationHelper.GetLabel(PasswordLabel);
                linkRetrievePassword.Text = AuthorizationHelper.GetLabel(ForgotPasswordLabel);
                btnLogin.Text = AuthorizationHelper.GetLabel(LoginLabel);
                // One label id names both the group box and its button.
                grpChangePassword.Text = btnChangePassword.Text = AuthorizationHelper.GetLabel(ChangePasswordLabel);
                lblNewPassword.Text = AuthorizationHelper.GetLabel(NewPasswordLabel);
                lblConfirmPassword.Text = AuthorizationHelper.GetLabel(ConfirmPasswordLabel);
            }
            catch (Exception ex)
            {
                Logger.LogException("6ec2d2de-48ac-489f-8c0a-b6e0e0eb66c7", ex);
            }
        }

        /// <summary>
        /// Login: an empty form (the user name registered on this computer filled in), no password change.
        /// ViewCredentials: the saved user name, password and customer id, and the password change.
        /// </summary>
        private void ApplyMode()
        {
            try
            {
                if (CurrentMode == Mode.ViewCredentials)
                {
                    Text = AuthorizationHelper.GetLabel(CredentialsTitleLabel);
                    btnClose.Text = AuthorizationHelper.GetLabel(CloseLabel);
                    // Fills the fields from the saved settings; the early return skips the hiding
                    // and resizing below, so the change-password group stays visible.
                    lblCustomerId.Text = AuthorizationHelper.GetMessage(CustomerIdMessage, MusicManager.Settings.pDB.CustomerId.ToString());
                    txtUserName.Text = MusicManager.Settings.pDB.Username;
                    txtPassword.Text = MusicManager.Settings.GetPassword(false);
                    return;
                }

                Text = AuthorizationHelper.GetLabel(LoginLabel);
                btnClose.Text = AuthorizationHelper.GetLabel(CancelLabel);
                lblCustomerId.Visible = false;
                grpChangePassword.Visible = false;
                // Removes the hidden group's height plus a 6-pixel gap. With the designer's
                // 338x256 and a group 102 high, the height becomes 256 - 102 - 6 = 148. btnClose
                // is anchored to the bottom, so it moves up by 108, from y 225 to 117.
                ClientSize = new Size(ClientSize.Width, ClientSize.Height - grpChangePassword.Height - 6);

                if (pAuthorizationHelper != null)
                {
                    // Prefills the user name when the helper can supply one; otherwise the field
                    // stays empty and Shown focuses it.
                    txtUserName.Text = pAuthorizationHelper.GetRegisteredUserName();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6b69fcf3-6667-4ce7-a472-aecdb9b69c63", ex);
            }
        }

        private void LoginForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // Focus is set on Shown because the controls are visible by then. The cursor goes
                // to whichever field the user still has to type: the user name if it is empty,
                // otherwise the password.
                if (string.IsNullOrEmpty(txtUserName.Text))
                {
                    txtUserName.Focus();
                }
                else
                {
                    txtPassword.Focus();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7b890b6a-2fa7-4a1a-95d2-ab54cc7ee0e9", ex);
            }
        }

        #endregion

        #region Log In

        private void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // The user name is trimmed but the password is not, so spaces typed in the
                // password are sent as part of it.
                string userName = txtUserName.Text.Trim();
                string password = txtPassword.Text;

                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(EnterCredentialsMessage), AuthorizationHelper.GetLabel(LoginLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // When the check fails, this handler shows nothing itself.
                if (!Classes.Helper.ConnectedToInternet(true))
                {
                    return;
                }

                if (pAuthorizationHelper == null)
                {
                    ShowServerUnavailable();
                    return;
                }

                // CanReLogin is asked before LogIn, and LogIn records the attempt through
                // UpdateReLoginActivity, so each click that gets past this check counts once
                // toward the limit.
                if (!MusicManager.Settings.CanReLogin(pServerTime))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(TooManyLoginsMessage), AuthorizationHelper.GetLabel(LoginLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                LS status = LogIn(userName, password);

                // Only a refusal from a reachable service is handled here. The form stays open
                // with the password selected for retyping, and HandleReLoginResult is not called.
                if (pAuthorizationHelper.pWebServiceActive && AuthorizationHelper.LoginStatus_NotRegistered(status))
                {
                    Logger.LogMessage(pAuthorizationHelper.pInitialResult.EM, "4feacaed-db1f-4c4e-b19e-73aeb5ee9542");
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(LoginRefusedMessage), AuthorizationHelper.GetLabel(LoginRefusedTitle),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtPassword.Focus();
                    txtPassword.SelectAll();
                    return;
                }

                //server unreachable or in error: the main window says so; not authorized: it closes the program;
                //logged in: updates and trial status as the login answered
                MM.HandleReLoginResult();

                // HandleReLoginResult can close the program, so IsDisposed is checked before the
                // form is touched again. Only the statuses LoggedIn accepts go on to save the
                // settings and close with OK.
                if (IsDisposed || !pAuthorizationHelper.pWebServiceActive || !LoggedIn(status))
                {
                    return;
                }

                MusicManager.Settings.Save();
                MM.EnableFeedbackAfterLogin();

                Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(LoggedInMessage, MusicManager.Settings.pDB.Username),
                    AuthorizationHelper.GetLabel(LoggedInTitle), MessageBoxButtons.OK, MessageBoxIcon.Information);

                // DialogResult OK tells the caller the login succeeded. Every other path leaves
                // the Cancel result of btnClose.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("7280cf6e-0775-467e-9f76-68a59ff2b3f0", ex);
            }
        }

        /// <summary>
        /// Logs in again with the credentials typed (the password as the settings keep it: encrypted with the user name).
        /// </summary>
        private LS LogIn(string userName, string password)
        {
            Cursor oldCursor = Cursor;
            try
            {
                // Disabling the form blocks further clicks during the synchronous call. The
                // finally block restores the cursor and Enabled even when ReLogin throws.
                Enabled = false;
                Cursor = Cursors.WaitCursor;

                // Recorded before the call, so an attempt that throws still counts toward the
                // limit.
                MusicManager.Settings.UpdateReLoginActivity(pServerTime);

                // The key comes from the typed user name, so the same password encrypts
                // differently under another user name.
                pAuthorizationHelper.ReLogin(userName,
                    Cryptography.Cryption.Encrypt(password, Classes.Helper.Get128Bytes(userName)));

                // The status is read from pInitialResult after ReLogin; btnLogin_Click later logs
                // the EM of that same object.
                return pAuthorizationHelper.pInitialResult.S;
            }
            catch (Exception ex)
            {
                Logger.LogException("2a227af5-e765-4612-95e9-7095e59d0d46", ex);
            }
            finally
            {
                Cursor = oldCursor;
                Enabled = true;
            }
            // Reached only when the try block threw, so callers always get a status to test.
            return AuthorizationHelper.LoginStatus_Error();
        }

        /// <summary>
        /// The login answers that let the program run (the trial ones too).
        /// </summary>
        private static bool LoggedIn(LS status)
        {
            // The trial-expired statuses count as logged in, so those users are also saved and the
            // form closes with OK.
            return AuthorizationHelper.LoginStatus_Authorized(status)
                || AuthorizationHelper.LoginStatus_AuthorizedUpdateAvailable(status)
                || AuthorizationHelper.LoginStatus_TrialExpired(status)
                || AuthorizationHelper.LoginStatus_TrialExpiredUpdateAvailable(status);
        }

        #endregion

        #region Retrieve Password

        private void linkRetrievePassword_LinkClicked(object sender)
        {
            try
            {
                string userName = txtUserName.Text.Trim();

                // A password can only be retrieved for a named account, so an empty field stops
                // here and gets the focus.
                if (string.IsNullOrEmpty(userName))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(EnterUserNameMessage), AuthorizationHelper.GetLabel(ForgotPasswordLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    txtUserName.Focus();
                    return;
                }

                if (!Classes.Helper.ConnectedToInternet(true))
                {
                    return;
                }

                if (pAuthorizationHelper == null)
                {
                    ShowServerUnavailable();
                    return;
                }

                // The limit is checked before the wrapper records the new attempt, as it is for
                // login.
                if (!MusicManager.Settings.CanRetrievePassword(pServerTime))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(TooManyRetrievalsMessage), AuthorizationHelper.GetLabel(ForgotPasswordLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                RPR result = RetrievePassword(userName);

                // Tested before the result, so an unreachable service is reported as unavailable
                // instead of as a failed retrieval.
                if (!pAuthorizationHelper.pWebServiceActive)
                {
                    ShowServerUnavailable();
                    return;
                }

                if (AuthorizationHelper.RetrievePasswordStatus_Success(result.S))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(PasswordSentMessage, userName), AuthorizationHelper.GetLabel(PasswordSentTitle),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Any status other than success, including the error one the wrapper falls back
                // to, is logged and shown as not sent.
                Logger.LogMessage(result.EM, "fa734c1b-2cd5-428a-8d52-c45ea11ae868");
                Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(PasswordNotSentMessage), AuthorizationHelper.GetLabel(PasswordNotSentTitle),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                Logger.LogException("7cb13435-525c-4900-b05e-f65a305280a3", ex);
            }
        }

        private RPR RetrievePassword(string userName)
        {
            Cursor oldCursor = Cursor;
            try
            {
                Enabled = false;
                Cursor = Cursors.WaitCursor;

                // Recorded before the call, so a retrieval that throws still counts.
                MusicManager.Settings.UpdateRetrievePasswordActivity(pServerTime);

                return pAuthorizationHelper.RetrievePassword(userName);
            }
            catch (Exception ex)
            {
                Logger.LogException("5853a010-a5c9-40d5-9baa-08d8816d3eb7", ex);
            }
            finally
            {
                Cursor = oldCursor;
                Enabled = true;
            }

            // Only S is set on this fallback result; EM keeps its default.
            RPR result = new RPR();
            result.S = AuthorizationHelper.RetrievePasswordStatus_Error();
            return result;
        }

        #endregion

        #region Change Password

        private void btnChangePassword_Click(object sender, EventArgs e)
        {
            try
            {
                // The key comes from the saved user name, not from the text box, so editing the
                // field does not change how either password is encrypted.
                string userName = MusicManager.Settings.pDB.Username;

                // Requires a saved user name and a positive customer id; a CustomerId of 0 shows
                // the log-in-first message.
                if (!MusicManager.Settings.HasUserName() || MusicManager.Settings.pDB.CustomerId <= 0)
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(LogInFirstMessage), AuthorizationHelper.GetLabel(ChangePasswordLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // An empty new password and a mismatch get the same message.
                if (string.IsNullOrEmpty(txtNewPassword.Text) || txtNewPassword.Text != txtConfirmPassword.Text)
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(PasswordsDoNotMatchMessage), AuthorizationHelper.GetLabel(ChangePasswordLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    txtNewPassword.Focus();
                    return;
                }

                if (!Classes.Helper.ConnectedToInternet(true))
                {
                    return;
                }

                if (pAuthorizationHelper == null)
                {
                    ShowServerUnavailable();
                    return;
                }

                if (!MusicManager.Settings.CanChangePassword(pServerTime))
                {
                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(TooManyChangesMessage), AuthorizationHelper.GetLabel(ChangePasswordLabel),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The old password is whatever txtPassword holds. In ViewCredentials mode that is
                // the saved password from GetPassword(false), unless the user has edited it.
                string oldPassword = Cryptography.Cryption.Encrypt(txtPassword.Text, Classes.Helper.Get128Bytes(userName));
                string newPassword = Cryptography.Cryption.Encrypt(txtNewPassword.Text, Classes.Helper.Get128Bytes(userName));

                CPR result = ChangePassword(oldPassword, newPassword);

                if (!pAuthorizationHelper.pWebServiceActive)
                {
                    ShowServerUnavailable();
                    return;
                }

                if (AuthorizationHelper.ChangePasswordStatus_Success(result.S))
                {
                    // The encrypted value is stored and saved at once, and the field then shows
                    // the new plain text, so a second change starts from the new password.
                    MusicManager.Settings.SetPassword(newPassword, true);
                    MusicManager.Settings.Save();

                    txtPassword.Text = txtNewPassword.Text;
                    txtNewPassword.Text = txtConfirmPassword.Text = string.Empty;

                    Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(PasswordChangedMessage), AuthorizationHelper.GetLabel(PasswordChangedTitle),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                Logger.LogMessage(result.EM, "83ac141c-6f70-4ab9-bd8e-98c3a55ada9a");
                Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(PasswordNotChangedMessage), AuthorizationHelper.GetLabel(PasswordNotChangedTitle),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                Logger.LogException("bd4e4697-0262-401e-97f9-220901045520", ex);
            }
        }

        private CPR ChangePassword(string oldPassword, string newPassword)
        {
            Cursor oldCursor = Cursor;
            try
            {
                Enabled = false;
                Cursor = Cursors.WaitCursor;

                // Recorded before the call, so a change that throws still counts.
                MusicManager.Settings.UpdateChangePasswordActivity(pServerTime);

                return pAuthorizationHelper.ChangePassword(oldPassword, newPassword);
            }
            catch (Exception ex)
            {
                Logger.LogException("4ff66f36-40cf-4ba1-8f71-40b56c8cbd1e", ex);
            }
            finally
            {
                Cursor = oldCursor;
                Enabled = true;
            }

            CPR result = new CPR();
            // Fallback for a thrown call: only S is set, to CPS.E, which
            // ChangePasswordStatus_Success is not expected to accept. That sends the handler to
            // the not-changed message.
            result.S = CPS.E;
            return result;
        }

        #endregion

        #region Messages

        private void ShowServerUnavailable()
        {
            try
            {
                // Shared by all three actions, both when there is no helper and when the service
                // was not reached.
                Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(ServerUnavailableMessage), AuthorizationHelper.GetLabel(ServerUnavailableTitle),
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                Logger.LogException("3adab429-1b26-4a1a-94ae-83f2d3f97ae5", ex);
            }
        }

        #endregion
    }
}
