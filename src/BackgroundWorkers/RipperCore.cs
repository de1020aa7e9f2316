/*
 * Records an internet radio stream into separate track files on a background thread, starting a
 * new file when the stream's in-band metadata yields a new title. OnDoWork starts a progress
 * monitor and then calls Driver in a loop. Driver resolves a source URL through UrlExtractor,
 * opens an HTTP response, reads station headers and passes the response stream to RunRipperLoop.
 * The loop and the monitor share Progress, DownloadedSize, Reconnect and TimeoutStartTime: the
 * monitor works out speed, reports progress and sets Reconnect after a stall, which ends the loop
 * so that Driver runs again. Attached Ripper objects keep the worker alive, and created and
 * finished files are announced through OnTrackCreated and OnTrackSaved.
 */
using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using MusicManager.Classes;
using MusicManager.Objects;
using MusicManager.Delegates;
using MusicManager.Extensions.System;

namespace MusicManager.BackgroundWorkers
{
  /// <summary>
  /// The constructor is private, so instances come only from the Create factories. Callers must
  /// attach at least one Ripper before starting, because the first monitor tick cancels the worker
  /// when the list is empty.
  /// </summary>
  internal sealed class RipperCore : System.ComponentModel.BackgroundWorker
  {
    private const int MaxTrackSize = int.MaxValue;
    /// <summary>
    /// Used both as the HTTP request timeout and as the read timeout on the response stream.
    /// </summary>
    internal const int ReadSocketTimeout = 10000; // miliseconds

    /// <summary>
    /// The speed calculation divides each tick's growth by two, treating a tick as two seconds to
    /// match the 2000 passed here; change both together.
    /// </summary>
    private readonly CustomTimer ProgressMonitor = new CustomTimer(2000);
    /// <summary>
    /// Maps a generated file name (file part only, no directory) to the song name it was built
    /// from, for GetOriginalFileName.
    /// </summary>
    private readonly Dictionary<string, string> OriginalFileNameMap = new Dictionary<string, string>();
    private readonly Regex TrackNameRegex = new Regex(AuthorizationHelper.GetLabel(310), RegexOptions.IgnoreCase);

    public static Control ParentControl;
    /// <summary>
    /// File size seen at the previous monitor tick; the difference from Progress.DownloadedSize is
    /// the growth per tick.
    /// </summary>
    private long DownloadedSize;
    /// <summary>
    /// Number of audio bytes between metadata blocks, parsed from a response header; Driver only
    /// starts ripping when it is above zero.
    /// </summary>
    private int MetaInt;
    private bool Reconnect;
    private DateTime? TimeoutStartTime = null;
    /// <summary>
    /// Stall limit. If the first stalled tick records time T, the tick at T+8s is the first where
    /// T+7s is in the past, so Reconnect is set then.
    /// </summary>
    private readonly TimeSpan MaxTimeout = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: 7000);
    private readonly List<Ripper> AttachedRippers = new List<Ripper>();
    public readonly object ExitCheckObject = new object();
    /// <summary>
    /// A cancelled Ripper stays attached for this long before CheckExitStatus drops it.
    /// </summary>
    private readonly TimeSpan CancellationWaitInterval = new TimeSpan(0, minutes: 1, seconds: 0);

    private UrlExtractor Extractor;

    public delegate void OnUpdateFavoriteUrlEventHandler(object sender, FavoriteRadioStation frs);
    public event OnUpdateFavoriteUrlEventHandler OnUpdateFavoriteUrl;
    public event OnTrackCreatedEventHandler OnTrackCreated;
    public event OnTrackSavedEventHandler OnTrackSaved;

    public string BaseTempPath { get; private set; }
    public string Url { get; private set; }
    public string TempPath { get; private set; }
    public string PlaylistFileId { get; private set; }
    public FavoriteRadioStation FRS { get; private set; }
    public bool FailedToExtractMetadata { get; private set; }
    public double TotalDownloadedSize { get; private set; }
    public long DownloadSpeedPerSecond { get;  private set; }
    public string Genre { get; private set; }
    public string StationName { get; private set; }
    public int BitRate { get; private set; }
    public string NewFileName { get; private set; }
    public RipperProgress Progress { get; private set; }
    public bool FailedToConnect { get; private set; }

    public static RipperCore Create(string baseTempPath, string playlistFileId)
    {
      return new RipperCore
        {
          BaseTempPath = baseTempPath,
          PlaylistFileId = playlistFileId
        };
    }
    /// <summary>
    /// frs must not be null, since its PlaylistFileId is read here.
    /// </summary>
    public static RipperCore Create(string baseTempPath, FavoriteRadioStation frs)
    {
      return new RipperCore
        {
          BaseTempPath = baseTempPath,
          FRS = frs,
          PlaylistFileId = frs.PlaylistFileId,
        };
    }
    private RipperCore()
    {
      ProgressMonitor.ProgressChanged += ProgressMonitor_ProgressChanged;

      WorkerReportsProgress = true;
      WorkerSupportsCancellation = true;

      StationName = String.Empty;
      Genre = String.Empty;
      NewFileName = String.Empty;

      Progress = new RipperProgress();
    }

    /// <summary>
    /// Keeps reconnecting until the worker exits, waiting five seconds between Driver passes, then
    /// picks the final status. An Error status is kept as it is, FailedToConnect becomes its own
    /// status, and any status short of Ripping becomes Cancelled. CleanUp always runs.
    /// </summary>
    protected override void OnDoWork(DoWorkEventArgs e)
    {
      try
      {
        if (!ProgressMonitor.IsBusy)
          ProgressMonitor.RunWorkerAsync();

        while (!Helper.BackgroundWorkerExited(this))
        {
          if (Helper.ConnectedToInternet(false))
            Driver();
          // Join on the current thread blocks for the full timeout, which acts as a five-second
          // pause before the next connection attempt.
          if (!Helper.BackgroundWorkerExited(this))
            Thread.CurrentThread.Join(5000);
        }

        if (Progress.Status == Ripper.Status.Error) return;
        if (FailedToConnect) { UpdateStatus(Ripper.Status.FailedToConnect); return; }
        if (Helper.BackgroundWorkerExited(this) ||
            Progress.Status == Ripper.Status.Pending ||
            Progress.Status == Ripper.Status.Initialized ||
            Progress.Status == Ripper.Status.Connected)
          UpdateStatus(Ripper.Status.Cancelled);
      }
      catch (Exception ex)
      {
        Logger.LogException("d01f1694-582f-471e-a43e-f852826ac415", ex);
        UpdateStatus(Ripper.Status.Error);
      }
      finally
      {
        CleanUp();
      }
    }

    /// <summary>
    /// Runs on every monitor tick. It stops the monitor once the worker has exited, prunes rippers,
    /// updates speed and totals, reports progress, and tracks how long the download has stalled.
    /// </summary>
    private void ProgressMonitor_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      try
      {
        if (Helper.BackgroundWorkerExited(this))
        {
          ProgressMonitor.CancelAsync();
          return;
        }

        CheckExitStatus();

        // Example: 100000 bytes at the last tick and 150000 now gives (150000-100000)/2 = 25000
        // bytes per second. When a new file resets the size, the negative difference is clamped to
        // zero by the next line.
        DownloadSpeedPerSecond = (Progress.DownloadedSize - DownloadedSize) / 2;
        DownloadSpeedPerSecond = Math.Max(DownloadSpeedPerSecond, 0L);
        TotalDownloadedSize += Progress.DownloadedSize - DownloadedSize;

        DownloadedSize = Progress.DownloadedSize;
        ReportProgress(1);

        // Active ripping with growth clears any running stall timer.
        if (Progress.Status == Ripper.Status.Ripping && DownloadSpeedPerSecond > 0)
        {
          TimeoutStartTime = null;
          Reconnect = false;

          return;
        }

        // The first stalled tick only records when the stall began.
        if (TimeoutStartTime == null)
        {
          TimeoutStartTime = DateTime.Now;
          return;
        }

        if (TimeoutStartTime + MaxTimeout < DateTime.Now)
        {
          TimeoutStartTime = null;
          Reconnect = true; // Reconnect, if timeout occurred
        }
      }
      catch (Exception ex)
      {
        Logger.LogException("c430f7b7-6ca7-42ec-a0dc-bcf98bdf998e", ex);
      }
    }

    /// <summary>
    /// Attached rippers keep the worker running, as checked in CheckExitStatus.
    /// </summary>
    public void AttachRipper(Ripper sr)
    {
      AttachedRippers.Add(sr);
    }

    /// <summary>
    /// Strips any directory before the lookup. An unknown name is logged and returned as it is.
    /// </summary>
    public string GetOriginalFileName(string newFileName)
    {
      newFileName = Path.GetFileName(newFileName);

      if (OriginalFileNameMap.ContainsKey(newFileName))
        return OriginalFileNameMap[newFileName];

      Logger.LogMessage("2fb7f8b1-9c8c-4862-8ac6-bb46f4bdea09");
      return newFileName;
    }

    /// <summary>
    /// One connection attempt. Each early return drops back to OnDoWork, which waits and calls
    /// Driver again.
    /// </summary>
    private void Driver()
    {
      Initialize();

      // Url is cleared on failure so the next pass does a full extraction instead of asking for
      // the next URL.
      if (!SetupSourceUrl())
      {
        Url = null;
        UpdateStatus(Ripper.Status.Error, AuthorizationHelper.GetLabel(267));
        return;
      }

      UpdateStatus(Ripper.Status.Initialized);
      var response = GetResponse(Url);
      // GetResponse returns null on any failure. The error is not reported here; the retry happens
      // in OnDoWork.
      if (response == null) return;

      UpdateStatus(Ripper.Status.Connected);
      using (response)
      {
        // Without a positive metadata interval the stream can't be split into tracks, so the
        // status goes back to Initialized with a message.
        if (!ExtractStationMetadata(response)) { UpdateStatus(Ripper.Status.Initialized, AuthorizationHelper.GetLabel(262)); return; }

        using (var stream = response.GetResponseStream())
        {
          stream.ReadTimeout = RipperCore.ReadSocketTimeout;
          // Each ripping session gets a fresh temp folder, and the stall state is cleared so an
          // earlier timeout can't end the new loop at once.
          ResetTempPath();
          TimeoutStartTime = null;
          Reconnect = false;

          RunRipperLoop(stream);
        }
      }
    }

    /// <summary>
    /// Errors are logged and swallowed, so a failure here still lets SetupSourceUrl run with
    /// whatever Extractor was created last.
    /// </summary>
    private void Initialize()
    {
      try
      {
        ResetTempPath();
        TempPath = TempPath.RemoveIllegalPathCharacters();
        if (!Directory.Exists(TempPath))
          Helper.EnsureDirectoryExists(TempPath);

        Extractor = new UrlExtractor(this, PlaylistFileId, FRS);
      }
      catch (Exception ex)
      {
        Logger.LogException("4ab36ac9-7e7b-4d1b-82c2-2c1aa29c5be6", ex);
      }
    }

    /// <summary>
    /// The first pass extracts a URL from scratch. Later passes ask for the next valid URL after
    /// the current one and fall back to a full extraction when none is left. Returns false on an
    /// empty result or any exception.
    /// </summary>
    private bool SetupSourceUrl()
    {
      try
      {
        if (String.IsNullOrEmpty(Url))
        {
          Extractor.Extract();
          Url = Extractor.pExtractedURL;
        }
        else
        {
          Url = Extractor.GetNextValidURL(Url);
          if (String.IsNullOrEmpty(Url))
          {
            Extractor.Extract();
            Url = Extractor.pExtractedURL;
          }
        }

        if (String.IsNullOrEmpty(Url)) return false;

        // Listeners get the favorite station only when the extractor reports that it changed.
        if (Extractor.pUpdatedFRS && Extractor.pFRS != null && OnUpdateFavoriteUrl != null)
          OnUpdateFavoriteUrl(this, Extractor.pFRS);
        return true;
      }
      catch (Exception ex)
      {
        Logger.LogException("29b66db9-43f8-4443-b636-856b1cdc8fee", ex);
      }

      return false;
    }

    /// <summary>
    /// A missing or non-numeric interval header makes Convert throw, and a zero interval also
    /// returns false. The other three headers only fill display fields.
    /// </summary>
    private bool ExtractStationMetadata(HttpWebResponse response)
    {
      try
      {
        MetaInt = Convert.ToInt32(response.GetResponseHeader(AuthorizationHelper.GetLabel(258)));
        Genre = Helper.FormatGenre(response.GetResponseHeader(AuthorizationHelper.GetLabel(259)));
        StationName = response.GetResponseHeader(AuthorizationHelper.GetLabel(260));
        BitRate = Helper.ExtractBitRate(response.GetResponseHeader(AuthorizationHelper.GetLabel(261)));

        return MetaInt > 0;
      }
      catch (Exception ex)
      {
        Logger.LogException("f9056aae-5f9a-43ef-b402-def6c8754f44", ex);
      }

      return false;
    }

    /// <summary>
    /// Reads the stream one byte at a time. count tracks audio bytes since the last metadata block.
    /// When count reaches MetaInt, the next byte is a length byte, and that many 16-byte units of
    /// metadata text follow. Example: with MetaInt 16000, bytes 0–15999 are audio, byte 16000 holds
    /// 2, and the next 32 bytes are metadata.
    /// </summary>
    private void RunRipperLoop(Stream stream)
    {
      var count = 0;
      var metaDataBytesRemaining = 0;
      var sb = new StringBuilder();
      var lastSentMetadata = default(string);
      var arrbyte = new byte[1024];
      var fs = default(Stream);

      try
      {
        while (!Helper.BackgroundWorkerExited(this) && !Reconnect)
        {
          var iByteReadCount = stream.Read(arrbyte, 0, arrbyte.Length);
          for (int i = 0; i < iByteReadCount; i++)
          {
            // When FailedToExtractMetadata is set, each byte takes this branch and is only
            // counted, and the title is taken from the station name instead of the metadata text.
            if (metaDataBytesRemaining != 0 || FailedToExtractMetadata)
            {
              if (FailedToExtractMetadata)
                count++;
              else
              {
                sb.Append(Convert.ToChar(arrbyte[i]));
                metaDataBytesRemaining--;
              }

              if ((metaDataBytesRemaining == 0 || FailedToExtractMetadata) && (!sb.Equals(lastSentMetadata) || FailedToExtractMetadata))
              {
                string songName;

                if (FailedToExtractMetadata)
                {
                  // With neither a station name nor a favorite station there is no name to use, so
                  // the connection is flagged as failed and the byte is skipped.
                  if (String.IsNullOrEmpty(StationName) && FRS == null) { FailedToConnect = true; continue; }
                  FailedToExtractMetadata = false;
                  songName = String.IsNullOrEmpty(StationName) ? FRS.StationName : StationName;
                }
                else songName = ExtractTrackName(sb.ToString());

                // An empty result after the label text is removed falls back to the station name.
                songName = songName.Remove(AuthorizationHelper.GetLabel(255), false).Trim();
                if (String.IsNullOrEmpty(songName)) songName = StationName;
                var newFileName = CreateNewFileName(songName);

                // A title that maps to the file already being written keeps the same file open,
                // and only the metadata buffer is reset.
                if (IsCurrentTrackFile(newFileName))
                {
                  lastSentMetadata = sb.ToString();
                  sb = new StringBuilder();
                }
                else
                {
                  // The order here matters: the old stream is closed and SaveCurrentFile announces
                  // it while NewFileName still names the old file, and only then is NewFileName
                  // switched and the sizes reset for the new file.
                  newFileName = EnsureNewFileUnique(newFileName);
                  OriginalFileNameMap[Path.GetFileName(newFileName)] = songName;

                  if (fs != null)
                  {
                    fs.Flush();
                    fs.Close();
                  }
                  SaveCurrentFile();
                  NewFileName = newFileName;
                  Progress.DownloadedSize = 0;
                  DownloadedSize = 0;

                  fs = CreateNewFile(NewFileName);

                  Progress.CurrentTitle = Path.GetFileName(NewFileName);
                  lastSentMetadata = sb.ToString();
                  UpdateStatus(Ripper.Status.Ripping);
                  sb = new StringBuilder();
                }
              }
            }
            else if (count++ < MetaInt)
            {
              // Audio bytes are written only while a file is open, so audio that arrives before
              // the first title is dropped.
              if (fs != null)
              {
                fs.Write(arrbyte, i, 1);
                // not needed to report here, cause fileinfo will be updated in monitor timer
                Progress.Status = Ripper.Status.Ripping;

                // update file stream size to progress bar and memory is free
                if (count % 100 == 0)
                {
                  // Every 100 audio bytes the file is flushed and its length is published for the
                  // monitor tick.
                  fs.Flush();
                  Progress.DownloadedSize = fs.Length;
                  // Split when file size exceeds 2 GB
                  if (fs.Length > MaxTrackSize)
                  {
                    // The full file is closed and announced, and writing goes on in a uniquely
                    // named file built from the current name.
                    fs.Close();
                    SaveCurrentFile();
                    NewFileName = CreateNewFileName(NewFileName);
                    NewFileName = EnsureNewFileUnique(NewFileName);
                    fs = CreateNewFile(NewFileName);
                    Progress.CurrentTitle = Path.GetFileName(NewFileName);
                    Progress.DownloadedSize = 0;
                    DownloadedSize = 0;
                    Progress.Status = Ripper.Status.Ripping;
                  }
                }
              }
            }
            else
            {
              // Example: a length byte of 3 means 48 metadata bytes. A value of 0 means an empty
              // block, so the next byte is audio again and no title change happens.
              metaDataBytesRemaining = Convert.ToInt32(arrbyte[i]) * 16;
              count = 0;
            }
          }
        }

        // On cancellation, the final size of the open file is kept for display, or zero if no file
        // was started.
        if (Helper.BackgroundWorkerExited(this))
        {
          UpdateStatus(Ripper.Status.Cancelled);

          if (fs != null)
            Progress.DownloadedSize = fs.Length;
          else
          {
            Progress.DownloadedSize = 0;
            DownloadedSize = 0;
          }
        }

        // Announces the last file; SaveCurrentFile does nothing if it was never created.
        SaveCurrentFile();
      }
      catch (Exception ex)
      {
        // OnDoWork leaves an Error status in place, so this message survives to the end.
        UpdateStatus(Ripper.Status.Error, ex.Message);
        Logger.LogException("5679c30e-aee1-4c10-ae8d-eb902339d874", ex);
      }
      finally
      {
        if (fs != null)
        {
          fs.Flush();
          fs.Close();
        }
      }
    }
    /// <summary>
    /// Returns the trimmed second capture group of TrackNameRegex. A failed match yields an empty
    /// group value, so the caller falls back to the station name.
    /// </summary>
    private string ExtractTrackName(string input)
    {
      try
      {
        return TrackNameRegex.Match(input).Groups[2].Value.Trim();
      }
      catch (Exception ex)
      {
        Logger.LogException("27cdcbda-5ca4-43a3-9a77-d545ac590040", ex);
      }

      return string.Empty;
    }
    /// <summary>
    /// Stops the monitor and passes the last temp folder (through ResetTempPath) and the last file
    /// name to MemManager.
    /// </summary>
    private void CleanUp()
    {
      try
      {
        ProgressMonitor.CancelAsync();
        ResetTempPath();
        MusicManager.MemManager.AddFile(NewFileName);
      }
      catch (Exception ex)
      {
        Logger.LogException("54f3e4cd-1354-48b8-87e4-1d63b5f82ea6", ex);
      }
    }
    /// <summary>
    /// Registers the current temp folder with MemManager before replacing it with a new one from
    /// Helper.GetTempFolderPath that ends in a directory separator.
    /// </summary>
    private void ResetTempPath()
    {
      try
      {
        MusicManager.MemManager.AddDirectory(TempPath);
        TempPath = Helper.GetTempFolderPath(BaseTempPath) + Path.DirectorySeparatorChar;
      }
      catch (Exception ex)
      {
        Logger.LogException("2864b68f-b7f1-40a1-ac16-12e3aad54783", ex);
      }
    }

    /// <summary>
    /// True only when the file exists and matches NewFileName, ignoring case.
    /// </summary>
    private bool IsCurrentTrackFile(string newName)
    {
      try
      {
        if (File.Exists(newName) == false) return false;
        return (String.Equals(newName, NewFileName, StringComparison.CurrentCultureIgnoreCase));
      }
      catch (Exception ex)
      {
        Logger.LogException("b9a03307-85f8-4aca-8a44-a608fc42a52d", ex);
      }
      return false;
    }
    /// <summary>
    /// Example: "Song." becomes TempPath + "Song" + ".mp3", because trailing dots are trimmed
    /// before the extension is added. The full path is then cut to 255 characters.
    /// </summary>
    private string CreateNewFileName(string newFileName)
    {
      newFileName = newFileName.RemoveIllegalFileSystemCharacters();
      newFileName = RemoveDoubleChars(newFileName);

      if (!Directory.Exists(TempPath))
        Helper.EnsureDirectoryExists(new DirectoryInfo(TempPath));

      var fullPath = Path.Combine(TempPath, newFileName);
      if (newFileName.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase) == false)
      {
        fullPath = fullPath.TrimEnd('.');
        fullPath += ".mp3";
      }

      return Helper.TrimFileNameToLength(fullPath, 255);
    }
    /// <summary>
    /// Only an existing name is changed, using IncrementTrackNumber starting from 1.
    /// </summary>
    private string EnsureNewFileUnique(string fileName)
    {
      // Ensure file name never exists with track number (if two different tracks or same track in two different stations or same track with two different qualities)
      if (File.Exists(fileName))
      {
        var trackNumber = 1;
        fileName = Helper.IncrementTrackNumber(fileName, ref trackNumber);
        return fileName;
      }

      return fileName;
    }

    /// <summary>
    /// The stream is opened on NewFileName, so both callers assign NewFileName first. An
    /// IOException returns null, and no audio is written until the next title opens a file.
    /// OnTrackCreated fires only when the stream was opened.
    /// </summary>
    private Stream CreateNewFile(string fileName)
    {
      Stream fs = null;

      try
      {
        var directory = Path.GetDirectoryName(fileName);
        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);

        fs = new FileStream(NewFileName, FileMode.Create, FileAccess.Write, FileShare.Read);

        return fs;
      }
      catch (IOException ex)
      {
        Logger.LogException("ef8e02f0-ad5b-45e6-b880-ebeac9365c4e", ex);
        return null;
      }
      finally
      {
        if (fs != null && OnTrackCreated != null)
          OnTrackCreated(sender: this, file: new FileInfo(NewFileName));
      }
    }

    /// <summary>
    /// Raises OnTrackSaved only for a file that exists on disk.
    /// </summary>
    private void SaveCurrentFile()
    {
      try
      {
        if (!File.Exists(NewFileName)) return;

        if (OnTrackSaved != null)
          OnTrackSaved(this, new FileInfo(NewFileName));
      }
      catch (Exception ex)
      {
        Logger.LogException("8814f2b7-d0ad-42b0-a13b-ed260fd9641c", ex);
      }
    }

    private void UpdateStatus(Ripper.Status status, string message)
    {
      Progress.ErrorMessage = message;
      UpdateStatus(status);
    }
    private void UpdateStatus(Ripper.Status status)
    {
      Progress.Status = status;
      ReportProgress(1);
    }

    /// <summary>
    /// Two passes are needed because one pass only halves runs: "a----b" becomes "a--b" after the
    /// first pass and "a-b" after the second.
    /// </summary>
    internal static string RemoveDoubleChars(string input)
    {
      input = RemoveDoubleCharsImpl(input);
      input = RemoveDoubleCharsImpl(input);
      return input;
    }

    /// <summary>
    /// Locked on ExitCheckObject. It drops rippers cancelled more than CancellationWaitInterval
    /// ago, and once none are left it asks this worker to cancel.
    /// </summary>
    private void CheckExitStatus()
    {
      lock (ExitCheckObject)
      {
        AttachedRippers.RemoveAll(r => r.Cancelled && DateTime.Now - r.CancellationTime > CancellationWaitInterval);

        // When no Rippers remain, request for cancellation.
        if (AttachedRippers.Count == 0)
          CancelAsync();
      }
    }

    private static string RemoveDoubleCharsImpl(string input)
    {
      input = input.Replace("..", ".").Replace("::", ":").Replace(",,", ",");
      input = input.Replace("--", "-").Replace(" .", ".").Replace("''", "'");
      input = input.Replace("((", "(").Replace("))", ")").Replace("[[", "[").Replace("]]", "]");
      input = input.Replace("  ", " ");
      return input;
    }

    /// <summary>
    /// Any exception is swallowed and null is returned, so Driver treats every connection failure
    /// the same way.
    /// </summary>
    private static HttpWebResponse GetResponse(string url)
    {
      HttpWebResponse response = null;

      try
      {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Headers.Clear();
        request.Headers.Add("GET", " /HTTP/1.0");
        request.Headers.Add(AuthorizationHelper.GetLabel(264), "1");
        request.UserAgent = AuthorizationHelper.GetLabel(263);
        request.Timeout = ReadSocketTimeout;

        response = (HttpWebResponse)request.GetResponse();
      }
      catch (Exception)
      {
      }

      return response;
    }
  }
}
