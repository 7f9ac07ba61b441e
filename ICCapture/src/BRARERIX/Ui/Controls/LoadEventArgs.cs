using System;

namespace BRARERIX.Ui.Controls
{
    /// <summary>
    /// Raised by a property dialog view when its categories are to be (re)built.
    /// </summary>
    public class LoadEventArgs : EventArgs
    {
    }
}
