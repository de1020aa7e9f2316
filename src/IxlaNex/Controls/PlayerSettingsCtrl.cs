/*
 * A user control that stacks a "Music Folder" label, a read-only folder text box, a browse button
 * and a check box on one panel that fills the control, and exposes the four through internal
 * properties for a host to use. The check box starts checked. Tool tips are not set by the
 * constructor: SetToolTips must be called afterwards, and it fetches each text from
 * AuthorizationHelper by label number.
 */
using System;
using System.ComponentModel;

using System.Windows.Forms;

using ExControls = IxlaNex.Controls;

using MusicManager;
using MusicManager.BackgroundWorkers;


namespace IxlaNex.Controls
{
	/// <summary>
	/// Player settings control.
	/// </summary>
	internal class PlayerSettingsCtrl : ExUserControl
	{

		// Required designer variable.
		private Container components = null;
		/// <summary>
		/// Scrolls when the control is shown smaller than its 343 by 92 layout, because AutoScroll
		/// is on.
		/// </summary>
		private ExPanel pnlPlayerSettings;
		private ExButton btnBrowseMusicTabFolder;
		private ExLabel lblMusicTabFolder;
		private ExTextBox txtMusicTabFolder;
		private ExCheckBox chbExplorerIntegration;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Designer generated code
		/// <summary>
		/// Initializes the Designer's Temporal Site.
		/// Don't edit this code manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlPlayerSettings = new ExControls.ExPanel();
			this.chbExplorerIntegration = new ExControls.ExCheckBox();
			this.btnBrowseMusicTabFolder = new ExControls.ExButton();
			this.lblMusicTabFolder = new ExControls.ExLabel();
			this.txtMusicTabFolder = new ExControls.ExTextBox();
			this.pnlPlayerSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlPlayerSettings
			// 
			this.pnlPlayerSettings.AutoScroll = true;
			this.pnlPlayerSettings.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.pnlPlayerSettings.Controls.Add(this.chbExplorerIntegration);
			this.pnlPlayerSettings.Controls.Add(this.btnBrowseMusicTabFolder);
			this.pnlPlayerSettings.Controls.Add(this.lblMusicTabFolder);
			this.pnlPlayerSettings.Controls.Add(this.txtMusicTabFolder);
			this.pnlPlayerSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlPlayerSettings.Location = new System.Drawing.Point(0, 0);
			this.pnlPlayerSettings.Name = "pnlPlayerSettings";
			this.pnlPlayerSettings.pCustomizable = true;
			this.pnlPlayerSettings.pID = "pnlPlayerSettings.PlayerSettingsCtrl...";
			this.pnlPlayerSettings.pTooltipID = null;
			this.pnlPlayerSettings.Size = new System.Drawing.Size(343, 92);
			this.pnlPlayerSettings.TabIndex = 54;
			// 
			// chbExplorerIntegration
			// 
			this.chbExplorerIntegration.AutoSize = true;
			this.chbExplorerIntegration.Checked = true;
			this.chbExplorerIntegration.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chbExplorerIntegration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.chbExplorerIntegration.Location = new System.Drawing.Point(5, 45);
			this.chbExplorerIntegration.Name = "chbExplorerIntegration";
			this.chbExplorerIntegration.pCanResetSettings = false;
			this.chbExplorerIntegration.pCustomizable = true;
			this.chbExplorerIntegration.pDefaultValue = "";
			this.chbExplorerIntegration.pID = "chbExplorerIntegration.pnlPlayerSettings.PlayerSettingsCtrl...";
			this.chbExplorerIntegration.pSaveSettings = false;
			this.chbExplorerIntegration.pTooltipID = null;
			this.chbExplorerIntegration.pValue = true;
			this.chbExplorerIntegration.Size = new System.Drawing.Size(167, 17);
			this.chbExplorerIntegration.TabIndex = 3;
			this.chbExplorerIntegration.Text = "Windows Explorer  Integration";
			this.chbExplorerIntegration.UseVisualStyleBackColor = true;
			// 
			// btnBrowseMusicTabFolder
			// 
			this.btnBrowseMusicTabFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBrowseMusicTabFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.btnBrowseMusicTabFolder.Location = new System.Drawing.Point(245, 16);
			this.btnBrowseMusicTabFolder.Name = "btnBrowseMusicTabFolder";
			this.btnBrowseMusicTabFolder.pCustomizable = true;
			this.btnBrowseMusicTabFolder.pEnableContextMenu = true;
			this.btnBrowseMusicTabFolder.pID = "btnBrowseMusicTabFolder.pnlPlayerSettings.PlayerSettingsCtrl...";
			this.btnBrowseMusicTabFolder.pTooltipID = null;
			this.btnBrowseMusicTabFolder.Size = new System.Drawing.Size(95, 23);
			this.btnBrowseMusicTabFolder.TabIndex = 2;
			this.btnBrowseMusicTabFolder.Text = "Browse...";
			this.btnBrowseMusicTabFolder.UseVisualStyleBackColor = true;
			// 
			// lblMusicTabFolder
			// 
			this.lblMusicTabFolder.AutoSize = true;
			this.lblMusicTabFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.lblMusicTabFolder.Location = new System.Drawing.Point(2, 2);
			this.lblMusicTabFolder.Name = "lblMusicTabFolder";
			this.lblMusicTabFolder.pCustomizable = true;
			this.lblMusicTabFolder.pID = "lblMusicTabFolder.pnlPlayerSettings.PlayerSettingsCtrl...";
			this.lblMusicTabFolder.pTooltipID = null;
			this.lblMusicTabFolder.Size = new System.Drawing.Size(67, 13);
			this.lblMusicTabFolder.TabIndex = 55;
			this.lblMusicTabFolder.Text = "Music Folder";
			this.lblMusicTabFolder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// txtMusicTabFolder
			// 
			this.txtMusicTabFolder.AcceptsReturn = true;
			this.txtMusicTabFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtMusicTabFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.txtMusicTabFolder.Location = new System.Drawing.Point(5, 18);
			this.txtMusicTabFolder.Name = "txtMusicTabFolder";
			this.txtMusicTabFolder.pCanResetSettings = false;
			this.txtMusicTabFolder.pDefaultValue = "";
			this.txtMusicTabFolder.pID = "8d065d9c-675b-4b98-baa0-ddbaeea9dcbf";
			this.txtMusicTabFolder.pSaveSettings = false;
			this.txtMusicTabFolder.pTooltipID = null;
			this.txtMusicTabFolder.pValue = "";
			this.txtMusicTabFolder.ReadOnly = true;
			this.txtMusicTabFolder.Size = new System.Drawing.Size(234, 20);
			this.txtMusicTabFolder.TabIndex = 54;
			// 
			// PlayerSettingsCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.Controls.Add(this.pnlPlayerSettings);
			this.Name = "PlayerSettingsCtrl";
			this.Size = new System.Drawing.Size(343, 92);
			this.pnlPlayerSettings.ResumeLayout(false);
			this.pnlPlayerSettings.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		#region Public properties
		/// <summary> Gets the music folder label.</summary>
		internal Label pLblMusicTabFolder { get { return lblMusicTabFolder; } }

		/// <summary> Gets the music folder text box.</summary>
		internal ExTextBox pTxtMusicTabFolder { get { return txtMusicTabFolder; } }

		/// <summary> Gets the music folder browse button.</summary>
		internal Button pBtnBrowseMusicTabFolder { get { return btnBrowseMusicTabFolder; } }

		/// <summary> Gets the explorer integration check box.</summary>
		internal CheckBox pChbExplorerIntegration { get { return chbExplorerIntegration; } }
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public PlayerSettingsCtrl()
		{
			InitializeComponent();

		}

		/// <summary>
		/// Reads labels and sets the tool tips of all the controls
		/// </summary>
		internal void SetToolTips()
		{
			// A failure while reading labels is logged and not rethrown, so the caller goes on;
			// tool tips set before the failing call stay in place.
			try
			{
				chbExplorerIntegration.SetToolTip( AuthorizationHelper.GetLabel ( 204 ));
				// The text box, label and browse button share one label number, so the whole
				// folder row shows the same tip.
				txtMusicTabFolder.SetToolTip( AuthorizationHelper.GetLabel ( 529 ) );
				lblMusicTabFolder.SetToolTip( AuthorizationHelper.GetLabel ( 529 ) );
				btnBrowseMusicTabFolder.SetToolTip( AuthorizationHelper.GetLabel ( 529 ) );
			}
			catch( Exception exc )
			{
				Logger.LogException ("2edac905-ef65-42e3-959a-0d217d88658e", exc );
			}

		}		

	}
}
