/*
 * Collects fixed string identifiers as internal constants; because they are const fields, their
 * values are compiled directly into every place in this assembly that references them.
 */
namespace MusicManager.Classes
{
    internal class KeyConstants
    {
        internal const string OpenDragDropAcionKey = "ef8123fc-c5c8-4d67-95f5-6f8203153948";
        internal const string SoundRecorderTipsDisplayedKey = "266e6519-49c4-4699-b2a0-f9d47996e67b";
        internal const string CheckSharepodActionKey = "5ab096e7-8284-4ac7-a44e-57b7dcc49e38";


        internal const string ProcessMessengerRegKey = @"ProcMsgRcvd";
        internal const string IPodListViewID = "f12177a4-3501-4bea-8a6f-58642746b8ad";
        internal const string PlayerPicturePanelID = "3cc80cdf-349a-4e38-b949-7cd790d5b35f";
        internal const string RecentlyRecordedTracksCtrlID = "c0b527ea-177b-450d-b197-e0174cf8a003";
        internal const string AllRecordedTracksCtrlID = "bb5a223d-80c5-44d8-b166-cc37f8d457f4";
        /// <summary>
        /// Unlike the other identifiers here, this one is written in braced GUID form.
        /// </summary>
        internal const string SecureFolderCLSID = "{2559a1f2-21d7-11d4-bdaf-00c04f60b9f0}";
    }
}
