using System;
using System.Windows.Forms;
using BZComponent.BZMethod;

namespace NxInterface
{
    internal static class Program
    {
        /// <summary>
        /// Starts the main window, once: a second copy brings the first one forward and ends.
        /// Optional arguments: the serial port to connect to, then a macro file to run.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (MyProcess.ShowPrevProcess() != 0)
            {
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MonoSupport.MonoPaintFilter.Register();
            MainForm form = new MainForm();
            form.Shown += (sender, e) =>
            {
                if (args.Length > 0 && form.ConnectSerial(args[0]) && args.Length > 1)
                {
                    form.RunMacro(args[1]);
                }
            };
            Application.Run(form);
        }
    }
}
