using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelroFen.Manager
{
    public class WaitWindow : Form
    {
        public static object Show(EventHandler<WaitWindowEventArgs> work, string message, params object[] args)
        {
            using (var window = new WaitWindow { Text = "Aguarde", ClientSize = new Size(300, 80), FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, StartPosition = FormStartPosition.CenterScreen })
            {
                var e = new WaitWindowEventArgs(window, new List<Object>(args));
                Task task = null;
                window.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
                window.Shown += (s, a) => { task = Task.Run(() => work(window, e)); task.ContinueWith(t => window.BeginInvoke(new Action(window.Close))); };
                window.ShowDialog();
                if (task.Exception != null)
                {
                    throw task.Exception.InnerException;
                }
                return e.Result;
            }
        }
    }
}
