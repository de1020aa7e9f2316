using System.IO;

namespace MusicManager.Delegates
{
    /// <summary>
    /// Raised when the ripper starts writing a new track (a title change in the stream)
    /// </summary>
    public delegate void OnTrackCreatedEventHandler(object sender, FileInfo file);
}
