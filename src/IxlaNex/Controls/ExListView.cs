/*
 * Extends an editable list view with a full item backup for search and duplicate filtering, saved
 * column widths and order, header sort arrows, drag-to-select with auto-scroll, type-ahead
 * finding, and dragging a file out to an Explorer folder. While a filter is active, AllItems holds
 * the whole set in Text order and Items holds only the visible subset, so the insert, replace,
 * remove and lookup methods work on both. Initialize must run after the settings are loaded,
 * because it sets the Initialized flag that column customization and auto-sizing check. The
 * Prepare methods record the selection before the list is reloaded, and Finish restores it
 * afterwards. A drop onto Explorer goes through a hidden temp file, and a worker thread then
 * searches for the copy that Explorer receives.
 */
namespace IxlaNex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    using MusicManager;
    using MusicManager.Classes;
    using MusicManager.BackgroundWorkers;
    using MusicManager.Extensions.System.IO;

    using SHDocVw;

    /// <summary>
    /// This is the custom list view used in my music manager application.
    /// </summary>
    public class ExListView : ExEditableListView, ICustomizableControl, IBaseControl
    {
        #region VARIABLES

        /// <summary>
        /// Keystrokes that arrive within this many milliseconds of the previous one extend the
        /// type-ahead prefix in FindByFirstLetter, and a longer gap starts a new prefix. For
        /// example, "a" followed by "b" 500 ms later searches for "ab", while "b" pressed 3 seconds
        /// later searches for "b" alone.
        /// </summary>
        private const int MillisecondInterval = 2000;

        /// <summary>
        /// With the custom skin, SetCustomSkinSortArrow places one of these characters on both
        /// sides of the sorted column's header text. HasSortArrow looks for them to tell whether
        /// any header currently shows a sort mark.
        /// </summary>
        internal const string ArrowDown = "↓";
        internal const string ArrowUp = "↑";

        /// <summary>
        /// These window style bits are read back through GetWindowLong with GWL_STYLE to tell
        /// whether the native list currently shows its vertical or horizontal scroll bar.
        /// </summary>
        private const int WS_VSCROLL = 0x00200000;
        private const int WS_HSCROLL = 0x00100000;
        private const int GWL_STYLE = -16;

        /// <summary>
        /// Header item format values. HDI_FORMAT in the mask tells the header messages that fmt is
        /// the field to read or write. The two sort flags make the native header draw an up or a
        /// down arrow on that column.
        /// </summary>
        private const int HDI_FORMAT = 0x0004;
        private const int HDF_SORTUP = 0x0400;
        private const int HDF_SORTDOWN = 0x0200;

        /// <summary>
        /// Message ids that fetch the list view's header window and then read or write the format
        /// of one header item.
        /// </summary>
        private const int LVM_GETHEADER = 0x1000 + 31;
        private const int HDM_GETITEM = 0x1200 + 11;
        private const int HDM_SETITEM = 0x1200 + 12;

        /// <summary>
        /// Provides the identity, tooltip, context menu and customization behaviour that the
        /// interface members forward to. It is created in the constructor, and all of those members
        /// depend on it.
        /// </summary>
        private CustomizableControlWrapper Wrapper;
        /// <summary>
        /// When true, ExListView_ColumnClick ignores header clicks. It is set through
        /// pDisableColumnSortOnClick.
        /// </summary>
        private bool DisableItemSorting;
        /// <summary>
        /// Set by Initialize only after the settings are loaded. Until then
        /// LoadColumnsCustomization, ResetColumnCustomization and both auto-size methods return
        /// without doing anything.
        /// </summary>
        private bool Initialized;
        /// <summary>
        /// Records the vertical scroll bar state seen by the last call to
        /// UpdateAutosizableColumnWidth. The bar's width is therefore taken from or given back to
        /// the auto-size column once per change, not on every call.
        /// </summary>
        private bool ScrollBarVisible;
        /// <summary>
        /// Item count recorded at the last layout pass. ExListView_Layout compares the current
        /// count with it to detect added or removed items, and raises CollectionChanged only when
        /// the two differ.
        /// </summary>
        private int ItemsCount;
        /// <summary>
        /// Size before the latest resize. ExListView_SizeChanged compares it with the current size
        /// to decide whether to reapply customization and refit the auto-size column, then stores
        /// the new size.
        /// </summary>
        private Size OriginalSize;
        /// <summary>
        /// Container that receives the search panel. When it has not been set, the show and hide
        /// methods fall back to Parent.
        /// </summary>
        private Control SearchControlParent;
        /// <summary>
        /// Control that the search panel pushes down and shortens by its own height while the panel
        /// is shown. When it has not been set, this list is used.
        /// </summary>
        private Control ControlToShrinkOnSearch;
        /// <summary>
        /// Sub-item indexes that the search panel is built for. When this is null or empty,
        /// ShowSearchControl returns without showing anything.
        /// </summary>
        private List<int> SearchableColumnsIndexes;
        /// <summary>
        /// True from a left press on empty space or on an unselected item until the next mouse up
        /// or wheel turn. SelectItems acts only while this is set.
        /// </summary>
        private bool StartSelection;
        /// <summary>
        /// True while the pointer is outside the control during a drag-select and the worker thread
        /// keeps extending the selection. Mouse enter, leave and up reset it, and that ends the
        /// worker's loop.
        /// </summary>
        private bool StartScroll;
        /// <summary>
        /// Pointer position where the drag-select began. Its vertical difference from EndPoint
        /// decides which way the auto-scroll runs.
        /// </summary>
        private Point StartPoint;
        /// <summary>
        /// Last pointer position seen by SelectItems. It serves as the reference for the
        /// anti-jitter distance test on the next move.
        /// </summary>
        private Point EndPoint;
        /// <summary>
        /// Data object of the drag to Explorer that is in progress. It is set by DoDropToExplorer
        /// and cleared at the end of FindDroppedFile, or when OnQueryContinueDrag fails.
        /// </summary>
        private DataObject DropToExplorerData;
        /// <summary>
        /// The search panel that was added most recently. It is used only to check whether the
        /// panel is already in the parent and to remove it from there.
        /// </summary>
        private ListViewSearchCtrl FindTracksControl;
        /// <summary>
        /// Stored value of the hidden AllowDrop property. It is copied to the base control once the
        /// handle exists. OnMouseDown also reads it, and true turns drag-to-select off.
        /// </summary>
        private bool AllowDragDrop;

        /// <summary>
        /// Index of the first selected item, recorded by PrepareDelete and consumed by
        /// FinishDelete. Each Prepare method that finds a selection clears the other two bookmarks,
        /// so only one restore applies.
        /// </summary>
        private int? SelectedItemIndex = null;
        /// <summary>
        /// New item name recorded by PrepareRename. FinishRename uses it to select the renamed item
        /// and then clears it.
        /// </summary>
        private string RenamedItemName = string.Empty;
        /// <summary>
        /// Name of the selected item recorded by PrepareSearch. FinishSearch uses it to reselect
        /// that item and then clears it.
        /// </summary>
        private string SelectedItemName = string.Empty;
        /// <summary>
        /// Column that absorbs the spare or missing width. While it is null, all auto-sizing is
        /// skipped.
        /// </summary>
        private int? AutoResizeColumnIndex = null;
        /// <summary>
        /// Drag-select anchor item and the previous direction of movement. All three stay null
        /// until the pointer first hits an item after the mouse press.
        /// </summary>
        private int? FirstSelectedIndex = null;
        private int? LastSelectedIndex = null;
        private bool? GoingUp = null;
        /// <summary>
        /// Path of the hidden temp file being dragged out of the list.
        /// </summary>
        private string DropFilePath = string.Empty;
        /// <summary>
        /// Folder of the Explorer window under the drop point, or the desktop folder when no
        /// Explorer window is found there.
        /// </summary>
        private string FoundWindowAddress = string.Empty;
        /// <summary>
        /// Folder in which the copy of the temp file was actually found, either the drop folder
        /// itself or one of its direct subfolders.
        /// </summary>
        private string ExplorerTargetFolder = string.Empty;
        /// <summary>
        /// Full item set, kept in Text order while a filter is active. When it is empty there is no
        /// backup, and lookups use Items instead.
        /// </summary>
        private ListViewItemKeyedCollection AllItems = new ListViewItemKeyedCollection();
        /// <summary>
        /// Maps a sub-item index to a required substring. An item passes only when every entry
        /// matches.
        /// </summary>
        private Dictionary<int, string> SearchFilter = new Dictionary<int, string>();
        /// <summary>
        /// Sub-item indexes whose texts must all be equal, ignoring case, for two neighbouring
        /// items to count as duplicates. The constructor adds only column 0.
        /// </summary>
        private List<int> DuplicatesFilter = new List<int>();
        /// <summary>
        /// Time and accumulated prefix of the last type-ahead keystroke. FindByFirstLetter updates
        /// both on every key it handles.
        /// </summary>
        private DateTime LastProcessTime = DateTime.MinValue;
        private string LastProcessedKeys = string.Empty;
        /// <summary>
        /// Which filter Items currently shows. ToggleSearchControl and FindDuplicates branch on it.
        /// Because None is the last member of the enum, it is set explicitly here.
        /// </summary>
        private FilterState CurrentFilterState = FilterState.None;
        /// <summary>
        /// Sort order applied when a header other than the current sort column is clicked.
        /// </summary>
        private SortOrder FirstTimeSortOrder = SortOrder.Ascending;

        #endregion

        #region WIN32

        /// <summary>
        /// Reads the window style bits that the scroll bar properties test.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
        private static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        /// <summary>
        /// Used only to fetch the handle of the list view's header window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The same SendMessage entry point, but with the structure passed by reference. The header
        /// fills in fmt on a get message and reads it back on a set message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageLVCOLUMN(IntPtr hWnd, int Msg, IntPtr wParam, ref LVCOLUMN lPLVCOLUMN);

        #endregion

        #region EVENTS
        
        #region EVENT : DELEGATES

        /// <summary>
        /// Lets the auto-scroll worker run SelectAndScrollItem on the UI thread through Invoke.
        /// </summary>
        private delegate void SelectItemDelegate(int index);

        #endregion

        #region EVENT : FIELDS

        /// <summary>
        /// Assigned in Initialize, so auto-scroll selection works only after Initialize has run.
        /// </summary>
        private event SelectItemDelegate SelectItemDel;

        #endregion

        #region EVENT : CollectionChanged

        public delegate void CollectionChangedEventHandler(object sender);

        /// <summary>
        /// Raised by AddRange and ClearItems once the handle exists, and by the layout handler
        /// whenever the item count has changed since the last layout.
        /// </summary>
        public event CollectionChangedEventHandler CollectionChanged;

        #endregion

        #region EVENT : SearchStatusChanged

        public delegate void SearchStatusEventHandler(object sender);

        /// <summary>
        /// Raised after a search filter is applied, after a filter removal that restores items, and
        /// after every FindDuplicates call, whether or not duplicates were found.
        /// </summary>
        public event SearchStatusEventHandler SearchStatusChanged;

        #endregion

        #region EVENT : FileDropToExplorer

        public delegate void FileDropToExplorerHandler(DataObject dropData, string destinationFolder);

        /// <summary>
        /// Raised from FindDroppedFile on a thread-pool thread. It receives the dragged data and
        /// the folder where the temp copy was found.
        /// </summary>
        public event FileDropToExplorerHandler FileDropToExplorer;

        #endregion
        #endregion

        #region (IN)ACTIVE PUBLIC PROPERTY/METHOD

        /// <summary>
        /// The identity members forward to Wrapper. pUniqueID is also the key under which this
        /// list's column settings are stored in MusicManager.Settings.pColumnInfos.
        /// </summary>
        public string pID
        {
            get
            {
                return this.Wrapper.pID;
            }

            set
            {
                this.Wrapper.pID = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)]
        public string pUniqueID
        {
            get
            {
                return this.Wrapper.pUniqueID;
            }
        }
        
        [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)]
        public Form pParentForm
        {
            get
            {
                return this.Wrapper.pParentForm;
            }
        }

        public string pClassName
        {
            get
            {
                return "List View";
            }
        }

        public bool pCustomizable
        {
            get
            {
                return this.Wrapper.pCustomizable;
            }

            set
            {
                this.Wrapper.pCustomizable = value;
            }
        }

        public bool pEnableContextMenu
        {
            set
            {
                this.Wrapper.pEnableContextMenu = value;
            }
        }

        public string pTooltipID { get; set; }

        /// <summary>
        /// Setting Enabled repaints the control immediately, so the new state shows at once.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                base.Enabled = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Hides the base AllowDrop and only stores the value. ExListView_HandleCreated copies it
        /// to the native control, so the base control sees the value that is set before its handle
        /// is created.
        /// </summary>
        public new bool AllowDrop
        {
            get
            {
                return this.AllowDragDrop;
            }

            set
            {
                this.AllowDragDrop = value;
            }
        }
        
        /// <summary>
        /// True stops header clicks from changing the sort.
        /// </summary>
        internal bool pDisableColumnSortOnClick
        {
            set
            {
                this.DisableItemSorting = value;
            }
        }

        /// <summary>
        /// Typed view of ListViewItemSorter. The cast throws if a comparer of another type has been
        /// assigned.
        /// </summary>
        internal ListViewItemSorter pListViewItemSorter
        {
            get
            {
                if (this.ListViewItemSorter == null)
                {
                    return null;
                }

                return ((ListViewItemSorter)this.ListViewItemSorter);
            }

            set
            {
                this.ListViewItemSorter = value;
            }
        }

        /// <summary>
        /// Repaints before the style bits are read, so every read costs a refresh.
        /// AdjustAutosizableColumn reads this inside a loop.
        /// </summary>
        internal bool pHorizontalScrollBarVisible
        {
            get
            {
                this.Refresh();
                return (GetWindowLong(this.Handle, GWL_STYLE) & WS_HSCROLL) != 0;
            }
        }

        /// <summary>
        /// Repaints the control, then tests the WS_VSCROLL style bit. UpdateAutosizableColumnWidth
        /// reads it when a scroll bar may have appeared or gone.
        /// </summary>
        internal bool pVerticalScrollBarVisible
        {
            get
            {
                this.Refresh();
                return (GetWindowLong(this.Handle, GWL_STYLE) & WS_VSCROLL) != 0;
            }
        }

        /// <summary>
        /// Also records the current item count and size, so the next layout and resize events are
        /// compared with the state at the moment the column was chosen.
        /// </summary>
        internal int pAutoResizeColumnIndex
        {
            set
            {
                this.AutoResizeColumnIndex = value;
                this.ItemsCount = this.Items.Count;
                this.OriginalSize = this.Size;
            }
        }

        internal FilterState pFilterState
        {
            get
            {
                return this.CurrentFilterState;
            }
        }

        internal Control pControlToShrinkOnSearch
        {
            set
            {
                this.ControlToShrinkOnSearch = value;
            }
        }

        internal Control pSearchControlParent
        {
            set
            {
                this.SearchControlParent = value;
            }
        }

        /// <summary>
        /// True while a drag-select, or the auto-scroll that continues it, is running.
        /// </summary>
        internal bool pSelectionInProcess
        {
            get
            {
                return this.StartSelection || this.StartScroll;
            }
        }

        internal List<int> pSearchableColumnsIndexes
        {
            set
            {
                this.SearchableColumnsIndexes = value;
            }
        }

        /// <summary>
        /// Gives callers the backup set itself, so changes they make show up in later filtering.
        /// </summary>
        internal ListViewItemKeyedCollection pAllItems
        {
            get
            {
                return this.AllItems;
            }
        }

        /// <summary>
        /// Returns the full count regardless of filtering: the size of AllItems when a backup
        /// exists, otherwise the number of visible items.
        /// </summary>
        internal int pItemsCount
        {
            get
            {
                if (this.AllItems.Count == 0)
                {
                    return this.Items.Count;
                }

                return this.AllItems.Count;
            }
        }

        /// <summary>
        /// True only for an ascending sort on column 0. Any assignment, true or false, creates a
        /// sorter if needed and resets it to that state, without sorting the items again.
        /// </summary>
        internal bool pDefaultSort
        {
            get
            {
                return this.pListViewItemSorter != null
                       && this.pListViewItemSorter.pSortColumn == 0
                       && this.pListViewItemSorter.pOrder == SortOrder.Ascending;
            }

            set
            {
                if (this.pListViewItemSorter == null)
                {
                    this.pListViewItemSorter = new ListViewItemSorter();
                }

                this.pListViewItemSorter.pSortColumn = 0;
                this.pListViewItemSorter.pOrder = SortOrder.Ascending;
            }
        }

        /// <summary>
        /// Mirrors the sorter's pDisableSort flag. When it is true, AddRange and ClearItems leave
        /// the sort arrow in place. The setter first creates an ascending sorter on column 0 if
        /// none exists.
        /// </summary>
        internal bool pUseCustomSort
        {
            get
            {
                if (this.pListViewItemSorter == null)
                {
                    return false;
                }
                return this.pListViewItemSorter.pDisableSort;
            }
            
            set 
            {
                if (this.pListViewItemSorter == null)
                {
                    this.pListViewItemSorter = new ListViewItemSorter();
                    this.pListViewItemSorter.pSortColumn = 0;
                    this.pListViewItemSorter.pOrder = SortOrder.Ascending;
                }
                
                this.pListViewItemSorter.pDisableSort = value;
            }
        }

        /// <summary>
        /// Order used for the first click on a header other than the current sort column. Later
        /// clicks on the same column toggle it.
        /// </summary>
        internal SortOrder pFirstTimeSortOrder
        {
            get
            {
                return this.FirstTimeSortOrder;
            }
            
            set
            {
                this.FirstTimeSortOrder = value;
            }
        }

        /// <summary>
        /// Maps a column name to its display position. PreSetDefaultColumnDisplayIndexes applies it
        /// and then fills it in for every column. ResetDisplayIndex falls back on it during a
        /// reset.
        /// </summary>
        internal Dictionary<string, int> pDefaultColumnDisplayIndexes { get; set; }

        #endregion

        #region ALL CONSTRUCTORS

        /// <summary>
        /// Installs a new ListViewItemSorter so the sort members always find one. Wrapper is
        /// created before pEnableContextMenu is set, because that property forwards to it.
        /// </summary>
        public ExListView()
        {
            try
            {
                this.HandleCreated += new EventHandler(ExListView_HandleCreated);
                
                this.ListViewItemSorter = new ListViewItemSorter();
                this.Wrapper = new CustomizableControlWrapper(this);
                this.pEnableContextMenu = false;

                this.DuplicatesFilter.Add(0 /*Index of the column*/);
            }
            catch (Exception ex)
            {
                Logger.LogException("a8745393-357b-4a49-af25-307055396d57", ex);
            }
        }

        #endregion

        #region INTERNAL PROCEDURE

        /// <summary>
        /// Does nothing until the settings are loaded, so it can be called again once they are.
        /// </summary>
        internal void Initialize()
        {
            try
            {
                if (!MusicManager.Settings.pLoaded)
                {
                    Logger.LogMessage("8f95f155-87d2-485c-a53c-db31c6f01b48");
                    return;
                }

                this.Initialized = true;
                // The order matters. Columns are first named after their header text so the
                // settings keys exist. Then the default positions are applied, a settings entry is
                // created if one is missing, and the original widths are recorded. Only after that
                // are the saved widths and positions restored.
                this.SetColumnNames();
                this.PreSetDefaultColumnDisplayIndexes();
                this.InitializeColumnsCustomization();
                this.PreSetOriginalColumnValues();
                this.LoadColumnsCustomization();

                // The event handlers attached here run only after this point, so resize, layout
                // and column clicks have no custom behaviour before Initialize succeeds.
                this.SelectItemDel = new SelectItemDelegate(this.SelectAndScrollItem);
                
                this.SizeChanged += new EventHandler(ExListView_SizeChanged);
                this.VisibleChanged += new EventHandler(ExListView_VisibleChanged);
                this.Layout += new LayoutEventHandler(ExListView_Layout);
                this.ColumnClick += new ColumnClickEventHandler(ExListView_ColumnClick);
                this.MouseLeave += new EventHandler(ExListView_MouseLeave);
                this.AllowColumnReorder = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("9de58dd8-cc85-40b7-bcde-2ac0937118ed", ex);
            }
        }

        /// <summary>
        /// Copies the saved width and display position onto each column, looked up by the column's
        /// Name, then refits the auto-size column to the restored widths.
        /// </summary>
        internal void LoadColumnsCustomization()
        {
            try
            {
                if (!this.Initialized || !MusicManager.Settings.pLoaded)
                {
                    return;
                }
                
                this.EnsureColumnsCustomziationIsInitialized();

                var columnInfos = MusicManager.Settings.pColumnInfos[this.pUniqueID];

                for (int i = 0; i < this.Columns.Count; i++)
                {
                    string key = this.Columns[i].Name;
                    this.Columns[i].Width = columnInfos[key].Width;
                    this.Columns[i].DisplayIndex = columnInfos[key].DisplayIndex;
                }

                this.AdjustAutosizableColumn();                                
            }
            catch (Exception ex)
            {
                Logger.LogException("0f951993-3683-4498-912f-ddcc18a478a2", ex);
            }
        }

        /// <summary>
        /// Runs on every mouse leave. Each entry is read, updated and stored back under the same
        /// key, and the whole entry is assigned back to the settings, so the change persists
        /// whether ColumnInfo is a value type or a reference type.
        /// </summary>
        internal void SaveColumnCustomization()
        {
            try
            {
                if (!MusicManager.Settings.pLoaded)
                {
                    return;
                }

                this.EnsureColumnsCustomziationIsInitialized();

                var columnInfos = MusicManager.Settings.pColumnInfos[this.pUniqueID];

                for (int i = 0; i < this.Columns.Count; i++)
                {
                    SettingsDatabase.ColumnInfo ci = columnInfos[this.Columns[i].Name];
                    ci.Width = this.Columns[i].Width;
                    ci.DisplayIndex = this.Columns[i].DisplayIndex;

                    columnInfos[this.Columns[i].Name] = ci;
                }

                MusicManager.Settings.pColumnInfos[this.pUniqueID] = columnInfos;
            }
            catch (Exception ex)
            {
                Logger.LogException("023f9cb4-3a3d-4fdc-8ad5-605149bbeb18", ex);
            }
        }

        /// <summary>
        /// Restores each saved column to its default position and original width, writes the result
        /// back to the settings, then reloads it onto the columns.
        /// </summary>
        internal void ResetColumnCustomization()
        {
            try
            {
                if (!this.Initialized || !MusicManager.Settings.pLoaded)
                {
                    return;
                }

                var original = this.pDefaultColumnDisplayIndexes;

                this.EnsureColumnsCustomziationIsInitialized();

                var columnInfos = MusicManager.Settings.pColumnInfos[this.pUniqueID];

                // The keys are copied into a separate list first, because assigning
                // columnInfos[key] while enumerating its Keys would change the collection during
                // the enumeration.
                List<string> keys = new List<string>();

                foreach (string key in columnInfos.Keys)
                {
                    keys.Add(key);
                }

                foreach (string key in keys)
                {
                    SettingsDatabase.ColumnInfo ci = columnInfos[key];
                    this.ResetDisplayIndex(key, ref ci);
                    columnInfos[key] = ci;
                }

                MusicManager.Settings.pColumnInfos[this.pUniqueID] = columnInfos;

                this.LoadColumnsCustomization();
            }
            catch(Exception ex)
            {
                Logger.LogException("b13b9e3a-429e-42f9-8105-baa7d259c323", ex);
            }
        }

        /// <summary>
        /// Without a filter, this relabels the button and opens the search panel. With the search
        /// filter or the duplicates filter active, it restores the button's text and tooltip and
        /// removes the filter.
        /// </summary>
        internal void ToggleSearchControl(ExButton btn)
        {
            try
            {
                if (this.SearchControlParent == null)
                {
                    this.SearchControlParent = this.Parent;
                }                

                if (this.CurrentFilterState == FilterState.None)
                {
                    btn.Text = AuthorizationHelper.GetLabel(500);
                    btn.SetToolTip(AuthorizationHelper.GetLabel(675));
                    this.ShowSearchControl();
                }
                else if (this.CurrentFilterState == FilterState.Search || 
                         this.CurrentFilterState == FilterState.Duplicates)
                {
                    btn.RestoreCustomText(AuthorizationHelper.GetLabel(288));
                    btn.SetToolTip(AuthorizationHelper.GetLabel(406));
                    this.RemoveFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("ebde6dba-afd6-4052-b6d9-1ebb7381e04b", ex);
            }
        }

        /// <summary>
        /// The state is reset to None first. AllItems is cleared only after RemoveSearchFilter has
        /// copied it back into Items, because that method reads from it.
        /// </summary>
        internal void RemoveFilter()
        {
            try
            {
                this.CurrentFilterState = FilterState.None;
                this.HideSearchControl();
                this.RemoveSearchFilter();
                this.AllItems.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("5240dc44-3aab-447b-a191-b03daafed746", ex);
            }
        }

        /// <summary>
        /// Rebuilds Items from AllItems, so a backup must already exist; ShowSearchControl makes
        /// one. The dictionary is stored by reference. When nothing matches, the list is left
        /// empty, and SearchStatusChanged still fires from the finally block.
        /// </summary>
        internal void ApplySearchFilter(Dictionary<int, string> searchFilter)
        {
            try
            {
                this.SelectedItems.Clear();
                this.Items.Clear();

                this.SearchFilter = searchFilter;

                List<ListViewItem> filteredItems = new List<ListViewItem>();

                foreach (ListViewItem lvi in this.AllItems)
                {
                    if (this.ItemMatchesCriteria(lvi))
                    {
                        filteredItems.Add(lvi);
                    }
                }

                if (filteredItems.Count == 0)
                {
                    return;
                }

                // AddRange takes an array, so the matches are copied into one and added in a
                // single call.
                ListViewItem[] filteredItemsArray = new ListViewItem[filteredItems.Count];

                for (int i = 0; i < filteredItems.Count; i++)
                {
                    filteredItemsArray[i] = filteredItems[i];
                }

                this.Items.AddRange(filteredItemsArray);
            }
            catch (Exception ex)
            {
                Logger.LogException("94f35eac-c139-4120-b781-28339abcca5e", ex);
            }
            finally
            {
                if (this.SearchStatusChanged != null)
                {
                    this.SearchStatusChanged(this);
                }
            }
        }

        /// <summary>
        /// Skips the work when Items already holds every backed-up item, or when no backup exists.
        /// Otherwise it puts the whole Text-ordered backup back into view. AllItems stays filled,
        /// and RemoveFilter clears it afterwards.
        /// </summary>
        internal void RemoveSearchFilter()
        {
            try
            {
                if (this.Items.Count == this.AllItems.Count || this.AllItems.Count == 0)
                {
                    return;
                }

                this.SearchFilter.Clear();
                this.Items.Clear();

                ObjectComparer<ListViewItem> comparer = new ObjectComparer<ListViewItem>("Text");
                
                ListViewItem[] tmp = new ListViewItem[this.AllItems.Count];
                this.AllItems.CopyTo(tmp, 0);

                this.Items.AddRange(tmp);
                
                if (this.SearchStatusChanged != null)
                {
                    this.SearchStatusChanged(this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6d6e4a5a-c248-4efa-b4cd-83d7920ed728", ex);
            }
        }

        /// <summary>
        /// Returns true only when duplicates were found and are now shown. It returns false at once
        /// if duplicates are already shown. A backup is taken only when no filter is active or none
        /// exists, so a call during a search compares the full backup and not just the matches.
        /// </summary>
        internal bool FindDuplicates(string message)
        {
            try
            {
                if (this.CurrentFilterState == FilterState.Duplicates)
                {
                    return false;
                }

                if (this.CurrentFilterState == FilterState.None || this.AllItems.Count == 0)
                {
                    this.BackUpItems();
                }

                List<ListViewItem> duplicates = new List<ListViewItem>();

                // Only neighbouring items are compared, which is enough because AllItems is kept
                // in Text order and the default filter compares column 0. For example, with texts
                // x, y, y, y, the first y pair adds both items and the second pair adds only the
                // last y, because the middle one is already in the list.
                for (int i = 0; i < this.AllItems.Count; i++)
                {
                    // The last item has no right-hand neighbour, so the loop stops there.
                    if (i + 1 >= this.AllItems.Count)
                    {
                        break;
                    }

                    if (this.IsDuplicate(this.AllItems[i], this.AllItems[i + 1]))
                    {
                        if (!duplicates.Contains(this.AllItems[i]))
                        {
                            duplicates.Add(this.AllItems[i]);
                        }

                        duplicates.Add(this.AllItems[i + 1]);
                    }
                }

                if (duplicates.Count == 0)
                {
                    // A backup made just for this check is dropped again. A backup that belongs to
                    // an active search is left untouched.
                    if (this.CurrentFilterState == FilterState.None)
                    {
                        this.AllItems.Clear();
                    }

                    CustomMessageBox.Show(message, AuthorizationHelper.GetLabel(95), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                this.CurrentFilterState = FilterState.Duplicates;
                this.HideSearchControl();
                this.SelectedItems.Clear();
                this.Items.Clear();

                ListViewItem[] duplicates2 = new ListViewItem[duplicates.Count];
                for(int i = 0; i < duplicates.Count; i++)
                {
                    duplicates2[i] = duplicates[i];
                }

                this.Items.AddRange(duplicates2);
                // SortByColumn returns without sorting when the sorter is already ascending on
                // column 0.
                this.SortByColumn(0 /*column index*/, SortOrder.Ascending);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("dc30d4e6-d01a-4e96-a0f3-4457a7fea72e", ex);
            }
            finally
            {
                if (this.SearchStatusChanged != null)
                {
                    this.SearchStatusChanged(this);
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts the list in place by each item's Text, using the same ObjectComparer that the
        /// backup uses.
        /// </summary>
        internal static void SortListOfItems(ref List<ListViewItem> items)
        {
            items.Sort(new ObjectComparer<ListViewItem>("Text"));
        }

        /// <summary>
        /// When a backup exists, AllItems is searched so hidden items are found too. Its keys
        /// ignore case in the current culture. Returns null when no item has the name.
        /// </summary>
        internal ListViewItem GetItemByName(string name)
        {
            try
            {
                if (this.AllItems.Count > 0)
                {
                    if(this.AllItems.Contains(name))
                    {
                        return this.AllItems[name];
                    }

                    return null;
                }
                
                if(this.Items.ContainsKey(name))
                {
                    return this.Items[name];
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a9f309cb-ac12-4b87-8244-2dd9d225f032", ex);
            }

            return null;
        }

        /// <summary>
        /// Matches Name by prefix, ignoring case in the current culture, and returns the items in
        /// collection order. The result is empty when nothing matches or when the lookup fails.
        /// </summary>
        internal List<ListViewItem> GetItemsByNameLikeSearch(string name)
        {
            List<ListViewItem> items = new List<ListViewItem>();

            try
            {
                if (this.AllItems.Count > 0)
                {
                    foreach(ListViewItem lvi in this.AllItems)
                    {
                        if(lvi.Name.StartsWith(name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            items.Add(lvi);
                        }
                    }
                }
                else
                {
                    foreach (ListViewItem lvi in this.Items)
                    {
                        if (lvi.Name.StartsWith(name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            items.Add(lvi);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("69346b9e-2d06-4c16-aeb2-0106f28bf6fd", ex);
            }

            return items;
        }

        /// <summary>
        /// Keeps Text order with a linear scan. The new item goes before the first item whose Text
        /// compares greater, so equal texts end up after the existing ones. For example, "b"
        /// inserted into a, b, c lands at index 2. Returns the position in AllItems when a backup
        /// exists, otherwise the position in Items. It stays 0 after a failure.
        /// </summary>
        internal int InsertItem(ListViewItem lvi)
        {
            int index = 0;

            try
            {
                string item = lvi.Text;
                string compareValue = string.Empty;

                // The list is sorted ascending on column 0 first, so Items is in the same order
                // that the scan below assumes.
                this.SortByColumn(0 /*by column index 0, which is the text column*/,
                                  SortOrder.Ascending);
                
                if (this.AllItems.Count > 0)
                {
                    foreach (ListViewItem itm in this.AllItems)
                    {
                        compareValue = itm.Text;

                        //If the value in the collection is greater than the item
                        //to be inserted, the insert the new item.
                        if (compareValue.CompareTo(item) > 0)
                        {
                            break;
                        }

                        index++;
                    }

                    // Insert adds the item under its Name as key, so a Name that is already in
                    // AllItems throws, and the exception is logged.
                    this.AllItems.Insert(index, lvi);

                    // The item is added to the visible list only when it passes the current search
                    // filter. A second scan then finds its place among the visible items.
                    if (this.ItemMatchesCriteria(lvi))
                    {
                        int index2 = 0;
                        foreach (ListViewItem itm in this.Items)
                        {
                            compareValue = itm.Text;

                            //If the value in the collection is greater than the item
                            //to be inserted, the insert the new item.
                            if (compareValue.CompareTo(item) > 0)
                            {
                                break;
                            }

                            index2++;
                        }

                        this.Items.Insert(index2, lvi);
                    }
                }
                else
                {
                    foreach (ListViewItem itm in this.Items)
                    {
                        compareValue = itm.Text;

                        //If the value in the collection is greater than the item
                        //to be inserted, the insert the new item.
                        if (compareValue.CompareTo(item) > 0)
                        {
                            break;
                        }

                        index++;
                    }

                    this.Items.Insert(index, lvi);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("2e8e91a3-48a8-40c1-b336-613827acf45f", ex);
            }

            return index;
        }

        /// <summary>
        /// Keeps the old item's position in both lists. If the name is in neither list, nothing
        /// changes. In AllItems the new item is keyed by its own Name, which may differ from name.
        /// </summary>
        internal void ReplaceItem(ListViewItem newItem, string name)
        {
            try
            {
                int index = 0;

                if (this.AllItems.Contains(name))
                {
                    index = this.AllItems.IndexOf(this.AllItems[name]);
                    this.AllItems.Remove(name);
                    this.AllItems.Insert(index, newItem);
                }

                if (this.Items.ContainsKey(name))
                {
                    index = this.Items[name].Index;
                    this.Items[index] = newItem;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("bd5c2388-1d68-4f85-bfe4-9e8ccc3bb152", ex);
            }
        }

        /// <summary>
        /// Removes the item from both the visible list and the backup, so removing a filter later
        /// does not bring it back.
        /// </summary>
        internal void RemoveItem(ListViewItem lvi)
        {
            try
            {
                if (this.Items.Contains(lvi))
                {
                    this.Items.Remove(lvi);
                }

                if (this.AllItems.Contains(lvi))
                {
                    this.AllItems.Remove(lvi);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("0cd06a75-e313-4c0b-9f70-b8ec3901525f", ex);
            }
        }

        /// <summary>
        /// Same as the item overload, but matches by key. Both lookups ignore case.
        /// </summary>
        internal void RemoveItem(string name)
        {
            try
            {
                if (this.Items.ContainsKey(name))
                {
                    this.Items.RemoveByKey(name);
                }

                if (this.AllItems.Contains(name))
                {
                    this.AllItems.Remove(name);
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("74e126a8-02d5-4bf5-9710-3fb37817937e", ex);
            }
        }

        /// <summary>
        /// Ignores an index past the last column. When the sorter already has the requested column
        /// and order, it skips the sort, so callers can call it freely. Otherwise it updates the
        /// sorter and calls Sort, which also updates the header arrow.
        /// </summary>
        internal void SortByColumn(int columnIndex, SortOrder order)
        {
            try
            {
                if (this.pListViewItemSorter == null || this.Columns.Count <= columnIndex)
                {
                    return;
                }

                if (this.pListViewItemSorter.pOrder == order && this.pListViewItemSorter.pSortColumn == columnIndex)
                {
                    return;
                }

                this.pListViewItemSorter.pOrder = order;
                this.pListViewItemSorter.pSortColumn = columnIndex;
                this.Sort();
            }
            catch (Exception ex)
            {
                Logger.LogException("5069e5c0-d280-437d-af92-65fbe9e287ab", ex);
            }
        }

        /// <summary>
        /// Records the first selected index before a delete, so FinishDelete can select whichever
        /// item moves into that position. With no items or no selection, only this bookmark is
        /// cleared.
        /// </summary>
        internal void PrepareDelete()
        {
            try
            {
                if (this.Items.Count == 0)
                {
                    this.SelectedItemIndex = null;
                    return;
                }

                if (this.SelectedIndices.Count > 0)
                {
                    this.SelectedItemIndex = this.SelectedIndices[0];
                }
                else
                {
                    this.SelectedItemIndex = null;
                    return;
                }

                this.RenamedItemName = this.SelectedItemName = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogException("0f198be6-a696-47b8-970f-f887c456cabe", ex);
            }
        }

        /// <summary>
        /// Stores the new name only when an item is selected. FinishRename later finds the item by
        /// the ending of its text.
        /// </summary>
        internal void PrepareRename(string newItemName)
        {
            try
            {
                if (this.Items.Count == 0)
                {
                    this.RenamedItemName = string.Empty;
                    return;
                }

                if (this.SelectedIndices.Count > 0)
                {
                    this.RenamedItemName = newItemName;
                }
                else
                {
                    this.RenamedItemName = string.Empty;
                    return;
                }

                this.SelectedItemIndex = null;
                this.SelectedItemName = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogException("458197b6-eb00-4064-b6a5-194c49624d3f", ex);
            }
        }

        /// <summary>
        /// Stores the Name of the first selected item, so FinishSearch can reselect it if it is
        /// still shown after the reload.
        /// </summary>
        internal void PrepareSearch()
        {
            try
            {
                if (this.Items.Count == 0)
                {
                    this.SelectedItemName = string.Empty;
                    return;
                }

                if (this.SelectedIndices.Count > 0)
                {
                    this.SelectedItemName = this.SelectedItems[0].Name;
                }
                else
                {
                    this.SelectedItemName = string.Empty;
                    return;
                }

                this.SelectedItemIndex = null;
                this.RenamedItemName = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogException("3e97ecb7-1ca5-4569-8c86-b6ae859a55d0", ex);
            }
        }

        /// <summary>
        /// Each restore acts only when its own bookmark is set and clears that bookmark in a
        /// finally block, so calling Finish a second time does nothing.
        /// </summary>
        internal void Finish()
        {
            this.FinishDelete();
            this.FinishRename();
            this.FinishSearch();
        }

        /// <summary>
        /// Grows or shrinks the auto-size column so that the columns up to the one after it fill
        /// the client width exactly. For example, with a client width of 500, columns 0 to 2 at
        /// 100, 150 and 200, and index 1, the sum is 450, so column 1 grows by 50 to 200.
        /// </summary>
        internal void AdjustAutosizableColumn()
        {
            try
            {
                if (!this.Initialized 
                    || !this.AutoResizeColumnIndex.HasValue
                    || !this.Visible
                    || this.Width == 0 
                    || this.Columns.Count <= this.AutoResizeColumnIndex.Value)
                {
                    return;
                }

                int lastColumnIndex = this.AutoResizeColumnIndex.Value + 1;

                // With a single column, index + 1 would point past the end, so only column 0 is
                // summed.
                if (this.Columns.Count == 1)
                {
                    lastColumnIndex = 0;
                }

                int scrollSize = this.ClientSize.Width;
                int allPreviousColumnsWidth = 0;

                for (int i = 0; i <= lastColumnIndex; i++)
                {
                    allPreviousColumnsWidth += this.Columns[i].Width;
                }

                this.Columns[AutoResizeColumnIndex.Value].Width += 
                    scrollSize - 
                    allPreviousColumnsWidth;

                // When the summed range reaches the last column, the column is narrowed one pixel
                // at a time for as long as a horizontal scroll bar shows. Each check repaints the
                // control, and the loop stops at width 0.
                if (this.Columns.Count == lastColumnIndex + 1)
                {
                    while (this.pHorizontalScrollBarVisible && this.Columns[this.AutoResizeColumnIndex.Value].Width > 0)
                    {
                        this.Columns[this.AutoResizeColumnIndex.Value].Width -= 1;
                    }
                }

                this.Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("6dab136e-431a-4a53-8578-40bd75412e8a", ex);
            }
        }

        /// <summary>
        /// Hides the base AddRange. Unless pUseCustomSort is set, it clears the header sort arrow
        /// before adding the items. Afterwards it corrects the auto-size column for a scroll bar
        /// that may have appeared, and raises CollectionChanged once a handle exists.
        /// </summary>
        internal new void AddRange(ListViewItem[] items)
        {
            try
            {
                if (!this.pUseCustomSort)
                {
                    this.RemoveSortArrow();
                }
                
                this.Items.AddRange(items);
                this.UpdateAutosizableColumnWidth();

                if (this.IsHandleCreated && this.CollectionChanged != null)
                {
                    this.CollectionChanged(this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("1ee67b29-31ca-4c9d-8259-750b418db793", ex);
            }
        }

        /// <summary>
        /// Mirrors AddRange for clearing. It removes the arrow, gives back the scroll bar width if
        /// the bar disappears, and notifies listeners once a handle exists.
        /// </summary>
        internal new void ClearItems()
        {
            try
            {
                if (!this.pUseCustomSort)
                {
                    this.RemoveSortArrow();
                }

                this.Items.Clear();
                this.UpdateAutosizableColumnWidth();

                if (this.IsHandleCreated && this.CollectionChanged != null)
                {
                    this.CollectionChanged(this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c2fdc721-bb1d-46b2-a51f-bd6df80ee52a", ex);
            }
        }

        /// <summary>
        /// Hides the base Sort. In the default state, the arrow is redrawn only when header text
        /// already carries one. This class marks header text only with the custom skin, so with the
        /// default skin a default-state sort draws no native arrow. The arrow needs a handle, but
        /// the base sort always runs.
        /// </summary>
        public new void Sort()
        {
            try
            {
                if(this.IsHandleCreated)
                {
                    if (this.pDefaultSort)
                    {
                        if (this.HasSortArrow())
                        {
                            this.SetSortArrow(this.pListViewItemSorter.pOrder,
                                              this.pListViewItemSorter.pSortColumn);
                        }
                    }
                    else if (this.pListViewItemSorter != null)
                    {
                        this.SetSortArrow(this.pListViewItemSorter.pOrder,
                                          this.pListViewItemSorter.pSortColumn);
                    }
                }

                base.Sort();
            }
            catch (Exception ex)
            {
                Logger.LogException("091e444b-f508-410c-a1a6-44c104a96ffa", ex);
            }
        }

        /// <summary>
        /// Passing column 0 with SortOrder.None clears every column, removing both the text arrows
        /// and the native arrow flags.
        /// </summary>
        internal void RemoveSortArrow()
        {
            try
            {
                if(!this.IsHandleCreated)
                {
                    return;
                }

                if (MusicManager.SType == MusicManager.SkinType.Custom)
                {                    
                    this.SetCustomSkinSortArrow(0 /*column index*/, 
                                                SortOrder.None);
                }
                else
                {
                    this.SetDefaultSkinSortArrow(0 /*column index*/,
                                                 SortOrder.None);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("37a9eb99-2a7b-40a9-a7d9-abb91bbce524", ex);
            }
        }

        #endregion       
 
        #region INTERNAL UTILITY METHODS

        /// <summary>
        /// This method allows me to select items
        /// as the mouse moved over.
        /// </summary>
        /// <param name="x">The client coordinate of the mouse pointer</param>
        /// <param name="y">The client coordinate of the mouse pointer</param>
        private void SelectItems(int x, int y)
        {
            try
            {
                if (!this.StartSelection)
                {
                    return;
                }

                Point point = new Point(x, y);

                //Select all items between the first selected item
                //and the item that matches the client coordinate given.
                ListViewHitTestInfo lhti = this.HitTest(point);
                // Over empty space only the end point moves. The anchor and the range change only
                // while an item is under the pointer.
                if (lhti.Item == null)
                {
                    this.EndPoint = point;
                    return;
                }

                // When the press was on empty space, the first item the pointer reaches becomes
                // the anchor.
                if (this.FirstSelectedIndex == null)
                {
                    this.FirstSelectedIndex = lhti.Item.Index;
                }

                if (this.LastSelectedIndex == null)
                {
                    this.LastSelectedIndex = lhti.Item.Index;
                }

                // The direction is judged against the top edge of the anchor item, not against the
                // previous pointer position.
                int firstItemY = this.Items[(int)this.FirstSelectedIndex].Position.Y;

                //Are we going up
                bool goingUp = firstItemY > y;

                //Anti-jittering
                bool selecting = Math.Abs(firstItemY - y) >= Math.Abs(firstItemY - this.EndPoint.Y);

                // EndPoint is stored only after the distance test, which needs the old value. The
                // test counts a move as growing when the pointer is at least as far from the
                // anchor as before. For example, with the anchor top at 100, a previous y of 160
                // and a current y of 150, the distance drops from 60 to 50, so the range shrinks.
                this.EndPoint = point;

                // When the pointer crosses to the other side of the anchor, the selection is reset
                // to the anchor alone before it extends the other way.
                if (this.GoingUp != null && goingUp != (bool)this.GoingUp)
                {
                    this.SelectedItems.Clear();
                    this.Items[(int)this.FirstSelectedIndex].Selected = true;
                }

                this.GoingUp = goingUp;

                int start = 0, end = 0;

                // Fills the gap between the anchor and the topmost or bottommost selected item, so
                // a fast move that skips rows still leaves a continuous range.
                if (selecting)
                {
                    lhti.Item.Selected = true;

                    if (goingUp)
                    {
                        start = this.SelectedItems[0].Index;

                        for (int i = start; i < this.FirstSelectedIndex; i++)
                        {
                            if (!this.Items[i].Selected)
                            {
                                this.Items[i].Selected = true;
                            }
                        }
                    }
                    else
                    {
                        end = this.SelectedItems[this.SelectedItems.Count - 1].Index;

                        for (int i = (int)this.FirstSelectedIndex; i < end; i++)
                        {
                            if (!this.Items[i].Selected)
                            {
                                this.Items[i].Selected = true;
                            }
                        }
                    }
                }
                else
                {
                    // Shrinking needs the anchor plus at least one other selected item.
                    if (this.SelectedItems.Count < 2)
                    {
                        return;
                    }
                    
                    List<int> list = new List<int>();

                    // Drops the outermost selected item on the moving side, unless the pointer is
                    // already beyond it, so each shrinking move gives back one row. For example,
                    // with the anchor at 5, rows 5 to 9 selected and the pointer over 7, row 9 is
                    // deselected.
                    if (goingUp)
                    {
                        start = this.SelectedItems[0].Index;
                        end = (int)this.FirstSelectedIndex;

                        if (start > lhti.Item.Index)
                        {
                            return;
                        }
                        
                        this.Items[start].Selected = false;
                        start += 1;
                    }
                    else
                    {
                        start = (int)this.FirstSelectedIndex;
                        end = this.SelectedItems[this.SelectedItems.Count - 1].Index;

                        if (end < lhti.Item.Index)
                        {
                            return;
                        }

                        this.Items[end].Selected = false;
                        end -= 1;
                    }

                    // Indexes outside the remaining range are collected first and deselected
                    // afterwards, because deselecting changes SelectedItems while it is being
                    // read.
                    for (int i = 0; i < this.SelectedItems.Count; i++)
                    {
                        if (this.SelectedItems[i].Index < start || this.SelectedItems[i].Index > end)
                        {
                            list.Add(this.SelectedItems[i].Index);
                        }
                    }

                    foreach (int index in list)
                    {
                        this.Items[index].Selected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b77dd0df-da50-4626-b226-9570f3a2dc6a", ex);
            }
        }
        
        /// <summary>
        /// Runs on a thread-pool thread. Starting from the given index, it selects one item per
        /// step through Invoke, moving down to the end or up to the top. It stops as soon as
        /// StartScroll or StartSelection turns false.
        /// </summary>
        private void SelectAndScrollItems(object parameter)
        {
            try
            {
                var itemInfo = (ItemScrollInfo)parameter;
                int i = itemInfo.StartIndex;

                if (itemInfo.ScrollDown)
                {                    
                    while (i < itemInfo.TotalCount && this.StartScroll)
                    {
                        if (!this.StartSelection)
                        {                            
                            break;
                        }

                        this.Invoke(this.SelectItemDel, i);
                        ++i;
                        // Joining the current thread with a timeout just waits out that timeout,
                        // so this pauses about one millisecond between items.
                        Thread.CurrentThread.Join(1);
                    }                    
                }
                else
                {                    
                    while (i >= 0 && this.StartScroll && this.StartSelection)
                    {
                        this.Invoke(this.SelectItemDel, i);
                        --i;
                        Thread.CurrentThread.Join(1);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("c934452a-dbdb-4ea4-bd41-e96412ac429b", ex);
            }
        }

        /// <summary>
        /// This is the target of SelectItemDel on the UI thread. It adds the item to the selection
        /// without clearing others and scrolls it into view.
        /// </summary>
        private void SelectAndScrollItem(int index)
        {
            try
            {
                this.Items[index].Selected = true;
                this.Items[index].EnsureVisible();
            }
            catch (Exception ex)
            {
                Logger.LogException("68c1691f-5115-4a87-96f7-ba99d0c80e2b", ex);
            }
        }

        private void FindByFirstLetter(Keys keyData)
        {
            try
            {
                // These two values come from pressing Control alone and Shift alone, so modifier
                // keys neither reset nor extend the prefix.
                if (keyData == (Keys.LButton | Keys.ShiftKey | Keys.Control))
                {
                    return;
                }
                if (keyData == (Keys.ShiftKey | Keys.Shift))
                {
                    return;
                }

                if (!this.Focused)
                {
                    return;
                }

                // The Keys enum name is used as text, so a letter key gives its own letter, while
                // other keys give longer enum names.
                string currentKey = keyData.ToString().ToLower();

                #region TRIM LAST KEYUP EVENTS

                // For example, "r" followed by "o" 300 ms later makes the prefix "ro". A key
                // pressed 2.5 seconds after the last one starts a new prefix.
                TimeSpan ts = DateTime.Now - this.LastProcessTime;
                if (ts.TotalMilliseconds <= MillisecondInterval)
                {
                    this.LastProcessedKeys = this.LastProcessedKeys + currentKey;                    
                }
                else
                {
                    this.LastProcessedKeys = currentKey;
                } 

                this.LastProcessTime = DateTime.Now;
                #endregion                

                ListViewItem lvi = null;

                // Scans the visible items in display order and compares lowercased text. While a
                // filter is active, only matches that are in view can be chosen, and the first
                // match becomes the only selection.
                foreach (ListViewItem itm in this.Items)
                {
                    string itmText = itm.Text.ToLower();
                    if (itmText.StartsWith(this.LastProcessedKeys))
                    {
                        lvi = itm;
                        break;
                    }
                }

                if (lvi != null)
                {
                    this.SelectedItems.Clear();
                    lvi.Selected = true;
                    lvi.EnsureVisible();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("beb74892-e35b-442e-9127-803f5fa38238", ex);
            }
        }

        /// <summary>
        /// Replaces the backup with the items currently in view and sorts it by Text, so it holds
        /// only what was visible at that moment.
        /// </summary>
        private void BackUpItems()
        {
            try
            {
                this.AllItems.Clear();
                foreach(ListViewItem lvi in this.Items)
                {
                    // Add keys items by Name, so two items with the same Name throw here. The
                    // exception is logged and the backup stays partly filled.
                    this.AllItems.Add(lvi);
                }

                this.AllItems.Sort("Text");
            }
            catch (Exception ex)
            {
                Logger.LogException("7dc15ad0-2e7f-4192-a2a2-f7acea750cc0", ex);
            }
        }

        /// <summary>
        /// Tests each filter entry against the lowercased sub-item text, using the filter value as
        /// given, so values are expected in lowercase. An empty filter accepts every item. A column
        /// index beyond the item's sub-items is logged and counts as no match.
        /// </summary>
        private bool ItemMatchesCriteria(ListViewItem lvi)
        {
            try
            {
                foreach (int key in this.SearchFilter.Keys)
                {
                    if (!lvi.SubItems[key].Text.ToLower().Contains(this.SearchFilter[key]))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a60f5877-09ae-4744-babb-5688d80dc866", ex);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Two items are equal when every DuplicatesFilter column has the same lowercased text. A
        /// column index that is out of range makes the pair unequal.
        /// </summary>
        private bool IsDuplicate(ListViewItem lvi1, ListViewItem lvi2)
        {
            try
            {
                foreach (int key in this.DuplicatesFilter)
                {
                    if (lvi1.SubItems[key].Text.ToLower() != lvi2.SubItems[key].Text.ToLower())
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("4299a58d-8853-4527-a6a4-41906d86829a", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each column's Name becomes its header text. That makes header text the key for the
        /// settings and for the default display positions. It runs before any sort arrow is added
        /// to the text.
        /// </summary>
        private void SetColumnNames()
        {
            try
            {
                for (int i = 0; i < this.Columns.Count; ++i)
                {
                    this.Columns[i].Name = this.Columns[i].Text;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b23f9b8b-8e4b-44e2-b1b7-01960a841efa", ex);
            }
        }

        /// <summary>
        /// Skips settings entries that have no matching column. Otherwise it restores the default
        /// display position, or the column's own index when no default is known, together with the
        /// width recorded as original.
        /// </summary>
        private void ResetDisplayIndex(string columnName, ref SettingsDatabase.ColumnInfo ci)
        {
            if (!this.Columns.ContainsKey(columnName))
            {
                return;
            }

            if (this.pDefaultColumnDisplayIndexes == null ||
                !this.pDefaultColumnDisplayIndexes.ContainsKey(columnName))
            {
                ci.DisplayIndex = this.Columns[columnName].Index;
            }
            else
            {
                ci.DisplayIndex = this.pDefaultColumnDisplayIndexes[columnName];
            }
            
            ci.Width = ci.OriginalWidth;
        }

        /// <summary>
        /// Applies each configured position, then reads back every column's actual position into
        /// the same dictionary. Setting DisplayIndex on one column shifts the others, so reading
        /// back leaves entries for all columns that match the real order.
        /// </summary>
        private void PreSetDefaultColumnDisplayIndexes()
        {
            try
            {
                if (this.pDefaultColumnDisplayIndexes == null)
                {
                    return;
                }
             
                foreach(string key in this.pDefaultColumnDisplayIndexes.Keys)
                {
                    this.Columns[key].DisplayIndex = this.pDefaultColumnDisplayIndexes[key];
                }

                foreach (ColumnHeader column in this.Columns)
                {
                    this.pDefaultColumnDisplayIndexes[column.Name] = this.Columns[column.Name].DisplayIndex;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("1ed44bc5-f954-4808-9960-cb2e9770b56a", ex);
            }
        }

        /// <summary>
        /// Creates the settings entry only when it is missing or empty.
        /// </summary>
        private void EnsureColumnsCustomziationIsInitialized()
        {
            try
            {
                if (MusicManager.Settings.pColumnInfos.ContainsKey(this.pUniqueID) &&
                    MusicManager.Settings.pColumnInfos[this.pUniqueID].Count > 0)
                {
                    return;
                }

                this.InitializeColumnsCustomization();
            }
            catch (Exception ex)
            {
                Logger.LogException("9b2a3140-36f8-4b46-82d3-e8f5242253ba", ex);
            }
        }

        /// <summary>
        /// Rebuilds the entry from the current columns whenever its count differs from the number
        /// of columns, replacing any saved widths and positions. Each new entry starts with the
        /// current width as both its width and its original width.
        /// </summary>
        private void InitializeColumnsCustomization()
        {
            try
            {
                if (!MusicManager.Settings.pLoaded)
                {
                    return;
                }

                if (MusicManager.Settings.pColumnInfos.ContainsKey(this.pUniqueID) &&
                    MusicManager.Settings.pColumnInfos[this.pUniqueID].Count == this.Columns.Count)
                { 
                    return;
                }

                var columnInfos = new SortedList<string, SettingsDatabase.ColumnInfo>();
                for (int i = 0; i < this.Columns.Count; i++)
                {
                    string key = this.Columns[i].Name;
                    
                    SettingsDatabase.ColumnInfo ci = new SettingsDatabase.ColumnInfo();
                    ci.ListViewId = this.pUniqueID;
                    ci.OriginalWidth = ci.Width = this.Columns[i].Width;
                    ci.DisplayIndex = this.Columns[i].DisplayIndex;
                    ci.Index = i;
                    ci.Name = key;

                    columnInfos.Add(key, ci);
                }

                MusicManager.Settings.pColumnInfos[this.pUniqueID] = columnInfos;
            }
            catch (Exception ex)
            {
                Logger.LogException("446a7526-c499-49dc-a108-33aac8bdeee2", ex);
            }
        }

        /// <summary>
        /// Records the current widths as OriginalWidth before the saved widths are loaded, so a
        /// reset returns to these widths. It also marks each matching entry as initialized.
        /// </summary>
        private void PreSetOriginalColumnValues()
        {
            try
            {
                if(!MusicManager.Settings.pLoaded || !MusicManager.Settings.pColumnInfos.ContainsKey(this.pUniqueID))
                {
                    Logger.LogMessage("f0a5e12b-62c3-4beb-b5e9-73dd68771b27");
                    return;
                }

                var columnInfos = MusicManager.Settings.pColumnInfos[this.pUniqueID];

                for (int i = 0; i < this.Columns.Count; i++)
                {
                    string key = this.Columns[i].Name;

                    if (columnInfos.ContainsKey(key))
                    {
                        SettingsDatabase.ColumnInfo ci = columnInfos[key];
                        ci.Initialized = true;
                        ci.OriginalWidth = this.Columns[i].Width;

                        columnInfos[key] = ci;
                    }                    
                }

                MusicManager.Settings.pColumnInfos[this.pUniqueID] = columnInfos;
            }
            catch (Exception ex)
            {
                Logger.LogException("93d79ffc-b16a-4b4b-89a8-1c2c80a1eb24", ex);
            }
        }

        /// <summary>
        /// Moves the vertical scroll bar width into or out of the auto-size column, but only when
        /// the bar's visibility has changed since the last call. For example, with a 17-pixel bar
        /// appearing, a 200-pixel column becomes 183, and it returns to 200 when the bar
        /// disappears.
        /// </summary>
        private void UpdateAutosizableColumnWidth()
        {
            try
            {
                if (!this.Initialized
                    || !this.AutoResizeColumnIndex.HasValue
                    || !this.Visible
                    || this.Width == 0
                    || this.Columns.Count <= this.AutoResizeColumnIndex.Value)
                {
                    return;
                }

                // pVerticalScrollBarVisible reads Handle, which would create the native window, so
                // the method stops here until the handle exists.
                if (!this.IsHandleCreated)
                {
                    return;
                }

                bool verticalScrollBarVisible = this.pVerticalScrollBarVisible;
                if (verticalScrollBarVisible && !this.ScrollBarVisible)
                {
                    this.Columns[AutoResizeColumnIndex.Value].Width -= SystemInformation.VerticalScrollBarWidth;
                    this.ScrollBarVisible = true;
                }
                else if (!verticalScrollBarVisible && this.ScrollBarVisible)
                {
                    this.Columns[AutoResizeColumnIndex.Value].Width += SystemInformation.VerticalScrollBarWidth;
                    this.ScrollBarVisible = false;
                }

                this.Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogException("b1c10d79-1e52-4385-b1cb-78bb9fc41617", ex);
            }
        }

        /// <summary>
        /// Acts only when nothing is selected after the delete. The remembered index is clamped to
        /// the new last item. For example, deleting index 4 out of 5 items leaves 4 items, so index
        /// 3 is selected.
        /// </summary>
        private void FinishDelete()
        {
            try
            {
                if (this.SelectedItemIndex == null ||
                    this.SelectedItemIndex < 0 ||
                    this.Items.Count == 0 ||
                    this.SelectedItems.Count > 0)
                {
                    return;
                }

                if (this.SelectedItemIndex > this.Items.Count - 1)
                {
                    this.SelectedItemIndex = this.Items.Count - 1;
                }

                this.Focus();
                this.Items[(int)this.SelectedItemIndex].Selected = true;
                this.Items[(int)this.SelectedItemIndex].EnsureVisible();
            }
            catch (Exception ex)
            {
                Logger.LogException("aef12e76-2237-4d60-8e6c-534c5fc670fb", ex);
            }
            finally
            {
                this.SelectedItemIndex = null;
            }
        }

        /// <summary>
        /// Selects the first visible item whose Text ends with the new name. When several items end
        /// with it, the first one in display order wins.
        /// </summary>
        private void FinishRename()
        {
            try
            {
                if (string.IsNullOrEmpty(this.RenamedItemName) ||
                    this.Items.Count == 0)
                {
                    return;
                }

                foreach (ListViewItem lvi in this.Items)
                {
                    if (lvi.Text.EndsWith(this.RenamedItemName))
                    {
                        this.Focus();
                        lvi.Selected = true;
                        lvi.EnsureVisible();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("6c88b351-de0d-4a94-9a5c-d67808a5ef43", ex);
            }
            finally
            {
                this.RenamedItemName = string.Empty;
            }
        }

        /// <summary>
        /// Reselects the remembered item by Name, but only if the reloaded list still contains it.
        /// </summary>
        private void FinishSearch()
        {
            try
            {
                if (string.IsNullOrEmpty(this.SelectedItemName) 
                    || this.Items.Count == 0 
                    || !this.Items.ContainsKey(this.SelectedItemName))
                {
                    return;
                }

                this.Focus();
                this.Items[this.SelectedItemName].Selected = true;
                this.Items[this.SelectedItemName].EnsureVisible();
            }
            catch (Exception ex)
            {
                Logger.LogException("020bc01f-fdb2-4744-a5f1-e08aea04211b", ex);
            }
            finally
            {
                this.SelectedItemName = string.Empty;
            }
        }

        private void ShowSearchControl()
        {
            try
            {
                //WARNING : DO NOT REMOVE THE CODE BLOCCK BELOW 
                //!!! IT IS NEEDED CAUSE CONTROLS ARE NOT INITIALIZED PROPERLY WHEN
                //!!! ADDING DYNAMIC CONTENT TO THE PARENT CONTROL COLLECTION.
                if (this.SearchControlParent == null)
                {
                    this.SearchControlParent = this.Parent;
                }

                if (this.ControlToShrinkOnSearch == null)
                {
                    this.ControlToShrinkOnSearch = this;
                }

                // Returns without doing anything when there are no searchable columns or when the
                // panel is already in the parent.
                if (this.SearchableColumnsIndexes == null
                    || this.SearchableColumnsIndexes.Count == 0
                    || (this.FindTracksControl != null && this.SearchControlParent.Controls.Contains(this.FindTracksControl)))
                {
                    return;
                }

                // The state is set and a backup taken before the panel exists, so
                // ApplySearchFilter has the full visible set to filter.
                this.CurrentFilterState = FilterState.Search;
                this.BackUpItems();

                // A new panel is built every time it is shown. The target control loses the
                // panel's height and moves down by the same amount, and HideSearchControl reverses
                // both by that height.
                this.FindTracksControl = new ListViewSearchCtrl(this, this.SearchableColumnsIndexes);
				this.FindTracksControl.Dock = DockStyle.Top;
                this.FindTracksControl.Width = this.ControlToShrinkOnSearch.Width;
				this.ControlToShrinkOnSearch.Height -= this.FindTracksControl.Height;
				this.ControlToShrinkOnSearch.Location = new Point(this.ControlToShrinkOnSearch.Location.X, this.ControlToShrinkOnSearch.Location.Y + this.FindTracksControl.Height);
                this.SearchControlParent.Controls.Add(this.FindTracksControl);
				this.FindTracksControl.FocusFirstField();
                this.Refresh();
            }
            catch(Exception ex)
            {
                Logger.LogException("f080f6c4-a77d-4ab0-ad01-7274b91b0762", ex);
            }
        }

        private void HideSearchControl()
        {
            try
            {
                //WARNING : DO NOT REMOVE THE CODE BLOCCK BELOW 
                //!!! IT IS NEEDED CAUSE CONTROLS ARE NOT INITIALIZED PROPERLY WHEN
                //!!! ADDING DYNAMIC CONTENT TO THE PARENT CONTROL COLLECTION.
                if (this.SearchControlParent == null)
                {
                    this.SearchControlParent = this.Parent;
                }

                if (this.ControlToShrinkOnSearch == null)
                {
                    this.ControlToShrinkOnSearch = this;
                }

                // Returns early when the panel is not in the parent, so the move and resize are
                // undone only once for each show.
                if (this.FindTracksControl == null || !this.SearchControlParent.Controls.Contains(this.FindTracksControl))
                {
                    return;
                }

				this.ControlToShrinkOnSearch.Location = new Point(this.ControlToShrinkOnSearch.Location.X, this.ControlToShrinkOnSearch.Location.Y - this.FindTracksControl.Height);
				this.ControlToShrinkOnSearch.Height += this.FindTracksControl.Height;
                this.SearchControlParent.Controls.Remove(this.FindTracksControl);
                this.Refresh();
            }
            catch(Exception ex)
            {
                Logger.LogException("24ef000f-f83a-4491-af88-43e2bbca0ef6", ex);
            }
        }
       
        /// <summary>
        /// Looks only at header text, so it detects arrows from the custom skin but not the native
        /// header arrow flags.
        /// </summary>
        private bool HasSortArrow()
        {
            try
            {
                foreach (ColumnHeader ch in this.Columns)
                {
                    if (ch.Text.Contains(ArrowUp) || ch.Text.Contains(ArrowDown))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("3415033e-4a0c-4714-be5f-6a2532015b72", ex);
            }

            return false;
        }

        /// <summary>
        /// With the custom skin, the arrow is written into the header text. Otherwise the native
        /// header arrow flags are set.
        /// </summary>
        private void SetSortArrow(SortOrder order, int columnIndex)
        {
            try
            {
                if (!this.IsHandleCreated)
                {
                    return;
                }

                if (MusicManager.SType == MusicManager.SkinType.Custom)
                {
                    this.SetCustomSkinSortArrow(columnIndex, order);
                }
                else
                {
                    this.SetDefaultSkinSortArrow(columnIndex, order);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("75a909a6-906a-4862-85ac-dfc289c3d153", ex);
            }
        }

        /// <summary>
        /// Strips the arrows from every header first, so at most one column is marked.
        /// SortOrder.None leaves no header with an arrow. For example, a Title column sorted
        /// descending reads ↓Title↓.
        /// </summary>
        private void SetCustomSkinSortArrow(int columnIndex, SortOrder order)
        {
            try
            {
                foreach (ColumnHeader ch in this.Columns)
                {
                    ch.Text = ch.Text.Replace(ArrowUp, string.Empty).Replace(ArrowDown, string.Empty);
                    if (ch.Index == columnIndex)
                    {
                        if (order == SortOrder.Descending)
                        {
                            ch.Text = ArrowDown + ch.Text + ArrowDown;
                        }
                        else if (order == SortOrder.Ascending)
                        {
                            ch.Text = ArrowUp + ch.Text + ArrowUp;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7685917c-583e-44d7-89b1-188bb521da6b", ex);
            }
        }

        /// <summary>
        /// For each header item, reads its format with HDI_FORMAT set, clears or sets only the sort
        /// flags, and writes it back, so the other format bits stay as they were. Only the target
        /// column gets a flag, and SortOrder.None clears the flags on every column.
        /// </summary>
        private void SetDefaultSkinSortArrow(int columnIndex, SortOrder order)
        {
            try
            {
                IntPtr columnHeader = SendMessage(this.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
                for (int columnNumber = 0; columnNumber <= this.Columns.Count - 1; columnNumber++)
                {
                    IntPtr columnPtr = new IntPtr(columnNumber);

                    LVCOLUMN lvcolumn = new LVCOLUMN();
                    lvcolumn.mask = HDI_FORMAT;
                    SendMessageLVCOLUMN(columnHeader, HDM_GETITEM, columnPtr, ref lvcolumn);

                    if (order != SortOrder.None)
                    {
                        if (columnNumber == columnIndex)
                        {
                            switch (order)
                            {
                                case SortOrder.Ascending:
                                    lvcolumn.fmt &= ~HDF_SORTDOWN;
                                    lvcolumn.fmt |= HDF_SORTUP;
                                    break;

                                case SortOrder.Descending:
                                    lvcolumn.fmt &= ~HDF_SORTUP;
                                    lvcolumn.fmt |= HDF_SORTDOWN;
                                    break;
                            }
                        }
                        else
                        {
                            lvcolumn.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                        }
                    }
                    else
                    {
                        lvcolumn.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                    }

                    SendMessageLVCOLUMN(columnHeader, HDM_SETITEM, columnPtr, ref lvcolumn);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("f9806859-49ed-4ec9-bcf9-0082e3587f56", ex);
            }
        }

        #endregion

        #region IMPLEMENTS : ICustomizableControl

        /// <summary>
        /// These interface members forward directly to Wrapper.
        /// </summary>
        public void ApplyCustomization()
        {
            this.Wrapper.ApplyCustomization();
        }

        public void ResetCustomization()
        {
            this.Wrapper.ResetCustomization();
        }

        public void ShowCustomizationForm()
        {
            this.Wrapper.ShowCustomizationForm();
        }

        #endregion
        
        #region IMPLEMENTS : IBaseControl
        /// <summary>
        /// Sets the ToolTip value of the list dynamically.
        /// </summary>
        /// <param name="caption">
        /// The list's ToolTip value.
        /// </param>
        public void SetToolTip(string caption)
        {
            Wrapper.SetToolTip(caption);
        }
        #endregion
        
        #region EVENT HANDLER

        /// <summary>
        /// Reapplies customization only when the control is visible, has a background image and has
        /// really changed size. After that, if an auto-size column is set, it corrects for the
        /// scroll bar first and refits when the width changed. OriginalSize is updated in the
        /// finally block, so each comparison uses the previous event's size.
        /// </summary>
        private void ExListView_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                #region SET CONTROL SIZE

                if (this.Visible &&
                    this.OriginalSize != this.Size &&
                    this.Width != 0 &&
                    this.BackgroundImage != null)
                {
                    this.ApplyCustomization();
                }

                #endregion

                if (!this.AutoResizeColumnIndex.HasValue
                    || !this.Visible
                    || this.Width == 0
                    || this.Columns.Count <= this.AutoResizeColumnIndex.Value
                    || this.OriginalSize == this.Size)
                {
                    return;
                }

                this.UpdateAutosizableColumnWidth();

                if (this.OriginalSize.Width != this.Width)
                {
                    this.AdjustAutosizableColumn();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("4c00ce7e-b0ce-4747-8bda-c9436dc5c452", ex);
            }
            finally
            {
                this.OriginalSize = this.Size;
            }
        }

        /// <summary>
        /// Both width passes return early while the control is hidden, so they are run again here
        /// once it becomes visible.
        /// </summary>
        private void ExListView_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                this.UpdateAutosizableColumnWidth();
                this.AdjustAutosizableColumn();
            }
            catch (Exception ex)
            {
                Logger.LogException("a45952f0-3d81-4c2f-9653-523925dd09f5", ex);
            }
        }

        /// <summary>
        /// Layout fires for many reasons, so work is done only when the item count differs from the
        /// count recorded last time.
        /// </summary>
        private void ExListView_Layout(object sender, LayoutEventArgs e)
        {
            try
            {
                if (this.ItemsCount == this.Items.Count)
                {
                    return;
                }

                this.UpdateAutosizableColumnWidth();

                if (this.CollectionChanged != null)
                {
                    this.CollectionChanged(this);
                }

                this.ItemsCount = this.Items.Count;
            }
            catch (Exception ex)
            {
                Logger.LogException("6eae4b0c-fc39-4376-ab2a-6c08153a849d", ex);
            }
        }

        /// <summary>
        /// Saves column widths and order to the settings every time the pointer leaves, which
        /// records resizing and reordering done with the mouse over the headers.
        /// </summary>
        private void ExListView_MouseLeave(object sender, System.EventArgs e)
        {
            this.SaveColumnCustomization();
        }

        /// <summary>
        /// Clicking the column that is already sorted reverses the order. Clicking another column
        /// sorts it using FirstTimeSortOrder.
        /// </summary>
        private void ExListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                if (this.DisableItemSorting || this.pListViewItemSorter == null)
                {
                    return;
                }

                //Determine if clicked column is already the column that is being sorted.
                if (e.Column == this.pListViewItemSorter.pSortColumn)
                {
                    //Reverse the current sort direction for this column.                
                    if (this.pListViewItemSorter.pOrder == SortOrder.Ascending)
                    {
                        this.pListViewItemSorter.pOrder = SortOrder.Descending;
                    }
                    else
                    {
                        this.pListViewItemSorter.pOrder = SortOrder.Ascending;
                    }
                }
                else
                {
                    // Set the column number that is to be sorted; default to the first time sort order.
                    this.pListViewItemSorter.pSortColumn = e.Column;
                    this.pListViewItemSorter.pOrder = this.FirstTimeSortOrder;
                }

                this.SetSortArrow(this.pListViewItemSorter.pOrder, e.Column);
                
                // Perform the sort with these new sort options.
                this.Sort();
            }
            catch (Exception ex)
            {
                Logger.LogException("7187a1b6-99fd-4f5b-928e-8a14b9488161", ex);
            }
        }

        /// <summary>
        /// Applies the stored AllowDrop value once the native window exists.
        /// </summary>
        private void ExListView_HandleCreated(object sender, EventArgs e)
        {
            try
            {
                base.AllowDrop = this.AllowDragDrop;
            }
            catch (Exception ex)
            {
                Logger.LogException("82a92a57-805f-414f-86f3-b6ade3eae4b8", ex);
            }
        }

        #endregion

        #region FILE DROP MANIPULATION



        #region USER DEFINED METHODS

        /// <summary>
        /// Starts a drag whose file list holds only a newly created hidden temp file, so a drop on
        /// an Explorer folder places that file there. The caller's data object is kept for the
        /// FileDropToExplorer event. Returns the effect that DoDragDrop reports, or None on
        /// failure.
        /// </summary>
        public DragDropEffects DoDropToExplorer(DataObject dropData, DragDropEffects effect)
        {
            DragDropEffects ddeDone = DragDropEffects.None;

            try
            {
                this.CreateTempDropFile();

                StringCollection filePaths = new StringCollection();
                filePaths.Add(this.DropFilePath);

                dropData.SetFileDropList(filePaths);

                this.DropToExplorerData = dropData;
                ddeDone = this.DoDragDrop(dropData, effect);
            }
            catch (Exception ex)
            {
                Logger.LogException("b51bc727-5989-4bd1-bdaf-44943d2d5822", ex);
            }

            return ddeDone;
        }

        /// <summary>
        /// Deletes the previous temp file if it still exists. It then creates a new one with a
        /// fixed extension through Helper.CreateTempFile and marks it hidden and system.
        /// </summary>
        private void CreateTempDropFile()
        {
            try
            {
                if (File.Exists(this.DropFilePath))
                {
                    File.Delete(this.DropFilePath);
                }

                this.DropFilePath = Helper.CreateTempFile(".8aj80c6f");

                FileInfo fi = new FileInfo(this.DropFilePath);
                fi.Attributes |= FileAttributes.Hidden | FileAttributes.System;
            }
            catch (Exception ex)
            {
                Logger.LogException("0845966b-059b-4834-94b0-a2d13c7a3ccf", ex);
            }
        }
        #endregion


        /// <summary>
        /// Acts only on the Drop action of a drag started by DoDropToExplorer. It finds the
        /// top-level window under the cursor, matches it against the open shell windows by handle,
        /// and takes the folder from that window's LocationURL. When no window matches, it uses the
        /// desktop folder. The search for the copy then runs on a thread-pool thread.
        /// </summary>
        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);

            try
            {
                // Both folders are cleared on every drag query, not only on a drop.
                this.ExplorerTargetFolder = this.FoundWindowAddress = string.Empty;

                if (this.DropToExplorerData == null 
                    || !File.Exists(this.DropFilePath) 
                    || qcdevent.Action != DragAction.Drop)
                {
                    return;
                }

                IntPtr hWndTmp = WinAPI.GetAncestor(WinAPI.WindowFromPoint(Cursor.Position), 2);
                
                ShellWindows sw = new ShellWindowsClass();
                
                foreach (ShellBrowserWindow ie in sw)
                {
                    // A shell window whose handle or location cannot be read is skipped by the
                    // empty catch.
                    try
                    {
                        if (ie.HWND != hWndTmp.ToInt32())
                        {
                            continue;
                        }

                        this.FoundWindowAddress = new Uri(ie.LocationURL).LocalPath;                                                
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (string.IsNullOrEmpty(this.FoundWindowAddress))
                {
                    this.FoundWindowAddress = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }
                
                ThreadPool.QueueUserWorkItem(this.FindDroppedFile);                
            }
            catch (Exception ex)
            {
                Logger.LogException("7ed64237-fbbd-4ec6-a1cb-4a3765ffcb3c", ex);

                // On failure the temp file is deleted and the drag state is cleared, so no worker
                // looks for a copy.
                Helper.DeleteFile(this.DropFilePath);
                this.DropFilePath = string.Empty;
                this.DropToExplorerData = null;
                this.ExplorerTargetFolder = string.Empty;
            }
        }

        /// <summary>
        /// Polls up to 25 times, 200 ms apart, so the copy is looked for over about 5 seconds. The
        /// event fires only when a target folder was found. In every case, the temp path is passed
        /// to MusicManager.MemManager.AddFile before the drag state is cleared.
        /// </summary>
        private void FindDroppedFile(object arg)
        {
            try
            {
                int count = 25;

                while (count-- > 0)
                {
                    Thread.CurrentThread.Join(200);

                    if (this.FindDroppedFileImpl())
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("7d826731-5605-4742-8ad5-da906373a968", ex);
            }
            finally
            {
                try
                {
                    if (Directory.Exists(this.ExplorerTargetFolder))
                    {
                        this.OnFileDropToExplorer(this.DropToExplorerData, this.ExplorerTargetFolder);
                    }

                    MusicManager.MemManager.AddFile(this.DropFilePath);
                    this.DropToExplorerData = null;
                    this.ExplorerTargetFolder = string.Empty;
                    this.DropFilePath = string.Empty;
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Looks for the temp file's name in the drop folder itself, then in each direct subfolder,
        /// because dropping onto a folder icon places the file inside that subfolder. The copy that
        /// is found is deleted and its folder recorded. Returns false when the folder or the
        /// original temp file no longer exists.
        /// </summary>
        private bool FindDroppedFileImpl()
        {
            try
            {
                if (!Directory.Exists(this.FoundWindowAddress) || !File.Exists(this.DropFilePath))
                {
                    return false;
                }

                DirectoryInfo path = new DirectoryInfo(this.FoundWindowAddress);
                string dropFileName = Path.GetFileName(this.DropFilePath);

                this.ExplorerTargetFolder = string.Empty;

                if (path.GetFiles(dropFileName, SearchOption.TopDirectoryOnly).Length > 0)
                {
                    (new FileInfo(Path.Combine(this.FoundWindowAddress, dropFileName))).DeleteFile();
                    // Converted through Uri so that the stored folder is a local path.
                    this.ExplorerTargetFolder = (new System.Uri(this.FoundWindowAddress)).LocalPath;
                    return true;
                }

                foreach (DirectoryInfo directory in path.GetDirectories())
                {

                    try
                    {
                        if (directory.GetFiles(dropFileName, SearchOption.TopDirectoryOnly).Length <= 0)
                        {
                            continue;
                        }

                        this.ExplorerTargetFolder = directory.FullName;
                        (new FileInfo(Path.Combine(directory.FullName, dropFileName))).DeleteFile();

                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("e54fb6a2-03bf-40bb-b000-c7d0d347b4bf", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("33e259f1-aa8b-4e33-ac46-76cb2cc9f197", ex);
            }


            return false;
        }
       
        /// <summary>
        /// Raises FileDropToExplorer on whichever thread calls it. FindDroppedFile calls it from a
        /// thread-pool thread.
        /// </summary>
        protected virtual void OnFileDropToExplorer(DataObject dropData, string destinationFolder)
        {
            if (this.FileDropToExplorer != null)
            {
                this.FileDropToExplorer(dropData, destinationFolder);
            }
        }

        #endregion

        #region OVERRIDES

        #region OVERRIDES : OnMouseDown

        /// <summary>
        /// Every press resets the drag-select state. Drag-select starts only for a left press with
        /// multi-select on and drop turned off, and only on empty space or an unselected item. A
        /// press on a selected item is left to the base control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                base.OnMouseDown(e);

                this.StartSelection = false;

                this.FirstSelectedIndex = this.LastSelectedIndex = null;
                this.GoingUp = null;

                if (this.AllowDrop || !this.MultiSelect || e.Button != MouseButtons.Left)
                {
                    return;
                }

                ListViewHitTestInfo lhti = this.HitTest(e.Location);
                if (lhti.Item == null || !lhti.Item.Selected)
                {
                    this.StartSelection = true;
                    this.StartPoint = this.EndPoint = e.Location;

                    if (lhti.Item != null)
                    {
                        this.FirstSelectedIndex = lhti.Item.Index;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("a81c4a8d-f1c7-497e-b64d-344c80bf96bf", ex);
            }
        }

        #endregion

        #region OVERRIDES : OnMouseUp

        /// <summary>
        /// Ends drag-select and the auto-scroll worker's loop.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                base.OnMouseUp(e);

                this.StartSelection = false;
                this.StartScroll = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("de9d7482-0ec1-45c8-a3ee-69495eecba9b", ex);
            }
        }

        #endregion

        #region OVERRIDES : OnDragOver

        /// <summary>
        /// Passes drag positions, converted from screen to client coordinates through a rectangle
        /// at that point, to SelectItems. SelectItems acts only while StartSelection is set.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            try
            {
                base.OnDragOver(drgevent);

                Rectangle cr = this.RectangleToClient(new Rectangle(new Point(drgevent.X, drgevent.Y), this.Size));

                this.SelectItems(cr.X, cr.Y);
            }
            catch (Exception ex)
            {
                Logger.LogException("9ab21f20-e238-4712-99fd-4b94ef97ef7b", ex);
            }
        }
        #endregion

        #region OVERRIDES : OnMouseMove

        /// <summary>
        /// Each move extends or shrinks the drag-select range through SelectItems.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);

                this.SelectItems(e.X, e.Y);
            }
            catch (Exception ex)
            {
                Logger.LogException("c0c66f81-9bc5-4f09-a8f7-6a1c8f193d76", ex);
            }
        }

        #endregion
        
        #region OVERRIDES : OnMouseWheel

        /// <summary>
        /// Turning the wheel during a drag-select drops the partial selection and ends selection
        /// mode before the list scrolls.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            try
            {
                if (this.StartSelection)
                {
                    this.SelectedItems.Clear();
                }

                this.StartSelection = false;
                base.OnMouseWheel(e);
            }
            catch (Exception ex)
            {
                Logger.LogException("d043acec-07db-4c52-b0d2-cedd28469dbc", ex);
            }
        }

        #endregion

        #region OVERRIDES : OnMouseLeave

        /// <summary>
        /// Leaving the control while a drag-select has a selection starts the auto-scroll worker
        /// from the last selected item. It scrolls down when the last pointer position is below the
        /// start point.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            try
            {
                base.OnMouseLeave(e);

                this.StartScroll = false;

                if (!this.StartSelection || this.SelectedItems.Count == 0)
                {
                    return;
                }

                if (this.PointToClient(Cursor.Position).X >= this.Bounds.Top || this.PointToClient(Cursor.Position).X <= this.Bounds.Bottom)
                {
                    this.StartScroll = true;

                    ItemScrollInfo info = new ItemScrollInfo();

                    info.ScrollDown = this.EndPoint.Y > this.StartPoint.Y;
                    info.StartIndex = this.SelectedItems[this.SelectedItems.Count - 1].Index;
                    info.TotalCount = this.Items.Count;

                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.SelectAndScrollItems), info);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("e6bf7544-1038-4ba2-979c-3997dc2d637d", ex);
            }

        }

        #endregion

        #region OVERRIDES : OnMouseEnter

        /// <summary>
        /// Moving back over the list stops the auto-scroll loop, and the pointer takes over the
        /// drag-select again.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            try
            {
                base.OnMouseEnter(e);

                this.StartScroll = false;
            }
            catch (Exception ex)
            {
                Logger.LogException("b2bbbaee-39f3-45ee-bd40-14607256c941", ex);
            }
        }

        #endregion

        #region OVERRIDES : ProcessDialogKey

        /// <summary>
        /// Ctrl+A selects every visible item when multi-select is on, and any other key goes to
        /// type-ahead. The key is always passed on to the base afterwards, so the default handling
        /// still runs.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            try
            {
                #region CTRL + A

                if (keyData == (Keys.Control | Keys.A))
                {
                    if (this.MultiSelect)
                    {
                        this.Focus();
                        foreach (ListViewItem lvi in this.Items)
                        {
                            lvi.Selected = true;
                        } 
                    }
                }
                #endregion
                else
                {
                    #region HANDLES : OnKeyDown()

                    this.FindByFirstLetter(keyData);

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("87245c37-3538-4ae6-a8c1-c20384d58172", ex);
            }

            return base.ProcessDialogKey(keyData);
        }

        #endregion
        #endregion

        #region EMBEDED CLASSES

        #region CLASS : ListViewItemCollection

        /// <summary>
        /// Items keyed by Name, ignoring case in the current culture. Insertion order is kept
        /// unless Sort is called.
        /// </summary>
        public class ListViewItemKeyedCollection : KeyedCollection<string, ListViewItem>
        {
            public ListViewItemKeyedCollection() : base(StringComparer.CurrentCultureIgnoreCase)    // as the ListView's own lookups by key
            { 
            }

            protected override string GetKeyForItem(ListViewItem lvi)
            {
                return lvi.Name;
            }

            /// <summary>
            /// Sorts by Text, the default property.
            /// </summary>
            public void Sort()
            {
                this.Sort(string.Empty);
            }

            /// <summary>
            /// Sorts the underlying list in place through ObjectComparer on the named property. The
            /// key lookup maps names to items, so reordering does not affect it.
            /// </summary>
            public void Sort(string property)
            {
                try
                {
                    if (!(this.Items is List<ListViewItem>) || this.Items.Count == 0)
                    {
                        return;
                    }

                    var workingItems = this.Items as List<ListViewItem>;
                    if (string.IsNullOrEmpty(property))
                    {
                        property = "Text";
                    }

                    ObjectComparer<ListViewItem> comparer = new ObjectComparer<ListViewItem>(property);
                    workingItems.Sort(comparer);
                }
                catch (Exception ex)
                {
                    Logger.LogException("18424f48-2d21-4b8b-8bd8-95ae6f98ee15", ex);
                }
            }
        }

        #endregion

        #region ENUM : FilterState

        /// <summary>
        /// Search is the first member and therefore the enum's default value, so fields of this
        /// type need None set explicitly.
        /// </summary>
        internal enum FilterState
        {
            Search,
            Duplicates,
            None
        }

        #endregion

        #region STRUCT : ItemScrollInfo

        /// <summary>
        /// Boxed into the thread-pool callback for SelectAndScrollItems. It holds the direction,
        /// the starting index and the item count when the scroll began.
        /// </summary>
        private struct ItemScrollInfo
        {
            public bool ScrollDown;
            public int StartIndex;
            public int TotalCount;
        }

        #endregion

        #region STRUCT : LVCOLUMN

        /// <summary>
        /// Only mask and fmt are set or read here. The structure is passed by reference to the
        /// header get and set messages, and the string field is marshalled as a platform-dependent
        /// text pointer.
        /// </summary>
        private struct LVCOLUMN
        {
            public int mask;
            public int cx;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszText;
            public IntPtr hbm;
            public int cchTextMax;
            public int fmt;
            public int iSubItem;
            public int iImage;
            public int iOrder;
        }

        #endregion
        #endregion
    }
}
