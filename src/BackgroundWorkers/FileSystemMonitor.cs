/*
 * Watches one folder tree with a FileSystemWatcher and turns its raw events into batches of
 * created, changed, renamed and deleted files for a MusicExplorerCtrl. Watcher handlers record
 * events in buffer collections under PrivateAccessSemaphore. Every MonitorInterval milliseconds a
 * CustomTimer tick runs one pass: it moves ready buffer entries into the published collections,
 * pairs deletions with created folders of the same name as moves, expands folders into per-file
 * entries, loads tags, sets ChangeStatus and reports progress. The control then drains the
 * published collections through the p-properties under PublicAccessSemaphore. StartMonitoring sets
 * the path and starts the worker, and StopMonitoring releases the wait in OnDoWork so the timer
 * and watcher stop.
 */
namespace MusicManager.BackgroundWorkers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;
	using Extensions.System.IO;
	using global::MusicManager.Classes;
	using IxlaNex.Controls;

	/// <summary>
	/// The worker thread does no scanning itself: OnDoWork starts the timer and the watcher, then
	/// blocks until a stop is requested, while all work runs in their callbacks.
	/// </summary>
	internal class FileSystemMonitor : BackgroundWorker
	{
		/// <summary>
		/// Limit on the combined count of renamed, created and changed files, used for both the
		/// published sets and the buffers; the check is strictly greater, so 100 entries pass and
		/// 101 trip it.
		/// </summary>
		internal const UInt32 MaxChangedFilesTreshold = 100;
		/// <summary>
		/// Drives each processing pass through its ProgressChanged event; it is created anew in
		/// every OnDoWork run.
		/// </summary>
		private CustomTimer ProgressMonitor;
		private const Int32 MonitorInterval = 5000;
		/// <summary>
		/// Assigned in OnDoWork; while it is null StopMonitoring returns without signalling.
		/// </summary>
		private ApplicationContext AppContext;
		/// <summary>
		/// Result of the latest pass, exposed through pChangeStatus.
		/// </summary>
		private FileSystemChangeStatus ChangeStatus;
		private FileSystemWatcher Watcher = new FileSystemWatcher();
		private MusicExplorerCtrl MusicExplorerCtr;
		/// <summary>
		/// Published collections, keyed by the lower-cased full path, filled by the timer pass and
		/// emptied by the p-properties or a major change.
		/// </summary>
		private Dictionary<string, ChangedFile> ChangedFiles = new Dictionary<string, ChangedFile>();
		private Dictionary<string, CreatedFile> CreatedFiles = new Dictionary<string, CreatedFile>();
		private Dictionary<string, RenamedFile> RenamedFiles = new Dictionary<string, RenamedFile>();
		private Dictionary<string, RenamedDirectory> RenamedDirectories = new Dictionary<string, RenamedDirectory>();
		private Dictionary<string, CreatedDirectory> CreatedDirectories = new Dictionary<string, CreatedDirectory>();
		private List<string> DeletedItems = new List<string>();
		/// <summary>
		/// Buffers filled by watcher events and drained by CopyBuffer, always accessed under
		/// PrivateAccessSemaphore.
		/// </summary>
		private Dictionary<string, ChangedFile> ChangedFilesBuffer = new Dictionary<string, ChangedFile>();
		private Dictionary<string, CreatedFile> CreatedFilesBuffer = new Dictionary<string, CreatedFile>();
		private Dictionary<string, RenamedFile> RenamedFilesBuffer = new Dictionary<string, RenamedFile>();
		private Dictionary<string, RenamedDirectory> RenamedDirectoriesBuffer = new Dictionary<string, RenamedDirectory>();
		private Dictionary<string, CreatedDirectory> CreatedDirectoriesBuffer = new Dictionary<string, CreatedDirectory>();
		private List<string> DeletedItemsBuffer = new List<string>();
		/// <summary>
		/// Lower-cased paths whose change events Watcher_Changed ignores.
		/// </summary>
		private List<string> FilesToSkip = new List<string>();
		/// <summary>
		/// Serialises the watcher handlers, CopyBuffer and the skip-list methods over the buffers
		/// and FilesToSkip.
		/// </summary>
		private Semaphore PrivateAccessSemaphore = new Semaphore(1, 1);
		/// <summary>
		/// Keeps a consumer from reading the published collections while a timer pass is rebuilding
		/// them.
		/// </summary>
		private Semaphore PublicAccessSemaphore = new Semaphore(1, 1);
		private AutoResetEvent StopRequested = new AutoResetEvent(false); // the message loop of Application.Run can't be quit from another thread under Mono

		/// <summary>
		/// Handlers are attached once here; the watched path is set only in StartMonitoring.
		/// </summary>
		internal FileSystemMonitor(MusicExplorerCtrl musicExplorer)
		{
			MusicExplorerCtr = musicExplorer;
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;
			Watcher.Created += new FileSystemEventHandler(Watcher_Created);
			Watcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
			Watcher.Renamed += new RenamedEventHandler(Watcher_Renamed);
			Watcher.Changed += new FileSystemEventHandler(Watcher_Changed);
		}

		/// <summary>
		/// Hands out each entry once: it copies the values into a new list and clears the
		/// collection, so a second read before the next pass returns an empty list.
		/// </summary>
		internal List<ChangedFile> pChangedFiles
		{
			get
			{
				try
				{
					PublicAccessSemaphore.WaitOne();
					List<ChangedFile> retValue = new List<ChangedFile>();
					foreach (string key in ChangedFiles.Keys)
					{
						retValue.Add(ChangedFiles[key]);
					}
					ChangedFiles.Clear();
					return retValue;
				}
				finally
				{
					PublicAccessSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// Same drain-and-clear pattern as pChangedFiles.
		/// </summary>
		internal List<RenamedFile> pRenamedFiles
		{
			get
			{
				try
				{
					PublicAccessSemaphore.WaitOne();
					List<RenamedFile> retValue = new List<RenamedFile>();
					foreach (string key in RenamedFiles.Keys)
					{
						retValue.Add(RenamedFiles[key]);
					}
					RenamedFiles.Clear();
					return retValue;
				}
				finally
				{
					PublicAccessSemaphore.Release();
				}
			}
		}

		internal List<CreatedFile> pCreatedFiles
		{
			get
			{
				try
				{
					PublicAccessSemaphore.WaitOne();
					List<CreatedFile> retValue = new List<CreatedFile>();
					foreach (string key in CreatedFiles.Keys)
					{
						retValue.Add(CreatedFiles[key]);
					}
					CreatedFiles.Clear();
					return retValue;
				}
				finally
				{
					PublicAccessSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// Entries are lower-cased paths of deleted files or folders, minus those DetectCutAndPaste
		/// turned into directory moves.
		/// </summary>
		internal List<string> pDeletedItems
		{
			get
			{
				try
				{
					PublicAccessSemaphore.WaitOne();
					List<string> retValue = new List<string>();
					foreach (string key in DeletedItems)
					{
						retValue.Add(key);
					}
					DeletedItems.Clear();
					return retValue;
				}
				finally
				{
					PublicAccessSemaphore.Release();
				}
			}
		}

		internal FileSystemChangeStatus pChangeStatus
		{
			get
			{
				return ChangeStatus;
			}
		}

		/// <summary>
		/// Applies the value only while the watched folder still exists; otherwise the watcher
		/// keeps its current state, and errors are logged rather than thrown.
		/// </summary>
		internal bool pEnableRaisingEvents
		{
			set
			{
				try
				{
					if (Directory.Exists(Watcher.Path))
					{
						Watcher.EnableRaisingEvents = value;
					}
				}
				catch (Exception ex)
				{
					Logger.LogException("239368e3-01f6-4378-9191-ede6ba3aa914", ex);
				}
			}
		}

		/// <summary>
		/// NoChange means an empty batch; MinorChange means a per-file batch with tags loaded;
		/// MajorChange means the watched folder vanished or the threshold was exceeded.
		/// </summary>
		internal enum FileSystemChangeStatus
		{
			NoChange,
			MinorChange,
			MajorChange
		}

		/// <summary>
		/// Tags stays null until LoadTags fills it, and remains null if the file was gone by then.
		/// </summary>
		internal struct ChangedFile
		{
			internal string FullPath;
			internal ID3Base.ID3Tags? Tags;
		}

		internal struct RenamedFile
		{
			internal string FullPath;
			internal string OldFullPath;
			internal ID3Base.ID3Tags? Tags;
		}

		internal struct CreatedFile
		{
			internal string FullPath;
			internal ID3Base.ID3Tags? Tags;
		}

		internal struct RenamedDirectory
		{
			internal string FullPath;
			internal string OldFullPath;
		}

		internal struct CreatedDirectory
		{
			internal string FullPath;
		}

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			try
			{
				try
				{
					// Each run starts from a clean status, skip list and changed-file sets; the
					// other collections keep what is left from a previous run.
					ChangeStatus = FileSystemChangeStatus.NoChange;
					FilesToSkip.Clear();
					// Clear changed files buffer 
					ChangedFiles.Clear();
					ChangedFilesBuffer.Clear();
					ProgressMonitor = new CustomTimer(MonitorInterval);
					ProgressMonitor.ProgressChanged += this.ProgressMonitor_ProgressChanged;
					ProgressMonitor.RunWorkerAsync();
					Watcher.EnableRaisingEvents = true;
					AppContext = new ApplicationContext();
					// Processing continues in the timer and watcher callbacks while this thread
					// waits here for StopMonitoring to set the event.
					StopRequested.WaitOne();
				}
				catch (Exception ex)
				{
					Logger.LogException("332ef916-9c3a-4ea9-a27b-b61ddd392743", ex);
				}
			}
			finally
			{
				// Runs on every exit so that neither the timer nor the watcher keeps firing once
				// the worker has ended.
				ProgressMonitor.CancelAsync();
				pEnableRaisingEvents = false;
			}
		}

		/// <summary>
		/// ProgressMonitor_ProgressChanged
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="ProgressChangedEventArgs"/>
		/// </param>
		private void ProgressMonitor_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Records whether the public semaphore was taken so the finally block releases it only
			// then; releasing a semaphore already at its maximum count of 1 throws
			// SemaphoreFullException.
			bool getBusy = false;

			try
			{
				// Pauses the timer for the whole pass; the finally block resumes it on every exit
				// path.
				ProgressMonitor.pPause = true;

				if (Helper.BackgroundWorkerExited(this) || Helper.BackgroundWorkerExited(ProgressMonitor))
				{
					return;
				}

				// Held until the pass ends, so a consumer reading a p-property never sees a
				// half-built batch.
				PublicAccessSemaphore.WaitOne();
				getBusy = true;

				// If the current folder is null or does no longer exit,
				// It means a Major change took place and we need
				// to reset the treeview
				if (!Directory.Exists(Watcher.Path))
				{
					// If the control cannot accept the event, nothing is reported and the
					// collections stay as they are; the status alone records the change.
					ChangeStatus = FileSystemChangeStatus.MajorChange;
					if (MusicExplorerCtr.pCanAcceptMajorFileChangeEvent)
					{
						ReportProgress(0);
					}
					return;
				}

				// Order matters: CopyBuffer publishes deletions and created folders,
				// DetectCutAndPaste pairs them into renamed directories, and
				// CheckForChangesToDirectories then expands those folders into per-file entries.
				CopyBuffer();
				DetectCutAndPaste();
				CheckForChangesToDirectories();

				if (Helper.BackgroundWorkerExited(this))
				{
					return;
				}

				/// There is no change
				if (
					ChangedFiles.Count == 0
					&&
					RenamedFiles.Count == 0
					&&
					CreatedFiles.Count == 0
					&&
					DeletedItems.Count == 0)
				{
					// The directory sets are not checked here, because the previous step has
					// already cleared or expanded them into file entries.
					ChangeStatus = FileSystemChangeStatus.NoChange;
					return;
				}
				// The number of changed files is greater than the treshold,
				// It means a Major change took place and we need
				// to reset the treeview
				if (ExceededTreshold())
				{
					// Example: 60 created plus 41 changed files make 101, which exceeds 100. The
					// file sets are cleared only when the control accepts the event; otherwise
					// they stay for a later pass.
					ChangeStatus = FileSystemChangeStatus.MajorChange;
					if (MusicExplorerCtr.pCanAcceptMajorFileChangeEvent)
					{
						ChangedFiles.Clear();
						RenamedFiles.Clear();
						CreatedFiles.Clear();
						DeletedItems.Clear();
						ReportProgress(0);
					}
					return;
				}

				// Reached only with at most 100 file entries in total, which bounds how many files
				// have their tags read in one pass.
				LoadTags();

				if (Helper.BackgroundWorkerExited(this))
				{
					return;
				}

				ChangeStatus = FileSystemChangeStatus.MinorChange;
				if (MusicExplorerCtr.pCanAcceptMinorFileChangeEvent)
				{
					ReportProgress(0);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("33946836-b563-4afe-bbf7-7810b5227edb", ex);
			}
			finally
			{
				if (getBusy)
				{
					PublicAccessSemaphore.Release();
				}
				ProgressMonitor.pPause = false;
			}
		}

		/// <summary>
		/// Runs on a watcher thread. Folders, vanished files and files rejected by IsValidWMPFile
		/// are filtered out before the lock is taken. A path already buffered as created or renamed
		/// is not recorded again as changed, so a new file written in several steps stays a single
		/// created entry.
		/// </summary>
		private void Watcher_Changed(object sender, FileSystemEventArgs e)
		{
			bool getBusy = false;
			try
			{
				bool dir = Directory.Exists(e.FullPath);
				if (dir)
				{
					return;
				}

				if (!File.Exists(e.FullPath))
				{
					return;
				}

				if (!Helper.IsValidWMPFile(e.FullPath))
				{
					return;
				}

				PrivateAccessSemaphore.WaitOne();
				getBusy = true;
				string hashKey = e.FullPath.ToLower();

				// Once the buffers hold more than 100 entries, further events are dropped until
				// CopyBuffer drains them.
				if (ExceededBufferTreshold())
				{
					return;
				}

				if (FilesToSkip.Contains(hashKey))
				{
					return;
				}

				// Already flagged by another process(s)
				if (ChangedFilesBuffer.ContainsKey(hashKey)
					|| RenamedFilesBuffer.ContainsKey(hashKey)
					|| CreatedFilesBuffer.ContainsKey(hashKey))
				{
					return;
				}

				ChangedFile item = new ChangedFile();
				item.FullPath = e.FullPath;
				ChangedFilesBuffer.Add(hashKey, item);
			}
			catch (Exception ex)
			{
				Logger.LogException("d8db135b-73b5-4062-8b40-762987ff7e07", ex);
			}
			finally
			{
				if (getBusy)
				{
					PrivateAccessSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// The new path decides whether this is a folder or a file rename and also serves as the
		/// key, so a later rename to the same new path keeps the first OldFullPath.
		/// </summary>
		private void Watcher_Renamed(object sender, RenamedEventArgs e)
		{
			bool getBusy = false;
			try
			{
				bool dir = Directory.Exists(e.FullPath);

				if (!dir)
				{
					if (!File.Exists(e.FullPath))
					{
						return;
					}

					if (!Helper.IsValidWMPFile(e.FullPath))
					{
						return;
					}
				}

				PrivateAccessSemaphore.WaitOne();
				getBusy = true;
				string hashKey = e.FullPath.ToLower();

				if (ExceededBufferTreshold())
				{
					return;
				}

				if (dir)
				{
					if (RenamedDirectoriesBuffer.ContainsKey(hashKey))
					{
						return;
					}

					RenamedDirectory item = new RenamedDirectory();
					item.FullPath = e.FullPath;
					item.OldFullPath = e.OldFullPath;
					RenamedDirectoriesBuffer.Add(hashKey, item);
				}
				else
				{
					if (RenamedFilesBuffer.ContainsKey(hashKey))
					{
						return;
					}

					RenamedFile item = new RenamedFile();
					item.FullPath = e.FullPath;
					item.OldFullPath = e.OldFullPath;
					RenamedFilesBuffer.Add(hashKey, item);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("cf11fd97-9421-49a8-a849-2894fa61b82a", ex);
			}
			finally
			{
				if (getBusy)
				{
					PrivateAccessSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// Created folders are kept as single entries here; CheckForChangesToDirectories later
		/// lists the files inside them.
		/// </summary>
		private void Watcher_Created(object sender, FileSystemEventArgs e)
		{
			bool getBusy = false;
			try
			{
				bool dir = Directory.Exists(e.FullPath);
				if (!dir)
				{
					if (!File.Exists(e.FullPath))
					{
						return;
					}

					if (!Helper.IsValidWMPFile(e.FullPath))
					{
						return;
					}
				}

				PrivateAccessSemaphore.WaitOne();
				getBusy = true;
				string hashKey = e.FullPath.ToLower();

				if (ExceededBufferTreshold())
				{
					return;
				}

				if (dir)
				{
					if (CreatedDirectoriesBuffer.ContainsKey(hashKey))
					{
						return;
					}

					CreatedDirectory item = new CreatedDirectory();
					item.FullPath = e.FullPath;
					CreatedDirectoriesBuffer.Add(hashKey, item);
				}
				else
				{
					if (CreatedFilesBuffer.ContainsKey(hashKey))
					{
						return;
					}

					CreatedFile item = new CreatedFile();
					item.FullPath = e.FullPath;
					CreatedFilesBuffer.Add(hashKey, item);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("3754b2d1-70c7-4876-bb6c-7d9f2144d85a", ex);
			}
			finally
			{
				if (getBusy)
				{
					PrivateAccessSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// A deleted item can no longer be checked for existence or type, so every deleted path is
		/// recorded, lower-cased, without the IsValidWMPFile filter.
		/// </summary>
		private void Watcher_Deleted(object sender, FileSystemEventArgs e)
		{
			bool getBusy = false;
			try
			{
				PrivateAccessSemaphore.WaitOne();
				getBusy = true;

				// Skip temporary files
				if (e.FullPath.ToLower().EndsWith(".8aj80c6f".ToLower()))
				{
					return;
				}

				if (!DeletedItemsBuffer.Contains(e.FullPath.ToLower()))
				{
					DeletedItemsBuffer.Add(e.FullPath.ToLower());
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("22857b3e-7379-4e7f-8224-f131cb3f44fa", ex);
			}
			finally
			{
				if (getBusy)
				{
					PrivateAccessSemaphore.Release();
				}
			}
		}

		/// <summary>
		/// Stops any current run first, because the watcher settings and RunWorkerAsync apply to a
		/// single run; any exception is logged and not rethrown.
		/// </summary>
		internal void StartMonitoring(string path, Boolean includeSubdirectories)
		{
			try
			{
				StopMonitoring();
				Watcher.IncludeSubdirectories = includeSubdirectories;
				Watcher.Path = path;
				RunWorkerAsync();
			}
			catch (Exception ex)
			{
				Logger.LogException("04444d4e-7b1d-4668-88f1-d2e56f22d211", ex);
			}
		}

		/// <summary>
		/// Does nothing if the worker is idle or OnDoWork has not created AppContext yet; setting
		/// StopRequested is what actually releases OnDoWork.
		/// </summary>
		internal void StopMonitoring()
		{
			try
			{
				if (!IsBusy || (AppContext == null))
				{
					return;
				}

				ChangeStatus = FileSystemChangeStatus.NoChange;
				AppContext.ExitThread();
				StopRequested.Set();
			}
			catch (Exception ex)
			{
				Logger.LogException("aebd83d8-5629-49af-98bc-45c237fb7b68", ex);
			}
		}

		/// <summary>
		/// Stored lower-cased to match the keys built in Watcher_Changed. Only change events are
		/// filtered, and entries remain until ClearFilesToSkip runs or the next run starts.
		/// </summary>
		internal void AddFileToSkip(string path)
		{
			try
			{
				PrivateAccessSemaphore.WaitOne();
				FilesToSkip.Add(path.ToLower());
			}
			catch (Exception ex)
			{
				Logger.LogException("dc4e1309-6a36-4388-80cb-e11e196db0da", ex);
			}
			finally
			{
				PrivateAccessSemaphore.Release();
			}
		}

		internal void ClearFilesToSkip()
		{
			try
			{
				PrivateAccessSemaphore.WaitOne();
				FilesToSkip.Clear();
			}
			catch (Exception ex)
			{
				Logger.LogException("560dea42-8892-4303-bb3b-3f07c1eb4e4b", ex);
			}
			finally
			{
				PrivateAccessSemaphore.Release();
			}
		}

		/// <summary>
		/// Keys are copied to a list first because entries are removed during the loop. A changed
		/// or created file that fails CanAccess stays buffered: if it fails at two ticks and passes
		/// at the third, it is published on the third. Renamed files, folders and deletions move on
		/// unconditionally.
		/// </summary>
		private void CopyBuffer()
		{
			try
			{
				PrivateAccessSemaphore.WaitOne();

				List<string> itemsToRemove = new List<string>();
				foreach (string key in ChangedFilesBuffer.Keys)
				{
					itemsToRemove.Add(key);
				}
				foreach (string item in itemsToRemove)
				{
					// File was added by another process
					// Or is doesn't exist anymore
					if (ChangedFiles.ContainsKey(item)
					    || !File.Exists(ChangedFilesBuffer[item].FullPath))
					{
						ChangedFilesBuffer.Remove(item);
						continue;
					}

					// Only add the file if it isn't being copied or used by another process
					if (new FileInfo(ChangedFilesBuffer[item].FullPath).CanAccess())
					{
						ChangedFiles.Add(item, ChangedFilesBuffer[item]);
						ChangedFilesBuffer.Remove(item);
					}
				}
				itemsToRemove.Clear();
				foreach (string key in RenamedFilesBuffer.Keys)
				{
					if (RenamedFiles.ContainsKey(key))
					{
						continue;
					}
					RenamedFiles.Add(key, RenamedFilesBuffer[key]);
				}
				RenamedFilesBuffer.Clear();
				foreach (string key in CreatedFilesBuffer.Keys)
				{
					itemsToRemove.Add(key);
				}
				foreach (string item in itemsToRemove)
				{
					// File was added by another process
					// Or is doesn't exist anymore
					if (CreatedFiles.ContainsKey(item)
					    || !File.Exists(CreatedFilesBuffer[item].FullPath))
					{
						CreatedFilesBuffer.Remove(item);
						continue;
					}

					// Only add the file if it isn't being copied or used by another process
					if (new FileInfo(CreatedFilesBuffer[item].FullPath).CanAccess())
					{
						CreatedFiles.Add(item, CreatedFilesBuffer[item]);
						CreatedFilesBuffer.Remove(item);
					}
				}
				itemsToRemove.Clear();
				foreach (string key in RenamedDirectoriesBuffer.Keys)
				{
					if (RenamedDirectories.ContainsKey(key))
					{
						continue;
					}
					RenamedDirectories.Add(key, RenamedDirectoriesBuffer[key]);
				}
				RenamedDirectoriesBuffer.Clear();
				foreach (string key in CreatedDirectoriesBuffer.Keys)
				{
					if (CreatedDirectories.ContainsKey(key))
					{
						continue;
					}
					CreatedDirectories.Add(key, CreatedDirectoriesBuffer[key]);
				}
				CreatedDirectoriesBuffer.Clear();
				foreach (string key in DeletedItemsBuffer)
				{
					DeletedItems.Add(key);
				}
				DeletedItemsBuffer.Clear();
			}
			catch (Exception ex)
			{
				Logger.LogException("2ab9d329-dd43-4b38-be45-2d22e3c80799", ex);
			}
			finally
			{
				PrivateAccessSemaphore.Release();
			}
		}

		/// <summary>
		/// Folders and Files Select Mode
		/// Are handled separately by the operating system
		/// and we need to detect that and report it to the 
		/// callee application
		/// </summary>
		private void DetectCutAndPaste()
		{
			// Matches deleted and created paths by their last path component only, not by parent
			// folder. Example: deleted c:\music\rock and created d:\backup\rock both end in rock,
			// so they become one renamed directory and both original entries are removed.
			try
			{
				if (DeletedItems.Count == 0)
				{
					return;
				}

				// We could have multiple moves at the same time
				Dictionary<string, string> matchingFolders = new Dictionary<string, string>();

				// Analyze deleted items
				foreach (string deletedFolder in DeletedItems)
				{
					// Deleted paths are already lower-cased, so OldFullPath of a detected move is
					// lower-case as well.
					string deletedTopFolder = ExtractTopDirectory(deletedFolder);
					foreach (string createdItem in CreatedDirectories.Keys)
					{
						string createdFolder = CreatedDirectories[createdItem].FullPath.ToLower();
						if (!RenamedDirectories.ContainsKey(createdFolder))
						{
							string createdTopFolder = ExtractTopDirectory(createdFolder);
							// A deleted path is paired only with the first created folder of the
							// same name; later candidates are ignored.
							if ((deletedTopFolder == createdTopFolder) && (!matchingFolders.ContainsKey(deletedFolder)))
							{
								matchingFolders.Add(deletedFolder, createdFolder);
							}
						}
					}
				}

				// Update and remove those directories whose full paths
				// matches folder deletion/creation because they were originally
				// changes caused by a cut n' past folder
				foreach (string deletedFolder in matchingFolders.Keys)
				{
					RenamedDirectory item = new RenamedDirectory();
					item.FullPath = CreatedDirectories[matchingFolders[deletedFolder]].FullPath;
					item.OldFullPath = deletedFolder;
					// just to be safe: ;)
					if (!RenamedDirectories.ContainsKey(item.FullPath.ToLower()))
					{
						RenamedDirectories.Add(item.FullPath.ToLower(), item);
					}
					DeletedItems.Remove(deletedFolder);
					CreatedDirectories.Remove(matchingFolders[deletedFolder]);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("e45a3f84-0b60-41c1-afca-587616ee1fb0", ex);
			}
		}

		/// <summary>
		/// Returns the last path component, lower-cased, after trimming one trailing separator;
		/// with a backslash separator, C:\Music\Rock\ gives rock, and a string without a separator
		/// comes back whole.
		/// </summary>
		private string ExtractTopDirectory(string input)
		{
			input = input.ToLower();
			if (input.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				input = input.Substring(0, input.Length - 1);
			}
			return input.Substring(input.LastIndexOf(Path.DirectorySeparatorChar) + 1);
		}

		/// <summary>
		/// Renamed folders are listed at their new location, and each file's old path is rebuilt by
		/// swapping the folder prefix. Example: renaming D:\A to D:\B turns D:\B\x\song.mp3 into
		/// the suffix x\song.mp3, which is combined with D:\A to give D:\A\x\song.mp3.
		/// </summary>
		private void CheckForChangesToDirectories()
		{
			try
			{
				/// **** Renamed Directories *****
				// Iterate each renamed directory, to get the files
				foreach (string directoryName in RenamedDirectories.Keys)
				{
					if (ExceededTreshold())
					{
						break;
					}
					DirectoryInfo dir = new DirectoryInfo(RenamedDirectories[directoryName].FullPath);
					foreach (FileInfo file in dir.GetFilesRecursive("*.*"))
					{
						string hashKey = file.FullName.ToLower();
						if (Helper.IsValidWMPFile(file.FullName))
						{
							if (RenamedFiles.ContainsKey(hashKey))
							{
								continue;
							}
							RenamedFile item = new RenamedFile();
							item.FullPath = file.FullName;
							item.OldFullPath = Path.Combine(RenamedDirectories[directoryName].OldFullPath, file.FullName.Substring(dir.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
							RenamedFiles.Add(hashKey, item);
							if (ExceededTreshold())
							{
								// This break leaves only the file loop; the check at the top of
								// the outer loop then stops the remaining folders.
								break;
							}
						}
					}
				}
				// Renamed folders are always dropped after one pass, even if the threshold cut
				// their expansion short.
				RenamedDirectories.Clear();

				/// **** Created Directories *****
				// Iterate each created directory, to get the files
				List<string> createdItems = new List<string>();
				foreach (string item in CreatedDirectories.Keys)
				{
					createdItems.Add(item);
				}
				// Iterates a copy of the keys because entries are removed from CreatedDirectories
				// inside the loop.
				foreach (string createdItem in createdItems)
				{
					if (ExceededTreshold())
					{
						break;
					}
					DirectoryInfo dir = new DirectoryInfo(CreatedDirectories[createdItem].FullPath);
					bool hasFiles = false;
					foreach (FileInfo file in dir.GetFilesRecursive("*.*"))
					{
						hasFiles = true;
						string hashKey = file.FullName.ToLower();
						if (!Helper.IsValidWMPFile(file.FullName)
						    || CreatedFiles.ContainsKey(hashKey))
						{
							// A folder entry is dropped as soon as any file in it is skipped or
							// added; it survives to a later tick only when every file found fails
							// CanAccess.
							CreatedDirectories.Remove(createdItem);
							continue;
						}
						// Only add the file if it isn't being copied or used by another process
						if (file.CanAccess())
						{
							CreatedFile item = new CreatedFile();
							item.FullPath = file.FullName;
							CreatedFiles.Add(hashKey, item);
							CreatedDirectories.Remove(createdItem);
							if (ExceededTreshold())
							{
								break;
							}
						}
					}
					// Added an empty directory, nothing to do, save memory, toss it !
					if (!hasFiles)
					{
						CreatedDirectories.Remove(createdItem);
					}
				}

				// Past the threshold the pass becomes a major change, so any remaining created
				// folders are discarded.
				if (ExceededTreshold())
				{
					CreatedDirectories.Clear();
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("bcec6320-1062-4d57-84d0-690c6c462527", ex);
			}
		}

		/// <summary>
		/// Each struct is copied out, given its tags and written back, because changing a struct
		/// read from a dictionary does not change the stored value. Keys are copied first because
		/// writing through the indexer can invalidate an enumerator over Keys. If the worker exits,
		/// the remaining entries keep null Tags.
		/// </summary>
		private void LoadTags()
		{ 
			try
			{
				/// **** Changed Files *****
				List<string> keysList = new List<string>();
				foreach (string key in ChangedFiles.Keys)
				{
					keysList.Add(key);
				}
				foreach (string key in keysList)
				{
					if (Helper.BackgroundWorkerExited(this))
					{
						return;
					}

					ChangedFile item = ChangedFiles[key];
					if (!File.Exists(item.FullPath))
					{
						continue;
					}

					item.Tags = ID3Base.LoadFileTags(new FileInfo(item.FullPath));
					ChangedFiles[key] = item;
				}

				/// **** Renamed Files *****
				keysList.Clear();
				foreach (string key in RenamedFiles.Keys)
				{
					keysList.Add(key);
				}
				foreach (string key in keysList)
				{
					if (Helper.BackgroundWorkerExited(this))
					{
						return;
					}

					RenamedFile item = RenamedFiles[key];
					if (!File.Exists(item.FullPath))
					{
						continue;
					}

					item.Tags = ID3Base.LoadFileTags(new FileInfo(item.FullPath));
					RenamedFiles[key] = item;

				}

				/// **** Created Files *****
				keysList.Clear();
				foreach (string key in CreatedFiles.Keys)
				{
					keysList.Add(key);
				}
				foreach (string key in keysList)
				{
					if (Helper.BackgroundWorkerExited(this))
					{
						return;
					}

					CreatedFile item = CreatedFiles[key];
					if (!File.Exists(item.FullPath))
					{
						continue;
					}

					item.Tags = ID3Base.LoadFileTags(new FileInfo(item.FullPath));
					CreatedFiles[key] = item;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("61471a56-cedb-429c-99d4-10697ac7c3f9", ex);
			}
		}

		/// <summary>
		/// Counts only the published file sets; deleted items and folders never count. For example,
		/// 50 renamed, 30 created and 21 changed give 101, which exceeds the limit.
		/// </summary>
		private Boolean ExceededTreshold()
		{
			return (RenamedFiles.Count + CreatedFiles.Count + ChangedFiles.Count > MaxChangedFilesTreshold);
		}

		/// <summary>
		/// Checked by the create, change and rename handlers while they hold
		/// PrivateAccessSemaphore; deleted items are not counted.
		/// </summary>
		private Boolean ExceededBufferTreshold()
		{
			return RenamedFilesBuffer.Keys.Count + CreatedFilesBuffer.Keys.Count + ChangedFilesBuffer.Keys.Count > MaxChangedFilesTreshold;
		}
	}
}
