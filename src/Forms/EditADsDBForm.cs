/*
 * Shows the ad database (MusicManager.AdsDB.pAdsDB) as a filtered list inside a window that
 * temporarily takes the place of the main form. The three radio buttons pick which entries
 * LoadList puts into lvADsDB, and each item carries its state as a Color in Tag. The right-click
 * menu is built from those tags and the selection size. mnuItem_Click dispatches on the clicked
 * item's text and changes or removes entries in AdsDB, then rebuilds the list through LoadList.
 * Load hides the main form and FormClosing shows it again, copying the size and location back.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using MusicManager.Classes;
using MusicManager.Controls;
using MusicManager.BackgroundWorkers;
using IxlaNex.Controls;

namespace MusicManager.Forms
{
    internal partial class EditADsDBForm : ExForm
    {
        /// <summary>
        /// The owning main form, cast from the constructor's parentForm; player, image list, menu
        /// extender and window geometry are all reached through it.
        /// </summary>
        private MusicManager MM;

        /// <summary>
        /// Columns must exist before LoadList runs, because LoadList reads column header texts to
        /// build tooltips. Any exception, including a failed cast of parentForm, is only logged, so
        /// the form can still be created with MM unset.
        /// </summary>
        internal EditADsDBForm(Form parentForm)
            : base(parentForm)
        {
            try
            {
                InitializeComponent();
                MM = (MusicManager)parentForm;
                WindowState = MM.WindowState;
                MinimumSize = MM.MinimumSize;

                InitList();
                LoadList();
            }
            catch (System.Exception ex)
            {
                Logger.LogException("3617f6c5-4ef6-4489-8ff4-4c9ad1ae6eb6", ex);
            }
        }

        /// <summary>
        /// Sets up four visible columns: name, size, station and path. Item cells are later looked
        /// up by sub-item name, not by column position.
        /// </summary>
        private void InitList()
        {
            lvADsDB.View = View.Details;
            lvADsDB.LabelEdit = false;
            lvADsDB.CheckBoxes = false;
            lvADsDB.FullRowSelect = true;
            lvADsDB.Sorting = SortOrder.Ascending;

            lvADsDB.Columns.Add(AuthorizationHelper.GetLabel(474), 380, HorizontalAlignment.Left);
            lvADsDB.Columns.Add(AuthorizationHelper.GetLabel(185), 70, HorizontalAlignment.Center);
            lvADsDB.Columns.Add(AuthorizationHelper.GetLabel(475), 366, HorizontalAlignment.Left);
            lvADsDB.Columns.Add(AuthorizationHelper.GetLabel(476), 366, HorizontalAlignment.Left);

            // Only column 0, the ad name, takes part in the list's search.
            lvADsDB.pSearchableColumnsIndexes = new List<int>() { 0 };
            lvADsDB.SearchStatusChanged += new ExListView.SearchStatusEventHandler(lvADsDB_SearchStatusChanged);

            // Called last, after view options, columns, searchable indexes and the event handler
            // are all in place.
            lvADsDB.Initialize();
        }

        /// <summary>
        /// Rebuilds the whole list from AdsDB using the current radio selection; the rebuild runs
        /// on first load, on every radio switch and after any database change.
        /// </summary>
        private void LoadList()
        {
            List<ListViewItem> oList = new List<ListViewItem>();
            try
            {
                // Any active search filter is dropped and the find button gets its label back, so
                // a rebuilt list always starts unfiltered.
                lvADsDB.RemoveFilter();
                btnFind.Text = AuthorizationHelper.GetLabel(288);
                lvADsDB.ClearItems();
                
                int i = 0;

                // Entries flagged FlipFlop never show. After that exactly one radio filter
                // applies: the excluded view keeps only Exclude, the tracks view keeps only
                // CustomTrack, and the ads view keeps entries with neither flag. An entry with
                // both Exclude and CustomTrack appears in both the excluded and the tracks views.
                foreach (Classes.Ad oAd in MusicManager.AdsDB.pAdsDB.Values)
                {
                    if (oAd.FlipFlop)
                        continue;

                    if (rdbExcludedAds.Checked && !oAd.Exclude)
                        continue;

                    if (rdbTracks.Checked && !oAd.CustomTrack)
                        continue;

                    if (rdbAds.Checked && (oAd.CustomTrack || oAd.Exclude))
                        continue;

                    // The item key and the first cell are both the ad name.
                    ListViewItem oItem = new ListViewItem(oAd.AdName);
                    oItem.Name = oAd.AdName;

                    // The path cell holds label 481 when FilePath is empty, the real path when the
                    // file exists, and label 482 otherwise. Other handlers compare against or open
                    // this text, so it must stay in the sub-item named by label 184.
                    string sPath = String.Empty;
                    if (String.IsNullOrEmpty(oAd.FilePath))
                        sPath = AuthorizationHelper.GetLabel(481);
                    else if (File.Exists(oAd.FilePath))
                        sPath = oAd.FilePath;
                    else
                        sPath = sPath = AuthorizationHelper.GetLabel(482);

                    string sSize = Classes.Helper.GetFileSizeString(oAd.Size);

                    // Tooltip lines go name, station, size, path, taken from columns 0, 2, 1 and
                    // 3. The state line appended below is later swapped in place by mnuItem_Click.
                    oItem.ToolTipText = lvADsDB.Columns[0].Text + ": " + oAd.AdName + Environment.NewLine +
                                        lvADsDB.Columns[2].Text + ": " + oAd.StationName + Environment.NewLine +
                                        lvADsDB.Columns[1].Text + ": " + sSize + Environment.NewLine +
                                        lvADsDB.Columns[3].Text + ": " + sPath + Environment.NewLine;

                    // Tag records the state that the context menu and mnuItem_Click test: Green
                    // for Exclude, Blue for CustomTrack, Red for neither. Exclude is checked
                    // first, so an entry with both flags gets Green.
                    if (oAd.Exclude)
                    {
                        oItem.ToolTipText += AuthorizationHelper.GetLabel(484);
                        oItem.Tag = Color.Green;
                    }
                    else if (oAd.CustomTrack)
                    {
                        oItem.ToolTipText += AuthorizationHelper.GetLabel(485);
                        oItem.Tag = Color.Blue;
                    }
                    else
                    {
                        oItem.ToolTipText += AuthorizationHelper.GetLabel(483);
                        oItem.Tag = Color.Red;
                    }

                    // Sub-items are named with labels so cells can be fetched by name. Size,
                    // station and path fill columns 1 to 3.
                    ListViewItem.ListViewSubItem oSub = new ListViewItem.ListViewSubItem();
                    oSub.Name = AuthorizationHelper.GetLabel(186);
                    oSub.Text = sSize;
                    oItem.SubItems.Add(oSub);

                    oSub = new ListViewItem.ListViewSubItem();
                    oSub.Name = AuthorizationHelper.GetLabel(293);
                    oSub.Text = oAd.StationName;
                    oItem.SubItems.Add(oSub);

                    oSub = new ListViewItem.ListViewSubItem();
                    oSub.Name = AuthorizationHelper.GetLabel(184);
                    oSub.Text = sPath;
                    oItem.SubItems.Add(oSub);

                    // The fifth cell has no column, so it stays hidden. It carries OriginalName,
                    // which mnuItem_Click lowercases to look up the entry in pAdsDB.
                    oSub = new ListViewItem.ListViewSubItem();
                    oSub.Name = AuthorizationHelper.GetLabel(478);
                    oSub.Text = oAd.OriginalName;
                    oItem.SubItems.Add(oSub);

                    oList.Add(oItem);
                    i++;
                }

                // Sorts first, then copies into an array for AddRange. i is reset so that after
                // the copy loop it equals oList.Count; for example, three kept entries leave i at
                // 3 and the label reads "Items: 3".
                ExListView.SortListOfItems(ref oList);

                ListViewItem[] oItems = new ListViewItem[oList.Count];
                i = 0;
                foreach (ListViewItem oItem in oList)
                {
                    oItems[i] = oItem;
                    i++;
                }

                // The sort order is set before the items are added, and the item count shown is
                // the full unfiltered total.
                lvADsDB.SortByColumn(0, SortOrder.Ascending);
                lvADsDB.AddRange(oItems);

                // Info
                lblnfo.Text = "Items: " + i;
            }
            catch (System.Exception ex)
            {
                Logger.LogException("5954cd5a-7fa6-446a-8d65-597d8e77aa50", ex);
            }
        }

        /// <summary>
        /// Paths that do not exist, including the placeholder texts from labels 481 and 482 when no
        /// such file exists, return without launching anything.
        /// </summary>
        private void PlayFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;
                
                MM.pPlayerCtr.LaunchLocalSingleTrackWMP(filePath);
            }
            catch (System.Exception ex)
            {
                Logger.LogException("24241c76-92fb-4457-8638-f21cf2f21cd3", ex);
            }
        }

        /// <summary>
        /// Moves this form onto the main form's size and position and hides the main form, so the
        /// two appear to swap in place.
        /// </summary>
        private void EditADsDBForm_Load(object sender, EventArgs e)
        {
            try
            { 
                Size = MM.Size;
                Location = MM.Location;

                MM.Visible = false;
            }
            catch (System.Exception ex)
            {
                Logger.LogException("7c190824-fe6b-49c5-9d3b-8ea0d99293fa", ex);
            }
        }

        /// <summary>
        /// Tooltips are set once the form is shown, and focus then moves to Close, which is also
        /// the Accept and Cancel button in the designer, so Enter or Esc closes.
        /// </summary>
        private void EditADsDBForm_Shown(object sender, EventArgs e)
        {
            try
            {
                SetToolTips();

                Focus();
                BringToFront();

                btnClose.Focus();
            }
            catch (System.Exception ex)
            {
                Logger.LogException("7a975808-0319-4694-ac64-fd9c42ce665f", ex);
            }
        }

        /// <summary>
        /// Close raises FormClosing, which copies size and location back again and makes the main
        /// form visible.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            { 
                MM.Size = Size;
                
                Close();
            }
            catch (System.Exception ex)
            {
                Logger.LogException("9117f48a-b6fa-4bf0-887e-191fa134a8d2", ex);
            }
        }

        /// <summary>
        /// Opens or closes the list's search control next to the find button; LoadList later resets
        /// the button text.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            try
            {
                lvADsDB.ToggleSearchControl(btnFind);
            }
            catch (System.Exception ex)
            {
                Logger.LogException("8e6151f3-f7b8-4cf0-8dfa-2899db62d152", ex);
            }
        }

        /// <summary>
        /// After a search changes, Items.Count counts only what the filter leaves. For example, 40
        /// loaded items filtered down to 5 show "Items: 5".
        /// </summary>
        private void lvADsDB_SearchStatusChanged(object sender)
        {
            try
            {
                // Info
                lblnfo.Text = "Items: " + lvADsDB.Items.Count;
            }
            catch (System.Exception ex)
            {
                Logger.LogException("4e32f1ab-a38f-4db2-ad51-87ee617a1071", ex);
            }
        }

        /// <summary>
        /// Builds a fresh context menu on each right click that has a selection; left clicks and
        /// empty selections do nothing.
        /// </summary>
        private void lvADsDB_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if ((e.Button != MouseButtons.Right) || (lvADsDB.SelectedItems.Count == 0))
                    return;
                
                ListView.SelectedListViewItemCollection oSelectedItems = lvADsDB.SelectedItems;

                // The image list is rebuilt in a fixed order because SetImageIndex below uses
                // positions: 0 Play, 1 DontAllowToPlay, 2 AllowToPlay, 3 Delete, 4 Locate, 5
                // Customize.
                MM.pImageList.Images.Clear();
                MM.pImageList.Images.Add(Properties.Resources.Play);
                MM.pImageList.Images.Add(Properties.Resources.DontAllowToPlay);
                MM.pImageList.Images.Add(Properties.Resources.AllowToPlay);
                MM.pImageList.Images.Add(Properties.Resources.Delete);
                MM.pImageList.Images.Add(Properties.Resources.Locate);
                MM.pImageList.Images.Add(Properties.Resources.Customize);

                bool EnablePlay = false;

                // The popup handler belongs to the main form; this menu only supplies items.
                ContextMenu oContextMenu = new ContextMenu();
                oContextMenu.Popup += new EventHandler(MM.mnuContextMenu_Popup);

                // This item is used by Play when exactly one row is selected; otherwise it becomes
                // the first enable/disable item.
                MenuItem oMenuItem = new MenuItem();

                // Content
                if (oSelectedItems.Count == 1)
                {
                    // Play and Locate are enabled only if the path cell names an existing file.
                    // With several rows selected, EnablePlay stays false, but neither item is
                    // added then.
                    if (File.Exists(lvADsDB.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(184)].Text))
                        EnablePlay = true;

                    // Play
                    MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                    MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 0);
                    oMenuItem.Text = AuthorizationHelper.GetLabel(156);
                    oMenuItem.Click += new EventHandler(mnuItem_Click);
                    oMenuItem.Enabled = EnablePlay;
                    oContextMenu.MenuItems.Add(oMenuItem);

                    // A fresh item is needed because the Play item is already in the menu.
                    oMenuItem = new MenuItem();
                }

                // Enable/Disable
                bool HasCustomTracks = false;
                // One Blue (custom track) row anywhere in the selection is enough to drop both
                // enable/disable items for a multi-selection.
                foreach (ListViewItem oListViewItem in oSelectedItems)
                {
                    if((Color)oListViewItem.Tag == Color.Blue)
                    {
                        HasCustomTracks = true;
                        break;
                    }
                }

                // With several rows and no custom track, both label 479 and label 480 are offered,
                // since the selection may mix states. Label 479 sets Exclude and label 480 clears
                // it.
                if ((oSelectedItems.Count > 1) && (!HasCustomTracks))
                {
                    MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                    MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 2);
                    oMenuItem.Text = AuthorizationHelper.GetLabel(479);
                    oMenuItem.Click += new EventHandler(mnuItem_Click);
                    oContextMenu.MenuItems.Add(oMenuItem);

                    oMenuItem = new MenuItem();
                    MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                    MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 1);
                    oMenuItem.Text = AuthorizationHelper.GetLabel(480);
                    oMenuItem.Click += new EventHandler(mnuItem_Click);
                    oContextMenu.MenuItems.Add(oMenuItem);
                }
                else if (oSelectedItems.Count == 1)
                {
                    // With one row, only the opposite action is offered: a Green row gets label
                    // 480, a Red row gets label 479, and a Blue row gets neither.
                    if ((Color)oSelectedItems[0].Tag == Color.Green)
                    {
                        MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                        MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 1);
                        oMenuItem.Text = AuthorizationHelper.GetLabel(480);
                        oMenuItem.Click += new EventHandler(mnuItem_Click);
                        oContextMenu.MenuItems.Add(oMenuItem);

                    }
                    else if ((Color)oSelectedItems[0].Tag == Color.Blue)
                    { 
                        // no Enable/Disable if it is custom track...
                    }
                    else
                    {
                        MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                        MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 2);
                        oMenuItem.Text = AuthorizationHelper.GetLabel(479);
                        oMenuItem.Click += new EventHandler(mnuItem_Click);
                        oContextMenu.MenuItems.Add(oMenuItem);
                    }
                }

                // Delete
                oMenuItem = new MenuItem();
                // Delete appears for every selection size, custom tracks included.
                MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 3);
                oMenuItem.Text = AuthorizationHelper.GetLabel(163);
                oMenuItem.Click += new EventHandler(mnuItem_Click);
                oContextMenu.MenuItems.Add(oMenuItem);

                // Locate on disk
                if (oSelectedItems.Count == 1)
                {
                    // Locate needs exactly one row and the same existing-file test as Play.
                    oMenuItem = new MenuItem();
                    MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                    MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 4);
                    oMenuItem.Text = AuthorizationHelper.GetLabel(414);
                    oMenuItem.Click += new EventHandler(mnuItem_Click);
                    oMenuItem.Enabled = EnablePlay;
                    oContextMenu.MenuItems.Add(oMenuItem);
                }

                // Right click menu customization, column customization
                if (MM.pEnableCustomizationForLists)
                {
                    // The customize entry appears only when the main form allows list
                    // customization.
                    oMenuItem = new MenuItem();

                    MM.pMenuExtender32x32.SetExtEnable(oMenuItem, true);
                    MM.pMenuExtender32x32.SetImageIndex(oMenuItem, 5);
                    oMenuItem.Text = AuthorizationHelper.GetLabel(155);
                    oMenuItem.Click += new EventHandler(mnuItem_Click);
                    oContextMenu.MenuItems.Add(oMenuItem);
                }

                // Shown at the click point relative to the list that raised the event.
                oContextMenu.Show((Control)sender, e.Location);
            }
            catch (System.Exception ex)
            {
                Logger.LogException("8644151c-9972-4bb6-a739-c559dba39abb", ex);
            }
        }

        /// <summary>
        /// Works out which menu item was clicked from its text alone, so every branch depends on
        /// labels 414, 156, 480, 479, 163 and 155 having distinct texts. If two matched, the first
        /// branch in this chain would win.
        /// </summary>
        private void mnuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Both sides are lowercased so the text match ignores case.
                String menuText = ((MenuItem)sender).Text.ToLower();

                // Set only by the branches that change AdsDB; the list is rebuilt at the end only
                // in that case.
                bool isDBChanged = false;

                // Locate on disk
                if (menuText == AuthorizationHelper.GetLabel(414).ToLower())
                {
                    // Locate and Play act on SelectedItems[0], which is safe because those items
                    // are added only for a single selection.
                    Helper.LocateOnDisk(lvADsDB.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(184)].Text);
                }

                // Play
                else if (menuText == AuthorizationHelper.GetLabel(156).ToLower())
                {
                    // Play
                    PlayFile(lvADsDB.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(184)].Text);
                }

                // Allow to Play Ads - Unblacklist
                else if (menuText == AuthorizationHelper.GetLabel(480).ToLower())
                {
                    isDBChanged = true;

                    // Clearing Exclude skips custom-track entries, so in a mixed selection only
                    // the other rows change. Tag and tooltip are updated too, although the rebuild
                    // below recreates the items anyway.
                    foreach (ListViewItem oItem in lvADsDB.SelectedItems)
                    {
                        // The lookup key is the hidden original-name cell, lowercased. If no entry
                        // matches that key, the indexer throws and the whole handler stops at the
                        // catch.
                        if (MusicManager.AdsDB.pAdsDB[oItem.SubItems[AuthorizationHelper.GetLabel(478)].Text.ToLower()].CustomTrack)
                            continue;

                        MusicManager.AdsDB.pAdsDB[oItem.SubItems[AuthorizationHelper.GetLabel(478)].Text.ToLower()].Exclude = false;
                        oItem.Tag = Color.Red;
                        // Swaps the appended state line (label 484 to label 483) instead of
                        // rebuilding the tooltip.
                        oItem.ToolTipText = oItem.ToolTipText.Replace(AuthorizationHelper.GetLabel(484), AuthorizationHelper.GetLabel(483));
                    }
                }

                // Dont Allow to Play Ads - Blacklist
                else if (menuText == AuthorizationHelper.GetLabel(479).ToLower())
                {
                    isDBChanged = true;

                    foreach (ListViewItem oItem in lvADsDB.SelectedItems)
                    {
                        if (MusicManager.AdsDB.pAdsDB[oItem.SubItems[AuthorizationHelper.GetLabel(478)].Text.ToLower()].CustomTrack)
                            continue;

                        MusicManager.AdsDB.pAdsDB[oItem.SubItems[AuthorizationHelper.GetLabel(478)].Text.ToLower()].Exclude = true;
                        oItem.ToolTipText = oItem.ToolTipText.Replace(AuthorizationHelper.GetLabel(483), AuthorizationHelper.GetLabel(484));
                        oItem.Tag = Color.Green;
                    }
                }
                
                // Delete
                else if (menuText == AuthorizationHelper.GetLabel(163).ToLower())
                {
                    // Confirm deletion
                    string message = String.Empty;

                    // An extra argument that is "s" for more than one selected row and empty
                    // otherwise is passed to message 430.
                    if (lvADsDB.SelectedItems.Count > 1)
                        message = "s";

                    // Anything but Yes returns before isDBChanged is set, so a cancelled delete
                    // leaves both AdsDB and the list untouched.
                    if (CustomMessageBox.Show(AuthorizationHelper.GetMessage(430, message),
                                       AuthorizationHelper.GetLabel(47),
                                       MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        return;

                    isDBChanged = true;

                    // Rows are removed from AdsDB by original-name text without lowercasing,
                    // unlike the lookups above.
                    foreach (ListViewItem oItem in lvADsDB.SelectedItems)
                    {
                        // Unload player
                        string FilePath = oItem.SubItems[AuthorizationHelper.GetLabel(184)].Text;
                        // Rows whose path cell holds label 481 (no FilePath) skip the player and
                        // memory steps. Other rows first close the player on that path and pass
                        // the path to MemManager; AdsDB.Remove then runs for every row.
                        if (FilePath != AuthorizationHelper.GetLabel(481))
                        {
                            MM.pPlayerCtr.CloseWMP(global::MusicManager.Controls.PlayerCtrl.PlaybackMode.Local, new FileInfo(FilePath));
                            MusicManager.MemManager.AddFile(FilePath);
                        }

                        // Remove from the AdsDB
                        MusicManager.AdsDB.Remove(oItem.SubItems[AuthorizationHelper.GetLabel(478)].Text);
                    }
                }

                // Customize
                else if (menuText == AuthorizationHelper.GetLabel(155).ToLower())
                {
                    lvADsDB.ShowCustomizationForm();
                }

                // Common Tasks
                if (isDBChanged)
                {
                    // The rebuild from AdsDB is bracketed by PrepareDelete and Finish on the list,
                    // and it also refreshes the count label.
                    lvADsDB.PrepareDelete();
                    LoadList();
                    lvADsDB.Finish();
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException("7153a103-59ec-4b6c-8e2a-8ccae21ecbb1", ex);
            }
        }

        /// <summary>
        /// CheckedChanged also fires on the button being unchecked; the Checked guard makes each
        /// switch reload the list once, from the newly selected button. This view also sets its own
        /// header text for column 0.
        /// </summary>
        private void rdbTracks_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rdbTracks.Checked)
                {
                    lvADsDB.Columns[0].Text = AuthorizationHelper.GetLabel(477);
                    LoadList();
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException("82f12545-fc52-42c4-8158-2b5c837f7cd2", ex);
            }
        }

        private void rdbAds_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rdbAds.Checked)
                {
                    lvADsDB.Columns[0].Text = AuthorizationHelper.GetLabel(474);
                    LoadList();
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException("d573e99f-0f3d-4360-b60e-be419818a508", ex);
            }
        }

        private void rdbExcludedAds_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rdbExcludedAds.Checked)
                {
                    lvADsDB.Columns[0].Text = AuthorizationHelper.GetLabel(474);
                    LoadList();
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException("6ec45d43-6d91-403b-b18d-69f00105f96f", ex);
            }
        }

        /// <summary>
        /// A double click with nothing selected throws on SelectedItems[0], and the exception is
        /// only logged.
        /// </summary>
        private void lvADsDB_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                PlayFile(lvADsDB.SelectedItems[0].SubItems[AuthorizationHelper.GetLabel(184)].Text);
            }
            catch (System.Exception ex)
            {
                Logger.LogException("6db1ef41-812b-44d8-b507-882ae2591a7c", ex);
            }
        }

        /// <summary>
        /// Runs on every close path, including Esc and the Close button, so the main form always
        /// comes back visible with this form's final size and position.
        /// </summary>
        private void EditADsDBForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                MM.Size = Size;
                MM.Location = Location;
                MM.Visible = true;
            }
            catch (System.Exception ex)
            {
                Logger.LogException("d5742711-c1e3-4c68-94b3-89fc5915f2ab", ex);
            }
        }

        private void SetToolTips()
        {
            try
            {
                rdbAds.SetToolTip(AuthorizationHelper.GetLabel(678));
                rdbTracks.SetToolTip(AuthorizationHelper.GetLabel(677));
                rdbExcludedAds.SetToolTip(AuthorizationHelper.GetLabel(679));

                btnClose.SetToolTip(AuthorizationHelper.GetLabel(323));

                btnFind.SetToolTip(AuthorizationHelper.GetLabel(406));
            }
            catch (System.Exception ex)
            {
                Logger.LogException("52325bff-75f8-4853-8192-c4bab69eca88", ex);
            }
        }

        /// <summary>
        /// Ctrl+A selects every item currently in the list, filtered or not, and focuses it.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            try
            {
                switch (keyData)
                {
                    // Select All
                    case Keys.Control | Keys.A:
                        lvADsDB.Focus();
                        foreach (ListViewItem lvi in lvADsDB.Items)
                            lvi.Selected = true;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException("e67a6e19-66cc-496d-b15e-4c77070a218f", ex);
            }

            // Every key, Ctrl+A included, still goes to the base handler.
            return base.ProcessDialogKey(keyData);
        }
    }
}
