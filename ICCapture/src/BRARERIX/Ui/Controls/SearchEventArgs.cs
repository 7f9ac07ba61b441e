using System;

namespace BRARERIX.Ui.Controls
{
    /// <summary>
    /// The text the user searches for in a property dialog; empty shows every row.
    /// </summary>
    public class SearchEventArgs : EventArgs
    {
        public SearchEventArgs(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; private set; }
    }
}
