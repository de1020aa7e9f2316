/*
 * Shows the now-playing track and station as two scrolling text lines, and holds three buttons:
 * find-now-playing, full screen and switch back to the regular player. The constructor subscribes
 * to application-wide colour-calibration and tooltip events. Initialize must then be called before
 * any player event or click arrives, because the property setters and handlers all read PlayerCtr.
 * Player info events pass through the pTrackName and pStationName setters, which pick the top or
 * bottom line from the current playback mode. Media item changes write a tag summary to the bottom
 * line, and button actions resize the status panel and show or hide the full-screen button.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using AxWMPLib;

using MusicManager;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.BackgroundWorkers;
using static MusicManager.BackgroundWorkers.ID3Base;

using IxlaNex.Controls.MiniPlayer;

namespace IxlaNex.Controls.MiniPlayer
{
    /// <summary>
    /// Control showing currently playing trackname, station name...
    /// </summary>
    public partial class PlaybackStatusCtrl : ExUserControl
    {
        /// <summary>
        /// Gap in pixels subtracted from the control width when the full-screen button is visible,
        /// so the status panel does not touch it.
        /// </summary>
        private const int     PnlStatusPnlFullScreenSpacing = 2;

        #region Controls variables
        /// <summary>
        /// Assigned only in Initialize and null until then, so the track and station setters and
        /// the click handlers throw if used earlier.
        /// </summary>
        private MusicManager.Controls.PlayerCtrl         PlayerCtr;
        private MiniPlayerCtrl                           MiniPlayerCtr;
        #endregion Controls variables

        #region MiniPlayerCtrl Events
        /// <summary>
        /// Raised from the switch button's left click, and only when at least one handler is
        /// attached.
        /// </summary>
        internal event EventHandler                     SwitchToRegularPlayer;
        #endregion MiniPlayerCtrl Events

        #region Properties
        /// <summary>
        /// Top text
        /// </summary>
        private string                pTopText                            { set { rotatorTop.RotatingText = value; } }
        /// <summary>
        /// Bottom text
        /// </summary>
        private string                pBottomText                         { set { rotatorBottom.RotatingText = value; } }
        /// <summary>
        /// Track name
        /// </summary>
        private string                pTrackName                          { set { if ((PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.Local) || 
                                                                                    (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.IPod)) 
                                                                              { pTopText = value; } 
                                                                          else 
                                                                              { pBottomText = value; } } }
        /// <summary>
        /// Station anme
        /// </summary>
        private string                pStationName                        { set { if ((PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.Local) || 
                                                                                    (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.IPod)) 
                                                                              { pBottomText = value; } 
                                                                          else 
                                                                              { pTopText = value; } } }
        #endregion Properties

        #region Initialization
        /// <summary>
        /// Constructor, don't forget to call Initialize()
        /// </summary>
        public PlaybackStatusCtrl()
        {
            // Must run before SetBackColor, because that method writes to the buttons and the
            // panel that InitializeComponent creates.
            InitializeComponent();

            SetBackColor(ComplexConstants.DefaultBackColor);
            // Both events are static members of MusicManager.MusicManager, so every instance of
            // this control adds its own handlers to them.
            MusicManager.MusicManager.CalibrationPart1Completed     += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
            MusicManager.MusicManager.OnSetToolTips                 += new EventHandler(MusicManager_OnSetToolTips);
        }

        /// <summary>
        /// Initialize the control
        /// </summary>
        internal void Initialize(MusicManager.Controls.PlayerCtrl playerCtrl, MiniPlayerCtrl miniPlayerCtrl)
        {
            PlayerCtr                       = playerCtrl;
            MiniPlayerCtr                   = miniPlayerCtrl;

            // The three info events carry plain strings. The setters route them to the rotators
            // according to the mode at the moment the event fires, not the mode when the text was
            // produced.
            PlayerCtr.pPlayerInfoCtr.InfoChanged                += pPlayerInfoCtr_InfoChanged;
            PlayerCtr.pPlayerInfoCtr.TrackChanged               += pPlayerInfoCtr_TrackChanged;
            PlayerCtr.pPlayerInfoCtr.StationChanged             += pPlayerInfoCtr_StationChanged;
            PlayerCtr.pPlayerButtonsCtr.ActionChanged           += pPlayerButtonsCtr_ActionChanged;
            PlayerCtr.PlaybackModeChanged                       += PlayerCtr_PlaybackModeChanged;
            // Each change of the media player's current item rebuilds the bottom-line summary
            // through DisplayMoreInfo.
            PlayerCtr.pWMP.CurrentItemChange                    += pWMP_CurrentItemChange;
        }
        #endregion Initialization

        #region Private methodes
        /// <summary>
        /// Joins the non-empty artist, album, genre, year and bitrate with " / " in that fixed
        /// order. For example, Artist "A", an empty Album, Genre "Trance", Year 2005 and Bitrate
        /// 192 give "A / Trance / 2005 / 192 kbps". Null tags, no usable field, or an exception all
        /// yield the current year as text.
        /// </summary>
        private string GetMoreInfo(ID3Tags? tags)
        {
            try
            {
                if (tags == null)
                    return DateTime.Now.Year.ToString();

                string str = string.Empty, strSubItem;

                // Each field is checked for null or empty and adds the separator only when str
                // already holds something, so the result never starts with " / ".
                if (!string.IsNullOrEmpty(tags.Value.Artist))
                    str = tags.Value.Artist;

                if (!string.IsNullOrEmpty(tags.Value.Album))
                {
                    if (string.IsNullOrEmpty(str))
                        str = tags.Value.Album;
                    else
                        str += " / " + tags.Value.Album;
                }

                if (!string.IsNullOrEmpty(tags.Value.Genre))
                {
                    if (string.IsNullOrEmpty(str))
                        str = tags.Value.Genre;
                    else
                        str += " / " + tags.Value.Genre;
                }

                // Year is nullable, so a missing year is skipped; a present year is appended
                // as-is, zero included.
                if (tags.Value.Year != null)
                {
                    if (string.IsNullOrEmpty(str))
                        str = tags.Value.Year.Value.ToString();
                    else
                        str += " / " + tags.Value.Year.Value.ToString();
                }

                // Only a positive bitrate is shown; zero or a negative value is left out.
                if (tags.Value.Bitrate > 0)
                {
                    strSubItem = tags.Value.Bitrate.ToString() + " kbps";
                    if (string.IsNullOrEmpty(str))
                        str = strSubItem;
                    else
                        str += " / " + strSubItem;
                }

                // Every field was empty or missing, so the current year keeps the line from going
                // blank.
                if (string.IsNullOrEmpty(str))
                    str = DateTime.Now.Year.ToString();

                return str;
            }
            catch (Exception exc)
            {
                Logger.LogException("41014826-89f9-40cf-86d0-fb52d34617f7", exc);
            }

            // Reached only when the try block threw, after the exception is logged.
            return DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// Gives the buttons the same fore and back colour, then the control and the status panel.
        /// </summary>
        private void SetBackColor(Color color)
        {
            btnFindNowPlaying.ForeColor = btnFindNowPlaying.BackColor   = color;
            btnFullScreen.ForeColor = btnFullScreen.BackColor           = color;
            btnSwitchToRegularPlayer.ForeColor = 
                    btnSwitchToRegularPlayer.BackColor                  = color;

            this.BackColor = color;

            pnlStatus.BackColor                        = color;
        }

        /// <summary>
        /// Lays out the status panel for the playing and non-playing states. Playing example: Width
        /// 246, full screen 30, switch 16 and spacing 2 give a panel width of 198, with the
        /// full-screen button at X 199. Not playing gives 246 − 16 = 230 and hides the full-screen
        /// button. Layout errors are logged, not rethrown.
        /// </summary>
        private void SetPlaybackState(bool playing)
        {
            try
            {
                if (playing)
                {
                    pnlStatus.Width        = this.Width - btnFullScreen.Width - btnSwitchToRegularPlayer.Width - PnlStatusPnlFullScreenSpacing;
                    // Keeps the button's current Y and places it one pixel right of the panel's
                    // new width.
                    btnFullScreen.Location = new Point(pnlStatus.Width + 1, btnFullScreen.Location.Y);
                    btnFullScreen.Visible  = true;
                }
                else
                {
                    pnlStatus.Width        = this.Width - btnSwitchToRegularPlayer.Width;
                    btnFullScreen.Visible  = false;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("e4ee9a44-d495-42ba-89b3-b194e18265f7", exc);
            }
        }

        /// <summary>
        /// Only the Local, IPod, SimpleFavorite and SimpleRadio modes get a tag summary. In
        /// Favorite, Radio or any other mode the bottom line keeps whatever the info events last
        /// wrote.
        /// </summary>
        private void DisplayMoreInfo()
        {
            try
            {
                if ((PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.Local) ||
                    (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.IPod) ||
                    (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.SimpleFavorite) ||
                    (PlayerCtr.pCurrentPlaybackMode == PlayerCtrl.PlaybackMode.SimpleRadio))
                {
                    ID3Tags? oTags = PlayerCtr.GetNowPlayingTags();

                    string sMoreInfo = GetMoreInfo(oTags);
                    // Overwrites the bottom line. In Local and IPod that line holds the station
                    // name, while in SimpleFavorite and SimpleRadio it holds the track name, per
                    // the setters above.
                    pBottomText = sMoreInfo;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("80750661-d620-4d7d-96f9-7e81e0e532bf", ex);
            }
        }
        #endregion Private methodes

        #region Event handlers
        private void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
        {
            // Adopts the calibrated panel colour in place of the default set in the constructor.
            SetBackColor(calibrator.pPanelColor);
        }

        private void MusicManager_OnSetToolTips(object sender, EventArgs e)
        {
            try
            {
                // Tooltip texts are fetched again on each OnSetToolTips event, so label changes
                // reach these buttons without recreating the control.
                btnSwitchToRegularPlayer.SetToolTip(AuthorizationHelper.GetLabel(682));
                btnFindNowPlaying.SetToolTip(AuthorizationHelper.GetLabel(683));
                btnFullScreen.SetToolTip(AuthorizationHelper.GetLabel(684));
            }
            catch (Exception exc)
            {
                Logger.LogException("1a670e96-db0a-456d-bb2e-7db845918d10", exc);
            }            
        }

        private void pPlayerInfoCtr_InfoChanged(object sender, string trackName, string stationName)
        {
            try
            {
                // The two setters always write to different rotators, so one event fills both
                // lines whatever the mode.
                pStationName = stationName;
                pTrackName = trackName;
            }
            catch (Exception exc)
            {
                Logger.LogException("8e4ddc97-cfcc-4773-aa41-90b0d56df66b", exc);
            }            
        }

        private void pPlayerInfoCtr_TrackChanged(object sender, string trackName)
        {
            pTrackName = trackName;
        }

        private void pPlayerInfoCtr_StationChanged(object sender, string stationName)
        {
            pStationName = stationName;
        }

        private void pPlayerButtonsCtr_ActionChanged(object sender, PlayerCtrl.Action action)
        {
            // Play, Previous and Next count as playing. Any other action takes the non-playing
            // layout and hides the full-screen button.
            bool bPlaying = (action == PlayerCtrl.Action.Play) || (action == PlayerCtrl.Action.Previous) || (action == PlayerCtrl.Action.Next);
            SetPlaybackState(bPlaying);
        }

        private void PlayerCtr_PlaybackModeChanged(object sender, PlayerCtrl.PlaybackMode mode)
        {
            try
            {
                // Modes with no case here, SimpleRadio among them, leave the button with the
                // images it had before.
                switch (mode)
                {
                    case PlayerCtrl.PlaybackMode.Favorite:
                    case PlayerCtrl.PlaybackMode.SimpleFavorite:
                        // All four image states are replaced together so normal, disabled, pushed
                        // and hover stay from the same set.
                        btnFindNowPlaying.NormalImage = MusicManager.Properties.Resources.MiniPlayerPlayFavoriteNormal;
                        btnFindNowPlaying.DisabledImage = MusicManager.Properties.Resources.MiniPlayerPlayFavoriteDisabled;
                        btnFindNowPlaying.PushedImage = MusicManager.Properties.Resources.MiniPlayerPlayFavoritePressed;
                        btnFindNowPlaying.HoverImage = MusicManager.Properties.Resources.MiniPlayerPlayFavoriteHover;
                        break;

                    case PlayerCtrl.PlaybackMode.Local:
                        btnFindNowPlaying.NormalImage = MusicManager.Properties.Resources.MiniPlayerPlayPCNormal;
                        btnFindNowPlaying.DisabledImage = MusicManager.Properties.Resources.MiniPlayerPlayPCDisabled;
                        btnFindNowPlaying.PushedImage = MusicManager.Properties.Resources.MiniPlayerPlayPCPressed;
                        btnFindNowPlaying.HoverImage = MusicManager.Properties.Resources.MiniPlayerPlayPCHover;
                        break;

                    case PlayerCtrl.PlaybackMode.IPod:
                        btnFindNowPlaying.NormalImage = MusicManager.Properties.Resources.MiniPlayerPlayIPodNormal;
                        btnFindNowPlaying.DisabledImage = MusicManager.Properties.Resources.MiniPlayerPlayIPodDisabled;
                        btnFindNowPlaying.PushedImage = MusicManager.Properties.Resources.MiniPlayerPlayIPodPressed;
                        btnFindNowPlaying.HoverImage = MusicManager.Properties.Resources.MiniPlayerPlayIPodHover;
                        break;

                    case PlayerCtrl.PlaybackMode.Radio:
                        btnFindNowPlaying.NormalImage = MusicManager.Properties.Resources.MiniPlayerPlayRadioNormal;
                        btnFindNowPlaying.DisabledImage = MusicManager.Properties.Resources.MiniPlayerPlayRadioDisabled;
                        btnFindNowPlaying.PushedImage = MusicManager.Properties.Resources.MiniPlayerPlayRadioPressed;
                        btnFindNowPlaying.HoverImage = MusicManager.Properties.Resources.MiniPlayerPlayRadioHover;
                        break;
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("e063eab7-e7da-4b4c-b4f7-947c302ba87d", exc);
            }
        }

        private void pWMP_CurrentItemChange(object sender, _WMPOCXEvents_CurrentItemChangeEvent e)
        {
            // The event arguments are ignored; the summary is rebuilt from the tags the player
            // reports at that moment.
            DisplayMoreInfo();
        }

        private void btnFullScreen_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the left mouse button acts; other buttons are ignored.
            if (e.Button != MouseButtons.Left)
                return;

            PlayerCtr.SetFullScreen(true);
        }

        private void btnFindNowPlaying_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the left mouse button acts; other buttons are ignored.
            if (e.Button != MouseButtons.Left)
                return;

            PlayerCtr.FindNowPlaying();
        }

        private void btnSwitchToRegularPlayer_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button != MouseButtons.Left)
                    return;

                // Without a subscriber nothing happens, not even the flash on the regular player's
                // switch button.
                if (SwitchToRegularPlayer != null)
                {
                    SwitchToRegularPlayer(this, new EventArgs());
                    // Runs after the switch handlers return, calling Flash with argument 3 on the
                    // regular player's switch-to-mini button.
                    PlayerCtr.pPlayerButtonsCtr.pBtnSwitchToMiniPlayer.Flash(3);
                }
            }
            catch (Exception exc)
            {
                Logger.LogException("04d5a052-e039-4948-85f5-79a3d02f8c96", exc);
            }            
        }
        #endregion Event handlers
    }
}
