using System;
using System.Windows.Forms;
using MusicManager.BackgroundWorkers;
using WMPLib;

namespace MusicManager.Extensions.System.Windows.Forms
{
    internal static class ExtListViewItem
    {
        /// <summary>
        /// Keeps the player's media of the track with its list item.
        /// </summary>
        internal static void SetTrackMedia(this ListViewItem lvi, IWMPMedia media)
        {
            lvi.Tag = media;
        }

        internal static IWMPMedia GetTrackMedia(this ListViewItem lvi)
        {
            return lvi.Tag as IWMPMedia;
        }

        /// <summary>
        /// True when the track's tags were read (its "tags loaded" column says so).
        /// </summary>
        internal static bool IsTagsLoaded(this ListViewItem lvi)
        {
            try
            {
                ListViewItem.ListViewSubItem sub = lvi.SubItems[AuthorizationHelper.GetLabel(471)];
                bool loaded;
                return sub != null && bool.TryParse(sub.Text, out loaded) && loaded;
            }
            catch (Exception ex)
            {
                Logger.LogException("988f13bd-2b93-4f8f-82d4-7c6643c19337", ex);
            }
            return false;
        }

        /// <summary>
        /// A copy of the item that also keeps its sub items' names (ListViewItem.Clone leaves them out).
        /// </summary>
        internal static ListViewItem CloneItem(ListViewItem lvi)
        {
            ListViewItem clone = (ListViewItem)lvi.Clone();
            for (int i = 0; i < lvi.SubItems.Count; i++)
                clone.SubItems[i].Name = lvi.SubItems[i].Name;
            return clone;
        }
    }
}
