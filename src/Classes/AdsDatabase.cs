/*
 * Keeps the tracks the ripper must not save in a dictionary keyed by the lower-cased stream title,
 * and stores them in one file as an encrypted XML list of Ad. Load builds a new dictionary from
 * the file and swaps it in. Save copies the values out, rewrites the file, and puts a backup copy
 * back if writing fails. The semaphore lets one Load or Save work on the file at a time, while the
 * lock object guards each read or change of the dictionary, so FilteredContent, Update and Remove
 * can run while the file is being written. Both file operations take their key from the name given
 * to pEncryptionKeyName, so set it before either runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace MusicManager.Classes
{
    /// <summary>
    /// The ads database (ADB.MM in the SYS folder, XML encrypted like the other databases):
    /// the tracks that the ripper does not save, keyed by their original (stream) name in lower case.
    /// </summary>
    internal class AdsDatabase
    {
        #region Constants

        internal const string DBFileName = "ADB.MM";
        internal const string XmlRootName = "ADS";

        /// <summary>
        /// Folder where the filtered tracks are kept when the user asks to keep them
        /// </summary>
        internal static readonly string FilteredFolderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Paths.FilteredContentPath);

        #endregion

        #region Private Data Members

        /// <summary>
        /// Static, so every instance shares one serializer. The ADS root replaces the default root
        /// name of a serialized list.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<Ad>), new XmlRootAttribute(XmlRootName));

        private string EncryptionKeyName = string.Empty;
        private readonly string DBPath = string.Empty;
        /// <summary>
        /// Initial and maximum count of 1, so it acts as a mutex on the file; unlike lock, it can
        /// be released by a thread other than the one that took it.
        /// </summary>
        private readonly Semaphore DBAccessSemaphore = new Semaphore(1, 1);
        /// <summary>
        /// Load replaces this dictionary rather than clearing it, and only inside the lock.
        /// </summary>
        private Dictionary<string, Ad> AdsDB = new Dictionary<string, Ad>();
        private readonly object AdsDBLockObject = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Write-only. Helper.Get128Bytes turns the name into the cipher key at each Load and Save.
        /// </summary>
        internal string pEncryptionKeyName { set { this.EncryptionKeyName = value; } }

        /// <summary>
        /// Hands out the live dictionary. After a Load it returns a different instance, so a
        /// reference a caller kept no longer reflects the database.
        /// </summary>
        internal Dictionary<string, Ad> pAdsDB { get { return this.AdsDB; } }

        #endregion

        #region Constructors

        internal AdsDatabase()
        {
            try
            {
                // If building the path throws, the error is logged and DBPath stays empty.
                this.DBPath = Path.Combine(Paths.AppDataSys, DBFileName);
            }
            catch (Exception ex)
            {
                Logger.LogException("5ef9a0df-d3a4-449d-97d0-d42c3bd380a8", ex);
            }
        }

        #endregion

        #region Internal Methods

        internal bool Load()
        {
            bool releaseNeeded = false;
            try
            {
                this.DBAccessSemaphore.WaitOne();
                // Set only after WaitOne returns, so finally never releases a count that was not
                // taken.
                releaseNeeded = true;

                // A missing file returns false and leaves the current dictionary as it is.
                if (!File.Exists(this.DBPath))
                    return false;

                List<Ad> ads;
                using (MemoryStream decrypted = Cryptography.Cryption.DecryptFile(this.DBPath, Helper.Get128Bytes(this.EncryptionKeyName)))
                    ads = (List<Ad>)Serializer.Deserialize(decrypted);

                // Built apart from the field, so lookups keep using the old data during decryption
                // and parsing, and a failure part way through leaves the old dictionary in place.
                Dictionary<string, Ad> adsDB = new Dictionary<string, Ad>(ads.Count);
                foreach (Ad ad in ads)
                {
                    // Entries without a title are dropped. Titles that differ only in case share a
                    // key, and the later one in the file wins: "News Jingle" followed by "news
                    // jingle" keeps the second entry.
                    if (!string.IsNullOrEmpty(ad.OriginalName))
                        adsDB[GetKey(ad.OriginalName)] = ad;
                }

                // Swapping the reference is the only step under the lock, so readers wait just for
                // the assignment.
                lock (this.AdsDBLockObject)
                    this.AdsDB = adsDB;

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("fe5d72ea-199c-4caa-a7e5-1d95ed1d21fd", ex);
            }
            finally
            {
                if (releaseNeeded)
                    this.DBAccessSemaphore.Release();
            }

            return false;
        }

        internal void Save()
        {
            this.DBAccessSemaphore.WaitOne();

            // Stays empty when there was no file to back up; catch and finally test it to know
            // whether a backup exists.
            string backupDBPath = string.Empty;
            try
            {
                List<Ad> ads;
                lock (this.AdsDBLockObject)
                    ads = new List<Ad>(this.AdsDB.Values);

                if (File.Exists(this.DBPath))
                {
                    // The old file is copied aside and deleted, so the new one is written to a
                    // missing path.
                    backupDBPath = Helper.GetTempFileName();
                    new FileInfo(this.DBPath).CopyTo(backupDBPath);
                    Helper.DeleteFile(this.DBPath);
                }

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    Serializer.Serialize(memoryStream, ads);
                    memoryStream.Position = 0;
                    Cryptography.Cryption.EncryptFile(memoryStream, this.DBPath, Helper.Get128Bytes(this.EncryptionKeyName));
                }

                global::MusicManager.Extensions.System.IO.ExtFileInfo.Hide(new FileInfo(this.DBPath), true);
            }
            catch (Exception ex)
            {
                try
                {
                    // On failure the backup overwrites any partial file. If restoring also fails,
                    // that error is ignored and only the first exception is logged.
                    if (backupDBPath != string.Empty)
                        new FileInfo(backupDBPath).CopyTo(this.DBPath, true);
                }
                catch { }

                Logger.LogException("9227a42b-850e-4216-bcce-b1c6e7fb1e16", ex);
            }
            finally
            {
                if (backupDBPath != string.Empty)
                {
                    try { Helper.DeleteFile(backupDBPath); }
                    catch { }
                }

                this.DBAccessSemaphore.Release();
            }
        }

        /// <summary>
        /// True when a track of this original name must not be saved: it is in the database and not excluded
        /// </summary>
        internal bool FilteredContent(string originalName)
        {
            try
            {
                if (string.IsNullOrEmpty(originalName))
                    return false;

                lock (this.AdsDBLockObject)
                {
                    Ad ad;
                    // An excluded entry is known but still saved, so it yields false just like an
                    // unknown title.
                    return this.AdsDB.TryGetValue(GetKey(originalName), out ad) && !ad.Exclude;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("95a173f4-beb4-4f23-af51-1a545d1124e4", ex);
            }

            return false;
        }

        /// <summary>
        /// Adds an ad found by the ripper, or refreshes the one of the same name (keeping what the user chose for it)
        /// </summary>
        internal void Update(Ad ad)
        {
            try
            {
                if (ad == null || string.IsNullOrEmpty(ad.OriginalName))
                    return;

                lock (this.AdsDBLockObject)
                {
                    string key = GetKey(ad.OriginalName);

                    Ad existing;
                    // A new title stores the caller's own object, so later changes to that Ad
                    // instance show in the database.
                    if (!this.AdsDB.TryGetValue(key, out existing))
                    {
                        this.AdsDB.Add(key, ad);
                        return;
                    }

                    // Empty fields of the new ad never erase known ones, and Exclude and
                    // CustomTrack are not taken from it, so the user's choices are kept.
                    if (!string.IsNullOrEmpty(ad.AdName))
                        existing.AdName = ad.AdName;
                    if (!string.IsNullOrEmpty(ad.StationName))
                        existing.StationName = ad.StationName;
                    existing.Size = ad.Size;
                    // Stays true only while every sighting was a flip-flop: existing true with new
                    // false gives false, and nothing here turns false back to true.
                    existing.FlipFlop = existing.FlipFlop && ad.FlipFlop;
                    if (!string.IsNullOrEmpty(ad.FilePath))
                        existing.FilePath = ad.FilePath;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("3bba8c7d-cc46-4f74-a92b-622dc72672e3", ex);
            }
        }

        internal void Remove(string originalName)
        {
            try
            {
                if (string.IsNullOrEmpty(originalName))
                    return;

                lock (this.AdsDBLockObject)
                    this.AdsDB.Remove(GetKey(originalName));
            }
            catch (Exception ex)
            {
                Logger.LogException("3dc5ff48-ad7a-4b04-ba2e-03283fbd6636", ex);
            }
        }

        #endregion

        #region Helpers

        private static string GetKey(string originalName)
        {
            // ToLower uses the current culture, so the key depends on it; every insert and lookup
            // goes through this method so they match.
            return originalName.ToLower();
        }

        #endregion
    }
}
