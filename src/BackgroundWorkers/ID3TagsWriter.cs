using System;

namespace MusicManager.BackgroundWorkers
{
    /// <summary>
    /// Writes in the background the tags given by SetFiles to their files and reports each file with the tags
    /// it has once written.
    /// </summary>
    internal class ID3TagsWriter : ID3Base
    {
        protected override bool ProcessTagInfo(TagInfo info)
        {
            try
            {
                if (info == null || info.FI == null)
                {
                    return false;
                }

                if (!WriteTagsToFile(info.FI, info.Tags))
                {
                    Logger.LogMessage(info.FI.FullName, "20c7dbbd-2179-4fee-8f46-d2e680c9eca7");
                }

                ID3Tags? written = LoadFileTags(info.FI);
                if (!written.HasValue)
                {
                    return false;
                }

                info.Tags = written.Value;
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("ec41d458-211e-40de-817a-fcdcd4c92fc9", ex);
            }

            return false;
        }
    }
}
