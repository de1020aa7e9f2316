namespace IxlaNex.Controls
{
    /// <summary>
    /// A control whose colours, font, text and background image the user can change through the
    /// "Customize" context menu (the changes are kept in the customization DB under pUniqueID).
    /// </summary>
    public interface ICustomizableControl : IBaseControl
    {
        #region Properties

        string pClassName { get; }

        bool pCustomizable { get; set; }

        bool pEnableContextMenu { set; }

        #endregion

        #region Methods

        void ApplyCustomization();

        void ResetCustomization();

        void ShowCustomizationForm();

        #endregion
    }
}
