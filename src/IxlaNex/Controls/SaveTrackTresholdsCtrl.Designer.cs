namespace IxlaNex.Controls
{
    partial class SaveTrackTresholdsCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.chbEnableMaxTrackSize = new ExCheckBox();
            this.chbEnableMinTrackSize = new ExCheckBox();
            this.lblMinTrackSize = new ExLabel();
            this.cmbMaxTrackSize = new ExComboBox();
            this.lblMaxTrackSize = new ExLabel();
            this.cmbMinTrackSize = new ExComboBox();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.chbEnableMaxTrackSize);
            this.pnlMain.Controls.Add(this.chbEnableMinTrackSize);
            this.pnlMain.Controls.Add(this.lblMinTrackSize);
            this.pnlMain.Controls.Add(this.cmbMaxTrackSize);
            this.pnlMain.Controls.Add(this.lblMaxTrackSize);
            this.pnlMain.Controls.Add(this.cmbMinTrackSize);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "721a06d4-777d-4f2f-ac9d-b0dd67cb7b1e";
            this.pnlMain.Size = new System.Drawing.Size(295, 45);
            this.pnlMain.TabIndex = 0;
            // 
            // chbEnableMaxTrackSize
            // 
            this.chbEnableMaxTrackSize.AutoSize = true;
            this.chbEnableMaxTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.chbEnableMaxTrackSize.Location = new System.Drawing.Point(151, 23);
            this.chbEnableMaxTrackSize.Name = "chbEnableMaxTrackSize";
            this.chbEnableMaxTrackSize.pCanResetSettings = true;
            this.chbEnableMaxTrackSize.pCustomizable = true;
            this.chbEnableMaxTrackSize.pDefaultValue = "false";
            this.chbEnableMaxTrackSize.pID = "df99b237-fe9c-4ab3-8d69-6348f98ff0f5";
            this.chbEnableMaxTrackSize.pSaveSettings = true;
            this.chbEnableMaxTrackSize.pValue = false;
            this.chbEnableMaxTrackSize.Size = new System.Drawing.Size(15, 14);
            this.chbEnableMaxTrackSize.TabIndex = 47;
            this.chbEnableMaxTrackSize.UseVisualStyleBackColor = true;
            this.chbEnableMaxTrackSize.CheckedChanged += new System.EventHandler(this.chbEnableMaxTrackSize_CheckedChanged);
            // 
            // chbEnableMinTrackSize
            // 
            this.chbEnableMinTrackSize.AutoSize = true;
            this.chbEnableMinTrackSize.Checked = true;
            this.chbEnableMinTrackSize.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbEnableMinTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.chbEnableMinTrackSize.Location = new System.Drawing.Point(5, 23);
            this.chbEnableMinTrackSize.Name = "chbEnableMinTrackSize";
            this.chbEnableMinTrackSize.pCanResetSettings = true;
            this.chbEnableMinTrackSize.pCustomizable = true;
            this.chbEnableMinTrackSize.pDefaultValue = "True";
            this.chbEnableMinTrackSize.pID = "0d33bd20-0694-4865-b2fb-698e9078b825";
            this.chbEnableMinTrackSize.pSaveSettings = true;
            this.chbEnableMinTrackSize.pValue = true;
            this.chbEnableMinTrackSize.Size = new System.Drawing.Size(15, 14);
            this.chbEnableMinTrackSize.TabIndex = 46;
            this.chbEnableMinTrackSize.UseVisualStyleBackColor = true;
            this.chbEnableMinTrackSize.CheckedChanged += new System.EventHandler(this.chbEnableMinTrackSize_CheckedChanged);
            // 
            // lblMinTrackSize
            // 
            this.lblMinTrackSize.AutoSize = true;
            this.lblMinTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblMinTrackSize.Location = new System.Drawing.Point(2, 3);
            this.lblMinTrackSize.Name = "lblMinTrackSize";
            this.lblMinTrackSize.pCustomizable = true;
            this.lblMinTrackSize.pID = "d4886ffc-213d-445e-8991-bbe98f366c6a";
            this.lblMinTrackSize.Size = new System.Drawing.Size(148, 13);
            this.lblMinTrackSize.TabIndex = 44;
            this.lblMinTrackSize.Text = "Do not Save Tracks less than";
            this.lblMinTrackSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmbMaxTrackSize
            // 
            this.cmbMaxTrackSize.DropDownHeight = 55;
            this.cmbMaxTrackSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMaxTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbMaxTrackSize.FormattingEnabled = true;
            this.cmbMaxTrackSize.IntegralHeight = false;
            this.cmbMaxTrackSize.Items.AddRange(new object[] {
            "5 MB",
            "7 MB",
            "10 MB",
            "15 MB",
            "25 MB",
            "50 MB",
            "100 MB",
            "200 MB",
            "300 MB",
            "400 MB",
            "500 MB",
            "600 MB",
            "700 MB",
            "800 MB",
            "900 MB",
            "1000 MB"});
            this.cmbMaxTrackSize.Location = new System.Drawing.Point(170, 19);
            this.cmbMaxTrackSize.MaxDropDownItems = 4;
            this.cmbMaxTrackSize.Name = "cmbMaxTrackSize";
            this.cmbMaxTrackSize.pCanResetSettings = true;
            this.cmbMaxTrackSize.pCustomizable = true;
            this.cmbMaxTrackSize.pDefaultValue = "8";
            this.cmbMaxTrackSize.pID = "815072f5-ffd2-4a25-be18-7f13ab7aa3d5";
            this.cmbMaxTrackSize.pSaveSettings = true;
            this.cmbMaxTrackSize.pValue = 8;
            this.cmbMaxTrackSize.Size = new System.Drawing.Size(120, 21);
            this.cmbMaxTrackSize.TabIndex = 43;
            // 
            // lblMaxTrackSize
            // 
            this.lblMaxTrackSize.AutoSize = true;
            this.lblMaxTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.lblMaxTrackSize.Location = new System.Drawing.Point(147, 3);
            this.lblMaxTrackSize.Name = "lblMaxTrackSize";
            this.lblMaxTrackSize.pCustomizable = true;
            this.lblMaxTrackSize.pID = "5cc163fe-a46c-4002-a602-b3addcee515b";
            this.lblMaxTrackSize.Size = new System.Drawing.Size(116, 13);
            this.lblMaxTrackSize.TabIndex = 45;
            this.lblMaxTrackSize.Text = "Split Tracks larger than";
            this.lblMaxTrackSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cmbMinTrackSize
            // 
            this.cmbMinTrackSize.DropDownHeight = 55;
            this.cmbMinTrackSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbMinTrackSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbMinTrackSize.FormattingEnabled = true;
            this.cmbMinTrackSize.IntegralHeight = false;
            this.cmbMinTrackSize.Items.AddRange(new object[] {
            "0.5 MB",
            "0.6 MB",
            "0.7 MB",
            "0.8 MB",
            "0.9 MB",
            "1.0 MB",
            "1.5 MB",
            "2.0 MB",
            "2.5 MB",
            "3.0 MB"});
            this.cmbMinTrackSize.Location = new System.Drawing.Point(24, 19);
            this.cmbMinTrackSize.MaxDropDownItems = 4;
            this.cmbMinTrackSize.Name = "cmbMinTrackSize";
            this.cmbMinTrackSize.pCanResetSettings = true;
            this.cmbMinTrackSize.pCustomizable = true;
            this.cmbMinTrackSize.pDefaultValue = "5";
            this.cmbMinTrackSize.pID = "a96c6acd-6bdf-4e52-be3b-2c0b9f9325c9";
            this.cmbMinTrackSize.pSaveSettings = true;
            this.cmbMinTrackSize.pValue = 5;
            this.cmbMinTrackSize.Size = new System.Drawing.Size(120, 21);
            this.cmbMinTrackSize.TabIndex = 42;
            // 
            // SaveTrackTresholdsCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "SaveTrackTresholdsCtrl";
            this.Size = new System.Drawing.Size(295, 45);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private ExPanel pnlMain;
        private ExCheckBox chbEnableMaxTrackSize;
        private ExCheckBox chbEnableMinTrackSize;
        private ExLabel lblMinTrackSize;
        private ExComboBox cmbMaxTrackSize;
        private ExLabel lblMaxTrackSize;
        private ExComboBox cmbMinTrackSize;
    }
}
