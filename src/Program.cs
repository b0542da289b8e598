using System;
using System.Windows.Forms;

namespace Plotter
{
    /// <summary>
    /// entry point
    /// </summary>
    static class Program
    {
        /// <summary>
        /// load configs, then run the main window
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ConfigLib.LoadConfigure();
            Application.Run(new FormMain());
        }
    }
}
