namespace IxlaNex.Controls
{
    /// <summary>
    /// A control whose value is kept in the settings DB (under pUniqueID) when pSaveSettings is set,
    /// and set back to pDefaultValue on "reset settings" when pCanResetSettings is set.
    /// </summary>
    public interface IExControl : IBaseControl
    {
        #region Properties

        object pValue { get; set; }

        object pDefaultValue { get; set; }

        bool pSaveSettings { get; set; }

        bool pCanResetSettings { get; set; }

        #endregion

        #region Methods

        void LoadSettings();

        void SaveSettings();

        void SaveSettings(object value);

        void ResetSettings();

        object GetSettings(object defaultValue);

        #endregion
    }
}
