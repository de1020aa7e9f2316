/*
 * Holds one rip's progress: the current title, bytes downloaded, error text and status, starting
 * as empty strings, zero and Pending. Clone returns a shallow field-by-field copy, and the strings
 * it shares are immutable.
 */
using  System;

namespace MusicManager.BackgroundWorkers
{
    class RipperProgress
    {
        public string CurrentTitle { get; set; }
        public Int64 DownloadedSize { get; set; }
        public String ErrorMessage { get; set; }
        public Ripper.Status Status { get; set; }

        public RipperProgress()
        {
            this.CurrentTitle = string.Empty;
            this.ErrorMessage = string.Empty;
            this.Status = Ripper.Status.Pending;
            this.DownloadedSize = 0;
        }

        public RipperProgress Clone()
        {
            return this.MemberwiseClone() as RipperProgress;
        }

    }
}
