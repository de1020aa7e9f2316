/*
 * Splits one source file into two new files at a byte offset on a background thread. The first
 * LeftSideFileLenght bytes go to the left-side path and the rest to the right-side path. Callers
 * set the source, both paths and the offset through the p-properties, then start the worker.
 * OnDoWork runs Initialize, then SplitFile, then tag copying, and records the outcome in Status.
 * If output has begun and the outcome is not Success, both side files are deleted.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using MusicManager.Classes;

#endregion

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Contains track split logic.
    /// </summary>
    internal partial class TrackSplitter : BackgroundWorker
    {
        /// <summary>
        /// Size of each read; when the split offset falls inside a chunk, that chunk is written in
        /// two parts.
        /// </summary>
        private const int BufferSize = 1024;

        /// <summary>
        /// Tags are copied onto both sides only when LoadFileTags returns a value.
        /// </summary>
        private ID3Base.ID3Tags? Tags;

        private FileInfo SourceFile;

        private string LeftSideFilePath = String.Empty;
        private string RightSideFilePath = String.Empty;
        private DirectoryInfo OutputFolder;
        /// <summary>
        /// Byte count of the left side; zero makes Initialize finish with Success without writing
        /// anything.
        /// </summary>
        private long LeftSideFileLenght;
        /// <summary>
        /// Starts as Error, so an early exit that never sets it counts as a failure.
        /// </summary>
        private SplitStatus Status = SplitStatus.Error;
        /// <summary>
        /// Last whole percentage sent through ReportProgress, so each value is reported only once.
        /// </summary>
        private int PercentComplete;
        private double LeftSideTrackDuration;
        private double RightSideTrackDuration;
        private bool OutputStarted;    // the sides are the splitter's own: Initialize found no file of their names

        internal TrackSplitter()
        {
            // ReportProgress throws unless WorkerReportsProgress is true, and CancelAsync throws
            // unless WorkerSupportsCancellation is true.
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        internal FileInfo pSourceFile
        {
            set { SourceFile = value; }
        }

        internal string pLeftSideFilePath
        {
            get { return LeftSideFilePath; }
            set { LeftSideFilePath = value; }
        }

        internal string pRightSideFilePath
        {
            get { return RightSideFilePath; }
            set { RightSideFilePath = value; }
        }

        internal DirectoryInfo pOutputFolder
        {
            set { OutputFolder = value; }
        }

        internal long pLeftSideFileLenght
        {
            set { LeftSideFileLenght = value; }
        }

        internal SplitStatus pStatus
        {
            get { return Status; }
        }

        internal double pLeftSideTrackDuration
        {
            get { return LeftSideTrackDuration; }
            set { LeftSideTrackDuration = value; }
        }

        internal double pRightSideTrackDuration
        {
            get { return RightSideTrackDuration; }
            set { RightSideTrackDuration = value; }
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                // A false result covers the zero-length success and every refusal; OutputStarted
                // is still false then, so the finally block leaves files alone.
                if (!Initialize())
                    return;

                // Set before SplitFile so that partial output from a split that fails or throws is
                // removed in the finally block.
                OutputStarted = true;
                if (!SplitFile())
                {
                    Status = SplitStatus.Error;
                    return;
                }

                // An exit seen after the loop still marks the split Cancelled, so no tags are
                // written and both sides are deleted.
                if (Helper.BackgroundWorkerExited(this))
                {
                    Status = SplitStatus.Cancelled;
                }

                if (Status != SplitStatus.Cancelled)
                {
                    Tags = ID3Base.LoadFileTags(SourceFile);
                    if (Tags != null)
                    {
                        ID3Base.WriteTagsToFile(new FileInfo(RightSideFilePath), Tags.Value);
                        ID3Base.WriteTagsToFile(new FileInfo(LeftSideFilePath), Tags.Value);
                    }

                    // Set whether or not tags were found.
                    Status = SplitStatus.Success;
                }
            }
            catch (Exception ex)
            {
                // Status keeps its earlier value, normally Error, so cleanup still runs.
                Logger.LogException("dad1ae11-1099-4015-8c7f-932e58bad598", ex);
            }
            finally
            {
                // Covers Error and Cancelled alike; each side path is deleted and then passed to
                // MemManager.AddFile.
                if (Status != SplitStatus.Success && OutputStarted)
                {
                    Helper.DeleteFile(LeftSideFilePath);
                    Helper.DeleteFile(RightSideFilePath);

                    MusicManager.MemManager.AddFile(LeftSideFilePath);
                    MusicManager.MemManager.AddFile(RightSideFilePath);
                }
            }
        }

        private bool Initialize()
        {
            try
            {
                PercentComplete = 0;
                Status = SplitStatus.Error;
                OutputStarted = false;

                if (LeftSideFileLenght == 0)
                {
                    Status = SplitStatus.Success;
                    return false;
                }

                if (SourceFile == null || !SourceFile.Exists)
                {
                    Status = SplitStatus.Error;
                    return false;
                }

                // Refusing here leaves existing files in place, because cleanup only runs once
                // OutputStarted is set.
                if (File.Exists(LeftSideFilePath) || File.Exists(RightSideFilePath))
                {
                    Status = SplitStatus.Error;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("a25fae89-f8d5-4e62-a3b2-2afe4e208e9a", ex);
            }

            Status = SplitStatus.Error;
            return false;
        }

        private bool SplitFile()
        {
            try
            {
                // Running offset into the source, which decides where each chunk goes.
                long TotalBytesRead = 0;

                // Remove read-only flag.
                SourceFile.IsReadOnly = false;

                // The three streams are disposed on every exit from this block, including the
                // early return on cancellation.
                using (Stream SourceStream = GetSourceStream(SourceFile))
                using (BinaryWriter LeftSideStream = GetOutputStream(LeftSideFilePath, SourceStream))
                using (BinaryWriter RightSideStream = GetOutputStream(RightSideFilePath, SourceStream))
                {
                    byte[] buffer = new byte[BufferSize];
                    int BytesRead = 0;

                    while ((BytesRead = SourceStream.Read(buffer, 0, BufferSize)) > 0)
                    {
                        // Checked before each chunk is written, so a cancelled split leaves
                        // partial sides that OnDoWork deletes.
                        if (Helper.BackgroundWorkerExited(this))
                        {
                            // Cancellation pending.
                            Status = SplitStatus.Cancelled;
                            return true;
                        }

                        // A chunk ending exactly at the offset still goes wholly left.
                        if ((TotalBytesRead + BytesRead) <= LeftSideFileLenght)
                        {
                            // Only left side has been read.
                            LeftSideStream.Write(buffer, 0, BytesRead);
                        }
                        else if (TotalBytesRead < LeftSideFileLenght)
                        {
                            // Both left and right sides have been read and left side is located in buffer.
                            Int32 SplitPosition = (int)(LeftSideFileLenght - TotalBytesRead);
                            // For example, with offset 1500, 1024 bytes already read and 1024 more
                            // read, SplitPosition is 476: 476 bytes go left and 548 go right; the
                            // gap is under one chunk, so the cast fits.
                            LeftSideStream.Write(buffer, 0, SplitPosition);
                            RightSideStream.Write(buffer, SplitPosition, BytesRead - SplitPosition);
                        }
                        else
                        {
                            // Only right side has been left unread. 
                            RightSideStream.Write(buffer, 0, BytesRead);
                        }

                        TotalBytesRead += BytesRead;

                        // With a 4096-byte source, the first full chunk gives 25.
                        Int32 Progress = Convert.ToInt32(Math.Round(((TotalBytesRead / Convert.ToDouble(SourceFile.Length)) * 100)));
                        if (PercentComplete != Progress)
                        {
                            PercentComplete = Progress;
                            ReportProgress(Progress);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("a15e957c-1a0c-44bc-b4b5-2075e59b66d6", ex);
            }

            // Reached only after a logged exception; OnDoWork then sets Error.
            return false;
        }

        private Stream GetSourceStream(FileInfo fi)
        {
            // FileMode.Open throws if the file is missing, which SplitFile logs and turns into
            // false.
            return (new FileStream(fi.FullName, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Outcome read through pStatus after the worker finishes.
        /// </summary>
        internal enum SplitStatus
        {
            Success = 0,
            Error = 1,
            Cancelled = 2
        }
    }
}
