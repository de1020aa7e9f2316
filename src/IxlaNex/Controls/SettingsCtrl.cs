/*
 * Hosts four settings controls in one scrolling, top-down flow panel that does not wrap, each
 * placed directly after its own header button. Clicking a header flips the matching expanded
 * property. Its setter stores the flag, rewrites the header's sign from the caption kept in Tag,
 * shows or hides the section, and reapplies widths. Resizing the control also reapplies widths, so
 * headers and sections always span the panel less room for a vertical scroll bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxlaNex.Controls
{
    /// <summary>
    /// The settings of Music Manager, shown in the settings form: the player, radio player, stream ripper
    /// and sound recorder settings, each under a header that expands or collapses it.
    /// The main window creates it once, loads and saves the settings of its controls and the expanded states.
    /// </summary>
    internal class SettingsCtrl : ExUserControl
    {
        #region Constants

        /// <summary>
        /// Header buttons are this tall. SectionSpacing is the pixel gap used for the margins and,
        /// doubled, is taken off each control's width.
        /// </summary>
        private const int HeaderHeight = 23;
        private const int SectionSpacing = 3;
        /// <summary>
        /// A sign is joined directly to the caption, so a collapsed Player header reads "+
        /// Player".
        /// </summary>
        private const string ExpandedSign = "\u2013  ";
        private const string CollapsedSign = "+  ";

        #endregion

        #region Members

        private IContainer components = null;
        private ExPanel pnlMain;
        private FlowLayoutPanel pnlSections;
        private ExButton btnPlayerSettings;
        private ExButton btnRadioPlayerSettings;
        private ExButton btnStreamRipperSettings;
        private ExButton btnSoundRecorderSettings;
        private PlayerSettingsCtrl playerSettingsCtr;
        private RadioPlayerSettingsCtrl radioPlayerSettingsCtr;
        private StreamRipperSettingsCtrl streamRipperSettingsCtr;
        private SoundRecorderSettingsCtrl soundRecorderSettingsCtr;

        /// <summary>
        /// Assign these through the p...Expanded properties, not directly, or the header sign and
        /// section visibility fall out of step with them.
        /// </summary>
        private bool PlayerSettingsExpanded;
        private bool RadioPlayerSettingsExpanded;
        private bool StreamRipperSettingsExpanded;
        private bool SoundRecorderSettingsExpanded;

        #endregion

        #region Properties

        /// <summary>Gets the player settings.</summary>
        internal PlayerSettingsCtrl pPlayerCtrl { get { return playerSettingsCtr; } }

        /// <summary>Gets the radio player settings.</summary>
        internal RadioPlayerSettingsCtrl pRadioPlayerCtrl { get { return radioPlayerSettingsCtr; } }

        /// <summary>Gets the stream ripper settings.</summary>
        internal StreamRipperSettingsCtrl pStreamRipperCtrl { get { return streamRipperSettingsCtr; } }

        /// <summary>Gets the sound recorder settings.</summary>
        internal SoundRecorderSettingsCtrl pSoundRecorderCtrl { get { return soundRecorderSettingsCtr; } }

        /// <summary>Gets/sets whether the player settings are expanded.</summary>
        internal bool pPlayerSettingsExpanded
        {
            get { return PlayerSettingsExpanded; }
            // There is no check for an unchanged value, so assigning the same value still rewrites
            // the text, visibility and widths.
            set
            {
                PlayerSettingsExpanded = value;
                UpdateSection(btnPlayerSettings, playerSettingsCtr, value);
            }
        }

        /// <summary>Gets/sets whether the radio player settings are expanded.</summary>
        internal bool pRadioPlayerSettingsExpanded
        {
            get { return RadioPlayerSettingsExpanded; }
            set
            {
                RadioPlayerSettingsExpanded = value;
                UpdateSection(btnRadioPlayerSettings, radioPlayerSettingsCtr, value);
            }
        }

        /// <summary>Gets/sets whether the stream ripper settings are expanded.</summary>
        internal bool pStreamRipperSettingsExpanded
        {
            get { return StreamRipperSettingsExpanded; }
            set
            {
                StreamRipperSettingsExpanded = value;
                UpdateSection(btnStreamRipperSettings, streamRipperSettingsCtr, value);
            }
        }

        /// <summary>Gets/sets whether the sound recorder settings are expanded.</summary>
        internal bool pSoundRecorderSettingsExpanded
        {
            get { return SoundRecorderSettingsExpanded; }
            set
            {
                SoundRecorderSettingsExpanded = value;
                UpdateSection(btnSoundRecorderSettings, soundRecorderSettingsCtr, value);
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the settings with every section collapsed.
        /// </summary>
        public SettingsCtrl()
        {
            try
            {
                InitializeComponent();

                // These calls must follow InitializeComponent, because UpdateSection uses the
                // header and section fields it creates. Going through the properties applies the
                // collapsed sign and the hidden state together.
                pPlayerSettingsExpanded = false;
                pRadioPlayerSettingsExpanded = false;
                pStreamRipperSettingsExpanded = false;
                pSoundRecorderSettingsExpanded = false;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so construction still completes.
                MusicManager.Logger.LogException("b8062576-23ca-4f50-abba-b8bcc8b5297a", ex);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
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
        /// Builds the layout of the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new ExPanel();
            this.pnlSections = new FlowLayoutPanel();
            this.btnPlayerSettings = new ExButton();
            this.playerSettingsCtr = new PlayerSettingsCtrl();
            this.btnRadioPlayerSettings = new ExButton();
            this.radioPlayerSettingsCtr = new RadioPlayerSettingsCtrl();
            this.btnStreamRipperSettings = new ExButton();
            this.streamRipperSettingsCtr = new StreamRipperSettingsCtrl();
            this.btnSoundRecorderSettings = new ExButton();
            this.soundRecorderSettingsCtr = new SoundRecorderSettingsCtrl();
            this.pnlMain.SuspendLayout();
            this.pnlSections.SuspendLayout();
            this.SuspendLayout();

            // pnlMain
            this.pnlMain.Controls.Add(this.pnlSections);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.pCustomizable = true;
            this.pnlMain.pID = "pnlMain.SettingsCtrl..";
            this.pnlMain.pTooltipID = null;
            this.pnlMain.Size = new Size(494, 205);
            this.pnlMain.TabIndex = 0;

            // pnlSections
            this.pnlSections.AutoScroll = true;
            this.pnlSections.BackColor = Color.Transparent;
            this.pnlSections.Controls.Add(this.btnPlayerSettings);
            this.pnlSections.Controls.Add(this.playerSettingsCtr);
            this.pnlSections.Controls.Add(this.btnRadioPlayerSettings);
            this.pnlSections.Controls.Add(this.radioPlayerSettingsCtr);
            this.pnlSections.Controls.Add(this.btnStreamRipperSettings);
            this.pnlSections.Controls.Add(this.streamRipperSettingsCtr);
            this.pnlSections.Controls.Add(this.btnSoundRecorderSettings);
            this.pnlSections.Controls.Add(this.soundRecorderSettingsCtr);
            this.pnlSections.Dock = DockStyle.Fill;
            this.pnlSections.FlowDirection = FlowDirection.TopDown;
            this.pnlSections.Location = new Point(0, 0);
            this.pnlSections.Name = "pnlSections";
            this.pnlSections.Size = new Size(494, 205);
            this.pnlSections.TabIndex = 0;
            this.pnlSections.WrapContents = false;

            // the section headers
            InitializeHeader(this.btnPlayerSettings, "btnPlayerSettings", "Player", 0);
            InitializeHeader(this.btnRadioPlayerSettings, "btnRadioPlayerSettings", "Radio Player", 2);
            InitializeHeader(this.btnStreamRipperSettings, "btnStreamRipperSettings", "Stream Ripper", 4);
            InitializeHeader(this.btnSoundRecorderSettings, "btnSoundRecorderSettings", "Sound Recorder", 6);

            // the sections (their names are the keys of their expanded states in the settings DB)
            InitializeSection(this.playerSettingsCtr, 1);
            InitializeSection(this.radioPlayerSettingsCtr, 3);
            InitializeSection(this.streamRipperSettingsCtr, 5);
            InitializeSection(this.soundRecorderSettingsCtr, 7);

            // SettingsCtrl
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "SettingsCtrl";
            this.Size = new Size(494, 205);
            this.Resize += new EventHandler(this.SettingsCtrl_Resize);
            this.pnlSections.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets up the header button of a section.
        /// </summary>
        private void InitializeHeader(ExButton header, string name, string caption, int tabIndex)
        {
            // Headers have no bottom margin and sections have no top margin, so each header sits
            // right on its section. SectionSpacing separates only one pair from the next.
            header.Margin = new Padding(SectionSpacing, SectionSpacing, SectionSpacing, 0);
            header.Name = name;
            header.pCustomizable = true;
            header.pEnableContextMenu = true;
            header.pID = name + ".pnlMain.SettingsCtrl..";
            header.pTooltipID = null;
            header.Size = new Size(458, HeaderHeight);
            header.TabIndex = tabIndex;
            // Tag keeps the bare caption, because Text also carries the sign. UpdateSection and
            // SetToolTips rebuild from Tag.
            header.Tag = caption;
            header.Text = CollapsedSign + caption;
            header.TextAlign = ContentAlignment.MiddleLeft;
            header.UseVisualStyleBackColor = true;
            // All four headers share one handler, which tells them apart by sender.
            header.Click += new EventHandler(this.Header_Click);
        }

        /// <summary>
        /// Sets up a hosted settings control (collapsed).
        /// </summary>
        private void InitializeSection(Control section, int tabIndex)
        {
            section.Margin = new Padding(SectionSpacing, 0, SectionSpacing, SectionSpacing);
            section.TabIndex = tabIndex;
            // A hidden control takes no space in the flow panel, so a collapsed section's header
            // is followed directly by the next header.
            section.Visible = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads labels and sets the tool tips of all the settings.
        /// </summary>
        internal void SetToolTips()
        {
            try
            {
                // If one child throws, the remaining children and every header tip are skipped,
                // and the exception is logged.
                playerSettingsCtr.SetToolTips();
                radioPlayerSettingsCtr.SetToolTips();
                streamRipperSettingsCtr.SetToolTips();
                soundRecorderSettingsCtr.SetToolTips();

                foreach (ExButton header in new ExButton[] { btnPlayerSettings, btnRadioPlayerSettings, btnStreamRipperSettings, btnSoundRecorderSettings })
                {
                    // For example: "Click to show or hide the Radio Player settings."
                    header.SetToolTip("Click to show or hide the " + header.Tag + " settings.");
                }
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("f372603d-85b6-4655-b554-43469156435d", ex);
            }
        }

        /// <summary>
        /// Shows or hides a section and its header's sign.
        /// </summary>
        private void UpdateSection(ExButton header, Control section, bool expanded)
        {
            try
            {
                header.Text = (expanded ? ExpandedSign : CollapsedSign) + header.Tag;
                section.Visible = expanded;
                UpdateWidths();
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("0d221d5d-d102-4bbc-b894-550835a46846", ex);
            }
        }

        /// <summary>
        /// Makes the headers and the sections as wide as the control (less the scroll bar).
        /// </summary>
        private void UpdateWidths()
        {
            try
            {
                // room is kept for the vertical scroll bar whether it shows or not (no horizontal one then)
                int width = pnlSections.Width - SystemInformation.VerticalScrollBarWidth - (2 * SectionSpacing);
                // With pnlSections 494 wide and a 17-pixel scroll bar, width is 494 − 17 − 6 =
                // 471. If the result is zero or less, the earlier widths are kept.
                if (width <= 0)
                {
                    return;
                }

                // Suspending layout lets the panel lay out once, at ResumeLayout(true), rather
                // than after every width change.
                pnlSections.SuspendLayout();
                // Hidden sections are resized as well, so they already have the right width when
                // later shown.
                foreach (Control ctrl in pnlSections.Controls)
                {
                    ctrl.Width = width;
                }
                pnlSections.ResumeLayout(true);
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("aa066a0a-3467-4880-933c-c93b5fa0a228", ex);
            }
        }

        #endregion

        #region Event Handlers

        private void Header_Click(object sender, EventArgs e)
        {
            try
            {
                // Senders are compared by reference. A sender that is none of the four headers
                // changes nothing.
                if (sender == btnPlayerSettings)
                {
                    pPlayerSettingsExpanded = !pPlayerSettingsExpanded;
                }
                else if (sender == btnRadioPlayerSettings)
                {
                    pRadioPlayerSettingsExpanded = !pRadioPlayerSettingsExpanded;
                }
                else if (sender == btnStreamRipperSettings)
                {
                    pStreamRipperSettingsExpanded = !pStreamRipperSettingsExpanded;
                }
                else if (sender == btnSoundRecorderSettings)
                {
                    pSoundRecorderSettingsExpanded = !pSoundRecorderSettingsExpanded;
                }
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("ee89f08a-eb32-469b-9858-64c03f4c60da", ex);
            }
        }

        private void SettingsCtrl_Resize(object sender, EventArgs e)
        {
            // pnlSections fills pnlMain, which fills this control, so its width follows the
            // control's size.
            UpdateWidths();
        }

        #endregion
    }
}
