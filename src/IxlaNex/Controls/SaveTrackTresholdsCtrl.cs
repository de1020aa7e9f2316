/*
 * Holds minimum and maximum track-size thresholds picked from two drop-down lists, each paired
 * with a checkbox whose CheckedChanged handler turns its list on or off. The size getters hand
 * each list to Helper.GetTrackSize, passing 5 and 8, the same indices the designer sets as
 * defaults. MapMinTrackSize turns an index into a byte value through
 * StringConstants.MinTrackSizes, using either a station's own index or the list's current one.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using MusicManager.Classes;
using MusicManager.Objects;

namespace IxlaNex.Controls
{
    public partial class SaveTrackTresholdsCtrl : ExUserControl
    {
        internal double pMinTrackSize { get { return GetMinTrackSize(true); } }
        internal double pMaxTrackSize { get { return GetMaxTrackSize(true); } }
        internal bool pMinTrackSizeEnabled { get { return chbEnableMinTrackSize.Checked; } }
        internal bool pMaxTrackSizeEnabled { get { return chbEnableMaxTrackSize.Checked; } }
    
        public SaveTrackTresholdsCtrl()
        {
            InitializeComponent();
        }

        #region MapMinTrackSize
        internal double MapMinTrackSize(MusicManager.Objects.FavoriteRadioStation frs, bool sync)
        {
            try
            {
                if (frs.OverrideDefaultRipperSettings)
                {
                    // When the station overrides the default ripper settings, its stored
                    // MinTrackSize index wins over whatever the list shows.
                    return this.MapMinTrackSize(frs.MinTrackSize, sync);
                }
                else
                {
                    return this.MapMinTrackSize(this.cmbMinTrackSize.SelectedIndex, sync);
                }
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("92890634-453b-49a9-85c2-648495fd826a", ex);
            }

            // Reached only after an exception was logged; the index overload returns the same
            // value.
            return 1.048576E+06;
        }

        internal double MapMinTrackSize(int index, bool sync)
        {
            try
            {
                // With sync true and nothing selected, the list is reset and a message is logged,
                // but the size below still comes from the passed index, not the new selection.
                if (sync && this.cmbMinTrackSize.SelectedIndex < 0)
                {
                    Helper.SetSelectedIndex(this.cmbMinTrackSize, 5, 5);
                    MusicManager.Logger.LogMessage(String.Empty, "c98096e6-b8ee-4bdd-a476-669d96b19d5a");
                }

                // An index outside MinTrackSizes throws here, gets logged, and ends in the
                // fallback return.
                return Helper.GetBytes(StringConstants.MinTrackSizes[index].ToString());
            }
            catch (Exception ex)
            {
                MusicManager.Logger.LogException("47535019-c08e-4a4b-8c1d-08affb9ed78e", ex);
            }

            return 1.048576E+06;
        }
        #endregion

        #region GetMinTrackSize
        internal double GetMinTrackSize(bool bytes)
        {
            return Helper.GetTrackSize(this.cmbMinTrackSize, bytes, 5);
        }
        #endregion

        #region GetMaxTrackSize
        internal double GetMaxTrackSize(bool bytes)
        {
            return Helper.GetTrackSize(this.cmbMaxTrackSize, bytes, 8);
        }
        #endregion

        private void chbEnableMinTrackSize_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the list usable only while its checkbox is ticked.
            this.cmbMinTrackSize.Enabled = this.chbEnableMinTrackSize.Checked;
        }

        private void chbEnableMaxTrackSize_CheckedChanged(object sender, EventArgs e)
        {
            this.cmbMaxTrackSize.Enabled = this.chbEnableMaxTrackSize.Checked;
        }
    }
}
