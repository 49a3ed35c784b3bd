using System;
using System.Windows.Forms;

namespace RenveVex
{
    internal static class Program
    {
        // "--test" runs the self-test, which sets the exit code; anything else opens the window.
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            if (args.Length > 0 && args[0] == "--test") Tests.Run(); else Application.Run(new MainWindow());
        }
    }
}
