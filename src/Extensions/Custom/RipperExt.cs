/*
 * Null-tolerant checks on a Ripper: each returns false for null, otherwise the IsActive or
 * IsRipping flag.
 */
using MusicManager.BackgroundWorkers;

namespace MusicManager.Extensions.Custom
{
    internal static class RipperExt
    {
        public static bool IsActiveExt(this Ripper sr)
        {
            return sr != null && sr.IsActive;
        }

        public static bool IsRippingExt(this Ripper sr)
        {
            return sr != null && sr.IsRipping;
        }
    }
}
