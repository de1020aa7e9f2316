namespace MusicManager.Properties
{
    /// <summary>
    /// The application settings: the skinning engine's licence strings (encrypted with
    /// Helper.Get128Bytes(MusicManager.ClassName); these are the encryption of an empty string, so no licence is given)
    /// and the account web service's address (the stand-in server on this machine).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        internal static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("pMUCw0GqEu4eE7QvVwsIlQ==")]
        public string SCU
        {
            get { return (string)this["SCU"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("pMUCw0GqEu4eE7QvVwsIlQ==")]
        public string SCC
        {
            get { return (string)this["SCC"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("pMUCw0GqEu4eE7QvVwsIlQ==")]
        public string SCE
        {
            get { return (string)this["SCE"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("pMUCw0GqEu4eE7QvVwsIlQ==")]
        public string SCK
        {
            get { return (string)this["SCK"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1:8765/MMService.asmx")]
        public string WebServiceUrl
        {
            get { return (string)this["WebServiceUrl"]; }
        }
    }
}
