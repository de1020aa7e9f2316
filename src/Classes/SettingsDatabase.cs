/*
 * Keeps the application's settings in memory and persists them in a hidden, encrypted XML file,
 * plus a second encrypted file of numbered labels. Load decrypts the settings file into an SDB and
 * spreads it into the live Settings dictionary, the shared radio playlist store and per-list-view
 * column layouts. Save gathers those back into the SDB, backs up the old file and writes a new
 * encrypted one. Both derive their key from the name set through pEncryptionKeyName, which the
 * caller sets beforehand. A one-slot semaphore serializes Load, Save, GetValue and SetValue. The
 * remaining methods track and check rate-limited login, password and feedback counters kept in the
 * SDB.
 */
namespace MusicManager.Classes
{
	public class SettingsDatabase
	{
		#region Internal Constants

		internal const int LabelsCount = 687;

		#endregion

		#region Private Data Members

		/// <summary>
		/// Cleared when Load starts and set only when it fully succeeds. ResetColumnCustomization
		/// does nothing while it is false.
		/// </summary>
		private bool Loaded = false;
		/// <summary>
		/// Passed to Helper.Get128Bytes to derive the key for both the settings file and the labels
		/// file.
		/// </summary>
		private string EncryptionKeyName = string.Empty;
		/// <summary>
		/// A count of one makes this a mutual-exclusion lock. A Semaphore has no reentrancy, so
		/// none of Load, Save, GetValue or SetValue may call another of them while holding it.
		/// </summary>
		private System.Threading.Semaphore DBAccessSemaphore = new System.Threading.Semaphore(1, 1);
		private string DBPath = string.Empty;
		private string LabelsDBPath = string.Empty;
		/// <summary>
		/// Persisted form. Load replaces it wholesale, and its lists are refilled from the live
		/// collections only during Save.
		/// </summary>
		private global::MusicManager.Classes.SDB DB = new SDB();
		/// <summary>
		/// Live settings used by GetValue and SetValue. They reach DB.Settings only when Save runs.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, object> Settings = new System.Collections.Generic.Dictionary<string, object>();
		/// <summary>
		/// Column layouts keyed by list-view id, each holding that view's columns sorted by column
		/// name.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.SortedList<string, SettingsDatabase.ColumnInfo>> ColumnInfos = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.SortedList<string, ColumnInfo>>();

		#endregion

		#region Serializable Structs

		/// <summary>
		/// XmlSerializer writes only public read/write members, so KeyValuePair's read-only Key and
		/// Value would be lost. These structs expose them as fields and differ only in the XML
		/// names they produce.
		/// </summary>
		[System.Xml.Serialization.XmlRoot("TFAVPAIR")]
		[System.Xml.Serialization.XmlType("FAVPAIR")]
		public struct FavoritesSerializableKeyValuePair<TKey, TValue>
		{
			public FavoritesSerializableKeyValuePair(System.Collections.Generic.KeyValuePair<TKey, TValue> kvp)
			{
				this.Key = kvp.Key;
				this.Value = kvp.Value;
			}

			[System.Xml.Serialization.XmlElement(ElementName = "KEY")]
			public TKey Key;
			[System.Xml.Serialization.XmlElement(ElementName = "VALUE")]
			public TValue Value;
		}
		[System.Xml.Serialization.XmlRoot("TSETPAIR")]
		[System.Xml.Serialization.XmlType("SETPAIR")]
		public struct SettingsSerializableKeyValuePair<TKey, TValue>
		{
			public SettingsSerializableKeyValuePair(System.Collections.Generic.KeyValuePair<TKey, TValue> kvp)
			{
				this.Key = kvp.Key;
				this.Value = kvp.Value;
			}

			[System.Xml.Serialization.XmlElement(ElementName = "KEY")]
			public TKey Key;
			[System.Xml.Serialization.XmlElement(ElementName = "VALUE")]
			public TValue Value;
		}
		[System.Xml.Serialization.XmlRoot("XSHDF")]
		[System.Xml.Serialization.XmlType("ADFS")]
		public struct SerializableKeyValuePair<TKey, TValue>
		{
			public SerializableKeyValuePair(System.Collections.Generic.KeyValuePair<TKey, TValue> kvp)
			{
				this.Key = kvp.Key;
				this.Value = kvp.Value;
			}

			[System.Xml.Serialization.XmlElement(ElementName = "SFDF")]
			public TKey Key;
			[System.Xml.Serialization.XmlElement(ElementName = "HDSR")]
			public TValue Value;
		}
		[System.Xml.Serialization.XmlType("STPAIR")]
		[System.Xml.Serialization.XmlRoot("STPAIR")]
		public struct LabelSerializableKeyValuePair<TKey, TValue>
		{
			public LabelSerializableKeyValuePair(System.Collections.Generic.KeyValuePair<TKey, TValue> kvp)
			{
				this.Key = kvp.Key;
				this.Value = kvp.Value;
			}

			[System.Xml.Serialization.XmlElement(ElementName = "KEY")]
			public TKey Key;
			[System.Xml.Serialization.XmlElement(ElementName = "VALUE")]
			public TValue Value;
		}
		/// <summary>
		/// Serializable snapshot of a favorite station. Save builds one per station in the playlist
		/// store, and Load turns each back into a station object.
		/// </summary>
		[System.Xml.Serialization.XmlType("TFRS")]
		[System.Xml.Serialization.XmlRoot("XRFRS")]
		public struct FavoriteRadioStation
		{
			internal FavoriteRadioStation(global::MusicManager.Objects.FavoriteRadioStation station)
			{
				// Each playlist set keeps only its Name in the saved form.
				this.PlaylistSets = global::MusicManager.Extensions.System.Collections.ExtList.ToList<PlaylistSet>(
					global::MusicManager.Extensions.System.Collections.ExtList.Select<global::MusicManager.Objects.PlaylistSet, PlaylistSet>(station.PlaylistSets, item => new PlaylistSet(item)));
				this.LastPlayedURL = station.LastPlayedUrl;
				this.PlaylistFileId = station.PlaylistFileId;
				this.PlaylistURLs = station.PlaylistUrLs;
				this.StationName = station.StationName;
				this.MinTrackSize = station.MinTrackSize;
				this.OriginalStationName = station.OriginalStationName;
				this.OverrideDefaultRipperSettings = station.OverrideDefaultRipperSettings;
				this.Rating = station.Rating;
				this.SmartReplace = station.SmartReplace;
				this.Tags = station.Tags;
			}

			[System.Xml.Serialization.XmlElement(ElementName = "OV")]
			public bool OverrideDefaultRipperSettings;
			[System.Xml.Serialization.XmlElement(ElementName = "RT")]
			public int Rating;
			[System.Xml.Serialization.XmlElement(ElementName = "SN")]
			public string StationName;
			[System.Xml.Serialization.XmlElement(ElementName = "OSN")]
			public string OriginalStationName;
			[System.Xml.Serialization.XmlElement(ElementName = "PF")]
			public string PlaylistFileId;
			[System.Xml.Serialization.XmlElement(ElementName = "PUS")]
			public System.Collections.Generic.List<string> PlaylistURLs;
			[System.Xml.Serialization.XmlElement(ElementName = "LPU")]
			public string LastPlayedURL;
			[System.Xml.Serialization.XmlElement(ElementName = "MTS")]
			public int MinTrackSize;
			[System.Xml.Serialization.XmlElement(ElementName = "SR")]
			public bool SmartReplace;
			[System.Xml.Serialization.XmlElement(ElementName = "ID3")]
			public global::MusicManager.BackgroundWorkers.ID3Base.ID3Tags? Tags;
			[System.Xml.Serialization.XmlElement(ElementName = "CNN")]
			public System.Collections.Generic.List<PlaylistSet> PlaylistSets;
		}
		[System.Xml.Serialization.XmlRoot("XRPLS")]
		[System.Xml.Serialization.XmlType("TPLS")]
		public struct PlaylistSet
		{
			internal PlaylistSet(global::MusicManager.Objects.PlaylistSet playlistSet)
			{
				this.Name = playlistSet.Name;
			}

			[System.Xml.Serialization.XmlElement(ElementName = "NM")]
			public string Name;
		}
		/// <summary>
		/// Layout of one column in one list view, persisted except for the two ignored fields.
		/// </summary>
		[System.Xml.Serialization.XmlType("TCI")]
		[System.Xml.Serialization.XmlRoot("XRCI")]
		public struct ColumnInfo
		{
			[System.Xml.Serialization.XmlElement(ElementName = "LVID")]
			public string ListViewId;
			[System.Xml.Serialization.XmlElement(ElementName = "NM")]
			public string Name;
			[System.Xml.Serialization.XmlElement(ElementName = "ID")]
			public int Index;
			[System.Xml.Serialization.XmlElement(ElementName = "WD")]
			public int Width;
			[System.Xml.Serialization.XmlElement(ElementName = "DI")]
			public int DisplayIndex;
			/// <summary>
			/// OriginalWidth and Initialized are never written to the file, so after Load they are
			/// 0 and false until something sets them. ResetColumnCustomization depends on
			/// Initialized.
			/// </summary>
			[System.Xml.Serialization.XmlIgnore]
			public int OriginalWidth;
			[System.Xml.Serialization.XmlIgnore]
			public bool Initialized;
		}

		#endregion

		#region XML Serializable Arrays

		/// <summary>
		/// Staging list for the labels file. SaveLabels fills it from Labels before serializing,
		/// and LoadLabels deserializes into it before rebuilding Labels.
		/// </summary>
		[System.Xml.Serialization.XmlArray("ST")]
		public System.Collections.Generic.List<LabelSerializableKeyValuePair<int, string>> LabelPairs = new System.Collections.Generic.List<LabelSerializableKeyValuePair<int, string>>();

		#endregion

		#region Properties

		internal bool pLoaded { get { return this.Loaded; } }

		internal string pEncryptionKeyName { set { this.EncryptionKeyName = value; } }

		internal SDB pDB { get { return this.DB; } }

		internal System.Collections.Generic.Dictionary<string, System.Collections.Generic.SortedList<string, SettingsDatabase.ColumnInfo>> pColumnInfos { get { return this.ColumnInfos; } }

		internal System.Collections.Generic.Dictionary<string, object> pSettings { get { return this.Settings; } }

		#region Labels

		/// <summary>
		/// Static, so all instances share one label map. LoadLabels swaps in a new dictionary each
		/// time it gets past decryption.
		/// </summary>
		internal static System.Collections.Generic.Dictionary<int, string> Labels = new System.Collections.Generic.Dictionary<int, string>();

		#endregion
		#endregion

		#region Constructors

		/// <summary>
		/// Builds both file paths under the application data folder and hides that folder. A
		/// failure is logged rather than thrown, and if Combine fails the paths stay empty.
		/// </summary>
		internal SettingsDatabase()
		{
			try
			{
				this.DBPath = System.IO.Path.Combine(Paths.AppDataSys, "SDB.MM");
				this.LabelsDBPath = System.IO.Path.Combine(Paths.AppDataSys, "LDB.MM");

				global::MusicManager.Extensions.System.IO.ExtDirectoryInfo.Hide(new System.IO.DirectoryInfo(Paths.AppDataSys), true);
			}
			catch (System.Exception ex)
			{
				Logger.LogException("fab69793-c53d-491c-9585-7a595d28938a", ex);
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Returns true only when the settings file exists, the labels file loads, and the file
		/// decrypts, deserializes and unpacks without an exception. On any other outcome Loaded
		/// stays false.
		/// </summary>
		internal bool Load()
		{
			bool releaseNeeded = false;
			this.Loaded = false;

			try
			{
				// Held until the finally block. releaseNeeded stops the finally from releasing a
				// slot that WaitOne never obtained.
				this.DBAccessSemaphore.WaitOne();
				releaseNeeded = true;

				if (!System.IO.File.Exists(this.DBPath))
					return false;

				// Labels load first, so a missing or unreadable labels file fails the whole load
				// even when the settings file is fine.
				if (!this.LoadLabels())
					return false;

				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(global::MusicManager.Classes.SDB));
				using (System.IO.MemoryStream decrypted = Cryptography.Cryption.DecryptFile(this.DBPath, Helper.Get128Bytes(this.EncryptionKeyName)))
					this.DB = (global::MusicManager.Classes.SDB)serializer.Deserialize(decrypted);

				// Forced to non-null because GetPassword and SetPassword derive their key from
				// Username.
				if (this.DB.Username == null)
					this.DB.Username = string.Empty;

				// Dictionary.Add throws on a repeated key, which the catch below turns into a
				// false result.
				this.Settings = new System.Collections.Generic.Dictionary<string, object>(this.DB.Settings.Count);
				foreach (SettingsSerializableKeyValuePair<string, object> kvp in this.DB.Settings)
					this.Settings.Add(kvp.Key, kvp.Value);

				// The shared store is emptied first, then each saved favorite is rebuilt and added
				// to the store's default playlist set.
				RadioPlaylistStore.Instance.Clear();
				foreach (FavoritesSerializableKeyValuePair<string, FavoriteRadioStation> kvp in this.DB.Favorites)
					RadioPlaylistStore.Instance.AddStation(RadioPlaylistStore.Instance.DefaultPlaylistSet, new global::MusicManager.Objects.FavoriteRadioStation(kvp.Value));

				this.ColumnInfos = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.SortedList<string, ColumnInfo>>(this.DB.ColumnInfos.Count);
				System.Collections.Generic.SortedList<string, ColumnInfo> tempSortedList;
				System.Collections.Generic.SortedList<string, ColumnInfo> newSortedList;
				foreach (ColumnInfo ci in this.DB.ColumnInfos)
				{
					// Entries without a column name are dropped.
					if (string.IsNullOrEmpty(ci.Name))
						continue;

					// Groups columns by list view. Within one view the first entry for a name wins
					// and later duplicates are ignored.
					if (this.ColumnInfos.ContainsKey(ci.ListViewId))
					{
						tempSortedList = this.ColumnInfos[ci.ListViewId];
						if (!tempSortedList.ContainsKey(ci.Name))
							tempSortedList.Add(ci.Name, ci);
                        this.ColumnInfos[ci.ListViewId] = tempSortedList;
					}
					else
					{
						newSortedList = new System.Collections.Generic.SortedList<string, ColumnInfo>();
						newSortedList.Add(ci.Name, ci);
						this.ColumnInfos.Add(ci.ListViewId, newSortedList);
					}
				}
				
				// Set only here, after every step has succeeded.
				this.Loaded = true;

				return true;
			}
			catch (System.Exception)
			{
			}
			finally { if (releaseNeeded) this.DBAccessSemaphore.Release(); }

			// Reached after any exception above, which is swallowed.
			return false;
		}
		/// <summary>
		/// Copies the live collections into DB, backs up the existing file, then writes the new
		/// encrypted file. If writing throws, the backup is copied back, and in every case the
		/// backup is deleted afterwards.
		/// </summary>
		internal void Save()
		{
			this.DBAccessSemaphore.WaitOne();

			string backupDBPath = string.Empty;
			try
			{
				try
				{
					// Each list is cleared first so repeated saves do not pile up duplicates.
					this.DB.Settings.Clear();
					foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in this.Settings)
						this.DB.Settings.Add(new SettingsSerializableKeyValuePair<string, object>(kvp));

					this.DB.Favorites.Clear();
					foreach (global::MusicManager.Objects.FavoriteRadioStation frs in RadioPlaylistStore.Instance)
					{
						// Favorites are keyed by each station's PlaylistFileId.
						this.DB.Favorites.Add(
							new FavoritesSerializableKeyValuePair<string, FavoriteRadioStation>(
								new System.Collections.Generic.KeyValuePair<string, FavoriteRadioStation>(frs.PlaylistFileId, new FavoriteRadioStation(frs))));
					}

					this.DB.ColumnInfos.Clear();
					// Flattens the per-view sorted lists into one list, which Load regroups by
					// ListViewId.
					foreach (string key1 in this.ColumnInfos.Keys)
						foreach (string key2 in this.ColumnInfos[key1].Keys)
							this.DB.ColumnInfos.Add(this.ColumnInfos[key1][key2]);

					try
					{
						// The old file is copied to a temp file and deleted before the new one is
						// written. A failure here is only logged, and the write still goes ahead.
						if (System.IO.File.Exists(this.DBPath))
						{
							System.IO.FileInfo existingDBFile = new System.IO.FileInfo(this.DBPath);
							backupDBPath = Helper.GetTempFileName();
							existingDBFile.CopyTo(backupDBPath);

							Helper.DeleteFile(this.DBPath);
						}
					}
					catch (System.Exception)
					{
						Logger.LogMessage("cb6571f5-50a3-424c-914d-c14af55a8f7f");
					}
					System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(global::MusicManager.Classes.SDB));
					using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
					{
						serializer.Serialize(memoryStream, this.DB);
						// Rewinds the stream so EncryptFile reads the serialized XML from its
						// start.
						memoryStream.Position = 0;
						Cryptography.Cryption.EncryptFile(memoryStream, this.DBPath, Helper.Get128Bytes(this.EncryptionKeyName));
					}

					global::MusicManager.Extensions.System.IO.ExtFileInfo.Hide(new System.IO.FileInfo(this.DBPath), true);
				}
				catch (System.Exception)
				{
					try
					{
						// Restores the previous file only when a backup path was assigned. Errors
						// during the restore are ignored.
						if (backupDBPath != string.Empty)
						{
							System.IO.FileInfo old = new System.IO.FileInfo(backupDBPath);
							old.CopyTo(this.DBPath, true);
						}
					}
					catch { }
				}
			}
			finally
			{
				// The backup is removed whether the write succeeded or was restored.
				if (backupDBPath != string.Empty)
				{
					try { Helper.DeleteFile(backupDBPath); }
					catch { }
				}
			}

			// The lock is given back only here, so GetValue and SetValue wait for the whole save.
			this.DBAccessSemaphore.Release();
		}

		/// <summary>
		/// Refreshes the app-data labels copy from the installed one, then decrypts it and rebuilds
		/// the static Labels map. Returns false if the file is missing or any step throws.
		/// </summary>
		private bool LoadLabels()
		{
			try
			{
				this.EnsureLDBIsUpToDate();

				if (!System.IO.File.Exists(this.LabelsDBPath))
					return false;

				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<LabelSerializableKeyValuePair<int, string>>));
				using (System.IO.MemoryStream decrypted = Cryptography.Cryption.DecryptFile(this.LabelsDBPath, Helper.Get128Bytes(this.EncryptionKeyName)))
					LabelPairs = (System.Collections.Generic.List<LabelSerializableKeyValuePair<int, string>>)serializer.Deserialize(decrypted);

				// The old map is replaced only once decryption and deserialization have succeeded.
				// A repeated key makes Add throw and the method return false.
				Labels = new System.Collections.Generic.Dictionary<int, string>(this.LabelPairs.Count);
				foreach (LabelSerializableKeyValuePair<int, string> kvp in this.LabelPairs)
					Labels.Add(kvp.Key, kvp.Value);

				return true;
			}
			catch (System.Exception)
			{

			}

			return false;
		}
		/// <summary>
		/// Keeps the labels file under application data in step with the copy under the program
		/// files folder. Errors are swallowed.
		/// </summary>
		private void EnsureLDBIsUpToDate()
		{
			try
			{
				System.String appDataSys = System.IO.Path.Combine(Paths.AppDataSys, "LDB.MM");
				System.String programFilesSys = System.IO.Path.Combine(Paths.ProgramFilesSys, "LDB.MM");

				// With no app-data copy nothing is compared or copied in, so LoadLabels then finds
				// no file and fails.
				if (!System.IO.File.Exists(appDataSys))
					return;

				// If the installed copy is gone, the app-data copy is deleted too.
				if (!System.IO.File.Exists(programFilesSys))
				{
					Helper.DeleteFile(appDataSys);
					return;
				}

				System.IO.FileInfo appDataLDB = new System.IO.FileInfo(appDataSys);
				System.IO.FileInfo programFilesLDB = new System.IO.FileInfo(programFilesSys);

				// The app-data copy is replaced only when the installed copy was written later.
				// For example, installed at 12:00 and app data at 11:00 triggers a copy, while
				// equal times do not.
				if (programFilesLDB.LastWriteTime <= appDataLDB.LastWriteTime)
					return;

				global::MusicManager.Extensions.System.IO.ExtFileInfo.DeleteFile(appDataLDB);
				// CopyTo is called without overwrite, so the old file must be deleted first.
				programFilesLDB.CopyTo(appDataLDB.FullName);
			}
			catch (System.Exception)
			{
			}
		}
		/// <summary>
		/// Writes Labels to the labels file with the same backup, write, restore-on-failure and
		/// cleanup steps as Save, but without taking the semaphore.
		/// </summary>
		private void SaveLabels()
		{
			string backupDBPath = string.Empty;
			try
			{
				try
				{
					LabelPairs.Clear();
					foreach (System.Collections.Generic.KeyValuePair<int, string> kvp in Labels)
						LabelPairs.Add(new LabelSerializableKeyValuePair<int, string>(kvp));

					try
					{
						if (System.IO.File.Exists(this.LabelsDBPath))
						{
							System.IO.FileInfo existingDBFile = new System.IO.FileInfo(this.LabelsDBPath);
							backupDBPath = Helper.GetTempFileName();
							existingDBFile.CopyTo(backupDBPath);

							Helper.DeleteFile(this.LabelsDBPath);
						}
					}
					catch (System.Exception)
					{
						Logger.LogMessage("edc06877-0ecd-4b22-b3e0-f6aba5155d26");
					}
					System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<LabelSerializableKeyValuePair<int, string>>));
					using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
					{
						serializer.Serialize(memoryStream, this.LabelPairs);
						memoryStream.Position = 0;
						Cryptography.Cryption.EncryptFile(memoryStream, this.LabelsDBPath, Helper.Get128Bytes(this.EncryptionKeyName));
					}

					global::MusicManager.Extensions.System.IO.ExtFileInfo.Hide(new System.IO.FileInfo(this.LabelsDBPath), true);
				}
				catch (System.Exception)
				{
					try
					{
						if (backupDBPath != string.Empty)
						{
							System.IO.FileInfo old = new System.IO.FileInfo(backupDBPath);
							old.CopyTo(this.LabelsDBPath, true);
						}
					}
					catch { }
				}
			}
			finally
			{
				if (backupDBPath != string.Empty)
				{
					try { Helper.DeleteFile(backupDBPath); }
					catch { }
				}
			}
		}

		/// <summary>
		/// Returns the stored value, or defaultValue when the name is absent or the lookup throws,
		/// such as for a null name.
		/// </summary>
		internal object GetValue(string settingName, object defaultValue)
		{
			try
			{
				this.DBAccessSemaphore.WaitOne();

				if (this.Settings.ContainsKey(settingName))
					defaultValue = this.Settings[settingName];
			}
			catch { }
			finally { this.DBAccessSemaphore.Release(); }

			return defaultValue;
		}
		/// <summary>
		/// Adds or overwrites the named value in memory only, so nothing reaches disk until Save.
		/// Exceptions such as a null name are ignored.
		/// </summary>
		internal void SetValue(string settingName, object value)
		{
			try
			{
				this.DBAccessSemaphore.WaitOne();

				if (this.Settings.ContainsKey(settingName))
					this.Settings[settingName] = value;
				else
					this.Settings.Add(settingName, value);
			}
			catch { }
			finally { this.DBAccessSemaphore.Release(); }
		}

		/// <summary>
		/// Fills a byte array of length Helper.CryptionZero from repeated characters of the input.
		/// Null or empty input is replaced by the guaranteed temp path.
		/// </summary>
		internal static byte[] GetFake128Bytes(string input)
		{
			byte[] Output = new byte[Helper.CryptionZero];

			if (string.IsNullOrEmpty(input))
				input = MusicManager.pGuaranteedToExistTempPath;

			try
			{
				System.Text.StringBuilder strb = new System.Text.StringBuilder(Output.Length);

				// For inputs longer than one character, each pass appends the first character and
				// inserts the second-to-last at the front. For example, "abcd" gives "ca", then
				// "ccaa", then "cccaaa", until the length reaches the array size.
				while (strb.Length < Output.Length)
				{
					if (input.Length == 1)
						strb.Append(input.Substring(0, 1));
					else
					{
						strb.Append(input.Substring(0, 1));
						strb.Insert(0, input.Substring(input.Length - 2, 1));
					}
				}

				// Big-endian UTF-16 yields at least two bytes per character, so the encoded string
				// has enough bytes and only its first Output.Length are copied.
				byte[] tempOut = System.Text.Encoding.BigEndianUnicode.GetBytes(strb.ToString());

				for (int i = 0; i < Output.Length; i++)
					Output[i] = tempOut[i];
			}
			catch { }

			// If an exception interrupts the work, the bytes not yet copied stay zero.
			return Output;
		}

		/// <summary>
		/// Runs only after a successful Load. A list view whose columns are all initialized gets
		/// each DisplayIndex set back to Index and each Width to OriginalWidth. A list view with
		/// any uninitialized column is removed entirely.
		/// </summary>
		internal void ResetColumnCustomization()
		{
			try
			{
				if (!this.pLoaded)
					return;

				// Keys are copied first because the loop below removes or reassigns dictionary
				// entries, which a live enumeration would not allow.
				System.Collections.Generic.List<string> tempStringList1 = new System.Collections.Generic.List<string>();
				foreach (string str in ColumnInfos.Keys)
					tempStringList1.Add(str);

				System.Collections.Generic.SortedList<string, ColumnInfo> temp;
				bool removeKey;
				System.Collections.Generic.List<string> tempStringList2;
				ColumnInfo modifiedCI;

				foreach (string str in tempStringList1)
				{
					temp = ColumnInfos[str];

					removeKey = false;

					tempStringList2 = new System.Collections.Generic.List<string>();
					foreach (string str2 in temp.Keys)
						tempStringList2.Add(str2);

					foreach (string str2 in tempStringList2)
					{
						// One uninitialized column is enough to drop the whole list view, and any
						// columns already reset in it go with it.
						if (!temp[str2].Initialized)
						{
							removeKey = true;
							break;
						}

						modifiedCI = temp[str2];
						modifiedCI.DisplayIndex = modifiedCI.Index;
						modifiedCI.Width = modifiedCI.OriginalWidth;
						// ColumnInfo is a struct, so the modified copy must be written back into
						// the list.
						temp[str2] = modifiedCI;
					}

					if (removeKey)
						ColumnInfos.Remove(str);
					else
						ColumnInfos[str] = temp;
				}
			}
			catch (System.Exception ex)
			{
				Logger.LogException("b052247d-aca7-456e-81bf-4b85385b1afc", ex);
			}
		}

		/// <summary>
		/// True when a customer id above zero is stored, or a user name with a non-empty decrypted
		/// password.
		/// </summary>
		internal bool HasCredentials()
		{
			return (this.DB.CustomerId > 0) || (this.HasUserName());
		}
		internal bool HasUserName()
		{
			// The password is decrypted with a key derived from the current Username, so changing
			// Username without setting the password again changes the key used.
			return (!string.IsNullOrEmpty(this.DB.Username) && !string.IsNullOrEmpty(this.GetPassword(false)));
		}

		/// <summary>
		/// With encrypted true, returns the stored form as is. Otherwise it decrypts that form and
		/// returns an empty string if decryption throws.
		/// </summary>
		internal string GetPassword(bool encrypted)
		{
			try
			{
				if(encrypted)
					return this.DB.Password;
				else
					return Cryptography.Cryption.Decrypt(this.DB.Password, Helper.Get128Bytes(this.DB.Username));
			}
			catch
			{ }
			return string.Empty;
		}
		/// <summary>
		/// Username must already hold its final value, because the encryption key is derived from
		/// it. If encryption throws, the stored password is left unchanged.
		/// </summary>
		internal void SetPassword(string password, bool encypted)
		{
			try
			{
				if (encypted)
					this.DB.Password = password;
				else
					this.DB.Password = Cryptography.Cryption.Encrypt(password, Helper.Get128Bytes(this.DB.Username));
			}
			catch
			{ }
		}


		/// <summary>
		/// Counts change-password actions per window of at least a day. A MinValue time starts the
		/// first window at 1, an action a full day or more after the window start opens a new
		/// window at 1, and anything sooner increments. For example, with a start at 10:00, an
		/// action at 09:59 next day has Days 0 and increments, while 10:00 resets.
		/// </summary>
		internal void UpdateChangePasswordActivity(System.DateTime activityTime)
		{
			try
			{
				if (this.DB.ChangePasswordTime == System.DateTime.MinValue)
				{
					this.DB.ChangePasswordTime = activityTime;
					this.DB.ChangePasswordCount = 1;
				}
				else
				{
					if ((activityTime - this.DB.ChangePasswordTime).Days >= 1)
					{
						this.DB.ChangePasswordCount = 1;
						this.DB.ChangePasswordTime = activityTime;
					}
					else
						this.DB.ChangePasswordCount++;
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Same daily window as UpdateChangePasswordActivity, applied to retrieve-password actions.
		/// </summary>
		internal void UpdateRetrievePasswordActivity(System.DateTime activityTime)
		{
			try
			{
				if (this.DB.RetrievePasswordTime == System.DateTime.MinValue)
				{
					this.DB.RetrievePasswordTime = activityTime;
					this.DB.RetrievePasswordCount = 1;
				}
				else
				{
					if ((activityTime - this.DB.RetrievePasswordTime).Days >= 1)
					{
						this.DB.RetrievePasswordCount = 1;
						this.DB.RetrievePasswordTime = activityTime;
					}
					else
						this.DB.RetrievePasswordCount++;
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Same scheme with an hourly window. Less than one hour since the window start (TotalHours
		/// below 1) increments the count, and one hour or more restarts it at 1.
		/// </summary>
		internal void UpdateReLoginActivity(System.DateTime activityTime)
		{
			try
			{
				if (this.DB.ReLoginTime == System.DateTime.MinValue)
				{
					this.DB.ReLoginTime = activityTime;
					this.DB.ReLoginCount = 1;
				}
				else
				{
					if ((activityTime - this.DB.ReLoginTime).TotalHours >= 1)
					{
						this.DB.ReLoginCount = 1;
						this.DB.ReLoginTime = activityTime;
					}
					else
						this.DB.ReLoginCount++;
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Same daily window as UpdateChangePasswordActivity, applied to feedback submissions.
		/// </summary>
		internal void UpdateSubmitFeedbackActivity(System.DateTime activityTime)
		{
			try
			{
				if (this.DB.SubmitFeedbackTime == System.DateTime.MinValue)
				{
					this.DB.SubmitFeedbackTime = activityTime;
					this.DB.SubmitFeedbackCount = 1;
				}
				else
				{
					if ((activityTime - this.DB.SubmitFeedbackTime).Days >= 1)
					{
						this.DB.SubmitFeedbackCount = 1;
						this.DB.SubmitFeedbackTime = activityTime;
					}
					else
						this.DB.SubmitFeedbackCount++;
				}
			}
			catch
			{ }
		}


		/// <summary>
		/// Allows the action when no server time is known, when fewer than 3 actions are counted in
		/// the window, or when a full day has passed since the window start. For example, count 3
		/// with a start at 08:00 and server time 20:00 the same day is refused. An exception allows
		/// it.
		/// </summary>
		internal bool CanChangePassword(System.DateTime serverTime)
		{
			try
			{
				if (serverTime == System.DateTime.MinValue)
					return true;

				if (this.DB.ChangePasswordCount < 3)
					return true;

				System.TimeSpan ts = serverTime - this.DB.ChangePasswordTime;

				if (ts.Days >= 1)
					return true;

				return false;
			}
			catch
			{ }

			return true;
		}
		/// <summary>
		/// Same rule as CanChangePassword, applied to the retrieve-password counter and time.
		/// </summary>
		internal bool CanRetrievePassword(System.DateTime serverTime)
		{
			try
			{
				if (serverTime == System.DateTime.MinValue)
					return true;

				if (this.DB.RetrievePasswordCount < 3)
					return true;

				System.TimeSpan ts = serverTime - this.DB.RetrievePasswordTime;

				if (ts.Days >= 1)
					return true;

				return false;
			}
			catch
			{ }

			return true;
		}
		/// <summary>
		/// Refuses once the count reaches 30 within less than an hour of the window start, so up to
		/// 29 counted re-logins pass. Unlike the other checks, an exception yields false.
		/// </summary>
		internal bool CanReLogin(System.DateTime serverTime)
		{
			try
			{
				if (serverTime == System.DateTime.MinValue)
					return true;

				if (this.DB.ReLoginCount < 30)
					return true;

				System.TimeSpan ts = serverTime - this.DB.ReLoginTime;

				if (ts.TotalHours >= 1)
					return true;
			}
			catch
			{ }

			return false;
		}
		/// <summary>
		/// Same rule as CanChangePassword, applied to the feedback counter and time.
		/// </summary>
		internal bool CanSubmitFeedback(System.DateTime serverTime)
		{
			try
			{
				if (serverTime == System.DateTime.MinValue)
					return true;

				if (this.DB.SubmitFeedbackCount < 3)
					return true;

				System.TimeSpan ts = serverTime - this.DB.SubmitFeedbackTime;

				if (ts.Days >= 1)
					return true;

				return false;
			}
			catch
			{ }

			return true;
		}

		#endregion
	}
}
