using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("Tests")]

namespace ICCapture.Net
{
    static class Program
    {
        /// <summary>
        /// Opens the main window. A first argument names the settings folder (a profile) under
        /// the user's application data folder.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            var model = new MainViewModel();
            var form = new MainForm();
            form.Controller = new MainViewController(form, model);
            Application.Run(form);
        }
    }
}
