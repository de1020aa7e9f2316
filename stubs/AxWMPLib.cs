// Stand-in for AxWMPLib (the Windows Forms host of the Windows Media Player control): AxWindowsMediaPlayer and
// the event argument classes of its events. A plain Control (not a COM host) that draws an empty black area and
// passes everything to a WMPLib.WindowsMediaPlayer stand-in (state, playlist, position, volume), raising that
// player's events as (sender, event object) events, the way the form designer's code subscribes to them.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WMPLib;

namespace AxWMPLib
{
    #region Event objects and handlers

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class _WMPOCXEvents_CurrentItemChangeEvent
    {
        public object pdispMedia;
        public _WMPOCXEvents_CurrentItemChangeEvent(object pdispMedia) { this.pdispMedia = pdispMedia; }
    }

    public class _WMPOCXEvents_MediaErrorEvent
    {
        public object pMediaObject;
        public _WMPOCXEvents_MediaErrorEvent(object pMediaObject) { this.pMediaObject = pMediaObject; }
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
    public delegate void _WMPOCXEvents_CurrentItemChangeEventHandler(object sender, _WMPOCXEvents_CurrentItemChangeEvent e);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object sender, _WMPOCXEvents_MediaErrorEvent e);

    #endregion

    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        #region Fields

        private readonly WindowsMediaPlayer pPlayer;

        #endregion

        #region Events

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_CurrentItemChangeEventHandler CurrentItemChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;

        #endregion

        #region Construction

        /// <summary>
        /// Creates its player in the constructor, so URL, Ctlcontrols, settings and the events work
        /// as soon as the control exists; the real AxWindowsMediaPlayer, an AxHost, throws
        /// InvalidActiveXStateException from such members until its ActiveX control has been
        /// created.
        /// </summary>
        public AxWindowsMediaPlayer()
        {
            BackColor = Color.Black;
            uiMode = "full";
            pPlayer = new WindowsMediaPlayer();
            pPlayer.PlayStateChange += s => { var h = PlayStateChange; if (h != null) h(this, new _WMPOCXEvents_PlayStateChangeEvent(s)); };
            pPlayer.CurrentItemChange += m => { var h = CurrentItemChange; if (h != null) h(this, new _WMPOCXEvents_CurrentItemChangeEvent(m)); };
            pPlayer.MediaError += m => { var h = MediaError; if (h != null) h(this, new _WMPOCXEvents_MediaErrorEvent(m)); };
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) pPlayer.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region Player

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string URL
        {
            get { return pPlayer.URL; }
            set { pPlayer.URL = value; }
        }

        [Browsable(false)]
        public WMPPlayState playState { get { return pPlayer.playState; } }

        [Browsable(false)]
        public IWMPControls Ctlcontrols { get { return pPlayer.controls; } }

        [Browsable(false)]
        public IWMPSettings settings { get { return pPlayer.settings; } }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IWMPMedia currentMedia
        {
            get { return pPlayer.currentMedia; }
            set { pPlayer.currentMedia = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IWMPPlaylist currentPlaylist
        {
            get { return pPlayer.currentPlaylist; }
            set { pPlayer.currentPlaylist = value; }
        }

        /// <summary>"full", "mini", "none" or "invisible": kept, nothing is drawn either way.</summary>
        public string uiMode { get; set; }

        /// <summary>Kept; the stand-in shows nothing full screen.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool fullScreen { get; set; }

        public IWMPMedia newMedia(string bstrURL)
        {
            return pPlayer.newMedia(bstrURL);
        }

        public IWMPPlaylist newPlaylist(string bstrName, string bstrURL)
        {
            return pPlayer.newPlaylist(bstrName, bstrURL);
        }

        public void close()
        {
            pPlayer.close();
        }

        #endregion
    }
}
