using System;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Reads in the background the tags of the files given by SetFiles and reports each file with its tags.
    /// </summary>
    internal class ID3TagsReader : ID3Base
    {
        protected override bool ProcessTagInfo(TagInfo info)
        {
            try
            {
                if (info == null || info.FI == null)
                {
                    return false;
                }

                info.FI.Refresh();
                if (!info.FI.Exists)
                {
                    return false;
                }

                ID3Tags? tags = LoadFileTags(info.FI);
                if (tags.HasValue)
                {
                    info.Tags = tags.Value;
                }
                else
                {
                    // a file without readable tags is shown as read, with empty tags
                    info.Tags = new ID3Tags { Album = string.Empty, Artist = string.Empty, Genre = string.Empty };
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("a8c9be82-6a1c-4195-989c-789731473840", ex);
            }

            return false;
        }
    }
}
