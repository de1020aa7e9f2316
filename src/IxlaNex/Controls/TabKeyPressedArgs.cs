using System;

namespace IxlaNex.Controls
{
    /// <summary>
    /// Raised by an edit control when Tab is pressed; the handler sets pProcessed when it moved the
    /// editing on (the control then does not move the focus itself).
    /// </summary>
    public class TabKeyPressedArgs : EventArgs
    {
        internal bool pProcessed { get; set; }
    }
}
