namespace MusicManager.Forms {

	internal partial class ReleaseHistoryForm {
		private System.ComponentModel.IContainer components = null;
		private IxlaNex.Controls.ExButton btnClose;
		private System.Windows.Forms.RichTextBox rtxtUpdateHistory;

		protected override void Dispose(bool disposing) {
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.btnClose = new IxlaNex.Controls.ExButton();
			this.rtxtUpdateHistory = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(187, 206);
			this.btnClose.Name = "btnClose";
			this.btnClose.pCustomizable = true;
			this.btnClose.pEnableContextMenu = true;
			this.btnClose.pID = "btnClose.ReleaseHistoryForm..";
			this.btnClose.Size = new System.Drawing.Size(95, 23);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// rtxtUpdateHistory
			// 
			this.rtxtUpdateHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.rtxtUpdateHistory.Location = new System.Drawing.Point(0, 0);
			this.rtxtUpdateHistory.Name = "rtxtUpdateHistory";
			this.rtxtUpdateHistory.ReadOnly = true;
			this.rtxtUpdateHistory.Size = new System.Drawing.Size(464, 200);
			this.rtxtUpdateHistory.TabIndex = 0;
			this.rtxtUpdateHistory.Text = "";
			// 
			// ReleaseHistoryForm
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(240, 241, 245);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(464, 234);
			this.Controls.Add(this.rtxtUpdateHistory);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(480, 268);
			this.Name = "ReleaseHistoryForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Shown += new System.EventHandler(this.ReleaseHistoryForm_Shown);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
