namespace IxlaNex.Controls
{
    partial class RadioFilterCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new IxlaNex.Controls.ExPanel();
            this.rdbSearchByKeyword = new IxlaNex.Controls.ExRadioButton();
            this.rdbSearchByGenre = new IxlaNex.Controls.ExRadioButton();
            this.cmbGenre = new IxlaNex.Controls.ExComboBox();
            this.cmbSubGenre = new IxlaNex.Controls.ExComboBox();
            this.txtKeyword = new IxlaNex.Controls.ExTextBox();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.rdbSearchByKeyword);
            this.pnlMain.Controls.Add(this.rdbSearchByGenre);
            this.pnlMain.Controls.Add(this.cmbGenre);
            this.pnlMain.Controls.Add(this.cmbSubGenre);
            this.pnlMain.Controls.Add(this.txtKeyword);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.RadioFilterCtrl..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new System.Drawing.Size(402, 51);
            this.pnlMain.TabIndex = 1;
            // 
            // rdbSearchByKeyword
            // 
            this.rdbSearchByKeyword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.rdbSearchByKeyword.AutoSize = true;
            this.rdbSearchByKeyword.BackColor = System.Drawing.Color.Transparent;
            this.rdbSearchByKeyword.Location = new System.Drawing.Point(1, 29);
            this.rdbSearchByKeyword.Name = "rdbSearchByKeyword";
            this.rdbSearchByKeyword.pCanResetSettings = false;
            this.rdbSearchByKeyword.pCustomizable = true;
            this.rdbSearchByKeyword.pDefaultValue = "";
            this.rdbSearchByKeyword.pID = "rdbSearchByKeyword.RadioFilterCtrl..";
            this.rdbSearchByKeyword.pSaveSettings = false;
            this.rdbSearchByKeyword.pTooltipID = null;
            this.rdbSearchByKeyword.pValue = ((object)(false));
            this.rdbSearchByKeyword.Size = new System.Drawing.Size(120, 17);
            this.rdbSearchByKeyword.TabIndex = 23;
            this.rdbSearchByKeyword.Text = "Search by Keyword:";
            this.rdbSearchByKeyword.UseVisualStyleBackColor = false;
            // 
            // rdbSearchByGenre
            // 
            this.rdbSearchByGenre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.rdbSearchByGenre.AutoSize = true;
            this.rdbSearchByGenre.BackColor = System.Drawing.Color.Transparent;
            this.rdbSearchByGenre.Checked = true;
            this.rdbSearchByGenre.Location = new System.Drawing.Point(1, 5);
            this.rdbSearchByGenre.Name = "rdbSearchByGenre";
            this.rdbSearchByGenre.pCanResetSettings = false;
            this.rdbSearchByGenre.pCustomizable = true;
            this.rdbSearchByGenre.pDefaultValue = "";
            this.rdbSearchByGenre.pID = "rdbSearchByGenre.RadioFilterCtrl..";
            this.rdbSearchByGenre.pSaveSettings = false;
            this.rdbSearchByGenre.pTooltipID = null;
            this.rdbSearchByGenre.pValue = ((object)(true));
            this.rdbSearchByGenre.Size = new System.Drawing.Size(108, 17);
            this.rdbSearchByGenre.TabIndex = 22;
            this.rdbSearchByGenre.TabStop = true;
            this.rdbSearchByGenre.Text = "Search by Genre:";
            this.rdbSearchByGenre.UseVisualStyleBackColor = false;
            this.rdbSearchByGenre.CheckedChanged += new System.EventHandler(this.rdbSearchByGenre_CheckedChanged);
            // 
            // cmbGenre
            // 
            this.cmbGenre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbGenre.DropDownHeight = 250;
            this.cmbGenre.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbGenre.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbGenre.FormattingEnabled = true;
            this.cmbGenre.IntegralHeight = false;
            this.cmbGenre.Location = new System.Drawing.Point(125, 3);
            this.cmbGenre.Name = "cmbGenre";
            this.cmbGenre.pCanResetSettings = false;
            this.cmbGenre.pCustomizable = true;
            this.cmbGenre.pDefaultValue = "";
            this.cmbGenre.pID = "cmbGenre.RadioFilterCtrl.";
            this.cmbGenre.pSaveSettings = false;
            this.cmbGenre.pTooltipID = null;
            this.cmbGenre.pValue = ((object)(-1));
            this.cmbGenre.Size = new System.Drawing.Size(135, 21);
            this.cmbGenre.TabIndex = 20;
            this.cmbGenre.Tag = "Genre";
            this.cmbGenre.SelectedIndexChanged += new System.EventHandler(this.cmbGenre_SelectedIndexChanged);
            // 
            // cmbSubGenre
            // 
            this.cmbSubGenre.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmbSubGenre.DropDownHeight = 250;
            this.cmbSubGenre.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSubGenre.Enabled = false;
            this.cmbSubGenre.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbSubGenre.FormattingEnabled = true;
            this.cmbSubGenre.IntegralHeight = false;
            this.cmbSubGenre.Location = new System.Drawing.Point(266, 3);
            this.cmbSubGenre.Name = "cmbSubGenre";
            this.cmbSubGenre.pCanResetSettings = false;
            this.cmbSubGenre.pCustomizable = true;
            this.cmbSubGenre.pDefaultValue = "";
            this.cmbSubGenre.pID = "cmbSubGenre.RadioFilterCtrl.";
            this.cmbSubGenre.pSaveSettings = false;
            this.cmbSubGenre.pTooltipID = null;
            this.cmbSubGenre.pValue = ((object)(-1));
            this.cmbSubGenre.Size = new System.Drawing.Size(135, 21);
            this.cmbSubGenre.TabIndex = 21;
            this.cmbSubGenre.Tag = "";
            this.cmbSubGenre.SelectedIndexChanged += new System.EventHandler(this.cmbSubGenre_SelectedIndexChanged);
            this.cmbSubGenre.DropDownClosed += new System.EventHandler(this.cmbSubGenre_DropDownClosed);
            // 
            // txtKeyword
            // 
            this.txtKeyword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtKeyword.Enabled = false;
            this.txtKeyword.Location = new System.Drawing.Point(125, 28);
            this.txtKeyword.Name = "txtKeyword";
            this.txtKeyword.pCanResetSettings = false;
            this.txtKeyword.pDefaultValue = "";
            this.txtKeyword.pID = "cd4054e8-4511-457e-86ee-40fdd2c3ec27";
            this.txtKeyword.pSaveSettings = false;
            this.txtKeyword.pTooltipID = null;
            this.txtKeyword.pValue = "Enter Artist Name, Genre or Station";
            this.txtKeyword.Size = new System.Drawing.Size(276, 20);
            this.txtKeyword.TabIndex = 24;
            this.txtKeyword.Text = "Enter Artist Name, Genre or Station";
            this.txtKeyword.TextChanged += new System.EventHandler(this.txtKeyword_TextChanged);
            this.txtKeyword.Enter += new System.EventHandler(this.txtKeyword_Enter);
            this.txtKeyword.Leave += new System.EventHandler(this.txtKeyword_Leave);
            // 
            // RadioFilterCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "RadioFilterCtrl";
            this.Size = new System.Drawing.Size(402, 51);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private ExPanel pnlMain;
        private ExComboBox cmbGenre;
        private ExComboBox cmbSubGenre;
        private ExTextBox txtKeyword;
        private ExRadioButton rdbSearchByKeyword;
        private ExRadioButton rdbSearchByGenre;
    }
}
