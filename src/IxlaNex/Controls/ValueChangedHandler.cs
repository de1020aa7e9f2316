namespace IxlaNex.Controls
{
    /// <summary>
    /// Raised by MACTrackBar when its value changes.
    /// </summary>
    public delegate void ValueChangedHandler(object sender, decimal value);
}
