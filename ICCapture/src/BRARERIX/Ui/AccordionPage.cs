using System.Windows.Forms;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A page of an accordion (a property dialog's stack of foldable pages): a panel holding the
    /// page's rows.
    /// </summary>
    public class AccordionPage : Panel
    {
    }
}
