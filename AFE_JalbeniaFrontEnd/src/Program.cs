/*
 * Entry point: enables visual styles, then runs the AFE_main window's message loop on an STA
 * thread until that window closes.
 */
using System;
using System.Windows.Forms;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AFE.Tests")]

namespace AFE_JalbeniaFrontEnd.src
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new AFE_main());
        }
    }
}
