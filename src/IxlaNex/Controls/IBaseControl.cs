using System.Windows.Forms;

namespace IxlaNex.Controls
{
    /// <summary>
    /// What every control of the IxlaNex family carries: its designer id, the unique id that keys its
    /// settings and customization, the form it sits on and its tooltip.
    /// </summary>
    public interface IBaseControl
    {
        #region Properties

        string pID { get; set; }

        string pUniqueID { get; }

        Form pParentForm { get; }

        string pTooltipID { get; set; }

        #endregion

        #region Methods

        void SetToolTip(string caption);

        #endregion
    }
}
