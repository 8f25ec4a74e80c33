using System;
using System.Windows.Forms;

namespace BRARITOR
{
    /// <summary>
    /// Opens the main window on an STA thread, which Windows Forms needs.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }
    }
}
