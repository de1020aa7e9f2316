/*
 * Shows a read-only release history in a rich text box. The constructor stores the releases and
 * puts the formatted latest version into the title. WriteReleases then walks the releases in key
 * order, and WriteReleaseInfo appends a blue underlined heading for each one, followed by bullets
 * split from its notes by ExtractBullets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MusicManager.MMService;

namespace MusicManager.Forms {

	internal partial class ReleaseHistoryForm : ExForm {
		private String LatestVersion    = String.Empty;
		/// <summary>
		/// SortedList enumerates keys in ascending order, so this order is the display order.
		/// </summary>
		private SortedList<Int32, RI> Releases = new SortedList<Int32, RI>();

		#region Init
		internal ReleaseHistoryForm(Form parentForm, Int32 latestVersion, SortedList<Int32, RI> releases) : base(parentForm) {
			try {
				this.InitializeComponent();
				this.LatestVersion = Classes.Helper.GetVersionString(latestVersion);
				this.Releases      = releases;
				this.Text          = BackgroundWorkers.AuthorizationHelper.GetMessage(550, this.LatestVersion);

				this.rtxtUpdateHistory.Clear();
				this.rtxtUpdateHistory.BulletIndent = 20;
				this.WriteReleases();
				// Appending leaves the caret at the end of the text, so the selection is reset and
				// the box scrolls back to the top.
				this.rtxtUpdateHistory.SelectionStart = 0;
				this.rtxtUpdateHistory.SelectionLength = 0;
				this.rtxtUpdateHistory.ScrollToCaret();
			} catch (Exception e) {
				// A failure is logged and swallowed, so the form can still open with partial text.
				Logger.LogException("f4276347-1852-41da-9914-03d3dfcc6fa9", e);
			}
		}
		#endregion

		private void btnClose_Click(object sender, EventArgs e) {
			this.Close();
		}

		private void ReleaseHistoryForm_Shown(object sender, EventArgs e) {
			this.btnClose.Focus();
		}

		private void WriteReleases() {
			try {
				foreach (Int32 releaseId in this.Releases.Keys) {
					this.WriteReleaseInfo(this.Releases[releaseId].V,
											 this.Releases[releaseId].D,
											 this.Releases[releaseId].N);
				}
			} catch (Exception e) {
				Logger.LogException("f0b1cbb6-09e3-4587-9105-30e65ba9d82d", e);
			}
		}

		private void WriteReleaseInfo(Int32 version, DateTime date, String notes) {
			try {
				// Each SelectedText assignment inserts at the caret using the Selection settings
				// made just before it.
				this.rtxtUpdateHistory.SelectionFont = new Font("Arial", 10, FontStyle.Underline);
				this.rtxtUpdateHistory.SelectionColor = Color.Blue;
				String sVersion = Classes.Helper.GetVersionString(version);
				this.rtxtUpdateHistory.SelectedText = BackgroundWorkers.AuthorizationHelper.GetMessage(549,
																			 sVersion,
																			 date.ToLongDateString() + " " + date.ToShortTimeString()
																			+ Environment.NewLine + Environment.NewLine);
				List<String> bullets = this.ExtractBullets(notes);
				foreach (String bullet in bullets) {
					this.rtxtUpdateHistory.SelectionFont = new Font("Arial", 9);
					this.rtxtUpdateHistory.SelectionBullet = true;
					this.rtxtUpdateHistory.SelectionColor = Color.Black;
					this.rtxtUpdateHistory.SelectedText = bullet + Environment.NewLine;
				}
				// Turns bullets off so the blank line between releases is not bulleted.
				this.rtxtUpdateHistory.SelectionBullet = false;
				this.rtxtUpdateHistory.SelectedText = Environment.NewLine;
			} catch (Exception e) {
				Logger.LogException("57ee26d0-c1cc-46e9-a10c-1745105e4d23", e);
			}
		}

		private List<String> ExtractBullets(String notes) {
			List<String> bullets = new List<String>();
			try {
				// The loop stops when no separator is left or one sits at index 0. For example,
				// "a@#%#@b@#%#@" yields "a", then "b", and then ends.
				for (Int32 index = notes.IndexOf("@#%#@"); index > 0;index = notes.IndexOf("@#%#@")) {
					String bullet = notes.Substring(0, index);
					bullets.Add(bullet);
					notes = notes.Replace(bullet + "@#%#@", String.Empty);
				}
			} catch (Exception e) {
				Logger.LogException("e6a412c2-4610-41bf-9700-2d3247088b12", e);
			}
			return bullets;
		}
	}
}
