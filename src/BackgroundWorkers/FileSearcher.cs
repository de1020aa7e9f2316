using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using MusicManager.Classes;
using IxlaNex.Controls;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Searches in the background the music files of a music explorer: the files under its search path (with or
    /// without the subfolders), or the files and folders given on the command line (Windows Explorer integration,
    /// or a second start of the program). The found files become list items, read by the explorer when done.
    /// </summary>
    internal class FileSearcher : BackgroundWorker
    {
        #region Types

        internal enum SearchMode
        {
            /// <summary>No track listed yet (or none found): the next search is one of the search path.</summary>
            ForSearchPath,
            /// <summary>Tracks are listed: searching means finding among the listed tracks.</summary>
            ForListedTracks
        }

        #endregion

        #region Members

        private MusicExplorerCtrl MusicExplorerCtr;
        private string SearchPath = string.Empty;
        private string[] CommandLineArguments;
        private ListViewItem[] SearchItems;
        private SearchMode CurrentSearchMode = SearchMode.ForSearchPath;

        #endregion

        #region Properties

        /// <summary>The folder searched (the folder given on the command line, once searched).</summary>
        internal string pSearchPath
        {
            get { return this.SearchPath; }
            set { this.SearchPath = value; }
        }

        internal bool pIncludeSubfolders { get; set; }

        /// <summary>
        /// Files and folders to list instead of the search path, at the next search (then cleared).
        /// An empty array means none.
        /// </summary>
        internal string[] pCommandLineArguments
        {
            get { return this.CommandLineArguments; }
            set { this.CommandLineArguments = (value == null || value.Length == 0) ? null : value; }
        }

        /// <summary>The list items of the files found by the last search; null before it is done.</summary>
        internal ListViewItem[] pSearchItems
        {
            get { return this.SearchItems; }
        }

        internal SearchMode pSearchMode
        {
            get { return this.CurrentSearchMode; }
        }

        #endregion

        #region Constructor

        internal FileSearcher()
        {
            this.WorkerSupportsCancellation = true;
        }

        #endregion

        #region Methods

        internal void Initialize(MusicExplorerCtrl musicExplorerCtr)
        {
            this.MusicExplorerCtr = musicExplorerCtr;
        }

        /// <summary>
        /// Forgets the results of the last search (the command line arguments stay until searched).
        /// </summary>
        internal void Reset()
        {
            try
            {
                if (this.IsBusy)
                {
                    return;
                }

                this.SearchItems = null;
                this.CurrentSearchMode = SearchMode.ForSearchPath;
            }
            catch (Exception ex)
            {
                Logger.LogException("4dcd2111-f5cb-43db-86a0-341d06621d81", ex);
            }
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            List<ListViewItem> items = new List<ListViewItem>();
            try
            {
                List<FileInfo> files = new List<FileInfo>();
                string[] arguments = this.CommandLineArguments;
                if (arguments != null)
                {
                    this.CommandLineArguments = null;
                    this.SearchArguments(arguments, files);
                }
                else if (Directory.Exists(this.SearchPath))
                {
                    this.SearchFolder(new DirectoryInfo(this.SearchPath), this.pIncludeSubfolders, files);
                }

                // by name, as the list shows them (and as the file system of Windows gives them): the player
                // plays the tracks in this order
                files.Sort(CompareByName);
                foreach (FileInfo fi in files)
                {
                    if (this.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    items.Add(this.MusicExplorerCtr.CreateLVI(fi));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("cc3724db-78d7-402a-8516-fadbee4ee860", ex);
            }
            finally
            {
                this.SearchItems = items.ToArray();
                this.CurrentSearchMode = items.Count > 0 ? SearchMode.ForListedTracks : SearchMode.ForSearchPath;
            }
        }

        /// <summary>
        /// Lists the music files and folders given on the command line; the first folder given (or else the
        /// folder of the first file) becomes the search path.
        /// </summary>
        private void SearchArguments(string[] arguments, List<FileInfo> files)
        {
            try
            {
                string newSearchPath = null;
                bool folderGiven = false;
                foreach (string argument in arguments)
                {
                    if (this.CancellationPending)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(argument))
                    {
                        continue;
                    }

                    string path = argument.Trim().Trim('"');
                    if (Directory.Exists(path))
                    {
                        DirectoryInfo di = new DirectoryInfo(path);
                        this.SearchFolder(di, true, files);
                        if (!folderGiven)
                        {
                            newSearchPath = di.FullName;
                            folderGiven = true;
                        }
                    }
                    else if (File.Exists(path) && Helper.IsValidWMPFile(path))
                    {
                        FileInfo fi = new FileInfo(path);
                        if (!files.Exists(f => f.FullName.Equals(fi.FullName, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            files.Add(fi);
                        }

                        if (newSearchPath == null)
                        {
                            newSearchPath = fi.DirectoryName;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(newSearchPath))
                {
                    this.MusicExplorerCtr.SetSearchPath(newSearchPath, this.MusicExplorerCtr.pSearchPathDisplayName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("51100db9-0033-4bef-8336-c42dea560d81", ex);
            }
        }

        private static int CompareByName(FileInfo x, FileInfo y)
        {
            int result = string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
            return result != 0 ? result : string.Compare(x.FullName, y.FullName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Adds the music files of a folder (and of its subfolders if asked); a folder that can't be read is skipped.
        /// </summary>
        private void SearchFolder(DirectoryInfo di, bool includeSubfolders, List<FileInfo> files)
        {
            try
            {
                if (this.CancellationPending)
                {
                    return;
                }

                foreach (FileInfo fi in di.GetFiles())
                {
                    if (Helper.IsValidWMPFile(fi.FullName))
                    {
                        files.Add(fi);
                    }
                }

                if (!includeSubfolders)
                {
                    return;
                }

                foreach (DirectoryInfo subfolder in di.GetDirectories())
                {
                    this.SearchFolder(subfolder, true, files);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7bdb1a50-1a1b-4760-8a81-f10ca6b148c9", ex);
            }
        }

        #endregion
    }
}
