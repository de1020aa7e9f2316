/*
 * A compact strip of mini-player buttons that mirrors the button control of a full PlayerCtrl.
 * Clicks are forwarded to the PlayerCtrl. Events from its pPlayerButtonsCtr copy over enabled
 * states, play/pause images, shuffle images and tooltips. Initialize must run before any click or
 * player event, because those paths use PlayerCtr. When the shuffle or save state changes, the
 * optional button groups are shown or hidden and placed again, the strip width is recomputed, and
 * the MiniPlayerCtrl is asked to reposition. The background colour follows a colour-calibration
 * event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MusicManager;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.Properties;
using IxlaNex.Constants;
using PlayerCtrl = MusicManager.Controls.PlayerCtrl;

namespace IxlaNex.Controls.MiniPlayer
{
    public class PlayerButtonsCtrl : ExUserControl
    {
        private const int ButtonSpacing = 1; //number of pixels that seperates buttons
        internal const int ButtonGroupsSpacing = 6; //number of pixels that seperates the first three buttons from the remaining buttons

        private IContainer components;
        private PictureBox pnlMain;
        private ImageButton btnSave;
        private ImageButton btnThumbDown;
        private ImageButton btnShuffle;
        private ImageButton btnNext;
        private ImageButton btnPlay;
        private ImageButton btnPrevious;

        /// <summary>
        /// Enabled acts as the "shown" flag. The display methods always set Enabled and Visible
        /// together, so these properties read back the last state that was requested.
        /// </summary>
        private bool pRadioButtonsDisplayed { get { return btnThumbDown.Enabled; } }
        private bool pShuffleButtonDisplayed { get { return btnShuffle.Enabled; } }

        /// <summary>
        /// Assigned only in Initialize. Every click handler and UpdateToolTips call through this
        /// field.
        /// </summary>
        private PlayerCtrl PlayerCtr = null;
        private MiniPlayerCtrl MiniPlayerCtr = null;
        
        public PlayerButtonsCtrl()
        {
            try
            {
                InitializeComponent();
                SetBackColor(ComplexConstants.DefaultBackColor);
                // The subscribed handler replaces the default colour with the calibrated panel
                // colour once calibration part 1 completes.
                MusicManager.MusicManager.CalibrationPart1Completed += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
            }
            catch(Exception ex)
            {
                // Errors during construction are logged and not rethrown, so the caller still
                // receives the control.
                Logger.LogException(@"58210530-27a3-467a-a447-4446cefe858f", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer places six 30×30 buttons left to right at x 0, 31, 62, 98, 134 and 165.
        /// They are 1 px apart inside a group and 6 px apart between groups, all inside a 196×30
        /// picture box that fills the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMain = new PictureBox();
            this.btnSave = new ImageButton();
            this.btnThumbDown = new ImageButton();
            this.btnShuffle = new ImageButton();
            this.btnNext = new ImageButton();
            this.btnPlay = new ImageButton();
            this.btnPrevious = new ImageButton();
            ((ISupportInitialize)(this.pnlMain)).BeginInit();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.btnSave);
            this.pnlMain.Controls.Add(this.btnThumbDown);
            this.pnlMain.Controls.Add(this.btnShuffle);
            this.pnlMain.Controls.Add(this.btnNext);
            this.pnlMain.Controls.Add(this.btnPlay);
            this.pnlMain.Controls.Add(this.btnPrevious);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(196, 30);
            this.pnlMain.TabIndex = 0;
            this.pnlMain.TabStop = false;
            // 
            // btnSave
            // 
            this.btnSave.BackColor = SystemColors.ControlLight;
            this.btnSave.DisabledImage = Resources.MiniPlayerSaveRadioTrackDisabled;
            this.btnSave.ForeColor = SystemColors.ControlLight;
            this.btnSave.HoverImage = Resources.MiniPlayerSaveRadioTrackHover;
            this.btnSave.Location = new Point(165, 0);
            this.btnSave.Name = "btnSave";
            this.btnSave.NormalImage = Resources.MiniPlayerSaveRadioTrackNormal;
            this.btnSave.pID = "63221c81-df54-43c4-b790-391f44378c8b";
            this.btnSave.pTooltipID = null;
            this.btnSave.PushedImage = Resources.MiniPlayerSaveRadioTrackPressed;
            this.btnSave.Size = new Size(30, 30);
            this.btnSave.TabIndex = 6;
            this.btnSave.Text = "btnPlay";
            this.btnSave.MouseClick += new MouseEventHandler(this.btnSave_MouseClick);
            // 
            // btnThumbDown
            // 
            this.btnThumbDown.BackColor = SystemColors.ControlLight;
            this.btnThumbDown.DisabledImage = Resources.MiniPlayerThumbdownDisabled;
            this.btnThumbDown.ForeColor = SystemColors.ControlLight;
            this.btnThumbDown.HoverImage = Resources.MiniPlayerThumbdownHover;
            this.btnThumbDown.Location = new Point(134, 0);
            this.btnThumbDown.Name = "btnThumbDown";
            this.btnThumbDown.NormalImage = Resources.MiniPlayerThumbdownNormal;
            this.btnThumbDown.pID = "e7b4c4e5-3e68-44ee-b872-3839e5be0952";
            this.btnThumbDown.pTooltipID = null;
            this.btnThumbDown.PushedImage = Resources.MiniPlayerThumbdownPressed;
            this.btnThumbDown.Size = new Size(30, 30);
            this.btnThumbDown.TabIndex = 5;
            this.btnThumbDown.Text = "btnPlay";
            this.btnThumbDown.MouseClick += new MouseEventHandler(this.btnThumbDown_MouseClick);
            // 
            // btnShuffle
            // 
            this.btnShuffle.BackColor = SystemColors.ControlLight;
            this.btnShuffle.DisabledImage = Resources.MiniPlayerShuffleDisabled;
            this.btnShuffle.HoverImage = Resources.MiniPlayerShuffleNormal;
            this.btnShuffle.Location = new Point(98, 0);
            this.btnShuffle.Name = "btnShuffle";
            this.btnShuffle.NormalImage = Resources.MiniPlayerShuffleNormal;
            this.btnShuffle.pID = "2d3ad5b5-d925-4cc4-91c7-6fa28a79c2ad";
            this.btnShuffle.pTooltipID = null;
            this.btnShuffle.PushedImage = Resources.MiniPlayerShuffleNormalPressed;
            this.btnShuffle.Size = new Size(30, 30);
            this.btnShuffle.TabIndex = 3;
            this.btnShuffle.Text = "btnPlay";
            this.btnShuffle.MouseClick += new MouseEventHandler(this.btnShuffle_MouseClick);
            // 
            // btnNext
            // 
            this.btnNext.BackColor = SystemColors.ControlLight;
            this.btnNext.DisabledImage = Resources.MiniPlayerNextDisabled;
            this.btnNext.HoverImage = Resources.MiniPlayerNextHover;
            this.btnNext.Location = new Point(62, 0);
            this.btnNext.Name = "btnNext";
            this.btnNext.NormalImage = Resources.MiniPlayerNextNormal;
            this.btnNext.pID = "a300fd1c-74aa-4f74-b679-b473944029f7";
            this.btnNext.pTooltipID = null;
            this.btnNext.PushedImage = Resources.MiniPlayerNextPressed;
            this.btnNext.Size = new Size(30, 30);
            this.btnNext.TabIndex = 2;
            this.btnNext.Text = "btnPlay";
            this.btnNext.MouseClick += new MouseEventHandler(this.btnNext_MouseClick);
            // 
            // btnPlay
            // 
            this.btnPlay.BackColor = SystemColors.ControlLight;
            this.btnPlay.DisabledImage = Resources.MiniPlayerPlayDisabled;
            this.btnPlay.HoverImage = Resources.MiniPlayerPlayHover;
            this.btnPlay.Location = new Point(31, 0);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.NormalImage = Resources.MiniPlayerPlayNormal;
            this.btnPlay.pID = "c9c4abfa-94a8-4a79-bab2-b9646c349d29";
            this.btnPlay.pTooltipID = null;
            this.btnPlay.PushedImage = Resources.MiniPlayerPlayPressed;
            this.btnPlay.Size = new Size(30, 30);
            this.btnPlay.TabIndex = 1;
            this.btnPlay.Text = "btnPlay";
            this.btnPlay.MouseClick += new MouseEventHandler(this.btnPlay_MouseClick);
            // 
            // btnPrevious
            // 
            this.btnPrevious.BackColor = SystemColors.ControlLight;
            this.btnPrevious.DisabledImage = Resources.MiniPlayerPreviousDisabled;
            this.btnPrevious.HoverImage = Resources.MiniPlayerPreviousHover;
            this.btnPrevious.Location = new Point(0, 0);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.NormalImage = Resources.MiniPlayerPreviousNormal;
            this.btnPrevious.pID = "6b4911a1-3211-4fa6-a20e-0dfe2ff34613";
            this.btnPrevious.pTooltipID = null;
            this.btnPrevious.PushedImage = Resources.MiniPlayerPreviousPressed;
            this.btnPrevious.Size = new Size(30, 30);
            this.btnPrevious.TabIndex = 0;
            this.btnPrevious.Text = "btnPlay";
            this.btnPrevious.MouseClick += new MouseEventHandler(this.btnPrevious_MouseClick);
            // 
            // PlayerButtonsCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "PlayerButtonsCtrl";
            this.Size = new Size(196, 30);
            ((ISupportInitialize)(this.pnlMain)).EndInit();
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each full-player button drives the matching mini button. Save also drives thumb-down,
        /// through DisplayRadioPlayerButtons. Every call adds another set of handlers, so this
        /// should run once.
        /// </summary>
        internal void Initialize(PlayerCtrl playerCtrl,MiniPlayerCtrl miniPlayerCtrl)
        {
            PlayerCtr = playerCtrl;
            MiniPlayerCtr = miniPlayerCtrl;
            PlayerCtr.pPlayerButtonsCtr.ActionChanged += new MusicManager.Controls.PlayerButtonsCtrl.ActionChangedEventHandler(pPlayerButtonsCtr_ActionChanged);
            PlayerCtr.pPlayerButtonsCtr.ShuffleStateChanged += new MusicManager.Controls.PlayerButtonsCtrl.ShuffleStateChangedEventHandler(pPlayerButtonsCtr_ShuffleStateChanged);
            PlayerCtr.pPlayerButtonsCtr.OnUpdateTooltips += new MusicManager.Controls.PlayerButtonsCtrl.OnUpdateTooltipsEventHandler(pPlayerButtonsCtr_OnUpdateTooltips);
            PlayerCtr.pPlayerButtonsCtr.pBtnPrevious.EnabledChanged += new EventHandler(pBtnPrevious_EnabledChanged);
            PlayerCtr.pPlayerButtonsCtr.pBtnPlay.EnabledChanged += new EventHandler(pBtnPlay_EnabledChanged);
            PlayerCtr.pPlayerButtonsCtr.pBtnNext.EnabledChanged += new EventHandler(pBtnNext_EnabledChanged);
            PlayerCtr.pPlayerButtonsCtr.pBtnSave.EnabledChanged += new EventHandler(pBtnSave_EnabledChanged);
            PlayerCtr.pPlayerButtonsCtr.pBtnShuffle.EnabledChanged += new EventHandler(pBtnShuffle_EnabledChanged);
        }

        private void DisplayRadioPlayerButtons(bool show)
        {
            try
            {
                // The radio group starts after the last visible button. Next ends at 92, and
                // shuffle, when shown, ends at 128.
                int lastX = this.btnNext.Location.X + this.btnNext.Width;
                if (pShuffleButtonDisplayed)
                    lastX = btnShuffle.Location.X + btnShuffle.Width;
                if (show)
                {
                    // With shuffle shown, thumb-down goes to 128+6=134 and save to 134+30+1=165,
                    // giving a width of 195. Hidden, the width shrinks to 128, or to 92 without
                    // shuffle. The hidden buttons keep their old positions.
                    this.btnThumbDown.Location = new Point(lastX + ButtonGroupsSpacing, this.btnThumbDown.Location.Y);
                    this.btnSave.Location = new Point(this.btnThumbDown.Location.X + this.btnThumbDown.Width + PlayerButtonsCtrl.ButtonSpacing, this.btnSave.Location.Y);
                    this.Width = this.btnSave.Location.X + this.btnSave.Width;
                }
                else
                {
                    this.Width = lastX;
                }
                btnThumbDown.Visible = btnSave.Visible = show;
                btnThumbDown.Enabled = btnSave.Enabled = show;
            }
            catch (Exception ex)
            {
                Logger.LogException("8ab38c00-24dc-495b-9fea-e0ab8b36648c", ex);
            }
        }

        private void DisplayShuffleButton(bool show)
        {
            try
            {
                if (show)
                    btnShuffle.Location = new Point(btnNext.Location.X + btnNext.Width + ButtonGroupsSpacing, btnShuffle.Location.Y);
                else
                {
                    btnShuffle.Location = new Point(btnNext.Location.X + btnNext.Width + ButtonGroupsSpacing, btnShuffle.Location.Y);
                }               
              
                // Enabled must be updated before the call below, because the radio layout reads
                // pShuffleButtonDisplayed to choose its starting x.
                btnShuffle.Enabled = btnShuffle.Visible = show;
                // Thumb-down and save sit after shuffle, so they are laid out again in their
                // current shown state whenever shuffle changes.
                DisplayRadioPlayerButtons(pRadioButtonsDisplayed);
            }
            catch (Exception ex)
            {
                Logger.LogException("27c02911-508a-4e9a-b857-6b415086377d", ex);
            }
        }
        private void SetBackColor(Color color)
        {
            // ForeColor is set along with BackColor on every button.
            btnPrevious.ForeColor = btnPrevious.BackColor = color;
            btnNext.ForeColor = btnNext.BackColor = color;
            btnPlay.ForeColor = btnPlay.BackColor = color;
            btnShuffle.ForeColor = btnShuffle.BackColor = color;
            btnThumbDown.ForeColor = btnThumbDown.BackColor = color;
            btnSave.ForeColor = btnSave.BackColor = color;
            this.BackColor = color;
            pnlMain.BackColor = color;
        }
        
        /// <summary>
        /// The play tooltip shows the pause label only for the Pause action. The shuffle tooltip
        /// depends on both the shuffle state and whether the player is in one of the two advanced
        /// radio UI modes.
        /// </summary>
        private void UpdateToolTips(PlayerCtrl.Action action, bool shuffleOn)
        {
            try
            {
                if (action == PlayerCtrl.Action.Pause)
                    btnPlay.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerPauseButtonToolTip));
                else
                    btnPlay.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerPlayButtonToolTip));

                btnPrevious.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerPreviousButtonToolTip));
                btnNext.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerNextButtonToolTip));

                if (PlayerCtr.pCurrentUIMode == PlayerCtrl.UIMode.AdvancedRadio || PlayerCtr.pCurrentUIMode == PlayerCtrl.UIMode.AdvancedRadioWithPlaylist)
                {
                    if (shuffleOn)
                        btnShuffle.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerDisableShuffleRadioButtonToolTip));
                    else
                        btnShuffle.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerEnableShuffleRadioButtonToolTip));
                }
                else
                {
                    if (shuffleOn)
                        btnShuffle.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerDisableShuffleButtonToolTip));
                    else
                        btnShuffle.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerEnableShuffleButtonToolTip));
                }
                btnSave.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerSaveButtonToolTip));
                btnThumbDown.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerThumbDownButtonToolTip));
            }
            catch (Exception ex)
            {
                Logger.LogException("41ba783d-8e95-4a53-a9b2-0d89a01bff0d", ex);
            }
        }
        private void MusicManager_CalibrationPart1Completed(object sender, MusicManager.Classes.ColorCalibrationHelper calibrator)
        {
            try
            {
                SetBackColor(calibrator.pPanelColor);
            }
            catch (Exception ex)
            {
                Logger.LogException("d80f5b2d-ffb0-49e3-af68-3b71c996e6d3", ex);
            }
        }
        private void pBtnNext_EnabledChanged(object sender, EventArgs e)
        {
            // sender is the matching button on the full player, and its new Enabled value is
            // copied over.
            btnNext.Enabled = ((Control)sender).Enabled;
        }
        private void pBtnPlay_EnabledChanged(object sender, EventArgs e)
        {
            btnPlay.Enabled = ((Control)sender).Enabled;
        }
        private void pBtnPrevious_EnabledChanged(object sender, EventArgs e)
        {
            btnPrevious.Enabled = ((Control)sender).Enabled;
        }
        private void pBtnShuffle_EnabledChanged(object sender, EventArgs e)
        {
            // Showing or hiding shuffle changes this control's width, so the mini player re-lays
            // its controls afterwards.
            DisplayShuffleButton(((Control)sender).Enabled);
            MiniPlayerCtr.RepositionControls();
        }
        private void pBtnSave_EnabledChanged(object sender, EventArgs e)
        {
            // The full player's save button drives both radio buttons: thumb-down and save are
            // shown or hidden together.
            DisplayRadioPlayerButtons(((Control)sender).Enabled);
            MiniPlayerCtr.RepositionControls();
        }
        private void pPlayerButtonsCtr_ActionChanged(object sender, PlayerCtrl.Action action)
        {
            // Pause switches to the pause image set. Next and Previous keep whichever set is
            // current, and every other action restores the play set.
            if (action == PlayerCtrl.Action.Pause)
            {
                btnPlay.NormalImage = Resources.MiniPlayerPauseNormal;
                btnPlay.DisabledImage = Resources.MiniPlayerPauseDisabled;
                btnPlay.HoverImage = Resources.MiniPlayerPauseHover;
                btnPlay.PushedImage = Resources.MiniPlayerPausePressed;
            }
            else if (action == PlayerCtrl.Action.Next
                        || action == PlayerCtrl.Action.Previous)
            {
                //nothing to change
            }
            else
            {
                btnPlay.NormalImage = Resources.MiniPlayerPlayNormal;
                btnPlay.DisabledImage = Resources.MiniPlayerPlayDisabled;
                btnPlay.HoverImage = Resources.MiniPlayerPlayHover;
                btnPlay.PushedImage = Resources.MiniPlayerPlayPressed;
            }
        }
        private void pPlayerButtonsCtr_ShuffleStateChanged(object sender, bool turnOn)
        {
            if (turnOn)
            {
                // With shuffle on, the normal and hover images swap roles, so the on state at rest
                // looks different from the off state.
                btnShuffle.NormalImage = Resources.MiniPlayerShuffleHover;
                btnShuffle.HoverImage = Resources.MiniPlayerShuffleNormal;
                btnShuffle.PushedImage = Resources.MiniPlayerShuffleHoverPressed;
            }
            else
            {
                btnShuffle.NormalImage = Resources.MiniPlayerShuffleNormal;
                btnShuffle.HoverImage = Resources.MiniPlayerShuffleHover;
                btnShuffle.PushedImage = Resources.MiniPlayerShuffleNormalPressed;
            }
        }
        private void pPlayerButtonsCtr_OnUpdateTooltips(object sender, PlayerCtrl.Action action, bool shuffleOn)
        {
            UpdateToolTips(action, shuffleOn);
        }

        /// <summary>
        /// Each click is passed with its sender and arguments to the matching PlayerCtrl method.
        /// </summary>
        private void btnPrevious_MouseClick(object sender, MouseEventArgs e) { PlayerCtr.ClickPrevious(sender, e); }
        private void btnPlay_MouseClick(object sender, MouseEventArgs e) { PlayerCtr.ClickPlay(sender, e); }
        private void btnNext_MouseClick(object sender, MouseEventArgs e) { PlayerCtr.ClickNext(sender, e); }        
        private void btnShuffle_MouseClick(object sender, MouseEventArgs e) { PlayerCtr.ClickShuffle(sender, e); }
        private void btnThumbDown_MouseClick(object sender, MouseEventArgs e) { PlayerCtr.ClickThumbDown(sender, e); }
        private void btnSave_MouseClick(object sender, MouseEventArgs e) { PlayerCtr.ClickSave(sender, e); }
    }
}
