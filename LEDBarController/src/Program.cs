using System;
using System.Threading;
using System.Windows.Forms;

namespace LEDBarController
{
    static class Program
    {
        /// <summary>
        /// Held while the controller runs, so a second copy exits at once; MainForm frees it on
        /// close.
        /// </summary>
        public static Mutex mutex;

        [STAThread]
        static void Main()
        {
            bool createdNew;
            mutex = new Mutex(true, "PELRAVEL LED Bar Controller", out createdNew);
            if (!createdNew)
                return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
