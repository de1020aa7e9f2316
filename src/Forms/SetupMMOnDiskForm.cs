/*
 * Copies the program folder onto a chosen drive on a BackgroundWorker and reports progress against
 * a byte total given by the caller. Shown starts the worker with Paths.ProgramFilesMusicManager as
 * its argument. Copier_DoWork walks the tree through CopyDirectory, which skips folders picked out
 * by IsExcluded and adds each file's length to BytesCopied. Closing during the copy becomes a
 * confirmed stop request, and the form then closes from Copier_RunWorkerCompleted. That handler
 * deletes SetupPath after a failure or a stop. Otherwise it writes the batch file, hides the bin
 * folder's system folders and reports success.
 */
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MusicManager.Forms
{
    /// <summary>
    /// Sets Music Manager up on a disk (a USB disk or an iPod): copies the program's folder to the disk's
    /// "IxlaNex Music Manager" folder (without the included skins and the update folder, as the free space check
    /// counts it), showing the progress, then writes the batch file that starts it from the disk.
    /// Stopping it removes what was copied.
    /// </summary>
    internal class SetupMMOnDiskForm : ExForm
    {
        #region Label Ids

        /// <summary>
        /// Ids passed to AuthorizationHelper.GetLabel or GetMessage to get the texts shown by this
        /// form.
        /// </summary>
        private const int SettingUpMessage = 586;
        private const int SetUpDoneMessage = 587;
        private const int SetUpDoneTitle = 589;
        private const int SetUpFailedMessage = 590;
        private const int SetUpFailedTitle = 591;
        private const int CopyProgressMessage = 592;
        private const int StopSetUpMessage = 593;
        private const int SetUpTitleLabel = 233;
        private const int ConfirmTitleLabel = 47;
        private const int CancelLabel = 199;

        #endregion

        #region Designer Variables

        private System.ComponentModel.IContainer components = null;
        private ExLabel lblStatus;
        private ExProgressBar prgSetup;
        private ExLabel lblProgress;
        private ExButton btnCancel;

        #endregion

        #region Fields

        private DriveInfo Disk;
        /// <summary>
        /// Denominator of the progress percentage. It is set once in the constructor and never
        /// below 1.
        /// </summary>
        private long BytesNeeded;
        /// <summary>
        /// Written by the worker thread after each file. The UI thread reads it in ShowProgress.
        /// </summary>
        private long BytesCopied = 0;
        /// <summary>
        /// Both the copy's destination and the folder deleted when the setup fails or is stopped.
        /// </summary>
        private string SetupPath = string.Empty;
        private BackgroundWorker Copier = new BackgroundWorker();

        #endregion

        #region Constructor

        internal SetupMMOnDiskForm(Form parentForm, DriveInfo disk, long bytesNeeded)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();

                Disk = disk;
                // Clamped so the percentage division never divides by zero. For example, 0 becomes
                // 1, and after one 500-byte file the percentage is min(100, 50000) = 100.
                BytesNeeded = Math.Max(1, bytesNeeded);
                // Worked out once here because IsExcluded also compares against it while copying.
                SetupPath = Helper.GetMusicManagerSetupPathOnDisk(disk);

                Text = AuthorizationHelper.GetLabel(SetUpTitleLabel);
                lblStatus.Text = AuthorizationHelper.GetMessage(SettingUpMessage, pDiskName);
                btnCancel.Text = AuthorizationHelper.GetLabel(CancelLabel);
                // Shows the starting "0 of total" text before the first progress report.
                ShowProgress();

                // Handlers are wired here, but the worker starts only in Shown, so no progress
                // arrives before the form is visible.
                Copier.WorkerReportsProgress = true;
                Copier.WorkerSupportsCancellation = true;
                Copier.DoWork += new DoWorkEventHandler(Copier_DoWork);
                Copier.ProgressChanged += new ProgressChangedEventHandler(Copier_ProgressChanged);
                Copier.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Copier_RunWorkerCompleted);
            }
            catch (Exception ex)
            {
                Logger.LogException("47ca8985-057a-4981-b88e-68d33d163dd4", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The worker is a plain field, not held in components, so it is disposed
                // explicitly.
                Copier.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The disk as the user knows it: its label and its root.
        /// </summary>
        private string pDiskName
        {
            get
            {
                try
                {
                    // The label is read only from a ready drive. A label "DATA" on "E:\" gives
                    // "DATA (E:\)", and an empty label gives just "E:\".
                    string volumeLabel = Disk.IsReady ? Disk.VolumeLabel : string.Empty;
                    return string.IsNullOrEmpty(volumeLabel) ? Disk.Name : volumeLabel + " (" + Disk.Name + ")";
                }
                catch (Exception ex)
                {
                    Logger.LogException("7cd4b228-ad0e-4afd-9e25-a19b5843d504", ex);
                }
                // Fallback when reading the drive threw: the root name, or empty for a null Disk.
                return (Disk == null) ? string.Empty : Disk.Name;
            }
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            this.lblStatus = new ExLabel();
            this.prgSetup = new ExProgressBar();
            this.lblProgress = new ExLabel();
            this.btnCancel = new ExButton();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new Point(10, 10);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.pCustomizable = true;
            this.lblStatus.pID = "lblStatus.SetupMMOnDiskForm..";
            this.lblStatus.Size = new Size(340, 30);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "Setting up Music Manager on the disk...";
            // 
            // prgSetup
            // 
            this.prgSetup.Location = new Point(10, 44);
            this.prgSetup.Maximum = 100;
            this.prgSetup.Name = "prgSetup";
            this.prgSetup.Size = new Size(340, 18);
            this.prgSetup.TabIndex = 1;
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new Point(10, 68);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.pCustomizable = true;
            this.lblProgress.pID = "lblProgress.SetupMMOnDiskForm..";
            this.lblProgress.TabIndex = 2;
            this.lblProgress.Text = "0 B of 0 B";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.Location = new Point(255, 92);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.pCustomizable = true;
            this.btnCancel.pID = "btnCancel.SetupMMOnDiskForm..";
            this.btnCancel.Size = new Size(95, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // SetupMMOnDiskForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 241, 245);
            this.ClientSize = new Size(360, 124);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.prgSetup);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupMMOnDiskForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Set Up Music Manager on a Disk";
            this.Shown += new EventHandler(this.SetupMMOnDiskForm_Shown);
            this.FormClosing += new FormClosingEventHandler(this.SetupMMOnDiskForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Event Handlers

        private void SetupMMOnDiskForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // Guarded because RunWorkerAsync throws InvalidOperationException on a worker that
                // is already running.
                if (!Copier.IsBusy)
                {
                    Copier.RunWorkerAsync(Paths.ProgramFilesMusicManager);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("17d4268c-f651-4bb0-980e-58cf9260b4b8", ex);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Goes through FormClosing, which turns this into a stop request while copying.
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("2ebfaad4-658e-4477-9943-d1b2a2b0f371", ex);
            }
        }

        /// <summary>
        /// While copying, closing asks to stop; the form closes once the copying has stopped.
        /// </summary>
        private void SetupMMOnDiskForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // An idle worker lets the close go ahead. This includes the Close calls from
                // RunWorkerCompleted, since the worker is no longer busy when that event runs.
                if (!Copier.IsBusy)
                {
                    return;
                }

                // Every close is refused while busy. The form closes later from
                // RunWorkerCompleted.
                e.Cancel = true;

                // A stop was already requested, so a repeated close does not ask again.
                if (Copier.CancellationPending)
                {
                    return;
                }

                if (Classes.CustomMessageBox.Show(AuthorizationHelper.GetLabel(StopSetUpMessage), AuthorizationHelper.GetLabel(ConfirmTitleLabel),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // CancelAsync only sets CancellationPending. CopyDirectory checks it before
                    // each file, so the copy stops after the current file at the latest.
                    btnCancel.Enabled = false;
                    Copier.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("bc0342fc-14df-4e33-b335-2f70bdff0840", ex);
            }
        }

        #endregion

        #region Copying

        private void Copier_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set to false first so an exception before the end leaves a failed result.
            e.Result = false;
            try
            {
                DirectoryInfo source = new DirectoryInfo((string)e.Argument);
                Helper.EnsureDirectoryExists(SetupPath);

                if (!CopyDirectory(source, new DirectoryInfo(SetupPath)))
                {
                    // Marks the run as cancelled, so RunWorkerCompleted deletes the partial copy
                    // without showing the failure message.
                    e.Cancel = true;
                    return;
                }

                e.Result = true;
            }
            catch (Exception ex)
            {
                // The exception is caught here, so e.Error stays null. The false result alone then
                // sends RunWorkerCompleted down the failure path.
                Logger.LogException("a82eca16-45e0-4504-b184-1f738a540697", ex);
            }
        }

        /// <summary>
        /// Copies the folder's files and sub folders (but the included skins, the update folder and the set up
        /// folder itself); false when asked to stop.
        /// </summary>
        private bool CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            Helper.EnsureDirectoryExists(destination);

            foreach (FileInfo file in source.GetFiles())
            {
                if (Copier.CancellationPending)
                {
                    return false;
                }

                // Existing files are overwritten, so a setup over leftover files still succeeds.
                file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
                BytesCopied += file.Length;
                // The percentage uses long arithmetic and is capped before the int cast. For
                // example, 500,000 of 2,000,000 bytes gives 25, and a total above the estimate
                // stays at 100.
                Copier.ReportProgress((int)Math.Min(100, BytesCopied * 100 / BytesNeeded));
            }

            // Files are copied before sub folders, and IsExcluded is checked for every sub folder
            // at every depth.
            foreach (DirectoryInfo folder in source.GetDirectories())
            {
                if (IsExcluded(folder))
                {
                    continue;
                }

                // A false result from any level unwinds the whole recursion at once.
                if (!CopyDirectory(folder, new DirectoryInfo(Path.Combine(destination.FullName, folder.Name))))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsExcluded(DirectoryInfo folder)
        {
            try
            {
                // The skins and update folders are matched by name, ignoring case. The last test
                // stops the copy from entering SetupPath when it lies inside the source.
                return string.Equals(folder.Name, FolderConstants.IncludedSkinsFolder, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(folder.Name, FolderConstants.UpdateFolder, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(folder.FullName.TrimEnd(Path.DirectorySeparatorChar),
                        new DirectoryInfo(SetupPath).FullName.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Logger.LogException("ddce563b-dfc6-4172-b36a-7328ce682a72", ex);
            }
            // When the check throws, the folder is not excluded and is copied.
            return false;
        }

        private void Copier_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Clamped so an out-of-range value cannot make the progress bar throw.
                prgSetup.Value = Math.Max(prgSetup.Minimum, Math.Min(prgSetup.Maximum, e.ProgressPercentage));
                ShowProgress();
            }
            catch (Exception ex)
            {
                Logger.LogException("56e77847-516e-4844-a87a-4fa51e56d50f", ex);
            }
        }

        private void ShowProgress()
        {
            try
            {
                lblProgress.Text = AuthorizationHelper.GetMessage(CopyProgressMessage,
                    Helper.GetFileSizeString(BytesCopied), Helper.GetFileSizeString(BytesNeeded));
            }
            catch (Exception ex)
            {
                Logger.LogException("f1b048a0-85c8-40d8-83d7-66765dc12b11", ex);
            }
        }

        private void Copier_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The setup counts as done only when it was not cancelled, no error escaped the
                // worker and the result is true.
                bool done = !e.Cancelled && e.Error == null && Convert.ToBoolean(e.Result);

                if (!done)
                {
                    // The partial copy is removed both after a failure and after a user-requested
                    // stop.
                    Helper.DeleteDirectory(SetupPath, true);

                    // A stop requested by the user shows no message. Only a real failure does.
                    if (!e.Cancelled)
                    {
                        Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(SetUpFailedMessage, pDiskName), AuthorizationHelper.GetLabel(SetUpFailedTitle),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    DialogResult = DialogResult.Cancel;
                    Close();
                    return;
                }

                // The batch file and folder hiding run only after a complete copy.
                Helper.CreateLaunchMMBatchFile(Disk);
                Helper.HideSystemFolders(Path.Combine(SetupPath, FolderConstants.BinFolder));

                // The bar is filled because the last reported percentage can be below 100 when the
                // byte total overestimates the copy.
                prgSetup.Value = prgSetup.Maximum;
                Classes.CustomMessageBox.Show(AuthorizationHelper.GetMessage(SetUpDoneMessage, pDiskName), AuthorizationHelper.GetLabel(SetUpDoneTitle),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Logger.LogException("69863c13-3855-4d50-aeb8-011d35fb9906", ex);
            }
        }

        #endregion
    }
}
