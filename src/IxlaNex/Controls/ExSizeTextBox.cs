/*
 * Keeps a numeric text box within a range and precision: when focus leaves, the text is parsed and
 * rewritten as the clamped or rounded number, or as the default when it does not parse.
 */
using System;

namespace IxlaNex.Controls
{
    internal class ExSizeTextBox : ExTextBox
    {
        public ExSizeTextBox()
        {
            this.pDefaultSize = 1.0;
            this.pMinimum = 0.0;
            this.pMaximum = 99999.0;
            this.pPrecision = 2;
            this.Leave += new EventHandler(ExSizeTextBox_Leave);
        }

        public double pDefaultSize { get; set; }

        public double pMinimum { get; set; }

        public double pMaximum { get; set; }

        public int pPrecision { get; set; }

        private void ExSizeTextBox_Leave(object sender, EventArgs e) => this.Validate();

        private void Validate()
        {
            try
            {
                // Parsing uses the current culture. With the defaults, -5 becomes 0, 123456
                // becomes 99999, 3.14159 becomes 3.14, and text that fails to parse becomes 1.
                double num = Convert.ToDouble(this.Text);
                if (num < this.pMinimum)
                    this.Text = this.pMinimum.ToString();
                else if (num > this.pMaximum)
                    this.Text = this.pMaximum.ToString();
                else
                    this.Text = Math.Round(num, this.pPrecision).ToString();
            }
            catch (Exception)
            {
                this.Text = this.pDefaultSize.ToString();
            }
        }
    }
}
