using System.IO;

namespace MusicManager.Delegates
{
    /// <summary>
    /// Raised when the ripper has finished writing a track and it can be saved
    /// </summary>
    public delegate void OnTrackSavedEventHandler(object sender, FileInfo file);
}
