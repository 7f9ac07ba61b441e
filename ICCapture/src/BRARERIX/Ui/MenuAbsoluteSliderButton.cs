using System.Windows.Forms;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with a slider, for the value of an AbsoluteValueInterface.
    /// </summary>
    public class MenuAbsoluteSliderButton : MenuCaptionItem
    {
        public MenuAbsoluteSliderButton()
            : base(new TrackBar { Width = 150, AutoSize = false, Height = 28, TickStyle = TickStyle.None })
        {
        }
    }
}
