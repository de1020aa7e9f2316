/*
 * Owner-draws classic WinForms menu items: an optional ImageList picture sits in a left column, a
 * checkmark appears there when a checked item has no picture, and the text follows with its
 * shortcut. SetExtEnable turns owner drawing on for an item and hooks MeasureItem and DrawItem.
 * Those two handlers share the column width, margins and font, so the measured size matches what
 * is painted. Image indexes and the enabled items are kept here, keyed by MenuItem instance. Menu
 * bar items get text only, separators a line, and every handler logs and swallows its exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MusicManager;

namespace IxlaNex.Controls
{
    /// <summary>
    /// Draws the classic menu items it is enabled for (SetExtEnable) with an image of its ImageList
    /// (SetImageIndex) beside the text, in its own colours.
    /// </summary>
    [ProvideProperty("ExtEnable", typeof(MenuItem))]
    [ProvideProperty("ImageIndex", typeof(MenuItem))]
    public class MenuExtender : Component, IExtenderProvider
    {
        #region Fields

        /// <summary>
        /// Gap in pixels around the text: DrawItem starts the text one margin right of the image
        /// column, and MeasureItem adds a second margin after the text.
        /// </summary>
        private const int TextMargin = 6;
        private const int SeparatorHeight = 5;

        /// <summary>
        /// Image index per item; entries are only added or overwritten, and an item with no entry
        /// reads as -1.
        /// </summary>
        private Dictionary<MenuItem, int> ImageIndexes = new Dictionary<MenuItem, int>();
        /// <summary>
        /// Items drawn by this extender; SetExtEnable checks it so each item's handlers are
        /// attached at most once and detached only when attached.
        /// </summary>
        private List<MenuItem> EnabledItems = new List<MenuItem>();

        #endregion

        #region Constructors

        public MenuExtender()
        {
            this.BackColor = SystemColors.Menu;
            this.ForeColor = SystemColors.MenuText;
            this.HighlightBackColor = SystemColors.Highlight;
            this.HighlightForeColor = SystemColors.HighlightText;
            this.SystemFont = true;
        }

        /// <summary>
        /// Adding itself to the container means disposing the container also disposes this
        /// component.
        /// </summary>
        public MenuExtender(IContainer container)
            : this()
        {
            container.Add(this);
        }

        #endregion

        #region Properties

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        public Color HighlightBackColor { get; set; }

        public Color HighlightForeColor { get; set; }

        /// <summary>
        /// The font of the items when SystemFont is off.
        /// </summary>
        public Font Font { get; set; }

        /// <summary>
        /// Draw with the system's menu font.
        /// </summary>
        public bool SystemFont { get; set; }

        public ImageList ImageList { get; set; }

        private Font ItemFont
        {
            // Falls back to the system menu font when Font is unset, even with SystemFont off.
            get { return this.SystemFont || this.Font == null ? SystemInformation.MenuFont : this.Font; }
        }

        #endregion

        #region IExtenderProvider

        /// <summary>
        /// Limits the ExtEnable and ImageIndex extender properties to MenuItem objects.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            return extendee is MenuItem;
        }

        public bool GetExtEnable(MenuItem menuItem)
        {
            return this.EnabledItems.Contains(menuItem);
        }

        /// <summary>
        /// Lets this extender draw the item (or stop drawing it).
        /// </summary>
        public void SetExtEnable(MenuItem menuItem, bool enable)
        {
            try
            {
                // Enabling twice, or disabling an item never enabled, does nothing, so handlers
                // are never doubled or removed twice.
                if (enable && !this.EnabledItems.Contains(menuItem))
                {
                    this.EnabledItems.Add(menuItem);
                    menuItem.OwnerDraw = true;
                    menuItem.MeasureItem += new MeasureItemEventHandler(MenuItem_MeasureItem);
                    menuItem.DrawItem += new DrawItemEventHandler(MenuItem_DrawItem);
                }
                else if (!enable && this.EnabledItems.Contains(menuItem))
                {
                    this.EnabledItems.Remove(menuItem);
                    menuItem.OwnerDraw = false;
                    menuItem.MeasureItem -= new MeasureItemEventHandler(MenuItem_MeasureItem);
                    menuItem.DrawItem -= new DrawItemEventHandler(MenuItem_DrawItem);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("d462f9dc-4714-4612-be0b-48b2718174f5", ex);
            }
        }

        public int GetImageIndex(MenuItem menuItem)
        {
            int index;
            return this.ImageIndexes.TryGetValue(menuItem, out index) ? index : -1;
        }

        public void SetImageIndex(MenuItem menuItem, int index)
        {
            // Any index is stored as is; GetImage checks the range at draw time, so an
            // out-of-range index just draws no image.
            this.ImageIndexes[menuItem] = index;
        }

        #endregion

        #region Drawing

        private Image GetImage(MenuItem menuItem)
        {
            int index = this.GetImageIndex(menuItem);
            // No ImageList, an unset (-1) index or an index at or past the count all give null,
            // and DrawItem then shows a checkmark or nothing.
            if (this.ImageList == null || index < 0 || index >= this.ImageList.Images.Count)
            {
                return null;
            }

            return this.ImageList.Images[index];
        }

        private int ImageColumnWidth
        {
            // Image width, or the system check width without an ImageList, plus one margin; with
            // 16-pixel images this is 16 + 6 = 22.
            get { return (this.ImageList == null ? SystemInformation.MenuCheckSize.Width : this.ImageList.ImageSize.Width) + TextMargin; }
        }

        private static bool IsTopLevel(MenuItem menuItem)
        {
            // Items directly under a MainMenu sit on the menu bar, where the image column and the
            // extra height are not used.
            return menuItem.Parent is MainMenu;
        }

        private void MenuItem_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;

                // A lone hyphen is the WinForms separator text; it gets a fixed height and a width
                // of 1 so it never widens the menu.
                if (menuItem.Text == "-")
                {
                    e.ItemHeight = SeparatorHeight;
                    e.ItemWidth = 1;
                    return;
                }

                string text = GetDisplayText(menuItem);
                Size textSize = TextRenderer.MeasureText(e.Graphics, text, this.ItemFont);

                if (IsTopLevel(menuItem))
                {
                    e.ItemWidth = textSize.Width;
                    // Kept at least the system menu bar height so bar items line up.
                    e.ItemHeight = Math.Max(textSize.Height, SystemInformation.MenuHeight);
                    return;
                }

                int imageHeight = this.ImageList == null ? 0 : this.ImageList.ImageSize.Height;
                // Example: 13-pixel text and 16-pixel images give max(17, 20) = 20; without an
                // ImageList the image term is 4, so the text decides.
                e.ItemHeight = Math.Max(textSize.Height + 4, imageHeight + 4);
                // Must match DrawItem's layout: with 16-pixel images and 80-pixel text, 22 + 6 +
                // 80 + 6 = 114 pixels.
                e.ItemWidth = this.ImageColumnWidth + TextMargin + textSize.Width + TextMargin;
            }
            catch (Exception ex)
            {
                Logger.LogException("98ba9406-7056-4bab-a880-65f9dbc03762", ex);
            }
        }

        private void MenuItem_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                Graphics g = e.Graphics;
                // Disabled items are never painted as highlighted.
                bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected && menuItem.Enabled;

                using (SolidBrush back = new SolidBrush(selected ? this.HighlightBackColor : this.BackColor))
                {
                    // The whole bounds are filled first, so separators and the image column get
                    // the same background.
                    g.FillRectangle(back, e.Bounds);
                }

                if (menuItem.Text == "-")
                {
                    int y = e.Bounds.Top + e.Bounds.Height / 2;
                    // Starts after the image column so the line lines up with the item text.
                    g.DrawLine(SystemPens.ControlDark, e.Bounds.Left + this.ImageColumnWidth, y, e.Bounds.Right, y);
                    return;
                }

                // Gray text for disabled items takes precedence over the selection colours.
                Color textColor = !menuItem.Enabled ? SystemColors.GrayText : (selected ? this.HighlightForeColor : this.ForeColor);
                Rectangle textBounds = e.Bounds;

                if (!IsTopLevel(menuItem))
                {
                    Image image = this.GetImage(menuItem);
                    if (image != null)
                    {
                        int y = e.Bounds.Top + (e.Bounds.Height - image.Height) / 2;
                        if (menuItem.Enabled)
                        {
                            g.DrawImage(image, e.Bounds.Left + 2, y, image.Width, image.Height);
                        }
                        else
                        {
                            // The greyed copy is drawn against BackColor, since disabled items are
                            // never highlighted.
                            ControlPaint.DrawImageDisabled(g, image, e.Bounds.Left + 2, y, this.BackColor);
                        }
                    }
                    else if (menuItem.Checked)
                    {
                        Size check = SystemInformation.MenuCheckSize;
                        ControlPaint.DrawMenuGlyph(g, new Rectangle(e.Bounds.Left + 2, e.Bounds.Top + (e.Bounds.Height - check.Height) / 2, check.Width, check.Height),
                                                   MenuGlyph.Checkmark, textColor, Color.Transparent);
                    }

                    textBounds = new Rectangle(e.Bounds.Left + this.ImageColumnWidth + TextMargin, e.Bounds.Top,
                                               e.Bounds.Width - this.ImageColumnWidth - TextMargin, e.Bounds.Height);
                }

                // ExpandTabs turns the tab from GetDisplayText into a gap before the shortcut.
                TextRenderer.DrawText(g, GetDisplayText(menuItem), this.ItemFont, textBounds, textColor,
                                      TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.SingleLine | TextFormatFlags.ExpandTabs);
            }
            catch (Exception ex)
            {
                Logger.LogException("1c825deb-dcd9-4b91-b815-c7d52780c9d1", ex);
            }
        }

        private static string GetDisplayText(MenuItem menuItem)
        {
            if (menuItem.Shortcut == Shortcut.None || !menuItem.ShowShortcut)
            {
                return menuItem.Text;
            }

            // The cast works because Shortcut values are Keys combinations; the converter turns
            // them into key text such as Ctrl+S.
            return menuItem.Text + "\t" + TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)menuItem.Shortcut);
        }

        #endregion
    }
}
