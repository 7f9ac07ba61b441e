using System.Windows.Forms;

namespace Util
{
    public static class WinnFormsUtil
    {
        /// <summary>
        /// The program's main control, on whose thread the user interface runs.
        /// </summary>
        public static Control MainControl { get; private set; }

        public static void Init(Control mainControl)
        {
            MainControl = mainControl;
        }
    }
}
