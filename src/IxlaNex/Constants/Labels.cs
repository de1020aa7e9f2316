/*
 * Integer ids for the player buttons' tool tips, ten values running from 532 to 541; each is
 * handed to the label lookup, so changing a value changes which stored text that tool tip shows.
 */
namespace IxlaNex.Constants
{
    /// <summary>
    /// Ids of labels in the labels database (LDB.MM), read with AuthorizationHelper.GetLabel.
    /// </summary>
    internal static class Labels
    {
        #region Player Buttons Tool Tips

        internal const int PlayerPlayButtonToolTip = 532;
        internal const int PlayerPauseButtonToolTip = 533;
        internal const int PlayerPreviousButtonToolTip = 534;
        internal const int PlayerNextButtonToolTip = 535;
        internal const int PlayerEnableShuffleButtonToolTip = 536;
        internal const int PlayerDisableShuffleButtonToolTip = 537;
        internal const int PlayerEnableShuffleRadioButtonToolTip = 538;
        internal const int PlayerDisableShuffleRadioButtonToolTip = 539;
        internal const int PlayerSaveButtonToolTip = 540;
        internal const int PlayerThumbDownButtonToolTip = 541;

        #endregion
    }
}
