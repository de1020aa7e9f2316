using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using MusicManager;

namespace IxlaNex.Controls
{
    /// <summary>
    /// Sorts the items of a list view by one column: as numbers when both texts are numbers (sizes
    /// such as "3.5 MB" and times such as "3:25" included), as dates when both are dates, else as text.
    /// The item named pTopItem stays first; with pListHasItemNumbering the first column is sorted by
    /// the item number in front of the text ("12.Track"); with pDisableSort the order is left as it is.
    /// </summary>
    public class ListViewItemSorter : IComparer
    {
        #region Properties

        internal int pSortColumn { get; set; }

        internal SortOrder pOrder { get; set; }

        /// <summary>
        /// Keep the items in the order they have (the list is sorted by its owner).
        /// </summary>
        internal bool pDisableSort { get; set; }

        /// <summary>
        /// The texts of the first column start with the item number ("1.", "2.", ...).
        /// </summary>
        internal bool pListHasItemNumbering { get; set; }

        /// <summary>
        /// The name (or text) of the item kept at the top.
        /// </summary>
        internal string pTopItem { get; set; }

        #endregion

        #region Constructor

        public ListViewItemSorter()
        {
            this.pSortColumn = 0;
            this.pOrder = SortOrder.Ascending;
        }

        #endregion

        #region IComparer

        public int Compare(object x, object y)
        {
            try
            {
                ListViewItem itemX = (ListViewItem)x;
                ListViewItem itemY = (ListViewItem)y;

                if (this.pDisableSort)
                {
                    return itemX.Index.CompareTo(itemY.Index);
                }

                if (this.IsTopItem(itemX) != this.IsTopItem(itemY))
                {
                    return this.IsTopItem(itemX) ? -1 : 1;
                }

                if (this.pOrder == SortOrder.None)
                {
                    return 0;
                }

                int result = this.CompareTexts(GetText(itemX, this.pSortColumn), GetText(itemY, this.pSortColumn));

                return this.pOrder == SortOrder.Descending ? -result : result;
            }
            catch (Exception ex)
            {
                Logger.LogException("65419190-0651-4213-a880-4caea4db2ff8", ex);
            }

            return 0;
        }

        #endregion

        #region Private methods

        private bool IsTopItem(ListViewItem item)
        {
            return !string.IsNullOrEmpty(this.pTopItem) && (item.Name == this.pTopItem || item.Text == this.pTopItem);
        }

        private static string GetText(ListViewItem item, int column)
        {
            return column < item.SubItems.Count ? item.SubItems[column].Text : string.Empty;
        }

        private int CompareTexts(string x, string y)
        {
            if (this.pListHasItemNumbering && this.pSortColumn == 0)
            {
                int numberX, numberY;
                if (TryGetItemNumber(x, out numberX) && TryGetItemNumber(y, out numberY))
                {
                    return numberX.CompareTo(numberY);
                }
            }

            double valueX, valueY;
            if (TryGetNumber(x, out valueX) && TryGetNumber(y, out valueY))
            {
                return valueX.CompareTo(valueY);
            }

            DateTime dateX, dateY;
            if (TryGetDate(x, out dateX) && TryGetDate(y, out dateY))
            {
                return dateX.CompareTo(dateY);
            }

            return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// The number before the first '.' of an item numbered "12.Text".
        /// </summary>
        private static bool TryGetItemNumber(string text, out int number)
        {
            number = 0;
            int dot = text.IndexOf('.');

            return dot > 0 && int.TryParse(text.Substring(0, dot), NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Reads a date, also as the Music tab writes it ("date-time", which DateTime.TryParse would read as a date
        /// with a time zone offset).
        /// </summary>
        private static bool TryGetDate(string text, out DateTime date)
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;

            return DateTime.TryParseExact(text, format.ShortDatePattern + "-" + format.ShortTimePattern, format, DateTimeStyles.None, out date) ||
                DateTime.TryParse(text, out date);
        }

        /// <summary>
        /// Reads a plain number, a size ("3.5 MB") or a time ("1:02:03", "3:25").
        /// </summary>
        private static bool TryGetNumber(string text, out double value)
        {
            value = 0;
            text = text.Trim();

            if (text.Length == 0)
            {
                return false;
            }

            if (text.Contains(":"))
            {
                TimeSpan time;
                string[] parts = text.Split(':');
                string hms = parts.Length == 2 ? "0:" + text : text;

                if (!TimeSpan.TryParse(hms, CultureInfo.InvariantCulture, out time))
                {
                    return false;
                }

                value = time.TotalSeconds;
                return true;
            }

            string[] units = new string[] { "bytes", "kb", "mb", "gb", "tb", "b" };
            double[] factors = new double[] { 1, 1024, 1024 * 1024, 1024.0 * 1024 * 1024, 1024.0 * 1024 * 1024 * 1024, 1 };
            double factor = 1;

            for (int i = 0; i < units.Length; i++)
            {
                if (text.EndsWith(units[i], StringComparison.OrdinalIgnoreCase))
                {
                    text = text.Substring(0, text.Length - units[i].Length).Trim();
                    factor = factors[i];
                    break;
                }
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ||
                double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                value *= factor;
                return true;
            }

            return false;
        }

        #endregion
    }
}
