using System;
using System.Windows.Forms;
using WelroFen.Manager.Utils;

namespace WelroFen.Manager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ManagerParameters.LoadSettings(Application.ExecutablePath);
            if (ManagerParameters.AppSettings != null)
            {
                Application.Run(new MainWindow());
            }
        }
    }
}
