  /*
   * Runs the recording tab: it starts and stops MP3 capture of an audio device into the chosen
   * output folder and lists the results in two explorer views, one of all recordings and one of
   * tracks recorded in this session. btnRecord_Click toggles between Start and Stop by the Status
   * field, and both paths go through the shared state OutputFilePath, LVIKey and
   * RecordedTrackTags. During capture, events from the Mp3SoundCapture instance insert a list item
   * per track, feed the volume meter and, on silence, finish one track and begin the next. Edits
   * made to the item being recorded are buffered in RecordedTrackTags and written as tags, or used
   * as a rename, only once that file is complete. Initialize must be called with the MusicManager
   * before recording, and CleanUp stops recording and releases devices.
   */
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using Microsoft.DirectX;
  using Microsoft.DirectX.DirectSound;
  using MusicManager;
  using MusicManager.BackgroundWorkers;
  using MusicManager.Classes;
  using MusicManager.Classes.WMPHostSupport;
  using MusicManager.Extensions.System;
  using MusicManager.Extensions.System.Windows.Forms;
  using MusicManager.Forms;
  using SoundRecorder.Sound;
  using WMPLib;
  using SoundRecorder.Formats;

  namespace IxlaNex.Controls
  {
    public class SoundRecorderCtrl : ExUserControl
    {
      /// <summary>
      /// The list of whichever view is shown: the recent-tracks list when the combo is on index 1,
      /// and the all-recordings list for any other index.
      /// </summary>
      internal ExListView pLV
      {
        get
        {
          if (pViewLatestRecordings)
            return RecentlyRecordedTracksMusicExplorerCtr.pLV;
          else
            return AllRecordedTracksMusicExplorerCtr.pLV;
        }
      }

      internal MusicExplorerCtrl pAllRecordedTracksMusicExplorerCtr
      {
        get { return AllRecordedTracksMusicExplorerCtr; }
      }
      internal MusicExplorerCtrl pRecentlyRecordedTracksMusicExplorerCtr
      {
        get { return RecentlyRecordedTracksMusicExplorerCtr; }
      }

      /// <summary>
      /// The explorer of the shown view: the all-recordings explorer for combo index 0, and the
      /// recent-tracks explorer for any other index.
      /// </summary>
      internal MusicExplorerCtrl pMusicExplorerCtr
      {
        get 
        {
          if (pViewAllRecordings)
            return AllRecordedTracksMusicExplorerCtr;
          else
            return RecentlyRecordedTracksMusicExplorerCtr;        
        }      
      }
      
      internal bool pRecordingInProgress
      {
        get { return Status == RecordingStatus.RecordingInProgress; }
      }

      internal ViewTipsCtrl pViewTipsCtrl
      {
        get { return viewTipsCtrl; }
      }


      /// <summary>
      /// Both view flags read the combo index; their setters act only on true, so assigning false
      /// leaves the selection unchanged.
      /// </summary>
      private bool pViewAllRecordings
      {
        get { return cmbMusicSource.SelectedIndex == 0; }
        // Changing the index raises cmbMusicSource_SelectedIndexChanged, which swaps the explorer
        // that the panel shows.
        set { if (value) cmbMusicSource.SelectedIndex = 0; }
      }
      private bool pViewLatestRecordings
      {
        get { return cmbMusicSource.SelectedIndex == 1; }
        set { if (value) cmbMusicSource.SelectedIndex = 1; }
      }

      private Mp3SoundCapture SoundCapture;
      /// <summary>
      /// Starts as Stopped, the enum's first member, so the first click on the record button calls
      /// Start.
      /// </summary>
      private RecordingStatus Status;
      private MusicManager.MusicManager MM;
      /// <summary>
      /// Path of the file being recorded, or of the next one while stopped; SetOutputFileName
      /// recomputes it after each stop so a free name is always ready.
      /// </summary>
      private string OutputFilePath = string.Empty;
      private CustomTimer ProgressTimer = new CustomTimer(2000);
      /// <summary>
      /// Key of the list item for the track being recorded; it is empty between recordings, which
      /// makes the progress timer skip its refresh.
      /// </summary>
      private string LVIKey = string.Empty;
      /// <summary>
      /// Created here rather than in InitializeComponent, so it reaches the panel only when
      /// SwitchToAllRecordedTracksView adds it.
      /// </summary>
      private MusicExplorerCtrl AllRecordedTracksMusicExplorerCtr = new MusicExplorerCtrl();
      /// <summary>
      /// Set at the end of Initialize; until then combo selection changes are ignored.
      /// </summary>
      private bool Initialized;
      /// <summary>
      /// Set by the capture's PlaybackStarted event and reset in Stop; the volume meter receives
      /// chunks only while it is true.
      /// </summary>
      private bool PlaybackStarted;
      /// <summary>
      /// Pending edits to the current track, keyed by list subitem name, each holding the shown
      /// value before the edit and the new value; cleared after every
      /// FinishUpdatingCurrentlyRecordedTrack call.
      /// </summary>
      private Dictionary<string,RecordedTrackProperty> RecordedTrackTags = new Dictionary<string,RecordedTrackProperty>();
      
      public SoundRecorderCtrl()
      {
        try
        {
          InitializeComponent();
          // The container is created after InitializeComponent; each new Mp3SoundCapture is given
          // it, and Dispose disposes it.
          components = new Container();
          viewTipsCtrl.pTips = Tips.GetRecorderTabTips();

          AllRecordedTracksMusicExplorerCtr.pID = "bb5a223d-80c5-44d8-b166-cc37f8d457f4";
          RecentlyRecordedTracksMusicExplorerCtr.pID = KeyConstants.RecentlyRecordedTracksCtrlID;

          MusicManager.MusicManager.CalibrationPart1Completed += new MusicManager.MusicManager.OnCalibrationPart1CompletedHanlder(MusicManager_CalibrationPart1Completed);
          MusicManager.MusicManager.OnSetToolTips += new EventHandler(MusicManager_OnSetToolTips);
          volumeCtrl.VolumeChanged += new MiniPlayer.VolumeCtrl.OnVolumeChangedHandler(volumeCtrl_VolumeChanged); 
        }
        catch (Exception ex) { Logger.LogException("5105a723-0a12-4da2-b989-1c7758e715d6", ex); }
      }

      /// <summary>
      /// Wires this control to the MusicManager; it must run before any recording because Start,
      /// the file naming and the settings reads all go through MM.
      /// </summary>
      internal void Initialize(MusicManager.MusicManager mm)
      {
        try
        {
          MM = mm;
          ProgressTimer.ProgressChanged += new ProgressChangedEventHandler(ProgressTimer_ProgressChanged);
          MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.TextChanged += new EventHandler(pTxtOutputFolder_TextChanged);

          // Both explorers search the configured output folder with subfolders; only the
          // all-recordings view loads the existing files from disk.
          AllRecordedTracksMusicExplorerCtr.SetSearchPath(MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text, AuthorizationHelper.GetLabel(367));
          AllRecordedTracksMusicExplorerCtr.pShowFindDuplicatesMenu = false;
          AllRecordedTracksMusicExplorerCtr.pIncludeSubfolders = true;
          AllRecordedTracksMusicExplorerCtr.pMonitoredFileSystemEvents = MusicExplorerCtrl.FileSystemEvents.All;
          AllRecordedTracksMusicExplorerCtr.Initialize(MM);
          AllRecordedTracksMusicExplorerCtr.LoadTracks(false);

          RecentlyRecordedTracksMusicExplorerCtr.SetSearchPath(MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text, AuthorizationHelper.GetLabel(367));
          RecentlyRecordedTracksMusicExplorerCtr.pShowFindDuplicatesMenu = false;
          RecentlyRecordedTracksMusicExplorerCtr.pIncludeSubfolders = true;
          // The recent view does not watch for created files, since its items come only from
          // InsertNewLVI, but it follows changes, renames and deletions of those files.
          RecentlyRecordedTracksMusicExplorerCtr.pMonitoredFileSystemEvents = MusicExplorerCtrl.FileSystemEvents.Changed | MusicExplorerCtrl.FileSystemEvents.Renamed | MusicExplorerCtrl.FileSystemEvents.Deleted;
          // Column display positions are set before the explorer's Initialize call.
          PresetRecentlyRecordedTracksColumnIndexes();
          RecentlyRecordedTracksMusicExplorerCtr.Initialize(MM);
          // Sorting is turned off so that a new recording inserted at index 0 stays at the top.
          RecentlyRecordedTracksMusicExplorerCtr.pLV.pDisableColumnSortOnClick = true;
          RecentlyRecordedTracksMusicExplorerCtr.pLV.pListViewItemSorter.pDisableSort = true;

          // The order of the images fixes the indexes that UpdateLVIImages uses: 0 is the accepted
          // mark and 1 the recording mark.
          ImageList il = new ImageList();
          il.Images.Add(MusicManager.Properties.Resources.Accept);
          il.Images.Add(MusicManager.Properties.Resources.Record);
          RecentlyRecordedTracksMusicExplorerCtr.pLV.SmallImageList = il;
          ProgressTimer.RunWorkerAsync();

          // A free output name is chosen before Initialized is set, so the first recording has a
          // path ready.
          SetOutputFileName();
          Initialized = true;

          // The initial view is applied directly, because the combo handler ignored any selection
          // made before Initialized became true.
          if (pViewAllRecordings)
            SwitchToAllRecordedTracksView();
          else
            SwitchToRecentlyRecordedTracksView();

          soundRecorderOptionsCtr.pBaseFolder = MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text;
          
          volumeCtrl.pVolumeToolTip = AuthorizationHelper.GetLabel(653);

          // Handlers are attached last, so list changes during the loading above do not update the
          // summary label.
          AllRecordedTracksMusicExplorerCtr.MusicListChanged += new MusicExplorerCtrl.MusicListChangedEventHandler(MusicExplorerCtr_MusicListChanged);
          RecentlyRecordedTracksMusicExplorerCtr.MusicListChanged += new MusicExplorerCtrl.MusicListChangedEventHandler(MusicExplorerCtr_MusicListChanged); 
        }
        catch (Exception ex) { Logger.LogException("5105a723-0a12-4da2-b989-1c7758e715d6", ex); }
      }

      /// <summary>
      /// Stops any recording without messages, shuts down both explorers, cancels the progress
      /// timer and closes the VAC device.
      /// </summary>
      internal void CleanUp()
      {
        try
        {
          Stop();
          AllRecordedTracksMusicExplorerCtr.CleanUp();
          RecentlyRecordedTracksMusicExplorerCtr.CleanUp();
          ProgressTimer.CancelAsync();
          AudioDeviceHelper.CloseVAC();
        }
        catch (Exception ex) { Logger.LogException("1bf9c0a2-1ca4-470a-acd3-3c29734aac1d", ex); }
      }
  
      internal void DisplayAllRecordedTracksCtr()
      {
        try
        {
          pViewAllRecordings = true;
        }
        catch (Exception ex) { Logger.LogException("f71ef58c-0058-42c5-b47d-bc59ece7bd3c", ex); }
      }
      internal void DisplayRecentlyRecordedTracksCtr()
      {
        try
        {
          pViewLatestRecordings = true;
        }
        catch (Exception ex) { Logger.LogException("6c7643ad-8797-451d-9837-0594163d6a8a", ex); }
      }
        
      /// <summary>
      /// Returns true when the path is the file being recorded and must be treated as busy,
      /// comparing paths case-insensitively in the current culture.
      /// </summary>
      internal bool FileInUseBySoundRecorder(string path, bool showMessage)
      {
        try
        {
          if (Status != RecordingStatus.RecordingInProgress)
            return false;  
          if (!OutputFilePath.Equals(path, StringComparison.CurrentCultureIgnoreCase))
            return false;
          if (showMessage)
          {
            DialogResult dlg = CustomMessageBox.Show(AuthorizationHelper.GetMessage(642, Path.GetFileName(path)), AuthorizationHelper.GetLabel(47), MessageBoxButtons.YesNo, MessageBoxIcon.Question); 
            // If the user agrees to stop, Stop runs, and the result then tells whether the file
            // disappeared: true when it no longer exists, for example after the minimum-size check
            // removed it, and false when it is still there and now free.
            if (dlg == DialogResult.Yes)
            {
              Stop();
              if (!File.Exists(path))
                return true;
              else
                return false;
            }
            else
              return true;
          }
          else
            return true;
        }
        catch (Exception ex) { Logger.LogException("aee392ee-2662-42bd-9736-72dba675d863", ex); }
        return false; 
      }

      internal void Stop()
      {
        Stop(false);
      }

      /// <summary>
      /// Lets GetOutputFileName be re-invoked on the UI thread.
      /// </summary>
      private delegate string GetOutputFileNameHandler();

      /// <summary>
      /// The capture calls this through GetNextFileDelegate, possibly off the UI thread, so it
      /// marshals itself with Invoke because it reads and writes controls.
      /// </summary>
      public string GetOutputFileName()
      {
        if (InvokeRequired)
          return Invoke(new GetOutputFileNameHandler(GetOutputFileName)).ToString();

        string fullName; string trackName; string extension;
          
        CreateNextFile(out fullName, out trackName, out extension);
        // The options control shows the cleaned or default track name that the file name was built
        // from.
        soundRecorderOptionsCtr.pTrackName = trackName;

        return fullName; 
      }

      /// <summary>
      /// Validates an in-place edit of the recorded track's item and buffers it instead of writing
      /// to the file; the tags are applied later in FinishUpdatingCurrentlyRecordedTrack.
      /// </summary>
      internal bool StartUpdatingCurrentlyRecordedTrack(SubItemEndEditingEventArgs e)
      {
        try
        {
          string key = e.Item.SubItems[e.SubItemIndex].Name;
          string displayText = e.DisplayText;
          string originalValue = e.Item.SubItems[e.SubItemIndex].Text;
          
          if (MusicExplorerCtrl.IsRenameItem(key))          
          {
            // A rename is checked against the recent explorer's rules at once, so an invalid name
            // is refused while editing.
            if (!RecentlyRecordedTracksMusicExplorerCtr.CanRenameTrack(e.Item.Name, displayText, true))
              return false;
          }

          // A second edit of the same column replaces the first, keeping that edit's original
          // value.
          RecordedTrackTags[key] = new RecordedTrackProperty(originalValue, displayText);

          return true;
        }
        catch (Exception ex) { Logger.LogException("b83bc946-d290-4a30-bf54-864de8973a66", ex); }
        // Reached only after a logged exception, so a failed edit is reported as not accepted.
        return false;
      }
      
      private void PresetRecentlyRecordedTracksColumnIndexes()
      {
        try
        {
          Dictionary<string, int> defaultIndexes = new Dictionary<string, int>();
          // Fixes two labelled columns at display positions 1 and 2 in the recent-tracks list.
          defaultIndexes[AuthorizationHelper.GetLabel(391)] = 1;
          defaultIndexes[AuthorizationHelper.GetLabel(185)] = 2;

          RecentlyRecordedTracksMusicExplorerCtr.pLV.pDefaultColumnDisplayIndexes = defaultIndexes;
        }
        catch (Exception ex) { Logger.LogException("4e8a392c-0da5-4858-bcec-b71258999996", ex); }
      }

      /// <summary>
      /// Returns true when the VAC device opens; otherwise it shows the install form and returns
      /// false, which makes Start give up.
      /// </summary>
      private bool TryOpenVac()
      {
        if (AudioDeviceHelper.OpenVac())
          return true;

        new InstallVACForm(MM).ShowDialog();
        return false; 
      }

      /// <summary>
      /// Status is reset to Stopped first so that every early return, and any exception, leads to
      /// the cleanup in finally; only a capture that actually starts leaves Status at
      /// RecordingInProgress and skips that cleanup.
      /// </summary>
      private void Start()
      {
        bool defaultDeviceChanged = false;
        try
        {
          Status = RecordingStatus.Stopped;
          var useVac = MM.pSettingsCtr.pSoundRecorderCtrl.pVacSelected;
          // Recording is refused when MM does not authorize it, or when VAC is selected and cannot
          // be opened.
          if (!MM.AuthorizeControlUsage() || (useVac && !TryOpenVac()))
            return;

          var changeDefaultAudioDevice = MM.pSettingsCtr.pSoundRecorderCtrl.pChangeDefaulAudioDevice;

          if (changeDefaultAudioDevice)
          {
            MM.pPlayerCtr.CloseWMP();
            // A null result means the signal check gave no answer, so recording goes ahead without
            // a prompt; only a definite false asks the user to confirm.
            bool? audioSignalDetected = AudioDeviceHelper.AudioSignalPresent();
            if (audioSignalDetected.HasValue && !audioSignalDetected.Value)
            {
              var dlg = CustomMessageBox.Show(AuthorizationHelper.GetLabel(648), AuthorizationHelper.GetLabel(647), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
              if (dlg != DialogResult.Yes)
                return;
            }
          }

          // The capture object is rebuilt for every recording, after the pre-Vista player step.
          InitializePlayerToOriginalAudioDeviceXP();
          RecreateSoundCapture();
          if (useVac)
            AudioDeviceHelper.EnableVAC(true);

          if (changeDefaultAudioDevice)
          {
            DeviceInformation? playBackDevice = AudioDeviceHelper.GetPlaybackDeviceByName(AuthorizationHelper.GetLabel(360));
            if (playBackDevice == null)
            {
              new InstallVACForm(MM).ShowDialog();
              return; // We will be calling the finally block before this, anyway
            }

            AudioDeviceHelper.PrepareAudioDevicesForRecordingStep1();
            // defaultDeviceChanged is set only after the switch succeeds, so finally restores the
            // default device only when it really changed.
            if (!AudioDeviceHelper.SwitchDefaultDeviceToVAC(playBackDevice.Value))
            {
              CustomMessageBox.Show(AuthorizationHelper.GetLabel(368), AuthorizationHelper.GetLabel(405), MessageBoxButtons.OK, MessageBoxIcon.Warning);
              return;
            }
            defaultDeviceChanged = true;
            AudioDeviceHelper.PrepareAudioDevicesForRecordingStep2();
          }

          ShowWindowsXPMessages();

          // Applies settings to the new capture and chooses the output path, creating the folder
          // first.
          SetSoundCaptureParameters();

          if (changeDefaultAudioDevice)
          {
            // When the default device was switched, the capture receives the driver GUID of the
            // current playback device and this control, and the volume is pushed at once; if no
            // device is found it receives a null GUID.
            DeviceInformation? cbPlaybackDevice = AudioDeviceHelper.GetPlaybackDevice();
            Guid? guid = null;
            if (cbPlaybackDevice != null)
              guid = cbPlaybackDevice.Value.DriverGuid;
            SoundCapture.Start(OutputFilePath, this, guid);
            UpdateVolumeLevel();
          }
          else
            SoundCapture.Start(OutputFilePath);

          Status = RecordingStatus.RecordingInProgress;
          soundRecorderOptionsCtr.RecordingStarted();
          UpdateUIState();

          // After a switched-device start, a volume at its minimum triggers an information
          // message.
          if (changeDefaultAudioDevice && volumeCtrl.pVolume == volumeCtrl.pMinimumVolume)
            CustomMessageBox.Show(AuthorizationHelper.GetLabel(686), AuthorizationHelper.GetLabel(670), MessageBoxButtons.OK, MessageBoxIcon.Information, true);
        }
        catch (Exception ex)
        {
          // A failed start is shown to the user and Status is set back so finally restores the
          // devices and prepares a new file name.
          CustomMessageBox.Show(AuthorizationHelper.GetLabel(646), AuthorizationHelper.GetLabel(645), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          Status = RecordingStatus.Stopped;
          Logger.LogException("1ac76c21-150a-46f9-b0ce-d000dff297cf", ex);
        }
        finally
        {
          try
          {
            if (Status != RecordingStatus.RecordingInProgress)
            {
              if (defaultDeviceChanged)
              {
                AudioDeviceHelper.RestoreDefaultDevice(true);
                AudioDeviceHelper.EnableVAC(false);
              }
              AudioDeviceHelper.RestoreAudioDevicesAfterRecording();
              DeleteTrackLessThanMinimumSize();
              SetOutputFileName();
              UpdateUIState();
            }
          }
          catch (Exception ex) { Logger.LogException("6fe08954-1f9c-48a1-95d7-0339f7148c6b", ex); }
        }    
      }

      /// <summary>
      /// Ends recording. The old item key is kept because FinishUpdatingCurrentlyRecordedTrack
      /// needs it after LVIKey is cleared.
      /// </summary>
      private void Stop(bool showMessages)
      {
        try
        {
          string oldLVIKey = LVIKey;

          // Status and the button change before the capture stops, which may block because
          // WaitOnStop is set.
          Status = RecordingStatus.Stopped;
          PlaybackStarted = false;
          UpdateUIState();

          if (SoundCapture != null)
            SoundCapture.Stop();
          AudioDeviceHelper.RestoreDefaultDevice(true);          
          UpdateLVIImages(null, false);
          // The size check reads OutputFilePath and LVIKey, so it must run before
          // SetOutputFileName and the clearing of LVIKey replace them.
          DeleteTrackLessThanMinimumSize();

          SetOutputFileName();

          LVIKey = string.Empty;

          AudioDeviceHelper.RestoreAudioDevicesAfterRecording();
          soundRecorderOptionsCtr.RecordingStopped();

          // Buffered tags and rename are applied to the finished file; with showMessages false,
          // failures are restored silently.
          FinishUpdatingCurrentlyRecordedTrack(oldLVIKey, showMessages);
          AudioDeviceHelper.EnableVAC(false); 
        }
        catch (Exception ex)
        {
          Logger.LogException("675d4fa3-02df-49cc-b7c8-2f75b130baf1", ex);
        }
      }

      /// <summary>
      /// Copies the recorder settings onto SoundCapture; Start calls it after RecreateSoundCapture
      /// and before SoundCapture.Start.
      /// </summary>
      private void SetSoundCaptureParameters()
      {
        try
        {
          Helper.EnsureDirectoryExists(MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text);
          SoundCapture.CaptureDevice = (SoundCaptureDevice)MM.pSettingsCtr.pSoundRecorderCtrl.pCmbAudioDevice.SelectedItem;
          SoundCapture.NormalizeVolume = false;
          SoundCapture.OutputType = Mp3SoundCapture.Outputs.File;
          SetOutputFileName();
          // The capture format is fixed at 48 kHz, 16-bit stereo PCM whatever the settings; only
          // the MP3 bit rate comes from them.
          SoundCapture.WaveFormat = PcmSoundFormat.Pcm48kHz16bitStereo; ;
          SoundCapture.Mp3BitRate = MM.pSettingsCtr.pSoundRecorderCtrl.pOutputBitRate; 
          SoundCapture.WaitOnStop = true;
          // With auto-split on, each new file name comes from GetOutputFileName, the same scheme
          // as the first file.
          SoundCapture.GetNextFileDelegate = GetOutputFileName;
          SoundCapture.RecordSilence = false;
          SoundCapture.AutoSplit = MM.pSettingsCtr.pSoundRecorderCtrl.pAutoSplit;
          SoundCapture.MaxSilenceTime = MM.pSettingsCtr.pSoundRecorderCtrl.pMaxSilenceTime;
          SoundCapture.SilenceLevel = MM.pSettingsCtr.pSoundRecorderCtrl.pSilenceLevel;
        }
        catch (Exception ex) { Logger.LogException("9e8f48fd-6992-453b-a6ff-0a24d6103005", ex); }
      }

      /// <summary>
      /// Replaces the capture object with a new one, first stopping any previous instance, whose
      /// errors are logged and ignored.
      /// </summary>
      private void RecreateSoundCapture()
      {        
        try
        {
          if (SoundCapture != null)
          {
            try
            {
              SoundCapture.Stop();
            }
            catch (Exception ex) { Logger.LogException("f7b329c1-cbbb-4162-a008-c0ce32ae83a3", ex); }
          }
          SoundCapture = new Mp3SoundCapture(components);
          // These events drive the per-track list: Started inserts the first item,
          // OnSilenceDetected splits tracks, chunks feed the meter, and PlaybackStarted enables
          // it.
          SoundCapture.Started += new EventHandler(SoundCapture_Started);
          SoundCapture.OnSilenceDetected += new Mp3SoundCapture.OnSilenceDetectedEventHandler(SoundCapture_OnSilenceDetected);
          SoundCapture.OnChunkCaptured += new Mp3SoundCapture.OnChunkCapturedHandler(SoundCapture_OnChunkCaptured);
          SoundCapture.PlaybackStarted += new EventHandler(SoundCapture_PlaybackStarted);
        }
        catch (Exception ex) { Logger.LogException("17d79866-53f0-4b16-8bd0-14bcb7535878", ex); }
      }
            
      /// <summary>
      /// Sets the button caption and tooltip for the current Status and shows the volume control
      /// only while recording.
      /// </summary>
      private void UpdateUIState()
      {
        try
        {
          if (Status == RecordingStatus.Stopped)
          {
            btnRecord.RestoreCustomText(AuthorizationHelper.GetLabel(359)); 
            btnRecord.SetToolTip(AuthorizationHelper.GetLabel(656));
          }
          else if (Status == RecordingStatus.RecordingInProgress)
          {
            btnRecord.Text = AuthorizationHelper.GetLabel(400); 
            // The volume slider is usable during recording only when the default audio device was
            // switched.
            volumeCtrl.Enabled = MM.pSettingsCtr.pSoundRecorderCtrl.pChangeDefaulAudioDevice;
            btnRecord.SetToolTip(AuthorizationHelper.GetLabel(674));
          }
          ShowVolumeCtrl(Status == RecordingStatus.RecordingInProgress);
          this.Refresh();
        }
        catch (Exception ex) { Logger.LogException("9a173b86-ee01-48c9-8bda-566f38e2cd67", ex); }
      }

      /// <summary>
      /// Lays out the bottom-right controls right to left from the tips button. With the designer
      /// sizes, tips at 382 and volume width 95 give volume X 382-95-3 = 284 and Y 277+5 = 282, the
      /// combo of width 115 goes to 284-115-2 = 167, and the label of width 33 to 134; hidden, the
      /// combo sits at 382-115 = 267.
      /// </summary>
      private void ShowVolumeCtrl(bool show)
      {
        if (show)
        {
          volumeCtrl.Visible = true;
          volumeCtrl.Location = new Point(viewTipsCtrl.Location.X - volumeCtrl.Width - 3, viewTipsCtrl.Location.Y + 5); // Mono doesn't anchor a hidden control
          cmbMusicSource.Location = new Point(volumeCtrl.Location.X - cmbMusicSource.Width - 2, cmbMusicSource.Location.Y);
          lblMusicSource.Location = new Point(cmbMusicSource.Location.X - lblMusicSource.Width, lblMusicSource.Location.Y); 
        }
        else        
        {
          volumeCtrl.Visible = false;
          cmbMusicSource.Location = new Point(viewTipsCtrl.Location.X - cmbMusicSource.Width, cmbMusicSource.Location.Y); 
          lblMusicSource.Location = new Point(cmbMusicSource.Location.X - lblMusicSource.Width, lblMusicSource.Location.Y);
        }
      }

      /// <summary>
      /// Recomputes OutputFilePath; an exception is logged and the previous path kept.
      /// </summary>
      private void SetOutputFileName()
      {
        try
        {
          OutputFilePath = GetOutputFileName();   
        }
        catch (Exception ex) { Logger.LogException("1a0f9d4e-fe86-4d90-bd0e-f5f5c3bbba9c", ex); }
      }

      /// <summary>
      /// Builds a free .mp3 path under the output folder, in a subfolder named after the source
      /// when one is given. With track name Song and files Song.mp3 and Song(1).mp3 present, the
      /// loop tries Song(1).mp3 and then Song(2).mp3, returning that path with extension "(2).mp3".
      /// </summary>
      private void CreateNextFile(out string fullName, out string trackName, out string extension)
      {
        string baseFolder = MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text;
        string sourceName = soundRecorderOptionsCtr.pSourceName.RemoveIllegalPathCharacters();
        if (!string.IsNullOrEmpty(sourceName))
          baseFolder = Path.Combine(baseFolder, sourceName);

        Helper.EnsureDirectoryExists(baseFolder);
        // A name already ending in .mp3, compared case-insensitively, has that text removed so the
        // suffix is not doubled; an empty name falls back to a default label.
        trackName = soundRecorderOptionsCtr.pTrackName.RemoveIllegalFileCharacters();
        if (trackName.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase))
          trackName = trackName.Remove(".mp3", false);
        if (string.IsNullOrEmpty(trackName))
          trackName = AuthorizationHelper.GetLabel(423);

        int num = 1;
        fullName = Path.Combine(baseFolder, trackName + @".mp3");
        extension = @".mp3";

        while (File.Exists(fullName))
        {
          extension = "(" + num.ToString() + ").mp3";
          fullName = Path.Combine(baseFolder, trackName + extension);
          num++;
        }
      }
            
      /// <summary>
      /// Puts the all-recordings explorer in the panel at the other explorer's place, size and
      /// anchors; it returns early when it is already shown, so repeated calls do nothing.
      /// </summary>
      private void SwitchToAllRecordedTracksView()
      {
        try
        {
          if (pnlMain.Controls.Contains(AllRecordedTracksMusicExplorerCtr))
            return;
          AllRecordedTracksMusicExplorerCtr.Location = RecentlyRecordedTracksMusicExplorerCtr.Location;
          AllRecordedTracksMusicExplorerCtr.Size = RecentlyRecordedTracksMusicExplorerCtr.Size;
          AllRecordedTracksMusicExplorerCtr.Anchor = RecentlyRecordedTracksMusicExplorerCtr.Anchor;
          if (pnlMain.Controls.Contains(RecentlyRecordedTracksMusicExplorerCtr))
            pnlMain.Controls.Remove(RecentlyRecordedTracksMusicExplorerCtr);
          pnlMain.Controls.Add(AllRecordedTracksMusicExplorerCtr);        
        }
        catch (Exception ex) { Logger.LogException("6e55326c-ac05-4070-bd01-36b28b584e7d", ex); }
      }

      /// <summary>
      /// Mirror of SwitchToAllRecordedTracksView for the recent-tracks explorer.
      /// </summary>
      private void SwitchToRecentlyRecordedTracksView()
      {
        try
        {
          if (pnlMain.Controls.Contains(RecentlyRecordedTracksMusicExplorerCtr))
            return;
          RecentlyRecordedTracksMusicExplorerCtr.Location = AllRecordedTracksMusicExplorerCtr.Location;
          RecentlyRecordedTracksMusicExplorerCtr.Size = AllRecordedTracksMusicExplorerCtr.Size;
          RecentlyRecordedTracksMusicExplorerCtr.Anchor = AllRecordedTracksMusicExplorerCtr.Anchor;
          if (pnlMain.Controls.Contains(AllRecordedTracksMusicExplorerCtr))
            pnlMain.Controls.Remove(AllRecordedTracksMusicExplorerCtr);
          pnlMain.Controls.Add(RecentlyRecordedTracksMusicExplorerCtr);        
        }
        catch (Exception ex) { Logger.LogException("212bfee4-b936-442c-b162-128ddd530fd2", ex); }
      }

      /// <summary>
      /// Gives the given item the recording image (1) or the accepted image (0) and resets every
      /// other item to 0; with a null item all items become 0.
      /// </summary>
      private void UpdateLVIImages(ListViewItem lvi, bool recording)
      {
        try
        {
          if (lvi != null)
          {
            if (recording)
              lvi.ImageIndex = 1;
            else
              lvi.ImageIndex = 0;
          }
          foreach (ListViewItem wlvi in RecentlyRecordedTracksMusicExplorerCtr.pLV.Items)
          {
            if (lvi != wlvi)
              wlvi.ImageIndex = 0;  
          }
        }
        catch (Exception ex) { Logger.LogException("c7a984be-feea-4f71-9290-44ce0c7a9266", ex); }
      }

      /// <summary>
      /// Removes the just-recorded track when the minimum-size option is on and the file is smaller
      /// than that size; for example, with a minimum of 1048576 a 500000-byte file is removed. The
      /// list item is found through LVIKey.
      /// </summary>
      private void DeleteTrackLessThanMinimumSize()
      {
        try
        {
          if (!MM.pSettingsCtr.pSoundRecorderCtrl.pMinTrackSizeEnabled)
            return;
          if (!File.Exists(OutputFilePath))
            return;
          System.IO.FileInfo fi = new System.IO.FileInfo(OutputFilePath);
          if (fi.Length >= MM.pSettingsCtr.pSoundRecorderCtrl.pMinTrackSize)
            return;            
          RecentlyRecordedTracksMusicExplorerCtr.DeleteTrack(LVIKey, true);
          RecentlyRecordedTracksMusicExplorerCtr.ReCalculateTotalSize();
        }
        catch (Exception ex) { Logger.LogException("37a8d64b-5893-49bc-9c2b-01669291c903", ex); }
      }

      /// <summary>
      /// Adds the file at OutputFilePath as the newest item: the list item and its media both go to
      /// index 0, so list and playlist stay aligned, and the key becomes LVIKey with the recording
      /// image.
      /// </summary>
      private void InsertNewLVI()
      {
        try
        {
          ListViewItem lvi = RecentlyRecordedTracksMusicExplorerCtr.CreateLVI(new System.IO.FileInfo(OutputFilePath));
          SetBitRateAndYear(lvi);
          RecentlyRecordedTracksMusicExplorerCtr.pLV.Items.Insert(0, lvi);
          RecentlyRecordedTracksMusicExplorerCtr.pLocalPlaylist.insertItem(0, MM.pPlayerCtr.pWMP.newMedia(OutputFilePath));
          ExtListViewItem.SetTrackMedia(lvi, RecentlyRecordedTracksMusicExplorerCtr.pLocalPlaylist[0]);
          LVIKey = lvi.Name;
          UpdateLVIImages(lvi, true);

          RecentlyRecordedTracksMusicExplorerCtr.ReCalculateTotalSize();
        }
        catch (Exception ex) { Logger.LogException("6656ecdd-c56e-456b-b4e3-9ee7b262a265", ex); }
      }

      /// <summary>
      /// Fills the bit rate and year columns and their tooltip lines. The year is also buffered in
      /// RecordedTrackTags with an empty original value, so it is written as a tag when the track
      /// finishes.
      /// </summary>
      private void SetBitRateAndYear(ListViewItem lvi)
      {
        try
        {
          string bitRate = SoundCapture.Mp3BitRate.Value.ToString();
          string sYear = DateTime.Now.Year.ToString();
          RecordedTrackTags[AuthorizationHelper.GetLabel(390)] = new RecordedTrackProperty(string.Empty, sYear);
          lvi.SubItems[AuthorizationHelper.GetLabel(390)].Text = sYear;
          lvi.SubItems[AuthorizationHelper.GetLabel(294)].Text = bitRate;
          // The tooltip holds "label: " with an empty value for these fields; the value is
          // appended after that text.
          lvi.ToolTipText = lvi.ToolTipText.Replace(AuthorizationHelper.GetLabel(294) + ": ", AuthorizationHelper.GetLabel(294) + ": " + bitRate);
          lvi.ToolTipText = lvi.ToolTipText.Replace(AuthorizationHelper.GetLabel(390) + ": ", AuthorizationHelper.GetLabel(390) + ": " + sYear);
        }
        catch (Exception ex) { Logger.LogException("f3514a49-d0c8-4de5-94c1-8d8307b722a1", ex); }
      }

      /// <summary>
      /// Before Vista, shows the two sound setup steps on every start; newer systems skip them.
      /// </summary>
      private void ShowWindowsXPMessages()
      {
        try
        {
          if (Helper.RunningVistaOrHigher())
            return;
          ConfigureWindowsXPSoundRecordingForm frm = new ConfigureWindowsXPSoundRecordingForm(MM);
          frm.ShowStep1();
          frm.ShowStep2();
        }
        catch (Exception ex) { Logger.LogException("9e54d04b-de4c-4b0d-8a99-4688721e59d6", ex); }
      }

      /// <summary>
      /// Before Vista, plays the silence track through the player before recording starts.
      /// </summary>
      private void InitializePlayerToOriginalAudioDeviceXP()
      {
        try
        {
          if (Helper.RunningVistaOrHigher())
            return;
          MM.pPlayerCtr.PlaySilenceTrack();
        }
        catch (Exception ex) { Logger.LogException("987c88c1-87b4-47c4-9e4d-b7a217cd6ca0", ex); }      
      }

      /// <summary>
      /// Applies the buffered edits to a finished track. The key is used as the file path; the
      /// rename column is handled separately from the tag columns.
      /// </summary>
      private void FinishUpdatingCurrentlyRecordedTrack(string lviKey, bool showMessages)
      {
        try
        {
          // There may be no properties to update; Say, e.g. recording has been aborted
          if (RecordedTrackTags.Count == 0)
            return;

          if (!File.Exists(lviKey))
            return;

          string renameKey = FindRenameItemKey();

          ID3Base.ID3Tags tags = new ID3Base.ID3Tags();
          foreach (string key in RecordedTrackTags.Keys)          
          {
            if (!string.IsNullOrEmpty(renameKey) && key == renameKey)
              continue;
            MusicExplorerCtrl.SetTagsFromText(ref tags, key, RecordedTrackTags[key].NewValue);
          }

          // File monitor events are off while this code writes tags and renames the file; finally
          // turns them back on even after an early return or a failure.
          RecentlyRecordedTracksMusicExplorerCtr.pFileMonitor.pEnableRaisingEvents = false;
          bool failedToSetTags = !ID3Base.WriteTagsToFile(new FileInfo(lviKey), tags);
          RecentlyRecordedTracksMusicExplorerCtr.UpdateCurrentlyRecordedTrack(lviKey); // the track is complete: its final size and length
          bool failedToRenameTrack = false;
          string newFilePath = string.Empty;
          if (!string.IsNullOrEmpty(renameKey))
          {
            // The new name is taken as a file name in the track's own folder; if that file already
            // exists, the rename is counted as failed without trying.
            newFilePath = Path.Combine(Path.GetDirectoryName(lviKey), RecordedTrackTags[renameKey].NewValue);
            if (File.Exists(newFilePath))
              failedToRenameTrack = true;
            else
              failedToRenameTrack = !RecentlyRecordedTracksMusicExplorerCtr.RenameTrackImpl(lviKey, RecordedTrackTags[renameKey].NewValue);
          }
          if (!failedToSetTags && !failedToRenameTrack)
            return;
          // On any failure the list shows the old values again, and only then are messages
          // considered.
          RestoreOrignalValues(lviKey, renameKey, failedToSetTags, failedToRenameTrack);
          if (!showMessages)
            return;
          if (failedToRenameTrack)
          {
            if (File.Exists(newFilePath))
              CustomMessageBox.Show(AuthorizationHelper.GetMessage(70, Path.GetFileName(RecordedTrackTags[renameKey].NewValue)), AuthorizationHelper.GetLabel(71), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
              CustomMessageBox.Show(AuthorizationHelper.GetLabel(668), AuthorizationHelper.GetLabel(669), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
          else
            CustomMessageBox.Show(AuthorizationHelper.GetLabel(672), AuthorizationHelper.GetLabel(671), MessageBoxButtons.OK, MessageBoxIcon.Warning);          
        }
        catch (Exception ex) { Logger.LogException("52a87196-d481-4c82-874d-9f63bcf4411e", ex); }
        finally 
        {
          // Runs on every exit, including the early returns, so edits never carry over to the next
          // track.
          RecordedTrackTags.Clear();
          RecentlyRecordedTracksMusicExplorerCtr.pFileMonitor.pEnableRaisingEvents = true;
        }
      }
      /// <summary>
      /// Returns the first buffered key that is a rename column, or null when there is none.
      /// </summary>
      private string FindRenameItemKey()
      {
        try
        {
          foreach (string key in RecordedTrackTags.Keys)
          {
            if (MusicExplorerCtrl.IsRenameItem(key))          
              return key;              
          }          
        }
        catch (Exception ex) { Logger.LogException("3d376508-09de-48d4-a314-98226c3b3ce5", ex); }
        return null;
      }

      /// <summary>
      /// Puts back the shown values after a failure: the rename column on a failed rename, and
      /// every other buffered column on a failed tag write.
      /// </summary>
      private void RestoreOrignalValues(string lviKey, string renameItemKey, bool failedToSetTags, bool failedToRenameTrack)
      {
        try
        {
          if (!failedToSetTags && !failedToRenameTrack)
            return;
          ListViewItem lvi = RecentlyRecordedTracksMusicExplorerCtr.pLV.Items[lviKey];
          if (lvi == null)
            return;
          if (failedToRenameTrack)
          {
            lvi.SubItems[renameItemKey].Text = RecordedTrackTags[renameItemKey].OriginalValue;
          }
          if (!failedToSetTags)
            return;
          foreach (string key in RecordedTrackTags.Keys)
          {
            if (!string.IsNullOrEmpty(renameItemKey) && key == renameItemKey)
              continue; 
            lvi.SubItems[key].Text = RecordedTrackTags[key].OriginalValue;
          }
        }
        catch (Exception ex) { Logger.LogException("ac679ba2-2897-4306-bfd6-352441320e30", ex); }
      }

      /// <summary>
      /// Uses the same size test as DeleteTrackLessThanMinimumSize; answering No turns the
      /// minimum-size option off, so the Stop that follows keeps the short file.
      /// </summary>
      private void DisplayDoNotSaveTrackLessThanInfo()
      {
        try
        {
          if (!MM.pSettingsCtr.pSoundRecorderCtrl.pMinTrackSizeEnabled)
            return;
          if (!File.Exists(OutputFilePath))
            return;
          System.IO.FileInfo fi = new System.IO.FileInfo(OutputFilePath);
          if (fi.Length >= MM.pSettingsCtr.pSoundRecorderCtrl.pMinTrackSize)
            return;
          string sSize = Helper.GetFileSizeString(MM.pSettingsCtr.pSoundRecorderCtrl.pMinTrackSize);

          MessageBoxForm msgFrm = new MessageBoxForm(this.ParentForm);
          DialogResult dlg = msgFrm.Show(AuthorizationHelper.GetMessage(363, sSize), AuthorizationHelper.GetLabel(358), MessageBoxButtons.YesNo, MusicManager.Properties.Resources.Info, DialogResult.Cancel, true);
          if (dlg == DialogResult.No)
            MM.pSettingsCtr.pSoundRecorderCtrl.pMinTrackSizeEnabled = false;
        }
        catch (Exception ex) { Logger.LogException("53702eef-1ede-448a-9cac-94038ca15426", ex); }
      }
      /// <summary>
      /// Maps the slider, whose designer range is -1000 to 0, onto the capture's playback volume:
      /// the minimum is sent as -10000, the maximum as 0, and values between pass unchanged, so
      /// -400 stays -400.
      /// </summary>
      private void UpdateVolumeLevel()
      {
        try
        {
          if (SoundCapture == null)
            return;
          if (volumeCtrl.pVolume == volumeCtrl.pMinimumVolume)
            SoundCapture.PlaybackVolume = -10000;
          else if (volumeCtrl.pVolume == volumeCtrl.pMaximumVolume)
            SoundCapture.PlaybackVolume = 0;
          else
            SoundCapture.PlaybackVolume = volumeCtrl.pVolume;        
        }
        catch (Exception ex) { Logger.LogException("81be3e9a-d90e-4af2-b189-30e7c8c62479", ex); }
      }

      /// <summary>
      /// The notice about short tracks must come before Stop(true), because Stop deletes a short
      /// file using the option the notice can switch off.
      /// </summary>
      private void btnRecord_Click(object sender, EventArgs e)
      {
        try
        {
          if (Status == RecordingStatus.Stopped)
            Start();
          else if (Status == RecordingStatus.RecordingInProgress)
          {
            DisplayDoNotSaveTrackLessThanInfo(); 
            Stop(true);            
          }
        }
        catch (Exception ex) { Logger.LogException("2140d654-f86a-4cbb-bfc9-1c9abfc8e26d", ex); }
      }
           
      /// <summary>
      /// Swaps the shown explorer and its tooltips and refreshes the summary label; before
      /// Initialize finishes it does nothing.
      /// </summary>
      private void cmbMusicSource_SelectedIndexChanged(object sender, EventArgs e)
      {
        try
        {
          if (!Initialized)
            return;        
          if (pViewAllRecordings)
          {
            cmbMusicSource.SetToolTip(AuthorizationHelper.GetLabel(655));
            lblMusicSource.SetToolTip(AuthorizationHelper.GetLabel(655));
            SwitchToAllRecordedTracksView();
          }
          else if (pViewLatestRecordings)
          {
            cmbMusicSource.SetToolTip(AuthorizationHelper.GetLabel(654));
            lblMusicSource.SetToolTip(AuthorizationHelper.GetLabel(654));
            SwitchToRecentlyRecordedTracksView();
          }
          lblMusicInfo.Text = pMusicExplorerCtr.pTracksSummary;          
        }
        catch (Exception ex) { Logger.LogException("9f3b5f40-cd47-4f57-8b97-945b49fc4ca5", ex); }
      }

      /// <summary>
      /// A new output folder is given to both explorers, but only the all-recordings view reloads;
      /// the recent view keeps its session items.
      /// </summary>
      void pTxtOutputFolder_TextChanged(object sender, EventArgs e)
      {
        try
        {
          RecentlyRecordedTracksMusicExplorerCtr.SetSearchPath(MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text, AuthorizationHelper.GetLabel(367));
          AllRecordedTracksMusicExplorerCtr.SetSearchPath(MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text, AuthorizationHelper.GetLabel(367));
          AllRecordedTracksMusicExplorerCtr.LoadTracks(false);
          soundRecorderOptionsCtr.pBaseFolder = MM.pSettingsCtr.pSoundRecorderCtrl.pTxtOutputFolder.Text;
        }
        catch (Exception ex) { Logger.LogException("bc74401f-c9f2-42d9-aa38-178709edf6ca", ex); }
      }
      /// <summary>
      /// Runs when capture begins: it switches to the latest view, adds the item for the first
      /// file, and starts editing its first column.
      /// </summary>
      private void SoundCapture_Started(object sender, EventArgs e)
      {
        try
        {
          // Insert an LVI
          pRecentlyRecordedTracksMusicExplorerCtr.pLV.pEditStartTime = DateTime.Now;
          pViewLatestRecordings = true;
          InsertNewLVI();
          pRecentlyRecordedTracksMusicExplorerCtr.StartEditingItem(LVIKey, 0);
        }
        catch (Exception ex) { Logger.LogException("3fb49251-f036-4f0b-b09a-6e0a434df456", ex); }
      }
      /// <summary>
      /// Refreshes the size and length of the track being recorded on each progress tick of the
      /// timer; nothing happens between recordings.
      /// </summary>
      private void ProgressTimer_ProgressChanged(object sender, ProgressChangedEventArgs e)
      {
        try
        {
          if (String.IsNullOrEmpty(LVIKey))
            return;
            
          RecentlyRecordedTracksMusicExplorerCtr.UpdateCurrentlyRecordedTrack(LVIKey);
        }
        catch (Exception ex) { Logger.LogException("21b2f0e6-f5d5-4e47-bd52-dc4b3a8a35fd", ex); }
      }
      private delegate void SoundCapture_OnSilenceDetectedHandler(string fileName);
      /// <summary>
      /// Auto-split handler: the file that capture just closed is finished and a new item is
      /// created for fileName. It is marshalled to the UI thread because it changes the list.
      /// </summary>
      private void SoundCapture_OnSilenceDetected(string fileName)
      {
        try
        {
          if (InvokeRequired)
          {
            Invoke(new SoundCapture_OnSilenceDetectedHandler(SoundCapture_OnSilenceDetected), new object[] { fileName });
            return;
          }

          // Any open edit is ended first so it belongs to the track being closed.
          RecentlyRecordedTracksMusicExplorerCtr.pLV.EndEditing(true);
          string oldLVIKey = LVIKey;
          string oldFilePath = OutputFilePath;

          UpdateLVIImages(null, false);
          // The size check runs while OutputFilePath and LVIKey still point to the closed file,
          // before the new file replaces them.
          DeleteTrackLessThanMinimumSize();
          OutputFilePath = fileName;
          if (File.Exists(oldFilePath))
            FinishUpdatingCurrentlyRecordedTrack(oldLVIKey, false);
          
          // InsertNewLVI reads the new OutputFilePath and sets LVIKey; editing starts only when
          // the record tab and the latest view are both shown.
          InsertNewLVI();          
          if (MM.pMainTab.SelectedTab == MM.pTabRecord && pViewLatestRecordings)
            pRecentlyRecordedTracksMusicExplorerCtr.StartEditingItem(LVIKey, 0); 
        }
        catch (Exception ex) { Logger.LogException("9b5cb31e-45e6-426b-9a31-c2fd8b856e15", ex); }
      }

      /// <summary>
      /// Recomputes the name only for its effect on the options control's track name and for
      /// creating the folder; OutputFilePath is not changed here.
      /// </summary>
      void SoundRecorderOptionsCtr_UserSelectionChanged(object sender, EventArgs e)
      {
        GetOutputFileName();
      }

      void MusicManager_CalibrationPart1Completed(object sender, ColorCalibrationHelper calibrator)
      {
        try
        {
          soundRecorderOptionsCtr.pVolumeMeterCtrl.BackColor = calibrator.pPanelColor;        
        }
        catch (Exception ex) { Logger.LogException("1d6e064c-ec12-429c-a3b0-5bb24f9d3585", ex); }
      }

      void SoundCapture_OnChunkCaptured(object sender, byte[] bytes)
      {
        try
        {
          // Chunks that arrive before playback has started are not shown in the meter.
          if (PlaybackStarted) 
            soundRecorderOptionsCtr.pVolumeMeterCtrl.AddBytes(bytes);
        }
        catch (Exception ex) { Logger.LogException("9a353fda-c815-4f17-9adf-f6203057ccc8", ex); }        
      }
      void SoundCapture_PlaybackStarted(object sender, EventArgs e)
      {
        PlaybackStarted = true;
      }

      void volumeCtrl_VolumeChanged(object sender, int newValue)
      {
        UpdateVolumeLevel();
      }

      void MusicManager_OnSetToolTips(object sender, EventArgs e)
      {
        try
        {
          lblMusicSource.SetToolTip(AuthorizationHelper.GetLabel(655));
          cmbMusicSource.SetToolTip(AuthorizationHelper.GetLabel(655));
          btnRecord.SetToolTip(AuthorizationHelper.GetLabel(656));
        }
        catch (Exception ex) { Logger.LogException("80f96f18-228f-4065-97b7-4f46c2a77a2a", ex); }
      }

      /// <summary>
      /// Only the explorer currently shown updates the summary label; events from the hidden one
      /// are ignored.
      /// </summary>
      void MusicExplorerCtr_MusicListChanged(object sender, int totalCount, long totalSize)
      {
        try
        {
          if (sender != pMusicExplorerCtr)
            return;        
          lblMusicInfo.Text = pMusicExplorerCtr.pTracksSummary;
        }
        catch (Exception ex) { Logger.LogException("799a7d57-1714-489c-be03-2bddc01dbfaa", ex); }
      }

      private IContainer components;
      private ExPanel pnlMain;
      private ExButton btnRecord;
      private MusicExplorerCtrl RecentlyRecordedTracksMusicExplorerCtr;
      private SoundRecorderOptionsCtrl soundRecorderOptionsCtr;
      private ViewTipsCtrl viewTipsCtrl;
      private MiniPlayer.VolumeCtrl volumeCtrl;
      private ExLabel lblMusicInfo;
      private ExLabel lblMusicSource;
      private ExComboBox cmbMusicSource;

      protected override void Dispose(bool disposing)
      {
        if (disposing && components != null)
          components.Dispose();
        base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SoundRecorderCtrl));
        pnlMain = new ExPanel();
        lblMusicSource = new ExLabel();
        lblMusicInfo = new ExLabel();
        volumeCtrl = new MiniPlayer.VolumeCtrl();
        viewTipsCtrl = new ViewTipsCtrl();
        soundRecorderOptionsCtr = new SoundRecorderOptionsCtrl();
        RecentlyRecordedTracksMusicExplorerCtr = new MusicExplorerCtrl();
        btnRecord = new ExButton();
        cmbMusicSource = new ExComboBox();
        pnlMain.SuspendLayout();
        this.SuspendLayout();
        // 
        // pnlMain
        // 
        pnlMain.BackColor = Color.FromArgb(240, 241, 245);
        pnlMain.Controls.Add(lblMusicSource);
        pnlMain.Controls.Add(lblMusicInfo);
        pnlMain.Controls.Add(volumeCtrl);
        pnlMain.Controls.Add(viewTipsCtrl);
        pnlMain.Controls.Add(soundRecorderOptionsCtr);
        pnlMain.Controls.Add(RecentlyRecordedTracksMusicExplorerCtr);
        pnlMain.Controls.Add(btnRecord);
        pnlMain.Controls.Add(cmbMusicSource);
        pnlMain.Dock = DockStyle.Fill;
        pnlMain.Location = new Point(0, 0);
        pnlMain.Margin = new Padding(0);
        pnlMain.Name = "pnlMain";
        pnlMain.pCustomizable = true;
        pnlMain.pID = "pnlMain.SoundRecorderCtrl..";
        pnlMain.pTooltipID = null;
        pnlMain.Size = new Size(502, 301);
        pnlMain.TabIndex = 0;
        // 
        // lblMusicSource
        // 
        lblMusicSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        lblMusicSource.AutoSize = true;
        lblMusicSource.Location = new Point(232, 282);
        lblMusicSource.Name = "lblMusicSource";
        lblMusicSource.pCustomizable = true;
        lblMusicSource.pID = "7e354d99-560c-4831-8749-1237f4687980";
        lblMusicSource.pTooltipID = null;
        lblMusicSource.Size = new Size(33, 13);
        lblMusicSource.TabIndex = 6;
        lblMusicSource.Text = "View:";
        lblMusicSource.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // lblMusicInfo
        // 
        lblMusicInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        lblMusicInfo.AutoSize = true;
        lblMusicInfo.BackColor = Color.Transparent;
        lblMusicInfo.Location = new Point(1, 282);
        lblMusicInfo.Name = "lblMusicInfo";
        lblMusicInfo.pCustomizable = true;
        lblMusicInfo.pID = "f5ea6648-f93b-45ec-b36e-30e2292807b1";
        lblMusicInfo.pTooltipID = null;
        lblMusicInfo.Size = new Size(94, 13);
        lblMusicInfo.TabIndex = 5;
        lblMusicInfo.Text = "Tracks: 0 Size 0 B";
        lblMusicInfo.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // volumeCtrl
        // 
        volumeCtrl.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        volumeCtrl.BackColor = Color.FromArgb(240, 241, 245);
        volumeCtrl.Location = new Point(284, 282);
        volumeCtrl.Name = "volumeCtrl";
        volumeCtrl.pCanResetSettings = true;
        volumeCtrl.pID = "9f831e77-7def-4226-9bc5-ae2faed3abac";
        volumeCtrl.pMaximumVolume = 0;
        volumeCtrl.pMinimumVolume = -1000;
        volumeCtrl.pSaveSettings = true;
        volumeCtrl.pTooltipID = null;
        volumeCtrl.pVolume = 0;
        volumeCtrl.Size = new Size(95, 14);
        volumeCtrl.TabIndex = 2;
        volumeCtrl.Visible = false;
        // 
        // viewTipsCtrl
        // 
        viewTipsCtrl.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        viewTipsCtrl.BackColor = Color.FromArgb(240, 241, 245);
        viewTipsCtrl.Cursor = Cursors.Hand;
        viewTipsCtrl.DisabledImage = (Image)resources.GetObject("viewTipsCtrl.DisabledImage");
        viewTipsCtrl.ForeColor = Color.FromArgb(240, 241, 245);
        viewTipsCtrl.HoverImage = (Image)resources.GetObject("viewTipsCtrl.HoverImage");
        viewTipsCtrl.Location = new Point(382, 277);
        viewTipsCtrl.Name = "viewTipsCtrl";
        viewTipsCtrl.NormalImage = (Image)resources.GetObject("viewTipsCtrl.NormalImage");
        viewTipsCtrl.pID = "75b7e135-3ec3-43c3-82cf-3fdfa638659d";
        viewTipsCtrl.pTooltipID = null;
        viewTipsCtrl.PushedImage = (Image)resources.GetObject("viewTipsCtrl.PushedImage");
        viewTipsCtrl.Size = new Size(23, 23);
        viewTipsCtrl.TabIndex = 3;
        // 
        // soundRecorderOptionsCtr
        // 
        soundRecorderOptionsCtr.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        soundRecorderOptionsCtr.BackColor = Color.FromArgb(240, 241, 245);
        soundRecorderOptionsCtr.Location = new Point(2, 3);
        soundRecorderOptionsCtr.Name = "soundRecorderOptionsCtr";
        soundRecorderOptionsCtr.pID = "0dae0c4e-85b8-432a-9723-53a6943b601e";
        soundRecorderOptionsCtr.pTooltipID = null;
        soundRecorderOptionsCtr.Size = new Size(498, 23);
        soundRecorderOptionsCtr.TabIndex = 0;
        soundRecorderOptionsCtr.UserSelectionChanged += new EventHandler(SoundRecorderOptionsCtr_UserSelectionChanged);
        // 
        // RecentlyRecordedTracksMusicExplorerCtr
        // 
        RecentlyRecordedTracksMusicExplorerCtr.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        RecentlyRecordedTracksMusicExplorerCtr.BackColor = Color.FromArgb(240, 241, 245);
        RecentlyRecordedTracksMusicExplorerCtr.Location = new Point(4, 28);
        RecentlyRecordedTracksMusicExplorerCtr.Name = "RecentlyRecordedTracksMusicExplorerCtr";
        RecentlyRecordedTracksMusicExplorerCtr.pID = "1d465ca5-61ff-4f25-b788-52fd4f9fff0d";
        RecentlyRecordedTracksMusicExplorerCtr.pTooltipID = null;
        RecentlyRecordedTracksMusicExplorerCtr.Size = new Size(496, 246);
        RecentlyRecordedTracksMusicExplorerCtr.TabIndex = 1;
        // 
        // btnRecord
        // 
        btnRecord.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnRecord.BackColor = Color.Transparent;
        btnRecord.Location = new Point(406, 277);
        btnRecord.Name = "btnRecord";
        btnRecord.pCustomizable = true;
        btnRecord.pEnableContextMenu = true;
        btnRecord.pID = "btnRecord.pnlMain.SoundRecorderCtrl.";
        btnRecord.pTooltipID = null;
        btnRecord.Size = new Size(95, 23);
        btnRecord.TabIndex = 4;
        btnRecord.Text = "Record";
        btnRecord.UseVisualStyleBackColor = false;
        btnRecord.Click += new EventHandler(btnRecord_Click);
        // 
        // cmbMusicSource
        // 
        cmbMusicSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cmbMusicSource.DropDownStyle = ComboBoxStyle.DropDownList;
        cmbMusicSource.FormattingEnabled = true;
        cmbMusicSource.Items.AddRange(new object[] { "All Recordings", "Latest Recordings" });
        cmbMusicSource.Location = new Point(266, 278);
        cmbMusicSource.Name = "cmbMusicSource";
        cmbMusicSource.pCanResetSettings = false;
        cmbMusicSource.pCustomizable = true;
        cmbMusicSource.pDefaultValue = "0";
        cmbMusicSource.pID = "d5e2285e-2498-4f5a-9b83-8c33efafee19";
        cmbMusicSource.pSaveSettings = false;
        cmbMusicSource.pTooltipID = null;
        cmbMusicSource.pValue = 0;
        cmbMusicSource.Size = new Size(115, 21);
        cmbMusicSource.TabIndex = 7;
        cmbMusicSource.SelectedIndexChanged += new EventHandler(cmbMusicSource_SelectedIndexChanged);
        // 
        // SoundRecorderCtrl
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.BackColor = Color.FromArgb(240, 241, 245);
        this.Controls.Add(pnlMain);
        this.Name = "SoundRecorderCtrl";
        this.Size = new Size(502, 301);
        pnlMain.ResumeLayout(false);
        pnlMain.PerformLayout();
        this.ResumeLayout(false);
      }

      /// <summary>
      /// Keeps both values so a failed tag write or rename can put the list text back, while
      /// NewValue is what gets written.
      /// </summary>
      private struct RecordedTrackProperty // Contains the original value and the new value
      {
        internal string OriginalValue;
        internal string NewValue;
        internal RecordedTrackProperty(string originalValue, string newValue)
        {
          OriginalValue = originalValue;
          NewValue = newValue;
        }
      }

      /// <summary>
      /// Only two states exist, so the record button alternates between Start and Stop.
      /// </summary>
      private enum RecordingStatus
      {
        Stopped,
        RecordingInProgress
      }
    }
  }
