using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IxlaNex.Constants;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using MusicManager.Properties;

namespace MusicManager.Controls
{
    /// <summary>
    /// The lower part of the player: the buttons (previous, play/pause, next, shuffle, thumbs down, save, switch to
    /// the mini player), the progress of the track that plays and the volume. The mini player follows it through
    /// its events and the Enabled state of its buttons.
    /// </summary>
    internal class PlayerButtonsCtrl : ExUserControl
    {
        #region Types

        internal delegate void ActionChangedEventHandler(object sender, PlayerCtrl.Action action);
        internal delegate void ShuffleStateChangedEventHandler(object sender, bool turnOn);
        internal delegate void OnUpdateTooltipsEventHandler(object sender, PlayerCtrl.Action action, bool shuffleOn);
        internal delegate void VolumeChangedEventHandler(object sender, int newValue);
        internal delegate void TrackProgressChangedEventHandler(object sender, MACTrackBar tb);
        internal delegate void TrackTimeChangedEventHandler(object sender, long secondsPlayed, long secondsRemaining);
        internal delegate void UIModeChangedEventHandler(object sender, PlayerCtrl.UIMode mode);

        #endregion

        #region Events

        /// <summary>The player played, paused (or stopped), or went to the next or previous track.</summary>
        internal event ActionChangedEventHandler ActionChanged;
        internal event ShuffleStateChangedEventHandler ShuffleStateChanged;
        /// <summary>The tooltips are to be updated: action is the state the player is in (Play or Pause).</summary>
        internal event OnUpdateTooltipsEventHandler OnUpdateTooltips;
        internal event VolumeChangedEventHandler VolumeChanged;
        internal event TrackProgressChangedEventHandler TrackProgressChanged;
        internal event TrackTimeChangedEventHandler TrackTimeChanged;
        internal event UIModeChangedEventHandler UIModeChanged;

        #endregion

        #region Controls

        private IContainer components = null;
        private PictureBox pnlMain;
        private ImageButton btnPrevious;
        private ImageButton btnPlay;
        private ImageButton btnNext;
        private ImageButton btnShuffle;
        private ImageButton btnThumbDown;
        private ImageButton btnSave;
        private ImageButton btnSwitchToMiniPlayer;
        private MACTrackBar tbSeek;
        private MACTrackBar tbVolume;
        private ExLabel lblTimePlayed;
        private ExLabel lblTimeLeft;

        #endregion

        #region Members

        private PlayerCtrl PlayerCtr;
        private bool SettingVolume;
        private bool Playing;
        private bool ShuffleOn;
        private bool ProgressShown = true;

        #endregion

        #region Properties

        internal ImageButton pBtnPrevious { get { return this.btnPrevious; } }
        internal ImageButton pBtnPlay { get { return this.btnPlay; } }
        internal ImageButton pBtnNext { get { return this.btnNext; } }
        internal ImageButton pBtnShuffle { get { return this.btnShuffle; } }
        internal ImageButton pBtnSave { get { return this.btnSave; } }
        internal ImageButton pBtnSwitchToMiniPlayer { get { return this.btnSwitchToMiniPlayer; } }

        #endregion

        #region Constructor

        public PlayerButtonsCtrl()
        {
            try
            {
                InitializeComponent();
                SetBackColor(ComplexConstants.DefaultBackColor);
                global::MusicManager.MusicManager.CalibrationPart1Completed += MusicManager_CalibrationPart1Completed;
                global::MusicManager.MusicManager.OnSetToolTips += MusicManager_OnSetToolTips;
            }
            catch (Exception ex)
            {
                Logger.LogException("ff389f04-6590-41cd-b3e5-341007cfd2d1", ex);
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

        private void InitializeComponent()
        {
            this.pnlMain = new PictureBox();
            this.btnPrevious = new ImageButton();
            this.btnPlay = new ImageButton();
            this.btnNext = new ImageButton();
            this.btnShuffle = new ImageButton();
            this.btnThumbDown = new ImageButton();
            this.btnSave = new ImageButton();
            this.btnSwitchToMiniPlayer = new ImageButton();
            this.tbSeek = new MACTrackBar();
            this.tbVolume = new MACTrackBar();
            this.lblTimePlayed = new ExLabel();
            this.lblTimeLeft = new ExLabel();
            ((ISupportInitialize)(this.pnlMain)).BeginInit();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.lblTimePlayed);
            this.pnlMain.Controls.Add(this.tbSeek);
            this.pnlMain.Controls.Add(this.lblTimeLeft);
            this.pnlMain.Controls.Add(this.btnPrevious);
            this.pnlMain.Controls.Add(this.btnPlay);
            this.pnlMain.Controls.Add(this.btnNext);
            this.pnlMain.Controls.Add(this.btnShuffle);
            this.pnlMain.Controls.Add(this.btnThumbDown);
            this.pnlMain.Controls.Add(this.btnSave);
            this.pnlMain.Controls.Add(this.tbVolume);
            this.pnlMain.Controls.Add(this.btnSwitchToMiniPlayer);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new Size(500, 54);
            this.pnlMain.TabIndex = 0;
            this.pnlMain.TabStop = false;
            // 
            // lblTimePlayed
            // 
            this.lblTimePlayed.Location = new Point(0, 2);
            this.lblTimePlayed.Name = "lblTimePlayed";
            this.lblTimePlayed.pCustomizable = true;
            this.lblTimePlayed.pID = "d22d70a7-f1ee-45f0-9535-7b4073717fc3";
            this.lblTimePlayed.Size = new Size(48, 14);
            this.lblTimePlayed.TabIndex = 0;
            this.lblTimePlayed.Text = "0:00";
            this.lblTimePlayed.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tbSeek
            // 
            this.tbSeek.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbSeek.BackColor = Color.Transparent;
            this.tbSeek.Cursor = Cursors.Hand;
            this.tbSeek.Location = new Point(50, 2);
            this.tbSeek.Maximum = 100;
            this.tbSeek.Minimum = 0;
            this.tbSeek.Name = "tbSeek";
            this.tbSeek.pID = "46595127-19e7-4014-8748-619d1f6f9d67";
            this.tbSeek.pSaveSettings = false;
            this.tbSeek.pCanResetSettings = false;
            this.tbSeek.Size = new Size(400, 14);
            this.tbSeek.TabIndex = 1;
            this.tbSeek.TickStyle = TickStyle.None;
            this.tbSeek.TextTickStyle = TickStyle.None;
            this.tbSeek.TrackerSize = new Size(20, 8);
            this.tbSeek.Value = 0;
            this.tbSeek.MouseDown += new MouseEventHandler(this.tbSeek_MouseDown);
            this.tbSeek.MouseUp += new MouseEventHandler(this.tbSeek_MouseUp);
            // 
            // lblTimeLeft
            // 
            this.lblTimeLeft.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblTimeLeft.Location = new Point(452, 2);
            this.lblTimeLeft.Name = "lblTimeLeft";
            this.lblTimeLeft.pCustomizable = true;
            this.lblTimeLeft.pID = "adce2ab4-17f6-499e-b8fc-54936694f885";
            this.lblTimeLeft.Size = new Size(48, 14);
            this.lblTimeLeft.TabIndex = 2;
            this.lblTimeLeft.Text = "0:00";
            this.lblTimeLeft.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // buttons
            // 
            this.SetUpButton(this.btnPrevious, "btnPrevious", new Point(0, 22), Resources.MiniPlayerPreviousNormal, Resources.MiniPlayerPreviousHover, Resources.MiniPlayerPreviousPressed, Resources.MiniPlayerPreviousDisabled, "573d92d3-e4ef-497e-b5e1-65c22a194d6b", 3, this.btnPrevious_MouseClick);
            this.SetUpButton(this.btnPlay, "btnPlay", new Point(31, 22), Resources.MiniPlayerPlayNormal, Resources.MiniPlayerPlayHover, Resources.MiniPlayerPlayPressed, Resources.MiniPlayerPlayDisabled, "db2334b7-84a8-4485-b5ec-7bf3dcb58499", 4, this.btnPlay_MouseClick);
            this.SetUpButton(this.btnNext, "btnNext", new Point(62, 22), Resources.MiniPlayerNextNormal, Resources.MiniPlayerNextHover, Resources.MiniPlayerNextPressed, Resources.MiniPlayerNextDisabled, "994c12f8-e9de-4942-8dff-3981f7c295b9", 5, this.btnNext_MouseClick);
            this.SetUpButton(this.btnShuffle, "btnShuffle", new Point(98, 22), Resources.MiniPlayerShuffleNormal, Resources.MiniPlayerShuffleHover, Resources.MiniPlayerShuffleNormalPressed, Resources.MiniPlayerShuffleDisabled, "de0d2d4b-a454-4e90-9b84-a3fa20902ca5", 6, this.btnShuffle_MouseClick);
            this.SetUpButton(this.btnThumbDown, "btnThumbDown", new Point(134, 22), Resources.MiniPlayerThumbdownNormal, Resources.MiniPlayerThumbdownHover, Resources.MiniPlayerThumbdownPressed, Resources.MiniPlayerThumbdownDisabled, "c7882dec-9716-4b2e-8811-b5aed37b0713", 7, this.btnThumbDown_MouseClick);
            this.SetUpButton(this.btnSave, "btnSave", new Point(165, 22), Resources.MiniPlayerSaveRadioTrackNormal, Resources.MiniPlayerSaveRadioTrackHover, Resources.MiniPlayerSaveRadioTrackPressed, Resources.MiniPlayerSaveRadioTrackDisabled, "1d733717-6999-4529-b87f-1dfb7e510dcc", 8, this.btnSave_MouseClick);
            // 
            // tbVolume
            // 
            this.tbVolume.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.tbVolume.BackColor = Color.Transparent;
            this.tbVolume.Cursor = Cursors.Hand;
            this.tbVolume.Location = new Point(360, 31);
            this.tbVolume.Maximum = 100;
            this.tbVolume.Minimum = 0;
            this.tbVolume.Name = "tbVolume";
            this.tbVolume.pID = "b4d61ef4-2903-475a-b09d-1bec1f3981a5";
            this.tbVolume.pSaveSettings = false;
            this.tbVolume.pCanResetSettings = false;
            this.tbVolume.Size = new Size(100, 12);
            this.tbVolume.TabIndex = 9;
            this.tbVolume.TickStyle = TickStyle.None;
            this.tbVolume.TextTickStyle = TickStyle.None;
            this.tbVolume.TrackerSize = new Size(10, 10);
            this.tbVolume.Value = 50;
            this.tbVolume.ValueChanged += new ValueChangedHandler(this.tbVolume_ValueChanged);
            // 
            // btnSwitchToMiniPlayer
            // 
            this.SetUpButton(this.btnSwitchToMiniPlayer, "btnSwitchToMiniPlayer", new Point(470, 22), Resources.MiniPlayerPlayPCNormal, Resources.MiniPlayerPlayPCHover, Resources.MiniPlayerPlayPCPressed, Resources.MiniPlayerPlayPCDisabled, "6e068b98-6ab3-474a-a8ba-fbc4daf8eff9", 10, null);
            this.btnSwitchToMiniPlayer.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // 
            // PlayerButtonsCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pnlMain);
            this.Name = "PlayerButtonsCtrl";
            this.Size = new Size(500, 54);
            ((ISupportInitialize)(this.pnlMain)).EndInit();
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void SetUpButton(ImageButton button, string name, Point location, Image normalImage, Image hoverImage, Image pushedImage, Image disabledImage, string id, int tabIndex, MouseEventHandler mouseClick)
        {
            button.Location = location;
            button.Name = name;
            button.NormalImage = normalImage;
            button.HoverImage = hoverImage;
            button.PushedImage = pushedImage;
            button.DisabledImage = disabledImage;
            button.pID = id;
            button.Size = new Size(30, 30);
            button.TabIndex = tabIndex;
            if (mouseClick != null)
            {
                button.MouseClick += mouseClick;
            }
        }

        #endregion

        #region Internal methods

        internal void Initialize(PlayerCtrl playerCtr)
        {
            this.PlayerCtr = playerCtr;
        }

        /// <summary>
        /// The player played (Play), paused or stopped (Pause), or went to the next / previous track.
        /// </summary>
        internal void UpdateAction(PlayerCtrl.Action action)
        {
            try
            {
                if (action == PlayerCtrl.Action.Play || action == PlayerCtrl.Action.Pause)
                {
                    // as the mini player: the play button shows the state the player is in
                    this.Playing = action == PlayerCtrl.Action.Play;
                    if (this.Playing)
                    {
                        this.btnPlay.NormalImage = Resources.MiniPlayerPlayNormal;
                        this.btnPlay.DisabledImage = Resources.MiniPlayerPlayDisabled;
                        this.btnPlay.HoverImage = Resources.MiniPlayerPlayHover;
                        this.btnPlay.PushedImage = Resources.MiniPlayerPlayPressed;
                    }
                    else
                    {
                        this.btnPlay.NormalImage = Resources.MiniPlayerPauseNormal;
                        this.btnPlay.DisabledImage = Resources.MiniPlayerPauseDisabled;
                        this.btnPlay.HoverImage = Resources.MiniPlayerPauseHover;
                        this.btnPlay.PushedImage = Resources.MiniPlayerPausePressed;
                    }
                }

                if (ActionChanged != null)
                {
                    ActionChanged(this, action);
                }

                this.UpdateToolTips();
            }
            catch (Exception ex)
            {
                Logger.LogException("c774b5e3-94c0-4f10-aef6-da66a87def32", ex);
            }
        }

        /// <summary>Shows the shuffle button on or off.</summary>
        internal void SetShuffleState(bool turnOn)
        {
            try
            {
                this.ShuffleOn = turnOn;
                if (turnOn)
                {
                    this.btnShuffle.NormalImage = Resources.MiniPlayerShuffleHover;
                    this.btnShuffle.HoverImage = Resources.MiniPlayerShuffleNormal;
                    this.btnShuffle.PushedImage = Resources.MiniPlayerShuffleHoverPressed;
                }
                else
                {
                    this.btnShuffle.NormalImage = Resources.MiniPlayerShuffleNormal;
                    this.btnShuffle.HoverImage = Resources.MiniPlayerShuffleHover;
                    this.btnShuffle.PushedImage = Resources.MiniPlayerShuffleNormalPressed;
                }

                if (ShuffleStateChanged != null)
                {
                    ShuffleStateChanged(this, turnOn);
                }

                this.UpdateToolTips();
            }
            catch (Exception ex)
            {
                Logger.LogException("debd4e0c-35cd-4cf4-bdac-d292bc9a030a", ex);
            }
        }

        /// <summary>
        /// Enables the buttons that the mode of the player offers and shows the progress where a track has one.
        /// </summary>
        internal void SetUIMode(PlayerCtrl.UIMode mode, bool canShuffle, bool canThumbDown)
        {
            try
            {
                bool online = mode == PlayerCtrl.UIMode.Online || mode == PlayerCtrl.UIMode.IPhoneITouch;
                bool radio = mode == PlayerCtrl.UIMode.SimpleRadio || mode == PlayerCtrl.UIMode.AdvancedRadio ||
                             mode == PlayerCtrl.UIMode.AdvancedRadioWithPlaylist;
                bool playlist = online || mode == PlayerCtrl.UIMode.AdvancedRadioWithPlaylist;

                this.btnPlay.Enabled = mode != PlayerCtrl.UIMode.Offline;
                this.btnPrevious.Enabled = playlist;
                this.btnNext.Enabled = playlist;
                this.btnShuffle.Enabled = playlist && canShuffle;
                this.btnSave.Enabled = radio;
                this.btnThumbDown.Enabled = radio && canThumbDown;
                this.btnThumbDown.Visible = this.btnSave.Visible = radio;

                this.ProgressShown = !radio;
                this.tbSeek.Visible = this.ProgressShown;
                if (!this.ProgressShown)
                {
                    this.lblTimeLeft.Visible = false;
                }
                this.tbSeek.Enabled = online;
                if (!online)
                {
                    this.UpdateProgress(0, 0);
                }

                if (UIModeChanged != null)
                {
                    UIModeChanged(this, mode);
                }

                this.UpdateToolTips();
            }
            catch (Exception ex)
            {
                Logger.LogException("7df6e035-7f35-408e-81fa-277e9aa468c7", ex);
            }
        }

        /// <summary>Shows how far the track played (seconds) and how long it is (0: unknown, a stream).</summary>
        internal void UpdateProgress(int position, int duration)
        {
            try
            {
                duration = Math.Max(0, duration);
                position = Math.Max(0, position);
                if (duration > 0)
                {
                    position = Math.Min(position, duration);
                }
                else
                {
                    duration = position;    // a stream: only the time it played
                }

                this.tbSeek.Maximum = Math.Max(1, duration);
                this.tbSeek.Value = position;
                this.lblTimePlayed.Text = Helper.GetTimeStringFromSeconds(position);
                this.lblTimeLeft.Text = Helper.GetTimeStringFromSeconds(duration - position);

                if (TrackProgressChanged != null)
                {
                    TrackProgressChanged(this, this.tbSeek);
                }

                if (TrackTimeChanged != null)
                {
                    TrackTimeChanged(this, position, duration - position);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("dc42e7c1-27d5-437c-925d-65e85a58a54a", ex);
            }
        }

        /// <summary>Shows the time left where the track's length is known.</summary>
        internal void ShowSecondsRemaining(bool show)
        {
            this.lblTimeLeft.Visible = show && this.ProgressShown;
        }

        /// <summary>Shows the volume (0 to 100) and tells the mini player.</summary>
        internal void SetVolume(int volume)
        {
            try
            {
                try
                {
                    this.SettingVolume = true;
                    this.tbVolume.Value = volume;
                }
                finally
                {
                    this.SettingVolume = false;
                }

                if (VolumeChanged != null)
                {
                    VolumeChanged(this, this.tbVolume.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("365eb675-82e8-4ba1-9322-277b765662f2", ex);
            }
        }

        #endregion

        #region Private methods

        private void UpdateToolTips()
        {
            try
            {
                PlayerCtrl.Action state = this.Playing ? PlayerCtrl.Action.Play : PlayerCtrl.Action.Pause;
                if (OnUpdateTooltips != null)
                {
                    OnUpdateTooltips(this, state, this.ShuffleOn);
                }

                if (state == PlayerCtrl.Action.Pause)
                {
                    this.btnPlay.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerPauseButtonToolTip));
                }
                else
                {
                    this.btnPlay.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerPlayButtonToolTip));
                }

                this.btnPrevious.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerPreviousButtonToolTip));
                this.btnNext.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerNextButtonToolTip));
                bool radio = this.PlayerCtr != null && (this.PlayerCtr.pCurrentUIMode == PlayerCtrl.UIMode.AdvancedRadio ||
                                                        this.PlayerCtr.pCurrentUIMode == PlayerCtrl.UIMode.AdvancedRadioWithPlaylist);
                if (radio)
                {
                    this.btnShuffle.SetToolTip(AuthorizationHelper.GetLabel(this.ShuffleOn ? Labels.PlayerDisableShuffleRadioButtonToolTip : Labels.PlayerEnableShuffleRadioButtonToolTip));
                }
                else
                {
                    this.btnShuffle.SetToolTip(AuthorizationHelper.GetLabel(this.ShuffleOn ? Labels.PlayerDisableShuffleButtonToolTip : Labels.PlayerEnableShuffleButtonToolTip));
                }
                this.btnSave.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerSaveButtonToolTip));
                this.btnThumbDown.SetToolTip(AuthorizationHelper.GetLabel(Labels.PlayerThumbDownButtonToolTip));
            }
            catch (Exception ex)
            {
                Logger.LogException("28dba458-0da3-404f-bee5-c992bc501ce5", ex);
            }
        }

        private void SetBackColor(Color color)
        {
            this.BackColor = color;
            this.pnlMain.BackColor = color;
            foreach (Control control in this.pnlMain.Controls)
            {
                if (control is ImageButton)
                {
                    control.ForeColor = control.BackColor = color;
                }
            }
        }

        #endregion

        #region Event handlers

        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            SetBackColor(calibrator.pPanelColor);
        }

        private void MusicManager_OnSetToolTips(object sender, EventArgs e)
        {
            this.UpdateToolTips();
        }

        private void tbVolume_ValueChanged(object sender, decimal value)
        {
            try
            {
                if (this.SettingVolume || this.PlayerCtr == null)
                {
                    return;
                }

                this.PlayerCtr.SetVolume(this.tbVolume.Value);
            }
            catch (Exception ex)
            {
                Logger.LogException("d9a97a2d-40c7-4807-825f-260bc8be188e", ex);
            }
        }

        private void tbSeek_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || this.PlayerCtr == null)
            {
                return;
            }

            this.PlayerCtr.SetTrackPositionChanging(true);
        }

        private void tbSeek_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left || this.PlayerCtr == null)
                {
                    return;
                }

                this.PlayerCtr.SetTrackPosition(this.tbSeek.Value);
            }
            catch (Exception ex)
            {
                Logger.LogException("d048b1e2-48ed-43ce-b5fb-5688f3eb994b", ex);
            }
            finally
            {
                if (this.PlayerCtr != null)
                {
                    this.PlayerCtr.SetTrackPositionChanging(false);
                }
            }
        }

        private void btnPrevious_MouseClick(object sender, MouseEventArgs e) { if (this.PlayerCtr != null) this.PlayerCtr.ClickPrevious(sender, e); }
        private void btnPlay_MouseClick(object sender, MouseEventArgs e) { if (this.PlayerCtr != null) this.PlayerCtr.ClickPlay(sender, e); }
        private void btnNext_MouseClick(object sender, MouseEventArgs e) { if (this.PlayerCtr != null) this.PlayerCtr.ClickNext(sender, e); }
        private void btnShuffle_MouseClick(object sender, MouseEventArgs e) { if (this.PlayerCtr != null) this.PlayerCtr.ClickShuffle(sender, e); }
        private void btnThumbDown_MouseClick(object sender, MouseEventArgs e) { if (this.PlayerCtr != null) this.PlayerCtr.ClickThumbDown(sender, e); }
        private void btnSave_MouseClick(object sender, MouseEventArgs e) { if (this.PlayerCtr != null) this.PlayerCtr.ClickSave(sender, e); }

        #endregion
    }
}
