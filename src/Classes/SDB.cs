/*
 * Holds everything written to the encrypted settings file: a counter and window-start time for
 * each rate-limited account action, the customer id, user name and stored password, generic
 * settings, favorite stations, list-view column layouts and the dialogs not to show again.
 * SettingsDatabase replaces this object on Load and refills its Settings, Favorites and
 * ColumnInfos lists from its live collections during Save. Between those calls, only the fields it
 * writes directly, such as counters and the password, are current.
 */
namespace MusicManager.Classes
{
	[System.Xml.Serialization.XmlRoot("XRSDB")]
	[System.Xml.Serialization.XmlType("TSDB")]
	public class SDB
	{
		#region XML Serializable Variables

		/// <summary>
		/// Each activity pairs a counter with a window-start time from the dates region below.
		/// SettingsDatabase resets the counter to 1 when a window ends and increments it otherwise.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "CPC")]
		public int ChangePasswordCount = 0;
		[System.Xml.Serialization.XmlElement(ElementName = "RPC")]
		public int RetrievePasswordCount = 0;
		[System.Xml.Serialization.XmlElement(ElementName = "RLC")]
		public int ReLoginCount = 0;
		[System.Xml.Serialization.XmlElement(ElementName = "SFC")]
		public int SubmitFeedbackCount = 0;
		[System.Xml.Serialization.XmlElement(ElementName = "TEX")]
		public bool TrialExpired = false;
		/// <summary>
		/// A value above zero alone makes HasCredentials true.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "CID")]
		public long CustomerId = 0;

		#endregion

		#region XML Serializable Arrays

		/// <summary>
		/// Values are typed object, so only types XmlSerializer can write as object survive a save
		/// and load.
		/// </summary>
		[System.Xml.Serialization.XmlArray("SET")]
		public System.Collections.Generic.List<SettingsDatabase.SettingsSerializableKeyValuePair<string, object>> Settings = new System.Collections.Generic.List<SettingsDatabase.SettingsSerializableKeyValuePair<string, object>>();
		[System.Xml.Serialization.XmlArray("FAV")]
		public System.Collections.Generic.List<SettingsDatabase.FavoritesSerializableKeyValuePair<string, SettingsDatabase.FavoriteRadioStation>> Favorites = new System.Collections.Generic.List<SettingsDatabase.FavoritesSerializableKeyValuePair<string, SettingsDatabase.FavoriteRadioStation>>();
		[System.Xml.Serialization.XmlArray("AOPDS")]
		public System.Collections.Generic.List<SettingsDatabase.ColumnInfo> ColumnInfos = new System.Collections.Generic.List<SettingsDatabase.ColumnInfo>();

		#endregion

		#region XML Serializable Variables - Dates

		/// <summary>
		/// MinValue means no activity recorded yet, and the Update methods then start a first
		/// window.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "CPT")]
		public System.DateTime ChangePasswordTime = System.DateTime.MinValue;
		[System.Xml.Serialization.XmlElement(ElementName = "RPT")]
		public System.DateTime RetrievePasswordTime = System.DateTime.MinValue;
		[System.Xml.Serialization.XmlElement(ElementName = "RLT")]
		public System.DateTime ReLoginTime = System.DateTime.MinValue;
		[System.Xml.Serialization.XmlElement(ElementName = "SFT")]
		public System.DateTime SubmitFeedbackTime = System.DateTime.MinValue;

		#endregion

		#region XML Serializable Variables - Strings

		[System.Xml.Serialization.XmlElement(ElementName = "UN")]
		public string Username = string.Empty;
		/// <summary>
		/// Holds the password encrypted with a key derived from Username, so the two must change
		/// together.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "PW")]
		public string Password = string.Empty;

		#endregion

		#region XML Serializable Variables - Others

		/// <summary>
		/// Not serialized, so every instance, including each one created by Load, gets a fresh
		/// Guid.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public System.Guid LoginGuid = System.Guid.NewGuid();
		/// <summary>
		/// Starts from the application settings. A value present in the loaded file replaces it.
		/// </summary>
		[System.Xml.Serialization.XmlElement(ElementName = "WSU")]
		public string WebServiceUrl = global::MusicManager.Properties.Settings.Default.WebServiceUrl;
		[System.Xml.Serialization.XmlArray("DNSD")]
		public System.Collections.Generic.List<string> DoNotShowDialogs = new System.Collections.Generic.List<string>();

		#endregion

		#region Constructors

		internal SDB()
		{
		}

		#endregion
	}
}
