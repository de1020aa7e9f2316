/*
 * Builds one row of labelled text boxes, one pair per name given to Initialize, with each label
 * above its box and the boxes sharing the control's width equally. Initialize discards any earlier
 * fields, creates the new pairs in list order and lays them out. The SizeChanged handler wired in
 * InitializeComponent repeats the layout whenever the control is resized. Callers then reach a
 * box, or its label's tooltip, by its zero-based position in the original list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MusicManager;
using MusicManager.Classes;

namespace IxlaNex.Controls
{
    internal partial class ResizableEqualTextFieldsCtrl : ExUserControl
    {
        #region - Private Structure -

        private struct DisplayedField
        {
            internal ExLabel LBL;

            internal ExTextBox TXT;
        }

        private const int HorizontalSpacing = 5;

        private const int VerticalSpacing = 3;

        /// <summary>
        /// Index order matches the list passed to Initialize, which GetField and SetToolTip rely
        /// on.
        /// </summary>
        private List<DisplayedField> FieldNames = new List<DisplayedField>();

        /// <summary>
        /// Top edge of every label; each box sits below it by the label height plus
        /// VerticalSpacing.
        /// </summary>
        private int YLBLCoordinate = 3;

        private int XLBLCoordinate = 1;

        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public ResizableEqualTextFieldsCtrl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Initialize the control with the fields
        /// </summary>
        /// <param name="fieldNames"></param>
        internal void Initialize(List<string> fieldNames)
        {
            try
            {
                int tabIndex = 0;

                FieldNames.Clear();

                pnlMain.Controls.Clear();
                string ControlID = Helper.GetControlId(this);

                DisplayedField df;


                foreach (string fieldName in fieldNames)
                {
                    df = new DisplayedField();
                    df.LBL = new ExLabel();
                    df.LBL.Text = fieldName;
                    df.LBL.Name = ControlID + df.LBL.Text;
                    // Sized to fit its text before layout, because RePositionControls places the
                    // box below the label using its height.
                    df.LBL.Size = df.LBL.PreferredSize;
                    df.TXT = new ExTextBox();
                    // Tab order follows the order of the names, starting at 0.
                    df.TXT.TabIndex = tabIndex++;
                    FieldNames.Add(df);

                    pnlMain.Controls.Add(df.LBL);
                    pnlMain.Controls.Add(df.TXT);
                }
                RePositionControls();
            }
            catch (Exception ex)
            {
                Logger.LogException("999ed79d-339c-465e-aecd-15a536548c3a", ex);
            }
        }
        /// <summary>
        /// Return a specific field
        /// </summary>
        /// <param name="fieldIndex">field index</param>
        /// <returns></returns>
        internal ExTextBox GetField(int fieldIndex)
        {
            // An index out of range returns null instead of throwing.
            if (fieldIndex < 0 || fieldIndex >= FieldNames.Count)
                return null;
            return FieldNames[fieldIndex].TXT;
        }
        /// <summary>
        /// Set tool tip for field
        /// </summary>
        /// <param name="fieldIndex"></param>
        /// <param name="toolTipText"></param>
        internal void SetToolTip(int fieldIndex, string toolTipText)
        {
            if (fieldIndex < 0 || fieldIndex >= FieldNames.Count)
                return;
            // The tooltip goes on the label, not on the box.
            toolTip.SetToolTip(FieldNames[fieldIndex].LBL, toolTipText);
        }
        /// <summary>
        /// Clear every text fields
        /// </summary>
        internal void ClearText()
        {
            foreach (DisplayedField df in FieldNames)
                df.TXT.Text = string.Empty;

        }
        /// <summary>
        /// Adjust the coordinate of every fields
        /// </summary>
        private void RePositionControls()
        {
            try
            {
                // An empty list returns here, which also keeps the division below from dividing by
                // zero.
                if (FieldNames.Count == 0)
                    return;
                int eachTextBoxWidth;

                int nextXCoordinate;

                // Example: width 382 with three fields gives 382 - 5*2 = 372, then 372 / 3 = 124,
                // so the pairs start at x = 1, 130 and 259. Integer division drops any remainder.
                eachTextBoxWidth = this.Width - (HorizontalSpacing * (FieldNames.Count - 1));
                eachTextBoxWidth = eachTextBoxWidth / FieldNames.Count;
                nextXCoordinate = XLBLCoordinate;

                for (int i = 0; i < FieldNames.Count; i++)
                {
                    FieldNames[i].LBL.Location = new Point(nextXCoordinate, YLBLCoordinate);
                    FieldNames[i].TXT.Location = new Point(nextXCoordinate, YLBLCoordinate + FieldNames[i].LBL.Height + VerticalSpacing);
                    FieldNames[i].TXT.Width = eachTextBoxWidth;
                    nextXCoordinate = FieldNames[i].TXT.Location.X + FieldNames[i].TXT.Width + HorizontalSpacing;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("fc9d16cb-260f-4e37-85e7-01c708a2cdfa", ex);
            }
        }

        private void ResizableEqualTextFieldsCtrl_SizeChanged(object sender, EventArgs e)
        {
            RePositionControls();
        }

        /// <summary>
        /// Applies only to the boxes that exist now, so set it after Initialize; boxes made by a
        /// later Initialize do not get it.
        /// </summary>
        internal bool pRemoveInvalidPathCharacters { set { foreach (DisplayedField df in FieldNames) df.TXT.pRemoveInvalidPathCharacters = value; } }
    }
}
