/*
 * Shows a modal picker of disks and returns the user's choice. The constructor sets up a
 * single-select details list and fills it in one of three ways: with USB drives for the removable
 * type, with CD drives the caller passes in from Windows Media Player, or with ready drives of the
 * CD type found by a scan. An optional disk can be left out of the list. Each row's Name holds the
 * drive root, and the OK handler turns the selected row's Name into the DriveInfo exposed by
 * pSelectedDisk. Both buttons set DialogResult and hide the form by setting its opacity to zero.
 */
namespace MusicManager.Forms {
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.IO;

	using BackgroundWorkers;
	using Classes;

	using WMPLib;

	#region SelectDiskPromptForm
	/// <summary>
	/// Form to let the user select a disk: a removable disk to set Music Manager up on, a CD burner or a CD to rip
	/// </summary>
	internal class SelectDiskPromptForm : ExForm {
		#region Designer Variables
		private System.ComponentModel.IContainer components;
		private IxlaNex.Controls.ExListView lvAvailableDisks;
		private IxlaNex.Controls.ExButton btnCancel;
		private IxlaNex.Controls.ExButton btnOK;
		#endregion

		#region Member Variables
		/// <summary>
		/// Type of disk to load
		/// </summary>
		private DriveType DiskType;
		/// <summary>
		/// The disk that the user has selected
		/// </summary>
		private DriveInfo SelectedDisk;
		/// <summary>
		/// Optional disk to exclude from the list
		/// </summary>
		private DriveInfo DiskToExclude;
		#endregion

		#region External Properties
		/// <summary>
		/// Returns the disk that the user selects
		/// </summary>
		internal DriveInfo pSelectedDisk {
			get {
				return SelectedDisk;
			}
		}

		/// <summary>
		/// The list is filled inside the constructor, so this is meaningful right after
		/// construction and lets a caller skip showing an empty dialog.
		/// </summary>
		internal bool pRequestedDisksFound {
			get {
				return lvAvailableDisks.Items.Count > 0;
			}
		}
		#endregion

		#region Constructors
		internal SelectDiskPromptForm(Form parentForm, DriveType diskType)
			: this(parentForm, diskType, null, null, null) {
		}
		/// <summary>
		/// Takes the CD type and lists the given drives instead of scanning the system.
		/// </summary>
		internal SelectDiskPromptForm(Form parentForm, List<IWMPCdrom> availableCDRoms)
			: this(parentForm, DriveType.CDRom, null, null, availableCDRoms) {
		}
		internal SelectDiskPromptForm(Form parentForm, DriveType diskType, System.Drawing.Icon icon, DriveInfo diskToExclude)
			: this(parentForm, diskType, icon, diskToExclude, null) {
		}
		/// <summary>
		/// Any exception here is logged and swallowed, so the form can come back only partly set
		/// up, possibly with an empty list.
		/// </summary>
		internal SelectDiskPromptForm(Form parentForm, DriveType diskType, System.Drawing.Icon icon, DriveInfo diskToExclude, List<IWMPCdrom> cdRoms)
			: base(parentForm) {

			try {
				InitializeComponent();

				DiskType = diskType;
				DiskToExclude = diskToExclude;

				// A null icon hides the icon and overrides the one the designer code loaded from
				// resources.
				if (icon != null) {
					this.ShowIcon = true;
					this.Icon = icon;
				}
				else {
					this.ShowIcon = false;
					this.Icon = null;
				}

				lvAvailableDisks.ClearItems();
				lvAvailableDisks.Columns.Clear();
				btnOK.Enabled = false;
				lvAvailableDisks.View = View.Details;
				lvAvailableDisks.LabelEdit = false;
				lvAvailableDisks.AllowColumnReorder = false;
				lvAvailableDisks.CheckBoxes = false;
				lvAvailableDisks.FullRowSelect = true;
				lvAvailableDisks.Sorting = SortOrder.Ascending;
				lvAvailableDisks.pAutoResizeColumnIndex = 0;

				// Only the Removable and CDRom types get columns and rows; any other type leaves
				// the list empty, so pRequestedDisksFound is false.
				if (DiskType == DriveType.Removable) {
					lvAvailableDisks.pID = "c8ce18d3-fdb2-4f65-b134-708e2c6dec60";
					lvAvailableDisks.Columns.Add(AuthorizationHelper.GetLabel(575), 250, HorizontalAlignment.Left);
					lvAvailableDisks.Columns.Add(AuthorizationHelper.GetLabel(576), 80, HorizontalAlignment.Center);
					lvAvailableDisks.Initialize();
					LoadUSBDisks();
				}
				else if (DiskType == DriveType.CDRom) {
					lvAvailableDisks.pID = "1866df1f-9892-4c19-aa0b-5c5616c3ec7d";
					lvAvailableDisks.Columns.Add(AuthorizationHelper.GetLabel(15), 330, HorizontalAlignment.Left);
					lvAvailableDisks.Initialize();
					if (cdRoms != null)
						LoadCDRoms(cdRoms);
					else
						LoadNonUSBDisks();
				}

				lvAvailableDisks.pEnableContextMenu = true;
			}
			catch (Exception ex) {
				Logger.LogException("52526605-4287-49b6-8158-f7224a63c7d7", ex);
			}
		}
		#endregion

		#region Disposal
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Designer
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectDiskPromptForm));
			this.lvAvailableDisks = new IxlaNex.Controls.ExListView();
			this.btnCancel = new IxlaNex.Controls.ExButton();
			this.btnOK = new IxlaNex.Controls.ExButton();
			this.SuspendLayout();
			// 
			// lvAvailableDisks
			// 
			this.lvAvailableDisks.Location = new System.Drawing.Point(3, 4);
			this.lvAvailableDisks.MultiSelect = false;
			this.lvAvailableDisks.Name = "lvAvailableDisks";
			this.lvAvailableDisks.pCustomizable = true;
			this.lvAvailableDisks.pID = "lvAvailableDisks.SelectDiskPromptForm..";
			this.lvAvailableDisks.Size = new System.Drawing.Size(354, 108);
			this.lvAvailableDisks.TabIndex = 0;
			this.lvAvailableDisks.UseCompatibleStateImageBehavior = false;
			this.lvAvailableDisks.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvAvailableDisks_MouseDoubleClick);
			this.lvAvailableDisks.SelectedIndexChanged += new System.EventHandler(this.lvAvailableDisks_SelectedIndexChanged);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(202, 117);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.pCustomizable = true;
			this.btnCancel.pID = "btnCancel.SelectDiskPromptForm..";
			this.btnCancel.Size = new System.Drawing.Size(95, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(66, 117);
			this.btnOK.Name = "btnOK";
			this.btnOK.pCustomizable = true;
			this.btnOK.pID = "btnOK.SelectDiskPromptForm..";
			this.btnOK.Size = new System.Drawing.Size(95, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.TabStop = false;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// SelectDiskPromptForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(361, 144);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lvAvailableDisks);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectDiskPromptForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Disk";
			this.ResumeLayout(false);
		}
		#endregion

		#region Methods
		/// <summary>
		///	Searches for all connected USB/External drives on the system and loads them into the listview
		/// </summary>
		private void LoadUSBDisks() {
			try {
				List<Helper.DiskInfo> drives = Helper.FindUSBDrives();

				foreach (Helper.DiskInfo drive in drives) {
					// ignore the optional disk passed in for exclusion
					if ((DiskToExclude == null) || (!DiskToExclude.Name.ToLower().StartsWith(drive.Name.ToLower()))) {
						ListViewItem newitem = new ListViewItem();

						// The row Name keeps the drive root, which btnOK_Click passes to the
						// DriveInfo constructor.
						newitem.Name = drive.Name;
						newitem.Text = drive.Name + " " + drive.VolumeName;

						ListViewItem.ListViewSubItem newsubitem = new ListViewItem.ListViewSubItem();
						// If free space cannot be formatted, the row is still added and its size
						// column shows label 577 instead.
						try {
							newsubitem.Text = Helper.GetFileSizeString(Convert.ToUInt64(drive.FreeSpace));
						}
						catch (Exception) {
							newsubitem.Text = AuthorizationHelper.GetLabel(577);
						}
						newitem.SubItems.Add(newsubitem);

						lvAvailableDisks.Items.Add(newitem);
					}
				}
			}
			catch (Exception ex) {
				Logger.LogException("ed8bca38-4092-4f99-a65e-64bcf6d2cb30", ex);
			}
		}
		/// <summary>
		///	Searches for all ready drives of the requested type on the system and loads them into the listview
		/// </summary>
		private void LoadNonUSBDisks() {
			try {
				foreach (DriveInfo drive in DriveInfo.GetDrives()) {
					// ignore any drive that isnt ready, isnt the specified drive type, or is the optional exclude disk (for copying disks of the same type)
					if ((!drive.IsReady) || (drive.DriveType != DiskType) || (drive.Name == "a" + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar))
						continue;
					else if ((DiskToExclude != null) && (DiskToExclude.Name == drive.Name))
						continue;

					ListViewItem newitem = new ListViewItem();
					newitem.Name = drive.Name;
					// Removing the separator turns "D:\" with the label "Audio" into "D: Audio".
					newitem.Text = drive.Name.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty) + " " + drive.VolumeLabel;

					ListViewItem.ListViewSubItem newsubitem = new ListViewItem.ListViewSubItem();

					lvAvailableDisks.Items.Add(newitem);
				}
			}
			catch (Exception ex) {
				Logger.LogException("c7d09719-7e30-4fef-8cec-a195fbe681d8", ex);
			}
		}

		private void LoadCDRoms(List<IWMPCdrom> cdRoms) {
			try {
				foreach (IWMPCdrom cdrom in cdRoms) {
					// Each Windows Media Player drive specifier is converted to a DriveInfo so its
					// rows have the same Name format as the scanned rows.
					DriveInfo drive = new DriveInfo(cdrom.driveSpecifier);

					ListViewItem newitem = new ListViewItem();
					newitem.Name = drive.Name;
					// The volume label is read only when the drive is ready, so a drive with no
					// disc still gets a row showing just its letter.
					newitem.Text = drive.Name.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty) + " " + (drive.IsReady ? drive.VolumeLabel : string.Empty);

					ListViewItem.ListViewSubItem newsubitem = new ListViewItem.ListViewSubItem();

					lvAvailableDisks.Items.Add(newitem);
				}
			}
			catch (Exception ex) {
				Logger.LogException("0c2293da-16b8-4b3f-a1da-4915b20b89d4", ex);
			}
		}
		#endregion

		#region Events
		private void lvAvailableDisks_SelectedIndexChanged(object sender, EventArgs e) {
			try {
				// Clearing SelectedDisk makes the OK handler rebuild it from whatever row is
				// selected at that moment.
				btnOK.Enabled = lvAvailableDisks.SelectedItems.Count > 0;
				SelectedDisk = null;
			}
			catch (Exception ex) {
				Logger.LogException("77fb918d-4151-41df-8f8a-d5460a89bfda", ex);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
			this.Opacity = 0;
		}

		private void btnOK_Click(object sender, EventArgs e) {
			try {
				// If the DriveInfo constructor throws, SelectedDisk stays null while DialogResult
				// is still OK, so callers must check pSelectedDisk for null.
				if (lvAvailableDisks.SelectedItems.Count > 0)
					SelectedDisk = new DriveInfo(lvAvailableDisks.SelectedItems[0].Name);
			}
			catch (Exception) {
				SelectedDisk = null;
			}

			this.DialogResult = DialogResult.OK;
			this.Opacity = 0;
		}

		private void lvAvailableDisks_MouseDoubleClick(object sender, MouseEventArgs e) {
			try {
				// A double-click with no row selected does nothing; otherwise it goes through the
				// same path as pressing OK.
				if (lvAvailableDisks.SelectedItems.Count <= 0)
					return;

				btnOK_Click(btnOK, new EventArgs());
			}
			catch (Exception ex) {
				Logger.LogException("e8780acf-918d-4110-b855-623141baf233", ex);
			}
		}
		#endregion
	}
	#endregion
}
