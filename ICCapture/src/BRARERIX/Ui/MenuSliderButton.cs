using System.Windows.Forms;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with a slider, for the value of a RangeInterface.
    /// </summary>
    public class MenuSliderButton : MenuCaptionItem
    {
        public MenuSliderButton()
            : base(new TrackBar { Width = 150, AutoSize = false, Height = 28, TickStyle = TickStyle.None })
        {
        }
    }
}
