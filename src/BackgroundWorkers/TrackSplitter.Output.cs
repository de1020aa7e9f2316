#region

using System;
using System.IO;
using MusicManager.Classes;

#endregion

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Output side of the track split logic.
    /// </summary>
    internal partial class TrackSplitter
    {
        /// <summary>
        /// Creates the file of one side of the split and opens it for writing.
        /// A relative path is taken from the output folder, the folder is made if needed,
        /// and a path that names the source file itself is refused (the source would be overwritten).
        /// </summary>
        /// <param name="path">The path of the side's track.</param>
        /// <param name="sourceStream">The stream the source track is read from.</param>
        /// <returns>The writer of the side's track.</returns>
        private BinaryWriter GetOutputStream(string path, Stream sourceStream)
        {
            try
            {
                // With no output folder, a relative path stays relative to the working directory.
                if (!Path.IsPathRooted(path) && OutputFolder != null)
                {
                    path = Path.Combine(OutputFolder.FullName, path);
                }

                // Only a FileStream source has a path to compare; other streams skip this check.
                FileStream sourceFileStream = sourceStream as FileStream;
                if (sourceFileStream != null &&
                    String.Equals(Path.GetFullPath(sourceFileStream.Name), Path.GetFullPath(path), StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new IOException(path);
                }

                Helper.EnsureDirectoryExists(Path.GetDirectoryName(path));

                // The caller checked that the file doesn't exist yet: never overwrite a track.
                FileStream outputStream = new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None, BufferSize);
                return new BinaryWriter(outputStream);
            }
            catch (Exception ex)
            {
                Logger.LogException("9d77acbb-c501-4646-980d-96e2b64fbda6", ex);
                // Rethrown so that SplitFile fails and OnDoWork deletes both sides.
                throw;
            }
        }
    }
}
